/*
 * Preset asset naming DisablingMineActivity as its activity type, with no settings of its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Disabling Landmine Preset", menuName = "Activity/Disabling Landmine")]
public class DisablingLandMineActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(DisablingMineActivity);
}
