/*
 * Preset asset naming HarvestActivity as its activity type and nothing else.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Picking Bush Preset", menuName = "Activity/PickingBushPreset")]
public class HarvestingActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(HarvestActivity);
}
