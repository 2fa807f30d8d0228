using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The level wall and playing a level: the challenge box, swipes on the squares, winning and losing,
// the pause menu, diplomas, genius levels and the saved game, through the player's scene and touch
// device. The squares are dragged as a player would; which, a small solver picks that goes for lines
// of same numbers, so that its wins earn grades up to A+ (Play.PlayOut only wins).
public class LevelTests {

	// ---- driving the game ----

	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	static void AllTutorialsDone(){
		PlayerPrefsX.SetBoolArray("tutorialDone", Enumerable.Repeat(true, 50).ToArray());
	}

	// Grades already on the wall (progress), e.g. a row of A+.
	static void Graded(int from, int to, string grade){
		string[] r = PlayerPrefsX.GetStringArray("ratingPerLevel", string.Empty, 151);
		for (int i = from; i <= to; i++) r[i] = grade;
		PlayerPrefsX.SetStringArray("ratingPerLevel", r);
	}

	// Taps a tile on the wall (level n, or genius level -n), then "Let's Play", and waits for the board.
	static void StartLevel(NumbersGameMain nG, int n){
		Play.PlayLevel(nG, n);
		Play.Until(() => nG.state == "PlayingLevel", 10f);
	}

	// The best swipe by rate(x, y, nx, ny, op, result), or false when none rates at all (below 0).
	static bool Best(Func<int, int, int, int, int, int, int> rate, out int[] swipe){
		LevelManager lM = Find<LevelManager>();
		int best = -1;
		swipe = null;
		for (int op = 0; op < lM.numOperators; op++) {
			if (lM.operatorInfo[op, 1] == 0) continue;
			for (int x = 0; x < lM.levelWidth; x++) for (int y = 0; y < lM.levelHeight; y++) for (int d = 0; d < 4; d++) {
				int nx = x + Play.dx[d], ny = y + Play.dy[d];
				if (nx < 0 || ny < 0 || nx >= lM.levelWidth || ny >= lM.levelHeight) continue;
				if (lM.levelMap[x, y] < 0 || lM.levelMap[nx, ny] < 0 || lM.levelDone[x, y] || lM.levelDone[nx, ny]) continue;
				int a = lM.GetValue(x, y), b = lM.GetValue(nx, ny);
				if (a <= 0 || b < 0) continue;
				int r = Play.Result(lM.operatorInfo[op, 0], a, b);
				if (r < 0) continue;
				int score = rate(x, y, nx, ny, op, r);
				if (score > best) { best = score; swipe = new[] { x, y, nx, ny, op }; }
			}
		}
		return swipe != null;
	}

	// Length of the run of captured squares holding v through (x,y) along (sx,sy).
	static int Run(LevelManager lM, int x, int y, int v, int sx, int sy){
		int n = 1;
		for (int i = 1; x + i * sx < lM.levelWidth && y + i * sy < lM.levelHeight && lM.levelDone[x + i * sx, y + i * sy] && lM.GetValue(x + i * sx, y + i * sy) == v; i++) n++;
		for (int i = 1; x - i * sx >= 0 && y - i * sy >= 0 && lM.levelDone[x - i * sx, y - i * sy] && lM.GetValue(x - i * sx, y - i * sy) == v; i++) n++;
		return n;
	}

	// A capture, the one making the longest lines of same numbers, not one of a number already made.
	static bool Capture(){
		LevelManager lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		int[] s;
		if (!Best((x, y, nx, ny, op, r) => {
			if (!Play.Hits(lM, nx, ny, r)) return -1;
			int h = Run(lM, nx, ny, r, 1, 0), v = Run(lM, nx, ny, r, 0, 1), score = 30 + (h > 1 ? h : 0) + (v > 1 ? v : 0);
			for (int i = 0; i < lM.numNums; i++) if (lM.challengeNum[i, 0] == r && lP.doneNum[i] >= lM.challengeNum[i, 1]) score -= 30;
			return score;
		}, out s)) return false;
		Swipe(s);
		return true;
	}

