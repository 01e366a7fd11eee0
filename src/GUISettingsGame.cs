/*
 * Drives the game settings panel. Half a second after Start it loads the SettingsGame singleton,
 * initializes the language dropdown, hooks the field-of-view slider and copies the stored values
 * into four switches and the slider. Switch and slider handlers write the matching field and call
 * Apply at once, while saving happens only on Escape or OnBack. Restoring defaults resets every
 * settings group through Settings.Instance and then makes the visuals, audio and controls panels
 * among the parent's children reload their widgets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.Dark;

public class GUISettingsGame : MonoBehaviour
{
    [SerializeField] private GUILanguageDropdown m_DropDown_Language = null;

    [SerializeField] private SwitchManager m_Switch_Mumble = null;
    [SerializeField] private SwitchManager m_Switch_AutoSave = null;
    [SerializeField] private SwitchManager m_Switch_ErrorBox = null;
    [SerializeField] private SwitchManager m_Switch_FPS = null;

    [SerializeField] private Slider m_Slider_FieldOfView = null;

    /// <summary>
    /// Null until Init runs. Escape and OnBack fetch it on demand.
    /// </summary>
    private SettingsGame m_SG = null;

    private void Start()
    {
        StartCoroutine(CR_Init());
    }

    private void Update()
    {
        // Escape saves game settings, fetching the singleton first if Init has not yet run.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (m_SG == null)
                m_SG = SettingsGame.Instance;

            if (m_SG != null)
                m_SG.Save();
            else
                Debug.Log("Exception: still no SettingsGame available.");
        }
    }

    private void Init()
    {
        m_SG = SettingsGame.Instance;

        // initialize the SettingsGame Singleton
        m_SG.Load();

        m_DropDown_Language.Init();

        // Added once. RefreshFromSettings uses SetValueWithoutNotify, so showing the stored value
        // does not call Apply.
        m_Slider_FieldOfView.onValueChanged.AddListener(delegate { OnSliderChanged(m_Slider_FieldOfView); });

        RefreshFromSettings();
    }

    public void RefreshFromSettings()
    {
        if (m_SG != null)
        {
            m_Switch_Mumble.isOn = m_SG.silent_protagonist;
            m_Switch_Mumble.Refresh();
            m_Switch_AutoSave.isOn = m_SG.auto_save;
            m_Switch_AutoSave.Refresh();
            m_Switch_ErrorBox.isOn = m_SG.show_error_box;
            m_Switch_ErrorBox.Refresh();
            m_Switch_FPS.isOn = m_SG.show_fps;
            m_Switch_FPS.Refresh();

            m_Slider_FieldOfView.SetValueWithoutNotify(m_SG.field_of_view);
        }
    }

    /// <summary>
    /// Sibling panels are found with GetComponentInChildren on the parent. Each panel must be
    /// there, or that lookup yields null and the refresh call throws.
    /// </summary>
    public void OnRestoreDefaultSettings()
    {
        Settings.Instance.RestoreDefaultAll();

        RefreshFromSettings();

        // refresh visuals settings
        transform.parent.GetComponentInChildren<GUISettingsVisuals>().RefreshFromSettings();

        // refresh audio settings
        transform.parent.GetComponentInChildren<GUISettingsAudio>().RefreshFromSettings();

        // refresh controls settings
        transform.parent.GetComponentInChildren<GUISettingsControls>().RefreshFromSettings();
    }

    public void OnSliderChanged(Slider s)
    {
        if (s == m_Slider_FieldOfView)
        {
            // Field of view is stored as the raw slider value, with no scaling.
            m_SG.field_of_view = s.value;
        }

        m_SG.Apply();
    }

    /// <summary>
    /// Chooses the setting by the button's GameObject name. Unknown names change nothing.
    /// </summary>
    public void OnSwitchOn(Button b)
    {
        if(b.name == "SilentProtagonist")
        {
            m_SG.silent_protagonist = true;
            m_SG.Apply();
            return;
        }

        if(b.name == "AutoSave")
        {
            m_SG.auto_save = true;
            m_SG.Apply();
            return;
        }

        if(b.name == "ShowErrorBox")
        {
            m_SG.show_error_box = true;
            m_SG.Apply();
            return;
        }

        if(b.name == "FPSCounter")
        {
            m_SG.show_fps = true;
            m_SG.Apply();
            return;
        }

    }

    public void OnSwitchOff(Button b)
    {
        if (b.name == "SilentProtagonist")
        {
            m_SG.silent_protagonist = false;
            m_SG.Apply();
            return;
        }

        if (b.name == "AutoSave")
        {
            m_SG.auto_save = false;
            m_SG.Apply();
            return;
        }

        if (b.name == "ShowErrorBox")
        {
            m_SG.show_error_box = false;
            m_SG.Apply();
            return;
        }

        if (b.name == "FPSCounter")
        {
            m_SG.show_fps = false;
            m_SG.Apply();
            return;
        }

    }

    public void OnBack()
    {
        if (m_SG == null)
            m_SG = SettingsGame.Instance;

        m_SG.Save();
    }

    private IEnumerator CR_Init()
    {
        yield return new WaitForSecondsRealtime(0.5F);

        Init();
    }
}
