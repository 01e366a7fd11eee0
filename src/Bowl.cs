/*
 * Holdable bowl item; picking it up destroys its object and returns its ItemData.
 */
using UnityEngine;

public class Bowl : Item, IInteractive, IPickUp
{
    public override System.Type ItemHoldingBehaviourType
    {
        get
        {
            return typeof(BowlHoldingBehaviour);
        }
    }

    public ItemData PickUp()
    {
        GameObject.Destroy(base.gameObject);
        return ItemData;
    }
}
