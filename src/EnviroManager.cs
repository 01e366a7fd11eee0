/*
 * Drives environment state from game time. On each time-change callback it integrates wetness from
 * rain intensity and snow cover from the forecast and period limits, sets the day of year, and
 * eases temperature toward a day or night target. Changes go out as global shader values, to child
 * MaterialWetness and MaterialSnowness components, to the MicroSplat grass tint and to Vegetation
 * Studio item settings. Child setup components are collected in Awake and matched to vegetation
 * items by name. Grass items whose alpha cutoff crosses a disable threshold are queued and toggled
 * one per frame in Update, and OnDestroy resets spawn flags, plants, wetness and snow.
 */
using System.Collections.Generic;
using AwesomeTechnologies.VegetationSystem;
using DigitalRuby.WeatherMaker;
using UnityEngine;

public class EnviroManager : MonoBehaviour, ITimeHasChangedListener
{
	[Header("Settings")]
	[SerializeField]
	[Range(1f, 365f)]
	private int m_iDayOfYear = 120;

	[SerializeField]
	public AnimationCurve m_cDryOverTemperature;

	[SerializeField]
	public AnimationCurve m_cSnowOverYear;

	[SerializeField]
	public MicroSplatPropData m_MircroSplatPropData;

	[SerializeField]
	private float m_fMaxWetnessTimeMinutes = 20f;

	[SerializeField]
	private float m_fZeroWetnessTimeMinutes = 60f;

	/// <summary>
	/// Not serialized; sets how fast snow builds at a snow power of 1 and also how fast it melts.
	/// </summary>
	private float m_fMaxSnownessTimeMinutes = 20f;

	[SerializeField]
	private int m_iGrassTintID = 33;

	[SerializeField]
	public Gradient m_GrassTintOverYear;

	[SerializeField]
	private bool m_bDebugLog;

	[SerializeField]
	private float m_fSnowPower;

	[SerializeField]
	private float m_fWetness;

	[SerializeField]
	private float m_fFloodness;

	/// <summary>
	/// Toggled by ToggleFastSeasons; while set, Update advances the day itself and TimeHasChanged
	/// stops overwriting it.
	/// </summary>
	private bool m_bFastSeasons;

	private Color m_cSnowColor = new Color(0.95f, 0.95f, 0.95f, 1f);

	private float m_fDaySkip;

	private float m_fSnowness;

	/// <summary>
	/// -1 never equals a day the code produces, so the first UpdateSeasons call always refreshes.
	/// </summary>
	private int m_iPreviousDayOfYear = -1;

	private VegetationSystemPro m_VSP;

	private WeatherMakerFallingParticleScript3D m_WM_RainEffect;

	private float m_fDayTemperature = 20f;

	private float m_fNightTemperature = 10f;

	private float m_fCurrentTemperature = 15f;

	/// <summary>
	/// Gathered from children once in Awake; children added later are not picked up.
	/// </summary>
	private MaterialWetness[] m_MatWetnesses;

	private MaterialSnowness[] m_MatSnownesses;

	private SeasonPlantSetup[] m_SeasonPlantSetups;

	private SeasonVSGrassSetup[] m_SeasonVSGrassSetups;

	private SeasonVSTreeSetup[] m_SeasonVSTreeSetups;

	/// <summary>
	/// Every vegetation item from all packages; a non-empty list doubles as the "already
	/// initialized" flag for InitVegeStudioInfos.
	/// </summary>
	private List<VegetationItemInfoPro> m_Infos = new List<VegetationItemInfoPro>();

	/// <summary>
	/// Pending grass toggles; Update applies at most one entry from each list per frame.
	/// </summary>
	private List<SeasonVSGrassSetup> m_VGSToDisable = new List<SeasonVSGrassSetup>();

	private List<SeasonVSGrassSetup> m_VGSToEnable = new List<SeasonVSGrassSetup>();

