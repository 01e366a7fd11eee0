/*
 * Builds a localized dropdown of four fullscreen modes, listed in reverse order of m_Modes, so
 * exclusive fullscreen comes first and windowed last. Picking an entry writes that mode into the
 * visual settings and applies them. Dropdown position p maps to m_Modes index Count-1-p; for
 * example, FullScreenWindow at index 2 sits at position 1.
 */
using UnityEngine;
using System.Collections.Generic;
using Michsky.UI.Dark;
using UnityEngine.Events;

public class GUIFullscreenModeDropdown : MonoBehaviour, IReloadLanguageListener
{
	[SerializeField] private CustomDropdown _customDropdown;
	private List<FullScreenMode> m_Modes = new List<FullScreenMode>();

	private void Awake()
	{
		LocalizedTexts.RegisterListener(this);
	}

	private void OnDestroy()
	{
		LocalizedTexts.UnregisterListener(this);
	}

	public void Init()
	{
		m_Modes.Clear();
		m_Modes.Add(FullScreenMode.Windowed);
		m_Modes.Add(FullScreenMode.MaximizedWindow);
		m_Modes.Add(FullScreenMode.FullScreenWindow);
		m_Modes.Add(FullScreenMode.ExclusiveFullScreen);

		_customDropdown.dropdownItems.Clear();
		List<CustomDropdown.Item> customDropdowns = new List<CustomDropdown.Item>();
		int fsModeIndex = 0;
		int fsCounter = 0;
		for (int i = m_Modes.Count - 1; i >= 0; i--)
		{
			if (Screen.fullScreenMode == m_Modes[i])
				fsModeIndex = fsCounter;
				
			CustomDropdown.Item itemToAdd = new CustomDropdown.Item();
			itemToAdd.itemName = LocalizedTexts.Get("FSM_" + m_Modes[i]);
			itemToAdd.itemIcon = null;
			itemToAdd.OnItemSelection = new UnityEvent();
			// A per-iteration copy, because a for loop shares i and every lambda would otherwise
			// see its final value of -1.
			int modeIndex = i;
			itemToAdd.OnItemSelection.AddListener(() => SetFullscreenMode(modeIndex));
			customDropdowns.Add(itemToAdd);
			
			fsCounter++;
		}

		Debug.Log("Current FS mode index: " + fsModeIndex);

		_customDropdown.dropdownItems = customDropdowns;
		_customDropdown.selectedItemIndex = fsModeIndex;
		_customDropdown.SetupDropdown();
		_customDropdown.ChangeDropdownInfo(fsModeIndex);
	}

	private void SetFullscreenMode(int modeIndex)
	{
		Settings.Instance.Visuals.fullscreen_mode = m_Modes[modeIndex];
		Settings.Instance.Visuals.Apply();
	}

	public void SetSelection(FullScreenMode mode)
	{
		int counter = 0;
		// Counts positions in the same reversed order as Init; a mode that is not in the list
		// leaves the display unchanged.
		for (int i = m_Modes.Count - 1; i >= 0; i--)
		{
			if (m_Modes[i] == mode)
			{
				_customDropdown.ChangeDropdownInfo(counter);
				break;
			}
			counter++;
		}
		
	}
	
	public void ReloadLanguage()
	{
		// Rebuilds the entries with names in the new language after a 2.2 s delay, using Invoke by
		// method name.
		Invoke("Init",2.2f);
	}
}
