using DigitalRuby.WeatherMaker;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using WeatherType = WeatherForecast.WeatherType;

public class PhysiologyTests
{
	// What the player prefab adds for the body: clothing (none worn), the water check, the physiology in a
	// mild climate, and the character states under KazioStates; the states' icon panel, the closed map
	// window the physiology asks about fast travel, the achievement counter (asleep) and the event system.
	internal static Physiology Body()
	{
		var panel = new GameObject("CharacterStates");
		panel.SetActive(false);
		var info = Child(panel, "StateInfo");
		foreach (string text in new[] { "Name", "Description", "AdditionalInfo" })
			Child(info, text).AddComponent<TextMeshProUGUI>();
		var template = Child(panel, "Template");
		SceneData.Set(template.AddComponent<GUIFlasher>(), "m_Image", template.AddComponent<Image>());
		var icons = panel.AddComponent<GUICharacterStates>();
		SceneData.Set(icons, "m_StateInfo", info);
		SceneData.Set(icons, "m_Template", template);
		panel.SetActive(true);

		Player player = GameScene.Player;
		var states = Child(player.gameObject, "KazioStates");
		states.SetActive(false);
		Child(states, "SleepDepravation").AddComponent<CharacterState_SleepDepravation>();
		Child(states, "Pneumonia").AddComponent<CharacterState_Pneumonia>();
		SceneData.Set(Child(states, "Cold").AddComponent<CharacterState_Cold>(), "m_acSniffles", new[] { new AudioClip() });
		SceneData.Set(Child(states, "Wet").AddComponent<CharacterState_Wet>(), "m_cDrynessOverTemperature", new AnimationCurve(new Keyframe(0f, 1f)));
		states.AddComponent<KazioStates>();
		states.SetActive(true);

		// The player's own components, with their scene data before they wake.
		player.gameObject.SetActive(false);
		ItemData undershirt = GameScene.Kind("Undershirt");
		var clothing = player.gameObject.AddComponent<Clothing>();
		SceneData.Set(clothing, "m_DefaultItemDatas", new[] { undershirt, undershirt, undershirt, undershirt });
		player.gameObject.AddComponent<SubmersionChecker>();
		var body = player.gameObject.AddComponent<Physiology>();
		SceneData.Set(body, "m_cTemperatureInfluence", new AnimationCurve(new Keyframe(0f, 0f)));
		SceneData.Set(body, "m_TooTiredSounds", new[] { new AudioClip() });
		SceneData.Set(player, "Physiology", body);
		SceneData.Set(player, "Clothing", clothing);
		player.gameObject.SetActive(true);

		var map = new GameObject("Map");
		map.SetActive(false);
		SceneData.Set(GUIManager.Instance, "_guiMap", map.AddComponent<GUIMap>());
		GameScene.Inactive<AchievementCounter>("AchievementCounter");
		new GameObject("EventSystem").AddComponent<EventSystem>();
		// The game is being played, as after the menu: physiology runs only then.
		GameManager.Instance.PauseGame(false);
		GameScene.Time.SetTimePassMode(TimePassMode.Normal);
		return body;
	}

	static ItemData Food(string name, float energy, float hydration, float rest, float heating)
	{
		object values = new NutritionalValues();
		SceneData.Set(values, "_energy", energy);
		SceneData.Set(values, "_hydration", hydration);
		SceneData.Set(values, "_rest", rest);
		return GameScene.Kind(name, d => { SceneData.Set(d, "_nutritionValues", values); SceneData.Set(d, "_heating", heating); });
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// Six hours take hunger, water and energy down by their daily rates and a meal gives them back; a day's
	// rain soaks the player (Wet, then Cold after 12 wet hours) while 20 hours awake bring
	// SleepDepravation, which four hours asleep in bed end. Lukewarm soup does not cure the cold, hot tea does.
	[Fact]
	public void NeedsFallFoodRestoresAndStatesComeAndGo()
	{
		GameScene.Open();
		Physiology body = Body();
		KazioStates states = KazioStates.Instance;
		Engine.FrameDelta = 1f / 3f;
		var start = GameScene.Time.CurrentDate;
		GameScene.Frames(1080);
		double days = (GameScene.Time.CurrentDate - start).TotalDays;
		Assert.InRange(days, 0.24, 0.26);
		Assert.Equal(body.MaxHunger - 2000f * days, body.Hunger, 5.0);
		Assert.Equal(body.MaxHydration - 2f * days, body.Hydration, 0.01);
		Assert.Equal(body.MaxEnergy - 24f * days, body.Energy, 0.1);

		GameScene.Inventory.Consume(GameScene.NewItem(Food("Bread", 300f, 0.25f, 10f, 0f)), 1);
		Assert.Equal(body.MaxHunger - 2000f * days + 300f, body.Hunger, 5.0);
		Assert.Equal(body.MaxHydration - 2f * days + 0.25f, body.Hydration, 0.01);
		Assert.Equal(body.MaxEnergy, body.Energy);

		((WeatherMakerProfileScript)SceneData.Get(WeatherForecast.Instance, "_rain")).RainIntensity = 1f;
		WeatherForecast.Instance.RandomWeatherEnabled = false;
		WeatherForecast.Instance.ForceWeather(WeatherType.Rain);
		GameScene.Frames(270);
		Assert.True(states.GetKazioStateByType<CharacterState_Wet>().IsActive);
		Assert.False(states.GetKazioStateByType<CharacterState_SleepDepravation>().IsActive);
		GameScene.Frames(2400);
		Assert.True(states.GetKazioStateByType<CharacterState_SleepDepravation>().IsActive);
		var cold = states.GetKazioStateByType<CharacterState_Cold>();
		Assert.True(cold.IsActive);

		GameScene.Inventory.Consume(GameScene.NewItem(Food("Soup", 200f, 0.2f, 0f, 5f)), 1);
		Assert.True(cold.IsActive);
		GameScene.Inventory.Consume(GameScene.NewItem(Food("Tea", 0f, 0.3f, 0f, 10f)), 1);
		Assert.False(cold.IsActive);

		float energy = body.Energy;
		body.SetSleeping(true, true);
		GameScene.Time.SetTimePassMode(TimePassMode.Sleeping);
		GameScene.Frames(24);
		Assert.False(states.GetKazioStateByType<CharacterState_SleepDepravation>().IsActive);
		Assert.True(body.Energy > energy);
		Assert.Empty(Engine.Exceptions);
	}
}
