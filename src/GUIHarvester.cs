/*
 * Heads-up display for the harvester. It shows speed, gear, fuel and a fourth float value, key
 * hints for gear, view and two commands, and per-slot processed-grain counters. Awake sets the
 * single Instance, and callers push values through the Set methods. RefreshNames rebuilds the
 * localized labels and key hints, switching between gamepad sprite tags and keyboard key names. It
 * runs at Start, on language reload through the registered listener, and when the controller is
 * activated or deactivated. The panel is hidden right after the first refresh.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIHarvester : MonoBehaviour, IReloadLanguageListener
{
	public static GUIHarvester Instance;

	[SerializeField]
	private Text m_SpeedName;

	[SerializeField]
	private Text m_SpeedValue;

	[SerializeField]
	private Text m_GearName;

	[SerializeField]
	private Text m_GearValue;

	[SerializeField]
	private Text m_FuelName;

	[SerializeField]
	private Text m_FuelValue;

	[SerializeField]
	private Text m_StringName;

	[SerializeField]
	private Text m_StringValue;

	[SerializeField]
	private Text m_GearHint;

	[SerializeField]
	private TextMeshProUGUI m_GearHintKeys;

	[SerializeField]
	private Text m_ChangeViewHint;

	[SerializeField]
	private TextMeshProUGUI m_ChangeViewKey;

	[SerializeField]
	private TextMeshProUGUI[] m_ExternalCommandsKeys;

	[SerializeField]
	private Text[] m_ExternalCommandsNames;

	[SerializeField]
	private GameObject m_GrainsMain;

	[SerializeField]
	private GameObject[] m_Grains;

	[SerializeField]
	private Image[] m_GrainIcons;

	[SerializeField]
	private Text[] m_GrainValues;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		RefreshNames();
		Show(show: false);
		LocalizedTexts.RegisterListener(this);
		ControllerSupport.Instance.OnActivatedEvent += RefreshNames;
		ControllerSupport.Instance.OnDeactivatedEvent += RefreshNames;
	}

	private void OnDestroy()
	{
		LocalizedTexts.UnregisterListener(this);
		// These unsubscriptions mirror Start and must stay paired with it to avoid calls into a
		// destroyed panel.
		ControllerSupport.Instance.OnActivatedEvent -= RefreshNames;
		ControllerSupport.Instance.OnDeactivatedEvent -= RefreshNames;
	}

	private void RefreshNames()
	{
		m_SpeedName.text = LocalizedTexts.Get("TractorUI_Speed");
		m_GearName.text = LocalizedTexts.Get("TractorUI_Gear");
		m_FuelName.text = LocalizedTexts.Get("TractorUI_Fuel");
		m_StringName.text = LocalizedTexts.Get("HarvesterUI_String");
		m_GearHint.text = LocalizedTexts.Get("TractorUI_GearHint");
		m_ChangeViewHint.text = LocalizedTexts.Get("Action_ChangeView");
		if (ControllerSupport.Instance.IsActive())
		{
			// These are TextMeshPro sprite tags named after each binding's gamepad input. The
			// spaces separate the two gear sprites.
			m_GearHintKeys.text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearUp).m_sGamepadInput + ">      <sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearDown).m_sGamepadInput + ">";
			m_ChangeViewKey.text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.ChangeView).m_sGamepadInput + ">";
			// Only entries 0 and 1 are written, so the command key array needs at least two
			// elements.
			m_ExternalCommandsKeys[0].text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand1).m_sGamepadInput + ">";
			m_ExternalCommandsKeys[1].text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand2).m_sGamepadInput + ">";
		}
		else
		{
			// The keyboard hint shows primary key names, for example the GearUp and GearDown keys
			// joined by " / ".
			m_GearHintKeys.text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearUp).m_iPrimary) + " / " + LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearDown).m_iPrimary);
			m_ChangeViewKey.text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.ChangeView).m_iPrimary);
			m_ExternalCommandsKeys[0].text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand1).m_iPrimary);
			m_ExternalCommandsKeys[1].text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand2).m_iPrimary);
		}
	}

	public void Show(bool show)
	{
		base.gameObject.SetActive(show);
	}

	public void SetSpeedValue(float fSpeed)
	{
		// The cast truncates toward zero, so 12.9 shows "12 km/h".
		m_SpeedValue.text = (int)fSpeed + " km/h";
	}

	public void SetGearValue(int iGear)
	{
		// Gear 0 is shown as "R". Any other value is printed as its number.
		if (iGear == 0)
		{
			m_GearValue.text = "R";
		}
		else
		{
			m_GearValue.text = string.Concat(iGear);
		}
	}

	public void SetFuelValue(float fFuel)
	{
		// One decimal place in the current culture, so 7.26 shows "7.3 L".
		m_FuelValue.text = $"{fFuel:F1} L";
	}

	public void SetStringValue(float fString)
	{
		m_StringValue.text = $"{fString:F1}";
	}

	public void SetProcessedGrains(int iSlot, Sprite icon, int iCount)
	{
		// A count of 0 or less hides that slot.
		if (iCount > 0)
		{
			m_Grains[iSlot].SetActive(value: true);
			m_GrainIcons[iSlot].sprite = icon;
			m_GrainValues[iSlot].text = string.Concat(iCount);
		}
		else
		{
			m_Grains[iSlot].SetActive(value: false);
		}
		// The parent group is shown only if at least one slot is still active after this update.
		bool noGrainShown = true;
		for (int i = 0; i < m_Grains.Length; i++)
		{
			if (m_Grains[i].activeSelf)
			{
				noGrainShown = false;
			}
		}
		m_GrainsMain.SetActive(!noGrainShown);
	}

	public void SetExternalCommands(List<string> commands)
	{
		// Everything is hidden first, so entries from a longer previous list do not linger.
		for (int i = 0; i < m_ExternalCommandsKeys.Length; i++)
		{
			m_ExternalCommandsKeys[i].enabled = (m_ExternalCommandsNames[i].enabled = false);
		}
		if (commands == null)
		{
			return;
		}
		// commands.Count must not exceed either array's length, or indexing throws.
		for (int j = 0; j < commands.Count; j++)
		{
			m_ExternalCommandsNames[j].enabled = (m_ExternalCommandsKeys[j].enabled = true);
			// Each command string is a localization key.
			m_ExternalCommandsNames[j].text = LocalizedTexts.Get(commands[j]);
		}
	}

	public void ReloadLanguage()
	{
		RefreshNames();
	}
}
