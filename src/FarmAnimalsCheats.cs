/*
 * Supplies a category of labelled actions that act on farm animals and on the player's inventory.
 * ReturnActions pairs each label with a private method, and the class keeps no fields, so every
 * action runs on its own and reads only the player's position and the SaveFileManager and
 * AnimalsManager singletons. Spawn actions instantiate a prefab under DynamicsHolder and drop it
 * onto the terrain with a downward raycast from a fixed height. Area actions gather colliders in a
 * sphere around the player and act on any that carry AIAnimal2_0, while the rest sweep every
 * matching animal in the scene, fill the inventory or forward to AnimalsManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FarmAnimalsCheats : CheatCategory
{
	public override string GetNameOfCategory => "Farm Animals";
	
	/// <summary>
	/// Builds a fresh list on every call, and the list keeps the order written here; each tuple
	/// pairs the label text with the private method it runs. Adding an action means adding a method
	/// below and a pair to this list.
	/// </summary>
	public override List<(string, Action)> ReturnActions()
	{
		var actions = new List<(string, Action)>
		{
			("StopNearby", StopNearby),
			("Spawn60Chickens", Spawn60Chickens),
			("Spawn12Horses", Spawn12Horses),
			("SpawnChicken", SpawnChicken),
			("SpawnCock", SpawnCock),
			("SpawnPig", SpawnPig),
			("SpawnSow", SpawnSow),
			("SpawnPiggy", SpawnPiggy),
			("SpawnHorse", SpawnHorse),
			("SpawnMare", SpawnMare),
			("SpawnColt", SpawnColt),
			("SpawnCow", SpawnCow),
			("SpawnBull", SpawnBull),
			("SpawnCalf", SpawnCalf),
			("SpawnGoat", SpawnGoat),
			("SpawnBuck", SpawnBuck),
			("SpawnGoatling", SpawnGoatling),
			("SpawnSheep", SpawnSheep),
			("SpawnRam", SpawnRam),
			("SpawnLamb", SpawnLamb),
			("SpawnDuck", SpawnDuck),
			("SpawnDuckMale", SpawnDuckMale),
			
			("MakeFat", MakeFat),
			("MakeSlim", MakeSlim),
			("MakeAnimalsClean", MakeAnimalsClean),
			("MakeAnimalsDirty", MakeAnimalsDirty),
			("MakePregnant", MakePregnant),
			("GrowWool", GrowWool),
			("ShodHorse", ShodHorse),
			("AddHatsToEq", AddHatsToEq),
			("AddGunkToEQ", AddGunkToEQ),
			("CheckAllPositionsInHardResetAnimal", CheckAllPositionsInHardResetAnimal),
			("AddFoodContainersToPlayerEQ", AddFoodContainersToPlayerEQ),
			("AddAnimalFoodToPlayerEQ", AddAnimalFoodToPlayerEQ),
			("StayStill", StayStill),
			("MakeHungryAllAnimal", MakeHungryAllAnimal),
			("ReduceAllHunger", ReduceAllHunger),
			("RandomizeColorOfAnimals", RandomizeColorOfAnimals)
		};
		return actions;
	}

	private void StopNearby()
	{
		// Radius 100 with layer mask -1 covers every layer, and QueryTriggerInteraction.Collide
		// also returns trigger colliders, so an animal with several colliders is visited once per
		// collider; the drag assignment is the same each time, so repeats change nothing.
		foreach (var collider in Physics.OverlapSphere(Player.Instance.transform.position, 100, -1, QueryTriggerInteraction.Collide))
		{
			// GetComponent looks only on the collider's own GameObject, so a collider on a child
			// object without AIAnimal2_0 is skipped.
			var animal = collider.GetComponent<AIAnimal2_0>();
			if (animal)
			{
				var body = animal.GetComponent<Rigidbody>();
				if (body != null)
				{
					// Drag of 100 makes the body lose velocity almost at once; nothing in this
					// class sets it back, so the slowdown lasts until other code changes drag.
					body.drag = 100;
				}
			}
		}
	}

	private void Spawn60Chickens()
	{
		// Unlike SpawnChicken, this looks the prefab up by name through LoadAssetsFromResource
		// rather than through item data.
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("ChickenV2");
		var pos = Player.Instance.transform.position + Vector3.up + Player.Instance.transform.forward;

		for (int i = 0; i < 60; i++)
		{
			// The offset is added to pos rather than recomputed, so it accumulates: after
			// iterations 0, 1, 2 and 3 the distance from the start is 0, 0.3, 0.9 and 1.8 units,
			// and by i = 59 it is 0.3 × (0+…+59) = 531 units ahead, so chickens spread further
			// apart along the line.
			pos += Player.Instance.transform.forward * i * 0.3f;
			var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
			// Height is reset on every pass, so the initial Vector3.up and any vertical part of
			// forward never matter; only the horizontal position reaches the raycast.
			pos.y = 500;
			RaycastHit hit;
			// The ray starts at y = 500 and reaches 1000 units, so it finds Terrain-layer ground
			// between y = 500 and y = -500; if it misses, the animal keeps whatever position
			// Instantiate gave it.
			if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
			{
				// Half a unit above the hit point keeps the new animal from starting inside the
				// ground.
				animal.transform.position = hit.point + Vector3.up*0.5f;
			}
		}
	}
	private void Spawn12Horses()
	{
		// Uses the HorseV7 prefab, the same one SpawnHorse uses.
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("HorseV7");
		var pos = Player.Instance.transform.position + Vector3.up + Player.Instance.transform.forward;

		for (int i = 0; i < 12; i++)
		{
			// Same accumulating offset as the chicken loop: with 12 horses the last one stands 0.3
			// × (0+…+11) = 19.8 units beyond the starting point.
			pos += Player.Instance.transform.forward * i * 0.3f;
			var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
			pos.y = 500;
			RaycastHit hit;
			if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
			{
				animal.transform.position = hit.point + Vector3.up*0.5f;
			}
		}
	}

	private void SpawnChicken()
	{
		// This spawn takes its prefab from the LivestockChicken item data rather than from a named
		// prefab search; the object is created before its position is known.
		var animal = UnityEngine.Object.Instantiate(SaveFileManager.Instance.GetItemDataByString("LivestockChicken").ItemPrefab.gameObject, DynamicsHolder.Instance.transform);
		// One unit ahead of the player, then lifted to y = 500 so the downward ray starts above
		// the terrain.
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}

	private void SpawnCock()
	{
		// Every single-animal spawn from here on follows this same order: instantiate under
		// DynamicsHolder, take a point one unit ahead of the player at y = 500, then cast down to
		// the Terrain layer; only the prefab name differs.
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Cock");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnDuck()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Duck");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnDuckMale()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DuckMale");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnPig()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Pig");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnSow()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Sow");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnPiggy()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Piggy");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnHorse()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("HorseV7");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}

	private void SpawnMare()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Mare");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnColt()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Colt");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnCow()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("CowV2");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}

	private void SpawnBull()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Bull");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnCalf()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("CalfV2");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnGoat()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Goat");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnBuck()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Buck");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnGoatling()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Goatling");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnSheep()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Sheep");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnRam()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Ram");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}
	
	private void SpawnLamb()
	{
		var prefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("Lamb");
		var animal = UnityEngine.Object.Instantiate(prefab, DynamicsHolder.Instance.transform);
		var pos = Player.Instance.transform.position + Player.Instance.transform.forward;
		pos.y = 500;
		RaycastHit hit;
		if (Physics.Raycast(new Ray(pos, Vector3.down), out hit, 1000, LayerMask.GetMask("Terrain")))
		{
			animal.transform.position = hit.point + Vector3.up*0.5f;
		}
	}

	/// <summary>
	/// Only animals within 10 units are changed; they get the top fatness value, MaxFatness.
	/// </summary>
	private void MakeFat()
	{
		foreach (var collider in Physics.OverlapSphere(Player.Instance.transform.position, 10, -1, QueryTriggerInteraction.Collide))
		{
			var animal = collider.GetComponent<AIAnimal2_0>();
			if (animal)
			{
				// AIHealth is read without a null check, so every AIAnimal2_0 reached here needs
				// an AIHealth on the same GameObject.
				animal.GetComponent<AIHealth>().SetFatness = AIHealth.MaxFatness;
			}
		}
	}
	private void MakeSlim()
	{
		// Same 10-unit sphere, every layer and triggers included, as MakeFat and both cleanliness
		// actions.
		foreach (var collider in Physics.OverlapSphere(Player.Instance.transform.position, 10, -1, QueryTriggerInteraction.Collide))
		{
			var animal = collider.GetComponent<AIAnimal2_0>();
			if (animal)
			{
				// Fatness is written straight to 0; as in MakeFat, an animal reached through
				// several colliders is simply written more than once.
				animal.GetComponent<AIHealth>().SetFatness = 0;
			}
		}
	}

	private void MakeAnimalsClean()
	{
		foreach (var collider in Physics.OverlapSphere(Player.Instance.transform.position, 10, -1, QueryTriggerInteraction.Collide))
		{
			var animal = collider.GetComponent<AIAnimal2_0>();
			if (animal)
			{
				animal.CleanAnimal(100, true);
			}
		}
	}

	private void MakeAnimalsDirty()
	{
		foreach (var collider in Physics.OverlapSphere(Player.Instance.transform.position, 10, -1, QueryTriggerInteraction.Collide))
		{
			var animal = collider.GetComponent<AIAnimal2_0>();
			if (animal)
			{
				// MakeDirtyCheat is a separate method from the CleanAnimal call used above, so the
				// dirty and clean actions do not share a code path.
				animal.MakeDirtyCheat();
			}
		}
	}

	private void MakePregnant()
	{
		// Unlike the sphere-based actions, this covers every active AIAnimal2_0 in the loaded
		// scenes, at any distance from the player.
		foreach (var animal in UnityEngine.Object.FindObjectsOfType<AIAnimal2_0>())
		{
			if (animal.GetSex == AIBasic.Sex.Female && !animal.IsWild)
			{
				animal.GetPregnant();
				// Assigned after GetPregnant, so this 1.1 replaces any pregnant time that call
				// sets; the two steps must stay in this order.
				animal.SetPregnantTime = 1.1f;
			}
		}
	}

	private void GrowWool()
	{
		// Scene-wide like MakePregnant, but with no sex or wildness filter: every active AISheep
		// gets full wool.
		foreach (var animal in UnityEngine.Object.FindObjectsOfType<AISheep>())
		{
			animal.MakeWoolFull();
		}
	}
	
	private void ShodHorse()
	{
		// Every active AIHorseV2_0 is shod, wild or not, wherever it stands.
		foreach (var animal in UnityEngine.Object.FindObjectsOfType<AIHorseV2_0>())
		{
			animal.ShodHorse();
		}
	}
	
	private void AddHatsToEq()
	{
		var inv = Player.Instance.Inventory;
		// Each hat is looked up by item name and requested with a count of 1, so each call asks
		// for one more of each of the five.
		inv.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("AntlersHat"), 1);
		inv.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("SantaHat"), 1);
		inv.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("ElfHat"), 1);
		inv.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("WitchHat"), 1);
		inv.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("StrawHat"), 1);
	}
	
	private void AddGunkToEQ()
	{
		var inv = Player.Instance.Inventory;
		// The count argument adds 10 Gunk in one call, whereas AddFoodContainersToPlayerEQ uses
		// the single-item AddItemToInventory.
		inv.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("Gunk"), 10);
	}

	private void CheckAllPositionsInHardResetAnimal()
	{
		// Delegates to the hard-reset manager held by AnimalsManager; this class adds nothing of
		// its own.
		AnimalsManager.Instance.HardResetAnimalManager.CheckAllPositions();
	}
	
	private void AddFoodContainersToPlayerEQ()
	{
		// All six item data are fetched first, then added one each in feeder, rack, trough order,
		// smaller before bigger.
		var feeder = SaveFileManager.Instance.GetItemDataByString("ChickenFeeder");
		var biggFeeder = SaveFileManager.Instance.GetItemDataByString("ChickenFeederBigger");
		var rack = SaveFileManager.Instance.GetItemDataByString("FeedingRack");
		var biggRack = SaveFileManager.Instance.GetItemDataByString("FeedingRackBigger");
		var troug = SaveFileManager.Instance.GetItemDataByString("Trough");
		var biggTroug = SaveFileManager.Instance.GetItemDataByString("TroughBigger");
		var inv = Player.Instance.Inventory;
		inv.AddItemToInventory(feeder);
		inv.AddItemToInventory(biggFeeder);
		inv.AddItemToInventory(rack);
		inv.AddItemToInventory(biggRack);
		inv.AddItemToInventory(troug);
		inv.AddItemToInventory(biggTroug);
	}
	
	private void AddAnimalFoodToPlayerEQ()
	{
		var inv = Player.Instance.Inventory;
		inv.AddItemsToInventory(SaveFileManager.Instance.GetItemDataByString("Fodder"), 60);
	}

	private void StayStill()
	{
		var manager = AnimalsManager.Instance;
		// Reads the manager's current StayStill flag and passes its negation, so each call
		// toggles: off becomes on, and a second call switches it back.
		manager.StayStillCommand(!manager.StayStill);
	}
	
	private void MakeHungryAllAnimal()
	{
		AnimalsManager.Instance.MakeAllAnimalsHungry();
	}

	private void ReduceAllHunger()
	{
		AnimalsManager.Instance.ReduceHungerAllAnimal();
	}

	private void RandomizeColorOfAnimals()
	{
		// Radius 5 is half the reach of MakeFat and the cleanliness actions, so only animals very
		// close to the player are recoloured; an animal with several colliders in range has
		// RandomizeColorOfAnimal called once per collider.
		foreach (var collider in Physics.OverlapSphere(Player.Instance.transform.position, 5, -1, QueryTriggerInteraction.Collide))
		{
			var animal = collider.GetComponent<AIAnimal2_0>();
			if (animal)
			{
				animal.RandomizeColorOfAnimal();
			}
		}
	}
}