	/// <summary>
	/// Assigned in Awake, so the most recently awoken instance wins.
	/// </summary>
	public static EnviroManager Instance;

	public float GetSetSnowness
	{
		get
		{
			return m_fSnowness;
		}
		set
		{
			// Does not push the value to shaders; that waits for RefreshSnowness or a later snow
			// change.
			m_fSnowness = value;
		}
	}

	public System.Action OnTemperatureChanged { get; set; }

	public System.Action OnEnviroDateSet { get; set; }

	public int DayOfYear
	{
		get
		{
			return m_iDayOfYear;
		}
		set
		{
			m_iDayOfYear = Mathf.Clamp(value, 1, 365);
		}
	}

	public float MaxWetnessTimeMinutes
	{
		get
		{
			return m_fMaxWetnessTimeMinutes;
		}
		set
		{
			m_fMaxWetnessTimeMinutes = value;
		}
	}

	public float ZeroWetnessTimeMinutes
	{
		get
		{
			return m_fZeroWetnessTimeMinutes;
		}
		set
		{
			m_fZeroWetnessTimeMinutes = value;
		}
	}

	public bool DebugTesting
	{
		get
		{
			return m_bDebugLog;
		}
		set
		{
			m_bDebugLog = value;
		}
	}

	public float Wetness
	{
		get
		{
			return m_fWetness;
		}
		set
		{
			// Plain assignment with no refresh; ForceWetness is the path that also updates shaders
			// and materials.
			m_fWetness = value;
		}
	}

	public float Flodness
	{
		get
		{
			return m_fFloodness;
		}
		set
		{
			m_fFloodness = value;
		}
	}

	public float CurrentTemperature => m_fCurrentTemperature;

	private void Awake()
	{
		Instance = this;
		m_MatWetnesses = GetComponentsInChildren<MaterialWetness>();
		m_MatSnownesses = GetComponentsInChildren<MaterialSnowness>();
		m_SeasonPlantSetups = GetComponentsInChildren<SeasonPlantSetup>();
		m_SeasonVSGrassSetups = GetComponentsInChildren<SeasonVSGrassSetup>();
		m_SeasonVSTreeSetups = GetComponentsInChildren<SeasonVSTreeSetup>();
		// May find nothing this early; Start and RefreshSeasons call it again while m_Infos is
		// still empty.
		InitVegeStudioInfos();
	}

	private void Start()
	{
		// Registers for TimeHasChanged, which drives all wetness, snow, season and temperature
		// updates.
		TimeController.Instance.SubscribeTimeHasChangedListener(this);
		InitVegeStudioInfos();
		// The rain effect is found by child name; its Intensity feeds both wetness and the rain
		// shader global.
		m_WM_RainEffect = WeatherMakerScript.Instance.GetComponentInChildren<WeatherMakerPrecipitationManagerScript>().transform.Find("Rain").GetComponent<WeatherMakerFallingParticleScript3D>();
		RefreshSnowness();
	}

	private void Update()
	{
		if (m_bFastSeasons)
		{
			// At 16 per real second a day passes about every 1/16 s; any remainder is dropped
			// rather than carried over.
			m_fDaySkip += Time.deltaTime * 16f;
			if (m_fDaySkip >= 1f)
			{
				m_fDaySkip = 0f;
				m_iDayOfYear++;
				if (m_iDayOfYear >= 365)
				{
					m_iDayOfYear = 0;
				}
			}
		}
		// Each queue drains one item per frame, so the cache clears in SetVSItem are spread across
		// frames.
		if (m_VGSToDisable.Count > 0)
		{
			SetVSItem(m_VGSToDisable[0].name, bSet: false);
			m_VGSToDisable[0].Disabled = true;
			m_VGSToDisable.RemoveAt(0);
		}
		if (m_VGSToEnable.Count > 0)
		{
			SetVSItem(m_VGSToEnable[0].name, bSet: true);
			m_VGSToEnable[0].Disabled = false;
			m_VGSToEnable.RemoveAt(0);
		}
	}

