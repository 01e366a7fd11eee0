/*
 * Preset asset for MilkingGoatActivity holding a bucket object and a UI object.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Milking Goat Activity Preset", menuName = "Activity/MilkingGoatActivityPreset")]
public class MilkingGoatActivityPreset : ActivityPreset
{
    public GameObject Bucket;
    public GameObject UI;
    public override System.Type ActivityType => typeof(MilkingGoatActivity);
}
