/// <summary>
/// Shows a single hat slot for one animal and keeps the slot display, its item container and the
/// hat the animal wears in step. Init must run before Open or SetItem, because SetItem calls into
/// the stored animal. Init loads the animal's current hat and container without swapping. SetItem
/// turns non-hat items into one inventory item for the player and destroys the dragged object. For
/// hats it fills the slot, the container and the animal together, and a null item empties all
/// three. Open subscribes to the gamepad cancel event and Close unsubscribes, so cancel closes the
/// window while this is open.
/// </summary>
public class GUIPutOnHatAnimal : SingleSlotItem, IControllerNavigationWindow
{
    private AIAnimal2_0 _aiAnimal;
    
    public override void ClearItemFromSlotInSpecificObject()
    {
        // The animal's hat reference and hat container are cleared first, then this window's
        // container and slot display, so nothing still points at the old hat.
        AIAnimal2_0 aiAnimal = _aiAnimal;
        aiAnimal.SetItemHat = null;
        aiAnimal.ClearItemContainerHat();
        ItemContainer.RemoveAllItems();
        _guiItemSlot.Initialize(null);
    }

    public void Init(AIAnimal2_0 ai)
    {
        _aiAnimal = ai;
        SetItem(ai.GetItemHat, ai.GetItemContainerHat, false);
    }

    public override void Open()
    {
        base.Open();
        nl.OnActivated();
        GUIManager.Instance.Inventory.NavTarget = nl;

        ControllerSupport co = ControllerSupport.Instance;
        co.OnCancelActionEvent += OnGamepadCancel;
    }

    public override void Close()
    {
        base.Close();
        // Unity's object check skips the unsubscribe when no ControllerSupport instance exists any
        // longer.
        if (ControllerSupport.Instance)
        {
            ControllerSupport co = ControllerSupport.Instance;
            co.OnCancelActionEvent -= OnGamepadCancel;
        }
    }

    public override void SetItem(Item item, ItemContainer itemContainer, bool swapItems)
    {
        // A null container keeps the one assigned earlier, normally the one Init passed in.
        if(itemContainer != null) ItemContainer = itemContainer;
        if (item)
        {
            if (!item.ItemData.IsHat)
            {
                Player.Instance.Inventory.AddItemsToInventory(item.ItemData, 1);
                Destroy(item.gameObject);
                return;
            }
            // When the container already holds something and a swap is asked for, BackToPlayer
            // runs before the new hat goes into the slot, the container and onto the animal. The
            // single & evaluates both sides.
            if (ItemContainer.ContainedItems.Count != 0 & swapItems)
            {
                BackToPlayer();
                _guiItemSlot.Initialize(item);
                ItemContainer.AddItem(item, 1, false);
                _aiAnimal.SetHat(item);
            }
            else if (!ItemContainer.Contains(item.ItemData, 1)) 
            { 
                // This branch runs only when the container lacks this hat. When the container
                // already holds it, the last else just redraws the slot, so the same hat is never
                // added twice.
                _guiItemSlot.Initialize(item);
                ItemContainer.AddItem(item, 1, false);
                _aiAnimal.SetHat(item);
            }
            else _guiItemSlot.Initialize(item);
            
            // This runs after every hat branch, including a plain redraw, and unlocks at five or
            // more animals wearing hats.
            if (AnimalsManager.Instance.CheckHowManyAnimalsHasHats() >= 5) AchievementsManager.Instance.UnlockAchievement(AchievementNames.FashionShow);
        }
        else
        {
            // A null item clears the slot, the animal's worn hat and the container together.
            _guiItemSlot.Initialize(null);
            _aiAnimal.SetHat(null);
            ItemContainer.RemoveAllItems();
        }
        
    }

    private void OnGamepadCancel()
    {
        // Cancel is ignored while the context menu or amount slider is open, so the press does not
        // close this window beneath them.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened &&
            !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

    public bool OnBackAction()
    {
        return false;
    }

    public void OnActivated()
    {

    }

    public void OnDeactivated()
    {

    }

    public void OnReactivated()
    {

    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        // Returning this slot for a hat source and null for anything else is what this window tells
        // the transfer logic.
        if (sourceSlot.Item.ItemData.IsHat)
        {
            return _guiItemSlot;
        }
        return null;
    }
}
