/*
 * Keeps the linked MyDropdown's mouse-in-dropdown flag in step with the pointer entering and
 * leaving this background, and clears it when the background is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropdownBackground : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    [SerializeField]
    private MyDropdown _dropdown;

    public void OnPointerEnter(PointerEventData eventData)
    {
        _dropdown.SetIsMouseInDropdown = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _dropdown.SetIsMouseInDropdown = false;
    }

    void OnDisable()
    {
        _dropdown.SetIsMouseInDropdown = false;
    }

}