	// A swipe that captures nothing; where it can, one leaving a number the next swipe captures with.
	static bool Miss(){
		LevelManager lM = Find<LevelManager>();
		int[] s;
		if (!Best((x, y, nx, ny, op, r) => {
			if (Play.Hits(lM, nx, ny, r)) return -1;
			int score = r < 10 ? 1 : 0;
			for (int e = 0; e < 4; e++) {
				int mx = nx + Play.dx[e], my = ny + Play.dy[e];
				if (mx < 0 || my < 0 || mx >= lM.levelWidth || my >= lM.levelHeight || (mx == x && my == y)) continue;
				if (lM.levelMap[mx, my] < 0 || lM.levelDone[mx, my]) continue;
				int v = lM.GetValue(mx, my);
				for (int op2 = 0; op2 < lM.numOperators; op2++)
					if (lM.operatorInfo[op2, 1] != 0 && (Play.Hits(lM, mx, my, Play.Result(lM.operatorInfo[op2, 0], r, v)) || Play.Hits(lM, nx, ny, Play.Result(lM.operatorInfo[op2, 0], v, r)))) score += 4;
			}
			return score;
		}, out s)) return false;
		Swipe(s);
		return true;
	}

	// The swipe (x, y, nx, ny, operator), and lets the move settle.
	static void Swipe(params int[] s){
		LevelPlayer lP = Find<LevelPlayer>();
		Play.Swipe(s[0], s[1], s[2], s[3], s[4]);
		Play.Until(() => !lP.amCascading, 5f);
		// A tip may come up after a swipe: the redo button's the first time past level 2
		// (LevelPlayer.ExplainRedo), the matching rule's after a near miss (RemindPlayerAboutMatching).
		Engine.Run(0.6f);
		if (Device.Screen().Any(l => l.Contains("text \"OK\"  MessageBox(Clone)/ButtonOne"))) {
			Play.Do("tap MessageBox(Clone)/ButtonOne");
			Play.Until(() => lP.gameState != LevelPlayer.ExplainingRedo, 3f);
			Engine.Run(0.3f);
		}
	}

	// Plays on to the end of the level, capturing where it can (winning) or never (losing).
	static void PlayOut(bool win){
		LevelPlayer lP = Find<LevelPlayer>();
		for (int k = 0; lP.gameState == LevelPlayer.Running && k < 60; k++)
			Assert.True(win && Capture() || Miss(), "no swipe left");
	}

	// From the end of a won level: waits for the report card, continues past it and the friend
	// progress box, and waits for the wall.
	static void ContinueToWall(NumbersGameMain nG){
		Play.Until(() => nG.state == "ResultWin", 20f);
		Engine.Run(6f);
		Assert.True(Play.Shows(string.Format("{0:#,##0}", Find<LevelPlayer>().currentScore)));	// the report card's score
		Play.PastReportCard(nG);
		Play.Until(() => nG.state == "MapScreen", 10f);
	}

	// Quits a started level through the pause menu and its "Are you sure?", back to the wall.
	static void QuitThroughPause(NumbersGameMain nG){
		Play.Do("tap PauseButton(Clone)");
		Engine.Run(0.5f);
		Play.Do("tap PauseBox(Clone)/ButtonQuit");
		Play.Answer("Are you sure?");
		Play.Until(() => nG.state == "MapScreen", 10f);
		Engine.Run(2f);
	}

	// The open challenge box shows each of a level's two or three goals, its count and number,
	// inside the box and apart from the other goals (GoalManager.SetChallengeInfo).
	static void GoalsShownApart(){
		LevelManager lM = Find<LevelManager>();
		Bounds box = Device.Find("ShowChallengeBox(Clone)").GetComponent<Renderer>().bounds;
		Vector3 min = Camera.main.WorldToScreenPoint(box.min), max = Camera.main.WorldToScreenPoint(box.max);
		var goals = Device.Screen().Select(l => Regex.Match(l, @"^ *(\d+) +(\d+)  text ""(.*)""  ShowChallengeBox\(Clone\)/(ChallengeNum\d)/(Count|Number)$"))
			.Where(m => m.Success).GroupBy(m => m.Groups[4].Value)
			.Select(g => (text: string.Join(" ", g.OrderBy(m => m.Groups[5].Value).Select(m => m.Groups[3].Value)), xs: g.Select(m => int.Parse(m.Groups[1].Value)).ToList(), ys: g.Select(m => int.Parse(m.Groups[2].Value)).ToList())).ToList();
		Assert.Equal(Enumerable.Range(0, lM.numNums).Select(i => lM.challengeNum[i, 1] + "x " + lM.challengeNum[i, 0]).OrderBy(t => t), goals.Select(g => g.text).OrderBy(t => t));
		foreach (var g in goals) {
			Assert.All(g.xs, x => Assert.InRange(x, min.x, max.x));
			Assert.All(g.ys, y => Assert.InRange(y, min.y, max.y));
			Assert.All(goals.Where(o => o.xs != g.xs), o => Assert.True(o.xs.Max() < g.xs.Min() || o.xs.Min() > g.xs.Max(), g.text + " on " + o.text));
		}
	}

