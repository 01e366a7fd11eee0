/*
 * Gives the cheat menu a category of tree-planting actions. Three of them look up a planter item
 * by name through SaveFileManager and add five of it to the player's inventory. The fourth forces
 * nearby growing trees to full size. ReturnActions pairs each button label with its method so the
 * caller can list and invoke them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppletreeCheats : CheatCategory
{
    public override String GetNameOfCategory => "Trees to sow";

    public override List<(string, Action)> ReturnActions()
    {
        List<(string, Action)> actions = new List<(string, Action)>();

        actions.Add(("AddAppletreeSeedsToInventory", AddAppletreeSeedsToInventory));

        actions.Add(("AddFirSeedsToInventory", AddFirSeedsToInventory));

        actions.Add(("AddPoplarSeedsToInventory", AddPoplarSeedsToInventory));

        actions.Add(("GrowTreeToFull", GrowappleTreeToFull));

        return actions;
    }

    void AddAppletreeSeedsToInventory()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterAppletree"), 5);
    }

    void AddFirSeedsToInventory()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterFir"), 5);
    }

    void AddPoplarSeedsToInventory()
    {
        Player.Instance.Inventory.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("PlanterPoplar"), 5);
    }

    void GrowappleTreeToFull()
    {
        // Finds every collider within 4 units of the player, on all layers (mask -1) and including
        // triggers. The growing component is looked for on each collider's parent, so a tree is
        // reached through any of its child colliders. A tree with several colliders gets
        // GrowToFull once per collider.
        Collider[] hitColliders = Physics.OverlapSphere(Player.Instance.transform.position, 4, -1, QueryTriggerInteraction.Collide);
        foreach (var c in hitColliders)
        {
            var tmpParent = c.transform.parent;
            if (tmpParent != null)
            {
                var tmpAppletreeGrowing = tmpParent.GetComponent<AppletreeGrowing>();
                if(tmpAppletreeGrowing != null)
                {
                    tmpAppletreeGrowing.GrowToFull();
                }
            }
        }
    }
}
