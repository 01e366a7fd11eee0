/*
 * Fight overlay: MakeBlackIn shows the window, fills the three control labels with localized text
 * and starts a fade from solid black to clear. Update then runs that fade, and at its end can hide
 * the window. SetValue sets a separate fill bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIFight : GUIWindow
{
    [SerializeField]
    private Image _fillImage;
    [SerializeField]
    private Image _blackIn;

    [SerializeField]
    private Text m_FistLeft;
    [SerializeField]
    private Text m_FistRight;
    [SerializeField]
    private Text m_Block;

    /// <summary>
    /// The fade advances by 0.6 per second, so going from 0 to 1 takes 1 / 0.6, about 1.67 seconds.
    /// </summary>
    private const float _speedBlackIn = 0.6f;
    private float _lerpValue;

    private bool _goIn = false;
    private bool _turnOffAfterBlackIn = false;

    private void Update()
    {
        if (_goIn)
        {
            // Clamp01 below makes this exact check reachable. Because the check runs before the
            // increment, the window hides, if asked to, one frame after the fade is fully clear.
            if (_lerpValue == 1)
            {
                _goIn = false;
                gameObject.SetActive(!_turnOffAfterBlackIn);
            }
            _lerpValue += Time.deltaTime * _speedBlackIn;
            _lerpValue = Mathf.Clamp01(_lerpValue);
        }
        // This runs every frame even when no fade is active, so the overlay holds its last colour.
        _blackIn.color = Color.Lerp(Color.black, new Color(0, 0, 0, 0), _lerpValue);
    }

    public void MakeBlackIn(bool turnOff = false)
    {
        gameObject.SetActive(true);
        _blackIn.color = Color.black;
        _goIn = true;
        _lerpValue = 0f;
        _turnOffAfterBlackIn = turnOff;
        m_FistLeft.text = LocalizedTexts.Get("Fist_Left");
        m_FistRight.text = LocalizedTexts.Get("Fist_Right");
        m_Block.text = LocalizedTexts.Get("Block");
    }

    public void SetValue(float normalizedValue)
    {
        _fillImage.fillAmount = normalizedValue;
    }
}
