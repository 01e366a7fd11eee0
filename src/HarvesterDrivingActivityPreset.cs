/*
 * Preset asset naming HarvesterDrivingActivity as its activity type, with no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Driving harvester preset", menuName = "Activity/DrivingHarvester")]
public class HarvesterDrivingActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(HarvesterDrivingActivity);
}
