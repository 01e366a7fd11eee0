/*
 * Preset asset naming UnlockActivity as its activity type and nothing else.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Unlock Door preset", menuName = "Activity/Unlock Door")]
public class UnlockDoorActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(UnlockActivity);
}
