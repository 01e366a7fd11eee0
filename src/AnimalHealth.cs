/*
 * AIHealth variant that can toggle the collider of the Legs part.
 */
using UnityEngine;

public class AnimalHealth : AIHealth {



    public void EnableLegColliders(bool b)
    {
        Legs.Collider.enabled = b;
    }
}
