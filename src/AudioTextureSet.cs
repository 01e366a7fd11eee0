/*
 * Maps a texture name to audio clips. Each entry holds name tags and four clip pools keyed by
 * sound type, and the first entry with a tag found in the texture name supplies a random clip.
 * Within an entry, the clip it returned last is skipped when possible. GetRandomClipOrDefault
 * falls back to a shared default pool when no entry gives a clip.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "AudioTextureSet", menuName = "AudioTextureSet")]
public class AudioTextureSet : ScriptableObject
{
    /// <summary>
    /// Order matters: GetRandomClip stops at the first matching entry, so an earlier entry's tags
    /// win over later ones.
    /// </summary>
    [SerializeField] private List<AudioClipForTexture> _audioClipForTextures = new List<AudioClipForTexture>(8) 
    { 
        new AudioClipForTexture("Dirt"),            
        new AudioClipForTexture("Grass"),           
        new AudioClipForTexture("Leaves"),         
        new AudioClipForTexture("Stone"),          
        new AudioClipForTexture("Wood"),             
        new AudioClipForTexture("Cloth"),            
        new AudioClipForTexture("Snow"),             
        new AudioClipForTexture("Water")            
    };

    [SerializeField] private AudioClip[] _defaultAudioClips;

    /// <summary>
    /// Returns null when the list is empty, when no entry matches, or when the matched entry has no
    /// clip to give; no later entry is tried after the first match.
    /// </summary>
    public AudioClip GetRandomClip(SoundType soundType, string sTextureName)
    {
        AudioClip audioClip = null;
        if (_audioClipForTextures.Count == 0)
        {
            return null;
        }
        for (int i = 0; i < _audioClipForTextures.Count; i++)
        {
            AudioClipForTexture audioClipForTexture = _audioClipForTextures[i];
            if (audioClipForTexture.IsTextureMatched(sTextureName))
            {
                audioClip = audioClipForTexture.GetRandomClipOfTypeExpectLastOne(soundType);
                break;
            }
        }
        if (audioClip != null)
        {
            return audioClip;
        }
        
        return null;
    }

    /// <summary>
    /// Falls back to the default clips when no entry matches or the matched entry returns no clip.
    /// Null or empty defaults only log a warning and return null.
    /// </summary>
    public AudioClip GetRandomClipOrDefault(SoundType soundType, string sTextureName)
    {
        var clip = GetRandomClip(soundType, sTextureName);
        if (clip == null)
        {
            if (_defaultAudioClips != null && _defaultAudioClips.Length > 0)
            {
                clip = _defaultAudioClips[Random.Range(0, _defaultAudioClips.Length)];
            }
            else
            {
                clip = null;
                Debug.LogWarning($"Default audioclip for '{this.name}' has not been set");
            }
        }
        
        return clip;
    }
}

[System.Serializable]
public struct AudioClipForTexture
{
    /// <summary>
    /// Chaining to this() zeroes every other field before the name is set, since a struct
    /// constructor must assign all fields.
    /// </summary>
    public AudioClipForTexture(string name) : this()
    {
        _name = name;
    }

    [Tooltip("Only purpouse of the name is to show that in inspector instead of 'Element0, Element1, Element2 etc' ")]
    [SerializeField] private string _name;

    [Header("Texture tags should be matched with following audioclips,", order = 0)][Space(-10f, order = 1)][Header("tags must be a string contained in texture name", order = 2)]
    [SerializeField] private string[] _tags;

    [Header("Weak sounds should be used for subtle sounds like",order = 3)][Space(-10f, order = 4)][Header("walking, light hits, slow impacts", order = 5)]
    [SerializeField] private AudioClip[] _weakDry;
    [SerializeField] private AudioClip[] _weakWet;

    [Header("Power full sounds should be for loud sounds like for running,", order = 6)][Space(-10f, order = 7)][Header("running, strong hits or high velocity impacts.", order = 8)]
    [SerializeField] private AudioClip[] _powerfullDry;
    [SerializeField] private AudioClip[] _powerfullWet;

    public string[] Tags { get => _tags; private set => _tags = value; }
    public AudioClip[] WeakDry { get => _weakDry; private set => _weakDry = value; }
    public AudioClip[] WeakWet { get => _weakWet; private set => _weakWet = value; }
    public AudioClip[] PowerfulDry { get => _powerfullDry; private set => _powerfullDry = value; }
    public AudioClip[] PowerfulWet { get => _powerfullWet; private set => _powerfullWet = value; }

    private Dictionary<SoundType, AudioClip[]> _audioclipsBySoundType;
    /// <summary>
    /// Built on first access from the four arrays held at that moment.
    /// </summary>
    public Dictionary<SoundType, AudioClip[]> AudioClipsBySoundType => _audioclipsBySoundType ?? (_audioclipsBySoundType = new Dictionary<SoundType, AudioClip[]>(4)
    {
        { SoundType.WeakDry, _weakDry },
        { SoundType.WeakWet, _weakWet },
        { SoundType.PowerfulDry, _powerfullDry },
        { SoundType.PowerfulWet, _powerfullWet }
    });

    /// <summary>
    /// The clip most recently returned by either picker; GetRandomClipOfTypeExpectLastOne skips it.
    /// </summary>
    private AudioClip _lastAudioClip;

    /// <summary>
    /// Case-insensitive substring test for each tag; an empty tag list never matches.
    /// </summary>
    public bool IsTextureMatched(string sTextureName)
    {
        if (_tags.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < _tags.Length; i++)
        {
            if (sTextureName.IndexOf(_tags[i], System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null for an empty pool and records the pick for the no-repeat picker.
    /// </summary>
    public AudioClip GetRandomClipOfType(SoundType soundType)
    {
        _lastAudioClip = null;
        AudioClip[] clips = AudioClipsBySoundType[soundType];
        _lastAudioClip = clips.Length == 0 ? null : clips[Random.Range(0, clips.Length)];
        return _lastAudioClip;
    }

    /// <summary>
    /// Copies the pool and drops the last pick before choosing. Example: with pool A, B, C and B
    /// picked last, it chooses from A and C; with a pool of only A and A picked last, it returns
    /// null, which lets GetRandomClipOrDefault fall back to a default clip.
    /// </summary>
    public AudioClip GetRandomClipOfTypeExpectLastOne(SoundType soundType)
    {
        List<AudioClip> clips = AudioClipsBySoundType[soundType].ToList();
        if (clips.Contains(_lastAudioClip))
        {
            clips.Remove(_lastAudioClip);
        }

        _lastAudioClip = clips.Count > 0 ? clips[Random.Range(0, clips.Count)] : null;
        return _lastAudioClip;
    }
}
