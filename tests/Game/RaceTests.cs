using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Races, a tractor race against a villager from the NPC pool.
public class RaceTests
{
	ItemData m_Cup, m_Medal;
	Collider m_Mine;

	[Fact]
	public void RaceWonThroughItsGatesInOrderPaysMoneyAndItems()
	{
		RaceTractor race = Open(money: 100);

		// A skipped gate is not counted: the race runs out of time and is lost.
		Start(race);
		Pass(race, 0);
		Pass(race, 2);
		Assert.Contains("Race_WrongGate_", GameScene.Said);
		Assert.True(race.IsUnderway());
		GameScene.Frames(60 * 40);
		Assert.False(race.IsUnderway());
		Assert.Equal(990, GameScene.Player.GetMoney);
		Assert.False(race.IsCooldown());

		Start(race);
		Assert.Equal(980, GameScene.Player.GetMoney);
		for (int i = 0; i < 3; i++)
			Pass(race, i);
		GameScene.Frames(60 * 10);
		Assert.False(race.IsUnderway());
		Assert.Equal(1080, GameScene.Player.GetMoney);
		Assert.Equal(1, GameScene.Inventory.GetNumberOfItemsInBackpack(m_Cup));
		Assert.Equal(2, GameScene.Inventory.GetNumberOfItemsInBackpack(m_Medal));

		// Another try during the cooldown is refused.
		GUIRacing.Instance.ShowRaceInfo(race);
		GUIRacing.Instance.OnRaceAccepted();
		Assert.Contains("Racing_Cooldown", GameScene.Said);
		GameScene.Frames(120);
		Assert.False(race.IsUnderway());
	}

	// With no money reward every item reward is still given.
	[Fact]
	public void RaceWithoutMoneyRewardGivesEveryItem()
	{
		RaceTractor race = Open(money: 0);
		Start(race);
		for (int i = 0; i < 3; i++)
			Pass(race, i);
		GameScene.Frames(60 * 10);
		Assert.Equal(990, GameScene.Player.GetMoney);
		Assert.Equal(2, GameScene.Inventory.GetNumberOfItemsInBackpack(m_Medal));
	}

	// The save names each race with its cooldown days; a save that also names a race the scene no
	// longer holds still loads the cooldowns of the races it does hold.
	[Fact]
	public void RaceCooldownsLoadPastARaceNoLongerInTheScene()
	{
		RaceTractor race = Open(money: 100);
		Assert.Equal("Race>TractorRace:0<Race", RaceManager.Instance.SaveInformation());
		RaceManager.Instance.LoadInformation("Race>HorseRace:1|TractorRace:2<Race");
		Assert.True(race.IsCooldown());
		Assert.Equal("Race>TractorRace:2<Race", RaceManager.Instance.SaveInformation());
		Assert.Empty(Engine.Exceptions);
	}

	// The rival's horse and cart in a horse cart race, seated and started as the race does it,
	// head for a first gate at the second speed that lies ahead and to their right: the horse is
	// sent to the right.
	[Fact]
	public void AIHorseCartSteersTowardAGateToItsSide()
	{
		GameScene.Open();
		var go = GameScene.Asleep("HorseCartRace");
		var race = go.AddComponent<RaceHorseCart>();
		Machines.Wire(race);
		var gate = GameScene.Child(go, "Gate_0").AddComponent<RaceGate>();
		gate.transform.localPosition = new Vector3(10f, 0f, 20f);
		Machines.Wire(gate);
		SceneData.Set(gate, "m_iSpeedID", 2);
		go.SetActive(true);
		race.Init();
		var cart = Machines.Cart();
		Machines.Wire(cart);
		cart.gameObject.SetActive(true);
		var (animal, ai) = Machines.Horse(cart, new Vector3(0f, 0f, 1.9f), "m_StripeHangeCurve", "m_StripeBendCurveLeft", "m_StripeBendCurveRight");
		cart.SetupHorse(ai);

		var racer = GameScene.Child(cart.gameObject, "Racer").AddComponent<RaceAIHorseCart>();
		racer.Init(race);
		GameScene.Frames(30);
		racer.OnStarted();
		GameScene.Frames(10);
		Assert.True(animal.MoveDirection.x > 0.1f);
		Assert.Empty(Engine.Exceptions);
	}

