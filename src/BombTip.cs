/*
 * Lets the player drag a cable from one bomb wire tip to another, using the mouse or a gamepad.
 * Pressing an inactive tip registers it with the GUIBuildingBomb as the held tip, shows the cable
 * and hides the cursor. While the button stays held, each frame adds pointer or stick motion to a
 * direction vector, which sets the cable's angle and length. On release, the cable snaps to the
 * other end if it landed close enough, and both tips become active. Otherwise a fail sound plays
 * and the cable is hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BombTip : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private GUIBuildingBomb _guiBuildingBomb;
    [SerializeField]
    private GameObject _bombCable;
    [SerializeField]
    private RectTransform _endOfCable;
    [SerializeField]
    private RectTransform _otherEnd;
    [SerializeField]
    private Image _vis;

    private RectTransform _cableRectTransform;
    private RectTransform _rectTransform;
    private PointerEventData _pointerEventData;
    private bool _beingHeld;
    private bool _isActive;
    private Vector2 _dir = Vector2.zero;
    private const float _dirMulti = 11;

    /// <summary>
    /// Write-only setter, used by the tip at the other end of a cable to mark this tip as
    /// connected.
    /// </summary>
    public bool SetIsActive
    {
        set
        {
            _isActive = value;
        }
    }

    public bool GetIsActive
    {
        get
        {
            return _isActive;
        }
    }

    void Awake()
    {
        _cableRectTransform = _bombCable.GetComponent<RectTransform>();
        _rectTransform = GetComponent<RectTransform>();
        _pointerEventData = new PointerEventData(EventSystem.current)
        {
            pointerId = -1,
        };
    }

    /// <summary>
    /// Only unconnected tips react. The cable starts at this tip, takes the tip's colour, and its
    /// accumulated direction resets to zero so an earlier drag doesn't carry over.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_isActive)
        {
            Debug.Log("Down on tip");
            _beingHeld = true;
            _guiBuildingBomb.SetHeldTip(this);
            _bombCable.SetActive(true);
            _cableRectTransform.anchoredPosition = _rectTransform.anchoredPosition;
            _cableRectTransform.GetComponent<Image>().color = _vis.color;
            _dir = Vector2.zero;

            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Confined;
        }
    }

    /// <summary>
    /// Returns the tip to its unconnected state: nothing held, cable hidden and the loose cable end
    /// shown again.
    /// </summary>
    public void ResetBombTip()
    {
        _beingHeld = false;
        _guiBuildingBomb.SetHeldTip(null);
        _isActive = false;
        _bombCable.SetActive(false);
        _endOfCable.gameObject.SetActive(true);
    }

    readonly System.Collections.Generic.List<RaycastResult> _raycastResults = new System.Collections.Generic.List<RaycastResult>();

    /// <summary>
    /// Runs only while this tip is held; the release test further down ends the hold.
    /// </summary>
    void Update()
    {
        if (_beingHeld)
        {
            bool isMouseButtonDown;
            float mouseX, mouseY;

            if (ControllerSupport.Instance.IsActive())
            {
                isMouseButtonDown = SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem);

                mouseX = ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_R_H) + ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_H);
                // The horizontal and vertical axes of both sticks are summed. The vertical sum is
                // negated before it is added to the direction.
                mouseY = -ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_R_V) - ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
            }
            else
            {
                isMouseButtonDown = Input.GetMouseButton(0);

                mouseX = Input.GetAxis("Mouse X");
                mouseY = Input.GetAxis("Mouse Y");
            }

            // Per-frame deltas accumulate, so the cable follows the total motion since the press
            // and not only the current frame.
            _dir += new Vector2(mouseX, mouseY);
            
            float rotationDegree = Mathf.Atan2(_dir.y, _dir.x) * Mathf.Rad2Deg;
            // The angle from Atan2 is offset by -270. For example, a direction of (0,1) gives 90
            // degrees and a z rotation of -180.
            _cableRectTransform.rotation = Quaternion.Euler(0f, 0f, rotationDegree - 270);

            // The length scales with the look sensitivity setting. For example, a direction of
            // (3,4) has magnitude 5, so with sensitivity 1 the cable is 5 * 11 = 55 units long.
            float dirLength = _dir.magnitude * _dirMulti * Settings.Instance.Controls.look_sensitivity;
            _cableRectTransform.sizeDelta = new Vector2(_cableRectTransform.sizeDelta.x, dirLength);

            if (!isMouseButtonDown)
            {
                // The drawn cable tip is the normalized direction times the drawn length, offset
                // from this tip's anchored position.
                Vector2 cablePos = _dir.normalized * dirLength + _rectTransform.anchoredPosition;

                // The cable connects only if its tip lands within 110 units of the other end.
                if (Vector2.Distance(_otherEnd.anchoredPosition, cablePos) < 110f)
                {
                    // On success the cable is redrawn to the exact vector between the two tips, so
                    // it ends precisely on the other end and not where the pointer was released.
                    Vector2 newDir = _otherEnd.anchoredPosition - _rectTransform.anchoredPosition;
                    float dirlength = newDir.magnitude;

                    float rotationDegree2 = Mathf.Atan2(newDir.y, newDir.x) * Mathf.Rad2Deg;
                    _cableRectTransform.rotation = Quaternion.Euler(0f, 0f, rotationDegree2 - 270);

                    _cableRectTransform.sizeDelta = new Vector2(_cableRectTransform.sizeDelta.x, dirlength);
                    _isActive = true;
                    _otherEnd.GetComponent<BombTip>().SetIsActive = true;
                    _endOfCable.gameObject.SetActive(false);
                    _guiBuildingBomb.CheckWinCondition();
                }
                else
                {
                    Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_guiBuildingBomb.GetFailSound);
                    _bombCable.SetActive(false);
                }

                // Both outcomes end the hold and restore the cursor.
                _beingHeld = false;
                _guiBuildingBomb.SetHeldTip(null);

                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
        }
    }

    /// <summary>
    /// Restores the cursor if the tip is disabled mid-drag, since the release branch in Update
    /// would then never run.
    /// </summary>
    private void OnDisable()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }
}
