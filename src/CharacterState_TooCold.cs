/*
 * Starts below the trigger temperature and ends above a higher cancel temperature, so it does not
 * flicker between the two. While active, each tick has a 30 percent chance to whine when
 * complaining is allowed. The whole method returns at once while sleeping, so the state neither
 * starts nor ends during sleep.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_TooCold : CharacterState
{
	[SerializeField]
	private float m_fBodyTemperatureToTrigger = -75f;
	[SerializeField]
	private float m_fBodyTemperatureToCancel = -25f;
	private Physiology m_Physiology;
	public override void Start()
	{
		base.Start();
		m_Physiology = Player.Instance.Physiology;
	}
	public override void TimeHasChanged(DateTime date)
	{
		if (m_Physiology.IsSleeping)
		{
			return;
		}
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (m_Physiology.BodyTemperature > m_fBodyTemperatureToCancel)
			{
				OnEnded();
			}
			else if (m_Physiology.CanComplain() && Utils.Chance(30))
			{
				m_Physiology.Complain("TooCold", UnityEngine.Random.Range(60f, 80f), 3);
			}
		}
		else if (m_Physiology.BodyTemperature < m_fBodyTemperatureToTrigger)
		{
			OnStarted();
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
		}
	}
}
