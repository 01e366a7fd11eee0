/*
 * Moves tame livestock near home into empty animal pens, with a budget of 30 placements plus the
 * bonus. CompleteTask walks AnimalsManager's lists, one per type, and uses each list's first
 * animal to decide whether the whole type is wild. It hands each nearby animal to
 * CheckAnimalHealth, which sorts the pens by distance to that animal and places it in the nearest
 * free pen under 50 units away. iteLimit is shared by ref, so only successful placements use up
 * budget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AnimalsToBoxTask : TaskWife
{

    protected override string _nameOfTask => "Wife_Animals_Box";


    public override void CompleteTask()
    {
        int iteLimit = 30;

        BonusBasedOnReliations(() => { iteLimit += 12; }, () => { iteLimit += 6; });

        Vector3 homePos = AnimalsManager.Instance.HomePosition.position;

        // The pens are found once per completion, and CheckAnimalHealth re-sorts this same array
        // in place for every animal.
        AnimalPen[] pens = GameObject.FindObjectsOfType<AnimalPen>();

        foreach (var largeDic in AnimalsManager.Instance.GetAnimalActiveLists)
        {
            // The budget is checked before each type list, and once placements have used it up the
            // whole task ends.
            if (iteLimit <= 0)
            {
                return;
            }
            AIAnimal2_0 aiAnimal;

            // A true result means the list is empty or its first entry is null, so that type is
            // skipped. Otherwise element 0's wild flag stands for the whole list.
            if (CheckFirstElement(largeDic, out aiAnimal))
            {
                continue;
            }
            if (!aiAnimal.IsWild)
            {
                
                foreach (var animal in largeDic.Value)
                {
                    if (iteLimit <= 0)
                    {
                        break;
                    }

                    // Animals at or beyond _distanceHomeLimit from home are left where they are
                    // and cost nothing.
                    if (Vector3.Distance(animal.transform.position, homePos) >= _distanceHomeLimit)
                    {
                        continue;
                    }

                    var (ai, health) = GetAIAndHealthFromAnimal(animal);

                    // iteLimit is passed by ref, so a placement inside the helper lowers the
                    // budget this loop checks.
                    CheckAnimalHealth(health, ai, pens, ref iteLimit);

                }
            }
        }
    }

    /// <summary>
    /// Returns true to mean skip: either the list is empty or its first entry is null, which is
    /// also logged as an error. Otherwise it returns false with ai taken from the first object's
    /// AIAnimal2_0 component.
    /// </summary>
    private bool CheckFirstElement(KeyValuePair<System.Type, List<GameObject>> entry, out AIAnimal2_0 ai)
    {
        ai = null;
        if (entry.Value.Count == 0)
        {
            return true;
        }

        GameObject firtstElement = entry.Value[0];
        if (firtstElement == null)
        {
            Debug.LogError($"First element of type: {entry.Key} is null");
            return true;
        }
        ai = firtstElement.GetComponent<AIAnimal2_0>();

        return false;
    }

    /// <summary>
    /// AIHealth is read through the AIAnimal2_0 component, so the GameObject is expected to carry
    /// one.
    /// </summary>
    private (AIAnimal2_0, AIHealth) GetAIAndHealthFromAnimal(GameObject go)
    {
        AIAnimal2_0 aiAnimal = go.GetComponent<AIAnimal2_0>();

        AIHealth health = aiAnimal.GetComponent<AIHealth>();

        return (aiAnimal, health);
    }

    /// <summary>
    /// Only an animal that is healthy, enabled, not small, not a pet and in Normal or
    /// StayStillCauseOfDistance mode is placed. Every other case returns with iteLimit unchanged.
    /// </summary>
    private void CheckAnimalHealth(AIHealth health, AIAnimal2_0 aiHandler, AnimalPen[] animalPens, ref int iteLimit)
    {
        if(health.StateHealth == AIHealth.HealthState.Healthy && !aiHandler.IsSmall && !aiHandler.IsPet)
        {
            if (!aiHandler.enabled)
            {
                return;
            }
            if (aiHandler.Mode == AIAnimal2_0.SystemMode.Normal || aiHandler.Mode == AIAnimal2_0.SystemMode.StayStillCauseOfDistance )
            {
                Vector3 posOfAnimal = aiHandler.transform.position;

                // Sorting nearest first makes the first pen that qualifies the closest one. For
                // example, pens at 40 and 20 units are visited in the order 20, then 40.
                Array.Sort(animalPens, (a1, a2) =>
                {

                    float a = Vector3.Distance(posOfAnimal, a1.transform.position);
                    float b = Vector3.Distance(posOfAnimal, a2.transform.position);


                    return a.CompareTo(b);

                });

                foreach (var pen in animalPens)
                {
                    float dist = Vector3.Distance(posOfAnimal, pen.transform.position);
                    // A pen must report IsEmpty and be under 50 units away. If CheckNothingInBox
                    // fails, the loop moves on to the next nearest pen.
                    if (pen.IsEmpty && dist < 50f)
                    {
                        if (!pen.CheckNothingInBox())
                        {
                            continue;
                        }
                        pen.SetArtificialAnimal(aiHandler);
                        // Each placement costs one unit of budget, and break keeps the animal from
                        // being put in a second pen.
                        iteLimit--;

                        break;
                    }
                }
            }
            return;
        }
    }
}
