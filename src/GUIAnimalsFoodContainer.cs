/*
 * Drives the window for one animal feeder, showing its item containers as slots. Init binds a
 * feeder, copies its containers, sets the food limit and fills the food icons and animal list.
 * During a drop, CheckPossibilityToPutItem decides how many items fit and whether a swap is
 * needed, storing the count in _duplicates. SetItem then writes the items into the hovered slot's
 * container, and Refresh redraws the slots and the fill label. Slot i shows container i, so both
 * lists must stay in the same order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIAnimalsFoodContainer : SingleSlotItem, IControllerNavigationWindow
{
    [SerializeField] private TextCodeToLabel _containerNameLabel;
    [SerializeField] private TextMeshProUGUI _sizeLabel;
    [SerializeField] private TextMeshProUGUI _description;
    [SerializeField] private List<Image> _matchingIcons;

    private AnimalFoodContainer _animalFoodContainer { get; set; }
    public AnimalFoodContainer GetAnimalFoodContainer => _animalFoodContainer;
    /// <summary>
    /// Last count returned by CheckPossibilityToPutItem; -1 until the first check.
    /// </summary>
    private int _duplicates = -1;

    /// <summary>
    /// Empty override, so the base class Awake does not run; setup happens in Init.
    /// </summary>
    protected override void Awake()
    {

    }
    public override void ClearItemFromSlotInSpecificObject()
    {
        GetItemContainerBySlot().RemoveAllItems();
        Refresh();
    }

    public void Init(AnimalFoodContainer container)
    {
        _animalFoodContainer = container;
        // Cleared first, so binding another feeder does not keep the previous feeder's containers.
        _itemContainers.Clear();
        foreach (ItemContainer i in _animalFoodContainer.ItemContainers)
        {
            _itemContainers.Add(i);
        }
        _limit = _animalFoodContainer.FoodLimit;
        _containerNameLabel.SetTextCode = _animalFoodContainer.ItemData.Name;

        // Icons beyond the number of placeable foods are blanked and made transparent; with four
        // icons and two foods, the last two are hidden.
        for (int i = 0; i < _matchingIcons.Count; i++)
        {
            if (i < _animalFoodContainer.PlaceAbleFood.Count)
            {
                ItemData data = _animalFoodContainer.PlaceAbleFood[i];
                _matchingIcons[i].sprite = data.Icon;
                _matchingIcons[i].color = new Color(1, 1, 1, 1);
                _matchingIcons[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(data.name);
            }
            else
            {
                _matchingIcons[i].sprite = null;
                _matchingIcons[i].color = new Color(0, 0, 0, 0);
                _matchingIcons[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
            }
        }

        _description.text = CreateDescriptionBasedOnAnimals();
        Refresh();
    }
    public override  void Open()
    {
        base.Open();
        GUIManager.Instance.Inventory.NavTarget = nl;
        // Subscribed on each Open and removed in Close, so an Open without a matching Close adds
        // the handler twice.
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
    }
    public override  void Close()
    {
        base.Close();
        if (ControllerSupport.Instance)
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
    }
    public override void SetItem(Item item, int numberOfItems, bool swap) 
    {
        ItemContainer container = GetItemContainerBySlot();

        // With swap, a different item sends the old contents to the player's inventory, while the
        // same item merges: 3 held plus 2 dropped gives 5. The container must hold an item here,
        // because its first item is dereferenced.
        if (swap)
        {
            Item temporaryItem = container.GetFirstItemFromDictionary();
            int temporaryItemCount = container.GetNumberOfItems(temporaryItem);

            if (item.ItemData.Name != temporaryItem.ItemData.Name)
            {
                container.RemoveAllItems();
                Player.Instance.Inventory.AddItemsToInventory(temporaryItem.ItemData, temporaryItemCount);
                container.AddItemsFromData(item.ItemData, numberOfItems);
            }
            else
            {
                container.RemoveAllItems();
                int sum = numberOfItems + temporaryItemCount;
                container.AddItemsFromData(item.ItemData, sum);
            }
        }
        else
        {
            // CheckPossibilityToPutItem reports no swap only for an empty container, so this
            // branch just fills the slot.
            container.RemoveAllItems();
            container.AddItemsFromData(item.ItemData, numberOfItems);
        }

        Refresh();
    }
    public override int CheckPossibilityToPutItem(ItemData itemData, int numberOfItems, GUIItemSlot hovered, out bool swap)
    {
        swap = false;
        SetHovered = hovered;
        ItemContainer container = GetItemContainerBySlot();

        // Returns -1 for food this feeder cannot take; otherwise a count from 0 up to
        // numberOfItems.
        if (_animalFoodContainer.IsItemAvaible(itemData))
        {
            if (container.IsEmpty())
            {
                _duplicates = CalculateSpaceForItem(itemData, numberOfItems);
                if (_duplicates == 0)
                {
                    SpeakAbility.SpeakNoMoreSpace();
                }
                return _duplicates;
            }
            else
            {
                swap = true;
                ItemData firstItem = container.GetFirstItemDataFromDictionary();
                // A different item would replace the slot's contents, so the hovered container's
                // space is left out of the used total, and no voice line plays here.
                if (itemData != firstItem)
                    _duplicates = CalculateSpaceForItem(itemData, numberOfItems, true);
                else
                {
                    _duplicates = CalculateSpaceForItem(itemData, numberOfItems);
                    if (_duplicates == 0)
                    {
                        SpeakAbility.SpeakNoMoreSpace();
                    }
                }
                return _duplicates;
            }
        }

        return -1;
    }

    protected override void BackToPlayer()
    {
    }
    protected override void BackToPlayer(int duplicates, ItemData itemData)
    {
        // A count of zero becomes one, so at least one item returns to the inventory.
        duplicates = (duplicates == 0) ? 1 : duplicates;
        Player.Instance.Inventory.AddItemsToInventory(itemData, duplicates);
    }

    private void TellAboutAvaibleItems()
    {
        string text = "I_only_can_put_here: ";
        // With no placeable food, the removal below cuts the space after the colon instead of a
        // comma.
        foreach (ItemData i in _animalFoodContainer.PlaceAbleFood)
        {
            text += i.Name + ",";
        }
        text = text.Remove(text.Length - 1, 1); // Odrzucenie ostatniego przecinka
        Player.Instance.SpeakAbility.Speak(text);
    }

    /// <summary>
    /// Free space counts every container in the feeder, not only the hovered one; with
    /// passHoveredContainer the hovered one is left out. Example: limit 10, used 4, size 2 gives 3,
    /// clamped to the requested amount.
    /// </summary>
    private int CalculateSpaceForItem(ItemData itemData, int numberOfItems, bool passHoveredContainer = false)
    {
        float used = 0;
        ItemContainer hoveredContainer = passHoveredContainer ? GetItemContainerBySlot() : null;
        foreach (ItemContainer i in _animalFoodContainer.ItemContainers)
        {
            if (passHoveredContainer && i == hoveredContainer)
                continue;
            used += i.GetTotalSpace();
        }
        // Mathf.RoundToInt rounds halves to even: limit 10, used 5, size 2 gives 2.5, then 2. Used
        // space above the limit gives a negative value, which clamps to 0.
        return Mathf.Clamp(Mathf.RoundToInt((_limit - used) / itemData.Size),
                                                0, numberOfItems);
    }

    public override void Refresh()
    {
        // Needs at least as many slots as containers; an empty container shows as a null item with
        // count 1, and every slot is made interactable.
        for (int i = 0; i < _itemContainers.Count; i++)
        {
            Item item = _itemContainers[i].GetFirstItemFromDictionary();
            if (item == null)
            {
                _guiItemSlots[i].Initialize(null, 1);
            }
            else
            {
                int items = _itemContainers[i].GetNumberOfItems(item);
                _guiItemSlots[i].Initialize(item, items);
            }
            _guiItemSlots[i].GetComponent<Selectable>().interactable = true;
        }
        // Current fill over the limit, e.g. "4/10".
        _sizeLabel.text = _animalFoodContainer.GetCurrentSize() + "/" + _animalFoodContainer.FoodLimit;
    }

    public string CreateDescriptionBasedOnAnimals()
    {
        string s = LocalizedTexts.Get("Available_animals") + "\n";
        foreach (GameObject animal in _animalFoodContainer.Animals)
        {
            // The localization key is the object name before the first 'V', so "CowV2" gives
            // "Cow"; with no animals, the removal below cuts the newline.
            string[] animalNameSplit = animal.name.Split('V');
            s += LocalizedTexts.Get(animalNameSplit[0]) + ",";
        }
               
        s = s.Remove(s.Length - 1, 1);

        return s;
    }

    private void OnGamepadCancel()
    {
        // Cancel is ignored while the context menu or amount slider is open.
        if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
        {
            Close();
        }
    }

    // Interfejs IControllerNavigationWindow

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
        // Returns null for food the feeder does not accept; the source slot must hold an item.
        if (!_animalFoodContainer.IsItemAvaible(sourceSlot.Item.ItemData))
            return null;

        // Stack w inwentarzu
        foreach (GUIItemSlot destinationSlot in _guiItemSlots)
        {            
            // Prefers a slot already holding the same food with room for at least one more; the
            // check also changes the hovered slot and _duplicates.
            if (!destinationSlot.IsEmpty && destinationSlot.Item.ItemData == sourceSlot.Item.ItemData)
            {
                bool swap;
                int possibility = CheckPossibilityToPutItem(sourceSlot.Item.ItemData, 1, destinationSlot, out swap);
                if (possibility > 0)
                    return destinationSlot;
            }
        }

        // Pierwszy wolny slot
        foreach (GUIItemSlot destinationSlot in _guiItemSlots)
            if (destinationSlot.IsEmpty)
                return destinationSlot;
        
        // Reached when no slot can stack the item and none is empty.
        return null;
    }    
}
