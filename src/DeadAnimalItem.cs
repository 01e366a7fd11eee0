using System;
using UnityEngine;

/// <summary>
/// Carcass item whose state lives in an AnimalDead component, created on load when the item lacks
/// one.
/// </summary>
public class DeadAnimalItem : Item
{
	[SerializeField] private SlaughterBench.SlotMode m_iSlaughterSlotMode;

	[SerializeField] private GameObject m_HangingPrefab = null; //what to spawn when hanged
	[SerializeField] private GameObject m_AlivePrefab = null; //what to spawn when re-activated

	private AnimalDead _animalDead;
	public SlaughterBench.SlotMode SlaughterSlotMode => m_iSlaughterSlotMode;
	public GameObject HaningPrefab => m_HangingPrefab;
	public GameObject AlivePrefab => m_AlivePrefab;

	protected override void Awake()
	{
		base.Awake();
	}

	public override string GiveAdditionalInfoSave()
	{
		AnimalDead _animalDead = GetComponent<AnimalDead>();
		Debug.Log("DeadAnimalItem.GiveAdditionalInfoSave, name:" + name + ", animalDead? :" + (_animalDead != null));
		// Without its own AnimalDead the save falls back to the one on the alive prefab.
		if (_animalDead == null)
		{
			//we don't have the animalDead on the item version, probably
			//it's been thrown - so let's take it from prefab
			_animalDead = AlivePrefab.GetComponent<AnimalDead>();
			Debug.Log("Trying to override with LivePrefab information and " + (_animalDead != null ? "succeeed" : "failed"));
		}
		
		return _animalDead.GiveInfoForSave();
	}

	public override string[] ReadAdditionaInfoFromSave(string info)
	{
		// Expected format is "<loot>^<prefab name>|<starved>|<harvested>".
		string[] sRawInfoParts = info.Split('^');

		//Prefab Animal name | Starved | Harvested
		_animalDead = GetComponent<AnimalDead>();
		if (_animalDead == null)
		{
			_animalDead = gameObject.AddComponent<AnimalDead>();
			_animalDead.DeadItemData = ItemData;
		}

		// Loot is set before Activate, and the name, harvest and starve flags are applied after
		// it.
		_animalDead.SetLootWithString(sRawInfoParts[0]); 

		_animalDead.Activate();

		string[] sInfoDeadAnimal = sRawInfoParts[1].Split('|');
		_animalDead.SetPrefabAnimalName = sInfoDeadAnimal[0];
		bool bStarved = bool.Parse(sInfoDeadAnimal[1]);
		bool bHarvested = bool.Parse(sInfoDeadAnimal[2]);

		//Setup stuffs
		_animalDead.SetHarvested(bHarvested);
		_animalDead.MakeStarve(bStarved, null);

		return null;
	}
}
