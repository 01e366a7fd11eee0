/*
 * Holds one forest's cell IDs and, for each animal type, a cap and a current count that decide
 * whether another animal of that type fits. The constructor tags every listed cell with the forest
 * ID through WorldItemsManager. Both Init methods must run before any counter method, because
 * those methods index the dictionaries directly and would throw KeyNotFoundException for a type
 * that was never registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class Forest
{
    public int ID;
    public List<int> CellIDs;
    private const int _maxNumberOfForestAnimals = 5;
    public Dictionary<System.Type, int> _animalsAndMaxNumber = new Dictionary<System.Type, int>();
    public Dictionary<System.Type, int> _currentNumberOfAnimals = new Dictionary<System.Type, int>();
    public Forest(int forestID, List<int> IDs)
    {
        CellIDs = IDs;
        ID = forestID;
        foreach (int id in CellIDs)
        {
            WorldItemsManager.Instance.GetCellByID(id).SetForestID(forestID);
        }
    }
    public void InitForestWithMaxAnimalCap()
    {
        // Clearing first means a second call resets every cap to 5 instead of throwing on a
        // duplicate Add.
        _animalsAndMaxNumber.Clear();
        _animalsAndMaxNumber.Add(typeof(AIBoarV2), _maxNumberOfForestAnimals);
        _animalsAndMaxNumber.Add(typeof(AIRabbit), _maxNumberOfForestAnimals);
        _animalsAndMaxNumber.Add(typeof(AIFox), _maxNumberOfForestAnimals);
        _animalsAndMaxNumber.Add(typeof(AIDoe), _maxNumberOfForestAnimals);
        _animalsAndMaxNumber.Add(typeof(AIDeer), _maxNumberOfForestAnimals);

    }
    public void InitCurrentNumberOfAnimals()
    {
        _currentNumberOfAnimals.Clear();
        _currentNumberOfAnimals.Add(typeof(AIBoarV2), 0);
        _currentNumberOfAnimals.Add(typeof(AIRabbit), 0);
        _currentNumberOfAnimals.Add(typeof(AIFox), 0);
        _currentNumberOfAnimals.Add(typeof(AIDoe), 0);
        _currentNumberOfAnimals.Add(typeof(AIDeer), 0);
    }
    public void DecreaseCapOfAnimal(System.Type animalType)
    {
        // This lowers the cap, not the count; with a cap of 5 and four decreases, only one animal
        // of that type still fits.
        _animalsAndMaxNumber[animalType] -= 1;
    }
    public void DecreaseCurrentAnimals(System.Type animalType)
    {
        
        _currentNumberOfAnimals[animalType] -= 1;
    }
    public void AddAnimalToCurrentNumber(System.Type animalType)
    {
        _currentNumberOfAnimals[animalType] += 1;
    }
    public bool CheckSpaceForTypeOfAnimal(System.Type animalType)
    {
        // The comparison is strict, so with a cap of 5 and 5 animals present the result is false.
        if (_currentNumberOfAnimals[animalType] < _animalsAndMaxNumber[animalType])
        {
            return true;
        }
        return false;
    }
}
