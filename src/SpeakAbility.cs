/*
 * Gives the player character a voice. Each Speak method shows a line through the dialogue printer
 * and may play a voice clip on one AudioSource at the volume from the audio settings. The methods
 * differ in whether the text is looked up by code or passed already localized, and in the
 * duration, color or clip they use. Every Speak method does nothing while a save is loading and
 * resets a cooldown, usually to 3 s. The cooldown blocks only the audio, not the text.
 * SpeakIfPossible and TryToComplain are the only entry points that skip the whole line while it
 * runs.
 */
using UnityEngine;

public class SpeakAbility : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;

    [SerializeField] private AudioClip[] _kazekVoices = new AudioClip[0];
    [SerializeField] private AudioClip[] _kazekVoicesShort = new AudioClip[0];

    [SerializeField] private AudioClip m_acDefaultDrinkSound;

    [SerializeField] private AudioClip[] m_Sighs;
    [SerializeField] private AudioClip[] m_Strains;

    float m_fAudioCooldown;

    SettingsAudio m_SA;

    private void Start()
    {
        m_SA = SettingsAudio.Instance;
    }

    void Update()
    {
        if (m_fAudioCooldown > 0)
        {
            // Unscaled time keeps the cooldown running while the game's time scale is paused.
            m_fAudioCooldown -= Time.unscaledDeltaTime;
        }
    }
    public void SpeakIfPossible(string messageCode)
    {
        if (m_fAudioCooldown > 0)
        {
            return;
        }
        Speak(messageCode);
    }

    public void Speak(string messageCode)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        string texto = LocalizedTexts.Get(messageCode);
        DialoguePrinter.Instance.PrintMessage(texto);
        if (CanPlayAudio())
        {
            // The clip comes from the short set when the text is 8 characters or fewer. It is null
            // if the matching array is empty.
            _audioSource.PlayOneShot(GetRandomAudioclip(IsShort(texto)), m_SA.voice_volume);
        }
        // The cooldown is reset even when no audio played, so frequent calls keep postponing the
        // next voice clip.
        m_fAudioCooldown = 3f;
    }

    public void Speak(string messageCode, AudioClip audioClip)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        string texto = LocalizedTexts.Get(messageCode);
        if (CanPlayAudio() && audioClip != null)
        {
            _audioSource.PlayOneShot(audioClip, m_SA.voice_volume);
        }
        DialoguePrinter.Instance.PrintMessage(texto);
        m_fAudioCooldown = 3f;
    }

    public void Speak(string messageCode, float fTextDuration)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        string texto = LocalizedTexts.Get(messageCode);
        if (CanPlayAudio())
        {
            _audioSource.PlayOneShot(GetRandomAudioclip(IsShort(texto)), m_SA.voice_volume);
        }
        DialoguePrinter.Instance.PrintMessage(texto, fTextDuration, Color.white);
        m_fAudioCooldown = 3f;
    }

    public void SpeakPartLocalized(string messageCode, string noLoc)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        string texto = LocalizedTexts.Get(messageCode);
        // The unlocalized suffix counts toward the short-text length check.
        texto = texto + " " + noLoc;

        if (CanPlayAudio())
        {
            _audioSource.PlayOneShot(GetRandomAudioclip(IsShort(texto)), m_SA.voice_volume);
        }
        DialoguePrinter.Instance.PrintMessage(texto);

        m_fAudioCooldown = 3f;
    }

    public void SpeakLocalized(string message, float fTextDuration = 3f)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        if (CanPlayAudio())
        {
            _audioSource.PlayOneShot(GetRandomAudioclip(IsShort(message)), m_SA.voice_volume);
        }
        DialoguePrinter.Instance.PrintMessage(message, fTextDuration);
        m_fAudioCooldown = 3f;
    }

    public void SpeakLocalized(string message, Color color, float fTextDuration = 3f)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        if (CanPlayAudio())
        {
            _audioSource.PlayOneShot(GetRandomAudioclip(IsShort(message)), m_SA.voice_volume);
        }
        DialoguePrinter.Instance.PrintMessage(message, fTextDuration, color);
        m_fAudioCooldown = 3f;
    }

    public void SpeakLocalized(string message, AudioClip clip, float fTextDuration = 3f)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        if (CanPlayAudio() && clip != null)
        {
            _audioSource.PlayOneShot(clip, m_SA.voice_volume);
        }
        DialoguePrinter.Instance.PrintMessage(message, fTextDuration);
        m_fAudioCooldown = 3f;
    }

    public void Speak(string messageCode, AudioClip audioClip, float fAudioCoolDown, float fTextDuration)
    {
        if (SaveFileManager.IsLoading)
        {
            return;
        }
        // Unlike the other clip overload, this one does not skip a null clip. It also takes its
        // cooldown length from the caller.
        if (CanPlayAudio())
        {
            _audioSource.PlayOneShot(audioClip, m_SA.voice_volume);
        }
        DialoguePrinter.Instance.PrintMessage(LocalizedTexts.Get(messageCode), fTextDuration);
        m_fAudioCooldown = fAudioCoolDown;
    }

    public void TryToComplain(string messageCode)
    {
        if (m_fAudioCooldown <= 0)
        {
            Speak(messageCode);
        }
    }

    public void Clear()
    {
        DialoguePrinter.Instance.HideText();
    }

    AudioClip GetRandomAudioclip(bool bIsShort)
    {
        AudioClip acRet = null;
        if (bIsShort)
        {
            if (_kazekVoicesShort.Length > 0)
            {
                // Random.Range with ints excludes the maximum, so the index always stays within
                // the array.
                acRet = _kazekVoicesShort[Random.Range(0, _kazekVoicesShort.Length)];
            }
        }
        else
        {
            if (_kazekVoices.Length > 0)
            {
                acRet = _kazekVoices[Random.Range(0, _kazekVoices.Length)];
            }
        }
        return acRet;
    }

    public void PlayDefaultDrinkSound()
    {
        _audioSource.PlayOneShot(m_acDefaultDrinkSound);
    }

    public void Sigh()
    {
        // Sigh and Strain ignore the cooldown, the silent-protagonist setting and the voice
        // volume.
        _audioSource.PlayOneShot(m_Sighs[Random.Range(0, m_Sighs.Length)]);
    }
    public void Strain()
    {
        _audioSource.PlayOneShot(m_Strains[Random.Range(0, m_Strains.Length)]);
    }

    bool CanPlayAudio()
    {
        return (m_fAudioCooldown <= 0 && !SettingsGame.Instance.silent_protagonist);
    }

    public AudioSource GetAudioSource()
    {
        return _audioSource;
    }

    bool IsShort(string sMessage)
    {
        // For example, "Hello!" has 6 characters and counts as short, while a 9-character line
        // uses the long voice set.
        return (sMessage.Length <= 8);
    }

    public static void SpeakNoMoreSpace()
    {
        // The integer range gives 0 through 4, which selects one of five message codes that end in
        // "_0" to "_4".
        int voice = Random.Range(0, 5);
        string messageCode = "Inventory_NoSpaceLeft_" + voice;
        Player.Instance.SpeakAbility.Speak(messageCode);
    }

    public bool IsSpeaking() {
        // This is true while any clip from this source is playing, including sighs and strains.
        return _audioSource.isPlaying;
    }
}
