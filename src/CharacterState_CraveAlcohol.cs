/*
 * Runs the alcohol craving state from the Alcoholism component's need to drink. It starts when the
 * need reaches a threshold and alcoholism is not healed. It ends when healed, which also ends the
 * sibling apathy state, or when the need falls to 10 or below. While active it may whine, with a
 * chance taken from a curve, and counts hours toward starting apathy. Activation sets the
 * inventory's AlcoholCraveMul, which is reset on end and reapplied after loading.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_CraveAlcohol : CharacterState
{
	[SerializeField]
	private AnimationCurve m_cChanceToWhine;
	[SerializeField]
	private float m_fNeedToDrinkToStart = 50f;
	[SerializeField]
	private float m_fHoursToApathy = 4f;
	[SerializeField]
	private float m_fMaxCarryWeightMul = 0.9f;
	private Alcoholism m_Alcoholism;
	private Physiology m_Physiology;
	private SpeakAbility m_SA;
	private CharacterState_Apathy m_csApathy;
	private float m_fApathyTimer;
	public override void Start()
	{
		base.Start();
		m_Alcoholism = Player.Instance.GetComponent<Alcoholism>();
		m_Physiology = Player.Instance.Physiology;
		m_SA = Player.Instance.GetComponent<SpeakAbility>();
		m_csApathy = base.transform.parent.GetComponentInChildren<CharacterState_Apathy>();
	}
	public override void TimeHasChanged(DateTime date)
	{
		// Returning before the base call means nothing, base logic included, advances while the
		// player sleeps.
		if (m_Physiology.IsSleeping)
		{
			return;
		}
		TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		float deltaSeconds = (float)deltaTimeSpan.TotalSeconds;
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (m_Alcoholism.IsHealed)
			{
				m_csApathy.OnEnded();
				OnEnded();
				return;
			}
			// Starts at m_fNeedToDrinkToStart (default 50) but ends only at 10 or below, so the
			// state does not flicker around one value.
			if (m_Alcoholism.NeedToDrink <= 10f)
			{
				OnEnded();
				return;
			}
			// The curve maps need to a percent chance, truncated to an int before Utils.Chance.
			if (m_Physiology.CanComplain() && Utils.Chance((int)m_cChanceToWhine.Evaluate(m_Alcoholism.NeedToDrink)))
			{
				m_Physiology.Complain("CraveAlcohol", UnityEngine.Random.Range(60f, 80f), 17);
			}
			if (!m_csApathy.IsActive)
			{
				// Stored in hours, so it compares directly with m_fHoursToApathy.
				m_fApathyTimer += deltaSeconds / 3600f;
				if (m_fApathyTimer >= m_fHoursToApathy)
				{
					m_csApathy.OnStarted();
				}
			}
			else
			{
				m_fApathyTimer = 0f;
			}
		}
		else if (!m_Alcoholism.IsHealed && m_Alcoholism.NeedToDrink >= m_fNeedToDrinkToStart)
		{
			OnStarted();
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
			m_fApathyTimer = 0f;
			Player.Instance.Inventory.AlcoholCraveMul = m_fMaxCarryWeightMul;
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
			Player.Instance.Inventory.AlcoholCraveMul = 1f;
		}
	}
	public override void OnLoaded()
	{
		base.OnLoaded();
		if (IsActive)
		{
			// The multiplier is not in the save data, so it is set again when an active state is
			// loaded.
			Player.Instance.Inventory.AlcoholCraveMul = m_fMaxCarryWeightMul;
		}
	}
	public override string GetInfo()
	{
		// Rounded up: with 4 hours to apathy and 1.2 elapsed, 2.8 shows as 3 hours.
		int hoursLeft = Mathf.CeilToInt(m_fHoursToApathy - m_fApathyTimer);
		if (hoursLeft > 0 && !m_csApathy.IsActive)
		{
			return LocalizedTexts.Get("Apathy") + " " + LocalizedTexts.Get("In") + ": " + hoursLeft + " " + ((hoursLeft > 1) ? LocalizedTexts.Get("Hours") : LocalizedTexts.Get("Hour"));
		}
		return "";
	}
	public override string GetSaveData()
	{
		return base.GetSaveData() + ":" + m_fApathyTimer;
	}
	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		// Index 3 is the first field after the base data, matching GetSaveData.
		m_fApathyTimer = Utils.GetFloat(data[3]);
	}
}
