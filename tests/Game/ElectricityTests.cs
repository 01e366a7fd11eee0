using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ElectricityTests
{
	// On a plot with electricity unlocked and its master switch, a wall switch and two lamps are
	// built from wire (with none the build is refused); the wall switch's TurnON lights both lamps,
	// an hour adds their use to the plot, and the master's TurnOFF puts them out.
	[Fact]
	public void SwitchLightsTheLampsAndTheMasterPutsThemOut()
	{
		GameScene.Open();
		ItemData wire = GameScene.Kind("Wire");
		var fx = SceneData.CreatePrefab("DestroyFX");
		new GameObject("Smoke").AddComponent<ParticleSystem>().transform.SetParent(fx.transform, false);
		new GameObject("Sound").AddComponent<AudioSource>().transform.SetParent(fx.transform, false);
		var other = SceneData.CreateAsset<PrefabsLoadByCategory>("Other", c => c.ListOfPrefabs.Add(fx));
		SceneData.Set(SaveFileManager.Instance, "LoadAssetsFromResource", new LoadAssetFromResource(new List<PrefabsLoadByCategory> { other }));
		new GameObject("AchievementsManager").AddComponent<AchievementsManager>();
		var sounds = new GameObject("AdditionalAudioSource").AddComponent<AdditionalAudioSource>();
		SceneData.Set(sounds, "_audioSource", sounds.gameObject.AddComponent<AudioSource>());
		SceneData.Set(GameScene.Player, "_additionalAudioSource", sounds);

		var plots = new GameObject("PlotAreaManager");
		plots.SetActive(false);
		SceneData.Set(plots.AddComponent<PlotAreaManager>(), "m_Camera", plots.AddComponent<Camera>());
		var ground = new GameObject("Plot");
		ground.transform.SetParent(plots.transform, false);
		ground.AddComponent<BoxCollider>();
		var plot = ground.AddComponent<PlotArea>();
		plot.UnlockElectricity();
		plots.SetActive(true);

		var master = new GameObject("MasterSwitch");
		master.SetActive(false);
		var lever = master.AddComponent<MasterSwitch>();
		SceneData.Set(lever, "_audioSource", master.AddComponent<AudioSource>());
		SceneData.Set(lever, "_particleSystem", master.AddComponent<ParticleSystem>());
		SceneData.Set(lever, "_handle", new GameObject("Handle"));
		master.SetActive(true);
		var lamps = new[] { Lamp(wire), Lamp(wire) };
		var wallSwitch = Setup<ElectricitySwitch>("Switch", wire);
		SceneData.Set(wallSwitch, "_devices", new List<ElectricityDevice>(lamps));
		wallSwitch.gameObject.SetActive(true);
		GameScene.Frames(1);
		// What the downward rays find: the plot under the switches and lamps.
		foreach (var o in new Component[] { lever, wallSwitch, lamps[0], lamps[1] })
			SceneData.Set(o, "_plotArea", plot);

		lamps[0].Build();
		Assert.False(lamps[0].Built);
		Assert.Equal(LocalizedTexts.Get("MissingMaterial_Wire"), Hud.Said);

		GameScene.Inventory.AddItemsToInventory(wire, 3);
		wallSwitch.Build();
		foreach (var lamp in lamps)
			lamp.Build();
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(wire));
		Interact(wallSwitch, "TurnON");
		Assert.All(lamps, l => Assert.True(l.GetTurnedOn && l.GetComponent<Light>().enabled));

		DateTime start = GameScene.Time.CurrentDate;
		Engine.FrameDelta = 1f;
		while (GameScene.Time.CurrentDate < start.AddHours(1))
			GameScene.Frames(1);
		float hours = (float)(GameScene.Time.CurrentDate - start).TotalHours;
		Assert.Equal(2 * 0.36f * hours, plot.ElectricityUsed, 3);

		Engine.FrameDelta = 1f / 60f;
		GameScene.Frames(100); // the master lever follows the plot's state now and then
		Interact(lever, "TurnOFF");
		GameScene.Frames(100);
		Assert.All(lamps, l => Assert.False(l.GetTurnedOn || l.GetComponent<Light>().enabled));
		Assert.Empty(Engine.Exceptions);
	}

	static void Interact(IInteractive target, string name)
	{
		var offered = new List<Interaction>();
		target.GetInteractions(offered);
		GameScene.Player.OnInteraction(offered.Find(i => i.Name == name));
	}

	static ElectricityLamp Lamp(ItemData wire)
	{
		var lamp = Setup<ElectricityLamp>("Lamp", wire);
		SceneData.Set(lamp, "_lightSources", new List<Light> { lamp.gameObject.AddComponent<Light>() });
		lamp.gameObject.SetActive(true);
		return lamp;
	}

	static T Setup<T>(string name, ItemData wire) where T : ElectrycitySetupObject
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.AddComponent<MeshRenderer>();
		var setup = go.AddComponent<T>();
		SceneData.Set(setup, "_reqMaterials", new List<BuildingRecipie.Recipe> { new BuildingRecipie.Recipe { ItemData = wire, number = 1 } });
		return setup;
	}
}
