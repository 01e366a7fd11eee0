/*
 * Runs a lever minigame: the player holds the use action to push a lever, and a release between
 * 0.7 and 0.85 turns one tobacco from the backpack into one cigarette. A counter of at most five
 * loaded tobacco sets the heap's height and refills from the backpack when it runs out. Update
 * drives the states: PushLever takes input, and after a release Start winds the lever back to zero
 * before PushLever resumes. The roll-cigarette GUI is put in mass-make mode and is open only in
 * PushLever.
 */
using UnityEngine;

public class MassMakeCigaretteContentActivity : MonoBehaviour
{
	#region PARAMATERS

	[SerializeField]
	Transform m_Lever;
	[SerializeField]
	Transform m_TobaccoHeap;
	[SerializeField]
	AudioSource _audioSource;

	[Header("Audio Clips")]
	[SerializeField]
	AudioClip _successSound;
    [SerializeField]
    AudioClip[] m_LeverSounds;

	int m_iMaxCounter = 5;
	float m_fLeverPushWindowMin = 0.7f;
	float m_fLeverPushWindowMax = 0.85f;
	/// <summary>
	/// Lever fill rate per second, rerolled between 1 and 1.5 on each entry to PushLever.
	/// </summary>
	float m_fLevelSpeedMul = 1f;

    #endregion

    #region PROGRAMMING

    MassMakeCigaretteActivity _makeActivity;
	Inventory _inventory;
	ItemData _tabaccoItemData;
	ItemData _cigaretteItemData;
	GUIRollCigarette _guiRollCigarette;
	Transform _cameraTransform;

	int m_iCounter;
	float m_fLeverPush = 0f;
	StateOfRolling _currentState;

	public enum StateOfRolling
	{
		Start,
		PushLever,
		Success,
		Fail
	}

	private void Start()
	{
		_cameraTransform = CameraController.Instance.transform;
		_guiRollCigarette = GUIManager.Instance.GUIRollCigarette;
		_guiRollCigarette.SetMode(GUIRollCigarette.Mode.MassMake);

		_tabaccoItemData = SaveFileManager.Instance.GetItemDataByString("Tabacco");
        _cigaretteItemData = SaveFileManager.Instance.GetItemDataByString("Cigarette");

		_inventory = Player.Instance.Inventory;
		_makeActivity = Player.Instance.GetComponent<MassMakeCigaretteActivity>();

		ResetToStart();
		// Starts with the backpack's tobacco capped at five; 12 tobacco gives 5.
		m_iCounter = _inventory.GetNumberOfItemsInBackpack(_tabaccoItemData);
		if (m_iCounter > m_iMaxCounter)
			m_iCounter = m_iMaxCounter;
		RefreshByCounter();
    }

    private void Update()
    {
		ActionDependOnState();
    }

    void RefreshLever()
	{
		// The lever turns 160 degrees at full push, so a push of 0.8 gives 128 degrees.
		m_Lever.localEulerAngles = Vector3.forward * 160 * m_fLeverPush;
	}

	void RefreshByCounter()
	{
		// Heap height is counter over maximum, e.g. 3 of 5 gives 0.6.
		float fLerp = (float)m_iCounter / (float)m_iMaxCounter;
		m_TobaccoHeap.localScale = new Vector3(1f, fLerp, 1f);
	}

	void ChangeState(StateOfRolling newState)
	{
		// Repeating the current state does nothing, so the GUI is not reopened and the rate is not
		// rerolled.
		if (_currentState == newState)
			return;
		_currentState = newState;

		if (_currentState == StateOfRolling.PushLever)
		{
			_guiRollCigarette.Open();
			m_fLevelSpeedMul = Random.Range(1f, 1.5f);
		}
		else
		{
			_guiRollCigarette.Close();
		}
	}

	public void ResetToStart()
	{
		ChangeState(StateOfRolling.PushLever);
	}

	void ActionDependOnState()
	{
		if (_currentState == StateOfRolling.Start)
		{
			if (m_fLeverPush > 0f)
			{
				// Winds back at 2 per second, so a full push takes half a second to return.
				m_fLeverPush -= Time.deltaTime * 2f;
				if (m_fLeverPush <= 0f) ChangeState(StateOfRolling.PushLever);
			}
			else ChangeState(StateOfRolling.PushLever);

			RefreshLever();
		}
		else if (_currentState == StateOfRolling.PushLever)
		{
			if (SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem))
			{
				// The lever sound plays only when the push starts from zero.
				if (m_fLeverPush <= 0f)
                {
                    PlayWithRandomPitch(m_LeverSounds[Random.Range(0, m_LeverSounds.Length)]);
                }
                    

				// At a rate of 1.2, reaching 0.7 takes about 0.58 s, and the whole window lasts
				// only 0.125 s.
				m_fLeverPush += Time.deltaTime * m_fLevelSpeedMul;
				if (m_fLeverPush > 1f) m_fLeverPush = 1f;
			}
			else if (m_fLeverPush > 0f)
			{
				OnLeverReleased();
				return;
			}
			RefreshLever();
			// Marks the middle of the success window, 0.775.
			_guiRollCigarette.SetHolderLerp(0.5f * (m_fLeverPushWindowMin + m_fLeverPushWindowMax));
			_guiRollCigarette.SetComboMulti(1f);
			_guiRollCigarette.SetCigaretteLerp(m_fLeverPush);
		}
	}

	void OnLeverReleased()
	{
        PlayWithRandomPitch(m_LeverSounds[Random.Range(0, m_LeverSounds.Length)]);

        // Failures are checked in order: no tobacco, too hard, too soft; exactly 0.7 or 0.85
        // succeeds.
        if (m_iCounter == 0)
			Player.Instance.SpeakAbility.Speak("CigaretteFail_NoTobacco");
		else if (m_fLeverPush > m_fLeverPushWindowMax)
            Player.Instance.SpeakAbility.Speak("CigaretteFail_TooHard");
		else if (m_fLeverPush < m_fLeverPushWindowMin)
            Player.Instance.SpeakAbility.Speak("CigaretteFail_TooSoft");

		else
		{
			_inventory.RemoveItem(_tabaccoItemData, 1);
            _inventory.AddItemsToInventory(_cigaretteItemData, 1);
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(_cigaretteItemData.Icon, 1, true);
            QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerProducedItem, _cigaretteItemData.name);

            PlayWithRandomPitch(_successSound);

            // When the loaded counter reaches zero, it refills from the backpack, which RemoveItem
            // has already reduced.
            m_iCounter--;
            if (m_iCounter < 0)
                m_iCounter = 0; 
            RefreshByCounter();

			if (m_iCounter == 0)
			{
				m_iCounter = _inventory.GetNumberOfItemsInBackpack(_tabaccoItemData);
				if (m_iCounter > m_iMaxCounter)
					m_iCounter = m_iMaxCounter;
				RefreshByCounter();

				if (m_iCounter == 0)
					Player.Instance.SpeakAbility.Speak("CigaretteFail_NoTobacco");
			}
		}

		// Every release, success or failure, goes to Start so the lever winds back.
		ChangeState(StateOfRolling.Start);
	}

    private void PlayWithRandomPitch(AudioClip clip, float pitch = -10f)
    {
        // The default of -10 means a random pitch between 0.9 and 1.1.
        if (pitch == -10f)
			_audioSource.pitch = Random.Range(.9f, 1.1f);
        else
			_audioSource.pitch = pitch;

        _audioSource.PlayOneShot(clip);
    }

    #endregion

    #region CALLBACKS

    #endregion
}
