using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds the level being played and makes the levels. Numbered levels (0, 1 to 150 and the genius
/// levels -1 to -30) are made by the same generators the challenges use, seeded by the level
/// number, so a level comes out the same every time. The tutorial levels 300000 to 300023 are
/// fixed boards that go with the steps in Tutorial.cs.
/// </summary>
public class LevelManager : MonoBehaviour {

	// Map codes held in levelMap. Squares in play are CAPTURE and above; a blocked square opens to
	// its open type (BLOCK to CAPTURE, BLOCKCOLLECT to COLLECT, BLOCKTARGET to TARGET).
	public enum level {
		NONE = -4,
		BLOCKTARGET = -3,
		BLOCKCOLLECT = -2,
		BLOCK = -1,
		CAPTURE = 0,
		COLLECT = 1,
		TARGET = 2
	};

	// Values of challengeType. The V_ kinds also need cGradeScore to win.
	public enum challenge {
		C_CHALLENGE = 0,
		C_CAPTURE = 1,
		C_COLLECT = 2,
		C_CAPTUREXY = 3,
		V_CHALLENGE = 4,
		V_CAPTURE = 5,
		V_COLLECT = 6
	};

	private const int maxSize = 9;
	// Most squares a generated level asks for, so a level doesn't drag on
	private const int mostToMake = 20;

	private const int Easy = 0;
	private const int Hard = 2;

	private const int addOperator = 0;
	private const int subtractOperator = 1;
	private const int multiplyOperator = 2;
	private const int divideOperator = 3;
	private const int unlimitedOperatorCount = -1;

	// Levels at which each feature comes in (Tutorial.GetLevelForTutorial, ChallengeManager)
	private const int Value2Values = 4;
	private const int Matching = 16;
	private const int Value3 = 21;
	private const int Timed = 24;
	private const int Capture = 31;
	private const int HiScore = 36;
	private const int Collect = 46;
	private const int Explode = 61;
	private const int Mastering = 76;
	private const int BigNumbers = 91;
	private const int Multiply = 101;
	private const int Divide = 106;
	private const int BigScores = 121;
	private const int Elite = 136;

	private const int firstTutorialLevel = 300000;
	private const int firstHelperTutorialLevel = 300017;
	private const int lastTutorialLevel = 300023;

	//-----------
	public int levelWidth;
	public int levelHeight;
	public int[,] levelMap = new int[maxSize, maxSize];
	public int[,] levelValue = new int[maxSize, maxSize];
	public bool[,] levelDone = new bool[maxSize, maxSize];
	public int[,,] levelTarget = new int[maxSize, maxSize, 3];
	//-----------
	public int challengeType;
	public int[,] challengeNum = new int[3, 2];
	public int numNums;
	public int numCaptures;
	public int maxMoves;
	public int timer;
	//-----------
	public int operatorAdd;
	public int operatorSub;
	public int operatorMul;
	public int operatorDiv;
	public int[,] operatorInfo = new int[4, 2];
	public int numOperators;
	public int[,] powerOpInfo = new int[3, 2];
	public int numPowerOps;
	//-----------
	public bool[] allowedValues = new bool[10];
	public int chanceOfMultiplier;
	public int cGradeScore;
	public int aPlusGradeScore;

	public int[] scoreCPerLevel;
	public int[] scoreAPlusPerLevel;
	public int[] scoreCGeniusLevel;
	public int[] scoreAPlusGeniusLevel;

	// Set while a numbered level is made, so its board comes from the level number. Left null,
	// the generators use UnityEngine.Random as the challenges expect.
	private System.Random levelRandom;

	public void InitLevelManager(){
		scoreCPerLevel = new int[151];
		scoreAPlusPerLevel = new int[151];
		scoreCGeniusLevel = new int[31];
		scoreAPlusGeniusLevel = new int[31];
		// The grade tables hold what LoadLevel gives each level, so they are read off the levels.
		for (int n = 1; n <= 150; n++){
			MakeNumberedLevel(n);
			scoreCPerLevel[n] = cGradeScore;
			scoreAPlusPerLevel[n] = aPlusGradeScore;
		}
		for (int n = 1; n <= 30; n++){
			MakeNumberedLevel(-n);
			scoreCGeniusLevel[n] = cGradeScore;
			scoreAPlusGeniusLevel[n] = aPlusGradeScore;
		}
		LoadLevel(0);
	}

	/// <summary>
	/// Makes the whole level at once, before returning: board, goal, moves, timer, operators,
	/// helpers and grades, with nothing captured. Callers rely on it finishing in this call.
	/// </summary>
	public void LoadLevel(int n){
		if (n >= firstTutorialLevel && n <= lastTutorialLevel){
			MakeTutorialLevel(n);
		} else {
			MakeNumberedLevel(n);
		}
		// Level 0 (the attract mode) and the tutorials before the helper ones have no helpers.
		// The helper tutorials get the one helper Tutorial added just before this call.
		if (n == 0 || (n >= firstTutorialLevel && n < firstHelperTutorialLevel)){
			ClearPowerOps();
		} else {
			SetPowerOps();
		}
	}

	/// <summary>
	/// Loads the prize challenge that ChallengeManager holds for cM.currentPrizeChallenge.
	/// </summary>
	public void LoadChallenge(){
		ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
		ClearLevel();
		cM.PrepareChallengeForPlay();
		InitSpecificData();
		// The helpers in a challenge are the free ones handed out for it, one use each
		for (int i = 0; i < numPowerOps; i++){
			powerOpInfo[i, 1] = 1;
		}
	}

	/// <summary>
	/// Makes a level playable from the fields a caller has set (size, map, goal, moves, timer,
	/// operatorAdd to operatorDiv): operators, new numbers, targets, grades and helpers.
	/// allowedValues is left as the caller set it.
	/// </summary>
	public void InitSpecificData(){
		BuildOperators();
		FillBoard();
		SetGrades();
		SetPowerOps();
	}

	/// <summary>
	/// Works out the numbers that capture each square from the map as it is now. Slot 0 is the
	/// length of the square's run of squares along its row, slot 1 along its column. On value
	/// levels a length only counts when it is one of the numbers to make, and numbers above 9 can be
	/// made anywhere, so every square gets them all.
	/// </summary>
	public void InitLevelTargetValues(){
		bool valueLevel = (challengeType == (int)challenge.C_CHALLENGE || challengeType == (int)challenge.V_CHALLENGE);
		bool bigNumbers = valueLevel && numNums > 0 && challengeNum[0, 0] > 9;

		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				levelTarget[x, y, 0] = levelTarget[x, y, 1] = levelTarget[x, y, 2] = -1;
				if (levelMap[x, y] < (int)level.CAPTURE){
					// Not in play: it holds -1 like a gap, and LevelPlayer.Cascade captures any
					// square whose value is one of its targets, so its targets are -2
					levelTarget[x, y, 0] = levelTarget[x, y, 1] = levelTarget[x, y, 2] = -2;
					continue;
				}
				if (bigNumbers){
					for (int i = 0; i < numNums && i < 3; i++){
						levelTarget[x, y, i] = challengeNum[i, 0];
					}
				} else {
					int row = Run(x, y, 1, 0);
					int column = Run(x, y, 0, 1);
					if (!valueLevel || IsNumberToMake(row)){
						levelTarget[x, y, 0] = row;
					}
					if (!valueLevel || IsNumberToMake(column)){
						levelTarget[x, y, 1] = column;
					}
				}
			}
		}
	}

	//-------------------------------------------------------------------------------------------
	// Values: 0 to 99, -1 for a gap. 100 and up carry a multiplier: value + 100 * (multiplier - 1),
	// so adding 100 to a plain value gives x2, and x9 is the most there is.

	public int GetValue(int x, int y){
		if (levelValue[x, y] < 0){
			return -1;
		}
		return levelValue[x, y] % 100;
	}

	public int GetMultiplier(int x, int y){
		if (levelValue[x, y] < 100){
			return 1;
		}
		return levelValue[x, y] / 100 + 1;
	}

	public void SetMultiplier(int x, int y, int m){
		int v = GetValue(x, y);
		// A gap has nothing to carry a multiplier
		if (v < 0){
			return;
		}
		if (m < 1){
			m = 1;
		}
		if (m > 9){
			m = 9;
		}
		levelValue[x, y] = v + (m - 1) * 100;
	}

	//-------------------------------------------------------------------------------------------
	// The board

	/// <summary>
	/// Squares on the board, blocked ones included since they open during play.
	/// </summary>
	public int GetNumSquares(){
		int n = 0;
		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				if (levelMap[x, y] != (int)level.NONE){
					n++;
				}
			}
		}
		return n;
	}

	public bool HasAdjacentBlockedSquare(int x, int y){
		return NextTo(x, y, (int)level.BLOCKTARGET, (int)level.BLOCK);
	}

	public bool isLevelBlocked(){
		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				if (IsBlocked(x, y)){
					return true;
				}
			}
		}
		return false;
	}

	//-------------------------------------------------------------------------------------------
	// Operators. operatorInfo[i,0] is the type (0 add, 1 subtract, 2 multiply, 3 divide) and
	// operatorInfo[i,1] the uses left: -1 unlimited, 0 used up.

	/// <summary>
	/// Returns the next operator after current that still has uses, going round to current last.
	/// current -1 gives the first one. Returns -1 when none is left.
	/// </summary>
	public int FindDefaultActiveOperator(int current){
		for (int n = 0; n < numOperators; n++){
			int i = (current + 1 + n) % numOperators;
			if (OperatorActive(i)){
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the index of the only operator that still has uses, or -1 when more than one (or
	/// none) has.
	/// </summary>
	public int OnlyOneActiveRegularOperator(){
		if (GetNumActivePowerOps() != 1){
			return -1;
		}
		return FindDefaultActiveOperator(-1);
	}

	/// <summary>
	/// The number of operators that still have uses. LevelPlayer redoes a swipe with the other
	/// operator when there are two (AutoRedo, DisplayOfferRedo), so it counts the operators in
	/// operatorInfo and not the helpers.
	/// </summary>
	public int GetNumActivePowerOps(){
		int n = 0;
		for (int i = 0; i < numOperators; i++){
			if (OperatorActive(i)){
				n++;
			}
		}
		return n;
	}

	/// <summary>
	/// Returns the first helper slot with uses left, or -1.
	/// </summary>
	public int FindDefaultActivePowerOp(){
		for (int i = 0; i < numPowerOps; i++){
			if (powerOpInfo[i, 0] != -1 && powerOpInfo[i, 1] > 0){
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Adds operator type with count uses (-1 unlimited). An operator already there just gets the
	/// new count. operatorAdd to operatorDiv follow, so InitSpecificData makes the same set again.
	/// </summary>
	public void AddOperator(int type, int count){
		SetOperatorSetting(type, count);
		for (int i = 0; i < numOperators; i++){
			if (operatorInfo[i, 0] == type){
				operatorInfo[i, 1] = count;
				return;
			}
		}
		AddOperatorSetting(type, count);
	}

	/// <summary>
	/// Bought extra swipes: every operator can be used again, without limit.
	/// </summary>
	public void MakeOpsUnlimited(){
		for (int i = 0; i < numOperators; i++){
			operatorInfo[i, 1] = unlimitedOperatorCount;
			SetOperatorSetting(operatorInfo[i, 0], unlimitedOperatorCount);
		}
	}

	//-------------------------------------------------------------------------------------------
	// Generators. Each makes a new random level of its kind for the difficulty (0 easy, 1 medium,
	// 2 hard). Operators are left for the caller to choose (ChallengeManager sets operatorAdd to
	// operatorDiv, CustomFreeplay uses AddOperator), and the timer is 0 until MakeLevelTimed.

	/// <summary>
	/// A level of making numbers. bigNumbers makes numbers from 10 up, which count anywhere.
	/// Without matching the board is a rectangle whose sides are the numbers, so they count
	/// anywhere too; with matching the board has rows and columns of different lengths.
	/// </summary>
	public void MakeRandomValueChallenge(int numValues, int difficulty, bool bigNumbers, bool matching){
		int i;

		difficulty = StartRandomLevel((int)challenge.C_CHALLENGE, difficulty);
		numValues = Clamp(numValues, 1, 3);

		if (bigNumbers){
			MakeShape(BoardSide(difficulty), BoardSide(difficulty), false);
			int top = 20 + 10 * difficulty;
			for (i = 0; i < numValues; i++){
				AddNumberToMake(PickNewNumber(10, top));
			}
			for (i = 0; i < numNums; i++){
				challengeNum[i, 1] = 2 + difficulty + Roll(0, 2);
			}
			KeepNeedWithin(System.Math.Min(mostToMake, GetNumSquares() / 2));
			maxMoves = PerCapture(Need(), 50 - 5 * difficulty);
		} else {
			if (!matching && numValues <= 2){
				// Rows as long as one number and columns as long as the other
				int v1 = Roll(3, 6 + difficulty);
				int v2 = v1;
				if (numValues == 2){
					do {
						v2 = Roll(3, 6 + difficulty);
					} while (v2 == v1);
				}
				MakeShape(v1, v2, false);
				AddNumberToMake(v1);
				if (numValues == 2){
					AddNumberToMake(v2);
				}
			} else {
				int[] lengths = new int[maxSize + 1];
				int[] squares = new int[maxSize + 1];
				int numLengths = 0;
				// Tries a few shapes for one with enough different lengths
				for (int tries = 0; tries < 20; tries++){
					MakeShape(BoardSide(difficulty), BoardSide(difficulty), true);
					numLengths = RunLengths(lengths, squares);
					if (numLengths >= numValues){
						break;
					}
				}
				// Lengths that more squares lie in are picked more often
				for (i = 0; i < numValues && numLengths > 0; i++){
					int total = 0;
					for (int l = 0; l < numLengths; l++){
						total += squares[l];
					}
					int r = Roll(0, total);
					int pick = 0;
					while (r >= squares[pick]){
						r -= squares[pick];
						pick++;
					}
					AddNumberToMake(lengths[pick]);
					lengths[pick] = lengths[numLengths - 1];
					squares[pick] = squares[numLengths - 1];
					numLengths--;
				}
			}
			// Each number is asked for a share of the squares where it counts
			InitLevelTargetValues();
			for (i = 0; i < numNums; i++){
				int squares = SquaresFor(challengeNum[i, 0]);
				challengeNum[i, 1] = System.Math.Max(1, (squares * (28 + 6 * difficulty) + 50) / 100);
			}
			KeepNeedWithin(System.Math.Min(mostToMake, CapturableSquares() * 55 / 100));
			KeepNeedAtLeast(3 + difficulty);
			// Up to one more swipe a capture when few of the squares count
			int squaresInPlay = System.Math.Max(1, GetNumSquares());
			int sparse = 10 * (squaresInPlay - CapturableSquares()) / squaresInPlay;
			maxMoves = PerCapture(Need(), 25 - 3 * difficulty + sparse);
		}
		FillBoard();
		SetGrades();
	}

	/// <summary>
	/// A level of capturing a number of squares, anywhere.
	/// </summary>
	public void MakeRandomCaptureChallenge(int difficulty){
		difficulty = StartRandomLevel((int)challenge.C_CAPTURE, difficulty);
		MakeShape(BoardSide(difficulty), BoardSide(difficulty), Roll(0, 2) == 0);
		numCaptures = System.Math.Max(1, GetNumSquares() * (30 + 10 * difficulty + Roll(0, 10)) / 100);
		numCaptures = System.Math.Min(numCaptures, mostToMake);
		maxMoves = PerCapture(numCaptures, 16 - 2 * difficulty);
		FillBoard();
		SetGrades();
	}

	/// <summary>
	/// Makes the current capture level again with new numbers: fractionToCapture of its squares to
	/// capture, and swipeRatio moves (or seconds, on a timed level) for each capture.
	/// </summary>
	public void MakeRandomCaptureChallenge(float swipeRatio, float fractionToCapture){
		int squares = GetNumSquares();
		numCaptures = Clamp((int)(squares * fractionToCapture + 0.5f), 1, squares);
		int allowed = System.Math.Max(1, (int)(numCaptures * swipeRatio + 0.5f));
		if (timer > 0){
			timer = allowed;
		} else {
			maxMoves = allowed;
		}
		FillBoard();
		SetGrades();
	}

	/// <summary>
	/// A level of collecting ribbons: only the ribbon squares are captured.
	/// </summary>
	public void MakeRandomCollectChallenge(int difficulty){
		difficulty = StartRandomLevel((int)challenge.C_COLLECT, difficulty);
		MakeShape(BoardSide(difficulty), BoardSide(difficulty), Roll(0, 2) == 0);
		int ribbons = System.Math.Min(3 + difficulty + Roll(0, 2), GetNumSquares() / 3);
		numCaptures = MarkSquares((int)level.CAPTURE, (int)level.COLLECT, ribbons);
		maxMoves = PerCapture(numCaptures, 55 - 5 * difficulty);
		FillBoard();
		SetGrades();
	}

	/// <summary>
	/// Turns the current capture level into one of covering X squares: only those count, and on
	/// the easier levels a spare X or two is left over.
	/// </summary>
	public void MakeLevelTargetted(int difficulty){
		difficulty = ClampDifficulty(difficulty);
		int marked = MarkSquares((int)level.CAPTURE, (int)level.TARGET, 4 + 3 * difficulty + Roll(0, 3));
		numCaptures = System.Math.Max(1, marked - (Hard - difficulty));
		challengeType = (int)challenge.C_CAPTUREXY;
		// Covering given squares takes more swipes than capturing any
		maxMoves = PerCapture(numCaptures, 32 - 3 * difficulty);
		// Numbers and targets stay: an X is captured the same way as any square
		SetGrades();
	}

	/// <summary>
	/// Blocks some squares. A blocked square opens when a square next to it is captured. Each one
	/// keeps a square in play next to it, and on value levels every number still has somewhere it
	/// counts.
	/// </summary>
	public void MakeLevelBlocked(int difficulty){
		difficulty = ClampDifficulty(difficulty);
		int wanted = 2 + difficulty + Roll(0, 2);
		int placed = 0;
		List<int> cells = SquaresOfType(-1);

		while (placed < wanted && cells.Count > 0){
			int cell = TakeRandomSquare(cells);
			int x = cell / maxSize;
			int y = cell % maxSize;

			int old = levelMap[x, y];
			if (old == (int)level.COLLECT){
				levelMap[x, y] = (int)level.BLOCKCOLLECT;
			} else if (old == (int)level.TARGET){
				levelMap[x, y] = (int)level.BLOCKTARGET;
			} else {
				levelMap[x, y] = (int)level.BLOCK;
			}
			if (BlockFits(x, y)){
				placed++;
			} else {
				levelMap[x, y] = old;
			}
		}
		// Opening squares takes swipes too
		maxMoves += placed;
		FillBoard();
		SetGrades();
	}

	/// <summary>
	/// Gives the level a time limit instead of a swipe limit. maxMoves is kept.
	/// </summary>
	public void MakeLevelTimed(int difficulty){
		difficulty = ClampDifficulty(difficulty);
		int seconds = Need() * (9 - difficulty);
		timer = RoundTo5(Clamp(seconds, 20, 180));
		SetGrades();
	}

	/// <summary>
	/// Called by the loading screen each time it shows. The levels are made here from the level
	/// number, so there is no level data to download and nothing is fetched.
	/// </summary>
	public void RefreshCloudData(){
		Debug.Log("Levels are made on the device: no level data to refresh");
	}

	//-------------------------------------------------------------------------------------------
	// Numbered levels

	private void MakeNumberedLevel(int n){
		// Genius levels get seeds of their own, away from the normal levels
		levelRandom = new System.Random(n >= 0 ? n : 1000 - n);
		if (n == 0){
			MakeBaseLevel();
		} else {
			MakeLevelFromNumber(n);
		}
		levelRandom = null;
	}

	/// <summary>
	/// Level 0, played by the attract mode: plain squares, rows of 4, make ten 4's.
	/// </summary>
	private void MakeBaseLevel(){
		ClearLevel();
		MakeShape(4, 5, false);
		AddNumberToMake(4, 10);
		maxMoves = 30;
		operatorAdd = operatorSub = unlimitedOperatorCount;
		BuildOperators();
		FillBoard();
		SetGrades();
	}

	/// <summary>
	/// Levels 1 to 150 come in sections of 15, each going from easy to hard. A genius level -g is a
	/// harder take on level 5g, the last of the five levels that unlock it.
	/// </summary>
	private void MakeLevelFromNumber(int n){
		bool genius = n < 0;
		int lev = genius ? -n * 5 : n;
		int difficulty = genius ? Hard : ((lev - 1) % 15) / 5;
		int kind;
		bool bigNumbers = false;

		// What kind of level, from what the player has met by now
		if (lev == Capture){
			kind = (int)challenge.C_CAPTURE;
		} else if (lev == Collect){
			kind = (int)challenge.C_COLLECT;
		} else if (lev == Explode || lev == BigNumbers || lev == Multiply || lev == Divide){
			kind = (int)challenge.C_CHALLENGE;
		} else if (lev > Mastering){
			kind = Roll(0, 4);
		} else if (lev > Collect){
			kind = Roll(0, 3);
		} else if (lev > Capture){
			kind = Roll(0, 2);
		} else {
			kind = (int)challenge.C_CHALLENGE;
		}

		if (kind == (int)challenge.C_CHALLENGE && lev >= BigNumbers && lev != Divide){
			if (lev == BigNumbers || lev == Multiply){
				bigNumbers = true;
			} else if (lev < Divide){
				bigNumbers = Roll(0, 10) < 7;
			} else {
				bigNumbers = Roll(0, 10) < 4;
			}
		}

		if (kind == (int)challenge.C_CHALLENGE){
			int numValues;
			if (lev < Value2Values){
				numValues = 1;
			} else if (lev < Value3 || bigNumbers){
				numValues = Roll(1, 3);
			} else {
				numValues = Roll(1, 4);
			}
			MakeRandomValueChallenge(numValues, difficulty, bigNumbers, lev >= Matching);
		} else if (kind == (int)challenge.C_CAPTURE){
			MakeRandomCaptureChallenge(difficulty);
		} else if (kind == (int)challenge.C_COLLECT){
			MakeRandomCollectChallenge(difficulty);
		} else {
			MakeRandomCaptureChallenge(difficulty);
			MakeLevelTargetted(difficulty);
		}

		if (!bigNumbers && (lev == Explode || (lev > Explode && Roll(0, 10) < 4))){
			MakeLevelBlocked(difficulty);
		}

		if (genius){
			maxMoves = System.Math.Max(Need() + 2, maxMoves * 9 / 10);
		}

		// Operators: add and subtract, then multiply from 101 and divide from 106
		operatorAdd = operatorSub = unlimitedOperatorCount;
		operatorMul = operatorDiv = 0;
		if (lev >= Multiply && (bigNumbers || lev == Multiply || Roll(0, 2) == 0)){
			operatorMul = unlimitedOperatorCount;
		}
		if (lev >= Divide && (lev == Divide || Roll(0, 10) < 4)){
			operatorDiv = unlimitedOperatorCount;
		}
		bool limitedOperators = false;
		if (lev >= Elite && operatorMul == 0 && operatorDiv == 0 && Roll(0, 10) < 3){
			// A third of the swipes add, the rest subtract
			operatorAdd = maxMoves / 3;
			operatorSub = maxMoves - operatorAdd;
			limitedOperators = true;
		}

		if (!limitedOperators && operatorMul == 0 && operatorDiv == 0 && lev >= Timed){
			if (lev % 10 == 4 || (lev >= Elite && Roll(0, 10) < 3)){
				MakeLevelTimed(difficulty);
				if (genius){
					timer = System.Math.Max(20, RoundTo5(timer * 9 / 10));
				}
			}
		}

		// Some levels also need a score to win. Ribbons only score more with multipliers, which
		// drop in from the big scores levels on.
		bool scoreTarget = (lev > Mastering && lev < BigNumbers && Roll(0, 10) < 2)
			|| (lev >= BigScores && lev < Elite && Roll(0, 10) < 6)
			|| (lev >= Elite && Roll(0, 10) < 3);
		if (scoreTarget && challengeType != (int)challenge.C_CAPTUREXY && (challengeType != (int)challenge.C_COLLECT || lev >= BigScores)){
			challengeType += (int)challenge.V_CHALLENGE;
		}

		if (lev >= BigScores){
			chanceOfMultiplier = 8;
		} else if (genius && lev >= HiScore){
			chanceOfMultiplier = 5;
		}

		BuildOperators();
		SetGrades();
	}

	//-------------------------------------------------------------------------------------------
	// Tutorial levels. Boards are rows from the top (y 0) down; each square is "." for no square,
	// "b" for a blocked one, a number for a plain square, or "c" before the number for a ribbon.
	// The numbers go with the swipes and cascade numbers in Tutorial.cs, and no square starts on a
	// number that captures it.

	private void MakeTutorialLevel(int n){
		ClearLevel();
		operatorAdd = operatorSub = unlimitedOperatorCount;
		maxMoves = 10;

		switch (n){
			case 300000:
				// Each pointed swipe of steps 2-8 adds up to a 4 (step 7 makes a 2 first)
				SetBoard(new string[] {
					"1 1 3 2",
					"3 2 3 1",
					"1 2 2 3",
					"1 2 1 2" });
				AddNumberToMake(4, 5);
				operatorSub = 0;
				AllowOnly(1, 3);
				break;
			case 300001:
				// "Make five 4's", adding only
				SetBoard(new string[] {
					"2 2 1 3",
					"3 1 2 2",
					"1 3 1 1",
					"2 2 3 1" });
				AddNumberToMake(4, 5);
				operatorSub = 0;
				maxMoves = 12;
				AllowOnly(1, 3);
				break;
			case 300002:
				// Subtract is the last operator. Columns of 3 make 3 count everywhere: 7-4 at
				// (0,0) and 2 from 5 at (3,1), then "three more 3's"
				SetBoard(new string[] {
					"4 7 6 1",
					"8 5 2 5",
					"2 9 6 4" });
				AddNumberToMake(3, 5);
				maxMoves = 15;
				break;
			case 300003:
				// Scoring demos on row 2 and column 2; step 21 counts the goal as made
				SetBoard(new string[] {
					"2 8 6 4 1",
					"9 3 6 2 4",
					"6 6 3 1 7",
					"4 2 1 8 3",
					"1 7 7 3 2" });
				AddNumberToMake(5, 5);
				break;
			case 300004:
				// Rows of 2,3,3,5,3 and columns of 2,4,5,4,1. Steps 27-30 make a 5 in the column of
				// 5, a 5 in the row of 5, a 3 in a row of 3 and a 4 in the column of 4; step 31's 4
				// at (0,4) is in a row of 3 and a column of 2
				SetBoard(new string[] {
					". . 1 7 .",
					". 6 4 1 .",
					". 2 1 2 .",
					"2 3 6 3 2",
					"2 1 7 . ." });
				AddNumberToMake(5, 2);
				AddNumberToMake(3, 1);
				AddNumberToMake(4, 1);
				break;
			case 300005:
				// "two 2s two 3s and two 5s"
				SetBoard(new string[] {
					"1 4 7 1 6",
					"4 1 . 1 4",
					"1 2 2 . .",
					". 1 4 1 .",
					". . 1 3 ." });
				AddNumberToMake(2, 2);
				AddNumberToMake(3, 2);
				AddNumberToMake(5, 2);
				maxMoves = 20;
				break;
			case 300006:
				// (3,1) holds a 2 in a row of 4 and a column of 6; "capturing any 3 squares"
				SetBoard(new string[] {
					". 2 4 1 .",
					"1 2 7 2 .",
					"4 8 3 1 6",
					"2 1 4 7 2",
					". 3 1 5 1",
					". . 3 4 ." });
				challengeType = (int)challenge.C_CAPTURE;
				numCaptures = 3;
				maxMoves = 15;
				break;
			case 300007:
				// Blocked square at (2,1); 1+1 makes a 2 in the row of 2 beside it
				SetBoard(new string[] {
					"3 4 6 2 5",
					"4 3 b 1 1",
					"1 6 7 3 4" });
				AddNumberToMake(2, 1);
				maxMoves = 5;
				break;
			case 300008:
				// "Unblock squares and make a 3"
				SetBoard(new string[] {
					"2 5 1 4 2",
					"4 b 6 b 1",
					"1 7 2 5 4" });
				AddNumberToMake(3, 1);
				break;
			case 300009:
				// The ribbon at (2,1): 2+2 makes the 4 of its row
				SetBoard(new string[] {
					"1 5 6 2",
					"1 2 c2 2",
					"6 1 5 1" });
				challengeType = (int)challenge.C_COLLECT;
				numCaptures = 1;
				maxMoves = 5;
				break;
			case 300010:
				// "Try and win 3 ribbons"
				SetBoard(new string[] {
					"2 7 1 3 8",
					"4 c1 6 2 3",
					"1 3 8 c4 2",
					"c6 2 4 1 7",
					"3 9 2 6 c3" });
				challengeType = (int)challenge.C_COLLECT;
				numCaptures = 3;
				maxMoves = 15;
				break;
			case 300011:
				// 5 and 7 make a 12
				SetBoard(new string[] {
					"3 6 2 8",
					"1 4 5 2",
					"7 2 7 1",
					"2 9 3 6" });
				AddNumberToMake(12, 1);
				maxMoves = 5;
				break;
			case 300012:
				// "Try and make three 12's"
				SetBoard(new string[] {
					"4 8 3 9 2",
					"6 1 7 5 3",
					"2 9 4 8 6",
					"7 3 6 1 5",
					"5 2 8 4 9" });
				AddNumberToMake(12, 3);
				maxMoves = 15;
				break;
			case 300013:
				// Multiply is the second and last operator; 4x9 and 6x6 make 36
				SetBoard(new string[] {
					"2 3 7 1",
					"5 9 4 2",
					"8 1 6 6" });
				AddNumberToMake(36, 2);
				operatorSub = 0;
				operatorMul = unlimitedOperatorCount;
				maxMoves = 5;
				break;
			case 300014:
				// "Try to make three 36's"
				SetBoard(new string[] {
					"4 9 2 6 3",
					"6 1 8 4 7",
					"3 7 6 9 2",
					"9 2 4 1 6",
					"1 6 3 8 4" });
				AddNumberToMake(36, 3);
				operatorMul = unlimitedOperatorCount;
				maxMoves = 15;
				break;
			case 300015:
				// Divide is the third and last operator. 8/4, 6/3 and 7/3 each make a 2 in a row
				// or column of 2
				SetBoard(new string[] {
					". 8 4 .",
					"5 . 9 6",
					"1 3 7 3",
					". 7 1 ." });
				AddNumberToMake(2, 3);
				operatorSub = 0;
				operatorMul = unlimitedOperatorCount;
				operatorDiv = unlimitedOperatorCount;
				maxMoves = 5;
				break;
			case 300016:
				// "Try making three 2's using just DIVIDE"
				SetBoard(new string[] {
					". 9 4 .",
					"6 . 3 8",
					"7 3 5 1",
					". 4 9 ." });
				AddNumberToMake(2, 3);
				operatorAdd = operatorSub = 0;
				operatorDiv = unlimitedOperatorCount;
				maxMoves = 15;
				break;
			default:
				// Helper tutorials 300017-300023. Rows and columns of 5; Tutorial clears the goal
				// once the helper has been shown, and the spin's capture (300021) wins it.
				string[] rows = new string[] {
					"3 1 8 2 6",
					"7 4 2 9 1",
					"2 6 3 4 8",
					"9 1 7 3 2",
					"4 8 1 6 3" };
				if (n == 300019){
					// "this number 8" at (1,1), and more 8's to go with it
					rows[1] = "7 8 2 9 1";
				}
				if (n == 300023){
					// "the '4'" at (2,3), one short of its row of 5
					rows[3] = "9 1 4 3 2";
				}
				SetBoard(rows);
				challengeType = (int)challenge.C_CAPTURE;
				numCaptures = 1;
				break;
		}
		BuildOperators();
		ClearDone();
		InitLevelTargetValues();
		SetGrades();
	}

	private void SetBoard(string[] rows){
		levelHeight = rows.Length;
		levelWidth = rows[0].Split(' ').Length;
		levelMap = new int[levelWidth, levelHeight];
		ClearValues();
		for (int y = 0; y < levelHeight; y++){
			string[] squares = rows[y].Split(' ');
			for (int x = 0; x < levelWidth; x++){
				string s = squares[x];
				if (s == "."){
					levelMap[x, y] = (int)level.NONE;
				} else if (s == "b"){
					levelMap[x, y] = (int)level.BLOCK;
				} else if (s[0] == 'c'){
					levelMap[x, y] = (int)level.COLLECT;
					levelValue[x, y] = int.Parse(s.Substring(1));
				} else {
					levelMap[x, y] = (int)level.CAPTURE;
					levelValue[x, y] = int.Parse(s);
				}
			}
		}
	}

	private void AllowOnly(int low, int high){
		for (int v = 0; v < 10; v++){
			allowedValues[v] = (v >= low && v <= high);
		}
	}

	//-------------------------------------------------------------------------------------------
	// Helpers

	/// <summary>
	/// Copies the helpers chosen in PowerOpManager into the level's slots, with the uses owned.
	/// </summary>
	private void SetPowerOps(){
		PowerOpManager pOM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));

		ClearPowerOps();
		if (pOM == null || pOM.powerOpChosen == null){
			return;
		}
		for (int n = 0; n < pOM.powerOpChosen.Length && numPowerOps < 3; n++){
			if (pOM.powerOpChosen[n]){
				powerOpInfo[numPowerOps, 0] = n;
				powerOpInfo[numPowerOps, 1] = pOM.powerOpOwned[n];
				numPowerOps++;
			}
		}
	}

	private void ClearPowerOps(){
		numPowerOps = 0;
		for (int i = 0; i < 3; i++){
			powerOpInfo[i, 0] = -1;
			powerOpInfo[i, 1] = 0;
		}
	}

	//-------------------------------------------------------------------------------------------
	// Level parts

	/// <summary>
	/// Starts a new level with nothing in it: no goal, no operators, no timer, numbers 1 to 9.
	/// </summary>
	private void ClearLevel(){
		challengeType = (int)challenge.C_CHALLENGE;
		numNums = 0;
		for (int i = 0; i < 3; i++){
			challengeNum[i, 0] = challengeNum[i, 1] = 0;
		}
		numCaptures = 0;
		maxMoves = 0;
		timer = 0;
		operatorAdd = operatorSub = operatorMul = operatorDiv = 0;
		BuildOperators();
		AllowOnly(1, 9);
		chanceOfMultiplier = 0;
	}

	// Starts a generated level of a kind; returns the difficulty kept to easy, medium or hard
	private int StartRandomLevel(int kind, int difficulty){
		ClearLevel();
		challengeType = kind;
		return ClampDifficulty(difficulty);
	}

	/// <summary>
	/// Builds operatorInfo from operatorAdd to operatorDiv, in that order, leaving out those at 0.
	/// </summary>
	private void BuildOperators(){
		numOperators = 0;
		for (int i = 0; i < 4; i++){
			operatorInfo[i, 0] = -1;
			operatorInfo[i, 1] = 0;
		}
		AddOperatorSetting(addOperator, operatorAdd);
		AddOperatorSetting(subtractOperator, operatorSub);
		AddOperatorSetting(multiplyOperator, operatorMul);
		AddOperatorSetting(divideOperator, operatorDiv);
	}

	private void AddOperatorSetting(int type, int setting){
		if (setting == 0){
			return;
		}
		operatorInfo[numOperators, 0] = type;
		operatorInfo[numOperators, 1] = setting;
		numOperators++;
	}

	private void SetOperatorSetting(int type, int setting){
		if (type == addOperator){
			operatorAdd = setting;
		} else if (type == subtractOperator){
			operatorSub = setting;
		} else if (type == multiplyOperator){
			operatorMul = setting;
		} else if (type == divideOperator){
			operatorDiv = setting;
		}
	}

	private bool OperatorActive(int i){
		return operatorInfo[i, 0] >= 0 && operatorInfo[i, 1] != 0;
	}

	/// <summary>
	/// Nothing captured, targets worked out, and a new number in every square that is in play.
	/// A new number is never one that captures its square.
	/// </summary>
	private void FillBoard(){
		ClearDone();
		ClearValues();
		InitLevelTargetValues();
		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				if (levelMap[x, y] >= (int)level.CAPTURE){
					levelValue[x, y] = NewNumber(x, y);
				}
			}
		}
	}

	private int NewNumber(int x, int y){
		int[] pool = new int[10];
		int n = 0;
		for (int v = 0; v < 10; v++){
			if (allowedValues[v] && v != levelTarget[x, y, 0] && v != levelTarget[x, y, 1] && v != levelTarget[x, y, 2]){
				pool[n++] = v;
			}
		}
		if (n == 0){
			return Roll(1, 10);
		}
		return pool[Roll(0, n)];
	}

	private void ClearDone(){
		for (int x = 0; x < maxSize; x++){
			for (int y = 0; y < maxSize; y++){
				levelDone[x, y] = false;
			}
		}
	}

	// Squares not in play hold -1, so nothing falls out of them
	private void ClearValues(){
		for (int x = 0; x < maxSize; x++){
			for (int y = 0; y < maxSize; y++){
				levelValue[x, y] = -1;
			}
		}
	}

	/// <summary>
	/// A rectangle of plain squares. carve trims the rows from both ends so they are of different
	/// lengths; each row keeps 2 squares or more and touches the row above, and one row keeps the
	/// full width so no column is left empty.
	/// </summary>
	private void MakeShape(int w, int h, bool carve){
		levelWidth = Clamp(w, 2, maxSize);
		levelHeight = Clamp(h, 2, maxSize);
		levelMap = new int[levelWidth, levelHeight];
		if (!carve || levelWidth < 3){
			return;
		}
		int fullRow = Roll(0, levelHeight);
		int lastLeft = 0;
		int lastRight = levelWidth - 1;
		for (int y = 0; y < levelHeight; y++){
			int left = 0;
			int right = levelWidth - 1;
			if (y != fullRow){
				left = Roll(0, levelWidth / 2);
				right = levelWidth - 1 - Roll(0, levelWidth / 2);
				if (y > 0){
					if (left > lastRight){
						left = lastRight;
					}
					if (right < lastLeft){
						right = lastLeft;
					}
				}
				if (right - left < 1){
					if (right < levelWidth - 1){
						right++;
					} else {
						left--;
					}
				}
			}
			for (int x = 0; x < levelWidth; x++){
				if (x < left || x > right){
					levelMap[x, y] = (int)level.NONE;
				}
			}
			lastLeft = left;
			lastRight = right;
		}
	}

	// 4 to 6 squares on easy levels, up to 6 to 8 on hard ones
	private int BoardSide(int difficulty){
		return Roll(4 + difficulty, 7 + difficulty);
	}

	// Length of the run of squares in play through (x,y): along its row for dx 1, its column for dy 1
	private int Run(int x, int y, int dx, int dy){
		int n = 1;
		for (int i = 1; HasCode(x - i * dx, y - i * dy, (int)level.CAPTURE, (int)level.TARGET); i++){
			n++;
		}
		for (int i = 1; HasCode(x + i * dx, y + i * dy, (int)level.CAPTURE, (int)level.TARGET); i++){
			n++;
		}
		return n;
	}

	/// <summary>
	/// Fills lengths with the run lengths of 2 and up that 3 squares or more lie in, and squares
	/// with how many lie in each; returns how many lengths.
	/// </summary>
	private int RunLengths(int[] lengths, int[] squares){
		int[] squaresIn = new int[maxSize + 1];
		int n = 0;
		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				if (levelMap[x, y] >= (int)level.CAPTURE){
					int row = Run(x, y, 1, 0);
					int column = Run(x, y, 0, 1);
					squaresIn[row]++;
					if (column != row){
						squaresIn[column]++;
					}
				}
			}
		}
		for (int l = 2; l <= maxSize; l++){
			if (squaresIn[l] >= 3){
				lengths[n] = l;
				squares[n] = squaresIn[l];
				n++;
			}
		}
		return n;
	}

	private bool IsNumberToMake(int v){
		for (int i = 0; i < numNums; i++){
			if (challengeNum[i, 0] == v){
				return true;
			}
		}
		return false;
	}

	private void AddNumberToMake(int v){
		AddNumberToMake(v, 1);
	}

	private void AddNumberToMake(int v, int count){
		if (numNums >= 3){
			return;
		}
		challengeNum[numNums, 0] = v;
		challengeNum[numNums, 1] = count;
		numNums++;
	}

	// A number from low up to (not including) high that is not already one to make
	private int PickNewNumber(int low, int high){
		int v;
		do {
			v = Roll(low, high);
		} while (IsNumberToMake(v));
		return v;
	}

	// Squares in play where v captures
	private int SquaresFor(int v){
		int n = 0;
		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				if (levelMap[x, y] >= (int)level.CAPTURE && (levelTarget[x, y, 0] == v || levelTarget[x, y, 1] == v || levelTarget[x, y, 2] == v)){
					n++;
				}
			}
		}
		return n;
	}

	private int CapturableSquares(){
		int n = 0;
		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				if (levelMap[x, y] >= (int)level.CAPTURE && (levelTarget[x, y, 0] != -1 || levelTarget[x, y, 1] != -1 || levelTarget[x, y, 2] != -1)){
					n++;
				}
			}
		}
		return n;
	}

	// Lowers the biggest counts until the numbers to make add up to no more than most
	private void KeepNeedWithin(int most){
		most = System.Math.Max(most, numNums);
		while (Need() > most){
			int biggest = 0;
			for (int i = 1; i < numNums; i++){
				if (challengeNum[i, 1] > challengeNum[biggest, 1]){
					biggest = i;
				}
			}
			if (challengeNum[biggest, 1] <= 1){
				return;
			}
			challengeNum[biggest, 1]--;
		}
	}

	// Raises counts, where there are squares for them, until the numbers to make add up to least
	private void KeepNeedAtLeast(int least){
		bool raised = true;
		while (Need() < least && raised){
			raised = false;
			for (int i = 0; i < numNums && Need() < least; i++){
				if (challengeNum[i, 1] < SquaresFor(challengeNum[i, 0]) / 2){
					challengeNum[i, 1]++;
					raised = true;
				}
			}
		}
	}

	// Squares the player has to capture to win
	private int Need(){
		if (challengeType == (int)challenge.C_CHALLENGE || challengeType == (int)challenge.V_CHALLENGE){
			int n = 0;
			for (int i = 0; i < numNums; i++){
				n += challengeNum[i, 1];
			}
			return n;
		}
		return numCaptures;
	}

	// Swipes for a number of captures at tenths of a swipe each, with 2 to spare
	private int PerCapture(int captures, int tenths){
		return (captures * tenths + 9) / 10 + 2;
	}

	/// <summary>
	/// Marks up to count squares of type from as type to, at random; returns how many.
	/// </summary>
	private int MarkSquares(int from, int to, int count){
		List<int> cells = SquaresOfType(from);
		int marked = 0;
		while (marked < count && cells.Count > 0){
			int cell = TakeRandomSquare(cells);
			levelMap[cell / maxSize, cell % maxSize] = to;
			marked++;
		}
		return marked;
	}

	// Squares of a map type as x * 9 + y; type -1 lists every square in play
	private List<int> SquaresOfType(int type){
		List<int> cells = new List<int>();
		for (int x = 0; x < levelWidth; x++){
			for (int y = 0; y < levelHeight; y++){
				if ((type == -1 && levelMap[x, y] >= (int)level.CAPTURE) || (type != -1 && levelMap[x, y] == type)){
					cells.Add(x * maxSize + y);
				}
			}
		}
		return cells;
	}

	// Takes one of the listed squares out at random
	private int TakeRandomSquare(List<int> cells){
		int pick = Roll(0, cells.Count);
		int cell = cells[pick];
		cells[pick] = cells[cells.Count - 1];
		cells.RemoveAt(cells.Count - 1);
		return cell;
	}

	private bool IsBlocked(int x, int y){
		return HasCode(x, y, (int)level.BLOCKTARGET, (int)level.BLOCK);
	}

	// Whether (x,y) is on the board with a map code from low to high
	private bool HasCode(int x, int y, int low, int high){
		return x >= 0 && x < levelWidth && y >= 0 && y < levelHeight && levelMap[x, y] >= low && levelMap[x, y] <= high;
	}

	// Whether a square beside (x,y) has a map code from low to high
	private bool NextTo(int x, int y, int low, int high){
		return HasCode(x - 1, y, low, high) || HasCode(x + 1, y, low, high) || HasCode(x, y - 1, low, high) || HasCode(x, y + 1, low, high);
	}

	/// <summary>
	/// A block just put at (x,y) must have a square in play next to it, leave 4 squares in play,
	/// and on value levels leave enough squares for each number to be made as often as asked.
	/// </summary>
	private bool BlockFits(int x, int y){
		if (!NextTo(x, y, (int)level.CAPTURE, (int)level.TARGET) || SquaresOfType(-1).Count < 4){
			return false;
		}
		if (challengeType == (int)challenge.C_CHALLENGE || challengeType == (int)challenge.V_CHALLENGE){
			InitLevelTargetValues();
			for (int i = 0; i < numNums; i++){
				if (SquaresFor(challengeNum[i, 0]) * 55 / 100 < challengeNum[i, 1]){
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// C is 75 points for each square to capture. Where C is also the score to win, it asks for
	/// line scores too: more where same numbers sit side by side, and on ribbon levels, where only
	/// ribbons score, one ribbon's worth more (a multiplier). A+ adds the line scores and the bonus
	/// for swipes or seconds left.
	/// </summary>
	private void SetGrades(){
		int need = System.Math.Max(1, Need());
		if (challengeType == (int)challenge.V_CHALLENGE && challengeNum[0, 0] <= 9){
			cGradeScore = 125 * need;
		} else if (challengeType == (int)challenge.V_CHALLENGE || challengeType == (int)challenge.V_CAPTURE){
			cGradeScore = 100 * need;
		} else if (challengeType == (int)challenge.V_COLLECT){
			cGradeScore = 75 * need + 75;
		} else {
			cGradeScore = 75 * need;
		}
		int bonus;
		if (timer > 0){
			bonus = timer * 10 / 3;
		} else {
			bonus = maxMoves * 50 / 3;
		}
		cGradeScore = RoundTo5(cGradeScore);
		aPlusGradeScore = RoundTo5(cGradeScore * 2 + 100 * need + bonus);
	}

	private int RoundTo5(int n){
		return (n / 5) * 5;
	}

	private int ClampDifficulty(int difficulty){
		return Clamp(difficulty, Easy, Hard);
	}

	private int Clamp(int n, int low, int high){
		if (n < low){
			return low;
		}
		if (n > high){
			return high;
		}
		return n;
	}

	// min up to (not including) max, from the level number while a numbered level is made
	private int Roll(int min, int max){
		if (max <= min){
			return min;
		}
		if (levelRandom != null){
			return levelRandom.Next(min, max);
		}
		return Random.Range(min, max);
	}
}
