/*
 * Drives the visual settings panel. Half a second after Start it initializes the eight dropdowns,
 * sets the draw-distance slider range, hooks both sliders, loads SettingsVisuals and copies its
 * values into the widgets. Draw distance and V-Sync changes call Apply, while brightness calls
 * ApplyBrightnessOnly. Saving happens on Escape or OnBack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.Dark;

public class GUISettingsVisuals : MonoBehaviour
{
    [SerializeField] private Slider m_Slider_DrawDistance = null;
    [SerializeField] private Slider m_Slider_Brightness = null;

    [SerializeField] private GUIResolutionDropdown m_DropDown_Resolution = null;
    [SerializeField] private GUIFullscreenModeDropdown m_DropDown_FSMode = null;
    [SerializeField] private GUIQualityDropdown m_DropDown_Quality = null;
    [SerializeField] private GUIPostProcessQualityDropdown m_DropDown_PP = null;
    [SerializeField] private GUITextureQualityDropdown m_DropDown_TextureQuality = null;
    [SerializeField] private GUILampShadowsDropdown m_DropDown_LampShadowsMode = null;
    [SerializeField] private GUIShadowsQualityDropdown m_DropDown_ShadowQuality = null;
    [SerializeField] private GUIAntialiasingDropdown m_DropDown_AA = null;

    [SerializeField] private SwitchManager m_Switch_VSync = null;


    /// <summary>
    /// Null until Init runs. Escape and OnBack fetch it on demand.
    /// </summary>
    private SettingsVisuals m_SV = null;

    private void Start()
    {
        StartCoroutine(CR_Init());
    }

    private void Update()
    {
        // Escape saves visual settings, fetching the singleton first if Init has not yet run.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (m_SV == null)
                m_SV = SettingsVisuals.Instance;

            if (m_SV != null)
                m_SV.Save();
            else
                Debug.Log("Exception: still no SettingsVisuals available.");
        }
    }

    private void Init()
    {
        m_SV = SettingsVisuals.Instance;

        m_DropDown_Resolution.Init();
        m_DropDown_FSMode.Init();
        m_DropDown_Quality.Init();
        m_DropDown_PP.Init();
        m_DropDown_TextureQuality.Init();
        m_DropDown_LampShadowsMode.Init();
        m_DropDown_ShadowQuality.Init();
        m_DropDown_AA.Init();

        // The slider maximum comes from SettingsVisuals, and the minimum is fixed at 150.
        m_SV.GetDrawDistanceRange(out float drawDist_min, out float drawDist_max);
        m_Slider_DrawDistance.minValue = 150.0F;
        m_Slider_DrawDistance.maxValue = drawDist_max;
        m_Slider_DrawDistance.onValueChanged.AddListener(delegate { OnSliderChanged(m_Slider_DrawDistance); });

        m_Slider_Brightness.onValueChanged.AddListener(delegate { OnSliderChanged(m_Slider_Brightness); });

        // Load runs after the dropdowns and slider range are set up, then RefreshFromSettings
        // shows the loaded values.
        m_SV.Load();
        RefreshFromSettings();
    }

    public void RefreshFromSettings()
    {
        if (m_SV != null)
        {
            m_DropDown_Resolution.SetSelection(m_SV.resolution);

            m_DropDown_FSMode.SetSelection(m_SV.fullscreen_mode);

            m_DropDown_PP.SetSelection(m_SV.postprocess_quality);

            // The quality dropdown shows Unity's current QualitySettings level rather than a
            // SettingsVisuals field.
            m_DropDown_Quality.SetSelection(QualitySettings.GetQualityLevel());

            m_DropDown_TextureQuality.SetSelection(m_SV.master_texture_limit);

            m_DropDown_LampShadowsMode.SetSelection(m_SV.lamp_shadows_mode);

            m_DropDown_ShadowQuality.SetSelection(m_SV.shadow_quality);

            m_DropDown_AA.SetSelection(m_SV.aa_mode);

            // The draw-distance slider shows the camera far clip value.
            m_Slider_DrawDistance.SetValueWithoutNotify(m_SV.camera_far_clip);

            m_Slider_Brightness.SetValueWithoutNotify(m_SV.brightness);

            m_Switch_VSync.isOn = m_SV.vsync;
            m_Switch_VSync.Refresh();
        }
    }

    public void OnSliderChanged(Slider s)
    {
        if (s == m_Slider_DrawDistance)
        {
            // Returns right after Apply, so a draw-distance change never reaches the brightness
            // branch.
            m_SV.camera_far_clip = s.value;
            m_SV.Apply();
            return;
        }

        if (s == m_Slider_Brightness)
        {
            m_SV.brightness = s.value;
            // Brightness changes use the narrower ApplyBrightnessOnly path instead of Apply.
            m_SV.ApplyBrightnessOnly();
        }
    }

    public void OnSwitchOn(Button b)
    {
        // Only a button named "V-Sync" changes anything.
        if(b.name == "V-Sync")
        {
            m_SV.vsync = true;
            m_SV.Apply();
        }
    }

    public void OnSwitchOff(Button b)
    {
        if (b.name == "V-Sync")
        {
            m_SV.vsync = false;
            m_SV.Apply();
        }
    }

    public void OnBack()
    {
        if (m_SV == null)
            m_SV = SettingsVisuals.Instance;

        m_SV.Save();
    }

    private IEnumerator CR_Init()
    {
        yield return new WaitForSecondsRealtime(0.5F);

        Init();
    }
}
