using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void BootCompleteEventShowsTheDeclaredScreenAndItsLabelIsDrawn()
	{
		TestGame game = Boot(
			string.Format(ScreenFacadeXml, "<menu type=\"TestScreen\"><title type=\"TorroNor.TextFieldSuperclass\" rect=\"10,20,200,30\" labelText=\"Hello\"/></menu>"),
			"<events><Boot><bootComplete target=\"facades.screenFacade\" event=\"showScreen\" screen=\"menu\"/></Boot></events>");

		Assert.True(Facades<ScreenFacade>.Instance.isShowing("menu"));
		Engine.RunFrame();
		Drawn label = Drawn("Hello");
		Assert.Equal("Label", label.kind);
		Assert.Equal(new Rect(10, 20, 200, 30), label.rect);
	}
}
