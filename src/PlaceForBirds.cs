/*
 * A bird perch that adds itself to AnimalsManager's seat list on Start and removes itself on
 * disable or destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaceForBirds : MonoBehaviour
{
    public bool bird { get; set; }//The place is taken by a bird?

    void Start()
    {
        AnimalsManager.Instance?.BirdsSeats.Add(this);
    }

    private void OnDestroy()
    {
        AnimalsManager.Instance?.BirdsSeats.Remove(this);
    }

    private void OnDisable()
    {
        AnimalsManager.Instance?.BirdsSeats.Remove(this);
    }
}
