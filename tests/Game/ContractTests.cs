using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class ContractTests
{
	// Anthony, who takes the goods at the market: awake once with his body not loaded, then parked by the NPC buffer.
	static Text Anthony()
	{
		new GameObject("AIHealthManager").AddComponent<AIHealthManager>();
		var npc = new GameObject("Anthony_PGR");
		npc.SetActive(false);
		new GameObject("DebugState").transform.SetParent(npc.transform, false);
		npc.AddComponent<AIHealth>();
		npc.AddComponent<NPCLookAtPlayer>();
		npc.AddComponent<BodyConnect>().enabled = false;
		var voice = npc.AddComponent<NPCSpeakingAbility>();
		SceneData.Set(voice, "m_asMouth", npc.AddComponent<AudioSource>());
		SceneData.Set(voice, "m_acMumbles", new AudioClip[1]);
		SceneData.Set(voice, "m_acMumblesShort", new AudioClip[1]);
		npc.AddComponent<AINPC>();
		npc.SetActive(true);
		npc.SetActive(false);
		var buffer = GameScene.Inactive<NPCDelayedBuffer>("NPCDelayedBuffer");
		SceneData.Set(buffer, "_listOfNPCs", new[] { new NPCDelayedBuffer.NPCByString { NPCGO = npc, NPCName = npc.name } });
		return (Text)SceneData.Get(DialoguePrinter.Instance, "_text");
	}

	// The contract board as the game's windows start (five contract buttons made from their prefab), opened.
	static GUITakeContract Board()
	{
		var prefab = SceneData.CreatePrefab("ContractButton");
		prefab.AddComponent<Button>();
		MarketTests.Filled(prefab.AddComponent<PanelButton>());
		var board = MarketTests.Filled(MarketTests.Asleep<GUITakeContract>());
		board.gameObject.AddComponent<ControllerNavigation>();
		SceneData.Set(board, "_buttonPrefab", prefab);
		board.StartInit();
		board.Open();
		return board;
	}

	static void Click(Component ui, string button)
	{
		((Button)SceneData.Get(ui, button)).onClick.Invoke();
	}

	// A contract taken as the confirm button takes it and completed from the backpack: reward paid,
	// goods taken, no more contracts this year. Refused: one unit short takes and pays nothing.
	[Fact]
	public void CompletesATakenContractFromTheBackpack()
	{
		GameScene.Open();
		var goods = Enumerable.Range(0, 20).Select(i => GameScene.Kind("Good" + i, d => SceneData.Set(d, "_price", 100 + 10 * i))).ToArray();
		MarketTests.OpenMarket(goods, market =>
		{
			var manager = market.AddComponent<ContractManager>();
			SceneData.Set(manager, "_acceptableItems", goods);
			SceneData.Set(manager, "_priceMulti", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			SceneData.Set(manager, "_overlapHelper", new GameObject("ContractZone").AddComponent<OverlapHelperZone>());
		});
		Text said = Anthony();
		ContractManager contracts = ContractManager.Instance;
		Assert.Equal(ContractManager.NumberOfContractsPerSeason, contracts.GetContracts.Count);

		GUITakeContract board = Board();
		board.GetComponentInChildren<PanelButton>(true).OnPointerClick(null);
		Click(board, "_yesButton");
		Contract contract = contracts.GetCurrentContract.Value;
		Assert.Equal(contracts.GetContracts[0].ItemAmount, contract.ItemAmount);
		Assert.Equal(ContractManager.StateOfContracts.Signed, contracts.GetStateOfContracts);
		foreach ((ItemData good, int amount) in contract.ItemAmount)
			GameScene.Backpack.AddItemsFromData(good, amount);
		(ItemData last, int lastAmount) = contract.ItemAmount.Last();
		GameScene.Inventory.RemoveItem(last, 1);

		Click(board, "_completeContractButton");
		Assert.Equal("?Dont_Have_Enough_Contract?", said.text);
		Assert.Equal(0, GameScene.Player.GetMoney);
		Assert.Equal(lastAmount - 1, GameScene.Inventory.GetNumberOfItems(last));
		Assert.Equal(ContractManager.StateOfContracts.Signed, contracts.GetStateOfContracts);

		GameScene.Backpack.AddItemsFromData(last, 1);
		Click(board, "_completeContractButton");
		Assert.Equal(contract.GetReward(), GameScene.Player.GetMoney);
		Assert.All(contract.ItemAmount, demand => Assert.Equal(0, GameScene.Inventory.GetNumberOfItems(demand.Item1)));
		Assert.Equal(ContractManager.StateOfContracts.NoMore, contracts.GetStateOfContracts);
	}
}
