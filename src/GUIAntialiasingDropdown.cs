/*
 * Fills a CustomDropdown with one localized entry per anti-aliasing mode, marks the current
 * SettingsVisuals.aa_mode as selected, and writes and applies a mode when an entry is picked. It
 * listens for language changes for its lifetime and rebuilds the list after each one.
 */
using Michsky.UI.Dark;
using UnityEngine;

public class GUIAntialiasingDropdown : MonoBehaviour, IReloadLanguageListener
{
    private readonly string[] ms_sOptionNames =
    {
        "Off",
        "Low",
        "Medium",
        "High",
    };

    [SerializeField]
    private CustomDropdown _customDropdown;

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
        _customDropdown.dropdownItems.Clear();
        System.Collections.Generic.List<CustomDropdown.Item> items = 
            new System.Collections.Generic.List<CustomDropdown.Item>();

        // The enum value serves as both array index and dropdown index, so AAMode must start at
        // Off as 0 and follow the order of ms_sOptionNames.
        for (SettingsVisuals.AAMode aaMode = SettingsVisuals.AAMode.Off; (int)aaMode < ms_sOptionNames.Length; ++aaMode)
        {
            // The per-iteration copy is required because the loop variable is shared; capturing it
            // directly would make every entry set the value left after the loop (4).
            SettingsVisuals.AAMode iAAM = aaMode;
            CustomDropdown.Item item = new CustomDropdown.Item();
            item.itemName = LocalizedTexts.Get(ms_sOptionNames[(int)aaMode]);
            item.itemIcon = null;
            item.OnItemSelection = new UnityEngine.Events.UnityEvent();
            item.OnItemSelection.AddListener(() => SetAAMode(iAAM));
            items.Add(item);
        }
        _customDropdown.dropdownItems = items;
        int iSelIndex = (int)SettingsVisuals.Instance.aa_mode;
        Debug.Log("Current AA mode: " + SettingsVisuals.Instance.aa_mode);
        _customDropdown.selectedItemIndex = iSelIndex;
        _customDropdown.SetupDropdown();
        _customDropdown.ChangeDropdownInfo(iSelIndex);
    }

    private void SetAAMode(SettingsVisuals.AAMode aam)
    {
        if (SettingsVisuals.Instance != null)
        {
            Debug.Log($"SetAAMode({aam})");
            SettingsVisuals.Instance.aa_mode = aam;
            SettingsVisuals.Instance.Apply();
        }
    }

    public void SetSelection(SettingsVisuals.AAMode aam)
    {
        _customDropdown.ChangeDropdownInfo((int)aam);
    }

    public void ReloadLanguage()
    {
        // Init is invoked by name after a 2.2 second delay rather than immediately.
        Invoke("Init", 2.2f);
    }
}