	private void OnGUI()
	{
		if (m_bDebugLog)
		{
			GUI.Label(new Rect(200f, 200f, 300f, 100f), "Day temp: " + (int)m_fDayTemperature + "\nNight temp: " + (int)m_fNightTemperature + "\nCurrent temp: " + (int)m_fCurrentTemperature);
		}
	}

	private void InitVegeStudioInfos()
	{
		// Returns early once items are cached; with no vegetation items found, every call searches
		// the scene again.
		if (m_Infos.Count > 0)
		{
			return;
		}
		m_VSP = UnityEngine.Object.FindObjectOfType<VegetationSystemPro>();
		if (m_VSP != null)
		{
			foreach (VegetationPackagePro vegetationPackageProList in m_VSP.VegetationPackageProList)
			{
				foreach (VegetationItemInfoPro vegetationInfo in vegetationPackageProList.VegetationInfoList)
				{
					m_Infos.Add(vegetationInfo);
				}
			}
		}
		for (int i = 0; i < m_Infos.Count; i++)
		{
			VegetationItemInfoPro vegetationItemInfoPro = m_Infos[i];
			SeasonVSGrassSetup grassSetup = GetVSGrassSetup(vegetationItemInfoPro.Name);
			if (grassSetup != null)
			{
				// Aligns each grass setup's Disabled flag with the item's current spawn state, so
				// RefreshVegeStudio queues only real changes.
				grassSetup.Disabled = !vegetationItemInfoPro.EnableRuntimeSpawn;
			}
		}
	}

	public void ForceWetness(float fWetness)
	{
		Debug.Log("ForceWetness " + fWetness);
		m_fWetness = fWetness;
		RefreshWetness();
	}

	public void SetSnowPower(float fSnowPower)
	{
		m_fSnowPower = fSnowPower;
	}

	public void SetCurrentTemperature(float temperature)
	{
		m_fCurrentTemperature = temperature;
	}

	private void UpdateWetness(System.TimeSpan deltaTime)
	{
		float totalSeconds = (float)deltaTime.TotalSeconds;
		float fWetness = m_fWetness;
		// Rain raises wetness in proportion to intensity: intensity 1 over 60 s with 20 minutes
		// adds 60 / 1200 = 0.05.
		if (m_WM_RainEffect.Intensity > 0f)
		{
			m_fWetness += m_WM_RainEffect.Intensity * totalSeconds / (m_fMaxWetnessTimeMinutes * 60f);
			if (m_fWetness > 1f)
			{
				m_fWetness = 1f;
			}
		}
		else if (m_fWetness > 0f)
		{
			// With no rain, drying follows the curve: rate 1 over 60 s with 60 minutes removes 60
			// / 3600 ≈ 0.017.
			float dryingRate = m_cDryOverTemperature.Evaluate(CurrentTemperature);
			if (dryingRate > 0f)
			{
				// Clamped at 0 so drying never leaves negative wetness.
				m_fWetness -= dryingRate * totalSeconds / (m_fZeroWetnessTimeMinutes * 60f);
				if (m_fWetness < 0f)
				{
					m_fWetness = 0f;
				}
			}
		}
		// Skips the shader and material refresh for changes of 0.0001 or less.
		if (Mathf.Abs(m_fWetness - fWetness) > 0.0001f)
		{
			RefreshWetness();
		}
	}

