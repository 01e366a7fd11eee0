/*
 * Acts as one tab in a category bar. Pressing it while off reports Index through OnClickEvent and
 * turns it on, showing its background at full alpha. Hovering while off shows _normal in place of
 * _highLight; leaving or turning on swaps them back. Turning off only clears the background.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleCategoryDefault: MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool IsOn => _isOn;
    public int Index = -1;

    [SerializeField] private GameObject _normal;
    [SerializeField] private GameObject _highLight;
    [SerializeField] private GameObject _background;

    private bool _isOn = false;

    public Action<int> OnClickEvent = null;

    public void SetOn(bool b)
    {
        _isOn = b;
        // Color is a struct, so the changed copy must be assigned back to the Image.
        Color backgroundColor = _background.GetComponent<Image>().color;

        if (b)
        {
            backgroundColor.a = 1;
            _background.GetComponent<Image>().color = backgroundColor;
            DisableHighlight();
        }
        else
        {
            backgroundColor.a = 0;
            _background.GetComponent<Image>().color = backgroundColor;
        }
    }

    private void DisableHighlight()
    {
        _normal.SetActive(false);
        _highLight.SetActive(true);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_isOn)
            return;

        // Listeners run before SetOn, so IsOn is still false while they handle the click.
        OnClickEvent?.Invoke(Index);
        SetOn(true);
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
}
