/*
 * Models how wet the player is as a value from 0 to 1. It rises while rain falls on an uncovered
 * player and falls at a rate taken from a temperature curve. Deep submersion or enough wet hours
 * starts this state, which ends once wetness reaches zero. Wet hours are counted as
 * wetness-weighted game hours, and enough of them start the Cold sibling state. Rain exposure is
 * sampled every 2 seconds by an upward raycast; the rest runs on the game-time delta.
 */
using System;
using DigitalRuby.WeatherMaker;
using UnityEngine;

public class CharacterState_Wet : CharacterState
{
	[SerializeField]
	private LayerMask m_CoverCheckLayerMask;

	[SerializeField]
	private int m_iHoursFullyWetToTrigger = 1;

	[SerializeField]
	private float m_fSubmersionToTriggeer = 0.3f;

	[SerializeField]
	private int m_iHoursActiveToGetCold = 12;

	[SerializeField]
	private AnimationCurve m_cDrynessOverTemperature;

	private CharacterState_Cold m_csCold;

	private Physiology m_Physiology;

	private SubmersionChecker m_SubmersionChecker;

	private WeatherMakerFallingParticleScript3D m_WM_RainEffect;

	private float m_fRainIntensity;

	private float m_fWetness;

	private float m_fInTheRainCheckTimer;

	private float m_fWetTimer;

	private int m_iWetHours;

	private Ray m_Ray;

	public override void Start()
	{
		base.Start();
		// The Cold state is looked up among the children of this object's parent.
		m_csCold = base.transform.parent.GetComponentInChildren<CharacterState_Cold>();
		m_Physiology = Player.Instance.Physiology;
		m_SubmersionChecker = Player.Instance.GetComponent<SubmersionChecker>();
		m_WM_RainEffect = WeatherMakerScript.Instance.GetComponentInChildren<WeatherMakerPrecipitationManagerScript>().transform.Find("Rain").GetComponent<WeatherMakerFallingParticleScript3D>();
		m_Ray.direction = Vector3.up;
	}

	public override void TimeHasChanged(DateTime date)
	{
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (m_fWetness <= 0f)
			{
				OnEnded();
			}
		}
		else if (m_SubmersionChecker.Submersion >= m_fSubmersionToTriggeer || m_iWetHours >= m_iHoursFullyWetToTrigger)
		{
			OnStarted();
		}
		if (m_WM_RainEffect.Intensity > 0f)
		{
			// This timer uses Unity frame time, not the game-time delta, so cover is rechecked
			// about every 2 real seconds and the cached intensity holds between checks.
			m_fInTheRainCheckTimer += Time.deltaTime;
			if (m_fInTheRainCheckTimer >= 2f)
			{
				m_fInTheRainCheckTimer = 0f;
				if (CheckIfInTheRain())
				{
					m_fRainIntensity = m_WM_RainEffect.Intensity;
				}
				else
				{
					m_fRainIntensity = 0f;
				}
			}
		}
		else
		{
			m_fRainIntensity = 0f;
		}
		TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		// Ticks longer than one hour, or of zero or negative length, skip the wetness update.
		if (!(deltaTimeSpan.TotalSeconds <= 3600.0) || !(deltaTimeSpan.TotalSeconds > 0.0))
		{
			return;
		}
		float deltaSeconds = (float)deltaTimeSpan.TotalSeconds;
		if (m_fRainIntensity > 0f)
		{
			// At a rain intensity of 1, wetness rises 0.05 per game second, so going from dry to
			// soaked takes 20 seconds.
			m_fWetness = Mathf.Clamp01(m_fWetness + deltaSeconds * m_fRainIntensity * 0.05f);
		}
		else
		{
			float currentEnviromentTemperature = m_Physiology.GetCurrentEnviromentTemperature();
			// Drying divides the curve value by 240; a curve value of 1 takes wetness from 1 to 0
			// in 240 seconds.
			m_fWetness = Mathf.Clamp01(m_fWetness - deltaSeconds * m_cDrynessOverTemperature.Evaluate(currentEnviromentTemperature) / 240f);
		}
		if (m_fWetness > 0f)
		{
			// Wet hours accrue in proportion to wetness; at 0.5, one wet hour takes 7200 game
			// seconds.
			m_fWetTimer += deltaSeconds * m_fWetness;
			if (m_fWetTimer > 3600f)
			{
				m_iWetHours++;
				m_fWetTimer = 0f;
				if (!m_csCold.IsActive && m_iWetHours >= m_iHoursActiveToGetCold)
				{
					m_csCold.OnStarted();
				}
			}
			else if (m_fWetTimer < 0f)
			{
				m_fWetTimer = 0f;
			}
			m_Physiology.CoolToNeutral();
		}
	}

	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
			m_fWetness = 1f;
		}
	}

	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
			m_fWetTimer = 0f;
			m_fWetness = 0f;
			m_iWetHours = 0;
		}
	}

	private bool CheckIfInTheRain()
	{
		m_Ray.origin = Player.Instance.transform.position + Vector3.up;
		// The player counts as in the rain when nothing on the mask lies within 15 units straight
		// above a point one unit over their position.
		return Physics.RaycastAll(m_Ray, 15f, m_CoverCheckLayerMask, QueryTriggerInteraction.Ignore).Length == 0;
	}

	public override string GetInfo()
	{
		float hoursToCold = m_iHoursActiveToGetCold - m_iWetHours;
		if (hoursToCold > 0f && !m_csCold.IsActive)
		{
			return LocalizedTexts.Get("Cold") + " " + LocalizedTexts.Get("In") + ": " + hoursToCold + " " + ((hoursToCold > 1f) ? LocalizedTexts.Get("Hours") : LocalizedTexts.Get("Hour"));
		}
		return "";
	}

	public override string GetSaveData()
	{
		return base.GetSaveData() + ":" + m_fRainIntensity + ":" + m_fWetness + ":" + m_fWetTimer + ":" + m_iWetHours;
	}

	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		m_fRainIntensity = Utils.GetFloat(data[3]);
		m_fWetness = Utils.GetFloat(data[4]);
		m_fWetTimer = Utils.GetFloat(data[5]);
		m_iWetHours = int.Parse(data[6]);
		if (m_fWetTimer < 0f)
		{
			m_fWetTimer = 0f;
		}
	}
}
