/*
 * Preset asset for MilkingCowActivity holding a bucket object and a UI object.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Milking Cow Activity Preset", menuName = "Activity/MilkingCowActivityPreset")]
public class MilkingCowActivityPreset : ActivityPreset
{
    public GameObject Bucket;
    public GameObject UI;
    public override System.Type ActivityType => typeof(MilkingCowActivity);
}