	private void UpdateSnowness(System.TimeSpan deltaTime)
	{
		float totalSeconds = (float)deltaTime.TotalSeconds;
		float fSnowness = m_fSnowness;
		// The current time period bounds snow: it builds only up to its max and melts only down to
		// its min.
		float maxSnowness = TimeController.Instance.CurrentTimePeriod.MaxSnowness;
		float minSnowness = TimeController.Instance.CurrentTimePeriod.MinSnowness;
		if (WeatherForecast.Instance.IsSnowing)
		{
			if (m_fSnowness < maxSnowness)
			{
				// Snow power 1 over 60 s adds 60 / 1200 = 0.05 with the fixed 20 minute constant.
				m_fSnowness += m_fSnowPower * totalSeconds / (m_fMaxSnownessTimeMinutes * 60f);
				if (m_fSnowness > maxSnowness)
				{
					m_fSnowness = maxSnowness;
				}
			}
		}
		else if ((WeatherForecast.Instance.IsThawing || (minSnowness <= 0f && maxSnowness <= 0f)) && m_fSnowness > minSnowness)
		{
			// Melts when thawing is forecast or the period allows no snow at all, at a fixed rate
			// not scaled by snow power.
			m_fSnowness -= totalSeconds / (m_fMaxSnownessTimeMinutes * 60f);
			if (m_fSnowness < minSnowness)
			{
				m_fSnowness = minSnowness;
			}
		}
		if (Mathf.Abs(m_fSnowness - fSnowness) > 0.0001f)
		{
			RefreshSnowness();
		}
	}

	public void RefreshWetness()
	{
		if (m_bDebugLog)
		{
			Debug.Log("RefreshWetness " + m_fWetness);
		}
		// The wetness vector carries the value in y, scaled by 0.8, so wetness 0.5 gives 0.4;
		// puddles take the unscaled value.
		Shader.SetGlobalVector("_Global_WetnessParams", new Vector2(0f, m_fWetness * 0.8f));
		Shader.SetGlobalFloat("_Global_PuddleParams", m_fWetness);
		Shader.SetGlobalFloat("_Global_RainIntensity", m_WM_RainEffect.Intensity);
		foreach (MaterialWetness materialWetness in m_MatWetnesses)
		{
			materialWetness.SetWetness(m_fWetness);
		}
	}

	public void RefreshSnowness()
	{
		if (m_bDebugLog)
		{
			Debug.Log("RefreshSnowness " + m_fSnowness);
		}
		Shader.SetGlobalFloat("_Global_SnowLevel", m_fSnowness);
		foreach (MaterialSnowness materialSnowness in m_MatSnownesses)
		{
			materialSnowness.SetSnowness(m_fSnowness);
		}
		// Touches only snow-related vegetation values; the full seasonal pass is
		// RefreshVegeStudio.
		RefreshVegeStudioSnowOnly();
	}

	private void UpdateSeasons()
	{
		if (m_iPreviousDayOfYear != m_iDayOfYear)
		{
			RefreshSeasons();
			m_iPreviousDayOfYear = m_iDayOfYear;
		}
	}

	private void RefreshSeasons()
	{
		InitVegeStudioInfos();
		// Normalized year position; for example, day 120 gives 120 / 356 ≈ 0.337.
		float t = m_iDayOfYear / 356f;
		foreach (SeasonPlantSetup seasonPlantSetup in m_SeasonPlantSetups)
		{
			seasonPlantSetup.Apply(t);
		}
		Color color = m_GrassTintOverYear.Evaluate(t);
		// Keeps the stored alpha and replaces only the RGB with the gradient colour.
		color.a = m_MircroSplatPropData.GetValue(m_iGrassTintID, 0).a;
		m_MircroSplatPropData.SetValue(m_iGrassTintID, 0, color);
		// Pushes the edited prop data out to the MicroSplat objects.
		MicroSplatObject.SyncAll();
		RefreshVegeStudio(t);
	}

