using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The title screen (quote, PLAY, the like button, the back key's quit dialog) and its demo board,
// the intro and the basic tutorial of a first start, the tutorials that start with their level (and
// the helper tutorials after a helper unlocks), the tutorials replayed from the options page and the
// wall sections' sneak peaks.
public class TutorialTests {

	static NumbersGameMain nG { get { return UnityEngine.Object.FindObjectOfType<NumbersGameMain>(); } }
	static Tutorial tU { get { return UnityEngine.Object.FindObjectOfType<Tutorial>(); } }
	static LevelManager lM { get { return UnityEngine.Object.FindObjectOfType<LevelManager>(); } }
	static LevelPlayer lP { get { return UnityEngine.Object.FindObjectOfType<LevelPlayer>(); } }
	static LevelDisplayer lD { get { return UnityEngine.Object.FindObjectOfType<LevelDisplayer>(); } }

	// A tutorial step goes on half a second of the real clock after the player's answer
	// (Tutorial.SetTutorialDelay uses DateTime.Now), so here the frames keep pace with the real
	// clock as the program's do, until the next step shows.
	static void RealUntil(Func<bool> done, float seconds){
		Device.RealTime = true;
		try {
			for (float t = 0f; !done(); t += 0.1f) {
				Assert.True(t < seconds, "timed out");
				Play.Do("wait 0.1");
			}
		} finally {
			Device.RealTime = false;
		}
	}

	// The tutorial's next button, then the step after it.
	static void Next(string nextText){
		Play.Do("tap TutorialButton(Clone)");
		RealUntil(() => Play.Shows(nextText), 3f);
	}

	static string[] BoardTexts(){
		return Device.Screen().Where(l => l.Contains("ValueTextMesh")).Select(l => l.Substring(0, 12) + l.Substring(l.IndexOf('"'), 4)).OrderBy(s => s).ToArray();
	}

	// The next section's sign is just above the screen: a short drag down the wall (and its fling)
	// brings it down to the middle of the screen.
	static void ScrollUpALittle(){
		Device.Drag(new Vector2(320, 600), new Vector2(320, 540));
		Engine.Run(2f);
	}

	static void OpenTutorialsPanel(){
		Play.OpenOptions();
		Play.Do("tap OptionsBoxAndroid/OptionsTutorials");
		Engine.Run(1f);
	}

	// ---- the title screen and its demo board ----

	[Fact]
	public void TitleDemoBoardPlaysMovesUntilPlay(){
		Play.Start();
		Engine.Run(3f);
		Assert.True(Play.Shows("'Because numbers are beautiful'"));		// the first start's quote
		Assert.Equal(20, Device.Screen().Count(l => l.Contains("tap  SquareEmpty")));
		string[] before = BoardTexts();
		Engine.Run(10f);
		Assert.NotEqual(before, BoardTexts());								// the demo has swiped

		Play.Do("tap ButtonWide(Clone)");
		Engine.Run(3f);
		Assert.DoesNotContain(Device.Screen(), l => l.Contains("SquareEmpty") || l.Contains("ValueTextMesh"));
		Assert.Equal(LevelPlayer.Off, lP.gameState);
		Assert.Empty(Engine.exceptions);
	}

	// The like button slides in on the title only past level 5 and until the player has liked the game.
	[Theory]
	[InlineData(5, false)]
	[InlineData(6, true)]
	public void LikeButtonShowsPastLevel5UntilLiked(int levelReached, bool shown){
		Play.Start(() => Play.Reached(levelReached));
		Engine.Run(3f);
		Assert.Equal(shown, Device.Screen().Any(l => l.Contains("tap  LikeButton(Clone)")));
		if (!shown) return;

		Play.Do("tap LikeButton(Clone)");
		Engine.Run(1f);
		Assert.True(PlayerPrefsX.GetBool("clickedLike", false));
		Assert.DoesNotContain(Device.Screen(), l => l.Contains("LikeButton"));
		Play.Do("tap ButtonWide(Clone)");
		Play.Until(() => nG.state == "MapScreen", 20f);
	}

	// The back key on the title opens the quit dialog: quit ends the program, stay closes the
	// dialog; neither starts the game, which PLAY still does.
	[Theory]
	[InlineData("ButtonQuit", true)]
	[InlineData("ButtonStay", false)]
	public void TitleQuitDialogDoesNotStartTheGame(string button, bool quits){
		Play.Start();
		Engine.Run(3f);
		Play.Do("back");
		Engine.Run(1f);
		Assert.Equal(!quits, Device.Do("tap QuitDialog(Clone)/" + button, System.IO.TextWriter.Null, System.IO.TextWriter.Null));
		Assert.Equal(quits, Engine.quitRequested);
		Engine.Run(2f);
		Assert.Equal("TitleScreen", nG.state);
		Assert.True(Play.Shows("PLAY"));
		if (quits) return;

		Assert.False(nG.quitBoxVisible);
		Play.Do("tap ButtonWide(Clone)");
		Play.Until(() => nG.state == "Intro", 5f);
	}

	// PLAY goes on to where the saved progress leads once the intro is seen (before, to the intro:
	// StartTests): the basic tutorial, or (after the notes of an update) the wall.
	[Theory]
	[InlineData(false, "", "This game is all about")]
	[InlineData(true, "", "BASICS")]
	[InlineData(true, "1.2.8", "THANKS FOR UPDATING")]
	public void PlayGoesWhereTheProgressLeads(bool tutorialDone, string oldVersion, string text){
		Play.Start(() => {
			Play.Reached(1);
			bool[] done = new bool[50];
			done[1] = tutorialDone;
			PlayerPrefsX.SetBoolArray("tutorialDone", done);
			if (oldVersion != "") PlayerPrefs.SetString("localVersion", oldVersion);
		});
		Play.TapPlay();
		Play.Until(() => Play.Shows(text), 20f);
		if (oldVersion == "") return;

		Assert.True(Play.Shows("Invite Friends"));
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => nG.state == "MapScreen", 20f);
		Assert.Equal(Application.version, PlayerPrefs.GetString("localVersion", ""));
	}

	// ---- the intro and the basic tutorial of a first start ----

	[Fact]
	public void IntroThenBasicTutorialTeachesSwipes(){
		Play.Start();
		Play.TapPlay();
		Play.Until(() => Play.Shows("Tap if you can handle that"), 15f);
		Engine.Run(1f);											// it fades in before it takes the tap
		Play.Do("tap 320 500");
		Play.Until(() => Play.Shows("Tap if you feel smart"), 15f);
		Engine.Run(1f);
		Play.Do("tap 320 500");
		Play.Until(() => Play.Shows("This game is all about"), 15f);
		Assert.True(PlayerPrefsX.GetBool("seenIntro", false));
		Assert.Equal("BasicTutorial", nG.state);

		Next("Let's make some 4's");
		Next("Swipe to add");
		string[] board = BoardTexts();
		Play.Swipe(0, 1, 0, 2);										// not where the finger points: nothing happens
		Engine.Run(1f);
		Assert.True(Play.Shows("Swipe to add"));
		Assert.Equal(board, BoardTexts());

		Play.Swipe(1, 0, 2, 0);										// 1 + 3 makes the first 4
		RealUntil(() => Play.Shows("You can also swipe left"), 3f);
		Assert.Equal(4, lM.levelValue[2, 0]);
		Assert.True(lM.levelDone[2, 0]);
		Assert.Empty(Engine.exceptions);
	}

	// ---- the tutorials that start with their level ----

	[Fact]
	public void Level2TeachesScoringThenPlaysTheLevel(){
		Play.PlayLevel(Play.ToWall(2), 2);
		Play.Until(() => Play.Shows("A quick word about"), 10f);
		Next("Score points by");
		Next("Score BONUS points");
		Next("and by\\nmaking COLUMNS");
		Play.Do("tap TutorialButton(Clone)");
		RealUntil(() => Play.Shows("GO SCORE BIG!"), 3f);

		Play.Until(() => nG.state == "PlayingLevel", 15f);
		Engine.Run(2f);
		Assert.Equal(2, nG.currentLevel);
		Assert.False(tU.tutorialIsRunning);
		Assert.True(PlayerPrefsX.GetBoolArray("tutorialDone", false, 50)[2]);
		Assert.True(Play.Shows("SWIPES"));
		Assert.Empty(Engine.exceptions);
	}

	// The matching tutorial opens with "doing great" when level 16 starts it, and without it from the map (a sneak peak).
	[Fact]
	public void MatchingTutorialFromLevel16SaysDoingGreatFirst(){
		Play.PlayLevel(Play.ToWall(16), 16);
		Play.Until(() => Play.Shows("You're doing great."), 10f);
		Assert.True(tU.tutorialIsRunning);
		Assert.Empty(Engine.exceptions);
	}

	// Winning level 6 unlocks SWAP, whose tutorial follows at once.
	[Fact]
	public void WinningLevel6UnlocksSwapAndItsTutorialFollows(){
		Play.PlayLevel(Play.ToWall(6), 6);
		PowerOpManager pOM = UnityEngine.Object.FindObjectOfType<PowerOpManager>();
		Play.Until(() => lP.gameState == LevelPlayer.Running, 10f);
		Play.PlayOut(true);
		Play.PastReportCard(nG);
		Play.Until(() => Play.Shows("NEW HELPER") && Play.Shows("'SWAP'"), 10f);
		Assert.True(pOM.powerOpLocked[PowerOpManager.Swap]);			// saved only once the player has seen it
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => Play.Shows("Here's how to SWAP"), 10f);
		Assert.False(PlayerPrefsX.GetBoolArray("powerOpLocked", true, 7)[PowerOpManager.Swap]);
		Assert.True(PlayerPrefsX.GetBoolArray("powerOpLocked", true, 7)[PowerOpManager.Plus1]);

		Next("Tap the SWAP button");
		Device.Tap(Device.ScreenPoint(lD.powerOpDisplayObjects[0]));
		RealUntil(() => Play.Shows("Swipe to SWAP"), 3f);
		int a = lM.levelValue[1, 0], b = lM.levelValue[2, 0];
		Play.Swipe(1, 0, 2, 0);
		RealUntil(() => Play.Shows("You have another SWAP"), 3f);
		Assert.Equal(new[] { b, a }, new[] { lM.levelValue[1, 0], lM.levelValue[2, 0] });
		Assert.Empty(Engine.exceptions);
	}

	// ---- the tutorials replayed from the options page ----

	[Fact]
	public void OptionsReplayScoringTutorialAndBackToTheWall(){
		Play.ToWall(3, () => {
			bool[] done = new bool[50];
			done[0] = done[1] = done[2] = true;
			PlayerPrefsX.SetBoolArray("tutorialDone", done);
		});
		Vector3 wallCamera = Camera.main.transform.position;
		OpenTutorialsPanel();
		Play.Do("tap TutorialBox/OptionsTutorial2");
		Play.Until(() => Play.Shows("A quick word about"), 10f);
		Assert.Equal(2, nG.currentLevel);
		Next("Score points by");
		Next("Score BONUS points");
		Next("and by\\nmaking COLUMNS");
		Play.Do("tap TutorialButton(Clone)");
		RealUntil(() => Play.Shows("GO SCORE BIG!"), 3f);

		Play.Until(() => !tU.tutorialIsRunning, 10f);
		Engine.Run(2f);
		Assert.Equal("MapScreen", nG.state);
		Assert.Equal(3, nG.currentLevel);
		Assert.Equal(1, nG.inputHandledBy);
		Assert.Equal(wallCamera, Camera.main.transform.position);
		Assert.True(Device.Screen().Any(l => l.Contains("tap  WallLevel1(Clone)#3")));
		Assert.Empty(Engine.exceptions);
	}

	// A tutorial not done yet (custom free play not bought) only closes the panel.
	[Fact]
	public void OptionsTutorialNotDoneYetOnlyClosesThePanel(){
		Play.ToWall(3);
		OpenTutorialsPanel();
		Play.Do("tap TutorialBox/OptionsTutorial3");
		Engine.Run(2f);
		Assert.False(tU.tutorialIsRunning);
		Assert.False(UnityEngine.Object.FindObjectOfType<OptionsPage>().isVisible());
		Assert.Equal(3, nG.currentLevel);
		Assert.Equal(1, nG.inputHandledBy);
		Assert.False(tU.tutorialDone[3]);
	}

	// ---- the wall sections' sneak peaks ----

	[Fact]
	public void SneakPeakTriesTheNextSectionsTutorial(){
		Play.ToWall(1);
		ScrollUpALittle();
		Assert.True(Device.Screen().Any(l => l.Contains("tap  WallSection(Clone)/SneakPeak")));
		Play.Do("tap WallSection(Clone)/SneakPeak");
		Play.Until(() => Play.Shows("SNEAK PEAK") && Play.Shows("Let's try"), 5f);
		Assert.True(Play.Shows("Match numbers with"));
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => Play.Shows("This level has rows"), 10f);		// from the map: no "doing great"
		Assert.True(tU.sneakPeakRunning);
		Assert.Equal(16, nG.currentLevel);
		Assert.Equal(0, nG.inputHandledBy);
		Assert.Empty(Engine.exceptions);
	}

	// A section without a tutorial only describes itself.
	[Fact]
	public void SneakPeakWithoutTutorialOnlyDescribes(){
		Play.ToWall(66);
		ScrollUpALittle();
		Assert.True(Device.Screen().Any(l => l.Contains("tap  WallSection(Clone)/SneakPeak")));
		Play.Do("tap WallSection(Clone)/SneakPeak");
		Play.Until(() => Play.Shows("MASTERING"), 5f);
		Assert.False(Play.Shows("Let's try"));
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Engine.Run(2f);
		Assert.False(tU.tutorialIsRunning);
		Assert.Equal(66, nG.currentLevel);
		Assert.True(UnityEngine.Object.FindObjectOfType<WallManager>().canBeScrolled);
	}
}
