/*
 * Fills a dropdown with one item per locale code in m_sLocales, labelled with the "Lang_" key for
 * that code, and picking an item switches the game language. After a language change,
 * ReloadLanguage rebuilds the list 0.2 seconds later by calling Init by name.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using Michsky.UI.Dark;

public class GUILanguageDropdown : MonoBehaviour, IReloadLanguageListener
{
    [SerializeField] private CustomDropdown _customDropdown;
    [SerializeField] private string[] m_sLocales;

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

        var items = new List<CustomDropdown.Item>();
        for (int i = 0; i < m_sLocales.Length; i++)
        {
            // Copied into a per-iteration local so each item's handler captures its own locale
            // code.
            var locale = m_sLocales[i];
            var item = new CustomDropdown.Item();
            item.itemName = LocalizedTexts.Get("Lang_" + locale);
            item.itemIcon = null;
            item.OnItemSelection = new UnityEvent();
            item.OnItemSelection.AddListener(() => { SetLanguage(locale); });
            items.Add(item);
        }

        _customDropdown.dropdownItems = items;

        // Set selected item
        var selectedIndex = GetCurrentLocaleID();
        _customDropdown.selectedItemIndex = selectedIndex;
        _customDropdown.SetupDropdown();
        _customDropdown.ChangeDropdownInfo(selectedIndex);
    }

    void SetLanguage(string sLocaleID)
    {
        LocalizedTexts.SetLanguage(sLocaleID);
    }

    int GetCurrentLocaleID()
    {
        for (int i = 0; i < m_sLocales.Length; i++)
        {
            // The index returned is the position of the active locale in m_sLocales, found by a
            // linear search.
            if (m_sLocales[i] == LocalizedTexts.ms_sLocale)
                return i;
        }
        return -1;
    }

    public void ReloadLanguage()
    {
        Invoke("Init", 0.2f);
    }
}
