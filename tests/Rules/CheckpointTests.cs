using System;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// A story checkpoint left pending (the game stores it in PlayerPrefs) decides what Continue starts.
[Collection("Title")]
public class CheckpointTests : IDisposable
{
	public CheckpointTests()
	{
		Player.FirstRun();
	}

	public void Dispose()
	{
		Assert.Empty(Engine.Exceptions);
	}

	// Continue is offered without any save; the tutorial checkpoint goes back to the tutorial, a
	// later one starts the story anew rather than loading a save.
	[Theory]
	[InlineData(Checkpoint.Tutorial, GameManager.Mode.AutostartTutorial)]
	[InlineData(Checkpoint.Fire, GameManager.Mode.AutostartNewGame)]
	public void APendingCheckpointChoosesWhatContinueStarts(Checkpoint checkpoint, GameManager.Mode start)
	{
		PlayerPrefs.SetInt("Checkpoint", (int)checkpoint);
		Player.ToMenu();

		Assert.True(TitleScene.Find(Player.Menu + "Home/Continue").activeSelf);
		Commands.Click(Player.Menu + "Home/Continue");
		Assert.Equal(start, GameManager.ms_iMode);
	}
}
