/*
 * Window for an AlcoholMaturingJug: it shows starter and bottle counts, icons and status, and
 * accepts starter items dropped on its slot. Init must supply the jug before the window opens,
 * because Refresh reads it every frame from Update. Dropped items reach OnItemAdded, which checks
 * them against the jug's rules, moves them into it and gives the player one empty jar back per
 * whole unit. The take button calls OnTakeMoonshine to move finished bottles to the player. Open
 * and Close subscribe and unsubscribe the gamepad cancel handler and switch controller navigation
 * on and off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIAlcoholMaturing : GUIWindow, IItemReceiver, IControllerNavigationWindow
{
    [SerializeField] private TextMeshProUGUI m_ProductionStatus;
    [SerializeField] private GUIItemSlot m_StarterSlot;
    [SerializeField] private Image m_StarterIcon;
    [SerializeField] private TextMeshProUGUI m_StarterCount;
    [SerializeField] private Image m_ProductIcon;
    [SerializeField] private TextMeshProUGUI m_BottleCount;
    [SerializeField] private GameObject m_TakeButton;
    [SerializeField] private TextMeshProUGUI m_StarterCategoryName;
    [SerializeField] private TextMeshProUGUI m_ProductCategoryName;

    private AlcoholMaturingJug m_Jug;

    /// <summary>
    /// Refreshing every frame keeps counts and status in step with the jug as it matures while the
    /// window is open.
    /// </summary>
    private void Update()
    {
        Refresh();

        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
        {
            Close();
        }
    }

    public void Init(AlcoholMaturingJug jug)
    {
        m_Jug = jug;
        // Points the starter slot's receiver at this window's object.
        m_StarterSlot.Receiver = gameObject;
    }
    
    public override void Open()
    {
        base.Open();
        GUIManager.Instance.Inventory.HideSleepButton();
        // Set current navigation to this controller navigation
        nl.OnActivated();

        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;

        // Set inventory window's navigation target
        GUIManager.Instance.Inventory.NavTarget = nl;
    }

    public override void Close()
    {
        base.Close();

        // The jug is told about the close, and the cancel handler is removed only if
        // ControllerSupport still exists.
        if (m_Jug != null)
        {
            m_Jug.OnUIClosed();
        }

        if (nl)
        {
            nl.OnDeactivated();
        }

        if(ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public override void Refresh()
    {
        base.Refresh();


        m_BottleCount.text = m_Jug.GetBottleCount().ToString();
        m_StarterCount.text = m_Jug.GetStarterCount().ToString();
        m_ProductionStatus.text = m_Jug.GetProductionStatus();

        // Bottles can be taken only once maturing is complete and at least one bottle exists.
        m_TakeButton.SetActive(m_Jug.IsFullyMatured() && m_Jug.GetBottleCount() > 0);

        bool hasStarter = m_Jug.HasStarter();

        if (hasStarter)
        {
            m_StarterIcon.enabled = m_StarterCount.enabled = true;
            m_StarterIcon.sprite = m_Jug.GetCurrentStarterIcon();
        }
        else
        {
            m_StarterIcon.enabled = m_StarterCount.enabled = false;
        }

        // The product icon appears as soon as there is a starter, even before any bottles exist.
        m_ProductIcon.enabled = m_Jug.GetBottleCount() > 0 || hasStarter;
        m_ProductIcon.sprite = m_Jug.GetProductIcon();
        
        m_BottleCount.enabled = m_Jug.GetBottleCount() > 0; 
        
        m_ProductCategoryName.text = LocalizedTexts.Get(m_Jug.GetProductCategory());
        m_StarterCategoryName.text = LocalizedTexts.Get(m_Jug.GetStarterCategory());

    }

    /// <summary>
    /// The checks run in order. First, matured bottles must be taken before any new starter goes
    /// in. Next, an empty jug takes any suitable starter, up to MaxStarterAmount. Finally, a jug
    /// that already has a starter accepts only more of the same item, up to the space left.
    /// Returning false leaves the item in its source.
    /// </summary>
    public bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slotDroppedOn)
    {
        if (slotDroppedOn == m_StarterSlot)
        {
            if (!m_Jug.HasStarter())
            {
                if (m_Jug.IsFullyMatured() && m_Jug.GetBottleCount() > 0)
                {
                    Player.Instance.SpeakAbility.Speak("Distillery_TakeBottlesFirst");
                }
                else if (m_Jug.IsGoodForStarter(item.ItemData))
                {
                    // For example, if 7 units are dropped and MaxStarterAmount is 5, the jug gets
                    // 5. Five items are removed and five empty jars are added.
                    if (fAmount > m_Jug.MaxStarterAmount)
                    {
                        fAmount = m_Jug.MaxStarterAmount;
                    }

                    // first use
                    m_Jug.AddStarter(item.ItemData, fAmount);  
                    
                    
                    // The casts to int truncate, so for a fractional amount only the whole part is
                    // removed from the source and returned as empty jars.
                    sourceContainer.RemoveItem(item, (int)fAmount, false);
                    sourceContainer.AddItemsFromData(m_Jug.EmptyJarData, (int)fAmount);
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_Jug.EmptyJarData.Icon, (int)fAmount, true);
                    
                    return true;
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak("Maturing_NoGoodStarter");
                }
            }
            else if (m_Jug.IsFullyMatured() && m_Jug.GetBottleCount() > 0)
            {
                Player.Instance.SpeakAbility.Speak("Distillery_TakeBottlesFirst");
            }
            else if (m_Jug.GetStarter() == item.ItemData)
            {
                // filling up starter
                float amountToMax = m_Jug.GetStarterAmountToAddLeft();

                if (fAmount > amountToMax)
                {
                    fAmount = amountToMax;
                }

                // A starter that is already full leaves zero here, and the player says there is no
                // space left.
                if (fAmount > 0)
                {
                    m_Jug.AddStarter(fAmount);

                    sourceContainer.RemoveItem(item, (int)fAmount, false);
                    sourceContainer.AddItemsFromData(m_Jug.EmptyJarData, (int) fAmount);
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_Jug.EmptyJarData.Icon, (int) fAmount, true);
                    
                    return true;
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak("Maturing_NoMoreSpaceLeft");
                }
            }
            else
            {
                Player.Instance.SpeakAbility.Speak("Maturing_NoMixing");
            }
        }

        return false;
    }

    /// <summary>
    /// Always true; every rule for accepting an item is applied in OnItemAdded.
    /// </summary>
    public bool CanAddItem(ItemContainer sourceContainer)
    {
        return true;
    }

    public void OnTakeMoonshine()
    {
        m_Jug.TransferProductsToPlayer();
        // The button is updated right away, before the full Refresh, from the bottle count left
        // after the transfer.
        m_TakeButton.SetActive(m_Jug.GetBottleCount() > 0);
        Refresh();
        GUIManager.Instance.Inventory.Refresh();
    }

    /// <summary>
    /// Cancel closes this window only when neither the item context menu nor the amount slider is
    /// open, so cancel first closes whichever of those is on top.
    /// </summary>
    void OnGamepadCancel()
    {
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened &&
            !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

    /// <summary>
    /// With a gamepad, focus starts on the take button only if bottles can be taken. Otherwise no
    /// element is selected here.
    /// </summary>
    void SelectProperStartButton()
    {
        // if take button is active
        if (m_TakeButton.activeSelf)
        {
            nl.Select(m_TakeButton.GetComponent<ControllerNavigationElement>());
        }
    }

    #region IControllerNavigationWindow
    public bool OnBackAction()
    {
        return false;
    }
    #endregion
    #region IControllerActions

    public void OnActivated()
    {
        if(ControllerSupport.Instance.IsActive())
        {
            SelectProperStartButton();
        }
    }
    public void OnDeactivated()
    {
        if(nl)
            nl.ClearAllSelections();
    }
    public void OnReactivated()
    {
        OnActivated();
    }

    /// <summary>
    /// Quick transfer sends items that suit the jug as a starter to the starter slot. Returning
    /// null means there is no target.
    /// </summary>
    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        Item item = sourceSlot.Item;

        if (m_Jug.IsGoodForStarter(item.ItemData))
        {
            return m_StarterSlot;
        }

        return null;
    }

    #endregion
}
