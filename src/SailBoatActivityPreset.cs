/*
 * Preset asset naming SailBoatActivity as its activity type, nothing more.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sail boat preset", menuName = "Activity/SailBoat")]
public class SailBoatActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(SailBoatActivity);
}
