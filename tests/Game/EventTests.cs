using System;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class EventTests
{
	// A thunder strike by date (11:00:10) flashes its light and shows its effect when the clock passes
	// its hour, the light off after 0.1 s, the effect after 1 s; before the hour nothing fires. A seasonal
	// event of June, 18:00 to 20:59, starts at its hourly check within them and ends after them.
	[Fact]
	public void EventsRunAtTheirDateAndEndAfterIt()
	{
		GameScene.Open();
		TimeController time = GameScene.Time;
		time.SetTimePeriod(5, 10, 1950);
		var go = new GameObject("ThunderStrike");
		go.SetActive(false);
		var thunder = go.AddComponent<ThunderStrikeEvent>();
		GameObject effect = GameScene.Child(go, "Effect"), light = GameScene.Child(go, "Light");
		light.SetActive(false);
		SceneData.Set(thunder, "_thunderStrikeEffect", effect);
		SceneData.Set(thunder, "_light", light);
		SceneData.Set(thunder, "_thunderStrikeAudio", go.AddComponent<AudioSource>());
		SceneData.Set(thunder, "_radiusCenterPositionMarker", go.transform);
		SceneData.Set(thunder, "_hour", 11);
		SceneData.Set(thunder, "_activationMode", 1);
		go.SetActive(true);
		GameScene.Frames(1);

		time.SetCurrentDate(new DateTime(1950, 6, 1, 11, 0, 0));
		Assert.False(effect.activeSelf || light.activeSelf);
		time.SetCurrentDate(new DateTime(1950, 6, 1, 11, 0, 30));
		Assert.True(effect.activeSelf && light.activeSelf);
		GameScene.Frames(12);
		Assert.True(effect.activeSelf);
		Assert.False(light.activeSelf);
		GameScene.Frames(60);
		Assert.False(effect.activeSelf);

		var seasonal = new GameObject("SummerEvent");
		seasonal.SetActive(false);
		var special = seasonal.AddComponent<SpecialEvent>();
		SceneData.Set(special, "m_TimePeriods", new[] { GameScene.Periods[5] });
		SceneData.Set(special, "m_iStartHour", 18);
		SceneData.Set(special, "m_iEndHour", 20);
		seasonal.SetActive(true);
		time.SetTimePassMode(TimePassMode.Sleeping);
		Func<int, string> until = hour =>
		{
			while (time.CurrentDate < new DateTime(1950, 6, 1, hour, 0, 0))
				GameScene.Frames(1);
			return special.SaveInformation().Substring(0, 3);
		};
		Assert.Equal("0:0", until(18));
		Assert.Equal("1:0", until(21));
		Assert.Equal("0:0", until(22));
		Assert.Empty(Engine.Exceptions);
	}

	// The winter event in December puts its deco box at its spot. A box picked up stays the player's
	// when the find quest completes; one left lying goes when the event ends, so none piles up.
	[Fact]
	public void ChristmasDecoBoxLeftLyingGoesWithTheEvent()
	{
		GameScene.Open();
		TimeController time = GameScene.Time;
		ItemData deco = GameScene.Kind("DecoBox"), gift = GameScene.Kind("Gift");
		GameObject go = GameScene.Asleep("Christmas");
		var christmas = go.AddComponent<SpecialEventChristmas>();
		SceneData.Set(christmas, "m_TimePeriods", new[] { GameScene.Periods[11] });
		SceneData.Set(christmas, "m_DecoBox", GameScene.NewItem(deco));
		var tree = GameScene.Child(go, "Tree").AddComponent<ChristmasTreeDecoratable>();
		SceneData.Set(tree, "m_Decorations", new GameObject[0]);
		SceneData.Set(christmas, "m_DecoratableTree", tree);
		SceneData.Set(christmas, "m_IlluminatedTree", GameScene.Child(go, "Lights"));
		var chest = GameScene.Child(go, "Chest").AddComponent<ChristmasChest>();
		SceneData.Set(chest, "_itemData", GameScene.Kind("Chest", d => SceneData.Set(d, "_isContainter", true)));
		SceneData.Set(christmas, "m_ChristmasChest", chest);
		GameObject spots = GameScene.Child(go, "Spots");
		GameScene.Child(spots, "Spot");
		SceneData.Set(christmas, "m_tDecorationBoxRoot", spots.transform);
		SceneData.Set(christmas, "m_GiftPool", new[] { new Ingredient(gift, 1f) });
		SceneData.Set(christmas, "m_AdditionalPool", new[] { new Ingredient(gift, 1f) });
		SceneData.Set(christmas, "m_iGiftCount", 1);
		go.SetActive(true);
		GameScene.Frames(1);
		Func<Item> box = () => go.GetComponentsInChildren<Item>().FirstOrDefault(i => i.ItemData == deco);

		time.SetTimePeriod(11, 10, 1950);
		Item picked = box();
		GameScene.Inventory.AddItemToInventory(picked);
		QuestManager.Instance.OnQuestCompleted(new GameObject("ChristmasLights_Find").AddComponent<Quest>());
		GameScene.Frames(1);
		Assert.True(picked && GameScene.Inventory.HasItem(deco, 1));

		time.SetTimePeriod(0, 10, 1951);
		time.SetTimePeriod(11, 10, 1951);
		Item lying = box();
		Assert.True(lying && lying != picked);
		time.SetTimePeriod(0, 10, 1952);
		GameScene.Frames(1);
		Assert.False(lying);
		Assert.Empty(Engine.Exceptions);
	}
}
