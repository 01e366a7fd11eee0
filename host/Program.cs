using System;
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

// The start: plays the engine's part of opening the title scene and runs the frame loop.
// Each line on standard input is one command of the stand-in keyboard and mouse (see Commands).
public static class Program
{
	public static int Main(string[] args)
	{
		// With GAME_STANDIN_SERVER set, the feedback server's replacement answers at that address (stubs/FeedbackServer).
		string server = Environment.GetEnvironmentVariable("GAME_STANDIN_SERVER");
		using var feedback = string.IsNullOrEmpty(server) ? null : new FeedbackServer(server, Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "FeedbackServer"));
		TitleScene.Load();
		// The game scene is not written: the host tells what it would start with.
		SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Host: scene loaded: " + scene.name
			+ " (game mode " + GameManager.ms_iMode + ", selected save '" + GameManager.ms_sSelectedSavefileName + "')");
		Console.WriteLine("Host: saves are read from " + SaveSystemGame.Path);
		Engine.Frame();

		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			try
			{
				if (!Commands.Run(line))
					Console.WriteLine("Host: unknown command: " + line);
			}
			catch (Exception e)
			{
				Console.WriteLine("Host: " + e);
			}
		}
		Console.WriteLine(Engine.QuitRequested ? "Host: quit" : "Host: end of input");
		return 0;
	}
}
