/*
 * Asset holding the item requirements for a repairable part: one list for when the part is damaged
 * and one for when it is missing, each entry an item with a count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Repair default", menuName = "Repair default")]
public class RepairObjectScriptableObject : ScriptableObject
{
    [Header("Damaged")]
    public List<Requirement> RequiredItemsWhenDamaged;

    [Header("Missing")]
    public List<Requirement> RequiredItemsWhenMissing;

    [Serializable]
    public struct Requirement
    {
        public ItemData ItemData;
        public int NumberOfItems;
    }
}
