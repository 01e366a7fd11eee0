using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class TextsTests
{
	// A locale's files load in order with Common last; each file's keys are found, the first
	// file's value wins a duplicate, and the hero's lines print the text of their key.
	[Fact]
	public void SetLanguageReadsEachFileAndTheFirstWinsADuplicate()
	{
		GameScene.Open();
		Engine.RegisterResource("Data/Localized/T1/Texts", new TextAsset("Hello \"Hello there\"\nShared \"from texts\""));
		Engine.RegisterResource("Data/Localized/T1/Items", new TextAsset("Potato \"A potato\"\nShared \"from items\""));
		foreach (var file in new[] { "Tutorials", "DreamHints", "Quests", "NPC", "DLC_1", "DLC_2" })
			Engine.RegisterResource("Data/Localized/T1/" + file, new TextAsset(""));
		Engine.RegisterResource("Data/Localized/Common", new TextAsset("Brand \"Common name\""));
		try
		{
			LocalizedTexts.SetLanguage("T1");

			Assert.Equal("A potato", LocalizedTexts.Get("Potato"));
			Assert.Equal("Common name", LocalizedTexts.Get("Brand"));
			Assert.Equal("from texts", LocalizedTexts.Get("Shared"));
			GameScene.Player.SpeakAbility.Speak("Hello");
			Assert.Equal("Hello there", ((Text)SceneData.Get(DialoguePrinter.Instance, "_text")).text);
			// Refused: a key no file holds.
			Assert.Equal("?Missing?", LocalizedTexts.Get("Missing"));
		}
		finally
		{
			Engine.RegisterResource("Data/Localized/Common", null);
			LocalizedTexts.SetLanguage("EN");
		}
	}

	// A file whose last value is not followed by an end of line still gives that value.
	[Fact]
	public void TheLastValueOfAFileWithoutALineEndIsRead()
	{
		GameScene.Open();
		Engine.RegisterResource("Data/Localized/T2/Texts", new TextAsset("Potato Spud"));
		foreach (var file in new[] { "Items", "Tutorials", "DreamHints", "Quests", "NPC", "DLC_1", "DLC_2" })
			Engine.RegisterResource("Data/Localized/T2/" + file, new TextAsset(""));
		try
		{
			LocalizedTexts.SetLanguage("T2");

			Assert.Equal("Spud", LocalizedTexts.Get("Potato"));
		}
		finally
		{
			LocalizedTexts.SetLanguage("EN");
		}
	}
}
