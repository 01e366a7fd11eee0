/*
 * Keeps a rowing boat bobbing at a fixed water height, pushes its Rigidbody in response to paddle
 * events, and seats or unseats the player as driver. Paddle events set per-side direction and
 * stroke flags. FixedUpdate turns those flags into forces at two points on each side, scaled by
 * the steering axis that SetupAxisForXAndY stores. Update looks for the river collider every two
 * seconds until it finds it; until then GetInteractions offers nothing, and CheckDirections needs
 * that collider before it can raycast. GettingOffDriver restores the parent that SetupDriver
 * stored, so SetupDriver has to run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Boat : MonoBehaviour, ISaveObject, IInteractive
{
    [Header("Aniamtors")]
    [SerializeField] private Animator _right;
    [SerializeField] private Animator _left;

    [Header("Paddles")]
    [SerializeField] private Paddle _paddleLeft;
    [SerializeField] private Paddle _paddleRight;

    [Header("Force points")]
    [SerializeField] private Transform _topRightForce;
    [SerializeField] private Transform _botRightForce;
    [SerializeField] private Transform _topLeftForce;
    [SerializeField] private Transform _botLeftForce;

    [Header("")]
    [SerializeField] private Transform _seat;
    [SerializeField] private Transform _leftExitPoint;
    [SerializeField] private Transform _rightExitPoint;

    /// <summary>
    /// CheckDirections samples one of these points per call and cycles through them in order. Only
    /// indices 0 to 3 get a compass direction.
    /// </summary>
    [SerializeField] private Transform[] _placesRaycastCheckingWater;
    [SerializeField] private Rigidbody _rigidbody;
    [SerializeField] private QuestRelatedObject _questRelatedObject;

    /// <summary>
    /// These four stroke flags are written only by the paddle callbacks and read on every physics
    /// step. PaddleLeftForward and PaddleRightForward set the forward and backward flags of a side
    /// as opposites, so at most one of them is true per side.
    /// </summary>
    private bool _addingForwardToLeft;
    private bool _addingForwardToRight;
    private bool _addingBackwardToLeft;
    private bool _addingBackwardToRight;
    /// <summary>
    /// This is the force applied at each force point. A full stroke on one side pushes at two
    /// points, giving 6 units per step on that side.
    /// </summary>
    private const float _addForcePower = 3f;

    private int _raycastIterator;
    /// <summary>
    /// Hashed once so that SetupAxisForXAndY can set the "Axis" parameter without a string lookup
    /// on every call.
    /// </summary>
    private int _axisHash = Animator.StringToHash("Axis");

    /// <summary>
    /// Stays null until Update finds the river object. GetInteractions checks it for null, but
    /// CheckDirections calls Raycast on it without a check.
    /// </summary>
    private Collider _riverCollider;
    private Transform _initialDriverParent;
    private Interaction _interaction;
    private bool _foundRiver;

    /// <summary>
    /// Both sides default to rowing forward. Only the paddle direction events change them.
    /// </summary>
    private bool _directionSetForwardLeft = true;
    private bool _directionSetForwardRight = true;
    /// <summary>
    /// While y is held, this counts down from 0.4 s before the animators receive y; it resets
    /// whenever y is zero. At 60 fps that is about 24 frames of zero Axis.
    /// </summary>
    private float _timeLeftForSynchro;
    private const float _timerForSynchro = 0.4f;
    /// <summary>
    /// The first river lookup happens two seconds after the boat starts, and each miss retries two
    /// seconds later.
    /// </summary>
    private float _timeLeftCheckRiver = 2f;
    private float _axisY;
    private float _axisX;

    private bool _heightOnWaterAdding = true;

    /// <summary>
    /// Rate of the bob phase in units per second. At 0.3, one sweep from 0 to 1 takes about 3.3 s.
    /// </summary>
    [SerializeField] private float _speedUpDown = 0.3f;
    [SerializeField] private AnimationCurve _upDownCurve;
    [SerializeField] private AnimationCurve _rotationCurve;
    [SerializeField] private float _maxRot = 1f;
    [SerializeField] private float _minRot = -3f;

    /// <summary>
    /// The boat's y is held within 0.1 of this height, so between 64.7 and 64.9.
    /// </summary>
    private const float _swimmingHeight = 64.8f;
    private const float _diffDistanceHeight = 0.1f;

    private float _lerpHeightOnWater;

    #region Save
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }
    #endregion Save

    private void Awake()
    {
        // Built once and handed out by GetInteractions each time the river is available.
        _interaction = new Interaction("Use", typeof(SailBoatActivity), gameObject);
        // Raises the solver iteration count of this body, so its contacts and joints get more
        // solver passes per physics step.
        _rigidbody.solverIterations = 20;
    }

    private void Start()
    {
        // Registers with the save manager, subscribes to the paddle events, and then starts in the
        // idle state, which disables the animators and stops both paddles.
        SendRequestID();
        SetupPaddles();

        SetNormalDrag();
        _questRelatedObject.Refresh();
    }

    private void Update()
    {
        if (_foundRiver == false)
        {
            _timeLeftCheckRiver -= Time.deltaTime;

            if (_timeLeftCheckRiver < 0f)
            {
                // GameObject.Find searches the scene by name, and this runs only until the river
                // is found.
                GameObject riverPolygon = GameObject.Find("River Polygon");

                if (riverPolygon)
                {
                    _riverCollider = riverPolygon.GetComponent<Collider>();
                    _foundRiver = true;
                }
                else
                {
                    _timeLeftCheckRiver = 2f;
                }
            }
        }

        if (_heightOnWaterAdding)
        {
            _lerpHeightOnWater += Time.deltaTime * _speedUpDown;
        }
        else
        {
            _lerpHeightOnWater -= Time.deltaTime * _speedUpDown;
        }

        // After clamping, reaching either end reverses the direction, so the phase ping-pongs. For
        // example, 0.98 + 0.05 clamps to 1, and the next frame counts down.
        _lerpHeightOnWater = Mathf.Clamp01(_lerpHeightOnWater);

        if (_lerpHeightOnWater == 1f || _lerpHeightOnWater == 0f)
        {
            _heightOnWaterAdding = !_heightOnWaterAdding;
        }

        Vector3 posMin, posMax, posAssign;

        // Only y is replaced, so any vertical movement the physics engine made is overwritten
        // every frame, while x and z are kept.
        posMax = posMin = transform.position;
        posMin.y = _swimmingHeight - _diffDistanceHeight;
        posMax.y = _swimmingHeight + _diffDistanceHeight;

        // The curve maps the phase to a blend between the bounds; a curve value of 0.5 gives
        // exactly 64.8.
        transform.position = Vector3.Lerp(posMin, posMax, _upDownCurve.Evaluate(_lerpHeightOnWater));

        Vector3 euler = transform.rotation.eulerAngles;

        // The same phase drives pitch and roll to one angle between _minRot and _maxRot, while yaw
        // is kept.
        float fRot = Mathf.Lerp(_minRot, _maxRot, _rotationCurve.Evaluate(_lerpHeightOnWater));
        transform.rotation = Quaternion.Euler(fRot, euler.y, fRot);
    }

    private void FixedUpdate()
    {
        Vector3 vForwardForce = transform.forward * _addForcePower;
        float fLeftForce = 1f;
        float fRightForce = 1f;

        // Steering applies only while y is non-zero. Positive x halves the right side and negative
        // x halves the left. For example, axis (1, 1) with both sides stroking gives 3 per left
        // point and 1.5 per right point, a turning torque.
        if (_axisY != 0f)
        {
            if (_axisX > 0f)
            {
                fRightForce *= 0.5f;
            }
            else if (_axisX < 0f)
            {
                fLeftForce *= 0.5f;
            }
        }

        if (_addingForwardToLeft)
        {
            _rigidbody.AddForceAtPosition(vForwardForce * fLeftForce, _topLeftForce.position);
            _rigidbody.AddForceAtPosition(vForwardForce * fLeftForce, _botLeftForce.position);
        }

        if (_addingForwardToRight)
        {
            _rigidbody.AddForceAtPosition(vForwardForce * fRightForce, _topRightForce.position);
            _rigidbody.AddForceAtPosition(vForwardForce * fRightForce, _botRightForce.position);
        }

        if (_addingBackwardToLeft)
        {
            _rigidbody.AddForceAtPosition(-vForwardForce * fLeftForce, _topLeftForce.position);
            _rigidbody.AddForceAtPosition(-vForwardForce * fLeftForce, _botLeftForce.position);
        }

        if (_addingBackwardToRight)
        {
            _rigidbody.AddForceAtPosition(-vForwardForce * fRightForce, _topRightForce.position);
            _rigidbody.AddForceAtPosition(-vForwardForce * fRightForce, _botRightForce.position);
        }
    }

    public (SailBoatActivity.Direction, bool) CheckDirections()
    {
        // Tests one point per call, so callers must call repeatedly to cover all points.
        Ray ray = new Ray(_placesRaycastCheckingWater[_raycastIterator].position, Vector3.down);

        bool bWater = false;

        // Collider.Raycast tests only the river collider, ignoring all other geometry, up to 15
        // units below the point.
        if (_riverCollider.Raycast(ray, out RaycastHit hit, 15f))
        {
            bWater = true;
        }

        // North is returned for any index above 3.
        SailBoatActivity.Direction dir = SailBoatActivity.Direction.North;

        // Point 0 maps to NorthWest, point 1 to NorthEast, point 2 to SouthWest and point 3 to
        // SouthEast.
        switch (_raycastIterator)
        {
            case 0:
                dir = SailBoatActivity.Direction.NorthWest;
                break;
            case 1:
                dir = SailBoatActivity.Direction.NorthEast;
                break;
            case 2:
                dir = SailBoatActivity.Direction.SouthWest;
                break;
            case 3:
                dir = SailBoatActivity.Direction.SouthEast;
                break;
        }

        _raycastIterator++;
        if (_raycastIterator >= _placesRaycastCheckingWater.Length)
        {
            _raycastIterator = 0;
        }

        // The tuple pairs the direction just tested with whether river water lay below that point.
        return (dir, bWater);
    }

    public void GetInteractions(List<Interaction> listOfInteractions)
    {
        if (_riverCollider == null)
        {
            return;
        }

        listOfInteractions.Add(_interaction);
    }

    public void SetupDriver()
    {
        // Disables player movement, makes the player's body kinematic, remembers the old parent
        // for RestorePlayerAt, and snaps the player onto the seat as a child. Scale is reset to
        // one after parenting.
        Transform player = Player.Instance.transform;
        player.GetComponent<InputBasedMovementController>().enabled = false;
        player.GetComponent<Rigidbody>().isKinematic = true;
        _initialDriverParent = player.transform.parent;
        player.transform.position = _seat.position;
        player.transform.rotation = _seat.rotation;
        player.transform.SetParent(_seat, true);
        player.transform.localScale = Vector3.one;

        CameraController.Instance.ResetRotation();
    }

    public void RotateSeat(bool b)
    {
        // true turns the seat half a turn about its local up axis; false restores it.
        _seat.localEulerAngles = b ? Vector3.up * 180 : Vector3.zero;
    }

    public bool GettingOffDriver()
    {
        // The camera look direction is flattened so that only the horizontal heading decides the
        // exit side and the final facing.
        Vector3 vLookDir = CameraController.Instance.transform.forward;
        vLookDir.y = 0;

        // A positive dot with the boat's right axis selects _leftExitPoint; otherwise
        // _rightExitPoint is used.
        Vector3 vExitPos = Vector3.Dot(vLookDir.normalized, transform.right) > 0f ? _leftExitPoint.position : _rightExitPoint.position;
        Vector3 vSafePos = Vector3.zero;

        // The ray starts 1.5 units above the exit point and reaches 1 unit below it, testing only
        // the Walkable layers.
        RaycastHit[] hits = Physics.RaycastAll(vExitPos + Vector3.up * 1.5f, Vector3.down, 2.5f, (int)Player.Instance.InputBasedMovementController.Walkable);

        if (hits.Length != 0)
        {
            var hit = Utils.GetClosestRaycastHit(ref hits);

            // Ground flatter than 50 degrees is accepted and lifted by _timerForSynchro, 0.4
            // units. Steeper ground sets the x = -99999 marker, which the next check turns into a
            // refusal.
            if (Vector3.Angle(Vector3.up, hit.normal) < 50)
            {
                vSafePos = hit.point + Vector3.up * _timerForSynchro;
            }
            else
            {
                vSafePos = new Vector3(-99999, 0, 0);
            }

            if (vSafePos.x < -9999f)
            {
                // The player speaks a line and stays seated; false tells the caller that
                // dismounting failed.
                Player.Instance.SpeakAbility.Speak("Ladder_CannotLeave");
                return false;
            }
        }

        // With no hits, vSafePos stays zero and the raw exit point is used. A valid hit point
        // within 1 unit of the world origin also falls back to the exit point.
        if (vSafePos.magnitude > 1f)
        {
            RestorePlayerAt(vSafePos, vLookDir);
        }
        else
        {
            RestorePlayerAt(vExitPos, vLookDir);
        }

        return true;
    }

    public void SetupAxisForXAndY(float x, float y)
    {
        _axisX = x;
        _axisY = y;

        if (y != 0)
        {
            _timeLeftForSynchro -= Time.deltaTime;

            if (_timeLeftForSynchro < 0f)
            {
                _left.SetFloat(_axisHash, y);
                _right.SetFloat(_axisHash, y);
            }
            else
            {
                _left.SetFloat(_axisHash, 0);
                _right.SetFloat(_axisHash, 0);
            }
        }
        else
        {
            _timeLeftForSynchro = _timerForSynchro;

            // When only turning, one animator gets 1: the left one for positive x, the right one
            // for negative x.
            if (x > 0)
            {
                _right.SetFloat(_axisHash, 0);
                _left.SetFloat(_axisHash, 1);
            }
            else if (x < 0)
            {
                _right.SetFloat(_axisHash, 1);
                _left.SetFloat(_axisHash, 0);
            }
            else
            {
                _right.SetFloat(_axisHash, 0);
                _left.SetFloat(_axisHash, 0);
            }
        }
    }

    private void RestorePlayerAt(Vector3 pos, Vector3 vLookDir)
    {
        // Re-enables movement, places the player facing the flattened look direction, restores the
        // parent stored by SetupDriver, and hands the camera back to the player.
        Transform player = Player.Instance.transform;
        player.GetComponent<InputBasedMovementController>().enabled = true;
        player.position = pos;
        player.rotation = Quaternion.LookRotation(vLookDir.normalized, Vector3.up);
        player.SetParent(_initialDriverParent, true);
        player.transform.localScale = Vector3.one;

        CameraController.Instance.Set(player);
    }

    private void SetupPaddles()
    {
        // Wired once from Start. The direction lambdas only record a side's direction, which the
        // Forward handlers read when a stroke begins.
        _paddleLeft.OnForward += PaddleLeftForward;
        _paddleLeft.OnStop += PaddleOnStopLeft;
        _paddleLeft.OnDirectionSetForward += () => _directionSetForwardLeft = true;
        _paddleLeft.OnDirectionSetBackward += () => _directionSetForwardLeft = false;

        _paddleRight.OnForward += PaddleRightForward;
        _paddleRight.OnStop += PaddleOnStopRight;
        _paddleRight.OnDirectionSetForward += () => _directionSetForwardRight = true;
        _paddleRight.OnDirectionSetBackward += () => _directionSetForwardRight = false;
    }

    private void PaddleLeftForward()
    {
        _addingForwardToLeft = _directionSetForwardLeft;
        _addingBackwardToLeft = !_directionSetForwardLeft;
    }

    private void PaddleRightForward()
    {
        _addingForwardToRight = _directionSetForwardRight;
        _addingBackwardToRight = !_directionSetForwardRight;
    }

    /// <summary>
    /// Clearing both flags stops that side's force from the next physics step on.
    /// </summary>
    public void PaddleOnStopLeft()
    {
        _addingBackwardToLeft = false;
        _addingForwardToLeft = false;
    }

    public void PaddleOnStopRight()
    {
        _addingForwardToRight = false;
        _addingBackwardToRight = false;
    }

    public void SetDragForActivity()
    {
        // Lower drag lets strokes carry the boat. The animators are enabled and rebound so they
        // restart from their default state.
        _rigidbody.drag = 0.5f;
        _rigidbody.angularDrag = 0.8f;
        _left.enabled = true;
        _right.enabled = true;
        _left.Rebind();
        _right.Rebind();
    }

    public void SetNormalDrag()
    {
        // Higher drag settles the boat when idle. The paddle meshes are posed at fixed rotations
        // because the animators are off.
        _rigidbody.drag = 2.5f;
        _rigidbody.angularDrag = 2.5f;
        _left.enabled = false;
        _right.enabled = false;
        _left.transform.GetChild(0).localRotation = Quaternion.Euler(0f, 0f, 23f);
        _right.transform.GetChild(0).localRotation = Quaternion.Euler(0f, 180f, 23f);
        _paddleLeft.Stop();
        _paddleRight.Stop();
    }

    /// <summary>
    /// Only current linear and angular velocity are cleared.
    /// </summary>
    public void ZeroForces()
    {
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;
    }

    #region Save
    /// <summary>
    /// Apart from ID registration and PostLoad, the save hooks return null and store no
    /// boat-specific data.
    /// </summary>
    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public string GiveAdditionalInfoSave()
    {
        return null;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public void PostLoad()
    {
        // Re-evaluates the quest link once saved state has been applied.
        _questRelatedObject.Refresh();
    }
    #endregion Save
}
