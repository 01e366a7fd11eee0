/*
 * Preset asset naming SetTrapActivity as its activity type and nothing else.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Set Trap Preset", menuName = "Activity/Setting trap")]
public class SettingTrapActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(SetTrapActivity);
}
