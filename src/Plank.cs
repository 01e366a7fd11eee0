/*
 * Item held through PlankHoldingBehaviour whose collider is a trigger while equipped and solid
 * once dropped.
 */
using System;
using UnityEngine;

public class Plank : Item
{
    public override Type ItemHoldingBehaviourType => typeof(PlankHoldingBehaviour);

    protected override void InitializeDropped()
    {
        base.InitializeDropped();

        Collider.isTrigger = false;
    }

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();

        Collider.enabled = true;
        
        Debug.Log(">>>> ON " + name);
        Collider.isTrigger = true;
    }
}
