/*
 * Implements a physics-driven hinged door with open, closed, broken and locked states. Opening
 * switches off the hinge spring and restores the full limits. When the player opens the door,
 * FixedUpdate pushes the body away from or toward the player for one second. Closing runs as a
 * two-phase state machine in Update: torque drives the door toward zero angle until it is within 8
 * degrees, then the hinge limits shrink to zero over half a second and SuccesfulClose turns the
 * spring back on. Fire breaks the door, the interactions offered depend on the state and the
 * equipped item, and the state is restored from saves by replaying transitions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Door : MonoBehaviour, IInteractive, ISaveObject
{
    /// <summary>
    /// Saved as its integer value, so reordering these members changes what existing saves load as.
    /// </summary>
    public enum State
    {
        Open,
        Close,
        Break,
        Locked
    }

    /// <summary>
    /// Phases of a close: Far applies torque, Close narrows the hinge limits.
    /// </summary>
    private enum StateClosingDoors
    {
        Far,
        Close
    }

    public State StateDoors = State.Close;
    private StateClosingDoors _stateCloseDoors = StateClosingDoors.Far;

    /// <summary>
    /// Item that must be equipped for a locked door to offer the unlock activity.
    /// </summary>
    [SerializeField] private ItemData _requiredItemUnlock;
    [SerializeField] private string m_sCannotUnlockTextID = "";

    [SerializeField] private GameObject _doorSegment;

    private Player _player;
    private HingeJoint _hingeJoint;
    private Rigidbody _rigidbody;
    private Flameable _flameAble;
    private Pathfinding.NavmeshCut _navMeshCut;

    private Interaction _lockedInteraction;
    private Interaction _cantUnlockInteraction;

    /// <summary>
    /// Supplies the signed hinge angle that the closing logic reads.
    /// </summary>
    private HingeJointAngleCalculator _hingeJointAngleCalculator { get; set; }

    /// <summary>
    /// Half-range in degrees; ChangeLimits turns it into limits of -90 to 90.
    /// </summary>
    private const float _rotationLimits = 90;

    private const float _angularDrag = 20.0f;

    private const float _powerOpenDoor = 10.0f;

    private const float _torque = 40;

    private float _lerpValue;
    /// <summary>
    /// Lerp rate per second; at 2 the Close phase takes 0.5 s.
    /// </summary>
    private float _speed = 2;
    /// <summary>
    /// Hinge angle when the Close phase began; the limits shrink from this value to zero.
    /// </summary>
    private float startLimit;

    private float limit;

    private bool _closingInFixedUpdate = false;
    private bool _openingInFixedUpdate = false;

    /// <summary>
    /// Seconds left of the one-second push that starts with OpenDoorPlayer.
    /// </summary>
    private float _openingDoorTimeLeft = 0;
    private const float _openingDoorTimer = 1;

    /// <summary>
    /// Grace period after a close starts before a door that has stopped turning is treated as
    /// stuck.
    /// </summary>
    private float _timeLeftCheckFail = 0;
    private const float _timerCheckFail = 0.5f;

    /// <summary>
    /// Very stiff spring that holds the closed door at target angle 0 while useSpring is on.
    /// </summary>
    private const float _springForce = 100000000;

    /// <summary>
    /// When set, the push in FixedUpdate points toward the player instead of away.
    /// </summary>
    [SerializeField] private bool _openTowardsPlayer = false;
    public bool OpenTowardsPlayer
    {
        get { return _openTowardsPlayer; }
    }

    private bool closing = false;

    //Case where two door pieces are merged togheter to pair
    public bool FlippedBcsOfScaleMinusOne = false;
    
    [SerializeField] private AudioClip[] m_acOpenClips;
    private AudioSource m_AS;

    [SerializeField] private bool _bunkerDoors = false;

    [TextArea(3, 3)] [SerializeField] private string _debug;

    /// <summary>
    /// When false, GetInteractions adds nothing.
    /// </summary>
    public bool ReturnInteractions = true;

    #region INITIALIZATION

    void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _hingeJoint = GetComponent<HingeJoint>();
        _flameAble = GetComponent<Flameable>();
        _hingeJointAngleCalculator = new HingeJointAngleCalculator(_hingeJoint);

        Transform navMeshTransform = transform.Find("NavMeshCut");

        if (navMeshTransform)
        {
            _navMeshCut = navMeshTransform.GetComponent<Pathfinding.NavmeshCut>();
        }

        // Starts with the full plus or minus 90 degree range.
        ChangeLimits(_rotationLimits);

        m_AS = GetComponent<AudioSource>();

        _lockedInteraction = new Interaction("Open"   , typeof(UnlockActivity), gameObject);
        // Both interactions are built once and reused; the second only makes the player say why
        // the door cannot be opened.
        _cantUnlockInteraction = new Interaction("Open"   , gameObject, CantUnlock);
        
        // OpenDoor switches this spring off and SuccesfulClose switches it back on.
        _hingeJoint.spring = new JointSpring()
        {
            spring = _springForce,
            damper = 0f,
            targetPosition = 0f
        };
    }

    void Start()
    {
        _player = Player.Instance;

        _rigidbody.angularDrag = _angularDrag;

        if (_navMeshCut != null)
        {
            _navMeshCut.updateDistance = 0.6f;
            _navMeshCut.updateRotationDistance = 30;
        }
    }
    
    void Update()
    {
        // A burning door breaks once; the state check keeps BreakDoor from running again each
        // frame.
        if (_flameAble && _flameAble.IsOnFire)
        {
            if (StateDoors != State.Break)
            {
                BreakDoor();
            }
        }

        // Keeps the separate segment matched to the physics body every frame.
        if (_doorSegment)
        {
            _doorSegment.transform.position = transform.position;
            _doorSegment.transform.rotation = transform.rotation;
        }
        

        CloseDoorUpdate();
    }

    void FixedUpdate()
    {
        if (_closingInFixedUpdate == true)
        {
            // The torque sign depends on which side of zero the angle is, so the push opposes the
            // current opening; FlippedBcsOfScaleMinusOne swaps both signs for a mirrored door.
            if (_hingeJointAngleCalculator.Angle > 0)
            {
                _rigidbody.AddTorque(_torque * (FlippedBcsOfScaleMinusOne ? 1 : -1) * Vector3.up, ForceMode.Acceleration);
            }
            else
            {
                _rigidbody.AddTorque(_torque * (FlippedBcsOfScaleMinusOne ? -1 : 1) * Vector3.up, ForceMode.Acceleration);
            }
        }

        if (_openingInFixedUpdate == true)
        {
            // Inside FixedUpdate, Unity returns the fixed step for Time.deltaTime.
            _openingDoorTimeLeft -= Time.deltaTime;

            // Points from the player to the door, so by default the push swings the door away from
            // the player.
            Vector3 direction = (transform.position - _player.transform.position).normalized;

            if (OpenTowardsPlayer == true)
            {
                direction = -direction;
            }

            _rigidbody.AddForce(direction * _powerOpenDoor, ForceMode.Acceleration);

            if (_openingDoorTimeLeft < 0)
            {
                _openingInFixedUpdate = false;
            }
        }
    }

    #endregion
    
    #region UPDATE DOORS STATE RELATED

    /// <summary>
    /// Act as an update for the close door
    /// </summary>
    private void CloseDoorUpdate()
    {
        if (closing == false)
            return;

        // Counts down only while closing, so the stuck check waits 0.5 s after CloseDoorPlayer.
        _timeLeftCheckFail -= Time.deltaTime;

        switch (_stateCloseDoors)
        {
            case StateClosingDoors.Far:
                _closingInFixedUpdate = true;
                // Within 8 degrees of shut, torque stops and the shrinking limits finish the
                // close.
                if (Mathf.Abs(_hingeJointAngleCalculator.Angle) <= 8)
                {
                    startLimit = _hingeJointAngleCalculator.Angle;
                    _stateCloseDoors = StateClosingDoors.Close;

                    _rigidbody.isKinematic = true;
                    _rigidbody.isKinematic = false;

                    _lerpValue = 0;
                }
                else if(_rigidbody.angularVelocity.magnitude < 0.01f && _timeLeftCheckFail < 0)
                {
                    EndClose();
                }
                break;
            case StateClosingDoors.Close:
                _closingInFixedUpdate = false;
                _lerpValue += Time.deltaTime * _speed;
                _lerpValue = Mathf.Clamp(_lerpValue, 0, 1);
                // Example: starting at 6 degrees, after 0.25 s _lerpValue is 0.5 and the limits
                // are plus or minus 3 degrees.
                limit = Mathf.Lerp(startLimit, 0, _lerpValue);
                ChangeLimits(limit);

                // The clamp makes exactly 1 reachable, so this equality test ends the phase.
                if (_lerpValue == 1)
                {
                    SuccesfulClose();
                }
                break;
        }
    }

    #endregion

    #region BEHAVIOUR OF DOORS METHODS

    /// <summary>
    /// When player open doors
    /// </summary>
    public void OpenDoor()
    {
        // Spring off and full limits let the door swing freely.
        _rigidbody.isKinematic = false;
        _hingeJoint.useSpring = false;
        ChangeLimits(_rotationLimits);

        StateDoors = State.Open;

        if (m_AS)
        {
            PlayOpenSound();
        }
    }

    public void CloseDoor()
    {
    }

    public void OpenDoorPlayer()
    {
        OpenDoor();

        // Arms the one-second push that FixedUpdate applies.
        _openingDoorTimeLeft = _openingDoorTimer;
        _openingInFixedUpdate = true;
    }

    /// <summary>
    /// When player close doors
    /// </summary>
    private void CloseDoorPlayer()
    {
        PlayCloseSound();

        closing = true;

        _stateCloseDoors = StateClosingDoors.Far;
        _timeLeftCheckFail = _timerCheckFail;
    }
    
    public void AutoClosePlayer()
    {
        // Invoke calls by method name after one second, so renaming CloseDoorPlayer stops this
        // without a compile error.
        Invoke("CloseDoorPlayer", 1.0f);
    }

    private void EndClose()
    {
        // Resets the closing flags and phase without touching StateDoors or the limits; runs both
        // on success and when a close gives up.
        _closingInFixedUpdate = false;
        closing = false;
        _stateCloseDoors = StateClosingDoors.Far;
        _rigidbody.isKinematic = false;
    }

    public void SuccesfulClose()
    {
        CloseDoor();
        // The spring now holds the door at angle 0, so the limits can widen back to 90 degrees
        // without the door swinging open.
        _hingeJoint.useSpring = true;

        StateDoors = State.Close;
        ChangeLimits(_rotationLimits);

        EndClose();
    }

    /// <summary>
    /// Symmetric limits: ChangeLimits(30) allows -30 to 30 degrees, and 0 pins the door.
    /// </summary>
    public void ChangeLimits(float limit)
    {
        JointLimits limits = new JointLimits();

        limits.max = limit;
        limits.min = -limit;

        _hingeJoint.limits = limits;
    }

    public void ArtificialOpen()
    {
        // Open and broken doors are left alone.
        if (StateDoors == State.Close || StateDoors == State.Locked)
        {
            OpenDoor();
            StateDoors = State.Open;

            // This direction is the door's local up axis.
            Vector3 forceDirection = transform.up;

            // VelocityChange ignores mass, so every door gets the same kick.
            _rigidbody.AddForce(forceDirection * _powerOpenDoor, ForceMode.VelocityChange);
        }
    }

    public void ArtificialClose()
    {
        if (StateDoors != State.Close)
        {
            // Pins the door at once, then marks it closed one second later through Invoke.
            ChangeLimits(0);
            Invoke("SuccesfulClose", 1);

            if (m_AS)
            {
                PlayCloseSound();
            }
        }
    }

    public void ArtificialLock(ItemData reqItemData)
    {
        ArtificialClose();
        _requiredItemUnlock = reqItemData;
        // MakeLocked runs after the one-second SuccesfulClose from ArtificialClose, so Locked
        // overwrites Close.
        Invoke("MakeLocked", 1.5f);
    }
    
    private void MakeLocked()
    {
        StateDoors = State.Locked;
    }

    public void RecalculateJoint()
    {
        _hingeJoint.autoConfigureConnectedAnchor = false;
        Vector3 doorPos = transform.position;
        _hingeJoint.connectedAnchor = doorPos;
    }

    public void RepairDoor()
    {
        // Only a broken door can be repaired, and it comes back in the Open state.
        if (StateDoors == State.Break)
        {
            StateDoors = State.Open;
        }
    }

    public void PlayOpenSound()
    {
        if (m_AS)
        {
            // An empty clip array throws here; null entries are skipped.
            AudioClip doorOpen = m_acOpenClips[Random.Range(0, m_acOpenClips.Length)];

            if (doorOpen)
            {
                m_AS.clip = doorOpen;
                m_AS.Play();
            }
        }
    }

    public void PlayCloseSound()
    {
        // Closing uses the same clip pool as opening.
        PlayOpenSound();
    }

    private void BreakDoor()
    {
        // Breaking first opens the door so it hangs free on its hinge.
        OpenDoor();
        StateDoors = State.Break;
    }

    public bool GetBunkerDoors { get { return _bunkerDoors; } }

    #endregion

    #region INTERACTIONS

    private List<Interaction> AddBasicInteractions()
    {
        List<Interaction> list = new List<Interaction>();

        switch (StateDoors)
        {
            case State.Close:
                list.Add(new Interaction("Open", null, gameObject, OpenDoorPlayer));
                break;
            case State.Open:
                list.Add(new Interaction("Close", null, gameObject, CloseDoorPlayer));
                break;
            case State.Locked:
                // The unlock activity is offered only when the equipped item's data is the
                // required one; any other case gets the refusal interaction.
                Item currentlyEquippedItem = Player.Instance.Inventory.EquippedItem;
                if (currentlyEquippedItem != null && RequiredItemUnlock == currentlyEquippedItem.ItemData)
                {
                    list.Add(_lockedInteraction);
                }
                else
                {
                    list.Add(_cantUnlockInteraction);
                }
                break;
        }

        return list;
    }

    private void CantUnlock()
    {
        if (RequiredItemUnlock != null)
        {
            _player.SpeakAbility.Speak("Require_" + RequiredItemUnlock.Name);
        }
        else if (m_sCannotUnlockTextID != "")
        {
            _player.SpeakAbility.Speak(m_sCannotUnlockTextID);
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        if (!ReturnInteractions)
            return;

        // A burning door offers no interactions.
        if (_flameAble)
        {
            if (!_flameAble.IsOnFire)
            {
                list.AddRange(AddBasicInteractions());

            }
        }
        else
        {
            list.AddRange(AddBasicInteractions());
        }
    }

    #endregion

    #region TESTS

    /// <summary>
    /// Alternates ArtificialOpen and ArtificialClose at five-second gaps, twenty seconds in total.
    /// </summary>
    private IEnumerator TestOpenDoor()
    {
        float time = 5;

        yield return new WaitForSeconds(time);
        ArtificialOpen();

        yield return new WaitForSeconds(time);
        ArtificialClose();

        yield return new WaitForSeconds(time);
        ArtificialOpen();

        yield return new WaitForSeconds(time);
        ArtificialClose();
    }
    
    #endregion

    #region SAVE AND LOAD

    public ItemData RequiredItemUnlock
    {
        get { return _requiredItemUnlock; }
    }

    public int SaveID { get; set; }

    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public bool IgnoreSave { get; set; }

    public bool LoadedBySave { get; set; }

    public string GiveAdditionalInfoSave()
    {
        int doorState = (int)StateDoors;
        string save = null;

        // Format is the state integer followed by a pipe, so Locked saves as "3|".
        save += doorState + "|";

        return save;
    }

    public string[] ReadAdditionaInfoFromSave(string info)
    {
        string[] splittedInfo = info.Split('|');
        State stateDoor = (State)Utils.GetInt(splittedInfo[0]);

        // Only a state that differs is replayed, through the same transitions used during play.
        if (StateDoors != stateDoor)
        {
            // Each saved state is restored from the save.
            switch (stateDoor)
            {
                case State.Open:
                    ArtificialOpen();
                    break;
                case State.Close:
                    ArtificialClose();
                    break;
                case State.Break:
                    BreakDoor();
                    break;
                case State.Locked:
                    // Relocks with the serialized required item.
                    ArtificialLock(_requiredItemUnlock);
                    break;
            }
        }

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public void PostLoad()
    {
        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        // Clears leftover motion so the door does not keep swinging after loading.
        _rigidbody.velocity = Vector3.zero;
        _rigidbody.angularVelocity = Vector3.zero;
    }

    #endregion
}
