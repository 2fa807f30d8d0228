using System.IO;
using UnityEngine;
using Xunit;

// The start, through the player's own scene table and touch device.
public class StartTests {

	[Fact]
	public void FirstStartShowsTitleAndPlayGoesToIntro(){
		Engine.Reset();
		PlayerPrefs.UseFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		Scene.Build();
		NumbersGameMain nG = Object.FindObjectOfType<NumbersGameMain>();

		Engine.Run(3f);
		Assert.Equal("TitleScreen", nG.state);
		Assert.Contains(Device.Screen(), line => line.Contains("text \"PLAY\"  ButtonWide(Clone)/ButtonText"));

		Assert.True(Device.Do("tap ButtonWide(Clone)", TextWriter.Null, TextWriter.Null));
		Engine.Run(2f);
		Assert.Equal("Intro", nG.state);
		Assert.Empty(Engine.exceptions);
	}
}
