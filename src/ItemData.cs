/*
 * Describes one kind of item as an editor-authored asset: inspector fields for physical,
 * consumable, equip, wear, container, medical, display and gating settings, exposed through
 * read-only properties except DefaultInteracion and ConsumableType. Text lookups use the asset
 * name with "_Heated" removed, so a heated variant shares its base item's localized name and
 * description. Wear compares a use count against thresholds where a non-positive break threshold
 * disables breaking. Availability checks query the DLC and quest singletons at call time.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemData", menuName = "ItemsDatas/Default")]
public class ItemData : ScriptableObject
{
    [Header("Basic")]
    [SerializeField]
    private ItemType _itemType = ItemType.Other;
    public ItemType ItemType => _itemType;

    public string Name => name;
    /// <summary>
    /// For an asset named X_Heated the lookup key is X.
    /// </summary>
    public string NameLocalized { get { return LocalizedTexts.Get(name.Replace("_Heated", "")); } }
    [SerializeField]
    private Sprite _icon;
    [SerializeField]
    private float _mass = 1;
    [SerializeField]
    private float _size = 1;
    [SerializeField]
    private bool _mustBeCarried = false;
    [SerializeField]
    private DefaultInteracion _defaultInteracion = DefaultInteracion.Pick;
    [SerializeField]
    private int _price;
    [Tooltip("Block buying this stuff FROM player by shops?")]
    [SerializeField]
    private bool _blockBuying = false;
    [Tooltip("Block selling this stuff TO player by shops?")]
    [SerializeField]
    private bool _blockSelling = false;
    [Tooltip("If true it can't be destroyed or dropped")]
    [SerializeField]
    private bool _questRelated = false;

    [field: Header("An object spawned in world space")]
    [field: SerializeField]
    private Item _itemPrefab;
    [field: SerializeField]
    private ItemStack _itemStackPrefab;

    [field: Header("Consumable")]
    [field: SerializeField]
    private bool _isForAnimals;
    [field: SerializeField]
    private bool _isConsumable;
    [field: SerializeField]
    private bool _isImmuneToSeasonWipe;
    [field: SerializeField]
    private bool _spawnRotOnWipe = true;
    [field: SerializeField]
    private bool _isRaw;
    [field: SerializeField]
    private ConsumableType _consumableType;
    [field: SerializeField]
    private NutritionalValues _nutritionValues;

    [field: Header("Equipable")]
    [field: SerializeField]
    private bool _isEquipable = true;
    [field: SerializeField]
    private float _useCooldown = 1f;
    [field: SerializeField]
    private bool _allowAiming;
    [field: SerializeField]
    private Vector3 _equippedPositionOffset = new Vector3(0.3f, 0, 0.5f);
    [field: SerializeField]
    private Vector3 _equippedEulerOffset = new Vector3(0, 0, 0);

    [field: Header("Repair")]
    [SerializeField]
    private int m_iUsesBeforeBreak = -1;
    [SerializeField]
    private int m_iUsesBeforeWorn = -1;
    [SerializeField]
    private string m_sDiscardTextID = "";
    [SerializeField]
    private string m_sAlmostGoneTextID = "";
    [SerializeField]
    private bool m_bDiscardAfterBreak;
    [SerializeField]
    private Ingredient[] m_RepairReqsBroken;
    [SerializeField]
    private Ingredient[] m_RepairReqsWorn;
    [SerializeField]
    private AudioClip m_acBreakSound;


    [field: Header("Container")]
    [field: SerializeField]
    private bool _isContainter;
    [field: SerializeField]
    private bool _isStackable = true;
    [field: SerializeField]
    private bool _isTakeOnly = true;
    [field: SerializeField]
    private ContainterStats _containerStats;

    [field: Header("Medical")]
    [field: SerializeField]
    private float _heating;
    [field: SerializeField]
    private float _antibacterial;

    [field: Header("Other")]
    [field: SerializeField]
    private float _burnValue;
    [field: SerializeField]
    private float _morale;

    [field: Header("Hat")]
    [field: SerializeField]
    private bool _isHat;
    [field: SerializeField]
    private Vector3 _rotOffsetHat = Vector3.zero;
    [field: SerializeField]
    private Vector3 _posOffsetHat = Vector3.zero;

    [field: Header("Hang")]
    [field: SerializeField]
    private bool _hangable;
    [field: SerializeField]
    private Vector3 _hangRotation;

    [field: SerializeField]
    private bool _allowRotation = true;

    [field: Header("Examinable")]
    [field: SerializeField]
    private bool _canBeExamined = false;

    [field: Header("Pickup restrictions")]
    [SerializeField]
    private string m_sFailToPickupReasonTextID = "";

    public bool HasPickupRestrictions => m_sFailToPickupReasonTextID != "";
    public string FailToPickupReasonTextID => m_sFailToPickupReasonTextID;

    [Header("Bar serving")]
    [SerializeField]
    private bool m_bCanBeServedAtBars;
    [SerializeField]
    private GameObject m_BarTrayPrefab;
    [SerializeField]
    private ItemData m_HeatedVersion;

    [Header("Quest wall")]
    [SerializeField]
    private string[] m_sQuestNamesToCompleteFirst;

    [Header("DLC")]
    [SerializeField]
    private DLCManager.DLCID m_iRequiredDLC;

    public string GetDescription()
    {
        return LocalizedTexts.Get(name.Replace("_Heated", "")+"_desc");
    }

    #region EXPOSING FUNCTIONS
    public Sprite Icon => _icon;
    public float Mass => _mass;
    public float Size => _size;
    public bool MustBeCarried => _mustBeCarried;
    public DefaultInteracion DefaultInteracion { get => _defaultInteracion; set => _defaultInteracion = value; }
    public int Price => _price;
    public bool BlockBuying => _blockBuying;
    public bool BlockSelling => _blockSelling;
    public bool QuestRelated => _questRelated;
    public Item ItemPrefab => _itemPrefab;
    public ItemStack ItemStackPrefab => _itemStackPrefab;
    public bool IsForAnimals => _isForAnimals;
    public bool IsConsumable => _isConsumable;
    public bool IsImmuneToSeasonWipe => _isImmuneToSeasonWipe;
    public bool SpawnRotOnWipe => _spawnRotOnWipe;
    public bool IsRaw => _isRaw;
    public ConsumableType ConsumableType { get => _consumableType; set => _consumableType = value; }
    public NutritionalValues NutritionValues => _nutritionValues;


    public bool IsEquipable => _isEquipable;
    public float UseCooldown => _useCooldown;
    public bool AllowAiming => _allowAiming;
    public Vector3 EquippedPositionOffset => _equippedPositionOffset;
    public Vector3 EquippedEulerOffset => _equippedEulerOffset;



    /// <summary>
    /// With 10 uses before break, a use count of 10 or more counts as broken. The worn check is
    /// gated by the break threshold, not by its own.
    /// </summary>
    public bool IsBrokenNow(int iUseCount) { if (!CanBeBroken) return false; return iUseCount >= m_iUsesBeforeBreak; }
    public bool IsWornNow(int iUseCount) { if (!CanBeBroken) return false; return iUseCount >= m_iUsesBeforeWorn; }
    /// <summary>
    /// Plain ratio of uses to the break threshold: 5 of 10 gives 0.5.
    /// </summary>
    public float UsageNormalized(int iUseCount) { return (float)iUseCount / (float)m_iUsesBeforeBreak; }
    public bool DiscardAfterBreak => m_bDiscardAfterBreak;
    public bool CanBeBroken => m_iUsesBeforeBreak > 0;
    public int UsesBeforeBreak => m_iUsesBeforeBreak;
    /// <summary>
    /// Needs a positive break threshold and at least one ingredient in the broken-repair list.
    /// </summary>
    public bool CanBeRepaired => CanBeBroken && m_RepairReqsBroken.Length > 0;
    public string DiscardTextID => m_sDiscardTextID;
    public string AlmostGoneTextID => m_sAlmostGoneTextID;
    public Ingredient[] RepairReqsBroken => m_RepairReqsBroken;
    public Ingredient[] RepairReqsWorn => m_RepairReqsWorn;
    public AudioClip BreakSound => m_acBreakSound;



    public bool IsContainer => _isContainter;
    public bool IsStackable => _isStackable;
    public bool IsTakeOnly => _isTakeOnly;
    public ContainterStats ContainerStats => _containerStats;
    public float Heating => _heating;
    public float Antibacterial => _antibacterial;
    public float BurnValue => _burnValue;
    public float Morale => _morale;


    public bool IsHat => _isHat;
    public Vector3 GetRotOffsetHat => _rotOffsetHat;
    public Vector3 GetPosOffsetHat => _posOffsetHat;
    public bool Hangable => _hangable;
    public Vector3 HangRotation => _hangRotation;

    public bool AllowRotation => _allowRotation;

    public bool CanBeExamined => _canBeExamined;

    public bool CanBeServedAtBars => m_bCanBeServedAtBars;
    public GameObject BarTrayPrefab => m_BarTrayPrefab;
    public ItemData HeatedVersion => m_HeatedVersion;

    #endregion
    /// <summary>
    /// Items with no required DLC are never locked; otherwise locked while the DLC manager reports
    /// that DLC unavailable.
    /// </summary>
    public bool IsDLCLocked()
    {
        if (m_iRequiredDLC == DLCManager.DLCID.None)
            return false;
        return !DLCManager.Instance.IsDLCAvailable(m_iRequiredDLC);
    }

    /// <summary>
    /// True when any listed quest exists and is not completed; names that resolve to no quest are
    /// skipped, and an unset list never walls the item.
    /// </summary>
    public bool IsQuestWalled()
    {
        if(m_sQuestNamesToCompleteFirst!=null)
        {
            foreach(string sName in m_sQuestNamesToCompleteFirst)
            {
                var quest = QuestManager.Instance.GetQuestByName(sName);
                if (quest && !quest.IsCompleted())
                    return true;
            }
        }
        return false;
    }
}


/// <summary>
/// Per-item consumption values set in the inspector and read through the properties below.
/// </summary>
[System.Serializable]
public struct NutritionalValues
{
    [SerializeField]
    private float _energy;
    [SerializeField]
    private float _hydration;
    [SerializeField]
    private float _rest;
    [SerializeField]
    private float _alkohol;

    public float Energy => _energy;
    public float Hydration => _hydration;
    public float Rest => _rest;
    public float Alkohol => _alkohol;
}


[System.Serializable]
public struct ClothStats
{
    [SerializeField]
    private float _warm;
    [SerializeField]
    private float _visibility;

    public float Warm => _warm;
    public float Visibility => _visibility;
}

/// <summary>
/// Size and largest accepted item size for a container; the constructor allows building these
/// values in code.
/// </summary>
[System.Serializable]
public struct ContainterStats
{
    public ContainterStats(float size, int maxAcceptableSize)
    {
        _size = size;
        _maxAcceptableSize = maxAcceptableSize;
    }

    [SerializeField]
    private float _size;
    [SerializeField]
    private int _maxAcceptableSize;

    public float Size => _size;
    public int MaxAcceptableSize => _maxAcceptableSize;
}