	// The race ground as the scene holds it: the manager with its starter, a tractor race of three
	// gates, its villager in the NPC pool (taken by the place he stands at), and the player's tractor.
	RaceTractor Open(int money)
	{
		GameScene.Open();
		Machines.Driving();
		GameScene.Player.ForceAmountMoney(1000);
		m_Cup = GameScene.Kind("Cup");
		m_Medal = GameScene.Kind("Medal");
		ItemData fuel = GameScene.Kind("Fuel");
		m_Mine = Machines.Tractor(GameScene.Asleep("Tractor"), fuel).GetComponent<Collider>();
		m_Mine.transform.position = new Vector3(3f, 0f, 0f);
		m_Mine.gameObject.SetActive(true);

		var racing = GameScene.Asleep("GUIRacing");
		GUIRacing.Instance = racing.AddComponent<GUIRacing>();
		Machines.Wire(GUIRacing.Instance);

		var pool = GameScene.Asleep("NPCDelayedBuffer");
		var npc = GameScene.Child(pool, "Racer");
		npc.SetActive(false);
		foreach (var type in new[] { typeof(AINPC), typeof(RMCustomAIPath), typeof(NPCLookAtPlayer), typeof(CapsuleCollider), typeof(Animator), typeof(InteractionSystem) })
			npc.AddComponent(type);
		SceneData.Set(pool.AddComponent<NPCDelayedBuffer>(), "_listOfNPCs", new[] { new NPCDelayedBuffer.NPCByString(npc, "Racer_NPC") });
		pool.SetActive(true);
		NPCDelayedBuffer.Instance.GetNPCByName("Racer_NPC");

		var go = GameScene.Asleep("RaceManager");
		go.AddComponent<AudioSource>();
		var manager = go.AddComponent<RaceManager>();
		SceneData.Set(manager, "m_Fluffy", GameScene.Asleep("Fluffy").AddComponent<AnimalHealth>());
		SceneData.Set(manager, "m_acCountdownSounds", new AudioClip[1]);
		SceneData.Set(manager, "m_acGoSounds", new AudioClip[1]);
		Machines.Wire(manager);
		foreach (string starter in new[] { "m_PigStarter", "m_PigDead" })
			((GameObject)SceneData.Get(manager, starter)).AddComponent<Animator>();

		var race = GameScene.Child(go, "TractorRace").AddComponent<RaceTractor>();
		SceneData.Set(race, "m_sNPCRacerBufforName", "Racer_NPC");
		SceneData.Set(race, "m_iEntryFee", 10);
		SceneData.Set(race, "m_iMoney", money);
		SceneData.Set(race, "m_Items", new[] { new Ingredient(m_Cup, 1), new Ingredient(m_Medal, 2) });
		var prefab = SceneData.CreatePrefab("RacingTractor");
		Machines.Tractor(prefab, fuel);
		prefab.AddComponent<InteractionObject>();
		SceneData.Set(race, "m_TractorPrefab", prefab);
		Machines.Wire(race);
		for (int i = 0; i < 3; i++)
		{
			var gate = GameScene.Child(race.gameObject, "Gate_" + i);
			gate.transform.localPosition = new Vector3(0f, 0f, 20f * (i + 1));
			Machines.Wire(gate.AddComponent<RaceGate>());
		}
		go.SetActive(true);
		GameScene.Frames(2);
		return race;
	}

	// The player accepts the race by the tractor (what the offer's checks and its button lead to),
	// and the countdown runs out.
	static void Start(RaceTractor race)
	{
		Assert.True(race.IsPlayerPrepared());
		RaceManager.Instance.PrepareRace(race);
		GameScene.Frames(60 * 5);
	}

	// The player's tractor drives through a gate (what its trigger leads to).
	void Pass(Race race, int gate)
	{
		race.GetGate(gate).gameObject.SendMessage("OnTriggerEnter", m_Mine);
	}
}
