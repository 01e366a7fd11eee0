/*
 * Tags a vegetation object with its growth-phase set and exposes that set read-only.
 */
using UnityEngine;


public class GrowingVegetationItem : MonoBehaviour
{
    [SerializeField]
    private GrowingVegetationItemSet _growingVegetationItemSet;


    public GrowingVegetationItemSet GrowingVegetationItemSet { get { return _growingVegetationItemSet; } }
}
