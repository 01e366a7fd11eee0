/*
 * Offers chopping interactions on a chopping spot. When asked for interactions, it checks whether
 * the player holds an axe, carries at least one small log in the backpack, and holds a chicken in
 * hand. It then adds a firewood-chopping interaction, a chicken-beheading interaction, both or
 * neither. The activities those interactions name read the prefabs and item data this component
 * exposes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChopLogToUseful : MonoBehaviour, IInteractive {

    [SerializeField]
    GameObject _planeChopping;

    [SerializeField]
    GameObject _logPrefab;

    [SerializeField]
    GameObject _woodChopFX;

    [SerializeField]
    GameObject _bloodStain;


    ItemData _smallLogItemData;
    [SerializeField]
    ItemData _fireWood;
    [SerializeField]
    ItemData _poultryMeatItemData;


    public GameObject PlaneChopping { get { return _planeChopping; } }
    public GameObject LogPrefab { get { return _logPrefab; } }
    public GameObject WoodChopFx { get { return _woodChopFX; } }
    public GameObject BloodStain { get { return _bloodStain; } }
    public ItemData SmallLogItemData { get => _smallLogItemData; }
    public ItemData FireWood { get { return _fireWood; } }

    public ItemData PoultryItemData { get => _poultryMeatItemData; }





    void Awake() {

        // Small-log item data comes from the Item component on the log prefab, so the backpack log
        // check in GetInteractions relies on Awake having run first.
        _smallLogItemData = _logPrefab.GetComponent<Item>().ItemData;
    }

    public void GetInteractions(List<Interaction> list) {

        GameObject itemInHands = Player.Instance.Inventory.AdditionalItemHolder.ObjectBeingHeld;

        bool isHoldingAxe = Player.Instance.GetComponent<AxeHoldingBehaviour>();
        bool containsLogs = Player.Instance.GetComponent<Inventory>().GetNumberOfItemsInBackpack(_smallLogItemData) > 0;
        // Any held object with an AIChickenV2 component counts as poultry; empty hands give false.
        bool containsPoultry = itemInHands && itemInHands.GetComponent<AIChickenV2>() ? true : false;

        if (isHoldingAxe) {

            if (containsLogs) {
                //Chop and make fireWoods
                list.Add(new Interaction("Chop", typeof(ChopLogToUsefulActivity), gameObject));
            }

            if (containsPoultry) {
                list.Add(new Interaction("Chop_off_chicken_head", typeof(ChopOffChickenHeadActivity), gameObject));
            }

        }

    }

}
