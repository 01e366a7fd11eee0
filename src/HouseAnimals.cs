/*
 * Scene-wide holder of food-source and scary-point lists, reachable through Instance; on Start,
 * SourceFood is replaced by a new list of every object tagged ContainerAnimalFood.
 */
using System.Collections.Generic;
using UnityEngine;

public class HouseAnimals : MonoBehaviour
{
    public static HouseAnimals Instance;
    public List<GameObject> SourceFood;
    public List<GameObject> ScaryPoints = new List<GameObject>();
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        SourceFood = new List<GameObject>();
        foreach (var item in GameObject.FindGameObjectsWithTag("ContainerAnimalFood"))
        {
            SourceFood.Add(item);
        }
    }
}
