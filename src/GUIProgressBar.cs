/*
 * Progress bar with a fading alpha. SetAmount clamps a 0–1 fill and shows it as a percent, and
 * SetAmountCustomText shows caller text instead. In FadeOut mode, Update fades the bar in while
 * the amount keeps changing and fades it out once the amount has been unchanged for 0.5 seconds,
 * resetting the amount to zero when fully faded. Stay mode keeps it fully opaque. Instance is the
 * bar whose Awake ran last.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIProgressBar : MonoBehaviour
{
    public enum Mode
    {
        FadeOut,
        Stay,
    }


    public Mode ProgressMode;

    [SerializeField]
    private Image _background;
    [SerializeField]
    private Image _fillAmountImage;
    [SerializeField]
    private Text _fillAmountText;

    public static GUIProgressBar Instance;
    /// <summary>
    /// Seconds the amount must stay unchanged before fade-out begins.
    /// </summary>
    private const float _timerDelay = 0.5f;
    private float _timeLeftDelay;
    /// <summary>
    /// Alpha changes by 4 per second, so a full fade in or out takes 0.25 seconds.
    /// </summary>
    private const float _lerpMulti = 4;
    private float _valueFromLastFrame = 0;
    private float _amount = 0;
    private float _lerpValue = 0;
    private bool _lerpUP = false;
    private bool resetOnce = false;

    public void Awake()
    {
        Instance = this;
        SetAlphaALL(0);
        _timeLeftDelay = _timerDelay;
    }

    private void Update()
    {
        if (ProgressMode == Mode.FadeOut)
        {
            // Exact comparison with last frame's value, so any change, however small, restarts the
            // delay and fades in.
            if (_amount == _valueFromLastFrame)
            {
                _timeLeftDelay -= Time.deltaTime;
                if (_timeLeftDelay < 0)
                {
                    _lerpUP = false;
                }
            }
            else
            {
                _timeLeftDelay = _timerDelay;
                _lerpUP = true;
            }
            if (_lerpUP)
            {
                _lerpValue += (Time.deltaTime * _lerpMulti);
                resetOnce = false;
            }
            else
            {
                _lerpValue -= (Time.deltaTime * _lerpMulti);
            }

            // This runs before the clamp, so it fires on the first frame the value reaches 0 or
            // below. resetOnce stops it from repeating until the bar fades in again.
            if (_lerpValue <= 0 && !resetOnce)
            {
                resetOnce = true;
                ResetAmount();
            }

            _lerpValue = Mathf.Clamp01(_lerpValue);
            _valueFromLastFrame = _amount;
        }
        else if(ProgressMode == Mode.Stay)
        {
            // In Stay mode the amount is reset only by ResetAmount, OnEnable or OnDisable.
            _lerpValue = 1;
        }
        SetAlphaALL(_lerpValue);
    }

    public void SetAmount(float amount)
    {
        _amount = amount;

        _amount = Mathf.Clamp01(_amount);
        _fillAmountImage.fillAmount = _amount;
        // The cast truncates, so 0.999 shows 99% and only 1 shows 100%.
        _fillAmountText.text = (int)(_amount * 100) + "%";
    }

    public void SetAmountCustomText(float normalizedAmount, string print)
    {
        _amount = normalizedAmount;

        _amount = Mathf.Clamp01(_amount);
        _fillAmountImage.fillAmount = _amount;
        _fillAmountText.text = print;
    }

    private void OnEnable()
    {
        ResetAmount();
    }
    private void OnDisable()
    {
        ResetAmount();
    }

    public void ResetAmount()
    {
        SetAmount(0);
    }

    /// <summary>
    /// Only alpha is changed; each element keeps its own RGB.
    /// </summary>
    private void SetAlphaALL(float value)
    {
        _background.color = ColorHandling(_background.color, value);
        _fillAmountImage.color = ColorHandling(_fillAmountImage.color, value);
        _fillAmountText.color = ColorHandling(_fillAmountText.color, value);
    }

    private Color ColorHandling(Color handler, float value)
    {
        Color handlerColor = handler;
        handlerColor.a = value;
        return handlerColor;
    }
}
