/*
 * Loops a background clip on this object's AudioSource, with the volume driven by a UI slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackMusic : MonoBehaviour
{
    public AudioClip music;
    AudioSource back;
    public Slider slider;
    void Start()
    {
        back=GetComponent<AudioSource>();
        back.loop=true;
        back.volume=0.5f;
        back.clip=music;
        back.Play();
    }

    // Update is called once per frame
    void Update()
    {
        // Replaces the 0.5 starting volume on every frame.
        back.volume=slider.value;
    }
}
