using System;
using UnityEngine;
using UnityEngine.StandIn;

// The start: plays the engine's part of opening the title scene and runs the frame loop.
// Each line on standard input is one command of the stand-in keyboard and mouse (see Commands).
public static class Program
{
	public static int Main(string[] args)
	{
		TitleScene.Load();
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