	public void TimeHasChanged(System.DateTime currentDateTime)
	{
		System.TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		// Wetness and snow update before the day and seasons, so RefreshSeasons sees the new snow
		// level.
		UpdateWetness(deltaTimeSpan);
		UpdateSnowness(deltaTimeSpan);
		if (!m_bFastSeasons)
		{
			if (TimeController.Instance.TimePeriodsBlocked)
			{
				// Estimates the day as 30 per month plus the day: 15 March gives 30·3 + 15 = 105.
				m_iDayOfYear = 30 * currentDateTime.Month + currentDateTime.Day;
			}
			else
			{
				m_iDayOfYear = TimeController.Instance.CurrentTimePeriod.EnviroDay;
			}
		}
		UpdateSeasons();
		// Temperature moves only for steps between zero and one hour; larger jumps leave it
		// unchanged.
		if (deltaTimeSpan.TotalHours > 0.0 && deltaTimeSpan.TotalHours < 1.0)
		{
			float targetTemperature = m_fDayTemperature;
			if (WeatherMakerDayNightCycleManagerScript.Instance && WeatherMakerUtils.IsNight(WeatherMakerDayNightCycleManagerScript.Instance))
			{
				targetTemperature = m_fNightTemperature;
			}
			// The 0.2 degree dead band stops the temperature from oscillating around the target.
			if (Mathf.Abs(targetTemperature - m_fCurrentTemperature) > 0.2f)
			{
				if (m_fCurrentTemperature < targetTemperature)
				{
					// Moves 7 degrees per in-game hour and stops at the target; a 6 minute step
					// changes it by 360 / 3600 · 7 = 0.7.
					m_fCurrentTemperature += (float)deltaTimeSpan.TotalSeconds / 3600f * 7f;
					if (m_fCurrentTemperature > targetTemperature)
					{
						m_fCurrentTemperature = targetTemperature;
					}
				}
				else
				{
					m_fCurrentTemperature -= (float)deltaTimeSpan.TotalSeconds / 3600f * 7f;
					if (m_fCurrentTemperature < targetTemperature)
					{
						m_fCurrentTemperature = targetTemperature;
					}
				}
				// Fires only when a step was actually taken.
				OnTemperatureChanged?.Invoke();
			}
		}
	}

	public void ToggleFastSeasons()
	{
		m_bFastSeasons = !m_bFastSeasons;
		Debug.Log("Fast Seasons: " + m_bFastSeasons);
	}

	public void SetToCurrentDate()
	{
		System.DateTime currentDateTime = TimeController.Instance.CurrentDate;
		// Uses the same 30-per-month estimate, clamped to 0–365; 31 December gives 391, which
		// becomes 365.
		m_iDayOfYear = 30 * currentDateTime.Month + currentDateTime.Day;
		if (m_iDayOfYear < 0)
		{
			m_iDayOfYear = 0;
		}
		else if (m_iDayOfYear > 365)
		{
			m_iDayOfYear = 365;
		}
		UpdateSeasons();
		OnEnviroDateSet?.Invoke();
	}

	public void SetByTimePeriod(TimePeriodPreset preset, int iTimePeriodID)
	{
		m_iDayOfYear = preset.EnviroDay;
		// Picks fresh random day and night targets each time a period is applied; the current
		// temperature then eases toward them.
		m_fDayTemperature = preset.RandomDayTemperature();
		m_fNightTemperature = preset.RandomNightTemperature();
		UpdateSeasons();
		OnEnviroDateSet?.Invoke();
		if (iTimePeriodID == 2)
		{
			// Invoke looks the method up by name, so renaming UnloadWinterObjects breaks this call
			// without any compile error.
			Invoke("UnloadWinterObjects", 1f);
		}
	}

	private void UnloadWinterObjects()
	{
		Debug.Log("Unloading winter assets");
		Resources.UnloadUnusedAssets();
	}

	private void OnDestroy()
	{
		Debug.Log("Enviro.OnDestroy");
		// Re-enables every item with spawning switched off and clears its cache, so vegetation
		// spawns normally once this object is gone.
		foreach (VegetationItemInfoPro info in m_Infos)
		{
			if (!info.EnableRuntimeSpawn)
			{
				info.EnableRuntimeSpawn = true;
				m_VSP.ClearCache(info.VegetationItemID);
			}
		}
		foreach (SeasonPlantSetup seasonPlantSetup in m_SeasonPlantSetups)
		{
			seasonPlantSetup.OnRestore();
		}
		// Zeroes wetness and snow and pushes them, so global shader values don't keep the last
		// weather.
		m_fWetness = 0f;
		RefreshWetness();
		m_fSnowness = 0f;
		RefreshSnowness();
	}

