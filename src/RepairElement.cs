/*
 * Repairable part of a RepairAbleMachine that offers a "Repair" interaction running
 * RepairActivity. SetRepairAbleMachine and GenerateListOfRequirements must be called first,
 * because every fault query and state change goes through the machine.
 * CheckRequirementsFromActivity picks the damaged or missing requirement list from the machine's
 * current fault for this object and checks the player's inventory. On success it caches the item
 * counts so that Repair can remove them and mark the part Working. Update widens the outline while
 * the camera aims at this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class RepairElement : MonoBehaviour, IInteractive, IIgnoreOutline
{
    public List<RepairObjectScriptableObject.Requirement> RequirementsDamaged { get; private set; }
    public List<RepairObjectScriptableObject.Requirement> RequirementsMissing { get; private set; }

    /// <summary>
    /// Filled only by a successful CheckRequirements; Repair reads it to know what to take from the
    /// inventory.
    /// </summary>
    private Dictionary<ItemData, int> _itemsToRemoveFromEQ;
    private RepairAbleMachine _repairAbleMachine { get; set; }
    private Outline _outline { get; set; } 
    private CameraController _cameraController { get; set; }

    private void Start() 
    {
        _cameraController = CameraController.Instance;
    }

    private void OnEnable() 
    {
        _cameraController = CameraController.Instance;
    }

    public void GetInteractions(List<Interaction> list)
    {
        // The Outline is fetched lazily here, so Update does nothing until the player has first
        // been offered this interaction.
        list.Add(new Interaction("Repair", typeof(RepairActivity), gameObject));

        if (_outline == null)
            _outline = GetComponent<Outline>();
    }

    /// <summary>
    /// Outline width is 15 while the camera aims at this object and 2 in every other case,
    /// including when nothing is aimed at.
    /// </summary>
    private void Update()
    {
        if (_outline != null)
        {
            if (_cameraController.AimedAt != null)
            {
                if (_cameraController.AimedAt == gameObject)
                    OutlineFlicker();
                else
                    SetOrdinaryOutline();
            }
            else
                SetOrdinaryOutline();
        }
    }

    private void OutlineFlicker()
    {
        _outline.OutlineWidth = 15;
    }

    private void SetOrdinaryOutline()
    {
        _outline.OutlineWidth = 2;
    }

    public void Repair()
    {
        Inventory inv = Player.Instance.Inventory;

        // If no requirement check has ever succeeded, this is null, and the part is marked Working
        // without removing any items.
        if(_itemsToRemoveFromEQ != null)
            foreach (var data in _itemsToRemoveFromEQ)
            {
                inv.RemoveItem(data.Key, data.Value);
                InfoAmountItemsInventory.Instance.RefreshNumberOfItems(data.Key.Icon, data.Value, false);
            }

        _repairAbleMachine.SetPart(this, RepairAbleMachine.ObjectToRepairInfo.TypeOfFault.Working);
    }

    public void MakeRepaired()
    {
        _repairAbleMachine.SetPart(this, RepairAbleMachine.ObjectToRepairInfo.TypeOfFault.Working);
    }

    public void MakeDamaged()
    {
        _repairAbleMachine.SetPart(this, RepairAbleMachine.ObjectToRepairInfo.TypeOfFault.Damaged);
    }

    public void MakeMissing()
    {
        _repairAbleMachine.SetPart(this, RepairAbleMachine.ObjectToRepairInfo.TypeOfFault.Missing);
    }

    /// <summary>
    /// Only Damaged and Missing have requirement lists; any other fault type, such as Working,
    /// returns false.
    /// </summary>
    public bool CheckRequirementsFromActivity()
    {
        var type = _repairAbleMachine.GetTypeOfFaultByObject(gameObject);

        if (type == RepairAbleMachine.ObjectToRepairInfo.TypeOfFault.Damaged)
            return CheckRequirements(RequirementsDamaged);

        if(type == RepairAbleMachine.ObjectToRepairInfo.TypeOfFault.Missing)
            return CheckRequirements(RequirementsMissing);

        return false;
    }

    /// <summary>
    /// A null list means no requirements and returns true. An empty list builds an empty
    /// dictionary, passes the inventory check, and also returns true.
    /// </summary>
    private bool CheckRequirements(List<RepairObjectScriptableObject.Requirement> reqList)
    {
        if (reqList == null)
            return true;

        string itemNameList = "";

        Dictionary<ItemData, int> itemsToRemove = new Dictionary<ItemData, int>();

        int index = 0;
        foreach (var req in reqList)
        {
            // Duplicate entries for the same ItemData are summed, so entries of 2 and 3 of one
            // item require 5 in the inventory.
            if (itemsToRemove.ContainsKey(req.ItemData))
                itemsToRemove[req.ItemData] += req.NumberOfItems;
            else
                itemsToRemove.Add(req.ItemData, req.NumberOfItems);

            // Names are joined with "_" (for example "A_B" for two items), and the joined string
            // is looked up as one localization key in the message below.
            if(index == 0)
                itemNameList = req.ItemData.Name;
            else
                itemNameList += "_" + req.ItemData.Name;

            index++;
        }

        Inventory inv   = Player.Instance.Inventory;
        bool containsAll = true;

        // Stops at the first item that is not held in the required amount.
        foreach (var data in itemsToRemove)
        {
            if(!inv.Contains(data.Key, data.Value))
            {
                containsAll = false;
                break;
            }
        }

        if (!containsAll)
        {
            Player.Instance.SpeakAbility.SpeakLocalized(LocalizedTexts.Get("I_need") + " : " + LocalizedTexts.Get(itemNameList), 3f);
            return false;
        }

        // Cached only after every item passed, so Repair removes exactly the counts that were
        // checked.
        _itemsToRemoveFromEQ = itemsToRemove;

        return true;
    }

    public void GenerateListOfRequirements(List<RepairObjectScriptableObject.Requirement> inListDamaged, List<RepairObjectScriptableObject.Requirement> inListMissing)
    {
        // The lists are stored by reference, not copied, so later changes to them by the caller
        // show up here.
        RequirementsDamaged = inListDamaged;
        RequirementsMissing = inListMissing;
    }

    public void SetRepairAbleMachine(RepairAbleMachine repairAbleMachine)
    {
        _repairAbleMachine = repairAbleMachine;
    }
}
