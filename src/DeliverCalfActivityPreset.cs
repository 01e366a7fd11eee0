/*
 * Preset asset for DeliverCalfActivity holding a UI prefab, a calf object and two animator
 * controllers, one for the delivery and one ordinary.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DeliverCalf Preset", menuName = "Activity/DeliverCalfActivityPreset")]
public class DeliverCalfActivityPreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(DeliverCalfActivity);

    public GameObject UIPrefab;
    public GameObject Calf;

    public RuntimeAnimatorController CalfDelivery;
    public RuntimeAnimatorController CalfOrdinaryController;
}
