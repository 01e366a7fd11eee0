/*
 * Asset that links the log chopping activity to its component type and adds no settings of its
 * own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Chop Log To Useful", menuName = "Activity/ChopLogToUseful")]
public class ChopLogToUsefulActivityPreset : ActivityPreset
{
    public override System.Type ActivityType
    {
        get
        {
            return typeof(ChopLogToUsefulActivity);
        }
    }
}
