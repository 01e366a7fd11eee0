/*
 * Preset asset for SmokeCigaretteWithNPCActivity that exposes a single read-only audio clip for
 * lighting up.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Smoke Cigarette With NPC", menuName = "Activity/SmokeCigaretteWithNPC")]
public class SmokeCigaretteWithNPCPreset : ActivityPreset
{
    [SerializeField] private AudioClip _lightUpAudio;

    public override System.Type ActivityType => typeof(SmokeCigaretteWithNPCActivity);
    public AudioClip LightUpAudio => _lightUpAudio;
}
