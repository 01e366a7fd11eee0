/*
 * Acts as one selectable category tab for a GUIBuilding. Pressing an inactive tab runs
 * OnClickEvent, switches the tab on, registers it as the current category and refreshes that
 * category. SetOn only changes the background's alpha, so any other tab is switched off through
 * its own SetOn(false).
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleCategory : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject _normal;
    [SerializeField] private GameObject _highLight;
    [SerializeField] private GameObject _background;

    private GUIBuilding _guibuilding { get; set; }

    public Action OnClickEvent { get; set; }

    public GUIBuilding SetGUIBuilding { set { _guibuilding = value; } }
    private bool _isOn;
    public bool IsOn { get { return _isOn; } }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_isOn)
        {
            return;
        }
        // OnClickEvent and SetGUIBuilding must both be set before the first press.
        OnClickEvent();
        SetOn(true);
        _guibuilding.RefreshCategory();
    }

    public void SetOn(bool b)
    {
        _isOn = b;
        var image = _background.GetComponent<Image>();
        if (b)
        {
            Color prota = image.color;
            prota.a = 1f;
            image.color = prota;

            DisableHighlight();

            _guibuilding.SetCategory = this;
        }
        else
        {
            Color prota = image.color;
            prota.a = 0f;
            image.color = prota;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!_isOn)
        {
            _normal.SetActive(true);
            _highLight.SetActive(false);
        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        DisableHighlight();

    }

    /// <summary>
    /// Shows _highLight and hides _normal, the opposite of what OnPointerEnter does for an inactive
    /// tab.
    /// </summary>
    private void DisableHighlight()
    {
        _normal.SetActive(false);
        _highLight.SetActive(true);
    }

}
