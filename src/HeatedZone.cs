/*
 * Tracks a zone's temperature and, as game time advances, moves it toward a target: the stove's
 * temperature while the stove burns, otherwise the environment's. Start subscribes TimeHasChanged
 * to time updates and ForcedRefresh to date changes, which snap the value to the environment
 * temperature. Contains tests whether a point lies inside the zone's box.
 */
using UnityEngine;

public class HeatedZone : MonoBehaviour, ITimeHasChangedListener
{
    [Tooltip("Current zone temperature")]
    [SerializeField]
    private float m_fCurrentTemperature = 20f;

    [Tooltip("How fast the zone heats up (degrees per hour)")]
    [SerializeField]
    private float m_fTemperatureGainPerHour = 5f;

    [Tooltip("How fast the zone gets cold (degrees per hour)")]
    [SerializeField]
    private float m_fTemperatureLossPerHour = 2f;

    [Tooltip("Is there a stove to heat this zone up?")]
    [SerializeField]
    private Stove m_Stove;

    public float CurrentTemperature {  get { return m_fCurrentTemperature; } }

    void Start()
    {
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        EnviroManager.Instance.OnEnviroDateSet += ForcedRefresh;
    }

    public void TimeHasChanged(System.DateTime time)
    {
        // The step uses the game time elapsed since the last update, not frame time.
        var timeSpan = TimeController.Instance.DeltaTimeSpan;
        float timePassedInSec = (float)timeSpan.TotalSeconds;

        float targetTemperature = EnviroManager.Instance.CurrentTemperature;

        if (m_Stove != null && m_Stove.IsBurning())
        {
            targetTemperature = m_Stove.GetTemperature();
        }

        // Gaps of 0.1 degree or less leave the value unchanged.
        if (Mathf.Abs(m_fCurrentTemperature - targetTemperature) > 0.1f)
        {
            if (m_fCurrentTemperature < targetTemperature)
            {
                // Rates are per hour, so seconds are divided by 3600: 1800 s at 5 degrees per hour
                // adds 2.5 degrees.
                float change = (timePassedInSec * m_fTemperatureGainPerHour) / 3600f;
                m_fCurrentTemperature += change;

                // Clamping stops overshoot: at 19 with a target of 20, a 2.5 step would reach 21.5
                // but ends at 20.
                if (m_fCurrentTemperature > targetTemperature)
                {
                    m_fCurrentTemperature = targetTemperature;
                    return;
                }
            }
            else if (m_fCurrentTemperature > targetTemperature)
            {
                float change = (timePassedInSec * m_fTemperatureLossPerHour) / 3600f;
                m_fCurrentTemperature -= change;

                if (m_fCurrentTemperature < targetTemperature)
                {
                    m_fCurrentTemperature = targetTemperature;
                    return;
                }
            }
        }
    }
    
    private void ForcedRefresh()
    {
        // The stove is ignored here, so a heated zone drops to the outdoor value until later
        // updates climb back.
        m_fCurrentTemperature = EnviroManager.Instance.CurrentTemperature;
    }

    public bool Contains(Vector3 vPoint)
    {
        var bc = GetComponent<BoxCollider>();

        var myPos = transform.position;

        var sizeHalf = bc.size * 0.5f;

        // The box is axis-aligned, centered on the transform position and sized by the collider's
        // size, and edges count as inside: with size 4, a point 2 units out on x is contained.
        if (vPoint.x >= myPos.x - sizeHalf.x && vPoint.x <= myPos.x + sizeHalf.x &&
            vPoint.y >= myPos.y - sizeHalf.y && vPoint.y <= myPos.y + sizeHalf.y &&
            vPoint.z >= myPos.z - sizeHalf.z && vPoint.z <= myPos.z + sizeHalf.z)
        {
            return true;
        }

        return false;
    }
}
