using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// The options page (its button on the status bar, the sound and music toggles, the about and
// tutorials panels, closing), the status page, and the status bar (InfoBar) with its coin tip.
public class OptionsTests {

	// The music channel is the last AudioSource but one (SoundManager.cs:88-89).
	static AudioSource Music(){
		AudioSource[] s = Object.FindObjectOfType<SoundManager>().GetComponents<AudioSource>();
		return s[s.Length - 2];
	}

	static string Text(string path){
		return Device.Find(path).GetComponent<TextMesh>().text;
	}

	// Grades of A+ on levels 1..aPlus and genius levels 1..geniusAPlus.
	static void APlus(int aPlus, int geniusAPlus){
		string[] r = Enumerable.Repeat("", 151).ToArray();
		for (int i = 1; i <= aPlus; i++) r[i] = "A+";
		PlayerPrefsX.SetStringArray("ratingPerLevel", r);
		string[] e = Enumerable.Repeat("", 31).ToArray();
		for (int i = 1; i <= geniusAPlus; i++) e[i] = "A+";
		PlayerPrefsX.SetStringArray("ratingPerExam", e);
	}

	[Fact]
	public void SoundAndMusicTogglesFlipAndLastAcrossARestart(){
		Play.ToWall(4);
		Play.OpenOptions();
		Assert.True(Play.Shows("Sounds are on") && Play.Shows("Music is on"));
		Play.Do("tap OptionsBoxAndroid/OptionsSounds");
		Play.Do("tap OptionsBoxAndroid/OptionsMusic");
		Assert.True(Play.Shows("Sounds are off") && Play.Shows("Music is off"));
		Assert.False(Object.FindObjectOfType<SoundManager>().SFXOn());
		Assert.False(Music().isPlaying);

		Play.Restart();
		Assert.False(Music().isPlaying);
		Play.OpenOptions();
		Assert.True(Play.Shows("Sounds are off") && Play.Shows("Music is off"));
		Play.Do("tap OptionsBoxAndroid/OptionsMusic");
		Assert.True(Play.Shows("Music is on"));
		Assert.True(Music().isPlaying);
	}

	[Fact]
	public void AboutBoxShowsTheVersionAndOkGoesBackToOptions(){
		Play.ToWall(4);
		Play.OpenOptions();
		Play.Do("tap OptionsBoxAndroid/OptionsAbout");
		Engine.Run(0.5f);
		Assert.True(Play.Shows("Vs " + Application.version));
		Assert.False(Play.Shows("Sounds are on"));

		Play.Do("tap AboutBox/AboutBoxOK");
		Engine.Run(0.5f);
		Assert.True(Play.Shows("Sounds are on"));
		Assert.False(Play.Shows("Vs " + Application.version));
	}

	// The back key goes from the about or tutorials panel to the options panel, then closes it.
	[Theory]
	[InlineData("OptionsBoxAndroid/OptionsAbout", "Vs 1.0")]
	[InlineData("OptionsBoxAndroid/OptionsTutorials", "Basics")]
	public void BackKeyGoesBackToOptionsThenClosesThem(string button, string panelText){
		NumbersGameMain nG = Play.ToWall(4);
		Play.OpenOptions();
		Play.Do("tap " + button);
		Engine.Run(0.5f);
		Assert.True(Play.Shows(panelText));

		Play.Do("back");
		Engine.Run(0.5f);
		Assert.False(Play.Shows(panelText));
		Assert.True(Play.Shows("Sounds are on"));

		Play.Do("back");
		Engine.Run(0.5f);
		Assert.False(Play.Shows("Sounds are on"));
		Assert.Equal("MapScreen", nG.state);
		Assert.True(Object.FindObjectOfType<WallManager>().canBeScrolled);
	}

