using System;
using UnityEngine;
using Xunit;

// Prize challenges (ChallengeManager) and the rewards (RewardClaimer, ClaimReward), played from
// the wall's challenge tab as a player would.
public class ChallengeTests {

	const string Page = "New Game Object/Challenge(Clone)/";

	static ChallengeManager CM { get { return UnityEngine.Object.FindObjectOfType<ChallengeManager>(); } }
	static PlayerStats PS { get { return UnityEngine.Object.FindObjectOfType<PlayerStats>(); } }
	static TabManager TM { get { return UnityEngine.Object.FindObjectOfType<TabManager>(); } }

	// Closes a message box that is on the screen with its first button, and collects a reward the
	// device offers; true, so that it can run inside Play.Until.
	static bool Answer(){
		if (Device.Screen().Exists(l => l.EndsWith("tap  MessageBox(Clone)/ButtonOne"))) Play.Do("tap MessageBox(Clone)/ButtonOne");
		if (Device.Screen().Exists(l => l.EndsWith("tap  RewardDevice(Clone)"))) Play.Do("tap RewardDevice(Clone)");
		return true;
	}

	// Plays a level from the wall and wins it, then goes on through what the wall announces until
	// done holds.
	static void Win(NumbersGameMain nG, int level, Func<bool> done){
		Play.PlayLevel(nG, level);
		Play.Until(() => Answer() && nG.state == "PlayingLevel", 20f);		// a player with helpers is shown them first
		Play.PlayOut(true);
		Play.PastReportCard(nG);
		Play.Until(() => done() || !Answer(), 40f);
	}

	// Wins level 7, which takes the player past the easy challenges' unlock level, and goes on to
	// the unlock announcement.
	static NumbersGameMain ToUnlock(Action more = null){
		NumbersGameMain nG = Play.ToWall(7, () => { UnityEngine.Random.InitState(7); if (more != null) more(); });
		Win(nG, 7, () => Play.Shows("PRIZE CHALLENGES"));
		return nG;
	}

	// The announcement's "Try now": the challenge tab opens on the new easy challenge.
	static NumbersGameMain ToChallenge(Action more = null){
		NumbersGameMain nG = ToUnlock(more);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		// the wall takes taps again once the announcement is over
		Play.Until(() => nG.mapDisplayed && Play.Shows("EASY") && Play.Shows("Play Now"), 5f);
		return nG;
	}

	// Play Now, then the free helper video offer answered OK! or Cancel.
	static void StartChallenge(NumbersGameMain nG, bool watchVideo){
		Play.Do("tap " + Page + "Play");
		Play.Answer("FREE HELP", watchVideo ? 1 : 2);
		Play.Until(() => nG.state == "PlayingChallenge", 30f);
	}

	[Fact]
	public void ReachingLevel8AnnouncesTheEasyChallengesAndTryNowOpensOne(){
		NumbersGameMain nG = ToUnlock();
		Assert.True(Play.Shows("!! FREE COINS !!"));
		Assert.Equal(new[] { true, false, false }, CM.unlockedChallenge);

		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => nG.mapDisplayed && Play.Shows("EASY") && Play.Shows("Play Now"), 5f);
		Assert.True(Play.Shows("PRIZE CHALLENGES"));
		Assert.Contains(Device.Screen(), l => l.Contains("text \"WIN " + CM.reward[0] + " COINS\""));
		Assert.Equal(TabManager.TabChallengeSelected, TM.currentTabConfig);

