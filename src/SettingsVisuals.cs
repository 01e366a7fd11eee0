/*
 * Holds the game's graphics settings, loads named quality presets from JSON and pushes the chosen
 * values into Unity and the rendering add-ons. The constructor registers the object as Instance,
 * captures the live screen state and fills the preset list, taking an external file beside the
 * game's data folder when it exists and the Resources asset otherwise. SetByQuality copies either
 * a preset or the custom JSON stored in PlayerPrefs into the public fields, then Apply writes
 * those fields to the camera, post-processing, vegetation, shadows and anti-aliasing. Save and
 * Load persist the values as separate PlayerPrefs keys. Presets must be loaded before SetByQuality
 * or FromJson runs, because both look them up by quality level name.
 */
using System.Collections.Generic;
using UnityEngine;
using AwesomeTechnologies.VegetationSystem;
using AwesomeTechnologies.VegetationStudio;
using Tayx.Graphy;
using UnityEngine.Rendering.PostProcessing;
using DigitalRuby.WeatherMaker;

public class SettingsVisuals
{
	/// <summary>
	/// In every enum here, _MAX only ends the string-parsing loops at the bottom of the class and
	/// is never a real setting.
	/// </summary>
	public enum AAMode
	{
		Off,
		FXAA,
		TAAEB,
		TAAEBSMAA,
		_MAX
	}

	public enum LampShadowsMode
	{
		Off,
		Single,
		All,
		_MAX
	}

	public enum ShadowQuality
	{
		Off,
		Low,
		Medium,
		High,
		Ultra,
		_MAX
	}

	public enum PostProcessQuality
	{
		Off,
		Low,
		Medium,
		High,
		_MAX
	}

	/// <summary>
	/// Working values: presets, FromJson, RestoreDefault and Load write these fields, and Apply
	/// reads them.
	/// </summary>
	public PostProcessQuality postprocess_quality = PostProcessQuality.High;
	public LampShadowsMode lamp_shadows_mode = LampShadowsMode.Single;
	public ShadowQuality shadow_quality = ShadowQuality.High;
	public AAMode aa_mode = AAMode.TAAEB;
	/// <summary>
	/// Copied to QualitySettings.masterTextureLimit, where 0 means full-resolution textures and
	/// higher values drop mip levels.
	/// </summary>
	public int master_texture_limit = 0;
	public float camera_far_clip = 800.0f;
	/// <summary>
	/// Carried through unchanged and read back through GetCurrentCTSMode; an empty preset value is
	/// replaced with "Medium".
	/// </summary>
	public string cts_mode = "Medium";
	public bool ngss = true;
	public bool vsync = true;

	public Resolution resolution;
	public FullScreenMode fullscreen_mode;

	public float brightness = 50.0f;

	/// <summary>
	/// Keeps the vegetation cell preload in Apply to one run per instance.
	/// </summary>
	private bool m_bVegatationCellsPreloaded = false;

	/// <summary>
	/// The index equals Unity's quality level, so SetByQuality(int) needs a level within 0–6, and
	/// each name must match a preset name in the JSON.
	/// </summary>
	public static string[] ms_sQualityLevelNames = new string[]{ "VeryLow", "Low", "Medium", "High", "VeryHigh", "Ultra", "Hyper" };

	/// <summary>
	/// The PlayerPrefs keys used by Save, Load, SetByQuality and RestoreDefault.
	/// </summary>
	private const string SettingsVisualQualityLevel = "SettingsVisual_QualityLevel";
	private const string SettingsVisualVSync = "SettingsVisual_VSync";
	private const string SettingsVisualFullscreenMode = "SettingsVisual_FullscreenMode";
	private const string SettingsVisualMTL = "SettingsVisual_MTL";
	private const string SettingsVisualData = "SettingsVisual_Data";
	private const string SettingsVisualBrightness = "SettingsVisual_Brightness";
	private const string SettingsVisualResolution = "SettingsVisual_Resolution";

    private List<SettingsVisualsPresetData> m_Presets = new List<SettingsVisualsPresetData>();