	// ---- one test per job ----

	[Fact]
	public void WinningALevelFromTheWallUnlocksTheNextOne(){
		NumbersGameMain nG = Play.ToWall(1);
		PlayerStats pS = Find<PlayerStats>();
		Engine.Seed(1);

		// a level not reached yet is locked: its tap opens nothing
		Play.Do("tap WallLevel1(Clone)#2");
		Engine.Run(1f);
		Assert.Equal("MapScreen", nG.state);

		Play.Do("tap WallLevel1(Clone)#1");
		Play.Until(() => nG.state == "ShowLevelChallenge", 5f);
		Engine.Run(0.5f);
		Assert.True(Play.Shows("LEVEL 1") && Play.Shows("make 3x"));
		Play.Do("tap ShowChallengeBox(Clone)/Bottom/ButtonPlay");
		Play.Until(() => nG.state == "PlayingLevel", 10f);
		Engine.Run(1f);
		Assert.True(Play.Shows("SWIPES"));

		PlayOut(true);
		ContinueToWall(nG);
		// an A+ is announced as a promotion, then the next level is unlocked and offered
		Play.Answer("PROMOTION");
		Play.Until(() => nG.state == "ShowLevelChallenge", 15f);
		Assert.True(Play.Shows("LEVEL 2"));
		Assert.Equal(2, pS.levelReached);
		Assert.Equal("A+", pS.ratingPerLevel[1]);
		Assert.Equal("NOTWON", pS.ratingPerLevel[2]);
		Assert.Equal(1, pS.playerTitle);
	}

	[Fact]
	public void LosingALevelOffersSwipesThenRetryOrQuit(){
		NumbersGameMain nG = Play.ToWall(1);
		LevelPlayer lP = Find<LevelPlayer>();
		Diploma dP = Find<Diploma>();
		StartLevel(nG, 1);

		// out of swipes: buying more is declined, so the level is lost and a diploma with it
		PlayOut(false);
		Play.Answer("OUT OF SWIPES");
		Play.Answer("PURCHASE FAILED");
		Play.Until(() => nG.state == "QuitRetry", 5f);
		Engine.Run(1f);
		Assert.True(Play.Shows("FAILED LEVEL 1"));
		Assert.Equal(4, dP.numDiplomas);

		Play.Do("tap LoseDiploma(Clone)/TryAgain");
		Play.Until(() => nG.state == "PlayingLevel", 10f);
		Assert.Equal(0, lP.numMoves);

		PlayOut(false);
		Play.Answer("OUT OF SWIPES", 2);
		Play.Until(() => nG.state == "QuitRetry", 5f);
		Engine.Run(1f);
		Play.Do("tap LoseDiploma(Clone)/ButtonBack");
		Play.Until(() => nG.state == "MapScreen", 10f);
		Assert.Equal(3, dP.numDiplomas);
		Assert.Equal(1, Find<PlayerStats>().levelReached);
	}

