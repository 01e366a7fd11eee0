/*
 * Harvests from every HarvestAble whose item is named "Egg" into the storage container. There are
 * at most 30 harvests plus the bonus, and each successful Harvest call counts as one.
 */
using UnityEngine;


public class CollectEggsTask : TaskWife
{
    private const string _eggName = "Egg";
    protected override string _nameOfTask => "Wife_Collected_Eggs";


    public override void CompleteTask()
    {
        HarvestAble[] allHarvest = GameObject.FindObjectsOfType<HarvestAble>();
        Item pantry = WifeManager.Instance.GetStorage;
        int iteLimit = 30;

        BonusBasedOnReliations(() => { iteLimit += 15; }, () => { iteLimit += 6; });

        foreach (var harvest in allHarvest)
        {
            if (iteLimit <= 0)
            {
                break;
            }
            // Matching is by exact item name, and other harvestables are ignored without using
            // budget.
            if (harvest.ItemData.Name == _eggName)
            {
                if (harvest.IsThereObjectsToHarvest())
                {
                    harvest.Harvest(pantry.ItemContainer);
                    iteLimit--;
                }                
            }

        }
    }
}
