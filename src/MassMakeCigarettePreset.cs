/*
 * Preset asset for MassMakeCigaretteActivity that adds a single GameObject reference, Content.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MassMakeCigarettePreset", menuName = "Activity/MassMakeCigarettePreset")]
public class MassMakeCigarettePreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(MassMakeCigaretteActivity);

    public GameObject Content;
}
