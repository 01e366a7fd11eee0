/*
 * Moves Gunk objects in the scene into ManureContainers, with a budget of 40 attempts plus the
 * bonus. The first Gunk's ItemData decides which containers accept the load. Each accepting
 * container is filled from the end of the list until it is full or the budget runs out. Accepted
 * pieces leave the list so later containers do not get them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class CollectDungTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Collected_Dung";

    public override void CompleteTask()
    {
        int iteLimit = 40;

        BonusBasedOnReliations(() => { iteLimit += 20; }, () => { iteLimit += 10; });

        List<Gunk> allGunks = GameObject.FindObjectsOfType<Gunk>().ToList();

        // With no Gunk there is nothing to move, and allGunks[0] below would not exist.
        if(allGunks.Count == 0)
        {
            return;
        }

        List<ManureContainer> allContainers = GameObject.FindObjectsOfType<ManureContainer>().ToList();



        ItemData itemData = allGunks[0].ItemData;

        foreach (var container in allContainers)
        {
            if (container.CanAccept(itemData))
            {
                // Walking backwards keeps RemoveAt from shifting indices that have not been
                // visited yet.
                for (int i = allGunks.Count - 1; i >= 0; i--)
                {
                    if (iteLimit <= 0 || container.IsFull)
                    {
                        break;
                    }
                    allGunks[i].DisableAudioAndParticles = true;

                    if (container.FillWith(allGunks[i]))
                    {
                        allGunks.RemoveAt(i);
                    }
                    // The budget drops on every attempt, even when FillWith refuses the piece.
                    iteLimit--;
                }    
            }
        }
    }
}
