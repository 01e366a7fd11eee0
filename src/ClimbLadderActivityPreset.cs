/*
 * Asset that links the ladder climbing activity to its component type and carries a progress bar
 * prefab reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Climb Ladder Preset", menuName = "Activity/ClimbLadderPreset")]
public class ClimbLadderActivityPreset : ActivityPreset
{
    public GameObject ProgressBarPrefab;

    public override System.Type ActivityType
    {
        get
        {
            return typeof(ClimbLadderActivity);
        }
    }
}
