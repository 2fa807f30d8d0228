/*
 * Runs a custom free-play settings page where the player ticks the allowed difficulties, challenge
 * types, number ranges, operators, limits and exploder blocks, then builds a random level from
 * those ticks and keeps it for replay. Awake and Start load the tick arrays from PlayerPrefs, tick
 * a default in any group left empty, instantiate the page and tag each tick box with its index,
 * then LoadCustomLevel restores the last generated level. Each Toggle method flips one tick,
 * undoes or adjusts linked ticks to keep the combination valid, redraws through the matching Set
 * method and saves the array. CreateCustomLevel picks at random among the ticked options, drives
 * the LevelManager to build the level, and copies the result into fields and PlayerPrefs.
 * RestoreCustomLevel later writes those fields back into the LevelManager, and a
 * challengeTypeChosen of -1 marks that no usable level is held.
 */
using UnityEngine;
using System.Collections;

public class CustomFreeplay : MonoBehaviour
{

	WorldCoords wC;
	TextManager tM;
	ScreenEffects sE;
	LevelManager lM;
	GameObject customFreePlayDisplayObject;

	Texture2D tickBoxTicked, tickBoxUnTicked;
	public Texture2D customFreeplayIcon;

	//the buttons
	//0=easy, 1=medium, 2=hard
	GameObject[] difficultyButtons;
	//0-2=values, 3=captures, 4=targets, 5=collections
	GameObject[] challengeButtons;
	//0=1-9,1=10-99
	GameObject[] sizeValueButtons;
	//0=+,1=-,2=*,3=/,4=no operator
	GameObject[] opButtons;
	//0=swipe limited, 1=timed
	GameObject[] constraintButtons;
	//0=none, 1=exploder, 2=maybe exploder
	GameObject explosionButton;

	//which buttons are ticked
	bool[] difficulty;
	/// <summary>
	/// Tick state per group, indexed as in the button comments above; Start and the Toggle methods
	/// keep at least one tick in each group, except sizes, which are only held to one tick while a
	/// value challenge is ticked.
	/// </summary>
	bool[] challengeType;
	bool[] numValues;
	bool[] sizeValues;
	bool[] ops;
	bool[] constraint;
	/// <summary>
	/// Cycled 0, 1, 2 by ToggleExploder; "always" (1) is pushed onto 1-9 values, and with only
	/// 10-99 ticked any exploder setting is forced back to 0.
	/// </summary>
	int exploding;

	/// <summary>
	/// -1 means no usable saved level; LoadCustomLevel sets it when any stored piece is missing,
	/// and SetPlayButtons then offers no replay.
	/// </summary>
	public int challengeTypeChosen;		//0-2=values,3=capture,4=target+capture,5=collect

	public int difficultyChosen;	//0=easy,1=medium,2=hard

	/// <summary>
	/// Copy of the last generated level, filled by CreateCustomLevel or LoadCustomLevel and pushed
	/// back into the LevelManager by RestoreCustomLevel.
	/// </summary>
	int levelWidth;
	int levelHeight;
	int[,] levelMap;
	int numCaptures;
	int[,] challengeNum;
	int maxMoves;
	int timer;
	int numNums;

	/// <summary>
	/// -1 when the operator was put into the level, 0 when not; LoadCustomLevel uses -2 as its
	/// missing marker because -1 is a real saved value.
	/// </summary>
	int operatorAdd;
	int operatorSub;
	int operatorMul;
	int operatorDiv;

	public int availableAtLevel;

	public bool isAvailable;
	public bool isBought;
	public bool seenCustom;

