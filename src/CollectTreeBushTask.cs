/*
 * Harvests fruit from CropManager's growing plants into the storage container, up to 7 successful
 * harvests plus the bonus. Plants with AppletreeGrowing are harvested through their
 * SmallTreeCutDown component. Other plants are harvested only when GetFruit is true. Only harvests
 * that return true use up budget.
 */
using System.Collections.Generic;

using UnityEngine;

public class CollectTreeBushTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Collected_Tree_Bush";

    public override void CompleteTask()
    {
        int iteLimit = 7;

        BonusBasedOnReliations(() => { iteLimit += 5; }, () => { iteLimit += 2; }); 

        List<GrowingPlantObject> plantsNormal = CropManager.GetInstance().GetAllGrowingPlants();

        foreach (var plant in plantsNormal)
        {
            if (iteLimit <= 0)
            {
                return;
            }
            if(plant.GetComponent<AppletreeGrowing>())
            {
                SmallTreeCutDown treeCut = plant.GetComponent<AppletreeGrowing>().GetComponent<SmallTreeCutDown>();
                if(treeCut && treeCut.ArtificialWifeHarvest(WifeManager.Instance.GetStorage.ItemContainer))
                {
                    iteLimit--;
                }
                // continue keeps an apple tree out of the plain plant path below, even when its
                // own harvest failed or it had no SmallTreeCutDown.
                continue;
            }
            if(plant.GetFruit)
            {
                if(plant.ArtificialWifeHarvest(WifeManager.Instance.GetStorage.ItemContainer))
                {
                    iteLimit--;
                }
            }
        }
    }
}
