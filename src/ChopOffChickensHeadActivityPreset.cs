/*
 * Asset that links the chicken head chopping activity to its component type and adds no settings
 * of its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ChopOffHead Preset", menuName = "Activity/ChoppingOffChickenPreset")]
public class ChopOffChickensHeadActivityPreset : ActivityPreset
{
    public override System.Type ActivityType
    {
        get
        {
            return typeof(ChopOffChickenHeadActivity);
        }
    }
}
