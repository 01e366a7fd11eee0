/*
 * Fills a dropdown with localized post-process quality levels and writes the chosen level to
 * SettingsVisuals. Init builds one item per level from Low up to _MAX, each with a listener that
 * stores and applies its level. It then maps Off to Low and selects the matching item.
 * Registration as a language listener makes ReloadLanguage rerun Init after a delay so names are
 * retranslated.
 */
using Michsky.UI.Dark;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GUIPostProcessQualityDropdown : MonoBehaviour,  IReloadLanguageListener
{
    [SerializeField]
    private CustomDropdown _customDropdown = null;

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

        List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();
        // Lists every level from Low up to, but not including, _MAX; the enum name is also the
        // text key.
        for (SettingsVisuals.PostProcessQuality iLvl = SettingsVisuals.PostProcessQuality.Low; iLvl < SettingsVisuals.PostProcessQuality._MAX; iLvl++)
        {
            // A C# for-loop variable is shared by all iterations, so the lambda captures this
            // per-iteration copy; capturing iLvl would give every item _MAX.
            SettingsVisuals.PostProcessQuality selectedLevel = iLvl;
            CustomDropdown.Item item = new CustomDropdown.Item();
            item.itemName = LocalizedTexts.Get("" + iLvl);
            item.itemIcon = null;

            item.OnItemSelection = new UnityEvent();
            item.OnItemSelection.AddListener(() =>
            {
                SetPPQualityLevel(selectedLevel);
            });
            items.Add(item);
        }

        _customDropdown.dropdownItems = items;
        // Off has no item, so it is changed to Low in the settings object itself, not only in the
        // dropdown.
        if (SettingsVisuals.Instance.postprocess_quality == SettingsVisuals.PostProcessQuality.Off)
        {
            SettingsVisuals.Instance.postprocess_quality = SettingsVisuals.PostProcessQuality.Low;
        }
        int iRetVal = (int)SettingsVisuals.Instance.postprocess_quality;
        Debug.Log("Current PP quality level: " + SettingsVisuals.Instance.postprocess_quality);

        // The item position is the level's numeric value minus one; since the list starts at Low,
        // this matches when Low has value 1.
        _customDropdown.selectedItemIndex = iRetVal - 1;
        _customDropdown.SetupDropdown();
        _customDropdown.ChangeDropdownInfo(iRetVal - 1);
    }

    private void SetPPQualityLevel(SettingsVisuals.PostProcessQuality ppq)
    {
        // Skips the change when SettingsVisuals.Instance is null. Otherwise it stores the level
        // and applies it at once.
        if (SettingsVisuals.Instance != null)
        {
            Debug.Log("SetPPQualityLevel(" + ppq + ")");
            SettingsVisuals.Instance.postprocess_quality = ppq;
            SettingsVisuals.Instance.Apply();
        }
    }

    /// <summary>
    /// Updates only the shown selection; it neither writes the setting nor calls Apply. Off is
    /// shown as Low.
    /// </summary>
    public void SetSelection(SettingsVisuals.PostProcessQuality ppq)
    {
        if (ppq == SettingsVisuals.PostProcessQuality.Off)
        {
            ppq = SettingsVisuals.PostProcessQuality.Low;
        }
        _customDropdown.ChangeDropdownInfo((int)ppq - 1);
    }

    /// <summary>
    /// Each language change schedules a full rebuild, which retranslates item names and reselects
    /// from the current settings.
    /// </summary>
    public void ReloadLanguage()
    {
        // Give things time to settle before reloading dropdown contents.
        Invoke("Init", 2.2f);
    }
}
