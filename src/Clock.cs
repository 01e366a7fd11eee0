/*
 * Drives a wall clock. Update swings the pendulum from a sine of accumulated smoothed frame time,
 * TimeHasChanged sets both hands from the current game time, and the Check interaction makes the
 * player say a random localized phrase followed by the time. The TimeController subscription is
 * added in Start and OnEnable and removed in OnDisable and OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Clock : MonoBehaviour, IInteractive, ITimeHasChangedListener
{

	[SerializeField] private Transform m_tHourHand;
	[SerializeField] private Transform m_tMinuteHand;
	[SerializeField] private Transform m_tPendulum;
	private float m_fSwingTimer = 0;
	[SerializeField] private float m_fPendulumSpeed = 1.0f;

	void Start () 
	{
		TimeController.Instance.SubscribeTimeHasChangedListener(this);
	}

	void Update () 
	{
		m_fSwingTimer += Time.smoothDeltaTime * m_fPendulumSpeed;

		// Resetting the angle before Rotate makes the swing absolute rather than accumulated,
		// keeping it within plus or minus 10 degrees.
		m_tPendulum.localEulerAngles = Vector3.zero;
		m_tPendulum.Rotate(Vector3.forward * Mathf.Sin(m_fSwingTimer) * 10);
	}

	void OnDisable()
	{
		TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
	}

	void OnDestroy()
	{
		TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
	}

	void OnEnable()
	{
		// Guarded because the controller may not exist yet when the clock is enabled; the direct
		// TimeHasChanged call sets the hands immediately.
		if (TimeController.Instance)
		{
			TimeController.Instance.SubscribeTimeHasChangedListener(this);
			TimeHasChanged(TimeController.Instance.CurrentDate);
		}
	}

	public void GetInteractions(List<Interaction> list)
	{
		list.Add(new Interaction("Check", null, gameObject, CheckTime));
	}

	public void CheckTime()
	{
		DateTime current = TimeController.Instance.CurrentDate;
		int max = LocalizedTexts.GetCount("TimeCheck_");
		// The upper bound is exclusive, so max + 1 picks a key from TimeCheck_1 through
		// TimeCheck_max.
		string spokenText = LocalizedTexts.Get("TimeCheck_" + UnityEngine.Random.Range(1, max + 1));

		// Pads single-digit minutes, so 9:05 is spoken as "9:05" and not "9:5"; hours are not
		// padded.
		spokenText += " " + current.Hour + ":" + (current.Minute < 10 ? "0" : "") + current.Minute;

		Player.Instance.GetComponent<SpeakAbility>().SpeakLocalized(spokenText, 3.0f);
	}

	public void TimeHasChanged(DateTime current)
	{
		// Fraction of a 12-hour dial: at 15:30, (15 + 0.5) / 12 = 1.29, giving 465 degrees, the
		// same as 105, which points at half past three.
		float timeHour = (current.Hour + current.Minute / 60.0f) / 12f;
		// short hand
		m_tHourHand.localEulerAngles = Vector3.zero;
		m_tHourHand.Rotate(Vector3.forward * 360 * timeHour);

		float timeMinute = current.Minute / 60.0f;
		
		m_tMinuteHand.localEulerAngles = Vector3.zero;
		m_tMinuteHand.Rotate(Vector3.forward * 360 * timeMinute);
	}
}
