/*
 * Runs a cold illness on game time, driven by body temperature. While it is inactive, time spent
 * at or below the trigger temperature builds toward starting it, and warmer time drains that
 * progress at double rate. While it is active, warm time heals it (four times faster asleep), a
 * consumed item with enough heating ends it at once, and time without pneumonia builds toward
 * starting the sibling pneumonia state. Update plays sniffles on real frame time. Save data
 * appends the three timers after the base fields.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterState_Cold : CharacterState
{
	[SerializeField]
	private float m_fBodyTemperatureToTrigger = -50f;
	[SerializeField]
	private float m_fBodyTemperatureToHeal;
	[SerializeField]
	private float m_fHoursColdToStart = 2f;
	[SerializeField]
	private float m_fMedicineHeatingToHeal = 10f;
	[SerializeField]
	private float m_fHoursToHeal = 4f;
	[SerializeField]
	private float m_fDaysToPneumonia = 3f;
	[SerializeField]
	private AudioClip[] m_acSniffles;
	/// <summary>
	/// Found among the siblings under the same parent in Start, so both states must share one
	/// parent object.
	/// </summary>
	private CharacterState_Pneumonia m_csPneumonia;
	private Physiology m_Physiology;
	private float m_fColdTimer;
	private float m_fHealTimer;
	private float m_fPneumoniaTimer;
	private float m_fSniffleTimer;
	public override void Start()
	{
		base.Start();
		m_Physiology = Player.Instance.Physiology;
		m_Physiology.OnItemConsumed += OnItemConsumed;
		m_csPneumonia = base.transform.parent.GetComponentInChildren<CharacterState_Pneumonia>();
	}
	public void Update()
	{
		if (IsActive)
		{
			// Counts real frame time, not game time; the timer starts at 0, so the first sniffle
			// comes on the first active frame.
			m_fSniffleTimer -= Time.deltaTime;
			if (m_fSniffleTimer <= 0f)
			{
				TryToSniffle();
				m_fSniffleTimer = UnityEngine.Random.Range(30f, 120f);
			}
		}
	}
	public override void TimeHasChanged(DateTime date)
	{
		// The delta is read before the base call.
		TimeSpan deltaTimeSpan = TimeController.Instance.DeltaTimeSpan;
		float deltaSeconds = (float)deltaTimeSpan.TotalSeconds;
		base.TimeHasChanged(date);
		if (IsActive)
		{
			if (!m_csPneumonia.IsActive)
			{
				m_fPneumoniaTimer += deltaSeconds;
				// With the default 3 days this needs 3 × 24 × 3600 = 259200 game seconds of active
				// cold.
				if (m_fPneumoniaTimer >= m_fDaysToPneumonia * 3600f * 24f)
				{
					m_csPneumonia.OnStarted();
				}
			}
			else
			{
				// Resetting while pneumonia runs means a new countdown starts from zero if
				// pneumonia ends and the cold goes on.
				m_fPneumoniaTimer = 0f;
			}
			if (m_Physiology.BodyTemperature >= m_fBodyTemperatureToHeal)
			{
				float healRate = 1f;
				if (m_Physiology.IsSleeping)
				{
					healRate = 4f;
				}
				// With the default 4 hours the goal is 14400; asleep, one game hour adds 3600 × 4
				// = 14400, so a single hour of warm sleep heals.
				m_fHealTimer += deltaSeconds * healRate;
				if (m_fHealTimer >= m_fHoursToHeal * 3600f)
				{
					OnEnded();
					m_fHealTimer = 0f;
				}
			}
		}
		else if (m_Physiology.BodyTemperature <= m_fBodyTemperatureToTrigger)
		{
			m_fColdTimer += deltaSeconds;
			if (m_fColdTimer >= m_fHoursColdToStart * 3600f)
			{
				OnStarted();
			}
		}
		else
		{
			// Decay at double rate: one warm hour removes two hours of exposure, clamped at zero
			// below.
			m_fColdTimer -= deltaSeconds * 2f;
			if (m_fColdTimer < 0f)
			{
				m_fColdTimer = 0f;
			}
		}
	}
	public override void OnStarted()
	{
		if (!IsActive)
		{
			base.OnStarted();
			// All three timers are cleared so a new cold starts with no carried progress.
			m_fColdTimer = (m_fPneumoniaTimer = (m_fHealTimer = 0f));
		}
	}
	public override void OnEnded()
	{
		if (IsActive)
		{
			base.OnEnded();
		}
	}
	public override string GetInfo()
	{
		if (!m_csPneumonia.IsActive)
		{
			// Remaining game seconds until pneumonia, e.g. 259200 − 86400 = 172800 after one day.
			float seconds = m_fDaysToPneumonia * 3600f * 24f - m_fPneumoniaTimer;
			return LocalizedTexts.Get("Pneumonia") + " " + LocalizedTexts.Get("In") + ": " + Utils.TimeToStringDH(seconds);
		}
		return "";
	}
	private void TryToSniffle()
	{
		if (!Player.Instance.SpeakAbility.IsSpeaking())
		{
			// The integer overload of Random.Range excludes its upper bound, so the index stays
			// inside the array.
			Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acSniffles[UnityEngine.Random.Range(0, m_acSniffles.Length)]);
			// Calls Complain by name two seconds later, after the sniffle sound has started.
			Invoke("Complain", 2f);
			GUICharacterStates.Instance.Flash(this);
		}
	}
	private void Complain()
	{
		Player.Instance.SpeakAbility.Speak("ColdComplain");
	}
	public void OnItemConsumed(Item item)
	{
		if (item.ItemData.Heating >= m_fMedicineHeatingToHeal)
		{
			OnEnded();
		}
	}
	public override string GetSaveData()
	{
		// Writes base, cold, heal and pneumonia timers separated by colons; SetupFromData reads
		// them back at indices 3, 4 and 5 in that order.
		return string.Concat(string.Concat(string.Concat(base.GetSaveData() + ":", m_fColdTimer, ":"), m_fHealTimer, ":"), m_fPneumoniaTimer);
	}
	public override void SetupFromData(string[] data)
	{
		base.SetupFromData(data);
		m_fColdTimer = Utils.GetFloat(data[3]);
		m_fHealTimer = Utils.GetFloat(data[4]);
		m_fPneumoniaTimer = Utils.GetFloat(data[5]);
	}
}
