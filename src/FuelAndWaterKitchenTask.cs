/*
 * Adds water and burn value to the Kitchen singleton, 6 of each. The first bonus callback makes
 * this 9 water and 11 burn, and the second makes it 6 water and 9 burn.
 */
using UnityEngine;
using FLProject;

public class FuelAndWaterKitchenTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Kitchen";

    public override void CompleteTask()
    {
        float waterToAdd = 6;
        float burnToAdd = 6;

        BonusBasedOnReliations(() => { waterToAdd += 3; burnToAdd += 5; }, () => { burnToAdd += 3; });

        Kitchen.Instance.AddWater(waterToAdd);
        Kitchen.Instance.AddBurnValue(burnToAdd);
    }
}
