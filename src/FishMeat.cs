/*
 * An item whose only specialisation is using FishMeatHoldingBehaviour as its holding behaviour.
 */
using System;
using UnityEngine;

public class FishMeat : Item
{

    public override Type ItemHoldingBehaviourType => typeof(FishMeatHoldingBehaviour);
}
