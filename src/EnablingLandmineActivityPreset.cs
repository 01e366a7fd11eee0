/// <summary>
/// Preset asset naming EnablingMineActivity as its activity type, with no further settings.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "Enabling LandMine Preset", menuName = "Activity/EnablingLandMinePreset")]
public class EnablingLandmineActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(EnablingMineActivity);
}
