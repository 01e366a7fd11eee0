/*
 * Preset asset naming FillBucketWithManureActivity as its activity type, with no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Fill Bucket Shit", menuName = "Activity/Fill Bucket Shit")]
public class FillBucketWithShitActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(FillBucketWithManureActivity);
}
