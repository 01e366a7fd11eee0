/*
 * Tests quest progress through the QuestManager. Each test builds a quest manager object while it
 * is inactive, sets its quests' private fields through SceneData.Set, activates it and runs one
 * frame before calling the manager. Game events then go in through BuildingAdministrator, player
 * interactions or OnQuestEvent, and the tests assert on quest state, money and the save string.
 * The shared QuestLog helper registers the quest log with GUIManager first, and each test ends by
 * checking that Engine.Exceptions is empty.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class QuestTests
{
	// A quest under the manager, its lists empty as the scene's serialized quest leaves them.
	static T Quest<T>(GameObject manager, string name) where T : Quest
	{
		var go = new GameObject(name);
		go.transform.SetParent(manager.transform, false);
		var quest = go.AddComponent<T>();
		// Only fields found on typeof(Quest) are scanned, so array fields declared on a subclass
		// such as QuestBuilding keep their defaults. Arrays that are already set are left as they
		// are.
		foreach (var field in typeof(Quest).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			if (field.FieldType.IsArray && field.GetValue(quest) == null)
				field.SetValue(quest, System.Array.CreateInstance(field.FieldType.GetElementType(), 0));
		return quest;
	}

	// The quest log that completions refresh, with its line prefab.
	static void QuestLog()
	{
		var line = SceneData.CreatePrefab("QuestLine");
		foreach (var type in new[] { typeof(RectTransform), typeof(Image), typeof(Button), typeof(ControllerNavigationElement) })
			line.AddComponent(type);
		var offset = new GameObject("Offset");
		offset.transform.SetParent(line.transform, false);
		offset.AddComponent<RectTransform>();
		new GameObject("Highlighted").AddComponent<CanvasGroup>().transform.SetParent(offset.transform, false);
		var title = new GameObject("Normal").AddComponent<TextMeshProUGUI>();
		title.transform.SetParent(offset.transform, false);
		// The line component gets exactly one name text, the "Normal" label placed under Offset.
		SceneData.Set(GameScene.Fill(line.AddComponent<GUIQuestLogLine>()), "m_Names", new[] { title });
		var log = GameScene.Fill(GameScene.Asleep<GUIQuestLog>());
		SceneData.Set(log, "m_QuestLogLinePrefab", line);
		SceneData.Set(GUIManager.Instance, "_guiQuestLog", log);
	}

	// A new game starts a building quest and a collection quest; the barn built at its proxy's place
	// completes the first, two apples picked up the second; the reward is paid and the save string
	// holds their states. Refused: a shed at the barn's place, or a barn elsewhere, completes nothing.
	[Fact]
	public void NewGameQuestsCompleteOnTheirEventsAndPay()
	{
		GameScene.Open();
		GameManager.Instance.CurrentCheckpoint = Checkpoint.Cutscene_EndOfTutorial;
		QuestLog();
		var apple = GameScene.Kind("Apple");

		var go = new GameObject("QuestManager");
		// Kept inactive until the quests and lists below are assigned, then activated, so the
		// components wake with their fields already filled.
		go.SetActive(false);
		var build = Quest<QuestBuilding>(go, "BuildBarn");
		var proxy = new GameObject("Barn");
		proxy.transform.position = new Vector3(10f, 0f, 5f);
		// The proxy marks where the barn must stand, and "Barn" is the name a built object is
		// matched against.
		SceneData.Set(build, "m_BuildingObjectives", new[] { proxy });
		SceneData.Set(build, "m_ObjectsToLocNames", new[] { "Barn" });
		SceneData.Set(build, "m_iMoney", 300);
		var gather = Quest<QuestCollection>(go, "GatherApples");
		SceneData.Set(gather, "m_Data", SceneData.CreateAsset<QuestCollectionData>("Apples", d => SceneData.Set(d, "m_ItemsToCollect", new[] { new Ingredient(apple, 2f) })));
		var manager = go.AddComponent<QuestManager>();
		SceneData.Set(manager, "m_StartingQuests", new Quest[] { build, gather });
		SceneData.Set(manager, "m_MainQuests", new Quest[0]);
		SceneData.Set(manager, "m_ObsoleteQuests", new Quest[0]);
		SceneData.Set(manager, "m_Harvester", SceneData.CreatePrefab("Harvester").AddComponent<Harvester>());
		go.SetActive(true);
		GameScene.Frames(1);

		manager.OnNewGameStarted();
		Assert.True(build.IsStarted() && gather.IsStarted());
		Assert.True(proxy.activeSelf);
		// Each wrong build fails one test in turn: the shed is at the proxy's exact spot with the
		// wrong name, and the barn has the right name but lies 20 units away on x.
		foreach (var (name, position) in new[] { ("Shed", new Vector3(10f, 0f, 5f)), ("Barn(Clone)", new Vector3(30f, 0f, 5f)) })
		{
			var wrong = new GameObject(name);
			wrong.transform.position = position;
			BuildingAdministrator.Instance.OnBuild(wrong);
		}
		Assert.False(build.IsCompleted());
		var barn = new GameObject("Barn(Clone)");
		// It is 0.2 off on x and 3 up on y from the proxy, yet it still counts as built at the
		// proxy's place.
		barn.transform.position = new Vector3(10.2f, 3f, 5f);
		BuildingAdministrator.Instance.OnBuild(barn);
		Assert.True(build.IsCompleted());
		Assert.False(proxy.activeSelf);

		// Completion is checked before each pickup, so after one apple of the two set in m_Data
		// the quest is still open.
		foreach (var item in new[] { GameScene.NewItem(apple), GameScene.NewItem(apple) })
		{
			Assert.False(gather.IsCompleted());
			GameScene.Player.OnInteraction(new Interaction("Pick", typeof(PickingUpActivity), item.gameObject));
			GameScene.Frames(1);
		}
		Assert.True(gather.IsCompleted());

		// Paying the reward leaves exactly the quest's m_iMoney of 300 on the player.
		manager.ApplyQuestRewards(build, null);
		Assert.Equal(300, GameScene.Player.GetMoney);
		// The expected string is compared whole, with both starting quests in their order in
		// m_StartingQuests, so any change to quest order or state encoding changes it.
		Assert.Equal("Quests>2|BuildBarn:0:1:1:0:1:0:1&0|GatherApples:0:1:1:0:1:0:1&2<QuestsMain>-1|-1<Main", manager.SaveInformation());
		Assert.Empty(Engine.Exceptions);
	}

	// A treasure quest started by its letter pays its money when the treasure is dug up, and only
	// then: a later quest event pays nothing more.
	[Fact]
	public void TreasureQuestPaysItsMoneyOnce()
	{
		GameScene.Open();
		GameManager.Instance.CurrentCheckpoint = Checkpoint.Cutscene_EndOfTutorial;
		QuestLog();

		var go = new GameObject("QuestManager");
		go.SetActive(false);
		var treasure = Quest<QuestTreasure>(go, "Treasure");
		SceneData.Set(treasure, "m_TreasureObjects", new[] { new GameObject("TreasureChest") });
		// The quest starts only on LetterRead "3"; the later event with "4" matches no condition.
		SceneData.Set(treasure, "m_StartingConditions", new[] { new QuestCondition(global::Quest.Event.LetterRead, "3") });
		SceneData.Set(treasure, "m_CompletionConditions", new[] { new QuestCondition(global::Quest.Event.HiddenObjectUnearthed, "Chest") });
		SceneData.Set(treasure, "m_iMoney", 200);
		var manager = go.AddComponent<QuestManager>();
		SceneData.Set(manager, "m_Harvester", SceneData.CreatePrefab("Harvester").AddComponent<Harvester>());
		go.SetActive(true);
		GameScene.Frames(1);

		manager.OnQuestEvent(global::Quest.Event.LetterRead, "3");
		Assert.True(treasure.IsStarted());
		manager.OnQuestEvent(global::Quest.Event.HiddenObjectUnearthed, "Chest");
		Assert.True(treasure.IsCompleted());
		Assert.Equal(200, GameScene.Player.GetMoney);
		// A different unearthed object and a second letter come after completion; the money stays
		// at 200.
		manager.OnQuestEvent(global::Quest.Event.HiddenObjectUnearthed, "Bottle");
		manager.OnQuestEvent(global::Quest.Event.LetterRead, "4");
		Assert.Equal(200, GameScene.Player.GetMoney);
		Assert.Empty(Engine.Exceptions);
	}
}
