/*
 * Developer cheat actions for forest animals: eight of them spawn one animal prefab each, and one
 * adds five animal-head shield items to the player's inventory. Each spawn instantiates the prefab
 * under DynamicsHolder, drops it onto the terrain just in front of the player and then sets its AI
 * to stand still. The category's menu reads the list from ReturnActions, so each entry's label is
 * the method's own name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registered like the other CheatCategory classes, with a fixed category title and a list of
/// label/action pairs.
/// </summary>
public class ForestAnimalCheats : CheatCategory
{
    public override string GetNameOfCategory
    {
        get { return "Forest Animals"; }
    }

    /// <summary>
    /// A new list is built on each call, so whoever calls this gets fresh delegates bound to this
    /// instance, in the order shown.
    /// </summary>
    public override List<(string, Action)> ReturnActions()
    {
        return new()
        {
            (nameof(SpawnBoar), SpawnBoar),
            (nameof(SpawnWhiteBoar), SpawnWhiteBoar),
            (nameof(SpawnBear), SpawnBear),
            (nameof(SpawnFox), SpawnFox),
            (nameof(SpawnWhiteFox), SpawnWhiteFox),
            (nameof(SpawnDeerStag), SpawnDeerStag),
            (nameof(SpawnWhiteDeerStag), SpawnWhiteDeerStag),
            (nameof(SpawnDeerDoe), SpawnDeerDoe),
            (nameof(SpawnAnimalHeadsInEq), SpawnAnimalHeadsInEq)
        };
    }

    /// <summary>
    /// Every spawn method repeats these same steps and differs only in the prefab name it looks up.
    /// </summary>
    private void SpawnBoar()
    {
        // Instantiating with a parent keeps the prefab's own position as a local offset under
        // DynamicsHolder, and the animal stays there if the raycast below finds no terrain.
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Boar"),
            DynamicsHolder.Instance.transform
        );
        // Adding the forward vector puts the spawn point one unit ahead of the player on the
        // horizontal plane, or less when the player looks up or down.
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        // Raising the origin to height 500 lets the ray start above any terrain. For example, a
        // player at (10, 3, 20) facing +z gives an origin of (10, 500, 21).
        rayOrigin.y = 500;

        // The ray points straight down and is 1000 long, so it covers heights from 500 down to
        // -500. The mask counts only colliders on the Terrain layer, so buildings and props under
        // the spot are passed through.
        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            // The half-unit lift places the animal just above the ground. In the example, a hit at
            // y = 3 puts the animal at (10, 3.5, 21).
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        // StayStill is set after placement, whether or not the raycast hit anything.
        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    private void SpawnWhiteBoar()
    {
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("BoarWhite"),
            DynamicsHolder.Instance.transform
        );
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        rayOrigin.y = 500;

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    private void SpawnBear()
    {
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Bear"),
            DynamicsHolder.Instance.transform
        );
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        rayOrigin.y = 500;

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    private void SpawnFox()
    {
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Fox"),
            DynamicsHolder.Instance.transform
        );
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        rayOrigin.y = 500;

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    private void SpawnWhiteFox()
    {
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("FoxWhite"),
            DynamicsHolder.Instance.transform
        );
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        rayOrigin.y = 500;

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    private void SpawnDeerStag()
    {
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DeerStag"),
            DynamicsHolder.Instance.transform
        );
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        rayOrigin.y = 500;

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    private void SpawnWhiteDeerStag()
    {
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DeerStagWhite"),
            DynamicsHolder.Instance.transform
        );
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        rayOrigin.y = 500;

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    private void SpawnDeerDoe()
    {
        GameObject animalObject = UnityEngine.Object.Instantiate(
            SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DeerDoe"),
            DynamicsHolder.Instance.transform
        );
        Vector3 rayOrigin = Player.Instance.transform.position + Player.Instance.transform.forward;
        rayOrigin.y = 500;

        if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 1000,
            LayerMask.GetMask("Terrain")))
        {
            animalObject.transform.position = hit.point + Vector3.up * 0.5f;
        }

        animalObject.GetComponent<AIAnimal2_0>().Mode = AIAnimal2_0.SystemMode.StayStill;
    }

    /// <summary>
    /// Nothing is spawned here. Each of the five shield items is looked up by name and added once
    /// through AddItemToInventory, in the order of the lookups.
    /// </summary>
    private void SpawnAnimalHeadsInEq()
    {
        var doedata = SaveFileManager.Instance.GetItemDataByString("DeerDoe_Shield");
        var beardata = SaveFileManager.Instance.GetItemDataByString("Bear_Shield");
        var boardata = SaveFileManager.Instance.GetItemDataByString("Boar_Shield");
        var stagdata = SaveFileManager.Instance.GetItemDataByString("DeerStag_Shield");
        var foxdata = SaveFileManager.Instance.GetItemDataByString("Fox_Shield");
        // A single inventory reference is used for all five additions. A repeated call adds a
        // further copy of each item.
        var Inventory = Player.Instance.Inventory;
        Inventory.AddItemToInventory(doedata);
        Inventory.AddItemToInventory(beardata);
        Inventory.AddItemToInventory(boardata);
        Inventory.AddItemToInventory(stagdata);
        Inventory.AddItemToInventory(foxdata);
    }
}
