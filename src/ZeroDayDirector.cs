/*
 * Runs day zero. On enable it resets the farm, fixes the date and weather, locks the inventory,
 * quests and map, and starts the intro story in autostart mode. The story speaks one localized
 * IntroStory_N line each time the dolly camera reports a position change. It ends when the lines
 * run out, or when the player skips with Space or gamepad B. Skipping requires delayed loading to
 * have finished and five seconds to have passed. Finishing unlocks the inventory and moves the
 * game to day 1.
 */
using System;
using UnityEngine;

public class ZeroDayDirector : DayDirector
{
	private bool _isInitStory;

	private bool m_bSkipIntroEnabled;

	private int m_iIntroPhaseCount;

	/// <summary>
	/// Counts down only while the story runs; skipping is refused until it falls below zero.
	/// </summary>
	private float _timeLeftSkipOpening = 5f;

	private int m_iIntroStoryPhase = -1;

	protected override void OnEnable()
	{
		base.OnEnable();
		player.IsDrunk = false;
		_aiFluffy.GoToSleep(pigStartingPosition);
		barn.RepairAll();
		CameraController.Instance.enabled = true;
		CameraController.Instance.SetMode(CameraController.Mode.DollyEffect);
		if (GameManager.ms_iMode == GameManager.Mode.AutostartTutorial)
		{
			InitStory(isAutostart: true);
		}
		DateTime currentDate = new DateTime(1954, 5, 20, 12, 0, 0, DateTimeKind.Local);
		TimeController.Instance.BlockTimePeriods(true);
		TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
		TimeController.Instance.SetCurrentDate(currentDate);
		WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.ClearSunny, false);
		EnviroManager.Instance.ForceWetness(UnityEngine.Random.Range(0f, 0.4f));
		// Runs after SetCurrentDate so the environment reflects the forced date.
		EnviroManager.Instance.SetToCurrentDate();
		GUIInteractions.Instance.HideInteractions();
		CropManager.GetInstance().ActivateProjectors();
		GUIInventory.ms_bLocked = true;
		QuestManager.Instance.SetLocked(true);
		GUIManager.Instance.Map.SetLimitedMode(true);
		GUIManager.Instance.Map.SetLocked(true);
		// The skip button appears only once delayed loading finishes; until then it is hidden and
		// skipping is disabled.
		MultiSceneManager.Instance.OnDelayedLodingDoneEvent += OnDelayedLodingDone;
		ShowSkipIntroButton(bShow: false);
		CropManager.GetInstance().ForceCropPatchesRefresh();
	}

	/// <summary>
	/// Removes the loading handler, and the others only in autostart mode; handlers added by a
	/// direct InitStory call stay subscribed.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		MultiSceneManager.Instance.OnDelayedLodingDoneEvent -= OnDelayedLodingDone;
		if (GameManager.ms_iMode == GameManager.Mode.AutostartTutorial)
		{
			CameraController.Instance.GetComponent<CameraDollyEffect>().OnCamPositionChanged -= OnCamPositionChanged;
			GUIManager.Instance.DatePrinter.OnFadeOoutStarted -= SetupDollyCamera;
		}
		_isInitStory = false;
		GUIInventory.ms_bLocked = false;
		CancelInvoke();
	}

	private void Update()
	{
		if (_isInitStory)
		{
			_timeLeftSkipOpening -= Time.deltaTime;
			if (Input.GetKeyDown(KeyCode.Space) || ControllerSupport.Instance.IsButtonDown(ControllerSupport.Button.Gamepad_B))
			{
				OnSpacePressed();
			}
		}
	}

	public void InitStory(bool isAutostart = false)
	{
		Debug.Log("Init story");
		m_iIntroStoryPhase = -1;
		InitIntroStory();
		if (isAutostart)
		{
			// Autostart waits for the date printer's fade-out before starting the dolly camera; a
			// direct call starts it at once.
			GUIManager.Instance.DatePrinter.OnFadeOoutStarted += SetupDollyCamera;
		}
		else
		{
			SetupDollyCamera();
		}
		playerSpeakAbility = Player.Instance.SpeakAbility;
		CameraController.Instance.OverrideProfile(Resources.Load<CameraProfile>("CameraProfiles/Sleeping"));
		_isInitStory = true;
	}

	private void SetupDollyCamera()
	{
		Debug.Log("Setup dolly camera");
		CameraDollyEffect cameraDollyEffect = CameraController.Instance.GetComponent<CameraDollyEffect>();
		cameraDollyEffect.OnCamPositionChanged += OnCamPositionChanged;
		cameraDollyEffect.Restart();
	}

	private void InitIntroStory()
	{
		m_iIntroPhaseCount = 0;
		// Counts consecutive IntroStory_0, IntroStory_1, ... keys, stopping at the first gap or at
		// 100; e.g. keys 0 to 4 give a count of 5.
		for (int i = 0; i < 100; i++)
		{
			if (!LocalizedTexts.Has("IntroStory_" + i))
			{
				break;
			}
			m_iIntroPhaseCount++;
		}
		Debug.Log("Intro story count: " + m_iIntroPhaseCount);
	}

	private void OnCamPositionChanged()
	{
		Debug.Log("OnCamPositionChanged");
		m_iIntroStoryPhase++;
		if (m_iIntroStoryPhase < m_iIntroPhaseCount)
		{
			playerSpeakAbility.Speak("IntroStory_" + m_iIntroStoryPhase);
		}
		else
		{
			OnIntroStoryFinished();
		}
	}

	private void OnSpacePressed()
	{
		if (_timeLeftSkipOpening < 0f && m_bSkipIntroEnabled)
		{
			OnIntroStoryFinished();
			Debug.Log("Skip intro");
		}
	}

	private void OnIntroStoryFinished()
	{
		Debug.Log("OnInStoryFinished");
		playerSpeakAbility.Clear();
		GUIInventory.ms_bLocked = false;
		GUIManager.Instance.Inventory.SetMoralityVisible(false);
		QuestManager.Instance.SetLocked(true);
		GUIManager.Instance.Map.SetLocked(true);
		ShowSkipIntroButton(bShow: false);
		GameManager.Instance.SetDay(1);
	}

	public void OnDelayedLodingDone()
	{
		ShowSkipIntroButton(bShow: true);
	}

	private void ShowSkipIntroButton(bool bShow)
	{
		GUIInteractions.Instance.SetupSpaceAction("Skip");
		GUIInteractions.Instance.ShowSpaceAction(bShow);
		m_bSkipIntroEnabled = bShow;
	}

	protected override void OnDateFadeoutComplete()
	{
	}
}
