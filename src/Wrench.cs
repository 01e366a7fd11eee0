/*
 * An item held through WrenchHoldingBehaviour that can play a random clip from its list on the
 * player's speak audio source.
 */
using UnityEngine;
using System.Collections.Generic;

public class Wrench : Item
{
    [SerializeField]
    private List<AudioClip> _audioClips = new List<AudioClip>();

    public override System.Type ItemHoldingBehaviourType
    {
        get { return typeof(WrenchHoldingBehaviour); }
    }

    public void PlayRandomAudioClip()
    {
        // Random.Range with int arguments excludes Count, so any index is valid while the list is
        // non-empty.
        int rand = UnityEngine.Random.Range(0, _audioClips.Count);
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_audioClips[rand]);
    }
}
