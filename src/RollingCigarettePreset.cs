/*
 * Preset asset for RollCigaretteActivity that adds a single GameObject reference, Content.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "RollCigarettePreset", menuName = "Activity/RollCigarettePreset")]
public class RollingCigarettePreset : ActivityPreset
{
    public override System.Type ActivityType => typeof(RollCigaretteActivity);

    public GameObject Content;
}
