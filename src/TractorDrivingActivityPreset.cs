/*
 * Preset asset naming TractorDrivingActivity as its activity type, with no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Driving tractor preset", menuName = "Activity/DrivingTractor")]
public class TractorDrivingActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(TractorDrivingActivity);
}
