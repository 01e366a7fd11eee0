/*
 * Animates a CanvasGroup's alpha, and optionally its position, from a start value to an end value,
 * holds, then plays back the opposite way. FadeIn, FadeOut and PlayAnimation only set the
 * endpoints and reset progress, while Update advances the interpolation each frame. When alpha
 * lands exactly on its target, Update pauses and schedules StopHolding, which reverses direction
 * and counts a cycle. Animation stops once the count exceeds _maxCycles.
 */
using UnityEngine;
[RequireComponent(typeof(CanvasGroup))]
public class FadeInAndFadeOut : MonoBehaviour
{
    [SerializeField]
    private float _translationSpeed = 10;

    [SerializeField]
    private float _targetAlpha = 1;

    [SerializeField]
    private float _fadingSpeed = 0.2f;

    [SerializeField]
    private int _maxCycles = 1;

    [SerializeField]
    private float _holdDuration = 2.0f;

    [SerializeField]
    private bool _runOnAwake;

    [SerializeField]
    private bool _enableMovement;

    [SerializeField]
    private Vector3 _initPosition;
    [SerializeField]
    private Vector3 _targetPosition;

    [SerializeField]
    private float _initAlpha;

    private CanvasGroup _canvasGroup;

    private Vector3 _fromPosition;
    private Vector3 _toPosition;
    private float _fracJurney;

    private float _fromAlpha;
    private float _toAlpha;
    private float _fracAlpha;

    private bool _isFadingActive;
    private bool _isHolding;
    private int cycles;


    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
        _isFadingActive = false;
    }

    private void OnEnable()
    {
        // Runs each time the object is enabled, not only the first time.
        if (_runOnAwake)
        {
            PlayAnimation();
        }
    }


    /// <summary>
    /// Alpha only; positions are set to the current position, so the panel stays in place.
    /// </summary>
    public void FadeOut()
    {
        _fromPosition = transform.position;
        _toPosition = transform.position;
        _fracJurney = 0;

        _fromAlpha = 1;
        _toAlpha = 0f;
        _fracAlpha = 0f;
        cycles = 0;
        _isFadingActive = true;
        _isHolding = false;
    }


    public void FadeIn()
    {
        _fromPosition = transform.position;
        _toPosition = transform.position;
        _fracJurney = 0;

        _fromAlpha = 0;
        _toAlpha = 1f;
        _fracAlpha = 0f;
        cycles = 0;
        _isFadingActive = true;
        _isHolding = false;
    }

    public void PlayAnimation()
    {
        _fromPosition = _initPosition;
        _toPosition = _targetPosition;
        _fracJurney = 0;

        _fromAlpha = _initAlpha;
        _toAlpha = _targetAlpha;
        _fracAlpha = 0f;
        cycles = 0;
        _isFadingActive = true;
        _isHolding = false;
    }


    private void Update()
    {
        // With _maxCycles 1 this allows the forward pass and the return pass, then stops with
        // cycles at 2.
        if (!_isFadingActive || _isHolding || cycles > _maxCycles)
        {
            return;
        }
        if (_enableMovement)
        {
            transform.position = Vector3.Lerp(_fromPosition, _toPosition, _fracJurney);
            // Progress is not reset between cycles, so the movement plays only on the first pass;
            // Lerp clamps, so at speed 10 it ends after about 0.1 seconds.
            _fracJurney += Time.deltaTime * _translationSpeed;
        }

        _canvasGroup.alpha = Mathf.Lerp(_fromAlpha, _toAlpha, _fracAlpha);
        // At 0.2 one pass takes about five seconds; Lerp clamps the fraction at 1, so alpha does
        // reach the exact value tested below.
        _fracAlpha += Time.deltaTime * _fadingSpeed;


        //arived
        if (_canvasGroup.alpha.Equals(_toAlpha))
        {
            _isHolding = true;
            InvokeStopHolding(_holdDuration);
        }

    }

    private void InvokeStopHolding(float duration)
    {
        Invoke("StopHolding", duration);
    }

    private void StopHolding()
    {
        _isHolding = false;
        // Direction after a hold always comes from _initAlpha and _targetAlpha, even when FadeIn
        // or FadeOut started the run.
        if (_fromAlpha.Equals(_initAlpha))
        {
            _fromAlpha = _targetAlpha;
            _toAlpha = _initAlpha;
        }
        else
        {
            _fromAlpha = _initAlpha;
            _toAlpha = _targetAlpha;
        }
        _fracAlpha = 0;
        cycles++;
    }
}
