/*
 * Tracks whole game hours spent awake and sleeping in a row, using one shared hour timer. After
 * m_iMinHoursAwakeToStart awake hours the state starts. After m_iMinSleepHoursToCancel straight
 * hours of sleep it ends and the awake count is cleared. EnergyUsageMul exposes the energy
 * multiplier for other code.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_SleepDepravation : CharacterState
{
	[SerializeField]
	private int m_iMinSleepHoursToCancel = 4;
	[SerializeField]
	private int m_iMinHoursAwakeToStart = 20;
	[SerializeField]
	private float m_fEnergyUsageWhenActive = 4f;
	private Physiology m_Physiology;
	private int m_iHoursSleptStraight;
	private int m_iHoursWithoutSleep;
	private float m_fHourTimer;
	/// <summary>
	/// Returns the configured value whether or not the state is active.
	/// </summary>
	public float EnergyUsageMul => m_fEnergyUsageWhenActive;
	public override void Start()
	{
		base.Start();
		m_Physiology = Player.Instance.Physiology;
	}
	public override void TimeHasChanged(DateTime date)
	{
		base.TimeHasChanged(date);
		if (m_Physiology.IsSleeping)
		{
			m_fHourTimer += (float)TimeController.Instance.DeltaTimeSpan.TotalSeconds;
			if (m_fHourTimer >= 3600f)
			{
				m_fHourTimer = 0f;
				m_iHoursSleptStraight++;
				if (m_iHoursSleptStraight >= m_iMinSleepHoursToCancel)
				{
					if (IsActive)
					{
						OnEnded();
					}
					// Cleared even when inactive, so a long enough sleep wipes awake hours that
					// have built up.
					m_iHoursWithoutSleep = 0;
				}
			}
		}
		else
		{
			// Any awake tick breaks the sleep streak; the shared timer is kept, so 40 minutes
			// asleep then 20 awake still counts one awake hour.
			m_iHoursSleptStraight = 0;
			m_fHourTimer += (float)TimeController.Instance.DeltaTimeSpan.TotalSeconds;
			if (m_fHourTimer >= 3600f)
			{
				m_fHourTimer = 0f;
				m_iHoursWithoutSleep++;
				if (m_iHoursWithoutSleep >= m_iMinHoursAwakeToStart && !IsActive)
				{
					OnStarted();
				}
			}
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
			m_fHourTimer = 0f;
			m_iHoursSleptStraight = 0;
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
			m_iHoursWithoutSleep = 0;
		}
	}
	public override string GetSaveData()
	{
		// Stored as base:slept:awake:timer, read back at indices 3 to 5.
		return string.Concat(string.Concat(string.Concat(base.GetSaveData() + ":", m_iHoursSleptStraight, ":"), m_iHoursWithoutSleep, ":"), m_fHourTimer);
	}
	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		m_iHoursSleptStraight = int.Parse(data[3]);
		m_iHoursWithoutSleep = int.Parse(data[4]);
		m_fHourTimer = Utils.GetFloat(data[5]);
	}
}
