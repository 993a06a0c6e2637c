/*
 * Tests the TorroNor screen layer: the screen facade's events and lookups, the widgets screens
 * hold (labels, buttons, input fields, combo boxes, animated and movie groups), and line-drawing
 * and rect-interpolation helpers. Screens are declared as XML children of ScreenFacadeXml and
 * booted through GameTest, or built in code with TestScreen's create methods. Each test shows a
 * screen, steps frames and simulates mouse and keyboard through Input. It then checks the engine's
 * DrawList, whose entries give kind, rect, style, texture, text, alpha and rotation for each GUI
 * call of a frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TorroNor;
using UnityEngine;
using Xunit;
using Anim = TorroNor.AnimatedComponentGroup.EAnimationState;

// A screen that records the events, resizes and special actions that reach it.
public class ScreenTestsScreen : TestScreen
{
	/// <summary>
	/// Stores the value of the event's event child, an event name such as poke, so tests can
	/// compare the order in which events arrived.
	/// </summary>
	public List<string> got = new List<string>();
	public override void receiveEvent(TreeItem e) { got.Add(e.getItem("event").Value.String); }
	/// <summary>
	/// Reached both when the screen is shown and on resize events, recording sized each time.
	/// </summary>
	public override void setRectSizes() { got.Add("sized"); }
	public override void specialAction(string a) { got.Add(a); }
}

public class ScreenTests : GameTest
{
	static ScreenFacade Sf { get { return Facades<ScreenFacade>.Instance; } }

	// Boots a screen "s" holding the given children; Show() shows it and runs a frame.
	static TestScreen Boot1(string children)
	{
		Boot(string.Format(ScreenFacadeXml, "<s type=\"TestScreen\">" + children + "</s>"));
		return (TestScreen)Sf["s"];
	}

	static void Show()
	{
		Sf.showScreen("s");
		Engine.RunFrame();
	}

	/// <summary>
	/// guiStyleName is always written, empty when no style is given.
	/// </summary>
	static string Tf(string id, string text, string rect = "0,0,9,9", string style = "")
	{
		return "<" + id + " type=\"TorroNor.TextFieldSuperclass\" rect=\"" + rect + "\" labelText=\"" + text + "\" guiStyleName=\"" + style + "\"/>";
	}

	/// <summary>
	/// ev is inserted raw inside the quotes, so a caller can append extra attributes, as showB does
	/// with transition.
	/// </summary>
	static string Ev(string id, string ev, string screen = "")
	{
		return "<" + id + " target=\"facades.screenFacade\" event=\"" + ev + "\" screen=\"" + screen + "\"/>";
	}

	static Drawn[] Styled(string style) { return Engine.DrawList.Where(d => d.style == style).ToArray(); }

	static string[] Kinds() { return Engine.DrawList.Select(d => d.kind).ToArray(); }

	/// <summary>
	/// The sum of absolute differences over all four fields must stay under 0.01, tolerating float
	/// drift from per-frame interpolation.
	/// </summary>
	static void Near(Rect e, Rect a)
	{
		Assert.True(Math.Abs(e.x - a.x) + Math.Abs(e.y - a.y) + Math.Abs(e.width - a.width) + Math.Abs(e.height - a.height) < 0.01f, "expected " + e + " got " + a);
	}

	static Texture2D Tex(string name, int w = 1, int h = 1) { return new Texture2D(w, h) { name = name }; }

	/// <summary>
	/// Tests identify states by texture name in DrawList; a state given no name still gets a
	/// texture, with a null name.
	/// </summary>
	static GUIStyle St(string name, string normal, string hover = null, string active = null)
	{
		GUIStyle s = new GUIStyle { name = name };
		s.normal.background = Tex(normal);
		s.hover.background = Tex(hover);
		s.active.background = Tex(active);
		return s;
	}


	// ScreenFacade: screen events, unknown screens, default skin and cursor
	[Fact]
	public void ScreenEventsShowHideHideAllResizeAndPassOthersOnlyToVisibleScreens()
	{
		Boot(string.Format(ScreenFacadeXml, "<a type=\"ScreenTestsScreen\">" + Tf("l", "A") + "</a><b type=\"ScreenTestsScreen\"/>"),
			"<events><Ui>" + Ev("showA", "showScreen", "a") + Ev("showB", "showScreen\" transition=\"fade", "b") + Ev("hideA", "hideScreen", "a") +
			Ev("all", "hideAll") + Ev("poke", "poke") + Ev("size", "resize") + "</Ui></events>");
		ScreenTestsScreen a = (ScreenTestsScreen)Sf["a"], b = (ScreenTestsScreen)Sf["b"];
		Action<string> d = e => FacadeManager.Instance.dispatchEvent("Ui." + e);
		// showA sizes the screen, poke goes to the visible a but not the hidden b, and resize
		// sizes again, giving sized, poke, sized.
		d("showA"); d("poke"); d("size");
		Engine.RunFrame();
		Assert.True(Sf.isShowing("a"));
		Assert.False(Sf.isShowing("b"));
		Assert.Equal("A", Engine.DrawList.Single().text);
		Assert.Equal(new[] { "sized", "poke", "sized" }, a.got);
		Assert.Empty(b.got);
		Sf.specialAction("a", "wave");
		Assert.Equal("wave", a.got.Last());
		Assert.Empty(b.got);
		// b has no children, so with a hidden nothing is drawn.
		d("showB"); d("hideA");
		Engine.RunFrame();
		Assert.False(Sf.isShowing("a"));
		Assert.True(Sf.isShowing("b"));
		Assert.Empty(Engine.DrawList);
		// hideAll takes effect without a frame, hiding a as well, which was just shown.
		d("showA"); d("all");
		Assert.False(Sf.isShowing("a") || Sf.isShowing("b"));
	}

	[Fact]
	public void UnknownScreenIsReportedOnShowIgnoredOnHideAndARemovedScreenIsGone()
	{
		Boot1(Tf("l", "L"));
		Show();
		// Showing an unknown name logs an error and hiding one is silent; a removed screen can no
		// longer be looked up or drawn.
		Assert.Contains("[Error] Screen NOT FOUND - nope", Logged(() => Sf.showScreen("nope")));
		Sf.hideScreen("nope");
		Assert.False(Sf.isShowing("nope"));
		Sf.removeScreen("s");
		Engine.RunFrame();
		Assert.Null(Sf["s"]);
		Assert.False(Sf.isShowing("s"));
		Assert.Empty(Engine.DrawList);
	}

	[Fact]
	public void DefaultSkinIsSetBeforeScreensDrawAndCursorImageReplacesThePointerOverButtons()
	{
		GUISkin skin = new GUISkin { name = "skin" };
		// The skin is found by the path prototypes.additionalAssets.skin among assets parsed at
		// boot, so it is assigned before initialisation runs.
		TestGame game = CreateGame(string.Format(ScreenFacadeXml, "<defaultSkinPath value=\"prototypes.additionalAssets.skin\"/>" +
			"<buttonCursorImage><pixelOffset value=\"2,3\"/></buttonCursorImage>" +
			"<s type=\"TestScreen\"><b type=\"TorroNor.ButtonSuperclass\" rect=\"100,100,50,20\"/></s>"));
		game.additionalAssetsToParse = new UnityEngine.Object[] { skin };
		RunUntil(() => game.IsInitialised);
		// The cursor texture is set after boot on the buttonCursorImage item, whose pixelOffset
		// 2,3 is added to the pointer: a pointer at GUI point 110,110 draws the image at 112,113,
		// at the texture's size.
		Sf.getItem("buttonCursorImage").Value.Texture2D = Tex("cur", 16, 16);
		Engine.RunFrame();
		Assert.Same(skin, GUI.skin);
		Sf.showScreen("s");
		// Input.mousePosition counts y from the bottom, so Screen.height minus 110 is GUI y 110,
		// inside the button at 100,100,50,20. While the pointer is over the button, the system
		// pointer is hidden.
		Input.mousePosition = new Vector3(110, Screen.height - 110, 0);
		Engine.RunFrame();
		Assert.False(Screen.showCursor);
		Drawn cursor = Engine.DrawList.Last();
		Assert.Equal("cur", cursor.texture);
		Assert.Equal(new Rect(112, 113, 16, 16), cursor.rect);
		// Away from the button the system pointer returns and no cursor image is drawn.
		Input.mousePosition = new Vector3(500, 100, 0);
		Engine.RunFrame();
		Assert.True(Screen.showCursor);
		Assert.DoesNotContain(Engine.DrawList, x => x.texture == "cur");
	}

	// Screens: localised labels, display order and the action key
	[Fact]
	public void ScreenLocalisesLabelsUnderItsScreenNameAndDrawsChildrenByDisplayIndex()
	{
		// a has no label text and takes Hello from the localisation under menu. b keeps its fixed
		// text even though Other exists. c, created after boot, is also localised.
		Boot(string.Format(ScreenFacadeXml, "<s type=\"TestScreen\"><screenName value=\"menu\"/>" + Tf("a", "") + Tf("b", "Fixed") + "</s>"),
			"<localisation><menu><a value=\"Hello\"/><b value=\"Other\"/><c value=\"Later\"/></menu></localisation>");
		TestScreen s = (TestScreen)Sf["s"];
		TextFieldSuperclass c = s.createTextField("c", new Rect(0, 0, 9, 9), "", "");
		Show();
		Assert.Equal(new[] { "Hello", "Fixed", "Later" }, Engine.DrawList.Select(d => d.text));
		// A lower displayIndex draws first, so setting c to 0 and a to 2 reverses the order.
		c.displayIndex = 0;
		((DisplayObject)s.getItem("a")).displayIndex = 2;
		Engine.RunFrame();
		Assert.Equal(new[] { "Later", "Fixed", "Hello" }, Engine.DrawList.Select(d => d.text));
	}

	[Fact]
	public void ActionKeyPressesTheScreensActionButtonWhenTheKeyIsReleased()
	{
		TestScreen s = Boot1("");
		Show();
		// The button fires only on key release. The test expects nothing when the screen is
		// hidden, or when the action button is null and another key is held.
		s.ActionButton = s.createButton("ok", new Rect(0, 0, 9, 9), "", "OK", null);
		Input.PressKey(KeyCode.Return);
		Engine.RunFrame();
		Assert.Empty(s.pressed);
		Input.ReleaseKey(KeyCode.Return);
		Engine.RunFrame();
		Assert.Equal(new[] { "ok" }, s.pressed);
		s.hideScreen();
		Input.PressKey(KeyCode.Return);
		Engine.RunFrame();
		Input.ReleaseKey(KeyCode.Return);
		Engine.RunFrame();
		Assert.Single(s.pressed);
		s.showScreen();
		s.ActionButton = null;
		Input.PressKey(KeyCode.Space);
		Engine.RunFrames(3);
		Assert.Single(s.pressed);
	}

	// getButtonOver, nesting, resize and absolute position, press without callback
	[Fact]
	public void NestedButtonIsFoundAndClickedAtItsAbsolutePositionAndLockedOrHiddenOnesAreNot()
	{
		TestScreen s = Boot1("<g type=\"TorroNor.ComponentGroup\" rect=\"100,100,200,100\"><n type=\"TorroNor.ButtonSuperclass\" rect=\"10,10,50,20\"/></g>" +
			"<t type=\"TorroNor.ButtonSuperclass\" rect=\"0,0,50,20\"/>");
		ButtonSuperclass n = (ButtonSuperclass)s.getItem("g.n"), t = (ButtonSuperclass)s.getItem("t");
		ComponentGroup g = (ComponentGroup)s.getItem("g");
		// resize changes the width and height but keeps the group's position.
		g.resize(300, 50);
		Show();
		Assert.Equal(new Rect(100, 100, 300, 50), Engine.DrawList.First(d => d.kind == "Group").rect);
		// The absolute position adds the group offset: 100 plus 10 on each axis.
		Assert.Equal(new Vector2(110, 110), n.getAbsolutePosition());
		Input.mousePosition = new Vector3(5, Screen.height - 5, 0);
		Assert.Same(t, Sf.getButtonOver());
		// A locked button is not reported, even under the pointer.
		t.setLock(true);
		Assert.Null(Sf.getButtonOver());
		Input.mousePosition = new Vector3(115, Screen.height - 115, 0);
		Assert.Same(n, Sf.getButtonOver());
		// Click takes GUI coordinates. n has no callback, so its id goes to the screen's pressed
		// list.
		Click(115, 115);
		Engine.RunFrame();
		Assert.Equal(new[] { "n" }, s.pressed);
		Sf.hideScreen("s");
		Assert.Null(Sf.getButtonOver());
	}

	// DisplayObject: moves, fades and group emphasis
	[Fact]
	public void MoveAndFadeReachTheirTargetsOverTimeThenCallBackOnce()
	{
		TestScreen s = Boot1("");
		TextFieldSuperclass l = s.createTextField("l", new Rect(0, 0, 10, 10), "", "L");
		Show();
		int done = 0;
		// Moves to the target rect over 0.1 time units while fading to alpha 0.5. After two frames
		// the box is 40% of the way: x 0 to 40 of 100, y 0 to 20 of 50, width 10 to 14 of 20. The
		// callback runs once, at the end.
		l.move(new Rect(100, 50, 20, 10), 0.1f, () => done++, 0.5f);
		Engine.RunFrames(2);
		Assert.Equal(Engine.FrameStep, ScreenFacade.realDeltaTime, 4);
		Near(new Rect(40, 20, 14, 10), l.containingBox);
		Assert.Equal(0, done);
		Engine.RunFrames(5);
		Near(new Rect(100, 50, 20, 10), Drawn("L").rect);
		Assert.Equal(0.5f, Drawn("L").alpha);
		Assert.Equal(1, done);
		// The float overload only fades: alpha reaches 0, the box stays where the first move left
		// it, and its own callback brings the count to 2.
		l.move(0f, 0.1f, () => done++);
		Engine.RunFrames(7);
		Assert.Equal(0f, Drawn("L").alpha);
		Near(new Rect(100, 50, 20, 10), l.containingBox);
		Assert.Equal(2, done);
	}

	[Fact]
	public void GroupEmphasisDrawsItsStyleEnlargedBehindItUntilHidden()
	{
		TestScreen s = Boot1("<g type=\"TorroNor.ComponentGroup\" rect=\"50,50,100,100\" guiStyleName=\"gs\"/>");
		Show();
		((DisplayObject)s.getItem("g")).addEmphasis();
		Engine.RunFrame();
		Assert.Equal(new[] { "Label", "Group" }, Kinds());
		Assert.Equal("gs", Engine.DrawList[0].style);
		Near(new Rect(40, 40, 120, 120), Engine.DrawList[0].rect);
		Sf.hideScreen("s");
		Show();
		Assert.Equal(new[] { "Group" }, Kinds());
	}

	// ButtonSuperclass
	[Fact]
	public void ButtonClickReachesItsCallbackAndPlaysItsPressSound()
	{
		// Audio and game scene facades are appended so the button's press sound can be played by
		// name.
		TestGame game = CreateGame(string.Format(ScreenFacadeXml, "<s type=\"TestScreen\"/>").Replace("</facades>", "<audioFacade type=\"TorroNor.AudioFacade\"/><gameSceneFacade type=\"TorroNor.GameSceneFacade\"/></facades>"));
		game.allAudio = new[] { new AudioClip { name = "click" } };
		RunUntil(() => game.IsInitialised);
		TestScreen s = (TestScreen)Sf["s"];
		ButtonSuperclass hit = null;
		// With a callback set, the pressed button is passed to it and the screen's pressed list
		// stays empty.
		ButtonSuperclass b = s.createButton("b", new Rect(10, 10, 80, 20), "", "Go", x => hit = x);
		b.ButtonPressAudioClip = "click";
		Show();
		Assert.Equal("Button", Drawn("Go").kind);
		Click(20, 20);
		Assert.Contains("plays once click", Logged(Engine.RunFrame));
		Assert.Same(b, hit);
		Assert.Empty(s.pressed);
	}

	[Fact]
	public void LockedButtonDrawsItsLockedStyleAndTakesNoClickAndForcedStatesSwapStyles()
	{
		// Skin styles are matched by name: b has a b_locked variant and c has none.
		GUI.skin.customStyles = new[] { St("b_locked", "bL"), St("b", "bN", "bH", "bA"), St("c", "cN", "cH", "cA") };
		TestScreen s = Boot1("<b type=\"TorroNor.ButtonSuperclass\" rect=\"0,0,50,20\" guiStyleName=\"b\" labelText=\"B\"/>" +
			"<c type=\"TorroNor.ButtonSuperclass\" rect=\"0,30,50,20\" guiStyleName=\"c\" labelText=\"C\"/>");
		ButtonSuperclass b = (ButtonSuperclass)s.getItem("b");
		b.setLock(true);
		((ButtonSuperclass)s.getItem("c")).setLock(true);
		// The locked b draws as a Label with its locked style; the locked c has no locked style
		// and shows its active background.
		Show();
		Assert.Equal("Label", Drawn("B").kind);
		Assert.Equal("bL", Drawn("B").texture);
		Assert.Equal("cA", Drawn("C").texture);
		Click(10, 10);
		Engine.RunFrame();
		Assert.Empty(s.pressed);
		b.setLock(false);
		// Forcing the over state swaps in the hover background. Forcing the normal state draws
		// with the button style instead of b. Stopping the forcing restores b, and clicks work
		// again.
		b.forceButtonIntoOverState();
		Engine.RunFrame();
		Assert.Equal("Button", Drawn("B").kind);
		Assert.Equal("bH", Drawn("B").texture);
		b.forceButtonIntoNormalState();
		Engine.RunFrame();
		Assert.Equal("button", Drawn("B").style);
		Assert.Equal("bN", Drawn("B").texture);
		b.stopForcingButton();
		Click(10, 10);
		Engine.RunFrame();
		Assert.Equal("b", Drawn("B").style);
		Assert.Equal(new[] { "b" }, s.pressed);
	}

	[Fact]
	public void EmphasisedButtonPulsesItsEmphasisLabelDrawnBeforeIt()
	{
		TestScreen s = Boot1("<b type=\"TorroNor.ButtonSuperclass\" rect=\"100,100,80,40\" labelText=\"B\"/>");
		Show();
		((ButtonSuperclass)s.getItem("b")).addEmphasis();
		// Across three frames the emphasis rect stays between the button's width of 80 and 16%
		// wider, differs on each frame, and is drawn before the button.
		List<float> widths = new List<float>();
		for (int i = 0; i < 3; i++)
		{
			Engine.RunFrame();
			Drawn e = Styled("emphasisStyle").Single();
			Assert.True(Engine.DrawList.IndexOf(e) < Engine.DrawList.IndexOf(Drawn("B")));
			Assert.InRange(e.rect.width, 80f, 80 * 1.16f);
			widths.Add(e.rect.width);
		}
		Assert.Equal(3, widths.Distinct().Count());
	}

	// TextFieldSuperclass
	[Fact]
	public void LabelDrawsInItsStyleAtItsOwnAlphaAndRestoresTheGuiAlpha()
	{
		// a draws at its own alpha of 0.25, and GUI.color alpha is back at 1 afterwards. b's
		// skinPath points at a skin supplied after boot, which is applied on the next frame's
		// draw.
		TestScreen s = Boot1(Tf("a", "A", "1,2,30,40", "st") + "<b type=\"TorroNor.TextFieldSuperclass\" rect=\"0,0,9,9\" labelText=\"B\" skinPath=\"skins.late\"/>");
		((DisplayObject)s.getItem("a")).currentAlpha = 0.25f;
		Show();
		Drawn a = Drawn("A");
		Assert.Equal("Label", a.kind);
		Assert.Equal("st", a.style);
		Assert.Equal(new Rect(1, 2, 30, 40), a.rect);
		Assert.Equal(0.25f, a.alpha);
		Assert.Equal(1f, GUI.color.a);
		GUISkin late = new GUISkin();
		FacadeManager.Instance.getItem("skins.late", TreeItem.CreationMode.CreateIfNotExist).Value.GUISkin = late;
		Engine.RunFrame();
		Assert.Same(late, GUI.skin);
	}

	// InputTextFieldSuperclass
	[Fact]
	public void InputFieldClearsItsPlaceholderOnFocusAndTakesTypedText()
	{
		// The placeholder is drawn as a TextField until a click focuses the field and clears it;
		// typed text then replaces it.
		TestScreen s = Boot1("<f type=\"TorroNor.InputTextFieldSuperclass\" rect=\"10,10,100,20\" labelText=\"Your name\"/>");
		InputTextFieldSuperclass f = (InputTextFieldSuperclass)s.getItem("f");
		Show();
		Assert.Equal("TextField", Drawn("Your name").kind);
		Click(20, 20);
		Engine.RunFrame();
		Input.Type("Bob");
		Engine.RunFrame();
		Assert.Equal("Bob", f.getCurrentContents());
		Assert.Equal("TextField", Drawn("Bob").kind);
	}

	[Fact]
	public void InputRulesUnderDenyRefuseFailingTextWithoutDenyOnlyReportItAndLockStopsTyping()
	{
		TestScreen s = Boot1("<f type=\"TorroNor.InputTextFieldSuperclass\" rect=\"10,10,100,20\" labelText=\"abc\"/>");
		InputTextFieldSuperclass f = (InputTextFieldSuperclass)s.getItem("f");
		Regex digits = new Regex("^[0-9]*$");
		// With deny set, the initial text abc fails the rule and is cleared. Later, 12 is kept and
		// the failing x is refused.
		f.setTextFieldInputRules(digits, true);
		Assert.Equal("", f.getCurrentContents());
		Show();
		Click(20, 20);
		Engine.RunFrame();
		foreach (string typed in new[] { "12", "x" })
		{
			Input.Type(typed);
			Engine.RunFrame();
		}
		Assert.Equal("12", f.getCurrentContents());
		// Without deny the failing x is accepted, but isTextFieldValid reports false. Locking
		// drops typed input and draws the contents as a Label.
		f.setTextFieldInputRules(digits, false);
		Input.Type("x");
		Engine.RunFrame();
		Assert.Equal("12x", f.getCurrentContents());
		Assert.False(f.isTextFieldValid());
		f.setLock(true);
		Input.Type("9");
		Engine.RunFrame();
		Assert.Equal("12x", f.getCurrentContents());
		Assert.Equal("Label", Drawn("12x").kind);
	}

	// ComboBoxSuperclass
	[Fact]
	public void ComboBoxHeaderOpensTheListAndAnItemClickSelectsCallsBackAndCloses()
	{
		TestScreen s = Boot1("<c type=\"TorroNor.ComboBoxSuperclass\" rect=\"100,100,120,20\" labelText=\"Pick\"/>");
		ComboBoxSuperclass c = (ComboBoxSuperclass)s.getItem("c");
		int picked = 0;
		// Closed, the box draws its header and the current value, the first item, red.
		c.setComboBoxSettings("", "", "", "", 100, 20, 14, 2, new[] { "red", "green", "blue" }, () => picked++);
		Show();
		Assert.Equal(new[] { "Pick", "red" }, Engine.DrawList.Select(d => d.text));
		Click(110, 110);
		Engine.RunFrame();
		Assert.True(c.IsShowingDropdown);
		// Open, green is the third Button drawn and sits at 100,136,100,14, which the next click
		// at GUI 110,140 hits.
		Assert.Equal(new Rect(100, 136, 100, 14), Engine.DrawList.Where(d => d.kind == "Button").ElementAt(2).rect);
		Assert.Equal(new Rect(100, 136, 100, 14), Drawn("green").rect);
		Click(110, 140);
		Engine.RunFrame();
		Assert.Equal("green", c.CurrentValue);
		Assert.Equal(1, picked);
		Assert.False(c.IsShowingDropdown);
		// Reopened, the list closes once the pointer moves away. A locked box ignores clicks,
		// draws its header as a Label, and the callback count stays 1.
		Click(110, 110);
		Engine.RunFrame();
		Input.mousePosition = new Vector3(500, 100, 0);
		Engine.RunFrame();
		Assert.False(c.IsShowingDropdown);
		c.setLock(true);
		Click(110, 110);
		Engine.RunFrame();
		Assert.False(c.IsShowingDropdown);
		Assert.Equal("Label", Drawn("Pick").kind);
		Assert.Equal(1, picked);
	}

	// AnimatedComponentGroup
	[Fact]
	public void SpriteAnimationPlaysIntroThenLoopsThenOutroWithCallbacks()
	{
		TestScreen s = Boot1("");
		// still is the resting style and 25 the frames per second. Each addAnimation supplies a
		// strip rect, style, frame count and completion callback.
		AnimatedComponentGroup a = s.createAnimation("a", new Rect(10, 10, 100, 50), "still", 25);
		a.createTextField("cap", new Rect(0, 0, 9, 9), "", "Cap");
		List<string> calls = new List<string>();
		a.addAnimation(Anim.INTRO, new Rect(0, 0, 300, 50), "in", 3, () => calls.Add("in"));
		a.addAnimation(Anim.MAIN_LOOP, new Rect(0, 0, 200, 50), "loop", 2, () => calls.Add("loop"));
		a.addAnimation(Anim.OUTRO, new Rect(0, 0, 200, 50), "out", 2, () => calls.Add("out"));
		Show();
		// During the intro the strip is drawn from the group origin at full strip size and
		// children are hidden. They appear, offset by the group's 10,10, once the main loop
		// starts.
		Assert.Equal(Anim.INTRO, a.currentState);
		Assert.Equal(new Rect(10, 10, 300, 50), Styled("in").Single().rect);
		Assert.Null(Drawn("Cap"));
		RunUntil(() => a.currentState == Anim.MAIN_LOOP);
		Assert.Equal(new[] { "in" }, calls);
		Engine.RunFrame();
		Assert.Equal(new Rect(10, 10, 9, 9), Drawn("Cap").rect);
		// The loop callback runs once per cycle, so two cycles add two loop entries.
		RunUntil(() => calls.Count == 3);
		Assert.Equal(new[] { "in", "loop", "loop" }, calls);
		// Hiding plays the outro with children still hidden; the group becomes invisible only
		// after the outro ends and then draws nothing.
		a.setVisiblity(false);
		Engine.RunFrame();
		Assert.Single(Styled("out"));
		Assert.Null(Drawn("Cap"));
		RunUntil(() => !a.isVisible);
		Assert.Equal("out", calls.Last());
		Engine.RunFrame();
		Assert.Empty(Engine.DrawList);
	}

	[Fact]
	public void GroupWithoutAMainLoopFallsBackToItsOwnStyleAfterItsIntro()
	{
		TestScreen s = Boot1("");
		AnimatedComponentGroup a = s.createAnimation("a", new Rect(10, 10, 100, 50), "still", 25);
		// Without a main loop the group returns to NOT_ANIMATING after the intro and draws its own
		// still style.
		a.addAnimation(Anim.INTRO, new Rect(0, 0, 200, 50), "in", 2);
		Show();
		RunUntil(() => a.currentState == Anim.NOT_ANIMATING);
		Engine.RunFrame();
		Assert.Single(Styled("still"));
	}

	[Fact]
	public void DeclaredStripShowsTheClampedFrameOnItsRowPingPongRunsTheLoopBackwardsAndANarrowStripIsRefused()
	{
		// A 200 by 100 strip seen through a 100 by 50 group holds two columns and two rows. The
		// strip is shifted left and up to show a frame, so the frame is recovered as the column
		// from x, plus two times the row from y, plus 1.
		TestScreen s = Boot1("<a type=\"TorroNor.AnimatedComponentGroup\" rect=\"10,10,100,50\" fPS=\"25\"><MainLoop stripRect=\"0,0,200,100\" stripGuiStyleName=\"loop\" numFrames=\"3\"/></a>");
		AnimatedComponentGroup a = (AnimatedComponentGroup)s.getItem("a");
		a.doPingPongMainLoop = true;
		Show();
		List<float> frames = new List<float>();
		for (int i = 0; i < 40; i++)
		{
			Rect r = Styled("loop").Single().rect;
			float frame = (10 - r.x) / 100 + (10 - r.y) / 50 * 2 + 1;
			if (frames.Count == 0 || frames.Last() != frame) frames.Add(frame);
			Engine.RunFrame();
		}
		// Ping-pong runs 1, 2, 3, then back through 2 to 1, and forward again.
		Assert.Equal(new float[] { 1, 2, 3, 2, 1, 2, 3 }, frames.Take(7));
		// Frame 9 is clamped to the last frame, 3, which is the first column of the second row: x
		// 10, y 10 minus 50.
		a.goToAndStop(Anim.MAIN_LOOP, 9);
		Engine.RunFrames(5);
		Assert.Equal(new Rect(10, -40, 200, 100), Styled("loop").Single().rect);
		a.goToAndPlay(Anim.MAIN_LOOP, 1);
		Engine.RunFrame();
		Rect first = Styled("loop").Single().rect;
		Engine.RunFrames(3);
		Assert.NotEqual(first, Styled("loop").Single().rect);
		// A 50-wide strip is narrower than the group's 100 and leaves no whole column, so
		// goToAndPlay logs instead of dividing by zero.
		a.addAnimation(Anim.INTRO, new Rect(0, 0, 50, 50), "thin", 2);
		Assert.Contains("Divide by zero prevented", Logged(() => a.goToAndPlay(Anim.INTRO, 1)));
	}

	// MovieComponentGroup
	[Fact]
	public void MovieGroupPlaysIntroThenLoopsThenOutroWithCallbacks()
	{
		// Movies are supplied as parsed assets with a 0.1 duration and found by name; the caption
		// child is hidden while the intro plays.
		TestGame game = CreateGame(string.Format(ScreenFacadeXml, "<s type=\"TestScreen\"><m type=\"TorroNor.MovieComponentGroup\" rect=\"20,20,64,48\">" + Tf("cap", "Cap") + "</m></s>"));
		game.additionalAssetsToParse = new[] { "intro", "loop", "outro" }.Select(n => (UnityEngine.Object)new MovieTexture { name = n, duration = 0.1f }).ToArray();
		RunUntil(() => game.IsInitialised);
		MovieComponentGroup m = (MovieComponentGroup)Sf["s"].getItem("m");
		List<string> calls = new List<string>();
		foreach (EMovieState st in new[] { EMovieState.INTRO, EMovieState.MAIN_LOOP, EMovieState.OUTRO })
		{
			// Each callback records its state name, so the final list shows the order of
			// completions.
			m.addMovie(st, st == EMovieState.INTRO ? "intro" : st == EMovieState.OUTRO ? "outro" : "loop", () => calls.Add(st.ToString()));
		}
		Show();
		Assert.Equal(new Rect(20, 20, 64, 48), Engine.DrawList.Single().rect);
		Assert.Equal("intro", Engine.DrawList.Single().texture);
		RunUntil(() => m.currentState == EMovieState.MAIN_LOOP);
		Assert.Equal(new[] { "INTRO" }, calls);
		// In the main loop the movie is drawn first and the caption at the group offset 20,20.
		Engine.RunFrame();
		Assert.Equal("loop", Engine.DrawList[0].texture);
		Assert.Equal(new Rect(20, 20, 9, 9), Drawn("Cap").rect);
		RunUntil(() => calls.Count == 2);
		// After the first loop callback, three more frames bring no repeat; the next call waits
		// for another cycle.
		Engine.RunFrames(3);
		Assert.Equal(2, calls.Count);
		RunUntil(() => calls.Count == 3);
		// Hiding plays the outro; the group becomes invisible only after it and then draws
		// nothing. Showing again restarts from the intro.
		m.setVisiblity(false);
		Engine.RunFrame();
		Assert.Equal("outro", Engine.DrawList.Single().texture);
		RunUntil(() => !m.isVisible);
		Assert.Equal(new[] { "INTRO", "MAIN_LOOP", "MAIN_LOOP", "OUTRO" }, calls);
		Engine.RunFrame();
		Assert.Empty(Engine.DrawList);
		m.setVisiblity(true);
		Engine.RunFrame();
		Assert.Equal("intro", Engine.DrawList.Single().texture);
		RunUntil(() => m.currentState == EMovieState.MAIN_LOOP);
	}

	[Fact]
	public void MissingIntroMovieEndsAtOnceAfterItsDelayFramesAndWithoutALoopTheGroupRestsOnItsStyle()
	{
		TestScreen s = Boot1("<m type=\"TorroNor.MovieComponentGroup\" rect=\"20,20,64,48\" guiStyleName=\"ms\">" + Tf("cap", "Cap") + "</m>");
		MovieComponentGroup m = (MovieComponentGroup)s.getItem("m");
		int done = 0;
		// The intro movie named none is not found, which logs a warning on show. Its callback then
		// fires after the 3 delay frames, on the fourth, and the state becomes NOT_PLAYING.
		m.addMovie(EMovieState.INTRO, "none", () => done++, 3);
		Assert.Contains("[Warning] MovieTextureInfo: movie [none] not found", Logged(() => Sf.showScreen("s")));
		Engine.RunFrames(3);
		Assert.Equal(0, done);
		Engine.RunFrame();
		Assert.Equal(1, done);
		Assert.Equal(EMovieState.NOT_PLAYING, m.currentState);
		Engine.RunFrame();
		// With no loop movie the group rests on its ms style and shows its children; once hidden,
		// nothing draws.
		Assert.Equal("ms", Engine.DrawList[0].style);
		Assert.NotNull(Drawn("Cap"));
		m.setVisiblity(false);
		Engine.RunFrame();
		Assert.Empty(Engine.DrawList);
	}

	// ComponentGroup.setImage
	[Fact]
	public void ImageGroupDrawsItsTextureFillingTheBoxWithItsChildrenInside()
	{
		// The image fills the group rect 20,30,200,100 and takes the place of the group's own
		// draw; the label at 5,5 inside draws at 25,35. With the image cleared only the label is
		// drawn, in the same place.
		TestScreen s = Boot1("<g type=\"TorroNor.ComponentGroup\" rect=\"20,30,200,100\" guiStyleName=\"gs\">" + Tf("l", "L", "5,5,50,10") + "</g>");
		((ComponentGroup)s.getItem("g")).setImage(Tex("pic", 8, 8));
		Show();
		Assert.Equal(new[] { "Texture", "Label" }, Kinds());
		Assert.Equal("pic", Engine.DrawList[0].texture);
		Assert.Equal(new Rect(20, 30, 200, 100), Engine.DrawList[0].rect);
		Assert.Equal(new Rect(25, 35, 50, 10), Drawn("L").rect);

		((ComponentGroup)s.getItem("g")).setImage(null);
		Engine.RunFrame();
		Assert.Equal(new[] { "Label" }, Kinds());
		Assert.Equal(new Rect(25, 35, 50, 10), Drawn("L").rect);
	}

	// GuiHelper lines
	[Fact]
	public void ColourLineIsOneStretchedTextureRotatedToItsAngleAndTheRotationIsUndone()
	{
		// A segment of 3 by 4 is 5 long at atan2(4,3) = 53.13 degrees and is drawn as a 5 by 3
		// rect rotated about its start. A line to the left is 180 degrees, and width 0 still draws
		// 1 high. A line downward on screen is 90 degrees.
		GuiHelper.DrawLine(new Vector2(10, 20), new Vector2(13, 24), Color.black, 3);
		GuiHelper.DrawLine(new Vector2(10, 20), new Vector2(0, 20), Color.white, 0);
		GuiHelper.DrawLine(new Vector2(0, 0), new Vector2(0, 7), Color.white);
		Texture2D white = (Texture2D)typeof(GuiHelper).GetField("_coloredLineTexture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		// The zero-length lines and the plain label drawn last all carry rotation 0, so no
		// rotation is left in place after a line.
		GuiHelper.DrawLine(new Vector2(5, 5), new Vector2(5, 5), Color.black);
		GuiHelper.DrawLine(new Vector2(5, 5), new Vector2(5, 5), Tex("dash", 4, 2));
		Assert.True(white == null);
		GUI.Label(new Rect(0, 0, 1, 1), "after", "label");
		Drawn[] d = Engine.DrawList.ToArray();
		Assert.Equal(new Rect(10, 19, 5, 3), d[0].rect);
		Assert.Equal(53.13f, d[0].rotation, 2);
		Assert.Equal(new Rect(10, 20, 10, 1), d[1].rect);
		Assert.Equal(180f, d[1].rotation);
		Assert.Equal(90f, d[2].rotation, 3);
		Assert.Equal(0f, d[3].rotation);
		Assert.Equal(0f, d[4].rotation);
	}

	[Fact]
	public void TexturedLineTilesTheTextureAtItsSizeAlongTheLine()
	{
		// A 10-long line drawn leftward with width 4 is tiled with a 4 by 2 texture. Three tiles
		// cover the length (20, 24, 28 before rotation) and two rows of 2 cover the width,
		// starting 2 above the line, all rotated 180 degrees about the start.
		GuiHelper.DrawLine(new Vector2(20, 10), new Vector2(10, 10), Tex("dash", 4, 2), 4);
		Assert.All(Engine.DrawList, d => Assert.Equal(180f, d.rotation));
		Assert.Equal(new[] { new Rect(20, 8, 4, 2), new Rect(24, 8, 4, 2), new Rect(28, 8, 4, 2), new Rect(20, 10, 4, 2), new Rect(24, 10, 4, 2), new Rect(28, 10, 4, 2) },
			Engine.DrawList.Select(d => d.rect));
	}

	// Rect interpolation
	[Fact]
	public void RectLerpsInterpolateEveryFieldAndClampTheRatio()
	{
		Rect a = new Rect(0, 10, 100, 20), b = new Rect(100, 30, 200, 60), r = new Rect(9, 9, 9, 9);
		// Each field moves a quarter of the way: x 0 to 25, y 10 to 15, width 100 to 125, height
		// 20 to 30. A ratio of 2 gives b through LerpRect and -1 gives a through lerpRect, so the
		// ratio is clamped.
		Utils.LerpRect(a, b, 0.25f, ref r);
		Assert.Equal(new Rect(25, 15, 125, 30), r);
		Utils.LerpRect(a, b, 2f, ref r);
		Assert.Equal(b, r);
		Assert.Equal(new Rect(50, 20, 150, 40), DisplayObject.lerpRect(a, b, 0.5f));
		Assert.Equal(a, DisplayObject.lerpRect(a, b, -1f));
	}
}
