using System;
using UnityEngine;

/// <summary>
/// dotnet run --project player -- [SceneName]: loads the scene (TitleScene by default), runs a
/// second of frames, then runs the commands read from standard input, one a line, until quit, the
/// end of the input or the game quitting.
/// </summary>
public static class Program {
	public static int Main(string[] args) {
		PlayerHost.Boot();
		PlayerHost.Load(args.Length > 0 ? args[0] : "TitleScene");
		EngineLoop.Run(60);
		string line;
		while (!Application.HasQuit && (line = Console.ReadLine()) != null) {
			Console.Write(PlayerHost.Execute(line));
		}
		Application.Quit();
		Console.Out.Flush();
		// As the Unity player does on quitting, the process ends with the game's threads.
		Environment.Exit(0);
		return 0;
	}
}
