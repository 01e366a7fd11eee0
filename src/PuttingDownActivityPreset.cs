/*
 * Preset asset for PuttingDownActivity exposing read-only minimum and maximum throw force
 * multipliers. Both default to 20, so unless the asset is edited the range is a single value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Putting down activity", menuName = "Activity/PuttingDown Preset")]
public class PuttingDownActivityPreset : ActivityPreset
{
    [Header("Thrown objects mass * this = force (min)")]
    [SerializeField] private float m_fThrowForceMulMin = 20f;
    [Header("Thrown objects mass * this = force (max)")]
    [SerializeField] private float m_fThrowForceMulMax = 20f;

    public override System.Type ActivityType => typeof(PuttingDownActivity);
    public float ThrowForceMulMin => m_fThrowForceMulMin;
    public float ThrowForceMulMax => m_fThrowForceMulMax;
}
