using System;

// The start: plays the engine's part of opening the title scene and runs the frame loop.
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("Host: started");
		return 0;
	}
}
