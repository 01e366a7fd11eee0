/*
 * Wood object that gives items when struck with a matching tool or processed by a sawmill service.
 * It holds two stocks, a saw ingredient and an axe ingredient, each with an item and a remaining
 * amount. A successful strike adds one matching item to the inventory, lowers both amounts by one,
 * and removes the object once the struck tool's amount reaches zero. Base item set-up and a
 * one-time scale run on the first enable, and the object is excluded from saving. Its sell value
 * covers both remaining stocks.
 */
using UnityEngine;

public class WoodworkItem : Item
{
    [Tooltip("The trees are bit too big. We need to scale them down to be usable.")]
    [SerializeField]
    private float m_fScaleOnEnable = 1f;
    [SerializeField]
    private AudioClip m_DepletionSFX;
    [Tooltip("Everytime a saw is used on this object user's EQ will receive this.")]
    [SerializeField]
    private Ingredient m_HandsawEffect;
    /// <summary>
    /// Tools whose strike gives the saw ingredient; this list is checked before the axe list.
    /// </summary>
    [SerializeField]
    private ItemData[] m_HandsawTools;
    [Tooltip("Everytime an axe is used on this object user's EQ will receive this.")]
    [SerializeField]
    private Ingredient m_AxeEffect;
    [SerializeField]
    private ItemData[] m_AxeTools;
    
    public TreeCutDown TreeCutDown { get; set; }
    public int IDWoodWorkItem { get; set; }

    public float AxeEffectAmount { get { return m_AxeEffect._fAmount; } }
    public float HandSawEffectAmount { get { return m_HandsawEffect._fAmount; } }
    public ItemData HandSawEffectItemData { get { return m_HandsawEffect._itemData; } }

    public override bool IgnoreSave { get; set; } = true;

    private bool m_bScaledOnEnable = false;

    protected override void Awake()
    {
    }

    /// <summary>
    /// An empty override, so the base Start does not run for this item.
    /// </summary>
    protected override void Start()
    {

    }

    /// <summary>
    /// Scaling and base Awake run only on the first enable, so later enables keep the scale as it is.
    /// </summary>
    private void OnEnable()
    {
        // Player pickupeble travels through disables, if we're using enable we may end up with scale^2
        if (m_bScaledOnEnable)
        {
            return;
        }
        m_bScaledOnEnable = true;
        base.Awake();
        // Multiplies the current scale; for example, a factor of 0.5 on a scale of 2 gives 1.
        transform.localScale *= m_fScaleOnEnable;
    }

    public void OnSawmillService(SawmillShop.Services service)
    {
        Ingredient ingredient = null;
        
        if(service == SawmillShop.Services.CutToPlanks)
        {
            ingredient = m_HandsawEffect;
        }
        else if(service == SawmillShop.Services.CutToLogs)
        {
            ingredient = m_AxeEffect;
        }

        // Pays out the whole remaining amount of the chosen stock at once, truncated so that 3.7
        // gives 3; the stock itself is not reduced.
        Player.Instance.Inventory.AddItemsToInventory(ingredient._itemData, (int)ingredient._fAmount);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, (int)ingredient._fAmount, true);
    }

    public void OnStruckWithItem(Item item)
    {
        Ingredient ingredient = GetIngredientByEquippedItem(item.ItemData);

        if (ingredient != null)
        {
            // Space for one item is checked first, and when the backpack is full nothing is taken
            // or changed.
            if(Player.Instance.Inventory.Backpack.ItemContainer.IsEnoughSpaceForItems(ingredient._itemData, 1))
            {
                m_AxeEffect._fAmount -= 1;
                m_HandsawEffect._fAmount -= 1;

                Player.Instance.Inventory.AddItemsToInventory(ingredient._itemData, 1);
                QuestManager.Instance.OnQuestEvent(Quest.Event.PlayerProducedItem, ingredient._itemData.name);
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ingredient._itemData.Icon, 1, true);
                // Depletion is judged on the struck tool's stock only; for example, with axe 3 and
                // saw 2, two saw strokes bring saw to 0 and destroy the object.
                if (ingredient._fAmount <= 0)
                {
                    OnDepleted();
                }
            }
            else
            {
                SpeakAbility.SpeakNoMoreSpace();
            }
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Woodworks_NoTool");
        }
    }

    private Ingredient GetIngredientByEquippedItem(ItemData data)
    {
        // A tool named Chainsaw always counts as an axe; other tools are searched in the handsaw
        // list, then the axe list, and a tool in neither gives null.
        if (data.name == "Chainsaw")
        {
            return m_AxeEffect;
        }

        foreach (ItemData idata in m_HandsawTools)
        {
            if (idata == data)
            {
                return m_HandsawEffect;
            }
        }

        foreach (ItemData idata in m_AxeTools)
        {
            if (idata == data)
            {
                return m_AxeEffect;
            }
        }

        return null;
    }

    private void OnDepleted()
    {
        // Plays the depletion sound through the player's audio source, which is not destroyed with
        // this object.
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_DepletionSFX);
        // Tells a slot holder above this object, if there is one, that the object is gone before
        // destroying it.
        ISlotSnapper snapper = this.GetComponentInParent<ISlotSnapper>();
        if (snapper != null)
        {
            snapper.OnObjectRemoved(this.gameObject);
        }
        Destroy(this.gameObject);
    }

    public void SetEffects(float axeAmount, float handSawAmount)
    {
        m_HandsawEffect._fAmount = handSawAmount;
        m_AxeEffect._fAmount = axeAmount;
    }

    public int GetSellValue(float fSellFactor)
    {
        int result = 0;

        // Each stock is priced and floored separately; for example, price 10, amount 3 and factor
        // 0.5 give 15 from that stock.
        result += Mathf.FloorToInt((m_AxeEffect._itemData.Price * m_AxeEffect._fAmount) * fSellFactor);
        result += Mathf.FloorToInt((m_HandsawEffect._itemData.Price * m_HandsawEffect._fAmount) * fSellFactor);

        return result;
    }
}
