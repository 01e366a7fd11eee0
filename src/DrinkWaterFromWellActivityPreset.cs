/*
 * Preset asset naming DrinkWaterFromWellActivity as its activity type, with no other settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Drink Water From Well", menuName = "Activity/Drink Water Well")]
public class DrinkWaterFromWellActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(DrinkWaterFromWellActivity);
}
