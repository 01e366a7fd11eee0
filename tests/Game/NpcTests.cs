using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class NpcTests
{
	// A villager who likes flowers (worth 40) and brandy (worth 15), awake as the scene loads him.
	static AINPC Villager(string name, params Ingredient[] gifts)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		new GameObject("DebugState").transform.SetParent(go.transform, false);
		go.AddComponent<Animator>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<CustomAIPath>();
		go.AddComponent<AIHealth>();
		go.AddComponent<NPCLookAtPlayer>();
		go.AddComponent<BodyConnect>().enabled = false;
		var voice = go.AddComponent<NPCSpeakingAbility>();
		SceneData.Set(voice, "m_asMouth", go.AddComponent<AudioSource>());
		SceneData.Set(voice, "m_acMumbles", new AudioClip[1]);
		SceneData.Set(voice, "m_acMumblesShort", new AudioClip[1]);
		var npc = go.AddComponent<AINPC>();
		SceneData.Set(npc, "m_PotentialGifts", gifts);
		return npc;
	}

	// The conversation window, opened for the villager as the player's talk opens it.
	static void Talk(AINPC npc)
	{
		var window = MarketTests.Filled(MarketTests.Asleep<GUINPCInteraction>());
		window.gameObject.AddComponent<ControllerNavigation>();
		window.gameObject.AddComponent<RectTransform>();
		var button = SceneData.CreatePrefab("ListButton");
		button.AddComponent<Button>();
		foreach (string state in new[] { "Normal", "Highlighted" })
		{
			var part = new GameObject(state);
			part.transform.SetParent(button.transform, false);
			new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(part.transform, false);
		}
		SceneData.Set(window, "m_ListButtonPrefab", button);
		SceneData.Set(GameScene.Inactive<RaceManager>("RaceManager"), "m_AllRaces", new Race[0]);
		SceneData.Set(GUIManager.Instance, "_guiNPCInteraction", window);
		GUIRacing.Instance = MarketTests.Filled(MarketTests.Asleep<GUIRacing>());
		window.StartInit();
		GUIManager.Instance.OpenNPCInteractionsWindow(npc);
	}

	// Gifts the villager likes raise relations by their worth and leave the backpack, moving him up the
	// bands; a gift not carried changes nothing.
	[Fact]
	public void GiftsFightsAndTasksMoveRelations()
	{
		GameScene.Open();
		new GameObject("AIHealthManager").AddComponent<AIHealthManager>();
		var flowers = GameScene.Kind("Flowers");
		var brandy = GameScene.Kind("Brandy");
		AINPC npc = Villager("Maria_PGR", new Ingredient(flowers, 40f), new Ingredient(brandy, 15f));
		npc.gameObject.SetActive(true);
		Talk(npc);
		Assert.Equal(AINPC.PlayerRelationsLevel.Neutral, npc.GetPlayerRelationsLevel());

		npc.OnGiftFromPlayer(flowers);
		Assert.Equal(0, npc.PlayerRelations);
		GameScene.Backpack.AddItemsFromData(flowers, 2);
		GameScene.Backpack.AddItemsFromData(brandy, 1);
		npc.OnGiftFromPlayer(flowers);
		Assert.Equal(40, npc.PlayerRelations);
		Assert.Equal(AINPC.PlayerRelationsLevel.Friendly, npc.GetPlayerRelationsLevel());
		npc.OnGiftFromPlayer(flowers);
		npc.OnGiftFromPlayer(brandy);
		Assert.Equal(95, npc.PlayerRelations);
		Assert.Equal(AINPC.PlayerRelationsLevel.Cordial, npc.GetPlayerRelationsLevel());
		Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(flowers) + GameScene.Inventory.GetNumberOfItems(brandy));
		Assert.Empty(Engine.Exceptions);
	}
}
