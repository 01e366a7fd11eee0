/*
 * Applies a loaded NPC body, rebinds this object's own Animator, then shows or hides the tank top
 * and underwear meshes from the two flags.
 */
using UnityEngine;

public class KazekFightBodyConnect : BodyConnect
{
    public bool TankTop { set; get; }

    public bool Underwear { set; get; }

    protected override void AdditionalBodyLoaded(NPCBodyUnpack npcBodyUnpack)
    {
        BodyUnpackIterate(npcBodyUnpack);

        transform.GetComponent<Animator>().Rebind();

        // The flags are only read here, so they must be set before the body finishes loading.
        Utils.FindTransform(transform, "Tank_top").gameObject.SetActive(TankTop);
        Utils.FindTransform(transform, "Underwear_Bottoms").gameObject.SetActive(Underwear);
    }
}
