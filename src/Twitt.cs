/*
 * Represents one message slot in GUITwitter's stacked feed. SetMessage fills the slot with text
 * and a stack position and starts two timers: 10 s in view and 12 s before the slot can be reused.
 * The slot is released only when its view time has passed, GUITwitter allows release, and it sits
 * at position 0. OnFree then reports position 0 and the index resets to -1. GoUpInHierarchy moves
 * the slot one position toward 0, and LerpToPosition slides it each frame.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Twitt : MonoBehaviour
{
    public Action<int> OnFree;
    public GUITwitter GUITwitter;

    [SerializeField]
    private TextMeshProUGUI _textMeshPro;
    [SerializeField]
    private Image _icon;

    bool _isFree = true;

    int _posIndex = -1;

    const float _timerInView = 10f, _timerReadyToUse = 12f;
    float _timeLeftInView = -1, _timeLeftReadyToUse = -1;

    const float _speed = 1000f;

    RectTransform _rectTransform;

    /// <summary>
    /// A new instance starts free with the reuse timer at -1, so it is ready at once. After a
    /// message, it is ready only after both release and the 12 s timer.
    /// </summary>
    public bool IsReadyToUse => _isFree && _timeLeftReadyToUse < 0;
    public bool GetIsFree => _isFree;
    public int GetPosIndex => _posIndex;
    public RectTransform GetRectTransform => _rectTransform;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        if (!_isFree)
        {
            _timeLeftInView -= Time.deltaTime;

            // Only the slot at position 0 can be released, so messages leave the stack in order
            // from the top.
            if (_timeLeftInView < 0
                && GUITwitter.CanBeReleased()
                && _posIndex == 0)
            {
                _isFree = true;
                OnFree?.Invoke(_posIndex);
                _posIndex = -1;
            }
        }

        if (_timeLeftReadyToUse >= 0)
        {
            _timeLeftReadyToUse -= Time.deltaTime;
        }
    }

    public void GoUpInHierarchy()
    {
        _posIndex--;
    }

    public void SetMessage(string message, int posIndex)
    {
        _textMeshPro.text = message;
        _isFree = false;
        _posIndex = posIndex;

        ResetTimers();
    }

    public void SetIcon(Sprite icon, Color overrideColor)
    {
        // A null icon hides the icon image instead of clearing it.
        if (icon == null)
        {
            _icon.gameObject.SetActive(false);
            return;
        }

        _icon.gameObject.SetActive(true);
        _icon.sprite = icon;
        _icon.preserveAspect = true;
        _icon.color = overrideColor;
    }

    public void LerpToPosition(Vector2 pos, float speed)
    {
        Vector2 newWorldPos = _rectTransform.anchoredPosition;
        // Moves at most deltaTime × 1000 × speed units per call without overshooting. At 0.016 s
        // and speed 1, that is 16 units.
        newWorldPos = Vector2.MoveTowards(newWorldPos, pos, Time.deltaTime * _speed * speed);
        _rectTransform.anchoredPosition = newWorldPos;
    }

    private void ResetTimers()
    {
        _timeLeftInView = _timerInView;
        _timeLeftReadyToUse = _timerReadyToUse;
    }
}
