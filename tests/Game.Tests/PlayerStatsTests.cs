using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PlayerStatsTests {

	static string FreshPrefs() {
		Engine.Reset();
		string file = Path.Combine(Path.GetTempPath(), "playerstats-" + Guid.NewGuid().ToString("N") + ".txt");
		PlayerPrefs.UseFile(file);
		return file;
	}

	// PlayerStats grades with GoalManager.GetRatingFromScore and the loaded level's C and A+
	// scores. GoalManager sets its grade bands in InitGoalManager, which needs the whole scene,
	// so the same bands are put in directly.
	static PlayerStats MakeStats(int cScore, int aPlusScore) {
		LevelManager lM = new GameObject().AddComponent<LevelManager>();
		lM.cGradeScore = cScore;
		lM.aPlusGradeScore = aPlusScore;
		GoalManager gM = new GameObject().AddComponent<GoalManager>();
		typeof(GoalManager).GetField("gradePercentage", BindingFlags.NonPublic | BindingFlags.Instance)
			.SetValue(gM, new int[] {30, 50, 65, 75, 85, 95});
		// The player's own row of the friends' scores, which InitFriendManager makes from the scene
		FriendsManager fM = new GameObject().AddComponent<FriendsManager>();
		fM.friendScores = new int[1, 151];
		fM.friendExamScores = new int[1, 31];
		PlayerStats pS = new GameObject().AddComponent<PlayerStats>();
		pS.InitPlayerStats();
		return pS;
	}

	[Fact]
	public void ScoresKeepTheBestAndRatingsFollowThem() {
		FreshPrefs();
		PlayerStats pS = MakeStats(1000, 3000);

		pS.UpdatePlayerScore(3, 1000);
		Assert.Equal("C", pS.ratingPerLevel[3]);
		pS.UpdatePlayerScore(3, 2950);
		pS.UpdatePlayerScore(3, 1500);
		Assert.Equal(2950, pS.scoresPerLevel[3]);
		Assert.Equal("A", pS.ratingPerLevel[3]);
		Assert.Equal(2950, UnityEngine.Object.FindObjectOfType<FriendsManager>().friendScores[0, 3]);

		// Genius levels are negative; the wall unlocks them with a score of -1
		pS.UpdatePlayerScore(-4, -1, "UNLOCKED");
		Assert.Equal("UNLOCKED", pS.ratingPerExam[4]);
		Assert.Equal(-1, pS.scoresPerExam[4]);
		pS.UpdatePlayerScore(-4, 3200);
		pS.UpdatePlayerScore(-4, 900);
		Assert.Equal(3200, pS.scoresPerExam[4]);
		Assert.Equal("A+", pS.ratingPerExam[4]);
	}

	// The title counts the levels' A+ grades, the rank the genius levels'.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TitleAndRankMoveUpAtTheirThresholds(bool title) {
		FreshPrefs();
		PlayerStats pS = MakeStats(1000, 3000);
		string[] ratings = title ? pS.ratingPerLevel : pS.ratingPerExam;
		int[] needed = title ? pS.AplusForTitle : pS.AplusForRank;

		for (int t = 1; t <= 28; t++) {
			for (int i = 1; i < ratings.Length; i++) ratings[i] = i < needed[t] ? "A+" : "A";
			pS.UpdateStatus();
			Assert.Equal(t - 1, title ? pS.playerTitle : pS.playerRank);
			ratings[needed[t]] = "A+";
			pS.UpdateStatus();
			Assert.Equal(t, title ? pS.playerTitle : pS.playerRank);
		}
		Assert.Equal(title ? 150 : 30, title ? pS.numAPlus() : pS.numSpecialAPlus());
	}

	[Fact]
	public void AnAPlusChangesTheTitleOnlyAtUpdateStatus() {
		FreshPrefs();
		PlayerStats pS = MakeStats(1000, 3000);

		// The wall compares title and rank around UpdateStatus to announce a promotion
		pS.UpdatePlayerScore(1, 3000);
		Assert.Equal(0, pS.playerTitle);
		pS.UpdateStatus();
		Assert.Equal(1, pS.playerTitle);
	}

	[Fact]
	public void CoinsGoUpWithAddCoinsAndDownWithBuyPowerOp() {
		FreshPrefs();
		Economy eC = new GameObject().AddComponent<Economy>();
		Engine.Frame();
		PlayerStats pS = new GameObject().AddComponent<PlayerStats>();
		pS.InitPlayerStats();

		pS.AddCoins(1000);
		Assert.Equal(1000, pS.coins);
		Assert.Equal(800, eC.GetCostPowerOp(0, 0));
		Assert.True(pS.BuyPowerOp(0, 0));
		Assert.Equal(200, pS.coins);
		// Short of coins the purchase is refused and nothing is taken
		Assert.False(pS.BuyPowerOp(0, 0));
		Assert.Equal(200, pS.coins);
	}

	[Fact]
	public void OnlyWinningTheLastLevelReachedMovesOn() {
		FreshPrefs();
		NumbersGameMain nG = new GameObject().AddComponent<NumbersGameMain>();
		PlayerStats pS = MakeStats(1000, 3000);
		pS.levelReached = 5;

		pS.IncrementLevelReached(3);
		pS.IncrementLevelReached(-1);
		Assert.Equal(5, pS.levelReached);
		Assert.False(nG.newLevelReached);

		pS.IncrementLevelReached(5);
		Assert.Equal(6, pS.levelReached);
		Assert.True(nG.newLevelReached);
		Assert.Equal("NOTWON", pS.ratingPerLevel[6]);

		pS.levelReached = 150;
		pS.IncrementLevelReached(150);
		Assert.Equal(151, pS.levelReached);
	}

	[Fact]
	public void ProgressSurvivesARestart() {
		string file = FreshPrefs();
		NumbersGameMain nG = new GameObject().AddComponent<NumbersGameMain>();
		PlayerStats pS = MakeStats(1000, 3000);
		// What the tutorial does, with no save after it
		pS.levelReached = 1;
		pS.UpdatePlayerScore(1, 3100);
		pS.IncrementLevelReached(1);
		pS.UpdatePlayerScore(-1, -1, "UNLOCKED");
		pS.AddCoins(750);

		Engine.Reset();
		PlayerPrefs.UseFile(file);
		pS = MakeStats(1000, 3000);

		Assert.Equal(2, pS.levelReached);
		Assert.Equal(3100, pS.scoresPerLevel[1]);
		Assert.Equal("A+", pS.ratingPerLevel[1]);
		Assert.Equal("NOTWON", pS.ratingPerLevel[2]);
		Assert.Equal(string.Empty, pS.ratingPerLevel[3]);
		Assert.Equal("UNLOCKED", pS.ratingPerExam[1]);
		Assert.Equal(-1, pS.scoresPerExam[1]);
		Assert.Equal(750, pS.coins);
		// The title comes back from the saved grades, so no promotion is announced again
		Assert.Equal(1, pS.playerTitle);
	}
}
