/*
 * Fills a dropdown with three localized lamp shadow options, off, single and all. Picking one
 * writes the mode to the SettingsVisuals singleton and applies it. The dropdown index is the enum
 * value cast to int, so the item order has to match the enum. After a language change, the list is
 * rebuilt with a delay.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using Michsky.UI.Dark;

public class GUILampShadowsDropdown : MonoBehaviour, IReloadLanguageListener
{
    [SerializeField] private CustomDropdown _customDropdown;
    GUISettingsVisuals m_uiSV = null;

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
        m_uiSV = GetComponentInParent<GUISettingsVisuals>();
        // The existing items are cleared, then replaced below with a freshly built list.
        _customDropdown.dropdownItems.Clear();

        var items = new List<CustomDropdown.Item>();

        var off = new CustomDropdown.Item();
        off.itemName = LocalizedTexts.Get("LS_Off");
        off.itemIcon = null;
        off.OnItemSelection = new UnityEvent();
        off.OnItemSelection.AddListener(() => { SetLampShadowsMode(SettingsVisuals.LampShadowsMode.Off); });
        items.Add(off);

        var single = new CustomDropdown.Item();
        single.itemName = LocalizedTexts.Get("LS_Single");
        single.itemIcon = null;
        single.OnItemSelection = new UnityEvent();
        single.OnItemSelection.AddListener(() => { SetLampShadowsMode(SettingsVisuals.LampShadowsMode.Single); });
        items.Add(single);

        var all = new CustomDropdown.Item();
        all.itemName = LocalizedTexts.Get("LS_All");
        all.itemIcon = null;
        all.OnItemSelection = new UnityEvent();
        all.OnItemSelection.AddListener(() => { SetLampShadowsMode(SettingsVisuals.LampShadowsMode.All); });
        items.Add(all);

        _customDropdown.dropdownItems = items;

        // Set selected item
        var selectedIndex = (int)SettingsVisuals.Instance.lamp_shadows_mode;

        Debug.Log("Current lamp shadows mode: " + SettingsVisuals.Instance.lamp_shadows_mode);

        _customDropdown.selectedItemIndex = selectedIndex;
        _customDropdown.SetupDropdown();
        _customDropdown.ChangeDropdownInfo(selectedIndex);
    }



    void SetLampShadowsMode(SettingsVisuals.LampShadowsMode lsm)
    {
        // If the settings singleton does not exist yet, the selection is dropped without any
        // effect.
        if (SettingsVisuals.Instance != null)
        {
            SettingsVisuals.Instance.lamp_shadows_mode = lsm;
            SettingsVisuals.Instance.Apply();
        }
    }

    /// <summary>
    /// Changes only the displayed item; unlike a user selection, it does not apply the mode.
    /// </summary>
    public void SetSelection(SettingsVisuals.LampShadowsMode lsm)
    {
        _customDropdown.ChangeDropdownInfo((int)lsm);
    }

    public void ReloadLanguage()
    {
        // Invoke looks up Init by name, so renaming Init breaks the rebuild. The 2.2 second delay
        // postpones it until after the language change.
        Invoke("Init", 2.2f);
    }
}
