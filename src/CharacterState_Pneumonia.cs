/*
 * Runs a pneumonia state that counts full game days while active and deals sickness damage once
 * m_iDaysToDie days have passed. Antibacterial items cure it, but only one dose counts per time
 * period until m_iAntibacterialsDoses doses are taken. It is started from outside, for example by
 * the cold state in this document. Update coughs on real frame time with a sound, a delayed
 * complaint, a GUI flash and a fake trip. Save data appends the day timer, day count, dose count
 * and dose flag.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_Pneumonia : CharacterState
{
	[SerializeField]
	private int m_iDaysToDie = 3;
	[SerializeField]
	private int m_iAntibacterialsDoses = 2;
	[SerializeField]
	private AudioClip[] m_acCoughs;
	private PlayerHealth m_Health;
	private Physiology m_Physiology;
	private float m_fDayTimer;
	private int m_iDays;
	private int m_iAntibacterialsTaken;
	/// <summary>
	/// Gate that lets one antibacterial count per time period; reopened by OnNewTimePeriod.
	/// </summary>
	private bool m_bCanGetDose;
	private float m_fCoughTimer;
	public override void Start()
	{
		base.Start();
		m_Health = Player.Instance.GetComponent<PlayerHealth>();
		m_Physiology = Player.Instance.GetComponent<Physiology>();
		m_Physiology.OnItemConsumed += OnItemConsumed;
		TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;
	}
	public void Update()
	{
		if (IsActive)
		{
			m_fCoughTimer -= Time.deltaTime;
			if (m_fCoughTimer <= 0f)
			{
				TryToCough();
				m_fCoughTimer = UnityEngine.Random.Range(30f, 120f);
			}
		}
	}
	public override void TimeHasChanged(DateTime date)
	{
		TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		float deltaSeconds = (float)deltaTimeSpan.TotalSeconds;
		base.TimeHasChanged(date);
		if (IsActive)
		{
			m_fDayTimer += deltaSeconds;
			// A day only rolls over while the player has no current activity; otherwise the timer
			// keeps growing and any time past 86400 is dropped at the next rollover.
			if (m_fDayTimer >= 86400f && Player.Instance.CurrentActivity == null)
			{
				m_fDayTimer = 0f;
				m_iDays++;
				// With the default 3, the damage comes on the third rollover.
				if (m_iDays >= m_iDaysToDie)
				{
					Debug.Log("NOW!");
					m_Health.DealDamage(Health.DamageMode.Sickness, 1000f);
				}
			}
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
			m_iDays = 0;
			m_iAntibacterialsTaken = 0;
			m_bCanGetDose = true;
			// Zero makes the first cough happen on the next active frame.
			m_fCoughTimer = 0f;
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
		}
	}
	private void OnItemConsumed(Item item)
	{
		// With the default of 2 doses, the first dose raises the count to 1 and closes the gate; a
		// dose after the next period raises it to 2 and ends the state.
		if (m_bCanGetDose && item.ItemData.Antibacterial > 0f)
		{
			m_iAntibacterialsTaken++;
			if (m_iAntibacterialsTaken >= m_iAntibacterialsDoses)
			{
				OnEnded();
			}
			else
			{
				m_bCanGetDose = false;
			}
		}
	}
	private void OnNewTimePeriod()
	{
		m_bCanGetDose = true;
	}
	public override string GetInfo()
	{
		// Any value of 1 or less uses the singular "Day" text.
		int daysLeft = m_iDaysToDie - m_iDays;
		return LocalizedTexts.Get("Death") + " " + LocalizedTexts.Get("In") + ": " + daysLeft + " " + ((daysLeft > 1) ? LocalizedTexts.Get("Days") : LocalizedTexts.Get("Day"));
	}
	private void TryToCough()
	{
		if (!Player.Instance.SpeakAbility.IsSpeaking())
		{
			Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acCoughs[UnityEngine.Random.Range(0, m_acCoughs.Length)]);
			Invoke("Complain", 2f);
			GUICharacterStates.Instance.Flash(this);
			Player.Instance.InputBasedMovementController.FakeTrip();
		}
	}
	private void Complain()
	{
		Player.Instance.SpeakAbility.Speak("PneumoniaComplain");
	}
	public override string GetSaveData()
	{
		// Stored as base:dayTimer:days:doses:flag, read back at indices 3 to 6.
		return string.Concat(string.Concat(string.Concat(string.Concat(base.GetSaveData() + ":", m_fDayTimer, ":"), m_iDays, ":"), m_iAntibacterialsTaken, ":"), m_bCanGetDose ? "1" : "0");
	}
	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		m_fDayTimer = Utils.GetFloat(data[3]);
		m_iDays = int.Parse(data[4]);
		m_iAntibacterialsTaken = int.Parse(data[5]);
		m_bCanGetDose = data[6] == "1";
	}
}
