/*
 * Keeps the list of animals the player is leading and keeps the state active exactly while at
 * least one of them is still valid. Refresh drops destroyed, inactive or dead animals, then starts
 * or ends the state from the count. It runs on each add or remove and every 1.5 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class CharacterState_LeadingHorse : CharacterState
{
	private List<AIAnimal2_0> m_LedAnimals = new List<AIAnimal2_0>();
	private float m_fRefreshTimer;
	public List<AIAnimal2_0> Animals => m_LedAnimals;
	private void Update()
	{
		// Unscaled time keeps the pruning going even when the time scale is changed or zero.
		m_fRefreshTimer += Time.unscaledDeltaTime;
		if (m_fRefreshTimer >= 1.5f)
		{
			m_fRefreshTimer = 0f;
			Refresh();
		}
	}
	public void AddLedAnimal(AIAnimal2_0 animal)
	{
		if (!m_LedAnimals.Contains(animal))
		{
			m_LedAnimals.Add(animal);
			Refresh();
		}
	}
	public void RemoveLedAnimal(AIAnimal2_0 animal)
	{
		m_LedAnimals.Remove(animal);
		Refresh();
	}
	public bool IsLeading(AIAnimal2_0 animal)
	{
		return m_LedAnimals.Contains(animal);
	}
	private void Refresh()
	{
		int ledCount = 0;
		// Walks backwards so RemoveAt does not shift entries that are still to be checked.
		for (int i = m_LedAnimals.Count - 1; i >= 0; i--)
		{
			// Unity's object truth test is false for destroyed objects, which are removed in the
			// else branch.
			if (m_LedAnimals[i])
			{
				if (!m_LedAnimals[i].gameObject.activeInHierarchy)
				{
					m_LedAnimals.RemoveAt(i);
				}
				else if (m_LedAnimals[i].GetHealth.StateHealth == AIHealth.HealthState.Dead)
				{
					m_LedAnimals.RemoveAt(i);
				}
				else
				{
					ledCount++;
				}
			}
			else
			{
				m_LedAnimals.RemoveAt(i);
			}
		}
		if (ledCount == 0 && IsActive)
		{
			OnEnded();
		}
		else if (ledCount > 0 && !IsActive)
		{
			OnStarted();
		}
	}
}
