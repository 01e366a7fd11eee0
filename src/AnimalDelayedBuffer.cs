/*
 * Pools animal GameObjects by name and tracks, for each entry, whether it is handed out, whether
 * it is blocked after death, and when it died. GetAnimalByName hands out a pooled object and marks
 * it taken. ReturnAnimal parks the object back under this transform, inactive, and rebuilds it
 * from the prefab if it was lost. Save data holds one record per list entry in list order, and
 * loading maps records back by index, so the list order must match between saving and loading.
 * Sleeping in bed respawns any animal dead for more than 190 days.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimalDelayedBuffer : MonoBehaviour, ISaveManager,IOnPlayerSleepListener
{
    #region Variables

    [SerializeField]
    private List<AnimalByString> _listOfAnimals = new List<AnimalByString>();
    public List<AnimalByString> ListOfAnimals => _listOfAnimals;

    public (int,int) LoadedSeasonID { get; set; } =(-1, -1);

    #endregion

    #region MonoBehaviour methods

    void Awake()
    {
        Instance = this;
    }

    #endregion

    #region Get and Return Animal methods

    /// <summary>
    /// Returns null when the name is missing, taken or blocked; only the first entry with a
    /// matching name is considered.
    /// </summary>
    public GameObject GetAnimalByName(string name)
    {
        int indexInList = -1;
        for (int i = 0; i < _listOfAnimals.Count; i++)
        {
            if (_listOfAnimals[i].AnimalName == name)
            {
                indexInList = i;
                break;
            }
        }
        if (indexInList == -1)
        {
            Debug.Log("Animal Delayed Buffer:Get: I cant find Animal with name: " + name);
            return null;
        }
        if (_listOfAnimals[indexInList].Taken) return null;
        if (_listOfAnimals[indexInList].Blocked) return null;
        // AnimalByString is a struct, so the list element is copied, changed and written back;
        // assigning Taken through the list indexer would not compile.
        AnimalByString temp;
        temp = _listOfAnimals[indexInList];
        temp.Taken = true;
        _listOfAnimals[indexInList] = temp;
        return temp.Animalgo;
    }
    public void ReturnAnimal(string name)
    {
        if (QuitManager.GetIsApplicationQuitting) return;

        int indexInList =-1;
        for(int i =0; i < _listOfAnimals.Count; i++)
        {
            if (_listOfAnimals[i].AnimalName == name)
            {
                indexInList = i;
                break;
            }
        }
        if(indexInList == -1)
        {
            Debug.Log("Animal Delayed Buffer:Return: I cant find Animal with name: " + name);
            return;
        }
        AnimalByString temp;
        temp = _listOfAnimals[indexInList];
        if (temp.Animalgo == null)
        {
            // If the object was destroyed or cleared at death, a new one is built from the prefab,
            // so the entry holds an object again after a return.
            temp.Animalgo = Instantiate(temp.Prefab);
        }
        temp.Animalgo.transform.SetParent(transform);
        temp.Animalgo.SetActive(false);
        temp.Animalgo.transform.localPosition = Vector3.zero;
        temp.Taken = false;
        _listOfAnimals[indexInList] = temp;
    }



    /// <summary>
    /// Marks the first matching entry as dead: stores the date, blocks it from GetAnimalByName and
    /// drops the object reference, so saving writes a bodyNull record for it.
    /// </summary>
    public void SetDeadDateByString(string animalsName,DateTime date)
    {
        for (int i = 0; i < _listOfAnimals.Count; i++)
        {
            AnimalByString temp = _listOfAnimals[i];
            if (temp.AnimalName == animalsName)
            {
                temp.DeathDate = date;
                temp.Blocked = true;
                temp.Animalgo = null;
                _listOfAnimals[i] = temp;
                return;
            }
        }
    }

    /// <summary>
    /// Checks whether animals are at danger
    /// </summary>
    /// <returns>True if there is any dangerous animal in near</returns>
    public bool CheckNearBears()
    {
        // Returns true as soon as any active bear whose AIHealth is not Dead is within 50 units of
        // the player.
        foreach(AnimalByString abs in _listOfAnimals)
        {
            GameObject temp = abs.Animalgo;
            if (temp != null && temp.activeSelf && temp.GetComponent<AIBear>() &&
                temp.GetComponent<AIHealth>().StateHealth != AIHealth.HealthState.Dead
                && Vector3.Distance(Player.Instance.transform.position, temp.transform.position) < 50)
            {
                return true;
            }

        }

        return false;
    }
    #endregion

    #region ISaveManager inteface methods
    public string SaveInformation()
    {
        string toReturn = null;
        // Records are separated by ^ and fields by _; every loop step appends ^, and the trailing
        // one is trimmed after the loop. Example: a live animal at 80 HP followed by a body-less
        // dead one gives alive_80^bodyNull_day_month_year.
        for (int i = 0; i < ListOfAnimals.Count; i++, toReturn += "^")
        {
            GameObject temp = ListOfAnimals[i].Animalgo;
            if (temp == null)
            {
                toReturn += "bodyNull_";
                int day = ListOfAnimals[i].DeathDate.Day;
                int month = ListOfAnimals[i].DeathDate.Month;
                int year = ListOfAnimals[i].DeathDate.Year;
                toReturn += day + "_" + month + "_" + year;
            }
            else if (temp.GetComponent<AIHealth>().HP == 0 || ListOfAnimals[i].Blocked)
            {
                AnimalDead divecopy = temp.GetComponent<AnimalDead>();

                toReturn += "deadBody_";
                toReturn += $"{divecopy.IsHarvested}_";
                toReturn += $"{divecopy.DeadItemData.Name}_";

                toReturn += $"{temp.transform.position.x}_";

                toReturn += $"{temp.transform.position.y}_";

                toReturn += $"{temp.transform.position.z}_";

                toReturn += $"{temp.transform.rotation.eulerAngles.x}_";

                toReturn += $"{temp.transform.rotation.eulerAngles.y}_";

                toReturn += $"{temp.transform.rotation.eulerAngles.z}_";

                int day = ListOfAnimals[i].DeathDate.Day;
                int month = ListOfAnimals[i].DeathDate.Month;
                int year = ListOfAnimals[i].DeathDate.Year;
                toReturn += day + "_" + month + "_" + year;
            }
            else
            {
                AIHealth health = temp.GetComponent<AIHealth>();

                toReturn += "alive_";
                toReturn += $"{health.HP}";
            }

        }
        toReturn = toReturn.Remove(toReturn.Length - 1, 1);
        return toReturn;
    }
    public void LoadInformation(string info)
    {
        // Record i updates _listOfAnimals[i], so the save string and the list must have the same
        // order.
        string[] animalInfo = info.Split('^');
        for (int i = 0; i < animalInfo.Length; i++)
        {
            string[] oneAnimal = animalInfo[i].Split('_');
            if (oneAnimal[0] == "bodyNull")
            {
                AnimalByString temp = _listOfAnimals[i];
                temp.Blocked = true;
                int day = int.Parse(oneAnimal[1]);
                int month = int.Parse(oneAnimal[2]);
                int year = int.Parse(oneAnimal[3]);
                // DateTime takes year, month and day, the reverse of the saved day_month_year
                // order.
                temp.DeathDate = new DateTime(year, month, day);
                if (temp.Animalgo)
                {
                    Destroy(temp.Animalgo);
                }
                _listOfAnimals[i] = temp;
            }
            else if (oneAnimal[0] == "deadBody")
            {
                AnimalByString temp = _listOfAnimals[i];
                temp.Blocked = true;
                int n = oneAnimal.Length;
                // The date is read from the last three fields, so the variable-length middle of
                // the record cannot shift it; the harvest, name and transform fields are not read
                // here.
                int day = int.Parse(oneAnimal[n - 3]);
                int month = int.Parse(oneAnimal[n - 2]);
                int year = int.Parse(oneAnimal[n - 1]);
                temp.DeathDate = new DateTime(year, month, day);
                _listOfAnimals[i] = temp;
            }
            else if (oneAnimal[0] == "alive")
            {
                // A live record needs its entry to already hold an object; HP is parsed as an int.
                AIHealth toSet = _listOfAnimals[i].Animalgo.GetComponent<AIHealth>();

                int hp = int.Parse(oneAnimal[1]);
                toSet.SetHP(hp);
            }
        }

    }
    public void PostLoad()
    {
    }
    #endregion

    #region Sleeping interface methods
    public void OnSleep(bool bInBed)
    {
        if (bInBed)
        {
            for (int i = 0; i < _listOfAnimals.Count; i++)
            {
                AnimalByString temp = _listOfAnimals[i];
                // Year 1 is the empty date set by the constructor and by the respawn below, and it
                // is also default(DateTime); any other year means the animal died.
                if(temp.DeathDate.Year != 1)
                {
                    // Example: an animal dead for 191 days of game time respawns when the player
                    // sleeps in bed; one dead for exactly 190 days does not.
                    if((TimeController.Instance.CurrentDate - temp.DeathDate).TotalDays > 190)
                    {
                        temp.Taken = false;
                        temp.Blocked = false;
                        // The fresh instance replaces the stored reference; this method does not
                        // destroy the previous object.
                        temp.Animalgo = Instantiate(temp.Prefab);
                        temp.Animalgo.SetActive(false);
                        temp.Animalgo.transform.SetParent(transform);
                        temp.DeathDate = new DateTime(1,1,1);
                        _listOfAnimals[i] = temp;
                    }
                }
            }
        }
    }

    public void OnGetUp()
    {
    }

    public void OnSit()
    {
    }

    #endregion


    #region Structs

    /// <summary>
    /// Unity serializes only the fields, so entries created in the inspector start with default
    /// DeathDate, Taken and Blocked, which is year 1 and false.
    /// </summary>
    [Serializable]
    public struct AnimalByString
    {
        public GameObject Animalgo;
        public GameObject Prefab;
        //just for easier adding from inspector 
        public string AnimalName;
        public DateTime DeathDate { get; set; }
        public bool Taken { get; set; }
        public bool Blocked { get; set; }


        public AnimalByString(GameObject go, GameObject prefab, string name, bool taken = false,bool blocked = false) 
        { 
            Animalgo = go; 
            AnimalName = name; 
            Taken = taken; 
            Prefab = prefab;
            Blocked = blocked;
            DeathDate = new DateTime(1, 1, 1);
        }

        //DeathDate = commonly known as "empty"
    }
    #endregion
    #region Properties

    /// <summary>
    /// Set in Awake; the last instance to wake is the one other code reaches.
    /// </summary>
    public static AnimalDelayedBuffer Instance;

    #endregion
}
