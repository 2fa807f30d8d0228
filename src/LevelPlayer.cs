/*
 * Plays one level on a grid of numbered squares. Update runs a state machine over gameState: it
 * turns a swipe into CombineNumbers and watches for a win, running out of time or moves, a pause,
 * a redo, or a tutorial step. CombineNumbers merges the swiped value into its neighbour with the
 * chosen operator, or swaps the two values for a power op. It captures a square whose result hits
 * one of its targets, and Cascade then opens stuck cells, drops values down the columns, captures
 * new matches and scores lines. The per-move buffers newCaptures, squareScores, doneNum and
 * changedChallenge are shared: PrepForMove clears them, the capture and scoring methods fill them,
 * and the display calls read them. InitLevelPlayer must run first, then Reset or Restart.
 * RecordLastMove keeps the board from before each move for redo, and TakeSnapshot keeps the board
 * after it for the save in OnApplicationPause and ReloadSavedGame.
 */
using UnityEngine;
using System.Collections;
using System;

public class LevelPlayer : MonoBehaviour {
	/// <summary>
	/// Values for gameState. Update tests its blocks one after another in a single pass, so one
	/// frame can pass through more than one state; Off makes Update return at once.
	/// </summary>
	public const int Off = 0;
	public const int Running = 1;
	public const int Finished = 2;
	public const int Paused = 3;
	public const int OfferingRedo = 4;
	public const int Redoing = 5;
	public const int ExplainingRedo = 6;
	public const int AttractMode = 7;
	public const int Tutorial = 8;
	public const int WaitingOnTutorial = 9;

	/// <summary>
	/// Values for gameResult. Restart presets Lost, so any finish that isn't a win, a restart or a
	/// quit counts as a loss.
	/// </summary>
	public const int Won = 1;
	public const int Lost = 2;
	public const int Replay = 3;
	public const int Quit = 4;
	public const int WinA = 5;

	/// <summary>
	/// Codes in swipeDirection. CombineNumbers pairs the swiped square with the neighbour each one
	/// points at: up is y minus one, down y plus one, left x minus one, right x plus one.
	/// </summary>
	public const int swipeUp = 1;
	public const int swipeDown = 2;
	public const int swipeLeft = 3;
	public const int swipeRight = 4;

	/// <summary>
	/// Stored in each pooled SuicideBomb's type, so a floating score can be told apart from a
	/// collectable ribbon.
	/// </summary>
	public const int Score = 0;
	public const int Collectable = 1;

	/// <summary>
	/// Largest value a square may hold. An add or multiply above it is rejected through
	/// InvalidValueAlert, e.g. 60 + 45 = 105 fails.
	/// </summary>
	private const int maxValue = 99;
	/// <summary>
	/// Sizes of the two display pools. When every pooled object is busy, FireOffScore and
	/// FireOffCollectable show nothing for that event.
	/// </summary>
	private const int maxNumScoreObjects = 20;
	private const int maxNumCollectObjects = 5;

	/// <summary>
	/// Values of lM.challengeType. They decide how CaptureSquare and UnCaptureSquare move doneNum
	/// and what CheckLevelWon requires.
	/// </summary>
	private const int colourProgressChallenge = 0;
	private const int puzzleChallenge = 1;
	private const int goalSpaceChallenge = 2;
	private const int collectableProgressChallenge = 3;
	private const int compoundChallenge = 4;
	private const int fullChallenge = 5;
	private const int scoreGoalSpaceChallenge = 6;

	/// <summary>
	/// Kinds stored in lM.operatorInfo[op, 0]. undoOperator is instead compared with the slot index
	/// held in swipeOperator. unlimitedOperatorCount in operatorInfo[op, 1] keeps a count from ever
	/// being lowered.
	/// </summary>
	private const int addOperator = 0;
	private const int subtractOperator = 1;
	private const int multiplyOperator = 2;
	private const int divideOperator = 3;
	private const int undoOperator = 4;
	private const int unlimitedOperatorCount = -1;

	/// <summary>
	/// Values compared with pOM.status.
	/// </summary>
	private const int powerOpComplete = 0;
	private const int powerOpActivated = 1;
	private const int powerOpInProgress = 3;

	/// <summary>
	/// levelMap codes for stuck cells. CreateNewSquare opens them, turning -1 into 0, -2 into
	/// collectableBlockNum and -3 into 2. A cell with a negative code can't be the target of a
	/// swipe.
	/// </summary>
	private const int OpenToStuckCount0 = -1;
	private const int OpenToStuckCount1 = -2;
	private const int OpenToStuckCount2 = -3;
	private const int collectableBlockNum = 1;

	/// <summary>
	/// Effect indices passed to sM.PlayEffect.
	/// </summary>
	private const int disorder = 3;
	private const int bonusPointsFX = 4;
	private const int dropPop = 5;
	private const int alternateSFX = 6;
	private const int collectableFX = 7;
	private const int swoosh = 9;
	private const int soundScore = 12;
	private const int scoreFX = 16;

	/// <summary>
	/// Scene managers cached once by InitLevelPlayer. Nearly every method reads the board from lM
	/// and draws through lD.
	/// </summary>
	private LevelManager lM;
	private NumbersGameMain nG;
	private LevelDisplayer lD;
	private WorldCoords wC;
	private TextManager tM;
	private GoalManager gM;
	private Tutorial tU;
	private SoundManager sM;
	private PauseMenu pM;
	private ChallengeManager cM;
	private Highlighter hL;
	private PowerOpManager pOM;

	/// <summary>
	/// True while a move is being resolved. Update then skips the win and limit checks and ignores
	/// new swipes.
	/// </summary>
	public bool amCascading;
	private bool firstCascade;
	/// <summary>
	/// Clock for timed levels. timeToEndLevel is set on the first swipe. timePaused equal to
	/// DateTime.MinValue means the clock is running; any other value is the moment it stopped.
	/// </summary>
	public DateTime timeToEndLevel;
	public bool timerStarted;
	public DateTime timeFinished;
	public DateTime timePaused;

//-----------
	public int swipedX;
	/// <summary>
	/// Swipe inputs read by Update and CombineNumbers. Update clears squareSwiped in each frame it
	/// handles one, and AutoRedo writes all of them to replay the last swipe.
	/// </summary>
	public int swipedY;
	public bool squareSwiped;
	public int swipeDirection;
	public int swipeOperator;
	/// <summary>
	/// Selected operator slot. A value of -1 makes Update finish the level.
	/// </summary>
	public int currentOperator;
	/// <summary>
	/// Moves made so far on an untimed level. Update ends the level when it equals lM.maxMoves.
	/// </summary>
	public int numMoves;
	public int currentScore;
	public int previousScore;
	/// <summary>
	/// Per-move totals cleared by PrepForMove. A positive scoreThisMove makes the move refresh the
	/// score display with lastValueCaptured.
	/// </summary>
	private int scoreThisMove;
	private int lastValueCaptured;
	public int gameState;
	public int gameResult;
	/// <summary>
	/// At -1, CascadeColumn picks random new numbers. Any other value, set through
	/// SetCascadeNumber, is dropped in instead until a column finishes and resets it.
	/// </summary>
	private int cascadeNumber;
//-----------
	public bool usedPowerOp;
	/// <summary>
	/// Power op slot used to index lM.powerOpInfo; set to None on each Restart.
	/// </summary>
	public int currentPowerOp;
//-----------

	private GameObject[] scoreDisplayObjectPool;
	/// <summary>
	/// False on levels 100000 and 200000, where AddScores does nothing.
	/// </summary>
	public bool showScores;
	private GameObject[] collectsDisplayObjectPool;

	/// <summary>
	/// Number of filled rows in newCaptures. Cascade lowers it when it removes entries.
	/// </summary>
	private int numNewCaptures;
	public int[] doneNum = new int[3];
	private int[,] newCaptures = new int[9 * 9 + 1,2];
	/// <summary>
	/// Points each square earned this move, shown as floating numbers by FireOffAllScores. Exactly
	/// 75 times the multiplier marks a plain capture; more means the square was part of a scored
	/// line.
	/// </summary>
	private int[,] squareScores = new int[9,9];
	/// <summary>
	/// Marks which of the three goal counters in doneNum changed, so UpdateGoalDisplay can redraw
	/// them.
	/// </summary>
	private bool[] changedChallenge = new bool[3];
	/// <summary>
	/// Counts of running fall and explode animations. Their completion callbacks decrement them,
	/// and the cascade coroutines wait until they reach zero.
	/// </summary>
	private int numFalling;
	private int numExploding;

	/// <summary>
	/// Board copied by TakeSnapshot after each finished move and written to PlayerPrefs by
	/// OnApplicationPause, so a save holds the last settled board rather than one in mid-cascade.
	/// </summary>
	private int backupScore;
	private int backupMovesLeft;
	private int backupTimeLeft;
	private int[] backupBlocks;
	private int[] backupValues;
	private int[] backupCapturedX;
	private int[] backupCapturedY;
	private int backupNumCaptured;
	private int[] backupDoneNum;

	/// <summary>
	/// Board as it was before the latest move. RecordLastMove fills it and ReinstateLastMove puts
	/// it back when a redo is accepted.
	/// </summary>
	private int lastScore;
	private int[,] lastBlocks;
	private int[,] lastValues;
	private int[,,] lastTargets;
	private bool[,] lastCaptured;
	private int[] lastDoneNum;
	public int lastSwipeX;
	public int lastSwipeY;
	public int lastSwipeDirection;
	private int lastOperator;
	/// <summary>
	/// First random number dropped in during the last move's cascade. While useRedoIntroducedNumber
	/// is set, CascadeColumn reuses it once, so a redone swipe brings in the same new number.
	/// </summary>
	private int lastIntroducedNumber;
	private bool useRedoIntroducedNumber;
	/// <summary>
	/// Public flag that a recorded move exists; RecordLastMove and Update set it and InitLastMove
	/// clears it.
	/// </summary>
	public bool lastMoveValid;

	/// <summary>
	/// Whether redo is offered in this attempt. Restart enables it only on untimed levels outside
	/// the tutorial, and Update turns it off once only one regular operator remains.
	/// </summary>
	public bool RedoOn;
	private GameObject offerRedoDisplayObject;
	private GameObject redoArrow;
	/// <summary>
	/// Both are kept in PlayerPrefs. neverUsedRedo lets ExplainRedo run once, and
	/// remindedAboutMatching limits the matching reminder to two showings.
	/// </summary>
	private bool neverUsedRedo;
	private int remindedAboutMatching;

	//---------
	public bool debug1;

