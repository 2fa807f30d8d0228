/*
 * Tests LevelManager by itself, with no scene around it: each test resets the engine, makes a
 * fresh manager, then loads fixed levels or runs the random generators and checks the board that
 * results. AssertPlayable holds the shape and value rules that every loaded or generated board
 * must keep. CapturableSquares and Count tally squares by target or by map code for the generator
 * checks. No state is kept between tests, since each one builds its own manager.
 */
using System;
using UnityEngine;
using Xunit;

public class LevelManagerTests {

	/// <summary>
	/// Every test starts here, so InitLevelManager always runs before any LoadLevel, generator or
	/// value call made on the manager.
	/// </summary>
	static LevelManager MakeLevelManager() {
		Engine.Reset();
		LevelManager lM = new GameObject().AddComponent<LevelManager>();
		lM.InitLevelManager();
		return lM;
	}

	/// <summary>
	/// Counts squares in play (map code 0 or more) with a target in slot 0 or 1; slot 2 is not
	/// looked at. On a 4x4 value board without matching, every square has both targets, giving 16.
	/// </summary>
	static int CapturableSquares(LevelManager lM) {
		int n = 0;
		for (int x = 0; x < lM.levelWidth; x++)
			for (int y = 0; y < lM.levelHeight; y++)
				if (lM.levelMap[x, y] >= 0 && (lM.levelTarget[x, y, 0] != -1 || lM.levelTarget[x, y, 1] != -1))
					n++;
		return n;
	}

	/// <summary>
	/// Counts squares whose map code is exactly the given one; the tests use it with code 2 for
	/// targetted squares and code 1 for collect squares.
	/// </summary>
	static int Count(LevelManager lM, int code) {
		int n = 0;
		for (int x = 0; x < lM.levelWidth; x++)
			for (int y = 0; y < lM.levelHeight; y++)
				if (lM.levelMap[x, y] == code) n++;
		return n;
	}

	// What LevelPlayer, LevelDisplayer and Highlighter rely on for any level they are given
	static void AssertPlayable(LevelManager lM) {
		Assert.InRange(lM.levelWidth, 2, 9);
		Assert.InRange(lM.levelHeight, 2, 9);
		// The map arrays can be larger than the level, so only the first width by height cells are
		// checked.
		Assert.True(lM.levelMap.GetLength(0) >= lM.levelWidth && lM.levelMap.GetLength(1) >= lM.levelHeight);
		bool valueLevel = lM.challengeType == 0 || lM.challengeType == 4;
		// A value level whose first number is over 9 is exempt from the 1 to 9 target range below.
		bool bigNumbers = valueLevel && lM.challengeNum[0, 0] > 9;
		for (int x = 0; x < lM.levelWidth; x++) {
			for (int y = 0; y < lM.levelHeight; y++) {
				// Map codes run from -4 to 2; a square with a negative code is out of play and
				// must hold value -1.
				Assert.InRange(lM.levelMap[x, y], -4, 2);
				Assert.False(lM.levelDone[x, y]);
				if (lM.levelMap[x, y] < 0) {
					Assert.Equal(-1, lM.levelValue[x, y]);
					continue;
				}
				// GetValue leaves out any multiplier kept in the hundreds, so the plain number
				// itself must fall between 0 and 99.
				Assert.InRange(lM.GetValue(x, y), 0, 99);
				Assert.False(Play.Hits(lM, x, y, lM.GetValue(x, y)), "a square starts on its own target");
				for (int s = 0; s < 3; s++) {
					int t = lM.levelTarget[x, y, s];
					if (t != -1 && !bigNumbers) Assert.InRange(t, 1, 9);
				}
			}
		}
		// Value levels (types 0 and 4) need one to three numbers, each with a positive count;
		// every other type needs from one capture up to the number of capturable squares.
		if (valueLevel) {
			Assert.InRange(lM.numNums, 1, 3);
			for (int i = 0; i < lM.numNums; i++) Assert.True(lM.challengeNum[i, 1] > 0);
		} else {
			Assert.InRange(lM.numCaptures, 1, CapturableSquares(lM));
		}
		Assert.InRange(lM.numOperators, 1, 4);
		for (int i = 0; i < lM.numOperators; i++) {
			Assert.InRange(lM.operatorInfo[i, 0], 0, 3);
			// A count of -1 marks an operator with no limit, as MakeOpsUnlimited sets it further
			// down; any other count must be positive.
			Assert.True(lM.operatorInfo[i, 1] == -1 || lM.operatorInfo[i, 1] > 0);
		}
		Assert.True(lM.maxMoves > 0 && lM.timer >= 0);
		Assert.True(lM.cGradeScore > 0 && lM.aPlusGradeScore > lM.cGradeScore);
	}

