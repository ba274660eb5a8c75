/*
 * Starts or stops the AudioSource on this object; both methods do nothing when no AudioSource is
 * attached.
 */
using UnityEngine;

public class BugFlyVoice : MonoBehaviour
{
    public void PlayBugFlyVoice()
    {
        // Looked up on each call rather than cached.
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null)
        {
            audioSource.Play();
        }
    }
    public void StopBugFlyVoice()
    {
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }
}
