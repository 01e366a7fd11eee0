/*
 * Keeps a table of home animal prefabs by type, with one male, one female and one child prefab
 * each, and pairs living farm animals so that females get pregnant. DelayedSetup must run first.
 * It sets Instance, waits three frames, keeps only the active animal lists whose type matches a
 * prefab in the Home Animals category, and builds the prefab table. Lookups pick prefabs by type
 * and sex, falling back to the other sex when one is missing. CheckVariablesToPregnantAnimals
 * pairs animals only once until the checked flag is reset, and OnNewLife fires for each female
 * just before she is made pregnant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimalsBreedingManager {
    /// <summary>
    /// Prefab slots for one animal type; a slot is null when the category has no prefab in that
    /// role.
    /// </summary>
    public struct AnimalsSex {
        public Type AnimalType;

        public GameObject Male;
        public GameObject Female;
        public GameObject Child;
        public AnimalsSex(Type type, GameObject male, GameObject female, GameObject child) {
            AnimalType = type;
            Male = male;
            Female = female;
            Child = child;
        }
    }
    public Action<AIAnimal2_0> OnNewLife;

    List<AnimalsSex> _listOfAnimalsBySex = new List<AnimalsSex> ();
    /// <summary>
    /// Living farm animals by type, taken from DelayedSetup's argument; only types that have a home
    /// animal prefab are kept.
    /// </summary>
    Dictionary<Type, List<GameObject>> _listOfActiveFarmAnimals = new Dictionary<Type, List<GameObject>> ();

    public static AnimalsBreedingManager Instance;

    bool _alreadyChecked;

    public bool SetAlreadyChecked {
        set {
            _alreadyChecked = value;
        }
    }
    public bool GetAlreadyChecked {
        get {
            return _alreadyChecked;
        }
    }

    public IEnumerator DelayedSetup (Dictionary<Type, List<GameObject>> _activeAnimals) {
        Instance = this;
        // Yields three times, so the tables stay empty for the first three frames after the
        // coroutine starts.
        int numberOfFrames = 3;
        for (int i = 0; i < numberOfFrames; i++) {
            yield return 0;
        }
        List<GameObject> goHomeAnimals = SaveFileManager.Instance.LoadAssetsFromResource.GetAllGOFromCategory("Home Animals");
        foreach (KeyValuePair<Type, List<GameObject>> animalPair in _activeAnimals) {
            foreach (GameObject goHomeAnimal in goHomeAnimals) {
                // The break stops after the first match, so each type is added once; the keys come
                // from a dictionary, so Add never sees the same key twice.
                if (goHomeAnimal.GetComponent<AIAnimal2_0>().GetType() == animalPair.Key) {
                    _listOfActiveFarmAnimals.Add(animalPair.Key, animalPair.Value);
                    break;
                }
            }
        }

        SegregatePrefabAnimalsBySex();
    }

    void SegregatePrefabAnimalsBySex () {
        List<GameObject> homeAnimals = SaveFileManager.Instance.LoadAssetsFromResource.GetAllGOFromCategory("Home Animals");
        
        foreach (GameObject homeAnimal in homeAnimals) {
            AIAnimal2_0 homeAnimalAI = homeAnimal.GetComponent<AIAnimal2_0>();
            Type _animalType = homeAnimalAI.GetType();

            // AnimalsSex is a struct, so Find returns a copy, and the edited copy must be written
            // back at its index or the change is lost. A later prefab in the same role for the
            // same type replaces the earlier one.
            if (_listOfAnimalsBySex.Exists(x => x.AnimalType == _animalType)) {
                int index = _listOfAnimalsBySex.FindIndex(x => x.AnimalType == _animalType);
                AnimalsSex animalsSex = _listOfAnimalsBySex.Find(x => x.AnimalType == _animalType);
                // A child prefab is recorded as the child, whatever its sex.
                if (homeAnimalAI.IsChild)
                {
                    animalsSex.Child = homeAnimal;
                }
                else if (homeAnimalAI.GetSex == AIBasic.Sex.Female) {
                    animalsSex.Female = homeAnimal;
                } else {
                    animalsSex.Male = homeAnimal;
                }
                _listOfAnimalsBySex[index] = animalsSex;
            } else {
                AnimalsSex newMaleAndFemale = new AnimalsSex(homeAnimalAI.GetType(), null, null, null);
                if (homeAnimalAI.IsChild) {
                    newMaleAndFemale.Child = homeAnimal;
                } else if (homeAnimalAI.GetSex == AIBasic.Sex.Female) {
                    newMaleAndFemale.Female = homeAnimal;
                } else {
                    newMaleAndFemale.Male = homeAnimal;
                }
                _listOfAnimalsBySex.Add(newMaleAndFemale);
            }
        }
    }

    public GameObject RandomizeSexByType (Type type) {
        int index = _listOfAnimalsBySex.FindIndex(x => x.AnimalType == type);
        // Returns null for an unknown type; if both sex slots are null, the result is null too.
        if (index == -1) {
            Debug.Log("AnimalBreedingManager." + "There is no home animal in base with this type: " + type);
            return null;
        }

        // Random.Range with integer arguments excludes the upper bound, so this is an even pick
        // between 0 and 1. The chosen sex falls back to the other when its prefab is missing.
        if (UnityEngine.Random.Range(0, 2) == 0) //0 is man, 1 is woman
        {
            AnimalsSex tempAnimalSex = _listOfAnimalsBySex[index];
            if (tempAnimalSex.Male == null) {
                return tempAnimalSex.Female;
            }
            return tempAnimalSex.Male;
        }
        else {
            AnimalsSex tempAnimalSex = _listOfAnimalsBySex[index];
            if (tempAnimalSex.Female == null) {
                return tempAnimalSex.Male;
            }
            return tempAnimalSex.Female;
        }
    }

    public GameObject GetPrefabBySexAndType (Type type, AIBasic.Sex s) {
        int index = _listOfAnimalsBySex.FindIndex(x => x.AnimalType == type);
        if (index == -1) {
            Debug.Log("AnimalBreedingManager." + "There is no home animal in base with this type: " + type);
            return null;
        }

        // Any sex other than Male takes the female branch.
        if (s == AIBasic.Sex.Male) {
            AnimalsSex tempAnimalSex = _listOfAnimalsBySex[index];
            if (tempAnimalSex.Male == null) {
                return tempAnimalSex.Female;
            }
            return tempAnimalSex.Male;
        }
        else {
            AnimalsSex tempAnimalSex = _listOfAnimalsBySex[index];
            if (tempAnimalSex.Female == null) {
                return tempAnimalSex.Male;
            }
            return tempAnimalSex.Female;
        }
    }

    /// <summary>
    /// Runs only once until ResetAlreadyCkecked or SetAlreadyChecked clears the flag; AIFluffy
    /// lists are skipped here.
    /// </summary>
    public void CheckVariablesToPregnantAnimals()
    {
        if (_alreadyChecked) {
            return;
        }
        _alreadyChecked = true;

        foreach (KeyValuePair<Type,List<GameObject>> item in _listOfActiveFarmAnimals)
        {
            if (item.Key == typeof(AIFluffy)) continue;
            CheckListOfAnimals(item.Value);
        }
    }

    public GameObject GetChildPrefab(AIAnimal2_0 ai)
    {
       // List.Find returns a default AnimalsSex when no entry matches, so an unknown type gives
       // null rather than an error.
       return _listOfAnimalsBySex.Find(x => x.AnimalType == ai.GetType()).Child;
    }

    public GameObject GetFemalePrefab(AIAnimal2_0 ai)
    {
        return _listOfAnimalsBySex.Find(x => x.AnimalType == ai.GetType()).Female;
    }

    void CheckListOfAnimals(List<GameObject> animals) {
        foreach (GameObject animal in animals) {
            if (animal == null) continue;
            AIAnimal2_0 aiMale = animal.GetComponent<AIAnimal2_0>();
            AIHealth healthMale = animal.GetComponent<AIHealth>();

            AnimalsSex animalType = _listOfAnimalsBySex.Find(x => x.AnimalType == aiMale.GetType());
            // Types with no child prefab are skipped, except AIFluffy and AIChickenV2, which pass
            // even without one.
            if (aiMale.GetType() != typeof(AIFluffy) && aiMale.GetType() != typeof(AIChickenV2) && animalType.Child == null) continue;

            if (aiMale.IsChild) continue;
            // CheckHealth returns true for a dead or starving animal, so true here means skip.
            if (CheckHealth(healthMale)) continue;
            if (aiMale.GetSex != AIBasic.Sex.Male) continue;
            AIAnimal2_0 femaleAnimal = null;

            // The same list is searched for the first eligible female in list order, and the
            // 50-unit distance check applies only to that one female.
            femaleAnimal = CheckFemales(animals);

            if (femaleAnimal && Vector3.Distance(animal.transform.position, femaleAnimal.transform.position) < 50f) {
                OnNewLife?.Invoke(femaleAnimal);
                femaleAnimal.GetPregnant();

            }
        }
    }

    /// <summary>
    /// Returns the first female that is adult, alive, not starving, not pregnant and past her
    /// recovery time, or null if there is none.
    /// </summary>
    AIAnimal2_0 CheckFemales(List<GameObject> animals)
    {
        foreach (GameObject animal in animals)
        {
            if (animal == null) continue;
            AIAnimal2_0 femaleAI = animal.GetComponent<AIAnimal2_0>();
            AIHealth healthFemale = animal.GetComponent<AIHealth>();

            if (femaleAI.IsChild) continue;
            if (CheckHealth(healthFemale)) continue;
            if (femaleAI.GetSex != AIBasic.Sex.Female) continue;
            if (femaleAI.GetIsPregnant) continue;
            if (!femaleAI.CheckRecoveryTime()) continue;

            return femaleAI;
        }

        return null;
    }

    public bool CheckHealth(AIHealth health) {

        
            if (health.StateHealth == AIHealth.HealthState.Dead) return true;
        
            if (health.IsStarving()) return true;

        return false;
    }

    public void ResetAlreadyCkecked()
    {
        _alreadyChecked = false;
    }
}