	/// <summary>
	/// Must run before any other method. It caches the managers, builds hidden pools of 20 score
	/// numbers and 5 ribbons, creates the redo box and arrow, and loads the two stored flags. The
	/// state ends at Off, so Update does nothing until Restart.
	/// </summary>
	public void InitLevelPlayer(){
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
		lD = (LevelDisplayer)FindObjectOfType(typeof(LevelDisplayer));
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType(typeof(TextManager));
		gM = (GoalManager)FindObjectOfType(typeof(GoalManager));
		tU = (Tutorial)FindObjectOfType(typeof(Tutorial));
		sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		pM = (PauseMenu)FindObjectOfType(typeof(PauseMenu));
		cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
		hL = (Highlighter)FindObjectOfType(typeof(Highlighter));
		pOM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));

		// Pool objects start hidden at z -101 and flagged inPool. GetPooledScoreObject and
		// GetPooledCollectableObject hand them out, and SuicideBomb.ReturnToPool is set as the
		// completion callback when they are used.
		GameObject go = (GameObject)Resources.Load("Score", typeof(GameObject));
		scoreDisplayObjectPool = new GameObject[maxNumScoreObjects];
		for (int i = 0; i < maxNumScoreObjects; i++){
			scoreDisplayObjectPool[i] = Instantiate(go, new Vector3(0, 0, -101), Quaternion.identity) as GameObject;
			scoreDisplayObjectPool[i].GetComponent<SuicideBomb>().type = Score;
			scoreDisplayObjectPool[i].GetComponent<SuicideBomb>().inPool = true;
			scoreDisplayObjectPool[i].GetComponent<SuicideBomb>().objNum = i;
			scoreDisplayObjectPool[i].GetComponent<Renderer>().enabled = false;
		}

		go = (GameObject)Resources.Load("Ribbon", typeof(GameObject));
		collectsDisplayObjectPool = new GameObject[maxNumCollectObjects];
		for (int i = 0; i < maxNumCollectObjects; i++){
			collectsDisplayObjectPool[i] = Instantiate(go, new Vector3(0, 0, -101), Quaternion.identity) as GameObject;
			collectsDisplayObjectPool[i].GetComponent<SuicideBomb>().type = Collectable;
			collectsDisplayObjectPool[i].GetComponent<SuicideBomb>().inPool = true;
			collectsDisplayObjectPool[i].GetComponent<SuicideBomb>().objNum = i;
			collectsDisplayObjectPool[i].GetComponent<Renderer>().enabled = false;
		}

		// Both redo objects start at the top of the world; only DisplayOfferRedo and
		// DisplayRedoArrow move them into view.
		offerRedoDisplayObject = Instantiate((GameObject)Resources.Load("OPERATORS/OfferRedo", typeof(GameObject)), new Vector3(0, wC.worldHeight, -101), Quaternion.identity) as GameObject;
		redoArrow = Instantiate((GameObject)Resources.Load("OPERATORS/RedoArrow", typeof(GameObject)), new Vector3(0, wC.worldHeight, -101), Quaternion.identity) as GameObject;

		neverUsedRedo = PlayerPrefsX.GetBool("neverUsedRedo", true);
		remindedAboutMatching = PlayerPrefs.GetInt("remindedAboutMatching", 0);

		gameState = Off;
	}

	/// <summary>
	/// Starts a level from scratch. It clears moves, score, goal counters and the power op flag,
	/// then loads the score to beat. A positive level reads scoresPerLevel, and a negative level
	/// reads scoresPerExam at the negated number, e.g. level -3 reads scoresPerExam[3]. Levels
	/// 100000, 200000 and 300000 keep the old previousScore. Ends by calling Restart.
	/// </summary>
	public void Reset(){
		numMoves = 0;
		currentScore = 0;
		if (nG.currentLevel != 200000 && nG.currentLevel != 100000 && nG.currentLevel != 300000){
			if (nG.currentLevel > 0){
				previousScore = ((PlayerStats)FindObjectOfType(typeof(PlayerStats))).scoresPerLevel[nG.currentLevel];
			}
			else if (nG.currentLevel < 0){
				previousScore = ((PlayerStats)FindObjectOfType(typeof(PlayerStats))).scoresPerExam[-nG.currentLevel];
			}
		}
		doneNum[0] = doneNum[1] = doneNum[2] = 0;
		usedPowerOp = false;
		Restart();
	}

	/// <summary>
	/// Starts play of the current attempt without clearing numMoves, currentScore or doneNum. It
	/// resets the cascade and swipe flags, sizes the score numbers and presets a loss. It then sets
	/// Running, shows the alert when the limit is close, takes a first snapshot, and sets up redo
	/// and score display.
	/// </summary>
	public void Restart(){
		currentPowerOp = PowerOpManager.None;
		squareSwiped = false;
		amCascading = false;
		nG.choiceMade = 0;
		cascadeNumber = -1;
		for (int i = 0; i < 9; i++){
			for (int j = 0; j < 9; j++){
				squareScores[i,j] = 0;
			}
		}
		// Sizes pooled number 0 to 35% of a square's height and copies that scale to the rest, so
		// every floating score draws at one size.
		scoreDisplayObjectPool[0].GetComponent<TextMesh>().text = "0";
		tM.ScaleNumericToHeight(scoreDisplayObjectPool[0], lD.squareHeight * 0.35f);
		Vector3 localScale = scoreDisplayObjectPool[0].transform.localScale;
		for (int i = 1; i < maxNumScoreObjects; i++){
			scoreDisplayObjectPool[i].transform.localScale = localScale;
			scoreDisplayObjectPool[i].transform.localScale = localScale;
		}
		gameResult = Lost;
		gameState = Running;
		timerStarted = false;
		timePaused = DateTime.MinValue;
		// Outside the tutorial, the alert shows at once when an untimed level has five or fewer
		// moves left, e.g. maxMoves 5 with numMoves 0. It also shows when the timer is 10 seconds
		// or less.
		if (!tU.tutorialIsRunning){
			if (lM.timer == 0){
				if (lM.maxMoves - numMoves <= 5){
					lD.DisplayAlert();
				}
			}
			else if (lM.timer <= 10){
				lD.DisplayAlert();
			}
		}
		// The snapshot arrays are sized to the current grid before the first copy. Levels at
		// 300000 or above take no snapshots.
		if (nG.currentLevel < 300000){
			InitSnapshot();
			TakeSnapshot();
		}
		if (!tU.tutorialIsRunning && lM.timer == 0){
			RedoOn = true;
		} else {
			RedoOn = false;
		}
		InitLastMove();
		if (nG.currentLevel == 100000 || nG.currentLevel == 200000){
			showScores = false;
		}
		else {
			showScores = true;
		}
	}

	/// <summary>
	/// Records only the first pause, so repeated calls keep the earlier time and the whole paused
	/// span is added back later.
	/// </summary>
	public void PauseTimer(){
		if (timePaused == DateTime.MinValue){
			timePaused = DateTime.Now;
		}
	}

	/// <summary>
	/// Pushes the end time later by the paused span. With 20 seconds left, a 15 second pause moves
	/// timeToEndLevel 15 seconds on, so 20 seconds still remain.
	/// </summary>
	public void ResumeTimer(){
		if (timePaused != DateTime.MinValue){
			timeToEndLevel += DateTime.Now - timePaused;
			timePaused = DateTime.MinValue;
		}
	}

	/// <summary>
	/// Runs the level state machine each frame. The blocks are tested in order, and later blocks
	/// see the state set by earlier ones. A pause request, a redo offer or a tutorial step is
	/// therefore acted on in the frame it arrives.
	/// </summary>
	void Update(){
		if (gameState == Off){
			return;
		}

		if (gameState == Running){
			if (timerStarted){
				lD.UpdateTimerDisplay();
			}
			if (!amCascading){
				// The win test comes before the limit tests. If both happen in one frame, the
				// state is Finished and gameResult stays Won; a limit alone leaves the Lost preset
				// by Restart.
				if (CheckLevelWon()){
					gameState = Finished;
					gameResult = Won;
					// timeFinished fixes the time left that GetFinalScore and AddScoreForSeconds
					// pay for.
					if (lM.timer > 0){
						timeFinished = DateTime.Now;
					}
					lD.StopAlert();
				}
				if (lM.timer > 0){
					// The clock can't run out while paused, because timePaused then holds a time.
					if (timerStarted && timePaused == DateTime.MinValue && DateTime.Now >= timeToEndLevel){
						gameState = Finished;
					}
				}
				else {
					if (numMoves == lM.maxMoves){
						gameState = Finished;
					}
				}
				// currentOperator can become -1 after an operator's last use, through
				// lD.UnDisplayOperator in CombineNumbers.
				if (currentOperator == -1){
					gameState = Finished;
				}
			}
			// The first handled swipe on a timed level starts the clock, so the level lasts
			// lM.timer seconds from then.
			if (squareSwiped){
				if (!timerStarted && lM.timer > 0){
					timeToEndLevel = DateTime.Now.AddSeconds(lM.timer);
					timerStarted = true;
				}
				// Once OnlyOneActiveRegularOperator returns something other than -1, redo is
				// switched off for the rest of the attempt.
				if (lM.OnlyOneActiveRegularOperator() != -1){
					RedoOn = false;
					lD.HideRedo();
				}
				if (!amCascading){
					// A swipe is played only when its neighbour lies inside the grid and has a
					// non-negative levelMap code, e.g. swiping up at y = 0 or into a stuck cell is
					// ignored. Swipes arriving while amCascading is set are dropped too, since
					// squareSwiped is cleared below either way.
					switch (swipeDirection){
						case swipeUp:
							if (swipedY > 0 && lM.levelMap[swipedX, swipedY-1] >= 0){
								sM.PlayEffect(disorder,2, 0.5f);
								StartCoroutine(CombineNumbers());
							}
							break;
						case swipeDown:
							if (swipedY < lM.levelHeight-1 && lM.levelMap[swipedX, swipedY+1] >= 0){
								sM.PlayEffect(disorder,2, 0.5f);
								StartCoroutine(CombineNumbers());
							}
							break;
						case swipeLeft:
							if (swipedX > 0 && lM.levelMap[swipedX-1, swipedY] >= 0){
								sM.PlayEffect(disorder,2, 0.5f);
								StartCoroutine(CombineNumbers());
							}
							break;
						case swipeRight:
							if (swipedX < lM.levelWidth-1 && lM.levelMap[swipedX+1, swipedY] >= 0){
								sM.PlayEffect(disorder,2, 0.5f);
								StartCoroutine(CombineNumbers());
							}
							break;
					}
				}
				squareSwiped = false;
				// After a handled swipe, the redo button is refreshed unless a power op is in
				// progress. On a level above 2, the first such swipe by a player who never used
				// redo starts ExplainRedo.
				if (RedoOn && pOM.status != powerOpInProgress){
					lastMoveValid = true;
					lD.UpdateRedo();
					if (nG.currentLevel > 2 && neverUsedRedo){
						StartCoroutine(ExplainRedo());
					}
				}
			}
		}

		// nG.choiceMade 3 asks for the pause menu. It opens only when pOM.status is
		// powerOpComplete; otherwise the request is cleared and lost. On a timed level the clock
		// is frozen by storing timePaused.
		if (gameState == Running && nG.choiceMade == 3){
			if (pOM.status == powerOpComplete){
				gameState = Paused;
				if (lM.timer > 0){
					timePaused = DateTime.Now;
				}
				nG.choiceMade = 0;
				pM.DisplayPauseMenu();
			}
			nG.choiceMade = 0;
		}

		// Once the pause menu returns a choice: Restart ends with Replay, Quit ends with Quit, and
		// Continue resumes the clock and play.
		if (gameState == Paused && pM.choiceMade > PauseMenu.NotChosen){
			pM.HidePauseMenu();
			if (pM.choiceMade == PauseMenu.Restart){
				gameState = Finished;
				gameResult = Replay;
			}
			if (pM.choiceMade == PauseMenu.Quit){
				gameResult = Quit;
				gameState = Finished;
			}
			if (pM.choiceMade == PauseMenu.Continue){
				if (lM.timer > 0){
					ResumeTimer();
				}
				gameState = Running;
			}
		}

		// nG.choiceMade 2 during play opens the redo offer and pulses the two squares of the last
		// swipe.
		if (gameState == Running && nG.choiceMade == 2){
			nG.choiceMade = 0;
			gameState = OfferingRedo;
			DisplayOfferRedo();
			HighlightRedoSquares();
		}

		if (gameState == OfferingRedo){
			// In the offer, 1 accepts and 2 declines; both hide the box and stop the highlight.
			if (nG.choiceMade == 1 || nG.choiceMade == 2){
				HideRedoBox();
				UnHighlightRedoSqaures();
				if (nG.choiceMade == 2){
					nG.choiceMade = 0;
					gameState = Running;
				}
				if (nG.choiceMade == 1){
					nG.choiceMade = 0;
					// When lM.GetNumActivePowerOps() returns 2, AutoRedo replays the swipe at once
					// with a different operator. Otherwise the move is undone and the player must
					// repeat the same swipe while in Redoing.
					if (lM.GetNumActivePowerOps() == 2){
						StartCoroutine(AutoRedo());
					}
					else {
						StartCoroutine(UnCombineNumbers());
						DisplayRedoArrow();
						gameState = Redoing;
					}
					// Accepting a redo counts as using it, so ExplainRedo won't start later.
					if (neverUsedRedo){
						neverUsedRedo = false;
						PlayerPrefsX.SetBool("neverUsedRedo", neverUsedRedo);
					}
				}
			}
			// Swipes made while the offer box is up are discarded.
			squareSwiped = false;
		}
		// Redoing ends only when the player repeats the exact square and direction of the undone
		// swipe. squareSwiped stays set, so the Running block plays the swipe on the next frame.
		// The next new number dropped in is the one the undone move brought in.
		if (gameState == Redoing && squareSwiped && lastSwipeX == swipedX && lastSwipeY == swipedY && lastSwipeDirection == swipeDirection){
			gameState = Running;
			useRedoIntroducedNumber = true;
			HideRedoArrow();
		}

		// In the tutorial, each completed step hides its prompt, sets a delay and moves to
		// WaitingOnTutorial. tutorialPointerType chooses what completes a step: -1 the last
		// operator selected, -2 the highlighted capture at step 40 or an activated power op, -3 a
		// touch on the challenge highlighter, -4 and -5 the level won, -12 a power op chosen.
		if (gameState == Tutorial){
			if (nG.choiceMade == 1){
				tU.HideTutorialStep();
				nG.choiceMade = 0;
				if (tU.tutorialStep == 85){
					tU.SetTutorialDelay(0);
				} else {
					tU.SetTutorialDelay(0.5f);
				}
				gameState = WaitingOnTutorial;
			}
			if (squareSwiped){
				// Only the swipe the tutorial asks for is played; any other swipe is dropped.
				if (tU.SwipeCorrectForTutorial(swipeDirection, swipedX, swipedY)){
					sM.PlayEffect(disorder);
					tU.HideTutorialStep();
					StartCoroutine(CombineNumbers());
					if (tU.tutorialStep == 82){
						tU.SetTutorialDelay(0.6f);
					} else {
						tU.SetTutorialDelay(0.5f);
					}
					gameState = WaitingOnTutorial;
				}
				squareSwiped = false;
			}
			if (tU.tutorialPointerType[tU.tutorialStep] == -1 && currentOperator == (lM.numOperators - 1)){
				tU.HideTutorialStep();
				tU.SetTutorialDelay(0.5f);
				gameState = WaitingOnTutorial;
			}
			if (tU.tutorialPointerType[tU.tutorialStep] == -2){
				if ((tU.highlightingCaptureSquare && tU.tutorialStep == 40) || pOM.status == powerOpActivated){
					tU.HideTutorialStep();
					if (pOM.status == powerOpActivated){
						// Power ops whose type is 2 or 3 get a 3 second delay before the next
						// step; others get 1 second.
						if (lM.powerOpInfo[currentPowerOp,0] == 2 || lM.powerOpInfo[currentPowerOp,0] == 3){
							tU.SetTutorialDelay(3);
						} else {
							tU.SetTutorialDelay(1);
						}
					} else {
						tU.SetTutorialDelay(1);
					}
					gameState = WaitingOnTutorial;
				}
			}
			if (tU.tutorialPointerType[tU.tutorialStep] == -3 && tU.hasTouchedChallengeHighlighter){
				tU.HideTutorialStep();
				tU.SetTutorialDelay(0.5f);
				gameState = WaitingOnTutorial;
			}
			if (tU.tutorialPointerType[tU.tutorialStep] == -4 || tU.tutorialPointerType[tU.tutorialStep] == -5){
				if (CheckLevelWon()){
					tU.HideTutorialStep();
					tU.SetTutorialDelay(3);
					gameState = WaitingOnTutorial;
				}
			}
			if (tU.tutorialPointerType[tU.tutorialStep] == -12 && currentPowerOp != PowerOpManager.None){
				tU.HideTutorialStep();
				tU.SetTutorialDelay(0.5f);
				gameState = WaitingOnTutorial;
			}
			// Steps 89 and 109 wait for a power op to activate, then pause 2 and 5 seconds
			// respectively.
			if ((tU.tutorialStep == 89) || (tU.tutorialStep == 109)){
				if (pOM.status == powerOpActivated){
					tU.HideTutorialStep();
					if (tU.tutorialStep == 109){
						tU.SetTutorialDelay(5);
					} else {
						tU.SetTutorialDelay(2);
					}
					gameState = WaitingOnTutorial;
				}
			}
		}
		// When the delay has run out, the next step is shown. If there is none, the tutorial is
		// marked complete and normal play resumes. After steps 86, 91, 96, 101, 111 or 116 the
		// capture goal is also set to 0.
		if ((gameState == WaitingOnTutorial) && tU.NextTutorialStepReady()){
			if (tU.ShowNextTutorialStep()){
				nG.choiceMade = 0;
				gameState = Tutorial;
			} else {
				tU.FlagTutorialComplete();
				gameState = Running;
				if (tU.tutorialStep == 86 || tU.tutorialStep == 91 || tU.tutorialStep == 96 ||
					tU.tutorialStep == 101 || tU.tutorialStep == 111 || tU.tutorialStep == 116){
					lM.numCaptures = 0;
				}
			}
		}
	}

	/// <summary>
	/// Handles an add or multiply over 99, or a divide with a zero operand. The swiped value slides
	/// back to its own square, and both squares get the alert texture and grow to 110% before
	/// shrinking back. Multiplier badges are hidden meanwhile. The move is refunded on untimed
	/// levels, and amCascading is cleared because CombineNumbers stops without cascading.
	/// </summary>
	private IEnumerator InvalidValueAlert(int x, int y, int swipedAValue, int swipedBValue){
		GameObject vDONew = lD.valueDisplayObject[x, y];
		GameObject vDOSwiped = lD.valueDisplayObject[swipedX, swipedY];
		GameObject bDONew = lD.squareDisplayObject[x, y];
		GameObject bDOSwiped = lD.squareDisplayObject[swipedX, swipedY];

		if (lM.GetMultiplier(swipedX, swipedY) > 1){
			vDOSwiped.transform.FindChild("Multiplier").gameObject.SetActive(false) ;
		}
		if (lM.GetMultiplier(x,y) > 1){
			vDONew.transform.FindChild("Multiplier").gameObject.SetActive(false);
		}

		iTween.MoveTo(vDOSwiped, iTween.Hash("x", bDOSwiped.transform.localPosition.x, "y", tM.GetYNumericCenteredOn(lD.valueHeight, bDOSwiped.transform.localPosition.y), "Time", 0.1f));
		iTween.ScaleTo(vDOSwiped, iTween.Hash("x", lD.valueScale.x * 1.1f, "y", lD.valueScale.y * 1.1f, "EaseType", iTween.EaseType.easeOutBounce, "Time", 0.5f));
		iTween.ScaleTo(vDONew, iTween.Hash("x", lD.valueScale.x * 1.1f, "y", lD.valueScale.y * 1.1f, "EaseType", iTween.EaseType.easeOutBounce, "Time", 0.5f));
		iTween.ScaleTo(bDOSwiped, iTween.Hash("x", lD.squareWidth * 1.1f, "y", lD.squareHeight * 1.1f, "EaseType", iTween.EaseType.easeOutBounce, "Time", 0.5f));
		iTween.ScaleTo(bDONew, iTween.Hash("x", lD.squareWidth * 1.1f, "y", lD.squareHeight * 1.1f, "EaseType", iTween.EaseType.easeOutBounce, "Time", 0.5f));
		bDOSwiped.GetComponent<Renderer>().material.mainTexture = lD.squareAlert;
		vDOSwiped.GetComponent<TextMesh>().color = Color.white;
		bDONew.GetComponent<Renderer>().material.mainTexture = lD.squareAlert;
		vDONew.GetComponent<TextMesh>().color = Color.white;

		yield return new WaitForSeconds(0.5f);

		iTween.ScaleTo(vDOSwiped, iTween.Hash("x", lD.valueScale.x, "y", lD.valueScale.y, "EaseType", iTween.EaseType.easeOutBack, "Time", 0.3f));
		iTween.ScaleTo(vDONew, iTween.Hash("x", lD.valueScale.x, "y", lD.valueScale.y, "EaseType", iTween.EaseType.easeOutBack, "Time", 0.3f));
		iTween.ScaleTo(bDOSwiped, iTween.Hash("x", lD.squareWidth, "y", lD.squareHeight, "EaseType", iTween.EaseType.easeOutBack, "Time", 0.3f));
		iTween.ScaleTo(bDONew, iTween.Hash("x", lD.squareWidth, "y", lD.squareHeight, "EaseType", iTween.EaseType.easeOutBack, "Time", 0.3f));

		if (lM.GetMultiplier(swipedX, swipedY) > 1){
			vDOSwiped.transform.FindChild("Multiplier").gameObject.SetActive(true);
		}
		if (lM.GetMultiplier(x,y) > 1){
			vDONew.transform.FindChild("Multiplier").gameObject.SetActive(true);
		}

		// CombineNumbers has already uncaptured both squares, so each is marked done again if its
		// unchanged value still hits a target. changedChallenge stays false because the counts
		// only return to their values before the swipe.
		if (swipedAValue == lM.levelTarget[swipedX, swipedY, 0] || swipedAValue == lM.levelTarget[swipedX, swipedY, 1] || swipedAValue == lM.levelTarget[swipedX, swipedY, 2]){
			lM.levelDone[swipedX, swipedY] = true;
			if (lM.challengeType == colourProgressChallenge || lM.challengeType == compoundChallenge){
				for (int i = 0; i < lM.numNums; i++){
					if (swipedAValue == lM.challengeNum[i,0]){
						doneNum[i]++;
						changedChallenge[i] = false;
					}
				}
			}
			if (lM.challengeType == puzzleChallenge || lM.challengeType == fullChallenge){
				doneNum[0]++;
				changedChallenge[0] = false;
			}
			if (lM.challengeType == collectableProgressChallenge && lM.levelMap[swipedX, swipedY] == 2){
				doneNum[0]++;
				changedChallenge[0] = false;
			}
		}
		lD.SetValue(swipedX, swipedY);
		lD.SetSquare(swipedX, swipedY);
		if (swipedBValue == lM.levelTarget[x, y, 0] || swipedBValue == lM.levelTarget[x, y, 1] || swipedBValue == lM.levelTarget[x, y, 2]){
			lM.levelDone[x, y] = true;
			if (lM.challengeType == colourProgressChallenge || lM.challengeType == compoundChallenge){
				for (int i = 0; i < lM.numNums; i++){
					if (swipedBValue == lM.challengeNum[i,0]){
						doneNum[i]++;
						changedChallenge[i] = false;
					}
				}
			}
			if (lM.challengeType == puzzleChallenge || lM.challengeType == fullChallenge){
				doneNum[0]++;
				changedChallenge[0] = false;
			}
			if (lM.challengeType == collectableProgressChallenge && lM.levelMap[x, y] == 2){
				doneNum[0]++;
				changedChallenge[0] = false;
			}
		}
		lD.SetValue(x, y);
		lD.SetSquare(x, y);
		// Cancels the numMoves increment CombineNumbers made for this swipe.
		if (lM.timer == 0){
			numMoves -= 1;
			lD.UpdateMovesDisplay();
		}
		amCascading = false;
	}

	/// <summary>
	/// True once the player has committed: the clock has started on a timed level, or at least one
	/// move has been counted.
	/// </summary>
	public bool startedPlaying(){
		if (lM.timer > 0 && timerStarted){
			return true;
		}
		if (numMoves > 0){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Plays one swipe and resolves everything it causes. The swiped value is merged into its
	/// neighbour with the chosen operator, or the two values swap when the undo slot is used with a
	/// power op of type 0. Then come capture, scoring and the cascade. amCascading stays set until
	/// the cascade ends, and a snapshot for saving is taken afterwards.
	/// </summary>
	public IEnumerator CombineNumbers(){
		int newValue = 0;
		int newX = 0;
		int newY = 0;

		// PrepForMove must come first, because the capture list, square scores and goal flags
		// filled below are shared with Cascade and the scoring methods.
		PrepForMove();
		amCascading = true;
		// On untimed levels every move except the swap is counted. The board is recorded before
		// anything changes so a redo can restore it.
		if (lM.timer == 0){
			if (swipeOperator != undoOperator || lM.powerOpInfo[currentPowerOp,0] != 0){
				numMoves++;
				lD.UpdateMovesDisplay();
			}
			RecordLastMove();
		}

		switch (swipeDirection){
			case swipeUp:
				newX = swipedX;
				newY = swipedY - 1;
				break;
			case swipeDown:
				newX = swipedX;
				newY = swipedY + 1;
				break;
			case swipeLeft:
				newX = swipedX - 1;
				newY = swipedY;
				break;
			case swipeRight:
				newX = swipedX + 1;
				newY = swipedY;
				break;
		}
		// Values and multipliers are read now, because both squares are emptied, uncaptured or
		// overwritten below.
		int swipedAValue = lM.GetValue(swipedX, swipedY);
		int swipedBValue = lM.GetValue(newX, newY);
		int swipedAMultiplier = lM.GetMultiplier(swipedX, swipedY);
		int swipedBMultiplier = lM.GetMultiplier(newX, newY);

		iTween.Stop(lD.valueDisplayObject[newX, newY]);
		iTween.Stop(lD.valueDisplayObject[swipedX, swipedY]);
		yield return null; //allow stopped tweens to update their numbers first
		if (swipeOperator != undoOperator || lM.powerOpInfo[currentPowerOp,0] != 0){
			// The swiped value slides onto the neighbour while the neighbour's value shrinks to
			// 1%. The swiped value shrinks next, so both vanish before the result is drawn.
			iTween.MoveTo(lD.valueDisplayObject[swipedX, swipedY], iTween.Hash("x", lD.valueDisplayObject[newX, newY].transform.position.x, "y", lD.valueDisplayObject[newX, newY].transform.position.y, "EaseType", iTween.EaseType.linear, "Time", 0.1f));
			iTween.ScaleTo(lD.valueDisplayObject[newX, newY], iTween.Hash("x", lD.valueScale.x / 100, "y", lD.valueScale.y / 100, "EaseType", iTween.EaseType.linear, "Time", 0.1f));
			// Uncapturing before any value changes lets UnCaptureSquare lower doneNum for the
			// value that is leaving.
			if (lM.levelDone[swipedX, swipedY]){
				UnCaptureSquare(swipedX, swipedY);
			}
			yield return new WaitForSeconds(0.1f);
			iTween.ScaleTo(lD.valueDisplayObject[swipedX, swipedY], iTween.Hash("x", lD.valueScale.x / 100, "y", lD.valueScale.y / 100, "EaseType", iTween.EaseType.linear, "Time", 0.1f));

			yield return new WaitForSeconds(0.1f);

			if (lM.levelDone[newX, newY]){
				UnCaptureSquare(newX, newY);
			}
			//find result value
			if (lM.operatorInfo[swipeOperator,0] == addOperator){
				// Add and multiply must stay at or below 99. Subtract gives the absolute
				// difference, e.g. 3 and 8 give 5. Divide puts the larger over the smaller with
				// integer truncation, e.g. 3 and 8 give 2, and a 0 on either side is rejected. A
				// rejected result hands over to InvalidValueAlert and ends the move with no
				// cascade or snapshot.
				if (swipedAValue + swipedBValue <= maxValue){
					newValue = swipedAValue + swipedBValue;
				} else {
					yield return StartCoroutine(InvalidValueAlert(newX, newY, swipedAValue, swipedBValue));
					yield break;
				}
			} else if (lM.operatorInfo[swipeOperator,0] == subtractOperator){
				newValue = swipedAValue - swipedBValue;
				if (newValue < 0){
					newValue = Mathf.Abs(swipedAValue - swipedBValue);
				}
			} else if (lM.operatorInfo[swipeOperator,0] == divideOperator){
				if (swipedBValue == 0 || swipedAValue == 0){
					yield return StartCoroutine(InvalidValueAlert(newX, newY, swipedAValue, swipedBValue));
					yield break;
				}
				if (swipedAValue < swipedBValue){
					newValue = swipedBValue / swipedAValue;
				} else {
					newValue = swipedAValue / swipedBValue;
				}
			} else if (lM.operatorInfo[swipeOperator,0] == multiplyOperator){
				if (swipedAValue * swipedBValue <= maxValue){
					newValue = swipedAValue * swipedBValue;
				} else {
					yield return StartCoroutine(InvalidValueAlert(newX, newY, swipedAValue, swipedBValue));
					yield break;
				}
			}

			//if result is in target list, capture square
			if (newValue == lM.levelTarget[newX, newY, 0] || newValue == lM.levelTarget[newX, newY, 1] || newValue == lM.levelTarget[newX, newY, 2]){
				// On a target hit, the result and combined multiplier are stored first, because
				// HighlightAdjacentBlockedSquares may capture the square itself when a stuck cell
				// touches it. Otherwise, a goal-space challenge only punches a non-collectable
				// target. A 0 source captures without the 75 points, and any other capture scores
				// its lines at once; the square's score is then zeroed so later passes don't show
				// it again.
				lM.levelValue[newX, newY] = newValue;
				lM.SetMultiplier(newX, newY, CombineMultipliers(swipedAMultiplier, swipedBMultiplier));
				lD.SetValue(newX, newY);
				if (!HighlightAdjacentBlockedSquares(newX, newY)){
					if ((lM.challengeType == goalSpaceChallenge || lM.challengeType == scoreGoalSpaceChallenge) && lM.levelMap[newX, newY] != collectableBlockNum){ //target is goal - no capture
						StartCoroutine(PunchChangedSquare(newX, newY));
					} else if (swipedAValue != 0){ //empty square doesn't capture
						CaptureSquare(newX, newY);
						yield return StartCoroutine(AddScores());
						squareScores[newX, newY] = 0;
					} else {
						CaptureSquare(newX, newY, false);
					}
				} else if (lM.levelMap[newX, newY] == collectableBlockNum){ //passing through a score goal collectable space
					yield return StartCoroutine(AddScores());
					squareScores[newX, newY] = 0;
				}
			} else { //target not hit - just show the new value
				// A missed target still takes the new value and multiplier. On colour challenges
				// outside the tutorial, a nonzero result equal to one of the challenge numbers
				// brings up the matching reminder, at most twice in all.
				lM.levelValue[newX, newY] = newValue;
				lM.SetMultiplier(newX, newY, CombineMultipliers(swipedAMultiplier, swipedBMultiplier));
				lD.SetValue(newX, newY);
				StartCoroutine(PunchChangedSquare(newX, newY));
				if (remindedAboutMatching < 2 && !tU.tutorialIsRunning && lM.challengeType == colourProgressChallenge && newValue != 0){
					if (newValue == lM.challengeNum[0,0] || newValue == lM.challengeNum[1,0] || newValue == lM.challengeNum[2,0]){
						StartCoroutine(RemindPlayerAboutMatching());
					}
				}
			}
			// The swiped square always ends empty, so CascadeAllColumns drops a value into it.
			lM.levelValue[swipedX, swipedY] = -1;
		} else { //swap the 2 swiped numbers
			// Swap: the two values slide past each other, and the wait ends as soon as either
			// tween is done. The display objects are then swapped in lD so each still belongs to
			// its square, and each value is placed with SetSingleNumber, which may capture it.
			iTween.MoveTo(lD.valueDisplayObject[swipedX, swipedY], iTween.Hash("x", lD.valueDisplayObject[newX, newY].transform.position.x, "y", lD.valueDisplayObject[newX, newY].transform.position.y, "EaseType", iTween.EaseType.linear, "Time", 0.1f));
			iTween.MoveTo(lD.valueDisplayObject[newX, newY], iTween.Hash("x", lD.valueDisplayObject[swipedX, swipedY].transform.position.x, "y", lD.valueDisplayObject[swipedX, swipedY].transform.position.y, "EaseType", iTween.EaseType.linear, "Time", 0.1f));

			while (iTween.Count(lD.valueDisplayObject[swipedX, swipedY]) > 0 && iTween.Count(lD.valueDisplayObject[newX, newY]) > 0){
				yield return null;
			}

			if (lM.levelDone[newX, newY]){
				UnCaptureSquare(newX, newY);
			}
			if (lM.levelDone[swipedX, swipedY]){
				UnCaptureSquare(swipedX, swipedY);
			}

			GameObject tmp = lD.valueDisplayObject[newX, newY];
			lD.valueDisplayObject[newX, newY] = lD.valueDisplayObject[swipedX, swipedY];
			lD.valueDisplayObject[swipedX, swipedY] = tmp;
			StartCoroutine(SetSingleNumber(newX, newY, swipedAValue));
			StartCoroutine(SetSingleNumber(swipedX, swipedY, swipedBValue));
			usedPowerOp = true;
		}
		// Cascade resolves stuck cells, falls and chain captures before the move's totals are
		// shown.
		yield return new WaitForSeconds(0.15f);
		yield return StartCoroutine(Cascade());
		if (scoreThisMove > 0){
			lD.UpdateScoreDisplay(false, lastValueCaptured);
		}
		if (changedChallenge[0] || changedChallenge[1] || changedChallenge[2]){
			lD.UpdateGoalDisplay(changedChallenge);
		}
		// The undo slot lowers the current power op's count and tells PowerOpManager it finished.
		// A limited operator loses one use and is removed at 0. currentOperator then takes
		// whatever lD.UnDisplayOperator returns, and Update ends the level if that is -1.
		if (swipeOperator == undoOperator){
			lM.powerOpInfo[currentPowerOp, 1] -= 1;
			PowerOpManager pOM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));
			pOM.PowerOpFinished();
		}
		else if (lM.operatorInfo[swipeOperator,1] != unlimitedOperatorCount){
			lM.operatorInfo[swipeOperator,1] -= 1;
			if (lM.operatorInfo[swipeOperator,1] == 0){
				currentOperator = lD.UnDisplayOperator(swipeOperator);
				if (currentOperator == undoOperator){
					lD.UpdatePowerOps();
				}
			} else {
				lD.UpdateOperatorCountDisplay(swipeOperator);
			}
		}
		// amCascading is cleared before the snapshot, and one frame passes so Update can act on
		// the settled board first.
		amCascading = false;
		yield return null;
		if (nG.currentLevel < 300000){
			TakeSnapshot();
		}
	}

	/// <summary>
	/// Darkens the screen and shows the matching rule, with a different hint from the second
	/// showing on. It waits until the Messenger reports a response, and saves the count so the
	/// reminder shows at most twice.
	/// </summary>
	private IEnumerator RemindPlayerAboutMatching(){
		Messenger m = new Messenger();
		ScreenEffects sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		sE.DarkenScreen();
		yield return new WaitForSeconds(0.5f);
		if (remindedAboutMatching == 0){
			m.Alert("MATCHING RULE", "Remember that a number\nmust MATCH the size of its\nROW or COLUMN\nfor it to count!\n\nTap target numbers\nat top of screen\nto help");
		} else {
			m.Alert("MATCHING RULE", "Remember that a number\nmust MATCH the size of its\nROW or COLUMN\nfor it to count!\n\nSee 'Matching' Tutorial\nfor help");
		}
		while (m.response == 0){
			yield return null;
		}
		remindedAboutMatching++;
		PlayerPrefs.SetInt("remindedAboutMatching", remindedAboutMatching);
		sE.LightenScreen();
		yield return new WaitForSeconds(0.3f);
	}

	/// <summary>
	/// Clears per-move state. Every row of newCaptures is reset to -1 because ScoreNewLines and
	/// Cascade stop at the first -1 entry. squareScores is cleared only over the level's own width
	/// and height.
	/// </summary>
	private void PrepForMove(){
		for (int i = 0; i < newCaptures.GetLength(0); i++){
			newCaptures[i,0] = newCaptures[i,1] = -1;
		}
		numNewCaptures = 0;
		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = 0; j < lM.levelHeight; j++){
				squareScores[i,j] = 0;
			}
		}
		for (int i = 0; i < 3; i++){
			changedChallenge[i] = false;
		}
		scoreThisMove = 0;
		lastValueCaptured = 0;
	}

	/// <summary>
	/// Merges two multipliers: two plain squares stay at 1, and anything else is added and capped
	/// at 9, e.g. 1 and 3 give 4, 5 and 6 give 9.
	/// </summary>
	private int CombineMultipliers(int m1, int m2){
		int result = 0;

		if (m1 == 1 && m2 == 1){
			return 1;
		}
		result = m1 + m2;
		if (result > 9){
			result = 9;
		}
		return result;
	}

	/// <summary>
	/// Places one value on a square; -1 just empties it. A target hit follows the capture rules of
	/// CombineNumbers, without the 0-source exception, and scores at once. A miss only redraws and
	/// punches the value.
	/// </summary>
	private IEnumerator SetSingleNumber(int newX, int newY, int newValue){
		if (newValue == -1){
			lM.levelValue[newX, newY] = newValue;
			yield break;
		}
		if (newValue == lM.levelTarget[newX, newY, 0] || newValue == lM.levelTarget[newX, newY, 1] || newValue == lM.levelTarget[newX, newY, 2]){
			lM.levelValue[newX, newY] = newValue;
			lD.SetValue(newX, newY);
			if (!HighlightAdjacentBlockedSquares(newX, newY)){
				if ((lM.challengeType == goalSpaceChallenge || lM.challengeType == scoreGoalSpaceChallenge) && lM.levelMap[newX, newY] != collectableBlockNum){ //target is goal - no capture
					StartCoroutine(PunchChangedSquare(newX, newY));
				} else {
					CaptureSquare(newX, newY);
					yield return StartCoroutine(AddScores());
					squareScores[newX, newY] = 0;
				}
			} else if (lM.levelMap[newX, newY] == collectableBlockNum){ //passing through a score goal collectable space
				yield return StartCoroutine(AddScores());
				squareScores[newX, newY] = 0;
			}
		} else { //target not hit - just show the new value
			lM.levelValue[newX, newY] = newValue;
			lD.SetValue(newX, newY);
			StartCoroutine(PunchChangedSquare(newX, newY));
		}
	}

	/// <summary>
	/// Sets one square outside a swipe and resolves the result: fresh per-move state, placement, a
	/// full cascade and a display refresh. It touches neither amCascading, the move count nor the
	/// snapshot.
	/// </summary>
	public IEnumerator MakeMoveSingleNumber(int newX, int newY, int newValue){
		PrepForMove();
		yield return StartCoroutine(SetSingleNumber(newX, newY, newValue));
		yield return StartCoroutine(Cascade());
		if (scoreThisMove > 0){
			lD.UpdateScoreDisplay(false, lastValueCaptured);
		}
		if (changedChallenge[0] || changedChallenge[1] || changedChallenge[2]){
			lD.UpdateGoalDisplay(changedChallenge);
		}
	}

	/// <summary>
	/// Runs only when scores are shown and a capture is queued. The 75 point capture bonus is
	/// already in currentScore from CaptureSquare. This adds the line bonus from ScoreNewLines and
	/// then fires the floating numbers.
	/// </summary>
	public IEnumerator AddScores(){
		if (!showScores){
			yield break;
		}
		if (newCaptures[0,0] != -1){
			int s = ScoreNewLines();
			currentScore += s;
			scoreThisMove += s;

			yield return null;
			yield return StartCoroutine(FireOffAllScores());
		}
	}

	/// <summary>
	/// Turns each unused move into 50 points, one tick every 0.1 seconds. Past 20 spare moves, the
	/// first tick carries the excess so at most 21 ticks play. For 25 moves the first tick pays for
	/// 5 moves, 250 points, and 20 ticks of 50 follow, 1250 in all.
	/// </summary>
	public IEnumerator AddScoreForSwipes(){
		int numSpareSwipes = lM.maxMoves - numMoves;
		if (numSpareSwipes == 0){
			yield break;
		}
		lD.moveLabelDisplayText.text = "BONUS";
		iTween.PunchScale(lD.moveLabelDisplayObject, iTween.Hash("x", lD.moveLabelDisplayObject.transform.localScale.x * 1.2f, "y", lD.moveLabelDisplayObject.transform.localScale.y * 1.2f, "time", 1));
		sM.PlayEffect(bonusPointsFX);
		lD.DisplayBonus();
		yield return new WaitForSeconds(0.5f);
		int max = numSpareSwipes;
		for (int i = numSpareSwipes-1; i >= 0; i--){
			int s;
			if (i > maxNumScoreObjects){
				s = numSpareSwipes - maxNumScoreObjects;
				i = maxNumScoreObjects;
				max = maxNumScoreObjects;
			} else {
				s = 1;
			}
			// Pitch rises by 0.05 per tick from 0.8, so 21 ticks end at 1.8.
			sM.PlayEffect(scoreFX, 1, 0.8f + ((max-i)*0.05f));
			lD.moveCountDisplayText.text = i.ToString();
			FireOffScore(lD.moveLabelDisplayObject, (50 * s).ToString(), 0f, UnityEngine.Random.Range(1, 10));
			currentScore += 50 * s;
			lD.scoreText.text = currentScore.ToString();
			iTween.PunchScale(lD.scoreDisplayObject, iTween.Hash("x", lD.scoreDisplayObject.transform.localScale.x * 1.2f, "y", lD.scoreDisplayObject.transform.localScale.y * 1.2f, "time", 0.1f));
			lD.UpdateScoreDisplay(true, UnityEngine.Random.Range(1,10));
			yield return new WaitForSeconds(0.1f);
		}
		lD.moveLabelDisplayText.text = string.Empty;
		lD.moveCountDisplayText.text = string.Empty;
		lD.ExplodeBonus();
	}

	/// <summary>
	/// Time left is cut to whole seconds before paying 10 points per second, e.g. 12.7 seconds add
	/// 120. An untimed level adds 50 per spare move, e.g. a score of 3000 with 4 moves left gives
	/// 3200.
	/// </summary>
	public int GetFinalScore(){
		if (lM.timer > 0){
			return (currentScore + (int)(timeToEndLevel - timeFinished).TotalSeconds * 10);
		}
		return (currentScore + (lM.maxMoves - numMoves) * 50);
	}

	/// <summary>
	/// Whole seconds between timeFinished and the end time, so it only has meaning once the level
	/// has finished.
	/// </summary>
	public int GetNumSecsLeft(){
		return (int)(timeToEndLevel - timeFinished).TotalSeconds;
	}

	/// <summary>
	/// Uses the same tick scheme as AddScoreForSwipes at 10 points per second. Each tick moves
	/// timeFinished forward by the seconds it paid for, so the clock counts down to zero and
	/// GetNumSecsLeft reads 0 afterwards.
	/// </summary>
	public IEnumerator AddScoreForSeconds(){
		int numSecs = GetNumSecsLeft();
		if (numSecs == 0){
			yield break;
		}
		sM.PlayEffect(bonusPointsFX);
		lD.DisplayBonus();
		yield return new WaitForSeconds(0.5f);
		int max = numSecs;
		for (int i = numSecs-1; i >= 0; i--){
			int s;
			if (i > maxNumScoreObjects){
				s = numSecs - maxNumScoreObjects;
				i = maxNumScoreObjects;
				max = maxNumScoreObjects;
			} else {
				s = 1;
			}
			sM.PlayEffect(scoreFX, 1, 0.8f + ((max-i)*0.05f));
			timeFinished = timeFinished.AddSeconds(s);
			TimeSpan timeLeft = timeToEndLevel.Subtract(timeFinished);
			lD.moveCountDisplayText.text = String.Format("{0:00}:{1:00}", timeLeft.Minutes, timeLeft.Seconds);
			FireOffScore(lD.moveCountDisplayObject, (10 * s).ToString(), 0f, UnityEngine.Random.Range(1, 10));
			currentScore += 10 * s;
			lD.scoreText.text = currentScore.ToString();
			iTween.PunchScale(lD.scoreDisplayObject, iTween.Hash("x", lD.scoreDisplayObject.transform.localScale.x * 1.2f, "y", lD.scoreDisplayObject.transform.localScale.y * 1.2f, "time", 0.1f));
			lD.UpdateScoreDisplay(true, UnityEngine.Random.Range(1,10));
			yield return new WaitForSeconds(0.1f);
		}
		lD.moveCountDisplayText.text = string.Empty;
		lD.ExplodeBonus();
	}

	/// <summary>
	/// Capture with the 75 point base score.
	/// </summary>
	private void CaptureSquare(int x, int y){
		CaptureSquare(x, y, true);
	}

	/// <summary>
	/// Marks a square captured and counts it toward the goal. Colour and compound challenges count
	/// by value into the matching doneNum entry, collectable-progress counts only cells coded 2,
	/// and every other type counts each capture into doneNum[0]. A collectable cell becomes plain
	/// and sends a ribbon to the goal frame. With addScore the square earns 75 times its
	/// multiplier, e.g. 225 at x3.
	/// </summary>
	private void CaptureSquare(int x, int y, bool addScore){
		int i;
		if (lM.challengeType == colourProgressChallenge || lM.challengeType == compoundChallenge){
			for (i = 0; i < lM.numNums; i++){
				if (lM.GetValue(x, y) == lM.challengeNum[i,0]){
					doneNum[i]++;
					changedChallenge[i] = true;
				}
			}
		} else if (lM.challengeType == collectableProgressChallenge){
			if (lM.levelMap[x, y] == 2){
				changedChallenge[0] = true;
				doneNum[0]++;
			}
		} else {
			changedChallenge[0] = true;
			doneNum[0]++;
		}
		lM.levelDone[x, y] = true;
		PunchCapturedSquare(x, y);
		if (lM.levelMap[x, y] == collectableBlockNum){
			lM.levelMap[x, y] = 0;
			FireOffCollectable(lD.squareDisplayObject[x,y]);
		}
		if (addScore){
			i = 75 * lM.GetMultiplier(x, y);
			squareScores[x,y] = i;
			currentScore += i;
			scoreThisMove += i;
		}
		// newCaptures holds one entry per grid square plus an end marker. Each capture this move adds one entry, in order.
		newCaptures[numNewCaptures, 0] = x;
		newCaptures[numNewCaptures, 1] = y;
		numNewCaptures++;
		lastValueCaptured = lM.GetValue(x, y);
	}

	/// <summary>
	/// Reverses a capture's goal count before a captured square's value changes. Only colour,
	/// compound, puzzle, full and collectable-progress counts are lowered here. The value must
	/// still be in place, since colour counts are matched through GetValue.
	/// </summary>
	private void UnCaptureSquare(int x, int y){
		lM.levelDone[x, y] = false;
		lD.SetSquare(x, y);
		if (lM.challengeType == colourProgressChallenge || lM.challengeType == compoundChallenge){
			for (int i = 0; i < lM.numNums; i++){
				if (lM.GetValue(x, y) == lM.challengeNum[i,0]){
					doneNum[i]--;
					changedChallenge[i] = true;
				}
			}
		}
		if (lM.challengeType == puzzleChallenge || lM.challengeType == fullChallenge){
			doneNum[0] --;
			changedChallenge[0] = true;
		}
		if (lM.challengeType == collectableProgressChallenge && lM.levelMap[x, y] == 2){
			doneNum[0] --;
			changedChallenge[0] = true;
		}
	}

	/// <summary>
	/// Plays the capture sound, then redraws and punches the square.
	/// </summary>
	public void PunchCapturedSquare(int x, int y){
		sM.PlayEffect(swoosh, 0);
		PunchCapturedSquare(x, y, false);
	}

	public void PunchCapturedSquare(int x, int y, bool silent){
		lD.SetSquare(x, y);
		lD.SetValue(x, y);
		PunchSquare(x, y);
	}

	/// <summary>
	/// Resets the value's scale and lifts the square 0.05 toward the viewer so it draws over its
	/// neighbours. Both are then punched to 125% over one second, with LowerSquare as the
	/// completion callback on the square.
	/// </summary>
	public void PunchSquare(int x, int y){
		lD.valueDisplayObject[x, y].transform.localScale = lD.valueScale;
		lD.squareDisplayObject[x, y].transform.position = new Vector3(lD.squareDisplayObject[x, y].transform.position.x, lD.squareDisplayObject[x, y].transform.position.y, lD.squareDisplayObject[x, y].transform.position.z-0.05f);
		iTween.PunchScale(lD.squareDisplayObject[x, y], iTween.Hash("x", lD.squareWidth * 1.25f, "y", lD.squareHeight * 1.25f, "Time", 1f, "oncomplete", "LowerSquare"));
		iTween.PunchScale(lD.valueDisplayObject[x, y], iTween.Hash("x", lD.valueScale.x * 1.25f, "y", lD.valueScale.y * 1.25f, "Time", 1f));
	}

	/// <summary>
	/// Waits one frame after stopping the value's tween, so the stopped tween can't overwrite the
	/// scale reset below.
	/// </summary>
	private IEnumerator PunchChangedSquare(int x, int y){
		GameObject vDO = lD.valueDisplayObject[x, y];
		iTween.Stop(vDO);
		yield return null; //allow the stop to update the display before we punch it
		vDO.transform.localScale = lD.valueScale;
		iTween.PunchScale(vDO, iTween.Hash("x", lD.valueScale.x * 1.25f, "y", lD.valueScale.y * 1.25f, "Time", 1f));
	}

	/// <summary>
	/// Scores lines through this move's captures. Each capture that doesn't touch a stuck cell, or
	/// that sits on a collectable cell, measures the unbroken run of captured squares with its
	/// value, first along its row and then along its column. Runs of 2 to 9 pay 200, 360, 600, 800,
	/// 1020, 1470, 2000 and 2430, times the capture's multiplier; a lone square pays nothing here.
	/// Each run's points are split evenly into squareScores, and the multiplier is stamped on every
	/// square of the run.
	/// </summary>
	private int ScoreNewLines(){
		int f, i, s, l, m, np, nm;
		bool[] solvedColumn = new bool[9];
		int score = 0;

		np = nm = s = 0;
		for (int i2 = 0; i2 < 9; i2++){
			solvedColumn[i2] = false;
		}
		for (int j = 0; newCaptures[j,0] > -1; j++){
			if (!lM.HasAdjacentBlockedSquare(newCaptures[j,0], newCaptures[j,1]) || lM.levelMap[newCaptures[j,0], newCaptures[j,1]] == collectableBlockNum){ //accept new captures without adjacent blocks or collectable targets
				// -- Row decode --
				f = 1;
				s = 0;
				// np and nm end as the left and right ends of the row run. E.g. a new 4 at x = 3
				// with captured 4s at x = 1, 2 and 4 gives f = 4 and np = 1, worth 600. At
				// multiplier 2 that is 1200, so each of x = 1 to 4 gets 300.
				nm = np = newCaptures[j,0];
				i = np - 1; //count backwards
				while (i >= 0){

					if (lM.levelDone[i, newCaptures[j,1]] && lM.GetValue(i, newCaptures[j,1]) == lM.GetValue(newCaptures[j,0],newCaptures[j,1])){
						f++;
						i--;
						np--;
					} else {
						break;
					}
				}
				i = nm + 1; //count forwards
				while (i < lM.levelWidth){
					if (lM.levelDone[i, newCaptures[j,1]] && lM.GetValue(i, newCaptures[j,1]) == lM.GetValue(newCaptures[j,0],newCaptures[j,1])){
						f++;
						i++;
						nm++;
					} else {
						break;
					}
				}
				// -- end Row decode --
				if (f == 2){
					s = 200;
				} else if (f == 3){
					s = 360;
				} else if (f == 4){
					s = 600;
				} else if (f == 5){
					s = 800;
				} else if (f == 6){
					s = 1020;
				} else if (f == 7){
					s = 1470;
				} else if (f == 8){
					s = 2000;
				} else if (f == 9){
					s = 2430;
				}
				int m2 = lM.GetMultiplier(newCaptures[j,0],newCaptures[j,1]);
				s *= m2;
				if (f > 1){
					for (i = np; i < np+f; i++){
						squareScores[i, newCaptures[j, 1]] += s / f;
						if (m2 > 1){
							lM.SetMultiplier(i, newCaptures[j,1], m2);
						}
					}
					sM.PlayEffect(soundScore, f);
				}
				score += s;

				// solvedColumn is indexed by y. After a vertical run is scored, every y it covers
				// is flagged, and later captures at any of those y values skip the vertical check.
				// Another capture in the same run therefore doesn't score it again.
				if (!solvedColumn[newCaptures[j,1]]){
					// -- Column decode --
					f = 1;
					l = m = newCaptures[j,1];
					i = m - 1; //count backwards
					s = 0;
					while (i >= 0){
						if (lM.levelDone[newCaptures[j,0], i] && lM.GetValue(newCaptures[j,0], i) == lM.GetValue(newCaptures[j,0],newCaptures[j,1])){
							f++;
							i--;
							m--;
						} else {
							break;
						}
					}
					i = l + 1; //count forwards
					while (i < lM.levelHeight){
						if (lM.levelDone[newCaptures[j,0], i] && lM.GetValue(newCaptures[j,0], i) == lM.GetValue(newCaptures[j,0],newCaptures[j,1])){
							f++;
							i++;
							l++;
						} else {
							break;
						}
					}
					if (f > 1){ //used to keep track of columns that have been matched
						for (i = m; i <= l; i++){
							solvedColumn[i] = true;
						}
					}
					// -- end Column decode --
					if (f == 2){
						s = 200;
					} else if (f == 3){
						s = 360;
					} else if (f == 4){
						s = 600;
					} else if (f == 5){
						s = 800;
					} else if (f == 6){
						s = 1020;
					} else if (f == 7){
						s = 1470;
					} else if (f == 8){
						s = 2000;
					} else if (f == 9){
						s = 2430;
					}
					s *= m2;
					if (f > 1){
						// Vertical run points go to f squares, counting up from the bottom end l.
						for (i = l; i > l-f; i--){
							squareScores[newCaptures[j,0],i] += s / f;
							if (m2 > 1){
								lM.SetMultiplier(newCaptures[j,0], i, m2);
							}
						}
						sM.PlayEffect(soundScore, f);
					}
					score += s;
				}
			}
		}
		return score;
	}

	/// <summary>
	/// Shows squareScores as floating numbers, column by column. Squares whose total isn't exactly
	/// 75 also spin. A multiplied total shows its base part above an xN line, e.g. 300 at x2 shows
	/// 150 and x2, and the multiplier is reset to 1 once shown. Each column that fires a score
	/// makes the next column start 0.1 seconds later.
	/// </summary>
	private IEnumerator FireOffAllScores(){
		float delay = 0;
		bool firedAScore = false;
		for (int x = 0; x < lM.levelWidth; x++){
			for (int y = 0; y < lM.levelHeight; y++){
				if (squareScores[x, y] > 0 ){
					if (squareScores[x, y] != 75){
						lD.squareDisplayObject[x, y].transform.position = new Vector3(lD.squareDisplayObject[x, y].transform.position.x, lD.squareDisplayObject[x, y].transform.position.y, lD.gridTopLeft.z-0.05f);
						iTween.PunchRotation(lD.squareDisplayObject[x, y], iTween.Hash("z", 90, "time", 1, "oncomplete", "LowerSquare"));
						iTween.PunchRotation(lD.valueDisplayObject[x, y], iTween.Hash("z", 90, "time", 1));
					}
					int m = lM.GetMultiplier(x, y);
					if (m > 1){
						FireOffScore(lD.squareDisplayObject[x, y], (squareScores[x, y] / m).ToString() + "\n<size=75>x" + m.ToString() + "</size>", delay, lM.GetValue(x,y));
						lM.SetMultiplier(x, y, 1);
					} else {
						FireOffScore(lD.squareDisplayObject[x, y], squareScores[x, y].ToString(), delay, lM.GetValue(x,y));
					}
					firedAScore = true;
					yield return null;
				}
			}
			if (firedAScore){ //stagger out the score wheels
				delay += 0.1f;
				firedAScore = false;
			}
		}
	}

	/// <summary>
	/// Floats a text from a pooled object above obj. value picks the tint from lD.squareColour,
	/// wrapped to its last digit above 9 (e.g. 13 uses entry 3), and darkened to 75%. During play
	/// the text starts transparent and rises two square heights in 2.5 seconds after the delay. In
	/// the Off state it starts opaque, is resized to 35% of the largest square height and drifts
	/// toward a random point in the world. SuicideBomb.Fade runs on each update and ReturnToPool on
	/// completion.
	/// </summary>
	public void FireOffScore(GameObject obj, string score, float delay, int value){
		int num = GetPooledScoreObject();
		if (num == -1){
			return;
		}
		TextMesh tm = scoreDisplayObjectPool[num].GetComponent<TextMesh>();
		tm.text = score;
		scoreDisplayObjectPool[num].transform.FindChild("Outline").GetComponent<TextMesh>().text = score;
		if (value > 9){
			value %= 10;
		}

		Color c = lD.squareColour[value];
		c.r *= 0.75f;
		c.g *= 0.75f;
		c.b *= 0.75f;
		if (gameState == Off){
			c.a = 1;
		} else {
			c.a = 0;
		}
		tm.color = c;
		if (gameState == Off){
			c = new Color(1, 1, 1, 1);
		} else {
			c = new Color(1, 1, 1, 0);
		}
		scoreDisplayObjectPool[num].transform.FindChild("Outline").GetComponent<TextMesh>().color = c;

		float objX = obj.transform.position.x;
		scoreDisplayObjectPool[num].transform.position = new Vector3(objX, obj.transform.position.y + lD.valueScale.y * 0.8f, -3.5f);
		if (gameState == Off){
			tM.ScaleNumericToHeight(scoreDisplayObjectPool[num], lD.maxSquareHeight * 0.35f);
			scoreDisplayObjectPool[num].transform.position = new Vector3(objX, obj.transform.position.y - lD.valueScale.y *2, obj.transform.position.z + 0.5f);
			Vector3 target = new Vector3(UnityEngine.Random.Range(wC.worldBottomLeft.x, wC.worldTopRight.x), UnityEngine.Random.Range(wC.worldBottomLeft.y, wC.worldTopRight.y), scoreDisplayObjectPool[num].transform.position.z);
			LeanTween.moveLocal(scoreDisplayObjectPool[num], target, 2.5f).setEase(LeanTweenType.easeOutQuad).setOnComplete(scoreDisplayObjectPool[num].GetComponent<SuicideBomb>().ReturnToPool).setOnUpdate(scoreDisplayObjectPool[num].GetComponent<SuicideBomb>().Fade);
		} else {
			scoreDisplayObjectPool[num].transform.position = new Vector3(objX, obj.transform.position.y + lD.valueScale.y * 0.8f, -3.5f);
			LeanTween.moveY(scoreDisplayObjectPool[num], scoreDisplayObjectPool[num].transform.position.y + lD.squareHeight * 2, 2.5f).setEase(LeanTweenType.easeOutQuad).setDelay(delay).setOnComplete(scoreDisplayObjectPool[num].GetComponent<SuicideBomb>().ReturnToPool).setOnUpdate(scoreDisplayObjectPool[num].GetComponent<SuicideBomb>().Fade);
		}
	}

	/// <summary>
	/// Sends a ribbon from the square to the first challenge frame in one second while it turns.
	/// The sound plays even when no ribbon is free.
	/// </summary>
	public void FireOffCollectable(GameObject obj){
		sM.PlayEffect(collectableFX);
		int num = GetPooledCollectableObject();
		if (num == -1){
			return;
		}
		collectsDisplayObjectPool[num].transform.position = new Vector3(obj.transform.position.x, obj.transform.position.y, -3.5f);
		collectsDisplayObjectPool[num].transform.localScale = lD.challengeFrameDisplayObject[0].transform.localScale;

		LeanTween.moveLocal(collectsDisplayObjectPool[num], new Vector3(lD.challengeFrameDisplayObject[0].transform.position.x, lD.challengeFrameDisplayObject[0].transform.position.y, -3.5f), 1f).setOnComplete(collectsDisplayObjectPool[num].GetComponent<SuicideBomb>().ReturnToPool);
		collectsDisplayObjectPool[num].transform.localRotation = Quaternion.identity;
		iTween.RotateBy(collectsDisplayObjectPool[num], iTween.Hash("z", 1, "time", 1f, "easetype", iTween.EaseType.linear));
	}

	/// <summary>
	/// Maps a line score to a pitch step, from 1 at 200 up to 8 at 2430, and plays it at 0.8 plus
	/// 0.1 per step, e.g. 600 gives step 3 and pitch 1.1. Below 200 nothing plays.
	/// </summary>
	private void PlayScoreSfx(int score){
		int n = 0;

		if (score >= 2430){
			n = 8;
		} else if (score >= 2000){
			n = 7;
		} else if (score >= 1470){
			n = 6;
		} else if (score >= 1020){
			n = 5;
		} else if (score >= 800){
			n = 4;
		} else if (score >= 600){
			n = 3;
		} else if (score >= 360){
			n = 2;
		} else if (score >= 200){
			n = 1;
		}
		Debug.Log("play score fx: " + n.ToString());
		if (n > 0){
			sM.PlayEffect(soundScore, 1, 0.8f+(n*0.1f));
		}
	}

	/// <summary>
	/// Opens a stuck cell. It shrinks the cell to nothing in 0.4 seconds, converts its code,
	/// redraws it and grows it back, then Exploded lowers numExploding for Cascade.
	/// LeanTween.cancel first stops the endless spin started by HighlightAdjacentBlockedSquares.
	/// </summary>
	private IEnumerator CreateNewSquare(int x, int y){
		GameObject bDO = lD.squareDisplayObject[x,y];

		LeanTween.cancel(bDO);
		bDO.transform.rotation = Quaternion.identity;
		bDO.transform.position = new Vector3(bDO.transform.position.x, bDO.transform.position.y, lD.gridTopLeft.z);
		LeanTween.scale(bDO, new Vector3(0, 0, bDO.transform.localScale.z), 0.4f);
		yield return new WaitForSeconds(0.4f);
		if (lM.levelMap[x,y] == OpenToStuckCount0){
			lM.levelMap[x,y] = 0;
		}
		if (lM.levelMap[x,y] == OpenToStuckCount1){
			lM.levelMap[x,y] = collectableBlockNum;
		}
		if (lM.levelMap[x,y] == OpenToStuckCount2){
			lM.levelMap[x,y] = 2;
		}
		lD.SetSquare(x, y);
		LeanTween.scale(bDO, new Vector3(lD.squareWidth, lD.squareHeight, bDO.transform.localScale.z), 0.4f).setOnComplete(Exploded);
	}
	
	/// <summary>
	/// Checks the four neighbours for stuck cells and starts an endless spin on each one found. If
	/// any exist, the square is marked captured, punched and queued in newCaptures directly, not
	/// through CaptureSquare. It adds to doneNum and scores 75 times its multiplier only when it is
	/// a collectable cell. Callers skip their normal capture when this returns true, and Cascade
	/// later opens the spinning cells.
	/// </summary>
	private bool HighlightAdjacentBlockedSquares(int x, int y){
		GameObject bDO;
		bool foundOne = false;
		// -- right --
		if (x + 1 < lM.levelWidth){
			if (lM.levelMap[x+1, y] == OpenToStuckCount0 || lM.levelMap[x+1, y] == OpenToStuckCount1 || lM.levelMap[x+1, y] == OpenToStuckCount2){
				sM.PlayEffect(alternateSFX);
				bDO = lD.squareDisplayObject[x+1, y];
				bDO.transform.position = new Vector3(bDO.transform.position.x, bDO.transform.position.y, lD.gridTopLeft.z-0.05f);
				LeanTween.rotateZ(bDO, -90, 0.5f).setEase(LeanTweenType.linear).setRepeat(-1);
				foundOne = true;
			}
		}
		// -- left --
		if (x - 1 >= 0){
			if (lM.levelMap[x-1, y] == OpenToStuckCount0 || lM.levelMap[x-1, y] == OpenToStuckCount1 || lM.levelMap[x-1, y] == OpenToStuckCount2){
				sM.PlayEffect(alternateSFX);
				bDO = lD.squareDisplayObject[x-1, y];
				bDO.transform.position = new Vector3(bDO.transform.position.x, bDO.transform.position.y, lD.gridTopLeft.z-0.05f);
				LeanTween.rotateZ(bDO, -90, 0.5f).setEase(LeanTweenType.linear).setRepeat(-1);
				foundOne = true;
			}
		}
		// -- down --
		if (y + 1 < lM.levelHeight){
			if (lM.levelMap[x, y+1] == OpenToStuckCount0 || lM.levelMap[x, y+1] == OpenToStuckCount1 || lM.levelMap[x, y+1] == OpenToStuckCount2){
				sM.PlayEffect(alternateSFX);
				bDO = lD.squareDisplayObject[x, y+1];
				bDO.transform.position = new Vector3(bDO.transform.position.x, bDO.transform.position.y, lD.gridTopLeft.z-0.05f);
				LeanTween.rotateZ(bDO, -90, 0.5f).setEase(LeanTweenType.linear).setRepeat(-1);
				foundOne = true;
			}
		}
		//  -- up --
		if (y - 1 >= 0){
			if (lM.levelMap[x, y-1] == OpenToStuckCount0 || lM.levelMap[x, y-1] == OpenToStuckCount1 || lM.levelMap[x, y-1] == OpenToStuckCount2){
				sM.PlayEffect(alternateSFX);
				bDO = lD.squareDisplayObject[x, y-1];
				bDO.transform.position = new Vector3(bDO.transform.position.x, bDO.transform.position.y, lD.gridTopLeft.z-0.05f);
				LeanTween.rotateZ(bDO, -90, 0.5f).setEase(LeanTweenType.linear).setRepeat(-1);
				foundOne = true;
			}
		}
		if (foundOne){
			lM.levelDone[x, y] = true;
			PunchCapturedSquare(x, y);
			newCaptures[numNewCaptures, 0] = x;
			newCaptures[numNewCaptures, 1] = y;
			numNewCaptures++;
			if (lM.levelMap[x,y] == collectableBlockNum){
				FireOffCollectable(lD.squareDisplayObject[x,y]);
				changedChallenge[0] = true;
				doneNum[0]++;
				int m = 75 * lM.GetMultiplier(x, y);
				squareScores[x, y] = m;
				currentScore += m;
				scoreThisMove += m;
			}
		}
		return foundOne;
	}

	/// <summary>
	/// Forces the next values dropped into empty squares; CascadeColumn resets it to -1 when it
	/// ends.
	/// </summary>
	public void SetCascadeNumber(int n){
		cascadeNumber = n;
	}

	/// <summary>
	/// Resolves a move in passes until a pass makes no new captures; the first pass always runs,
	/// which fills the emptied swiped square. Each pass opens stuck cells beside queued captures,
	/// waits for those animations and refreshes targets. It then drops values down every column,
	/// captures whatever now sits on a target and scores it. Those captures, and any made by
	/// FallComplete, are queued for the next pass.
	/// </summary>
	public IEnumerator Cascade(){
		bool filledFirstGap = false;
		bool foundAtLeastOneBlockedSquare = false;

		while (numNewCaptures > 0 || !filledFirstGap){
			filledFirstGap = true;
			numExploding = 0;
			for (int i = 0; i < numNewCaptures; i++){
				int x = newCaptures[i, 0];
				int y = newCaptures[i, 1];

				bool foundBlockedSquare = false;
				// -- right --
				if (x + 1 < lM.levelWidth){
					if (lM.levelMap[x+1, y] == OpenToStuckCount0 || lM.levelMap[x+1, y] == OpenToStuckCount1 || lM.levelMap[x+1, y] == OpenToStuckCount2){
						numExploding++;
						StartCoroutine(CreateNewSquare(x+1, y));
						foundBlockedSquare = foundAtLeastOneBlockedSquare = true;
					}
				}
				// -- left --
				if (x - 1 >= 0){
					if (lM.levelMap[x-1, y] == OpenToStuckCount0 || lM.levelMap[x-1, y] == OpenToStuckCount1 || lM.levelMap[x-1, y] == OpenToStuckCount2){
						numExploding++;
						StartCoroutine(CreateNewSquare(x-1, y));
						foundBlockedSquare = foundAtLeastOneBlockedSquare = true;
					}
				}
				// -- down --
				if (y + 1 < lM.levelHeight){
					if (lM.levelMap[x, y+1] == OpenToStuckCount0 || lM.levelMap[x, y+1] == OpenToStuckCount1 || lM.levelMap[x, y+1] == OpenToStuckCount2){
						numExploding++;
						StartCoroutine(CreateNewSquare(x, y+1));
						foundBlockedSquare = foundAtLeastOneBlockedSquare = true;
					}
				}
				//  -- up --
				if (y - 1 >= 0){
					if (lM.levelMap[x, y-1] == OpenToStuckCount0 || lM.levelMap[x, y-1] == OpenToStuckCount1 || lM.levelMap[x, y-1] == OpenToStuckCount2){
						numExploding++;
						StartCoroutine(CreateNewSquare(x, y-1));
						foundBlockedSquare = foundAtLeastOneBlockedSquare = true;
					}
				}
				// A capture beside a stuck cell is spent: a collectable cell turns plain and keeps
				// its value, and any other square explodes and empties. The entry is removed by
				// shifting later rows up, and i is lowered so the row now at i is checked too.
				if (foundBlockedSquare){
					if (lM.levelMap[x,y] == collectableBlockNum){
						lM.levelMap[x,y] = 0;
					} else {
						numExploding++;
						StartCoroutine(ExplodeSquare(x, y));
					}
					//remove square from pending new captures lists
					numNewCaptures--;
					for (int j = i; newCaptures[j,0] != -1; j++){
						newCaptures[j,0] = newCaptures[j+1,0];
						newCaptures[j,1] = newCaptures[j+1,1];
					}
					i--;
				}
			}		
			// The queue and square scores are cleared after each pass, because every queued
			// capture was scored before Cascade or at the end of the previous pass.
			for (int i = 0; i < newCaptures.GetLength(0); i++){
				newCaptures[i, 0] = newCaptures[i, 1] = -1;
			}
			numNewCaptures = 0;
			for (int i = 0; i < lM.levelWidth; i++){
				for (int j = 0; j < lM.levelHeight; j++){
					squareScores[i,j] = 0;
				}
			}
			// Waits until every CreateNewSquare and ExplodeSquare has called Exploded.
			while (numExploding > 0){ //wait until all the squares have come back
				yield return null;
			}
			// Opened cells change the board, so targets and highlights are rebuilt before anything
			// falls. The flag stays set for all later passes once one cell has opened.
			if (foundAtLeastOneBlockedSquare){
				lM.InitLevelTargetValues();
				hL.RefreshHighlights();
			}
			yield return StartCoroutine(CascadeAllColumns());
			// After the falls, every uncaptured square sitting on a target is captured under the
			// same goal-space rule as a swipe, with one frame between squares found on a target.
			for (int x = 0; x < lM.levelWidth; x++){
				for (int y = 0; y < lM.levelHeight; y++){
					if (!lM.levelDone[x, y]){
						int val = lM.GetValue(x, y);
						if (val == lM.levelTarget[x, y, 0] || val == lM.levelTarget[x, y, 1] || val == lM.levelTarget[x, y, 2]){
							if (!HighlightAdjacentBlockedSquares(x,y)){
								if ((lM.challengeType != goalSpaceChallenge && lM.challengeType != scoreGoalSpaceChallenge) || lM.levelMap[x, y] == collectableBlockNum){ //falling target not == goal or is a collectable
									CaptureSquare(x, y);										//capture it
								}
							}
							yield return null;
						}
					}
				}
			}
			yield return StartCoroutine(AddScores());
		}
	}

	/// <summary>
	/// Clears a spent capture. It stops the tweens and rotation and shrinks square and value to
	/// nothing in 0.4 seconds. The square is then marked uncaptured with value -1 and the empty
	/// square grows back, after which Exploded lowers numExploding. doneNum isn't changed, so the
	/// capture still counts toward the goal.
	/// </summary>
	private IEnumerator ExplodeSquare(int x, int y){ 
		GameObject bDO = lD.squareDisplayObject[x,y];

		iTween.Stop(lD.valueDisplayObject[x,y]);
		iTween.Stop(bDO);
		lD.valueDisplayObject[x,y].transform.rotation = Quaternion.identity;
		bDO.transform.rotation = Quaternion.identity;
		bDO.transform.position = new Vector3(bDO.transform.position.x, bDO.transform.position.y, lD.gridTopLeft.z);
		LeanTween.scale(lD.valueDisplayObject[x,y], new Vector3(0, 0, lD.valueDisplayObject[x,y].transform.localScale.z), 0.4f);
		LeanTween.scale(bDO, new Vector3(0, 0, bDO.transform.localScale.z), 0.4f);
		yield return new WaitForSeconds(0.4f);
		lM.levelDone[x, y] = false;
		lD.SetSquare(x, y);
		lM.levelValue[x, y] = -1;
		lD.SetValue(x, y);
		LeanTween.scale(bDO, new Vector3(lD.squareWidth, lD.squareHeight, bDO.transform.localScale.z), 0.4f).setOnComplete(Exploded);
		yield return new WaitForSeconds(0.4f);
	}
	
	private void Exploded(){
		numExploding--;
	}

	/// <summary>
	/// Starts one CascadeColumn per column at its lowest empty playable square, one column per
	/// frame, then waits until numFalling reaches 0. Setting firstCascade lets the first new random
	/// number of this drop be kept for redo.
	/// </summary>
	private IEnumerator CascadeAllColumns(){
		numFalling = 0;
		firstCascade = true;

		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = lM.levelHeight-1; j >= 0; j--){ //iterate over each gap at the bottom of each column
				if (lM.GetValue(i,j) == -1 && lM.levelMap[i,j] >= 0){
					StartCoroutine(CascadeColumn(i,j));
					j = -1;
				}
			}
			yield return null; //convey the gaps down one at a time
		}
		while (numFalling > 0){ //all gaps have ceased falling
			yield return null;
		}
	}

	/// <summary>
	/// Fills a column's gaps from the bottom up. For each gap it looks upward for the nearest
	/// uncaptured value; captured squares are skipped and stay where they are. A value found above
	/// falls into the gap, and its old place becomes the next gap. With nothing above, a new number
	/// drops in from just above the column's top playable cell. Each fall raises numFalling, and
	/// FallComplete lowers it and checks the landed value.
	/// </summary>
	public IEnumerator CascadeColumn(int lowestGapX, int lowestGapY){
		for (int gapY = lowestGapY; gapY >= 0; ){
			int searchY = gapY - 1;
			int fallY = -1; //no fall point found yet
			while (searchY >= 0){
				if (lM.GetValue(lowestGapX, searchY) != -1 && !lM.levelDone[lowestGapX, searchY]){  //found a new number or a redoable old one to fill the gap
					fallY = searchY;
					searchY = -1;
				}
				searchY--;
			}
			if (fallY == -1){  //got nothing above the gap to fall into it
				int newNumber;
				// A new random value is 0 to 9, differs from the gap's first two targets and is
				// allowed by the level. During a redo, the number of the undone move is used once
				// instead.
				if (cascadeNumber == -1){
					if (useRedoIntroducedNumber){
						newNumber = lastIntroducedNumber;
						useRedoIntroducedNumber = false;
					} else {
						do {
							newNumber = UnityEngine.Random.Range(0, 10);
						} while (newNumber == lM.levelTarget[lowestGapX, gapY, 0] || newNumber == lM.levelTarget[lowestGapX, gapY, 1] || !lM.allowedValues[newNumber]); //don't give it a good number, and only allow level defined numbers
					}
					if (firstCascade){
						lastIntroducedNumber = newNumber;
						firstCascade = false;
					}
				} else {
					newNumber = cascadeNumber;
				}
				// Random.Range(1, 101) gives 1 to 100, so with chanceOfMultiplier 25 the values 1
				// to 24 pass, a 24% chance. Passing adds 100 to the stored value.
				if (UnityEngine.Random.Range(1, 101) < lM.chanceOfMultiplier){ //a multiplier wants to join the level
					newNumber += 100;
				}
				searchY = 0;  //start above the topmost open square of the column
				while (lM.levelMap[lowestGapX, searchY] < 0){
					searchY++;
				}
				fallY = gapY; //though it isn't actually falling
				GameObject vDO = lD.valueDisplayObject[lowestGapX, gapY];
				float gapYPos = tM.GetYNumericCenteredOn(lD.valueHeight, lD.squareDisplayObject[lowestGapX, gapY].transform.position.y);
				vDO.transform.position = new Vector3(lD.squareDisplayObject[lowestGapX, searchY].transform.position.x, lD.squareDisplayObject[lowestGapX, searchY].transform.position.y + lD.squareHeight, -1.2f); //put it above the top of the screen in range
				vDO.transform.localScale = lD.valueScale;
				lM.levelValue[lowestGapX, gapY] = newNumber;
				lD.SetValue(lowestGapX, gapY);
				numFalling++;
				int[] p = new int[2];
				p[0] = lowestGapX;
				p[1] = gapY;
				if (searchY == gapY){ //case: fall new number at 0, 1 
					searchY = gapY - 1;
				}
				float fallTime;
				// Falls of two or more rows take 0.2 seconds; shorter ones take 0.1.
				if (gapY - searchY >= 2){
					fallTime = 0.2f;
				} else {
					fallTime = 0.1f;
				}
				LeanTween.moveLocalY(vDO, gapYPos, fallTime).setEase(LeanTweenType.easeInQuad).setOnComplete(FallComplete).setOnCompleteParam(p);
				yield return new WaitForSeconds(0.05f);
				sM.PlayEffect(dropPop);
			} else { //got something
				GameObject vDO = lD.valueDisplayObject[lowestGapX, fallY];
				float gapYPos = tM.GetYNumericCenteredOn(lD.valueHeight, lD.squareDisplayObject[lowestGapX, gapY].transform.position.y);
				float fallYPos = vDO.transform.position.y;
				int[] p = new int[2];
				p[0] = lowestGapX;
				p[1] = gapY;
				numFalling++;
				float fallTime;
				if (gapY - fallY >= 2){
					fallTime = 0.2f;
				} else {
					fallTime = 0.1f;
				}
				LeanTween.moveLocalY(vDO, gapYPos, fallTime).setEase(LeanTweenType.easeInQuad).setOnComplete(FallComplete).setOnCompleteParam(p);
				yield return new WaitForSeconds(0.05f);
				sM.PlayEffect(dropPop);
				// The display objects trade places in lD: the falling one now belongs to the gap,
				// and the gap's old object moves to the source square at the fall's start height.
				// The value is copied down, and the source becomes the next gap.
				lD.valueDisplayObject[lowestGapX, fallY] = lD.valueDisplayObject[lowestGapX, gapY];
				lD.valueDisplayObject[lowestGapX, gapY] = vDO;
				lD.valueDisplayObject[lowestGapX, fallY].transform.position = new Vector3(lD.squareDisplayObject[lowestGapX, fallY].transform.position.x, fallYPos, -1.2f); //move it down to be a child of the gap square
				lM.levelValue[lowestGapX, gapY] = lM.levelValue[lowestGapX, fallY]; //copy the number down
				lM.levelValue[lowestGapX, fallY] = -1; //and make the above a gap
			}
			// The next gap is searched above the one just filled, which finds the square the value
			// fell from.
			searchY = gapY - 1; //look for a new gap above where this one was plugged
			gapY = -1;
			while (searchY >= 0){
				if (lM.GetValue(lowestGapX,searchY) == -1 && lM.levelMap[lowestGapX, searchY] >= 0){  //found one
					gapY = searchY;
					searchY = -1;
				}
				searchY--;
			}
		}
		cascadeNumber = -1;
	}

	/// <summary>
	/// Runs when a fall ends, with the landed square passed in param. A value on a target of an
	/// uncaptured square with no stuck neighbour is captured, except a non-collectable goal on
	/// goal-space challenges. numFalling is lowered either way.
	/// </summary>
	private void FallComplete(System.Object param){
		int fallX, fallY;
		int[] p = param as int[];
		fallX = p[0];
		fallY = p[1];
		int val = lM.GetValue(fallX, fallY); //the final value of the square that fell here
		if (val == lM.levelTarget[fallX, fallY, 0] || val == lM.levelTarget[fallX, fallY, 1] || val == lM.levelTarget[fallX, fallY, 2]){ //it fell to somewhere and hit a target
			if (!lM.levelDone[fallX, fallY] && !HighlightAdjacentBlockedSquares(fallX,fallY)){
				if ((lM.challengeType != goalSpaceChallenge && lM.challengeType != scoreGoalSpaceChallenge) || lM.levelMap[fallX, fallY] == collectableBlockNum){
					CaptureSquare(fallX, fallY); //capture it
				}
			}
		}
		numFalling--;
	}

	/// <summary>
	/// Captures still needed. Colour and compound add each number's shortfall, e.g. needs of 5 and
	/// 3 with 2 and 4 done give 3 + 0 = 3. Other types give lM.numCaptures minus doneNum[0], never
	/// below 0.
	/// </summary>
	public int NumCapturesLeft(){
		int n = 0;
		if (lM.challengeType == colourProgressChallenge || lM.challengeType == compoundChallenge){
			for (int i = 0; i < lM.numNums; i++){
				if (doneNum[i] < lM.challengeNum[i, 1]){
					n += lM.challengeNum[i, 1] - doneNum[i];
				}
			}
			return n;
		}
		if (doneNum[0] < lM.numCaptures){
			return (lM.numCaptures - doneNum[0]);
		}
		return 0;
	}

	/// <summary>
	/// Win rules by challenge type. Colour needs every number's count. Puzzle, collectable progress
	/// and goal space need lM.numCaptures captures, and score goal space and full also need
	/// lM.cGradeScore points. Compound needs every count plus that score, and any other type is
	/// never won.
	/// </summary>
	public bool CheckLevelWon(){
		if (lM.challengeType == colourProgressChallenge){
			for (int i = 0; i < lM.numNums; i++){
				if (doneNum[i] < lM.challengeNum[i,1]){ 
					return false;
				}
			}
			return true;
		}
		if (lM.challengeType == puzzleChallenge || lM.challengeType == collectableProgressChallenge || lM.challengeType == goalSpaceChallenge){
			if (doneNum[0] < lM.numCaptures){
				return false;
			}
			return true;
		}
		if (lM.challengeType == scoreGoalSpaceChallenge || lM.challengeType == fullChallenge){
			if (doneNum[0] < lM.numCaptures || currentScore < lM.cGradeScore){
				return false;
			}
			if (currentScore < lM.cGradeScore){
				return false;
			}
			return true;
		}
		if (lM.challengeType == compoundChallenge){
			for (int i = 0; i < lM.numNums; i++){
				if (doneNum[i] < lM.challengeNum[i,1]){
					return false;
				}
			}
			if (currentScore < lM.cGradeScore){
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sum of the remaining uses in the first lM.numPowerOps power op slots.
	/// </summary>
	public int NumPowerOpsLeft(){
		int n = 0;
		for (int i = 0; i < lM.numPowerOps; i++){
			n += lM.powerOpInfo[i, 1];
		}
		return n;
	}

	/// <summary>
	/// Hands out the first free pooled score object, marking it busy and visible; returns -1 when
	/// all 20 are busy.
	/// </summary>
	private int GetPooledScoreObject(){
		int i = 0;
		do{
			if (scoreDisplayObjectPool[i].GetComponent<SuicideBomb>().inPool){
				scoreDisplayObjectPool[i].GetComponent<SuicideBomb>().inPool = false;
				scoreDisplayObjectPool[i].GetComponent<Renderer>().enabled = true;
				return i;
			}
			i++;
		} while (i < maxNumScoreObjects);
		Debug.Log("No pooled object found");
		return -1;
	}

	/// <summary>
	/// Hands out the first free ribbon in the same way; returns -1 when all 5 are busy.
	/// </summary>
	private int GetPooledCollectableObject(){
		int i = 0;
		do {
			if (collectsDisplayObjectPool[i].GetComponent<SuicideBomb>().inPool){
				collectsDisplayObjectPool[i].GetComponent<SuicideBomb>().inPool = false;
				collectsDisplayObjectPool[i].GetComponent<Renderer>().enabled = true;
				return i;
			}
			i++;
		} while (i < maxNumCollectObjects);
		return -1;
	}

	/// <summary>
	/// Does nothing in the Off, Finished or AttractMode states or while the tutorial runs. On
	/// return, the saved flag is cleared and the clock resumes unless the pause menu is open, whose
	/// Continue resumes it later. On pause, the clock is frozen and the last snapshot is written
	/// together with the seconds left: 0 for an untimed level, the full timer if it hasn't started,
	/// otherwise the end time minus the pause time.
	/// </summary>
	void OnApplicationPause(bool status){
		if (gameState == Off || gameState == Finished || gameState == AttractMode  || tU.tutorialIsRunning){
			return;
		}

		if (!status){
			PlayerPrefsX.SetBool("savedGame", false);
			if (gameState != Paused){
				if (lM.timer > 0){
					ResumeTimer();
				}
			} 
			return;
		}

		Debug.Log("Saving game");
		if (lM.timer > 0){
			if (!timerStarted){
				PlayerPrefs.SetInt("secondsLeft", lM.timer);
			} else {
				if (timePaused == DateTime.MinValue){
					PauseTimer();
				}
				PlayerPrefs.SetInt("secondsLeft", (int)(timeToEndLevel - timePaused).TotalSeconds);
			}
		} else {
			PlayerPrefs.SetInt("secondsLeft", 0);
		}
		PlayerPrefs.SetInt("currentLevel", nG.currentLevel);
		// The numMoves key stores backupMovesLeft, which TakeSnapshot copies from numMoves, the
		// count of moves made.
		PlayerPrefs.SetInt("numMoves", backupMovesLeft);
		PlayerPrefsX.SetBool("usedPowerOp", usedPowerOp);
		PlayerPrefs.SetInt("currentScore", backupScore);

		PlayerPrefsX.SetIntArray("doneNum", backupDoneNum);
		PlayerPrefsX.SetIntArray("blocks", backupBlocks);
		PlayerPrefsX.SetIntArray("values", backupValues);
		// Captured positions are written only when some exist; ReloadSavedGame reads them only
		// when numCaptured is above 0.
		if (backupNumCaptured > 0){
			PlayerPrefsX.SetIntArray("squaresX", backupCapturedX);
			PlayerPrefsX.SetIntArray("squaresY", backupCapturedY);
		}
		PlayerPrefs.SetInt("numCaptured", backupNumCaptured);
		PlayerPrefs.SetInt("previousScore", previousScore);
		PlayerPrefs.SetString("previousGradeOnWall", gM.previousGradeOnWall);
		PlayerPrefs.SetString("previousGradePlayed", gM.previousGradePlayed);
		int i;
		int[] opTypes = new int[4];
		int[] opCounts = new int[4];
		// Four operator slots and three power op slots are each saved as a type array and a count
		// array.
		for (i = 0; i < 4; i++){
			opTypes[i] = lM.operatorInfo[i, 0];
			opCounts[i] = lM.operatorInfo[i, 1];
		}
		PlayerPrefsX.SetIntArray("opTypes", opTypes);
		PlayerPrefsX.SetIntArray("opCounts", opCounts);
		int[] powerOpTypes = new int[3];
		int[] powerOpCounts = new int[3];
		for (i = 0; i < 3; i++){
			powerOpTypes[i] = lM.powerOpInfo[i, 0];
			powerOpCounts[i] = lM.powerOpInfo[i, 1];
		}
		PlayerPrefsX.SetIntArray("powerOpTypes", powerOpTypes);
		PlayerPrefsX.SetIntArray("powerOpCounts", powerOpCounts);
		PlayerPrefs.SetInt("currentChallenge", cM.currentPrizeChallenge);
		PlayerPrefsX.SetBool("savedGame", true);
	}

	/// <summary>
	/// Sizes the snapshot to the grid. The captured lists hold 81 entries, as many as a 9 by 9 grid
	/// has squares.
	/// </summary>
	private void InitSnapshot(){
		backupBlocks = new int[lM.levelHeight * lM.levelWidth];
		backupValues = new int[lM.levelHeight * lM.levelWidth];
		backupCapturedX = new int[81];
		backupCapturedY = new int[81];
		backupDoneNum = new int[3];
	}

	/// <summary>
	/// Copies score, moves, board and goal counts. The grid is flattened column by column at index
	/// i times levelHeight plus j, e.g. on a grid 8 high square (2, 3) is entry 19. ReloadSavedGame
	/// reads it back in the same order.
	/// </summary>
	private void TakeSnapshot(){
		backupScore = currentScore;
		backupMovesLeft = numMoves;
		int n = 0;
		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = 0; j < lM.levelHeight; j++){
				backupBlocks[n] = lM.levelMap[i,j];
				backupValues[n] = lM.levelValue[i,j];
				n++;
			}
		}
		backupNumCaptured = 0;
		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = 0; j < lM.levelHeight; j++){
				if (lM.levelDone[i, j]){
					backupCapturedX[backupNumCaptured] = i;
					backupCapturedY[backupNumCaptured] = j;
					backupNumCaptured++;
				}
			}
		}
		for (int i = 0; i < 3; i++){
			backupDoneNum[i] = doneNum[i];
		}
	}

	/// <summary>
	/// Rebuilds a saved level from PlayerPrefs and returns whether it all loaded. Each key is read
	/// with a sentinel default, and the first missing one returns false; values read before it have
	/// already been written into lM, gM and this object. Block and value arrays are read at the
	/// current grid size taken from lM. lM.timer receives the seconds that were left, 0 for an
	/// untimed level.
	/// </summary>
	public bool ReloadSavedGame(){
		lM.timer = PlayerPrefs.GetInt("secondsLeft", -1);
Debug.Log("A");
		if (lM.timer == -1){
			return false;
		}
		numMoves = PlayerPrefs.GetInt("numMoves", -1);
Debug.Log("B");
		if (numMoves == -1){
			return false;
		}
		usedPowerOp = PlayerPrefsX.GetBool("usedPowerOp", false);
		currentScore = PlayerPrefs.GetInt("currentScore", -1);
Debug.Log("C");
		if (currentScore == -1){
			return false;
		}
Debug.Log("D");
		doneNum = PlayerPrefsX.GetIntArray("doneNum", -1, 3);
		// Only the first element of each array is compared with its sentinel.
		if (doneNum[0] == -1){
			return false;
		}
Debug.Log("E");
		int[] tmpBlocks = PlayerPrefsX.GetIntArray("blocks", 5, lM.levelHeight * lM.levelWidth);
		if (tmpBlocks[0] == 5){
			return false;
		}
Debug.Log("F");
		int[] tmpValues = PlayerPrefsX.GetIntArray("values", -2, lM.levelHeight * lM.levelWidth);
		if (tmpValues[0] == -2){
			return false;
		}
		int n = 0;
		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = 0; j < lM.levelHeight; j++){
				lM.levelMap[i, j] = tmpBlocks[n];
				lM.levelValue[i, j] = tmpValues[n];
				n++;
			}
		}
		lM.InitLevelTargetValues();
