/*
 * Shows lrcll for 1.5 seconds each time ActivateLrcll is called, invokes the water sound event,
 * and lets Update count down and hide it again.
 */
using UnityEngine;
using TMPro;

public class RainControllerForLevel2 : MonoBehaviour
{
    public GameObject lrcll;
    private bool isLrcllActive = false;
    private float activeTimer = 0f;

    [Header("Audio Settings")]
    public UnityEngine.Events.UnityEvent waterCollisionSound;

    void Start()
    {
        if (lrcll != null)
        {
            lrcll.SetActive(false);
        }
    }

    void Update()
    {
        if (isLrcllActive)
        {
            activeTimer -= Time.deltaTime;
            if (activeTimer <= 0)
            {
                if (lrcll != null)
                {
                    lrcll.SetActive(false);
                }
                isLrcllActive = false;
            }
        }
    }

    public void ActivateLrcll()
    {
        if (lrcll != null)
        {
            lrcll.SetActive(true);
            isLrcllActive = true;
            // A call while lrcll is already active resets the countdown instead of adding to it,
            // so lrcll hides 1.5 seconds after the latest call.
            activeTimer = 1.5f;
            waterCollisionSound.Invoke();
        }
    }
}
