/*
 * Portable crafting item that adds a Craft interaction to its base interactions; the interaction
 * is built once in Awake and starts a CraftingProtableActivity on this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CraftingStationPortable : Item
{
    public float HeightOfTable { get { return _heightOfTable; } }
    
    
    private float _heightOfTable = .495f;
    private Interaction _craft;

    protected override void Awake()
    {
        base.Awake();
        _craft = new Interaction("Craft",typeof(CraftingProtableActivity),gameObject);
    }

    public override void GetInteractions(List<Interaction> list)
    {
        base.GetInteractions(list);
        list.Add(_craft);
        // Reverses the whole list, so Craft, which is added last, ends up first.
        list.Reverse();
    }
}
