using System;
using UnityEngine;

/// <summary>
/// Starts the game against the stand-in server and reads typed commands.
/// usage: Host --api URL --id PLAYERID --name NAME [--fb FACEBOOKTESTID] [--local]
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		var settings = new Settings { ApiEndpoint = "http://127.0.0.1:8090/api", PlayerId = "player1", PlayerName = "Player" };
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			switch (args[i])
			{
				case "--api": settings.ApiEndpoint = value; i++; break;
				case "--id": settings.PlayerId = value; i++; break;
				case "--name": settings.PlayerName = value; i++; break;
				case "--fb": settings.FacebookTestId = value; i++; break;
				case "--local": settings.IsTestingLocal = true; break;
				default:
					Console.Error.WriteLine("usage: Host --api URL --id PLAYERID --name NAME [--fb FACEBOOKTESTID] [--local]");
					return 2;
			}
		}
		Debug.Output = Console.WriteLine;
		SceneBuilder.Build(settings);
		Console.WriteLine(EngineConsole.Help);
		EngineConsole.Run(Console.In, Console.Out);
		return 0;
	}
}
