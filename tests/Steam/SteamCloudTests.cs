using System.IO;
using Steamworks;
using UnityEngine.StandIn;
using Xunit;

[Collection("Steam")]
public class SteamCloudTests
{
	// On quit the newest ten saves go to the cloud; the next start downloads a save missing locally.
	[Fact]
	public void PushesTheNewestSavesOnQuitAndFetchesMissingOnes()
	{
		SteamScene.UseNewDataFolder();
		SaveSystemGame.Clear();
		for (int minute = 0; minute < 11; minute++)
			File.WriteAllBytes(SaveSystemGame.Path + "/01_02_2024_10_" + minute + "_00.save", new byte[] { (byte)minute });
		SteamScene.Open(withCloud: true);
		Engine.Run(2);
		Engine.Reset(); // quitting tears the scene down

		string newest = SaveSystemGame.Path + "/01_02_2024_10_10_00.save";
		File.Delete(newest);
		SteamScene.Open(withCloud: true);
		Engine.Run(2);
		Assert.Equal(new byte[] { 10 }, File.ReadAllBytes(newest));
		Assert.Equal(10, SteamRemoteStorage.GetFileCount());
		Assert.False(SteamRemoteStorage.FilePersisted("01_02_2024_10_0_00.save"));
	}
}