	[Fact]
	public void PauseMenuContinuesRestartsAndQuits(){
		NumbersGameMain nG = Play.ToWall(1);
		LevelPlayer lP = Find<LevelPlayer>();
		Diploma dP = Find<Diploma>();
		StartLevel(nG, 1);
		Assert.True(Miss());

		Play.Do("tap PauseButton(Clone)");
		Engine.Run(0.5f);
		Assert.Equal(LevelPlayer.Paused, lP.gameState);
		Assert.True(Play.Shows("LEVEL 1") && Play.Shows("Sounds are on"));
		Play.Do("tap PauseBox(Clone)/ButtonContinue");
		Engine.Run(0.5f);
		Assert.Equal(LevelPlayer.Running, lP.gameState);
		Assert.Equal(1, lP.numMoves);

		Play.Do("tap PauseButton(Clone)");
		Engine.Run(0.5f);
		Play.Do("tap PauseBox(Clone)/ButtonRestart");
		Play.Answer("Are you sure?");
		Play.Until(() => nG.state == "PlayingLevel" && lP.gameState == LevelPlayer.Running, 10f);
		Assert.Equal(0, lP.numMoves);
		Assert.Equal(4, dP.numDiplomas);

		Assert.True(Miss());
		QuitThroughPause(nG);
		Assert.Equal(3, dP.numDiplomas);
	}

	[Fact]
	public void DiplomasAreUsedUpAndThenALevelIsRefused(){
		NumbersGameMain nG = Play.ToWall(1);
		Diploma dP = Find<Diploma>();
		for (int i = 4; i >= 0; i--) {
			StartLevel(nG, 1);
			Assert.True(Miss());
			QuitThroughPause(nG);
			Assert.Equal(i, dP.numDiplomas);
		}
		Assert.True(Play.Shows("19:5"));		// the next one comes in 20 minutes

		// none left: the level is refused and a refill offered, which is not paid
		Play.Do("tap WallLevel1(Clone)#1");
		Play.Answer("No more diplomas!");
		Play.Answer("PURCHASE FAILED");
		Engine.Run(1f);
		Assert.Equal("MapScreen", nG.state);
		Assert.Equal(0, dP.numDiplomas);
		Assert.False(Play.Shows("Let's Play"));
	}

	[Fact]
	public void ASavedGameIsRestoredOnTheNextStart(){
		NumbersGameMain nG = Play.ToWall(1);
		StartLevel(nG, 1);
		Assert.True(Capture());
		Assert.True(Miss());
		LevelManager lM = Find<LevelManager>();
		int[] values = lM.levelValue.Cast<int>().ToArray();
		bool[] done = lM.levelDone.Cast<bool>().ToArray();

		// the app goes to the background mid-level, and is started again later
		Engine.ApplicationPause(true);
		nG = Play.Relaunch();
		Play.Until(() => nG.state == "PlayingLevel", 20f);
		Engine.Run(1f);
		lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		Assert.Equal(1, nG.currentLevel);
		Assert.Equal(2, lP.numMoves);
		Assert.Equal(1, lP.doneNum[0]);
		Assert.Equal(75, lP.currentScore);
		Assert.Equal(values, lM.levelValue.Cast<int>().ToArray());
		Assert.Equal(done, lM.levelDone.Cast<bool>().ToArray());
		Assert.True(Play.Shows("8") && Play.Shows("SWIPES"));

		// and plays on to the win
		PlayOut(true);
		Play.Until(() => nG.state == "ResultWin", 20f);
	}

	[Fact]
	public void ARowOfAPlusUnlocksAGeniusLevelThatIsPlayedFromTheWall(){
		NumbersGameMain nG = Play.ToWall(10, () => { AllTutorialsDone(); Graded(1, 9, "A+"); });
		PlayerStats pS = Find<PlayerStats>();
		Engine.Seed(1);
		// level 10 has two goals, each shown in its own place in the box
		Play.Do("tap WallLevel1(Clone)#10");
		Play.Until(() => nG.state == "ShowLevelChallenge", 5f);
		Engine.Run(0.5f);
		Assert.Equal(2, Find<LevelManager>().numNums);
		GoalsShownApart();
		Play.Do("tap ShowChallengeBox(Clone)/Bottom/ButtonPlay");
		Play.Until(() => nG.state == "PlayingLevel", 10f);
		PlayOut(true);
		ContinueToWall(nG);

		Play.Answer("GENIUS UNLOCKED");				// "Play Next"
		Play.Answer("PROMOTION");
		Play.Answer("PRIZE CHALLENGES", 2);
		Play.Until(() => Device.Find("RateGame(Clone)/ButtonLater") != null && Device.Screen().Any(l => l.Contains("RateGame(Clone)/ButtonLater")), 10f);
		Play.Do("tap RateGame(Clone)/ButtonLater");
		Play.Until(() => nG.state == "ShowLevelChallenge", 15f);
		Engine.Run(0.5f);
		Assert.True(Play.Shows("GENIUS LEVEL 2"));
		Assert.Equal("UNLOCKED", pS.ratingPerExam[2]);

		Play.Do("tap ShowChallengeBox(Clone)/Bottom/ButtonPlay");
		Play.Until(() => nG.state == "PlayingLevel", 10f);
		Assert.Equal(-2, nG.currentLevel);
		PlayOut(true);
		ContinueToWall(nG);
		Assert.Equal(pS.ratingPerExam[2], Find<GoalManager>().GetRatingFromScore(pS.scoresPerExam[2], Find<LevelManager>().scoreCGeniusLevel[2], Find<LevelManager>().scoreAPlusGeniusLevel[2]));
		Assert.NotEqual("UNLOCKED", pS.ratingPerExam[2]);
		Assert.Equal(11, pS.levelReached);
	}


