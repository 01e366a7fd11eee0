/*
 * Draws a four-arm gun crosshair and the ammo count. SetSpread pushes the arms out from the centre
 * in proportion to spread, and SetAlphaDependOnAiming fades them toward a fainter value while
 * aiming. SetNumberOfBullets updates the count and shows a reload hint at zero. The window starts
 * hidden and is shown or hidden through EnableCrosshair.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUICrosshairGun : GUIWindow
{
    [Header("CrosshairElements")]
    [SerializeField] private RectTransform _top;
    [SerializeField] private RectTransform _right;
    [SerializeField] private RectTransform _down;
    [SerializeField] private RectTransform _left;
    [SerializeField] private GameObject m_ReloadHint;

    private Image _imageTop;
    private Image _imageRight;
    private Image _imageDown;
    private Image _imageLeft;

    [Header("BulletsInfo")]
    [SerializeField] private TextMeshProUGUI _numberOfBullets;

    private float _alpha;
    private float _spread;

    public override bool IsOpened
    {
        get
        {
            // Reports itself as closed even while the crosshair is visible.
            return false;
        }
    }

    public override void StartInit()
    {
        base.StartInit();
        // StartInit hides the crosshair; EnableCrosshair(true) must be called to show it.
        gameObject.SetActive(false);
        _imageTop = _top.GetComponent<Image>();
        _imageRight = _right.GetComponent<Image>();
        _imageDown = _down.GetComponent<Image>();
        _imageLeft = _left.GetComponent<Image>();
    }

    private const float _multi = 25f;

    public void SetNumberOfBullets(int numberOfBullets)
    {
        _numberOfBullets.text = numberOfBullets.ToString();
        m_ReloadHint.SetActive(numberOfBullets == 0);
    }

    public void SetSpread(float f)
    {
        // Spread is scaled by 25, so 0.4 puts each arm 10 units from the centre.
        f *= _multi;
        _spread = f;

        _top.anchoredPosition = new Vector2(0f, _spread);
        _right.anchoredPosition = new Vector2(_spread, 0f);
        _down.anchoredPosition = new Vector2(0f, -_spread);
        _left.anchoredPosition = new Vector2(-_spread, 0f);
    }

    public void SetAlphaDependOnAiming(bool b)
    {
        if (b)
        {
            // Alpha moves at most Time.deltaTime per call, so fading from 0.7 to 0.2 takes half a
            // second of per-frame calls; the fade only advances while this is called.
            _alpha = Mathf.MoveTowards(_alpha, 0.2f, Time.deltaTime);
        }
        else
        {
            _alpha = Mathf.MoveTowards(_alpha, 0.7f, Time.deltaTime);
        }

        // The top arm's RGB is reused and applied, with the new alpha, to all four arms.
        Color c = _imageTop.color;
        c.a = _alpha;
        _imageTop.color = c;
        _imageRight.color = c;
        _imageDown.color = c;
        _imageLeft.color = c;
    }

    public void EnableCrosshair(bool b)
    {
        // Toggles the root object and each arm together.
        gameObject.SetActive(b);
        _top.gameObject.SetActive(b);
        _right.gameObject.SetActive(b);
        _down.gameObject.SetActive(b);
        _left.gameObject.SetActive(b);
    }
}
