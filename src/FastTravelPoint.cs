/*
 * Marks a scene object as a fast travel point, with an inspector-set location name.
 */
using UnityEngine;

public class FastTravelPoint : MonoBehaviour
{
    [SerializeField]
    private string _locationName;

    public string LocationName => _locationName;
}
