using System.Collections.Generic;
using UnityEngine;
using Michsky.UI.Dark;
using UnityEngine.Events;

public class GUIShadowsQualityDropdown : MonoBehaviour, IReloadLanguageListener
{
    [SerializeField] private CustomDropdown _customDropdown;

    #region Unity Events
    private void Awake()
    {
        // This must stay paired with the unregister in OnDestroy so the localization system keeps
        // no destroyed listener.
        LocalizedTexts.RegisterListener(this);
    }

    private void OnDestroy()
    {
        LocalizedTexts.UnregisterListener(this);
    }
    #endregion

    public void Init()
    {
        // clear previous setup
        _customDropdown.dropdownItems.Clear();

        // add dropdown items
        List<CustomDropdown.Item> optionz = new List<CustomDropdown.Item>();
        // This assumes the enum has five values starting at Off, numbered 0 to 4, because the
        // enum's int is later used as the list index.
        for (SettingsVisuals.ShadowQuality sq = SettingsVisuals.ShadowQuality.Off;
                (int)sq < 5;
                sq++)
        {
            // capture a separate copy of the loop variable
            var iSQ = sq;

            // add the new dropdown entry
            CustomDropdown.Item newItem = new CustomDropdown.Item();
            newItem.itemName = LocalizedTexts.Get(sq.ToString());
            newItem.itemIcon = null; // we don't use icons
            // A new UnityEvent per item keeps each entry's listener separate from the others.
            newItem.OnItemSelection = new UnityEvent();
            newItem.OnItemSelection.AddListener(() =>
            {
                SetShadowQuality(iSQ);
            });
            optionz.Add(newItem);
        }

        _customDropdown.dropdownItems = optionz;


        // Setup current options
        int currentSetting = (int)SettingsVisuals.Instance.shadow_quality;
        Debug.Log("Current shadow quality: " + SettingsVisuals.Instance.shadow_quality);

        // Following 2 lines setup the list
        _customDropdown.selectedItemIndex = currentSetting;
        _customDropdown.SetupDropdown();

        // this line changes the selected item's title
        _customDropdown.ChangeDropdownInfo(currentSetting);
    }


    private void SetShadowQuality(SettingsVisuals.ShadowQuality sq)
    {
        // The setting is only changed when the visuals settings object exists. Otherwise the
        // selection is ignored.
        if (SettingsVisuals.Instance != null)
        {
            Debug.Log("SetShadowQualityLevel(" + sq + ")");
            SettingsVisuals.Instance.shadow_quality = sq;
            SettingsVisuals.Instance.Apply();
        }
    }

    public void SetSelection(SettingsVisuals.ShadowQuality sq)
    {
        // this line changes the selected item's title
        _customDropdown.ChangeDropdownInfo((int)sq);
    }

    #region [REGION] - Reload language unity event
    // Called when switching language ( from english to cz )

    public void ReloadLanguage()
    {
        // rebuild the localized entries after a delay
        Invoke("Init", 2.2f);
    }
    #endregion
}
