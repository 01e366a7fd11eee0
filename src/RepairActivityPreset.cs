/*
 * Preset asset naming RepairActivity as its activity type, nothing more.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Repair preset", menuName = "Activity/RepairPreset")]
public class RepairActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(RepairActivity);
}