	[Fact]
	public void CompletingASectionAnnouncesItsGeniusLevelAndPaysItsCoins(){
		NumbersGameMain nG = Play.ToWall(15, AllTutorialsDone);
		PlayerStats pS = Find<PlayerStats>();
		Engine.Seed(1);
		StartLevel(nG, 15);
		PlayOut(true);
		ContinueToWall(nG);

		Play.Answer("PROMOTION");
		Play.Answer("GENIUS REACHED");
		Assert.Equal("NOTWON", pS.ratingPerExam[3]);
		Play.Until(() => Play.Shows("SECTION REWARD") && Play.Shows("BASICS"), 10f);
		Play.Answer("SECTION REWARD");
		Play.Until(() => Play.Shows("Tap to collect"), 10f);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => pS.coins == 5000, 10f);
		Assert.Equal(16, pS.levelReached);
	}

	[Fact]
	public void TheWallScrollsWithADragThatTapsNoLevel(){
		NumbersGameMain nG = Play.ToWall(1);
		Assert.Equal(0f, Camera.main.transform.position.y);
		// the finger goes down the screen, so the wall moves down and the camera up it
		Play.Do("drag WallLevel1(Clone)#16 WallLevel1(Clone)#1");
		float y = Camera.main.transform.position.y;
		Assert.True(y > 5f);
		Engine.Run(2f);
		Assert.True(Camera.main.transform.position.y >= y);		// and it runs on a little
		Assert.Equal("MapScreen", nG.state);
		Assert.Equal(0, nG.levelSelected);
		Assert.False(Play.Shows("Let's Play"));
	}

	// ---- the rules the play rests on ----

	// Two squares of level 1's bottom row get a and b; the first is dragged onto the second with
	// an operator of this type (0 add, 1 subtract, 2 multiply, 3 divide). -1: the swipe is refused,
	// nothing changes and the swipe is given back.
	[Theory]
	[InlineData(0, 4, 5, 9)]
	[InlineData(0, 60, 40, -1)]
	[InlineData(1, 2, 7, 5)]
	[InlineData(2, 11, 9, 99)]
	[InlineData(2, 10, 10, -1)]
	[InlineData(3, 2, 7, 3)]
	[InlineData(3, 9, 0, -1)]
	public void ASwipeCombinesTheTwoNumbersByTheOperator(int type, int a, int b, int expected){
		NumbersGameMain nG = Play.ToWall(1);
		StartLevel(nG, 1);
		LevelManager lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		lM.operatorInfo[0, 0] = type;
		lM.levelValue[0, 2] = a;
		lM.levelValue[1, 2] = b;
		Swipe(0, 2, 1, 2, 0);
		if (expected == -1) {
			Assert.Equal(new[] { a, b }, new[] { lM.GetValue(0, 2), lM.GetValue(1, 2) });
			Assert.Equal(0, lP.numMoves);
		} else {
			Assert.Equal(expected, lM.GetValue(1, 2));
			Assert.Equal(1, lP.numMoves);
		}
		Assert.Equal(expected == 3, lM.levelDone[1, 2]);		// 3 is level 1's number to make
	}

	// Level 4 is 5 squares wide and 4 high, and asks for 5s and 4s: a number captures its square
	// when it is the length of the square's row (5) or column (4).
	[Theory]
	[InlineData(1, 3, true)]
	[InlineData(2, 3, true)]
	[InlineData(3, 3, false)]
	public void ANumberCapturesWhenItIsItsRowOrColumnLength(int a, int b, bool captured){
		NumbersGameMain nG = Play.ToWall(4);
		StartLevel(nG, 4);
		LevelManager lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		Assert.Equal(new[] { 5, 4 }, new[] { lM.levelTarget[2, 3, 0], lM.levelTarget[2, 3, 1] });
		lM.levelValue[1, 3] = a;
		lM.levelValue[2, 3] = b;
		Swipe(1, 3, 2, 3, 0);
		Assert.Equal(captured, lM.levelDone[2, 3]);
		Assert.Equal(captured ? 1 : 0, lP.doneNum[0] + lP.doneNum[1]);
		Assert.Equal(captured ? 75 : 0, lP.currentScore);
	}

	// Squares cut out of a level's shape are not in play and never count as captures.
	[Fact]
	public void SquaresOutOfPlayAreNeverCaptured(){
		NumbersGameMain nG = Play.ToWall(31, AllTutorialsDone);
		StartLevel(nG, 31);
		LevelManager lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		Assert.Equal(1, lM.challengeType);				// capture any squares
		Assert.Contains(-4, lM.levelMap.Cast<int>());
		Assert.True(Miss());
		Assert.Equal(0, lP.doneNum[0]);
		Assert.Equal(LevelPlayer.Running, lP.gameState);
		Assert.DoesNotContain(true, lM.levelDone.Cast<bool>());
	}

	// Level 1 asks for three 3s. Played as another kind of level it is won when the goal of that
	// kind is met: captures, and for the score kinds the C grade's score too.
	[Theory]
	[InlineData(0, 0, 3, true)]
	[InlineData(4, 100000, 3, false)]
	[InlineData(1, 0, 2, true)]
	[InlineData(5, 100000, 2, false)]
	public void ALevelIsWonWhenItsGoalIsMet(int challengeType, int cGradeScore, int captures, bool won){
		NumbersGameMain nG = Play.ToWall(1);
		Engine.Seed(1);
		StartLevel(nG, 1);
		LevelManager lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		lM.challengeType = challengeType;
		lM.cGradeScore = cGradeScore;
		lM.numCaptures = 2;
		while (lM.levelDone.Cast<bool>().Count(d => d) < captures) {
			Assert.Equal(LevelPlayer.Running, lP.gameState);
			Assert.True(Capture() || Miss());
		}
		Engine.Run(0.5f);
		Assert.Equal(won, nG.state == "ResultWin" || lP.gameResult == LevelPlayer.Won);
		if (!won) Assert.Equal(LevelPlayer.Running, lP.gameState);
	}

	// Level 1: C at 225 points, A+ at 915, the grades between at 30, 50, 65, 75, 85 and 95% of the
	// way, as PlayingLevel grades a win's final score (a lower score later keeps the better grade).
	[Theory]
	[InlineData(225, "C")]
	[InlineData(431, "C")]
	[InlineData(432, "C+")]
	[InlineData(570, "B-")]
	[InlineData(673, "B")]
	[InlineData(742, "B+")]
	[InlineData(811, "A-")]
	[InlineData(880, "A")]
	[InlineData(914, "A")]
	[InlineData(915, "A+")]
	public void AWinIsGradedFromItsScore(int score, string grade){
		NumbersGameMain nG = Play.ToWall(1);
		StartLevel(nG, 1);
		LevelManager lM = Find<LevelManager>();
		PlayerStats pS = Find<PlayerStats>();
		Assert.Equal(new[] { 225, 915 }, new[] { lM.cGradeScore, lM.aPlusGradeScore });
		pS.UpdatePlayerScore(1, score);
		pS.UpdatePlayerScore(1, score - 100);
		Assert.Equal(grade, pS.ratingPerLevel[1]);
		Assert.Equal(score, pS.scoresPerLevel[1]);
	}

	// Bought swipes: the purchase is declined, and only a paid one plays on with 5 more.
	[Fact]
	public void PaidExtraSwipesPlayOn(){
		NumbersGameMain nG = Play.ToWall(1);
		LevelPlayer lP = Find<LevelPlayer>();
		StartLevel(nG, 1);
		PlayOut(false);
		UnityEngine.Purchasing.UnityPurchasing.testPays = true;
		Play.Answer("OUT OF SWIPES");
		Play.Answer("PURCHASE MADE");
		Play.Until(() => lP.gameState == LevelPlayer.Running, 5f);
		Assert.Equal(5, lP.numMoves);
		Assert.Equal("PlayingLevel", nG.state);
		Assert.Equal(5, Find<Diploma>().numDiplomas);
	}

	// A timed level's clock starts with the first swipe; out of time, more seconds are offered.
	// (The clock is the device's, so the level is given 1 second.)
	[Fact]
	public void OutOfTimeOffersSecondsThenTheLevelIsLost(){
		NumbersGameMain nG = Play.ToWall(24, AllTutorialsDone);
		LevelManager lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		StartLevel(nG, 24);
		Engine.Run(1f);
		Assert.True(lM.timer > 0 && Play.Shows("00:" + lM.timer));
		lM.timer = 1;
		Assert.False(lP.timerStarted);
		Assert.True(Miss());
		Assert.True(lP.timerStarted);
		System.Threading.Thread.Sleep(1100);
		Play.Answer("OUT OF TIME");
		Play.Answer("PURCHASE FAILED");
		Play.Until(() => nG.state == "QuitRetry", 5f);
		Assert.Equal(4, Find<Diploma>().numDiplomas);
	}

	// The redo button offers the last swipe again with the other operator, for no extra swipe.
	[Fact]
	public void RedoMakesTheLastSwipeAgainWithTheOtherOperator(){
		NumbersGameMain nG = Play.ToWall(1);
		StartLevel(nG, 1);
		LevelManager lM = Find<LevelManager>();
		LevelPlayer lP = Find<LevelPlayer>();
		lM.levelValue[0, 2] = 2;
		lM.levelValue[1, 2] = 7;
		Swipe(0, 2, 1, 2, 0);									// add: 9
		Assert.Equal(9, lM.GetValue(1, 2));
		Play.Do("tap Redo(Clone)");
		Play.Until(() => Play.Shows("SUBTRACT?"), 3f);
		Play.Do("tap OfferRedo(Clone)/ButtonYes");
		Play.Until(() => lP.gameState == LevelPlayer.Running && !lP.amCascading && lM.GetValue(1, 2) == 5, 5f);	// subtract: 5
		Assert.Equal(1, lP.numMoves);
		Assert.Equal(1, lP.currentOperator);
	}

	// Quitting or restarting before the first swipe costs no diploma and asks nothing.
	[Theory]
	[InlineData("ButtonQuit", "MapScreen")]
	[InlineData("ButtonRestart", "PlayingLevel")]
	public void LeavingBeforeTheFirstSwipeIsFree(string button, string state){
		NumbersGameMain nG = Play.ToWall(1);
		LevelPlayer lP = Find<LevelPlayer>();
		StartLevel(nG, 1);
		Play.Do("tap PauseButton(Clone)");
		Engine.Run(0.5f);
		Play.Do("tap PauseBox(Clone)/" + button);
		Play.Until(() => nG.state != "PlayingLevel" || lP.gameState != LevelPlayer.Paused, 3f);
		Assert.False(Play.Shows("Are you sure?"));
		Play.Until(() => nG.state == state && (state == "MapScreen" || lP.gameState == LevelPlayer.Running), 10f);
		Assert.Equal(5, Find<Diploma>().numDiplomas);
	}

	// The back key pauses a level and continues it, and takes the challenge box back to the wall.
	[Fact]
	public void TheBackKeyPausesAndContinuesAndLeavesTheChallengeBox(){
		NumbersGameMain nG = Play.ToWall(1);
		LevelPlayer lP = Find<LevelPlayer>();
		Play.Do("tap WallLevel1(Clone)#1");
		Play.Until(() => nG.state == "ShowLevelChallenge", 5f);
		Engine.Run(0.5f);
		Play.Do("back");
		Play.Until(() => nG.state == "MapScreen", 3f);
		StartLevel(nG, 1);
		Play.Do("back");
		Assert.Equal(LevelPlayer.Paused, lP.gameState);
		Play.Do("back");
		Engine.Run(0.5f);
		Assert.Equal(LevelPlayer.Running, lP.gameState);
	}

	// Restarting on the last diploma offers a refill; declined (not paid), the pause menu is back.
	[Fact]
	public void RestartingOnTheLastDiplomaOffersARefill(){
		NumbersGameMain nG = Play.ToWall(1);
		Diploma dP = Find<Diploma>();
		LevelPlayer lP = Find<LevelPlayer>();
		for (int i = 0; i < 4; i++) {
			StartLevel(nG, 1);
			Assert.True(Miss());
			QuitThroughPause(nG);
		}
		StartLevel(nG, 1);
		Assert.True(Miss());
		Play.Do("tap PauseButton(Clone)");
		Engine.Run(0.5f);
		Play.Do("tap PauseBox(Clone)/ButtonRestart");
		Play.Answer("No more diplomas!");
		Play.Answer("PURCHASE FAILED");
		Engine.Run(1f);
		Assert.True(Play.Shows("Sounds are on"));			// the pause box
		Assert.Equal(LevelPlayer.Paused, lP.gameState);
		Assert.Equal(1, dP.numDiplomas);
		Play.Do("tap PauseBox(Clone)/ButtonContinue");
		Engine.Run(0.5f);
		Assert.Equal(LevelPlayer.Running, lP.gameState);
	}

	// Diplomas come back one every 20 minutes, up to 5, counted from when the next one was due.
	// Two are used, then the device's clock is on that many minutes past the due time.
	[Theory]
	[InlineData(1, 4)]
	[InlineData(41, 5)]
	public void DiplomasRefillOverTime(int minutesPastDue, int diplomas){
		NumbersGameMain nG = Play.ToWall(1);
		for (int i = 0; i < 2; i++) {
			StartLevel(nG, 1);
			Assert.True(Miss());
			QuitThroughPause(nG);
		}
		Assert.Equal(3, Find<Diploma>().numDiplomas);
		PlayerPrefs.SetString("timeForNewDiploma", DateTime.Now.AddMinutes(-minutesPastDue).ToString());
		nG = Play.Relaunch();
		Play.Until(() => nG.state == "MapScreen", 20f);
		Diploma dP = Find<Diploma>();
		Assert.Equal(diplomas, dP.numDiplomas);
		Assert.Equal(diplomas < 5, dP.TimeTillNextDiploma() != string.Empty);
	}

	// A saved game that is missing a part is not restored: the next start goes to the wall.
	[Theory]
	[InlineData("doneNum")]
	[InlineData("values")]
	[InlineData("numMoves")]
	public void ASavedGameMissingAPartIsNotRestored(string key){
		NumbersGameMain nG = Play.ToWall(1);
		StartLevel(nG, 1);
		Assert.True(Miss());
		Engine.ApplicationPause(true);
		PlayerPrefs.DeleteKey(key);
		nG = Play.Relaunch();
		Play.Until(() => nG.state == "MapScreen", 20f);
		Assert.False(PlayerPrefsX.GetBool("savedGame", true));
	}

	// A genius level not unlocked yet tells how to unlock it and goes back to the wall.
	[Fact]
	public void ALockedGeniusLevelTellsHowToUnlockIt(){
		NumbersGameMain nG = Play.ToWall(1);
		Play.Do("tap GeniusLevel(Clone)#1");
		Play.Until(() => nG.state == "ShowLevelChallenge", 5f);
		Engine.Run(0.5f);
		Assert.True(Play.Shows("GENIUS LEVEL 1") && Play.Shows("Unlock by getting A+\\nin levels 1 to 5") && Play.Shows("\"OK\""));
		Play.Do("tap ShowChallengeBox(Clone)/Bottom/ButtonPlay");
		Play.Until(() => nG.state == "MapScreen", 3f);
		Engine.Run(1f);
		Assert.Equal(LevelPlayer.Off, Find<LevelPlayer>().gameState);
		Assert.Equal(5, Find<Diploma>().numDiplomas);
	}
}
