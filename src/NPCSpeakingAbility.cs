/*
 * Gives an NPC a voice. Speaking plays a random mumble clip through the mouth source, long or
 * short by message length, and sends the text to DialoguePrinter in the NPC's colour. m_bLocked
 * mutes the voice in Speak and SpeakRandomly, but the text still prints; SnarlRandomly and
 * MumbleRandomly ignore the lock. The jaw bone is held at its starting rotation in every
 * LateUpdate.
 */
using UnityEngine;

public class NPCSpeakingAbility : MonoBehaviour
{
    [SerializeField]
    private AudioSource m_asMouth;
    [SerializeField]
    private AudioClip[] m_acMumbles;
    [SerializeField]
    private AudioClip[] m_acMumblesShort;
    [SerializeField]
    private AudioClip[] m_acSnarls;
    [SerializeField]
    private Transform m_tJawBone;
    [SerializeField]
    private bool m_bLocked = true;
    [SerializeField]
    private Color m_DialoguePrinterColor = Color.white;
    private Quaternion m_qJawBone = Quaternion.identity;
    public Color DialoguePrinterColor => m_DialoguePrinterColor;

    private void Start()
    {
        // Volume starts at 0.65 until a Speak call replaces it with the voice volume setting;
        // SpeakRandomly and MumbleRandomly keep whatever was set last.
        if (m_asMouth)
            m_asMouth.volume = 0.65f;
        if (m_tJawBone)
            m_qJawBone = m_tJawBone.localRotation;
    }

    private void LateUpdate()
    {
        // Restoring the rest rotation in LateUpdate overrides whatever the animation set for the
        // jaw this frame.
        if (m_tJawBone)
            m_tJawBone.localRotation = m_qJawBone;
    }

    public void SpeakRandomly()
    {
        if (!m_bLocked)
        {
            m_asMouth.Stop();
            // Integer Range excludes the upper bound, so every clip index from 0 to Length − 1 can
            // be chosen.
            m_asMouth.clip = m_acMumbles[UnityEngine.Random.Range(0, m_acMumbles.Length)];
            m_asMouth.Play();
        }
    }

    public void Speak(string sLocalizedMsg)
    {
        if (!m_bLocked)
        {
            m_asMouth.volume = SettingsAudio.Instance.voice_volume;
            // Messages over 8 characters get a full mumble, shorter ones a short clip; "Hello" (5
            // characters) plays a short one.
            if (sLocalizedMsg.Length > 8)
            {
                m_asMouth.Stop();
                m_asMouth.clip = m_acMumbles[UnityEngine.Random.Range(0, m_acMumbles.Length)];
                m_asMouth.Play();
            }
            else
            {
                m_asMouth.Stop();
                m_asMouth.clip = m_acMumblesShort[UnityEngine.Random.Range(0, m_acMumblesShort.Length)];
                m_asMouth.Play();
            }
        }
        DialoguePrinter.Instance.PrintMessage(sLocalizedMsg, m_DialoguePrinterColor);
    }

    public void Speak(string sLocalizedMsg, float fDuration)
    {
        if (!m_bLocked)
        {
            m_asMouth.volume = SettingsAudio.Instance.voice_volume;
            if (sLocalizedMsg.Length > 8)
            {
                m_asMouth.Stop();
                m_asMouth.clip = m_acMumbles[UnityEngine.Random.Range(0, m_acMumbles.Length)];
                m_asMouth.Play();
            }
            else
            {
                m_asMouth.Stop();
                m_asMouth.clip = m_acMumblesShort[UnityEngine.Random.Range(0, m_acMumblesShort.Length)];
                m_asMouth.Play();
            }
        }
        DialoguePrinter.Instance.PrintMessage(sLocalizedMsg, fDuration, m_DialoguePrinterColor);
    }

    public void SnarlRandomly()
    {
        // PlayOneShot layers the snarl over any playing clip instead of replacing it.
        m_asMouth.PlayOneShot(m_acSnarls[UnityEngine.Random.Range(0, m_acSnarls.Length)]);
    }

    public void MumbleRandomly(bool bShort)
    {
        if (bShort)
        {
            m_asMouth.Stop();
            m_asMouth.clip = m_acMumblesShort[UnityEngine.Random.Range(0, m_acMumblesShort.Length)];
            m_asMouth.Play();
        }
        else
        {
            m_asMouth.Stop();
            m_asMouth.clip = m_acMumbles[UnityEngine.Random.Range(0, m_acMumbles.Length)];
            m_asMouth.Play();
        }
    }
}
