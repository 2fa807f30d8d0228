using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// Drives the play screen. It owns pooled display objects for a 9x9 grid, four operators, three
/// power ops, three goal slots, the swipe or timer readout with its alerts, and the score board.
/// Each level repositions and re-skins these pooled objects rather than creating new ones.
/// </summary>
public class LevelDisplayer : MonoBehaviour {

		LevelManager lM;
		NumbersGameMain nG;
		LevelPlayer lP;
		WorldCoords wC;
		TextManager tM;
		GoalManager gM;
		SoundManager sM;
		PowerOpManager pOM;
		ChallengeManager cM;
		Highlighter hL;


		public GameObject[,] squareDisplayObject;
		public GameObject[,] valueDisplayObject;

		public const float squareDepth=-1f;
		public const float valueDepth=-1.2f;


		public Color defaultcaptureColor;	

		public Texture squareEmpty;				// square image when the object is EMPTY
		public Texture squareToCollect;			// square image when the object has COLLECT in it
		public Texture squareBlocked;			// image to display if it is a BLOCK 
		public Texture squareBlockedCollect;	// needed to display a collect behind a blocked
		public Texture squareBlockedTarget;		// needed to display a target behind a blocked
		public Texture squareAlert;				// needed to display a context sensitive alert behind a uncaptured square
		public Texture squareTarget;			// image to display when square should be captured
		public Texture2D squareHighlight;		// needed to highlight squares especially for collects
		public Texture2D[] capturedSquare;		// captured square images	
		public Texture2D[] capturedXSquare;		// captured square images	
		public Texture2D[] capturedBigSquare;	// captured square images	
		public GameObject prefabSquareEmpty;		// squares
		public GameObject prefabValue;			// value text
		public Texture2D[] multiplier;			// Multiplier values 2-9
		public Color[] squareColour;			// colour of square



		public float squareWidth;
		public float squareHeight;
		public Vector3 gridTopLeft;				// top left of actual grid
		public float gridWidth;
		public float gridHeight;

		public float xMargin;
		public float yMargin;
		
		public Vector3 valueScale;				// used to resize each value to this after the first one
		public float valueHeight;				// height of the value

		public float minSquareWidth;
		public float minSquareHeight;
		public float maxSquareWidth;
		public float maxSquareHeight;

		public float heightAboveGrid;			// what's the gap between the top of the grid and the top of the world



		// Some various Operator stuff
		public GameObject[] operatorDisplayObjects;	// 4 operators
		public Texture2D[]	operatorTextures;
		public Texture2D opOn;
		public Texture2D opOff;
		public float operatorWidth;


		// Power Ops
		public GameObject[] powerOpDisplayObjects;	// 3 power operators		
		public float powerOpWidth;


		// Goals displays
		public GameObject[] challengeNumDisplayObject;
		public GameObject[] challengeCountDisplayObject;
		public GameObject[] challengeFrameDisplayObject;

		float valueY;		
		float countY;	
		public TextMesh[] challengeNumDisplayText;		// text of number displayed
		public TextMesh[] challengeCountDisplayText;	// text of count/capture displayed

		float origChallengeFrameWidth;


		// Moves display variables
		public GameObject moveLabelDisplayObject;	// swipes/SWIPES text
		public GameObject moveCountDisplayObject;	// number of swipes left display

		Vector3 origMoveCountScale;


		// Alerts
		GameObject alertRef;
		GameObject rippleRef;
		GameObject swipeAlert;
		GameObject swipeAlertRipple;	

		GameObject timeAlert;
		GameObject timeAlertRipple;

		Texture2D swipeAlertTexture;
		Texture2D swipeBonusTexture;		

		Texture2D timeAlertTexture;
		Texture2D timeBonusTexture;		



		public TextMesh moveLabelDisplayText;
		public TextMesh moveCountDisplayText;
		
		// Score displays		
		GameObject scoreBoardDisplayObject;				// Score board outer display
		public GameObject scoreDisplayObject;			// score text display
		public TextMesh scoreText;						// text to display
	
		GameObject oneStarDisplayObject;				// badge A
		GameObject twoStarDisplayObject;				// badge B
		GameObject threeStarDisplayObject;				// badge C
		
		GameObject scoreLine; 							// line behind badges to count towards
		GameObject scoreProgress;						// Line to fill
		GameObject scoreProgressEnd;					// Line end so the score line is visible behind it

		GameObject scoreDone;							// Tick for score if the Capture focus is on it

		bool scoreBoardIsDisplayed;						// Score Board or Challenge Summary is displayed



		bool sprungOneStar = false;		// used to decide to punch badges when score line passes over them
		bool sprungTwoStar = false;		// used to decide to punch badges when score line passes over them
		bool sprungThreeStar = false;	// used to decide to punch badges when score line passes over them

		Vector3 scoreScale;				// prefab scale of scoretext display

		public Texture2D aBadge;		// badge A
		public Texture2D bBadge;		// badge B
		public Texture2D cBadge;		// badge C
		public Texture2D unLitABadge;	// unlit badge A
		public Texture2D unLitBBadge;	// unlit badge B
		public Texture2D unLitCBadge;	// unlit badge C		
		public float scorePanelHeight;

		float scoreBackgroundYPos;

		bool isScoring;						// used to update the task bar
		int bScore;							// Grade B score
		int aScore;							// Grade A score

		Texture2D challengeEasy;
		Texture2D challengeMedium;
		Texture2D challengeHard;

		Texture2D scoreBoard;

		GameObject pauseDisplayObject;		// identifies where to display the Pause Button

		public GameObject redoDisplayObject;		// identifies the redo button
		bool redoDisplayed;

		/// <summary>
		/// Set while a square is being used as a rotating highlight. It is cleared whenever the
		/// square goes back to its normal image.
		/// </summary>
		public bool[,] squareMustBeRendered;		// squares that were highlighted have been aminated and dont have to rotate 1 second after the list says their should

		/// <summary>
		/// X of each goal count after layout, saved so a count that was centred for DONE can be put
		/// back when the goal is lost again.
		/// </summary>
		float[] origXPos = new float[3];			// used to put the count back after a DONE display


