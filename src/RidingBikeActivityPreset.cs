/*
 * Preset asset for RidingBikeActivity that stores tuning for the rider and for the bike. Rider
 * values cover top speed, the fast-riding threshold, and the get-off, jump-off and eject pushes.
 * Bike values cover wheel speeds, brakes, steering, tilt and stabilization. It also holds the
 * falling limits, the drunk steering randomizer and a camera profile for falls. Each value is set
 * in the inspector and read through a read-only property, except MaxTiltAngle, which also has a
 * setter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Riding bike preset", menuName = "Activity/RidingBike")]
public class RidingBikeActivityPreset : ActivityPreset
{
    [Header("Player settings")]

    [Tooltip("If going this fast torque will give zero acceleration")]
    [SerializeField]
    private float _maxVelocity = 6.0f;

    /// <summary>
    /// At the defaults this threshold of 5 sits just below MaxVelocity of 6, so only riding near
    /// top speed counts as fast.
    /// </summary>
    [Tooltip("If bikes velocity is greater Get off interaction is switchet to Jump off")]
    [SerializeField]
    private float _ridingFastTriggerVelocity = 5f;

    [Tooltip("Minimal time duration of riding fast to trigger 'riding fast mode', its usefull when bikes velocity is near triggerVelocity ")]
    [SerializeField]
    private float _ridingFastTriggerDuration = 1f;

    /// <summary>
    /// Get-off and jump-off directions both default to (-1, 0, 0), so the rider leaves on the same
    /// side whether stepping or jumping off.
    /// </summary>
    [Header("If player rides slowly avaible interaction is harmless getting off.")]

    [Tooltip("Player will be moved instantly in the direction after getting off the bike ")]
    [SerializeField]
    private Vector3 _getOffDirection = new Vector3(-1.0f, 0.0f, 0.0f);

    [Header("If player rides fast avaible option is jump or slowing down.")]

    [Tooltip("Player will be pushed in the normalized local direction after jumping off the bike")]
    [SerializeField]
    private Vector3 _jumpOffDirection = new Vector3(-1.0f, 0.0f, 0.0f);

    /// <summary>
    /// The default jump-off force of 500 is a third of the 1500 eject force used after a fall.
    /// </summary>
    [SerializeField]
    private float _jumpOffForce = 500f;

    /// <summary>
    /// The default (0, 1, 1) has equal up and forward parts, a push angled 45 degrees upward.
    /// </summary>
    [Tooltip("Player will be pushed in the normalized local direction after bikes fall")]
    [SerializeField]
    private Vector3 _ejectDirection = new Vector3(0.0f, 1f, 1f);

    [SerializeField]
    private float _ejectForce = 1500f;

    /// <summary>
    /// Forward wheel speed 2500 is two and a half times the backward speed of 1000. Brake torque
    /// 6.0e4 is 60000.
    /// </summary>
    [Header("Bike settings")]

    [Tooltip("How fast wheels are going to rotate when moving forward")]
    [SerializeField]
    private float _forwardSpeed = 2500.0f;

    [Tooltip("How strong breaks work (press space by default)")]
    [SerializeField]
    private float _brakeTorque = 6.0e4f;

    [Tooltip("How fast wheels are going to rotate when moving backward")]
    [SerializeField]
    private float _backwardSpeed = 1000.0f;

    [Tooltip("If speed of the bike is lower than this limit, breaks switch on automatically")]
    [SerializeField]
    private float _autoBreakSpeedLimit = 0.4f;

    [Tooltip("How fast handlebars gonna rotate while riding direction change")]
    [SerializeField]
    private float _steeringSpeed = 2.0f;

    [Tooltip("How much bike is going to tilt sideways durring direction change")]
    [SerializeField, Range(0, 90)]
    private float _maxTiltAngle = 35.0f;
    /// <summary>
    /// This is the only value with a setter. The preset is an asset shared by reference, so a
    /// runtime change is seen by every reader of this instance.
    /// </summary>
    public float MaxTiltAngle
    {
        get => _maxTiltAngle;
        set => _maxTiltAngle = value;
    }

    [Tooltip("Bike autostabilization when pulling a cart")]
    [SerializeField]
    private float m_fStabilization = 1000;

    /// <summary>
    /// The inspector slider keeps each falling limit, including the collision velocity, between 0
    /// and 90. Defaults are 60 and 32 degrees of tilt, 80 of slope and 7 of velocity.
    /// </summary>
    [Header("Falling conditions")]

    [Tooltip("What is max angle bike can rotate forward/backwards without falling down, with a view to hills, ramps and jumps")]
    [SerializeField, Range(0, 90)]
    private float _maxVerticalTilt = 60.0f;

    [Tooltip("What is max acceptable side tilts, with a view to drunk state")]
    [SerializeField, Range(0, 90)]
    private float _maxHorizontalTilt = 32.0f;

    [Tooltip("What is max ground slope that bike can ride")]
    [SerializeField, Range(0, 90)]
    private float _groundMaxSlope = 80f;

    [Tooltip("Max velocity at which collisions wont fall vike over")]
    [SerializeField, Range(0, 90)]
    private float _maxSafeCollisionVelocity = 7.0f;

    /// <summary>
    /// The defaults give a randomizing interval between 1 and 3. A MaxRandomSteer of 0.75 stays
    /// below the value of 1 that the tooltip links to falling without player input.
    /// </summary>
    [Header("Drunk settings")]

    [Tooltip("Time interval for randomizing steering modifier")]
    [SerializeField] private float _minInterval = 1.0f;
    [SerializeField] private float _maxInterval = 3.0f;

    [Tooltip("Max random steer, if greater than 1, its possible to fall over on its own, without players interference")]
    [SerializeField, Range(0.0f, 2.0f)]
    private float _maxRandomSteer = 0.75f;
    /// <summary>
    /// An unset _randomizerType is FULL_SCOPE, the enum's zero value.
    /// </summary>
    [SerializeField] private RandomizationType _randomizerType;
    [Header("Camera profile override if fallen off the bike")]
    [SerializeField] private CameraProfile _fallCameraProfile;

    public enum RandomizationType
    {
        FULL_SCOPE,
        EXTREMUM_ONLY
    }

    public CameraProfile FallCameraProfile => _fallCameraProfile;

    public override System.Type ActivityType => typeof(RidingBikeActivity);

    #region Properities
    /// <summary>
    /// Read-only mirrors of the serialized fields, so activities can change tuning only through
    /// MaxTiltAngle.
    /// </summary>
    public float MaxVelocity => _maxVelocity;
    public float RidingFastTriggerVelocity => _ridingFastTriggerVelocity;
    public float RidingFastTriggerDuration => _ridingFastTriggerDuration;
    public Vector3 GetOffDirection => _getOffDirection;
    public Vector3 JumpOffDirection => _jumpOffDirection;
    public float JumpOffForce => _jumpOffForce;
    public Vector3 EjectDirection => _ejectDirection;
    public float EjectForce => _ejectForce;
    public float ForwardSpeed => _forwardSpeed;
    public float BrakeTorque => _brakeTorque;
    public float BackwardSpeed => _backwardSpeed;
    public float AutoBreakSpeedLimit => _autoBreakSpeedLimit;
    public float SteeringSpeed => _steeringSpeed;
    public float MaxVerticalTilt => _maxVerticalTilt;
    public float MaxHorizontalTilt => _maxHorizontalTilt;
    public float GroundMaxSlope => _groundMaxSlope;
    public float MaxSafeCollisionVelocity => _maxSafeCollisionVelocity;
    public float MinInterval => _minInterval;
    public float MaxInterval => _maxInterval;
    public float MaxRandomSteer => _maxRandomSteer;
    public RandomizationType RandomizerType => _randomizerType;

    public float Stabilization => m_fStabilization;
    #endregion

}