		// the back key closes the page
		Play.Do("back");
		Play.Until(() => TM.currentTabConfig == TabManager.Unselected, 5f);
		Assert.False(CM.isChallengeShowing());
	}

	[Fact]
	public void WinningAChallengeBringsTheRewardDeviceAndATapCollectsTheCoins(){
		NumbersGameMain nG = ToChallenge();
		int reward = CM.reward[ChallengeManager.Easy];
		int coins = PS.coins;
		StartChallenge(nG, false);

		Play.PlayOut(true);
		Play.Until(() => Play.Shows("Tap to collect"), 10f);
		Assert.True(Play.Shows(reward + " COINS"));
		Play.Do("back");			// no way out but the tap
		Assert.True(Play.Shows("Tap to collect"));
		Assert.Equal(coins, PS.coins);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => nG.state == "MapScreen", 20f);
		Assert.Equal(coins + reward, PS.coins);

		// back on the challenge page, the next easy challenge is half an hour away
		Play.Until(() => Play.Shows("Next Challenge\\nin\\n29 Mins"), 5f);
		Assert.Equal(ChallengeManager.None, CM.challengeType[ChallengeManager.Easy]);
	}

	[Fact]
	public void LosingAChallengeOffersARetryAndQuittingKeepsTheChallenge(){
		NumbersGameMain nG = ToChallenge();
		int coins = PS.coins;
		StartChallenge(nG, false);

		Play.PlayOut(false);
		Play.Until(() => Play.Shows("FAILED CHALLENGE"), 10f);
		Play.Do("tap LoseBox(Clone)/TryAgain");
		Play.Answer("FREE HELP", 2);
		Play.Until(() => nG.state == "PlayingChallenge", 30f);

		Play.PlayOut(false);
		Play.Until(() => Play.Shows("FAILED CHALLENGE"), 10f);
		Play.Do("tap LoseBox(Clone)/ButtonQuit");
		Play.Until(() => nG.state == "MapScreen", 20f);
		Play.Until(() => Play.Shows("Play Now"), 5f);
		Assert.Equal(coins, PS.coins);
		Assert.NotEqual(ChallengeManager.None, CM.challengeType[ChallengeManager.Easy]);
	}

	[Fact]
	public void ChangeChallengeVideoMakesANewChallenge(){
		NumbersGameMain nG = ToChallenge();
		Play.Do("tap " + Page + "Change");
		Assert.True(UnityEngine.Advertisements.Advertisement.isShowing);
		Play.Until(() => Play.Shows("Creating a\\nnew challenge..."), 5f);
		Play.Until(() => Play.Shows("WIN "), 5f);
		Assert.True(Play.Shows("WIN " + CM.reward[0] + " COINS"));
		Assert.NotEqual(ChallengeManager.None, CM.challengeType[0]);
		Assert.Equal("MapScreen", nG.state);
	}

	[Theory]
	[InlineData(true, 1)]			// the helper the player has (Swap), free for one use
	[InlineData(false, 0)]			// no helpers in the challenge
	public void FreeHelperForAVideo(bool watch, int helpers){
		// Swap is unlocked at level 6
		NumbersGameMain nG = ToChallenge(() => PlayerPrefsX.SetBoolArray("powerOpLocked", new[] { false, true, true, true, true, true, true }));
		StartChallenge(nG, watch);
		LevelManager lM = UnityEngine.Object.FindObjectOfType<LevelManager>();
		Assert.Equal(helpers, lM.numPowerOps);
		if (watch) Assert.Equal(new[] { PowerOpManager.Swap, 1 }, new[] { lM.powerOpInfo[0, 0], lM.powerOpInfo[0, 1] });
	}

	[Fact]
	public void TappingAChallengeNumberHighlightsWhereItCounts(){
		NumbersGameMain nG = ToChallenge(() => {
			bool[] done = new bool[50];
			done[0] = done[1] = done[3] = true;
			PlayerPrefsX.SetBoolArray("tutorialDone", done);
		});
		StartChallenge(nG, false);
		ChallengeHighlighter cH = Device.Find("SquareDone(Clone)#1").GetComponent<ChallengeHighlighter>();

		Play.Do("tap SquareDone(Clone)#1");
		Assert.True(cH.isOn);
		Play.Do("tap SquareDone(Clone)#1");
		Assert.False(cH.isOn);
	}

	[Fact]
	public void CompletingAWallSectionPaysItsCoinsThroughTheRewardDevice(){
		NumbersGameMain nG = Play.ToWall(15, () => UnityEngine.Random.InitState(15));
		Win(nG, 15, () => Play.Shows("SECTION REWARD"));
		Assert.True(Play.Shows("You have earned\\n5000 coins"));
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => Play.Shows("5,000 COINS</size>\\n\\nTap to collect"), 5f);
		Assert.Equal(0, PS.coins);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => PS.coins == 5000, 10f);
	}

	[Fact]
	public void AChallengeLeftMidPlayIsPlayedOnAtTheNextStart(){
		NumbersGameMain nG = ToChallenge();
		StartChallenge(nG, false);
		int reward = CM.reward[ChallengeManager.Easy];

		// the app is left, and started again
		Engine.ApplicationPause(true);
		nG = Play.Relaunch();
		Play.Until(() => nG.state == "PlayingChallenge", 20f);
		Assert.Equal(ChallengeManager.Easy, CM.currentPrizeChallenge);

		Play.PlayOut(true);
		Play.Until(() => Play.Shows("Tap to collect"), 10f);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => PS.coins == reward, 10f);
	}

	// ---- the rules the page rests on ----

	[Theory]
	[InlineData(15, false)]		// to level 16: medium challenges unlock at level 16, so not yet
	[InlineData(16, true)]		// to level 17
	public void MediumChallengesAreAnnouncedOncePastLevel16(int level, bool announced){
		NumbersGameMain nG = Play.ToWall(level, () => {
			UnityEngine.Random.InitState(level);
			bool[] done = new bool[50];
			done[0] = done[1] = done[2] = done[Tutorial.MatchRowColTut] = true;	// level 16's tutorial
			PlayerPrefsX.SetBoolArray("tutorialDone", done);
			PlayerPrefsX.SetBoolArray("unlockedChallenge", new[] { true, false, false });
		});
		// the wall goes on to offer the next level when it has nothing more to announce
		Win(nG, level, () => Play.Shows("MEDIUM\\nCHALLENGES\\nUNLOCKED!") || nG.state == "ShowLevelChallenge");
		Assert.Equal(announced, Play.Shows("MEDIUM\\nCHALLENGES\\nUNLOCKED!"));
		Assert.Equal(new[] { true, announced, false }, CM.unlockedChallenge);
	}

	// unlocked: how many difficulties were announced (easy first); due: the due time they were
	// saved with, as text (ChallengeManager.UnlockChallenge, SetDueTime)
	static NumbersGameMain ToPage(int levelReached, int unlocked, string due, bool online = true, bool clockTurnedBack = false){
		NumbersGameMain nG = Play.ToWall(levelReached, () => {
			Engine.online = online;
			PlayerPrefsX.SetBoolArray("unlockedChallenge", new[] { unlocked > 0, unlocked > 1, unlocked > 2 });
			for (int i = 0; i < unlocked; i++) PlayerPrefs.SetString("dueTime" + i, due);
			if (clockTurnedBack) PlayerPrefs.SetString("lastValidatedTime", DateTime.UtcNow.AddDays(1).Ticks.ToString());
		});
		Play.Do("tap Tab(Clone)#2");
		Play.Until(() => CM.isChallengeShowing(), 5f);
		Engine.Run(1f);
		return nG;
	}

	// An unlock while offline saves the due time unset (MaxValue)
	static readonly string Unset = DateTime.MaxValue.ToString();

	[Theory]
	[InlineData(7, 0, "Win EASY challenges\\nto earn some coins.\\n\\nUnlocks at level 7")]
	[InlineData(8, 1, "MEDIUM challenges\\nearn more coins\\n\\nUnlocks at level 16")]
	[InlineData(17, 2, "HARD challenges\\nare tough but earn\\nmany more coins\\n\\nUnlocks at level 21")]
	public void ALockedChallengeSaysWhereItUnlocksAndOkClosesThePage(int levelReached, int difficulty, string text){
		ToPage(levelReached, difficulty, Unset);
		for (int i = 0; i < difficulty; i++) {
			Play.Do("tap ScrollRightIcon");
			Engine.Run(1f);
		}
		Assert.Equal(difficulty, CM.currentPrizeChallenge);
		Assert.True(Play.Shows(text));

		Play.Do("tap " + Page + "Play");
		Play.Until(() => TM.currentTabConfig == TabManager.Unselected, 5f);
		Assert.False(CM.isChallengeShowing());
	}

	[Theory]
	[InlineData(true, false, 0, "Next Challenge\\nin\\n29 Mins")]		// unset: set half an hour on
	[InlineData(true, false, 10, "Next Challenge\\nin\\n9 Mins")]
	[InlineData(true, false, -1, "Play Now")]							// due: made at once
	[InlineData(false, false, -1, "Internet connection\\n\\nneeded to get\\n\\nnext Challenge")]
	[InlineData(true, true, -1, "Oops!\\n\\nYour date and/or time\\ndo not seem correct?")]
	public void TheNextChallengeComesAtItsDueTimeOnAValidatedClock(bool online, bool clockTurnedBack, int dueInMinutes, string text){
		ToPage(8, 1, dueInMinutes == 0 ? Unset : DateTime.Now.AddMinutes(dueInMinutes).ToString(), online, clockTurnedBack);
		Assert.True(Play.Shows(text));
		Assert.Equal(text == "Play Now", CM.challengeType[ChallengeManager.Easy] != ChallengeManager.None);
	}

	[Theory]
	[InlineData(0, "29 Mins, ")]
	[InlineData(1, "3 Hrs, 59 Mins")]
	[InlineData(2, "11 Hrs, 59 Mins")]
	public void EachDifficultyComesAfterItsOwnWait(int difficulty, string wait){
		ToPage(22, 3, Unset);
		for (int i = 0; i < difficulty; i++) {
			Play.Do("tap ScrollRightIcon");
			Engine.Run(1f);
		}
		Assert.True(Play.Shows("Next Challenge\\nin\\n" + wait));

		// and the left arrow goes back one, easy being the first
		Play.Do("tap ScrollLeftIcon");
		Engine.Run(1f);
		Assert.Equal(Math.Max(0, difficulty - 1), CM.currentPrizeChallenge);
		Assert.True(Play.Shows(new[] { "EASY", "EASY", "MEDIUM" }[difficulty]));
	}
}
