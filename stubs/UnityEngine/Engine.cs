// Stand-in for the Unity engine (the player's frame loop, levels and the static services). Unity
// hosts the framework and is not rebuilt here: this holds only what src/, the example and the tests
// call. Engine is the host's side: it runs frames, loads levels registered as code and prints what
// GUI drew.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static class Engine
	{
		// Seconds that Time.realtimeSinceStartup advances each frame.
		public const float FrameStep = 0.02f;

		internal static List<Object> objects = new List<Object>();
		internal static int frame;
		static List<string> levelNames = new List<string>();
		static List<Action> levelBuilders = new List<Action>();
		static string pendingLevel;
		static AsyncOperation pendingOperation;

		// What GUI drew during the last frame, in drawing order.
		public static List<Drawn> DrawList = new List<Drawn>();

		public static void Reset()
		{
			objects.Clear();
			levelNames.Clear();
			levelBuilders.Clear();
			frame = 0;
			pendingLevel = null;
			DrawList.Clear();
			Application.Reset();
			Input.Reset();
			GUI.Reset();
			PlayerPrefs.prefs.Clear();
			Debug.isDebugBuild = true;
			AudioListener.volume = 1;
			Screen.width = 1024;
			Screen.height = 768;
			Screen.showCursor = true;
			Random.generator = new System.Random(0);
		}

		// A level is built by code that creates its objects; its index is the order of registration.
		public static void RegisterLevel(string name, Action build)
		{
			levelNames.Add(name);
			levelBuilders.Add(build);
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) RunFrame();
		}

		// Start once before a behaviour's first Update, then Update, coroutine steps and OnGUI; a
		// requested level is loaded at the end of the frame.
		public static void RunFrame()
		{
			frame++;
			DrawList.Clear();
			GUI.BeginFrame();
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (behaviour.destroyed || behaviour.started) continue;
				behaviour.started = true;
				Call(behaviour, "Start");
			}
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (!behaviour.destroyed) Call(behaviour, "Update");
			}
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				foreach (Coroutine coroutine in behaviour.routines.ToArray())
				{
					if (!behaviour.destroyed && !coroutine.done && IsReady(coroutine)) Step(coroutine);
				}
				behaviour.routines.RemoveAll(c => c.done);
			}
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (!behaviour.destroyed) Call(behaviour, "OnGUI");
			}
			Input.EndFrame();
			if (pendingLevel != null) LoadPendingLevel();
		}

		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in Behaviours()) Call(behaviour, "OnApplicationQuit");
		}

		public static void PrintDrawList()
		{
			foreach (Drawn drawn in DrawList) Console.WriteLine(drawn);
		}

		static List<MonoBehaviour> Behaviours()
		{
			return objects.OfType<MonoBehaviour>().ToList();
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			for (; type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == name && method.GetParameters().Length == parameterCount) return method;
				}
			}
			return null;
		}

		// Calls the message on the behaviour when it has a method of that name; true when it had.
		internal static bool Call(MonoBehaviour behaviour, string name, params object[] args)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), name, args.Length);
			if (method == null && args.Length == 1) method = FindMethod(behaviour.GetType(), name, 0);
			if (method == null) return false;
			try
			{
				method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine { routine = routine, methodName = methodName };
			owner.routines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		static void Step(Coroutine coroutine)
		{
			coroutine.stepFrame = frame;
			if (coroutine.routine.MoveNext()) coroutine.waitFor = coroutine.routine.Current;
			else coroutine.done = true;
		}

		// After each yield a coroutine resumes on a later frame, once what it waits for is done.
		static bool IsReady(Coroutine coroutine)
		{
			if (coroutine.stepFrame >= frame) return false;
			object waitFor = coroutine.waitFor;
			if (waitFor is WWW) return ((WWW)waitFor).isDone;
			if (waitFor is AsyncOperation) return ((AsyncOperation)waitFor).isDone;
			if (waitFor is AssetBundleRequest) return ((AssetBundleRequest)waitFor).isDone;
			return true;
		}

		internal static AsyncOperation RequestLevel(string name)
		{
			pendingLevel = name;
			pendingOperation = new AsyncOperation();
			return pendingOperation;
		}

		static bool IsKept(GameObject gameObject)
		{
			for (Transform t = gameObject.transform; t != null; t = t.parent)
			{
				if (t.gameObject.keepOnLoad) return true;
			}
			return false;
		}

		// Destroys the objects not kept, builds the level and sends OnLevelWasLoaded(index).
		static void LoadPendingLevel()
		{
			string name = pendingLevel;
			AsyncOperation operation = pendingOperation;
			pendingLevel = null;
			operation.isDone = true;
			int index = levelNames.IndexOf(name);
			if (index < 0)
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered");
				return;
			}
			foreach (GameObject gameObject in objects.OfType<GameObject>().ToList())
			{
				if (!IsKept(gameObject)) Object.DestroyImmediate(gameObject);
			}
			Application.loadedLevelName = name;
			levelBuilders[index]();
			operation.progress = 1;
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (!behaviour.destroyed) Call(behaviour, "OnLevelWasLoaded", index);
			}
		}
	}

	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}

	public static class Application
	{
		public static string dataPath { get; set; }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get; set; }
		public static string srcValue { get; set; }
		public static string loadedLevelName { get; internal set; }

		internal static void Reset()
		{
			dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
			isWebPlayer = false;
			srcValue = "";
			loadedLevelName = "";
		}

		public static void LoadLevel(string name) { Engine.RequestLevel(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLevel(name); }

		static Application() { Reset(); }
	}

	public static class Time
	{
		public static float realtimeSinceStartup { get { return Engine.frame * Engine.FrameStep; } }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; } = true;
		public static void Log(object message) { Console.WriteLine("[Log] " + message); }
		public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
		public static void LogError(object message) { Console.WriteLine("[Error] " + message); }
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
		public static bool showCursor = true;
	}

	public enum KeyCode { None, Backspace, Return, Pause, Escape, Space, A, D, S, W, UpArrow, DownArrow, RightArrow, LeftArrow, RightShift, LeftShift }

	// The host sets the mouse, keys, clicks and typed text; clicks and typed text last one frame, held
	// keys until released.
	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static bool clicked;
		internal static string typed = "";

		// Bottom-left origin, as in the engine.
		public static Vector3 mousePosition { get; set; }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }

		public static void PressKey(KeyCode key) { held.Add(key); }
		public static void ReleaseKey(KeyCode key) { held.Remove(key); }
		public static void Click(Vector3 position) { mousePosition = position; clicked = true; }
		public static void Type(string text) { typed += text; }

		internal static void EndFrame()
		{
			clicked = false;
			typed = "";
		}

		internal static void Reset()
		{
			held.Clear();
			EndFrame();
			mousePosition = new Vector3(0, 0, 0);
		}
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> prefs = new Dictionary<string, string>();
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static string GetString(string key) { string value; return prefs.TryGetValue(key, out value) ? value : ""; }
	}

	// Files under dataPath/Resources: a .png gives a Texture2D, any other file a TextAsset.
	public static class Resources
	{
		public static Object Load(string path, Type type)
		{
			string file = Path.Combine(Application.dataPath, "Resources", path);
			string folder = Path.GetDirectoryName(file);
			if (!Directory.Exists(folder)) return null;
			foreach (string candidate in Directory.GetFiles(folder))
			{
				if (Path.GetFileNameWithoutExtension(candidate) != Path.GetFileName(file)) continue;
				byte[] bytes = File.ReadAllBytes(candidate);
				Object asset;
				if (candidate.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
				{
					// width and height are the first two fields of the PNG header chunk
					asset = new Texture2D(bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19], bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23]);
				}
				else
				{
					asset = new TextAsset(File.ReadAllText(candidate));
				}
				asset.name = Path.GetFileName(file);
				return type.IsInstanceOfType(asset) ? asset : null;
			}
			return null;
		}
	}

	public static class Random
	{
		internal static System.Random generator = new System.Random(0);
		public static float value { get { return (float)generator.NextDouble(); } }
	}
}
