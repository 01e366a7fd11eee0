/*
 * Animates a pop-up label showing a plus or minus item count with an icon. The label fades out,
 * drifts upward and then deactivates itself. Each enable resets the fade and the position, so the
 * same object can be shown again.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaLabel : MonoBehaviour
{
    [SerializeField]
    private Color _startColor;
    private Color _colorWithNoAlpha;

    [SerializeField]
    private RectTransform _rectTransform;

    [SerializeField]
    private Text _text;
    [SerializeField]
    private Image _icon;

    CanvasGroup m_Group;
    float _lerpValue;

    const float _speedAlpha = 1.7f;
    const float _speedMovingUp = 40;
    private Vector3 _startPos = new Vector3(87.5f, 0, 0);

    void Awake()
    {
        SetComponents();
    }

    void OnEnable()
    {
        SetComponents();
    }


    void Update()
    {
        // _lerpValue starts at 1.5, so alpha stays at 1 for about 0.3 s (0.5 / 1.7) before fading,
        // and the object disables itself after about 0.88 s (1.5 / 1.7).
        _lerpValue -= Time.deltaTime * _speedAlpha;

        m_Group.alpha = Mathf.Clamp01(_lerpValue);
        _rectTransform.anchoredPosition += new Vector2(0, Time.deltaTime * _speedMovingUp);

        if (_lerpValue <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void Setup(InfoAmountItemsInventory.InfoLabel info)
    {
        string toSet = info.IsPlus ? "+ " : "- ";
        toSet += info.NumberOfItems;
        _text.text = toSet;
        _icon.sprite = info.Icon;
    }

    private void SetComponents()
    {
        m_Group = GetComponent<CanvasGroup>();

        _colorWithNoAlpha = _startColor;
        _colorWithNoAlpha.a = 0;

        _lerpValue = 1.5f;
        _rectTransform.anchoredPosition = _startPos;
    }
}
