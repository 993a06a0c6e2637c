// Runs the framework the way a game does, on the stand-in for the Unity engine in stubs/UnityEngine:
// a KickStart subclass on a GameObject boots from config.xml on the engine's frame loop, and the
// frame after boot is printed from the stand-in's draw list.
using System;
using System.IO;
using TorroNor;
using UnityEngine;

// ScreenSuperclass is abstract: a game subclasses it for each screen.
public class MenuScreen : ScreenSuperclass
{
}

public class ExampleGame : KickStart
{
	// Registers the facades that config.xml declares; KickStart runs this before facadeManager.init.
	public override void applicationInit()
	{
		facadeManager.SetScreenFacade((ScreenFacade)facadeManager.getItem("facades.screenFacade"));
		Facades<AudioFacade>.Register((AudioFacade)facadeManager.getItem("facades.audioFacade"));
		Facades<GameSceneFacade>.Register((GameSceneFacade)facadeManager.getItem("facades.gameSceneFacade"));
	}
}

public static class Program
{
	public static void Main()
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		ExampleGame game = new GameObject("Boot").AddComponent<ExampleGame>();
		game.xmls = new[] { new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.xml"))) { name = "config" } };

		for (int frame = 0; frame < 100 && !game.IsInitialised; frame++)
		{
			Engine.RunFrame();
		}
		Engine.RunFrame();

		Console.WriteLine("Draw list of the frame after boot:");
		Engine.PrintDrawList();
	}
}
