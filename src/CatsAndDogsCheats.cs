/*
 * Spawns dog and cat prefabs just ahead of the player. Each menu entry calls a small wrapper that
 * passes a prefab name to SpawnDog, which handles cats as well. SpawnDog creates the prefab under
 * DynamicsHolder, then casts a ray straight down from high above the spawn point onto the terrain
 * and places the pet there.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatsAndDogsCheats : CheatCategory
{
    public override string GetNameOfCategory => "Cats and dogs";

    public override List<(string, System.Action)> ReturnActions()
    {
        List<(string, System.Action)> voidList = new List<(string, System.Action)>();

        voidList.Add(("Border collie", SpawnCollie));
        voidList.Add(("Doberman", SpawnDoberman));
        voidList.Add(("Husky", SpawnHusky));
        voidList.Add(("Shepherd", SpawnShepherd));
        voidList.Add(("Labrador", SpawnLabrador));

        // The cat entries reuse SpawnDog, so only the prefab key tells them apart from the dogs.
        voidList.Add(("Cat black", SpawnCatBlack));
        voidList.Add(("Cat red", SpawnCatRed));
        voidList.Add(("Cat gray", SpawnCatGray));
        voidList.Add(("Cat white", SpawnCatWhite));

        return voidList;
    }


    void SpawnCollie()
    {
        SpawnDog("Dog_Collie");
    }

    void SpawnDoberman()
    {
        SpawnDog("Dog_Doberman");
    }
    void SpawnHusky()
    {
        SpawnDog("Dog_Husky");
    }

    void SpawnShepherd()
    {
        SpawnDog("Dog_Shepherd");
    }


    void SpawnLabrador()
    {
        SpawnDog("Dog_Labrador");
    }

    void SpawnCatBlack()
    {
        SpawnDog("Cat_Black");
    }
    void SpawnCatRed()
    {
        SpawnDog("Cat_Red");
    }

    void SpawnCatGray()
    {
        SpawnDog("Cat_Gray");
    }

    void SpawnCatWhite()
    {
        SpawnDog("Cat_White");
    }

    void SpawnDog(string sName)
    {
        // The object is created and parented before the raycast. If the ray finds no terrain, it
        // stays where Instantiate put it.
        GameObject dog = GameObject.Instantiate(SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName(sName),DynamicsHolder.Instance.transform);
        // transform.forward has unit length, so the spawn point is one unit in front of the
        // player.
        Vector3 spawnpos = Player.Instance.transform.position + Player.Instance.transform.forward;
        // Moving the start to y = 500 puts the ray above the ground. With a range of 1000 it can
        // reach down to y = -500.
        spawnpos.y = 500f;

        Ray raystate = new Ray(spawnpos, Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(raystate, out hit, 1000f, LayerMask.GetMask("Terrain")))
        {
            // Lifts the pet half a unit above the hit point, so ground at y = 12 places it at y =
            // 12.5.
            dog.transform.position = hit.point + (Vector3.up * 0.5f);
        }
    }
}
