using Xunit;

public class SaveBinderTests
{
	// Saves written by the engine's build name their types under its assembly; the binder reads them from the game's.
	[Fact]
	public void BindsEngineAssemblyTypesToTheGame()
	{
		var binder = new SerializationBinderFromUnityToFL(typeof(SoundType).Assembly.FullName);
		Assert.Equal(typeof(SoundType), binder.BindToType("Assembly-CSharp, Version=0.0.0.0", "SoundType"));
	}
}
