using System;
using UnityEngine;

public class Board : Item
{
    public override Type ItemHoldingBehaviourType => typeof(BoardHoldingBehaviour);
    
    #region Unity
    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        // In case it was equipped and we are setting it to dropped
        Collider.isTrigger = false;
    }

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();
        // Forced on because an earlier state may have disabled it.
        Collider.enabled = true;
        Collider.isTrigger = true;
    }

    #endregion
}
