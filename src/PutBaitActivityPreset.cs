/*
 * Preset asset naming PutBaitTrapActivity as its activity type and nothing else.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Put Bait Preset", menuName = "Activity/Put Bait Trap")]
public class PutBaitActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(PutBaitTrapActivity);
}
