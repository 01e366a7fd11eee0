using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static HuntingTests;

// A cast off water is refused; a cast on a fishing spot of the river bites after its wait,
// and reeling in with the mouse held puts the fish in the backpack and lowers the river's stock.
public class FishingTests
{
	[Fact]
	public void CastBiteAndReelInAFish()
	{
		GameScene.Open();
		Hud();
		Spots(new Vector2(0f, 20f));
		ItemData perch = GameScene.Kind("Perch");
		var river = River((Fish(perch), 1f));
		var rod = (FishingRod)GameScene.Inventory.Equip(Rod());
		GameScene.Frames(2);

		// Refused: the cast's ground probes find no water ahead.
		rod.Use();
		rod.gameObject.SendMessage("ThrowHook", SendMessageOptions.RequireReceiver);
		Assert.Equal(LocalizedTexts.Get("Fishing_NoWaterInRange"), GameScene.Said);

		// A cast over water: the hook lands on the river 20 m ahead, on the fishing spot.
		SceneData.Set(rod, "_stateFishingRod", "fishing");
		SceneData.Set(rod, "_particleSystemWaterTrail", GameScene.UIChild(rod.gameObject, "WaterTrail").AddComponent<ParticleSystem>());
		var hook = rod.GetComponentInChildren<Hook>();
		hook.transform.SetParent(null);
		hook.transform.position = new Vector3(0f, 0f, 20f);
		rod.WaterFishing = river;
		rod.ActivateCatchFishCouroutine();
		Assert.Equal(LocalizedTexts.Get("Fishing_Spot"), GameScene.Said);
		GameScene.Frames(9 * 60);
		Assert.NotNull(rod.CurrentFishObject);

		// Reeling in with the mouse held until the fish is landed in the net.
		Input.PressKey(KeyCode.Mouse0);
		for (int i = 0; i < 60 * 60 && GameScene.Inventory.GetNumberOfItems(perch) == 0; i++)
			GameScene.Frames(1);
		Input.ReleaseKey(KeyCode.Mouse0);
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItems(perch));
		Assert.Equal(9, river.AmountOfFishWater);
		Assert.Empty(Engine.Exceptions);
	}

	// Fish of the list that weigh nothing (two of them, before the perch) are never caught, and the
	// perch after them still is.
	[Fact]
	public void FishWithoutWeightLeaveTheRestOfTheRiver()
	{
		GameScene.Open();
		ItemData perch = GameScene.Kind("Perch");
		var river = River((Fish(GameScene.Kind("Pike")), 0f), (Fish(GameScene.Kind("Eel")), 0f), (Fish(perch), 1f));
		Assert.Equal(perch, river.GetRandomFish().GetComponent<Fish>().ItemData);
		Assert.Empty(Engine.Exceptions);
	}

	// The river's fishing spots (the game's data file): the first is where the spots start.
	static void Spots(Vector2 first)
	{
		var go = new GameObject("PlacesBetterFishingManager");
		go.SetActive(false);
		var places = go.AddComponent<PlacesBetterFishingManager>();
		var positions = Enumerable.Range(0, 12).Select(i => i == 0 ? first : new Vector2(500f + i * 30f, 500f));
		SceneData.Set(places, "_dataFile", new TextAsset(JsonUtility.ToJson(new PlacesBetterFishingManager.PlacesData { Positions = positions.ToArray() })));
		SceneData.Set(places, "_parentForVisFishingSpots", GameScene.UIChild(go, "Spots").transform);
		SceneData.Set(places, "_randomTreasureParent", GameScene.UIChild(go, "Treasures").transform);
		SceneData.Set(places, "_visFishSpotPref", SceneData.CreatePrefab("FishSpot"));
		var treasure = SceneData.CreatePrefab("Treasure").AddComponent<WaterRandomTreasure>();
		SceneData.Set(treasure, "_rigidbody", treasure.gameObject.AddComponent<Rigidbody>());
		SceneData.Set(treasure, "_addForceDownCurve", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(places, "_randomTreasurePref", treasure);
		go.SetActive(true);
	}

	// A small, weak fish that the pull of the line outweighs.
	static GameObject Fish(ItemData kind)
	{
		var prefab = SceneData.CreatePrefab(kind.name);
		prefab.AddComponent<Animator>();
		var body = GameScene.UIChild(prefab, "Body").AddComponent<SkinnedMeshRenderer>();
		body.sharedMaterial = new Material((Shader)null);
		var fish = prefab.AddComponent<Fish>();
		SceneData.Set(fish, "_skinnedMeshRenderer", body);
		SceneData.Set(fish, "_itemData", kind);
		SceneData.Set(fish, "_velocityFloor", 0.5f);
		SceneData.Set(fish, "_velocityCeiling", 0.8f);
		return prefab;
	}

	// A river with its list of fish, each with its weight.
	static WaterFishing River(params (GameObject fish, float weight)[] fish)
	{
		var go = new GameObject("River");
		go.SetActive(false);
		var river = go.AddComponent<WaterFishing>();
		SceneData.Set(river, "_fish", fish.Select(f =>
		{
			var chance = new RandomObjectProbbability();
			SceneData.Set(chance, "_fishPrefab", f.fish);
			SceneData.Set(chance, "_probability", f.weight);
			return chance;
		}).ToArray());
		SceneData.Set(river, "_randomItemsInBag", new Ingredient[0]);
		go.SetActive(true);
		return river;
	}

	// A fishing rod with its line, hook and landing net.
	static ItemData Rod()
	{
		var prefab = SceneData.CreatePrefab("FishingRod");
		prefab.AddComponent<Animator>();
		var rod = prefab.AddComponent<FishingRod>();
		var hook = GameScene.UIChild(prefab, "Hook").AddComponent<Hook>();
		SceneData.Set(hook, "_rigidBody", hook.gameObject.AddComponent<Rigidbody>());
		SceneData.Set(hook, "_parent", prefab.transform);
		var rope = GameScene.UIChild(prefab, "Rope").AddComponent<Rope>();
		foreach (string end in new[] { "_fishingRodStart", "_fishingRodEnd", "_ropeStart", "_ropeEnd", "_ropeMid" })
			SceneData.Set(rope, end, GameScene.UIChild(rope.gameObject, end).transform);
		var line = GameScene.UIChild(rope.gameObject, "Line").AddComponent<SkinnedMeshRenderer>();
		line.sharedMaterial = new Material((Shader)null);
		SceneData.Set(rope, "_meshRendererRope", line);
		SceneData.Set(rod, "_hook", hook);
		SceneData.Set(rod, "_rope", rope);
		SceneData.Set(rod, "_animatorBlendFishingRod", GameScene.UIChild(prefab, "Blend").AddComponent<Animator>());
		foreach (string part in new[] { "_pickUpNet", "_bend", "_reel" })
			SceneData.Set(rod, part, GameScene.UIChild(prefab, part).transform);
		SceneData.Set(rod, "m_FishSplashPrefab", SceneData.CreatePrefab("FishSplash"));
		SceneData.Set(rod, "_fishCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
		var data = SceneData.CreateAsset<ItemData>("FishingRod", d => SceneData.Set(d, "_itemPrefab", rod));
		SaveFileManager.Instance.ItemDatas.Add(data);
		SceneData.Set(rod, "_itemData", data);
		return data;
	}
}
