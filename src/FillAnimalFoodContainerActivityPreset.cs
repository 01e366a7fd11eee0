/*
 * Preset asset naming PutFoodInAnimalContainerActivity as its activity type, with no other
 * settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Fill Food Container", menuName = "Activity/Fill Food Container")]
public class FillAnimalFoodContainerActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(PutFoodInAnimalContainerActivity);
}