Debug.Log("G");
		int numCaptured = PlayerPrefs.GetInt("numCaptured", -1);
		if (numCaptured == -1){
			return false;
		}
		if (numCaptured > 0){
Debug.Log("H");
			int[] tmpSquaresX = PlayerPrefsX.GetIntArray("squaresX", -1, numCaptured);
			if (tmpSquaresX[0] == -1){
				return false;
			}
Debug.Log("I");
			int[] tmpSquaresY = PlayerPrefsX.GetIntArray("squaresY", -1, numCaptured);
			if (tmpSquaresY[0] == -1){
				return false;
			}
			for (int i = 0; i < numCaptured; i++){
				lM.levelDone[tmpSquaresX[i], tmpSquaresY[i]] = true;
			}
		}
Debug.Log("J");
		
		int[] tmpOpTypes = PlayerPrefsX.GetIntArray("opTypes", -1, 4);
		if (tmpOpTypes[0] == -1){
			return false;
		}

Debug.Log("K");
		int[] tmpOpCounts = PlayerPrefsX.GetIntArray("opCounts", -2, 4);
		if (tmpOpCounts[0] == -2){
			return false;
		}
		for (int i = 0; i < 4; i++){
			lM.operatorInfo[i,0] = tmpOpTypes[i];
			lM.operatorInfo[i,1] = tmpOpCounts[i];
		}