	[Theory]
	[InlineData(1)]
	[InlineData(16)]
	[InlineData(46)]
	[InlineData(61)]
	[InlineData(91)]
	[InlineData(150)]
	[InlineData(-5)]
	[InlineData(-30)]
	[InlineData(300004)]
	[InlineData(300009)]
	public void LoadLevelGivesAPlayableBoardTheSameEachTime(int n) {
		LevelManager lM = MakeLevelManager();
		lM.LoadLevel(n);
		AssertPlayable(lM);
		// The copies let the second load be compared with the first.
		int[,] map = (int[,])lM.levelMap.Clone();
		int[,] values = (int[,])lM.levelValue.Clone();

		// A failed restore leaves timer at -1 and some squares captured: loading again starts afresh
		lM.timer = -1;
		lM.levelDone[0, 0] = true;
		lM.LoadLevel(n);
		Assert.Equal(map, lM.levelMap);
		Assert.Equal(values, lM.levelValue);
		Assert.False(lM.levelDone[0, 0]);
		Assert.True(lM.timer >= 0);
		// Grade tables are indexed by level number; genius levels are negative, so level -30 reads
		// entry 30.
		if (n > 0 && n <= 150) {
			Assert.Equal(lM.cGradeScore, lM.scoreCPerLevel[n]);
			Assert.Equal(lM.aPlusGradeScore, lM.scoreAPlusPerLevel[n]);
		}
		if (n < 0) {
			Assert.Equal(lM.cGradeScore, lM.scoreCGeniusLevel[-n]);
			Assert.Equal(lM.aPlusGradeScore, lM.scoreAPlusGeniusLevel[-n]);
		}
	}

	[Fact]
	public void FeaturesComeInAtTheirLevels() {
		LevelManager lM = MakeLevelManager();
		lM.LoadLevel(31);
		Assert.Equal(1, lM.challengeType);
		lM.LoadLevel(46);
		Assert.Equal(2, lM.challengeType);
		lM.LoadLevel(61);
		Assert.True(lM.isLevelBlocked());
		lM.LoadLevel(91);
		Assert.True(lM.challengeNum[0, 0] > 9);
		lM.LoadLevel(101);
		Assert.Equal(2, lM.operatorInfo[lM.numOperators - 1, 0]);
		lM.LoadLevel(106);
		Assert.Equal(3, lM.operatorInfo[lM.numOperators - 1, 0]);
		// Every level from 1 to 100 keeps exactly two operators; the third first comes in at 101.
		for (int n = 1; n < 101; n++) {
			lM.LoadLevel(n);
			Assert.Equal(2, lM.numOperators);
		}
	}

	[Fact]
	public void TutorialBoardsFitTheSteps() {
		LevelManager lM = MakeLevelManager();
		PowerOpManager pOM = new GameObject().AddComponent<PowerOpManager>();
		// The seven-entry arrays are set before AddTutorialPowerOp is called below.
		pOM.powerOpChosen = new bool[7];
		pOM.powerOpOwned = new int[7];

		// Step 2: (1,0) swiped right adds up to the 4 that captures (2,0); only add is there
		lM.LoadLevel(300000);
		Assert.Equal(1, lM.numOperators);
		Assert.Equal(4, lM.GetValue(1, 0) + lM.GetValue(2, 0));
		Assert.True(Play.Hits(lM, 2, 0, 4));
		Assert.Equal(0, lM.numPowerOps);
		// Steps 38-39: (3,1) holds 2, in a row of 4 and a column of 6
		lM.LoadLevel(300006);
		Assert.Equal(2, lM.GetValue(3, 1));
		Assert.Equal(4, lM.levelTarget[3, 1, 0]);
		Assert.Equal(6, lM.levelTarget[3, 1, 1]);
		// Step 50: 1+1 next to the block makes the 2 of its row
		lM.LoadLevel(300007);
		Assert.Equal(-1, lM.levelMap[2, 1]);
		Assert.True(lM.HasAdjacentBlockedSquare(3, 1));
		Assert.True(Play.Hits(lM, 3, 1, lM.GetValue(4, 1) + lM.GetValue(3, 1)));
		// Step 66: multiply is the last operator; step 73: divide is the last of 3
		lM.LoadLevel(300013);
		Assert.Equal(2, lM.operatorInfo[lM.numOperators - 1, 0]);
		lM.LoadLevel(300015);
		Assert.Equal(3, lM.numOperators);
		Assert.Equal(3, lM.operatorInfo[2, 0]);
		// Integer division: the value at (1,0) divided by the value at (2,0) must hit a target of
		// (2,0).
		Assert.True(Play.Hits(lM, 2, 0, lM.GetValue(1, 0) / lM.GetValue(2, 0)));

		// Helper tutorials get the helper Tutorial adds before loading
		pOM.AddTutorialPowerOp(0, 2);
		lM.LoadLevel(300017);
		Assert.Equal(1, lM.numPowerOps);
		Assert.Equal(0, lM.powerOpInfo[0, 0]);
		Assert.Equal(2, lM.powerOpInfo[0, 1]);
		Assert.True(lM.numOperators >= 2);
		// Step 114: PLUS-1 on the 4 at (2,3) makes a 5 that captures it
		lM.LoadLevel(300023);
		Assert.Equal(4, lM.GetValue(2, 3));
		Assert.True(Play.Hits(lM, 2, 3, 5));
	}

