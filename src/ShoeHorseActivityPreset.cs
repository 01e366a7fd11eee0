/*
 * Preset asset for ShoeHorseActivity holding animator controllers for the shoeing and the hammer,
 * plus nail, hammer and horseshoe prefabs.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Shoeing Horse Preset", menuName = "Activity/Shoeing Horse Preset")]
public class ShoeHorseActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(ShoeHorseActivity);

    public RuntimeAnimatorController ShoeingHorseController;
    public RuntimeAnimatorController HammerAnimatorController;
    public GameObject Nail;
    public GameObject HammerPrefab; 
    public GameObject HorseHoePrefab;
}