    /// <summary>
    /// Relative to Application.dataPath, which the constructor prepends, so the file sits in a
    /// Data/Config folder beside the data folder.
    /// </summary>
    private string m_sExternalPath = "/../Data/Config/";
    private string m_sExternalFilename = "Visuals.txt";

    /// <summary>
    /// A Resources path, given without a file extension as Resources.Load expects.
    /// </summary>
    private string m_sInternalPath = "Data/Config/Visuals";

    /// <summary>
    /// Points to the most recently constructed instance.
    /// </summary>
    public static SettingsVisuals Instance = null;

	/// <summary>
	/// The upper clamp for the camera far clip. Load raises it to the largest preset value; if no
	/// presets load, it stays 10 and Apply cuts every far clip down to 10.
	/// </summary>
	private float m_fHighestFarClip = 10f;

    public SettingsVisuals()
    {
        Instance = this;

        m_sExternalPath = Application.dataPath + m_sExternalPath;

        Init();
    }

    private void Init()
    {
        // Seeds resolution, vsync and fullscreen from the running display, so Apply has real
        // values even if Load never runs.
        resolution = Screen.currentResolution;

        vsync = QualitySettings.vSyncCount > 0;

        fullscreen_mode = Screen.fullScreenMode;

        // The external file takes priority; the built-in asset is read only when no external file
        // exists.
        if (InitExternal() == false)
        {
            InitInternal();
        }

	}

    private bool InitExternal()
    {
        if (System.IO.File.Exists(m_sExternalPath + m_sExternalFilename))
        {
            var sr = new System.IO.StreamReader(m_sExternalPath + m_sExternalFilename);
            string strJson = sr.ReadToEnd();
            // Expects an object with a "presets" array whose entries carry the string fields of
            // SettingsVisualsPresetData.
            var data = JsonUtility.FromJson<SettingsVisualsData>(strJson);

            Load(data);

            return true;
        }
        return false;
    }

    private void InitInternal()
    {
        TextAsset textFile = (TextAsset)Resources.Load(m_sInternalPath);
        if (textFile != null)
        {
            SettingsVisualsData data = JsonUtility.FromJson<SettingsVisualsData>(textFile.text);
            Load(data);
        }
    }

    /// <summary>
    /// Appends to the list rather than replacing it, and records the largest far clip; presets of
    /// "300" and "800" leave m_fHighestFarClip at 800.
    /// </summary>
    private void Load(SettingsVisualsData data)
    {
        for (int i = 0; i < data.presets.Count; i++)
        {
            m_Presets.Add(data.presets[i]);
            float fFarClip = Utils.GetFloat(data.presets[i].camera_far_clip);
            if (fFarClip > m_fHighestFarClip)
            {
                m_fHighestFarClip = fFarClip;
            }
        }
        Debug.Log("Visual preset count: " + m_Presets.Count);
        Debug.Log("Highest far clip: " + m_fHighestFarClip);
    }

    /// <summary>
    /// Names that the FromString helpers don't recognise fall back to each helper's default.
    /// </summary>
    private void SetupFromPreset(SettingsVisualsPresetData data)
    {
        camera_far_clip = Utils.GetFloat(data.camera_far_clip);
        postprocess_quality = PostProcessQualityFromString(data.post_process_quality);
        shadow_quality = ShadowQualityFromString(data.shadow_quality);
        lamp_shadows_mode = LampShadowsModeFromString(data.lamp_shadows_mode);
        aa_mode = AAModeFromString(data.aa_mode);
        cts_mode = data.cts_mode;
        if (cts_mode == null || cts_mode == "")
        {
            cts_mode = "Medium";
            Debug.Log("Emergency cts mode override");
        }
        ngss = Utils.IsOn(data.ngss);

        // A preset cannot switch post-processing fully off; Off is raised to Low.
        if (postprocess_quality == PostProcessQuality.Off)
        {
            postprocess_quality = PostProcessQuality.Low;
        }

        Debug.Log("Preset: " + data.name + "\n" +
                  string.Format("camera_far_clip: {0}\n", camera_far_clip) +
                  string.Format("postprocess_quality: {0}\n", postprocess_quality) +
                  string.Format("lamp_shadows_mode: {0}\n", lamp_shadows_mode) +
                  string.Format("shadow_quality: {0}\n", shadow_quality) +
                  string.Format("ngss: {0}\n", ngss) +
                  string.Format("aa: {0}\n", aa_mode) +
                  string.Format("resolution: {0}", resolution));
    }