	[Fact]
	public void ValuesOf100AndUpCarryAMultiplier() {
		LevelManager lM = MakeLevelManager();
		lM.levelValue[0, 0] = 7;
		Assert.Equal(1, lM.GetMultiplier(0, 0));
		// The multiplier is kept in the hundreds: 7 at x3 is stored as 207, which is 7 + 100 × (3
		// − 1), and GetValue still reads 7.
		lM.SetMultiplier(0, 0, 3);
		Assert.Equal(207, lM.levelValue[0, 0]);
		Assert.Equal(7, lM.GetValue(0, 0));
		Assert.Equal(3, lM.GetMultiplier(0, 0));
		// A multiplier of 12 reads back as 9.
		lM.SetMultiplier(0, 0, 12);
		Assert.Equal(9, lM.GetMultiplier(0, 0));
		// Setting x1 removes the hundreds again, leaving the plain 7.
		lM.SetMultiplier(0, 0, 1);
		Assert.Equal(7, lM.levelValue[0, 0]);

		// LevelPlayer adds 100 to a new number for x2
		lM.levelValue[1, 0] = 99 + 100;
		Assert.Equal(99, lM.GetValue(1, 0));
		Assert.Equal(2, lM.GetMultiplier(1, 0));

		// A gap stays a gap
		lM.levelValue[2, 0] = -1;
		lM.SetMultiplier(2, 0, 2);
		Assert.Equal(-1, lM.GetValue(2, 0));
		Assert.Equal(1, lM.GetMultiplier(2, 0));
	}

