/*
 * An item whose holding behaviour type is ConsumableHoldingBehaviour.
 */
using System;
using UnityEngine;

public class WaterBottle : Item, IInteractive
{
    public override Type ItemHoldingBehaviourType
    {
        get { return typeof(ConsumableHoldingBehaviour); }
    }
}
