/*
 * Plays one randomly chosen clip from its list at 40% volume through the player's speech audio
 * source; holding is handled by CrowbarHoldingBehaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Crowbar : Item
{
	[SerializeField] List<AudioClip> _audioClips = new List<AudioClip> ();
	public override Type ItemHoldingBehaviourType => typeof(CrowbarHoldingBehaviour);

	public void PlayRandomAudioClip()
	{
		int randomIndex = UnityEngine.Random.Range (0, _audioClips.Count);
		Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_audioClips [randomIndex], 0.4f);
	}
}
