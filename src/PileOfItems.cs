/*
 * Exposes which item a pile generates and offers a single Pick interaction that runs
 * TakingItemFromPileActivity, unless ReturnInteractions is off.
 */
using System.Collections.Generic;
using UnityEngine;

public class PileOfItems : MonoBehaviour, IInteractive
{
    [SerializeField] private ItemData _itemToGenerate;

    public ItemData ItemToGenerate { get => _itemToGenerate; }

    public bool ReturnInteractions = true;

    public void GetInteractions(List<Interaction> list)
    {
        if (!ReturnInteractions)
        {
            return;
        }

        list.Add(new Interaction("Pick", typeof(TakingItemFromPileActivity),gameObject));
    }
}
