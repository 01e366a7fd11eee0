/// <summary>
/// Lists quest identifiers such as the second day's repair objective; _MAX comes after the last
/// entry, so its integer value equals the quest count, 21.
/// </summary>
public class Quests
{
    public enum ID
    {
        ReleaseAnimalsFromBarn,
        PutOutTheFire,
        RepairFireDamage,
        ReturnHome,
        DrinkWaterFromWell,
        EatFromStorage,
        LieDown,
        LeadHorseToPlow,
        ConnectHorseToPlow,
        PlowTheField,
        BuildOuthouse,
        ReachZalesie,
        SellTools,
        BuyAlcohol,
        CollectHay,
        PutHay,
        FindFork,
        PutGrassInComposter,
        CollectGunk,
        FindGun,
        KillBirds,
        _MAX,
    }
}
