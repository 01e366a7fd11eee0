/*
 * A list-panel button that reports pointer enter, exit and click to subscribers as its Index, and
 * offers setters for its look. Text and label codes always go to both the normal and the highlight
 * copies. A null sprite swaps in the no-items icon. SetupArrows shows up to two coloured arrows
 * for a signed level, and SetupInflu fills and tints a bar.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private TextMeshProUGUI _textNormal;
    [SerializeField] private TextMeshProUGUI _textHighlight;

    [SerializeField] private TextCodeToLabel _textCodeNormal;
    [SerializeField] private TextCodeToLabel _textCodeHighlight;

    [SerializeField] private Image _image;
    [SerializeField] private Image _noItemsIcon;

    [Header("Arrows")]
    [SerializeField] private Image _upArrow;
    [SerializeField] private Image _downArrow;

    [Header("Influ")]
    [SerializeField] private Image _influBack;
    [SerializeField] private Image _influFill;

    /// <summary>
    /// Stays -1 until the owner assigns it; the events pass the value unchanged.
    /// </summary>
    public int Index { get; set; } = -1;

    public Action<int> OnPointEnter;
    public Action<int> OnPointExit;
    public Action<int> OnPointClick;

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointEnter?.Invoke(Index);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnPointExit?.Invoke(Index);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnPointClick?.Invoke(Index);
    }

    public void SetText(string text)
    {
        _textNormal.text = text;
        _textHighlight.text = text;
    }

    public void SetCodeLabel(string textCode)
    {
        _textCodeNormal.SetTextCode = textCode;
        _textCodeHighlight.SetTextCode = textCode;
    }

    public void SetSprite(Sprite sprite)
    {
        if (sprite != null)
        {
            _image.sprite = sprite;
            _image.gameObject.SetActive(true);
            _noItemsIcon.gameObject.SetActive(false);
        }
        else
        {
            _noItemsIcon.gameObject.SetActive(true);
            _image.sprite = null;
            _image.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Asks both label copies to reload their text for the current language.
    /// </summary>
    public void RefreshCodeLabel()
    {
        _textCodeHighlight.ReloadLanguage();
        _textCodeNormal.ReloadLanguage();
    }

    /// <summary>
    /// Any non-zero value shows _downArrow, and _upArrow is added only at magnitude 2; e.g. 5 is
    /// treated as 2 and shows both. Both arrows get the same rotation, -90 degrees for positive
    /// values and 90 for negative ones, and are tinted green or red, with the down arrow slightly
    /// darker.
    /// </summary>
    public void SetupArrows(int arrows)
    {
        arrows = Mathf.Clamp(arrows, -2, 2); // Upewnia się, że arrows będzie w zakresie od -2 do 2

        if (arrows == 0) // Brak strzałek
        {
            _upArrow.gameObject.SetActive(false);
            _downArrow.gameObject.SetActive(false);
        }
        else if (arrows > 0) // Dodatnie wartości - zielone strzałki
        {
            _upArrow.color = new Color(0, 1f, 0, 1f);
            _downArrow.color = new Color(0, 0.8f, 0, 1f);

            _downArrow.gameObject.SetActive(true);

            if (arrows == 1) // Jedna strzałka w górę
            {
                _upArrow.gameObject.SetActive(false);
            }
            else if (arrows == 2) // Dwie strzałki w górę
            {
                _upArrow.gameObject.SetActive(true);
            }

            RectTransform rectUp = _upArrow.GetComponent<RectTransform>();
            RectTransform rectDown = _downArrow.GetComponent<RectTransform>();
            rectUp.rotation = Quaternion.Euler(0, 0, -90);
            rectDown.rotation = Quaternion.Euler(0, 0, -90);
        }
        else // Ujemne wartości - czerwone strzałki
        {
            _upArrow.color = new Color(1f, 0, 0, 1f);
            _downArrow.color = new Color(0.8f, 0, 0, 1f);

            _downArrow.gameObject.SetActive(true);

            if (arrows == -1) // Jedna strzałka w dół
            {
                _upArrow.gameObject.SetActive(false);
            }
            else if (arrows == -2) // Dwie strzałki w dół
            {
                _upArrow.gameObject.SetActive(true);
            }

            RectTransform rectUp = _upArrow.GetComponent<RectTransform>();
            RectTransform rectDown = _downArrow.GetComponent<RectTransform>();
            rectUp.rotation = Quaternion.Euler(0, 0, 90);
            rectDown.rotation = Quaternion.Euler(0, 0, 90);
        }
    }

    /// <summary>
    /// influ is used directly as the fill amount, so it is expected to lie in 0..1. E.g. 0.8 gives
    /// a red fill, 0.6 yellow, and exactly 0.5 grey, because the checks are strictly greater-than.
    /// The background is hidden only at exactly 0.
    /// </summary>
    public void SetupInflu(float influ)
    {
        _influFill.fillAmount = influ;

        if (influ == 0)
        {
            _influBack.gameObject.SetActive(false);
        }
        else
        {
            _influBack.gameObject.SetActive(true);
        }

        if (influ > 0.75f)
        {
            _influFill.color = new Color(0.8f, 0, 0);
        }
        else if(influ > 0.5f)
        {
            _influFill.color = new Color(0.8f, 0.8f, 0);
        }
        else
        {
            _influFill.color = new Color(0.8f, 0.8f, 0.8f);
        }
    }
}
