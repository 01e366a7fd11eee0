/*
 * Preset asset naming FillBucketWithWaterActivity as its activity type, with no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Fill Bucket Well", menuName = "Activity/Fill Bucket Well")]
public class FillBucketWithWaterActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(FillBucketWithWaterActivity);
}
