/*
 * Tick always returns this state's own type, and StartState adds nothing beyond the base
 * behaviour.
 */
using System;
using UnityEngine;

public class WifeHumanoidState : BaseState
{      
    public WifeHumanoidState(GameObject gameObject) : base(gameObject)
    {
    }

    public override void StartState()
    {
        base.StartState();       
    }
    
    public override Type Tick()
    {
        return this.GetType();
    }
}
