/*
 * Preset asset naming RidingFPPActivity as its activity type and nothing else.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FPP ride preset", menuName = "Activity/FPPRidePreset")]
public class FPPRideActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(RidingFPPActivity);
}
