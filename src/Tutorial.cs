/*
 * Runs the game's scripted tutorials from a table of 117 numbered steps, built in Start, where
 * each step pairs an info-box message with an optional pointer target and gesture.
 * RunTutorialForCurrentLevel and RunTutorialForPowerOp choose a starting step and a range of
 * tutorial levels, and RunTutorialLevels loads and plays those levels. It leaves each level in the
 * WaitingOnTutorial state until the level reports Finished, while the public ShowNextTutorialStep,
 * SwipeCorrectForTutorial, TapCorrectForTutorial and HideTutorialStep work from the same
 * tutorialStep cursor. Demonstration coroutines started by ActivatePointer loop only while the
 * current step's pointer type still equals their own code, so changing the step stops them.
 * Finished tutorials are saved as a bool array in PlayerPrefs under "tutorialDone". Start reads
 * wC, which only InitTutorial assigns, so InitTutorial has to have run first.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Analytics;
using System.Collections.Generic;

/// <summary>
/// A Unity component: Unity calls Start once, and the public IEnumerator methods only do their work
/// when run as coroutines, for example through StartCoroutine.
/// </summary>
public class Tutorial : MonoBehaviour {

	/// <summary>
	/// Tutorial ids. Each id indexes tutorialDone. Every id except ScoreTargetTut and HelperTut is
	/// also stored as the pointer type of the empty step that closes that tutorial's steps, and
	/// FlagTutorialComplete reads it from there.
	/// </summary>
	public const int BasicTut = 1;
	public const int ScoreTut = 2;
	public const int MatchRowColTut = 3;
	public const int CaptureTut = 4;
	public const int CollectTut = 5;
	public const int BlockedTut = 6;
	public const int BigNumTut = 7;		
	public const int MultiplyTut = 8;
	public const int DivideTut = 9;
	public const int TimerTut = 10;	
	public const int ScoreTargetTut = 11;
	public const int SwapTut = 12;	
	public const int ShuffleTut = 13;	
	public const int NukeTut = 14;	
	public const int SnipeTut = 15;	
	public const int SpinTut = 16;
	public const int HiScoreTut = 17;
	public const int Plus1Tut = 18;
	public const int HelperTut = 19;
	/// <summary>
	/// Scene singletons that InitTutorial fills with FindObjectOfType. Every method here except
	/// Start assumes they are set.
	/// </summary>
	private WorldCoords wC;	
	private NumbersGameMain nG;
	private LevelPlayer	lP;
	private LevelDisplayer lD;
	private LevelManager lM;
	private TextManager tM;
	private ScreenEffects sE;
	private GoalManager gM;
	private SoundManager sM;
	private PowerOpManager pOM;
	/// <summary>
	/// The animated finger. Start creates it at wC.hidden, and PointAtObject, ActivatePointer and
	/// DeactivatePointer move, tween and park this one instance.
	/// </summary>
	public GameObject pointingFingerObject;
	/// <summary>
	/// The arrow fields are not assigned here. The label, info box and Next button are each created
	/// once and reused for every step.
	/// </summary>
	private GameObject arrowRightObject,arrowLeftObject,infoBox,tutorialLabel,tutorialButton;	
	/// <summary>
	/// The button's scale right after InitTutorial sizes it. ShowTutorialMessage restores it before
	/// each pulse, so the 1.1x ping-pong tween always grows from the same base instead of from a
	/// scale left mid-tween.
	/// </summary>
	private Vector3 origNextButtonScale;
	/// <summary>
	/// tutorialIsRunning is true while RunTutorialForCurrentLevel or RunTutorialForPowerOp is
	/// playing levels. sneakPeakRunning makes RunTutorialLevels extend its range after levels
	/// 300012 and 300014.
	/// </summary>
	public bool tutorialIsRunning,sneakPeakRunning;
	/// <summary>
	/// Completion flags indexed by the tutorial ids above. Index 0 and most of the 50 slots are not
	/// used by this class.
	/// </summary>
	public bool[] tutorialDone;
	/// <summary>
	/// Cursor into the step arrays. ShowNextTutorialStep increments it before reading, so it holds
	/// the last step shown and has to stay within 0–116 whenever an array is indexed with it.
	/// </summary>
	public int tutorialStep;
	/// <summary>
	/// Per-step text. An empty string makes ShowNextTutorialStep return false without showing
	/// anything; it is used both for pauses inside a tutorial and for the step that closes one.
	/// </summary>
	private string[] tutorialMessage;
	/// <summary>
	/// True means ShowTutorialMessage shows the pulsing Next button and points the finger at it.
	/// False steps get no button.
	/// </summary>
	private bool[] tutorialContinue;
	/// <summary>
	/// [step,0] is the square the gesture starts on, and the only cell the swipe and tap checks
	/// compare. [step,1] is only used as the end point of the swipe animation.
	/// </summary>
	private IntVector2[,] tutorialPointer;
	/// <summary>
	/// Pointer codes: 0 means no pointer. 1 to 4 are swipe up, down, left and right, compared
	/// directly against the swipe direction. Negative codes select a special pointer or demo in
	/// ActivatePointer. On empty closing steps the value is instead a tutorial id.
	/// </summary>
	public int[] tutorialPointerType;
	/// <summary>
	/// A one-shot wall-clock deadline. SetTutorialDelay sets it, and NextTutorialStepReady reports
	/// it once and then moves it to DateTime.MaxValue.
	/// </summary>
	private DateTime timeForNextTutorialStep;
	public bool hasTouchedChallengeHighlighter,highlightingCaptureSquare;

	/// <summary>
	/// Builds the whole step table. It also instantiates the label and finger, so it uses wC, which
	/// InitTutorial must already have set.
	/// </summary>
	void Start () {
		// The label starts at depth -101. ClearTutorialLevel and ShowMatchingColumns return it to
		// that depth when they are done with it.
		tutorialLabel = Instantiate (((GameObject) Resources.Load("BOXES/TutorialLabel", typeof(GameObject)))
		                             	,new Vector3(0,0,-101f),Quaternion.identity) as GameObject;
		pointingFingerObject = (GameObject) Resources.Load ("PointingFinger", typeof(GameObject));
		pointingFingerObject = Instantiate (pointingFingerObject, wC.hidden, Quaternion.identity) as GameObject;
		// Steps 0-116 are indexed directly.
		tutorialMessage = new string[117];
		tutorialContinue = new bool[117];
		// Second dimension 2: start square and end square of the step's gesture.
		tutorialPointer = new IntVector2[117,2];
		tutorialPointerType = new int[117];
		// Loads saved flags, using false and a size of 50 when nothing is stored under
		// "tutorialDone".
		tutorialDone = PlayerPrefsX.GetBoolArray ("tutorialDone", false, 50);
		// Basic tutorial, steps 0–17, spread over levels 300000–300002 by
		// RunTutorialForCurrentLevel.
		tutorialMessage[0] = "This game is all about\nmaking numbers";
		tutorialPointerType[0] = 0;
		tutorialContinue[0] = true;
		tutorialMessage[1] = "Let's make some 4's";
		tutorialContinue[1] = true;
		tutorialMessage[2] = "Swipe to add";
		// Example: step 2 has pointer type 4 (right) from (1,0) to (2,0). SwipeCorrectForTutorial
		// then accepts only direction 4 starting at (1,0); the end square is not checked.
		tutorialPointer[2,0] = new IntVector2(1,0);
		tutorialPointer[2,1] = new IntVector2(2,0);
		tutorialPointerType[2] = 4;
		tutorialContinue[2] = false;
		tutorialMessage[3] = "You can also swipe left";
		tutorialPointer[3,0] = new IntVector2(2,2);
		tutorialPointer[3,1] = new IntVector2(1,2);
		tutorialPointerType[3] = 3;
		tutorialContinue[3] = false;
		tutorialMessage[4] = "You can swipe down";
		tutorialPointer[4,0] = new IntVector2(2,2);
		tutorialPointer[4,1] = new IntVector2(3,3);
		tutorialPointerType[4] = 2;
		tutorialContinue[4] = false;
		tutorialMessage[5] = "And swipe up";
		tutorialPointer[5,0] = new IntVector2(0,2);
		tutorialPointer[5,1] = new IntVector2(0,1);
		tutorialPointerType[5] = 1;
		tutorialContinue[5] = false;
		tutorialMessage[6] = "Sometimes you cannot\nmake your number\nwith 1 swipe";
		tutorialPointerType[6] = 0;
		tutorialContinue[6] = true;
		tutorialMessage[7] = "So make a\ndifferent number...";
		tutorialPointer[7,0] = new IntVector2(0,2);
		tutorialPointer[7,1] = new IntVector2(0,3);
		tutorialPointerType[7] = 2;
		tutorialContinue[7] = false;
		tutorialMessage[8] = "...to reach your goal";
		tutorialPointer[8,0] = new IntVector2(0,3);
		tutorialPointer[8,1] = new IntVector2(1,3);
		tutorialPointerType[8] = 4;
		tutorialContinue[8] = false;
		// Steps 9 and 11 are empty with pointer type 0. They halt ShowNextTutorialStep between
		// levels of the same tutorial without flagging anything complete.
		tutorialMessage[9] = "";
		tutorialPointerType[9] = 0;
		// Step 10 is a free-play step. It appears in the accept-any-swipe list of
		// SwipeCorrectForTutorial and in HideTutorialStep's goal-hiding list, as do 16, 33, 41,
		// 46, 53, 63, 70 and 78.
		tutorialMessage[10] = "Give it a try!\nMake five 4's";
		tutorialPointerType[10] = 0;
		tutorialContinue[10] = false;
		tutorialMessage[11] = "";
		tutorialPointerType[11] = 0;
		tutorialMessage[12] = "You can now\nADD and SUBTRACT";
		tutorialPointerType[12] = 0;
		tutorialContinue[12] = true;
		tutorialMessage[13] = "Select SUBTRACT";
		// -1 points at the last operator button. ShowNextTutorialStep also enables operator 1 on
		// this step, after level 300002 started with all operators disabled.
		tutorialPointerType[13] = -1;
		tutorialContinue[13] = false;
		tutorialMessage[14] = "Swiping now subtracts";
		tutorialPointer[14,0] = new IntVector2(1,0);
		tutorialPointer[14,1] = new IntVector2(0,0);
		tutorialPointerType[14] = 3;
		tutorialContinue[14] = false;
		tutorialMessage[15] = "Smallest is taken\nfrom the largest";
		tutorialPointer[15,0] = new IntVector2(2,1);
		tutorialPointer[15,1] = new IntVector2(3,1);
		tutorialPointerType[15] = 4;
		tutorialContinue[15] = false;
		tutorialMessage[16] = "Make three more 3's\n<i>(Use add OR subtract)</i>";
		tutorialPointerType[16] = 0;
		tutorialContinue[16] = false;
		// Closing step of the basic tutorial. Its pointer type 1 is BasicTut, so
		// FlagTutorialComplete here sets tutorialDone[1]. Level 2's tutorial also starts with
		// tutorialStep at 17, so the first step it shows is 18.
		tutorialMessage[17] = "";
		tutorialPointerType[17] = 1;
		// Scoring tutorial, steps 18–21. The negative pointer types 19–21 start the square, row
		// and column score demonstrations.
		tutorialMessage[18] = "A quick word about\nSCORING...";
		tutorialPointerType[18] = 0;
		tutorialContinue[18] = true;			
		tutorialMessage[19] = "Score points by\nmaking numbers";
		tutorialPointerType[19] = -4;
		tutorialContinue[19] = true;
		tutorialMessage[20] = "Score BONUS points\nby making ROWS";
		tutorialPointerType[20] = -5;
		tutorialContinue[20] = true;
		tutorialMessage[21] = "and by\nmaking COLUMNS";
		tutorialPointerType[21] = -6;
		tutorialContinue[21] = true;
		tutorialMessage[22] = "";
		// Closes the scoring tutorial (id 2). The row and column matching tutorial starts from
		// here, or from 23 when entered from the map screen.
		tutorialPointerType[22] = 2;
		tutorialMessage[23] = "You're doing great.\nNow it gets interesting...";
		tutorialPointerType[23] = 0;
		tutorialContinue[23] = true;
		// -7 and -8 start the coroutines that label and highlight each row and column with its
		// count of playable squares.
		tutorialMessage[24] = "This level has rows\nof different sizes";
		tutorialPointerType[24] = -7;
		tutorialContinue[24] = true;
		tutorialMessage[25] = "and columns\nof different sizes";
		tutorialPointerType[25] = -8;
		tutorialContinue[25] = true;
		tutorialMessage[26] = "Numbers must match\nwith rows or columns";
		tutorialPointerType[26] = 0;
		tutorialContinue[26] = true;
		tutorialMessage[27] = "For example:\nMake a 5 in\nthis column of 5";
		tutorialPointer[27,0] = new IntVector2(2,0);
		tutorialPointer[27,1] = new IntVector2(2,1);
		tutorialPointerType[27] = 2;
		tutorialContinue[27] = false;
		tutorialMessage[28] = "or a 5 in this\nrow of 5";
		tutorialPointer[28,0] = new IntVector2(4,3);
		tutorialPointer[28,1] = new IntVector2(3,3);
		tutorialPointerType[28] = 3;
		tutorialContinue[28] = false;
		tutorialMessage[29] = "Make a 3 in\nthis row of 3";
		tutorialPointer[29,0] = new IntVector2(2,2);
		tutorialPointer[29,1] = new IntVector2(3,2);
		tutorialPointerType[29] = 4;
		tutorialContinue[29] = false;
		tutorialMessage[30] = "Or a 4 in this\ncolumn of 4";
		tutorialPointer[30,0] = new IntVector2(1,4);
		tutorialPointer[30,1] = new IntVector2(1,3);
		tutorialPointerType[30] = 1;
		tutorialContinue[30] = false;
		tutorialMessage[31] = "But 4 won't score here\n(It's not in a row or\ncolumn of 4)";
		tutorialPointer[31,0] = new IntVector2(0,3);
		tutorialPointer[31,1] = new IntVector2(0,4);
		tutorialPointerType[31] = 2;
		tutorialContinue[31] = false;
		tutorialMessage[32] = "";
		tutorialPointerType[32] = 0;
		tutorialMessage[33] = "Try making two 2s\ntwo 3s and two 5s";
		tutorialPointerType[33] = 0;
		tutorialContinue[33] = false;
		// -3 points at the first challenge frame, and ShowTutorialMessage moves the info box to a
		// quarter of the world height for this step only.
		tutorialMessage[34] = "TIP: Tap any number\nto see where to make it";
		tutorialPointerType[34] = -3;
		tutorialContinue[34] = false;
		// Closes the matching tutorial (id 3). The capture tutorial for level 31 starts here.
		tutorialMessage[35] = "";
		tutorialPointerType[35] = 3;
		tutorialMessage[36] = "OK, let's learn how to\nCAPTURE squares";
		tutorialPointerType[36] = 0;
		tutorialContinue[36] = true;
		tutorialMessage[37] = "A square is captured\n by 2 numbers";
		tutorialPointerType[37] = 0;
		tutorialContinue[37] = true;
		tutorialMessage[38] = "Either the number\nmatching the row...";
		// -9 and -10 briefly show square (3,1) captured with a 4 and then with a 6.
		tutorialPointerType[38] = -9;
		tutorialContinue[38] = true;
		tutorialMessage[39] = "Or the number\nmatching the column";
		tutorialPointerType[39] = -10;
		tutorialContinue[39] = true;
		tutorialMessage[40] = "Double-tap a square\nto see which numbers\nwill capture it";
		// -2 is a tap target. The finger is placed on the square's display object, and
		// TapCorrectForTutorial compares the tap with (4,3).
		tutorialPointer[40,0] = new IntVector2(4,3);
		tutorialPointerType[40] = -2;
		tutorialContinue[40] = false;
		tutorialMessage[41] = "Try capturing\nany 3 squares";
		tutorialPointerType[41] = 0;
		tutorialContinue[41] = false;
		// Closes the capture tutorial (id 4). The ribbon tutorial for level 46 starts here.
		tutorialMessage[42] = "";
		tutorialPointerType[42] = 4;
		tutorialMessage[43] = "This level contains\na RIBBON";
		tutorialPointerType[43] = 0;
		tutorialContinue[43] = true;
		tutorialMessage[44] = "Capture the square\nto win the ribbon";
		tutorialPointer[44,0] = new IntVector2(3,1);
		tutorialPointer[44,1] = new IntVector2(2,1);
		tutorialPointerType[44] = 3;
		tutorialContinue[44] = false;
		tutorialMessage[45] = "";
		tutorialPointerType[45] = 0;
		tutorialMessage[46] = "Try and win\n3 ribbons";
		tutorialPointerType[46] = 0;
		tutorialContinue[46] = false;
		tutorialMessage[47] = "";
		// Closes the ribbon tutorial: pointer type 5 is CollectTut. The blocked-square tutorial
		// for level 61 starts here.
		tutorialPointerType[47] = 5;
		tutorialMessage[48] = "This level has  a\n'blocked square'";
		tutorialPointerType[48] = 0;
		tutorialContinue[48] = true;
		tutorialMessage[49] = "Unblock it by\ncapturing a neighbour";
		// -11 cycles captures on the four squares next to (2,1): (2,0), (3,1), (2,2) and (1,1).
		tutorialPointerType[49] = -11;
		tutorialContinue[49] =  true;
		tutorialMessage[50] = "Make a 2 to capture\nthis adjacent square";
		tutorialPointer[50,0] = new IntVector2(4,1);
		tutorialPointer[50,1] = new IntVector2(3,1);
		tutorialPointerType[50] = 3;
		tutorialContinue[50] = false;
		tutorialMessage[51] = "Notice the 2 was lost\nwhen freeing the square";
		// -13 starts no coroutine and moves no finger; ActivatePointer only copies a challenge
		// number into lP.doneNum[0].
		tutorialPointerType[51] = -13;
		tutorialContinue[51] = true;
		tutorialMessage[52] = "";
		tutorialPointerType[52] = 0;
		tutorialMessage[53] = "Unblock squares\nand make a 3";
		tutorialPointerType[53] = 0;
		tutorialContinue[53] = false;
		tutorialMessage[54] = "";
		// Closes the blocked tutorial (id 6). Steps 55–57 follow, and their closing step 58
		// carries TimerTut.
		tutorialPointerType[54] = 6;
		tutorialMessage[55] = "This is a TIMED level";
		tutorialPointerType[55] = 0;
		tutorialContinue[55] = true;
		tutorialMessage[56] = " ";
		tutorialPointerType[56] = 0;
		tutorialContinue[56] = true;
		tutorialMessage[57] = "Timer starts with\nyour first swipe";
		tutorialPointerType[57] = 0;
		tutorialContinue[57] = true;
		tutorialMessage[58] = "";
		// Closes with TimerTut (id 10). The big-number tutorial for level 91 starts here.
		tutorialPointerType[58] = 10;
		tutorialMessage[59] = "Now lets make numbers\nlarger than 9!";
		tutorialPointerType[59] = 0;
		tutorialContinue[59] = true;
		tutorialMessage[60] = "Add these to make a 12";
		tutorialPointer[60,0] = new IntVector2(2,1);
		tutorialPointer[60,1] = new IntVector2(2,2);
		tutorialPointerType[60] = 2;
		tutorialContinue[60] = false;
		tutorialMessage[61] = "Numbers larger than 9\ncan be made anywhere";
		tutorialPointerType[61] = 0;
		tutorialContinue[61] = true;
		tutorialMessage[62] = "";
		tutorialPointerType[62] = 0;
		tutorialMessage[63] = "Try and make three 12's";
		tutorialPointerType[63] = 0;
		tutorialContinue[63] = false;
		tutorialMessage[64] = "";
		// Closes big numbers (id 7). The multiply tutorial for level 101 starts here, and step 66
		// enables operator 1.
		tutorialPointerType[64] = 7;
		tutorialMessage[65] = "You can now\nMULTIPLY";
		tutorialPointerType[65] = 0;
		tutorialContinue[65] = true;
		tutorialMessage[66] = "Select MULTIPLY";
		tutorialPointerType[66] = -1;
		tutorialContinue[66] = false;
		tutorialMessage[67] = "Swiping now multiplies";
		tutorialPointer[67,0] = new IntVector2(2,1);
		tutorialPointer[67,1] = new IntVector2(1,1);
		tutorialPointerType[67] = 3;
		tutorialContinue[67] = false;
		tutorialMessage[68] = "Make large numbers\nmore quickly";
		tutorialPointer[68,0] = new IntVector2(2,2);
		tutorialPointer[68,1] = new IntVector2(3,2);
		tutorialPointerType[68] = 4;
		tutorialContinue[68] = false;
		tutorialMessage[69] = "";
		tutorialPointerType[69] = 0;
		tutorialMessage[70] = "Try to make three 36's";
		tutorialPointerType[70] = 0;
		tutorialContinue[70] = false;
		tutorialMessage[71] = "";
		// Closes multiply (id 8). The divide tutorial for level 106 starts here, and step 73
		// enables operator 2.
		tutorialPointerType[71] = 8;
		tutorialMessage[72] = "You guessed it...\ntime to DIVIDE!";
		tutorialPointerType[72] = 0;
		tutorialContinue[72] = true;
		tutorialMessage[73] = "Select DIVIDE";
		tutorialPointerType[73] = -1;
		tutorialContinue[73] = false;
		tutorialMessage[74] = "Swiping now divides";
		tutorialPointer[74,0] = new IntVector2(1,0);
		tutorialPointer[74,1] = new IntVector2(2,0);
		tutorialPointerType[74] = 4;
		tutorialContinue[74] = false;
		tutorialMessage[75] = "Largest is divided\nby the smallest";
		tutorialPointer[75,0] = new IntVector2(3,2);
		tutorialPointer[75,1] = new IntVector2(3,1);
		tutorialPointerType[75] = 1;
		tutorialContinue[75] = false;
		tutorialMessage[76] = "Numbers don't need to\ndivide exactly.\nAny fractions are lost";
		tutorialPointer[76,0] = new IntVector2(2,2);
		tutorialPointer[76,1] = new IntVector2(1,2);
		tutorialPointerType[76] = 3;
		tutorialContinue[76] = false;
		tutorialMessage[77] = "";
		tutorialPointerType[77] = 0;
		tutorialMessage[78] = "Try making three 2's\nusing just DIVIDE";
		tutorialPointerType[78] = 0;
		tutorialContinue[78] = false;
		tutorialMessage[79] = "";
		// Closes divide (id 9). From here on, each power-op tutorial has an intro, a -12 step
		// pointing at the power-op button, a gesture or tap, a closing message, and an empty step
		// carrying its id.
		tutorialPointerType[79] = 9;
		tutorialMessage[80] = "Here's how to SWAP";
		tutorialPointerType[80] = 0;
		tutorialContinue[80] = true;
		tutorialMessage[81] = "Tap the SWAP button";
		// On each -12 step ShowNextTutorialStep clears the operator selection, disables operators
		// 0 and 1 and shows the power ops.
		tutorialPointerType[81] = -12;
		tutorialContinue[81] = false;
		tutorialMessage[82] = "Swipe to SWAP\nthe two numbers";
		tutorialPointer[82,0] = new IntVector2(1,0);
		tutorialPointer[82,1] = new IntVector2(2,0);
		tutorialPointerType[82] = 4;
		tutorialContinue[82] = false;
		tutorialMessage[83] = "You have another SWAP\nSelect it";
		tutorialPointerType[83] = -12;
		tutorialContinue[83] = false;
		tutorialMessage[84] = "SWAP also works\nvertically";
		tutorialPointer[84,0] = new IntVector2(3,2);
		tutorialPointer[84,1] = new IntVector2(3,1);
		tutorialPointerType[84] = 1;
		tutorialContinue[84] = false;
		tutorialMessage[85] = "Use your SWAPs anytime\nduring a level";
		tutorialPointerType[85] = 0;
		tutorialContinue[85] = true;
		tutorialMessage[86] = "";
		// Closes the swap tutorial with id 12 (SwapTut). RunTutorialForPowerOp starts the shuffle
		// tutorial here.
		tutorialPointerType[86] = 12;
		tutorialMessage[87] = "Here's how to SHUFFLE";
		tutorialPointerType[87] = 0;
		tutorialContinue[87] = true;
		tutorialMessage[88] = "Tap the SHUFFLE button";
		tutorialPointerType[88] = -12;
		tutorialContinue[88] = false;
		// Step 89, like 109, accepts a tap on any square in TapCorrectForTutorial.
		tutorialMessage[89] = "Tap any square to change\nall the numbers";
		tutorialPointerType[89] = 0;
		tutorialContinue[89] = false;
		tutorialMessage[90] = "Refreshes all numbers\n(except any you've captured)";
		tutorialPointerType[90] = 0;
		tutorialContinue[90] = true;
		tutorialMessage[91] = "";
		tutorialPointerType[91] = 13;
		tutorialMessage[92] = "Here's how to NUKE";
		tutorialPointerType[92] = 0;
		tutorialContinue[92] = true;
		tutorialMessage[93] = "Tap the NUKE button";
		tutorialPointerType[93] = -12;
		tutorialContinue[93] = false;
		tutorialMessage[94] = "Tap on this number 8\nto remove ALL 8's";
		tutorialPointer[94,0] = new IntVector2(1,1);
		tutorialPointerType[94] = -2;
		tutorialContinue[94] = false;
		tutorialMessage[95] = "See the 8's were\nreplaced with new numbers";
		tutorialPointerType[95] = 0;
		tutorialContinue[95] = true;
		tutorialMessage[96] = "";
		tutorialPointerType[96] = 14;
		tutorialMessage[97] = "Here's how to SNIPE";
		tutorialPointerType[97] = 0;
		tutorialContinue[97] = true;
		tutorialMessage[98] = "Tap the SNIPE button";
		tutorialPointerType[98] = -12;
		tutorialContinue[98] = false;
		tutorialMessage[99] = "Tap on this square\nto remove it's number";
		tutorialPointer[99,0] = new IntVector2(2,3);
		tutorialPointerType[99] = -2;
		tutorialContinue[99] = false;
		tutorialMessage[100] = "Use strategically\nto meet your goal";
		tutorialPointerType[100] = 0;
		tutorialContinue[100] = true;
		tutorialMessage[101] = "";
		tutorialPointerType[101] = 15;
		tutorialMessage[102] = "Let's try our luck\nwith the SPIN";
		tutorialPointerType[102] = 0;
		tutorialContinue[102] = true;
		tutorialMessage[103] = "Tap the SPIN button";
		tutorialPointerType[103] = -12;
		tutorialContinue[103] = false;
		tutorialMessage[104] = "Tap on this square for\nchance of capturing it";
		tutorialPointer[104,0] = new IntVector2(2,3);
		tutorialPointerType[104] = -2;
		tutorialContinue[104] = false;
		tutorialMessage[105] = "SPIN has a 70% chance\nof capturing any square";
		tutorialPointerType[105] = 0;
		tutorialContinue[105] = true;
		tutorialMessage[106] = "";
		tutorialPointerType[106] = 16;
		tutorialMessage[107] = "Here's how to use\nHI-SCORE";
		tutorialPointerType[107] = 0;
		tutorialContinue[107] = true;
		tutorialMessage[108] = "Tap the HI-SCORE button";
		tutorialPointerType[108] = -12;
		tutorialContinue[108] = false;
		tutorialMessage[109] = "Tap any square to\ngenerate 'MULTIPLIERS'";
		tutorialPointerType[109] = 0;
		tutorialContinue[109] = false;
		tutorialMessage[110] = "These will MULTIPLY your score\nwhen captured";
		tutorialPointerType[110] = 0;
		tutorialContinue[110] = true;
		tutorialMessage[111] = "";
		tutorialPointerType[111] = 17;
		tutorialMessage[112] = "Here's how to use\nPLUS-1";
		tutorialPointerType[112] = 0;
		tutorialContinue[112] = true;
		tutorialMessage[113] = "Tap the PLUS-1 button";
		tutorialPointerType[113] = -12;
		tutorialContinue[113] = false;
		tutorialMessage[114] = "Tap on the '4'\nto add 1 to it";
		tutorialPointer[114,0] = new IntVector2(2,3);
		tutorialPointerType[114] = -2;
		tutorialContinue[114] = false;
		tutorialMessage[115] = "Add 1 to any number\nIt's surprisingly helpful!";
		tutorialPointerType[115] = 0;
		tutorialContinue[115] = true;
		tutorialMessage[116] = "";
		tutorialPointerType[116] = 18;
		// -1 so that the first ShowNextTutorialStep call lands on step 0.
		tutorialStep = -1;
		hasTouchedChallengeHighlighter = false;
	}

	/// <summary>
	/// Looks up the collaborating components and creates the info box and Next button. The box is
	/// sized to 15% of the world height and the button to 65% of the score panel height.
	/// </summary>
	public void InitTutorial () {
		wC = (WorldCoords) FindObjectOfType (typeof(WorldCoords));
		nG = (NumbersGameMain) FindObjectOfType (typeof(NumbersGameMain));
		lP = (LevelPlayer) FindObjectOfType (typeof(LevelPlayer));
		lD = (LevelDisplayer) FindObjectOfType(typeof(LevelDisplayer));
		lM = (LevelManager)	FindObjectOfType (typeof(LevelManager));
		tM = (TextManager) FindObjectOfType(typeof(TextManager));
		sE = (ScreenEffects) FindObjectOfType (typeof(ScreenEffects));
		gM = (GoalManager) FindObjectOfType (typeof(GoalManager));
		sM = (SoundManager) FindObjectOfType (typeof(SoundManager));
		pOM = (PowerOpManager) FindObjectOfType (typeof(PowerOpManager));
		infoBox = Instantiate (((GameObject) Resources.Load("BOXES/InfoBox", typeof(GameObject)))
		                       	,new Vector3(0,0,-101f),Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight (infoBox, wC.worldHeight * 0.15f);
		tutorialButton = Instantiate (((GameObject) Resources.Load("TUTORIAL/TutorialButton", typeof(GameObject)))
		                              	,new Vector3(0,0,-101f),Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight (tutorialButton, lD.scorePanelHeight*0.65f);
		// Captured after scaling so later pulses return to the sized scale, not the prefab scale.
		origNextButtonScale = tutorialButton.transform.localScale;
		tutorialIsRunning = false;
		sneakPeakRunning = false;	


	}

	/// <summary>
	/// Returns whether a swipe is the one the current step asks for. Free-play steps accept
	/// anything. Otherwise the direction must equal the step's pointer type and the start square
	/// must equal [step,0]. Example: on step 3 only direction 3 from (2,2) passes.
	/// </summary>
	public bool SwipeCorrectForTutorial (int direction, int x, int y) {
		// The free-play "give it a try" steps, where the player works toward the level goal on
		// their own.
		if (tutorialStep == 10 ||
		    tutorialStep == 16 ||
		    tutorialStep == 33 ||
		    tutorialStep == 41 ||
		    tutorialStep == 46 ||
		    tutorialStep == 53 ||
		    tutorialStep == 63 ||
		    tutorialStep == 70 ||
		    tutorialStep == 78) {
			return true;
		}
		if (direction == tutorialPointerType[tutorialStep] &&
		    x == tutorialPointer[tutorialStep,0].x &&
		    y == tutorialPointer[tutorialStep,0].y) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same idea for taps. Steps 89 and 109 accept any square; every other step requires the tapped
	/// cell to equal [step,0].
	/// </summary>
	public bool TapCorrectForTutorial (int x, int y) {
		if (tutorialStep == 89 ||
		    tutorialStep == 109) {
			return true;
		}		
		if (x == tutorialPointer[tutorialStep,0].x &&
		    y == tutorialPointer[tutorialStep,0].y) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Advances one step and sets it up on screen. It returns false when the new step's message is
	/// empty, leaving the cursor on that empty step and changing nothing else.
	/// </summary>
	public bool ShowNextTutorialStep () {
		tutorialStep++;

		if (tutorialMessage[tutorialStep] == "") {
			return false;
		}				
		
		// The message is shown first. The operator and power-op changes below come before
		// ActivatePointer, so pointer types -1 and -12 read those display objects after they have
		// been displayed.
		ShowTutorialMessage();

		if (tutorialStep == 41 ||
		    tutorialStep == 81 ||
		    tutorialStep == 88 ||
		    tutorialStep == 93 ||
		    tutorialStep == 98 ||
		    tutorialStep == 103 ||
		    tutorialStep == 108 ||
		    tutorialStep == 113) {
			// Capture free play and each -12 "tap the button" step redisplay the operators with -1
			// and take the returned value as the current operator.
			lP.currentOperator = lD.DisplayOperators(-1);
		}
		
		if (tutorialStep == 13 ||
		    tutorialStep == 66) {			
			// Operators are unlocked one at a time, matching the steps that introduce them: 1 on
			// steps 13 and 66, 2 on step 73, and 0 on the free-play step 16.
			lD.operatorDisplayObjects[1].GetComponent<OperatorController>().disabled = false;
		}	
		
		if (tutorialStep == 73) {			
			lD.operatorDisplayObjects[2].GetComponent<OperatorController>().disabled = false;
		}	
		
		if (tutorialStep == 16) {			
			lD.operatorDisplayObjects[0].GetComponent<OperatorController>().disabled = false;
		}		
		
		if (tutorialStep == 81 ||
		    tutorialStep == 88 ||
		    tutorialStep == 93 ||
		    tutorialStep == 98 ||
		    tutorialStep == 103 ||
		    tutorialStep == 108 ||
		    tutorialStep == 113) {
			// For power-op tutorials, operators 0 and 1 are locked so that only the power op can
			// be used.
			lD.operatorDisplayObjects[0].GetComponent<OperatorController>().disabled = true;
			lD.operatorDisplayObjects[1].GetComponent<OperatorController>().disabled = true;
			lD.DisplayPowerOps();
		}
		
		if (tutorialStep == 85 ||
		    tutorialStep == 90 ||
		    tutorialStep == 95 ||
		    tutorialStep == 100 ||
		    tutorialStep == 105 ||
		    tutorialStep == 110 ||
		    tutorialStep == 115) {
			// The closing message of each power-op tutorial hides the operator buttons.
			lD.HideOperators();
		}		
		
		if (tutorialPointerType[tutorialStep] != 0) {
			ActivatePointer();
		}		
		
		// Each guided swipe step passes its own number to lP.SetCascadeNumber, for example 2 on
		// step 2 and 8 on step 31.
		if (tutorialStep == 2) {
			lP.SetCascadeNumber(2);
		}		
		if (tutorialStep == 3) {
			lP.SetCascadeNumber(2);
		}		
		if (tutorialStep == 4) {
			lP.SetCascadeNumber(1);
		}		
		if (tutorialStep == 5) {
			lP.SetCascadeNumber(3);
		}		
		if (tutorialStep == 14) {
			lP.SetCascadeNumber(7);
		}		
		if (tutorialStep == 15) {
			lP.SetCascadeNumber(4);
		}		
		if (tutorialStep == 27) {
			lP.SetCascadeNumber(4);
		}		
		if (tutorialStep == 28) {
			lP.SetCascadeNumber(7);
		}		
		if (tutorialStep == 29) {
			lP.SetCascadeNumber(2);
		}		
		if (tutorialStep == 30) {
			lP.SetCascadeNumber(1);
		}		
		if (tutorialStep == 31) {
			lP.SetCascadeNumber(8);
		}		

		return true;
	}

	/// <summary>
	/// Clears the pointer and the message. On free-play steps it also calls lD.DisplayGoal(false).
	/// </summary>
	public void HideTutorialStep () {
		DeactivatePointer();
		RemoveTutorialMessage();
		if (tutorialStep == 10 ||
		    tutorialStep == 16 ||
		    tutorialStep == 33 ||
		    tutorialStep == 41 ||
		    tutorialStep == 46 ||
		    tutorialStep == 53 ||
		    tutorialStep == 63 ||
		    tutorialStep == 70 ||
		    tutorialStep == 78) {
			lD.DisplayGoal(false);
		}
	}

	/// <summary>
	/// Only positive pointer types are treated as tutorial ids. Example: called on step 22, it sets
	/// tutorialDone[2] (ScoreTut) and writes the whole array back to PlayerPrefs. On a step with
	/// type 0 or a negative type nothing is saved.
	/// </summary>
	public void FlagTutorialComplete() {
		if (tutorialPointerType[tutorialStep] > 0) {
			tutorialDone[tutorialPointerType[tutorialStep]] = true;
			PlayerPrefsX.SetBoolArray ("tutorialDone",tutorialDone);
		}
	}

	/// <summary>
	/// Parks the finger down and to the right of g by hOffset, one unit nearer in z, then
	/// ping-pongs it every 0.5 s toward a point closer to g. Any running finger tween is cancelled
	/// first so the two cannot fight.
	/// </summary>
	public void PointAtObject (GameObject g) {
		float x,y,x2,y2;
		
		// Both offsets grow with the smallest square width and the finger's own scale. With a
		// minimum square width of 1 and a finger scale of 0.6, bobSize is 1.3 and hOffset is 1.1.
		float bobSize = lD.minSquareWidth + pointingFingerObject.transform.localScale.x / 2f;
		float hOffset = lD.minSquareWidth + pointingFingerObject.transform.localScale.y / 6;				
		
		LeanTween.cancel (pointingFingerObject);
		
		x = g.transform.position.x + hOffset;
		y = g.transform.position.y - hOffset;
		pointingFingerObject.transform.position = new Vector3 (x, y, g.transform.position.z - 1);
		
		x2 = g.transform.position.x + bobSize * 0.3f;
		y2 = g.transform.position.y - hOffset * 0.5f;
		LeanTween.move(pointingFingerObject,new Vector3 (x2, y2, g.transform.position.z - 1), 0.5f).setEase (LeanTweenType.easeInOutQuad).setLoopPingPong ();	
	}

	/// <summary>
	/// Starts whatever the current step's pointer type asks for: a tweened finger, a looping demo
	/// coroutine, or swipe arrows. Each demo coroutine watches the pointer type itself and stops
	/// once the step changes.
	/// </summary>
	private void ActivatePointer () {
		float x, y, x2, y2,yShift;
		// yShift is a sixth of a square height, negative. With squareHeight 1.2, yShift is -0.2
		// and the tap targets below bob to 0.4 below the object's centre.
		yShift = -lD.squareHeight / 6;
		x2 = lD.squareWidth / 2;

		if (tutorialPointerType[tutorialStep] == -1) {
			// Point to last operator
			LeanTween.cancel (pointingFingerObject);			
			// lM.numOperators-1 selects the rightmost enabled operator, the one just unlocked on
			// steps 13, 66 and 73.
			pointingFingerObject.transform.position = new Vector3 (lD.operatorDisplayObjects[lM.numOperators-1].transform.position.x + lD.squareHeight, lD.operatorDisplayObjects[lM.numOperators-1].transform.position.y - lD.squareHeight, -6f);
			LeanTween.move(pointingFingerObject,new Vector3 (lD.operatorDisplayObjects[lM.numOperators-1].transform.position.x + x2, lD.operatorDisplayObjects[lM.numOperators-1].transform.position.y + yShift*2, -6f), 0.5f).setEase (LeanTweenType.easeInOutQuad).setLoopPingPong ();	
		} else if (tutorialPointerType[tutorialStep] == -2) {
			// Point to square display object double tap works on display objects instead of levelmap
			x = lD.squareDisplayObject[tutorialPointer[tutorialStep,0].x, tutorialPointer[tutorialStep,0].y].transform.position.x;
			y = lD.squareDisplayObject[tutorialPointer[tutorialStep,0].x, tutorialPointer[tutorialStep,0].y].transform.position.y;
			LeanTween.cancel (pointingFingerObject);			
			pointingFingerObject.transform.position = new Vector3 (x + lD.squareHeight, y - lD.squareHeight, -6f);
			LeanTween.move(pointingFingerObject,new Vector3 (x + x2, y + yShift*2, -6f), 0.5f).setEase (LeanTweenType.easeInOutQuad).setLoopPingPong ();	
		} else if (tutorialPointerType[tutorialStep] == -3) {
			// Point to first challenge frame
			LeanTween.cancel (pointingFingerObject);			
			pointingFingerObject.transform.position = new Vector3 (lD.challengeFrameDisplayObject[0].transform.position.x + lD.squareHeight / 2
			                                                       , lD.challengeFrameDisplayObject[0].transform.position.y + yShift - lD.squareHeight / 2, -6f);
			LeanTween.move(pointingFingerObject,new Vector3 (lD.challengeFrameDisplayObject[0].transform.position.x + lD.squareHeight / 4, lD.challengeFrameDisplayObject[0].transform.position.y + yShift - lD.squareHeight / 4, -6f), 0.5f).setEase (LeanTweenType.easeInOutQuad).setLoopPingPong ();	
		} else if (tutorialPointerType[tutorialStep] == -4) {
			// Show score for capturing a square
			StartCoroutine (ShowSquareScore());
		} else if (tutorialPointerType[tutorialStep] == -5) {
			// Show score for capturing all squares in a row
			StartCoroutine (ShowRowScore());
		} else if (tutorialPointerType[tutorialStep] == -6) {
			// Show score for capturing all squares in a column
			StartCoroutine (ShowColumnScore());
			// Step 21's column demo also copies a challenge number into lP.doneNum[0], the same
			// copy that pointer type -13 makes.
			lP.doneNum[0] = lM.challengeNum[0,1];
		} else if (tutorialPointerType[tutorialStep] == -7) {
			// Show rows		
			StartCoroutine (ShowMatchingRows());
		} else if (tutorialPointerType[tutorialStep] == -8) {
			// Show columns		
			StartCoroutine (ShowMatchingColumns());
		} else if (tutorialPointerType[tutorialStep] == -9) {
			// Show capture via row
			StartCoroutine (ShowCaptureSquareRow ());
		} else if (tutorialPointerType[tutorialStep] == -10) {
			// Show capture via column
			StartCoroutine (ShowCaptureSquareColumn ());
		} else if (tutorialPointerType[tutorialStep] == -11) {
			// Show capture to unblock square via both ways
			StartCoroutine (ShowUnblockingSquares ());
		} else if (tutorialPointerType[tutorialStep] == -12) {
			// Point at first powerop
			LeanTween.cancel (pointingFingerObject);			
			pointingFingerObject.transform.position = new Vector3 (lD.powerOpDisplayObjects[0].transform.position.x + lD.powerOpWidth, lD.powerOpDisplayObjects[0].transform.position.y + yShift - lD.powerOpWidth
			                                                       , -6f);
			LeanTween.move(pointingFingerObject,new Vector3 (lD.powerOpDisplayObjects[0].transform.position.x + lD.powerOpWidth / 4, lD.powerOpDisplayObjects[0].transform.position.y + yShift - lD.powerOpWidth / 4
			                                                 , -6f), 0.5f).setEase (LeanTweenType.easeInOutQuad).setLoopPingPong ();				
		} else if (tutorialPointerType[tutorialStep] == -13) {
			// Show score for capturing a square -- to signify the challenge number being lost
			lP.doneNum[0] = lM.challengeNum[0,1];			
		}	else {
			// Swipe arrows			
			LeanTween.cancel (pointingFingerObject);			
			// Swipe steps start at the display object of [step,0], a fifth of a square lower, and
			// tween on one axis only toward [step,1]: y for up and down, x for left and right.
			// Each pass takes 1.5 s, repeats forever and waits 0.5 s between passes.
			x = lD.squareDisplayObject[tutorialPointer[tutorialStep,0].x, tutorialPointer[tutorialStep,0].y].transform.position.x;
			y = lD.squareDisplayObject[tutorialPointer[tutorialStep,0].x, tutorialPointer[tutorialStep,0].y].transform.position.y-lD.squareHeight/5;
			if (tutorialPointerType[tutorialStep] == 1) { // up
				pointingFingerObject.transform.position = new Vector3 (x + x2, y + yShift, -6f);
				LeanTween.moveLocalY(pointingFingerObject,lD.squareDisplayObject[tutorialPointer[tutorialStep,1].x, tutorialPointer[tutorialStep,1].y].transform.position.y+yShift,1.5f).setEase(LeanTweenType.easeInOutQuint).setRepeat (-1).setDelay (0.5f);
			} else if (tutorialPointerType[tutorialStep] == 2) { // down
				pointingFingerObject.transform.position = new Vector3 (x + x2, y + yShift, -6f);
				LeanTween.moveLocalY(pointingFingerObject,lD.squareDisplayObject[tutorialPointer[tutorialStep,1].x, tutorialPointer[tutorialStep,1].y].transform.position.y+yShift,1.5f).setEase(LeanTweenType.easeInOutQuint).setRepeat (-1).setDelay (0.5f);
			} else if (tutorialPointerType[tutorialStep] == 3) { // left	
				// For left and right the finger is offset by -yShift, which is +squareHeight/6 to
				// the right, and sits 2*yShift lower.
				pointingFingerObject.transform.position = new Vector3 (x - yShift, y + yShift*2, -6f);
				LeanTween.moveLocalX(pointingFingerObject,lD.squareDisplayObject[tutorialPointer[tutorialStep,1].x, tutorialPointer[tutorialStep,1].y].transform.position.x-yShift,1.5f).setEase(LeanTweenType.easeInOutQuint).setRepeat (-1).setDelay (0.5f);
			} else if (tutorialPointerType[tutorialStep] == 4) { // right 
				pointingFingerObject.transform.position = new Vector3 (x - yShift, y + yShift*2, -6f);
				LeanTween.moveLocalX(pointingFingerObject,lD.squareDisplayObject[tutorialPointer[tutorialStep,1].x, tutorialPointer[tutorialStep,1].y].transform.position.x-yShift,1.5f).setEase(LeanTweenType.easeInOutQuint).setRepeat (-1).setDelay (0.5f);
			}						
			
			// Show redo arrow
			lP.lastSwipeX = tutorialPointer[tutorialStep,0].x;
			lP.lastSwipeY = tutorialPointer[tutorialStep,0].y;
			lP.lastSwipeDirection = tutorialPointerType[tutorialStep];				
			lP.DisplayRedoArrow ();										
		}
	}

	/// <summary>
	/// Pushes the finger to the hidden depth without changing its x and y, stops its tweens, and
	/// for swipe types 1–4 hides the redo arrow that ActivatePointer showed.
	/// </summary>
	public void DeactivatePointer () {
		pointingFingerObject.transform.position = new Vector3 (pointingFingerObject.transform.position.x, pointingFingerObject.transform.position.y, wC.hidden.z);
		LeanTween.cancel (pointingFingerObject);
		if (tutorialPointerType[tutorialStep] == 1 || tutorialPointerType[tutorialStep] == 2 || tutorialPointerType[tutorialStep] == 4 || tutorialPointerType[tutorialStep] == 3) {
			lP.HideRedoArrow ();	
		}
	}

	/// <summary>
	/// Score demo for a single square. It writes value 5 and captured into square (2,2), then
	/// punches it and fires a "75" popup every 1.5 s while step 19's type -4 stays current.
	/// </summary>
	private IEnumerator ShowSquareScore () {
		lM.levelValue[2,2] = 5;
		lM.levelDone[2,2] = true;
		while (tutorialPointerType[tutorialStep] == -4) {
			lP.PunchCapturedSquare (2, 2);
			lP.FireOffScore(lD.squareDisplayObject[2,2], (75).ToString(), 0.5f, 5);
			yield return new WaitForSeconds (1.5f);						
		}
	}

	/// <summary>
	/// Row bonus demo on row 2. It first sets (2,2) to 2 and not captured and redraws it, then
	/// captures the row one square at a time.
	/// </summary>
	private IEnumerator ShowRowScore () {
		int score = 0;
		lM.levelValue[2,2] = 2;
		lM.levelDone[2,2] = false;
		lD.SetValue (2,2);
		lD.SetSquare(2,2);
		yield return new WaitForSeconds (1f);
		while (tutorialPointerType[tutorialStep] == -5) {
			for (int x=0;x<5;x++) {
				lM.levelValue[x,2] = 5;
				lM.levelDone[x,2] = true;
				lP.PunchCapturedSquare(x,2, false);
				// For the k-th captured square (x = k-1) the base score is preset, and 75 is added
				// on the last inner pass. Each square then shows score/(x+1), using integer
				// division. Example with x=1: square 0 shows 200/2 = 100, then score becomes 275
				// and square 1 shows 137.
				if (x==0) score = 0;
				if (x==1) score = 200;
				if (x==2) score = 360;
				if (x==3) score = 600;
				if (x==4) score = 800;
				// The second argument to PlayEffect grows with the row, 1 to 5.
				sM.PlayEffect (SoundManager.ScoreBig,x+1);
				for(int x2=0;x2<=x;x2++) {
					if (x2==x) score += 75;
					lP.FireOffScore(lD.squareDisplayObject[x2,2], (score/(x+1)).ToString(), 0.1f, 5);
				}
				yield return new WaitForSeconds (0.75f);
				if (tutorialPointerType[tutorialStep] != -5) {
					yield break;
				}
			}
			// Puts row 2 back to the values 6, 6, 3, 1, 7, uncaptured, so the loop can replay the
			// fill.
			lM.levelValue[0,2] = 6;
			lM.levelValue[1,2] = 6;
			lM.levelValue[2,2] = 3;
			lM.levelValue[3,2] = 1;
			lM.levelValue[4,2] = 7;
			lM.levelDone[0,2] = lM.levelDone[1,2] = lM.levelDone[2,2] = lM.levelDone[3,2] = lM.levelDone[4,2] = false;
			for (int x=0;x<5;x++) {
				lD.SetValue (x,2);
				lD.SetSquare(x,2);
			}
			yield return new WaitForSeconds (0.75f);							
		}
	}

	/// <summary>
	/// Column bonus demo on column 2. It first resets row 2 to the values the row demo leaves, then
	/// fills the column square by square.
	/// </summary>
	private IEnumerator ShowColumnScore () {
		int score = 0;
		SoundManager sM = (SoundManager) FindObjectOfType (typeof(SoundManager));
		lM.levelValue[0,2] = 6;
		lM.levelValue[1,2] = 6;
		lM.levelValue[2,2] = 3;
		lM.levelValue[3,2] = 1;
		lM.levelValue[4,2] = 7;
		lM.levelDone[0,2] = lM.levelDone[1,2] = lM.levelDone[2,2] = lM.levelDone[3,2] = lM.levelDone[4,2] = false;
		for (int x=0;x<5;x++) {
			lD.SetValue (x,2);
			lD.SetSquare(x,2);
		}				
		yield return new WaitForSeconds (1f);
		while (tutorialPointerType[tutorialStep] == -6) {
			for (int x=0;x<5;x++) {
				lM.levelValue[2,x] = 5;
				lM.levelDone[2,x] = true;
				lP.PunchCapturedSquare(2,x);
				// Unlike the row demo, the popups show the running total without dividing it.
				// Example: x=0 gives 75+75, so 150 shows. For x=1, square 0 shows 200 and square 1
				// shows 275.
				if (x==0) score = 75;
				if (x==1) score = 200;
				if (x==2) score = 360;
				if (x==3) score = 600;
				if (x==4) score = 800;
				sM.PlayEffect (SoundManager.ScoreBig,x+1);
				for(int x2=0;x2<=x;x2++) {
					if (x2==x) score += 75;
					lP.FireOffScore(lD.squareDisplayObject[2,x2], (score).ToString(), 0.1f, 5);
				}
				yield return new WaitForSeconds (0.75f);
				if (tutorialPointerType[tutorialStep] != -6) {
					yield break;
				}
			}
			// Column 2 is set back to 6, 6, 3, 1, 7 and uncaptured before the fill repeats.
			lM.levelValue[2,0] = 6;
			lM.levelValue[2,1] = 6;
			lM.levelValue[2,2] = 3;
			lM.levelValue[2,3] = 1;
			lM.levelValue[2,4] = 7;
			lM.levelDone[2,0] = lM.levelDone[2,1] = lM.levelDone[2,2] = lM.levelDone[2,3] = lM.levelDone[2,4] = false;
			for (int x=0;x<5;x++) {
				lD.SetValue (2,x);
				lD.SetSquare(2,x);				
			}
			yield return new WaitForSeconds (0.75f);							
		}
	}

	/// <summary>
	/// For each row in turn, it counts the cells whose levelMap entry is 0, shows "Row of N" above
	/// that row's column-2 square, highlights those cells for 0.75 s and then clears them. It
	/// rechecks the step after each yield and exits once it has moved on.
	/// </summary>
	private IEnumerator ShowMatchingRows() {
		GameObject textgO = tutorialLabel.transform.FindChild ("Text").gameObject;
		// The label is scaled once to 2.5 square widths and reused for every row.
		tM.ScaleGameObjectToWidth (tutorialLabel, lD.squareWidth*2.5f);
		yield return new WaitForSeconds (1f);
		while (tutorialPointerType[tutorialStep] == -7) {
			for (int y =0;y<lM.levelHeight;y++) {
				int rowLength = 0;
				for (int x=0;x<lM.levelWidth;x++) {
					if (lM.levelMap[x,y] == 0) {
						rowLength++;
					}
				}
				textgO.GetComponent<TextMesh>().text = "Row of " + rowLength.ToString();
				LeanTween.moveLocal (tutorialLabel,new Vector3 (lD.squareDisplayObject[2,y].transform.position.x
				                                                ,lD.squareDisplayObject[2,y].transform.position.y + lD.squareHeight/2
				                                                ,lD.squareDisplayObject[2,y].transform.position.z-2),0.25f);
				yield return new WaitForSeconds (0.25f);	
				if (tutorialPointerType[tutorialStep] != -7) {
					yield break;
				}			
				for (int x =0;x<lM.levelWidth;x++) {
					if (lM.levelMap[x,y] == 0) {
						lD.squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = lD.squareHighlight;
						if (tutorialPointerType[tutorialStep] != -7) {
							yield break;
						}	
					}
				}
				yield return new WaitForSeconds (0.75f);	
				if (tutorialPointerType[tutorialStep] != -7) {
					yield break;
				}	
				for (int x =0;x<lM.levelWidth;x++) {
					if (lM.levelMap[x,y] == 0) {
						lD.squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = lD.squareEmpty;						
					}
				}
			}
		}
	}

	/// <summary>
	/// The column version of ShowMatchingRows. It starts with ClearTutorialLevel to remove
	/// highlights left by the row demo, and clears again on every exit path.
	/// </summary>
	private IEnumerator ShowMatchingColumns() {	
		ClearTutorialLevel();
		tutorialLabel.transform.position = new Vector3 (tutorialLabel.transform.position.x, tutorialLabel.transform.position.y, -101f);
		yield return new WaitForSeconds (0.5f);
		while (tutorialPointerType[tutorialStep] == -8) {
			for (int x =0;x<lM.levelWidth;x++) {
				int colHeight = 0;
				int firstSquare = -1;
				for (int y = 0;y<lM.levelHeight;y++) {										
					if (lM.levelMap[x,y] == 0) {
						colHeight++;
						// firstSquare is the topmost playable cell, y=0 first. The label is placed
						// above it, so the column needs at least one cell with levelMap 0.
						if (firstSquare == -1) firstSquare = y;
						
					}
				}
				tutorialLabel.transform.FindChild ("Text").GetComponent<TextMesh>().text = "Column of " + colHeight.ToString();
				LeanTween.moveLocal (tutorialLabel,new Vector3 (lD.squareDisplayObject[x,firstSquare].transform.position.x
				                                                ,lD.squareDisplayObject[x,firstSquare].transform.position.y + lD.squareHeight/2
				                                                ,lD.squareDisplayObject[x,firstSquare].transform.position.z-2),0.25f);
				yield return new WaitForSeconds (0.25f);	
				if (tutorialPointerType[tutorialStep] != -8) {
					ClearTutorialLevel();
					yield break;
				}
				for (int y = 0;y<lM.levelHeight;y++) {										
					if (lM.levelMap[x,y] == 0) {
						lD.squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = lD.squareHighlight;	
						if (tutorialPointerType[tutorialStep] != -8) {
							ClearTutorialLevel();
							yield break;
						}					
					}
				}
				yield return new WaitForSeconds (0.75f);	
				if (tutorialPointerType[tutorialStep] != -8) {
					ClearTutorialLevel();
					yield break;
				}
				for (int y = 0;y<lM.levelHeight;y++) {										
					if (lM.levelMap[x,y] == 0) {
						lD.squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = lD.squareEmpty;						

					}
				}
			}			
		}
		ClearTutorialLevel();
	}

	/// <summary>
	/// Resets every playable square to the empty texture and returns the label to depth -101. The
	/// demos call it so they leave no highlights behind.
	/// </summary>
	private void ClearTutorialLevel() {
		for (int x=0;x<lM.levelWidth;x++) {
			for (int y=0;y<lM.levelHeight;y++) {
				if (lM.levelMap[x,y] == 0) {
					lD.squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = lD.squareEmpty;
				}
			}
		}	
		tutorialLabel.transform.position = new Vector3(tutorialLabel.transform.position.x
		                                               ,tutorialLabel.transform.position.y
		                                               ,-101f);
	}

	/// <summary>
	/// Shows square (3,1) captured with a 4, the row's number, and punches it again every 1.1 s. It
	/// leaves the value in place; the -10 demo overwrites it next.
	/// </summary>
	private IEnumerator ShowCaptureSquareRow() {
		yield return new WaitForSeconds (1f);
		lM.levelValue[3,1] = 4;
		lM.levelDone[3,1] = true;
		lP.PunchCapturedSquare (3, 1);
		while (tutorialPointerType[tutorialStep] == -9) {
			yield return new WaitForSeconds (1.1f);
			if (tutorialPointerType[tutorialStep] != -9) {
				yield break;
			}
			lP.PunchCapturedSquare (3, 1);								
		}
	}

	/// <summary>
	/// Shows (3,1) captured with a 6, the column's number. On either exit path it sets the square
	/// to 2, not captured, redraws it and clears highlights.
	/// </summary>
	private IEnumerator ShowCaptureSquareColumn() {
		yield return new WaitForSeconds (1f);
		lM.levelValue[3,1] = 6;
		lM.levelDone[3,1] = true;
		lP.PunchCapturedSquare (3, 1);
		while (tutorialPointerType[tutorialStep] == -10) {
			yield return new WaitForSeconds (1.1f);
			if (tutorialPointerType[tutorialStep] != -10) {
				lM.levelValue[3,1] = 2;
				lM.levelDone[3,1] = false;
				lD.SetValue (3,1);
				lD.SetSquare (3,1);
				ClearTutorialLevel();
				yield break;
			}
			lP.PunchCapturedSquare (3, 1);								
		}					
		lM.levelValue[3,1] = 2;
		lM.levelDone[3,1] = false;
		lD.SetValue (3,1);
		lD.SetSquare (3,1);
		ClearTutorialLevel();
	}

	/// <summary>
	/// Each round briefly captures the four neighbours of (2,1) in turn with fixed values 5, 2, 1
	/// and 3. It holds each for 1 s, then restores the saved value and redraws. The step is checked
	/// after each neighbour, so at most one pending capture is left to undo.
	/// </summary>
	private IEnumerator ShowUnblockingSquares() {
		yield return new WaitForSeconds (1f);
		while (tutorialPointerType[tutorialStep] == -11) {
			int origValue = lM.levelValue[2,0];			
			lM.levelValue[2,0] = 5;
			lM.levelDone[2,0] = true;
			lP.PunchCapturedSquare (2, 0);
			yield return new WaitForSeconds (1f);
			lM.levelValue[2,0] = origValue;
			lM.levelDone[2,0] = false;
			lD.SetValue (2,0);
			lD.SetSquare (2,0);			
			if (tutorialPointerType[tutorialStep] != -11) {
				ClearTutorialLevel();
				yield break;
			}			
			origValue = lM.levelValue[3,1];
			lM.levelValue[3,1] = 2;
			lM.levelDone[3,1] = true;
			lP.PunchCapturedSquare (3, 1);
			yield return new WaitForSeconds (1f);
			lM.levelValue[3,1] = origValue;
			lM.levelDone[3,1] = false;
			lD.SetValue (3,1);
			lD.SetSquare (3,1);		
			if (tutorialPointerType[tutorialStep] != -11) {
				ClearTutorialLevel();
				yield break;
			}		
			origValue = lM.levelValue[2,2];
			lM.levelValue[2,2] = 1;
			lM.levelDone[2,2] = true;
			lP.PunchCapturedSquare (2, 2);
			yield return new WaitForSeconds (1f);
			lM.levelValue[2,2] = origValue;
			lM.levelDone[2,2] = false;
			lD.SetValue (2,2);
			lD.SetSquare (2,2);			
			if (tutorialPointerType[tutorialStep] != -11) {
				ClearTutorialLevel();
				yield break;
			}			
			origValue = lM.levelValue[1,1];
			lM.levelValue[1,1] = 3;
			lM.levelDone[1,1] = true;
			lP.PunchCapturedSquare (1, 1);
			yield return new WaitForSeconds (1f);
			lM.levelValue[1,1] = origValue;
			lM.levelDone[1,1] = false;
			lD.SetValue (1,1);
			lD.SetSquare (1,1);	
			if (tutorialPointerType[tutorialStep] != -11) {
				ClearTutorialLevel();
				yield break;
			}		
		}
		ClearTutorialLevel();
	}	

	/// <summary>
	/// Fills the info box, places it off screen to the left at twice the world width, and slides it
	/// to x=0 with an overshooting ease. Any earlier slide is cancelled so a new message cannot be
	/// pulled away by the old one.
	/// </summary>
	private void ShowTutorialMessage () {		
		infoBox.transform.FindChild ("Message").GetComponent<TextMesh>().text = tutorialMessage[tutorialStep];
		float infoBoxLocY;
		if (tutorialPointerType[tutorialStep] == -3) {
			infoBoxLocY = wC.worldHeight / 4;
		} else {
			// The default height is midway between the top of the grid and the top of the world.
			infoBoxLocY = lD.gridTopLeft.y + (wC.worldTopRight.y-lD.gridTopLeft.y)/2;
		}
		infoBox.transform.position = new Vector3 (-wC.worldWidth*2,infoBoxLocY, -4.86f);
		LeanTween.cancel (infoBox);
		LeanTween.moveLocalX (infoBox, 0, 0.5f).setEase (LeanTweenType.easeOutBack); 
		if (tutorialContinue[tutorialStep]) {			
			tutorialButton.SetActive (true);			
			// Step 12 puts the Next button a quarter panel height lower than the other steps do.
			if (tutorialStep == 12) {
				tutorialButton.transform.position = new Vector3 (0, -wC.worldHeight / 2 + lD.scorePanelHeight*0.75f, -4.86f);
			} else {
				tutorialButton.transform.position = new Vector3 (0, -wC.worldHeight / 2 + lD.scorePanelHeight, -4.86f);
			}
			tutorialButton.transform.localScale = origNextButtonScale;
			LeanTween.scale (tutorialButton,origNextButtonScale * 1.1f, 0.75f).setDelay (0.5f).setLoopPingPong();	
			PointAtObject (tutorialButton);
		}
	}

	/// <summary>
	/// Slides the box off to the right, then after the 0.5 s slide pushes it to z 11. It also hides
	/// the button and finger.
	/// </summary>
	private void RemoveTutorialMessage () {
		LeanTween.moveLocalX (infoBox, wC.worldWidth * 2, 0.5f);
		LeanTween.moveLocalZ (infoBox, 11f, 0.1f).setDelay (0.5f);
		tutorialButton.SetActive (false);
		DeactivatePointer();
	}	
		
	/// <summary>
	/// Sets the deadline s seconds from now on the local clock. RunTutorialLevels passes 0, so the
	/// first check after it passes.
	/// </summary>
	public void SetTutorialDelay (float s) {
		timeForNextTutorialStep = System.DateTime.Now.AddSeconds (s);
	}
	
	/// <summary>
	/// True at most once per SetTutorialDelay: the deadline jumps to DateTime.MaxValue, so later
	/// calls return false until a new delay is set.
	/// </summary>
	public bool NextTutorialStepReady () {		
		if (System.DateTime.Now > timeForNextTutorialStep) {
			timeForNextTutorialStep = System.DateTime.MaxValue;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Game level at which each level-bound tutorial runs, matching the checks in
	/// RunTutorialForCurrentLevel. Any other id, including the power-op and contextual ones, gives
	/// -1.
	/// </summary>
	public int GetLevelForTutorial (int tutorialNum) {
		if (tutorialNum == BasicTut)
			return 0;					
		if (tutorialNum == ScoreTut)
			return 2;	
		if (tutorialNum == MatchRowColTut)
			return 16;	
		if (tutorialNum == CaptureTut)
			return 31;	
		if (tutorialNum == CollectTut)
			return 46;	
		if (tutorialNum == BlockedTut)
			return 61;	
		if (tutorialNum == BigNumTut)
			return 91;										
		if (tutorialNum == MultiplyTut)
			return 101;			
		if (tutorialNum == DivideTut)
			return 106;	
		return -1;
	}

	/// <summary>
	/// Plays the one-level tutorial for a power op. tutorialStep starts at 0 and is set to the
	/// closing step before that tutorial, so a pNum with no match leaves it 0 and skips everything.
	/// </summary>
	public IEnumerator RunTutorialForPowerOp(int pNum) {
		int firstTutorialLevel = 0;
		int lastTutorialLevel = 0;
		tutorialStep = 0;
		if (pNum == PowerOpManager.Swap) {
			// swap
			tutorialStep = 79;
			firstTutorialLevel = 300017;
			lastTutorialLevel = 300017;			
			// The second argument to AddTutorialPowerOp is 2 for Swap, whose steps 81 and 83 each
			// ask for a swap, and 1 for the others.
			pOM.AddTutorialPowerOp (PowerOpManager.Swap, 2);				
		} else if (pNum == PowerOpManager.Shuffle) {
			// shuffle
			tutorialStep = 86;
			firstTutorialLevel = 300018;
			lastTutorialLevel = 300018;	
			pOM.AddTutorialPowerOp (PowerOpManager.Shuffle, 1);	
		} else if (pNum == PowerOpManager.Nuke) {
			// nuke
			tutorialStep = 91;
			firstTutorialLevel = 300019;
			lastTutorialLevel = 300019;
			pOM.AddTutorialPowerOp (PowerOpManager.Nuke, 1);	
		} else if (pNum == PowerOpManager.Snipe) {
			//sniper
			tutorialStep = 96;
			firstTutorialLevel = 300020;
			lastTutorialLevel = 300020;
			pOM.AddTutorialPowerOp (PowerOpManager.Snipe, 1);	
		} else if (pNum == PowerOpManager.Spin) {
			// spin
			tutorialStep = 101;
			firstTutorialLevel = 300021;
			lastTutorialLevel = 300021;
			pOM.AddTutorialPowerOp (PowerOpManager.Spin, 1);	
		} else if (pNum == PowerOpManager.Multiplier) {
			//hi-score
			tutorialStep = 106;
			firstTutorialLevel = 300022;
			lastTutorialLevel = 300022;
			pOM.AddTutorialPowerOp (PowerOpManager.Multiplier, 1);	
		} else if (pNum == PowerOpManager.Plus1) {
			//plus 1
			tutorialStep = 111;
			firstTutorialLevel = 300023;
			lastTutorialLevel = 300023;
			pOM.AddTutorialPowerOp (PowerOpManager.Plus1, 1);	
		}		
		if (tutorialStep > 0) {			
			tutorialIsRunning = true;
			sM.KillCurrentTrack();
			sM.PlayTrack(SoundManager.GameOver);
			yield return StartCoroutine(RunTutorialLevels(firstTutorialLevel,lastTutorialLevel));	
			// Once the level is done, the player's own power ops are restored and 3 free ones of
			// this kind are added.
			pOM.RestorePlayerPowerOps ();		
			pOM.AddFreePowerOps (pNum,3);
		}
		tutorialIsRunning = false;	
	}

	/// <summary>
	/// Plays the tutorial tied to the current game level if it is not yet done. -2 means none was
	/// chosen; each branch sets the step just before its section, so the first ShowNextTutorialStep
	/// shows the section's opening message.
	/// </summary>
	public IEnumerator RunTutorialForCurrentLevel() {
		int firstTutorialLevel = 0;
		int lastTutorialLevel = 0;
		tutorialStep = -2;

		// Level 100000 never runs a tutorial.
		if (nG.currentLevel == 100000) {
			yield break;
		}
		if (nG.currentLevel == 0 && !tutorialDone[BasicTut]) {
			tutorialStep = -1;
			firstTutorialLevel = 300000;
			lastTutorialLevel = 300002;			
		} else if (nG.currentLevel == 2 && !tutorialDone[ScoreTut]) {
			// The next step shown is 18, the scoring intro.
			tutorialStep = 17;
			firstTutorialLevel = 300003;
			lastTutorialLevel = 300003;
		} else if (nG.currentLevel == 16 && !tutorialDone[MatchRowColTut]) {
			// From the map screen it starts at 23 and so skips step 23's "You're doing great"
			// message.
			if (nG.state == "MapScreen") {
				tutorialStep = 23;
			} else {
				tutorialStep = 22;			
			}
			firstTutorialLevel = 300004;
			lastTutorialLevel = 300005;
		} else if (nG.currentLevel == 31 && !tutorialDone[CaptureTut]) {
			tutorialStep = 35;
			firstTutorialLevel = 300006;
			lastTutorialLevel = 300006;
		} else if (nG.currentLevel == 46 && !tutorialDone[CollectTut]) {
			tutorialStep = 42;
			firstTutorialLevel = 300009;
			lastTutorialLevel = 300010;
		} else if (nG.currentLevel == 61 && !tutorialDone[BlockedTut]) {
			tutorialStep = 47;
			firstTutorialLevel = 300007;
			lastTutorialLevel = 300008;
		} else if (nG.currentLevel == 91 && !tutorialDone[BigNumTut]) {
			tutorialStep = 58;
			firstTutorialLevel = 300011;
			lastTutorialLevel = 300012;
		} else if (nG.currentLevel == 101 && !tutorialDone[MultiplyTut]) {
			tutorialStep = 64;
			firstTutorialLevel = 300013;
			lastTutorialLevel =	300014;		
		} else if (nG.currentLevel == 106 && !tutorialDone[DivideTut]) {
			tutorialStep = 71;
			firstTutorialLevel = 300015;
			lastTutorialLevel =	300016;
		} 
		if (tutorialStep > -2) {			
			tutorialIsRunning = true;
			sM.KillCurrentTrack();
			sM.PlayTrack(SoundManager.GameOver);
			yield return StartCoroutine(RunTutorialLevels(firstTutorialLevel,lastTutorialLevel));			
		}
		tutorialIsRunning = false;
	}

	/// <summary>
	/// Loads levels first..last in order and waits for each to finish. A loss rewinds to the last
	/// checkpoint, and sneak-peek mode can extend last while the loop is running.
	/// </summary>
	private IEnumerator RunTutorialLevels (int first, int last) {
		tutorialButton.SetActive (false);
		tutorialButton.transform.position = new Vector3(0, -wC.worldHeight / 2 - lD.scorePanelHeight, -4.86f);
		// Checkpoint for retries: the level and step recorded after the most recent checkpoint
		// win, at first the range start and the starting step.
		int lastTutorialSection = first; // This is used for re-tries
		int lastTutorialStep = tutorialStep;
		for (int x=first;x<last+1;x++) {			
			lM.LoadLevel(x);		
			// Waits one frame after LoadLevel before the display objects are built, and waits for
			// the duration DisplayLevel returns before the level is used.
			yield return null;
			lD.InitDisplayObjectsForLevel();			
			yield return new WaitForSeconds(lD.DisplayLevel());
			((Highlighter) FindObjectOfType (typeof(Highlighter))).InitHighlighter();
			// These levels start with operator 0 and no operator buttons. Levels 300002, 300013
			// and 300015 show them all locked until steps 13/16, 66 and 73 unlock them.
			if (x == 300000 || x == 300001 || x == 300003 ||x == 300004 || x == 300006 || x == 300007 || x == 300009 || x == 300011 || x >= 300017) {
				lP.currentOperator = 0;				
			} else {
				lP.currentOperator = lD.DisplayOperators(-1);
				if (x == 300002 || x == 300013 || x == 300015) {					
					lD.operatorDisplayObjects[0].GetComponent<OperatorController> ().disabled = true;
					lD.operatorDisplayObjects[1].GetComponent<OperatorController> ().disabled = true;
					lD.operatorDisplayObjects[2].GetComponent<OperatorController> ().disabled = true;
				}
			}
			lP.Reset();  
			nG.choiceMade = 0;
			// Hands control to the tutorial step flow. SetTutorialDelay(0) makes the first
			// NextTutorialStepReady call pass at once.
			lP.gameState = LevelPlayer.WaitingOnTutorial;
			lP.showScores = false;
			SetTutorialDelay (0);
			while (lP.gameState != LevelPlayer.Finished) {
				yield return null;
			}
			((Highlighter) FindObjectOfType (typeof(Highlighter))).RemoveHighlighter();
			if (lP.gameResult == LevelPlayer.Won) {	
				if (x == 300000) {
					gM.ShowLevelWon ("PERFECT");
				}
				// Checkpoint levels. Winning one records this level and the current step as the
				// retry point.
				if (x == 300001 || x == 300005 || x == 300006 || x == 300008 || x == 300010) {
					if (x == 300001) {
						Analytics.CustomEvent("tutorialCompleted", new Dictionary<string, object> { { "stage", 1 } });
					}							
					gM.ShowLevelWon ("YOU GOT IT!");							
					lastTutorialSection = x;
					lastTutorialStep = tutorialStep;
					Debug.Log ("step: " + tutorialStep.ToString());
				}								

				// Different messages
				if (x == 300002) {
					Analytics.CustomEvent("tutorialCompleted", new Dictionary<string, object> { { "stage", 2 } });
					gM.ShowLevelWon ("YOU'RE READY!");
				}				
				if (x == 300003 || x == 300022) {
					gM.ShowLevelWon ("GO SCORE BIG!");
				}
				if (x == 300012) {
					gM.ShowLevelWon ("DOUBLE DIGITS!");
					// In sneak-peek mode, winning 300012 extends the run through multiply
					// (300014), and winning 300014 extends it through divide (300016).
					if (sneakPeakRunning) {
						last = 300014;
					}
				}
				if (x == 300014) {
					gM.ShowLevelWon ("GO FORTH &\nMULTIPLY!");
					if (sneakPeakRunning) {
						last = 300016;
					}
				}
				if (x == 300016) {
					gM.ShowLevelWon ("DIVIDE &\nCONQUER!");
				}
				if (x == 300017) {
					gM.ShowLevelWon ("SWAP TO WIN!");
				}
				if (x == 300018) {
					gM.ShowLevelWon ("DO THE SHUFFLE!");
				}
				if (x == 300019) {
					gM.ShowLevelWon ("GO NUKE 'EM!");
				}
				if (x == 300020) {
					gM.ShowLevelWon ("SNIPER FIRE!");
				}	
				if (x == 300021) {
					gM.ShowLevelWon ("BE LUCKY!");
				}	
				if (x == 300023) {
					gM.ShowLevelWon ("I'M YOUR PLUS-1");
				}				
				// The first level of each two-level tutorial skips the 1 s pause after its win
				// banner.
				if (x!=300004 && x!=300007 && 
				    x!=300009 && x!=300011 && x!=300013 && x!=300015) {
					yield return new WaitForSeconds (1f);
				}
				yield return StartCoroutine(lD.ExplodeLevel());				
				yield return new WaitForSeconds(0.75f);	
				lD.HideGoalObjects ();				
				lD.HideOperators ();
				yield return new WaitForSeconds (0.75f);
			} else {
				// Lost - repeat
				gM.ShowLevelWon ("LET'S TRY\nAGAIN");				
				yield return new WaitForSeconds (1f);	
				lD.HideGoalObjects();
				lD.HideOperators();
				yield return new WaitForSeconds(lD.FallLevel());
				// The loop's x++ follows, so 300002 reruns the level after the checkpoint and
				// every other level reruns the checkpoint level. Example: losing 300001 with the
				// checkpoint still at 300000 sets x to 299999, and 300000 is replayed.
				if (x == 300002) {
					x = lastTutorialSection;
				} else { 
					x = lastTutorialSection-1;
				}
				tutorialStep = lastTutorialStep;
			}			
			lD.ResetLevelDisplayObjects();
		}
	}

	/// <summary>
	/// Shows at most one one-time alert per call, in priority order: timer, score target, helpers.
	/// Each waits for the alert's response and then saves its flag. On a timed level only the timer
	/// branch is considered.
	/// </summary>
	public IEnumerator RunContextualTutorials () {
		Messenger m = new Messenger();
		if (lM.timer > 0 && !tutorialDone[TimerTut]) {
			sE.DarkenScreen();
			m.Alert ("TIMERS","This is a TIMED level\n\nYou have " + lM.timer.ToString() + " seconds\nbut as many swipes\nas you like\n\nTime starts with your\nfirst swipe", nG.timerIcon);
			while (m.response == 0) {
				yield return null;
			}
			sE.LightenScreen();
			tutorialDone[TimerTut] = true;
			PlayerPrefsX.SetBoolArray ("tutorialDone",tutorialDone);
		} else {
			// Challenge types 4 to 6 have a minimum score. After showing it, yield break leaves
			// the helper introduction for a later call.
			if (lM.challengeType == 4 || lM.challengeType == 5|| lM.challengeType == 6) {
				if (!tutorialDone[ScoreTargetTut]) {
					sE.DarkenScreen();
					m.Alert ("SCORE TARGET","This level has a \nMINIMUM SCORE\n\nScore at least "  + lM.cGradeScore.ToString() + " points\nto win");
					while (m.response == 0) {
						yield return null;
					}
					sE.LightenScreen();
					tutorialDone[ScoreTargetTut] = true;
					PlayerPrefsX.SetBoolArray ("tutorialDone",tutorialDone);
					yield break;
				}
			}
			if (lM.numPowerOps > 0 && !tutorialDone[HelperTut]) {
				// Each power-op display is lifted to just in front of the darkening layer so it
				// stays visible, and its old position is kept for restoring afterwards.
				Vector3[] origPos,newPos;
				origPos = new Vector3[lM.numPowerOps];
				newPos = new Vector3[lM.numPowerOps];
				for (int x=0;x<lM.numPowerOps;x++) {
					origPos[x] = lD.powerOpDisplayObjects[x].transform.position;
					newPos[x] = origPos[x];
					newPos[x].z = sE.GetDarkDepth()-0.1f;
				}
				yield return new WaitForSeconds (1f); //let power op displays pop before enlarging them
				pOM.status = PowerOpManager.On;
				sE.DarkenScreen();
				// A single scale, taken from the first display, is used to grow and then restore
				// every power-op display.
				Vector3 origScale = lD.powerOpDisplayObjects[0].transform.localScale;
				for (int x=0;x<lM.numPowerOps;x++) {
					lD.powerOpDisplayObjects[x].transform.position = newPos[x];
					LeanTween.scale (lD.powerOpDisplayObjects[x],origScale * 1.5f, 0.5f).setRepeat (-1).setLoopPingPong ();
				}
				if (lM.numPowerOps == 1) {
					// With one power op, its name is looked up from the first entry of
					// lM.powerOpInfo.
					m.Alert ("HELPERS","This is your new Helper\n\n'" + pOM.powerOpName[lM.powerOpInfo[0,0]] + "'\n\nUse it anytime\nyou get stuck!");
				} else {
					m.Alert ("HELPERS","Here are your Helpers\n\nUse them if you're\ngetting stuck!");
				}		
				while (m.response == 0) {
					yield return null;
				}
				// Tweens are cancelled before scales are reset, so a looping pulse cannot
				// overwrite the restored scale.
				for (int x=0;x<lM.numPowerOps;x++) {				
					LeanTween.cancel (lD.powerOpDisplayObjects[x]);
					lD.powerOpDisplayObjects[x].transform.localScale = origScale;
				}
				sE.LightenScreen();								
				yield return new WaitForSeconds (0.25f); // Let them grow back before moving			
				for (int x=0;x<lM.numPowerOps;x++) {				
					lD.powerOpDisplayObjects[x].transform.position = origPos[x];
				}					
				tutorialDone[HelperTut] = true;
				PlayerPrefsX.SetBoolArray ("tutorialDone",tutorialDone);
				// pOM.status is On only while the alert is up, and is set Off once the displays
				// are back in place.
				pOM.status = PowerOpManager.Off;
			}
		}
	}

}
