using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Custom freeplay (CustomFreeplay, CustomPerformance): the page behind the custom play sign on the
// wall, bought through the billing service, its tick boxes, a level made from them and played as
// currentLevel 100000, replays, and the stats page's lifetime and recent tallies.
public class CustomFreeplayTests {

	const string Page = "CustomFreePlay(Clone)/";

	static CustomFreeplay CF { get { return UnityEngine.Object.FindObjectOfType<CustomFreeplay>(); } }
	static CustomPerformance CP { get { return UnityEngine.Object.FindObjectOfType<CustomPerformance>(); } }
	static LevelManager LM { get { return UnityEngine.Object.FindObjectOfType<LevelManager>(); } }

	static void OpenPage(NumbersGameMain nG){
		Play.Do("tap StatusBar/CustomPlay");
		Play.Until(() => nG.state == "ShowCustomFreeplay", 5f);
		Engine.Run(0.5f);
	}

	// The page's Buy button with the billing service paying (a test's own call).
	static NumbersGameMain BoughtPage(){
		NumbersGameMain nG = Play.ToWall(7);
		OpenPage(nG);
		UnityPurchasing.testPays = true;
		Play.Do("tap " + Page + "ButtonNew");
		Play.Answer("PURCHASE MADE");
		Play.Until(() => Play.Shows("\"New\""), 5f);
		Engine.Run(0.5f);
		return nG;
	}

	// Only capture challenges ticked, and a board (seed) the test player can play out.
	static void NewCaptureLevel(NumbersGameMain nG){
		Play.Do("tap " + Page + "TickBoxCapture");
		Play.Do("tap " + Page + "TickBoxValue1");
		UnityEngine.Random.InitState(4);
		Play.Do("tap " + Page + "ButtonNew");
		Play.Until(() => nG.state == "PlayingCustom", 20f);
	}

