/*
 * Preset asset naming OpeningItemContainerActivity as its activity type, with no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Opening Container", menuName = "Activity/Opening Container")]
public class OpeningItemContainerActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(OpeningItemContainerActivity);
}
