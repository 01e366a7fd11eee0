/*
 * Applies a loaded NPC body, then rebinds the parent object's Animator so it uses the new
 * transforms.
 */
using UnityEngine;

public class KazekBodyConnect : BodyConnect
{
    protected override void AdditionalBodyLoaded(NPCBodyUnpack npcBodyUnpack)
    {
        BodyUnpackIterate(npcBodyUnpack);

        transform.parent.GetComponent<Animator>().Rebind();
    }
}
