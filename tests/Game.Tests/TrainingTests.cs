using System;
using UnityEngine;
using Xunit;

// Daily training (Training): the banner under the status bar, the calendar and difficulty boxes, a
// session built for the level reached and played as currentLevel 100000, its result on the
// calendar, and the diplomas for a finished day.
public class TrainingTests {

	static Training TR { get { return UnityEngine.Object.FindObjectOfType<Training>(); } }

	static int[] Results(){
		return PlayerPrefsX.GetIntArray("resultPerDay", -1, 21);
	}

	// Progress of a streak whose one day, daysAgo, was played in full (row 0), and today's row
	// (row 1) as given. daysAgo 0: those results with no days stored.
	static void TrainedDaysAgo(int daysAgo, int[] today){
		if (daysAgo > 0) {
			int first = DateTime.Today.AddDays(-daysAgo).DayOfYear;
			PlayerPrefs.SetInt("firstDayTrained", first);
			PlayerPrefs.SetInt("lastDayTrained", first);
		}
		int[] r = new int[21];
		for (int i = 0; i < 21; i++) r[i] = -1;
		r[0] = r[7] = r[14] = 1;
		for (int s = 0; s < 3; s++) r[1 + 7 * s] = today[s];
		PlayerPrefsX.SetIntArray("resultPerDay", r);
	}

	// Banner, then the calendar's session button: the difficulty box.
	static void OpenDifficulty(NumbersGameMain nG){
		Play.Do("tap StatusBar/TrainingBanner/ButtonTrain");
		Play.Until(() => nG.state == "ShowTraining", 5f);
		Play.Do("tap TrainingCalendar(Clone)/Bottom/ButtonPlay");
		Play.Until(() => nG.state == "ShowTrainingDifficulty", 5f);
	}

	// The difficulty box's button (the slider dragged to the hard end first when asked), then the
	// session's challenge box.
	static void StartSession(NumbersGameMain nG, bool hard = false){
		OpenDifficulty(nG);
		Engine.Run(0.5f);
		if (hard) Play.Do("drag TrainingDifficulty(Clone)/Bar/Knob TrainingDifficulty(Clone)/ButtonClose");
		Play.Do("tap TrainingDifficulty(Clone)/ButtonPlay");
		Play.Until(() => nG.state == "ShowLevelChallenge", 5f);
		Play.Do("tap ShowChallengeBox(Clone)/Bottom/ButtonPlay");
		Play.Until(() => nG.state == "PlayingCustom", 20f);
	}

	[Fact]
	public void TheBannerStartsASessionAndItsWinIsTodaysFirstStar(){
		NumbersGameMain nG = Play.ToWall(7);
		StartSession(nG, true);
		Assert.Equal(100000, nG.currentLevel);
		Play.Until(() => Play.Shows("Hard rating: 5"), 5f);

		Play.PlayOut(true);
		// back on the wall the calendar comes up again with the next session
		Play.Until(() => nG.state == "ShowTraining" && Play.Shows("Session 2"), 40f);
		Assert.Equal(1, Results()[0]);
		Assert.Equal(-1, Results()[7]);
		Assert.Empty(Engine.exceptions);
	}

	[Theory]
	[InlineData(-5f, 2f, 2.5f)]		// easiest: a quarter more swipes a capture
	[InlineData(0f, 2f, 2f)]
	[InlineData(5f, 2f, 1.5f)]		// hardest: a quarter fewer
	[InlineData(5f, 1.2f, 1f)]		// never under one swipe a capture
	public void TheSliderScalesSwipesPerCapture(float difficulty, float ratio, float expected){
		Play.Start();
		Assert.Equal(expected, TR.GetDifficultyAdjustedSwipeRatio(ratio, difficulty), 3);
	}

	[Theory]
	[InlineData(-5f, 0.4f, 0.2f)]	// easiest: half the squares to capture
	[InlineData(0f, 0.4f, 0.4f)]
	[InlineData(5f, 0.4f, 0.6f)]		// hardest: half as many again
	[InlineData(5f, 0.8f, 0.9f)]		// some squares always stay uncaptured
	public void TheSliderScalesTheShareOfSquaresToCapture(float difficulty, float share, float expected){
		Play.Start();
		Assert.Equal(expected, TR.GetDifficultyAdjustedPercentageSquaresToCapture(share, difficulty), 3);
	}

