/*
 * Plays a random clip from a named group of clips on one AudioSource. It looks the group up by its
 * string key and uses either the caller's pitch or a random pitch near 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdditionalAudioSource : MonoBehaviour
{
    public AudioSource GetAudioSource { get => _audioSource; }
    [System.Serializable]
    public struct TypeOfSound
    {
        public string TypeofSound;
        public List<AudioClip> Sounds;
    }

    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private List<TypeOfSound> _typesOfSound = new List<TypeOfSound>();
    private AudioClip _audioClipHandler;

    /// <summary>
    /// overridePitch defaults to -11, below the -10 cut-off, so callers that omit it get a random
    /// pitch from 0.9 to 1.1. An unknown type or an empty clip list plays nothing. If groups share
    /// a name, Find takes the first.
    /// </summary>
    public void PlayRandomSoundOfType(string typeofSound, float overridePitch = -11)
    {
        if (!_typesOfSound.Exists(x => x.TypeofSound == typeofSound))
        {
            return;
        }

        TypeOfSound soundTypeHandler = _typesOfSound.Find(x => x.TypeofSound == typeofSound);

        int handlerCount = soundTypeHandler.Sounds.Count;

        if (soundTypeHandler.Sounds.Count == 0)
        {
            return;
        }

        _audioClipHandler = soundTypeHandler.Sounds[Random.Range(0, handlerCount)];
        _audioSource.clip = _audioClipHandler;

        if (overridePitch > -10)
        {
            _audioSource.pitch = overridePitch;
        }
        else
        {
            _audioSource.pitch = Random.Range(0.9f, 1.1f);
        }

        _audioSource.Play();
    }
}
