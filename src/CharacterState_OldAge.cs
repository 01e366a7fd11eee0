/*
 * Runs old age, started when the morality system judges the physiology age to be old and the
 * global old-age flag is on. Each new time period while active adds a day, and every
 * m_iDaysToNextStage days advance the stage; reaching Dead deals a large old-age damage hit. Each
 * tick sets the inventory and movement OldAgeMul from the stage's intensity, and ending restores
 * both to 1. Only the day counter is written after the base save fields.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_OldAge : CharacterState
{
	public enum Stage
	{
		Mild,
		Advanced,
		AlmostDead,
		Dead
	}
	[SerializeField]
	private int m_iDaysToNextStage = 2;
	private Stage m_iStage;
	private int m_iDaysCounter;
	private Inventory m_Inventory;
	private Physiology m_Physiology;
	private PlayerHealth m_Health;
	private SpeakAbility m_SA;
	private MoralitySystem m_MS;
	private InputBasedMovementController m_IBMC;
	public override void Start()
	{
		base.Start();
		m_Inventory = Player.Instance.Inventory;
		m_Physiology = Player.Instance.Physiology;
		m_Health = Player.Instance.Health;
		m_SA = Player.Instance.GetComponent<SpeakAbility>();
		m_MS = MoralitySystem.Instance;
		m_IBMC = Player.Instance.GetComponent<InputBasedMovementController>();
		TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
	}
	public override void TimeHasChanged(DateTime date)
	{
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (m_Physiology.CanComplain() && ChanceToWhine())
			{
				// The enum name is appended, e.g. "OldAge_Advanced".
				string input = "OldAge_" + m_iStage;
				m_Physiology.Complain(input, UnityEngine.Random.Range(30f, 40f), 3);
			}
			// E.g. Advanced (0.66) gives an inventory multiplier of 1 − 0.5 × 0.66 = 0.67 and a
			// movement multiplier of 1 − 0.4 × 0.66 = 0.736.
			m_Inventory.OldAgeMul = Mathf.Lerp(1f, 0.5f, GetIntensityNorm());
			m_IBMC.OldAgeMul = Mathf.Lerp(1f, 0.6f, GetIntensityNorm());
			if (!m_MS.IsOldAge(m_Physiology.Age) || !Physiology.ms_bOldAgeEnabled)
			{
				OnEnded();
			}
		}
		else if (m_MS.IsOldAge(m_Physiology.Age))
		{
			OnStarted();
		}
	}
	public override void OnStarted()
	{
		if (IsActive)
		{
			return;
		}
		// With old age disabled the state cannot start at all.
		if (!Physiology.ms_bOldAgeEnabled)
		{
			return;
		}
		base.OnStarted();
		m_iStage = Stage.Mild;
		m_iDaysCounter = 0;
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
			m_iStage = Stage.Mild;
			m_iDaysCounter = 0;
			m_Inventory.OldAgeMul = 1f;
			m_IBMC.OldAgeMul = 1f;
		}
	}
	private bool ChanceToWhine()
	{
		// Whine chance grows with the stage: 30, 45, then 60 percent; Dead never whines.
		if (m_iStage == Stage.Mild)
		{
			return Utils.Chance(30);
		}
		if (m_iStage == Stage.Advanced)
		{
			return Utils.Chance(45);
		}
		if (m_iStage == Stage.AlmostDead && Utils.Chance(60))
		{
			return true;
		}
		return false;
	}
	private void OnNewTimePeriod()
	{
		if (IsActive && Physiology.ms_bOldAgeEnabled)
		{
			m_iDaysCounter++;
			// With the default 2, stages go Mild to Advanced after 2 periods, AlmostDead after 4
			// and Dead after 6.
			if (m_iDaysCounter >= m_iDaysToNextStage)
			{
				m_iDaysCounter = 0;
				// Increments the enum value in declaration order.
				m_iStage++;
				if (m_iStage == Stage.Dead)
				{
					Debug.Log("DIED OF OLD AGE at " + m_Physiology.Age);
					m_Health.DealDamage(Health.DamageMode.OldAge, 100000f);
				}
			}
		}
	}
	private float GetIntensityNorm()
	{
		if (m_iStage == Stage.Mild)
		{
			return 0.33f;
		}
		if (m_iStage == Stage.Advanced)
		{
			return 0.66f;
		}
		if (m_iStage == Stage.AlmostDead)
		{
			return 1f;
		}
		// Dead maps to 0, which makes both Lerp multipliers 1.
		return 0f;
	}
	public override string GetSaveData()
	{
		return base.GetSaveData() + ":" + m_iDaysCounter;
	}
	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		m_iDaysCounter = int.Parse(data[3]);
	}
}
