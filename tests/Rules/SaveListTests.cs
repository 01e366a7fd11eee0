using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The saves the title scene offers: which one Continue takes, the order of the Load game list,
// files that are no saves, the autosave rotation and the cloud copies.
[Collection("Title")]
public class SaveListTests : IDisposable
{
	public SaveListTests()
	{
		Player.FirstRun();
	}

	public void Dispose()
	{
		Assert.Empty(Engine.Exceptions);
	}

	static string[] ListedSaves()
	{
		Transform list = TitleScene.Find(Player.SaveList).transform;
		return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name).ToArray();
	}

	// Save names are day_month_year_hour_minute_second without padding: neither their text order
	// nor the order they are found in gives the newest.
	[Fact]
	public void TheNewestSaveByItsNameLeadsTheListAndIsContinued()
	{
		TitleScene.Load();
		Engine.Frame();
		Player.WriteSave("9_5_2024_10_0_0.save");
		Player.WriteSave("10_5_2024_8_0_0.save");
		Player.WriteSave("1_6_2023_23_59_59.save");
		Engine.Run(120);

		Assert.Equal(new[] { "10_5_2024_8_0_0.save", "9_5_2024_10_0_0.save", "1_6_2023_23_59_59.save" }, ListedSaves());
		Assert.True(SaveFileManager.CheckIfThereIsFileToContinue(out string continued));
		Assert.Equal("10_5_2024_8_0_0.save", continued);
	}

	// A file in the save folder that does not read as a save (cut short, or not a save at all) is
	// left out, and Continue takes the newest readable save.
	[Fact]
	public void AFileThatIsNoSaveIsLeftOut()
	{
		TitleScene.Load();
		Engine.Frame();
		Player.WriteSave("1_5_2024_8_0_0.save");
		File.WriteAllBytes(SaveSystemGame.Path + "/2_5_2024_8_0_0.save", new byte[0]);
		File.WriteAllText(SaveSystemGame.Path + "/3_5_2024_8_0_0.save", "no save");
		Engine.Run(120);

		Assert.True(TitleScene.Find(Player.Menu + "Home/Continue").activeSelf);
		Assert.Equal(new[] { "1_5_2024_8_0_0.save" }, ListedSaves());
		SaveFileManager.CheckIfThereIsFileToContinue(out string continued);
		Assert.Equal("1_5_2024_8_0_0.save", continued);
	}

	// After each save the autosaves beyond five are deleted, oldest first; saves the player made
	// are kept, however old.
	[Fact]
	public void OnlyTheFiveNewestAutosavesAreKept()
	{
		TitleScene.Load();
		Engine.Frame();
		Player.WriteSave("1_1_2024_0_0_0.save");
		for (int day = 2; day <= 8; day++)
			Player.WriteSave(day + "_1_2024_0_0_0.save", autoSave: true);

		SteamCloud.Instance.QuickAccessToSaveFileDataBase.FindAndRemoveAutoSaveIfOverLimit();

		string[] kept = Directory.GetFiles(SaveSystemGame.Path).Select(Path.GetFileName).OrderBy(SaveSystemGame.NameOfFileToDate).ToArray();
		Assert.Equal(new[] { "1_1_2024_0_0_0.save", "4_1_2024_0_0_0.save", "5_1_2024_0_0_0.save", "6_1_2024_0_0_0.save", "7_1_2024_0_0_0.save", "8_1_2024_0_0_0.save" }, kept);
	}

	// The cloud only fills in saves missing here: a save that exists locally keeps its own contents.
	[Fact]
	public void TheCloudCopyNeverReplacesALocalSave()
	{
		SteamAPI.Init();
		SteamRemoteStorage.FileWrite("1_5_2024_8_0_0.save", new byte[] { 1 }, 1);
		SteamRemoteStorage.FileWrite("2_5_2024_8_0_0.save", new byte[] { 2 }, 1);
		File.WriteAllBytes(SaveSystemGame.Path + "/1_5_2024_8_0_0.save", new byte[] { 3 });

		TitleScene.Load();
		Engine.Run(2);

		Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(SaveSystemGame.Path + "/1_5_2024_8_0_0.save"));
		Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(SaveSystemGame.Path + "/2_5_2024_8_0_0.save"));
	}
}
