/*
 * A doghouse building that checks ground clearance at its own sample points and stores in its save
 * string which sleeping dog uses it. On save, it searches a sphere near its sleeping spot for
 * animals and appends the save ID of each dog sleeping at that spot, or writes Empty if there is
 * none. On load, it repeats the search and forces the animal whose ID equals the parsed string
 * back to sleep there.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoghouseBuilding : Building
{
    [SerializeField]
    private List<Transform> _pointsToCheckGround;

    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);

        _distanceFromGround = new List<float>(new float[_pointsToCheckGround.Count]);
    }

    public override void UpdateInActivity(bool snapped)
    {
        base.UpdateInActivity(snapped);
        _validHeight = CheckGround(_pointsToCheckGround, 1f, false);
    }

    public override string GiveAdditionalInfoForSave()
    {
        // Stays null unless a matching dog is found, which is what selects the Empty marker below.
        string savedAnimalsOnThisBuildingNames = null;
        PlaceToSleep placeToSleep = GetComponentInChildren<PlaceToSleep>();

        List<AIAnimal2_0> animals = DetectAnimalsForSave(placeToSleep.transform);
        foreach (var animal in animals)
        {
            // True when the animal's runtime type is AIDog itself or a type AIDog derives from.
            if (animal.GetType().IsAssignableFrom(typeof(AIDog)))
            {
                if (animal.CurrentStateType == typeof(SleepState) && animal.PlaceToSleep == placeToSleep)
                {
                    savedAnimalsOnThisBuildingNames += animal.SaveID;
                }
            }
        }


        if (savedAnimalsOnThisBuildingNames == null)
        {
            savedAnimalsOnThisBuildingNames = "Empty";
        }

        return savedAnimalsOnThisBuildingNames;
    }

    private List<AIAnimal2_0> DetectAnimalsForSave(Transform whereActivateAnimal)
    {
        // The sphere is centred one unit above the sleeping spot, has radius 2, and also returns
        // trigger colliders on the Animal layer.
        Vector3 whereFindingPosition = whereActivateAnimal.position + Vector3.up * 1f;
        int animalLayer = LayerMask.GetMask("Animal");
        Collider[] overlapAnimals = Physics.OverlapSphere(whereFindingPosition, 2f, animalLayer, QueryTriggerInteraction.Collide);

        List<AIAnimal2_0> animals = new List<AIAnimal2_0>();
        foreach (var collider in overlapAnimals)
        {
            AIAnimal2_0 animalToCheck = collider.GetComponent<AIAnimal2_0>();
            if (animalToCheck)
            {
                animals.Add(animalToCheck);
            }
        }

        return animals;
    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
        if (info == "Empty")
            return;

        // Inactive children are searched here too, unlike the lookup on save.
        PlaceToSleep placeToSleep = GetComponentInChildren<PlaceToSleep>(true);

        List<AIAnimal2_0> animals = DetectAnimalsForSave(placeToSleep.transform);

        int idOfAnimal = Utils.StringToInt(info);

        AIAnimal2_0 animalToPlace = animals.Find(x => x.SaveID == idOfAnimal);

        if (animalToPlace != null)
        {
            animalToPlace.ForceSleep(placeToSleep);
        }
    }
}