	[Fact]
	public void BoughtCustomFreeplayMakesAndPlaysALevelThatTheStatsCount(){
		NumbersGameMain nG = BoughtPage();
		Assert.True(CF.isBought);
		Assert.True(Play.Shows("\"Replay\""));

		NewCaptureLevel(nG);
		Assert.Equal(100000, nG.currentLevel);
		Assert.Equal(1, LM.challengeType);
		Play.PlayOut(true);
		// back on the wall the page comes up again
		Play.Until(() => nG.state == "ShowCustomFreeplay" && Play.Shows("\"New\""), 40f);

		Play.Do("tap " + Page + "ButtonStats");
		Play.Until(() => Play.Shows("CUSTOM PERFORMANCE"), 5f);
		Assert.True(Play.Shows("EASY\\n<size=30>1 games played"));
		Assert.True(Play.Shows("MEDIUM\\n\\n"));
		Assert.True(CP.lastGameWon(0));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void UnboughtTheBuyIsAnsweredUnpaidAndThePageOnlyOffersIt(){
		NumbersGameMain nG = Play.ToWall(7);
		OpenPage(nG);
		Assert.True(Play.Shows("\"Buy\""));

		Play.Do("tap " + Page + "ButtonNew");
		Play.Answer("PURCHASE FAILED");
		Assert.False(CF.isBought);
		Assert.Equal(0, PlayerPrefs.GetInt("customIsBought"));

		// Info shows what it offers, and no level is made or played
		Play.Do("tap " + Page + "ButtonRePlay");
		Play.Answer("Custom Freeplay");
		Assert.Equal("ShowCustomFreeplay", nG.state);

		// the stats are an example
		Play.Do("tap " + Page + "ButtonStats");
		Play.Until(() => Play.Shows("EXAMPLE"), 5f);
		Assert.True(Play.Shows("EASY\\n<size=30>17 games played"));
	}

	[Theory]
	[InlineData(false, "PlayingCustom", 3)]		// "I'm sure": the capture level is played
	[InlineData(true, "ShowCustomFreeplay", -1)]	// no: no level, the page stays
	public void OneSidedOperatorsAreWarnedAndANoMakesNoLevel(bool no, string state, int typeChosen){
		NumbersGameMain nG = BoughtPage();
		Play.Do("tap " + Page + "TickBoxCapture");
		Play.Do("tap " + Page + "TickBoxValue1");
		Play.Do("tap " + Page + "TickBoxOp1");		// subtract off: only add is left
		Play.Do("tap " + Page + "ButtonNew");
		Play.Answer("just\\n\\nADD", no ? 2 : 1);
		Play.Until(() => nG.state == state, 20f);
		Assert.Equal(typeChosen, CF.challengeTypeChosen);
	}

	[Theory]
	[InlineData("WWL", 2, 1, 2, 1, 0, false)]
	[InlineData("WWWWWWWWWWL", 10, 1, 9, 1, 0, false)]		// the 11th game pushes the first out of the recent ten
	[InlineData("PLLLLLLLLLL", 1, 10, 0, 10, 0, false)]		// a win with helpers leaves the recent tally with it
	[InlineData("LLLLLLLLLLP", 1, 10, 1, 9, 1, true)]
	[InlineData("PWWWWWWWWWW", 11, 0, 10, 0, 0, true)]		// so does one pushed out by a win without
	public void TheStatsKeepLifetimeAndTheRecentTenGames(string games, int wins, int losses, int recentWins, int recentLosses, int recentHelped, bool lastWon){
		BoughtPage();
		foreach (char g in games) {
			if (g == 'L') CP.RegisterLoss(1);
			else CP.RegisterWin(1, g == 'P');
		}
		Assert.Equal(new[] { wins, losses, recentWins, recentLosses, recentHelped },
			new[] { PlayerPrefs.GetInt("numMediumWins"), PlayerPrefs.GetInt("numMediumLosses"), PlayerPrefs.GetInt("numRecentMediumWins"),
				PlayerPrefs.GetInt("numRecentMediumLosses"), PlayerPrefs.GetInt("numRecentMediumWinsWithPowerOps") });
		Assert.Equal(lastWon, CP.lastGameWon(1));
		Assert.False(CP.lastGameWon(0));
	}

	[Fact]
	public void ALostLevelAndTheStatsSurviveARestartAndReplayPlaysTheSameBoard(){
		NumbersGameMain nG = BoughtPage();
		NewCaptureLevel(nG);
		string map = PlayerPrefs.GetString("customMap");
		Play.PlayOut(false);
		Play.Until(() => nG.state == "QuitRetry", 20f);
		Engine.Run(0.5f);

		Play.Do("tap LoseBox(Clone)/ButtonQuit");
		Play.Until(() => nG.state == "ShowCustomFreeplay", 40f);

		nG = Play.Restart();
		Assert.True(CF.isBought);
		// bought, every tutorial can be seen again from the options page
		Assert.Equal("Match", Device.Find("TutorialBox/OptionsTutorial3/ButtonText").GetComponent<TextMesh>().text);
		OpenPage(nG);
		Play.Do("tap " + Page + "ButtonStats");
		Play.Until(() => Play.Shows("CUSTOM PERFORMANCE"), 5f);
		Assert.True(Play.Shows("EASY\\n<size=30>1 games played"));
		Play.Do("tap CustomPerformance(Clone)/ButtonClose");
		Engine.Run(1f);

		Play.Do("tap " + Page + "ButtonRePlay");
		Play.Until(() => nG.state == "PlayingCustom", 20f);
		int[] cells = new int[LM.levelWidth * LM.levelHeight];
		for (int x = 0, i = 0; x < LM.levelWidth; x++) for (int y = 0; y < LM.levelHeight; y++) cells[i++] = LM.levelMap[x, y];
		Assert.Equal(map, string.Join(",", cells));
		Assert.Equal(1, LM.challengeType);
	}

	[Fact]
	public void AHalfSavedLevelIsDroppedAtStart(){
		Play.ToWall(7, () => {
			PlayerPrefs.SetInt("customTypeChosen", 3);
			PlayerPrefs.SetInt("customDifficultyChosen", 0);
			PlayerPrefs.SetInt("customLevelWidth", 4);
			PlayerPrefs.SetInt("customLevelHeight", 4);
		});
		Assert.Equal(-1, CF.challengeTypeChosen);
	}
}
