/*
 * Shows the tractor dashboard. Awake sets the static Instance, which other code uses to push
 * speed, gear, fuel, damage state and available commands into the labels. RefreshNames fills the
 * fixed captions and key hints, and it runs at Start, on a language reload and whenever the
 * controller is activated or deactivated, so the hints switch between gamepad sprite tags and
 * keyboard key names. Start also hides the panel until Show(true) is called.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUITractor : MonoBehaviour, IReloadLanguageListener
{
    public static GUITractor Instance;
	[SerializeField] private Text m_SpeedName;
	[SerializeField] private Text m_SpeedValue;
	[SerializeField] private Text m_GearName;
	[SerializeField] private Text m_GearValue;
	[SerializeField] private Text m_FuelName;
	[SerializeField] private Text m_FuelValue;
	[SerializeField] private Text m_GearHint;
	[SerializeField] private TextMeshProUGUI m_GearHintKeys;
	[SerializeField] private TextMeshProUGUI m_TurboHintKey;
	[SerializeField] private TextMeshProUGUI m_ChangeViewHintKey;
	[SerializeField] private Text m_TurboHintName;
	[SerializeField] private Text m_ChangeViewHintName;
	[SerializeField] private GameObject m_DamagedHint;
	
	/// <summary>
	/// Parallel arrays, one entry per command slot. RefreshNames writes key hints only for indices
	/// 0 and 1, and SetExternalCommands expects no more commands than these arrays hold.
	/// </summary>
	[SerializeField] private TextMeshProUGUI[] m_ExternalCommandsKeys;
	[SerializeField] private Text[] m_ExternalCommandsNames;

	
	private void Awake() {
		Instance = this;
	}

    private void Start() {
        RefreshNames();
        Show(false);
        LocalizedTexts.RegisterListener(this);
        // Both events call RefreshNames, and OnDestroy unsubscribes them from
        // ControllerSupport.Instance.
        ControllerSupport.Instance.OnActivatedEvent += RefreshNames;
        ControllerSupport.Instance.OnDeactivatedEvent += RefreshNames;
    }

	private void OnDestroy() {
		LocalizedTexts.UnregisterListener(this);
		ControllerSupport.Instance.OnActivatedEvent -= RefreshNames;
		ControllerSupport.Instance.OnDeactivatedEvent -= RefreshNames;
	}

    private void RefreshNames() {
        m_SpeedName.text = LocalizedTexts.Get("TractorUI_Speed");
        m_GearName.text = LocalizedTexts.Get("TractorUI_Gear");
        m_FuelName.text = LocalizedTexts.Get("TractorUI_Fuel");
        m_GearHint.text = LocalizedTexts.Get("TractorUI_GearHint");
        if (ControllerSupport.Instance.IsActive()) {
            // With a controller active, the TextMeshPro labels get sprite tags named after each
            // binding's m_sGamepadInput, with spaces between the gear-up and gear-down icons.
            // Otherwise LocalizedTexts.NameOfKey turns each binding's m_iPrimary into a key name,
            // and the two gear keys are joined with a slash.
            m_GearHintKeys.text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearUp).m_sGamepadInput + ">" +
                                  "      " + 
                                  "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearDown).m_sGamepadInput + ">";
            m_TurboHintKey.text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Turbo).m_sGamepadInput + ">";
            m_ChangeViewHintKey.text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.ChangeView).m_sGamepadInput + ">";
            m_ExternalCommandsKeys[0].text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand1).m_sGamepadInput + ">";
            m_ExternalCommandsKeys[1].text = "<sprite name=" + SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand2).m_sGamepadInput + ">";
		} else {
            m_GearHintKeys.text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearUp).m_iPrimary) + " / " +
                                  LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.GearDown).m_iPrimary);
			m_TurboHintKey.text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.Turbo).m_iPrimary);
            m_ChangeViewHintKey.text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.ChangeView).m_iPrimary);
            m_ExternalCommandsKeys[0].text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand1).m_iPrimary);
            m_ExternalCommandsKeys[1].text = LocalizedTexts.NameOfKey(SettingsControls.Instance.GetBinding(SettingsControls.InputAction.TractorCommand2).m_iPrimary);
        }
        m_TurboHintName.text = LocalizedTexts.Get("Turbo");
        m_ChangeViewHintName.text = LocalizedTexts.Get("Action_ChangeView");
    }
	
	public void Show(bool b) {
		gameObject.SetActive(b);
	}
	
	public void SetSpeedValue(float fSpeed) {
		// The int cast truncates toward zero, so 12.9 shows as 12 km/h and -3.7 as -3 km/h.
		m_SpeedValue.text = (int)(fSpeed) + " km/h";
	}
	
	public void SetGearValue(int iGear) {
		// Gear 0 is shown as R; any other value, negatives included, prints as its number.
		if (iGear == 0) {
			m_GearValue.text = "R";
			return;
		}
		
		m_GearValue.text = "" + iGear;
	}
	
	public void SetFuelValue(float fFuel) {
		// F1 keeps one decimal with rounding, so 3.14 shows as 3.1 L; the decimal separator
		// follows the current culture.
		m_FuelValue.text = string.Format("{0:F1}", fFuel) + " L";
	}
	
	public void ShowDamagedHint(bool s) {
		m_DamagedHint.SetActive(s);
	}

    /// <summary>
    /// Hides every command key and name first, so a null or shorter list leaves the unused slots
    /// hidden. Each string in commands is a localization key for the name shown in the slot with
    /// the same index.
    /// </summary>
    public void SetExternalCommands(List<string> commands)
    {
	    for (int i = 0; i < m_ExternalCommandsKeys.Length; i++) {
		    m_ExternalCommandsKeys[i].enabled = m_ExternalCommandsNames[i].enabled = false;
	    }
	    
	    if (commands == null) {
		    return;
	    }

	    for (int i = 0; i < commands.Count; i++) {
		    m_ExternalCommandsNames[i].enabled = m_ExternalCommandsKeys[i].enabled = true;
		    m_ExternalCommandsNames[i].text = LocalizedTexts.Get(commands[i]);
	    }
    }
    

    public void ReloadLanguage()
    {
        RefreshNames();
    }
}
