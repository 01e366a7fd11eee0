using System;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// Settings stored in PlayerPrefs and read at the next start.
[Collection("Title")]
public class SettingsTests : IDisposable
{
	const string Settings = Player.Menu + "Settings/";

	public SettingsTests()
	{
		Player.FirstRun();
	}

	public void Dispose()
	{
		Assert.Empty(Engine.Exceptions);
	}

	static float Slider(string path) => TitleScene.Find(Settings + path).GetComponent<Slider>().value;

	// Stored on a machine whose decimal mark is ',', read back on one whose mark is '.'.
	[Fact]
	public void SettingsStoredUnderACommaCultureReadBackUnderADotCulture()
	{
		using (Player.Culture("de-DE"))
		{
			Player.ToMenu();
			Commands.Click(Player.Menu + "Home/Settings");
			Commands.Click(Settings + "Tabs/Audio");
			Commands.SetSlider(Settings + "Audio/MasterVolume", 40);
			Commands.Click(Settings + "Tabs/Controls");
			Commands.SetSlider(Settings + "Controls/LookSensitivity", 150);
			Commands.Click(Settings + "Back");
		}

		using (Player.Culture("en-US"))
		{
			Player.NextRun();
			Player.ToMenu();
			Assert.Equal(40f, Slider("Audio/MasterVolume"), 3);
			Assert.Equal(150f, Slider("Controls/LookSensitivity"), 3);
		}
	}

	// Audio settings stored before the voice and steps volumes existed leave those at the shipped default.
	[Fact]
	public void VolumesMissingFromOlderSettingsKeepTheShippedDefault()
	{
		PlayerPrefs.SetString("SettingsAudio_Data", "{\"master_volume\":\"0.4\",\"sfx_volume\":\"0.5\",\"music_volume\":\"0.6\"}");
		Player.ToMenu();

		Assert.Equal(40f, Slider("Audio/MasterVolume"), 3);
		Assert.Equal(100f, Slider("Audio/VoiceVolume"), 3);
		Assert.Equal(100f, Slider("Audio/StepsVolume"), 3);
	}
}
