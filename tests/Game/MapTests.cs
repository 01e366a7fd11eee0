using System;
using Michsky.UI.Dark;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class MapTests
{
	// The world's fast-travel points, and the player's map window as the scene holds it, closed: its parts
	// as children, the animal and trap markers and the personal marker on the window itself, the legend's
	// four switches, a marker for each point (and one, the bridge, with no point), a hidden place far
	// away; then what travelling touches: plot areas, world items, crops.
	static GUIMap Map()
	{
		var points = new GameObject("FastTravelSystem");
		GameScene.Child(points, "Mill").transform.position = new Vector3(300f, 0f, 0f);
		GameScene.Child(points, "Church").transform.position = new Vector3(0f, 0f, -600f);

		var go = new GameObject("Map");
		go.SetActive(false);
		var map = go.AddComponent<GUIMap>();
		GameScene.Fill(go.AddComponent<AnimalsAndTrapsMarkers>(), int.MaxValue);
		var marker = SceneData.CreatePrefab("Marker");
		marker.AddComponent<RectTransform>();
		marker.AddComponent<Image>();
		SceneData.Set(go.GetComponent<AnimalsAndTrapsMarkers>(), "_markerPrefab", marker);
		GameScene.Fill(go.AddComponent<PersonalMarker>(), int.MaxValue);
		SceneData.Set(map, "_animalsTrapMarkers", go.GetComponent<AnimalsAndTrapsMarkers>());
		SceneData.Set(map, "_personalMarker", go.GetComponent<PersonalMarker>());
		GameScene.Fill(map, int.MaxValue);
		((GameObject)SceneData.Get(map, "m_RecoveryConfirmation")).SetActive(false);
		var legend = (MapLegend)SceneData.Get(map, "_mapLegend");
		var labels = new LegendLabel[4];
		var list = ((Transform)SceneData.Get(map, "_legendList")).gameObject;
		foreach (string name in new[] { "Tekla", "Traps", "Animals", "Player" })
		{
			var label = GameScene.Child(list, name);
			labels[Array.IndexOf(labels, null)] = label.AddComponent<LegendLabel>();
			SceneData.Set(label.GetComponent<LegendLabel>(), "_switchManager", label.AddComponent<SwitchManager>());
			SceneData.Set(label.GetComponent<LegendLabel>(), "_label", label.AddComponent<TextMeshProUGUI>());
			label.AddComponent<ControllerNavigationElement>();
		}
		SceneData.Set(legend, "_legendLabels", labels);
		legend.gameObject.AddComponent<ControllerNavigation>();
		((GameObject)SceneData.Get(map, "m_SelectedArea")).AddComponent<ControllerNavigation>();
		((Component)SceneData.Get(map, "_idleFarmPanel")).gameObject.AddComponent<ControllerNavigation>();
		var clamp = new AnimationCurve(new Keyframe(0f, 1000f));
		SceneData.Set(map, "m_acPanClampXByZoom", clamp);
		SceneData.Set(map, "m_acPanClampYByZoom", clamp);
		SceneData.Set(map, "_farmSizeIcons", new[] { GameScene.Child(go, "Size1").AddComponent<Image>(), GameScene.Child(go, "Size2").AddComponent<Image>(), GameScene.Child(go, "Size3").AddComponent<Image>() });
		SceneData.Set(map, "m_rtMarkers", new RectTransform[0]);
		SceneData.Set(map, "m_rtHidden", new[] { Marker(map, "Well", new Vector3(1500f, 0f, 1500f)) });
		SceneData.Set(map, "m_rtFastTravel", new[] { Marker(map, "Mill", new Vector3(300f, 0f, 0f)), Marker(map, "Church", new Vector3(0f, 0f, -600f)), Marker(map, "Bridge", new Vector3(100f, 0f, -600f)) });
		SceneData.Set(GUIManager.Instance, "_guiMap", map);

		var plots = new GameObject("PlotAreaManager");
		plots.SetActive(false);
		SceneData.Set(plots.AddComponent<PlotAreaManager>(), "m_Camera", GameScene.Child(plots, "Camera").AddComponent<Camera>());
		plots.SetActive(true);
		GameScene.Inactive<WorldItemsManager>("WorldItemsManager");
		GameScene.Inactive<CropManager>("CropManager");
		map.StartInit();
		return map;
	}

	static RectTransform Marker(GUIMap map, string name, Vector3 world)
	{
		var rt = GameScene.Child(map.gameObject, name).AddComponent<RectTransform>();
		rt.anchoredPosition = map.WorldPosToMapPos(world);
		return rt;
	}

	// With the gamepad's crosshair over a marker, confirming picks it and confirming again travels.
	static void Pick(GUIMap map, string marker)
	{
		var crosshair = (RectTransform)SceneData.Get(map, "m_rtCrosshair");
		crosshair.anchoredPosition = ((RectTransform)map.transform.Find(marker)).anchoredPosition;
		GameScene.Frames(1);
		ControllerSupport.Instance.OnConfirmActionEvent();
	}

	// Driving a harvester with 3 fuel, 300 units from the found mill (0.012 a unit, 3.6 in all): picking
	// the mill is refused for low fuel, and the harvester keeps its fuel.
	[Fact]
	public void HarvesterShortOfFuelIsNotTakenToAPoint()
	{
		GameScene.Open();
		PhysiologyTests.Body();
		GUIMap map = Map();
		SceneData.Set(ControllerSupport.Instance, "m_bActive", true);
		GameScene.Player.transform.position = new Vector3(290f, 0f, 0f);
		GameScene.Frames(90);
		GameScene.Player.transform.position = Vector3.zero;
		Machines.Driving();
		var dashboard = GameScene.Fill(Machines.Asleep<GUIHarvester>());
		SceneData.Set(dashboard, "m_Grains", new[] { new GameObject("Grain1"), new GameObject("Grain2"), new GameObject("Grain3") });
		var go = GameScene.Asleep("Harvester");
		go.AddComponent<Rigidbody>();
		go.AddComponent<SubmersionChecker>();
		var harvester = go.AddComponent<Harvester>();
		Machines.Wire(harvester);
		GameScene.Child(go, "Launcher").AddComponent<ItemStackLauncher>();
		SceneData.Set(harvester, "m_GrainSacks", new[] { GameScene.Child(go, "Sack") });
		SceneData.Set(harvester, "m_fTransmissions", new[] { -1f, 1f, 2f });
		foreach (string bins in new[] { "_itemContainerTransforms", "_processedContainerTransforms" })
			SceneData.Set(harvester, bins, new System.Collections.Generic.List<Transform> { GameScene.Child(go, bins + "1").transform, GameScene.Child(go, bins + "2").transform, GameScene.Child(go, bins + "3").transform });
		foreach (string audio in new[] { "Engine", "Additional", "Threshing" })
			GameScene.Child((GameObject)SceneData.Get(harvester, "m_MainAudio"), audio).AddComponent<AudioSource>();
		go.SetActive(true);
		GameScene.Frames(2);
		GameScene.Player.OnInteraction(new Interaction("Drive", typeof(HarvesterDrivingActivity), go));
		harvester.UseFuel(harvester.GetFuel() - 3f);
		map.Open();
		Pick(map, "Mill");
		Assert.Equal(LocalizedTexts.Get("FastTravel_LowFuel"), GameScene.Said);
		ControllerSupport.Instance.OnConfirmActionEvent();
		Assert.False(map.IsFastTravelling());
		Assert.InRange(harvester.GetFuel(), 2.9f, 3f);
		Assert.Empty(Engine.Exceptions);
	}

	// Walking by two fast-travel points finds them; picking one on the map and confirming takes the player
	// there on foot: time passes by distance / speed x time scale, then the map closes. A found marker
	// with no point in the FastTravelSystem logs its error, and nothing moves.
	[Fact]
	public void FoundPointsTakeThePlayerThereAfterTheirTravelTime()
	{
		GameScene.Open();
		PhysiologyTests.Body();
		GUIMap map = Map();
		// The player uses a gamepad: its crosshair finds markers, where the mouse's UI raycast finds nothing here.
		SceneData.Set(ControllerSupport.Instance, "m_bActive", true);
		Player player = GameScene.Player;
		player.transform.position = new Vector3(290f, 0f, 0f);
		GameScene.Frames(90);
		player.transform.position = new Vector3(50f, 0f, -595f);
		GameScene.Frames(90);

		foreach (var (name, point) in new[] { ("Mill", new Vector3(300f, 0f, 0f)), ("Church", new Vector3(0f, 0f, -600f)) })
		{
			float expected = Vector3.Distance(point, player.transform.position) / 5.5f * 60f;
			DateTime start = GameScene.Time.CurrentDate;
			map.Open();
			Pick(map, name);
			ControllerSupport.Instance.OnConfirmActionEvent();
			Assert.Equal(point, player.transform.position);
			Assert.True(map.IsFastTravelling());
			for (int i = 0; i < 600 && map.IsOpened; i++)
				GameScene.Frames(1);
			Assert.False(map.IsOpened);
			Assert.Equal(TimePassMode.Normal, GameScene.Time.TimePassMode);
			Assert.InRange((GameScene.Time.CurrentDate - start).TotalSeconds, expected, expected + 30f);
		}
		Assert.Empty(Engine.Exceptions);

		string error = null;
		Application.LogCallback log = (message, stack, type) => error = type == LogType.Error ? message : error;
		Application.logMessageReceived += log;
		map.Open();
		Pick(map, "Bridge");
		Application.logMessageReceived -= log;
		Assert.StartsWith("Fast travel ERROR: There is no point", error);
		Assert.Equal(new Vector3(0f, 0f, -600f), player.transform.position);
		Assert.False(map.IsFastTravelling());
	}
}
