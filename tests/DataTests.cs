/*
 * Drives the framework's data layer through a booted TestGame. It covers asset bundles zipped on
 * disk and loaded at boot or later, release-build checks of bundle URLs, xml attributes,
 * placeholders and overlays, TreeItem lookup and cloning, Value conversions, event dispatch,
 * per-frame updates, saving and the facade registry. DataSink, GameItem_DataHero and DataWeapon
 * are the game-side types that the xml names in type attributes and name:Type values. The static
 * helpers build bundle zips and config xml and read items through the FacadeManager singleton, so
 * a game must exist before they are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using TorroNor;
using UnityEngine;
using Xunit;

// A game's own facade: counts its per-frame updates and keeps the ids of the events it receives.
public class DataSink : TreeItem
{
	/// <summary>
	/// Incremented by tick or tickOnce when the sink's update attribute names one of them.
	/// </summary>
	public int ticks;
	public List<string> got = new List<string>();
	/// <summary>
	/// The most recent event, kept so a test can read its child items such as the bundle url.
	/// </summary>
	public TreeItem last;
	public void tick() { ticks++; }
	/// <summary>
	/// Clearing updateMethodName inside the update call stops further calls, so a sink updated with
	/// tickOnce ends at one tick however many frames run.
	/// </summary>
	public void tickOnce() { ticks++; updateMethodName = ""; }
	public override void receiveEvent(TreeItem e) { got.Add(e.getId()); last = e; }
	/// <summary>
	/// Reached when an event entry's method attribute names it instead of receiveEvent. The prefix
	/// tells the two deliveries apart in got.
	/// </summary>
	public void onHit(TreeItem e) { got.Add("onHit:" + e.getId()); }
}

// A scene object's script, registered by GameSceneFacade.parseObject under its object's name.
public class GameItem_DataHero : GameItem
{
	public List<string> got = new List<string>();
	/// <summary>
	/// Records events whose target is "Hero_1:TorroNor.GameItem", which shows that they reach the
	/// scene object's script.
	/// </summary>
	public override void receiveEvent(TreeItem e) { got.Add(e.getId()); }
}

// Built from a "name:DataWeapon" value through its static RetrieveInstance.
public class DataWeapon
{
	public string name;
	/// <summary>
	/// Called with the text before the colon, so "blade:DataWeapon" yields a weapon named blade.
	/// </summary>
	public static DataWeapon RetrieveInstance(string name) { return new DataWeapon { name = name }; }
}

public class DataTests : GameTest
{
	/// <summary>
	/// Declares only the screen facade, with update as its per-frame method. Tests pass their other
	/// xmls after it.
	/// </summary>
	const string SF = "<facades><screenFacade type=\"TorroNor.ScreenFacade\" update=\"update\"/></facades>";

	// A bundle: a zip of (entry name, text) pairs.
	static string Zip(string dir, string name, params string[] e)
	{
		// Arguments after name alternate between entry name and text. The bundle reader keys
		// entries by file name without extension, so "Walk.anim" is found as Walk and
		// "Tree_PREFAB.txt" as Tree_PREFAB.
		string p = Path.Combine(dir, name);
		using (ZipArchive z = ZipFile.Open(p, ZipArchiveMode.Create))
			for (int i = 0; i < e.Length; i += 2)
				using (StreamWriter w = new StreamWriter(z.CreateEntry(e[i]).Open())) w.Write(e[i + 1]);
		return p;
	}

	/// <summary>
	/// Both helpers read through FacadeManager.Instance, so they only work once a game exists. Str
	/// dereferences the item, so use it only for paths that exist.
	/// </summary>
	static TreeItem Item(string path) { return FacadeManager.Instance.getItem(path); }
	static string Str(string path) { return Item(path).Value.String; }

	static string Bundles(params string[] urls)
	{
		// The b children list the URLs in argument order, which is the order the boot test expects
		// the bundles to load in.
		return "<config><initBundles>" + string.Concat(urls.Select(u => "<b value=\"" + u + "\"/>")) + "</initBundles></config>";
	}

	// Asset bundles at boot and after it, and additional assets
	[Fact]
	public void InitBundlesLoadInOrderMergingXmlAndStoringAssetsWhileProgressAdvances()
	{
		string d = Dir();
		string b1 = Zip(d, "forest.zip", "metadata.xml", "<metadata><xml value=\"data\"/><animation value=\"Walk\"/><tex value=\"Tree_PREFAB\"/></metadata>",
			"data.xml", "<config><one value=\"1\"/></config>", "Walk.anim", "w", "Tree_PREFAB.txt", "t");
		string b2 = Zip(d, "town.zip", "metadata.xml", "<metadata><xml value=\"more\"/></metadata>", "more.xml", "<config><two value=\"[config.one]2\"/></config>");
		TestGame game = CreateGame(SF, Bundles(b1, b2));
		List<double> p = new List<double>();
		// Progress is sampled every frame and rounded to 3 places, and Distinct later collapses
		// frames that made no progress. In the expected list, 0.35 is 70% of bundle 1's half, each
		// of its three assets is worth 0.05, and 0.85 is 0.5 plus 70% of bundle 2's half.
		RunUntil(() => { p.Add(Math.Round(game.getProgress(), 3)); return game.IsInitialised; });

		// download 70% and parse 30% of each bundle's half: 1, 2 of 3 assets parsed, then bundle 2
		Assert.Equal(new[] { 0, 0.35, 0.4, 0.45, 0.85, 1 }, p.Distinct());
		Assert.Equal("12", Str("config.two"));
		// lookUp maps a bare asset name to the path it was stored under. Tree_PREFAB is stored as
		// Tree, while animations get a branch named after the bundle file without its extension.
		Assert.Equal("prototypes.additionalAssets.Tree", Str("lookUp.Tree"));
		Assert.Equal("t", Item("prototypes.additionalAssets.Tree").Value.GetValue<TextAsset>().text);
		Assert.Equal("prototypes.additionalAssets.animation.forest.Walk", Str("lookUp.Walk"));
		Assert.Equal("w", Item(Str("lookUp.Walk")).Value.GetValue<TextAsset>().text);
		// The stored-asset branch is expected to carry save rule 'H', the rule the file-save test
		// shows being left out.
		Assert.Equal('H', Item("prototypes.additionalAssets").saveRule);
	}

	[Fact]
	public void BundleWithAMissingAssetStopsThereAndKeepsWhatItStored()
	{
		string b = Zip(Dir(), "b.zip", "metadata.xml", "<metadata><a value=\"A\"/><b value=\"Gone\"/><c value=\"C\"/></metadata>", "A.txt", "a", "C.txt", "c");
		TestGame game = CreateGame(SF, Bundles(b));
		// The run is bounded to ten frames instead of waiting on IsInitialised.
		string log = Logged(() => Engine.RunFrames(10));

		Assert.Contains("Aborted bundle load due to missing asset: Gone", log);
		Assert.Equal("a", Item("prototypes.additionalAssets.A").Value.GetValue<TextAsset>().text);
		// C comes after the missing Gone in the metadata, so no lookUp entry is recorded for it.
		Assert.Null(Item("lookUp.C"));
		// With one bundle owning the whole range, 0.7 is the download share and each of the three
		// metadata entries is worth 0.1. Progress therefore stops two entries in, at 0.9, short of
		// 1.
		Assert.Equal(0.9, game.getProgress(), 3);
	}

	[Fact]
	public void LoadAfterBootNotifiesRegisteredFacadesAndBadBundlesOnlyWarn()
	{
		string d = Dir();
		TestGame game = Boot(SF, "<facades><sink type=\"DataSink\"/></facades>");
		DataSink sink = (DataSink)Item("facades.sink");
		// Registration is what puts the sink among the facades notified after a later load.
		Facades<DataSink>.Register(sink);
		string good = Zip(d, "g.zip", "metadata.xml", "<metadata><xml value=\"x\"/></metadata>", "x.xml", "<config><late value=\"1\"/></config>");
		string bad = Write(d, "bad.zip", "not a zip");
		string bare = Zip(d, "bare.zip", "x.xml", "<config/>");
		string log = Logged(() =>
		{
			// Each Load gets four frames before the next one is issued.
			foreach (string u in new[] { good, bad, bare }) { game.Load(u); Engine.RunFrames(4); }
		});

		// Only the good bundle produces a notification; the two failures only log.
		Assert.Equal(new[] { "onBundleWasLoaded" }, sink.got);
		Assert.Equal(good, sink.last.getItem("url").Value.String);
		Assert.Equal("1", Str("config.late"));
		Assert.Contains("Could not download assetbundle " + bad, log);
		Assert.Contains("Could not find metadata.xml " + bare, log);
	}

	[Fact]
	public void AdditionalAssetsToParseShareOnePathPerNameAndKeepOneObjectPerType()
	{
		TestGame game = CreateGame(SF);
		Texture2D tex = new Texture2D(2, 2) { name = "Tree_PREFAB" };
		// Tree_DYNAMIC and Tree_PREFAB differ only in their suffix and are expected to share the
		// item at Tree. That item then holds one object of each type, the TextAsset and the
		// Texture2D.
		game.additionalAssetsToParse = new UnityEngine.Object[] { new TextAsset("t") { name = "Tree_DYNAMIC" }, tex };
		RunUntil(() => game.IsInitialised);

		TreeItem tree = Item(Str("lookUp.Tree"));
		Assert.Equal("prototypes.additionalAssets.Tree", tree.getPath("", true));
		Assert.Equal("t", tree.Value.GetValue<TextAsset>().text);
		Assert.Same(tex, tree.Value.Texture2D);
		Assert.Same(tex, tree.Value.GetValue<Texture>());
	}

	// Trusted domains in release builds
	[Fact]
	public void ReleaseBuildDestroysTheGameWhenABundleUrlIsOffTheTrustedList()
	{
		// isDebugBuild is cleared before the game is created, so the release-build URL check
		// applies.
		Debug.isDebugBuild = false;
		TestGame game = CreateGame(SF, Bundles("http://evil.net/b.zip"));
		game.doAllowLocalExecution = true;
		// These are set after CreateGame but before any frame runs, so the check sees them.
		game.trustedDomains = new[] { "example.com", Application.dataPath };
		string log = Logged(() => Engine.RunFrames(3));

		// Destroy marks the component destroyed, and the overloaded == treats a destroyed object
		// as null; that is how the test sees the game was torn down.
		Assert.True(game == null);
		Assert.Contains("Domain is valid [" + Application.dataPath + "]", log);
		Assert.Contains("[Error] Domain is not on valid domain list [http://evil.net/b.zip]", log);
	}

	static bool Trusted(string url, bool local, params string[] domains)
	{
		// A fresh component on a bare GameObject. checkTrustedDomains destroys it when the URL
		// fails, and the returned comparison with null reports this through the destroyed flag.
		TestGame g = new GameObject().AddComponent<TestGame>();
		g.doAllowLocalExecution = local;
		g.trustedDomains = domains;
		g.checkTrustedDomains(url);
		return g != null;
	}

	[Fact]
	public void ReleaseBuildTrustsLocalPathsOnlyWhenAllowedAndUrlsOnlyOnAListedHost()
	{
		// A debug build passes even a local path with local execution off. The remaining cases run
		// once isDebugBuild is false.
		Assert.True(Trusted("/local/data", false, "example.com"));
		Debug.isDebugBuild = false;
		// In a release build, a local path needs doAllowLocalExecution, an empty list passes any
		// URL, and an ftp URL fails even on a listed host.
		Assert.False(Trusted("/local/data", false));
		Assert.False(Trusted("ftp://example.com/", false, "example.com"));
		Assert.True(Trusted("/local/data", true));
		Assert.True(Trusted("http://any.net/", false));
		Assert.True(Trusted("file:///games/example.com/b.zip", true, "example.com"));
		Assert.True(Trusted("https://cdn.Example.com:8080/g", false, "evil.net", "http://.example.com"));
		// An entry with a path also requires the URL's path to start with that path.
		Assert.True(Trusted("http://example.com/games/a", false, "example.com/games/"));
		Assert.False(Trusted("http://example.com/other", false, "example.com/games/"));
		// The host must equal the listed domain or end in it after a dot, so a longer label, an
		// extra suffix or a query mentioning the domain all fail. Only the part after '@' counts
		// as the host.
		Assert.False(Trusted("http://badexample.com/", false, "example.com"));
		Assert.False(Trusted("http://example.com.evil.net/", false, "example.com"));
		Assert.False(Trusted("http://example.com@evil.net/", false, "example.com"));
		Assert.True(Trusted("http://evil.net@example.com/", false, "example.com"));
		Assert.False(Trusted("http://evil.net/?example.com", false, "example.com"));
	}

	// XML loading: attributes, placeholders and overlays
	[Fact]
	public void XmlAttributesMakeTypedItemsAndPlaceholdersResolveAgainstEarlierXmls()
	{
		Boot(SF, "<config><lang value=\"en\"/></config>",
			"<facades><sink value=\"3\" save=\"F\" doBubbleSort=\"false\" type=\"DataSink\" update=\"tick\" label=\"x\"/></facades>",
			"<paths><file value=\"[APPPATH]/[config.lang]/[config.lang].xml\"/><root value=\"[ROOTPATH]\"/><same value=\"[paths.root]\"/><odd value=\"[no.such]-[config.lang]\"/></paths>");
		// APP_DATA_PATH is a non-public static, read by reflection to learn what [APPPATH] and
		// [ROOTPATH] expand to.
		string app = (string)typeof(XMLData).GetField("APP_DATA_PATH", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		DataSink sink = Assert.IsType<DataSink>(Item("facades.sink"));
		// The value attribute becomes the item's value, save becomes its saveRule, doBubbleSort
		// and update set those members, and type picks the class. Any other attribute becomes a
		// child item marked isAttribute.
		Assert.Equal("3", sink.Value.String);
		Assert.Equal('F', sink.saveRule);
		Assert.False(sink.doBubbleSort);
		Assert.Equal("tick", sink.updateMethodName);
		Assert.True(sink.getItem("label").isAttribute);
		Assert.Equal("x", Str("facades.sink.label"));
		// [config.lang] resolves because config was loaded by an earlier xml. [paths.root] names
		// an item of the same xml and stays literal, and an unknown placeholder stays as written
		// while its neighbour still resolves.
		Assert.Equal(app + "/en/en.xml", Str("paths.file"));
		Assert.Equal(app, Str("paths.root"));
		Assert.Equal("[paths.root]", Str("paths.same"));
		Assert.Equal("[no.such]-en", Str("paths.odd"));
	}

	[Fact]
	public void OverlaysOverrideAddAndMergeIntoTheirPath()
	{
		string log = Logged(() => Boot(SF, "<config><speed value=\"1\"/><audio><sfx value=\"s\"/></audio></config>",
			"<o1><overlay overlayType=\"override\" path=\"config\"/><config save=\"F\"><speed value=\"9\"/><fresh value=\"f\"/></config></o1>",
			"<o2><overlay overlayType=\"add\" path=\"config\"/><speed value=\"2\"/></o2>",
			"<o3><overlay overlayType=\"merge\" path=\"config\"/><audio><music value=\"m\"/></audio></o3>",
			"<o4><overlay overlayType=\"merge\" path=\"\"/><config><top/></config></o4>",
			"<o5><overlay overlayType=\"merge\" path=\"nowhere\"/></o5>"));

		TreeItem config = Item("config");
		// Override replaced speed's value, added fresh and set config's save rule. Add appended a
		// second speed beside the first, merge put music into the existing audio, and merge at the
		// empty path joined the top-level config, adding top. Str finds the first speed, hence 9.
		Assert.Equal("config(speed,audio(sfx,music),fresh,speed,top)", config.getSerial());
		Assert.Equal("9", Str("config.speed"));
		Assert.Equal('F', config.saveRule);
		// Both the overridden item and the one the override added reach the save xml built from
		// config.
		string saved = XMLData.stringFromXML(config.createSaveXML("s"));
		Assert.Contains("<speed value=\"9\" />", saved);
		Assert.Contains("<fresh value=\"f\" />", saved);
		Assert.Contains("Cannot find source path for overlay 'nowhere'", log);
	}

	// TreeItem paths: creation, removal, cloning and reordering by use
	[Fact]
	public void TreeLookupsCreateRemoveCloneAndReorderByUse()
	{
		Boot(SF, "<config><list><a/><b/><c/></list><fixed doBubbleSort=\"false\"><a/><b/></fixed></config>");
		FacadeManager fm = FacadeManager.Instance;
		Assert.Null(fm.getItem("config.x.y"));
		// CreateIfNotExist returns the existing item on a second call, whereas Create adds a new
		// sibling of the same name, so x ends up with two y children.
		TreeItem y = fm.getItem("config.x.y", TreeItem.CreationMode.CreateIfNotExist);
		Assert.Same(y, fm.getItem("config.x.y", TreeItem.CreationMode.CreateIfNotExist));
		Assert.NotSame(y, fm.getItem("config.x.y", TreeItem.CreationMode.Create));
		TreeItem x = Item("config.x");
		x.getItem("y.z", TreeItem.CreationMode.Force);
		// The last argument names the class to create, so the new item is a ScreenFacade and not a
		// plain TreeItem.
		Assert.IsType<ScreenFacade>(fm.getItem("config.x.s", TreeItem.CreationMode.Create, false, "TorroNor.ScreenFacade"));
		Assert.Same(y, fm.getItem("config.x.y", TreeItem.CreationMode.None, true));
		Assert.Equal("x(y,y(z),s)", x.getSerial());
		Assert.Equal("config.x.s", x.getItem("s").getPath("", true));

		x.Value.Int = 5;
		// The clone copies x's value, shares its parent and keeps its children's types, but the
		// children are separate items: writing to the clone's y leaves config.x.y empty.
		TreeItem clone = x.getClone();
		Assert.Equal("5", clone.Value.String);
		Assert.Same(x.parent, clone.parent);
		Assert.IsType<ScreenFacade>(clone.getItem("s"));
		clone.getItem("y").Value.String = "changed";
		Assert.Equal("", Str("config.x.y"));

		// Each lookup moves a child one place forward: a,b,c becomes a,c,b and then c,a,b, and the
		// third lookup leaves c first. fixed has doBubbleSort off and keeps its order.
		for (int i = 0; i < 3; i++) { fm.getItem("config.list.c"); fm.getItem("config.fixed.b"); }
		Assert.Equal("list(c,a,b)", Item("config.list").getSerial());
		Assert.Equal("fixed(a,b)", Item("config.fixed").getSerial());
	}

	// Typed values and conversions
	[Fact]
	public void TypedValuesRetrieveAGameItemByNameAndResourcesLoadOnDemand()
	{
		Boot(SF, "<facades><gameSceneFacade type=\"TorroNor.GameSceneFacade\"/></facades>",
			"<config><hero value=\"Hero_1:TorroNor.GameItem\"/><sword value=\"blade:DataWeapon\"/><logo value=\"logo\" isResource=\"true\"/></config>");
		GameObject go = new GameObject("Hero_1");
		// Gives Hero_1 a GameItem_DataHero component, registered under the object's name, which
		// the name:Type value later finds.
		Facades<GameSceneFacade>.Instance.parseObject(go, "DataHero");
		string d = Dir();
		Directory.CreateDirectory(d + "/Resources");
		byte[] png = new byte[24];
		png[19] = 4;
		png[23] = 2;
		File.WriteAllBytes(d + "/Resources/logo.png", png);
		// dataPath is set only after boot, so the logo assertion relies on the resource being read
		// when Texture2D is first asked for.
		Application.dataPath = d;

		Assert.Same(go.GetComponent<GameItem_DataHero>(), Item("config.hero").Value.GameItem);
		// The string of a name:Type value is only the name part.
		Assert.Equal("Hero_1", Str("config.hero"));
		Assert.Equal("blade", Item("config.sword").Value.GetValue<DataWeapon>().name);
		Assert.Equal(4, Item("config.logo").Value.Texture2D.width);
	}

	[Fact]
	public void StringValuesConvertToColoursRectsNumbersDatesAndRequestedTypes()
	{
		Value v = new Value();
		v.String = "255,0,0";
		// Comma lists are 0-255 components with an optional alpha, so 51 becomes 51/255. Eight hex
		// digits are RRGGBBAA, so 00FF0080 gives green at 128/255.
		Assert.Equal(new Color(1, 0, 0, 1), v.Colour);
		v.String = "0,0,255,51";
		Assert.Equal(new Color(0, 0, 1, 51 / 255f), v.Colour);
		v.String = "00FF0080";
		Assert.Equal(new Color(0, 1, 0, 128 / 255f), v.Colour);
		v.String = "10,20,30,40";
		Assert.Equal(new Rect(10, 20, 30, 40), v.Rect);
		v.String = "1.5,2,3";
		Assert.Equal(new Vector3(1.5f, 2, 3), v.Vector3);
		v.String = "12";
		Assert.Equal(12, v.Int);
		v.String = "abc";
		// A string that is not a number reads as 0 and as false, while "true" reads as true.
		Assert.Equal(0, v.Int);
		Assert.False(v.Bool);
		v.String = "true";
		Assert.True(v.Bool);
		v.Int = 7;
		Assert.Equal("7", v.String);
		v.Float = 1;
		// As a Bool, Float 1 reads true, 0 reads false, and a Vector2 of (3,4) reads true.
		Assert.True(v.Bool);
		v.Float = 0;
		Assert.False(v.Bool);
		v.Vector2 = new Vector2(3, 4);
		Assert.True(v.Bool);
		v.Colour = new Color(1, 0.6f, 0.2f, 1);
		// Writing String back to itself checks that colour, TreeItem and DateTime values survive a
		// round trip through their string form.
		v.String = v.String;
		Assert.Equal(new Color(1, 0.6f, 0.2f, 1), v.Colour);
		TreeItem a = FacadeManager.Instance.getItem("config.a", TreeItem.CreationMode.Create);
		TreeItem b = FacadeManager.Instance.getItem("config.b", TreeItem.CreationMode.Create);
		a.Value.TreeItem = b;
		a.Value.String = a.Value.String;
		Assert.Same(b, a.Value.TreeItem);
		DateTime t = new DateTime(2020, 1, 2, 3, 4, 5);
		v.DateTime = t;
		v.String = v.String;
		Assert.Equal(t, v.DateTime);

		v.String = "http://host/x";
		// The colon in a URL is not taken as a name:Type separator.
		Assert.Equal("http://host/x", v.String);
		string log = Logged(() => v.String = "a:NoSuchType");
		// An unknown type is logged, and only the name is kept.
		Assert.Equal("a", v.String);
		Assert.Contains("unknown type NoSuchType", log);
		v.String = "k:DataSink";
		DataSink made = v.GetValue<DataSink>();
		// Every GetValue returns the one DataSink built from k:DataSink, and asking for an
		// unrelated type gives null.
		Assert.Same(made, v.GetValue<DataSink>());
		Assert.Null(v.GetValue<DataWeapon>());
	}

	// Events and the event hook
	[Fact]
	public void EventsReachTreeItemsNamedMethodsAndGameItemsAndTheHookSeesThem()
	{
		Boot(SF, "<facades><gameSceneFacade type=\"TorroNor.GameSceneFacade\"/><sink type=\"DataSink\"/></facades>",
			"<events><G><hit target=\"facades.sink\" event=\"e\"/><hit target=\"facades.sink\" event=\"e\" method=\"onHit\"/>" +
			"<hero target=\"Hero_1:TorroNor.GameItem\" event=\"e\"/><lost event=\"e\"/><stray target=\"no.where\" event=\"e\"/></G></events>");
		GameObject go = new GameObject("Hero_1");
		Facades<GameSceneFacade>.Instance.parseObject(go, "DataHero");
		List<string> hook = new List<string>();
		// The hook sees target, event id and event attribute for each dispatched entry, including
		// entries that then fail. The missing Nope group produces no hook call.
		TreeItem.SetEventHookCallback((o, t, e, v) => hook.Add(t + "/" + e + "/" + v));
		FacadeManager fm = FacadeManager.Instance;
		string log = Logged(() =>
		{
			// G.hit names two entries: one is delivered to receiveEvent and the other to the onHit
			// method.
			foreach (string e in new[] { "G.hit", "G.hero", "G.lost", "G.stray", "Nope.x" }) fm.dispatchEvent(e);
		});

		Assert.Equal(new[] { "hit", "onHit:hit" }, ((DataSink)Item("facades.sink")).got);
		Assert.Equal(new[] { "hero" }, go.GetComponent<GameItem_DataHero>().got);
		Assert.Equal(new[] { "facades.sink/hit/e", "facades.sink/hit/e", "Hero_1/hero/e", "/lost/e", "no.where/stray/e" }, hook);
		Assert.Contains("event lost has no target", log);
		Assert.Contains("event stray target \"no.where\" not found", log);
		Assert.Contains("target \"events.Nope\" not found", log);
	}

	// Per-frame update methods
	[Fact]
	public void UpdateMethodsRunOncePerFrameAfterBootUntilCleared()
	{
		string loc = Write(Dir(), "l.xml", "<localisation/>");
		Boot(SF, "<facades><sink type=\"DataSink\" update=\"tick\"/><once type=\"DataSink\" update=\"tickOnce\"/></facades>",
			"<config><fileLocation><localisation value=\"" + loc + "\"/></fileLocation></config>");
		DataSink sink = (DataSink)Item("facades.sink");
		// No ticks happen during boot. After boot each update method is called once per frame.
		Assert.Equal(0, sink.ticks);
		Engine.RunFrames(3);
		Assert.Equal(3, sink.ticks);
		Assert.Equal(1, ((DataSink)Item("facades.once")).ticks);
		// Clearing updateMethodName from outside stops the calls just as tickOnce does from
		// inside.
		sink.updateMethodName = "";
		Engine.RunFrames(2);
		Assert.Equal(3, sink.ticks);
	}

	// Saving: on quit to PlayerPrefs, and save rules for files
	const string SaveEvents = "<save><pre target=\"facades.sink\" event=\"pre\" location=\"{0}\" root=\"\"/><post target=\"facades.sink\" event=\"post\"/></save>";

	static void SetSaveEvents()
	{
		// The pre and post save events are read from the save xml and set explicitly. A location
		// of PLAYER_PREFS sends the save to PlayerPrefs.
		FacadeManager.Instance.PreSaveEvent = Item("save.pre");
		FacadeManager.Instance.PostSaveEvent = Item("save.post");
	}

	[Fact]
	public void QuitSavesTheChangedValuesToPlayerPrefsBetweenPreAndPostSaveEvents()
	{
		TestGame game = Boot(SF, "<facades><sink type=\"DataSink\"/></facades>", "<config><score value=\"0\"/><name value=\"n\"/></config>",
			string.Format(SaveEvents, "PLAYER_PREFS"));
		SetSaveEvents();
		Item("config.score").Value.Int = 42;
		// traceSaveXMLFromPath is non-public, hence the reflection. Its trace shows the save xml
		// is an override overlay on config that holds only changed items.
		string trace = Logged(() => typeof(KickStart).GetMethod("traceSaveXMLFromPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { "config" }));
		Assert.Contains("Trace: <Save><overlay overlayType=\"override\" path=\"config\" /><config><score value=\"42\" /></config></Save>", trace);
		Engine.Quit();

		string saved = PlayerPrefs.GetString("saveData");
		Assert.Equal(new[] { "pre", "post" }, ((DataSink)Item("facades.sink")).got);
		Assert.Contains("<config><score value=\"42\" /></config>", saved);
		// The unchanged name is left out of the save.
		Assert.DoesNotContain("<name", saved);
		Item("config.score").Value.Int = 0;
		// Because the saved text is an override overlay, adding it back restores score to 42.
		FacadeManager.Instance.XMLData.addXMLFromString(saved);
		Assert.Equal(42, Item("config.score").Value.Int);
	}

	[Fact]
	public void SaveRulesDecideWhatAFileSaveHolds()
	{
		string file = Path.Combine(Dir(), "saved.xml");
		Boot(SF, "<facades><sink type=\"DataSink\"/></facades>", string.Format(SaveEvents, "config"),
			"<config><fileLocation><config value=\"" + file + "\"/></fileLocation><w value=\"1\" tag=\"t\"/><a value=\"1\" tag=\"t\"/><clean value=\"c\"/>" +
			"<h save=\"H\"><x value=\"1\"/></h><s save=\"S\" value=\"1\"/><f save=\"F\" value=\"f\" tag=\"t\"/></config>");
		SetSaveEvents();
		// config.a.tag changes only an attribute, so a's saved entry holds just that attribute.
		foreach (string p in new[] { "config.w", "config.a.tag", "config.h.x", "config.s" }) Item(p).Value.String = "2";
		// The first Quit writes the file named by fileLocation.config. After the pre-save location
		// is pointed at a missing xml, the second Quit only logs.
		Engine.Quit();
		Item("save.pre.location").Value.String = "nosuch";
		string log = Logged(Engine.Quit);

		string xml = File.ReadAllText(file);
		// The changed w is saved with its other attributes, and f, with save F, is saved
		// unchanged. clean, the H branch and the S item are left out even though h.x and s
		// changed.
		Assert.Contains("<w value=\"2\" tag=\"t\" />", xml);
		Assert.Contains("<a tag=\"2\" />", xml);
		Assert.Contains("<f value=\"f\" save=\"F\" tag=\"t\" />", xml);
		Assert.DoesNotContain("clean", xml);
		Assert.DoesNotContain("<h", xml);
		Assert.DoesNotContain("<s", xml);
		Assert.Contains("Xml 'nosuch' not found in Kickstart xmls", log);
	}

	// The facade registry
	[Fact]
	public void FacadeRegistryKeepsOneInstancePerTypeAndMatchesSubclasses()
	{
		Boot(SF);
		ScreenFacade screens = (ScreenFacade)Item("facades.screenFacade");
		Assert.Same(screens, Facades<ScreenFacade>.Instance);
		Assert.Null(Facades<DataSink>.Instance);
		DataSink a = new DataSink(), b = new DataSink();
		Facades<DataSink>.Register(a);
		Facades<DataSink>.Register(b);
		// Registering again replaces the earlier instance. A null registration logs an error and
		// keeps the current one.
		Assert.Same(b, Facades<DataSink>.Instance);
		Assert.Contains("[Error] DataSink is null when registering", Logged(() => Facades<DataSink>.Register(null)));
		Assert.Same(b, Facades<DataSink>.Instance);
		// A lookup by base type returns screens, which applicationInit registered before a and b.
		Assert.Same(screens, Facades<TreeItem>.Instance);
		FacadeManager.Instance.Value.GameObject = new GameObject("g");
		// Items lists the registered facades in registration order, with b in place of a.
		Assert.Equal(new TreeItem[] { screens, b }, FacadeManager.Instance.Value.Items);
	}
}