    /// <summary>
    /// Exact, case-sensitive match that returns null when no preset has the name; SetupFromPreset
    /// and FromJson read fields of the result directly.
    /// </summary>
    private SettingsVisualsPresetData GetPresetByName(string sName)
    {
        foreach (SettingsVisualsPresetData data in m_Presets)
        {
            if (data.name == sName)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Calls SetResolution only when the width, height or refresh rate differs from the current
    /// screen and the exact triple appears in Screen.resolutions.
    /// </summary>
    private void TryToApplyResolution()
    {
        Resolution currentR = Screen.currentResolution;

        if (currentR.width != resolution.width ||
            currentR.height != resolution.height ||
            currentR.refreshRate != resolution.refreshRate)
        {
            if (VerifyResolution())
            {
                Screen.SetResolution(resolution.width, resolution.height, fullscreen_mode, resolution.refreshRate);
                Debug.Log("New resolution applied: " + LogResolution(resolution));
            }
            else
            {
                Debug.Log("Unable to apply resolution: " + LogResolution(resolution));
            }
        }
        else
        {
            Debug.Log("Such resolution is already applied");
        }
    }

    /// <summary>
    /// The order is resolution, vsync and fullscreen, far clip, post-processing, vegetation, crops,
    /// NGSS, textures, lamp shadows, shadow quality and then anti-aliasing; each step runs only
    /// when its target objects are found.
    /// </summary>
    public void Apply()
	{
		Debug.Log( "------ SettingsVisual.Apply() -------" );

        TryToApplyResolution();

        QualitySettings.vSyncCount = vsync ? 1 : 0;
        Screen.fullScreenMode = fullscreen_mode;

        Debug.Log( "vSync: " + vsync + ", Fullscreen: " + fullscreen_mode );

		// Uses CameraController's camera when one exists, otherwise an object named "Main Camera";
		// with neither, this line throws.
		Camera camera = CameraController.Instance != null ? CameraController.Instance.GetComponent<Camera>() : GameObject.Find("Main Camera").GetComponent<Camera>();
		camera.farClipPlane = camera_far_clip;
		// With camera_far_clip 1000 and the highest preset 800, the plane is set to 800.
		if( camera.farClipPlane > m_fHighestFarClip )
		{
			camera.farClipPlane = m_fHighestFarClip;
		}

		if( PostProcessingManager.ms_Instance != null )
        {
			PostProcessingManager.ms_Instance.SetQuality( postprocess_quality );
			PostProcessingManager.ms_Instance.SetBrightness( brightness );
		}

		GameObject goVegetationSystemPro = GameObject.Find( "VegetationSystemPro" );
		if( goVegetationSystemPro )
		{
			VegetationSystemPro vegetationSystemPro = goVegetationSystemPro.GetComponent<VegetationSystemPro>();
			QualityManager qm = goVegetationSystemPro.GetComponent<QualityManager>();
			// Vegetation quality follows Unity's current quality level, not the fields of this
			// class.
			qm.SetQualityLevel( QualitySettings.GetQualityLevel(), true );

			if( m_bVegatationCellsPreloaded == false )
			{
				Debug.Log( "VS.PreloadAllVegetationCells() - start" );
				vegetationSystemPro.PreloadAllVegetationCells();
				Debug.Log( "VS.PreloadAllVegetationCells() - done" );
				m_bVegatationCellsPreloaded = true;
			}
		}

		CropManager crop_manager = CropManager.GetInstance();
		if( crop_manager != null )
		{
			crop_manager.OnNewQualityLevelSet();
		}

		// Apply NGSS.

		NGSS_FrustumShadows ngss_FrustumShadows = camera != null ? camera.GetComponent<NGSS_FrustumShadows>() : null;
		// The ngss flag switches both the camera's frustum shadows and the Sun's directional
		// component.
		if( ngss_FrustumShadows != null )
		{
			ngss_FrustumShadows.enabled = ngss;
		}

		GameObject goSunRoot = GameObject.Find("SunRoot");
		if( goSunRoot != null )
		{
			// Expects a child named "Sun" under SunRoot.
			NGSS_Directional ngss_dir = goSunRoot.transform.Find("Sun").GetComponent<NGSS_Directional>();
			if( ngss_dir != null )
			{
				ngss_dir.enabled = ngss;
			}
		}

		// Apply textures.

		QualitySettings.masterTextureLimit = master_texture_limit;

		// Apply shadows.

		List< LightShadowModeController > list = Utils.FindAllObjectsOfTypeInScene< LightShadowModeController >();
		// Each LightShadowModeController in the scene is refreshed with false.
		foreach( LightShadowModeController lsmc in list )
		{
			lsmc.Refresh(false);
		}

		WeatherMakerScript weatherMakerScript = WeatherMakerScript.Instance;
		NGSS_Directional		originalNGSS = null;
		if( weatherMakerScript != null )
		{
			// Found under the weather object, inactive children included, independently of the Sun
			// lookup above.
			originalNGSS = weatherMakerScript.GetComponentInChildren<NGSS_Directional>( true );
		}

		// Each level rises in distance and map size: Low is hard-only at 25 with 1024 and softness
		// 1.0, Medium 35 with 2048 and 0.9, High 45 with 4096 and 0.3, Ultra 55 with 8192 and 0.2;
		// High and Ultra also turn on cascade blending. Off leaves shadowDistance unchanged.
		if( shadow_quality == ShadowQuality.Off )
		{
			QualitySettings.shadows = UnityEngine.ShadowQuality.Disable;
			if( originalNGSS != null )
			{
				originalNGSS.enabled = false;
			}
        }
		else if( shadow_quality == ShadowQuality.Low )
		{
			QualitySettings.shadows = UnityEngine.ShadowQuality.HardOnly;
			QualitySettings.shadowDistance = 25.0f;
			if( originalNGSS != null )
			{
				originalNGSS.enabled = true;
				originalNGSS.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.e1024;
				originalNGSS.NGSS_CASCADES_BLENDING = false;
				originalNGSS.NGSS_SHADOWS_SOFTNESS = 1.0f;
			}
        }
		else if( shadow_quality == ShadowQuality.Medium )
		{
			QualitySettings.shadows = UnityEngine.ShadowQuality.All;
			QualitySettings.shadowDistance = 35.0f;
			if( originalNGSS != null )
			{
				originalNGSS.enabled = true;
				originalNGSS.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.e2048;
				originalNGSS.NGSS_CASCADES_BLENDING = false;
				originalNGSS.NGSS_SHADOWS_SOFTNESS = 0.9f;
			}
		}
		else if( shadow_quality == ShadowQuality.High )
		{
			QualitySettings.shadows = UnityEngine.ShadowQuality.All;
			QualitySettings.shadowDistance = 45.0f;
			if( originalNGSS != null )
			{
				originalNGSS.enabled = true;
				originalNGSS.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.e4096;
				originalNGSS.NGSS_CASCADES_BLENDING = true;
				originalNGSS.NGSS_SHADOWS_SOFTNESS = 0.3f;
			}
		}
		else if( shadow_quality == ShadowQuality.Ultra )
        {
			QualitySettings.shadows = UnityEngine.ShadowQuality.All;
			QualitySettings.shadowDistance = 55.0f;
			if( originalNGSS != null )
			{
				originalNGSS.enabled = true;
				originalNGSS.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.e8192;
				originalNGSS.NGSS_CASCADES_BLENDING = true;
				originalNGSS.NGSS_SHADOWS_SOFTNESS = 0.2f;
			}
		}

		// AA

		FMAA amaa = camera.GetComponent<FMAA>();
		PostProcessLayer ppl = camera.GetComponent<PostProcessLayer>();
		// Anti-aliasing changes only when the camera has both components. TAAEBSMAA matches TAAEB
		// but adds SMAA on the post-process layer, and FXAA enables only FMAA's fxaa flag.
		if( ppl != null && amaa != null )
		{
			if( aa_mode == AAMode.Off )
			{
				ppl.antialiasingMode = PostProcessLayer.Antialiasing.None;
				amaa.enabled = false;
				amaa.temporal = false;
				amaa.temporalPerPixelOffset = false;
				amaa.temporalMRTOptimization = false;
				amaa.edgeBlur = false;
				amaa.fxaa = false;
			}
			else if( aa_mode == AAMode.FXAA )
			{
				ppl.antialiasingMode = PostProcessLayer.Antialiasing.None;
				amaa.enabled = true;
				amaa.temporal = false;
				amaa.temporalPerPixelOffset = false;
				amaa.temporalMRTOptimization = false;
				amaa.edgeBlur = false;
				amaa.fxaa = true;
			}
			else if( aa_mode == AAMode.TAAEB )
			{
				ppl.antialiasingMode = PostProcessLayer.Antialiasing.None;
				amaa.enabled = true;
				amaa.temporal = true;
				amaa.temporalPerPixelOffset = true;
				amaa.temporalMRTOptimization = true;
				amaa.edgeBlur = true;
				amaa.fxaa = false;
			}
			else if( aa_mode == AAMode.TAAEBSMAA )
			{
				ppl.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
				amaa.enabled = true;
				amaa.temporal = true;
				amaa.temporalPerPixelOffset = true;
				amaa.temporalMRTOptimization = true;
				amaa.edgeBlur = true;
				amaa.fxaa = false;
			}
		}
	}

	/// <summary>
	/// Pushes only the brightness value, without re-running the rest of Apply.
	/// </summary>
	public void ApplyBrightnessOnly()
	{
		if( PostProcessingManager.ms_Instance != null )
		{
			PostProcessingManager.ms_Instance.SetBrightness( brightness );
		}
	}

	public void SetByQuality( int iQualityLevel )
	{
        Debug.Log("Visuals.SetByQuality(" + iQualityLevel + ")");

        // Unity's level is set first, because FromJson reads it to look up the NGSS default.
        QualitySettings.SetQualityLevel(iQualityLevel);

        SetByQuality( ms_sQualityLevelNames[ iQualityLevel ] );
    }

    private void SetByQuality(string sQualityID)
    {
        Debug.Log("Visuals.SetByQuality(" + sQualityID + ")");
        // Once custom JSON has been stored by Save or RestoreDefault, it overrides the preset at
        // every quality level; only ngss still follows the level.
        if (PlayerPrefs.HasKey(SettingsVisualData))
        {
            Debug.Log("and custom preset.");
            string customJson = PlayerPrefs.GetString(SettingsVisualData);
            FromJson(customJson);
        }
        else
        {
			Debug.Log("and default preset.");
            SetupFromPreset(GetPresetByName(sQualityID));
        }
        
        Apply();
    }

    public void RestoreDefault()
    {
        // Level 4 is "VeryHigh" in ms_sQualityLevelNames.
        QualitySettings.SetQualityLevel(4);

        vsync = true;
		fullscreen_mode = FullScreenMode.ExclusiveFullScreen;
		master_texture_limit = 0;
        // These defaults differ from the field initialisers, for example a 600 far clip and Low
        // post-processing.
        camera_far_clip = 600.0f;
		postprocess_quality = PostProcessQuality.Low;
		lamp_shadows_mode = LampShadowsMode.Single;
		shadow_quality = ShadowQuality.High;
		ngss = true;
        brightness = 50.0f;
        aa_mode = AAMode.TAAEB;

        Apply();
        Save();
        PlayerPrefs.SetString(SettingsVisualData, ToJson());
    }

    /// <summary>
    /// Scans every preset; with no presets, fMin stays 100000000 and fMax stays 0.
    /// </summary>
    public void GetDrawDistanceRange(out float fMin, out float fMax)
    {
        fMin = 100000000.0f;
        fMax = 0.0f;

        foreach (SettingsVisualsPresetData data in m_Presets)
        {
            float fFar = Utils.GetFloat(data.camera_far_clip);
            if (fFar < fMin)
            {
                fMin = fFar;
            }
            if (fFar > fMax)
            {
                fMax = fFar;
            }
        }
    }

    public string GetCurrentCTSMode()
    {
        return cts_mode;
    }

    public void FromJson(string sJson)
    {
        Debug.Log(sJson);
        SettingsVisualsPresetData data = JsonUtility.FromJson<SettingsVisualsPresetData>(sJson);

        int qlevel = QualitySettings.GetQualityLevel();
		// ToJson never writes ngss, so it is taken from the preset of the current quality level; a
		// level with no matching preset throws here.
		data.ngss = GetPresetByName(ms_sQualityLevelNames[qlevel]).ngss;
		Debug.Log("Defaulting NGSS to " + data.ngss + " from " + ms_sQualityLevelNames[qlevel]);

        SetupFromPreset(data);
    }

    /// <summary>
    /// Enum values are stored by name so that the FromString helpers can parse them back;
    /// brightness, vsync and the texture limit are saved under their own keys instead.
    /// </summary>
    public string ToJson()
    {
        SettingsVisualsPresetData data = new SettingsVisualsPresetData();
        data.name = "Custom";
        data.camera_far_clip = "" + camera_far_clip;
        data.post_process_quality = "" + postprocess_quality;
        data.lamp_shadows_mode = "" + lamp_shadows_mode;
        data.shadow_quality = "" + shadow_quality;
        data.cts_mode = (cts_mode != null) ? cts_mode : "";
        data.aa_mode = "" + aa_mode;

        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// JsonUtility maps the public string fields by name; numbers and flags are kept as text and
    /// parsed by Utils.
    /// </summary>
    [System.Serializable]
    private class SettingsVisualsPresetData
    {
        public string name;
        public string camera_far_clip;
        public string post_process_quality;
        public string lamp_shadows_mode;
        public string shadow_quality;
        public string cts_mode;
        public string ngss;
        public string aa_mode;
    }

    [System.Serializable]
    private class SettingsVisualsData
    {
        public List<SettingsVisualsPresetData> presets = new List<SettingsVisualsPresetData>();
    }

    /// <summary>
    /// Requires an exact match on width, height and refresh rate.
    /// </summary>
    private bool VerifyResolution()
    {
        Resolution[] allResolutions = Screen.resolutions;
        for (int i = 0; i < allResolutions.Length; i++)
        {
            if (allResolutions[i].width == resolution.width &&
                allResolutions[i].height == resolution.height &&
                allResolutions[i].refreshRate == resolution.refreshRate)
            {
                return true;
            }
        }
        return false;
    }

    public static string LogResolution(Resolution res)
    {
        return res.width + " x " + res.height + " @" + res.refreshRate;
    }

    /// <summary>
    /// Matches the string against each enum name. Unknown or null input falls back to a default,
    /// and every parser here does the same: Low for post-processing, All for lamp shadows, High for
    /// shadows and TAAEB for anti-aliasing.
    /// </summary>
    private static PostProcessQuality PostProcessQualityFromString(string sPPQ)
	{
		for( PostProcessQuality ppq = 0; ppq < PostProcessQuality._MAX; ppq++ )
		{
			if( (ppq + "") == sPPQ )
			{
				return ppq;
			}
		}
		return PostProcessQuality.Low;
	}

	private static LampShadowsMode LampShadowsModeFromString( string sLSM )
	{
		for( LampShadowsMode lsm = 0; lsm < LampShadowsMode._MAX; lsm++ )
		{
			if( (lsm + "") == sLSM )
			{
				return lsm;
			}
		}
		return LampShadowsMode.All;
	}

	private static ShadowQuality ShadowQualityFromString( string sSQ )
	{
		for( ShadowQuality sq = 0; sq < ShadowQuality._MAX; sq++ )
		{
			if( (sq + "") == sSQ )
			{
				return sq;
			}
		}
		return ShadowQuality.High;
	}

	private static AAMode AAModeFromString( string sAA )
	{
		for( AAMode aa = 0; aa < AAMode._MAX; aa++ )
		{
			if( (aa + "") == sAA )
			{
				return aa;
			}
		}
		return AAMode.TAAEB;
	}

	/// <summary>
	/// The resolution is stored through Resolution.ToString, whose "1920 x 1080 @ 60Hz" form is
	/// what Load splits apart.
	/// </summary>
	public void Save()
	{
		Debug.Log("SettingsVisual.Save");

		PlayerPrefs.SetInt( SettingsVisualQualityLevel, QualitySettings.GetQualityLevel() );
		PlayerPrefs.SetInt( SettingsVisualVSync, vsync ? 1 : 0 );
		PlayerPrefs.SetInt( SettingsVisualFullscreenMode, (int) fullscreen_mode );
		PlayerPrefs.SetInt( SettingsVisualMTL, master_texture_limit );
		PlayerPrefs.SetString( SettingsVisualData, ToJson() );
        PlayerPrefs.SetFloat( SettingsVisualBrightness, brightness );
        PlayerPrefs.SetString( SettingsVisualResolution, resolution.ToString() );
    }

	/// <summary>
	/// Brightness, vsync and fullscreen are read before the quality level because SetByQuality
	/// calls Apply, which uses them. The texture limit comes afterwards and overrides the one Apply
	/// set, and the resolution is handled last.
	/// </summary>
	public void Load()
	{
		Debug.Log( "SettingsVisual.Load" );

		if( PlayerPrefs.HasKey( SettingsVisualBrightness ) )
		{
			brightness = PlayerPrefs.GetFloat( SettingsVisualBrightness );
            Debug.Log("Loaded brightness: " + brightness);
		}

		if( PlayerPrefs.HasKey( SettingsVisualVSync ) )
		{
			vsync = PlayerPrefs.GetInt( SettingsVisualVSync ) == 1;
			Debug.Log( "Loaded vSync: " + vsync );
		}

		if( PlayerPrefs.HasKey( SettingsVisualFullscreenMode ) )
        {
			fullscreen_mode = (FullScreenMode) PlayerPrefs.GetInt( SettingsVisualFullscreenMode );
			Debug.Log( "Loaded fullscreen mode: " + fullscreen_mode );
		}

		if( PlayerPrefs.HasKey( SettingsVisualQualityLevel ) )
		{
			int iQL = PlayerPrefs.GetInt( SettingsVisualQualityLevel );
			Debug.Log( "SetQualityLevel(" + iQL + ")" );
			SetByQuality( iQL );
		}

		if( PlayerPrefs.HasKey( SettingsVisualMTL ) )
		{
			int iMTL = PlayerPrefs.GetInt( SettingsVisualMTL );
            Debug.Log("SetTextureQualityLevel(" + iMTL + ")");
			master_texture_limit = iMTL;
			QualitySettings.masterTextureLimit = master_texture_limit;
        }

        if (PlayerPrefs.HasKey(SettingsVisualResolution))
        {
            // "1920 x 1080 @ 60Hz" splits on 'x' into "1920 " and " 1080 @ 60Hz", then on '@' into
            // " 1080 " and " 60Hz"; int.Parse accepts the surrounding spaces once "Hz" is removed.
            string[] splittedRes = PlayerPrefs.GetString(SettingsVisualResolution).Split('x');
            string[] height2Hz = splittedRes[1].Split('@');

            int width = int.Parse(splittedRes[0]);
            int height = int.Parse(height2Hz[0]);
            int hz = int.Parse(height2Hz[1].Replace("Hz", ""));

            resolution.width = width;
            resolution.height = height;
            resolution.refreshRate = hz;

            TryToApplyResolution();
        }
    }
}
