using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TorroNor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A screen as a game writes one; it keeps the buttons it was told were pressed.
public class TestScreen : ScreenSuperclass
{
	public List<string> pressed = new List<string>();

	public ButtonSuperclass ActionButton { set { actionBtn = value; } }

	public override void onButtonPress(ButtonSuperclass btnPressed)
	{
		pressed.Add(btnPressed.name);
	}
}

// A game's boot object: applicationInit registers the facades that its config declares.
public class TestGame : KickStart
{
	public override void applicationInit()
	{
		ScreenFacade screens = facadeManager.getItem("facades.screenFacade") as ScreenFacade;
		if (screens != null) facadeManager.SetScreenFacade(screens);
		AudioFacade audio = facadeManager.getItem("facades.audioFacade") as AudioFacade;
		if (audio != null) Facades<AudioFacade>.Register(audio);
		GameSceneFacade scenes = facadeManager.getItem("facades.gameSceneFacade") as GameSceneFacade;
		if (scenes != null) Facades<GameSceneFacade>.Register(scenes);
	}

	public FacadeManager Facades { get { return facadeManager; } }
}

// Each test starts from a clean engine and clean framework singletons.
public abstract class GameTest
{
	protected const string ScreenFacadeXml = "<facades><screenFacade type=\"TorroNor.ScreenFacade\" update=\"update\">{0}</screenFacade></facades>";

	protected GameTest()
	{
		Engine.Reset();
		FacadeManager._instance = null;
		FacadeManager.kickStart = null;
		SafeMemory._instance = null;
		typeof(Controls).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		TreeItem.SetEventHookCallback(null);
	}

	// A "Main Camera" and the boot object, its xmls named after their root elements, before the first
	// frame; frames then run until boot is complete.
	protected static TestGame CreateGame(params string[] xmls)
	{
		new GameObject("Main Camera").AddComponent<Camera>();
		TestGame game = new GameObject("Boot").AddComponent<TestGame>();
		game.xmls = xmls.Select(x => new TextAsset(x) { name = Regex.Match(x, @"<(\w+)").Groups[1].Value }).ToArray();
		return game;
	}

	protected static TestGame Boot(params string[] xmls)
	{
		TestGame game = CreateGame(xmls);
		RunUntil(() => game.IsInitialised);
		return game;
	}

	protected static void RunUntil(Func<bool> condition)
	{
		for (int frame = 0; frame < 200 && !condition(); frame++) Engine.RunFrame();
		Assert.True(condition(), "condition not reached in 200 frames");
	}

	protected static Drawn Drawn(string text)
	{
		return Engine.DrawList.FirstOrDefault(d => d.text == text);
	}

	protected static string Dir()
	{
		string d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(d);
		return d;
	}

	protected static string Write(string dir, string name, string text)
	{
		string p = Path.Combine(dir, name);
		File.WriteAllText(p, text);
		return p;
	}

	// What the action writes to the console.
	protected static string Logged(Action a)
	{
		StringWriter w = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(w);
		try { a(); } finally { Console.SetOut(old); }
		return w.ToString();
	}

	// Clicks at a point given in GUI coordinates (top-left origin).
	protected static void Click(float x, float y)
	{
		Input.Click(new Vector3(x, Screen.height - y, 0));
	}
}