	[Fact]
	public void FindDefaultActiveOperatorSkipsUsedUpOnes() {
		LevelManager lM = MakeLevelManager();
		lM.LoadLevel(106);
		Assert.Equal(3, lM.numOperators);
		// A start of -1 searches from the first operator.
		Assert.Equal(0, lM.FindDefaultActiveOperator(-1));
		Assert.Equal(3, lM.GetNumActivePowerOps());

		// A count of 0 marks an operator whose swipes are spent.
		lM.operatorInfo[0, 1] = 0;
		Assert.Equal(1, lM.FindDefaultActiveOperator(-1));
		// The next one after a spent operator, going round
		lM.operatorInfo[1, 1] = 0;
		Assert.Equal(2, lM.FindDefaultActiveOperator(1));
		// Returns the index of the one operator that still has swipes, and -1 once two or more do.
		Assert.Equal(2, lM.OnlyOneActiveRegularOperator());
		lM.operatorInfo[1, 1] = 4;
		Assert.Equal(1, lM.FindDefaultActiveOperator(2));
		Assert.Equal(-1, lM.OnlyOneActiveRegularOperator());

		lM.operatorInfo[1, 1] = lM.operatorInfo[2, 1] = 0;
		Assert.Equal(-1, lM.FindDefaultActiveOperator(-1));
		// Bought swipes bring them all back
		lM.MakeOpsUnlimited();
		Assert.Equal(0, lM.FindDefaultActiveOperator(-1));
		Assert.Equal(-1, lM.operatorInfo[0, 1]);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void GeneratorsMakeBoardsForTheirDifficulty(int difficulty) {
		LevelManager lM = MakeLevelManager();

		lM.MakeRandomValueChallenge(2, difficulty, false, false);
		// Without matching the sides are the numbers, so both count everywhere
		Assert.Equal(new[] { lM.levelWidth, lM.levelHeight }, new[] { lM.challengeNum[0, 0], lM.challengeNum[1, 0] });
		Assert.Equal(lM.levelWidth * lM.levelHeight, CapturableSquares(lM));
		Assert.Equal(0, lM.timer);

		lM.MakeRandomValueChallenge(3, difficulty, false, true);
		Assert.Equal(0, lM.challengeType);
		// Board sides grow with difficulty: difficulty 1 gives sides of 5 to 7.
		Assert.InRange(lM.levelWidth, 4 + difficulty, 6 + difficulty);
		Assert.InRange(lM.levelHeight, 4 + difficulty, 6 + difficulty);

		lM.MakeRandomValueChallenge(2, difficulty, true, true);
		// The range of numbers grows with difficulty: difficulty 2 allows 10 to 39.
		for (int i = 0; i < lM.numNums; i++) Assert.InRange(lM.challengeNum[i, 0], 10, 19 + 10 * difficulty);
		Assert.Equal(lM.challengeNum[0, 0], lM.levelTarget[0, 0, 0]);

		lM.MakeRandomCaptureChallenge(difficulty);
		Assert.Equal(1, lM.challengeType);
		int squares = lM.GetNumSquares();
		// Integer bounds: a 36-square board at difficulty 1 allows min(20, 14) = 14 up to 18
		// captures.
		Assert.InRange(lM.numCaptures, Math.Min(20, squares * (30 + 10 * difficulty) / 100), squares * (40 + 10 * difficulty) / 100);

		lM.MakeLevelTargetted(difficulty);
		Assert.Equal(3, lM.challengeType);
		// With 10 captures at difficulty 0 there must be 12 squares with code 2.
		Assert.Equal(lM.numCaptures + 2 - difficulty, Count(lM, 2));

		lM.MakeRandomCollectChallenge(difficulty);
		Assert.Equal(2, lM.challengeType);
		// Collect squares (code 1) number 3 + difficulty or 4 + difficulty, and that count becomes
		// the capture goal.
		Assert.InRange(Count(lM, 1), 3 + difficulty, 4 + difficulty);
		Assert.Equal(Count(lM, 1), lM.numCaptures);

		int moves = lM.maxMoves;
		lM.MakeLevelBlocked(difficulty);
		Assert.True(lM.isLevelBlocked());
		Assert.True(lM.maxMoves > moves);
		for (int x = 0; x < lM.levelWidth; x++)
			for (int y = 0; y < lM.levelHeight; y++)
				if (lM.levelMap[x, y] < 0 && lM.levelMap[x, y] > -4) {
					// Each blocked square with code -1 to -3 must touch a square in play; code -4
					// is exempt.
					bool nextToPlay = (x > 0 && lM.levelMap[x - 1, y] >= 0) || (x < lM.levelWidth - 1 && lM.levelMap[x + 1, y] >= 0)
						|| (y > 0 && lM.levelMap[x, y - 1] >= 0) || (y < lM.levelHeight - 1 && lM.levelMap[x, y + 1] >= 0);
					Assert.True(nextToPlay);
				}

		lM.MakeLevelTimed(difficulty);
		// The timer must be at least 20 and a multiple of 5.
		Assert.True(lM.timer >= 20 && lM.timer % 5 == 0);

		// Operators are the caller's to choose, as CustomFreeplay does
		Assert.Equal(0, lM.numOperators);
		lM.AddOperator(0, -1);
		lM.AddOperator(1, -1);
		// A second add does not raise numOperators; its count of 5 lands in operatorAdd instead.
		lM.AddOperator(0, 5);
		Assert.Equal(2, lM.numOperators);
		Assert.Equal(5, lM.operatorAdd);
		AssertPlayable(lM);
	}

	[Fact]
	public void TrainingRemakesACaptureLevelToItsRatios() {
		LevelManager lM = MakeLevelManager();
		lM.LoadLevel(31);
		int squares = lM.GetNumSquares();
		lM.MakeRandomCaptureChallenge(1.5f, 0.5f);
		// Counts are rounded by adding 0.5 and truncating: 30 squares × 0.5 gives 15 captures, and
		// 15 × 1.5 + 0.5 = 23 moves.
		Assert.Equal((int)(squares * 0.5f + 0.5f), lM.numCaptures);
		Assert.Equal((int)(lM.numCaptures * 1.5f + 0.5f), lM.maxMoves);
		// Remaking the challenge keeps the board's size.
		Assert.Equal(squares, lM.GetNumSquares());
	}
}
