/*
 * Runs the three prize challenges (Easy, Medium, Hard): it builds each one's level settings
 * through LevelManager, keeps them in PlayerPrefs and shows them on a page that slides in and
 * scrolls between difficulties. CreateChallenge randomises settings into lM, copies them into the
 * per-difficulty arrays and saves them; PrepareChallengeForPlay copies one difficulty back into lM
 * before it is drawn or played. DisplayChallengePage builds the page, and RefreshCurrentChallenge
 * or SetChallengePageInfo fill in the card; ScrollLeft, ScrollRight and FinishedScrolling change
 * currentPrizeChallenge and redraw it. Each difficulty has a due time that, together with a
 * validated clock or noTimeDelay, controls when a new challenge may be built. WonChallenge pays
 * out, reschedules and clears challengeType so the next refresh builds a new one, while Update
 * shows a countdown whenever the page is showing.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using System;   // For TimeSpan

public class ChallengeManager : MonoBehaviour {

	/// <summary>
	/// Locked and None share -1. None marks both "no difficulty selected" in currentPrizeChallenge
	/// and "no challenge built" in challengeType, while Easy, Medium and Hard index every
	/// per-difficulty array of size 3.
	/// </summary>
	public const int Locked = -1;
	public const int None = -1;
	public const int Easy = 0;
	public const int Medium = 1;
	public const int Hard = 2;

	// Level achieved beyond which new version of challenge type is triggered
	const int Value2NoMatching = 4;				// 2 values diff colours
	/// <summary>
	/// CreateChallenge tests these with a strict greater-than, checking from BigNumbers downward,
	/// so the first threshold passed wins. For example, level 50 passes Collect (46) but not
	/// BigNumbers, so it draws a type from 2 to 5.
	/// </summary>
	const int Value2Matching = 16;				// 2 values matching colours
	const int Value3 = 21;						// 3 values 
	const int Capture = 31;						// + capture challenge
	const int Collect = 46;						// + collection challenge
	const int Explode = 61;						// + exploding piece challenge
	const int BigNumbers = 91;					// + bigger target numbers

	// pagestatus
	const int NotDisplayed = 0;
	/// <summary>
	/// Update only works while the status is ShowingChallenges, and FinishedScrolling reads
	/// ScrollingLeft to choose the side the new card enters from.
	/// </summary>
	const int ShowingChallenges = 1;
	const int ScrollingLeft = 2;
	const int ScrollingRight = 3;

	LevelManager lM;
	WorldCoords wC;
	TextManager tM;
	GoalManager gM;
	PlayerStats pS;
	RewardClaimer rC;

	/// <summary>
	/// Index of the difficulty on screen. It is None when the page is removed, and
	/// BuildChallengePage turns None into Easy.
	/// </summary>
	public int currentPrizeChallenge;
	/// <summary>
	/// Coins paid for each difficulty, chosen in CreateChallenge and paid by WonChallenge.
	/// </summary>
	public int[] reward;
	/// <summary>
	/// Per difficulty, None until a challenge is built and again after it is won. CreateChallenge
	/// stores 0 for value challenges, 1 for capture, 2 for collect and 3 for a capture made
	/// targeted.
	/// </summary>
	public int[] challengeType;

	/// <summary>
	/// Width and height of each difficulty's stored map. These must match the sizes of
	/// levelMapEasy, levelMapMedium and levelMapHard, because the save and load loops use them as
	/// bounds.
	/// </summary>
	int[] levelWidth;
	int[] levelHeight;
	int[,] levelMapEasy;
	int[,] levelMapMedium;
	int[,] levelMapHard;

	/// <summary>
	/// Per-difficulty copies of lM's operator settings, taken at the end of CreateChallenge and put
	/// back into lM by PrepareChallengeForPlay.
	/// </summary>
	int[] operatorAdd;
	int[] operatorSub;
	int[] operatorDiv;
	int[] operatorMul;
	
	bool usingHelp = false;
	
	int[] numCaptures;
	/// <summary>
	/// Indexed [difficulty, number 0-2, pair 0-1] and flattened into 18 ints when saved.
	/// </summary>
	int[,,] challengeNum;
	int[] maxMoves;
	int[] timer;
	int[] numNums;

	/// <summary>
	/// Empty parent that the background, header, footer, title and card are attached to, so a
	/// single tween on it slides the whole page.
	/// </summary>
	GameObject scrollHandle;

	/// <summary>
	/// The card prefab, reused for every difficulty and updated in place rather than recreated.
	/// </summary>
	GameObject challengeDisplayObject;

	Texture2D[] boxTop;
	/// <summary>
	/// Vertical distance from the card's origin to its Middle child. DisplayChallengePage adds it
	/// so the Middle lines up with the camera's height.
	/// </summary>
	float yOffset;
	float headerHeight;
	float footerHeight;
	
	/// <summary>
	/// Layout of the ChallengeNum children, captured once in Start and passed to
	/// gM.SetChallengeInfo on every redraw. origX holds the local x of the three children in its x,
	/// y and z components.
	/// </summary>
	Vector3 origScale;
	Vector3 origX;
	float origY;
	GameObject headerObj;
	GameObject footerObj;
	
	public Texture2D[] challengePassPic;

	Texture2D scrollLeftOn;
	Texture2D scrollRightOn;
	Texture2D scrollLeftOff;
	Texture2D scrollRightOff;

	
	GameObject scrollL;
	GameObject scrollR;

	/// <summary>
	/// One of the four page-status constants above.
	/// </summary>
	int pageStatus;

	/// <summary>
	/// AnnounceChallengeUnlock unlocks a difficulty once levelReached is at least one above this
	/// value. These values are set in Start and not saved.
	/// </summary>
	public int[] unlockAtLevel;
	public bool[] unlockedChallenge;
	/// <summary>
	/// Set once the player has seen a ready challenge for a difficulty, and cleared whenever a new
	/// due time is set or the difficulty is unlocked.
	/// </summary>
	bool[] seenChallenge;
	/// <summary>
	/// Not saved. SetChallengePageInfo sets an entry, and Update clears it when the clock cannot be
	/// validated, so the card is drawn again once it can.
	/// </summary>
	bool[] validAndDisplayed;

	/// <summary>
	/// Loaded from the key "newNoTimeDelay". When an entry is set, winning makes the next challenge
	/// due at once and RefreshCurrentChallenge skips the clock validation check.
	/// </summary>
	public bool[] noTimeDelay;

	/// <summary>
	/// Stored as text under "dueTime" plus the index. MaxValue means not yet scheduled, and
	/// MinValue means due at once.
	/// </summary>
	DateTime[] dueTime;
	int[] minsBetweenChallenges;

	/// <summary>
	/// Start points this at the same TextMesh as errorMessage, so the countdown, the error texts
	/// and the empty string from SetChallengePageInfo all overwrite one another.
	/// </summary>
	TextMesh timeTillNextChallenge;
	TextMesh errorMessage;

	/// <summary>
	/// Finds the other managers before any Start runs, since Start needs wC and tM straight away.
	/// </summary>
	void Awake() {
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType(typeof(TextManager));
		gM = (GoalManager)FindObjectOfType(typeof(GoalManager));
		pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));		
		rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));
	}

	// Use this for initialization
	void Start () {
	
		currentPrizeChallenge = None;

		scrollHandle = new GameObject();
		// Created at the top edge of the world at z -101, then attached to scrollHandle and moved
		// by later tweens.
		challengeDisplayObject = Instantiate(Resources.Load("CHALLENGES/Challenge", typeof(GameObject))
							, new Vector3(0, wC.worldHeight, -101f), Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight(challengeDisplayObject, wC.worldHeight * 0.1f);

		// Calculate (and adjust for) any vertical offset
		challengeDisplayObject.transform.parent = scrollHandle.transform;
		// Measured after the scaling and parenting above, so the offset is in the card's final
		// size.
		yOffset = challengeDisplayObject.transform.position.y - challengeDisplayObject.transform.FindChild("Middle").transform.position.y;

		origScale = challengeDisplayObject.transform.Find("ChallengeNum1").transform.localScale;
		origX = new Vector3(challengeDisplayObject.transform.Find("ChallengeNum1").transform.localPosition.x
		                    , challengeDisplayObject.transform.Find("ChallengeNum2").transform.localPosition.x
		                    , challengeDisplayObject.transform.Find("ChallengeNum3").transform.localPosition.x);
		origY = challengeDisplayObject.transform.Find("ChallengeNum1").transform.localPosition.y;
		scrollL = challengeDisplayObject.transform.Find("ScrollLeftIcon").gameObject;
		scrollR = challengeDisplayObject.transform.Find("ScrollRightIcon").gameObject;

		scrollLeftOn = Resources.Load<Texture2D>("BUTTONS/ScrollLeftOn");
		scrollLeftOff = Resources.Load<Texture2D>("BUTTONS/ScrollLeftOff");
		scrollRightOn = Resources.Load<Texture2D>("BUTTONS/ScrollRightOn");
		scrollRightOff = Resources.Load<Texture2D>("BUTTONS/ScrollRightOff");
		
		boxTop = new Texture2D[3];
		boxTop[Easy] = Resources.Load<Texture2D>("BOXES/boxtopgreen");
		boxTop[Medium] = Resources.Load<Texture2D>("BOXES/boxtopyellow");
		boxTop[Hard] = Resources.Load<Texture2D>("BOXES/boxtopred");

		headerHeight = wC.worldHeight * 0.1f;
		footerHeight = wC.worldHeight * 0.1f;
		
		errorMessage = challengeDisplayObject.transform.Find("ErrorMessage").GetComponent<TextMesh>();
		// Both names share one text object, as noted on the field.
		timeTillNextChallenge = errorMessage;

		dueTime = new DateTime[3];
		// A missing key parses back as MaxValue, the "never scheduled" marker. If TryParse fails,
		// the out value is default(DateTime), which is MinValue, so the challenge counts as due at
		// once.
		for (int i = 0; i <= 2; i++) {
			string key = "dueTime" + i.ToString();
			DateTime dt = DateTime.MaxValue;
			DateTime.TryParse(PlayerPrefs.GetString(key, dt.ToString()), out dueTime[i]);
			Debug.Log("Loaded time for " + i.ToString() + " of " + dueTime[i].ToString());
		}
		

		// Read with None as the default value and 3 as the length, so a fresh install starts with
		// no challenge built for any difficulty.
		challengeType = PlayerPrefsX.GetIntArray("challengeType", None, 3);

		// The default of 1 gives each map at least a 1 by 1 array before any challenge has been
		// made.
		levelWidth = PlayerPrefsX.GetIntArray("levelWidth", 1, 3);
		levelHeight = PlayerPrefsX.GetIntArray("levelHeight", 1, 3);

		// The flat array is column-major: x in the outer loop, y in the inner, index = x * height
		// + y. With width 3 and height 2, cell (1,0) comes from index 2. SaveChallenges writes in
		// the same order.
		levelMapEasy = new int[levelWidth[Easy], levelHeight[Easy]];
		int[] shapeArray = PlayerPrefsX.GetIntArray("levelMapEasy", 0, levelWidth[Easy] * levelHeight[Easy]);
		int i2 = 0;
		for (int x = 0; x < levelWidth[Easy]; x++) {
			for (int y = 0; y < levelHeight[Easy]; y++) {
				levelMapEasy[x, y] = shapeArray[i2++];
			}			
		}

		levelMapMedium= new int[levelWidth[Medium], levelHeight[Medium]];
		shapeArray = PlayerPrefsX.GetIntArray("levelMapMedium", 0, levelWidth[Medium] * levelHeight[Medium]);
		i2 = 0;
		for (int x = 0; x < levelWidth[Medium]; x++) {
			for (int y = 0; y < levelHeight[Medium]; y++) {
				levelMapMedium[x, y] = shapeArray[i2++];
			}			
		}

		levelMapHard = new int[levelWidth[Hard], levelHeight[Hard]];
		shapeArray = PlayerPrefsX.GetIntArray("levelMapHard", 0, levelWidth[Hard] * levelHeight[Hard]);
		i2 = 0;
		for (int x = 0; x < levelWidth[Hard]; x++) {
			for (int y = 0; y < levelHeight[Hard]; y++) {
				levelMapHard[x, y] = shapeArray[i2++];
			}			
		}

		operatorAdd = PlayerPrefsX.GetIntArray("operatorAdd", 0, 3);
		operatorSub = PlayerPrefsX.GetIntArray("operatorSub", 0, 3);
		operatorDiv = PlayerPrefsX.GetIntArray("operatorDiv", 0, 3);
		operatorMul = PlayerPrefsX.GetIntArray("operatorMul", 0, 3);
		numCaptures = PlayerPrefsX.GetIntArray("numCaptures", 0, 3);
		numNums = PlayerPrefsX.GetIntArray("numNums", 0, 3);
		maxMoves = PlayerPrefsX.GetIntArray("maxMoves", 0, 3);
		timer = PlayerPrefsX.GetIntArray("timer", 0, 3);		


		// Flat index = difficulty * 6 + number * 2 + pair. For example, Hard (2), number 1, pair 1
		// reads index 15. SaveChallenges uses the same nesting.
		challengeNum = new int[3,3,2];
		int[] challArray = PlayerPrefsX.GetIntArray("challengeNum", 0, 18);
		i2= 0;
		for (int j = 0; j <= 2; j++) {
			for (int k = 0; k < 3; k++) {
				for (int l = 0; l < 2; l++) {
					challengeNum[j,k,l] = challArray[i2++];
				}
			}

		}
		
		reward = PlayerPrefsX.GetIntArray("reward", 0, 3);
		

		seenChallenge = PlayerPrefsX.GetBoolArray("seenChallenge", false, 3);

		unlockedChallenge = PlayerPrefsX.GetBoolArray("unlockedChallenge", false, 3);

		// Wait after a win before the next challenge is due: 30 minutes for Easy, 4 hours for
		// Medium, 12 hours for Hard.
		minsBetweenChallenges = new int[3];
		minsBetweenChallenges[Easy] = 30;
		minsBetweenChallenges[Medium] = 240;
		minsBetweenChallenges[Hard] = 720;

		unlockAtLevel = new int[3];
		unlockAtLevel[Easy] = 7;
		unlockAtLevel[Medium] =16;
		unlockAtLevel[Hard] = 21;

		noTimeDelay = PlayerPrefsX.GetBoolArray("newNoTimeDelay", false, 3);

		challengePassPic = new Texture2D[3];
		challengePassPic[Easy] = (Texture2D)Resources.Load("CHALLENGES/EasyPass", typeof(Texture2D));
		challengePassPic[Medium] = (Texture2D)Resources.Load("CHALLENGES/MediumPass", typeof(Texture2D));
		challengePassPic[Hard] = (Texture2D)Resources.Load("CHALLENGES/HardPass", typeof(Texture2D));

		pageStatus = NotDisplayed;

		usingHelp = false;
		// Every entry starts false, so the first Update after showing a card that could not be
		// drawn will draw it.
		validAndDisplayed = new bool[3];
	}
	
	/// <summary>
	/// Writes every per-difficulty challenge array in the same layout Start reads. Due times,
	/// unlocked flags and seen flags are saved separately at the points where they change.
	/// </summary>
	void SaveChallenges() {
		PlayerPrefsX.SetIntArray("challengeType", challengeType);
		
		PlayerPrefsX.SetIntArray("levelWidth", levelWidth);
		PlayerPrefsX.SetIntArray("levelHeight", levelHeight);
		

		int[] shapeArray = new int[levelWidth[Easy] * levelHeight[Easy]];
		int i = 0;
		for (int x = 0; x < levelWidth[Easy]; x++) {
			for (int y = 0; y < levelHeight[Easy]; y++) {
				shapeArray[i++] = levelMapEasy[x, y];
			}			
		}
		PlayerPrefsX.SetIntArray("levelMapEasy", shapeArray);	

		shapeArray = new int[levelWidth[Medium] * levelHeight[Medium]];
		i = 0;
		for (int x = 0; x < levelWidth[Medium]; x++) {
			for (int y = 0; y < levelHeight[Medium]; y++) {
				shapeArray[i++] = levelMapMedium[x, y];
			}			
		}
		PlayerPrefsX.SetIntArray("levelMapMedium", shapeArray);	

		shapeArray = new int[levelWidth[Hard] * levelHeight[Hard]];
		i = 0;
		for (int x = 0; x < levelWidth[Hard]; x++) {
			for (int y = 0; y < levelHeight[Hard]; y++) {
				shapeArray[i++] = levelMapHard[x, y];
			}			
		}
		PlayerPrefsX.SetIntArray("levelMapHard", shapeArray);	

		PlayerPrefsX.SetIntArray("operatorAdd", operatorAdd);
		PlayerPrefsX.SetIntArray("operatorSub", operatorSub);
		PlayerPrefsX.SetIntArray("operatorDiv", operatorDiv);
		PlayerPrefsX.SetIntArray("operatorMul", operatorMul);
		PlayerPrefsX.SetIntArray("numCaptures", numCaptures);
		PlayerPrefsX.SetIntArray("numNums", numNums);
		PlayerPrefsX.SetIntArray("maxMoves", maxMoves);
		PlayerPrefsX.SetIntArray("timer", timer);
						
		int[] challArray = new int[18];
		i = 0;
		for (int j = 0; j <= 2; j++) {
			for (int k = 0; k < 3; k++) {
				for (int l = 0; l < 2; l++) {
					challArray[i++] = challengeNum[j,k,l];
				}
			}
		}
		PlayerPrefsX.SetIntArray("challengeNum", challArray);
						
		PlayerPrefsX.SetIntArray("reward", reward);
	}

	public void CreateChallenge(int difficulty) {
		// Creates a challenge and saves it.
		//
		// Note we only save the challenge as the current challenge
		// once user has seen the challenge and pressed PLAY

		int challengeTypeImp;
		int opCombo;
		bool maxMovesTrick;
		

		int i;
		int j;
		int k;

		// What type of challenge shall we have?
		challengeTypeImp = 0;
		
		// Looked up on every call. The tutorial flags decide which blocking and operator options
		// are allowed, and Economy gives the base reward.
		Tutorial tU = (Tutorial)FindObjectOfType(typeof(Tutorial));
		Economy eC = (Economy)FindObjectOfType(typeof(Economy));

		// Build decision table for match and values and captures and collect
		if (pS.levelReached > BigNumbers) {
			// The integer Random.Range excludes its upper bound, so (2, 7) gives a type from 2 to
			// 6. Each lower band drops one type, and levels 17 to 21 always get type 2.
			challengeTypeImp = UnityEngine.Random.Range(2, 7);
		} else if (pS.levelReached > Collect) {
			challengeTypeImp = UnityEngine.Random.Range(2, 6);
		} else if (pS.levelReached > Capture) {
			challengeTypeImp = UnityEngine.Random.Range(2, 5);
		} else if (pS.levelReached > Value3) {
			challengeTypeImp = UnityEngine.Random.Range(2, 4);
		} else if (pS.levelReached > Value2Matching) {
			challengeTypeImp = 2;
		} else if (pS.levelReached > Value2NoMatching) {
			// Levels 5 to 16 get type 1, and level 4 or below gets type 0.
			challengeTypeImp = 1;
		} else {
			challengeTypeImp = 0;	
		}

		switch (challengeTypeImp) {
			case 0:
				// Exact value
				challengeType[difficulty] = 0;				
				lM.MakeRandomValueChallenge(1, difficulty, false, false);			
				break;
			case 1:
				// 2 values that match
				challengeType[difficulty] = 0;				
				// Gives 1 or 2 target values.
				i = UnityEngine.Random.Range(1, 3);
				lM.MakeRandomValueChallenge(i, difficulty, false, false);			
				break;
			case 2:
				// 2 values
				challengeType[difficulty] = 0;				
				i = UnityEngine.Random.Range(1, 3);
				// Same count as case 1, but with the fourth argument passed as true.
				lM.MakeRandomValueChallenge(i, difficulty, false, true);			
				break;
			case 3:
				// Up to 3 values
				challengeType[difficulty] = 0;				
				// Easy is held to 1 or 2 values, while Medium and Hard can get up to 3.
				if (difficulty == Easy) {
					i = UnityEngine.Random.Range(1, 3);
				} else {
					i = UnityEngine.Random.Range(1, 4);
				}
				lM.MakeRandomValueChallenge(i, difficulty, false, true);			
				break;
			case 4:
				// Capture
				challengeType[difficulty] = 1;				
				lM.MakeRandomCaptureChallenge(difficulty);
				
				// On top of the capture, Medium has a 10% chance and Hard a 25% chance of a
				// targeted level, which is recorded as type 3.
				if ((difficulty == Medium && UnityEngine.Random.Range(0,100) < 10) 
				    || (difficulty == Hard && UnityEngine.Random.Range(0,100) < 25)) {
						lM.MakeLevelTargetted(difficulty);
						challengeType[difficulty] = 3;				
				}
				break;
			case 5:
				// Collect
				challengeType[difficulty] = 2;				
				lM.MakeRandomCollectChallenge(difficulty);
				break;
			case 6:
				// 2 or 3 values that match
				challengeType[difficulty] = 0;				
				if (difficulty == Easy) {
					i = UnityEngine.Random.Range(1, 3);
				} else {
					i = UnityEngine.Random.Range(1, 4);
				}
				lM.MakeRandomValueChallenge(i, difficulty, true, true);			
				break;
		}
		

		// Make some levels blocked
		bool levelBlocked = false;
		// Once the blocked tutorial is done, any non-type-6 challenge has a 1 in 10 chance
		// (Range(0, 10) == 0) of a blocked level. A blocked level then keeps standard operators
		// below.
		if (tU.tutorialDone[Tutorial.BlockedTut] && challengeTypeImp != 6 && UnityEngine.Random.Range(0, 10) == 0) {
			lM.MakeLevelBlocked(difficulty);
			levelBlocked = true;
		}
		
		// Decide whether to have some levels with different operator points
		bool[] allowedOp = new bool[10];
		if (challengeTypeImp == 6) {
			// Type 6 always uses combo 2, whose division-only branch is checked against the type
			// in the switch below.
			opCombo = 2;
		} else if (difficulty == Easy || levelBlocked) {
			opCombo = 0;
		} else if ((difficulty == Medium && UnityEngine.Random.Range(0,100) < 20)
		    || (difficulty == Hard && UnityEngine.Random.Range(0,100) < 30)) {
			// Only OP3 or OP0 for medium and hard initially
			allowedOp[0] = false;
			// Before the tutorial checks, only combo 1 can be drawn, and it stays allowed, so the
			// draw loop below always ends.
			allowedOp[1] = true;
			for (i = 2; i < 10; i++) {
				allowedOp[i] = false;
			}

			// Allow OP4 and OP5 if done Tutorial 
			if (tU.tutorialDone[Tutorial.MultiplyTut]) {
				// The multiply tutorial adds combos 2 and 3, the divide tutorial adds 7 to 9, and
				// having both adds 4 to 6.
				allowedOp[2] = true;
				allowedOp[3] = true;
			}

			// Allow OP7,8,9 if done Tutorial
			if (tU.tutorialDone[Tutorial.DivideTut]) {
				allowedOp[7] = true;
				allowedOp[8] = true;
				allowedOp[9] = true;
			}

			// Allow OP1, 2, 6 if done 8 and 9
			if (tU.tutorialDone[Tutorial.MultiplyTut] && tU.tutorialDone[Tutorial.DivideTut]) {
				allowedOp[4] = true;
				allowedOp[5] = true;
				allowedOp[6] = true;
			}

			// Chose option from decision table
			do {
				// Draws are rejected until they land on an allowed combo. For example, with only
				// the multiply tutorial done, the loop repeats until it hits 1, 2 or 3.
				opCombo = UnityEngine.Random.Range(0, 10);
			} while (allowedOp[opCombo] == false);
		} else {
			// Leave as standard shapes 
			opCombo = 0; 	
		}		
		
		// Decide whether to make maxMoves a trick number higher than normal		
		if ((difficulty == Medium && UnityEngine.Random.Range(0,100) < 5)
		    || (difficulty == Hard && UnityEngine.Random.Range(0,100) < 10)) {
			// Medium has a 5% chance and Hard a 10% chance of the trick, which changes how combos
			// 0, 5 and 6 split the moves.
			maxMovesTrick = true;
		} else {
			maxMovesTrick = false;
		}

		Debug.Log("op combo chosed " + opCombo);	
		// Each case writes lM's operator fields using the maxMoves value the generator just set,
		// and some cases raise maxMoves first. Integer division rounds every share down.
		switch (opCombo) {
			case 0:
				// Standard levels
				lM.operatorDiv = 0;
				lM.operatorMul = 0;
				if (maxMovesTrick) {
					// A third are +, rest are -
					lM.operatorAdd = lM.maxMoves / 3;
					lM.operatorSub = lM.maxMoves - lM.operatorAdd;	
				} else {
					// Allow only - 
					lM.operatorAdd = -1;
					lM.operatorSub = -1;						
				}
				break;
			case 1:
				// Addition only
				lM.operatorAdd = 0;
				lM.operatorSub = -1;
				lM.operatorDiv = 0;
				lM.operatorMul = 0;
				break;
			case 2:
				if (challengeTypeImp == 6) {
					// Division only (restriced to divide by and end in 1, 2 or 5)
					lM.operatorAdd = -1;
					lM.operatorSub = -1;
					lM.operatorDiv = 0;
					lM.operatorMul = -1;
				} else {
					// 20% + 20% * remainder -
					lM.operatorAdd = lM.maxMoves / 5;
					lM.operatorMul = lM.operatorAdd;
					lM.operatorSub = lM.maxMoves - (lM.operatorAdd + lM.operatorMul);
					lM.operatorDiv = 0;
				}
				break;
			case 3:
				// Subtraction only
				lM.operatorAdd = 0;
				lM.operatorSub = -1;
				lM.operatorDiv = 0;
				lM.operatorMul = -1;
				// Gets 25% more moves, cut to a whole number: 10 becomes 12.
				lM.maxMoves = (int)(lM.maxMoves * 1.25f);
				break;
			case 4:
				// Divide by low numbers with * and + 
				lM.operatorDiv = lM.maxMoves / 10;
				lM.operatorMul = lM.operatorDiv;
				lM.operatorAdd = (lM.maxMoves - (lM.operatorDiv + lM.operatorMul))/2;
				lM.operatorSub = lM.maxMoves - (lM.operatorDiv + lM.operatorMul + lM.operatorAdd);
				break;
			case 5:
				// +, - and /
				lM.maxMoves = (int)(lM.maxMoves * 1.25f);

				lM.operatorAdd = 0;
				if (maxMovesTrick) {
					// 20% + 20% / remainder -
					lM.operatorDiv = lM.maxMoves / 5;
					lM.operatorMul = lM.operatorDiv;
					lM.operatorSub = lM.maxMoves - (lM.operatorDiv + lM.operatorMul);
				} else {
					lM.operatorSub = -1;
					lM.operatorDiv = -1;
					lM.operatorMul = -1;
				}
				break;
			case 6:
				// +, - and *
				lM.maxMoves = (int)(lM.maxMoves * 1.25f);

				lM.operatorSub = 0;
				if (maxMovesTrick) {
					// 50% + 20% * rem / 
					lM.operatorAdd = lM.maxMoves / 2;
					lM.operatorMul = lM.maxMoves / 5;
					lM.operatorDiv = lM.maxMoves - (lM.operatorAdd + lM.operatorMul);
				} else {
					// Limit moves with no operator point
					// Medium level will limit + and * or - and /
					lM.operatorAdd = -1;
					lM.operatorDiv = -1;
					lM.operatorMul = -1;
				}
				break;
			case 7:
				// Sub and *
				lM.operatorAdd = -1;
				lM.operatorSub = 0;
				lM.operatorDiv = -1;
				lM.operatorMul = 0;
				lM.maxMoves = (int)(lM.maxMoves * 1.25f);
				break;
			case 8:
				// * and +
				lM.operatorAdd = lM.maxMoves / 5;
				lM.operatorDiv = lM.operatorAdd;
				lM.operatorSub = lM.maxMoves - (lM.operatorAdd + lM.operatorDiv);
				lM.operatorMul = 0;
				break;
			case 9:
				// Sub and *
				lM.operatorAdd = 0;
				lM.operatorSub = -1;
				lM.operatorDiv = -1;
				lM.operatorMul = 0;
				lM.maxMoves = (int)(lM.maxMoves * 1.25f);
				break;				
		}
		
		// A timer is added only when both multiply and divide are set to 0.
		if ((difficulty == Medium && UnityEngine.Random.Range(0,100) < 10)
		    || (difficulty == Hard && UnityEngine.Random.Range(0,100) < 20)) {
			// Decide if we want to imposing a timer
			// But only if we have no multiply or divide challenge
			if (lM.operatorMul == 0 && lM.operatorDiv == 0) {
				// The timer roll happens after the combo has been applied, so any combo that
				// leaves mul or div at anything other than 0 never gets a timer.
				lM.MakeLevelTimed(difficulty);
			}		
		}		

		// Copies the generated level out of lM into this difficulty's slot. Only this slot
		// changes.
		levelWidth[difficulty] = lM.levelWidth;
		levelHeight[difficulty] = lM.levelHeight;

		operatorAdd[difficulty] = lM.operatorAdd;
		operatorSub[difficulty] = lM.operatorSub;
		operatorMul[difficulty] = lM.operatorMul;
		operatorDiv[difficulty] = lM.operatorDiv;
		numCaptures[difficulty] = lM.numCaptures;
		numNums[difficulty] = lM.numNums;
		maxMoves[difficulty] = lM.maxMoves;
		timer[difficulty] = lM.timer;
				
		// Only the first numNums rows are copied, and any rows above that keep their earlier
		// values.
		for (i = 0; i < lM.numNums; i++) {
			challengeNum[difficulty, i, 0] = lM.challengeNum[i, 0];
			challengeNum[difficulty, i, 1] = lM.challengeNum[i, 1];
		}
					
		if (difficulty == Easy) {
			// Reallocated because the new level's size may differ from the stored map.
			levelMapEasy = new int[levelWidth[difficulty], levelHeight[difficulty]];
			for (j = 0; j < levelWidth[difficulty]; j++) {
				for (k = 0; k < levelHeight[difficulty]; k++) {
					levelMapEasy[j, k] = lM.levelMap[j, k];
				}	
			}				
			// The Economy base plus a random step of 10 from -50 to +50. For example, a base of
			// 500 gives 450 to 550. Medium varies by ±100 and Hard by ±200.
			reward[Easy] = eC.GetChallengeCoins(Easy) + UnityEngine.Random.Range(-5, 6) * 10;
		} 
		
		if (difficulty == Medium) {
			levelMapMedium = new int[levelWidth[difficulty], levelHeight[difficulty]];
			for (j = 0; j < levelWidth[difficulty]; j++) {
				for (k = 0; k < levelHeight[difficulty]; k++) {
					levelMapMedium[j, k] = lM.levelMap[j, k];
				}	
			}				
			reward[Medium] = eC.GetChallengeCoins(Medium) + UnityEngine.Random.Range(-10, 11) * 10;
		} 
		
		if (difficulty == Hard) {
			levelMapHard = new int[levelWidth[difficulty], levelHeight[difficulty]];
			for (j = 0; j < levelWidth[difficulty]; j++) {
				for (k = 0; k < levelHeight[difficulty]; k++) {
					levelMapHard[j, k] = lM.levelMap[j, k];
				}	
			}				
			reward[Hard] = eC.GetChallengeCoins(Hard) + UnityEngine.Random.Range(-20, 21) * 10;
		} 
		
		// Saves the new challenge. The seen flag is set by RefreshCurrentChallenge, which calls
		// this method.
		SaveChallenges();
	}

	/// <summary>
	/// Reverse of the copy at the end of CreateChallenge: it loads the current difficulty's stored
	/// challenge into lM. currentPrizeChallenge must be 0 to 2 here, because it is used as an array
	/// index.
	/// </summary>
	public void PrepareChallengeForPlay() {
		int i, j;

		// BUild the lM parameters that will be used to create the challenge in next game
		lM.levelWidth = levelWidth[currentPrizeChallenge];
		lM.levelHeight = levelHeight[currentPrizeChallenge];
		// A new array sized for this challenge, so a map from an earlier, larger level is not left
		// behind.
		lM.levelMap = new int[lM.levelWidth, lM.levelHeight];		
		
		if (currentPrizeChallenge == Easy) {
			for (i = 0; i < levelWidth[currentPrizeChallenge]; i++) {
				for (j = 0; j < levelHeight[currentPrizeChallenge]; j++) {
					lM.levelMap[i, j] = levelMapEasy[i, j];
				}
			}			
		}

		if (currentPrizeChallenge == Medium) {
			for (i = 0; i < levelWidth[currentPrizeChallenge]; i++) {
				for (j = 0; j < levelHeight[currentPrizeChallenge]; j++) {
					lM.levelMap[i, j] = levelMapMedium[i, j];
				}
			}			
		}
		
		if (currentPrizeChallenge == Hard) {
			for (i = 0; i < levelWidth[currentPrizeChallenge]; i++) {
				for (j = 0; j < levelHeight[currentPrizeChallenge]; j++) {
					lM.levelMap[i, j] = levelMapHard[i, j];
				}
			}			
		}
		
		lM.operatorAdd = operatorAdd[currentPrizeChallenge];
		lM.operatorSub = operatorSub[currentPrizeChallenge];
		lM.operatorMul = operatorMul[currentPrizeChallenge];
		lM.operatorDiv = operatorDiv[currentPrizeChallenge];
		lM.numCaptures = numCaptures[currentPrizeChallenge];
		lM.numNums = numNums[currentPrizeChallenge];
		lM.maxMoves = maxMoves[currentPrizeChallenge];
		lM.timer = timer[currentPrizeChallenge];
		
		// All three rows are copied whatever numNums is, which lM.challengeNum's dimensions allow.
		for (i = 0; i < 3; i++) {
			lM.challengeNum[i, 0] = challengeNum[currentPrizeChallenge, i, 0];
			lM.challengeNum[i, 1] = challengeNum[currentPrizeChallenge, i, 1];
		}
		
		lM.challengeType = challengeType[currentPrizeChallenge];
		lM.allowedValues[0] = false;
	}

	/// <summary>
	/// Moves the scene's shared page pieces under scrollHandle, positions them, selects a
	/// difficulty and draws the card. It starts with the handle at wC.hidden, so everything
	/// attached stays off screen until DisplayChallengePage places it.
	/// </summary>
	void BuildChallengePage() {

		// First move up off screen (just in case any sprites are stocked at original 0 pos
		scrollHandle.transform.position = wC.hidden;

		GameObject o = GameObject.Find("FriendPageBackground");
		o.transform.localScale = new Vector3(wC.worldWidth * 1.02f, wC.worldHeight, 1);
		o.transform.position = new Vector3(0, 0, -100.9f);
		o.transform.parent = scrollHandle.transform;
		
		o = GameObject.Find("StatusHeader");
		o.transform.localScale = new Vector3(wC.worldWidth * 1.05f, headerHeight * 1.02f, o.transform.localScale.z);
		// Centres the header in the top band. With headerHeight at 0.1 of the world height, it
		// sits at 0.45 of the height above centre. The footer mirrors this below.
		o.transform.position = new Vector3(0, wC.worldHeight / 2 - headerHeight / 2, -101.5f);
		o.transform.parent = scrollHandle.transform;		
		headerObj = o;

		o = GameObject.Find("StatusFooter");
		o.transform.localScale = new Vector3(wC.worldWidth * 1.05f, footerHeight, o.transform.localScale.z);
		o.transform.position = new Vector3(0, -(wC.worldHeight /2) + footerHeight / 2, -101.5f);
		o.transform.parent = scrollHandle.transform;
		footerObj = o;

		o = GameObject.Find("Ability");
		o.transform.position = new Vector3(0
			, wC.worldHeight / 2 - headerHeight / 2
			                   , -101.6f);
		o.GetComponent<TextMesh>().text = "PRIZE CHALLENGES";
		// The title text is scaled to a third of the header's height.
		tM.ScaleTextToHeight(o, headerHeight / 3);
		o.transform.parent = scrollHandle.transform;


		if (currentPrizeChallenge == None) {
			// Make it the Easy Challenge
			currentPrizeChallenge = Easy;	
		}
		
		// Set the scroll arrows to focus on the challenge and not transition page
		if (RefreshCurrentChallenge() == false) {
			// Only draws the card when RefreshCurrentChallenge did not already, since a successful
			// refresh calls SetChallengePageInfo itself.
			SetChallengePageInfo();
		}

		ResetScrollArrows();
	}

	/// <summary>
	/// Draws the card for currentPrizeChallenge in one of three states: locked (promo text and an
	/// OK button), unlocked but not built (almost everything hidden), or built (numbers, prize and
	/// Play). Every path ends by marking validAndDisplayed.
	/// </summary>
	public void SetChallengePageInfo() {
		challengeDisplayObject.GetComponent<Renderer>().material.mainTexture = boxTop[currentPrizeChallenge];

		
		if (currentPrizeChallenge == Easy) {
			challengeDisplayObject.transform.FindChild("Title").GetComponent<TextMesh>().text = "EASY";
			// Header and footer fade over 0.3 s to the colour of the current difficulty.
			LeanTween.color(headerObj, new Color(0.4117647f, 0.5882353f, 0.18039216f), 0.3f);
			LeanTween.color(footerObj, new Color(0.4117647f, 0.5882353f, 0.18039216f), 0.3f);
		} else if (currentPrizeChallenge == Medium) {
			challengeDisplayObject.transform.FindChild("Title").GetComponent<TextMesh>().text = "MEDIUM";
			LeanTween.color(headerObj, new Color(0.6745098f, 0.6392157f, 0.09019608f), 0.3f);
			LeanTween.color(footerObj, new Color(0.6745098f, 0.6392157f, 0.09019608f), 0.3f);
		} else if (currentPrizeChallenge == Hard) {
			challengeDisplayObject.transform.FindChild("Title").GetComponent<TextMesh>().text = "HARD";
			LeanTween.color(headerObj, new Color(0.627451f, 0.13725491f, 0.13725491f), 0.3f);
			LeanTween.color(footerObj, new Color(0.627451f, 0.13725491f, 0.13725491f), 0.3f);
		} 
		// Clears the shared text that Update uses for the countdown and error messages.
		errorMessage.text = string.Empty;

		challengeDisplayObject.transform.FindChild("Play").gameObject.SetActive(true);
		
		// First create the Lock and Coin Challenge info if Challenge not unlocked
		if (!unlockedChallenge[currentPrizeChallenge]) {
			
			// Locked state: the lock and promotional text are shown, and the challenge details are
			// hidden.
			challengeDisplayObject.transform.FindChild("Lock").gameObject.SetActive(true);

			challengeDisplayObject.transform.FindChild("ChallengeNum1").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("ChallengeNum2").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("ChallengeNum3").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Change").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Points").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Prize").gameObject.SetActive(true);
			
			if (currentPrizeChallenge == Easy) {			
				challengeDisplayObject.transform.FindChild("Captures").gameObject.SetActive(true);
				challengeDisplayObject.transform.FindChild("Captures").GetComponent<TextMesh>().text 
					= "Win EASY challenges\nto earn some coins.\n\nUnlocks at level " + unlockAtLevel[Easy];

				challengeDisplayObject.transform.FindChild("Prize").GetComponent<TextMesh>().text 
					= "FREE COINS!";

				challengeDisplayObject.transform.FindChild("CoinImage").gameObject.SetActive(true);
				challengeDisplayObject.transform.FindChild("CoinImage").GetComponent<Renderer>().material.mainTexture = rC.coinImage[Easy];	
			} 
			if (currentPrizeChallenge == Medium) {			
				challengeDisplayObject.transform.FindChild("Captures").gameObject.SetActive(true);
				challengeDisplayObject.transform.FindChild("Captures").GetComponent<TextMesh>().text 
					= "MEDIUM challenges\nearn more coins\n\nUnlocks at level " + unlockAtLevel[Medium];
				challengeDisplayObject.transform.FindChild("Prize").GetComponent<TextMesh>().text 
					= "LOTS OF\nFREE COINS!";

				challengeDisplayObject.transform.FindChild("CoinImage").gameObject.SetActive(true);
				challengeDisplayObject.transform.FindChild("CoinImage").GetComponent<Renderer>().material.mainTexture = rC.coinImage[Medium];	
			}
			if (currentPrizeChallenge == Hard) {
				challengeDisplayObject.transform.FindChild("Captures").gameObject.SetActive(true);						
				challengeDisplayObject.transform.FindChild("Captures").GetComponent<TextMesh>().text 
						= "HARD challenges\nare tough but earn\nmany more coins"
						+ "\n\nUnlocks at level " + unlockAtLevel[Hard];
				challengeDisplayObject.transform.FindChild("Prize").GetComponent<TextMesh>().text 
					= "TREASURE TROVE\nOF FREE COINS!";

				challengeDisplayObject.transform.FindChild("CoinImage").gameObject.SetActive(true);
				challengeDisplayObject.transform.FindChild("CoinImage").GetComponent<Renderer>().material.mainTexture = rC.coinImage[Hard];	
			}

			challengeDisplayObject.transform.FindChild("Play").gameObject.SetActive(true);
			challengeDisplayObject.transform.FindChild("Play").FindChild("ButtonText").GetComponent<TextMesh>().text 
				= "OK";
			// The locked path also counts as drawn, so Update does not keep redrawing it.
			validAndDisplayed[currentPrizeChallenge] = true;			
			return;
		} 
 
		// Challenge is unlocked, so remove display elements that only apply to locked challenges
		challengeDisplayObject.transform.FindChild("Lock").gameObject.SetActive(false);
		challengeDisplayObject.transform.FindChild("Play").FindChild("ButtonText").GetComponent<TextMesh>().text 
			= "Play now";

		
		// No challenge built yet. Even the Play button is hidden, and the shared text filled by
		// Update shows the countdown.
		if (challengeType[currentPrizeChallenge] == None) {
			// Dont show #, action or coins if the challenge not yet made
			challengeDisplayObject.transform.FindChild("ChallengeNum1").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("ChallengeNum2").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("ChallengeNum3").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Change").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Captures").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Points").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Prize").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("CoinImage").gameObject.SetActive(false);
			challengeDisplayObject.transform.FindChild("Play").gameObject.SetActive(false);
		} else {
		    // Challenge has been built	
			challengeDisplayObject.transform.FindChild("ChallengeNum1").gameObject.SetActive(true);
			challengeDisplayObject.transform.FindChild("ChallengeNum2").gameObject.SetActive(true);
			challengeDisplayObject.transform.FindChild("ChallengeNum3").gameObject.SetActive(true);
			challengeDisplayObject.transform.FindChild("Prize").gameObject.SetActive(true);
			challengeDisplayObject.transform.FindChild("Change").gameObject.SetActive(true);
	
			// Loads this difficulty's settings into lM before the card's numbers are laid out.
			PrepareChallengeForPlay();
	
			gM.SetChallengeInfo(challengeDisplayObject, origScale, origX, origY);
	
			// The "#,##0" format adds thousands separators, so 12500 shows as 12,500 with the
			// separator taken from the current culture.
			challengeDisplayObject.transform.FindChild("Prize").GetComponent<TextMesh>().text 
				= "WIN " + string.Format("{0:#,##0}", reward[currentPrizeChallenge]) + " COINS";
			
			challengeDisplayObject.transform.FindChild("CoinImage").gameObject.SetActive(true);
			challengeDisplayObject.transform.FindChild("CoinImage").GetComponent<Renderer>().material.mainTexture
				= rC.GetCoinImage(reward[currentPrizeChallenge]);
	
			challengeDisplayObject.transform.FindChild("Play").gameObject.SetActive(true);
			challengeDisplayObject.transform.FindChild("Play").FindChild("ButtonText").GetComponent<TextMesh>().text 
				= "Play Now";			
		}
		validAndDisplayed[currentPrizeChallenge] = true;
	}

	/// <summary>
	/// Coroutine that shows "Creating a new challenge..." for 1.25 s, then draws the card again
	/// from the stored data for currentPrizeChallenge. It does not build a challenge itself.
	/// </summary>
	public IEnumerator RefreshChallengePage() {
		
		challengeDisplayObject.transform.FindChild("ChallengeNum1").gameObject.SetActive(false);
		challengeDisplayObject.transform.FindChild("ChallengeNum2").gameObject.SetActive(false);
		challengeDisplayObject.transform.FindChild("ChallengeNum3").gameObject.SetActive(false);
		challengeDisplayObject.transform.FindChild("Change").gameObject.SetActive(false);
		challengeDisplayObject.transform.FindChild("Captures").gameObject.SetActive(false);
		challengeDisplayObject.transform.FindChild("Points").gameObject.SetActive(false);
		challengeDisplayObject.transform.FindChild("CoinImage").gameObject.SetActive(false);

		challengeDisplayObject.transform.FindChild("Prize").GetComponent<TextMesh>().text
			= "Creating a\nnew challenge...";
					

		yield return new WaitForSeconds(1.25f);

		PrepareChallengeForPlay();

		// Reactivate the Change object
		challengeDisplayObject.transform.FindChild("Change").gameObject.SetActive(true);
		
		gM.SetChallengeInfo(challengeDisplayObject, origScale, origX, origY);

		challengeDisplayObject.transform.FindChild("Prize").GetComponent<TextMesh>().text 
			= "WIN " + string.Format("{0:#,##0}", reward[currentPrizeChallenge]) + " COINS";
		
		challengeDisplayObject.transform.FindChild("CoinImage").gameObject.SetActive(true);
		challengeDisplayObject.transform.FindChild("CoinImage").GetComponent<Renderer>().material.mainTexture
			= rC.GetCoinImage(reward[currentPrizeChallenge]);
	}
	
	/// <summary>
	/// Opens the page. It stops wall scrolling, checks the clock, schedules any difficulty that has
	/// never been scheduled, builds the page and marks the shown challenge as seen. It then slides
	/// everything in from the left.
	/// </summary>
	public void DisplayChallengePage() {
		WallManager wM = (WallManager)(FindObjectOfType(typeof(WallManager)));
		wM.DisAllowScrolling();
	
		// Check whether we need to grab a validated datetime and then work out whether time to make new Challenges
		if (RealWorldTime.validationState != 0) {
			// Any validation state other than 0 triggers a new check before the due times are
			// used.
			RealWorldTime.ValidateDateTime();
		}
		
		if (RealWorldTime.validationState == 0) {
			// Create next due times if not set (on install or reset of prefs
			for (int i = 0; i <= 2; i++) {
				// MaxValue marks a due time that was never set, as on first install or after prefs
				// are cleared. Saved as text it comes back without its fraction of a second.
				if (dueTime[i] >= DateTime.MaxValue.AddSeconds(-1)) {
 					SetDueTime(i);
				}
			}
		}


    	BuildChallengePage();

	 	// Only a challenge that is unlocked and ready counts as seen, so a countdown or a locked
	 	// card leaves the flag unset.
	 	if (seenChallenge[currentPrizeChallenge] == false
    		&& unlockedChallenge[currentPrizeChallenge] == true
    		&& isChallengeReady()) {
    		// First time seen and it's ready - up to viewer now to deceded what to do
			 
    		seenChallenge[currentPrizeChallenge] = true;
			PlayerPrefsX.SetBoolArray("seenChallenge", seenChallenge);
    	}

		// Starts 1.25 world widths to the left at the camera's height, and the card is centred on
		// its Middle using yOffset.
		scrollHandle.transform.position 
			= new Vector3(-wC.worldWidth * 1.25f, Camera.main.transform.position.y, 1);
		challengeDisplayObject.transform.position 
			= new Vector3(challengeDisplayObject.transform.position.x, Camera.main.transform.position.y + yOffset, 1);

		
		// Slides in over 0.25 s, then detaches the arrows.
		LeanTween.moveLocalX(scrollHandle, 0, 0.25f).setEase(LeanTweenType.easeOutQuad).setOnComplete(RemoveArrows);
		
		pageStatus = ShowingChallenges;
		
	}
	/// <summary>
	/// Detaching the arrows keeps them fixed while the card slides out and back in during
	/// scrolling. HideChallengePage attaches them again.
	/// </summary>
	void RemoveArrows() {
		scrollL.transform.parent = null;
		scrollR.transform.parent = null;
		pageStatus = ShowingChallenges;
	}

	/// <summary>
	/// Clears the selection so the next BuildChallengePage starts on Easy, then hides the page and
	/// gives scrolling back to the wall.
	/// </summary>
	public void RemoveChallengePage() {
		
		currentPrizeChallenge = None;
		HideChallengePage();
		WallManager wM = (WallManager)(FindObjectOfType(typeof(WallManager)));
		wM.AllowScrolling();
	}

	/// <summary>
	/// Attaches the shared pieces and arrows back under the handle, so one tween slides them all
	/// 1.06 world widths to the left of where they are.
	/// </summary>
	public void HideChallengePage() {
		
		pageStatus = NotDisplayed;

		GameObject o;
		o = GameObject.Find("StatusHeader");
		o.transform.parent = scrollHandle.transform;

		o = GameObject.Find("StatusFooter");
		o.transform.parent = scrollHandle.transform;

		o = GameObject.Find("Ability");
		o.transform.parent = scrollHandle.transform;

		o = GameObject.Find("FriendPageBackground");
		o.transform.parent = scrollHandle.transform;

		scrollL.transform.parent = challengeDisplayObject.transform;
		scrollR.transform.parent = challengeDisplayObject.transform;

		LeanTween.moveLocalX(scrollHandle, scrollHandle.transform.position.x - (wC.worldWidth * 1.06f), 0.25f).setEase(LeanTweenType.easeInQuad);
	}

	/// <summary>
	/// Contains no yield other than the early exit, so all of it runs as soon as it starts. The
	/// card slides out to the left over 0.2 s, and FinishedScrolling brings in the next one.
	/// </summary>
	public IEnumerator ScrollRight() {
		if (currentPrizeChallenge == Hard) {
			yield break;
		}
		pageStatus = ScrollingRight;
		// The arrows are moved forward to z -11 while the card moves. ResetScrollArrows puts them
		// back at the card's depth.
		scrollR.transform.position = new Vector3(scrollR.transform.position.x, scrollR.transform.position.y, -11);
		scrollL.transform.position = new Vector3(scrollL.transform.position.x, scrollL.transform.position.y, -11);
		LeanTween.moveLocalX(challengeDisplayObject, -wC.worldWidth, 0.2f).setEase(LeanTweenType.easeInQuad).setOnComplete(FinishedScrolling);
		// Advanced before the tween ends, so the seen check below and FinishedScrolling both use
		// the new difficulty.
		currentPrizeChallenge++;
		
		if (seenChallenge[currentPrizeChallenge] == false
    		&& unlockedChallenge[currentPrizeChallenge] == true
    		&& isChallengeReady()) {
    		// First time seen and it's ready so user has chance to view it!
    		seenChallenge[currentPrizeChallenge] = true;
			PlayerPrefsX.SetBoolArray("seenChallenge", seenChallenge);
    	}
	}

	/// <summary>
	/// Mirror of ScrollRight: it stops at Easy and slides the card out to the right.
	/// </summary>
	public IEnumerator ScrollLeft() {
		if (currentPrizeChallenge == Easy) {
			Debug.Log("Thinks its on Easy challenge");
			yield break;
		}
	
		Debug.Log("Scrolling left");
		pageStatus = ScrollingLeft;
		scrollR.transform.position = new Vector3(scrollR.transform.position.x, scrollR.transform.position.y, -11);
		scrollL.transform.position = new Vector3(scrollL.transform.position.x, scrollL.transform.position.y, -11);
		LeanTween.moveLocalX(challengeDisplayObject, wC.worldWidth, 0.2f).setEase(LeanTweenType.easeInQuad).setOnComplete(FinishedScrolling);
		currentPrizeChallenge--;
		if (seenChallenge[currentPrizeChallenge] == false
    		&& unlockedChallenge[currentPrizeChallenge] == true
    		&& isChallengeReady()) {
    		// First time seen and it's ready so user has chance to view it!
    		seenChallenge[currentPrizeChallenge] = true;
			PlayerPrefsX.SetBoolArray("seenChallenge", seenChallenge);
    	}
	}

	/// <summary>
	/// Runs when the outgoing slide ends. It loads and draws the new difficulty, then places the
	/// card on the side opposite its exit and slides it back to centre.
	/// </summary>
	void FinishedScrolling() {
		PrepareChallengeForPlay();
		
		if (RefreshCurrentChallenge() == false) {
   			// No new challenge made in refresh so set challenge page data and display
       		SetChallengePageInfo(); 
		} // otherwise, refresh method sorted out display details

	
		// After a left scroll the card left to the right, so the new one enters from the left. A
		// right scroll does the reverse.
		if (pageStatus == ScrollingLeft) {
			challengeDisplayObject.transform.position = new Vector3(-wC.worldWidth, challengeDisplayObject.transform.position.y
			                                                        , challengeDisplayObject.transform.position.z);
		} else {
			challengeDisplayObject.transform.position = new Vector3(wC.worldWidth, challengeDisplayObject.transform.position.y
			                                                        , challengeDisplayObject.transform.position.z);		
		}
		LeanTween.moveLocalX(challengeDisplayObject, 0, 0.2f).setEase(LeanTweenType.easeOutQuad).setOnComplete(ResetScrollArrows);
		// The status is set now, before the entry slide ends, so Update resumes at once.
		pageStatus = ShowingChallenges;
	}

	/// <summary>
	/// Dims the arrow that cannot be used at either end, then returns both arrows to the card's
	/// depth after the -11 used while scrolling.
	/// </summary>
	void ResetScrollArrows() {
		if (currentPrizeChallenge == Hard) {
			scrollL.GetComponent<Renderer>().material.mainTexture = scrollLeftOn;
			scrollR.GetComponent<Renderer>().material.mainTexture = scrollRightOff;
		} 
		
		if (currentPrizeChallenge == Medium) {
			scrollL.GetComponent<Renderer>().material.mainTexture = scrollLeftOn;
			scrollR.GetComponent<Renderer>().material.mainTexture = scrollRightOn;
		} 
		
		if (currentPrizeChallenge == Easy) {
			scrollL.GetComponent<Renderer>().material.mainTexture = scrollLeftOff;
			scrollR.GetComponent<Renderer>().material.mainTexture = scrollRightOn;
		} 

		scrollR.transform.position = new Vector3(scrollR.transform.position.x, scrollR.transform.position.y, challengeDisplayObject.transform.position.z);
		scrollL.transform.position = new Vector3(scrollL.transform.position.x, scrollL.transform.position.y, challengeDisplayObject.transform.position.z);
	}

	/// <summary>
	/// Offers free helpers for a reward video on a darkened screen. It waits for a choice, then for
	/// the video, and either assigns helpers or clears the chosen ones. The screen is lightened on
	/// every path.
	/// </summary>
	public IEnumerator OfferHelpers() {
		ScreenEffects sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		AdManager aM = (AdManager)FindObjectOfType(typeof(AdManager));
 		Messenger m = new Messenger();
 		PowerOpManager pOM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));
		sE.DarkenScreen();
	    if (currentPrizeChallenge == Hard) {
 			m.Choice("FREE HELP", "Watch video to get 2\nFREE Helpers?", "OK!", pOM.powerOpIcon[PowerOpManager.Locked,1]);			

		} else {
 			m.Choice("FREE HELP", "Watch video to get a\nFREE Helper?", "OK!", pOM.powerOpIcon[PowerOpManager.Locked,1]);			
		}

		// A response of 0 means no answer yet, and 1 means the player accepted.
		while (m.response == 0) {
			yield return null;
		}
	
		yield return new WaitForSeconds(0.3f);

		if (m.response == 1) {
			aM.DeliverRewardVideo();
			// Waits while the video state is 1. Only a result of 2 assigns helpers, and both
			// outcomes are reported as an analytics event.
			while (aM.rewardVideoState == 1) {
				yield return null;
			}
			
			if (aM.rewardVideoResult == 2) {
				Analytics.CustomEvent("Challenge Helper Video", new Dictionary<string, object>{ 
												{ "Result", 1 } });

				yield return StartCoroutine(pOM.AssignPowerOps());
			} else {
				Analytics.CustomEvent("Challenge Helper Video", new Dictionary<string, object>{ 
												{ "Result", 0 } });
				pOM.ClearChosenHelpers();
			}
		} else {
			pOM.ClearChosenHelpers();
		}
		
		sE.LightenScreen();
	}

	/// <summary>
	/// Counts unlocked difficulties whose due time has passed, using the device clock with no
	/// validation. A MaxValue due time never counts and MinValue always does.
	/// </summary>
	public int NumChallengesDue() {
		int i;
		int n = 0;
		for (i = 0; i < 3; i++) {
			if (unlockedChallenge[i] && dueTime[i] < DateTime.Now) {
				n++;
			}
		}
		return n;
	}

	/// <summary>
	/// Looks for the first difficulty still locked that the player's level now qualifies for. For
	/// example, Easy needs level 8. It unlocks that difficulty, highlights the challenge tab and
	/// offers to open it, and the yield break means only one is announced per call.
	/// </summary>
	public IEnumerator AnnounceChallengeUnlock() {
		int i;

		TabManager tBM = (TabManager)FindObjectOfType(typeof(TabManager));
		ScreenEffects sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));

		for (i = 0; i < 3; i++) {
			if (unlockedChallenge[i] == false && (pS.levelReached >= unlockAtLevel[i] + 1)) {
				sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
				RewardClaimer rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));

				UnlockChallenge(i);
				
				GameObject challengeTab = tBM.GetChallengeTabDisplayObject();
				Vector3 origPos;
				Vector3 newPos;
				// Chained assignment of struct copies, so changing newPos leaves origPos as it
				// was.
				origPos = newPos = challengeTab.transform.position;
				
				sE.SetDarkDepthDefault();
				sE.DarkenScreen();
				// Puts the tab 0.1 in front of the darkening layer so it stays lit.
				newPos.z = sE.GetDarkDepth() - 0.1f;
				Debug.Log("dark depth is: " + newPos.z);
				
				challengeTab.transform.position = newPos;
				Vector3 origScale = challengeTab.transform.localScale;
				
				challengeTab.transform.FindChild("Badge").GetComponent<Renderer>().enabled = false;
				challengeTab.transform.FindChild("Badge").FindChild("Count").GetComponent<Renderer>().enabled = false;
				
				// Repeats with no limit until LeanTween.cancel below, after which the scale is
				// restored by hand.
				LeanTween.scale(challengeTab, origScale * 1.5f, 0.5f).setRepeat(-1).setLoopPingPong();
				
				Messenger m = new Messenger();

				if (i == Easy) {
					m.Choice("PRIZE CHALLENGES", "<size=75>!! FREE COINS !!</size>\n\nPlay prize challenges\nand win free coins\n\nUse coins to get\nmore Helpers!"
				         , "Try now", rC.GetCoinImage(300000));
				}
				if (i == Medium) {
					m.Choice("PRIZE CHALLENGES", "<size=75>MEDIUM\nCHALLENGES\nUNLOCKED!</size>\n\nPlay to win\neven more free coins"
				         , "Try now", rC.coinImage[Medium]);
				}
				if (i == Hard) {
					m.Choice("PRIZE CHALLENGES", "<size=75>HARD\nCHALLENGES\nUNLOCKED!</size>\n\nBeat these tough\nlevels and win\nbig coin!\n"
				         , "Try now", rC.coinImage[Hard]);
				}


				while (m.response == 0) {
			    	yield return null;	
				}
				LeanTween.cancel(challengeTab);
				challengeTab.transform.localScale = origScale;

				sE.LightenScreen();
				yield return new WaitForSeconds(0.5f);
				challengeTab.transform.position = origPos;
				if (m.response == 1) {
					NumbersGameMain nGM;
					nGM = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
                    nGM.levelSelected = 200000;                    
					// Selects the unlocked difficulty before switching tabs, so the challenge page
					// opens on it.
					currentPrizeChallenge = i;

					yield return StartCoroutine(tBM.SwitchTabs(TabManager.TabChallengeSelected));					
				}
				challengeTab.transform.FindChild("Badge").GetComponent<Renderer>().enabled = true;
				challengeTab.transform.FindChild("Badge").FindChild("Count").GetComponent<Renderer>().enabled = true;

			
				yield break;
			}
		}
	}

	/// <summary>
	/// Unlocks a difficulty and marks it unseen. Unless noTimeDelay is set, a validated clock makes
	/// it due at once (MinValue), and otherwise it gets MaxValue, which DisplayChallengePage later
	/// replaces with a real due time.
	/// </summary>
	void UnlockChallenge(int challengeNum) {
		if (!noTimeDelay[challengeNum]) {
			// Validated date and time or a default on Android only
			if (RealWorldTime.validationState != 0) {
				RealWorldTime.ValidateDateTime();
			}
			if (RealWorldTime.validationState == 0) {
                dueTime[challengeNum] = DateTime.MinValue;
            } else {
                dueTime[challengeNum] = DateTime.MaxValue;
            }
            PlayerPrefs.SetString("dueTime" + challengeNum.ToString(), dueTime[challengeNum].ToString());
			Debug.Log("Saved due time for " + challengeNum.ToString() + " of " + dueTime[challengeNum].ToString());
		}

		unlockedChallenge[challengeNum] = true;
		PlayerPrefsX.SetBoolArray("unlockedChallenge", unlockedChallenge);
		seenChallenge[challengeNum] = false;
		PlayerPrefsX.SetBoolArray("seenChallenge", seenChallenge);
	}

	/// <summary>
	/// A built challenge is ready whatever the clock says. Otherwise the clock must validate and
	/// the due time must have passed.
	/// </summary>
	public bool isChallengeReady() {
		// Moved on to next challenge if this one played
		if (challengeType[currentPrizeChallenge] != None) {
			return(true);
		}
		
		// Check known current time otherwise return false
		if (RealWorldTime.validationState != 0) {
			RealWorldTime.ValidateDateTime();
		}

		if (RealWorldTime.validationState != 0) {
			return(false);
		} else {
			if (dueTime[currentPrizeChallenge] <= DateTime.Now) {
				return(true);
			} else {
				return(false);
			}
		}
	}

	/// <summary>
	/// No selection counts as locked.
	/// </summary>
	public bool isChallengeLocked() {
		if (currentPrizeChallenge == None) {
			return(true);
		} else {
			return(!unlockedChallenge[currentPrizeChallenge]);	
		}
	}
	
	public bool isChallengeShowing() {
		if (pageStatus == ShowingChallenges) {
			return(true);
		} else {
			return(false);
		}
	}
	
	/// <summary>
	/// Waits for the reward animation, adds the coins and reschedules the difficulty. It then
	/// clears its challenge type so the next refresh builds a new one, and draws the card again.
	/// </summary>
	public IEnumerator WonChallenge() {
		RewardClaimer rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));
		
		yield return StartCoroutine(rC.ActivateRewardClaimer(reward[currentPrizeChallenge], RewardClaimer.Coins));		
		pS.AddCoins(reward[currentPrizeChallenge]);
		
		if (noTimeDelay[currentPrizeChallenge]) {
			// Sets the due time to now without writing it to PlayerPrefs, so
			// RefreshCurrentChallenge, which needs Now to be strictly later, builds the next
			// challenge on a following frame.
			dueTime[currentPrizeChallenge] = DateTime.Now;
		} else {
			if (RealWorldTime.validationState != 0) {
				RealWorldTime.ValidateDateTime();
			}		
			if (RealWorldTime.validationState == 0) {
				SetDueTime(currentPrizeChallenge);
			} else {
				// When the clock cannot be validated, the due time is set to MaxValue, to be
				// replaced when DisplayChallengePage runs with a valid clock.
				SetDueTimeMax(currentPrizeChallenge);
			}
		}
		
		challengeType[currentPrizeChallenge] = None;			
		PlayerPrefsX.SetIntArray("challengeType", challengeType);				
		SetChallengePageInfo();
	}
	
	/// <summary>
	/// Sets the "not scheduled" marker, marks the difficulty unseen and saves the due time.
	/// </summary>
	void SetDueTimeMax(int c) {
		dueTime[c] = DateTime.MaxValue;
		
		seenChallenge[c] = false;
		PlayerPrefsX.SetBoolArray("seenChallenge", seenChallenge);
		
		PlayerPrefs.SetString("dueTime" + c.ToString(), dueTime[c].ToString());
		Debug.Log("Saving dueTime" + c.ToString() + " is " + dueTime[c].ToString());
	}
	
	/// <summary>
	/// For example, Medium won at 14:00 becomes due at 18:00. The time is saved with
	/// DateTime.ToString and read back with TryParse in Start.
	/// </summary>
	void SetDueTime(int c) {
		dueTime[c] = System.DateTime.Now.AddMinutes(minsBetweenChallenges[c]);
		
		seenChallenge[c] = false;
		PlayerPrefsX.SetBoolArray("seenChallenge", seenChallenge);
			
		PlayerPrefs.SetString("dueTime" + c.ToString(), dueTime[c].ToString());
		Debug.Log("Saving dueTime" + c.ToString() + " is " + dueTime[c].ToString());
		
	}
	
	/// <summary>
	/// Only acts when no challenge is built. It needs either a validated clock or noTimeDelay, and
	/// the due time must have strictly passed.
	/// </summary>
	bool RefreshCurrentChallenge() {
		// Checks if valid challenge in place and make new one if necessary
		// Returns true if a challenge has been remade

		if (challengeType[currentPrizeChallenge] == None) {
			if (RealWorldTime.validationState == 0 
				|| noTimeDelay[currentPrizeChallenge]) {
				if (System.DateTime.Now > dueTime[currentPrizeChallenge]) {
					CreateChallenge(currentPrizeChallenge);
					SetChallengePageInfo();
					
					// Marked seen because the newly built challenge is already on screen.
					seenChallenge[currentPrizeChallenge] = true;
					PlayerPrefsX.SetBoolArray("seenChallenge", seenChallenge);
					
					return(true);
				}
			} 
		}
		return(false);		
	}

	// Update is called once per frame
	void Update () {
		// Does nothing unless the page is fully shown, so hidden or scrolling pages are left
		// alone.
		if (pageStatus != ShowingChallenges) {
			return;
		}
		
		if (currentPrizeChallenge != None && unlockedChallenge[currentPrizeChallenge]) {
			if (challengeType[currentPrizeChallenge] == None) {
				if (RealWorldTime.validationState == 0) {
					// Hours, Minutes and Seconds are separate components of the remaining time.
					// For example, 1 h 30 m 10 s shows "1 Hr, 30 Mins" and 0 h 0 m 59 s shows "59
					// Seconds".
					TimeSpan timeSpan = (dueTime[currentPrizeChallenge] - System.DateTime.Now);
					// Remember in operator precedence || is lower than &&
					if ((timeSpan.Hours == 0 && timeSpan.Minutes == 0 && timeSpan.Seconds == 0)) {
						timeTillNextChallenge.text = string.Empty;
					} else if (timeSpan.Hours == 0 && timeSpan.Minutes == 0) {
						timeTillNextChallenge.text = "Next Challenge\nin\n" 
							+ string.Format("{0:0} Seconds\n\n", timeSpan.Seconds);
					} else if (timeSpan.Hours == 0 && timeSpan.Minutes == 1) {
						timeTillNextChallenge.text = "Next Challenge\nin\n" 
							+ string.Format("{0:0} Min, {1:0} Secs\n\n", timeSpan.Minutes, timeSpan.Seconds);		
					} else if (timeSpan.Hours == 0 && timeSpan.Minutes > 1) {
						timeTillNextChallenge.text = "Next Challenge\nin\n" 
							+ string.Format("{0:0} Mins, {1:0} Secs\n\n", timeSpan.Minutes, timeSpan.Seconds);		
					} else if (timeSpan.Hours == 1 && timeSpan.Minutes == 1) {
						timeTillNextChallenge.text = "Next Challenge\nin\n" 
							+ string.Format("{0:0} Hr, {1:0} Min\n\n", timeSpan.Hours, timeSpan.Minutes);		
					} else if (timeSpan.Hours == 1 && timeSpan.Minutes > 1) {
						timeTillNextChallenge.text = "Next Challenge\nin\n" 
							+ string.Format("{0:0} Hr, {1:0} Mins\n\n", timeSpan.Hours, timeSpan.Minutes);		
					} else {
						timeTillNextChallenge.text = "Next Challenge\nin\n" 
							+ string.Format("{0:0} Hrs, {1:0} Mins\n\n", timeSpan.Hours, timeSpan.Minutes);								
					}

					// The countdown text is written first. When the refresh builds a challenge,
					// SetChallengePageInfo clears that text in the same frame.
					if (RefreshCurrentChallenge() == false) {
						// Redraws only when an earlier frame found the clock invalid, rather than
						// on every frame.
						if (validAndDisplayed[currentPrizeChallenge] == false) {
							SetChallengePageInfo();
						}
					} // Otherwise, SetChallengePageInfo() has already been called in RefreshCurrent()
				} else {
					timeTillNextChallenge.text = "";
					// Validation state 2 shows the internet message, and any other non-zero state
					// shows the date and time message.
					if (RealWorldTime.validationState == 2) {
						errorMessage.text = "Internet connection\n\nneeded to get\n\nnext Challenge";
					} else {
						errorMessage.text = "Oops!\n\nYour date and/or time\ndo not seem correct?" 
							+ "\n\nPlease ensure your device\nhas correct date and time\nto get your next Challenge";
					}
					validAndDisplayed[currentPrizeChallenge] = false;
				}
			}
		}
	}
}
