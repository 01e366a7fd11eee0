/*
 * An item that puts its object on layer 2 both when it is placed statically and when it is
 * dropped.
 */
using UnityEngine;

public class SnowDraftItem : Item
{
    protected override void InitializeStatic()
    {
        base.InitializeStatic();
        gameObject.SetLayer(2, false);
    }
    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        gameObject.SetLayer(2, false);
    }
}