	[Fact]
	public void CloseButtonClosesOptions(){
		Play.ToWall(4);
		Play.OpenOptions();
		Play.Do("tap OptionsBoxAndroid/OptionsClose");
		Engine.Run(0.5f);
		Assert.False(Play.Shows("Sounds are on"));
		Assert.True(Object.FindObjectOfType<WallManager>().canBeScrolled);
	}

	// The tutorials panel names the tutorials done (or all, with free play bought) and gives the
	// level of the others.
	[Fact]
	public void TutorialsPanelNamesDoneTutorialsAndGivesTheLevelOfOthers(){
		Play.ToWall(4);
		Play.OpenOptions();
		Play.Do("tap OptionsBoxAndroid/OptionsTutorials");
		Engine.Run(0.5f);
		Assert.Equal("Basics", Text("TutorialBox/OptionsTutorial1/ButtonText"));
		Assert.Equal("Level 2", Text("TutorialBox/OptionsTutorial2/ButtonText"));
		Assert.Equal("Level 16", Text("TutorialBox/OptionsTutorial3/ButtonText"));
	}

	[Fact]
	public void StatusTabShowsTitleRankAndAPlusCounts(){
		Play.ToWall(4, () => APlus(3, 1));
		Assert.Equal("Able Pupil", Text("StatusBar/Status"));

		Play.Do("tap Tab(Clone)#3");
		Engine.Run(1f);
		Assert.True(Play.Shows("TITLE") && Play.Shows("RANK"));
		Assert.Equal("3/150", Text("New Game Object/AbilityTarget1"));
		Assert.Equal("1/30", Text("New Game Object/RankTarget1"));
		Assert.Equal("1 more for next Title", Text("New Game Object/AbilityTarget2"));
		Assert.Equal("1 more for next Rank", Text("New Game Object/RankTarget2"));
		// the highlight sits on the row of the title held
		GameObject able = Object.FindObjectsOfType<TextMesh>().First(t => t.text == "Able").gameObject;
		Assert.InRange(GameObject.Find("CurrentAbility").transform.position.y, able.transform.position.y - 0.1f, able.transform.position.y + 0.1f);
	}

	// The title held is the last whose A+ count is reached; the top one has no next target.
	[Theory]
	[InlineData(0, "Curious", "1 more for next Title")]
	[InlineData(7, "Handy", "1 more for next Title")]
	[InlineData(150, "Legendary", null)]
	public void TitleAndNextTargetComeFromTheAPlusCount(int aPlus, string title, string next){
		Play.ToWall(4, () => APlus(aPlus, 0));
		Assert.Equal(title + " Beginner", Text("StatusBar/Status"));
		Play.Do("tap Tab(Clone)#3");
		Engine.Run(1f);
		if (next != null) Assert.Equal(next, Text("New Game Object/AbilityTarget2"));
		else Assert.False(Play.Shows("more for next Title"));
	}

	// The status bar shows the coins as they come, and its coin tip once only.
	[Fact]
	public void StatusBarShowsCoinsAndGivesTheCoinTipOnce(){
		Play.ToWall(4);
		Assert.Equal("0", Text("StatusBar/NumCoins"));
		Assert.Equal("Curious Beginner", Text("StatusBar/Status"));

		// coins for connecting on the friends tab
		FB.SetAccount("1001", "Ann Lee", null);
		Play.Do("tap Tab(Clone)#4");
		Engine.Run(1f);
		Play.Do("tap New Game Object/Connect(Clone)");
		Play.Until(() => Play.Shows("Tap to collect"), 5f);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => Text("StatusBar/NumCoins") == "3,500", 5f);
		Engine.Run(1f);

		Play.Do("tap Tab(Clone)#4");
		Play.Until(() => Play.Shows("COINS!!"), 3f);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Engine.Run(1f);
		Assert.False(Play.Shows("COINS!!"));

		Play.Restart();
		Assert.Equal("3,500", Text("StatusBar/NumCoins"));
		Engine.Run(2f);
		Assert.False(Play.Shows("COINS!!"));
	}
}
