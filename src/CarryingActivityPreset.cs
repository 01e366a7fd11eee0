/*
 * Asset for the carrying activity that holds the throw-force multiplier range. Per its headers,
 * the force equals the thrown object's mass times a value from this range, and both defaults are
 * 20, so the range starts as a single value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Carrying activity", menuName = "Activity/CarryingActivity")]
public class CarryingActivityPreset : ActivityPreset
{
    public override System.Type ActivityType
    {
        get
        {
            return typeof(CarryingActivity);
        }
    }
    [Header("Thrown objects mass * this = force (min)")]
    [SerializeField]
    private float m_fThrowForceMulMin = 20;
    [Header("Thrown objects mass * this = force (max)")]
    [SerializeField]
    private float m_fThrowForceMulMax = 20;

    public float ThrowForceMulMin
    {
        get
        {
            return m_fThrowForceMulMin;
        }
    }
    public float ThrowForceMulMax
    {
        get
        {
            return m_fThrowForceMulMax;
        }
    }
}
