/*
 * Starts or stops one AudioSource on request. PlayAudio does nothing while the source is already
 * playing, so it never restarts the current clip.
 */
using UnityEngine;

public class GramophoneEventReceiver : MonoBehaviour
{
    [SerializeField]
    AudioSource _audioSource = null;

    public void PlayAudio()
    {
        if (!_audioSource.isPlaying)
            _audioSource.Play();
    }
    public void StopPlayingAudio()
    {
        _audioSource.Stop();
    }
}
