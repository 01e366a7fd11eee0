/*
 * Tops up and starts distilleries in three passes, each with its own budget of 3 plus the bonus.
 * Firewood goes to the distilleries with the least firewood, then water to those with the least
 * water, 2 units each. Last, each distillery that has mash, firewood and water gets stove fuel; an
 * idle one is also started when its stove's burn time is under 3600. The fire pass comes after the
 * refills, so it sees their results.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistilleryTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Distillery";

    public override void CompleteTask()
    {
        Distillery[] allDistilleries = Object.FindObjectsOfType<Distillery>();

        // A copy is sorted so that allDistilleries keeps its scene order for the fire pass.
        List<Distillery> twoSideDistilleries = new List<Distillery>();


        foreach (var distil in allDistilleries)
        {
            twoSideDistilleries.Add(distil);
        }


        int iteWoodLimit = 3;

        BonusBasedOnReliations(() => { iteWoodLimit += 2; }, () => { iteWoodLimit += 1; }); 

        // Sorted ascending by firewood left. With a budget of 3 and stocks of 0, 5, 1 and 9, the
        // ones holding 0, 1 and 5 get 2 each.
        twoSideDistilleries.Sort((x, y) => x.GetFirewoodLeft().CompareTo(y.GetFirewoodLeft()));

        foreach (var item in twoSideDistilleries)
        {
            if (iteWoodLimit <= 0)
            {
                break;
            }
            item.AddFirewood(2, false);
            iteWoodLimit--;
        }


        int iteWaterLimit = 3;

        BonusBasedOnReliations(() => { iteWaterLimit += 2; }, () => { iteWaterLimit += 1; }); 

        // Re-sorting by water lets the water pass pick different distilleries than the firewood
        // pass did.
        twoSideDistilleries.Sort((x, y) => x.GetWaterLeft().CompareTo(y.GetWaterLeft()));

        foreach (var distil in twoSideDistilleries)
        {
            if (iteWaterLimit <= 0)
            {
                break;
            }
            distil.AddWater(2, false);
            iteWaterLimit--;
        }


        int iteFireLimit= 3;

        BonusBasedOnReliations(() => { iteFireLimit += 2; }, () => { iteFireLimit += 1; });


        foreach (var item in allDistilleries)
        {
            if (iteFireLimit <= 0)
            {
                break;
            }
            if(item.HasMash() && item.GetFirewoodLeft() > 0 && item.GetWaterLeft() > 0)
            {
                Stove stove = item.GetStove();

                if (!item.IsProducingNow())
                {

                    // An idle distillery is started only when its stove has under 3600 burn time.
                    // A producing one just gets fuel, and both cases spend one unit.
                    if(stove.GetBurnTime < 3600f)
                    {
                        iteFireLimit--;
                        stove.OnStarted();
                        AddFuel(stove, item);
                    }
                }
                else
                {
                    iteFireLimit--;
                    AddFuel(stove, item);
                }
            }
        }
    }

    /// <summary>
    /// Moves between 1 and 2 units of firewood from the distillery into its stove. For example, 1.5
    /// left moves 1.5, and 4 left moves 2.
    /// </summary>
    private void AddFuel(Stove stove, Distillery dist)
    {
        float fuelToAdd = dist.GetFirewoodLeft();

        fuelToAdd = Mathf.Clamp(fuelToAdd, 1, 2);
        stove.AddFuel(fuelToAdd);
        dist.RemoveFirewood(fuelToAdd);
    }
}
