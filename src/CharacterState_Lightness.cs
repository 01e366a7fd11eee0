/*
 * Runs a timed buff that adds a movement speed modifier and a carried weight bonus for a fixed
 * span of game time. It can start once per time period; the new-period event clears the used flag,
 * and CanStartNow reports whether a start is allowed. Both modifiers are keyed by this gameObject,
 * so OnEnded removes exactly what OnStarted added, and OnLoaded reapplies them for a saved active
 * state. Save data stores the used flag and the remaining seconds.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_Lightness : CharacterState
{
	[SerializeField]
	private float m_fMovementSpeedMul = 0.2f;
	[SerializeField]
	private float m_fCarriedWeightBonus = 10f;
	[SerializeField]
	private float m_fDurationHours = 4f;
	/// <summary>
	/// Cleared only by the new-period event; a buff still running does not end when the period
	/// changes.
	/// </summary>
	private bool m_bUsedThisTimePeriod;
	private float m_fDurationTimer;
	public override void Start()
	{
		base.Start();
		TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
	}
	public override void TimeHasChanged(DateTime date)
	{
		TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		float elapsedSeconds = (float)deltaTimeSpan.TotalSeconds;
		base.TimeHasChanged(date);
		if (IsActive)
		{
			// Counts down game seconds; the default 4 hours gives 14400.
			m_fDurationTimer -= elapsedSeconds;
			if (m_fDurationTimer <= 0f)
			{
				OnEnded();
			}
		}
	}
	private void OnNewTimePeriod()
	{
		m_bUsedThisTimePeriod = false;
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
			m_bUsedThisTimePeriod = true;
			m_fDurationTimer = m_fDurationHours * 3600f;
			// The gameObject key lets RemoveSpeedModifier and RemoveMaxCarriedWeightBonus find
			// this entry again.
			Player.Instance.GetComponent<InputBasedMovementController>().AddSpeedModifier(base.gameObject, m_fMovementSpeedMul);
			Player.Instance.Inventory.AddMaxCarriedWeightBonus(base.gameObject, m_fCarriedWeightBonus);
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
			Player.Instance.GetComponent<InputBasedMovementController>().RemoveSpeedModifier(base.gameObject);
			Player.Instance.Inventory.RemoveMaxCarriedWeightBonus(base.gameObject);
		}
	}
	public override void OnLoaded()
	{
		base.OnLoaded();
		if (IsActive)
		{
			Player.Instance.GetComponent<InputBasedMovementController>().AddSpeedModifier(base.gameObject, m_fMovementSpeedMul);
			Player.Instance.Inventory.AddMaxCarriedWeightBonus(base.gameObject, m_fCarriedWeightBonus);
		}
	}
	public override string GetSaveData()
	{
		// Stored as base:flag:seconds, with the flag written as "1" or "0".
		return string.Concat(base.GetSaveData() + ":", m_bUsedThisTimePeriod ? "1" : "0", ":") + m_fDurationTimer;
	}
	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		m_bUsedThisTimePeriod = data[3] == "1";
		m_fDurationTimer = Utils.GetFloat(data[4]);
	}
	public bool CanStartNow()
	{
		return !IsActive && !m_bUsedThisTimePeriod;
	}
}
