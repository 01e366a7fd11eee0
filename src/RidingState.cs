/*
 * State whose Tick always returns its own type, so it never leaves by itself.
 */
using System;
using UnityEngine;

public class RidingState : BaseState
{
    public RidingState(GameObject gameObject) : base(gameObject)
    {

    }

    public override Type Tick()
    {
        return GetType();
    }
}
