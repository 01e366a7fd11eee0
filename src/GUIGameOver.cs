/*
 * Game-over screen that fades its parts in on a timer driven by Update. After a 5 s wait the whole
 * group fades in over 1 s and holds until 2 s. Then reason, age and stats each fade in over 1 s
 * and hold until 3 s, and finally the buttons fade in over 1 s, for about 17 s in total.
 * SetupAndShow fills the texts, opens the window and restarts the sequence. Start sets all alphas
 * to zero first.
 */
using UnityEngine;
using TMPro;

public class GUIGameOver : GUIWindow
{
	[SerializeField] private TextMeshProUGUI m_Reason;
	[SerializeField] private TextMeshProUGUI m_Age;
	[SerializeField] private TextMeshProUGUI m_Stats;
	[SerializeField] private CanvasGroup m_ButtonsGroup;
	[SerializeField] private GameObject m_uiLoadLastSave;												// Przycisk ladowania poprzedniego zapisu

	/// <summary>
	/// Update has no case for Done, so the sequence stops there.
	/// </summary>
	[SerializeField] private Phase m_iPhase;
	private float m_fPhaseTimer;

	public enum Phase { Wait, ShowUp, Reason, Age, Stats, Buttons, Done }

	private CanvasGroup m_Group;

	void Awake()
	{
		m_Group = GetComponent<CanvasGroup>();
	}

	void Start()
	{
		m_Group.alpha = 0f;

		SetAlpha(m_Reason, 0f);
		SetAlpha(m_Age, 0f);
		SetAlpha(m_Stats, 0f);

		m_ButtonsGroup.alpha = 0f;
	}

	void Update()
	{
		switch (m_iPhase)
		{
			case Phase.Wait:
				m_fPhaseTimer += Time.deltaTime;
				if (m_fPhaseTimer >= 5f)
					SetPhase(Phase.ShowUp);
				break;
			case Phase.ShowUp:
				m_fPhaseTimer += Time.deltaTime;
				// The timer counts seconds into the phase, so Clamp01 gives a one-second fade: 0.4
				// s gives alpha 0.4.
				m_Group.alpha = Mathf.Clamp01(m_fPhaseTimer);
				if (m_fPhaseTimer >= 2f)
					SetPhase(Phase.Reason);
				break;
			case Phase.Reason:
				m_fPhaseTimer += Time.deltaTime;
				SetAlpha(m_Reason, Mathf.Clamp01(m_fPhaseTimer));
				if (m_fPhaseTimer >= 3f)
					SetPhase(Phase.Age);
				break;
			case Phase.Age:
				m_fPhaseTimer += Time.deltaTime;
				SetAlpha(m_Age, Mathf.Clamp01(m_fPhaseTimer));
				if (m_fPhaseTimer >= 3f)
					SetPhase(Phase.Stats);
				break;
			case Phase.Stats:
				m_fPhaseTimer += Time.deltaTime;
				SetAlpha(m_Stats, Mathf.Clamp01(m_fPhaseTimer));
				if (m_fPhaseTimer >= 3f)
					SetPhase(Phase.Buttons);
				break;
			case Phase.Buttons:
				m_fPhaseTimer += Time.deltaTime;
				m_ButtonsGroup.alpha = Mathf.Clamp01(m_fPhaseTimer);
				if (m_fPhaseTimer >= 1f)
					SetPhase(Phase.Done);
				break;
		}
	}

	private void SetPhase(Phase p)
	{
		m_iPhase = p;
		m_fPhaseTimer = 0f;

		if (m_iPhase == Phase.Buttons)
		{
			nl.OnActivated();

			// Mouse users get a free, visible cursor once the buttons appear.
			if (!ControllerSupport.Instance.IsActive())
			{
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.None;
			}
		}
	}

	private void SetAlpha(TextMeshProUGUI tmp, float fAlpha)
	{
		Color c = tmp.color;
		c.a = fAlpha;
		tmp.color = c;
	}

	public void SetupAndShow(string sReason, string sAge, string sStats)
	{
		m_Reason.text = sReason;
		m_Age.text = sAge;
		m_Stats.text = sStats;

		Open();
		SetPhase(Phase.Wait);

		Checkpoint checkPoint = Checkpoint.None;
		if (PlayerPrefs.HasKey("Checkpoint"))
			checkPoint = (Checkpoint)PlayerPrefs.GetInt("Checkpoint");

		string dummy;
		// The load button shows when a continue file exists and savegames are enabled, or when a
		// checkpoint other than None is stored in PlayerPrefs.
		m_uiLoadLastSave.SetActive((SaveFileManager.CheckIfThereIsFileToContinue(out dummy) 
		                            && Version.Instance.GetVersionData.EnableSavegame)
		                           || checkPoint != Checkpoint.None);
	}

	public void OnLoadLastSave()
	{
		Preloader.ms_bAutoLoadFromLastSavegame = true;
		GUIManager.Instance.PauseMenu.ReturnToMainMenu();
	}

	public void OnStartNewGame()
	{
		Debug.Log("TODO: starting new game without going to main menu");
	}

	public void OnQuitToMainMenu()
	{
		GUIManager.Instance.PauseMenu.ReturnToMainMenu();
	}
}
