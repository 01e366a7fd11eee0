using UnityEngine;
using System;

public class MaturingItem : Item, ITimeHasChangedListener
{
    //====================================================================================
    public enum Mode
    {
        Maturing,
        Heated,

        _MAX
    };
    //====================================================================================

    [SerializeField]
    private int m_iHoursToMature = 3;
    
    [SerializeField]
    private Mode m_iMode = Mode.Maturing;

    [SerializeField]
    private ItemData m_Result;

    [SerializeField]
    private Transform m_tContents;

    //====================================================================================
    public float Progress {get; set;}

    [Header("Those items will appear in EQ after consumption or use")]
    [SerializeField]
    private Ingredient[] m_ConsumptionProducts;
    //====================================================================================
    int m_iHoursSpent = 0;
    float m_fTimeSpend = 0f;
    bool m_bConnectedToTM = false;
    //====================================================================================

    protected override void Start()
    {
        base.Start();

        TryToConnectToTM();
        RefreshProgress();
    }
    //------------------------------------------------------------------------------------
    protected override void InitializeStored()
    {
        base.InitializeStored();

        TryToConnectToTM();
        RefreshProgress();
    }
    //------------------------------------------------------------------------------------
    public override void OnDestroy()
    {
        base.OnDestroy();

        if(m_bConnectedToTM)
            TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }
    //------------------------------------------------------------------------------------
    void TryToConnectToTM()
    {
        if(!m_bConnectedToTM)
        {
            m_bConnectedToTM = true;

            TimeController.Instance.SubscribeTimeHasChangedListener(this);
        }
    }
    //------------------------------------------------------------------------------------
    void RefreshProgress()
    {
        // Maturing counts whole hours; Heated uses whole hours plus the seconds into the current
        // hour, so with 3 hours and 1800 s spent it reads 1800/10800, about 0.17.
        if(m_iMode == Mode.Maturing)
            Progress = m_iHoursSpent / (float)m_iHoursToMature;
        else
            Progress = (m_iHoursSpent * 3600f + m_fTimeSpend) / ( m_iHoursToMature * 3600f);

        // Clamp before inverting so the Heated bar stays within 0..1.
        if(Progress < 0f)
            Progress = 0f;
        else if(Progress > 1f)
            Progress = 1f;

        if(m_iMode == Mode.Heated)
        {
            // When heating up we want progress bar smaller and smaller, not bigger
            Progress = 1f - Progress;
        }

        // Rounds up, so any progress above zero shows at least 1%.
        StatsForUI = " (" + Mathf.CeilToInt( Progress * 100f ) + "%)";

        // We want to simulate growth like in 2d game, with transperancy.. but it can't be - so we will do with with models

        if(m_tContents)
            m_tContents.localScale = new Vector3( 1f, Mathf.Clamp(Progress, 0.2f, 1f), 1f );
    }
    //------------------------------------------------------------------------------------
    public void TimeHasChanged( DateTime date )
    {
        TimeSpan deltaDuration = TimeController.Instance.DeltaTimeSpan;

        // Game time advances in deltas; only the part within the current hour is kept here.
        m_fTimeSpend += (float)deltaDuration.TotalSeconds;

        // A delta larger than an hour counts every whole hour it holds, and the remaining
        // seconds are kept.
        if(m_fTimeSpend >= 3600)
        {
            int iHours = (int)(m_fTimeSpend / 3600f);
            m_fTimeSpend -= iHours * 3600f;
            m_iHoursSpent += iHours;

            // Caps the count so the Maturing progress never goes past 1.
            if(m_iHoursSpent > m_iHoursToMature)
                m_iHoursSpent = m_iHoursToMature;

            RefreshProgress();

            // With m_iHoursToMature at 0 or less this fires on the first full hour.
            if(m_iHoursSpent >= m_iHoursToMature)
            {
                m_iHoursSpent = m_iHoursToMature;
                OnMatured();
            }
        }
        else 
        {
            // Heated progress moves every tick, while Maturing only changes on whole hours.
            if(m_iMode == Mode.Heated) // This mode needs progress bar
                RefreshProgress();
        }
        
    }
    //------------------------------------------------------------------------------------
    void OnMatured()
    {
        // We spawn the result
        var parent = transform.parent; // Save the parent in case if item is in backpack
        Item newItem = Instantiate( m_Result.ItemPrefab );
        newItem.transform.position = transform.position;
        newItem.transform.rotation = transform.rotation;
        // The new item copies this item's state before it goes into a container.
        newItem.Initialize( CurrentItemState ); // We want the result item to be in the same state as this item was
        newItem.transform.parent = parent;

        // Put the result to our old container
        ItemContainer container = null;

        Inventory inv = GetComponentInParent<Inventory>();

        Item iParentItem = parent != null ? parent.GetComponentInParent<Item>() : null;

        ItemStack stack = GetComponentInParent<ItemStack>();

        // The checks run in order, so an inventory above wins over a parent item, which wins over
        // a stack.
        if( inv != null ) // Put to our backpack
            container = inv.Backpack.ItemContainer;
        else if(iParentItem != null) // Put to another item
            container = iParentItem.ItemContainer;
        else if(stack != null) // Put to a stack
            container = stack.ItemContainer;

        if(container != null)
        {
            // Swap the item in the container before this object is destroyed so no empty entry is
            // left behind.
            container.RemoveItem( this, 1, false );
            container.AddItem( newItem );
        }


        Destroy( gameObject );
    }
    //------------------------------------------------------------------------------------

    public void OnEmptied() // Can be collled via Updater. No mather what was the mode
    {
        // We will give some leftovers to the player
        foreach(Ingredient ing in m_ConsumptionProducts)
        {
            Player.Instance.Inventory.AddItemsToInventory( ing );

            // Notification to the player of collecting
            InfoAmountItemsInventory.Instance.RefreshNumberOfItems (ing._itemData.Icon, (int)ing._fAmount, true);
        }
    }
    //------------------------------------------------------------------------------------
    
    // Saving and loading
    public override string GiveAdditionalInfoSave()
    {
        // Only whole hours are saved; seconds into the current hour restart at zero after a load.
        return m_iHoursSpent + "";
    }

    public override string[] ReadAdditionaInfoFromSave( string info )
    {
        // Progress is rebuilt from the loaded hours straight away.
        m_iHoursSpent = Utils.GetInt( info );

        RefreshProgress();

        return null;
    }

    //------------------------------------------------------------------------------------

}
