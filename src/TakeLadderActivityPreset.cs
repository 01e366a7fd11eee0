/*
 * Preset asset naming TakeLadderActivity as its activity type, with no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Taking Ladder Activity Preset", menuName = "Activity/Taking Ladder Activity")]
public class TakeLadderActivityPreset : ActivityPreset
{
    public override  System.Type ActivityType => typeof(TakeLadderActivity);
}
