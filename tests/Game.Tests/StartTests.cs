using UnityEngine;
using Xunit;

// The start, through the player's own scene table and touch device.
public class StartTests {

	[Fact]
	public void FirstStartShowsTitleAndPlayGoesToIntro(){
		NumbersGameMain nG = Play.Start();

		Engine.Run(3f);
		Assert.Equal("TitleScreen", nG.state);
		Assert.Contains(Device.Screen(), line => line.Contains("text \"PLAY\"  ButtonWide(Clone)/ButtonText"));

		Play.Do("tap ButtonWide(Clone)");
		Engine.Run(2f);
		Assert.Equal("Intro", nG.state);
		Play.Until(() => Play.Shows("There are no CANDIES"), 20f);
		Assert.Empty(Engine.exceptions);
	}
}
