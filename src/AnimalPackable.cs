/*
 * Plays sounds when an animal is packed into the inventory: one random clip from the pickup set,
 * plus one from the optional additional set if it has any, through the player's speech audio
 * source.
 */
using UnityEngine;

public class AnimalPackable : MonoBehaviour
{
	[Header("What item it becomes in EQ")]
	[SerializeField]
	private ItemData m_PackedItemData;

	[Header("Sounds to play on putting to EQ")]
	[SerializeField]
	private AudioClip[] m_acPickupSounds;

	[Header("Optional additional sounds")]
	[SerializeField]
	private AudioClip[] m_acAdditionalSounds;

	public ItemData PackedItemData => m_PackedItemData;

	public void OnPackedToEQ()
	{
		AudioSource audioSource = Player.Instance.SpeakAbility.GetAudioSource();
		// The pickup array must hold at least one clip; Random.Range's upper bound is exclusive.
		audioSource.PlayOneShot(m_acPickupSounds[Random.Range(0, m_acPickupSounds.Length)]);
		if (m_acAdditionalSounds != null && m_acAdditionalSounds.Length != 0)
		{
			audioSource.PlayOneShot(m_acAdditionalSounds[Random.Range(0, m_acAdditionalSounds.Length)]);
		}
	}
}
