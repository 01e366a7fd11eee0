/*
 * Tunable asset for a drunk mount-riding activity, covering mount physics, ride timing, fall and
 * dismount thresholds, a quick-time hold key and squeal timing. Each min/max pair feeds a Random*
 * property, which draws a fresh float on every read, and GetAggresiveness turns elapsed ride time
 * into a 0 to 1 ramp.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Animal drunk riding preset",menuName = "Activity/AnimalDrunkRiding")]
public class AnimalDrunkRidingActivityPreset : ActivityPreset
{

    [Header("Mount physics settings")]
    // Physics
    [Tooltip("How quickly the mount accelerates")]
    [SerializeField]
    public float m_fAcceleration = 5f;
    
    [Tooltip("Drag to limit velocity")]
    [SerializeField]
    public float m_fDrag = 1f;

    [Tooltip("How quickly the mount rotates towards target dir")]
    [SerializeField]
    public float m_fAgility = 1f;
    [Tooltip("Material to use for sliding")]
    [SerializeField]
    public PhysicMaterial m_SlidingMaterial;

    [Tooltip("Sideways friction to prevent sliding")]
    [SerializeField]
    public float m_fSidewaysFriction = 3f;
    [Tooltip("IK fake physics multiplier")]
    [SerializeField]
    public float m_fIKFakePhysicsMul = 1f;


    [Header("Ride settings")]
    // Ride settings
    [Tooltip("Time to max aggresiveness")]
    [SerializeField]
    public float m_fTimeToMaxAggro = 15f;

    [Tooltip("Min max time for dir switching")]
    [SerializeField]
    public float m_fMinSwitchDirTime = 0.5f;
    /// <summary>
    /// Upper bound paired with m_fMinSwitchDirTime in RandomSwitchDirTimer.
    /// </summary>
    [SerializeField]
    public float m_fMaxSwitchDirTime = 2.0f;
    [Tooltip("Min max time for jumping")]
    [SerializeField]
    public float m_fMinJumpTime = 1.0f;
    [SerializeField]
    public float m_fMaxJumpTime = 3.0f;

    [Tooltip("Max physical speed for max anim sped")]
    [SerializeField]
    public float m_fMaxSpeed = 5f;

    [Tooltip("Wanted to random direction ratio. 1.0 is wanted only, 0.0 is random only")]
    [SerializeField]
    public float m_fDirectionRatio = 0.6f;

    [Tooltip("How strongly mount reacts to player input")]
    [SerializeField]
    public float m_fInputResponsiveness = 1f;

    // Stopping and getting off:
    [Tooltip("Horizontal collision velocity (m/s) to trigger falling")]
    [SerializeField]
    public float m_fMinVelocityToFall = 6;

    /// <summary>
    /// Getting off is only allowed at or below this ride speed, so it sits well under
    /// m_fMinVelocityToFall.
    /// </summary>
    [Tooltip("Max ride velocity (m/s) to allow getting off")]
    [SerializeField]
    public float m_fMaxGettingOffVelocity = 2;

    // QTE settings
    [Tooltip("Key to hold on harder (QTE)")]
    [SerializeField]
    public KeyCode m_iHoldOnKey = KeyCode.Space;
    [Tooltip("Min max time for QTE event")]
    [SerializeField]
    public float m_fMinQTETime = 1f;
    [SerializeField]
    public float m_fMaxQTETime = 3f;
    /// <summary>
    /// Length of the window in which a hold-on prompt must be answered before it counts as failed.
    /// </summary>
    [Tooltip("QTE fail time window (s)")]
    [SerializeField]
    public float m_fQTEFailTimeWindow = 0.3f;


    [Header("Audio settings")]
    [Tooltip("Min max time for squeal!")]
    [SerializeField]
    public float m_fMinSquealTime = 2f;
    [SerializeField]
    public float m_fMaxSquealTime = 3f;

    /// <summary>
    /// Unity's float Random.Range includes both ends, so each read returns a new value from 0.5 to
    /// 2.0 with the defaults. Store it once per countdown rather than reading it repeatedly.
    /// </summary>
    public float RandomSwitchDirTimer
    {
        get
        {
            return Random.Range(m_fMinSwitchDirTime, m_fMaxSwitchDirTime);
        }
    }
    /// <summary>
    /// Each read returns a new value from m_fMinSquealTime to m_fMaxSquealTime.
    /// </summary>
    public float RandomSquealTime
    {
        get
        {
            return Random.Range(m_fMinSquealTime, m_fMaxSquealTime);
        }
    }
    public float RandomJumpTimer
    {
        get
        {
            return Random.Range(m_fMinJumpTime, m_fMaxJumpTime);
        }
    }
    /// <summary>
    /// Same draw pattern as the other timers, using the QTE min and max.
    /// </summary>
    public float RandomQTETimer
    {
        get
        {
            return Random.Range(m_fMinQTETime, m_fMaxQTETime);
        }
    }
    /// <summary>
    /// Linear ramp clamped to 0..1. With the default 15 s, 7.5 s of riding gives 0.5, 15 s or more
    /// gives 1, and a negative time gives 0.
    /// </summary>
    public float GetAggresiveness(float fTotalRideTime) { return Mathf.Clamp01(fTotalRideTime / m_fTimeToMaxAggro); }

    public override System.Type ActivityType
    {
        get
        {
           return typeof(AnimalDrunkRidingActivity);
        }
    }

}
