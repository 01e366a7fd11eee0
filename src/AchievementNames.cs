/// <summary>
/// Holds the achievement identifiers as public static strings in upper snake case, one field per
/// achievement, grouped by blank lines into three blocks. Each value, not the field name, is the
/// identifier that gets compared. A field name and its value do not always match word for word.
/// </summary>
public static class AchievementNames
{
    /// <summary>
    /// Identifiers are matched as exact strings, both as keys of AchievementsManager's session
    /// dictionary and when handed to SteamUserStats. A change in case or spelling of a value
    /// therefore refers to a different achievement, while renaming a field changes only how code
    /// refers to it.
    /// </summary>
    public static string AlmostHouseBuilder = "ALMOST_HOUSE_BUILDER";
    public static string Croesus = "CROESUS";
    public static string MyPrecious = "MY_PRECIOUS";
    public static string ChurchRaider = "CHURCH_RAIDER";
    public static string Rodeo = "RODEO";
    public static string BearsBestFriend = "BEARS_BEST_FRIEND";
    public static string NoCountryForSoberMen = "NO_COUNTRY_FOR_SOBER_MEN";
    public static string FashionShow = "FASHION_SHOW";
    public static string ZalesieExplorer = "ZALESIE_EXPLORER";
    public static string ARealMan = "A_REAL_MAN";
    public static string Saint = "SAINT";
    public static string NotSoTough = "NOT_SO_TOUGH";
    public static string Joker = "JOKER";
    public static string BullWhisperer = "BULL_WHISPERER";
    public static string FeatherySea = "FEATHERY_SEA";
    public static string ApplesEverywhere = "APLLES_EVERYWHERE";
    public static string StickyHands = "STICKY_HANDS";
    public static string CantTouchThis = "CANT_TOUCH_THIS";
    public static string AlbinoFoxHunter = "ALBINO_FOX_HUNTER";
    public static string AlbinoDeerHunter = "ALBINO_DEER_HUNTER";
    public static string AlbinoBoarHunter = "ALBINO_BOAR_HUNTER";
    public static string ItWasThisBig = "IT_WAS_THIS_BIG";
    public static string ItsPerfect = "ITS_PERFECT";
    public static string GreatExpansion = "GREAT_EXPANSION";
    public static string BlackThursday = "BLACK_THURSDAY";
    public static string WhereThePastMeetsPresent = "WHERE_THE_PAST_MEETS_PRESENT";
    public static string ForTheOldGods = "FOR_THE_OLD_GODS";
    public static string ViveLaRevolution = "VIVE_LA_REVOLUTION";
    
    public static string ProjectManhattan = "PROJECT_MANHATTAN";
    public static string SkillfulHands = "SKILLFUL_HANDS";
    public static string ToKillMockingbird = "TO_KILL_MOCKINGBIRD";
    /// <summary>
    /// The field name spells Cofee but the value spells COFFEE. Callers use the field name, and the
    /// value is what gets matched.
    /// </summary>
    public static string AllINeedIsMoreCofee = "ALL_I_NEED_IS_MORE_COFFEE";
    public static string ErrandBoy = "ERRAND_BOY";
    public static string ISeeDeadPeople = "I_SEE_DEAD_PEOPLE";
    /// <summary>
    /// The value expands the contraction (I_HAVE) where the field name says Ive.
    /// </summary>
    public static string MidasIveNeverHeardOfHim = "MIDAS_I_HAVE_NEVER_HEARD_OF_HIM";
    public static string BunkerGeocaching = "BUNKER_GEOCACHING";
    public static string TheYoungManAndRiver = "THE_YOUNG_MAN_AND_RIVER";
    public static string ForgiveMeFatherForIHaveSinned = "FORGIVE_ME_FATHER_FOR_I_HAVE_SINNED";
    public static string EagleEye = "EAGLE_EYE";

    public static string NavalWarfare = "NAVAL_WARFARE";
    public static string FirstHarvest = "FIRST_HARVEST";
    public static string Handyman = "HANDYMAN";
    public static string NewLife = "NEW_LIFE";
    public static string AndThereWasLight = "AND_THERE_WAS_LIGHT";
    public static string FieldsSizeMatter = "FIELDS_SIZE_MATTER";
    public static string ThatsPowerSon = "THATS_POWER_SON";
    public static string HeyHay = "HEY_HAY";
    public static string MilkyWay = "MILKY_WAY";
    public static string KeepRollin = "KEEP_ROLLIN";
    public static string WitchHunt = "WITCH_HUNT";
}
