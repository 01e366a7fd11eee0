/*
 * Shears sheep near the animals' home position and adds their wool to the wife's storage. It stops
 * after a relation-based number of successful shearings.
 */
using UnityEngine;

public class SheepShearingTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Sheep_Sheared";

    public override void CompleteTask()
    {
        // The base is 6 shearings. Cordial relations raise it to 9 and friendly relations raise it
        // to 7.
        int iteLimit = 6;

        BonusBasedOnReliations(
        cordial: () => iteLimit = iteLimit + 3,
        friendly: () => iteLimit++);

        var homePos = AnimalsManager.Instance.HomePosition.position;
        var wifeChest = WifeManager.Instance.GetStorage;
        var sheepies = FindObjectsOfType<AISheep>();
        ItemData wool = SaveFileManager.Instance.GetItemDataByString("Wool");

        foreach (var sheepie in sheepies)
        {
            if (iteLimit <= 0)
                break;
            
            // The radius is the inherited 150-unit home limit.
            if(Vector3.Distance(sheepie.transform.position, homePos) < _distanceHomeLimit)
            {
                int woolSheared = sheepie.WifeShearing();
                // Only sheep that yield wool use up a slot, so a sheep that returns 0 does not
                // count against the limit.
                if(woolSheared != 0)
                {
                    iteLimit--;
                    wifeChest.ItemContainer.AddItemsFromData(wool, woolSheared);
                }
            }
        }
    }
}
