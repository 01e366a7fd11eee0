/*
 * Acts as one category tab of the market GUI. A pointer press on a tab that is off runs
 * OnClickEvent, turns the tab on and asks the GUIMarket to refresh, so SetGUIMarket and
 * OnClickEvent must be assigned first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleCategoryMarket : MonoBehaviour,IPointerDownHandler,IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject _normal;
    [SerializeField]
    private GameObject _highLight;
    [SerializeField]
    private GameObject _background;

    private bool _isOn;

    public GUIMarket SetGUIMarket { set => _guiMarket = value; }
    private GUIMarket _guiMarket { get; set; }

    public System.Action OnClickEvent { get; set; }

    public bool IsOn { get => _isOn; }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_isOn)
        {
            return;
        }
        OnClickEvent();

        SetOn(true);
        
        _guiMarket.RefreshCategory();
    }

    public void SetOn(bool b)
    {
        _isOn = b;
        Image image = _background.GetComponent<Image>();
        Color c;
        // On shows the background at full alpha and registers this tab as the market's category;
        // off only hides the background.
        if (b)
        {
            c = image.color;
            c.a = 1;
            image.color = c;
            DisableHighlight();
            _guiMarket.SetCategory = this;
        }
        else
        {
            c = image.color;
            c.a = 0;
            image.color = c;
        }

    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_isOn)
        {
            return;
        }
        _normal.SetActive(true);
        _highLight.SetActive(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        DisableHighlight();
    }

    /// <summary>
    /// Shows the _highLight object and hides _normal, the reverse of what pointer enter does on a
    /// tab that is off.
    /// </summary>
    private void DisableHighlight()
    {
        _normal.SetActive(false);
        _highLight.SetActive(true);
    }
}
