/*
 * Grants a temporary speed and carry-weight bonus after the player sleeps sober in bed for enough
 * whole game hours while the current wife's relations are at least 90. The bonus lasts 4 waking
 * game hours. Its timers persist through the save string, and the modifiers, keyed by this object,
 * are reapplied on load.
 */
using System;
using UnityEngine;

public class CharacterState_WellRested : CharacterState
{
	[SerializeField]
	private float m_fMovementSpeedMul = 0.2f;

	[SerializeField]
	private float m_fCarriedWeightBonus = 10f;

	[SerializeField]
	private float m_fDurationHours = 4f;

	[SerializeField]
	private int m_iMinWifeRelations = 90;

	[SerializeField]
	private int m_iMinSleepHours = 6;

	private float m_fDurationTimer;

	private Physiology m_Physiology;

	private int m_iHoursSleptStraight;

	private float m_fHourTimer;

	public override void Start()
	{
		base.Start();
		m_Physiology = Player.Instance.Physiology;
	}

	public override void TimeHasChanged(DateTime date)
	{
		TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		float deltaSeconds = (float)deltaTimeSpan.TotalSeconds;
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (!m_Physiology.IsSleeping)
			{
				// The duration counts down only while awake; the default 4 hours gives 14400
				// seconds of waking time.
				m_fDurationTimer -= deltaSeconds;
				if (m_fDurationTimer <= 0f)
				{
					OnEnded();
				}
			}
		}
		else if (m_Physiology.IsSleepingInBed && !Player.Instance.IsDrunk)
		{
			AINPC getCurrentWife = WifeManager.Instance.GetCurrentWife;
			if (getCurrentWife != null && getCurrentWife.PlayerRelations >= m_iMinWifeRelations)
			{
				m_fHourTimer += (float)TimeController.Instance.DeltaTimeSpan.TotalSeconds;
				// Each 3600 accumulated seconds adds one slept hour; with the default of 6, the
				// sixth full hour starts the state.
				if (m_fHourTimer >= 3600f)
				{
					m_fHourTimer = 0f;
					m_iHoursSleptStraight++;
					if (m_iHoursSleptStraight >= m_iMinSleepHours)
					{
						OnStarted();
					}
				}
			}
		}
	}

	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
			m_fDurationTimer = m_fDurationHours * 3600f;
			m_fHourTimer = 0f;
			m_iHoursSleptStraight = 0;
			Debug.Log(base.name + " started");
			Player.Instance.GetComponent<InputBasedMovementController>().AddSpeedModifier(base.gameObject, m_fMovementSpeedMul);
			Player.Instance.Inventory.AddMaxCarriedWeightBonus(base.gameObject, m_fCarriedWeightBonus);
		}
	}

	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
			m_fDurationTimer = 0f;
			m_fHourTimer = 0f;
			m_iHoursSleptStraight = 0;
			Debug.Log(base.name + " ended");
			Player.Instance.GetComponent<InputBasedMovementController>().RemoveSpeedModifier(base.gameObject);
			Player.Instance.Inventory.RemoveMaxCarriedWeightBonus(base.gameObject);
		}
	}

	/// <summary>
	/// The modifiers are not saved themselves, so an active state adds them again after load.
	/// </summary>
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
		return base.GetSaveData() + ":" + m_fDurationTimer + ":" + m_iHoursSleptStraight + ":" + m_fHourTimer;
	}

	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		// The appended fields are read back from index 3 on, in the order GetSaveData writes them.
		m_fDurationTimer = Utils.GetFloat(data[3]);
		m_iHoursSleptStraight = int.Parse(data[4]);
		m_fHourTimer = Utils.GetFloat(data[5]);
	}

	public bool CanStartNow()
	{
		return !IsActive;
	}
}
