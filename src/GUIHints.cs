/*
 * Shows one localized hint at a time for a limited duration. Awake collects child objects named
 * after each ID below _MAX and warns about any missing one. Start localizes and hides them.
 * DisplayHint clears the current hint, looks the new one up by name, and starts a countdown that
 * Update decrements until it hides the hint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIHints : MonoBehaviour
{
	public enum ID
	{
		Intro_1,
		Intro_2,
		PressRMBToAim,
		HoldShiftToRun,
		FollowThePig,
		OpenInventoryKeys,
		HoldOn,
		LetGo,
		/// <summary>
		/// _MAX only bounds the Awake loop. It has no child object.
		/// </summary>
		_MAX
	}

	[SerializeField]
	private float m_fHintDisplayTime = 5f;

	private List<GameObject> m_Hints = new List<GameObject>();

	private float m_fTimer;

	private GameObject m_CurrentHint;

	public static GUIHints Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
		for (ID iD = ID.Intro_1; iD < ID._MAX; iD++)
		{
			Transform hintTransform = base.transform.Find(string.Concat(iD));
			if (hintTransform)
			{
				m_Hints.Add(hintTransform.gameObject);
			}
			else
			{
				Debug.LogWarning("Hint '" + iD + "' not found in GUI/Hints");
			}
		}
	}

	private void Start()
	{
		foreach (GameObject hint in m_Hints)
		{
			Text[] hintTexts = hint.GetComponentsInChildren<Text>();
			foreach (Text text in hintTexts)
			{
				// Each Text's object name is used as its localization key.
				text.text = LocalizedTexts.Get(text.name);
			}
			hint.SetActive(false);
		}
	}

	private void Update()
	{
		if (m_fTimer > 0f)
		{
			m_fTimer -= Time.deltaTime;
			if (m_fTimer <= 0f)
			{
				Show(s: false);
			}
		}
	}

	private void Show(bool s)
	{
		// Does nothing when no hint is current. Hiding also drops the reference, so a later hide
		// is a no-op.
		if (m_CurrentHint)
		{
			m_CurrentHint.SetActive(s);
			if (!s)
			{
				m_CurrentHint = null;
				return;
			}
			// Texts are re-localized on every show so a language change is picked up.
			Text[] hintTexts = m_CurrentHint.GetComponentsInChildren<Text>();
			foreach (Text text in hintTexts)
			{
				text.text = LocalizedTexts.Get(text.name);
			}
		}
	}

	private GameObject GetHintByID(ID id)
	{
		foreach (GameObject hint in m_Hints)
		{
			if (hint.name == string.Concat(id))
			{
				return hint;
			}
		}
		return null;
	}

	public void DisplayHint(ID iHintID)
	{
		Clear();
		m_CurrentHint = GetHintByID(iHintID);
		if (m_CurrentHint)
		{
			m_fTimer = m_fHintDisplayTime;
			Show(s: true);
		}
	}

	public void DisplayHint(ID iHintID, float fDisplayTime)
	{
		Clear();
		m_CurrentHint = GetHintByID(iHintID);
		if (m_CurrentHint)
		{
			// A time of 0 or less keeps the hint up until Clear or another DisplayHint, because
			// Update only counts down positive timers.
			m_fTimer = fDisplayTime;
			Show(s: true);
		}
	}

	public void Clear()
	{
		Show(s: false);
		m_fTimer = 0f;
	}
}
