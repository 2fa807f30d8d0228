using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Starts the game through the player's scene table and plays it through the player's touch device,
// as the program does. Shared by the job tests.
public static class Play {

	/// <summary>
	/// A fresh start on a new PlayerPrefs file. seed may write the progress a job starts from
	/// (e.g. levelReached, seenIntro, tutorialDone) before the scene comes up; nothing that is
	/// bought is ever seeded. prefsFile starts on that file instead (see Restart).
	/// </summary>
	public static NumbersGameMain Start(Action seed = null, string prefsFile = null){
		Engine.Reset();
		// A start is a new run of the app: the billing controller that Purchaser keeps in a static
		// (and whose listener is the last run's Purchaser) goes with the old run.
		typeof(Purchaser).GetField("m_StoreController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		PrefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		PlayerPrefs.UseFile(PrefsFile);
		if (seed != null) seed();
		Scene.Build();
		return UnityEngine.Object.FindObjectOfType<NumbersGameMain>();
	}

	/// <summary>Progress of a player who has seen the intro and done the basic tutorial.</summary>
	public static void Reached(int levelReached){
		PlayerPrefsX.SetBool("seenIntro", true);
		bool[] done = new bool[50];
		done[0] = done[1] = true;
		PlayerPrefsX.SetBoolArray("tutorialDone", done);
		PlayerPrefs.SetInt("levelReached", levelReached);
		PlayerPrefs.SetString("localVersion", Application.version);
	}

	/// <summary>Starts at levelReached (more may seed further progress) and taps PLAY, then waits for the level wall.</summary>
	public static NumbersGameMain ToWall(int levelReached, Action more = null){
		NumbersGameMain nG = Start(() => { Reached(levelReached); if (more != null) more(); });
		TapPlay();
		return OnWall(nG);
	}

	/// <summary>The PlayerPrefs file of the last start.</summary>
	public static string PrefsFile;

	/// <summary>
	/// A new run of the app on the saved progress of the last start, up to its tap on PLAY. seed may
	/// set the services again (the sign-in account, the cloud), as the start does.
	/// </summary>
	public static NumbersGameMain Relaunch(Action seed = null){
		NumbersGameMain nG = Start(seed, PrefsFile);
		TapPlay();
		return nG;
	}

	/// <summary>Relaunch, then on to the level wall.</summary>
	public static NumbersGameMain Restart(Action seed = null){
		return OnWall(Relaunch(seed));
	}

	/// <summary>Waits for the title's PLAY and taps it.</summary>
	public static void TapPlay(){
		Until(() => Shows("PLAY"), 10f);
		Engine.Run(1.5f);			// past level 5 the like button slides in first; PLAY takes taps after it
		Do("tap ButtonWide(Clone)");
	}

	static NumbersGameMain OnWall(NumbersGameMain nG){
		Until(() => nG.state == "MapScreen", 20f);
		Engine.Run(2f);
		return nG;
	}

	/// <summary>From the wall: taps level n's tile (genius level -n's for n below 0), then its challenge box's play button.</summary>
	public static void PlayLevel(NumbersGameMain nG, int n){
		Do(n > 0 ? "tap WallLevel1(Clone)#" + n : "tap GeniusLevel(Clone)#" + -n);
		Until(() => nG.state == "ShowLevelChallenge", 5f);
		Do("tap ShowChallengeBox(Clone)/Bottom/ButtonPlay");
	}

	/// <summary>From the end of a won level: the report card's continue, then the friend progress box's.</summary>
	public static void PastReportCard(NumbersGameMain nG){
		Until(() => nG.state == "ResultWin", 20f);
		Do("tap ReportCardNew(Clone)/ButtonContinue");
		Until(() => nG.state == "FriendProgress", 10f);
		Do("tap FriendProgress(Clone)/ButtonContinue");
	}

	/// <summary>The options page, from the status bar's button.</summary>
	public static void OpenOptions(){
		Do("tap StatusBar/Options");
		Engine.Run(1f);
	}

	/// <summary>Waits for a message box with this title and taps one of its buttons (1 or 2).</summary>
	public static void Answer(string title, int button = 1){
		Until(() => Shows(title), 15f);
		Engine.Run(0.5f);
		Do("tap MessageBox(Clone)/Button" + (button == 1 ? "One" : "Two"));
		Engine.Run(0.5f);
	}

	/// <summary>
	/// A swipe: square (x, y) of the board dragged onto (x2, y2), operator op tapped first when it is
	/// not the chosen one (-1 leaves the operator as it is).
	/// </summary>
	public static void Swipe(int x, int y, int x2, int y2, int op = -1){
		LevelDisplayer lD = UnityEngine.Object.FindObjectOfType<LevelDisplayer>();
		if (op >= 0 && op != UnityEngine.Object.FindObjectOfType<LevelPlayer>().currentOperator) Device.Tap(Device.ScreenPoint(lD.operatorDisplayObjects[op]));
		Device.Drag(Device.ScreenPoint(lD.squareDisplayObject[x, y]), Device.ScreenPoint(lD.squareDisplayObject[x2, y2]));
	}

	/// <summary>One device command; fails the test if the program would stop.</summary>
	public static void Do(string command){
		Assert.True(Device.Do(command, TextWriter.Null, TextWriter.Null), command);
	}

	/// <summary>True when a visible text on the screen holds s.</summary>
	public static bool Shows(string s){
		return Device.Screen().Any(line => line.Contains("text \"") && line.Contains(s));
	}

	/// <summary>Runs frames until done holds, or fails after that much game time.</summary>
	public static void Until(Func<bool> done, float seconds){
		for (float t = 0f; !done(); t += 1f / 60f) {
			Assert.True(t < seconds, "timed out");
			Assert.Empty(Engine.exceptions);
			Engine.Frame();
		}
	}

	/// <summary>
	/// Plays the board that is up to its end as a player would, reading the numbers and targets off
	/// it (Swipe): to win, or to lose. Message boxes on the way are closed with their first button.
	/// </summary>
	public static void PlayOut(bool win){
		LevelPlayer lP = UnityEngine.Object.FindObjectOfType<LevelPlayer>();
		for (int i = 0; i < 400 && lP.gameState != LevelPlayer.Finished && lP.gameState != LevelPlayer.Off; i++) {
			if (lP.gameState == LevelPlayer.Running) Assert.True(Move(win), "no swipe to make");
			else if (Device.Find("MessageBox(Clone)/ButtonOne") != null) Do("tap MessageBox(Clone)/ButtonOne");
			else Engine.Run(0.25f);
		}
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>The four neighbours' steps: up, down, left, right.</summary>
	public static readonly int[] dx = {0, 0, -1, 1}, dy = {-1, 1, 0, 0};

	/// <summary>What an operator of this type (LevelPlayer.CombineNumbers: 0 add, 1 subtract, 2 multiply, 3 divide) makes of a and b; -1 when it can't.</summary>
	public static int Result(int type, int a, int b){
		if (a < 0 || b < 0) return -1;
		int r = type == 0 ? a + b : type == 1 ? Math.Abs(a - b) : type == 2 ? a * b : (a == 0 || b == 0 ? -1 : Math.Max(a, b) / Math.Min(a, b));
		return r > 99 ? -1 : r;
	}

	/// <summary>True when r is one of square (x, y)'s targets, the numbers that capture it.</summary>
	public static bool Hits(LevelManager lM, int x, int y, int r){
		return r >= 0 && (r == lM.levelTarget[x, y, 0] || r == lM.levelTarget[x, y, 1] || r == lM.levelTarget[x, y, 2]);
	}

	/// <summary>On the board, in play and not captured (swiping from or onto a captured square uncaptures it).</summary>
	public static bool Free(LevelManager lM, int x, int y){
		return x >= 0 && y >= 0 && x < lM.levelWidth && y < lM.levelHeight && lM.levelMap[x, y] >= 0 && !lM.levelDone[x, y];
	}

	// Could a next swipe capture with v at (px, py), the square at (sx, sy) unknown?
	static bool SetsUp(LevelManager lM, int type, int px, int py, int v, int sx, int sy){
		for (int d = 0; d < 4; d++) {
			int mx = px + dx[d], my = py + dy[d];
			if (!Free(lM, mx, my) || (mx == sx && my == sy)) continue;
			int w = lM.GetValue(mx, my);
			if ((v > 0 && Hits(lM, mx, my, Result(type, v, w))) || (w > 0 && Hits(lM, px, py, Result(type, w, v)))) return true;
		}
		return false;
	}

	// What a square of value v counts towards the goal as it is captured (sign 1) or freed (-1),
	// as LevelPlayer.CaptureSquare and UnCaptureSquare count it; then what is still missing.
	static void Count(LevelManager lM, int[] done, int x, int y, int v, int sign){
		if (lM.challengeType == 0 || lM.challengeType == 4) {
			for (int i = 0; i < lM.numNums; i++) if (v == lM.challengeNum[i, 0]) done[i] += sign;
		} else if (lM.challengeType != 3 || lM.levelMap[x, y] == 2) done[0] += sign;
	}

	static int Missing(LevelManager lM, int[] done){
		if (lM.challengeType != 0 && lM.challengeType != 4) return Math.Max(0, lM.numCaptures - done[0]);
		int n = 0;
		for (int i = 0; i < lM.numNums; i++) n += Math.Max(0, lM.challengeNum[i, 1] - done[i]);
		return n;
	}

	// One swipe, the operator chosen first when another one serves better: to win, the one that
	// brings the goal nearest (then one that sets a capture up); to lose, one that captures
	// nothing. False when none can be made.
	static bool Move(bool win){
		LevelManager lM = UnityEngine.Object.FindObjectOfType<LevelManager>();
		LevelPlayer lP = UnityEngine.Object.FindObjectOfType<LevelPlayer>();
		int[] best = null;
		int bestScore = int.MinValue;
		int missing = Missing(lM, lP.doneNum);
		for (int op = 0; op < lM.numOperators; op++) {
			if (lM.operatorInfo[op, 1] == 0) continue;
			int type = lM.operatorInfo[op, 0];
			for (int x = 0; x < lM.levelWidth; x++) for (int y = 0; y < lM.levelHeight; y++) {
				int a = lM.GetValue(x, y);
				if (lM.levelMap[x, y] < 0 || a <= 0 || (!win && lM.levelDone[x, y])) continue;
				for (int d = 0; d < 4; d++) {
					int nx = x + dx[d], ny = y + dy[d];
					if (nx < 0 || ny < 0 || nx >= lM.levelWidth || ny >= lM.levelHeight || lM.levelMap[nx, ny] < 0) continue;
					int b = lM.GetValue(nx, ny);
					int r = Result(type, a, b);
					if (r < 0 || (!win && lM.levelDone[nx, ny])) continue;
					int score;
					if (win) {
						int[] done = (int[])lP.doneNum.Clone();
						if (lM.levelDone[x, y]) Count(lM, done, x, y, a, -1);
						if (lM.levelDone[nx, ny]) Count(lM, done, nx, ny, b, -1);
						if (Hits(lM, nx, ny, r)) Count(lM, done, nx, ny, r, 1);
						score = (missing - Missing(lM, done)) * 100 + (SetsUp(lM, type, nx, ny, r, x, y) ? 10 : 0)
							- (lM.levelDone[x, y] ? 5 : 0) - (lM.levelDone[nx, ny] ? 5 : 0);		// a capture undone is a swipe lost
					} else {
						score = Hits(lM, nx, ny, r) ? -100 : SetsUp(lM, type, nx, ny, r, x, y) ? -10 : 0;
					}
					score = score * 2 + (op == lP.currentOperator ? 1 : 0);
					if (score > bestScore) { bestScore = score; best = new[] { op, x, y, nx, ny }; }
				}
			}
		}
		if (best == null) return false;
		Swipe(best[1], best[2], best[3], best[4], best[0]);
		Until(() => !lP.amCascading, 10f);
		return true;
	}
}
