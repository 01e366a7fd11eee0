using DigitalRuby.WeatherMaker;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using WeatherType = WeatherForecast.WeatherType;

public class PhysiologyTests
{
	// The character states under KazioStates, then the player's physiology (in a mild climate, no
	// clothing worn) woken; the states' icon panel, the closed map window the physiology asks about fast
	// travel and the achievement counter (asleep).
	internal static Physiology Body()
	{
		var panel = new GameObject("CharacterStates");
		panel.SetActive(false);
		var info = GameScene.Child(panel, "StateInfo");
		foreach (string text in new[] { "Name", "Description", "AdditionalInfo" })
			GameScene.Child(info, text).AddComponent<TextMeshProUGUI>();
		var template = GameScene.Child(panel, "Template");
		SceneData.Set(template.AddComponent<GUIFlasher>(), "m_Image", template.AddComponent<Image>());
		var icons = panel.AddComponent<GUICharacterStates>();
		SceneData.Set(icons, "m_StateInfo", info);
		SceneData.Set(icons, "m_Template", template);
		panel.SetActive(true);

		Player player = GameScene.Player;
		var states = GameScene.Child(player.gameObject, "KazioStates");
		states.SetActive(false);
		GameScene.Child(states, "SleepDepravation").AddComponent<CharacterState_SleepDepravation>();
		GameScene.Child(states, "Pneumonia").AddComponent<CharacterState_Pneumonia>();
		SceneData.Set(GameScene.Child(states, "Cold").AddComponent<CharacterState_Cold>(), "m_acSniffles", new[] { new AudioClip() });
		SceneData.Set(GameScene.Child(states, "Wet").AddComponent<CharacterState_Wet>(), "m_cDrynessOverTemperature", new AnimationCurve(new Keyframe(0f, 1f)));
		states.AddComponent<KazioStates>();
		states.SetActive(true);

		var body = player.Physiology;
		body.enabled = true;

		var map = new GameObject("Map");
		map.SetActive(false);
		SceneData.Set(GUIManager.Instance, "_guiMap", map.AddComponent<GUIMap>());
		GameScene.Inactive<AchievementCounter>("AchievementCounter");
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

	// Sleep forced where the player stands ends (as a reset or death ends it) before the screen is
	// fully black; the blackout coming after that puts no one to sleep.
	[Fact]
	public void ForcedSleepEndedBeforeTheBlackoutStaysAwake()
	{
		GameScene.Open();
		Physiology body = Body();
		var bars = new GameObject("PhysiologyAndHealth");
		bars.SetActive(false);
		SceneData.Set(bars.AddComponent<GUIPhysiology>(), "m_DreamHints", new TextMeshProUGUI[0]);
		SceneData.Set(GUIManager.Instance, "_guiPhysiologyAndHealth", bars);
		body.ForceSleepHereAndNow();
		GameScene.Player.CurrentActivity.EndActivity();
		GameScene.Frames(1);
		GUIManager.Instance.GUIPhysiology.OnFullBlackout?.Invoke();
		Assert.Equal(TimePassMode.Normal, GameScene.Time.TimePassMode);
		Assert.Empty(Engine.Exceptions);
	}
}