	[Theory]
	[InlineData(1, "TODAY\\n<size=40>2 FREE Diplomas")]	// trained yesterday: day 2 of the streak
	[InlineData(2, "TODAY\\n<size=40>1 FREE Diploma\\n")]	// missed a day: the calendar starts again
	[InlineData(0, "TODAY\\n<size=40>1 FREE Diploma\\n")]	// no days stored: it starts afresh
	public void TheCalendarKeepsAStreakOnlyFromYesterday(int daysAgo, string todayText){
		Play.ToWall(7, () => TrainedDaysAgo(daysAgo, new[] { -1, -1, -1 }));
		Play.Do("tap StatusBar/TrainingBanner/ButtonTrain");
		Play.Until(() => Play.Shows(todayText), 5f);
		Assert.True(Play.Shows("Session 1"));
		// the day played in full stays only in a streak
		Assert.Equal(daysAgo == 1 ? 1 : -1, Results()[0]);
		Assert.Equal(daysAgo == 1 ? 1 : -1, Results()[7]);
	}

	// Sessions 1 and 2 were played today before the app was closed.
	[Fact]
	public void TheDaysThirdSessionPaysTheStreaksDiplomasAndClosesTheDay(){
		NumbersGameMain nG = Play.ToWall(7, () => TrainedDaysAgo(1, new[] { 1, 0, -1 }));
		int first = PlayerPrefs.GetInt("firstDayTrained");
		StartSession(nG);
		Play.PlayOut(true);

		Play.Until(() => Play.Shows("You earn 2 Diplomas"), 40f);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => Play.Shows("Done"), 5f);
		Assert.Equal(new[] { 1, 0, 1 }, new[] { Results()[1], Results()[8], Results()[15] });
		Assert.Equal(DateTime.Today.DayOfYear, PlayerPrefs.GetInt("lastDayTrained"));
		Assert.Equal(first, PlayerPrefs.GetInt("firstDayTrained"));
		Assert.False(TR.TrainingAvailable());

		// a finished day's button just closes the calendar
		Play.Do("tap TrainingCalendar(Clone)/Bottom/ButtonPlay");
		Play.Until(() => nG.state == "MapScreen", 5f);
	}

	// Lost sessions are free, and the lose box's button plays the next one at once.
	static void LoseAndTryAgain(NumbersGameMain nG, int session){
		Play.PlayOut(false);
		Play.Until(() => Play.Shows("Lost Session " + session), 20f);
		Assert.True(Play.Shows("Session " + (session + 1)));
		Play.Do("tap LoseBox(Clone)/TryAgain");
		// the helper picker comes first, as on a level's retry
		Play.Until(() => Play.Shows("Choose 2 Helpers"), 10f);
		Engine.Run(0.5f);
		Play.Do("tap ToolBox(Clone)/ButtonDone");
		Play.Until(() => nG.state == "PlayingCustom", 20f);
		Play.Until(() => Play.Shows("Training session " + (session + 1)), 5f);
	}

	[Fact]
	public void AFreshPlayersThirdSessionPaysADiplomaAndStartsTheStreak(){
		NumbersGameMain nG = Play.ToWall(7);
		int diplomas = UnityEngine.Object.FindObjectOfType<Diploma>().numDiplomas;
		StartSession(nG);
		LoseAndTryAgain(nG, 1);
		LoseAndTryAgain(nG, 2);
		Assert.Equal(diplomas, UnityEngine.Object.FindObjectOfType<Diploma>().numDiplomas);
		Play.PlayOut(true);

		Play.Until(() => Play.Shows("You earn a Diploma"), 40f);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => Play.Shows("Done"), 5f);
		Assert.Equal(new[] { 0, 0, 1 }, new[] { Results()[0], Results()[7], Results()[14] });
		Assert.Equal(DateTime.Today.DayOfYear, PlayerPrefs.GetInt("lastDayTrained"));
		Assert.Equal(DateTime.Today.DayOfYear, PlayerPrefs.GetInt("firstDayTrained"));
	}

	[Fact]
	public void QuittingASessionFromThePauseMenuLeavesNoResult(){
		NumbersGameMain nG = Play.ToWall(7);
		StartSession(nG);
		Play.Do("back");
		Play.Until(() => Play.Shows("TRAINING SESSION 1"), 5f);
		Play.Do("tap PauseBox(Clone)/ButtonQuit");
		Play.Until(() => nG.state == "ShowTraining" && Play.Shows("Session 1"), 30f);
		Assert.Equal(-1, Results()[0]);
	}

	[Fact]
	public void TheBackKeyClosesTheDifficultyBoxThenTheCalendar(){
		NumbersGameMain nG = Play.ToWall(7);
		OpenDifficulty(nG);
		Play.Do("back");
		Play.Until(() => nG.state == "ShowTraining", 5f);
		Play.Do("back");
		Play.Until(() => nG.state == "MapScreen", 5f);
		Engine.Run(1f);
		Assert.True(Play.Shows("Get FREE\\nDiplomas"));
		Assert.Equal(0, nG.choiceMade);
	}
}
