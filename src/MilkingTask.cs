/*
 * Collects milk near home in three separate passes, each with its own budget and bonus. Cows give
 * 2 milk bottles each, with a budget of 6 plus bonus. Goats give 1 bottle each, with a budget of 3
 * plus bonus. Milker objects hand over their whole collected amount, with a budget of 4 plus
 * bonus. Only sources closer than _distanceHomeLimit to home that actually hold milk use budget,
 * and each is emptied once its milk reaches the storage container.
 */
using UnityEngine;


public class MilkingTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Milked";

    public override void CompleteTask()
    {
        Item pantry = WifeManager.Instance.GetStorage;
        AICowV2_0[] allCows = GameObject.FindObjectsOfType<AICowV2_0>();

        Vector3 homePosition = AnimalsManager.Instance.HomePosition.position;

        int cowIteLimit = 6;

        BonusBasedOnReliations(() => { cowIteLimit += 4; }, () => { cowIteLimit += 2; }); 

        foreach (var cow in allCows)
        {
            if(cowIteLimit <= 0)
            {
                break;
            }
            if(Vector3.Distance(cow.transform.position, homePosition) >= _distanceHomeLimit)
            {
                continue;
            }
            // A cow with milk but no bottle item is skipped, so it keeps its milk and costs
            // nothing.
            if (cow.HasMilk && cow.MilkBottleItemData != null)
            {
                pantry.ItemContainer.AddItemsFromData(cow.MilkBottleItemData, 2);
                cow.EmptyMilkCow();
                cowIteLimit--;
            }
        }

        AIGoat[] allGoats = GameObject.FindObjectsOfType<AIGoat>();

        int goatIteLimit = 3;

        BonusBasedOnReliations(() => { goatIteLimit += 2; }, () => { goatIteLimit += 1; });

        foreach (var goat in allGoats)
        {
            if (goatIteLimit <= 0)
            {
                break;
            }
            if (Vector3.Distance(goat.transform.position, homePosition) >= _distanceHomeLimit)
            {
                continue;
            }
            // Goats follow the cow rules but give one bottle instead of two.
            if (goat.HasMilk && goat.MilkBottleItemData != null)
            {
                pantry.ItemContainer.AddItemsFromData(goat.MilkBottleItemData, 1);
                goat.EmptyMilk();
                goatIteLimit--;
            }
        }

        Milker[] allMillers = GameObject.FindObjectsOfType<Milker>();

        int milkerLimit = 4;

        BonusBasedOnReliations(() => { milkerLimit += 2; }, () => { milkerLimit += 1; });

        foreach (var milker in allMillers)
        {
            if(milkerLimit <= 0)
            {
                break;
            }
            if (Vector3.Distance(milker.transform.position, homePosition) >= _distanceHomeLimit)
            {
                continue;
            }
            // The stored count becomes the item count, so a MilkCollected of 5 adds 5 items, and
            // then the counter is set back to 0.
            if (milker.MilkCollected > 0)
            {
                pantry.ItemContainer.AddItemsFromData(milker.MilkItemData, milker.MilkCollected);
                milker.MilkCollected = 0;
                milker.RefreshMaterials();
                milkerLimit--;
            }
        }
    }
}
