/*
 * Supplies the "Wife" cheat category, made of three groups. The first makes one NPC the wife:
 * either the nearest NPC within 1 unit, or one looked up by a fixed key through NPCDelayedBuffer.
 * The second sets the current wife's relations to 80 or 30, or fulfils her dowry, and does nothing
 * if there is no current wife. The third completes a named wife task: it finds the task's object
 * by name in "WifeTasks" and calls CompleteTask and then Notify on its TaskWife.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WifeCheats : CheatCategory
{
    public override string GetNameOfCategory
    {
        get
        {
            return "Wife";
        }
    }

    /// <summary>
    /// The blank lines split the list into wife selection, relations and dowry, and task
    /// completion.
    /// </summary>
    public override List<(string, Action)> ReturnActions()
    {
        List<(string, Action)> result = new List<(string, Action)>();

        result.Add(("MakeWifePersonInFrontOfMe", MakeWifePersonInFrontOfMe));
        result.Add(("MakeWifeSophia", MakeWifeSophia));
        result.Add(("MakeWifeAnna", MakeWifeAnna));
        result.Add(("MakeWifeHelen", MakeWifeHelen));
        result.Add(("MakeWifeMaria", MakeWifeMaria));

        result.Add(("MakeRelationsWithNeutral", MakeRelationsWithNeutral));
        result.Add(("MakeRelationsWithWifeFriendly", MakeRelationsWithWifeFriendly));
        result.Add(("CurrentWifeFulfilDowry", CurrentWifeFulfilDowry));

        result.Add(("TaskAmmoStorage", TaskAmmoStorage));
        result.Add(("TaskBottleStorage", TaskBottleStorage));
        result.Add(("TaskCleaningAnimals", TaskCleaningAnimals));
        result.Add(("TaskCollectDung", TaskCollectDung));
        result.Add(("TaskCollectEggs", TaskCollectEggs));
        result.Add(("TaskCollectTreeBush", TaskCollectTreeBush));
        result.Add(("TaskDistillery", TaskDistillery));
        result.Add(("TaskFuelAndWaterKitchen", TaskFuelAndWaterKitchen));
        result.Add(("TaskFuelStorage", TaskFuelStorage));
        result.Add(("TaskMashStorage", TaskMashStorage));
        result.Add(("TaskMilking", TaskMilking));
        result.Add(("TaskPayElectricity", TaskPayElectricity));
        result.Add(("TaskRepairTools", TaskRepairTools));
        result.Add(("TaskSheepShearing", TaskSheepShearing));
        result.Add(("TaskAnimalsToBox", TaskAnimalsToBox));

        return result;
    }

    void MakeWifePersonInFrontOfMe()
    {
        // Only colliders on the animal layer mask within 1 unit of the player are checked; if none
        // carries an AINPC, nothing happens.
        Collider[] hitColliders = Physics.OverlapSphere(Player.Instance.transform.position, 1f, Utils.ms_iLayerMask_Animals);

        foreach (Collider element in hitColliders)
        {
            AINPC check = element.GetComponent<AINPC>();
            if (check)
            {
                // Only the first matching NPC becomes the wife; the order of the colliders is
                // whatever OverlapSphere returns.
                check.MakeWife();
                break;
            }
        }
    }

    void MakeWifeSophia()
    {
        // Each of these four actions uses its own fixed lookup key.
        NPCDelayedBuffer.Instance.GetNPCByName("Sophia_Grocery", true).GetComponent<AINPC>().MakeWife();
    }

    void MakeWifeAnna()
    {
        NPCDelayedBuffer.Instance.GetNPCByName("Ann_Fruit", true).GetComponent<AINPC>().MakeWife();
    }

    void MakeWifeHelen()
    {
        NPCDelayedBuffer.Instance.GetNPCByName("Helen_Moonshiner", true).GetComponent<AINPC>().MakeWife();
    }

    void MakeWifeMaria()
    {
        NPCDelayedBuffer.Instance.GetNPCByName("Maria_PGR", true).GetComponent<AINPC>().MakeWife();
    }

    /// <summary>
    /// Relations are set to 80 here and to 30 in the neutral action below.
    /// </summary>
    void MakeRelationsWithWifeFriendly()
    {
        AINPC wife = WifeManager.Instance.GetCurrentWife;

        if (wife != null)
        {
            wife.SetPlayerRelations = 80;
        }
    }

    void MakeRelationsWithNeutral()
    {
        AINPC wife = WifeManager.Instance.GetCurrentWife;

        if (wife != null)
        {
            wife.SetPlayerRelations = 30;
        }
    }

    void CurrentWifeFulfilDowry()
    {
        AINPC wife = WifeManager.Instance.GetCurrentWife;

        if (wife != null)
        {
            // Skipped, like the relation actions, when there is no current wife.
            wife.GetDowry.Fulfill();
        }
    }

    void TaskAmmoStorage()
    {
        // Lookup keys must match the object names exactly; they do not follow one pattern, for
        // example "AmmoStorageWifeTask" here but "BottleStorageTask" below.
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("AmmoStorageWifeTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        // Notify always follows CompleteTask, and the same two calls repeat in every task action.
        task.Notify();
    }

    void TaskBottleStorage()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("BottleStorageTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskCleaningAnimals()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("CleaningAnimalsTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskCollectDung()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("CollectDungTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskCollectEggs()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("CollectEggsTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskCollectTreeBush()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("CollectTreeBushTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskDistillery()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DistilleryTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskFuelAndWaterKitchen()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("FuelAndWaterKitchenTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskFuelStorage()
    {
        // Like the ammo task, this key carries the "WifeTask" suffix.
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("FuelStorageWifeTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskMashStorage()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("MashStorageTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskMilking()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("MilkingTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskPayElectricity()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("PayElectricityTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskRepairTools()
    {
        // This key is "RepairingToolsTask", which differs from the method name.
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("RepairingToolsTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskSheepShearing()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("SheepShearingTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }

    void TaskAnimalsToBox()
    {
        TaskWife task = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("AnimalsToBoxTask", "WifeTasks").GetComponent<TaskWife>();
        task.CompleteTask();
        task.Notify();
    }
}
