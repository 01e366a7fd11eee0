/*
 * Binds four volume sliders to the SettingsAudio singleton, which stores each volume as a 0–1
 * value while the sliders run from 0 to 100. Setup waits half a real-time second, then hooks the
 * slider listeners, loads saved JSON from PlayerPrefs and writes the values into the sliders
 * without raising change events. Each slider change applies at once. Saving happens on Escape or
 * when OnBack is received.
 */
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.Dark;
using System.Collections;
using TMPro;
using UnityEngine.Events;

public class GUISettingsAudio : MonoBehaviour
{
    [SerializeField] private Slider                   m_Slider_MasterVolume = default;
    [SerializeField] private Slider                   m_Slider_SFXVolume = default;
    [SerializeField] private Slider                   m_Slider_VoiceVolume = default;
    [SerializeField] private Slider                   m_Slider_StepsVolume = default;

    private SettingsAudio m_SA;

    private void Start()
    {
        StartCoroutine(CR_Init());
    }

    private void Update()
    {
        // Escape can arrive before Init has run, so Save fetches the singleton itself.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Save();
        }
    }

    private void Init()
    {
        m_SA = SettingsAudio.Instance;

        // Each listener ignores the new value and passes its own slider, so OnSliderChanged can
        // tell which volume to set.
        m_Slider_MasterVolume.onValueChanged.AddListener((float a) =>
        {
            OnSliderChanged(m_Slider_MasterVolume);
        });
        m_Slider_SFXVolume.onValueChanged.AddListener((float a) =>
        {
            OnSliderChanged(m_Slider_SFXVolume);
        });
        m_Slider_VoiceVolume.onValueChanged.AddListener((float a) =>
        {
            OnSliderChanged(m_Slider_VoiceVolume);
        });
        m_Slider_StepsVolume.onValueChanged.AddListener((float a) =>
        {
            OnSliderChanged(m_Slider_StepsVolume);
        });

        Load();
        RefreshFromSettings();
    }

    public void RefreshFromSettings()
    {
        if (m_SA != null)
        {
            // SetValueWithoutNotify keeps these writes from calling OnSliderChanged and Apply; a
            // stored 0.8 shows as 80.
            m_Slider_MasterVolume.SetValueWithoutNotify(m_SA.master_volume * 100);
            m_Slider_SFXVolume.SetValueWithoutNotify(m_SA.sfx_volume * 100);
            m_Slider_VoiceVolume.SetValueWithoutNotify(m_SA.voice_volume * 100);
            m_Slider_StepsVolume.SetValueWithoutNotify(m_SA.steps_volume * 100);
        }
    }

    public void OnSliderChanged(Slider s)
    {
        if (s == m_Slider_MasterVolume)
        {
            // A slider value of 75 stores 0.75.
            m_SA.master_volume = (s.value) / 100;
        }
        else if (s == m_Slider_SFXVolume)
        {
            m_SA.sfx_volume = (s.value) / 100;
        }
        else if (s == m_Slider_VoiceVolume)
        {
            m_SA.voice_volume = (s.value) / 100;
        }
        else if (s == m_Slider_StepsVolume)
        {
            m_SA.steps_volume = (s.value) / 100;
        }

        m_SA.Apply();
    }

    public void OnBack()
    {
        Save();
    }

    private IEnumerator CR_Init()
    {
        // The real-time wait still finishes when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(0.5f);

        Init();
    }

    private void Save()
    {
        if (m_SA == null)
        {
            m_SA = SettingsAudio.Instance;
        }

        if (m_SA != null)
        {
            m_SA.Save();
        }
        else
        {
            Debug.Log("Exception: still no SettingsAudio available.");
        }
    }

    private void Load()
    {
        Debug.Log("SettingsAudio.Load");
        // With no saved key, the singleton keeps its current values.
        if (PlayerPrefs.HasKey("SettingsAudio_Data"))
        {
            string content = PlayerPrefs.GetString("SettingsAudio_Data");
            m_SA.FromJson(content);
        }
    }
}
