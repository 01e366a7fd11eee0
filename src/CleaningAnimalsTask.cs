/*
 * Cleans dirty tame livestock near home, with a budget of 8 animals plus the bonus. Each type list
 * from AnimalsManager is judged by its first animal, and wild, small or pet types are skipped as a
 * whole. Within the rest, each animal closer than _distanceHomeLimit whose dirt ratio is above 0.3
 * is cleaned and uses one unit of budget.
 */
using UnityEngine;

public class CleaningAnimalsTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Ceaned_Up_Animals";

    public override void CompleteTask()
    {
        int iteLimit = 8;

        Vector3 homePosition = AnimalsManager.Instance.HomePosition.position;
        BonusBasedOnReliations(() => { iteLimit += 2; }, () => { iteLimit += 1; });

        foreach (var dicElement in AnimalsManager.Instance.GetAnimalActiveLists)
        {
            if (iteLimit <= 0)
            {
                return;
            }
            // Empty lists are skipped here, so index 0 below always exists.
            if(dicElement.Value.Count == 0)
            {
                continue;
            }
            AIAnimal2_0 ai = dicElement.Value[0].GetComponent<AIAnimal2_0>();
            if (ai.IsWild)
            {
                continue;
            }
            if (ai.IsSmall || ai.IsPet)
            {
                continue;
            }

            foreach (var animal in dicElement.Value)
            {
                if (iteLimit <= 0)
                {
                    break;
                }
                if(Vector3.Distance(animal.transform.position, homePosition) >= _distanceHomeLimit)
                {
                    continue;
                }
                AIAnimal2_0 aiInAnimal = animal.GetComponent<AIAnimal2_0>();
                // Only animals whose Dirt-to-MaxDirt ratio is above 0.3 are cleaned. Cleaner
                // animals are left alone and use no budget.
                if(aiInAnimal.Dirt / AIAnimal2_0.MaxDirt > 0.3f)
                {
                    aiInAnimal.CleanAnimal(100f, false);
                    iteLimit--;
                }
            }
        }
    }
}
