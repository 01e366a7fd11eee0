/*
 * Handles dropping a grabbed item on another container window, including selling to and buying
 * from a shop. OnMouseUp looks up a GUIShop on the target (player sells) and on the source (player
 * buys) and runs the refusal checks for each. It then limits the count to what a target stack can
 * hold, and either opens the amount slider or moves the items at once. When the slider opens, the
 * shops and target window stay in fields so OnConfirmSlider can finish the same transfer with the
 * chosen amount. OnMouseUp returns true when it cancelled or opened the slider, and false when
 * items moved or nothing fit.
 */
using TMPro;
using UnityEngine;

public class GrabberTransferring : GrabberMode
{
    private GUIShop _toShop;

    private GUIShop _fromShop;

    public GrabberTransferring(GUIItemGrabber guiItemGrabber) : base(guiItemGrabber)
    {
    }

    public override bool OnMouseUp(GUIItemSlot hoveredItemSlot, GUIContainerWindow newOwner, ref int duplicates)
    {
        GUIContainerWindow previousOwner = _guiItemGrabber.GetPreviousOwner;
        Item item = _guiItemGrabber.GetItem;
        // GetComponent returns null when a window has no GUIShop, so either, both or neither of
        // these fields can be set.
        _toShop = newOwner.GetComponent<GUIShop>();
        _fromShop = previousOwner.GetComponent<GUIShop>();
        var overrideMax = _guiItemGrabber.GetOverrideAmountToMax;
        var overrideAmount = _guiItemGrabber.GetOverrideAmountToOne;
        // The one-item override forces the count to 1 before any limit is applied.
        if (overrideAmount)
        {
            duplicates = 1;
        }

        // Cleared first so a refused drop leaves no target from an earlier grab for
        // OnConfirmSlider.
        _targetItemSlot = null;
        _targetOwner = null;
        if (_toShop != null)
        {
            // PLAYER SELLS
            if (!_toShop.IsProperWare(item.ItemData))
            {
                // Integer Random.Range excludes its upper bound, so the suffix is 1 to 4.
                _toShop.Speak("Shop_NotInterested_" + Random.Range(1, 5));
                _guiItemGrabber.Clear();
                _toShop.OnCanceledTransaction();
                return true;
            }
            // LimitBoughtAmount may lower duplicates through the ref. When it returns true the
            // shop remarks on the limit, but the sale continues with the reduced count.
            if (_toShop.LimitBoughtAmount(item.ItemData, ref duplicates))
            {
                if (MarketManager.Instance.IsItemInMarketBase(item.ItemData))
                {
                    _toShop.Speak(string.Format("Shop_BuyLimit_{0}_PGR", Random.Range(1, 5)));
                }
                else
                {
                    _toShop.Speak("Shop_BuyLimit_" + Random.Range(1, 5));
                }
            }
        }
        if (_fromShop != null)
        {
            // PLAYER BUYS
            var amountOfBuyItems = 1;
            if (overrideMax)
            {
                amountOfBuyItems = duplicates;
            }
            else if (overrideAmount)
            {
                amountOfBuyItems = 1;
            }
            if (!_fromShop.CanPlayerAfford(item.ItemData, amountOfBuyItems))
            {
                _fromShop.Speak("Shop_CannotAfford_" + Random.Range(1, 5));
                _guiItemGrabber.Clear();
                _fromShop.OnCanceledTransaction();
                return true;
            }
            if (item.ItemData.IsDLCLocked())
            {
                _fromShop.Speak("DLC_Locked");
                _guiItemGrabber.Clear();
                _fromShop.OnCanceledTransaction(); 
                return true;
            }

            if (item.ItemData.IsQuestWalled())
            {
                _fromShop.Speak("ItemQuestWalled_NPC");
                _guiItemGrabber.Clear();
                _fromShop.OnCanceledTransaction();
                return true;
            }

            string errorCode;
            // The full count is checked here, and the refusal supplies the phrase key to speak.
            if (!_fromShop.CanMakeTransaction(item.ItemData, duplicates, out errorCode))
            {
                _fromShop.Speak(errorCode);
                _guiItemGrabber.Clear();
                _fromShop.OnCanceledTransaction();
                return true;
            }
        }
        // A target window backed by an ItemStack can refuse the item type outright or cap the
        // count at its remaining room. For example, 10 requested with room for 6 becomes 6.
        ItemStack targetStack = newOwner.ItemContainer.GetTransform().GetComponent<ItemStack>();
        if (targetStack != null)
        {
            if (!targetStack.CanTakeItem(item.ItemData))
            {
                Player.Instance.SpeakAbility.Speak("Stack_CantTakeItem");
                _guiItemGrabber.Clear();
                return true;
            }
            int maxItemCountToReceive = targetStack.ItemContainer.GetMaxItemCountToReceive(item.ItemData);
            if (duplicates > maxItemCountToReceive)
            {
                Debug.Log("Too much, limiting: " + duplicates + " to " + maxItemCountToReceive);
                duplicates = maxItemCountToReceive;
            }
        }
        _targetItemSlot = hoveredItemSlot;
        _targetOwner = newOwner;
        // For non-shop targets duplicates is clamped to 0..the container's receiving capacity. A
        // shop target keeps the count left by LimitBoughtAmount.
        if (_toShop == null)
        {
            duplicates = Mathf.Clamp(_targetOwner.ItemContainer.GetMaxItemCountToReceive(item.ItemData), 0, duplicates);
        }
        if (duplicates > 0)
        {
            // Several units without the max override open the amount slider, priced with the
            // shop's buy or sell price, or -1 for a plain transfer. The actual move then waits for
            // OnConfirmSlider.
            if (duplicates > 1 && !overrideMax)
            {
                ItemSlider slider = _guiItemGrabber.GetSlider;
                if (_fromShop != null)
                {
                    Shop shop = _fromShop.GetShop;
                    // On a buy, the slider's maximum is also cut to what the shop lets the player
                    // buy.
                    duplicates = _fromShop.LimitPlayerBuyAmount(item.ItemData, duplicates);
                    slider.ShowAmountSlider(1, duplicates, item.ItemData, shop.GetBuyPrice(item.ItemData), previousOwner);
                }
                else if (_toShop != null)
                {
                    Shop shop = _toShop.GetShop;
                    slider.ShowAmountSlider(1, duplicates, item.ItemData, shop.GetSellPrice(item.ItemData), previousOwner);
                }
                else
                {
                    slider.ShowAmountSlider(1, duplicates, item.ItemData, -1, previousOwner);
                }
                return true;
            }
            // The source container may be null, in which case nothing is removed from it.
            if (previousOwner.ItemContainer != null)
            {
                previousOwner.ItemContainer.RemoveItem(item, duplicates);
            }
            // A stackable item with no entry yet in the target is added as a new prefab instance
            // rather than as the dragged object.
            if (item.ItemData.IsStackable && newOwner.ItemContainer.GetItemByData(item.ItemData) == null)
            {
                Item newItem = Object.Instantiate(item.ItemData.ItemPrefab);
                newItem.name = item.name;
                newOwner.ItemContainer.AddItem(newItem, duplicates, true);
            }
            else
            {
                newOwner.ItemContainer.AddItem(item, duplicates, true);
            }
            // Both windows are refreshed so the changed counts are shown.
            previousOwner.Refresh();
            newOwner.Refresh();
            if (_toShop != null)
            {
                _toShop.OnItemsBoughtFromPlayer(item, duplicates, _guiItemGrabber.SlotID);
            }
            // A buy notifies the source shop. Otherwise, a move into the inventory window is
            // reported to QuestManager as a bought item.
            if (_fromShop != null)
            {
                _fromShop.OnItemsSoldToPlayer(item.ItemData, duplicates);
            }
            else if (newOwner == GUIManager.Instance.Inventory)
            {
                QuestManager.Instance.OnPlayerBoughtItem(item.ItemData, duplicates);
            }
            Player.Instance.Inventory.PlayRandomSound();
        }
        else if (!_toShop)
        {
            SpeakAbility.SpeakNoMoreSpace();
        }
        return false;
    }

