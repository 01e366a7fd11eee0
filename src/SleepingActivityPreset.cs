/*
 * Preset asset naming SleepingActivity as its activity type, nothing more.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sleeping Preset", menuName = "Activity/Sleeping")]
public class SleepingActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(SleepingActivity);
}