Debug.Log("L");
		int[] tmpPowerOpTypes = PlayerPrefsX.GetIntArray("powerOpTypes", -2, 3);
		if (tmpPowerOpTypes[0] == -2){
			return false;
		}
Debug.Log("M");
		int[] tmpPowerOpCounts = PlayerPrefsX.GetIntArray("powerOpCounts", -2, 3);
		if (tmpPowerOpCounts[0] == -2){
			return false;
		}
		// numPowerOps is recounted as the slots whose type isn't -1.
		lM.numPowerOps = 0;
		for (int i = 0; i < 3; i++){
			lM.powerOpInfo[i, 0] = tmpPowerOpTypes[i];
			lM.powerOpInfo[i, 1] = tmpPowerOpCounts[i];
			if (lM.powerOpInfo[i, 0] != -1){
				lM.numPowerOps++;
			}
		}
Debug.Log("N");
		previousScore = PlayerPrefs.GetInt("previousScore", -2);
		if (previousScore == -2){
			return false;
		}
Debug.Log("O");
		gM.previousGradeOnWall = PlayerPrefs.GetString("previousGradeOnWall", "ERROR");
		if (gM.previousGradeOnWall == "ERROR"){
			return false;
		}
Debug.Log("P");
		gM.previousGradePlayed = PlayerPrefs.GetString("previousGradePlayed", "ERROR");
		if (gM.previousGradePlayed == "ERROR"){
			return false;
		}
