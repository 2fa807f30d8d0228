using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MessengerTests {

	// Taps reach the box's buttons only through NumbersGameMain.Update's ray, and the back key
	// through its HandleBackButton: the game is started and left on its title screen.
	static void Load() {
		Play.Start();
		Engine.Run(1f);
	}

	static void Tap(Messenger m, string button) {
		Device.Tap(Device.ScreenPoint(m.messageBox.transform.FindChild(button).gameObject));
	}

	static string Text(Messenger m, string child) {
		return m.messageBox.transform.FindChild(child).GetComponent<TextMesh>().text;
	}

	[Theory]
	[InlineData("ButtonOne", 1)]
	[InlineData("ButtonTwo", 2)]
	public void EachButtonAnswersAndClosesTheBox(string button, int response) {
		Load();
		Messenger m = new Messenger();
		Assert.Null(Messenger.GetTop());

		m.Choice("Are you sure?", "If you exit you will\nlose a diploma", "Exit");
		Assert.Same(m, Messenger.GetTop());
		Engine.Run(0.5f);
		Assert.Equal("Cancel", Text(m, "ButtonTwo/ButtonText"));
		Assert.Equal(0, m.response);

		Tap(m, button);
		Assert.Equal(response, m.response);
		Assert.Null(Messenger.GetTop());
		Engine.Run(0.5f);
		Assert.True(m.messageBox == null);
	}

	[Fact]
	public void BackKeyCancelsOnlyTheTopBox() {
		Load();
		Messenger under = new Messenger();
		under.Alert("OOPS - ERROR", "Store is unreachable");
		Messenger top = new Messenger();
		top.Choice("No more diplomas!", "Replenish all diplomas", "Buy diplomas");
		Engine.Run(0.5f);

		Engine.Back();
		Engine.Frame();
		Assert.Equal(2, top.response);
		Assert.Equal(0, under.response);
		Assert.Same(under, Messenger.GetTop());
	}

	[Fact]
	public void TwoAlertsOnOneMessengerAreAnsweredOnceAndReuseWaitsAgain() {
		Load();
		// WallManager.AnnounceNewStatus: title and rank promotions, one wait
		Messenger m = new Messenger();
		m.Alert("PROMOTION", "new title");
		m.Alert("PROMOTION", "new rank");
		Engine.Run(0.5f);
		Assert.Equal("OK", Text(m, "ButtonOne/ButtonText"));

		Tap(m, "ButtonOne");
		Assert.Equal(0, m.response);
		Engine.Run(0.6f);
		Assert.Equal("new rank", Text(m, "Message"));
		Tap(m, "ButtonOne");
		Assert.Equal(1, m.response);

		// PowerOpManager.OfferExtraSlot: a Choice answered, then an Alert on the same Messenger
		m.Alert("EXTRA SLOT!", "Slot added");
		Assert.Equal(0, m.response);
		Assert.Same(m, Messenger.GetTop());
	}
}