	/// <summary>
	/// Writes seasonal values into each matching item's shader controller properties. changedPropertyCount counts
	/// the writes so materials are refreshed only when something changed.
	/// </summary>
	private void RefreshVegeStudio(float fYearNormalized)
	{
		int changedPropertyCount = 0;
		for (int i = 0; i < m_Infos.Count; i++)
		{
			VegetationItemInfoPro vegetationItemInfoPro = m_Infos[i];
			SeasonVSGrassSetup grassSetup = GetVSGrassSetup(vegetationItemInfoPro.Name);
			if (grassSetup != null)
			{
				for (int j = 0; j < vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList.Count; j++)
				{
					SerializedControllerProperty serializedControllerProperty = vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[j];
					if (serializedControllerProperty.PropertyName == grassSetup.m_sAlphaCutoffPropertyName)
					{
						// Alpha cutoff also decides visibility: a change in ShouldBeDisabled
						// queues the setup, and Contains keeps each queue free of duplicates.
						serializedControllerProperty.FloatValue = grassSetup.GetAlphaCutoff(fYearNormalized);
						changedPropertyCount++;
						bool shouldBeDisabled = grassSetup.ShouldBeDisabled(serializedControllerProperty.FloatValue);
						if (shouldBeDisabled != grassSetup.Disabled)
						{
							if (shouldBeDisabled)
							{
								if (!m_VGSToDisable.Contains(grassSetup))
								{
									m_VGSToDisable.Add(grassSetup);
								}
							}
							else
							{
								if (m_VGSToEnable.Contains(grassSetup))
								{
									continue;
								}
								m_VGSToEnable.Add(grassSetup);
							}
						}
					}
					else if (serializedControllerProperty.PropertyName == "Dryness")
					{
						serializedControllerProperty.FloatValue = grassSetup.GetDryness(fYearNormalized);
						changedPropertyCount++;
					}
					else if (serializedControllerProperty.PropertyName == "HealthyColorTint" || serializedControllerProperty.PropertyName == "TintColor2")
					{
						serializedControllerProperty.ColorValue = grassSetup.GetHealthyColor(fYearNormalized);
						changedPropertyCount++;
					}
					else if (serializedControllerProperty.PropertyName == "DryColorTint" || serializedControllerProperty.PropertyName == "TintColor1")
					{
						serializedControllerProperty.ColorValue = grassSetup.GetDryColor(fYearNormalized);
						changedPropertyCount++;
					}
				}
			}
			SeasonVSTreeSetup treeSetup = GetVSTreeSetup(vegetationItemInfoPro.Name);
			if (treeSetup != null)
			{
				// Billboards get snow at 0.8 of the snow level, while the shader SnowAmount below
				// uses 0.7.
				vegetationItemInfoPro.BillboardLeafness = treeSetup.GetLeafness(fYearNormalized);
				vegetationItemInfoPro.BillboardLeavesColor = treeSetup.GetBillboardColor(fYearNormalized);
				vegetationItemInfoPro.BillboardSnowColor = m_cSnowColor;
				vegetationItemInfoPro.BillboardSnowAmount = m_fSnowness * 0.8f;
				for (int k = 0; k < vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList.Count; k++)
				{
					SerializedControllerProperty treeControllerProperty = vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k];
					if (treeControllerProperty.PropertyName == "Leafness")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k].FloatValue = treeSetup.GetLeafness(fYearNormalized);
						changedPropertyCount++;
					}
					else if (treeControllerProperty.PropertyName == "Flowerness")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k].FloatValue = treeSetup.GetFlowerness(fYearNormalized);
						changedPropertyCount++;
					}
					else if (treeControllerProperty.PropertyName == "LeafColor1")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k].ColorValue = treeSetup.GetLeafColor1(fYearNormalized);
						changedPropertyCount++;
					}
					else if (treeControllerProperty.PropertyName == "LeafColor2")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k].ColorValue = treeSetup.GetLeafColor2(fYearNormalized);
						changedPropertyCount++;
					}
					else if (treeControllerProperty.PropertyName == "FlowerColor1")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k].ColorValue = treeSetup.GetFlowerColor1(fYearNormalized);
						changedPropertyCount++;
					}
					else if (treeControllerProperty.PropertyName == "FlowerColor2")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k].ColorValue = treeSetup.GetFlowerColor2(fYearNormalized);
						changedPropertyCount++;
					}
					else if (treeControllerProperty.PropertyName == "SnowAmount")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[k].FloatValue = m_fSnowness * 0.7f;
						changedPropertyCount++;
					}
				}
			}
		}
		if (m_VSP != null)
		{
			// The global snow amount uses the unscaled snow level.
			m_VSP.EnvironmentSettings.SnowAmount = m_fSnowness;
		}
		if (changedPropertyCount > 0)
		{
			// m_VSP is dereferenced unguarded; changedPropertyCount can be positive only when infos came from it.
			m_VSP.RefreshMaterials();
		}
	}

	private void RefreshVegeStudioSnowOnly()
	{
		int changedPropertyCount = 0;
		for (int i = 0; i < m_Infos.Count; i++)
		{
			VegetationItemInfoPro vegetationItemInfoPro = m_Infos[i];
			// Only items with a tree setup get snow values; grass is left untouched here.
			if (GetVSTreeSetup(vegetationItemInfoPro.Name) != null)
			{
				vegetationItemInfoPro.BillboardSnowColor = m_cSnowColor;
				vegetationItemInfoPro.BillboardSnowAmount = m_fSnowness * 0.8f;
				for (int j = 0; j < vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList.Count; j++)
				{
					if (vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[j].PropertyName == "SnowAmount")
					{
						vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[j].FloatValue = m_fSnowness * 0.7f;
						changedPropertyCount++;
					}
				}
			}
		}
		if (m_VSP != null)
		{
			m_VSP.EnvironmentSettings.SnowAmount = m_fSnowness;
			// Materials refresh only if some tree item has a SnowAmount property.
			if (changedPropertyCount > 0)
			{
				m_VSP.RefreshMaterials();
			}
		}
	}

	private SeasonVSGrassSetup GetVSGrassSetup(string sName)
	{
		// Linear search matching the GameObject name to the item Name; the first match wins, and
		// null means the item has no seasonal setup.
		foreach (SeasonVSGrassSetup seasonVSGrassSetup in m_SeasonVSGrassSetups)
		{
			if (seasonVSGrassSetup.name == sName)
			{
				return seasonVSGrassSetup;
			}
		}
		return null;
	}

	private SeasonVSTreeSetup GetVSTreeSetup(string sName)
	{
		foreach (SeasonVSTreeSetup seasonVSTreeSetup in m_SeasonVSTreeSetups)
		{
			if (seasonVSTreeSetup.name == sName)
			{
				return seasonVSTreeSetup;
			}
		}
		return null;
	}

	public VegetationSystemPro GetVegetationSystemPro()
	{
		return m_VSP;
	}

	private void SetVSItem(string sItemInfoName, bool bSet)
	{
		// Toggles every item whose Name matches and clears each one's cache so the change takes
		// effect.
		foreach (VegetationItemInfoPro info in m_Infos)
		{
			if (info.Name == sItemInfoName)
			{
				info.EnableRuntimeSpawn = bSet;
				m_VSP.ClearCache(info.VegetationItemID);
				Debug.Log("Enviro setting '" + sItemInfoName + "' " + bSet);
			}
		}
	}
}