	void Awake()
	{
		// Scene objects found once and used later without null checks, so each must be present in
		// the scene.
		wC = (WorldCoords)FindObjectOfType (typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType (typeof(TextManager));
		sE = (ScreenEffects)FindObjectOfType (typeof(ScreenEffects));
		lM = (LevelManager)FindObjectOfType (typeof(LevelManager));

		tickBoxTicked = Resources.Load<Texture2D> ("CUSTOM/TickBoxTicked");
		tickBoxUnTicked = Resources.Load<Texture2D> ("CUSTOM/TickBoxUnTicked");
		customFreeplayIcon = (Texture2D)Resources.Load ("CUSTOM/CustomFreeplay", typeof(Texture2D));

		// Sized here, before Start calls LoadCustomLevel, because both LoadCustomLevel and
		// CreateCustomLevel write into its 3 rows of 2 without allocating it.
		challengeNum = new int[3, 2];
		// Read here, not in Start: CustomPerformance reads it in its Awake
		isBought = PlayerPrefsX.GetBool ("customIsBought", false);
	}

	// Use this for initialization
	void Start () {

		// When a stored group has no tick, a default is ticked, so the random picks in
		// CreateCustomLevel, which loop until they land on a ticked entry, have one to find.
		difficulty = PlayerPrefsX.GetBoolArray ("customDifficulty", false, 3);
		if (!(difficulty [0] || difficulty [1] || difficulty [2]))
		 {
			difficulty[0]=true;	
		}
		
		challengeType = PlayerPrefsX.GetBoolArray ("customChallengeType", false, 6);
		if (!(challengeType [0] || challengeType [1] || challengeType [2] || challengeType [3] || challengeType [4] || challengeType [5]))
		 {
			challengeType[0]=true;	//start with only values challenges ticked
		}

		sizeValues = PlayerPrefsX.GetBoolArray ("customSizeValues", false, 2);
		if (!(sizeValues [0] || sizeValues [1]))
		 {
			sizeValues[0]=true;	
		}

		ops = PlayerPrefsX.GetBoolArray ("customOps", false, 5);
		if (!(ops [0] || ops [1] || ops [2] || ops [3] || ops [4]))
		 {
			ops[0]=ops[1]=true;	//start with only + and - ticked
		}

		constraint = PlayerPrefsX.GetBoolArray ("customConstraint", false, 2);
		if (!(constraint [0] || constraint [1]))
		 {
			constraint[0]=true;	//start with only swipe limited ticked
		}

		exploding = PlayerPrefs.GetInt ("customExploding", 0);

		//set up buttsons on the UI
		customFreePlayDisplayObject = Instantiate(Resources.Load("CUSTOM/CustomFreePlay", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight (customFreePlayDisplayObject, wC.worldHeight * 0.95f);

		//0=easy, 1=medium, 2=hard
		difficultyButtons=new GameObject[3];
		difficultyButtons[0]=customFreePlayDisplayObject.transform.FindChild ("TickBoxEasy").gameObject;
		difficultyButtons[1]=customFreePlayDisplayObject.transform.FindChild ("TickBoxMedium").gameObject;
		difficultyButtons[2]=customFreePlayDisplayObject.transform.FindChild ("TickBoxHard").gameObject;
		// Each box's component is given the index that the matching Toggle method here takes.
		difficultyButtons[0].GetComponent<DifficultyButton>().num=0;
		difficultyButtons[1].GetComponent<DifficultyButton>().num=1;
		difficultyButtons[2].GetComponent<DifficultyButton>().num=2;

		challengeButtons=new GameObject[6];
		challengeButtons[0]=customFreePlayDisplayObject.transform.FindChild ("TickBoxValue1").gameObject;
		challengeButtons[1]=customFreePlayDisplayObject.transform.FindChild ("TickBoxValue2").gameObject;
		challengeButtons[2]=customFreePlayDisplayObject.transform.FindChild ("TickBoxValue3").gameObject;
		challengeButtons[3]=customFreePlayDisplayObject.transform.FindChild ("TickBoxCapture").gameObject;
		challengeButtons[4]=customFreePlayDisplayObject.transform.FindChild ("TickBoxX").gameObject;
		challengeButtons[5]=customFreePlayDisplayObject.transform.FindChild ("TickBoxCollect").gameObject;
		for(int c=0;c<6;c++)
		{
			challengeButtons[c].GetComponent<ChallengeTypeButton>().num=c;
		}
		
		sizeValueButtons=new GameObject[2];
		sizeValueButtons[0]=customFreePlayDisplayObject.transform.FindChild ("TickBox1-9").gameObject;
		sizeValueButtons[1]=customFreePlayDisplayObject.transform.FindChild ("TickBox10-99").gameObject;
		sizeValueButtons[0].GetComponent<SizeValueButton>().num=0;
		sizeValueButtons[1].GetComponent<SizeValueButton>().num=1;

		opButtons=new GameObject[5];
		for(int o=0;o<5;o++)
		{
			// Operator boxes are named TickBoxOp0 to TickBoxOp4, so the name is built from the
			// index.
			opButtons[o]=customFreePlayDisplayObject.transform.FindChild ("TickBoxOp"+o.ToString()).gameObject;
			opButtons[o].GetComponent<OperatorButton>().num=o;
		}

		constraintButtons=new GameObject[2];
		constraintButtons[0]=customFreePlayDisplayObject.transform.FindChild ("TickBoxSwipe").gameObject;
		constraintButtons[1]=customFreePlayDisplayObject.transform.FindChild ("TickBoxTimed").gameObject;
		constraintButtons[0].GetComponent<ConstraintButton>().num=0;
		constraintButtons[1].GetComponent<ConstraintButton>().num=1;

		explosionButton=customFreePlayDisplayObject.transform.FindChild ("TickBoxBlocks").gameObject;

		availableAtLevel = 26;

		isAvailable = PlayerPrefsX.GetBool ("customIsAvailable", false);
		seenCustom = PlayerPrefsX.GetBool ("customSeenCustom", false);

		// Restores the previous level now, so SetPlayButtons can offer Replay the first time the
		// page is shown.
		LoadCustomLevel ();
	}

	/// <summary>
	/// Rebuilds the last generated level from PlayerPrefs, checking each stored piece against its
	/// missing marker and giving up with challengeTypeChosen = -1 at the first one absent.
	/// </summary>
	public void LoadCustomLevel()
	{
		challengeTypeChosen = PlayerPrefs.GetInt ("customTypeChosen", -1);
		if (challengeTypeChosen == -1) {
						//we never had a custom freeplay level
						return;
		} else {
						difficultyChosen = PlayerPrefs.GetInt ("customDifficultyChosen", -1);
						levelWidth = PlayerPrefs.GetInt ("customLevelWidth", -1);
						levelHeight = PlayerPrefs.GetInt ("customLevelHeight", -1);
						// Fields read before a failed check stay filled, but the -1 stops them
						// being treated as a level.
						if (levelWidth == -1 || levelHeight == -1 || difficultyChosen == -1) {
								challengeTypeChosen = -1;
								return;
						}

						//restore arrays etc.
						int[] levelMapArray = PlayerPrefsX.GetIntArray ("customMap", 5, levelWidth * levelHeight);
						if (levelMapArray [0] == 5) {
								challengeTypeChosen = -1;
								return;
						}
						levelMap = new int[levelWidth, levelHeight];

						// Cells are unpacked x-outer, y-inner, matching how CreateCustomLevel
						// packed them: with height 4, cell (1,2) comes from index 1*4+2 = 6.
						int count = 0;
						for (int x = 0; x < levelWidth; x++) {
								for (int y = 0; y < levelHeight; y++) {
										levelMap [x, y] = levelMapArray [count++];
								}
						}

						numCaptures = PlayerPrefs.GetInt ("customNumCaptures", -1);
						maxMoves = PlayerPrefs.GetInt ("customMaxMoves", -1);
						timer = PlayerPrefs.GetInt ("customTimer", -1);
						numNums = PlayerPrefs.GetInt ("customNumNums", -1);
						if (numCaptures == -1 || maxMoves == -1 || timer == -1 || numNums == -1) {
								challengeTypeChosen = -1;
								return;
						}

						operatorAdd = PlayerPrefs.GetInt ("customOperatorAdd", -2);
						operatorSub = PlayerPrefs.GetInt ("customOperatorSub", -2);
						operatorDiv = PlayerPrefs.GetInt ("customOperatorDiv", -2);
						operatorMul = PlayerPrefs.GetInt ("customOperatorMul", -2);
						if (operatorAdd == -2 || operatorSub == -2 || operatorDiv == -2 || operatorMul == -2) {
								challengeTypeChosen = -1;
								return;
						}

						int[] challengeArray = PlayerPrefsX.GetIntArray ("customChallengeNums", -1, 6);
						if (challengeArray [0] == -1) {
								challengeTypeChosen = -1;
								return;
						}
						// Flat index r*2+c, so row 1 column 1 comes from index 3, the same order
						// CreateCustomLevel used.
						count = 0;
						for (int r = 0; r < 3; r++) {
								for (int c = 0; c < 2; c++) {
										challengeNum [r, c] = challengeArray [count++];						
								}
						}
				}
	}

	/// <summary>
	/// Locks the wall scroll, darkens the screen, redraws every tick box from the current arrays,
	/// then slides the page in from one world width left of centre to x = 0 over 0.25 s.
	/// </summary>
	public void DisplayCustomPlayPage()
	{
		//stop background sliding
		WallManager wM = (WallManager)FindObjectOfType (typeof(WallManager));
		wM.canBeScrolled = false;

		//darken background
		sE.SetDarkDepth (0.26f);
		sE.DarkenScreen ();

		SetCustomPlayDialogue ();

		// Placed at the camera's height so the page lines up with the current view.
		customFreePlayDisplayObject.transform.position = new Vector3 (-wC.worldWidth, Camera.main.transform.position.y, 0.25f);
		LeanTween.moveLocalX (customFreePlayDisplayObject, 0f, 0.25f).setEase (LeanTweenType.easeOutQuad);

		// The seen flag is written only the first time, so later openings do no save.
		if (!seenCustom) {
			seenCustom=true;
			PlayerPrefsX.SetBool ("customSeenCustom",seenCustom);
		}
		
	}

	/// <summary>
	/// Redraws every group; SetSizeValues also looks at challengeType, so the order of calls does
	/// not change the result.
	/// </summary>
	void SetCustomPlayDialogue()
	{
		SetDifficulty ();
		SetSizeValues ();
		SetChallenge ();
		SetOperators ();
		SetConstraint ();
		SetPlayButtons ();
		SetExploder ();
	}

	/// <summary>
	/// Chooses the two play buttons' labels and look: Info/Buy when not bought; when bought,
	/// New/Replay with Replay greyed if no level is held or the last game at that difficulty was
	/// won; otherwise Replay is shown green and playable.
	/// </summary>
	void SetPlayButtons()
	{
		CustomPerformance cP = (CustomPerformance)FindObjectOfType (typeof(CustomPerformance));
		NumbersGameMain nGM = (NumbersGameMain)FindObjectOfType (typeof(NumbersGameMain));
		Color white = Color.white;
		Color grey = new Color (0.647058824f, 0.666666667f, 0.768627451f);

		GameObject buttonRePlay = customFreePlayDisplayObject.transform.FindChild ("ButtonRePlay").gameObject;
		GameObject buttonNew = customFreePlayDisplayObject.transform.FindChild ("ButtonNew").gameObject;
		
		if (!isBought) {
						//show info and buy buttons
						buttonRePlay.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text = "Info";
						buttonNew.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text = "Buy";
						buttonRePlay.GetComponent<Renderer> ().material.mainTexture = nGM.buttonGreen;
						buttonRePlay.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().color = white;
				} else {
						//have bought version - have played level or not ?
						if (challengeTypeChosen == -1 || cP.lastGameWon (difficultyChosen)) {
								//play version or play last has been played  -make them new / replay
								buttonNew.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text = "New";
								buttonRePlay.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text = "Replay";
								buttonRePlay.GetComponent<Renderer> ().material.mainTexture = nGM.buttonInactive;
								buttonRePlay.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().color = grey;
				} else {
								//make sure next button is playable
								buttonRePlay.GetComponent<Renderer> ().material.mainTexture = nGM.buttonGreen;
								buttonRePlay.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().color = white;
						}
				}
	}

	/// <summary>
	/// Flips one difficulty; unticking the last one is undone at once, with nothing redrawn or
	/// saved.
	/// </summary>
	public void ToggleDifficulty(int d)
	{
		difficulty [d] = !difficulty [d];
		if (!(difficulty [0] || difficulty [1] || difficulty [2]))
		 {
			difficulty[d]=!difficulty[d];
			return;	
		}

		//sizevalues 10-99 with medium or hard need multiply allowed
		if (d==1 || d==2) {
						//medium or hard
						if (difficulty [d]) {
								// Ticking medium or hard while 10-99 is ticked also ticks
								// multiply, e.g. easy + 10-99 ticked, then clicking hard turns
								// ops[2] on.
								if (sizeValues [1]) {
										//values 10-99 currently selected and now wanting to allow this difficulty too
										if (!ops [2]) {
												//mult not currenty allowed so allow it
												ops [2] = true;
												SetOperators ();
										}
								}
						}
						
				}
		// Redrawn and saved only after the multiply rule, so the stored arrays agree with what is
		// shown.
		SetDifficulty ();

		PlayerPrefsX.SetBoolArray ("customDifficulty", difficulty);
	}

	void SetDifficulty()
	{
		for (int d=0; d<3; d++) {
						if (difficulty [d]) {
								difficultyButtons [d].GetComponent<Renderer> ().material.mainTexture = tickBoxTicked;
								SetAlphaOnChildren (difficultyButtons [d], 1f);
						} else {
								difficultyButtons [d].GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
								SetAlphaOnChildren (difficultyButtons [d], 0.25f);
						}
				}
	}

	/// <summary>
	/// Sets the alpha of each direct child's material colour, 1 for ticked and 0.25 for unticked;
	/// every child needs a Renderer.
	/// </summary>
	void SetAlphaOnChildren(GameObject g, float alpha)
	{
		int c = g.transform.childCount;
		Color col;
		GameObject child;
		for (int a=0; a<c; a++) {
			child=g.transform.GetChild(a).gameObject;
			col=child.transform.GetComponent<Renderer>().material.color;
			col.a=alpha;
			child.transform.GetComponent<Renderer>().material.color=col;
				}
	}

	/// <summary>
	/// Flips one challenge type and undoes the change if no type would stay ticked.
	/// </summary>
	public void ToggleChallenge(int c)
	{
		challengeType [c] = !challengeType [c];
		if (!(challengeType [0] || challengeType [1] || challengeType [2] || challengeType [3] || challengeType [4] || challengeType [5])) {
						challengeType [c] = !challengeType [c];
						return;
				}

		// For value types, size boxes are shown from sizeValues or blanked; blanking only changes
		// the look, so the size ticks come back when a value challenge is ticked again.
		SetChallenge ();
		if (c < 3) {
						//value clicked - if any are ticked allow sizevalues to be ticked with kickback at the start to make sure they can be
						if (challengeType [0] || challengeType [1] || challengeType [2]) {
								//let size values be ticked
								SetSizeValues ();
						} else {
								//block size values
								BlankSizeValues ();
						}
				}

		PlayerPrefsX.SetBoolArray ("customChallengeType", challengeType);
	}

	void SetChallenge()
	{
		for (int c=0; c<6; c++) {
						if (challengeType [c]) {
								challengeButtons [c].GetComponent<Renderer> ().material.mainTexture = tickBoxTicked;
								SetAlphaOnChildren (challengeButtons [c], 1f);
						} else {
								challengeButtons [c].GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
								SetAlphaOnChildren (challengeButtons [c], 0.25f);
						}
				}
	}

	/// <summary>
	/// Draws both size boxes as unticked without touching sizeValues.
	/// </summary>
	void BlankSizeValues()
	{
		sizeValueButtons [0].GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
		SetAlphaOnChildren (sizeValueButtons [0], 0.25f);
		sizeValueButtons [1].GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
		SetAlphaOnChildren (sizeValueButtons [1], 0.25f);
	}

	/// <summary>
	/// Flips one size range, keeping at least one ticked while value challenges are on, and keeps
	/// multiply and the exploder setting in step with 10-99.
	/// </summary>
	public void ToggleSizeValue(int v)
	{
		sizeValues [v] = !sizeValues [v];
		// With a value challenge ticked, unticking the last size range is put back and nothing
		// else runs.
		if ((challengeType [0] || challengeType [1] || challengeType [2])) {
						if (!(sizeValues [0] || sizeValues [1])) {
								//fall back because thed wont let one be tickec
								sizeValues [v] = true;
								return;
						}
				}

		// With no value challenge ticked, the click ticks value challenge 1 and the flip is
		// reversed, so the size ticks stay as they were: 1-9 ticked, clicking 1-9 leaves it ticked
		// and ticks challengeType[0].
		if (!(challengeType [0] || challengeType [1] || challengeType [2])) {
						//value challenges not ticked so tick them because sizevalues were clicked
						ToggleChallenge(0);
						sizeValues [v] = !sizeValues [v];
				}

		//sizevalue 10-99 selected -enable mult - dont bother disabling others
		if (v == 1 && sizeValues [v]) {
						// Mirrors ToggleDifficulty: 10-99 with medium or hard ticked turns
						// multiply on; unticking 10-99 leaves multiply alone.
						if (difficulty [1] || difficulty [2]) {
								//either medium or hard selected + 10-99 selected - allow multiply
								if (!ops [2]) {
										ops [2] = true;
										SetOperators ();
								}
						}
				}

		//enforce maybe or always explosions in order to have at least one allowed
		if (sizeValues [1] && !sizeValues [0] && exploding > 0) {
						//no exploders selected
						exploding = 0;
						// Only 10-99 ticked, so any exploder setting drops to none, in line with
						// CreateCustomLevel skipping "maybe" exploders for big numbers.
						SetExploder ();
				}
		// With 1-9 also ticked, "always" becomes "maybe", e.g. 1-9 ticked, always set, clicking
		// 10-99 gives exploding 2.
		if (sizeValues [v] && sizeValues [0] && exploding == 1) {
						//both values selected and set to always
						exploding = 2;
						SetExploder ();
				}
		SetSizeValues ();
		PlayerPrefsX.SetBoolArray ("customSizeValues", sizeValues);
	}

	/// <summary>
	/// A ticked range is drawn ticked only while some value challenge is ticked, since sizes have
	/// no effect on the other challenge types.
	/// </summary>
	public void SetSizeValues()
	{
		for (int v=0; v<2; v++) {
						if (sizeValues [v]) {
								if ((challengeType [0] || challengeType [1] || challengeType [2])) {
										//only show if we can actually have it
										sizeValueButtons [v].GetComponent<Renderer> ().material.mainTexture = tickBoxTicked;
										SetAlphaOnChildren (sizeValueButtons [v], 1f);
								} else {
										sizeValueButtons [v].GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
										SetAlphaOnChildren (sizeValueButtons [v], 0.25f);
								}
						} else {
								sizeValueButtons [v].GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
								SetAlphaOnChildren (sizeValueButtons [v], 0.25f);
						}
				}
	}

	void SetOperators()
	{
		for (int o=0; o<5; o++) {
			if ( ops[o]) {
				opButtons[o].GetComponent<Renderer>().material.mainTexture=tickBoxTicked;
				SetAlphaOnChildren(opButtons[o],1f);
			}
			else {
				opButtons[o].GetComponent<Renderer>().material.mainTexture=tickBoxUnTicked;
				SetAlphaOnChildren(opButtons[o],0.25f);
			}
		}
	}

	/// <summary>
	/// Flips one operator; unticking the last one is turned back on and the method carries on, so
	/// redraw and save still happen.
	/// </summary>
	public void ToggleOperators(int op)
	{
		ops [op] = !ops [op];
		if (!(ops [0] || ops [1] || ops [2] || ops [3] || ops [4])) {
						//no allowed operators chosen - turn back on
						ops [op] = true;
				}

		//enforce no mult if hard or mediun clicked and 10-99 is selected
		if (op == 2 && (!ops[op])) {
						//multiply clicked
						if (difficulty [1] || difficulty [2]) {
								//hard or medium is ticked
								if (sizeValues [1]) {
										//10-99 is ticked - we've unticked multiple so swop values '10-99' for '1-9'
										sizeValues [1] = false;
										// Unticking multiply with medium or hard and 10-99 ticked
										// moves the size tick from 10-99 to 1-9, the reverse of
										// the multiply rule in ToggleDifficulty and
										// ToggleSizeValue.
										sizeValues [0] = true;
										SetSizeValues ();
								}
						}
				}
		
		SetOperators ();

		PlayerPrefsX.SetBoolArray ("customOps", ops);
	}


	/// <summary>
	/// Flips one limit, swipes or timer, undoing it if neither would stay ticked.
	/// </summary>
	public void ToggleConstraint(int n)
	{
		constraint [n] = !constraint [n];
		if (!(constraint [0] || constraint [1])) {
						constraint [n] = !constraint [n];
						return;
				}
		SetConstraint ();
		
		PlayerPrefsX.SetBoolArray ("customConstraint", constraint);
	}

	void SetConstraint()
	{
		for (int c=0; c<2; c++) {
						if (constraint [c]) {
								constraintButtons [c].GetComponent<Renderer> ().material.mainTexture = tickBoxTicked;
								SetAlphaOnChildren (constraintButtons [c], 1f);
						} else {
								constraintButtons [c].GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
								SetAlphaOnChildren (constraintButtons [c], 0.25f);
						}
				}
	}

	/// <summary>
	/// Steps 0 -&gt; 1 -&gt; 2 -&gt; 0; reaching "always" with only 10-99 ticked moves sizes to
	/// 1-9.
	/// </summary>
	public void ToggleExploder()
	{
		exploding++;
		if (exploding > 2)
						exploding = 0;
		
		//always exploding - as long as selected values are not only 10-99, else auto set it to 1-9
		if (exploding == 1) {
						//always explode
						if (sizeValues [1] && !sizeValues [0]) {
								//moving to always explode - need to do some kickbacks to make sure values are okay..
								//10-99 selected but not 1-9 - shift it to 1-9
								sizeValues [1] = false;
								sizeValues [0] = true;
								SetSizeValues ();
						}
				}

		PlayerPrefs.SetInt ("customExploding", exploding);
		SetExploder ();
	}

	/// <summary>
	/// Shows the tick, alpha and label for the three exploder settings; "always" and "maybe" both
	/// use the ticked box.
	/// </summary>
	void SetExploder()
	{
		if (exploding == 0) {
						explosionButton.GetComponent<Renderer> ().material.mainTexture = tickBoxUnTicked;
						SetAlphaOnChildren (explosionButton, 0.25f);
						explosionButton.transform.FindChild ("Text").GetComponent<TextMesh> ().text = "No Exploders";
						
				}
		if (exploding == 1) {
						explosionButton.GetComponent<Renderer> ().material.mainTexture = tickBoxTicked;
						SetAlphaOnChildren (explosionButton, 1f);
						explosionButton.transform.FindChild ("Text").GetComponent<TextMesh> ().text = "Always Exploders";
				}
		if (exploding == 2) {
						explosionButton.GetComponent<Renderer> ().material.mainTexture = tickBoxTicked;
						SetAlphaOnChildren (explosionButton, 1f);
						explosionButton.transform.FindChild ("Text").GetComponent<TextMesh> ().text = "Maybe Exploders";
				}
	}

	/// <summary>
	/// Slides the page right off screen but leaves the darkening and the locked wall scroll in
	/// place.
	/// </summary>
	public void HideCustomFreePlayPage()
	{
		LeanTween.moveLocalX (customFreePlayDisplayObject, wC.worldWidth, 0.2f).setEase (LeanTweenType.easeInQuad);
	}

	/// <summary>
	/// Restores the default darkening, slides the page off, and on completion PageGone parks it and
	/// unlocks scrolling.
	/// </summary>
	public void RemoveCustomFreePlayPage()
	{
		sE.SetDarkDepthDefault ();
		LeanTween.moveLocalX (customFreePlayDisplayObject, wC.worldWidth, 0.2f).setEase (LeanTweenType.easeInQuad).setOnComplete(PageGone);
	}

	void PageGone()
	{
		WallManager wM=(WallManager)FindObjectOfType(typeof(WallManager));
		customFreePlayDisplayObject.transform.position = wC.hidden;
		wM.AllowScrolling ();
	}

	/// <summary>
	/// After this the page object is gone, and the Set and Toggle methods would have no boxes to
	/// draw on.
	/// </summary>
	public void DestroyCustomFreePlayPage()
	{
		Destroy(customFreePlayDisplayObject);
	}

	/// <summary>
	/// Coroutine that builds and saves a random level from the ticks, then, when the operators lack
	/// an increaser or decreaser, waits for the player's answer to a warning.
	/// </summary>
	public IEnumerator CreateCustomLevel()
	{
		int numVals=0;
		bool bigNum = false;
		bool haveAnIncreaser = false;
		bool haveADecreaser = false;

		//what difficulty
		do{
			// Redraws until the pick is ticked: with easy and hard ticked, a 1 is drawn again and
			// a 0 or 2 is kept.
			difficultyChosen = Random.Range (0, 3);
		}
		while(!difficulty[difficultyChosen]);

		PlayerPrefs.SetInt ("customDifficultyChosen",difficultyChosen);

		//what challenge type
		do {
						challengeTypeChosen = Random.Range (0, 6);
				} while(!challengeType [challengeTypeChosen]);
		PlayerPrefs.SetInt ("customTypeChosen", challengeTypeChosen);

		if (challengeTypeChosen < 3) {
			// The number of values is picked among ticked value types apart from the type chosen
			// above, so types 0 and 2 ticked can give type 0 with numVals 3.
			do{
				numVals=Random.Range(1,4);
			}
			while(!challengeType[(numVals-1)]);


			//which value range
			//exploders can follow whatever is ticked
					do{
						// 0 means 1-9 and 1 means 10-99; unticked ranges are retried, and this
						// relies on at least one range being ticked.
						int which=Random.Range(0,2);//pick one of the number ranges
						if (!sizeValues[which]){
							//keep trying if option isnt ticked
							continue;
						}
						if(which==0){
							bigNum=false;
						}
						else{
							bigNum=true;			//true if big numbers selected
						}
							break;
					}while(true);
		}

		if (challengeTypeChosen < 3) {

						lM.MakeRandomValueChallenge (numVals, difficultyChosen, bigNum,true);
						
				}
		if (challengeTypeChosen == 3) {
						lM.MakeRandomCaptureChallenge (difficultyChosen);
				}
		// Type 4 is a capture challenge that is then made targeted.
		if (challengeTypeChosen == 4) {
						lM.MakeRandomCaptureChallenge (difficultyChosen);
						lM.MakeLevelTargetted (difficultyChosen);
				}
		if (challengeTypeChosen == 5) {
						lM.MakeRandomCollectChallenge (difficultyChosen);
				}

		bool addExploders = false;
		if (exploding == 1)			//definite exploding
						addExploders = true;
		// "Maybe" adds exploders half the time and only for small numbers; big-number levels get
		// none.
		if (exploding == 2) {
			//maybe - sometimes
			if (!bigNum) {
				//maybe has already been kicked back if values are 10-99
				if (Random.Range (0, 2) == 0){
					addExploders = true;
				}
			}
		} 

		if (addExploders) {
			 lM.MakeLevelBlocked (difficultyChosen);
		}


		//SET DATA ON CUSTOM LEVEL

		levelWidth = lM.levelWidth;
		levelHeight = lM.levelHeight;
		PlayerPrefs.SetInt ("customLevelWidth", levelWidth);
		PlayerPrefs.SetInt ("customLevelHeight", levelHeight);
		
		//map
		levelMap = new int[lM.levelWidth, lM.levelHeight];
		// Packed x-outer, y-inner, the order LoadCustomLevel unpacks.
		int[] levelMapArray=new int[lM.levelWidth * lM.levelHeight];	//used for PlayerPrefsX
		int count = 0;
		for (int x=0; x<levelWidth; x++) {
			for (int y=0; y<levelHeight; y++) {
				levelMap[x,y]=lM.levelMap[x,y];
				levelMapArray[count++]=levelMap[x,y];
			}
		}
		PlayerPrefsX.SetIntArray ("customMap", levelMapArray);

		// Read back from the LevelManager after it generated the level, so these are the values
		// actually in play.
		numCaptures = lM.numCaptures;
		numNums = lM.numNums;
		maxMoves = lM.maxMoves;
		PlayerPrefs.SetInt ("customNumCaptures", numCaptures);
		PlayerPrefs.SetInt ("customNumNums", numNums);
		PlayerPrefs.SetInt ("customMaxMoves", maxMoves);

		int[] challengeArray = new int[6];
		count = 0;
		for (int c=0; c<3; c++) {
			// Copied into both the field and the flat array at index c*2 and c*2+1.
			challengeArray[count++]=challengeNum[c,0]= lM.challengeNum[c,0];
			challengeArray[count++]=challengeNum[c,1]= lM.challengeNum[c,1];
		}
		PlayerPrefsX.SetIntArray ("customChallengeNums", challengeArray);

		//add operators
		//set operator levels back to 0 to stop infinite increases with no limit set

		operatorAdd = operatorSub = operatorMul = operatorDiv = 0;

		// All four start at 0 so only operators added in this run are stored as -1. Without the
		// "no restriction" box, every ticked operator is added.
		if (!ops [4]) {
						//ligten operator set - dont spread operators around, just use those wanted
						if (ops [0]) {
								lM.AddOperator (0, -1);
								haveAnIncreaser = true;
								operatorAdd = -1;
						}
						if (ops [1]) {
								lM.AddOperator (1, -1);
								haveADecreaser = true;
								operatorSub = -1;
						}
						if (ops [2]) {
								lM.AddOperator (2, -1);
								haveAnIncreaser = true;
								operatorMul = -1;
						}
						if (ops [3]) {
								lM.AddOperator (3, -1);
								haveADecreaser = true;
								operatorDiv = -1;
						}
				} else {
						//no operators restriction - set a decent spread of operators
						if (ops [0]) {
								//add allowed
								if (Random.Range (0, 2) == 0) {
										lM.AddOperator (0, -1);
										haveAnIncreaser = true;
										operatorAdd = -1;
								}
						}
						if (ops [2]) {
								//mult allowed
								if (Random.Range (0, 2) == 0 || (difficultyChosen != 0 && sizeValues [1])) {
										lM.AddOperator (2, -1);
										haveAnIncreaser = true;
										operatorMul = -1;
								}
						}
		
						if (ops [1]) {
								//sub allowed
								if (Random.Range (0, 2) == 0) {
										lM.AddOperator (1, -1);
										haveADecreaser = true;
										operatorSub = -1;
								}
						}
						if (ops [3]) {
								//div allowed
								if (Random.Range (0, 2) == 0) {
										lM.AddOperator (3, -1);
										haveADecreaser = true;
										operatorDiv = -1;
								}
						}
						// If chance gave no add or multiply, add is preferred, then multiply; the
						// same is done for subtract, then divide, just below.
						if (!haveAnIncreaser) {
								//none added that add or multply so add
								if (ops [0]) {
										lM.AddOperator (0, -1);
										haveAnIncreaser = true;
										operatorAdd = -1;
								} else if (ops [2]) {
										lM.AddOperator (2, -1);
										haveAnIncreaser = true;
										operatorMul = -1;
								}
						}
						if (!haveADecreaser) {
								//none added that sub or divide so add
								if (ops [1]) {
										lM.AddOperator (1, -1);
										haveADecreaser = true;
										operatorSub = -1;
								} else if (ops [3]) {
										lM.AddOperator (3, -1);
										haveADecreaser = true;
										operatorDiv = -1;
								}
						}
				}

		PlayerPrefs.SetInt ("customOperatorAdd", operatorAdd);
		PlayerPrefs.SetInt ("customOperatorSub", operatorSub);
		PlayerPrefs.SetInt ("customOperatorDiv", operatorDiv);
		PlayerPrefs.SetInt ("customOperatorMul", operatorMul);

		//pick a constraint
		int n;
		// Picks a ticked limit; only timed (1) changes the level, and the timer is read back
		// either way.
		do{
			n=Random.Range(0,2);
		}
		while(!constraint[n]);
		if (n == 1) {
			//timed level
			Debug.Log ("Making timed level");
			lM.MakeLevelTimed (difficultyChosen);
		}
		timer = lM.timer;
		PlayerPrefs.SetInt ("customTimer", timer);

		// If the level still lacks an increaser or a decreaser, the operators in play are named,
		// joined by " and ", e.g. "ADD and MUTLIPLY", in a warning.
		if (!haveADecreaser || !haveAnIncreaser) {
						//dit of info to say state of the game if we dont have enough varieyyt
						string[] opNames = new string[4];
						n = 0;
						if (operatorAdd == -1) {
								opNames [n++] = "ADD";
						}
						if (operatorSub == -1) {
								opNames [n++] = "SUBTRACT";
						}
						if (operatorMul == -1) {
								opNames [n++] = "MUTLIPLY";
						}
						if (operatorDiv == -1) {
								opNames [n++] = "DIVIDE";
						}
						string opsString = opNames [0];
						for (int a=1; a<n; a++) {
								opsString += " and ";
								opsString += opNames [a];						
						}

						Messenger message = new Messenger ();
						message.Choice ("WARINING", "Are you sure you want\nto play with just\n\n" + opsString + "\n\nThat will be tough!", "I'm sure");
						// Yields one frame at a time until the dialog's response is no longer 0.
						while (message.response == 0) {
								yield return null;
						}

						// A response of 2 drops the held level and redraws the play buttons
						// without it.
						if (message.response == 2) {
								challengeTypeChosen = -1;
								SetPlayButtons ();
						}
				}

	}

	/// <summary>
	/// Copies the held level into the LevelManager, cell by cell into a new map so later edits
	/// there leave this copy alone, then calls InitSpecificData once everything is set.
	/// </summary>
	public void RestoreCustomLevel()
	{
		//set level data with local variables storing the custom level data
		lM.levelWidth = levelWidth;
		lM.levelHeight = levelHeight;
		lM.levelMap = new int[lM.levelWidth, lM.levelHeight];
		for (int x=0; x<levelWidth; x++) {
			for (int y=0; y<levelHeight; y++) {
				lM.levelMap[x,y]=levelMap[x,y];
			}
		}
		lM.numCaptures = numCaptures;
		lM.numNums = numNums;
		lM.maxMoves = maxMoves;
		lM.timer = timer;
		Debug.Log ("timer "+timer.ToString ());

			for (int c=0; c<3; c++) {
			lM.challengeNum[c,0]=challengeNum[c,0];
			lM.challengeNum[c,1]=challengeNum[c,1];
		}


		// Maps this page's type indexes to the LevelManager's: 0-2 -> 0, 3 -> 1, 4 -> 3, 5 -> 2.
		if (challengeTypeChosen < 3) {
						lM.challengeType = 0;
				} else if (challengeTypeChosen == 3) {
						lM.challengeType = 1;
				} else if (challengeTypeChosen == 4) {
						lM.challengeType = 3;
				} else if (challengeTypeChosen == 5) {
						lM.challengeType = 2;
				}

		lM.allowedValues [0] = false;		//like standard freeplay

		lM.operatorAdd = operatorAdd;
		lM.operatorDiv = operatorDiv;
		lM.operatorMul = operatorMul;
		lM.operatorSub = operatorSub;

		lM.InitSpecificData ();
	}


}