Debug.Log("Q");
		cM.currentPrizeChallenge = PlayerPrefs.GetInt("currentChallenge", -2);
		if (cM.currentPrizeChallenge == -2){
			return false;
		}
Debug.Log("R");
		return true;
	}

	/// <summary>
	/// Allocates the redo copy at the grid size; lastMoveValid stays false until the first move is
	/// recorded.
	/// </summary>
	private void InitLastMove(){
		lastBlocks = new int[lM.levelWidth, lM.levelHeight];
		lastValues = new int[lM.levelWidth, lM.levelHeight];
		lastCaptured = new bool[lM.levelWidth, lM.levelHeight];
		lastTargets = new int[lM.levelWidth, lM.levelHeight, 3];
		lastDoneNum = new int[3];
		lastMoveValid = false;
	}

	/// <summary>
	/// Copies values, cell codes, captures, targets and goal counts, plus the swipe, its operator
	/// and the score, before a move changes anything.
	/// </summary>
	private void RecordLastMove(){
		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = 0; j < lM.levelHeight; j++){
				lastValues[i, j] = lM.levelValue[i, j];
				lastBlocks[i, j] = lM.levelMap[i, j];
				lastCaptured[i, j] = lM.levelDone[i, j];
				lastTargets[i, j, 0] = lM.levelTarget[i, j, 0];
				lastTargets[i, j, 1] = lM.levelTarget[i, j, 1];
				lastTargets[i, j, 2] = lM.levelTarget[i, j, 2];
			}
		}
		for (int i = 0; i < 3; i++){
			lastDoneNum[i] = doneNum[i];
		}
		lastSwipeX = swipedX;
		lastSwipeY = swipedY;
		lastSwipeDirection = swipeDirection;
		lastOperator = swipeOperator;
		lastScore = currentScore;
		lastMoveValid = true;
	}

	/// <summary>
	/// Restores the board from the redo copy and redraws and punches every cell with a code of -4
	/// or above. The move is refunded, the score restored and a limited operator gets its use back.
	/// If that brings the operator back to 1 use, it is selected again.
	/// </summary>
	private void ReinstateLastMove(){
		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = 0; j < lM.levelHeight; j++){
				lM.levelValue[i, j] = lastValues[i, j];
				lM.levelMap[i, j] = lastBlocks[i, j];
				lM.levelDone[i, j] = lastCaptured[i, j];
				lM.levelTarget[i, j, 0] = lastTargets[i, j, 0];
				lM.levelTarget[i, j, 1] = lastTargets[i, j, 1];
				lM.levelTarget[i, j, 2] = lastTargets[i, j, 2];
			}
		}
		for (int i = 0; i < 3; i++){
			doneNum[i] = lastDoneNum[i];
		}
		for (int i = 0; i < lM.levelWidth; i++){
			for (int j = 0; j < lM.levelHeight; j++){
				if (lM.levelMap[i, j] >= -4){
					lD.SetSquare(i, j);
					lD.SetValue(i, j);
					PunchSquare(i, j);
				}
			}
		}
		numMoves--;
		currentScore = lastScore;
		if (lM.operatorInfo[lastOperator,1] != unlimitedOperatorCount){
			lM.operatorInfo[lastOperator,1]++;
			lD.UpdateOperatorCountDisplay(lastOperator);
			if (lM.operatorInfo[lastOperator,1] == 1){
				lD.UpdateSelectedOperatorDisplay(lastOperator);
			}
		}
		lD.UpdateMovesDisplay();
		lD.UpdateGoalDisplay();
		lD.UpdateScoreDisplay(true, -1);
	}

	/// <summary>
	/// Slides the offer box below the screen in 0.25 seconds, then moves it back to z -101.
	/// </summary>
	private void HideRedoBox(){
		LeanTween.moveLocalY(offerRedoDisplayObject, -wC.worldHeight, 0.25f).setEase(LeanTweenType.easeInQuad);
		LeanTween.moveLocalZ(offerRedoDisplayObject, -101, 0.1f).setDelay(0.25f);
	}

	/// <summary>
	/// Undoes the move and selects the first operator slot whose kind differs from the one last
	/// used. It loads the last swipe into the swipe fields and raises squareSwiped, so the next
	/// Update replays the swipe with the new operator and the same new number.
	/// </summary>
	private IEnumerator AutoRedo(){
		yield return StartCoroutine(UnCombineNumbers());
		yield return new WaitForSeconds(0.25f);
		for (int i = 0; i < lM.numOperators; i++){
			if (lM.operatorInfo[i,0] != lM.operatorInfo[lastOperator,0]){
				currentOperator = i;
				lD.UpdateSelectedOperatorDisplay(currentOperator);
				break;
			}
		}
		swipedX = lastSwipeX;
		swipedY = lastSwipeY;
		swipeDirection = lastSwipeDirection;
		swipeOperator = currentOperator;
		useRedoIntroducedNumber = true;
		squareSwiped = true;
		gameState = Running;
	}

	/// <summary>
	/// Sizes the offer box to 90% of the space under the grid, no wider than 80% of the screen, and
	/// slides it up to the middle of that space. When lM.GetNumActivePowerOps() returns 2, the
	/// message names the operator that AutoRedo will pick.
	/// </summary>
	private void DisplayOfferRedo(){
		float a;
		string s = string.Empty;

		a = lD.gridTopLeft.y - lD.gridHeight - wC.worldBottomLeft.y;
		tM.ScaleGameObjectToHeight(offerRedoDisplayObject, a * 0.9f);
		if (offerRedoDisplayObject.transform.localScale.x > wC.worldWidth * 0.8f){
			tM.ScaleGameObjectToWidth(offerRedoDisplayObject, wC.worldWidth * 0.8f);
		}
		offerRedoDisplayObject.transform.position = new Vector3(0, -wC.worldHeight, -7);
		if (lM.GetNumActivePowerOps() == 2){
			for (int i = 0; i < lM.numOperators; i++){
				if (lM.operatorInfo[i,0] != lM.operatorInfo[lastOperator,0]){
					if (lM.operatorInfo[i,0] == addOperator){
						s = "Redo swipe using ADD?";
					} else if (lM.operatorInfo[i,0] == subtractOperator){
						s = "Redo swipe using\nSUBTRACT?";
					} else if (lM.operatorInfo[i, 0] == divideOperator){
						s = "Redo swipe usin\nDIVIDE?";
					} else if (lM.operatorInfo[i, 0] == multiplyOperator){
						s = "Redo swipe using\nMULTIPLY?";
					}
					break;
				}
			}
		} else {
			s = "Redo your swipe?";
		}
		offerRedoDisplayObject.transform.FindChild("Message").GetComponent<TextMesh>().text = s;
		LeanTween.moveLocalY(offerRedoDisplayObject, wC.worldBottomLeft.y + a / 2, 0.25f).setEase(LeanTweenType.easeOutQuad);
	}

	/// <summary>
	/// Places a transparent arrow on the edge of the last swiped square, facing the swipe: rotated
	/// 90 degrees for up, -90 for down, 180 for left. It pulses between clear and half opaque until
	/// HideRedoArrow cancels it.
	/// </summary>
	public void DisplayRedoArrow(){
		Vector3 pos;

		LeanTween.cancel(redoArrow);
		tM.ScaleGameObjectToHeight(redoArrow, lD.squareHeight * 0.8f);
		redoArrow.GetComponent<Renderer>().material.color = new Color(redoArrow.GetComponent<Renderer>().material.color.r, redoArrow.GetComponent<Renderer>().material.color.g, redoArrow.GetComponent<Renderer>().material.color.b, 0);
		pos = lD.squareDisplayObject[lastSwipeX, lastSwipeY].transform.position;
		pos.z -= 2;
		redoArrow.transform.rotation = Quaternion.identity;
		if (lastSwipeDirection == swipeUp){
			redoArrow.transform.Rotate(new Vector3(0, 0, 90));
			pos.y += lD.squareHeight / 2f;
		}
		if (lastSwipeDirection == swipeDown){
			redoArrow.transform.Rotate(new Vector3(0, 0, -90));
			pos.y -= lD.squareHeight / 2f;
		}
		if (lastSwipeDirection == swipeLeft){
			redoArrow.transform.Rotate(new Vector3(0, 0, 180));
			pos.x -= lD.squareHeight / 2f;
		}
		if (lastSwipeDirection == swipeRight){
			pos.x += lD.squareHeight / 2f;
		}
		redoArrow.transform.position = pos;
		LeanTween.alpha(redoArrow, 0.5f, 0.5f).setRepeat(-1).setLoopPingPong();
	}

	/// <summary>
	/// Fades the arrow out in 0.5 seconds, then moves it to z -101.
	/// </summary>
	public void HideRedoArrow(){
		LeanTween.cancel(redoArrow);
		LeanTween.alpha(redoArrow, 0, 0.5f);
		LeanTween.moveLocalZ(redoArrow, -101, 0.1f).setDelay(0.5f);
	}

	/// <summary>
	/// Pulses both squares of the last swipe between full and 15% opacity until
	/// UnHighlightRedoSqaures stops it.
	/// </summary>
	private void HighlightRedoSquares(){
		LeanTween.alpha(lD.squareDisplayObject[lastSwipeX, lastSwipeY], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
		LeanTween.alpha(lD.valueDisplayObject[lastSwipeX, lastSwipeY], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
		if (lastSwipeDirection == swipeRight){
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX+1, lastSwipeY], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX+1, lastSwipeY], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
		}
		if (lastSwipeDirection == swipeLeft){
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX-1, lastSwipeY], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX-1, lastSwipeY], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
		}
		if (lastSwipeDirection == swipeUp){
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX, lastSwipeY-1], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX, lastSwipeY-1], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
		}
		if (lastSwipeDirection == swipeDown){
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX, lastSwipeY+1], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX, lastSwipeY+1], 0.15f, 0.5f).setRepeat(-1).setLoopPingPong();
		}
	}

	/// <summary>
	/// Stops the pulse on both squares and fades them back to full opacity.
	/// </summary>
	private void UnHighlightRedoSqaures(){
		lD.UnHighlightSquare(lastSwipeX, lastSwipeY);
		LeanTween.cancel(lD.squareDisplayObject[lastSwipeX, lastSwipeY]);
		LeanTween.cancel(lD.valueDisplayObject[lastSwipeX, lastSwipeY]);
		LeanTween.alpha(lD.squareDisplayObject[lastSwipeX, lastSwipeY], 1, 0.25f);
		LeanTween.alpha(lD.valueDisplayObject[lastSwipeX, lastSwipeY], 1, 0.25f);
		if (lastSwipeDirection == swipeRight){
			LeanTween.cancel(lD.squareDisplayObject[lastSwipeX+1, lastSwipeY]);
			LeanTween.cancel(lD.valueDisplayObject[lastSwipeX+1, lastSwipeY]);
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX+1, lastSwipeY], 1, 0.25f);
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX+1, lastSwipeY], 1, 0.25f);
			lD.UnHighlightSquare(lastSwipeX+1, lastSwipeY);
		}
		if (lastSwipeDirection == swipeLeft){
			LeanTween.cancel(lD.squareDisplayObject[lastSwipeX-1, lastSwipeY]);
			LeanTween.cancel(lD.valueDisplayObject[lastSwipeX-1, lastSwipeY]);
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX-1, lastSwipeY], 1, 0.25f);
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX-1, lastSwipeY], 1, 0.25f);
			lD.UnHighlightSquare(lastSwipeX-1, lastSwipeY);
		}
		if (lastSwipeDirection == swipeUp){
			LeanTween.cancel(lD.squareDisplayObject[lastSwipeX, lastSwipeY-1]);
			LeanTween.cancel(lD.valueDisplayObject[lastSwipeX, lastSwipeY-1]);
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX, lastSwipeY-1], 1, 0.25f);
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX, lastSwipeY-1], 1, 0.25f);
			lD.UnHighlightSquare(lastSwipeX, lastSwipeY-1);
		}
		if (lastSwipeDirection == swipeDown){
			LeanTween.cancel(lD.squareDisplayObject[lastSwipeX, lastSwipeY+1]);
			LeanTween.cancel(lD.valueDisplayObject[lastSwipeX, lastSwipeY+1]);
			LeanTween.alpha(lD.squareDisplayObject[lastSwipeX, lastSwipeY+1], 1, 0.25f);
			LeanTween.alpha(lD.valueDisplayObject[lastSwipeX, lastSwipeY+1], 1, 0.25f);
			lD.UnHighlightSquare(lastSwipeX, lastSwipeY+1);
		}
	}

	/// <summary>
	/// Explains the redo button. Setting ExplainingRedo makes Update skip play while the button is
	/// lifted in front of the darkened layer and pulsed at 150%. Once the Messenger gets a
	/// response, the button is restored, the explanation is stored as done and play returns to
	/// Running.
	/// </summary>
	private IEnumerator ExplainRedo(){
		ScreenEffects sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		Messenger m = new Messenger();

		gameState = ExplainingRedo;
		Vector3 origPos = lD.redoDisplayObject.transform.position, newPos = origPos;
		newPos.z = sE.GetDarkDepth() - 0.1f;
		yield return new WaitForSeconds(0.5f);
		sE.DarkenScreen();
		lD.redoDisplayObject.transform.position = newPos;
		Vector3 origScale = lD.redoDisplayObject.transform.localScale;
		LeanTween.scale(lD.redoDisplayObject, origScale * 1.5f, 0.5f).setRepeat(-1).setLoopPingPong();
		m.Alert("REDO", "This is your REDO button!\n\nIf you ADD or SUBTRACT\nby mistake, simply\nREDO your swipe!\n\nHere to help!");
		while (m.response == 0){
			yield return null;
		}
		LeanTween.cancel(lD.redoDisplayObject);
		lD.redoDisplayObject.transform.localScale = origScale;
		sE.LightenScreen();
		yield return new WaitForSeconds(0.25f);
		lD.redoDisplayObject.transform.position = origPos;
		neverUsedRedo = false;
		PlayerPrefsX.SetBool("neverUsedRedo", neverUsedRedo);
		gameState = Running;
	}

	/// <summary>
	/// Animates the undo of the last swipe: both values shrink away, both squares are uncaptured,
	/// the two old values return, and the swiped one slides from the neighbour back to its own
	/// square. ReinstateLastMove then restores the whole board, counts and score.
	/// </summary>
	private IEnumerator UnCombineNumbers(){
		int newX = 0, newY = 0;

		yield return new WaitForSeconds(0.5f);
		if (lastSwipeDirection == swipeRight){
			newX = lastSwipeX + 1;
			newY = lastSwipeY;
		}
		if (lastSwipeDirection == swipeLeft){
			newX = lastSwipeX - 1;
			newY = lastSwipeY;
		}
		if (lastSwipeDirection == swipeUp){
			newX = lastSwipeX;
			newY = lastSwipeY - 1;
		}
		if (lastSwipeDirection == swipeDown){
			newX = lastSwipeX;
			newY = lastSwipeY + 1;
		}
		Vector3 origPos = lD.valueDisplayObject[lastSwipeX, lastSwipeY].transform.position;
		LeanTween.scale(lD.valueDisplayObject[lastSwipeX, lastSwipeY], Vector3.zero, 0.1f);
		LeanTween.scale(lD.valueDisplayObject[newX, newY], Vector3.zero, 0.1f);
		lM.levelDone[lastSwipeX, lastSwipeY] = lM.levelDone[newX, newY] = false;
		lD.SetSquare(newX, newY);
		lD.SetSquare(lastSwipeX, lastSwipeY);
		yield return new WaitForSeconds(0.1f);
		lM.levelValue[lastSwipeX, lastSwipeY] = lastValues[lastSwipeX, lastSwipeY];
		lM.levelValue[newX, newY] = lastValues[newX, newY];
		lD.SetValue(lastSwipeX, lastSwipeY);
		lD.SetValue(newX, newY);
		lD.valueDisplayObject[lastSwipeX, lastSwipeY].transform.position = lD.valueDisplayObject[newX, newY].transform.position;
		LeanTween.move(lD.valueDisplayObject[lastSwipeX, lastSwipeY], origPos, 0.5f);
		LeanTween.scale(lD.valueDisplayObject[lastSwipeX, lastSwipeY], lD.valueScale, 0.1f).setEase(LeanTweenType.easeOutQuad);
		LeanTween.scale(lD.valueDisplayObject[newX, newY], lD.valueScale, 0.5f);
		yield return new WaitForSeconds(0.5f);
		ReinstateLastMove();
		yield return new WaitForSeconds(0.5f);
	}
}
