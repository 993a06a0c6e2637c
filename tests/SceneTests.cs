/*
 * Exercises the TorroNor scene, audio and runtime helpers against the test engine. Most tests boot
 * a game from facade XML built with FacadesXml and event trees such as NavXml. They then drive it
 * by dispatching dotted event paths through FacadeManager and stepping frames with
 * Engine.RunFrame, and read results back through the facade singletons, the engine draw list and
 * captured log text. The MonoBehaviour classes at the top are scene scripts that the tests either
 * attach themselves or expect the framework to attach. Scene-loading tests depend on BootNav
 * registering both levels before the first changeScene event is sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

// A scene script found by its name prefix: objects named "Door_..." get it.
public class GameItem_Door : GameItem
{
	/// <summary>
	/// Records targeted events by the tree item's id and scene-wide events by their event type in
	/// one list, in arrival order, so a test can check both delivery paths together.
	/// </summary>
	public List<string> heard = new List<string>();
	public override void receiveEvent(TreeItem e) { heard.Add(e.getId()); }
	/// <summary>
	/// Not an override, so it is reached only by however the scene facade delivers triggerEvent
	/// calls to components.
	/// </summary>
	void OnSceneEvent(GameSceneEvent e) { heard.Add(e.eventType); }
}

// Hears scene events on an object whose game item is a plain GameItem.
public class SceneEventEar : MonoBehaviour
{
	/// <summary>
	/// Gives the plain GameItem on Crate a way to observe triggerEvent, since that GameItem records
	/// nothing itself.
	/// </summary>
	public List<string> heard = new List<string>();
	void OnSceneEvent(GameSceneEvent e) { heard.Add(e.eventType); }
}

// A script that TreeItemToMono fills in from the tree.
public class TunedWidget : MonoBehaviour
{
	/// <summary>
	/// Public fields and properties are matched by name to child elements of the config tree; speed
	/// is given only as an XML attribute in the test, and the test expects it to stay 0.
	/// </summary>
	public string label;
	public int count;
	public float speed;
	public bool Armed { get; set; }
	public string Title { get; set; }
	public DataWeapon weapon;
	/// <summary>
	/// Never set from the tree; the createObject test uses it to check that a cloned component gets
	/// its own array.
	/// </summary>
	public int[] slots;
	public byte level;
	public char grade;
	public decimal price;
	public short Rank { get; set; }
}

public class SceneTests : GameTest
{
	/// <summary>
	/// {0} takes screen definitions and {1} takes children of the audio facade; the game scene
	/// facade is always declared, so every BootAudio game can change scenes.
	/// </summary>
	const string FacadesXml = "<facades><screenFacade type=\"TorroNor.ScreenFacade\" update=\"update\">{0}</screenFacade><audioFacade type=\"TorroNor.AudioFacade\" update=\"update\">{1}</audioFacade><gameSceneFacade type=\"TorroNor.GameSceneFacade\"/></facades>";
	/// <summary>
	/// Shared prefix for each Nav event: it routes the event to the game scene facade and leaves
	/// the event name to follow.
	/// </summary>
	const string GS = "target=\"facades.gameSceneFacade\" event=";
	/// <summary>
	/// Nav holds three scene changes (a synchronous one, a default one, and a game-flagged one that
	/// posts Nav.fade), the transition steps and two gameItem-targeted events. level1 holds the
	/// scene_loaded event that starts the music. CommonGame holds a scene_loaded event that plays
	/// the click, which the transition test sees after a game-flagged load.
	/// </summary>
	const string NavXml = "<events><Nav>" +
		"<toLevel " + GS + "\"changeScene\" scene=\"level1\" doLoadAsync=\"false\"/>" +
		"<toEmpty " + GS + "\"changeScene\" scene=\"level2\"/>" +
		"<fadeToLevel " + GS + "\"changeScene\" scene=\"level1\" game=\"true\" postEvent=\"Nav.fade\"/>" +
		"<fade " + GS + "\"fadeOut\"/><midway " + GS + "\"sceneTransitionMidway\"/>" +
		"<open " + GS + "\"open\" gameItem=\"Door_01\"/><ghost " + GS + "\"changeScene\" scene=\"level2\" gameItem=\"Ghost\"/>" +
		"</Nav><level1><scene_loaded target=\"facades.audioFacade\" event=\"PlayMusic\" musicName=\"theme\"/></level1>" +
		"<CommonGame><scene_loaded target=\"facades.audioFacade\" event=\"PlaySFX\" SFXName=\"click\"/></CommonGame></events>";

	/// <summary>
	/// Assigns the three named clips before any frame runs, then steps frames until initialisation
	/// completes, so facades can look clips up by name from the first event.
	/// </summary>
	static TestGame BootAudio(string events = "<events/>", string audioChildren = "", string screens = "")
	{
		TestGame g = CreateGame(string.Format(FacadesXml, screens, audioChildren), events);
		g.allAudio = new[] { new AudioClip { name = "theme" }, new AudioClip { name = "click" }, new AudioClip { name = "rain" } };
		RunUntil(() => g.IsInitialised);
		return g;
	}

	// level1: a second camera before the main one, two parsable objects and one untagged.
	static void BootNav()
	{
		// level1 creates Minimap before Main Camera, letting the camera test show that the main
		// camera is not simply the first camera created.
		Engine.RegisterLevel("level1", () =>
		{
			new GameObject("Minimap").AddComponent<Camera>();
			new GameObject("Main Camera").AddComponent<Camera>();
			new GameObject("Door_01") { tag = "Parsable" };
			new GameObject("Crate") { tag = "Parsable" }.AddComponent<SceneEventEar>();
			new GameObject("Tree_02");
		});
		// level2 has no camera, which the audio test uses to reach the missing-camera warning.
		Engine.RegisterLevel("level2", () => new GameObject("Empty"));
		BootAudio(NavXml);
	}

	static void ToLevel1()
	{
		BootNav();
		// toLevel sets doLoadAsync to false; one frame is still run before tests read the loaded
		// scene.
		Send("Nav.toLevel");
		Engine.RunFrame();
	}

	/// <summary>
	/// Dispatches a dotted path such as Nav.toLevel through the facade manager, which resolves it
	/// in the events tree.
	/// </summary>
	static void Send(string e) { FacadeManager.Instance.dispatchEvent(e); }

	static GameSceneFacade Scenes { get { return Facades<GameSceneFacade>.Instance; } }
	static AudioFacade Audio { get { return Facades<AudioFacade>.Instance; } }

	/// <summary>
	/// Casts the GameItem held by the named reference; callers pass only registered names, since a
	/// missing reference has no Value to read.
	/// </summary>
	static T Item<T>(string name) where T : GameItem { return (T)Scenes.getGameItemReference(name).Value.GameItem; }

	static List<string> Hook()
	{
		List<string> events = new List<string>();
		// Replaces the global hook with one that keeps only the event-name argument, so a test can
		// check which dispatched events fired during a transition.
		TreeItem.SetEventHookCallback((o, t, e, v) => events.Add(e));
		return events;
	}

	static AudioSource MusicSource()
	{
		// Looked up under the current main camera on every call rather than cached, so it follows
		// the camera after a scene change.
		return Scenes.getMainCamera().transform.FindChild("Primary Music Source").GetComponent<AudioSource>();
	}

	// AudioFacade
	[Fact]
	public void MusicAndEffectEventsPlayThroughTheMainCamera()
	{
		BootAudio("<events><Snd><music target=\"facades.audioFacade\" event=\"PlayMusic\" musicName=\"theme\"/><click target=\"facades.audioFacade\" event=\"PlaySFX\" SFXName=\"click\"/>" +
			"<stop target=\"facades.audioFacade\" event=\"StopMusic\" clipId=\"theme\"/><all target=\"facades.audioFacade\" event=\"StopAll\"/></Snd></events>");

		// The effect is expected at volume 0.5 with no sfxVolume set. Both plays go through the
		// main camera, which also carries the AudioListener.
		string log = Logged(() => { Send("Snd.music"); Send("Snd.click"); });

		Assert.NotNull(Scenes.getMainCamera().GetComponent<AudioListener>());
		AudioSource music = MusicSource();
		Assert.True(music.isPlaying && music.loop);
		Assert.Equal("theme", music.clip.name);
		Assert.Contains("Main Camera plays once click at volume 0.5", log);

		// StopMusic stops the primary source in place, while StopAll afterwards removes the
		// secondary holder created for rain.
		Send("Snd.stop");
		Assert.False(music.isPlaying);
		Audio.PlayNewSecondaryClip("rain", true);
		Send("Snd.all");
		Assert.Null(Scenes.getMainCamera().transform.FindChild("Secondary Audio Source [rain]"));
	}

	[Fact]
	public void GameFlaggedMusicIsSkippedUnknownEffectWarnsAndVolumesFollowTheirRules()
	{
		// With game set, the test expects no play, because the boot scene is not a game scene.
		BootAudio("<events><Snd><music target=\"facades.audioFacade\" event=\"PlayMusic\" musicName=\"theme\" game=\"true\"/></Snd></events>");

		string log = Logged(() => { Send("Snd.music"); Audio.PlaySFX("nope"); });
		Assert.DoesNotContain("plays theme", log);
		Assert.Contains("[Warning] AudioFacade: Unable to find clip [nope]", log);

		// Music volume is clamped on the primary source: 1.5 gives 1 and -1 gives 0.02. sfxVolume
		// 0.8 then becomes the volume of the next effect.
		Audio.musicVolume = 1.5f;
		Assert.Equal(1, MusicSource().volume);
		Audio.musicVolume = -1;
		Assert.Equal(0.02f, MusicSource().volume);
		Audio.musicVolume = 0.4f;
		Audio.sfxVolume = 0.8f;
		Assert.Contains("plays once click at volume 0.8", Logged(() => Audio.PlaySFX("click")));
	}

	[Fact]
	public void SecondaryClipIsRefusedWhileItsNamePlaysAndStopAndStopAllDestroyHolders()
	{
		BootAudio();
		Audio.PlayMusic("theme");
		// Each secondary clip lives on its own child object named Secondary Audio Source [name].
		Audio.PlayNewSecondaryClip("rain", true);
		Transform cam = Scenes.getMainCamera().transform;
		AudioSource rain = cam.FindChild("Secondary Audio Source [rain]").GetComponent<AudioSource>();
		Assert.True(rain.isPlaying && rain.loop);

		// A name already playing, whether as a secondary clip or as music, is refused with a log
		// line. An unknown clip adds nothing, so the camera still has two children: the music
		// holder and rain.
		string log = Logged(() => { Audio.PlayNewSecondaryClip("rain", false); Audio.PlayNewSecondaryClip("theme", false); Audio.PlayNewSecondaryClip("nope", false); });
		Assert.Contains("Clip [rain] is already playing.", log);
		Assert.Contains("Clip [theme] is already playing.", log);
		Assert.Equal(2, cam.childCount);

		// Stopping a secondary clip destroys its holder but leaves the music playing.
		Audio.Stop("rain");
		Assert.False(rain.isPlaying);
		Assert.Null(cam.FindChild("Secondary Audio Source [rain]"));
		Assert.True(MusicSource().isPlaying);

		Audio.PlayNewSecondaryClip("rain", false);
		Audio.PlayNewSecondaryClip("click", false);
		// Three children (music, rain, click) drop to one: StopAll destroys both secondary holders
		// and stops the music but keeps its source.
		Assert.Equal(3, cam.childCount);
		Audio.StopAll();
		Assert.Equal(1, cam.childCount);
		Assert.False(MusicSource().isPlaying);
	}

	[Fact]
	public void StoredMuteFadesTheListenerOutOverUpdatesAndUnmuteFadesItBackIn()
	{
		// A stored isMute starts a fade: the listener drops 0.05 per frame, so it is 0.2 lower
		// after four frames, and it stops at 0. Unmuting rises at the same rate, reaching 0.5
		// after ten frames and stopping at 1.
		BootAudio(audioChildren: "<isMute value=\"true\"/>");
		Assert.True(Audio.isMute);
		float start = AudioListener.volume;
		Engine.RunFrames(4);
		Assert.Equal(start - 0.2f, AudioListener.volume, 3);
		Engine.RunFrames(20);
		Assert.Equal(0, AudioListener.volume);

		Audio.isMute = false;
		Engine.RunFrames(10);
		Assert.Equal(0.5f, AudioListener.volume, 3);
		Engine.RunFrames(20);
		Assert.Equal(1, AudioListener.volume);
	}

	// Scene changes and transitions
	[Fact]
	public void ChangeSceneEventLoadsTheLevelAndSendsItsSceneLoadedEvent()
	{
		// A non-game load sends level1's scene_loaded event, so the music plays, and progress
		// reads 1 once the load is done.
		ToLevel1();

		Assert.Equal("level1", Scenes.currentSceneId);
		Assert.NotNull(Scenes.getGameItemReference("Door_01"));
		Assert.True(MusicSource().isPlaying);
		Assert.Equal(1, Scenes.LevelLoadProgress);
		Assert.False(Scenes.isGameScene());
	}

	[Fact]
	public void TransitionHoldsTheLoadUntilMidwayIgnoringChangesMeanwhileThenLoadsAsync()
	{
		BootNav();
		List<string> hook = Hook();
		// toEmpty is sent while the fade transition is pending, and the test expects it to be
		// dropped: the held load still goes to level1, not level2.
		Send("Nav.fadeToLevel");
		Send("Nav.toEmpty");
		Engine.RunFrames(3);
		Assert.Contains("fade", hook);
		Assert.Equal("", Scenes.currentSceneId);
		Assert.False(Scenes.isGameScene());

		// Midway starts the async load. The scene is flagged as a game scene at once while
		// progress is still 0, and the load finishes on the next frame, when CommonGame's
		// scene_loaded plays the click.
		Send("Nav.midway");
		Assert.True(Scenes.isGameScene());
		Assert.False(Scenes.LevelLoadOperationIsDone);
		Assert.Equal(0, Scenes.LevelLoadProgress);
		string log = Logged(() => Engine.RunFrame());
		Assert.Equal("level1", Scenes.currentSceneId);
		Assert.True(Scenes.LevelLoadOperationIsDone);
		Assert.Contains("plays once click", log);
		Assert.NotNull(Scenes.getGameItemReference("Door_01"));

		// A new change clears the game item references and resets progress immediately, before the
		// next frame loads level2.
		Send("Nav.toEmpty");
		Assert.Null(Scenes.getGameItemReference("Door_01"));
		Assert.Equal(0, Scenes.LevelLoadProgress);
		Engine.RunFrame();
		Assert.Equal("level2", Scenes.currentSceneId);
	}

	[Fact]
	public void AfterASceneChangeAudioUsesTheNewMainCameraOrWarnsWithoutOne()
	{
		BootNav();
		Audio.PlayMusic("theme");
		Camera first = Scenes.getMainCamera();
		// The scene change destroys the boot camera, so the old reference compares equal to null
		// through Unity's overloaded equality, and the music source is found again under the new
		// main camera.
		Send("Nav.toLevel");
		Engine.RunFrame();
		Camera second = Scenes.getMainCamera();
		Assert.True(first == null);
		Assert.Equal("Main Camera", second.name);
		Assert.True(MusicSource().isPlaying);

		// level2 has no camera, so the next PlayMusic logs a warning instead of playing.
		Send("Nav.toEmpty");
		Engine.RunFrame();
		string log = Logged(() => Audio.PlayMusic("theme"));
		Assert.Contains("[Warning] AudioFacade: Main Camera was null.", log);
	}

	// Parsable objects, game items and scene events
	[Fact]
	public void ParsableObjectsGetTheirPrefixedGameItemOrAPlainOne()
	{
		ToLevel1();

		// Door_01 is tagged Parsable and its Door prefix selects GameItem_Door, whose
		// treeItemReference points back at the same registry entry. Crate has no matching script
		// and gets a plain GameItem, and the untagged Tree_02 is not registered.
		GameItem door = Item<GameItem>("Door_01");
		Assert.IsType<GameItem_Door>(door);
		Assert.Same(Scenes.getGameItemReference("Door_01"), door.treeItemReference);
		Assert.Equal(typeof(GameItem), Item<GameItem>("Crate").GetType());
		Assert.Null(Scenes.getGameItemReference("Tree_02"));

		// parseObject on an object that already carries the prefixed script reuses that component
		// instead of adding a second one.
		GameObject pre = new GameObject("Door_9");
		GameItem_Door had = pre.AddComponent<GameItem_Door>();
		Scenes.parseObject(pre, "Door");
		Assert.Same(had, Item<GameItem>("Door_9"));
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(GameItem_Door)), o => ((Component)o).gameObject == pre);

		// registerAnyObject registers the object under its name with a plain GameItem, and null is
		// ignored.
		Scenes.registerAnyObject(new GameObject("Rock"));
		Scenes.registerAnyObject(null);
		Assert.Equal(typeof(GameItem), Item<GameItem>("Rock").GetType());
	}

	[Fact]
	public void EventNamingAGameItemGoesToItsScriptAndAnUnknownOneIsOnlyLogged()
	{
		ToLevel1();

		// gameItem routes the event to that item's receiveEvent, which records the event's id.
		Send("Nav.open");
		Assert.Equal(new[] { "open" }, Item<GameItem_Door>("Door_01").heard);

		// An unknown gameItem is only logged: the changeScene carried by Nav.ghost is not
		// performed, so the scene stays level1.
		string log = Logged(() => { Send("Nav.ghost"); Engine.RunFrame(); });
		Assert.Contains("Unable to find gameItemReference: Ghost", log);
		Assert.Equal("level1", Scenes.currentSceneId);
	}

	[Fact]
	public void TriggerEventReachesScriptsOfTheGivenTypeAndItsSubtypes()
	{
		ToLevel1();
		GameItem_Door door = Item<GameItem_Door>("Door_01");
		SceneEventEar crate = Item<GameItem>("Crate").GetComponent<SceneEventEar>();

		// A type argument reaches components of that type and its subtypes, so GameItem reaches
		// both objects and GameItem_Door reaches only the door. An explicit array limits delivery
		// to the listed objects; the door, as sender, is not listed and hears nothing.
		Scenes.triggerEvent(null, "doors", typeof(GameItem_Door));
		Scenes.triggerEvent(null, "all", typeof(GameItem));
		Scenes.triggerEvent(door.gameObject, "given", new[] { crate.gameObject });

		Assert.Equal(new[] { "doors", "all" }, door.heard);
		Assert.Equal(new[] { "all", "given" }, crate.heard);
	}

	// Game item lookups
	[Fact]
	public void RetrieveInstanceFindsRegisteredItemsAndChildSearchIsDepthFirst()
	{
		ToLevel1();
		Assert.Same(Item<GameItem>("Door_01"), GameItem.RetrieveInstance("Door_01"));
		// A reference entry with no object behind it, used to reach the null-reference warning.
		TreeItem empty = Scenes.gameItems.addItem(TreeItem.createTreeItem("Empty", "TorroNor.GameItemReference"));
		string log = Logged(() =>
		{
			// Misses return null and log: an unknown name logs an error, and a reference with no
			// object logs a warning.
			Assert.Null(GameItem.RetrieveInstance("Ghost"));
			Assert.Null(GameItem.RetrieveInstance("Empty"));
			empty.receiveEvent(empty);
		});
		Assert.Contains("[Error] Could not find Ghost", log);
		Assert.Contains("[Warning] Game Item Reference Empty is a null reference", log);

		// Children are searched depth first in hierarchy order, matching the text anywhere in the
		// name: wheel_front, then its child wheel_nut, then back_wheel. seat and the root
		// wheel_car are left out.
		GameObject car = new GameObject("wheel_car");
		GameObject front = new GameObject("wheel_front");
		front.transform.parent = car.transform;
		new GameObject("wheel_nut").transform.parent = front.transform;
		new GameObject("seat").transform.parent = car.transform;
		new GameObject("back_wheel").transform.parent = car.transform;
		Assert.Equal(new[] { "wheel_front", "wheel_nut", "back_wheel" }, GameItem.findAllChildrenWhosNameIncludes(car, "wheel").Select(g => g.name));
	}

	// TreeItemToMono
	[Fact]
	public void TreeItemToMonoAddsTheScriptAndSetsElementsButNotAttributes()
	{
		// Values come from child elements with a value attribute and are converted to each
		// member's type, properties included; axe:DataWeapon yields a DataWeapon named axe. speed
		// appears only as an attribute of the script element and stays 0.
		Boot(string.Format(ScreenFacadeXml, ""), "<config><scripts><TunedWidget speed=\"9\"><label value=\"Hi\"/><count value=\"3\"/><Armed value=\"true\"/><Title value=\"Boss\"/><weapon value=\"axe:DataWeapon\"/><level value=\"7\"/><grade value=\"A\"/><price value=\"2.5\"/><Rank value=\"4\"/></TunedWidget><NoSuchScript/></scripts></config>");
		TreeItem info = FacadeManager.Instance.getItem("config.scripts.TunedWidget");
		GameObject go = new GameObject("w");

		TreeItemToMono.createMonoBehaviorOnObjectFromTreeItem(go, info);
		TunedWidget w = go.GetComponent<TunedWidget>();
		Assert.Equal("Hi", w.label);
		Assert.Equal(3, w.count);
		Assert.True(w.Armed);
		Assert.Equal("Boss", w.Title);
		Assert.Equal("axe", w.weapon.name);
		Assert.Equal(7, w.level);
		Assert.Equal('A', w.grade);
		Assert.Equal(2.5m, w.price);
		Assert.Equal(4, w.Rank);
		Assert.Equal(0, w.speed);

		// A second call on the same object reuses the existing component; passing true adds
		// another one.
		TreeItemToMono.createMonoBehaviorOnObjectFromTreeItem(go, info);
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(TunedWidget)));
		TreeItemToMono.createMonoBehaviorOnObjectFromTreeItem(go, info, true);
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(TunedWidget)).Length);
		// A script name with no matching type only logs a warning.
		string log = Logged(() => TreeItemToMono.createMonoBehaviorOnObjectFromTreeItem(go, FacadeManager.Instance.getItem("config.scripts.NoSuchScript")));
		Assert.Contains("[Warning] MonoBehavior script [NoSuchScript] does not exist", log);
	}

	// KickStart.createObject
	[Fact]
	public void CreateObjectInstantiatesACopyWithItsComponentsAndChildren()
	{
		// The clone is named with the (Clone) suffix, and its components and children are separate
		// objects. slots is changed on the copy after cloning and the original keeps 1, so the
		// array is not shared.
		TestGame g = BootAudio();
		GameObject go = new GameObject("Crate");
		go.AddComponent<TunedWidget>().count = 4;
		go.GetComponent<TunedWidget>().slots = new[] { 1, 2 };
		GameObject lid = new GameObject("Lid");
		lid.transform.parent = go.transform;
		lid.AddComponent<TunedWidget>().count = 7;

		GameObject copy = (GameObject)g.createObject(go);
		copy.GetComponent<TunedWidget>().slots[0] = 9;

		Assert.Equal("Crate(Clone)", copy.name);
		Assert.Equal(4, copy.GetComponent<TunedWidget>().count);
		Assert.NotSame(go.GetComponent<TunedWidget>(), copy.GetComponent<TunedWidget>());
		Assert.Equal(1, go.GetComponent<TunedWidget>().slots[0]);
		Assert.Equal(7, copy.transform.FindChild("Lid").GetComponent<TunedWidget>().count);
		Assert.NotSame(lid.transform, copy.transform.FindChild("Lid"));
	}

	// Controls: command callbacks
	[Fact]
	public void CommandCallbackRunsOnKeyReleaseAndNotAfterRemoval()
	{
		BootAudio();
		int calls = 0;
		Controls.ReturnFunction cb = () => calls++;
		// While Return is held the ACTION command stays active and the callback has not run; it
		// runs once within two frames of the release.
		Controls.Instance.addCallbackOnUserCommandEnd(Controls.ACTION, cb);
		Engine.RunFrame();

		Input.PressKey(KeyCode.W);
		Input.PressKey(KeyCode.Return);
		Engine.RunFrames(3);
		Assert.Equal(0, calls);
		Assert.True(Controls.Instance.isUserCommandActive(Controls.ACTION));
		Input.ReleaseKey(KeyCode.W);
		Input.ReleaseKey(KeyCode.Return);
		Engine.RunFrames(2);
		Assert.Equal(1, calls);
		Assert.False(Controls.Instance.isUserCommandActive(Controls.ACTION));

		// After removal, a full press and release calls nothing, so the count stays at 1.
		Controls.Instance.removeCallbackOnUserCommandEnd(Controls.ACTION, cb);
		Input.PressKey(KeyCode.Return);
		Engine.RunFrame();
		Input.ReleaseKey(KeyCode.Return);
		Engine.RunFrames(2);
		Assert.Equal(1, calls);
	}

	// PlanarTracker
	[Fact]
	public void PlanarTrackerAveragesRecentStepsAndAppliesItsThresholds()
	{
		// The tracker keeps the last three positions, counting the start. Positions 10, 12, 16
		// give steps 2 and 4, an average of 3. After 30 the window is 12, 16, 30, with steps 4 and
		// 14 and an average of 9, while the distance from start is 30 minus 10.
		PlanarTracker t = new PlanarTracker("t", new Vector2(10, 10), 3);
		t.update(new Vector2(12, 10));
		t.update(new Vector2(16, 10));
		Assert.Equal(new Vector2(3, 0), t.getAverageVelocity());
		t.update(new Vector2(30, 10));
		Assert.Equal(new Vector2(9, 0), t.getAverageVelocity());
		Assert.Equal(new Vector2(1, 0), t.getMostProminantVelocityDirection());
		Assert.Equal(new Vector2(20, 0), t.getDistanceFromStart());

		// The offset from start (4,-4) and the average step (2,-2) both normalise, by the sum of
		// absolute components, to (0.5,-0.5); the test expects no most-prominent direction for
		// either. Thresholds of 9 and 5 put both values under them, so both directions become
		// zero.
		PlanarTracker s = new PlanarTracker("s", new Vector2(10, 10), 3);
		s.update(new Vector2(15, 10));
		Assert.Equal(Vector2.zero, s.getMostProminantPositionDirection());
		Assert.Equal(new Vector2(1, 0), s.getDecimalPositionDirection());
		s.update(new Vector2(14, 6));
		Assert.Equal(Vector2.zero, s.getMostProminantPositionDirection());
		Assert.Equal(new Vector2(0.5f, -0.5f), s.getDecimalPositionDirection());
		Assert.Equal(new Vector2(2, -2), s.getAverageVelocity());
		Assert.Equal(new Vector2(0.5f, -0.5f), s.getDecimalVelocityDirection());
		s.stationaryPositionThreshold = 9;
		s.stationaryVelocityThreshold = 5;
		Assert.Equal(Vector2.zero, s.getDecimalPositionDirection());
		Assert.Equal(Vector2.zero, s.getDecimalVelocityDirection());

		// With no updates the average velocity is zero. Steps (4,0) and (36,36) average to
		// (20,18), and the offset (40,36) is dominated by x, giving (1,0).
		PlanarTracker z = new PlanarTracker("z", Vector2.zero, 3);
		Assert.Equal(Vector2.zero, z.getAverageVelocity());
		z.update(new Vector2(4, 0));
		z.update(new Vector2(40, 36));
		Assert.Equal(new Vector2(1, 0), z.getMostProminantPositionDirection());
		Assert.Equal(new Vector2(20, 18), z.getAverageVelocity());
	}

	// SafeMemory
	[Fact]
	public void SafeMemoryAddsToStoredValuesWhateverTheCulture()
	{
		// A culture whose decimal separator is a comma is set around the stored-value arithmetic,
		// and the previous culture is restored in finally even if an assertion fails.
		CultureInfo old = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			SafeMemory m = SafeMemory.Instance;
			Assert.Equal(0, m.GetInt("lives"));
			// Int and float values under the same key are kept apart: the int still reads 5 after
			// the float additions.
			Assert.Equal(3, m.AddToInt("lives", 3));
			Assert.Equal(5, m.AddToInt("lives", 2));
			Assert.Equal(1.5f, m.AddToFloat("lives", 1.5f));
			Assert.Equal(3.75f, m.AddToFloat("lives", 2.25f));
			Assert.Equal(5, SafeMemory.Instance.GetInt("lives"));
			Assert.Equal(3.75f, m.GetFloat("lives"));
		}
		finally { CultureInfo.CurrentCulture = old; }
	}

	// Web service sign-in
	[Fact]
	public void BootSignsInThroughTheWebServiceAndEachOutcomeCallsItsCallback()
	{
		// In the test engine, signIn's third argument decides the outcome: true signs in and calls
		// the first callback, false signs out and calls the second. Null callbacks are tolerated.
		Boot("<facades><screenFacade type=\"TorroNor.ScreenFacade\"/><webServiceFacade type=\"TorroNor.WebServiceFacade\"/></facades>");
		WebServiceFacade ws = Facades<WebServiceFacade>.Instance;
		Assert.False(ws.IsSignedIn);

		string got = "";
		ws.signIn(() => got += "in ", () => got += "fail ", true);
		Assert.True(ws.IsSignedIn);
		ws.signIn(() => got += "in ", () => got += "fail ", false);
		Assert.False(ws.IsSignedIn);
		ws.signIn(null, null, true);
		Assert.Equal("in fail ", got);
	}

	// MovieTextureQuad
	[Fact]
	public void MovieTextureQuadBuildsItsQuadMeshOnAwake()
	{
		// Adding the component runs Awake, which adds a mesh renderer and builds a quad at depth
		// 1.1 spanning -1 to 1. Its two triangles share the edge between vertices 1 and 2, and the
		// UVs are the same in both channels.
		MovieTextureQuad q = new GameObject("screen").AddComponent<MovieTextureQuad>();
		Mesh m = q.GetComponent<MeshFilter>().mesh;
		Assert.NotNull(q.GetComponent<MeshRenderer>());
		Assert.Equal(new[] { new Vector3(-1, 1, 1.1f), new Vector3(1, 1, 1.1f), new Vector3(-1, -1, 1.1f), new Vector3(1, -1, 1.1f) }, m.vertices);
		Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, m.triangles);
		Assert.Equal(new Vector2(0, 0), m.uv[2]);
		Assert.Equal(m.uv, m.uv2);
	}

	// ScrollBarSuperclass
	[Fact]
	public void ScrollBarIsDrawnInsideItsGroupWhereverItIsMoved()
	{
		BootAudio("<events><Boot><bootComplete target=\"facades.screenFacade\" event=\"showScreen\" screen=\"menu\"/></Boot></events>", screens: "<menu type=\"TestScreen\"><panel type=\"TorroNor.ComponentGroup\" rect=\"10,20,200,300\"/></menu>");
		ScrollBarSuperclass bar = new ScrollBarSuperclass();
		// The bar rect is local to the panel: x 180 plus the panel's 10 gives 190, and y 0 plus 20
		// gives 20. After move(100, 50) it draws at 110, 70. The value 0.25 is drawn as the bar's
		// text.
		bar.init("bar", "panel", "menu", new Rect(180, 0, 20, 300), 0.25f, 0.5f, 0, 1, "", "");
		((DisplayObject)Facades<ScreenFacade>.Instance["menu"].getItem("panel")).addScrollBar(bar);

		Engine.RunFrame();
		Drawn drawn = Engine.DrawList.Single(d => d.kind == "VerticalScrollbar");
		Assert.Equal(new Rect(190, 20, 20, 300), drawn.rect);
		Assert.Equal("0.25", drawn.text);

		bar.move(100, 50);
		Engine.RunFrame();
		Assert.Equal(new Rect(110, 70, 20, 300), Engine.DrawList.Single(d => d.kind == "VerticalScrollbar").rect);
	}
}
