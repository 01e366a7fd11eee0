/*
 * Fills a settings dropdown with one entry per controller button layout: Auto, Xbox and
 * PlayStation. Xbox and PlayStation entries show TextMeshPro sprite tags for the face buttons
 * instead of text. Choosing an entry writes the layout to the control settings and refreshes every
 * controller GUI. Init must run before the dropdown is shown. It relies on each entry's index
 * equalling the layout's integer value, because the saved layout is used directly as the selected
 * index.
 */
using System.Collections.Generic;
using Michsky.UI.Dark;
using UnityEngine;

public class GUIButtonLayoutDropdown : MonoBehaviour
{
    [SerializeField] private CustomDropdown _customDropdown;

    public void Init()
    {
        _customDropdown.dropdownItems.Clear();
        List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();
        // Iterates enum values from Auto while their integer value is below 3, so the list holds
        // three entries.
        for (ControllerSupport.ButtonLayout i = ControllerSupport.ButtonLayout.Auto;
            (int) i < 3;
            i++)
        {
            CustomDropdown.Item item = new CustomDropdown.Item();
            if (i == ControllerSupport.ButtonLayout.Auto)
            {
                item.itemName = "Auto";
            }
            else if (i == ControllerSupport.ButtonLayout.Xbox)
            {
                item.itemName =
                    "   <sprite name=Gamepad_X>       <sprite name=Gamepad_Y>       <sprite name=Gamepad_A>       <sprite name=Gamepad_B>";
            }
            else if (i == ControllerSupport.ButtonLayout.Playstation)
            {
                item.itemName =
                    "   <sprite name=Gamepad_PS_X>       <sprite name=Gamepad_PS_Y>       <sprite name=Gamepad_PS_A>       <sprite name=Gamepad_PS_B>";
            }

            item.itemIcon = null;
            item.OnItemSelection = new UnityEngine.Events.UnityEvent();
            // The loop variable is shared across iterations, so each lambda needs its own copy.
            // Otherwise every entry would call SetLayout with the value left after the loop ends.
            var j = i;
            item.OnItemSelection.AddListener(() => { SetLayout(j); });
            items.Add(item);
        }


        _customDropdown.dropdownItems = items;

        var layoutID = GetCurrentLayoutID();
        _customDropdown.selectedItemIndex = layoutID;
        _customDropdown.SetupDropdown();
        // Shows the saved layout as the current choice without invoking its selection callback.
        _customDropdown.ChangeDropdownInfo(layoutID);
    }

    private void SetLayout(ControllerSupport.ButtonLayout layout)
    {
        SettingsControls.Instance.button_layout = layout;
        ControllerSupport.RefreshAllSupportGUIs();
    }

    private int GetCurrentLayoutID()
    {
        return (int) SettingsControls.Instance.button_layout;
    }
    
    /// <summary>
    /// Changes only the displayed entry; the saved setting is left as it is.
    /// </summary>
    public void SetSelection(ControllerSupport.ButtonLayout layout)
    {
        _customDropdown.ChangeDropdownInfo((int)layout);
    }
}
