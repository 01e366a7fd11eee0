/*
 * Asset holding an NPC's turn-rate curve and required distance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NPCProperty", menuName = "NPCProperty")]
public class NPCPropertiesScriptableObject : ScriptableObject
{
    public AnimationCurve TurnRateCurve;
    public float RequiredDistance;
}
