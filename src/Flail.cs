/*
 * Implements a melee threshing tool driven by animation callbacks. OnFlailSwoosh plays a swing
 * sound. OnFlailStrike overlaps a sphere at the strike point, damages each struck animal once, and
 * flails up to three items across direct hits and nearby stack members. It then merges the yields
 * into one inventory notification per item type. The audio source is fetched in OnEquipped, so the
 * sound methods depend on the item having been equipped.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Flail : Item
{
	[SerializeField] private float m_fStrikeDamage = 10f;
	[SerializeField] private float m_fStrikeCheckRadius = 0.5f;
	[SerializeField] private AudioClip[] m_SwooshSounds = null;
	[SerializeField] private AudioClip[] m_StrikeSounds = null;
	[SerializeField] private Transform m_tStrikePoint = null;
	[SerializeField] private ParticleSystem _particles = null;
	[SerializeField] private LayerMask m_iStrikeLayerMask = 0;

	/// <summary>
	/// This cap on flail yields per strike is shared by direct hits and dynamic stacks.
	/// </summary>
	private const int _maxFlailed = 3;

    private AudioSource m_AS;

	public override void OnEquipped()
	{
		base.OnEquipped();
		m_AS = GetComponentInChildren<AudioSource>();
	}

	public void OnFlailStrike()
	{
		Collider[] colliders = Physics.OverlapSphere(m_tStrikePoint.position, m_fStrikeCheckRadius, m_iStrikeLayerMask);
		int iHitSomething = 0;
		int flailedItemsCount = 0;
		bool shouldPlayParticles = false;

		List<(ItemData, int)> infos = new List<(ItemData, int)>();
		// An animal has several body part colliders; this set ensures only the first part hit in a
		// strike deals damage.
		HashSet<AIHealth> struckAnimals = new HashSet<AIHealth>();
		
		foreach (Collider c in colliders)
		{
			if (ValidateStruckCollider(c))
			{
				iHitSomething++;
				// Damage!
				BodyPartAnimal bodyParAnimal = c.GetComponent<BodyPartAnimal>();
				if (bodyParAnimal != null && struckAnimals.Add(bodyParAnimal.AnimalHealth))
				{
					// The death state is compared before and after, so the kill quest event fires
					// only on the strike that kills, not when hitting a corpse.
					bool wasDead = bodyParAnimal.AnimalHealth.StateHealth == AIHealth.HealthState.Dead;
					// Strike damage is cast to int before multiplying by the part's multiplier, so
					// 10.7 counts as 10.
					bodyParAnimal.AnimalHealth.DealDamage(bodyParAnimal.DamageMultiplier * (int)m_fStrikeDamage, AIHealth.Mode.MeleeWeapon, true);
					if (!wasDead && bodyParAnimal.AnimalHealth.StateHealth == AIHealth.HealthState.Dead)
					{
						string animalName = bodyParAnimal.AnimalHealth.GetComponent<AIAnimal2_0>().NameOfAnimal;
						QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalShotDead, animalName);
					}
				}

				//De-branch, etc.
				FlailableItem flailableItem = c.GetComponent<FlailableItem>();
				if (flailableItem == null)
					flailableItem = c.GetComponentInParent<FlailableItem>();

				if (flailableItem != null && flailedItemsCount < _maxFlailed)
				{
					AddInfoToList(infos, flailableItem.OnFlailed());
					shouldPlayParticles = true;
					++flailedItemsCount;
				}
				
				//DynamicItemStack
				var stack = c.GetComponent<DynamicItemStack>();
				if (stack != null)
				{
					var ts = new List<FlailableItem>();
					// Stacks are searched at twice the strike radius, and the returned list is
					// walked from its end.
					stack.GetFlailablesInRange(m_tStrikePoint.position, m_fStrikeCheckRadius * 2, ref ts);

					for (var i = ts.Count - 1; i >= 0; i--)
					{
						if (flailedItemsCount >= _maxFlailed) break;
						
						AddInfoToList(infos, ts[i].OnFlailed());
						shouldPlayParticles = true;
						++flailedItemsCount;
					}

					// The flag covers every yield so far in this strike, not only this stack's.
					if (shouldPlayParticles)
						stack.RefreshCombinedMesh();
				}
			}
		}

		foreach (var info in infos)
		{
			InfoAmountItemsInventory.Instance.RefreshNumberOfItems(info.Item1.Icon, info.Item2, true);
		}
		
		if (iHitSomething > 0)
		{
			PlayRandomStrikeSound();
			ShouldUseDamage = true;
			// Particles play only when something was flailed, but their orientation is reset on
			// any hit.
			_particles.transform.up = Vector3.up;//point them to the sky
		}

		if (shouldPlayParticles)
		{
			_particles.Play ();
		}
	}

	void AddInfoToList(List<(ItemData, int)> list, (ItemData, int) whatAndHowMany)
	{
		// Entries are merged by item asset name: yields of 2 and 3 of the same item become one
		// entry of 5.
		Predicate<(ItemData, int)> pred = x => x.Item1.name == whatAndHowMany.Item1.name;
		if (list.Exists(pred))
		{
			var index = list.FindIndex(pred);
			// Tuples are value types, so the entry is copied, changed and written back.
			var newValue = list[index];
			newValue.Item2 += whatAndHowMany.Item2;
			list[index] = newValue;
		}
		else
		{
			list.Add(whatAndHowMany);
		}
	}
	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(m_tStrikePoint.position, m_fStrikeCheckRadius);
	}

	public void OnFlailSwoosh()
	{
		PlayRandomSwooshSound();
	}

	private void PlayRandomStrikeSound () {
		m_AS.PlayOneShot(m_StrikeSounds[UnityEngine.Random.Range(0, m_StrikeSounds.Length)]);
	}
	private void PlayRandomSwooshSound () {
		m_AS.PlayOneShot(m_SwooshSounds[UnityEngine.Random.Range(0, m_SwooshSounds.Length)]);
	}
	private bool ValidateStruckCollider(Collider c)
	{
		// Colliders whose name contains "Weather" and anything under the player are never counted
		// as hits.
		if (c.name.Contains("Weather"))
			return false;
		if (c.GetComponentInParent<Player>() != null)
			return false;

		return true;
	}
}
