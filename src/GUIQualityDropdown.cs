/*
 * Fills a quality dropdown with seven localized entries, VeryLow through Hyper, whose list
 * positions 0 to 6 are the quality levels passed on selection. Init builds the list, marks the
 * entry that matches the engine's current quality level and redraws the control. Picking an entry
 * pushes that level into the shared settings, then asks the enclosing visuals panel to redisplay
 * them. The component listens for language changes from Awake to OnDestroy and reruns Init on each
 * one, so the labels are rebuilt rather than edited in place.
 */
using Michsky.UI.Dark;
using UnityEngine;
using UnityEngine.Events;

public class GUIQualityDropdown : MonoBehaviour, IReloadLanguageListener {
    [Header("Script created by JD :) ")]
    [SerializeField]
    CustomDropdown _customDropdown = null;

    /// <summary>
    /// Found in Init by searching the parent hierarchy; SetQualityLevel uses it, so Init must have
    /// run before any entry is picked.
    /// </summary>
    private GUISettingsVisuals m_uiSV;

    private void Awake() {
        // Register for language change events to reload texts accordingly
        LocalizedTexts.RegisterListener(this);
    }

    private void OnDestroy() {
        // Unregister from language change events when destroyed
        LocalizedTexts.UnregisterListener(this);
    }

    public void Init() {
        m_uiSV = GetComponentInParent<GUISettingsVisuals>();

        // Clear old items
        _customDropdown.dropdownItems.Clear();

        // Create new items
        var items = new System.Collections.Generic.List<CustomDropdown.Item>();

        // Each entry's list position equals the level its listener passes, so these blocks must
        // stay in level order; e.g. the fourth entry, index 3, calls SetQualityLevel(3).
        CustomDropdown.Item item0 = new CustomDropdown.Item();
        item0.itemName = LocalizedTexts.Get("VeryLow");
        item0.itemIcon = null;
        item0.OnItemSelection = new UnityEvent();
        item0.OnItemSelection.AddListener(() => SetQualityLevel(0));

        items.Add(item0);

        CustomDropdown.Item item1 = new CustomDropdown.Item();
        item1.itemName = LocalizedTexts.Get("Low");
        item1.itemIcon = null;
        item1.OnItemSelection = new UnityEvent();
        item1.OnItemSelection.AddListener(() => SetQualityLevel(1));
        items.Add(item1);

        CustomDropdown.Item item2 = new CustomDropdown.Item();
        item2.itemName = LocalizedTexts.Get("Medium");
        item2.itemIcon = null;
        item2.OnItemSelection = new UnityEvent();
        item2.OnItemSelection.AddListener(() => SetQualityLevel(2));
        items.Add(item2);

        CustomDropdown.Item item3 = new CustomDropdown.Item();
        item3.itemName = LocalizedTexts.Get("High");
        item3.itemIcon = null;
        item3.OnItemSelection = new UnityEvent();
        item3.OnItemSelection.AddListener(() => SetQualityLevel(3));
        items.Add(item3);

        CustomDropdown.Item item4 = new CustomDropdown.Item();
        item4.itemName = LocalizedTexts.Get("VeryHigh");
        item4.itemIcon = null;
        item4.OnItemSelection = new UnityEvent();
        item4.OnItemSelection.AddListener(() => SetQualityLevel(4));
        items.Add(item4);

        CustomDropdown.Item item5 = new CustomDropdown.Item();
        item5.itemName = LocalizedTexts.Get("Ultra");
        item5.itemIcon = null;
        item5.OnItemSelection = new UnityEvent();
        item5.OnItemSelection.AddListener(() => SetQualityLevel(5));
        items.Add(item5);

        CustomDropdown.Item item6 = new CustomDropdown.Item();
        item6.itemName = LocalizedTexts.Get("Hyper");
        item6.itemIcon = null;
        item6.OnItemSelection = new UnityEvent();
        item6.OnItemSelection.AddListener(() => SetQualityLevel(6));
        items.Add(item6);

        // Assign the new items
        _customDropdown.dropdownItems = items;

        // Get current quality level
        int currentQualityLevel = QualitySettings.GetQualityLevel();
        Debug.Log($"Current quality level: {currentQualityLevel}");
        // The engine's quality index is used directly as the entry index, so entry positions must
        // line up with the project's quality levels.
        _customDropdown.selectedItemIndex = currentQualityLevel;

        // Update UI
        _customDropdown.SetupDropdown();
        _customDropdown.ChangeDropdownInfo(currentQualityLevel);
    }
    
    /// <summary>
    /// Applies the level through the shared settings first, then refreshes the visuals panel so its
    /// other controls show the values that level set.
    /// </summary>
    private void SetQualityLevel(int qualityLevel) {
        Settings.Instance.Visuals.SetByQuality(qualityLevel);
        m_uiSV.RefreshFromSettings();
    }

    /// <summary>
    /// Only changes which entry is shown; no selection listener runs and no setting is applied.
    /// </summary>
    public void SetSelection(int iQualityLvl) {
        _customDropdown.ChangeDropdownInfo(iQualityLvl);
    }

    // Called when the language changes
    public void ReloadLanguage() {
        Init(); // Re-init dropdown items with updated translations
    }
}
