/*
 * Marks a sleeping spot that AnimalsManager knows about while it is enabled, retrying every 0.1 s
 * until the manager exists. Awake records the spot's position and the component types of the
 * allowed animal prefabs, which CheckType compares with an animal's type. Through ISaveObject it
 * requests a save ID on Start unless IgnoreSave is set, saves only the occupied flag, and on load
 * restores that flag and moves the object back to its Awake position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlaceToSleep : MonoBehaviour, ISaveObject
{
    public bool CenterAnimal { get { return _centerAnimal; } }
    public bool IsOccupied { get; set; }
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; } = false;
    public bool LoadedBySave { get; set; }/*Needs for initialize (disable/ anable) Template from prefab*/
    public AnimalPen SetAnimalPen {set { _animalPen = value; } } /*if the place locate inside the animal pen*/

    public AnimalPen GetAnimalPen => _animalPen;/*if the place locate inside the animal pen*/
    /*Set locate inside the pen, needing for Check Avaiable place to sleep on the good position*/
    AnimalPen _animalPen {get; set;} 
    [SerializeField]
    private GameObject[] _typeOfAnimalPrefab;
    [SerializeField]
    private Transform _customPointToReach;
    [SerializeField]
    private bool _randomRot;
    Vector3 _position;
    [SerializeField] bool _centerAnimal = false; /*Is the animal of the pen placed in the center of the house*/
    public Transform CustomPointToReach { get { return _customPointToReach; } }
    public bool RandomRot { get { return _randomRot; } }
    private void Awake()
    {
        _position = transform.position;
        foreach (var item in _typeOfAnimalPrefab)
        {
            // Stores the runtime type of each prefab's AIAnimal2_0 component, which may be a
            // subclass, so CheckType matches exact types only; each prefab must carry that
            // component.
            TypeOfAnimal.Add(item.GetComponent<AIAnimal2_0>().GetType());
        }
    }
    private void Start()
    {
        if(!IgnoreSave)
        {
            SendRequestID();
        }
    }
    /// <summary>
    /// Returns right after registering so that the retry Invoke is scheduled only while the manager
    /// is missing.
    /// </summary>
    private void OnEnable()
    {
        if (AnimalsManager.Instance != null)
        {
            AnimalsManager.Instance.AddPlaceToSleep(this);
            return;
        }
        Invoke("OnEnable", 0.1f);
    }
    private void OnDisable()
    {
        if (AnimalsManager.Instance != null)
        {
            AnimalsManager.Instance.RemovePlaceToSleep(this);
            return;
        }
        Invoke("OnDisable", 0.1f);
    }

    /// <summary>
    /// Falls back to the spot's own position when no custom point is set.
    /// </summary>
    public Vector3 GetPosToGoBasedOnCustomPoint()
    {
        if (CustomPointToReach == null)
            return transform.position;
        return CustomPointToReach.position;
    }
    public List<Type> TypeOfAnimal { get; private set; } = new List<Type>();

    public bool CheckType(Type animalType)
    {
        foreach (var type in TypeOfAnimal)
        {
            if (type == animalType)
            {
                return true;
            }
        }
        return false;
    }
    #region SaveLoad

    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public string GiveAdditionalInfoSave()
    {
        return IsOccupied.ToString();
    }

    /// <summary>
    /// Expects the "True" or "False" text written by GiveAdditionalInfoSave, since bool.Parse
    /// throws on anything else; the position restored is the one recorded in Awake.
    /// </summary>
    public string[] ReadAdditionaInfoFromSave(string info)
    {
        bool state = bool.Parse(info);
        IsOccupied = state;
        transform.position = _position;
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public void PostLoad()
    {
    }

    #endregion
}
