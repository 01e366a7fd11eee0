using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drinking destroys the bottle and leaves no empty container behind.
/// </summary>
public class MilkBottle : Consumable {

    //------------------------------------------------------------------------------------
    public override void Consume()
    {
        // Was declared in base class. No additional actions needed since we don't obtain empty bottle.s
        Destroy(gameObject);
    }
    //------------------------------------------------------------------------------------
    public override void GetInteractions( List<Interaction> list )
    {
        // Drink is the only interaction; it is handled by ConsumingActivity.
        list.Add( new Interaction("Drink", typeof(ConsumingActivity), gameObject ) );
    }
    //------------------------------------------------------------------------------------
}