    public override void OnConfirmSlider()
    {
        base.OnConfirmSlider();
        GUIContainerWindow previousOwner = _guiItemGrabber.GetPreviousOwner;
        Item item = _guiItemGrabber.GetItem;
        ItemData itemData = item.ItemData;
        // This is the amount picked on the slider, stored in the grabber by ItemSlider just before
        // this call.
        int duplicates = _guiItemGrabber.GetDuplicates;
        if (previousOwner.ItemContainer != null)
        {
            previousOwner.ItemContainer.RemoveItem(item, duplicates, false);
        }
        // Uses _targetOwner saved by OnMouseUp, since the target window is not passed to this
        // method.
        if (itemData.IsStackable && _targetOwner.ItemContainer.GetItemByData(itemData) == null)
        {
            Item newItem = Object.Instantiate(item.ItemData.ItemPrefab);
            newItem.name = item.name;
            _targetOwner.ItemContainer.AddItem(newItem, duplicates, true);
        }
        else
        {
            _targetOwner.ItemContainer.AddItem(item, duplicates, true);
        }
        previousOwner.Refresh();
        _targetOwner.Refresh();
        if (_toShop != null)
        {
            _toShop.OnItemsBoughtFromPlayer(item, duplicates, _guiItemGrabber.SlotID);
        }
        if (_fromShop != null)
        {
            _fromShop.OnItemsSoldToPlayer(item.ItemData, duplicates);
            // Returning here keeps a shop purchase from also reaching the QuestManager call, which
            // only non-shop moves into the inventory reach.
            return;
        }
        if (_targetOwner == GUIManager.Instance.Inventory)
        {
            QuestManager.Instance.OnPlayerBoughtItem(itemData, duplicates);
        }
    }
}
