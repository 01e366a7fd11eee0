/*
 * Fills a dropdown with three localized texture quality options, High, Medium and Low, bound to
 * levels 0, 1 and 2. Choosing one writes master_texture_limit and applies the visual settings.
 * Init preselects the stored level and uses it directly as the item index, so item order must
 * match level order. A language change re-runs Init after a delay so the labels are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using Michsky.UI.Dark;
using Screen = UnityEngine.Device.Screen;

public class GUITextureQualityDropdown : MonoBehaviour, IReloadLanguageListener
{
    #region Fields

    [SerializeField] private CustomDropdown _customDropdown;

    #endregion

    #region Private Fields

    private GUISettingsVisuals m_uiSV;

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
        
        // Reseting Items from previous language
        _customDropdown.dropdownItems.Clear();
        List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();

        CustomDropdown.Item highItem = new CustomDropdown.Item();
        highItem.itemName = LocalizedTexts.Get("High");
        highItem.itemIcon = null;
        highItem.OnItemSelection = new UnityEvent();
        highItem.OnItemSelection.AddListener(() => SetTextureQualityLevel(0));
        items.Add(highItem);

        CustomDropdown.Item mediumItem = new CustomDropdown.Item();
        mediumItem.itemName = LocalizedTexts.Get("Medium");
        mediumItem.itemIcon = null;
        mediumItem.OnItemSelection = new UnityEvent();
        mediumItem.OnItemSelection.AddListener(() => SetTextureQualityLevel(1));
        items.Add(mediumItem);

        CustomDropdown.Item lowItem = new CustomDropdown.Item();
        lowItem.itemName = LocalizedTexts.Get("Low");
        lowItem.itemIcon = null;
        lowItem.OnItemSelection = new UnityEvent();
        lowItem.OnItemSelection.AddListener(() => SetTextureQualityLevel(2));
        items.Add(lowItem);

        _customDropdown.dropdownItems = items;

        // Used as a list index, so it is valid only from 0 to 2.
        int idx = SettingsVisuals.Instance.master_texture_limit;
        Debug.Log("Current texture quality level: " + idx);

        _customDropdown.selectedItemIndex = idx;
        _customDropdown.SetupDropdown();
        _customDropdown.ChangeDropdownInfo(idx);        
    }

    /// <summary>
    /// Does nothing when no SettingsVisuals instance exists.
    /// </summary>
    private void SetTextureQualityLevel(int iLvl)
    {
        if (SettingsVisuals.Instance != null)
        {
            Debug.Log("SetTextureQualityLevel(" + iLvl + ")");
            SettingsVisuals.Instance.master_texture_limit = iLvl;
            SettingsVisuals.Instance.Apply();
        }
    }

    /// <summary>
    /// Changes only the displayed selection; nothing is written or applied.
    /// </summary>
    public void SetSelection(int iMasterTextureLimit)
    {
        // update UI
        _customDropdown.ChangeDropdownInfo(iMasterTextureLimit);
    }

    #endregion

    #region IReloadLanguageListener implementation

    public void ReloadLanguage()
    {
        // Invoke finds the method by its string name, so renaming Init breaks the reload without a
        // compile error. The call runs 2.2 seconds later.
        Invoke("Init", 2.2f);
    }

    #endregion
}
