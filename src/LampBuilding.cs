/// <summary>
/// A lamp building whose save string is its child electricity switch's state, restored after the
/// base load.
/// </summary>
public class LampBuilding : Building
{
    public override string GiveAdditionalInfoForSave()
    {
        return GetComponentInChildren<ElectricitySwitch>().GiveAdditionalInfoSave();
    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        base.LoadAdditionalInfoFromSave(info);
        GetComponentInChildren<ElectricitySwitch>().ReadAdditionaInfoFromSave(info);
    }
}
