/*
 * An Item whose held behaviour is supplied by BelugaHoldingBehaviour.
 */
using System;
using UnityEngine;

public class Beluga : Item
{
    public override Type ItemHoldingBehaviourType => typeof(BelugaHoldingBehaviour);
} 
