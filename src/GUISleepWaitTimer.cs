/*
 * Lets the player pick a number of hours to sleep or wait with a slider or controller left/right,
 * and shows the hours and the resulting clock time. Open restores the last chosen value and
 * subscribes to controller events; Close unsubscribes them and cancels the activity unless
 * sleeping already started. SetActivity must be called before Open, because Refresh and Close use
 * the activity without a null check.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUISleepWaitTimer : GUIWindow
{
	[SerializeField]
	private TextMeshProUGUI m_uiHours;

	[SerializeField]
	private Slider m_uiTimerSlider;

	[SerializeField]
	private GameObject m_uiSleepInfo;

	[SerializeField]
	private GameObject m_uiWaitInfo;

	private SleepingActivity m_SleepingActivity;

	/// <summary>
	/// Chosen hours, kept between openings; only its whole part is used.
	/// </summary>
	private float m_fTimer = 1f;

	public void OnAccept()
	{
		FirstDayDirector day = GameManager.Instance.Day01;
		SecondDayDirector day2 = GameManager.Instance.Day02;
		if (day.gameObject.activeSelf)
		{
			// While the first-day director is active, accepting also schedules both directors'
			// methods by name to run after 6 seconds.
			day.Invoke("SetNextDay", 6f);
			day2.Invoke("KillAllAnimalsBurnBarn", 6f);
		}
		m_SleepingActivity.SleepForHours((int)m_fTimer);
		Close();
	}

	public void OnCancel()
	{
		m_SleepingActivity.Cancel();
		Close();
	}

	public void OnSliderValue(Slider slider)
	{
		m_fTimer = slider.value;
		Refresh();
	}

	private void More()
	{
		// Unity's Slider clamps value to its range, so More and Less stop at the slider's bounds.
		m_uiTimerSlider.value += 1f;
	}

	private void Less()
	{
		m_uiTimerSlider.value -= 1f;
	}

	public override void Open()
	{
		base.Open();
		// Sets the slider without firing its change callback, so reopening doesn't re-run
		// OnSliderValue.
		m_uiTimerSlider.SetValueWithoutNotify(m_fTimer);
		Refresh();
		// The short lock and the subscriptions pair with the matching unsubscriptions in Close.
		ControllerSupport.Instance.Lock(0.25f);
		ControllerSupport.Instance.OnLeftActionEvent += Less;
		ControllerSupport.Instance.OnRightActionEvent += More;
		ControllerSupport.Instance.OnConfirmActionEvent += OnAccept;
		ControllerSupport.Instance.OnCancelActionEvent += OnCancel;
	}

	public override void Close()
	{
		if (!m_SleepingActivity.WentSleeping)
		{
			m_SleepingActivity.Cancel();
		}
		base.Close();
		ControllerSupport.Instance.Lock(0.25f);
		ControllerSupport.Instance.OnLeftActionEvent -= Less;
		ControllerSupport.Instance.OnRightActionEvent -= More;
		ControllerSupport.Instance.OnConfirmActionEvent -= OnAccept;
		ControllerSupport.Instance.OnCancelActionEvent -= OnCancel;
	}

	public override void Refresh()
	{
		base.Refresh();
		m_uiHours.text = (int)m_fTimer + " " + LocalizedTexts.Get("Hours");
		if (TimeController.Instance)
		{
			DateTime currentDate = TimeController.Instance.CurrentDate;
			// Example: at 22:30 with 8 hours chosen, the text ends with "6:30"; a minute below 10
			// gets a leading zero, as in "7:05".
			currentDate = currentDate.AddHours((int)m_fTimer);
			if (m_SleepingActivity.IsInBed())
			{
				m_uiHours.text = m_uiHours.text + ", " + LocalizedTexts.Get("WakeUpAt") + " " + currentDate.Hour + ":" + ((currentDate.Minute >= 10) ? "" : "0") + currentDate.Minute;
			}
			else
			{
				m_uiHours.text = m_uiHours.text + ", " + LocalizedTexts.Get("StopWaitingAt") + " " + currentDate.Hour + ":" + ((currentDate.Minute >= 10) ? "" : "0") + currentDate.Minute;
			}
		}
		m_uiSleepInfo.SetActive(m_SleepingActivity.IsInBed());
		m_uiWaitInfo.SetActive(!m_SleepingActivity.IsInBed());
	}

	public void SetActivity(SleepingActivity sa)
	{
		m_SleepingActivity = sa;
	}
}
