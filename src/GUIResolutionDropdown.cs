/*
 * Fills a custom dropdown with the screen's supported resolutions in reverse array order and
 * applies the chosen one through Settings. Init must run before SetSelection or SetResolution,
 * because both read the cached array. Dropdown positions and array indices run in opposite
 * directions, so the code converts between them by counting.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Michsky.UI.Dark;

public class GUIResolutionDropdown : MonoBehaviour
{
    [Header("Script created by XY :) ")]
    [SerializeField] private CustomDropdown _customDropdown;

    private Resolution[] _resolutions;
    public void Init()
    {
        _resolutions = Screen.resolutions;
        _customDropdown.dropdownItems.Clear();

        List<CustomDropdown.Item> options = new();
        int currentResolutionIndex = 0; // resolutions are sorted big -> small
        int resolutionIndex = 0;
        // Dropdown position p holds array index Length - 1 - p. For an array [A, B, C] the items
        // read C, B, A, and picking position 0 calls SetResolution(2).
        for (int i = _resolutions.Length - 1; i >= 0; i--)
        {
            if (_resolutions[i].width == Screen.currentResolution.width && 
                _resolutions[i].height == Screen.currentResolution.height &&
                _resolutions[i].refreshRate == Screen.currentResolution.refreshRate)
            {
                // If no entry matches width, height and refresh rate, the first item stays
                // selected.
                currentResolutionIndex = resolutionIndex;
            }

            CustomDropdown.Item item = new();
            item.itemName = SettingsVisuals.LogResolution(_resolutions[i]);
            item.itemIcon = null;

            item.OnItemSelection = new UnityEngine.Events.UnityEvent();
            // Copied to a local so each listener keeps its own index rather than sharing the loop
            // variable.
            int index = i;
            item.OnItemSelection.AddListener(() => SetResolution(index));
            options.Add(item);
            resolutionIndex++;
        }

        Debug.Log("Resolutions count: " + _resolutions.Length);
        Debug.Log("Current res index: " + currentResolutionIndex + " " + Screen.currentResolution.width + " x " + Screen.currentResolution.height);
        _customDropdown.dropdownItems = options;
        _customDropdown.selectedItemIndex = currentResolutionIndex;
        _customDropdown.SetupDropdown();
        _customDropdown.ChangeDropdownInfo(currentResolutionIndex);
    }
    
    
    private void SetResolution(int resolutionIndex)
    {
        Settings.Instance.Visuals.resolution = _resolutions[resolutionIndex];
        Settings.Instance.Visuals.Apply();
    }

    public void SetSelection(Resolution res)
    {
        int resolutionIndex = 0;
        // Counts dropdown positions the same way Init does; if nothing matches, the shown item is
        // left unchanged.
        for (int i = _resolutions.Length - 1; i >= 0; i--)
        {
            if (_resolutions[i].width == res.width && _resolutions[i].height == res.height &&
                _resolutions[i].refreshRate == res.refreshRate)
            {
                _customDropdown.ChangeDropdownInfo(resolutionIndex);
                break;
            }

            resolutionIndex++;
        }
    }
}
