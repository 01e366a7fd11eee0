/*
 * Tracks an overheated state with hysteresis on each game-time tick while the player is awake. It
 * starts above 75 body temperature and ends only below 50. While it is active it adds thirst and
 * sometimes complains.
 */
using UnityEngine;

public class CharacterState_TooHot : CharacterState
{
	[SerializeField]
	private float m_fBodyTemperatureToTrigger = 75f;

	[SerializeField]
	private float m_fBodyTemperatureToCancel = 50f;

	private Physiology m_Physiology;

	public override void Start()
	{
		base.Start();
		m_Physiology = Player.Instance.Physiology;
	}

	public override void TimeHasChanged(System.DateTime date)
	{
		// Sleeping freezes the state entirely, including the base tick.
		if (m_Physiology.IsSleeping)
		{
			return;
		}
		System.TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		_ = deltaTimeSpan.TotalSeconds;
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (m_Physiology.BodyTemperature < m_fBodyTemperatureToCancel)
			{
				OnEnded();
				return;
			}
			// Passes this tick's game-time span with a multiplier of 2 to the thirst update.
			m_Physiology.UpdateThirst(deltaTimeSpan, 2f);
			// A complaint needs CanComplain to pass and then a Utils.Chance(30) roll.
			if (m_Physiology.CanComplain() && Utils.Chance(30))
			{
				m_Physiology.Complain("TooHot", Random.Range(60f, 80f), 3);
			}
		}
		else if (m_Physiology.BodyTemperature > m_fBodyTemperatureToTrigger)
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
