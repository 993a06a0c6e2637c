/*
 * Boots a TestGame from inline xml strings and checks boot end to end: the bootComplete event
 * showing a screen, localisation and initXMLs feeding placeholders, and a web-player query
 * replacing the bundled config. Each test lets Boot or RunUntil run engine frames until
 * IsInitialised, then inspects the facades and Engine.DrawList. GameTest's constructor resets the
 * engine and singletons, so state from one test does not carry into the next.
 */
using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void BootCompleteEventShowsTheDeclaredScreenAndItsLabelIsDrawn()
	{
		Boot(
			string.Format(ScreenFacadeXml, "<menu type=\"TestScreen\"><title type=\"TorroNor.TextFieldSuperclass\" rect=\"10,20,200,30\" labelText=\"Hello\"/></menu>"),
			"<events><Boot><bootComplete target=\"facades.screenFacade\" event=\"showScreen\" screen=\"menu\"/></Boot></events>");

		// showScreen is expected to have run during boot, but the label only reaches
		// Engine.DrawList after the next RunFrame.
		Assert.True(Facades<ScreenFacade>.Instance.isShowing("menu"));
		Engine.RunFrame();
		Drawn label = Drawn("Hello");
		Assert.Equal("Label", label.kind);
		Assert.Equal(new Rect(10, 20, 200, 30), label.rect);
	}

	[Fact]
	public void LocalisationFileThenInitXmlsAreFetchedInListOrderAndSignInAndAudioJoinTheBoot()
	{
		string d = Dir();
		string loc = Write(d, "loc.xml", "<localisation><menu><title value=\"Hallo\"/></menu></localisation>");
		string a = Write(d, "a.xml", "<config><a value=\"[localisation.menu.title]\"/></config>");
		string b = Write(d, "b.xml", "<config><b value=\"[config.a]!\"/></config>");
		// b.xml resolves [config.a], which itself resolves a localisation placeholder, so the
		// localisation file and a.xml must both load before b.xml. The unreadable none.xml between
		// them must not stall boot.
		TestGame game = CreateGame(
			string.Format(ScreenFacadeXml, "<menu type=\"TestScreen\"><title type=\"TorroNor.TextFieldSuperclass\" rect=\"10,20,200,30\"/></menu>"),
			"<facades><webServiceFacade type=\"TorroNor.WebServiceFacade\"/><audioFacade type=\"TorroNor.AudioFacade\"/></facades>",
			"<config><fileLocation><localisation value=\"" + loc + "\"/></fileLocation><initXMLs><f value=\"" + a + "\"/><f value=\"" + d + "/none.xml\"/><f value=\"" + b + "\"/></initXMLs></config>",
			"<events><Boot><bootComplete target=\"facades.screenFacade\" event=\"showScreen\" screen=\"menu\"/></Boot></events>");
		AudioClip clip = new AudioClip { name = "beep" };
		game.allAudio = new[] { clip };
		// allAudio is set before the first frame runs, while boot has not yet started.
		RunUntil(() => game.IsInitialised);

		Assert.Equal("Hallo!", game.Facades.getItem("config.b").Value.String);
		Assert.False(Facades<WebServiceFacade>.Instance.IsSignedIn);
		Assert.Same(clip, Facades<AudioFacade>.Instance.getClip("beep"));
		Engine.RunFrame();
		// The title field has no labelText, so the drawn "Hallo" is expected to come from the
		// localisation entry under menu.title.
		Assert.NotNull(Drawn("Hallo"));
	}

	// A web-player query without a config pair boots from the bundled xmls alone.
	[Fact]
	public void WebPlayerQueryWithoutAConfigPairStillCompletesBoot()
	{
		Application.isWebPlayer = true;
		Application.srcValue = "http://host/game.unity3d?v=3";
		TestGame game = Boot(string.Format(ScreenFacadeXml, ""), "<config><bundled/></config>");
		Assert.NotNull(game.Facades.getItem("config.bundled"));
	}

	// ?config=<xml> inline (split at the first '=' only), ?config=path fetched, or a path that
	// cannot be read; the bundled asset named "config" is skipped in each case, the other bundled
	// xmls are not.
	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void WebPlayerConfigParameterReplacesTheBundledConfig(int mode)
	{
		string xml = "<config><fromUrl value=\"a=b\"/></config>";
		string d = Dir();
		Application.isWebPlayer = true;
		// Mode 0 puts raw xml into the query, including quotes and a '=' inside its value. Mode 1
		// passes a written file's path, and mode 2 a path that does not exist.
		Application.srcValue = "http://host/game.unity3d?v=3&config=" + (mode == 0 ? xml : mode == 1 ? Write(d, "c.xml", xml) : d + "/none.xml");
		TestGame game = Boot(string.Format(ScreenFacadeXml, ""), "<config><bundled/></config>");
		// In mode 2 nothing defines fromUrl, so the null-conditional yields null instead of
		// throwing.
		Assert.Equal(mode != 2 ? "a=b" : null, game.Facades.getItem("config.fromUrl")?.Value.String);
		Assert.Null(game.Facades.getItem("config.bundled"));
		Assert.NotNull(Facades<ScreenFacade>.Instance);
	}
}
