/*
 * Tracks animals spawned at one grid cell's position. ActivateSpawner asks AnimalsManager to spawn
 * boars, foxes, does and stags there. ResetSpawner releases them again, updating their forest's
 * counts.
 */
using UnityEngine;

public class SpawnPositionBiom
{
    private AnimalsManager _animalsManager;

    public bool IsSpawningDone = false;
    public GameObject[] SpawnedAnimals;
    public int BiomID { get; set; }
    public Vector3 BiomPosition { get; set; }

    public SpawnPositionBiom(int biomID, Vector3 biomPosition)
    {
        // The manager is read at construction, so AnimalsManager must exist before a spawner is
        // created.
        _animalsManager = AnimalsManager.Instance;
        IsSpawningDone = false;
        BiomID = biomID;
        BiomPosition = biomPosition;
        // Fixed room for 50 animals; ResetSpawner skips null slots as empty.
        SpawnedAnimals = new GameObject[50];
    }

    public void ActivateSpawner()
    {
        _animalsManager.ActivateAnimalViaPositionSpawner(_animalsManager.ReturnAnimalByName("boar"), this, 6);
        _animalsManager.ActivateAnimalViaPositionSpawner(_animalsManager.ReturnAnimalByName("fox"), this, 6);
        _animalsManager.ActivateAnimalViaPositionSpawner(_animalsManager.ReturnAnimalByName("doe"), this, 6);
        _animalsManager.ActivateAnimalViaPositionSpawner(_animalsManager.ReturnAnimalByName("stag"), this, 6);
    }

    public void ResetSpawner()
    {
        System.Type animalType = null;
        // The forest is looked up once, before BiomID is cleared at the end.
        int forestCellID = GetForestIDByCellID();
        for (int i = 0; i < SpawnedAnimals.Length; i++)
        {
            if (SpawnedAnimals[i] == null)
                continue;
            
            animalType = SpawnedAnimals[i].GetComponent<AIAnimal2_0>().GetType();
            // Every released animal lowers its type's current count. Living ones go back to the
            // manager's buffer, while dead ones also lower the type's cap in that forest.
            _animalsManager.Forests[forestCellID].DecreaseCurrentAnimals(animalType);
            if (SpawnedAnimals[i].GetComponent<AIHealth>().StateHealth != AIHealth.HealthState.Dead)
            {
                _animalsManager.FindFreeSpotAnimalsReturnBufor(SpawnedAnimals[i]);
            }
            else
            {
                _animalsManager.Forests[forestCellID].DecreaseCapOfAnimal(animalType);
            }
            SpawnedAnimals[i] = null;
            
        }
        // -1 leaves the spawner with no cell assigned.
        BiomID = -1;
    }

    public int GetForestIDByCellID()
    {
        // A cell outside any forest is logged as an error, but its -1 ForestID is still returned.
        if(WorldItemsManager.Instance.Grid[BiomID].ForestID == -1)
            Debug.LogError("Its not the forest: cellID: " + BiomID);
        
        return WorldItemsManager.Instance.Grid[BiomID].ForestID;
    }
}
