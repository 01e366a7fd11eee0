/*
 * Keeps the entity in this state for as long as it runs, since Tick always returns its own type
 * and nothing else happens.
 */
using System;
using UnityEngine;

public class BlindRunState : BaseState
{
    public BlindRunState(GameObject gameObject) : base(gameObject)
    {

    }

    public override Type Tick()
    {
        return typeof(BlindRunState);
    }
}
