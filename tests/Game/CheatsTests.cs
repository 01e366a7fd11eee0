/*
 * Runs the cheat window end to end. The managers and windows the cheat console names are built
 * first. The test then opens the cheat window, clicks its "Cheats" button and lets the engine run
 * two steps. The buttons the categories console made are counted against the actions reported by
 * every CheatCategory subclass. Last, the Time header is opened and AddHour is clicked in the
 * content row that follows that header.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class CheatsTests
{
	// The console's "Cheats" button opens the categories console, which builds a button per
	// action of every category; the Time category's AddHour moves the clock one hour.
	[Fact]
	public void CategoriesConsoleBuildsEachActionAndAddHourMovesTheClock()
	{
		GameScene.Open();
		// The managers the console and its buttons name, and the window with its button prefabs.
		GameScene.Inactive<AnimalsManager>("AnimalsManager");
		GameScene.Inactive<BarManager>("BarManager");
		GameScene.Inactive<CropManager>("CropManager");
		new GameObject("FastTravelPoints");
		var canvas = GameObject.Find("GUI");

		// The cheat window gets its generic button prefab, a label bound to a TextMeshPro child,
		// four content parents and three spawn lists left empty.
		var cheats = GameScene.Window<CheatManager>(canvas, "Cheats");
		var generic = SceneData.CreatePrefab("GenericButton");
		generic.AddComponent<Button>();
		SceneData.Set(generic.AddComponent<GUIGenericButton>(), "_label", GameScene.Child(generic, "Label").AddComponent<TextMeshProUGUI>());
		SceneData.Set(cheats, "_genericButtonPrefab", generic);
		// Each content parent is a child named after its field, which is how the click below finds
		// "_content" by name.
		foreach (var content in new[] { "_content", "m_ItemsContent", "m_VehiclesContent", "m_FishContent" })
			SceneData.Set(cheats, content, GameScene.Child(cheats.gameObject, content).transform);
		foreach (var list in new[] { "m_ItemsToSpawn", "m_VehiclesToSpawn", "m_FishToCatch" })
			SceneData.Set(cheats, list, new ItemData[0]);

		// The header prefab's SimpleDropDown is bound to the header's own Button, so headers carry
		// a Button too.
		var console = GameScene.Window<GUIAnimalsConsole>(canvas, "AnimalsConsole");
		var categories = GameScene.Child(console.gameObject, "List").transform;
		var button = SceneData.CreatePrefab("Button");
		button.AddComponent<Button>();
		GameScene.Child(button, "Label").AddComponent<Text>();
		var category = SceneData.CreatePrefab("Category");
		var header = GameScene.Child(category, "Header");
		SceneData.Set(header.AddComponent<SimpleDropDown>(), "_button", header.AddComponent<Button>());
		GameScene.Child(header, "Name").AddComponent<TextMeshProUGUI>();
		SceneData.Set(console, "_buttonListContent", categories);
		SceneData.Set(console, "_buttonPrefab", button);
		SceneData.Set(console, "_categoryPrefab", category);
		SceneData.Set(console, "_contentPrefab", SceneData.CreatePrefab("Content"));

		SceneData.Set(GUIManager.Instance, "_cheats", cheats);
		SceneData.Set(GUIManager.Instance, "_guiAnimalsConsole", console);
		SceneData.Set(GUIManager.Instance, "_guiMap", GameScene.Window<GUIMap>(canvas, "Map"));

		cheats.Open();
		// First throws when no generic button reads "Cheats", so a missing button fails the test
		// here.
		cheats.transform.Find("_content").GetComponentsInChildren<GUIGenericButton>().First(b => ((TextMeshProUGUI)SceneData.Get(b, "_label")).text == "Cheats").GetComponent<Button>().onClick.Invoke();
		Engine.Run(2);

		// The expected count builds each CheatCategory subclass with Activator and its
		// parameterless constructor, so an abstract subclass or one without such a constructor
		// makes this line throw.
		int actions = typeof(CheatCategory).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(CheatCategory))).Sum(t => ((CheatCategory)Activator.CreateInstance(t)).ReturnActions().Count);
		// Header buttons are excluded by their SimpleDropDown. includeInactive also counts buttons
		// inside collapsed categories.
		Assert.Equal(actions, categories.GetComponentsInChildren<Button>(true).Count(b => !b.GetComponent<SimpleDropDown>()));
		var timeHeader = categories.GetComponentsInChildren<SimpleDropDown>(true).First(d => d.GetComponentInChildren<TextMeshProUGUI>().text == "Time");
		timeHeader.GetComponent<Button>().onClick.Invoke();
		// A category's content is the sibling right after its header's category object: a header
		// under index 4 gives content at index 5.
		var timeContent = categories.GetChild(timeHeader.transform.parent.GetSiblingIndex() + 1);
		var before = GameScene.Time.CurrentDate;
		timeContent.Find("AddHour").GetComponent<Button>().onClick.Invoke();

		Assert.True(timeContent.gameObject.activeSelf);
		Assert.Equal(before.AddHours(1), GameScene.Time.CurrentDate);
		Assert.Empty(Engine.Exceptions);
	}
}