	// memeber functions

public void InitLevelDisplayer() {

	// Must run before any other method here. Every other method reads these references and the
	// pooled objects created below.
	lM = (LevelManager) FindObjectOfType(typeof (LevelManager));
	nG = (NumbersGameMain) FindObjectOfType(typeof (NumbersGameMain));
	lP = (LevelPlayer) FindObjectOfType(typeof (LevelPlayer));	
	wC = (WorldCoords) FindObjectOfType(typeof (WorldCoords));		
	tM = (TextManager) FindObjectOfType(typeof (TextManager));	
	gM = (GoalManager) FindObjectOfType(typeof (GoalManager));	
	sM = (SoundManager) FindObjectOfType(typeof (SoundManager));	
	pOM = (PowerOpManager) FindObjectOfType(typeof (PowerOpManager));	
	cM = (ChallengeManager) FindObjectOfType(typeof (ChallengeManager));	
	hL = (Highlighter) FindObjectOfType(typeof (Highlighter));	


	prefabSquareEmpty = Resources.Load("SquareEmpty",typeof(GameObject)) as GameObject;
	prefabValue = Resources.Load("ValueTextMesh",typeof(GameObject)) as GameObject;
	

	squareEmpty = Resources.Load<Texture2D>("squareEmpty");
	squareHighlight = Resources.Load<Texture2D>("squareHighlight");
	squareToCollect = Resources.Load<Texture2D>("squareToCapture");
	squareAlert = Resources.Load<Texture2D>("squareAlert");
	squareBlocked = Resources.Load<Texture2D>("squareBlocked");
	squareBlockedCollect = Resources.Load<Texture2D>("squareBlockedCollect");
	squareTarget = Resources.Load<Texture2D>("squareTarget");
	squareBlockedTarget = Resources.Load<Texture2D>("squareblockedtarget");
	
	// Indexed by the unit digit 0 to 9. SetSquare and DisplayValue reduce larger values to their
	// last digit before indexing.
	capturedSquare = new Texture2D[10];			// 0->9
	capturedXSquare = new Texture2D[10];		// 0->9	
	capturedBigSquare = new Texture2D[10];		// captured square	

	// Slot 0 holds the 2x image and slot 7 the 9x image, so a multiplier m is read at m - 2.
	multiplier = new Texture2D[8];				// 2x->9x = 0->7
	
	for (int i=0; i<10; i++) {		

		capturedSquare[i] = Resources.Load<Texture2D>("filled"+i);
		capturedXSquare[i] = Resources.Load<Texture2D>("filled"+i+"X");
		capturedBigSquare[i] = Resources.Load<Texture2D>("capturefilled"+i);
		
		if (i<8) {
		
			multiplier[i] = Resources.Load<Texture2D>("multiplier"+(i+2));
		}
	}

	// load in the square colours
	 squareColour = new Color[10];

     squareColour[0] = new Color(137f/255f, 137f/255f, 137f/255f);      //grey
	 squareColour[1] = new Color(208f/255f, 198f/255f, 46f/255f);       //yellow
	 squareColour[2] = new Color(212f/255f, 63f/255f, 67f/255f);     	//red
	 squareColour[3] = new Color(221f/255f, 158f/255f, 74f/255f);      //orange
	 squareColour[4] = new Color(141f/255f, 193f/255f, 73f/255f);      //green
	 squareColour[5] = new Color(150f/255f, 177f/255f, 233f/255f);    	//blue
	 squareColour[6] = new Color(167f/255f, 121f/255f, 0.65238094f);    	//magenta
	 squareColour[7] = new Color(224f/255f, 136f/255f, 147f/255f);    	//pink
	 squareColour[8] = new Color(166f/255f, 124f/255f, 82f/255f);   	//brown
	 squareColour[9] = new Color(121f/255f, 203f/255f,220f/255f);       //lt blue
	


	// Load in the value & capture font
	GameObject gMedium = Resources.Load("TextGothamRoundMedium",typeof(GameObject)) as GameObject;
	GameObject gBook = Resources.Load("TextGothamRoundBook",typeof(GameObject)) as GameObject;
	GameObject gChallengeNum = Resources.Load("ChallengeNum",typeof(GameObject)) as GameObject;

	
	// first Load the Operators
	operatorDisplayObjects = new GameObject[4];			// Used 4 for String 0->3 join, remove, multiply, divide

	GameObject root = Resources.Load("OPERATORS/Operator",typeof(GameObject)) as GameObject;

	// Four buttons are always pooled. Only the first lM.numOperators are laid out and shown per
	// level.
	for (int i=0; i<4; i++) {

		operatorDisplayObjects[i] = Instantiate(root, wC.hidden, Quaternion.identity) as GameObject;
	}

	operatorTextures = new Texture2D[4];

	operatorTextures[0] = Resources.Load<Texture2D>("OPERATORS/operatoradd");
	operatorTextures[1] = Resources.Load<Texture2D>("OPERATORS/operatorsub");
	operatorTextures[2] = Resources.Load<Texture2D>("OPERATORS/operatormul");
	operatorTextures[3] = Resources.Load<Texture2D>("OPERATORS/operatordiv");

	opOn = Resources.Load<Texture2D>("OPERATORS/operatoron");
	opOff = Resources.Load<Texture2D>("OPERATORS/operatoroff");

	
	// Load in the redo icon
	root = Resources.Load("BUTTONS/Redo",typeof(GameObject)) as GameObject;
	redoDisplayObject = Instantiate(root, wC.hidden, Quaternion.identity) as GameObject;


	// Load in the Goals stuff...
	challengeNumDisplayObject = new GameObject[3];
	challengeCountDisplayObject = new GameObject[3];
	challengeFrameDisplayObject = new GameObject[3];
	challengeNumDisplayText = new TextMesh[3];
	challengeCountDisplayText = new TextMesh[3];

	challengeNumDisplayObject[0] = Instantiate(gChallengeNum, wC.hidden, Quaternion.identity) as GameObject;
	challengeNumDisplayObject[1] = Instantiate(gChallengeNum, wC.hidden, Quaternion.identity) as GameObject;
	challengeNumDisplayObject[2] = Instantiate(gChallengeNum, wC.hidden, Quaternion.identity) as GameObject;

	challengeCountDisplayObject[0] = Instantiate(gBook, wC.hidden, Quaternion.identity) as GameObject;
	challengeCountDisplayObject[1] = Instantiate(gBook, wC.hidden, Quaternion.identity) as GameObject;
	challengeCountDisplayObject[2] = Instantiate(gBook, wC.hidden, Quaternion.identity) as GameObject;
	
	// now set up the target number frame
	root = Resources.Load("SquareDone",typeof(GameObject)) as GameObject;

	// Slot 0 is created at the top edge with z -101; slots 1 and 2 start at wC.hidden. Each level
	// repositions all three.
	challengeFrameDisplayObject[0] = Instantiate(root, new Vector3(0,wC.worldTopRight.y,-101f), Quaternion.identity) as GameObject;
	challengeFrameDisplayObject[0].transform.FindChild("Tick").gameObject.SetActive(false);
	// Adds ChallengeHighlighter so the frame can take its challenge number and on/off state later,
	// as DisplayValue does.
	challengeFrameDisplayObject[0].AddComponent<ChallengeHighlighter>();								// allow the Frame  to call back
	challengeFrameDisplayObject[1] = Instantiate(root, wC.hidden, Quaternion.identity) as GameObject;
	challengeFrameDisplayObject[1].transform.FindChild("Tick").gameObject.SetActive(false);
	challengeFrameDisplayObject[1].AddComponent<ChallengeHighlighter>();								// allow the Frame  to call back
	challengeFrameDisplayObject[2] = Instantiate(root, wC.hidden, Quaternion.identity) as GameObject;		
	challengeFrameDisplayObject[2].transform.FindChild("Tick").gameObject.SetActive(false);
	challengeFrameDisplayObject[2].AddComponent<ChallengeHighlighter>();								// allow the Frame  to call back

	
	// Load in the Moves Display
	moveLabelDisplayObject = Instantiate(gMedium, wC.hidden, Quaternion.identity) as GameObject;
	moveLabelDisplayObject.GetComponent<TextMesh>().fontSize=40;
	moveLabelDisplayObject.GetComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;	// becasue of how we roll the letters to have drop shadow
	moveCountDisplayObject = Instantiate(gBook, wC.hidden, Quaternion.identity) as GameObject;
	moveCountDisplayObject.GetComponent<TextMesh>().fontSize=125;

	// Alert
	swipeAlertRipple = Resources.Load("SwipeAlert",typeof(GameObject)) as GameObject;
	// The same prefab is cloned twice: one copy is the alert and the other is the ripple that
	// scales and fades behind it. After this line, swipeAlertRipple holds the clone, not the
	// prefab.
	swipeAlert = Instantiate(swipeAlertRipple, wC.hidden, Quaternion.identity) as GameObject;
	swipeAlertRipple = Instantiate(swipeAlertRipple, wC.hidden, Quaternion.identity) as GameObject;

	// Alert
	timeAlertRipple = Resources.Load("TimeAlert",typeof(GameObject)) as GameObject;
	// Same pattern for the timer alert: the prefab reference is overwritten with its second clone.
	timeAlert = Instantiate(timeAlertRipple, wC.hidden, Quaternion.identity) as GameObject;
	timeAlertRipple = Instantiate(timeAlertRipple, wC.hidden, Quaternion.identity) as GameObject;


	moveLabelDisplayText = moveLabelDisplayObject.GetComponent<TextMesh>();
	moveCountDisplayText = moveCountDisplayObject.GetComponent<TextMesh>();


	challengeNumDisplayText[0]= challengeNumDisplayObject[0].GetComponent<TextMesh>();
	challengeNumDisplayText[1]= challengeNumDisplayObject[1].GetComponent<TextMesh>();
	challengeNumDisplayText[2]= challengeNumDisplayObject[2].GetComponent<TextMesh>();
	challengeCountDisplayText[0]= challengeCountDisplayObject[0].GetComponent<TextMesh>();	
	challengeCountDisplayText[1]= challengeCountDisplayObject[1].GetComponent<TextMesh>();	
	challengeCountDisplayText[2]= challengeCountDisplayObject[2].GetComponent<TextMesh>();	
	
	swipeAlertTexture = Resources.Load<Texture2D>("SwipeAlert");
	swipeBonusTexture = Resources.Load<Texture2D>("SwipeBonus");
	
	timeAlertTexture = nG.buttonRed;
	timeBonusTexture = Resources.Load<Texture2D>("TimeBonus");



	// Score display

	scorePanelHeight = wC.worldHeight / 10.0f;							// used to shorten the level display and when placing UI at bottom (2.4cm)
	scoreBackgroundYPos = (-wC.worldHeight / 2) + (scorePanelHeight / 2);

	// set up the background display, but offscreen by the height of the panel	
	scoreBoardDisplayObject = Instantiate(Resources.Load("SCORE/ScoreBoard",typeof(GameObject)) as GameObject, new Vector3(0,(scoreBackgroundYPos - wC.worldHeight),-0.5f), Quaternion.identity) as GameObject;
	scoreLine = scoreBoardDisplayObject.transform.FindChild("Window").gameObject;					// line behind the stars
	scoreProgress = scoreBoardDisplayObject.transform.FindChild("Line").gameObject;					// line to fill behind stars	
	scoreProgressEnd = scoreBoardDisplayObject.transform.FindChild("LineEnd").gameObject;			// line to fill behind stars	
	oneStarDisplayObject = scoreBoardDisplayObject.transform.FindChild("PointA").gameObject;			// outer A badge
	twoStarDisplayObject = scoreBoardDisplayObject.transform.FindChild("PointB").gameObject;			// outer B badge
	threeStarDisplayObject = scoreBoardDisplayObject.transform.FindChild("PointC").gameObject;			// outer C badge
	scoreDisplayObject = scoreBoardDisplayObject.transform.FindChild("Score").gameObject;			// score text

	scoreText = scoreDisplayObject.GetComponent<TextMesh>();											// get the text

	// Early badge scale taken from the prefab's line thickness. The board is rescaled later, and
	// the badges are given badgeScale further down.
	oneStarDisplayObject.transform.localScale = new Vector3(scoreProgress.transform.localScale.y*4f, scoreProgress.transform.localScale.y*4f,1);
	twoStarDisplayObject.transform.localScale = new Vector3(scoreProgress.transform.localScale.y*4f, scoreProgress.transform.localScale.y*4f,1);
	threeStarDisplayObject.transform.localScale = new Vector3(scoreProgress.transform.localScale.y*4f, scoreProgress.transform.localScale.y*4f,1);

	// Separate them into own objects..
	scoreLine.transform.parent = null;
	scoreProgress.transform.parent = null;
	scoreProgressEnd.transform.parent = null;
	scoreDisplayObject.transform.parent=null;
	oneStarDisplayObject.transform.parent = null;
	twoStarDisplayObject.transform.parent = null;
	threeStarDisplayObject.transform.parent = null;

	// Slightly wider and taller than the world, so no seam shows at the screen edges.
	scoreBoardDisplayObject.transform.localScale = new Vector3(wC.worldWidth * 1.02f, scorePanelHeight * 1.01f, 1);

	// Score text
	tM.ScaleNumericToHeight(scoreDisplayObject, scorePanelHeight * 0.25f);
	// Kept so score punches scale relative to the resting size and not to a size caught mid-punch.
	scoreScale = scoreDisplayObject.transform.localScale;


	// Score Progress line
	float lineWidth = wC.worldWidth * 1.01f;

	scoreLine.transform.localScale = new Vector3(lineWidth, scorePanelHeight * 0.2f,1);
	// The fill starts almost zero wide. UpdateScoreDisplay grows it in x as the score rises.
	scoreProgress.transform.localScale = new Vector3(0.1f, scorePanelHeight * 0.2f * 0.7f, 1);
	scoreProgressEnd.transform.localScale = new Vector3(scorePanelHeight * 0.2f * 0.7f, scorePanelHeight * 0.2f * 0.7f, 1);

	Vector3 badgeScale = new Vector3(scorePanelHeight * 0.2f * 1.75f, scorePanelHeight * 0.2f * 1.75f, 1);
	oneStarDisplayObject.transform.localScale = badgeScale;
	twoStarDisplayObject.transform.localScale = badgeScale;
	threeStarDisplayObject.transform.localScale = badgeScale;

	// done/tick display
	scoreDone = Instantiate(Resources.Load("Tick",typeof(GameObject)) as GameObject, new Vector3(0,-wC.worldHeight,-2f), Quaternion.identity) as GameObject;
	// The tick is sized from the rendered height of the score text, so it has to be set after
	// ScaleNumericToHeight.
	scoreDone.transform.localScale = new Vector3(scoreDisplayObject.GetComponent<Renderer>().bounds.size.y*2f,scoreDisplayObject.GetComponent<Renderer>().bounds.size.y*2f , scoreDone.transform.localScale.z);



	// reposition score text
	scoreDisplayObject.transform.parent = scoreBoardDisplayObject.transform;
	scoreDisplayObject.transform.localPosition = new Vector3(0, (scorePanelHeight / 2.5f), -0.6f);

	
	// Includes -worldHeight because the board is still parked one world height below its resting
	// place. The parts are placed in world space to match, then parented so they travel up with
	// it.
	float badgeYPos = scoreBackgroundYPos - wC.worldHeight - (scorePanelHeight/5f);

	// line behind the badges and the progress line start, then back under the board
	scoreLine.transform.position = new Vector3(0, badgeYPos, -0.6f);
	scoreLine.transform.parent = scoreBoardDisplayObject.transform;
	// Starts just left of the line's left end so the fill grows rightward from the edge.
	scoreProgress.transform.position = new Vector3((-lineWidth/2f) - 0.01f, badgeYPos, -0.7f);
	scoreProgressEnd.transform.position = new Vector3(-lineWidth/2f, badgeYPos, -0.7f);
	scoreProgress.transform.parent = scoreBoardDisplayObject.transform;
	scoreProgressEnd.transform.parent = scoreBoardDisplayObject.transform;

	// Starting spread at -1/3, 0 and +1/3 of the line. DisplayScore moves the badges to the real
	// grade thresholds.
	oneStarDisplayObject.transform.position = new Vector3(-lineWidth/3f, badgeYPos, -0.65f); // badge A position
	twoStarDisplayObject.transform.position = new Vector3(0,badgeYPos,-0.65f);					// badge B position	
	threeStarDisplayObject.transform.position = new Vector3(lineWidth/3f,badgeYPos,-0.65f);				// badge C position in the world

	oneStarDisplayObject.transform.parent = scoreBoardDisplayObject.transform;
	twoStarDisplayObject.transform.parent = scoreBoardDisplayObject.transform;
	threeStarDisplayObject.transform.parent = scoreBoardDisplayObject.transform;
	scoreDone.transform.parent = scoreBoardDisplayObject.transform;


	// setup power op...positioned and scaled with the UpdateDisplay...
	GameObject root2 = Resources.Load("POWER OPS/PowerOp",typeof(GameObject)) as GameObject;
	// Power-op buttons are sized from the score panel: with a panel of 1.6 they are about 0.91
	// wide.
	powerOpWidth = scorePanelHeight/1.75f;

	powerOpDisplayObjects = new GameObject[3];			// 3 POWER Operators

	for (int i=0; i<3; i++) {

		powerOpDisplayObjects[i] = Instantiate(root2, wC.hidden, Quaternion.identity) as GameObject;
		powerOpDisplayObjects[i].transform.localScale=new Vector3(powerOpWidth,powerOpWidth,1);
	}


	// setup badges for A,B,C scores
	aBadge = Resources.Load<Texture2D>("SCORE/GradeAWon");
	bBadge = Resources.Load<Texture2D>("SCORE/GradeBWon");
	cBadge = Resources.Load<Texture2D>("SCORE/GradeCWon");
	unLitABadge = Resources.Load<Texture2D>("SCORE/GradeA");
	unLitBBadge = Resources.Load<Texture2D>("SCORE/GradeB");
	unLitCBadge = Resources.Load<Texture2D>("SCORE/GradeC");

	challengeEasy = Resources.Load<Texture2D>("SCORE/ChallengeEasyBackground");
	challengeMedium = Resources.Load<Texture2D>("SCORE/ChallengeMediumBackground");
	challengeHard = Resources.Load<Texture2D>("SCORE/ChallengeHardBackground");

	scoreBoard = Resources.Load<Texture2D>("SCORE/ScoreBoardBackground");


	// Load in the PauseButton...
	pauseDisplayObject = Instantiate(Resources.Load("PAUSE/PauseButton",typeof(GameObject)) as GameObject, new Vector3(0,0,-101f), Quaternion.identity) as GameObject;

	// Pooled for the largest grid, 9x9. Levels use only the top-left levelWidth x levelHeight
	// part.
	squareDisplayObject = new GameObject[9,9];
	valueDisplayObject = new GameObject[9,9];


	// make as many prefabs as the grid can need for 
	// any x,y, but we need a double for loop for the squares and values
	for (int y=0; y<9; y++) {
		for (int x=0; x<9; x++) {

			// z -101 keeps the unused squares out of view until InitDisplayObjectsForLevel places
			// them.
			squareDisplayObject[x,y] = Instantiate(prefabSquareEmpty, new Vector3(0,0,-101f), Quaternion.identity) as GameObject;
			NumberController nC = (NumberController) squareDisplayObject[x,y].GetComponent(typeof (NumberController));			
			// Each square's controller learns its grid cell, so it can report which cell was
			// touched.
			nC.thisX = x;	// setup the script so it knows where it is
			nC.thisY = y;	// setup the script so it knows where it is

			valueDisplayObject[x,y] = Instantiate(prefabValue, new Vector3(0,0,-101f), Quaternion.identity) as GameObject;
			
		}
	}

	// extract default capture color from the value prefab
	defaultcaptureColor = valueDisplayObject[0,0].GetComponent<TextMesh>().color;

	
	squareMustBeRendered = new bool[9,9];	// needed for animating the squares


	// Calculate the size of stuff...
	CalculateLevelDimensions();
	// we need the grids correct for Intro/Rendering..etc

	isScoring = false;
}


/// <summary>
/// Lays out only the cells the level uses. Cells marked NONE keep their old position, so
/// ResetLevelDisplayObjects should run first to park them.
/// </summary>
public void InitDisplayObjectsForLevel() {

	int x,y;
	Vector3 pos;		// to get vec3 handy...
	bool isFirstOne = false;

	// work out the aray sizes based on scale and worldsize;
	CalculateLevelDimensions();

	pos = new Vector3();

	for (y=0; y<lM.levelHeight; y++) {
		for (x=0; x<lM.levelWidth; x++) {

			if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {

				squareMustBeRendered[x,y]=false;

				// Centres the square in its cell. For gridTopLeft.x = -4.8, squareWidth 1.6 and x
				// = 2, pos.x is -4.8 + 3.2 + 0.8 = -0.8.
				pos.x = gridTopLeft.x+(x*squareWidth)+(squareWidth /2f);
				pos.y = gridTopLeft.y-(y*squareHeight)-(squareHeight/2f);
				pos.z = -101;

				// first time in, we do all this,
				// after that we just transfer the scale
				if (!isFirstOne) {

					// Now change the text scale for the square - want to use the smallest dimension, (say 4 wide 5 wide) = wide
					if (lM.levelWidth > 7 || lM.levelHeight > 7) {
						valueHeight = squareHeight * 0.5f;	
					} else {			
						valueHeight = squareHeight * 0.4f;	

					}

				// Get the Font resized so it fits happily
				tM.ScaleNumericToHeight(valueDisplayObject[x,y], valueHeight);
				valueScale = valueDisplayObject[x,y].transform.localScale;	// make the rest the same value (if just a straight assign, then it grows for each new value!)

					isFirstOne = true;
				}
				else {
						valueDisplayObject[x,y].transform.localScale = valueScale;
				}
			

				// Move the object according to where the actual grid start and not the world
				squareDisplayObject[x,y].transform.position = pos;
				// The text is moved so its numerals are centred vertically on the square, not on
				// the font baseline.
				pos.y = tM.GetYNumericCenteredOn(valueHeight, pos.y);
				valueDisplayObject[x,y].transform.position = pos;

				// Then adjust the size of the square (not the text) so it fits nicely above the goals (if any)...
				squareDisplayObject[x,y].transform.localScale = new Vector3(squareWidth,squareHeight, squareDisplayObject[x,y].transform.localScale.z);	// don't touch the Z axis
			}
		}	// for x
	}	//for y
}


/// <summary>
/// Works out square size, min and max sizes, and the grid origin from the world size and level
/// size. Squares are always square.
/// </summary>
private void CalculateLevelDimensions() {

	// Getting the dimensions so it will display nicely
	xMargin = wC.worldWidth * 0.01f;			// 2mm at mi scale on 640x480

	float width;
	float height;

	// so it will have room for 6x6 even on an iPAD ratio
	height = wC.worldHeight * 0.6f;
	width = wC.worldWidth - (xMargin * 2);

	if (height < width) {
		width = height;
	}

	// The larger grid side sets square size, floored at 6. This keeps 3x4 and 5x6 grids at the
	// same square size. Example: width 9.6 with a 4x5 grid gives 9.6 / 6 = 1.6 per square. The
	// minimum size is 9.6 / 9 ≈ 1.07 and the maximum is 1.6.
	float size = Mathf.Max(lM.levelWidth,lM.levelHeight);		// biggest dimension - say 4 wide 5 long...GridSize = 5?4?

	// to make sure 4,3 or 5,3 are the same size?
	if (size<6) {
		size = 6;
	}

	squareWidth = squareHeight = width/size;	// equal sizes ok
	minSquareWidth = minSquareHeight = width/9;
	maxSquareWidth = maxSquareHeight = width/6;

	gridWidth = squareWidth * lM.levelWidth;			// so an 3 wide 5 deep grid, will be squares (assuming 30 pixels each)= 90 by 150...perfect for width of iPhone 3=320
	gridHeight = squareHeight * lM.levelHeight;		// so lets work out the gridTopLeft
	

	// Want to center the bottom of the squares (so the value is centered below)	
	height = wC.worldBottomLeft.y + (wC.worldHeight*0.525f);			// generally this sits above the fold and the scoreboard/power op

	gridTopLeft = new Vector3(0-(gridWidth/2f), height + (gridHeight/2f), -1f);			// have to move the grid so it's visible...
	// Free space between the grid top and the world top. The goals and the swipe or timer readout
	// are laid out in this band.
	heightAboveGrid = wC.worldTopRight.y - gridTopLeft.y;

}


/// <summary>
/// Parks all 81 pooled squares and values and clears their state between levels.
/// </summary>
public void ResetLevelDisplayObjects() {

	int x,y;
	
	Vector3 tempV3 = new Vector3(0,0,-101);

	// squares everywhere
	for (y=0; y<9; y++) {
		for (x=0; x<9; x++) {
			// Both tween libraries are stopped first. A running tween would otherwise keep moving
			// or rotating the object after it has been reset.
			LeanTween.cancel(squareDisplayObject[x,y]);
			LeanTween.cancel(valueDisplayObject[x,y]);
			iTween.Stop(squareDisplayObject[x,y]);
			iTween.Stop(valueDisplayObject[x,y]);			
			
			squareDisplayObject[x,y].transform.rotation = Quaternion.identity;
			valueDisplayObject[x,y].transform.rotation = Quaternion.identity;

			squareDisplayObject[x,y].transform.position = tempV3;

			valueDisplayObject[x,y].transform.position = tempV3;

			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareEmpty;

			valueDisplayObject[x,y].GetComponent<TextMesh>().color = defaultcaptureColor;
			// Multiplier badges are turned off so a pooled value does not carry one over from the
			// last level.
			valueDisplayObject[x,y].transform.FindChild("Multiplier").gameObject.SetActive(false);
		}
	}
}


/// <summary>
/// Shifts the level's squares 1.15 world widths to the left, then tweens them back in column by
/// column. Returns the time the caller should wait before the next step.
/// </summary>
public float DisplayLevel(){

	int x,y;
	float delayTime;

	// 1.15 rather than 1.0 so squares wider than the margin start fully off screen.
	float movedOffset = wC.worldWidth * 1.15f;


	// Do these 2 loops SO THAT THE TOP LEFT MOVED IN FIRST...
	// do this move adjustment so it only gets set once
	for (y=0; y<lM.levelHeight; y++) {
		for (x=0; x<lM.levelWidth; x++) {
			if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {

				if (!squareDisplayObject[x,y].GetComponent<Renderer>().enabled) {
Debug.Log("Square "+x+", "+y+" is disabled");
				}
				// Z is forced to the square and value depths here. Parked objects sit at -101.
				squareDisplayObject[x,y].transform.position = new Vector3(squareDisplayObject[x,y].transform.position.x - movedOffset, squareDisplayObject[x,y].transform.position.y, squareDepth);
				valueDisplayObject[x,y].transform.position = new Vector3(valueDisplayObject[x,y].transform.position.x - movedOffset, valueDisplayObject[x,y].transform.position.y, valueDepth);
				SetSquare(x,y);
				SetValue(x,y);
	
					Color tempColor;

				tempColor = squareDisplayObject[x,y].GetComponent<Renderer>().material.color;
							tempColor.a = 1;
						squareDisplayObject[x,y].GetComponent<Renderer>().material.color = tempColor;

						tempColor = valueDisplayObject[x,y].GetComponent<Renderer>().material.color;
							tempColor.a = 1;
						valueDisplayObject[x,y].GetComponent<Renderer>().material.color = tempColor;

				}
			}
		}


	delayTime = 0.6f;		// wait for everything to move away before eeevvvVVerythinnng comes back...

	// just trickle them in by columns from the right
		if (lM.levelWidth >1) {

			for (x=lM.levelWidth-1; x>=0; x--) {
				for (y=0; y<lM.levelHeight; y++) {
					if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {

						// The rightmost column moves after 0.3 s and each column to its left 0.1 s
						// later. For a width of 6, column 0 starts at 0.8 s.
						LeanTween.moveLocalX(squareDisplayObject[x,y],
						 squareDisplayObject[x,y].transform.position.x + movedOffset,
						  0.3f).setEase(LeanTweenType.easeOutQuint).setDelay(((lM.levelWidth-x)*0.1f)+0.2f);						

						LeanTween.moveLocalX(valueDisplayObject[x,y],
						 valueDisplayObject[x,y].transform.position.x + movedOffset,
						  0.3f).setEase(LeanTweenType.easeOutQuint).setDelay(((lM.levelWidth-x)*0.1f)+0.2f);						


					}
				}
				// Gains 0.1 per column: a 6-wide grid returns 0.6 + 0.6 = 1.2.
				delayTime = delayTime+0.1f;
			}
		}
		else {
			for (y=lM.levelHeight-1; y>=0; y--) {
				for (x=0; x<lM.levelWidth; x++) {
					if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {

						LeanTween.moveLocalX(squareDisplayObject[x,y],
						 squareDisplayObject[x,y].transform.position.x + movedOffset,
						  0.3f).setEase(LeanTweenType.easeOutQuint).setDelay(((lM.levelHeight-y)*0.1f)+0.2f);

							LeanTween.moveLocalX(valueDisplayObject[x,y],
						 valueDisplayObject[x,y].transform.position.x + movedOffset,
						  0.3f).setEase(LeanTweenType.easeOutQuint).setDelay(((lM.levelHeight-y)*0.1f)+0.2f);													

					}

				}
				delayTime = delayTime+0.1f;
			}
		}
	
		return(delayTime);		// tells the sequencer when we expect to be finished
	}




/// <summary>
/// Picks the square image from its captured state and map type. Captured squares show their value's
/// last digit, with a crossed variant for TARGET cells.
/// </summary>
public void SetSquare(int x,int y) {	// sets the level squares to the correct images

	// check whether to leave the square showing the daysNumber..it might have been correctly captured
	if (lM.levelDone[x,y] == true) {
		int val = lM.GetValue(x,y);
		// A negative value is logged and shown as an empty square.
		if (val <0) {
			Debug.Log("Set Square error:  X:"+x+" Y:"+y+" has value of:"+val);
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareEmpty;	
			val=0;
		}
		else if (val <= 9) {	// unit values...
			// Filled square means the number has a line through it
			if (lM.levelMap[x,y] == (int) LevelManager.level.TARGET)
			{

				squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = capturedXSquare[val];
			}
			else {
				squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = capturedSquare[val];
			}
		}
		else {
			// Values over 9 use the big image of their last digit: 47 gives 47 - 40 = 7, and 90
			// gives 0.
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = capturedBigSquare[val-(val/10)*10];	// if 90, will then be 0
		}	
		// Runs as a coroutine on the Highlighter, so the unhighlight can finish over later frames.
		StartCoroutine(hL.UnHighlightSquare(x,y));
	}
	else {
		// Besed around the uncaptured square - will also be SQUARETOCOLLECT/SQUAREBLOCKED etc etc
		hL.ReHighlightSquare(x,y);

		if (lM.levelMap[x,y] == (int) LevelManager.level.COLLECT) {
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareToCollect;
		}
		else if (lM.levelMap[x,y] == (int) LevelManager.level.CAPTURE) {
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareEmpty;	// so partially complete squares still shows backdrop below!
		}
		else if (lM.levelMap[x,y] == (int) LevelManager.level.BLOCK) {
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareBlocked;	// so the value is still there to show the block number?
		}
		else if (lM.levelMap[x,y] == (int) LevelManager.level.BLOCKCOLLECT) {
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareBlockedCollect;	// so partially complete squares still shows backdrop below!
		}
		else if (lM.levelMap[x,y] == (int) LevelManager.level.TARGET) {
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareTarget;
		}
		else if (lM.levelMap[x,y] == (int) LevelManager.level.BLOCKTARGET) {
			squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareBlockedTarget;
		}
	}
}



// set the Value back to where it should be (select to select, delete to delete etc).
public void SetValue(int x,int y)
{

	if (lM.levelDone[x,y] == true) {
		valueDisplayObject[x,y].transform.FindChild("Multiplier").gameObject.SetActive(false);	

		// set the selected number to an  absolute white based on background color
		valueDisplayObject[x,y].GetComponent<TextMesh>().color = Color.white;

		// Captured cells always show GetValue in white, even if they carried a multiplier.
		valueDisplayObject[x,y].GetComponent<TextMesh>().text = lM.GetValue(x,y).ToString();	// exclude first number..etc

	} 
	else { 	
		

		if (lM.levelMap[x,y] == (int) LevelManager.level.BLOCK ||
			 lM.levelMap[x,y] == (int) LevelManager.level.BLOCKCOLLECT ||
			  lM.levelMap[x,y] == (int) LevelManager.level.BLOCKTARGET ||
			   lM.levelValue[x,y] == -1) {	// hide the block display text
		
				valueDisplayObject[x,y].transform.FindChild("Multiplier").gameObject.SetActive(false);
				valueDisplayObject[x,y].GetComponent<TextMesh>().text = string.Empty;	
		
			} 
		else {
			// Values of 100 or more hold a multiplier. Below that the raw value is shown directly.
			if (lM.levelValue[x,y] < 100) {
				
				valueDisplayObject[x,y].transform.FindChild("Multiplier").gameObject.SetActive(false);
				valueDisplayObject[x,y].GetComponent<TextMesh>().text = lM.levelValue[x,y].ToString();
				valueDisplayObject[x,y].GetComponent<TextMesh>().color = defaultcaptureColor;
			}
			else {
				// set the multiplier on
				valueDisplayObject[x,y].transform.FindChild("Multiplier").gameObject.SetActive(true);
				// GetMultiplier must be between 2 and 9 here. It is mapped to slot 0 to 7.
				valueDisplayObject[x,y].transform.FindChild("Multiplier").GetComponent<Renderer>().material.mainTexture = multiplier[lM.GetMultiplier(x,y) - 2];		// 2x,3x=0,1

				// and get the true value
				valueDisplayObject[x,y].GetComponent<TextMesh>().text = lM.GetValue(x,y).ToString();

				// change to REGULAR COLOUR...to contrast with the MP colours
				valueDisplayObject[x,y].GetComponent<TextMesh>().color = defaultcaptureColor;
				
			}
		}
	}
}



public void DisplayPauseButton(){

	// display pause button
	float height = wC.worldHeight/20f;
	// Starts at zero scale so the tween grows it in.
	pauseDisplayObject.transform.localScale = new Vector3(0,0,0);
	pauseDisplayObject.transform.position = new Vector3(wC.worldTopRight.x-height*0.75f,wC.worldTopRight.y-height*0.75f,-2);
	iTween.ScaleTo(pauseDisplayObject, iTween.Hash("x",height, "y",height, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
}


/// <summary>
/// Lays out and skins the level's operator buttons. oP keeps a chosen operator selected; -1 asks
/// LevelManager for the default. Returns the selected index.
/// </summary>
public int DisplayOperators(int oP){

	float startX;
	float startY;
	float spacing;		// distance between two operators
	float spread;		// distance from the first to the last operator
	int iDefault = -1;

	int iSelected;

	int i;
	float gap;		// checks the gap between the edge of the grid and the move display: It might resize the operator width

	// work out if an existing operator was selected...and keep selected...otherwise choose next one from current (as in an upgrade)
	// or the default (on init)
	if (oP > -1) {
		iSelected = oP;
	}
	else {
		iSelected = lM.FindDefaultActiveOperator(-1);
	}

	// Vertical space between the grid bottom and the top of the score panel, as a positive number.
	// The operator row is centred in it.
	gap = ((wC.worldBottomLeft.y - (gridTopLeft.y - gridHeight)) * -1) - scorePanelHeight;

	// get the width sorted s they fit nicely underneath the grid (say 4 wide 5 long = 4 boxes wide...)
	if (lM.levelWidth<8) {
		operatorWidth = squareWidth * 0.8f;
	}
	else {
		operatorWidth = squareWidth;
	}

	// if grid is a 3 wide 9 high..the squares decrease with the height to make propotions work
	// which effects the width of the operators...which goes off the edge
	// so if not wide enough (always is), then resize to something like operatorwidth...ya	
	if (operatorWidth < (gap/3f)) {
		operatorWidth = (gap/3f);
		if (operatorWidth > maxSquareWidth) {
			operatorWidth = maxSquareWidth;
		}
	}

	// setup all the data for the portions of the operators

	for (i=0; i<lM.numOperators; i++) {

		// need to get the sub-objects because we just set the texture of whole object yikes
		GameObject symbolObj = operatorDisplayObjects[i].transform.FindChild("OpSymbol").gameObject;
		GameObject backObj = operatorDisplayObjects[i].transform.FindChild("OpButton").gameObject;

		// set the JOIN or REMOVE etc
		symbolObj.GetComponent<Renderer>().material.mainTexture = operatorTextures[lM.operatorInfo[i,0]];

		// HIGHLIGHT the correct one
		if (i == iSelected) {
			backObj.GetComponent<Renderer>().material.mainTexture = opOn;

		}
		else {
			backObj.GetComponent<Renderer>().material.mainTexture = opOff;
		}
		// remember theird defining index...used for killing and updating their counts...
		operatorDisplayObjects[i].GetComponent<OperatorController>().num = i;	
		operatorDisplayObjects[i].GetComponent<OperatorController>().disabled = false;	// stop alert on events

		// keep track of which  the first REGULAR operator is...
		if (iDefault == -1 && lM.operatorInfo[i,0] >= 0) {
			iDefault = i;
		}



		// display the badge unless undefined (-1)
		if (lM.operatorInfo[i,1]==-1) {
			backObj.transform.FindChild("CountBadge").gameObject.SetActive(false);	// hide the badge
		}
		else if (lM.operatorInfo[i,1] == 0) {
			Debug.Log("Operator with 0 count at start of level");
			backObj.transform.FindChild("CountBadge").gameObject.SetActive(false);	// hide the badge
		}
		else {
			backObj.transform.FindChild("CountBadge").gameObject.SetActive(true);
			backObj.transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().text=lM.operatorInfo[i,1].ToString();
			
			if (iDefault == i) {
				backObj.transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().color= Color.black;
			}
			else {
				backObj.transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().color= new Color(153f/255f,134f/255f,117f/255f);
			}
		}
	}			

	// NOW SCALE THEM
	for (i=0; i<lM.numOperators; i++) {
		operatorDisplayObjects[i].transform.localScale=new Vector3(operatorWidth*1.5f,operatorWidth*1.5f,1);
		// The symbol and button start at zero scale. The ScaleTo calls below grow them in, and the
		// selected one ends larger.
		operatorDisplayObjects[i].transform.FindChild("OpSymbol").transform.localScale = new Vector3(0,0,1);
		operatorDisplayObjects[i].transform.FindChild("OpButton").transform.localScale = new Vector3(0,0,1);			// size the background,so you can't see it

	}

		// setup the Operator Size to fit in the grid over 3 boxes..and the gap...is always half of this... (a 50% spacing is fine)
		if (lM.numOperators<4) {
			spacing = 2 * operatorWidth;
		}
		else {
			spacing = 1.5f * operatorWidth;
		}


		spread = (lM.numOperators-1) * spacing;		// gap for numOperators-1

		// If the row would exceed 95% of the world width, spread is clamped and operatorWidth
		// recomputed. spacing keeps its earlier value and is still used below.
		if (spread + (operatorWidth) > (wC.worldWidth * 0.95f)) {
			spread = (wC.worldWidth * 0.95f) - (operatorWidth * 1.5f);
			operatorWidth = spread / ((lM.numOperators-1) * 2f);
		}

		startY = gridTopLeft.y - gridHeight - (gap/2f);

		// Centres the row: three operators 2 apart have a spread of 4 and start at x = -2.
		startX = -spread / 2f;	// so centered

		for (i=0; i<lM.numOperators; i++) {
			operatorDisplayObjects[i].transform.position = new Vector3(startX, startY, -2.1f);
			startX = startX + spacing;		
		}

	// Highlight the first one/last one selected...
	for (i=0; i<lM.numOperators; i++) {
		if (i==iSelected) {
			iTween.ScaleTo(operatorDisplayObjects[i].transform.FindChild("OpButton").gameObject, iTween.Hash("x",1, "y",1, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
			iTween.ScaleTo(operatorDisplayObjects[i].transform.FindChild("OpSymbol").gameObject, iTween.Hash("x",0.65f, "y",0.65f, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		}
		else {
			iTween.ScaleTo(operatorDisplayObjects[i].transform.FindChild("OpButton").gameObject, iTween.Hash("x",0.6f, "y",0.6f, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
			iTween.ScaleTo(operatorDisplayObjects[i].transform.FindChild("OpSymbol").gameObject, iTween.Hash("x",0.25f, "y",0.25f, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		}	
	}
	return(iSelected);		// allows LevelManager to assign the GLOBAL...double up, but keeps things more OOPish
}


/// <summary>
/// Slides the score board up. Challenge modes show a titled panel without the progress bar. Other
/// modes reset the bar and place the badges at the grade scores.
/// </summary>
public void DisplayScore(bool restart) {

	// reset the bools jic
	sprungOneStar = false;
	sprungTwoStar = false;
	sprungThreeStar = false;

scoreDone.SetActive(false);

	if (nG.currentLevel == (int) NumbersGameMain.gameMode.CHALLENGE ||
	 nG.currentLevel == (int) NumbersGameMain.gameMode.CHALLENGE_TEST)  {

		scoreText.color = Color.white;	
		if (nG.currentLevel == (int) NumbersGameMain.gameMode.CHALLENGE) {

			if (cM.currentPrizeChallenge == ChallengeManager.Easy) {
				scoreBoardDisplayObject.GetComponent<Renderer>().material.mainTexture = challengeEasy;
				scoreText.text = "Easy Challenge";
			}

			if (cM.currentPrizeChallenge == ChallengeManager.Medium) {
				scoreBoardDisplayObject.GetComponent<Renderer>().material.mainTexture = challengeMedium;
				scoreText.text = "Medium Challenge";
			}

			if (cM.currentPrizeChallenge == ChallengeManager.Hard) {
				scoreBoardDisplayObject.GetComponent<Renderer>().material.mainTexture = challengeHard;
				scoreText.text = "Hard Challenge";
			}
			scoreText.text=scoreText.text+"\nWin "+cM.reward[cM.currentPrizeChallenge]+" coins";
		}
		else {
			Training training = (Training) FindObjectOfType(typeof (Training));

			// otherwise we have all the goodness from the Goals
			if (training.trainingDifficulty == 0) {
				scoreBoardDisplayObject.GetComponent<Renderer>().material.mainTexture = challengeMedium;
				// sessionJustTrained + 2 is the number shown as the session.
				scoreText.text = string.Format("<size=30>\n</size><size=50>Training session "+(training.sessionJustTrained+2)+" - Standard difficulty</size>");
			}
			else if (training.trainingDifficulty > 0) {
				scoreBoardDisplayObject.GetComponent<Renderer>().material.mainTexture = challengeHard;
				// The {0:#.#} pattern prints the difficulty to one decimal. The easy branch
				// negates it so a positive number is shown.
				scoreText.text = string.Format("<size=30>\n</size><size=50>Training session"+(training.sessionJustTrained+2)+" - Hard rating: {0:#.#}</size>",training.trainingDifficulty);
			}
			else {
				scoreBoardDisplayObject.GetComponent<Renderer>().material.mainTexture = challengeEasy;
				scoreText.text = string.Format("<size=30>\n</size><size=50>Training session "+(training.sessionJustTrained+2)+"- Easy rating: {0:#.#}</size>",-training.trainingDifficulty);
				}
		}
		
		// other stuff hide
		scoreBoardDisplayObject.transform.FindChild("Window").gameObject.SetActive(false);
		scoreBoardDisplayObject.transform.FindChild("PointC").gameObject.SetActive(false);
		scoreBoardDisplayObject.transform.FindChild("PointB").gameObject.SetActive(false);
		scoreBoardDisplayObject.transform.FindChild("PointA").gameObject.SetActive(false);
		scoreBoardDisplayObject.transform.FindChild("LineEnd").gameObject.SetActive(false);
		scoreBoardDisplayObject.transform.FindChild("Line").gameObject.SetActive(false);

		LeanTween.moveLocalY(scoreBoardDisplayObject, scoreBackgroundYPos ,0.5f).setEase(LeanTweenType.linear);
	}
	else {

	// background - reverse the display settings
	scoreBoardDisplayObject.GetComponent<Renderer>().material.mainTexture = scoreBoard;
	scoreBoardDisplayObject.transform.FindChild("Window").gameObject.SetActive(true);
	scoreBoardDisplayObject.transform.FindChild("PointC").gameObject.SetActive(true);
	scoreBoardDisplayObject.transform.FindChild("PointB").gameObject.SetActive(true);
	scoreBoardDisplayObject.transform.FindChild("PointA").gameObject.SetActive(true);
	scoreBoardDisplayObject.transform.FindChild("LineEnd").gameObject.SetActive(true);
	scoreBoardDisplayObject.transform.FindChild("Line").gameObject.SetActive(true);

	scoreText.color = new Color(82f/255f, 87f/255f, 95f/255f);

	if (lM.challengeType==(int) LevelManager.challenge.V_CHALLENGE || 
		 lM.challengeType==(int) LevelManager.challenge.V_CAPTURE ||
		  lM.challengeType==(int) LevelManager.challenge.V_COLLECT) {

		// Score-target goal types show progress against the C grade score. For example, 350 and
		// 1000 become "350 / 1,000".
		scoreText.text = string.Format("{0:#,##0}<color=#d0343a> / {1:#,###}</color>",lP.currentScore, lM.cGradeScore);	// show P per Q

	}
	else {
		scoreText.text = string.Format("{0:#,##0}",0);	// show P per Q
	}

	// Click start
	oneStarDisplayObject.GetComponent<Renderer>().material.mainTexture = unLitCBadge;
	twoStarDisplayObject.GetComponent<Renderer>().material.mainTexture = unLitBBadge;
	threeStarDisplayObject.GetComponent<Renderer>().material.mainTexture = unLitABadge;
	
	scoreProgress.transform.localScale = new Vector3(0.01f, scoreProgress.transform.localScale.y, scoreProgress.transform.localScale.z);
	scoreProgressEnd.transform.position=new Vector3((-wC.worldWidth/2) - scoreProgressEnd.transform.localScale.y,scoreProgressEnd.transform.position.y,scoreProgressEnd.transform.position.z);

bScore = gM.GetScoreFromRating("B",lM.cGradeScore,lM.aPlusGradeScore);
aScore = gM.GetScoreFromRating("A",lM.cGradeScore,lM.aPlusGradeScore);

	// The bar maps aScore to 75% of the world width, so wC.worldWidth / (aScore / 0.75) is world
	// units per point. aScore must be positive. Example: width 10, C at 400, B at 700, A at 1000
	// gives 0.0075 per point. The badges sit at -5 + 3 = -2, -5 + 5.25 = 0.25 and -5 + 7.5 = 2.5.
	oneStarDisplayObject.transform.position = new Vector3(-(wC.worldWidth/2) + ((lM.cGradeScore)* (wC.worldWidth/(aScore/0.75f))), oneStarDisplayObject.transform.position.y,scoreBoardDisplayObject.transform.position.z-0.65f); // badge C position
	twoStarDisplayObject.transform.position = new Vector3(-(wC.worldWidth/2) + ((bScore) *(wC.worldWidth/(aScore/0.75f))),twoStarDisplayObject.transform.position.y,scoreBoardDisplayObject.transform.position.z-0.65f);					// badge B position	
	threeStarDisplayObject.transform.position = new Vector3(-(wC.worldWidth/2) + ((aScore) * (wC.worldWidth/(aScore/0.75f))),threeStarDisplayObject.transform.position.y,scoreBoardDisplayObject.transform.position.z-0.65f);				// badge A position in the world

		// restart is passed as a string inside an object array, because that is how ScoreDisplayed
		// reads it back.
		LeanTween.moveLocalY(scoreBoardDisplayObject, scoreBackgroundYPos,0.5f).setEase(LeanTweenType.linear).
			setOnComplete(ScoreDisplayed).setOnCompleteParam(new object[]{"" + restart});		// Hiding up

	}
}
 
/// <summary>
/// Completion callback for the board's slide-in. args[0] must be "True" or "False".
/// </summary>
public void ScoreDisplayed(object val) {

	object[] args = (object[]) val;
	bool doReset = Boolean.Parse((string) args[0]);

	//adjust the score line down...
	scoreProgress.transform.parent = null;
	scoreProgressEnd.transform.parent = null;
	scoreDisplayObject.transform.parent=null;

	// UpdateScoreDisplay does nothing until this is set.
	scoreBoardIsDisplayed = true;			// so scores can be updated

	//now fake the setting up of the score bar display
	if (doReset) {

		// send -1 to setup the bar graph but alsow draw			
		UpdateScoreDisplay( false, -1);
	}
}



/// <summary>
/// Displays the moves - called on init and on a restart
/// </summary>
/// <param name="restart">Restart means show remaining spaces, not the maximum available.</param>
public void DisplayMoves(bool restart){

	// Pending move, scale and alert tweens are cleared first, so a restart mid-animation does not
	// leave half-finished tweens acting on the new layout.
	LeanTween.cancel(moveCountDisplayObject);
	LeanTween.cancel(moveLabelDisplayObject);
	LeanTween.cancel(swipeAlert);
	LeanTween.cancel(swipeAlertRipple);
	iTween.Stop(moveCountDisplayObject);

	// Singular only when the level allows exactly one swipe.
	if (lM.maxMoves == 1) {

		moveLabelDisplayText.text = "SWIPE";

	} else {
		moveLabelDisplayText.text = "SWIPES";

	}

	if (restart) {
		// On restart the count shows swipes remaining, not the level's maximum.
		moveCountDisplayText.text = (lM.maxMoves - lP.numMoves).ToString();
	}
	else {
		moveCountDisplayText.text = lM.maxMoves.ToString();
	}



	// Have to keep the heading and the number down a little so it fits above the grid
	float moveNumber = heightAboveGrid * 0.18f;		
	if (moveNumber < minSquareHeight * 0.5f) {
		moveNumber = minSquareHeight * 0.5f;
	}
	else {
		if (moveNumber > maxSquareHeight * 0.6f) {
			moveNumber = maxSquareHeight * 0.6f;
		}
	}

	// make out count the same size...
	tM.ScaleNumericToHeight(moveCountDisplayObject, moveNumber);
	tM.ScaleTextToHeight(moveLabelDisplayObject, moveNumber*0.35f);
	// Saved so UpdateMovesDisplay can restore the resting scale before each punch.
	origMoveCountScale = moveCountDisplayObject.transform.localScale;

	float topPadding, alertStart, centralPad, beneathPad, alertWidth;
	// move them up a little higher for the added alert crap
	// number, then the padding, the alert then the label
	float newHeight = gridTopLeft.y + heightAboveGrid * 0.75f;
	topPadding = moveNumber;
	centralPad = moveNumber *0.4f;

	beneathPad = (topPadding + centralPad) *0.01f;
	alertStart = (topPadding + centralPad + beneathPad);
	alertWidth = alertStart * 1.65f;
	float gridCenter = gridTopLeft.y + ((newHeight - gridTopLeft.y) *0.5f);
	float numberCenter = tM.GetYNumericCenteredOn(topPadding,gridCenter);

	// choose  Alert depending on whether Timer or Swipe
	alertRef = swipeAlert;
	rippleRef = swipeAlertRipple;

	alertRef.transform.localScale = new Vector3(alertWidth, alertWidth, 1);
	rippleRef.transform.localScale = alertRef.transform.localScale;


	// hide the number so I can move it on screen
	moveCountDisplayObject.transform.position = new Vector3(-wC.worldWidth, numberCenter, -2);
 	moveLabelDisplayObject.transform.position = new Vector3(-wC.worldWidth, numberCenter - (topPadding /2f) - (centralPad / 1.5f) - beneathPad, -2);
	alertRef.transform.position = new Vector3(-wC.worldWidth, (gridCenter + (topPadding /2f) - (alertStart / 2f) - beneathPad), -1.75f);
	rippleRef.transform.position = new Vector3(-wC.worldWidth, (gridCenter + (topPadding /2f) - (alertStart / 2f) - beneathPad), -1.5f);

	// The alert stays off until DisplayAlert enables it.
	alertRef.SetActive(false);
	rippleRef.SetActive(false);

	moveCountDisplayText.color = new Color(82f/255f,87f/255f,95f/255f);
	moveLabelDisplayText.color = new Color(82f/255f,87f/255f,95f/255f);

	LeanTween.moveLocalX(moveCountDisplayObject, 0, 0.75f).setEase(LeanTweenType.easeOutBack);
	LeanTween.moveLocalX(moveLabelDisplayObject, 0, 0.75f).setEase(LeanTweenType.easeOutBack);
	LeanTween.moveLocalX(alertRef, 0, 0.75f).setEase(LeanTweenType.easeOutBack);
	LeanTween.moveLocalX(rippleRef, 0, 0.75f).setEase(LeanTweenType.easeOutBack);

	iTween.PunchScale(moveCountDisplayObject, iTween.Hash("x", origMoveCountScale.x * 1.25f, "y", origMoveCountScale.y*1.5f, "Time", 1f, "delay", 0.75f));
	iTween.PunchPosition(moveCountDisplayObject, iTween.Hash("y", origMoveCountScale.y*1.5f,"Time",1f,"delay",0.75f));
}

/// <summary>
/// Turns on the low-swipes or low-time alert. alertRef and rippleRef must already be set by
/// DisplayMoves or DisplayTimer.
/// </summary>
public void DisplayAlert() {

	sM.PlayEffect(SoundManager.LowSwipes, 2, 1.2f);	//display the sound alert


	// AlertSetup
	alertRef.SetActive(true);
	rippleRef.SetActive(true);

	Vector3 origScale = alertRef.transform.localScale;

	rippleRef.transform.localScale = alertRef.transform.localScale = Vector3.zero;


	// lM.timer of 0 means a swipe-limited level; any other value means a timed level.
	if (lM.timer == 0) {
		alertRef.GetComponent<Renderer>().material.mainTexture = swipeAlertTexture;
		rippleRef.GetComponent<Renderer>().material.mainTexture = swipeAlertTexture;
	} else {
		alertRef.GetComponent<Renderer>().material.mainTexture = timeAlertTexture;
		rippleRef.GetComponent<Renderer>().material.mainTexture = timeAlertTexture;

	}
	rippleRef.transform.localScale = alertRef.transform.localScale = origScale;	// bakc to original


	// The ripple grows to 1.5x while fading to 0 over one second, looping until StopAlert cancels
	// it.
	LeanTween.scale(rippleRef, new Vector3(origScale.x*1.5f, origScale.y*1.5f, 1), 1f).setEase(LeanTweenType.linear).setLoopClamp();
	LeanTween.alpha(rippleRef, 0, 1f).setEase(LeanTweenType.linear).setLoopClamp();

	// also show as white writing
	moveCountDisplayText.color = Color.white;		
	moveLabelDisplayText.color = Color.white;
}

/// <summary>
/// Turns the alert off and restores the ripple's scale and alpha so the next DisplayAlert starts
/// clean.
/// </summary>
public void StopAlert() {

	// At the end of the level, due to redo stuff, the timer can be stopped and Hidden BEFORE this check runs
	// so we should always Check before we move anything
	if (moveCountDisplayObject.transform.position.z == wC.hidden.z) {		// means number in hidden..so don't move/scale
		return;
	}


	LeanTween.cancel(rippleRef);
	rippleRef.transform.localScale = alertRef.transform.localScale;


	Color tempColor;
	tempColor = rippleRef.GetComponent<Renderer>().material.color;
	tempColor.a = 1;
	rippleRef.GetComponent<Renderer>().material.color = tempColor;
	alertRef.SetActive(false);
	rippleRef.SetActive(false);
	tempColor = new Color(82f/255f,87f/255f,95f/255f);
	moveCountDisplayText.color = tempColor;
	moveLabelDisplayText.color = tempColor;
}


/// <summary>
/// Shows the bonus image on the alert. If an alert was already running its tweens are cancelled
/// first, so the bonus replaces it.
/// </summary>
public void DisplayBonus() {

	Vector3 origScale = alertRef.transform.localScale;
	origScale *= 1.2f;	// just make it bigger (only bc it looks better!

	// already showing...reset it
	if (alertRef.activeSelf) {
		LeanTween.cancel(alertRef);
		LeanTween.cancel(rippleRef);
		moveCountDisplayText.color = new Color(82f/255f, 87f/255f, 95f/255f);
		moveLabelDisplayText.color = new Color(82f/255f,87f/255f,95f/255f);
	}
	else {
		alertRef.SetActive(true);
		rippleRef.SetActive(true);
	}

	if (lM.timer == 0) {
		alertRef.GetComponent<Renderer>().material.mainTexture = swipeBonusTexture;
		rippleRef.GetComponent<Renderer>().material.mainTexture = swipeBonusTexture;
	} else {
		alertRef.GetComponent<Renderer>().material.mainTexture = timeBonusTexture;
		rippleRef.GetComponent<Renderer>().material.mainTexture = timeBonusTexture;

	}
	rippleRef.transform.localScale = alertRef.transform.localScale = origScale;	// back to the restarting scale

	// The ripple waits one second before it starts looping, so the bonus image shows still first.
	LeanTween.scale(rippleRef, new Vector3(origScale.x*1.5f, origScale.y*1.5f, 1), 0.5f).setEase(LeanTweenType.linear).setLoopClamp().setDelay(1);
	LeanTween.alpha(rippleRef, 0, 0.25f).setEase(LeanTweenType.linear).setLoopClamp().setDelay(1);

}

/// <summary>
/// Lays out the timer readout in place of the swipe count and makes the timer alert current.
/// </summary>
public void DisplayTimer() {

	int iMins = lM.timer / 60;
	// Seconds as mm:ss: a timer of 125 gives 02:05.
	moveCountDisplayText.text = String.Format("{0:00}:{1:00}",iMins,lM.timer - (iMins * 60));
	moveCountDisplayText.color = new Color(82f/255f,87f/255f,95f/255f);

	float numberHeight = heightAboveGrid * 0.2f;		// no large than scorepanel
	if (numberHeight < minSquareHeight * 0.5f) {
		numberHeight = minSquareHeight * 0.5f;
	}
	else {
		if (numberHeight > maxSquareHeight * 0.6f) {
			numberHeight = maxSquareHeight * 0.6f;
		}
	}	
	tM.ScaleNumericToHeight(moveCountDisplayObject, numberHeight);

	// Have to keep the heading and the number down a little so it fits above the grid
	float gC, nC, tHeight, tWidth;
	float newHeight = gridTopLeft.y + heightAboveGrid * 0.75f;
	gC = gridTopLeft.y + ((newHeight - gridTopLeft.y) *0.5f);
	nC = tM.GetYNumericCenteredOn(numberHeight,gC);

	LeanTween.cancel(moveCountDisplayObject);
	LeanTween.cancel(swipeAlert);
	LeanTween.cancel(swipeAlertRipple);

	alertRef = timeAlert;
	rippleRef = timeAlertRipple;
	tHeight = numberHeight * 1.5f;
	// The alert is sized from the rendered time text, so it has to come after the text and scale
	// are set.
	tWidth = moveCountDisplayObject.GetComponent<Renderer>().bounds.size.x*1.3f;	// minutes and seconds that include 2 x "0" width

	alertRef.transform.localScale = new Vector3(tWidth, tHeight, 1);
	rippleRef.transform.localScale = alertRef.transform.localScale;

	moveCountDisplayObject.transform.localPosition = new Vector3(-wC.worldWidth, nC, -2);
	alertRef.transform.position = new Vector3(-wC.worldWidth, gC, -1.75f);
	rippleRef.transform.position = new Vector3(-wC.worldWidth, gC, -1.5f);


	alertRef.SetActive(false);
	rippleRef.SetActive(false);

	moveCountDisplayText.color = new Color(82f/255f,87f/255f,95f/255f);
	moveLabelDisplayText.color = new Color(82f/255f,87f/255f,95f/255f);

	LeanTween.moveLocalX(moveCountDisplayObject, 0, 0.75f).setEase(LeanTweenType.easeOutBack);
	LeanTween.moveLocalX(alertRef, 0, 0.75f).setEase(LeanTweenType.easeOutBack);
	LeanTween.moveLocalX(rippleRef, 0, 0.75f).setEase(LeanTweenType.easeOutBack);

	iTween.PunchScale(moveCountDisplayObject, iTween.Hash("x", moveCountDisplayObject.transform.localScale.x * 1.25f, "y", moveCountDisplayObject.transform.localScale.y*1.5f, "Time", 1f, "delay", 0.75f));
	iTween.PunchPosition(moveCountDisplayObject, iTween.Hash("y", moveCountDisplayObject.transform.localScale.y*1.5f,"Time",1f,"delay",0.75f));

}


/// <summary>
/// Places one to three power-op buttons at the bottom left, above the score panel. Unused slots go
/// to wC.hidden.
/// </summary>
public void DisplayPowerOps(){

	if (lM.numPowerOps == 0)
	 return;

	Vector3 tempV3;
	int tempI;


	for (tempI=0; tempI <lM.numPowerOps; tempI++) {
		// Scale starts at zero. UpdatePowerOps tweens each button to its size for its state.
		powerOpDisplayObjects[tempI].transform.localScale = Vector3.zero;

		// set each index num...so we can then reach in on tap to get the right powerop to enact
		powerOpDisplayObjects[tempI].GetComponent<PowerOpController>().num = tempI;	
	}

	float xMargin = powerOpWidth / 4f;		// small margin between them

	// We have to squeeze them under the operators (assuming the operators need to be showing and filling work space...)					

	// if more than 2 operators are showing, the Power Ops sit a little lower
	if (lM.numOperators > 2) {
		tempV3 = new Vector3(wC.worldBottomLeft.x + powerOpWidth + xMargin, wC.worldBottomLeft.y + scorePanelHeight - (powerOpWidth /3f), -2.1f);
	}
	else {
		tempV3 = new Vector3(wC.worldBottomLeft.x + powerOpWidth + xMargin, wC.worldBottomLeft.y + scorePanelHeight, -2.1f);
	}

	if (lM.numPowerOps ==1) {
		powerOpDisplayObjects[0].transform.position = tempV3;
		powerOpDisplayObjects[1].transform.position = wC.hidden;
		powerOpDisplayObjects[2].transform.position = wC.hidden;
	}

	if (lM.numPowerOps==2) {
		tempV3.x = wC.worldBottomLeft.x + powerOpWidth * 0.5f + xMargin;	// to shift a little left...
		powerOpDisplayObjects[0].transform.position = tempV3;
		tempV3.x+=powerOpWidth+xMargin;
		powerOpDisplayObjects[1].transform.position = tempV3;
		powerOpDisplayObjects[2].transform.position = wC.hidden;
	}

	if (lM.numPowerOps==3) {
		tempV3.x = wC.worldBottomLeft.x + powerOpWidth * 0.5f + xMargin;	// to shift a little left...

		powerOpDisplayObjects[0].transform.position = tempV3;
		tempV3.x+=powerOpWidth+xMargin;
		powerOpDisplayObjects[1].transform.position = tempV3;
		tempV3.x+=powerOpWidth+xMargin;
		powerOpDisplayObjects[2].transform.position = tempV3;	
	}

	UpdatePowerOps();	// sets up count and misc
}



/// <summary>
/// Refreshes each power op's badge, icon and size from its count and the current selection.
/// </summary>
public void UpdatePowerOps() {

	int i;
	Vector3 tempV3;
	GameObject tempRef;
	bool tuteRunning = false;
	Tutorial tute = (Tutorial) FindObjectOfType(typeof (Tutorial));
	if (tute.tutorialIsRunning) {
		tuteRunning = true;
	}


	for (i=0; i<lM.numPowerOps; i++) {


		tempRef = powerOpDisplayObjects[i].transform.FindChild("CountBadge").gameObject;

		// none left and can't be bought here, so hide it
		if (lM.powerOpInfo[i,1]==0 && (tuteRunning || 
			nG.currentLevel == (int) NumbersGameMain.gameMode.CHALLENGE_TEST ||
			 nG.currentLevel == (int) NumbersGameMain.gameMode.CHALLENGE)) {

			tempV3 = Vector3.zero;
		
		}
		else {

			if (lM.powerOpInfo[i,1]==0) {
			
				tempRef.transform.FindChild("Count").GetComponent<TextMesh>().text = string.Empty;
				tempRef.GetComponent<Renderer>().material.mainTexture = pOM.powerOpBadgeBuy;	
			}
			else {		
			
				powerOpDisplayObjects[i].transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().text= lM.powerOpInfo[i,1].ToString();
				tempRef.GetComponent<Renderer>().material.mainTexture = pOM.powerOpBadge;					
			}

			// and the selected one gets
			if (lP.currentPowerOp == i) {
				if (lM.powerOpInfo[i,1] > 0) {
					powerOpDisplayObjects[i].transform.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[lM.powerOpInfo[i,0],0];
				}
				else {
					powerOpDisplayObjects[i].transform.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[lM.powerOpInfo[i,0],1];
				}
			powerOpDisplayObjects[i].transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().color= Color.black;
				tempV3 = new Vector3(powerOpWidth * 1.5f, powerOpWidth * 1.5f, 1);
			}
			else if (lP.currentOperator == 4) {		// ALREADY SELECTED SOMETHING BUT NOT P, SO THIS ONE STAYS SMALL

				powerOpDisplayObjects[i].transform.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[lM.powerOpInfo[i,0],1];
				powerOpDisplayObjects[i].transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().color= new Color(153f/255f,134f/255f,117f/255f);
				tempV3 = new Vector3(powerOpWidth * 0.75f, powerOpWidth *0.75f, 1);
			}
			else {
				if (lM.powerOpInfo[i,1] > 0) {
					powerOpDisplayObjects[i].transform.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[lM.powerOpInfo[i,0],0];
				}
				else {
					powerOpDisplayObjects[i].transform.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[lM.powerOpInfo[i,0],1];
				}
				powerOpDisplayObjects[i].transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().color= Color.black;

				// highlight it
				tempV3 = new Vector3(powerOpWidth, powerOpWidth, 1);
			}
		}

		// now do the magiC!
		LeanTween.scale(powerOpDisplayObjects[i], tempV3, 0.25f).setEase(LeanTweenType.easeOutBack);

	}
}


// Redo is there if P and there is only one active regular operator
public void DisplayRedo() {

	// The redo button is placed only when OnlyOneActiveRegularOperator returns -1.
	if (lM.OnlyOneActiveRegularOperator() != -1)
	 return;

	// Starts at zero scale. UpdateRedo grows it when the last move is valid.
	redoDisplayObject.transform.localScale = Vector3.zero;

	// place in the bottom right under operators...
	Vector3 tempV3 = new Vector3(wC.worldTopRight.x - operatorWidth, wC.worldBottomLeft.y + scorePanelHeight, -2.1f);

	redoDisplayObject.transform.position = tempV3;

	redoDisplayed = false;
}

public void UpdateRedo() {

	// either  highlight or not if not valid last move...
	if (lP.lastMoveValid && !redoDisplayed) {

		LeanTween.scale(redoDisplayObject, new Vector3(powerOpWidth,powerOpWidth,1), 0.5f);
		redoDisplayed = true;
	}
	else {

		if (!lP.lastMoveValid && redoDisplayed) {

			LeanTween.scale(redoDisplayObject, Vector3.zero, 0.25f);
			redoDisplayed = false;
		}
	}
}



public void BringBackMoves() {

	LeanTween.cancel(moveCountDisplayObject);
	LeanTween.cancel(moveLabelDisplayObject);

	LeanTween.move(moveCountDisplayObject, new Vector3(0,moveCountDisplayObject.transform.position.y,-2), 0.75f).setEase(LeanTweenType.easeOutBack);
	LeanTween.move(moveLabelDisplayObject, new Vector3(0,moveLabelDisplayObject.transform.position.y,-2), 0.75f).setEase(LeanTweenType.easeOutBack);
}


/// <summary>
/// Sends the goal layout to the method for the level's challenge type, then records each count's
/// laid-out x.
/// </summary>
public void DisplayGoal(bool restart) {

	// setup the goal's challenge starting text etc..
	if (lM.challengeType == (int) LevelManager.challenge.C_CAPTURE || lM.challengeType == (int) LevelManager.challenge.V_CAPTURE) {
		DisplayCapture(restart);
	}	
	if (lM.challengeType == (int) LevelManager.challenge.C_COLLECT	|| lM.challengeType == (int) LevelManager.challenge.V_COLLECT) {
		DisplayCollect(restart);
	}
	if (lM.challengeType == (int) LevelManager.challenge.C_CHALLENGE	|| lM.challengeType == (int) LevelManager.challenge.V_CHALLENGE) {
		DisplayValue(restart);
	}
	if (lM.challengeType == (int) LevelManager.challenge.C_CAPTUREXY) {
		DisplayCaptureX(restart);
	}

	for (int i=0;i<lM.numNums;i++) {
		// Read right after layout, so these are the x positions the counts start from before any
		// DONE recentring.
		origXPos[i] = challengeCountDisplayObject[i].transform.position.x;
	}
}




/// <summary>
/// Lays out the collect goal in slot 0: the count text with a ribbon frame to its right, dropped in
/// from above the screen.
/// </summary>
private void DisplayCollect(bool restart) {
	float valueWidth;
	float valueHeight;

	// have to make it a square so we can get the haighlight to sit correctly bc we don't have FINDCHILDREN for the blood display object
	float margin = minSquareWidth * 0.9f;

	valueHeight = minSquareHeight * 0.4f;

	// height to center of grid
	float valueY = gridTopLeft.y + (heightAboveGrid * 0.75f);

	// since we can't scale just the letters, but we can center letters...letters are forced at scaled value
	// just want the collect 1x displayed
	float countY = tM.GetYCenteredOn(valueHeight, valueY);

	// forget about the values..
	challengeNumDisplayText[0].text = string.Empty;

	if (restart) {
		challengeCountDisplayText[0].text = "Collect "+(lM.numCaptures-lP.doneNum[0])+" x";	// start from 9
	}
	else {
		challengeCountDisplayText[0].text = "Collect "+lM.numCaptures+" x";	// start from 9
	}

	tM.ScaleNumericToHeight(challengeCountDisplayObject[0], valueHeight);

	// Total width of text plus frame. The pair is centred on x = 0 with the text on the left and
	// the frame on the right.
	valueWidth = challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x + margin;

	// set the frame...
	challengeFrameDisplayObject[0].GetComponent<Renderer>().material.mainTexture = gM.ribbonTexture;

	// set the size
	challengeFrameDisplayObject[0].transform.localScale = new Vector3(margin * 0.8f, margin * 0.8f, 1);
	// turn off the tick right away - show again with indicator
	challengeFrameDisplayObject[0].transform.FindChild("Tick").gameObject.SetActive(false);

	// now position the numbers/count - so they straddle the centers between the sides and the central goal number
	challengeCountDisplayObject[0].transform.localPosition = new Vector3(-(valueWidth/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2),
															wC.worldTopRight.y + margin,
															-1f);

	challengeNumDisplayObject[0].transform.localPosition = new Vector3((valueWidth/2) - (margin /2.0f),
															wC.worldTopRight.y + margin,
															-2f);
	challengeFrameDisplayObject[0].transform.localPosition = new Vector3((valueWidth/2) - (margin /2.0f),
															wC.worldTopRight.y + margin,
															-1.5f);

	// now move the target up the top so it doesn't get in the way (I hope!)
	// iTween the lot in together	
	iTween.MoveTo(challengeCountDisplayObject[0], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
	iTween.MoveTo(challengeNumDisplayObject[0], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
	iTween.MoveTo(challengeFrameDisplayObject[0], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));

	// Punch them out...
	iTween.PunchScale(challengeNumDisplayObject[0], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
	iTween.PunchScale(challengeFrameDisplayObject[0], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));


}

/// <summary>
/// Same layout as DisplayCollect, with the target-square image as the frame and "Cover" text.
/// </summary>
private void DisplayCaptureX(bool restart) {
	float valueWidth;
	float valueHeight;
	
	// have to make it a square so we can get the haighlight to sit correctly bc we don't have FINDCHILDREN for the blood display object
	float margin = minSquareWidth * 0.9f;

	valueHeight = minSquareHeight * 0.4f;

	// height to center of grid
	float valueY = gridTopLeft.y + (heightAboveGrid * 0.75f);

	// since we can't scale just the letters, but we can center letters...letters are forced at scaled value
	// just want the collect 1x displayed
	float countY = tM.GetYCenteredOn(valueHeight, valueY);

	// forget about the values..
	challengeNumDisplayText[0].text = string.Empty;

	if (restart) {
		challengeCountDisplayText[0].text = "Cover "+(lM.numCaptures-lP.doneNum[0])+" ";	// start from 9
	}
	else {
		challengeCountDisplayText[0].text = "Cover "+lM.numCaptures+" ";	// start from 9
	}

	tM.ScaleNumericToHeight(challengeCountDisplayObject[0], valueHeight);

	valueWidth = challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x + margin;

	// set the frame...
	challengeFrameDisplayObject[0].GetComponent<Renderer>().material.mainTexture = squareTarget;

	// set the size
	challengeFrameDisplayObject[0].transform.localScale = new Vector3(margin * 0.8f, margin * 0.8f, 1);

	// turn off the tick right away - show again with indicator
	challengeFrameDisplayObject[0].transform.FindChild("Tick").gameObject.SetActive(false);

	// now position the numbers/count - so they straddle the centers between the sides and the central goal number
	challengeCountDisplayObject[0].transform.localPosition = new Vector3(-(valueWidth/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2),
															wC.worldTopRight.y + margin,
															-1f);

	challengeNumDisplayObject[0].transform.localPosition = new Vector3((valueWidth/2) - (margin /2.0f),
															wC.worldTopRight.y + margin,
															-2f);
	challengeFrameDisplayObject[0].transform.localPosition = new Vector3((valueWidth/2) - (margin /2.0f),
															wC.worldTopRight.y + margin,
															-1.5f);

	// now move the target up the top so it doesn't get in the way (I hope!)
	// iTween the lot in together	
	iTween.MoveTo(challengeCountDisplayObject[0], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
	iTween.MoveTo(challengeNumDisplayObject[0], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
	iTween.MoveTo(challengeFrameDisplayObject[0], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));

	// Punch them out...
	iTween.PunchScale(challengeNumDisplayObject[0], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
	iTween.PunchScale(challengeFrameDisplayObject[0], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));

}



/// <summary>
/// Shows only a centred count line for capture goals. Slots 1 and 2 are not used.
/// </summary>
private void DisplayCapture(bool restart) {

	if (restart) {
		challengeCountDisplayText[0].text = "Capture "+(lM.numCaptures-lP.doneNum[0])+" squares";	// start from 9
	}
	else {
		challengeCountDisplayText[0].text = "Capture "+lM.numCaptures+" squares";	// start from 9
	}

	float capHeight = minSquareHeight * 0.4f;
	tM.ScaleNumericToHeight(challengeCountDisplayObject[0], capHeight);

	// center it above the grid display...
	float capY = tM.GetYCenteredOn(capHeight, (gridTopLeft.y + heightAboveGrid * 0.75f));

	// now position the numbers/count - so they straddle the centers between the sides and the central goal number
	challengeCountDisplayObject[0].transform.localPosition = new Vector3(0, wC.worldTopRight.y + capHeight, -1);
	
	// punch it down into the screen and give it a bit of punch!
	iTween.MoveTo(challengeCountDisplayObject[0], iTween.Hash("y",capY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
	iTween.PunchScale(challengeCountDisplayObject[0], iTween.Hash("x",challengeCountDisplayObject[0].transform.localScale.x*1.1f, 
														"y",challengeCountDisplayObject[0].transform.localScale.y*1.2f, "Time",1, "delay",0.5f));

}



/// <summary>
/// Lays out one to three target numbers, each with a frame showing its digit and a count of how
/// many are still needed.
/// </summary>
private void DisplayValue(bool restart) {

	float[] valueOffset;
	float countHeight;					// height of the value
	valueOffset = new float[3];

	int i;
	int tempInt;

	float valueHeight;

		// set height to 20% of height...
	valueHeight = heightAboveGrid * 0.2f;


	if (valueHeight > minSquareWidth) {
		valueHeight = minSquareWidth;
	}
	// not less than 80%..but squeezed to the top
	if (valueHeight < (minSquareWidth * 0.8f) ){
		valueHeight = minSquareWidth * 0.8f;
	}

	// save for later animation for WIN etc where will fill in the bottom
	origChallengeFrameWidth = valueHeight;

	float valueWidth;
	
	// numbers sit a little teensy boppers bigger when only 1 digit...
	if (lM.challengeNum[0,0] > 9) {
		valueWidth = 0.48f;
	}
	else {
		valueWidth = 0.6f;
	}

	countHeight = valueHeight * 0.5f;

	// height to center of grid with HUD above
	float centerY = gridTopLeft.y + (heightAboveGrid * 0.75f);

	// Kept in fields because UpdateValueDisplay reuses these heights when it repositions the
	// goals.
	countY = tM.GetYNumericCenteredOn(countHeight, centerY);
	valueY = tM.GetYNumericCenteredOn(valueHeight * valueWidth, centerY);

	for (i=0; i<lM.numNums; i++) {

		challengeNumDisplayText[i].text = lM.challengeNum[i,0].ToString();
		tM.ScaleNumericToHeight(challengeNumDisplayObject[i], valueHeight * valueWidth);

		// frame get the image based on the target number...but only the letter...
		if (lM.challengeNum[i,0] <= 9) {
			// The frame image is chosen by the target's last digit. A target of 12 uses the big
			// image for 2.
			challengeFrameDisplayObject[i].GetComponent<Renderer>().material.mainTexture = capturedSquare[(lM.challengeNum[i,0])-(((lM.challengeNum[i,0])/10)*10)];	// take away the first if it's over 0
		}
		else {
			challengeFrameDisplayObject[i].GetComponent<Renderer>().material.mainTexture = capturedBigSquare[(lM.challengeNum[i,0])-(((lM.challengeNum[i,0])/10)*10)];	// take away the first if it's over 0	
		}

		// remember the challenge to light up the frame
		challengeFrameDisplayObject[i].GetComponent<ChallengeHighlighter>().challenge = lM.challengeNum[i,0];
		challengeFrameDisplayObject[i].GetComponent<ChallengeHighlighter>().isOn = false;

		challengeFrameDisplayObject[i].transform.localScale = new Vector3(valueHeight, valueHeight, 1);

		if (!restart) {
			challengeCountDisplayText[i].text = lM.challengeNum[i,1].ToString()+"x";
			challengeFrameDisplayObject[i].transform.FindChild("Tick").gameObject.SetActive(false);
		}
		else {	// calculate difference from target
			// Surplus against the goal: doneNum 5 against 3 gives +2 and shows "(+2)". An exact
			// match shows empty text. A shortfall shows how many are still needed.
			tempInt = lP.doneNum[i]-lM.challengeNum[i,1];
			if (tempInt>=0) {
				if (tempInt>0) {
					challengeCountDisplayText[i].text = "(+"+tempInt.ToString()+")";
				}
				else {
					challengeCountDisplayText[i].text = string.Empty;
				}
				// make sure it's on..
				challengeFrameDisplayObject[i].transform.FindChild("Tick").gameObject.SetActive(true);
			}
			else {
				challengeFrameDisplayObject[i].transform.FindChild("Tick").gameObject.SetActive(false);
				challengeCountDisplayText[i].text =  (lM.challengeNum[i,1]-lP.doneNum[i]).ToString()+"x";
			}
		}
		tM.ScaleNumericToHeight(challengeCountDisplayObject[i], countHeight);

		// width of count plus the frame
		if (challengeCountDisplayText[i].text == string.Empty) {
			valueOffset[i] = valueHeight * 1.05f;
		}
		else {
			valueOffset[i] = challengeCountDisplayObject[i].GetComponent<Renderer>().bounds.size.x + (valueHeight * 1.05f);
		}
	}


	// now position the numbers/count - so they straddle the centers between the sides and the central goal number
	if (lM.numNums == 1) {
		challengeCountDisplayObject[0].transform.localPosition = new Vector3(-(valueOffset[0]/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2),
																wC.worldTopRight.y + valueHeight,
																-1);

		challengeNumDisplayObject[0].transform.localPosition = new Vector3((valueOffset[0]/2) - (valueHeight /2.0f),
															wC.worldTopRight.y + valueHeight,
															-2);
		challengeFrameDisplayObject[0].transform.localPosition = new Vector3((valueOffset[0]/2) - (valueHeight /2.0f),
																wC.worldTopRight.y + valueHeight,
																-1.5f);

		// iTween the lot in together	
		iTween.MoveTo(challengeCountDisplayObject[0], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeNumDisplayObject[0], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeFrameDisplayObject[0], iTween.Hash("y",centerY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));

		// Punch them out...
		iTween.PunchScale(challengeNumDisplayObject[0], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
		iTween.PunchScale(challengeFrameDisplayObject[0], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
	}
	else if (lM.numNums == 2) {
		challengeCountDisplayObject[0].transform.localPosition = new Vector3((-(wC.worldWidth/4) - (valueOffset[0]/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2)),
																wC.worldTopRight.y + valueHeight,
																-1);

		challengeNumDisplayObject[0].transform.localPosition = new Vector3((-wC.worldWidth/4) + (valueOffset[0]/2) - (valueHeight /2.0f),
															wC.worldTopRight.y + valueHeight,
															-2);

		challengeFrameDisplayObject[0].transform.localPosition = new Vector3((-wC.worldWidth/4 + (valueOffset[0]/2) - (valueHeight /2.0f)),
																wC.worldTopRight.y + valueHeight,
																-1.5f);

		challengeCountDisplayObject[1].transform.localPosition = new Vector3((wC.worldWidth/4) - (valueOffset[1]/2) + (challengeCountDisplayObject[1].GetComponent<Renderer>().bounds.size.x / 2),
																wC.worldTopRight.y + valueHeight,
																-1);

		challengeNumDisplayObject[1].transform.localPosition = new Vector3((wC.worldWidth/4) + (valueOffset[1]/2) - (valueHeight /2.0f),
															wC.worldTopRight.y + valueHeight,
															-2);

		challengeFrameDisplayObject[1].transform.localPosition = new Vector3((wC.worldWidth/4 + (valueOffset[1]/2) - (valueHeight /2.0f)),
																wC.worldTopRight.y + valueHeight,
																-1.5f);

		// iTween the lot in together	
		iTween.MoveTo(challengeCountDisplayObject[0], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeNumDisplayObject[0], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeFrameDisplayObject[0], iTween.Hash("y",centerY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeCountDisplayObject[1], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeNumDisplayObject[1], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeFrameDisplayObject[1], iTween.Hash("y",centerY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));

		// Punch them out...
		iTween.PunchScale(challengeNumDisplayObject[0], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
		iTween.PunchScale(challengeFrameDisplayObject[0], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
		// The second and third punches are timed from slot 0's scale and are staggered by 0.5 s.
		iTween.PunchScale(challengeNumDisplayObject[1], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",1.0f));
		iTween.PunchScale(challengeFrameDisplayObject[1], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",1.0f));
	}
	else {
		challengeCountDisplayObject[0].transform.localPosition = new Vector3(-((wC.worldWidth*0.75f)/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2),
																wC.worldTopRight.y + valueHeight,
																-1);

		challengeNumDisplayObject[0].transform.localPosition = new Vector3((-(wC.worldWidth*0.75f)/2) + valueOffset[0] - (valueHeight /2.0f),
															wC.worldTopRight.y + valueHeight,
															-2);

		challengeFrameDisplayObject[0].transform.localPosition = new Vector3((- ((wC.worldWidth*0.75f)/2) + valueOffset[0] - (valueHeight /2.0f)),
																wC.worldTopRight.y + valueHeight,
																-1.5f);

		challengeCountDisplayObject[1].transform.localPosition = new Vector3((-valueOffset[1]/2) + (challengeCountDisplayObject[1].GetComponent<Renderer>().bounds.size.x / 2),
																wC.worldTopRight.y + valueHeight,
																-1);

		challengeNumDisplayObject[1].transform.localPosition = new Vector3((valueOffset[1]/2) - (valueHeight /2.0f),
															wC.worldTopRight.y + valueHeight,
															-2);

		challengeFrameDisplayObject[1].transform.localPosition = new Vector3(((valueOffset[1]/2) - (valueHeight /2.0f)),
																wC.worldTopRight.y + valueHeight,
																-1.5f);

		challengeCountDisplayObject[2].transform.localPosition = new Vector3(((wC.worldWidth*0.75f)/2) - (valueOffset[2]) + (challengeCountDisplayObject[2].GetComponent<Renderer>().bounds.size.x / 2),
																wC.worldTopRight.y + valueHeight,
																-1);

		challengeNumDisplayObject[2].transform.localPosition = new Vector3(((wC.worldWidth*0.75f)/2) - (valueHeight /2.0f),
															wC.worldTopRight.y + valueHeight,
															-2);

		challengeFrameDisplayObject[2].transform.localPosition = new Vector3(((wC.worldWidth*0.75f)/2) - (valueHeight /2.0f),
																wC.worldTopRight.y + valueHeight,
																-1.5f);

		// iTween the lot in together	
		iTween.MoveTo(challengeCountDisplayObject[0], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeNumDisplayObject[0], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeFrameDisplayObject[0], iTween.Hash("y",centerY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeCountDisplayObject[1], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeNumDisplayObject[1], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeFrameDisplayObject[1], iTween.Hash("y",centerY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeCountDisplayObject[2], iTween.Hash("y",countY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeNumDisplayObject[2], iTween.Hash("y",valueY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));
		iTween.MoveTo(challengeFrameDisplayObject[2], iTween.Hash("y",centerY, "Time",0.5f, "easetype",iTween.EaseType.easeOutBack));

		// Punch them out...
		iTween.PunchScale(challengeNumDisplayObject[0], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
		iTween.PunchScale(challengeFrameDisplayObject[0], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",0.5f));
		iTween.PunchScale(challengeNumDisplayObject[1], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.x*1.5f, "Time",1f, "delay",1.0f));
		iTween.PunchScale(challengeFrameDisplayObject[1], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",1.0f));
		iTween.PunchScale(challengeNumDisplayObject[2], iTween.Hash("x",challengeNumDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeNumDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",1.5f));
		iTween.PunchScale(challengeFrameDisplayObject[2], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x * 1.25f, "y",challengeFrameDisplayObject[0].transform.localScale.y*1.5f, "Time",1f, "delay",1.5f));
	}
}


/// <summary>
/// Updates the score text, tick, bar fill and colour flash. Ignored until the board has finished
/// sliding in, and in both challenge modes.
/// </summary>
public void UpdateScoreDisplay(bool instant, int value) {

	if (!scoreBoardIsDisplayed || nG.currentLevel == (int) NumbersGameMain.gameMode.CHALLENGE ||
								  nG.currentLevel == (int) NumbersGameMain.gameMode.CHALLENGE_TEST)
	 return;

	// Score display	

	isScoring = true;

	// Flashes the board in the colour of the value just scored. Values of 10 or more use their
	// last digit, so 14 flashes colour 4. Values of 0 or below skip the flash.
	if (!LeanTween.isTweening(scoreBoardDisplayObject) && value > 0) {
		if (value > 9) {
			value = value % 10;						// master bar!
		}

		if (instant) {
			LeanTween.color(scoreBoardDisplayObject , squareColour[value] , 0.1f).setLoopPingPong().setLoopCount(2);
		}
		else {
			LeanTween.color(scoreBoardDisplayObject , squareColour[value] , 0.2f).setLoopPingPong().setLoopCount(2);
		}
	}


	if (lM.challengeType==(int) LevelManager.challenge.V_CHALLENGE || lM.challengeType==(int) LevelManager.challenge.V_CAPTURE || lM.challengeType==(int) LevelManager.challenge.V_COLLECT) {

		// When the C grade score is reached, the "/ target" part is dropped and a tick is placed
		// just right of the score text.
		if (lP.currentScore >= lM.cGradeScore) {
			scoreText.text = string.Format("{0:#,##0}",lP.currentScore);	// show P per Q	
			scoreDone.transform.position = new Vector3(scoreDisplayObject.transform.position.x + (scoreDisplayObject.GetComponent<Renderer>().bounds.size.x/2) + (scoreDone.GetComponent<Renderer>().bounds.size.x/2),
				scoreDisplayObject.transform.position.y,
				scoreDone.transform.position.z);
			if (!scoreDone.activeSelf) {
				scoreDone.SetActive(true);				
				iTween.PunchScale(scoreDone,iTween.Hash("x", scoreDone.transform.localScale.x*1.2f, "y",scoreDone.transform.localScale.y*1.5f,"time", 1));
			}
		}
		else {	// show PQ progress...always...
			scoreText.text = string.Format("{0:#,##0}<color=#d0343a> / {1:#,###}</color>",lP.currentScore, lM.cGradeScore);	// show P per Q	
		}
	}
	else {
		scoreText.text = string.Format("{0:#,##0}",lP.currentScore);	// show P per Q
	}


	// Punches only when the text is not already moving, so repeated scores do not pile scale onto
	// scale.
	if (iTween.Count(scoreDisplayObject) == 0) {		// ugh
		iTween.PunchScale(scoreDisplayObject,iTween.Hash("x", scoreScale.x*1.05f, "y",scoreScale.y*1.1f,"Time", 1));
	}

	// Same points-to-width rule as the badges. With width 10 and aScore 1000, a score of 400 gives
	// a fill of 3.
	float lineWidth = ((wC.worldWidth / (aScore/0.75f))) * lP.currentScore;

	if (instant) {
		iTween.ScaleTo(scoreProgress, iTween.Hash("x",lineWidth * 2,"easetype",iTween.EaseType.linear,"Time",0.1f));
		// DoneScoreUpdate clears isScoring when the fill end arrives. This stops the badge checks
		// in Update.
		LeanTween.moveLocalX(scoreProgressEnd, wC.worldBottomLeft.x + lineWidth, 0.1f).setEase(LeanTweenType.linear).setOnComplete(DoneScoreUpdate);
	}
	else {
		iTween.ScaleTo(scoreProgress, iTween.Hash("x",lineWidth * 2,"easetype",iTween.EaseType.linear,"Time",0.75f));
		LeanTween.moveLocalX(scoreProgressEnd, wC.worldBottomLeft.x + lineWidth, 0.75f).setEase(LeanTweenType.linear).setOnComplete(DoneScoreUpdate);
	}
}

private void DoneScoreUpdate() {
	isScoring = false;
}

/// <summary>
/// Refreshes the swipe count after a move. Does nothing once the readout has been hidden.
/// </summary>
public void UpdateMovesDisplay() {

	if (moveCountDisplayObject.transform.position.z == wC.hidden.z) {
		return;
	}

	if (lM.maxMoves - lP.numMoves == 1) {
		moveLabelDisplayText.text = "SWIPE";
	}
	else {
		moveLabelDisplayText.text = "SWIPES";
	}

	moveCountDisplayText.text = (lM.maxMoves - lP.numMoves).ToString();

	// scale it back for a punch again..
	if (iTween.Count(moveCountDisplayObject) > 0) {
		iTween.Stop(moveCountDisplayObject);
		moveCountDisplayObject.transform.localScale = origMoveCountScale;
	}

	iTween.PunchScale(moveCountDisplayObject, iTween.Hash("x",origMoveCountScale.x * 1.25f, 
															"y",origMoveCountScale.y*1.25f, 
																"Time",1f));

	// The alert starts when exactly 5 swipes remain and stops at 0.
	if ((lM.maxMoves - lP.numMoves) == 5) {
		DisplayAlert();
	}

	if ((lM.maxMoves - lP.numMoves) == 0) {
		StopAlert();
	}
}

/// <summary>
/// Shows time left as mm:ss. While paused, the time is measured from the pause moment so the
/// display holds still.
/// </summary>
public void UpdateTimerDisplay() {

	TimeSpan T; 
	if (lP.timePaused == DateTime.MinValue) {
		T = lP.timeToEndLevel - DateTime.Now;
	} else {
		T = lP.timeToEndLevel - lP.timePaused;
	}
	// Clamped so an overrun shows 00:00 and not a negative time.
	if (T < TimeSpan.Zero) {
		T = TimeSpan.Zero;
	}
	moveCountDisplayText.text = String.Format("{0:00}:{1:00}",T.Minutes,T.Seconds);

	if (!LeanTween.isTweening(rippleRef)) {
		// The alert starts on the exact 0:10 reading and only when the ripple is not already
		// running. If a bonus pushes the time back above 10 seconds, the alert stops.
		if (T.Minutes == 0 && T.Seconds == 10) {
			DisplayAlert();
		}
	} else {
		if (T.Seconds > 10) {
			StopAlert();
		}
	}


	if (T.Minutes == 0 && T.Seconds == 0) {
		StopAlert();
	}

}


/// <summary>
/// Enlarges the selected operator and shrinks the others. Operators with a count of 0 are left
/// unchanged.
/// </summary>
public void UpdateSelectedOperatorDisplay(int opSelected) {
// highlight which operator is selected...all the others default - they might have been depleted...

	int i;
	GameObject backRef;
	GameObject chaseRef;

	for (i=0; i<lM.numOperators; i++) {

		backRef = operatorDisplayObjects[i].transform.FindChild("OpButton").gameObject;
		chaseRef = operatorDisplayObjects[i].transform.FindChild("OpSymbol").gameObject;

		if (i == opSelected) {

			// show the background button pressed
			backRef.GetComponent<Renderer>().material.mainTexture = opOn;

			// make sure it's lit up!			
			if (lM.operatorInfo[i,1] > -1) {
				backRef.transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().color=Color.black;
			}
			else {
				backRef.transform.FindChild("CountBadge").gameObject.SetActive(false);
			}

			LeanTween.scale(backRef, new Vector3(1f,1f,1f), 0.3f).setEase(LeanTweenType.easeOutBack);
			LeanTween.scale(chaseRef, new Vector3(0.65f,0.65f,1f), 0.3f).setEase(LeanTweenType.easeOutBack);

		}
		else {
			 if (lM.operatorInfo[i,1] != 0) {

				// make sure don't display the badge if undefined...		
				backRef.GetComponent<Renderer>().material.mainTexture = opOff;

				if (lM.operatorInfo[i,1] > -1) {
					backRef.transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().color=new Color(153f/255f,134f/255f,117f/255f);
				}
				else {
					backRef.transform.FindChild("CountBadge").gameObject.SetActive(false);
				}				
				LeanTween.scale(backRef, new Vector3(0.6f,0.6f,1f), 0.3f).setEase(LeanTweenType.easeOutBack);
				LeanTween.scale(chaseRef, new Vector3(0.25f,0.25f,1f), 0.3f).setEase(LeanTweenType.easeOutBack);
			}
		}
	}
}



public void UpdateOperatorCountDisplay(int opSelected) {
	// update the OPERATOR with value - where they are by number
	operatorDisplayObjects[opSelected].transform.FindChild("OpButton").transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().text = lM.operatorInfo[opSelected,1].ToString();
}



public void UpdateGoalDisplay() {

	// Treats every goal slot as changed.
	bool[] changed = new bool[3];
	changed[0] = changed[1] = changed[2] = true;
	UpdateGoalDisplay(changed);
}

public void UpdateGoalDisplay(bool[] changed) {

	// make sure something has been initialized -if not just return (typically beginning of the game)
	if (challengeCountDisplayObject[0].transform.position.z <= wC.hidden.z) { 
		return;
	}

	if (lM.challengeType == (int) LevelManager.challenge.C_CAPTURE || lM.challengeType == (int) LevelManager.challenge.V_CAPTURE)
	{
		UpdateCaptureDisplay();
	}	
	
	if (lM.challengeType == (int) LevelManager.challenge.C_CHALLENGE || lM.challengeType == (int) LevelManager.challenge.V_CHALLENGE)
	{
		UpdateValueDisplay(changed);
	}
	if (lM.challengeType == (int) LevelManager.challenge.C_CAPTUREXY)
	{
		UpdateCaptureXDisplay();
	}


}

/// <summary>
/// Updates the collect count. When the goal is reached it shows DONE, centres the text and sends
/// the frame behind to -101. It reverses this if a later swipe undoes the goal.
/// </summary>
public void UpdateCollectDisplay() {

	Vector3 tempV3;
	int tempInt;

	string dChecker = "D";

	tempInt = lP.doneNum[0] - lM.numCaptures;
	if (tempInt >= 0) {
		sM.PlayEffect(SoundManager.ReachChallenge);	// celebratory noise!

		challengeCountDisplayText[0].text = "DONE";
		if (tempInt > 0) {
			challengeCountDisplayText[0].text = challengeCountDisplayText[0].text+"+"+tempInt;
		}
		// center it up now
		tempV3.x = 0;
		tempV3.y = challengeCountDisplayObject[0].transform.position.y;
		tempV3.z = challengeCountDisplayObject[0].transform.position.z;
		challengeCountDisplayObject[0].transform.position = tempV3;	

		// hide the indicator frame...
		tempV3.x = challengeFrameDisplayObject[0].transform.position.x;
		tempV3.y = challengeFrameDisplayObject[0].transform.position.y;
		tempV3.z = -101f;
		challengeFrameDisplayObject[0].transform.position = tempV3;

	}
	else {
		// A text starting with 'D' means DONE was shown last time, so the frame and count are
		// restored to their earlier places.
		if (challengeCountDisplayText[0].text[0] == dChecker[0]) {	// was done last time, but they killed it with the swipe
		sM.PlayEffect(SoundManager.UnReachChallenge);		// just a start bing!
			tempV3.x = challengeFrameDisplayObject[0].transform.position.x;
			tempV3.y = challengeFrameDisplayObject[0].transform.position.y;
			tempV3.z = -1f;	// don't like - but can't hide in 2d folks
			challengeFrameDisplayObject[0].transform.position = tempV3;

			tempV3.x = origXPos[0];
			tempV3.y = challengeCountDisplayObject[0].transform.position.y;
			tempV3.z = challengeCountDisplayObject[0].transform.position.z;
			challengeCountDisplayObject[0].transform.position = tempV3;	
		}
		challengeCountDisplayText[0].text = "Collect "+(lM.numCaptures-lP.doneNum[0])+" x";	// start from 9
	}
	// Punches are skipped while an earlier punch is still running.
	if (iTween.Count(challengeCountDisplayObject[0]) == 0) {
		iTween.PunchScale(challengeCountDisplayObject[0], iTween.Hash("x",challengeCountDisplayObject[0].transform.localScale.x*1.1f, 
															"y",challengeCountDisplayObject[0].transform.localScale.x*1.2f, "time", 1));
	}

	if (iTween.Count(challengeFrameDisplayObject[0]) == 0) {
		iTween.PunchScale(challengeFrameDisplayObject[0], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x*1.25f, 
															"y",challengeFrameDisplayObject[0].transform.localScale.y*1.25f, "time", 1));
	}
}

/// <summary>
/// Same rules as UpdateCollectDisplay with the "Cover" wording.
/// </summary>
public void UpdateCaptureXDisplay() {

	Vector3 tempV3;
	int tempInt;

	string dChecker = "D";

	tempInt = lP.doneNum[0] - lM.numCaptures;
	if (tempInt >= 0) {
		sM.PlayEffect(SoundManager.ReachChallenge);	// celebratory noise!

		challengeCountDisplayText[0].text = "DONE";
		if (tempInt > 0) {
			challengeCountDisplayText[0].text = challengeCountDisplayText[0].text+"+"+tempInt;
		}
		// center it up now
		tempV3.x = 0;
		tempV3.y = challengeCountDisplayObject[0].transform.position.y;
		tempV3.z = challengeCountDisplayObject[0].transform.position.z;
		challengeCountDisplayObject[0].transform.position = tempV3;	

		// hide the indicator frame...
		tempV3.x = challengeFrameDisplayObject[0].transform.position.x;
		tempV3.y = challengeFrameDisplayObject[0].transform.position.y;
		tempV3.z = -101f;
		challengeFrameDisplayObject[0].transform.position = tempV3;

	}
	else {
		if (challengeCountDisplayText[0].text[0] == dChecker[0]) {	// was done last time, but they killed it with the swipe
		sM.PlayEffect(SoundManager.UnReachChallenge);		// just a start bing!
			tempV3.x = challengeFrameDisplayObject[0].transform.position.x;
			tempV3.y = challengeFrameDisplayObject[0].transform.position.y;
			tempV3.z = -1f;	// don't like - but can't hide in 2d folks
			challengeFrameDisplayObject[0].transform.position = tempV3;

			tempV3.x = origXPos[0];
			tempV3.y = challengeCountDisplayObject[0].transform.position.y;
			tempV3.z = challengeCountDisplayObject[0].transform.position.z;
			challengeCountDisplayObject[0].transform.position = tempV3;	
		}
		challengeCountDisplayText[0].text = "Cover "+(lM.numCaptures-lP.doneNum[0])+" ";	// start from 9
	}
	if (iTween.Count(challengeCountDisplayObject[0]) == 0) {
		iTween.PunchScale(challengeCountDisplayObject[0], iTween.Hash("x",challengeCountDisplayObject[0].transform.localScale.x*1.1f, 
															"y",challengeCountDisplayObject[0].transform.localScale.x*1.2f, "time", 1));
	}

	if (iTween.Count(challengeFrameDisplayObject[0]) == 0) {
		iTween.PunchScale(challengeFrameDisplayObject[0], iTween.Hash("x",challengeFrameDisplayObject[0].transform.localScale.x*1.25f, 
															"y",challengeFrameDisplayObject[0].transform.localScale.y*1.25f, "time", 1));
	}
}

private void UpdateCaptureDisplay(){

	bool lastDone=false;

	// a noise to say you  just completed the sets...if not already been...
	if (challengeCountDisplayText[0].text == "DONE") {
			lastDone = true;
	}

	if (lP.doneNum[0] >= lM.numCaptures) {

		if (!lastDone) {
			sM.PlayEffect(SoundManager.ReachChallenge);	// celebratory noise!
		}
		challengeCountDisplayText[0].text = "DONE";
	}
	else {
		if (lastDone) {	// was done last time, but they killed it with the swipe
		sM.PlayEffect(SoundManager.UnReachChallenge);		// just a start bing!
		}
		challengeCountDisplayText[0].text = string.Format("Capture {0} squares",(lM.numCaptures-lP.doneNum[0]));
		
	}
	iTween.PunchScale(challengeCountDisplayObject[0], iTween.Hash("x",
															challengeCountDisplayObject[0].transform.localScale.x*1.1f, 
															"y",
															challengeCountDisplayObject[0].transform.localScale.x*1.2f, 
															"time", 1));
}



/// <summary>
/// Refreshes and re-centres the changed value goals. Uses origChallengeFrameWidth, countY and
/// valueY set by DisplayValue.
/// </summary>
private void UpdateValueDisplay(bool[] changed) {
	int i, tempInt;

	string dChecker = "(";

	// value display - will only be called when enough have been move to change the counter, for that accumulation displayed!

 // always show SOMETHING even if 0..add +/- on the end..
 	Transform tempRX;

	float tempFloat;		// where to position

	float origChallengeWidth = origChallengeFrameWidth;
	// The frame's current Y is reused so repositioning keeps it at the height it landed on.
	float origChallengeHeight = challengeFrameDisplayObject[0].transform.position.y;

	for (i=0; i<lM.numNums; i++) {

		if (changed[i]) {

			tempInt = lP.doneNum[i]-lM.challengeNum[i,1];
		
			if (tempInt >= 0) {

				if (tempInt > 0) {
					challengeCountDisplayText[i].text = "(+"+(tempInt)+")";
				}
				else {
					challengeCountDisplayText[i].text = string.Empty;
				}
	
				// show the big tick if it isn't already on the first time we're right..
				tempRX = challengeFrameDisplayObject[i].transform.FindChild("Tick");

				if (!tempRX.gameObject.activeSelf) {
					sM.PlayEffect(SoundManager.ReachChallenge);	// celebratory noise!
					tempRX.gameObject.SetActive(true);
					iTween.PunchScale(tempRX.gameObject, iTween.Hash("x",tempRX.localScale.x*1.1f, "y",tempRX.localScale.x*1.1f, "time", 1));
				}
			}
			else {
				// Empty text or text starting with '(' means the goal was met last time, so losing
				// it plays the lost sound and hides the tick.
				if (challengeCountDisplayText[i].text == string.Empty || challengeCountDisplayText[i].text[0] == dChecker[0]) {	// it was done before but they killed it with swipe...
					sM.PlayEffect(SoundManager.UnReachChallenge);		// just a start bing!
					challengeFrameDisplayObject[i].transform.FindChild("Tick").gameObject.SetActive(false);
				}
				challengeCountDisplayText[i].text =  (lM.challengeNum[i,1]-lP.doneNum[i])+"x";
			}

			if (challengeCountDisplayText[i].text == string.Empty) {
				tempFloat = origChallengeWidth  * 1.05f;	
			}
			else {
			// offset it when we have text?...
			tempFloat = challengeCountDisplayObject[i].GetComponent<Renderer>().bounds.size.x + (origChallengeWidth  * 1.05f);	
			}
			
			// now reposition object...

			if (lM.numNums==1) {
				challengeCountDisplayObject[0].transform.localPosition = new Vector3(-(tempFloat/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2),
																	countY,
																	-1);

				challengeNumDisplayObject[0].transform.localPosition = new Vector3((tempFloat/2) - (origChallengeWidth /2.0f),
																valueY,
																-2);
				challengeFrameDisplayObject[0].transform.localPosition = new Vector3((tempFloat/2) - (origChallengeWidth /2.0f),
																	origChallengeHeight,
																	-1.5f);
			}
			if (lM.numNums == 2) {
				if (i==0) {
					challengeCountDisplayObject[0].transform.localPosition = new Vector3((-(wC.worldWidth/4) - (tempFloat/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2)),
																		countY,
																		-1);
		
					challengeNumDisplayObject[0].transform.localPosition = new Vector3((-wC.worldWidth/4) + (tempFloat/2) - (origChallengeWidth /2.0f),
																	valueY,
																	-2);

					challengeFrameDisplayObject[0].transform.localPosition = new Vector3((-wC.worldWidth/4 + (tempFloat/2) - (origChallengeWidth /2.0f)),
																		origChallengeHeight,
																		-1.5f);
				}
				else {
					challengeCountDisplayObject[1].transform.localPosition = new Vector3((wC.worldWidth/4) - (tempFloat/2) + (challengeCountDisplayObject[1].GetComponent<Renderer>().bounds.size.x / 2),
																		countY,
																		-1);
		
					challengeNumDisplayObject[1].transform.localPosition = new Vector3((wC.worldWidth/4) + (tempFloat/2) - (origChallengeWidth /2.0f),
																	valueY,
																	-2);

					challengeFrameDisplayObject[1].transform.localPosition = new Vector3((wC.worldWidth/4 + (tempFloat/2) - (origChallengeWidth /2.0f)),
																		origChallengeHeight,
																		-1.5f);

				}
			}


			if (lM.numNums == 3) {
				if (i==0) {
				
					challengeCountDisplayObject[0].transform.localPosition = new Vector3(-((wC.worldWidth*0.75f)/2) + (challengeCountDisplayObject[0].GetComponent<Renderer>().bounds.size.x / 2),
																		countY,
																		-1);
		
					challengeNumDisplayObject[0].transform.localPosition = new Vector3((-(wC.worldWidth*0.75f)/2) + tempFloat - (origChallengeWidth /2.0f),
																	valueY,
																	-2);

					challengeFrameDisplayObject[0].transform.localPosition = new Vector3((- ((wC.worldWidth*0.75f)/2) + tempFloat - (origChallengeWidth /2.0f)),
																		origChallengeHeight,
																		-1.5f);
				}
				else if (i==1) {
					challengeCountDisplayObject[1].transform.localPosition = new Vector3((-tempFloat/2) + (challengeCountDisplayObject[1].GetComponent<Renderer>().bounds.size.x / 2),
																		countY,
																		-1);
		
					challengeNumDisplayObject[1].transform.localPosition = new Vector3((tempFloat/2) - (origChallengeWidth /2.0f),
																	valueY,
																	-2);

					challengeFrameDisplayObject[1].transform.localPosition = new Vector3(((tempFloat/2) - (origChallengeWidth /2.0f)),
																		origChallengeHeight,
																		-1.5f);
				
				}
				else {
					challengeCountDisplayObject[2].transform.localPosition = new Vector3(((wC.worldWidth*0.75f)/2) - (tempFloat) + (challengeCountDisplayObject[2].GetComponent<Renderer>().bounds.size.x / 2),
																		countY,
																		-1);
		
					challengeNumDisplayObject[2].transform.localPosition = new Vector3(((wC.worldWidth*0.75f)/2) - (origChallengeWidth /2.0f),
																	valueY,
																	-2);

					challengeFrameDisplayObject[2].transform.localPosition = new Vector3(((wC.worldWidth*0.75f)/2) - (origChallengeWidth /2.0f),
																		origChallengeHeight,
																		-1.5f);
				}
			}

			// and wiggle the target...
			if (iTween.Count(challengeNumDisplayObject[i]) == 0) {
				iTween.PunchScale(challengeNumDisplayObject[i], iTween.Hash("x",challengeNumDisplayObject[i].transform.localScale.x*1.25f, 
																	"y",challengeNumDisplayObject[i].transform.localScale.y*1.5f, "Time",1f));

				iTween.PunchScale(challengeFrameDisplayObject[i], iTween.Hash("x",challengeFrameDisplayObject[i].transform.localScale.x*1.25f, 
																	"y",challengeFrameDisplayObject[i].transform.localScale.y*1.5f, "Time",1f));

				iTween.PunchScale(challengeCountDisplayObject[i], iTween.Hash("x",challengeCountDisplayObject[i].transform.localScale.x*1.25f, 
																	"y",challengeCountDisplayObject[i].transform.localScale.y*1.5f, "Time",1f));


			}						
		}
	}
}


/// <summary>
/// Drops, fades and spins every square off the bottom, bottom row first with a random extra delay.
/// Returns the time until the last one is done.
/// </summary>
public float FallLevel() {

	int x,y;
	float tempFloat = 0;
	float longestDelay = 0f;


	//  drop down column by column
	for (y=lM.levelHeight-1; y>=0; y--) {
		for (x=0; x<lM.levelWidth; x++) {
			if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {

				// Random.Range with ints excludes its upper bound, so the extra delay is 1, 1/2,
				// 1/3, 1/4 or 1/5. The same number is reused as the spin amount.
				tempFloat = 1.0f / UnityEngine.Random.Range(1,6);	// set a random rotation rate for variety...
				if (tempFloat > longestDelay) {
					longestDelay = tempFloat;
				}

				int rando = UnityEngine.Random.Range(0,2);

				// don't fade the square...we need the color to change it to the hue as it moves
				LeanTween.moveLocalY(squareDisplayObject[x,y], squareDisplayObject[x,y].transform.position.y - wC.worldHeight,
							0.5f).setEase(LeanTweenType.easeInQuad).setDelay(tempFloat + ((lM.levelHeight-y)*0.1f));

				// Fade the number out..optional..
				LeanTween.alpha(squareDisplayObject[x,y],0,0.65f).setEase(LeanTweenType.linear).setDelay(tempFloat + ((lM.levelHeight-y)*0.1f));

				LeanTween.moveLocalY(valueDisplayObject[x,y], valueDisplayObject[x,y].transform.position.y - wC.worldHeight,
							0.5f).setEase(LeanTweenType.easeInQuad).setDelay(tempFloat + ((lM.levelHeight-y)*0.1f));

				// Fade the number out..optional..
				LeanTween.alpha(valueDisplayObject[x,y],0,0.65f).setEase(LeanTweenType.linear).setDelay(tempFloat + ((lM.levelHeight-y)*0.1f));

							if (rando == 0) {
					iTween.RotateBy(squareDisplayObject[x,y], iTween.Hash("z",tempFloat,"time",0.5f,"easetype",iTween.EaseType.linear,"delay",(tempFloat + ((lM.levelHeight-y)*0.1f))));								
					iTween.RotateBy(valueDisplayObject[x,y], iTween.Hash("z",tempFloat,"time",0.5f,"easetype",iTween.EaseType.linear,"delay",(tempFloat + ((lM.levelHeight-y)*0.1f))));								
				}
				else {
					iTween.RotateBy(squareDisplayObject[x,y], iTween.Hash("z",-tempFloat,"time",0.5f,"easetype",iTween.EaseType.linear,"delay",(tempFloat + ((lM.levelHeight-y)*0.1f))));								
					iTween.RotateBy(valueDisplayObject[x,y], iTween.Hash("z",-tempFloat,"time",0.5f,"easetype",iTween.EaseType.linear,"delay",(tempFloat + ((lM.levelHeight-y)*0.1f))));								
				}
			}
		}
	}

	// Worst case total: height 6 with a 1 s extra delay gives 0.6 + 1 + 0.5 = 2.1.
	return((lM.levelHeight * 0.1f) + longestDelay + 0.5f);
}





/// <summary>
/// Slides every square one world width to the right, rightmost column first, and returns the wait
/// time. A width of 6 returns 0.5 + 0.6 = 1.1.
/// </summary>
public float RemoveLevel() {

	int x,y;

	float delayTime = 0.5f;	// wait for everything to move away before eeevvvVVerythinnng comes back...

	// just trickle them out by columns from the right
	if (lM.levelWidth >1) {
		for (x=lM.levelWidth-1; x>=0; x--) {
			for (y=0; y<lM.levelHeight; y++) {
				if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {

					LeanTween.moveLocalX(squareDisplayObject[x,y],
					 squareDisplayObject[x,y].transform.localPosition.x + wC.worldWidth,
					  0.5f).setEase(LeanTweenType.easeInQuad).setDelay((lM.levelWidth-x-1)*0.1f);

					LeanTween.moveLocalX(valueDisplayObject[x,y],
					 valueDisplayObject[x,y].transform.localPosition.x + wC.worldWidth,
					  0.5f).setEase(LeanTweenType.easeInQuad).setDelay((lM.levelWidth-x-1)*0.1f);
				}
			}
		}
		delayTime = delayTime+(lM.levelWidth*0.1f);
	}
	else {
		for (y=lM.levelHeight-1; y>=0; y--) {
			for (x=0; x<lM.levelWidth; x++) {
				if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {
					LeanTween.moveLocalX(squareDisplayObject[x,y],
					 squareDisplayObject[x,y].transform.localPosition.x + wC.worldWidth,
					  0.5f).setEase(LeanTweenType.easeInQuad).setDelay((lM.levelHeight-y-1)*0.1f);

					LeanTween.moveLocalX(valueDisplayObject[x,y],
					 valueDisplayObject[x,y].transform.localPosition.x + wC.worldWidth,
					  0.5f).setEase(LeanTweenType.easeInQuad).setDelay((lM.levelHeight-y-1)*0.1f);
				}
			}
		}
		delayTime = delayTime+(lM.levelHeight*0.1f);
	}

	return(delayTime);
}



/// <summary>
/// Spins, fades and flings each square off screen at once. It yields a single frame and does not
/// wait for the tweens to end.
/// </summary>
public IEnumerator ExplodeLevel(){

	SoundManager soundManager = (SoundManager)	FindObjectOfType(typeof (SoundManager));
	soundManager.PlayEffect(SoundManager.Explode);

	int x;
	int y;
	int randX;
	int randY;

	for (x=0; x<lM.levelWidth; x++) {			
		for (y=0; y<lM.levelHeight; y++) {
			if (lM.levelMap[x,y] != (int) LevelManager.level.NONE) {

				// Twelve 90-degree turns of 1/12 s each: three full turns in one second.
				LeanTween.rotateZ(squareDisplayObject[x,y], 90, 1f/12f).setEase(LeanTweenType.linear).setRepeat(12);
				LeanTween.rotateZ(valueDisplayObject[x,y], 90, 1f/12f).setEase(LeanTweenType.linear).setRepeat(12);

				LeanTween.alpha(squareDisplayObject[x,y],0,0.75f).setEase(LeanTweenType.linear);
				LeanTween.alpha(valueDisplayObject[x,y],0,0.75f).setEase(LeanTweenType.linear);

				// first move the squares offscreen randomly in a direction
				if (UnityEngine.Random.Range(0,2) == 0) {
					// move in a x direction..but far enough
					if (x >= lM.levelWidth / 2) {	// along the x -outwards
						randX = UnityEngine.Random.Range(1,100);		// only positive..that's fine..
					}
					else {					// inwards
						randX = UnityEngine.Random.Range(-100,0);		// negative..that's fine..
					}

					if (y <  lM.levelHeight / 2) {		// inside
						randY = -110;
					}
					else {							// outside
						randY = 110;
					}
				}
				else {	// along the y...
					if (y >= lM.levelHeight / 2) {	// along the y -outwards
						randY = UnityEngine.Random.Range(1,100);		// only positive..that's fine..
					}
					else {					// inwards
						randY = UnityEngine.Random.Range(-100,0);		// negative..that's fine..
					}

					if (x <  lM.levelWidth / 2) {		// inside
						randX = -110;
					}
					else {							// outside
						randX = 110;
					}
				}
				// randX and randY are percentages of half the world size: 110 puts the target 10%
				// beyond the edge.
				LeanTween.move(squareDisplayObject[x,y], new Vector3((float) ((((float)wC.worldWidth ) /2f) * ((float) randX/100f)),(float) ((((float)wC.worldHeight ) /2f) * ((float) randY/100f)),squareDepth), 1f).setEase(LeanTweenType.easeOutQuad);
				LeanTween.move(valueDisplayObject[x,y], new Vector3((float) ((((float)wC.worldWidth ) /2f)  * ((float) randX/100f)),(float) ((((float)wC.worldHeight ) /2f) * ((float) randY/100f)), valueDepth), 1f).setEase(LeanTweenType.easeOutQuad);
			}
		}
	}
	yield return null;
}


public void HighlightUncapturedSquares(){
	HighlightUncapturedSquares(squareHighlight);
}


// this only works for a texture, but playback needs individual changing based on capture or not
public void HighlightUncapturedSquares(Texture2D t) {

	// highlight the important squares dudes...
	for (int x=0; x<lM.levelWidth; x++) {
		for (int y=0; y<lM.levelHeight; y++) {
			// Relies on the map values of CAPTURE and the types after it being numerically at or
			// above CAPTURE.
			if (lM.levelMap[x,y] >= (int) LevelManager.level.CAPTURE && !lM.levelDone[x,y]) {
				
				// make sure it's enabled so we can animate it, if numbers are nto rendered too becasue hte square is gone
				if (!squareDisplayObject[x,y].GetComponent<Renderer>().enabled) {
					squareDisplayObject[x,y].GetComponent<Renderer>().enabled = true;
				}

				squareMustBeRendered[x,y]=true;

				squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = t;
							
				// and rotate it..
				RotateSquare(x,y);
			}
		}
	}
}


/// <summary>
/// Undoes HighlightUncapturedSquares: restores the normal image, stops the spin and clears the
/// render flag.
/// </summary>
public void UnhighlightUncapturedSquares() {

	// unhighlight the important squares dudes...
	for (int x=0; x<lM.levelWidth; x++) {
		for (int y=0; y<lM.levelHeight; y++) {
			if (lM.levelMap[x,y] >= (int) LevelManager.level.CAPTURE && !lM.levelDone[x,y]) {

				squareMustBeRendered[x,y]=false;
				hL.DisableRenderer(x,y);	// if still renderering for highlight, just turn that off

				// sharpen up the squares again				
				if (lM.levelMap[x,y] == (int) LevelManager.level.CAPTURE) {
					squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareEmpty;
				}
				else if (lM.levelMap[x,y] == (int) LevelManager.level.COLLECT) {
					squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareToCollect;
				}
				else if (lM.levelMap[x,y] == (int) LevelManager.level.TARGET) {
					squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareTarget;
				}
				
				// and unrotate it..
				UnRotateSquare(x,y);
			}
		}
	}
}


public void HighlightCapturableSquares() {
	HighlightCapturableSquares(squareHighlight);
}

// highlight the active squares...
public void HighlightCapturableSquares(Texture t) {

	// highlight the active squares dudes...
	for (int x=0; x<lM.levelWidth; x++) {
		for (int y=0; y<lM.levelHeight; y++) {

			if (lM.levelMap[x,y] >= (int) LevelManager.level.CAPTURE && !lM.levelDone[x,y]) {

				// check if haven't  done this square
				int slot;
				bool hasTarget = false;
				// A cell counts as capturable when any of its three levelTarget slots is not -1.
				for (slot = 0; slot<3; slot++) {
					if (lM.levelTarget[x,y,slot] != -1) {

						hasTarget = true;
						break;
					}
				}

				if (hasTarget) {	

					// make sure it's enabled so we can animate it
					if (!squareDisplayObject[x,y].GetComponent<Renderer>().enabled) {
						squareDisplayObject[x,y].GetComponent<Renderer>().enabled = true;
					}

					squareMustBeRendered[x,y]=true;

					squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = t;

					// and rotate it..
					RotateSquare(x,y);
				}
			}
		}
	}
}

// revert to the correct images
public void UnhighlightCapturableSquares() {

	for (int x=0; x<lM.levelWidth; x++) {
		for (int y=0; y<lM.levelHeight; y++) {
			if (lM.levelMap[x,y] >= (int) LevelManager.level.CAPTURE && !lM.levelDone[x,y]) {

				// we want the other to be interactive...so, check!		
				int slot;
				bool hasTarget = false;

				for (slot = 0; slot<3; slot++) {
					if (lM.levelTarget[x,y,slot] != -1) {

						hasTarget = true;
						break;
					}
				}

				if (hasTarget) {

					squareMustBeRendered[x,y]=false;
					hL.DisableRenderer(x,y);	// if still renderering for highlight, just turn that off

					if (lM.levelMap[x,y] == (int) LevelManager.level.CAPTURE) {
						squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareEmpty;
					}
					else if (lM.levelMap[x,y] == (int) LevelManager.level.COLLECT) {
						squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareToCollect;
					}
					else if (lM.levelMap[x,y] == (int) LevelManager.level.TARGET) {
						squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = squareTarget;
					}

					UnRotateSquare(x,y);
				}
			}
		}
	}
}



/// <summary>
/// Makes the square half transparent by setting the alpha on its material.
/// </summary>
public void HighlightSquare(int x, int y) {
	Color tempColor;
	tempColor = squareDisplayObject[x,y].GetComponent<Renderer>().material.color;
		tempColor.a = 0.5f;
	squareDisplayObject[x,y].GetComponent<Renderer>().material.color = tempColor;
}




public void UnHighlightSquare(int x,int y) {

	// stop it looking stretched..
	SetSquare(x,y);
	SetValue(x,y);

	squareMustBeRendered[x,y]=false;
}

/// <summary>
/// Each call shrinks the square by a further 10%, so calling twice without UnRotateSquare leaves it
/// at 81%. UnRotateSquare sets the full size back.
/// </summary>
public void RotateSquare(int x, int y) {
	LeanTween.cancel(squareDisplayObject[x,y]);
	squareDisplayObject[x,y].transform.localScale *= 0.9f;
	squareDisplayObject[x,y].transform.rotation = Quaternion.identity;
		// A repeat of -1 loops the spin until LeanTween.cancel.
		LeanTween.rotateZ(squareDisplayObject[x,y], -90, 0.5f).setEase(LeanTweenType.linear).setRepeat(-1);
}

public void UnRotateSquare(int x, int y) {
	LeanTween.cancel(squareDisplayObject[x,y]);
	squareDisplayObject[x,y].transform.localScale = new Vector3(squareWidth,squareHeight,1);
	squareDisplayObject[x,y].transform.rotation = Quaternion.identity;
}






/// <summary>
/// Slides the goal objects above the screen and then sets their z to hidden. The z is what
/// UpdateGoalDisplay checks.
/// </summary>
public void HideGoalObjects() {
	
	int i;

	// With no value goals, slot 0 is still hidden, because capture, collect and cover goals use
	// it.
	if (lM.numNums == 0) {
		i = 1;
	}
	else {
		i = lM.numNums;
	}


	// hide and stop the punching GUI for Collect
	if (lM.challengeType == (int) LevelManager.challenge.C_COLLECT	|| lM.challengeType == (int) LevelManager.challenge.V_COLLECT) {
		LeanTween.cancel(challengeFrameDisplayObject[0]);
		challengeFrameDisplayObject[0].transform.rotation = Quaternion.identity;
	}


	for (int j=0; j<i; j++) {
		LeanTween.moveY(challengeNumDisplayObject[j], wC.worldTopRight.y + (2.0f * squareHeight), 
														0.5f).setEase(LeanTweenType.easeInBack);


		LeanTween.moveY(challengeCountDisplayObject[j], wC.worldTopRight.y + (2.0f * squareHeight), 
														0.5f).setEase(LeanTweenType.easeInBack);
		
		LeanTween.moveY(challengeFrameDisplayObject[j], wC.worldTopRight.y + (2.0f * squareHeight), 
														0.5f).setEase(LeanTweenType.easeInBack);

		// LeanTween the z out rather than actually move until done..

		LeanTween.moveZ(challengeNumDisplayObject[j], wC.hidden.z,0.1f).setDelay(0.5f);
		LeanTween.moveZ(challengeCountDisplayObject[j], wC.hidden.z,0.1f).setDelay(0.5f);
		LeanTween.moveZ(challengeFrameDisplayObject[j], wC.hidden.z,0.1f).setDelay(0.5f);
	}
}

// set to the longest delay..
public void HideMoveObjects() {


	// The alert references may point at either the swipe or the timer alert. Whichever is current
	// is the one hidden.
	LeanTween.cancel(moveCountDisplayObject);
	LeanTween.cancel(moveLabelDisplayObject);
	LeanTween.cancel(alertRef);
	LeanTween.cancel(rippleRef);

	LeanTween.moveX(moveCountDisplayObject, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack);
	LeanTween.moveX(moveLabelDisplayObject, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack);
	LeanTween.moveX(alertRef, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack);
	LeanTween.moveX(rippleRef, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack);

	// LeanTween the z out rather than actually move until done..
	LeanTween.moveZ(moveCountDisplayObject, wC.hidden.z,0.1f).setDelay(0.5f);
	LeanTween.moveZ(moveLabelDisplayObject, wC.hidden.z,0.1f).setDelay(0.5f);
	LeanTween.moveZ(alertRef, wC.hidden.z,0.1f).setDelay(0.5f);
	LeanTween.moveZ(rippleRef, wC.hidden.z,0.1f).setDelay(0.5f);
}


/// <summary>
/// Blows the current alert up to 3x while fading it out. It is then parked at z -101 with alpha
/// restored, so the next use starts opaque.
/// </summary>
public void ExplodeBonus() {
	// stop alert and expand 
	Vector3 origScale = alertRef.transform.localScale;
	origScale *= 3;
	

	LeanTween.cancel(alertRef);
	LeanTween.cancel(rippleRef);


	LeanTween.scale(alertRef, origScale, 0.5f).setEase(LeanTweenType.easeOutQuad);
	LeanTween.scale(rippleRef, origScale, 0.5f).setEase(LeanTweenType.easeOutQuad);

	LeanTween.alpha(alertRef, 0, 0.5f).setEase(LeanTweenType.easeOutQuad);
	LeanTween.alpha(rippleRef, 0, 0.5f).setEase(LeanTweenType.easeOutQuad);

	LeanTween.moveZ(alertRef, -101, 0.01f).setDelay(0.5f);
	LeanTween.moveZ(rippleRef, -101, 0.01f).setDelay(0.5f);
	LeanTween.alpha(alertRef, 1, 0.01f).setDelay(0.5f);
	LeanTween.alpha(rippleRef, 1, 0.01f).setDelay(0.5f);
}

public void HideTimerObjects() {

	LeanTween.cancel(moveCountDisplayObject);
	LeanTween.cancel(alertRef);
	LeanTween.cancel(rippleRef);
	LeanTween.moveX(moveCountDisplayObject, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack);
	LeanTween.moveX(alertRef, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack);
	LeanTween.moveX(rippleRef, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack);

	LeanTween.moveZ(moveCountDisplayObject, wC.hidden.z,0.1f).setDelay(0.5f);
	LeanTween.moveZ(alertRef, wC.hidden.z,0.1f).setDelay(0.5f);
	LeanTween.moveZ(rippleRef, wC.hidden.z,0.1f).setDelay(0.5f);
}




public void HidePauseButton() {
	iTween.ScaleTo(pauseDisplayObject, iTween.Hash("x",0, "y",0,"Time", 0.5f));
}

public void HideOperators() {

	int i;

	for (i=0; i<lM.numOperators; i++) {

// iTween can't move an object that is rotated, so rather than move it, scale it

		iTween.ScaleTo(operatorDisplayObjects[i], iTween.Hash("x",0, "y",0,"Time", 0.5f));

	}
}

public void HidePowerOp() {	int i;
	for (i=0; i<lM.numPowerOps; i++) {
		iTween.ScaleTo(powerOpDisplayObjects[i], iTween.Hash("x",0, "y",0,"Time", 0.5f));
	}
}

public void HideRedo() {
		iTween.ScaleTo(redoDisplayObject, iTween.Hash("x",0, "y",0,"Time", 0.5f));
}





/// <summary>
/// Shrinks away a spent operator and moves the selection to the next active one. Returns 4 when
/// only power ops are left.
/// </summary>
public int UnDisplayOperator(int opSelected) {
	// aim for the left...scale the ones right...
	iTween.ScaleTo(operatorDisplayObjects[opSelected].transform.FindChild("OpButton").gameObject, iTween.Hash("x",0, "y",0, "Time",0.5f));
	iTween.ScaleTo(operatorDisplayObjects[opSelected].transform.FindChild("OpSymbol").gameObject, iTween.Hash("x",0, "y",0, "Time",0.5f));

	int tempInt = lM.FindDefaultActiveOperator(opSelected);
	// 4 is the power-op value for the current operator, so the first active power op becomes
	// current.
	if (tempInt == -1 && lP.NumPowerOpsLeft() > 0) {	// no more regular operators, but some power ops..
		tempInt = 4;
		lP.currentPowerOp = lM.FindDefaultActivePowerOp();
	}
	else {
		UpdateSelectedOperatorDisplay(tempInt);
	}
	return(tempInt);
}






/// <summary>
/// Reattaches the loose score parts so they move down with the board. New score updates are ignored
/// from here on.
/// </summary>
public void HideScore() {

	//adjust the score line down...
	scoreProgress.transform.parent = scoreBoardDisplayObject.transform;
	scoreProgressEnd.transform.parent = scoreBoardDisplayObject.transform;
	scoreDisplayObject.transform.parent = scoreBoardDisplayObject.transform;

	iTween.MoveBy(scoreBoardDisplayObject, iTween.Hash("y",-(wC.worldHeight/8), "time",0.5f, "easetype",iTween.EaseType.linear));
	scoreBoardIsDisplayed = false;
}

/// <summary>
/// While the bar is filling, lights and punches each badge the first time the fill end passes its
/// threshold. It uses the same points-to-width rule as DisplayScore.
/// </summary>
void Update() {

		if (isScoring) {
			if (!sprungOneStar) {
				if (scoreProgressEnd.transform.position.x >= (lM.cGradeScore *(wC.worldWidth/(aScore/0.75f)) - (wC.worldWidth/2f))) {

					sM.PlayEffect(SoundManager.ReachGrade);
					oneStarDisplayObject.GetComponent<Renderer>().material.mainTexture = cBadge;
			
					// move it towards the screen for effect
					Vector3 origObj = oneStarDisplayObject.transform.localPosition;
					// Moves the lit badge 0.2 toward the camera so it draws above the line.
					origObj.z -= 0.2f;
					oneStarDisplayObject.transform.localPosition = origObj;
				
					iTween.PunchScale(oneStarDisplayObject, iTween.Hash("x",oneStarDisplayObject.transform.localScale.x*1.5f, 
																		"y",oneStarDisplayObject.transform.localScale.y*1.5f, "Time",0.75f));
					sprungOneStar = true;
				}
			}		
			if (!sprungTwoStar) {
				if (scoreProgressEnd.transform.position.x >= (bScore *(wC.worldWidth/(aScore/0.75f))  - (wC.worldWidth/2f))) {

					sM.PlayEffect(SoundManager.ReachGrade);
					// move it towards the screen for effect
					Vector3 origObj = twoStarDisplayObject.transform.localPosition;
					origObj.z -= 0.2f;
					twoStarDisplayObject.transform.localPosition = origObj;
					twoStarDisplayObject.GetComponent<Renderer>().material.mainTexture = bBadge;
				
					iTween.PunchScale(twoStarDisplayObject, iTween.Hash("x",twoStarDisplayObject.transform.localScale.x*1.5f, 
																		"y",twoStarDisplayObject.transform.localScale.y*1.5f, "Time",0.75f));
					sprungTwoStar = true;
				}
			}		
			if (!sprungThreeStar) {
				if (scoreProgressEnd.transform.position.x >= (aScore * (wC.worldWidth/(aScore/0.75f)) - (wC.worldWidth/2f))) {

					sM.PlayEffect(SoundManager.ReachGrade);
					// move it towards the screen for effect
					Vector3 origObj = threeStarDisplayObject.transform.localPosition;
					origObj.z -= 0.2f;
					threeStarDisplayObject.transform.localPosition = origObj;
					threeStarDisplayObject.GetComponent<Renderer>().material.mainTexture = aBadge;
				
					iTween.PunchScale(threeStarDisplayObject, iTween.Hash("x",threeStarDisplayObject.transform.localScale.x*1.5f, 
																		"y",threeStarDisplayObject.transform.localScale.y*1.5f, "Time",0.75f));
					sprungThreeStar = true;
				}
			}		
		} 
}
}
