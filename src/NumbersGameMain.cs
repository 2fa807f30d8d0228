/*
 * Drives the whole game as a state machine keyed by a string: each frame in which runState is
 * true, Update starts the coroutine whose name is in state. Each state coroutine clears runState
 * as its first step, does its work, may write a new state name, and sets runState again to hand
 * control back. Awake finds the scene's managers and loads shared textures, prefabs and phrases,
 * and Start initialises the managers and enters TitleScreen. From the title, play passes through
 * Intro, BasicTutorial or LoadingScreen to MapScreen (the wall scene loaded additively), then
 * ShowLevelChallenge, PrepareCurrentLevel, a Playing state and ResultWin or QuitRetry. States
 * share choiceMade, which the coroutines poll as the player's answer and which HandleBackButton
 * also writes, and currentLevel, whose sign and special codes select the kind of level.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds references to every manager plus the shared UI assets. Public fields such as choiceMade,
/// levelSelected and inputHandledBy are the channel through which the running state learns what
/// happened.
/// </summary>
public class NumbersGameMain : MonoBehaviour
{
	/// <summary>
	/// The code compares currentLevel with the literals 200000 and 100000 rather than these
	/// members, so the numbers here and in those tests must stay the same.
	/// </summary>
	public enum gameMode { CHALLENGE = 200000, CHALLENGE_TEST = 100000 }	// currentLevel codes: prize challenge, and training (LevelDisplayer gives it the training board)
	/// <summary>
	/// Screen identifiers; Main and Wall are the ones passed to ScreenEffects.WipeScreen in this
	/// class.
	/// </summary>
	public const int Main = 0;
	public const int Wall = 1;
	public const int FriendsPage = 2;
	public const int StatusPage = 3;
	public const int Store = 4;
	
	/// <summary>
	/// Every manager reference below is filled in Awake by a type search and is used without null
	/// checks, so each of these components must exist in the scene at startup. The exception is wM,
	/// which only exists once LoadWall has loaded the wall scene.
	/// </summary>
	private LevelManager lM;
	private LevelPlayer lP;
	private LevelDisplayer lD;
	private GoalManager gM;
	private PlayerStats pS;
	private WorldCoords wC;
	private TextManager tM;
	private ScreenEffects sE;
	private WallManager wM;
	private Tutorial tU;
	private FriendsManager fM;
	private FriendBar fB;
	private FacebookCallbacks fC;
	private SoundManager sM;
	private PauseMenu pM;
	private AttractMode atM;
	private GhostNumbers gN;
	private RewardClaimer rC;
	private PowerOpManager pOM;
	private ChallengeManager cM;
	private Highlighter hL;
	private Diploma dP;
	private CustomFreeplay cF;
	private CustomPerformance cP;
	private Training tR;
	private bool playingTraining;		// what a currentLevel of 100000 is: a training session, else a custom level
	private Purchaser pU;
	private Economy eC;
	private StoreManager sTM;
	/// <summary>
	/// Created in ShowTitleLogo and TitleScreen and kept for the session: LoadingScreen reuses
	/// titleTextObject for its phrase and fades the two logo objects.
	/// </summary>
	private GameObject logoTextObject;
	private GameObject fullLogoObject;
	private GameObject titleTextObject;
	private GameObject playButtonObject;
	private GameObject likeButtonObject;
	/// <summary>
	/// Must exactly match the name of one of this class's coroutine methods, because Update passes
	/// it to StartCoroutine by name.
	/// </summary>
	public string state;
	/// <summary>
	/// Gate for Update: while false no state coroutine is started, so a state that sets it false
	/// first and true last runs one copy at a time.
	/// </summary>
	public bool runState = false;
	/// <summary>
	/// State saved by StartIdling and restored by StopIdling.
	/// </summary>
	public string previousState;
	/// <summary>
	/// Set by Update when a touch ends while inputHandledBy is 0; Intro clears it and waits for it
	/// to become true.
	/// </summary>
	public bool screenTouched = false;
	/// <summary>
	/// True until the first LoadingScreen pass (or BasicTutorial) ends. It decides whether the
	/// saved-game flag is checked and which logo LoadingScreen fades.
	/// </summary>
	private bool firstTime = true;
	private bool seenIntro;
	public bool clickedLike = false;

	/// <summary>
	/// The player's last answer; 0 means none. Each state gives the non-zero values its own
	/// meaning, so a state clears it once it has acted, or the next state would read a stale
	/// answer.
	/// </summary>
	public int choiceMade = 0;
	/// <summary>
	/// Level code: 1 to 150 are wall levels, negative values are genius levels (indexed by their
	/// absolute value), 0 is the basic tutorial, 100000 a training session or custom level, 200000
	/// a prize challenge.
	/// </summary>
	public int currentLevel = 0;
	/// <summary>
	/// Read by MapScreen to run the unlock announcements once; it is cleared after them and by
	/// BasicTutorial.
	/// </summary>
	public bool newLevelReached = false;
	/// <summary>
	/// Lets MapScreen do its one-off display work on first entry only, since the state is restarted
	/// every frame while it stays current.
	/// </summary>
	public bool mapDisplayed = false;
	/// <summary>
	/// Level tapped on the wall: 0 for none, positive or negative for a level square. MapScreen
	/// also tests it against 200000.
	/// </summary>
	public int levelSelected = 0;
	/// <summary>
	/// 0 means this class raycasts touches itself in Update; 1 hands touch handling over to the
	/// wall and also changes how the back key is routed.
	/// </summary>
	public int inputHandledBy = 0;
	
	public Texture2D swipeIcon;
	public Texture2D timerIcon;
	public Texture2D diplomasIcon;
	public Texture2D loseDiplomaIcon;
	private Texture2D appLogo;
	public Texture2D buttonGreen;
	public Texture2D buttonRed;
	public Texture2D buttonInactive;
	public Texture2D buttonGrey;
	public Texture2D buttonNeutral;
	public Texture2D buttonBlue;
	public Color buttonTextInactive;
	public GameObject textImpactPrefab;
	public GameObject textArialRoundPrefab;
	public GameObject textGothamRoundLightIta;
	/// <summary>
	/// titlePhrases is filled with 26 entries and loadingPhrases with 18. loadingPhraseUsable is a
	/// parallel mask over loadingPhrases, so the two arrays must keep the same length.
	/// </summary>
	private string[] titlePhrases;
	private string[] loadingPhrases;
	private bool[] loadingPhraseUsable;

	/// <summary>
	/// Rating-request state. ratedGame, nextLevelToRate and numRatingRequests are persisted in
	/// PlayerPrefs so that declines carry over between launches.
	/// </summary>
	private GameObject rateTheGameBox;
	private bool ratedGame = false;
	private int nextLevelToRate;
	private int numRatingRequests;
	
	/// <summary>
	/// Built once in Start and moved in and out of view by ShowingQuitAppDialog.
	/// </summary>
	private GameObject quitTheGameBox;
	/// <summary>
	/// TitleScreen's wait loop keeps waiting while this is true, because the quit dialog answers
	/// through choiceMade too.
	/// </summary>
	public bool quitBoxVisible = false;
		
	/// <summary>
	/// Runs before any Start, so everything here is lookups and asset loads. Calls into the
	/// managers wait until Start, when every object's Awake has run.
	/// </summary>
	void Awake ()
	{
		Debug.Log ("Awake main");
		runState = false;
		
		Application.targetFrameRate = 60;						// Request 60fps

		LeanTween.init (600);	// allow loads of simultaneous animations
		
		// Find these major game objects
		wC = (WorldCoords)FindObjectOfType (typeof(WorldCoords));
		sE = (ScreenEffects)FindObjectOfType (typeof(ScreenEffects));
		lM = (LevelManager)FindObjectOfType (typeof(LevelManager));
		lD = (LevelDisplayer)FindObjectOfType (typeof(LevelDisplayer));
		lP = (LevelPlayer)FindObjectOfType (typeof(LevelPlayer));
		pS = (PlayerStats)FindObjectOfType (typeof(PlayerStats));
		gM = (GoalManager)FindObjectOfType (typeof(GoalManager));
		tM = (TextManager)FindObjectOfType (typeof(TextManager));
		tU = (Tutorial)FindObjectOfType (typeof(Tutorial));
		fM = (FriendsManager)FindObjectOfType (typeof(FriendsManager));
		fB = (FriendBar)FindObjectOfType (typeof(FriendBar));
		pM = (PauseMenu)FindObjectOfType (typeof(PauseMenu));
		atM = (AttractMode)FindObjectOfType (typeof(AttractMode));
		gN = (GhostNumbers)FindObjectOfType (typeof(GhostNumbers));
		fC = (FacebookCallbacks)FindObjectOfType (typeof(FacebookCallbacks));
		rC = (RewardClaimer)FindObjectOfType (typeof(RewardClaimer));
		pOM = (PowerOpManager)FindObjectOfType (typeof(PowerOpManager));
		cM = (ChallengeManager)FindObjectOfType (typeof(ChallengeManager));
		hL = (Highlighter)FindObjectOfType (typeof(Highlighter));
		dP = (Diploma)FindObjectOfType (typeof(Diploma));
		cF = (CustomFreeplay)FindObjectOfType (typeof(CustomFreeplay));
		cP = (CustomPerformance)FindObjectOfType (typeof(CustomPerformance));
		tR = (Training)FindObjectOfType (typeof(Training));
		pU = (Purchaser)FindObjectOfType (typeof(Purchaser));
		eC = (Economy)FindObjectOfType (typeof(Economy));
		sTM = (StoreManager)FindObjectOfType (typeof(StoreManager));
		sM = (SoundManager)FindObjectOfType (typeof(SoundManager));
		
		// Set up main prefabs used for displaying text
		textImpactPrefab = (GameObject)Resources.Load ("TextGothamRoundBold", typeof(GameObject));
		textArialRoundPrefab = (GameObject)Resources.Load ("TextGothamRoundBook", typeof(GameObject));
		textGothamRoundLightIta = (GameObject)Resources.Load ("TextGothamRoundLightIta", typeof(GameObject));
		
		// Button textures
		buttonRed = (Texture2D)Resources.Load ("BUTTONS/ButtonWideRed", typeof(Texture2D));
		buttonBlue = (Texture2D)Resources.Load ("BUTTONS/ButtonWideBlue", typeof(Texture2D));
		buttonGreen = (Texture2D)Resources.Load ("BUTTONS/ButtonWideGreen", typeof(Texture2D));
		buttonGrey = (Texture2D)Resources.Load ("BUTTONS/ButtonWideGrey", typeof(Texture2D));
		buttonNeutral = (Texture2D)Resources.Load ("BUTTONS/ButtonWideNeutral", typeof(Texture2D));
		buttonInactive = (Texture2D)Resources.Load ("BUTTONS/ButtonWideInactive", typeof(Texture2D));
		buttonTextInactive = new Color (0.6470588f, 0.6666667f, 0.6901961f, 1f);
		
		// Game icons
		swipeIcon = (Texture2D)Resources.Load ("HUD/SwipeIcon", typeof(Texture2D));
		diplomasIcon = (Texture2D)Resources.Load ("Diplomas", typeof(Texture2D));
		loseDiplomaIcon = (Texture2D)Resources.Load ("HUD/heartempty", typeof(Texture2D));
		timerIcon = (Texture2D)Resources.Load ("CUSTOM/TimerIcon", typeof(Texture2D));
		appLogo = (Texture2D)Resources.Load ("LOGO/icon256", typeof(Texture2D));
		
		// Title screen phrases
		titlePhrases = new string[26];
		// Entry 0 is always shown on the first launch (before the intro has been seen); later
		// launches pick from all 26.
		titlePhrases [0] = "'Because numbers are beautiful'";
		titlePhrases [1] = "'Pure mathematics is, in its way\nthe poetry of logical ideas'\n                            - Albert Einstein";
		titlePhrases [2] = "'Black holes result from\nGod dividing the universe by zero'";
		titlePhrases [3] = "'The essence of mathematics is not to\nmake simple things complicated,\nbut to make complicated things simple'\n                            - S. Gudder";
		titlePhrases [4] = "The human mind has never invented\na labor-saving machine\nequal to algebra";
		titlePhrases [5] = "'Go down deep enough into anything\nand you will find mathematics'\n                              - Dean Schlicter";
		titlePhrases [6] = "'Trigonometry is a sine of the times'";
		titlePhrases [7] = "'A mathematician is a device for\nturning coffee into theorems'\n                                 - Paul Erdos";
		titlePhrases [8] = "'Mathematics is as much\nan aspect of culture\nas it is a\ncollection of algorithms'\n                                      - Carl Boyer";
		titlePhrases [9] = "'Sometimes it is useful to know\nhow large your zero is'";
		titlePhrases [10] = "'Still more astonishing is that world of\nrigorous fantasy we call mathematics'\n                                 - Gregory Bateson";
		titlePhrases [11] = "'Can you do Division?\nDivide a loaf by a knife... what's\nthe answer to that?'\n                         - Lewis Carroll";
		titlePhrases [12] = "'Mathematics is the supreme judge;\nfrom its decisions there is no appeal'\n                     - Tobias Dantzig";
		titlePhrases [13] = "'Modern man lives under\na tyranny of numbers'\n                     - Nicholas Eberstadt";
		titlePhrases [14] = "'God does not care about our\nmathematical difficulties;\nHe integrates empirically'\n                       - Albert Einstein";
		titlePhrases [15] = "'If there is a God,\nhe's a great mathematician'\n                               - Paul Dirac";
		titlePhrases [16] = "'The different branches of Arithmetic\n- Ambition, Distraction, Uglification\nand Derision'\n                     - Lewis Carroll";
		titlePhrases [17] = "'Infinity is a floorless room\nwithout walls or ceiling'";
		titlePhrases [18] = "'Proof is an idol before whom the\npure mathematician tortures himself'\n                 - Arthur Stanley Eddington";
		titlePhrases [19] = "'In the binary system we count\non our fists instead of on our fingers'";
		titlePhrases [20] = "'There are 10 types of people in this world\nThose who understand binary\nand those who don't'";
		titlePhrases [21] = "'The laws of nature are but\nthe mathematical thoughts of God'\n                  - Euclid";
		titlePhrases [22] = "'A man has one hundred dollars and\nyou leave him with two dollars\nThat's subtraction'\n                       - Mae West";
		titlePhrases [23] = "'Uneven numbers are the Gods' delight'\n                     - Virgil";
		titlePhrases [24] = "'Why do we believe that\nin all matters the odd numbers\nare more powerful?'\n                 - Pliny the Elder";
		titlePhrases [25] = "'The man ignorant of mathematics will\nbe increasingly limited\nin his grasp of the main forces\nof civilization'\n                             - John Kemeny";
		
		// Loading screen suggestions
		loadingPhrases = new string[18];
		// Entries 0 to 9 are enabled here once. Entries 10 to 17 start false and are set by
		// ValidateLoadingPhrases before each pick.
		loadingPhraseUsable = new bool[18];
		
		loadingPhrases [0] = "Calculating like crazy...";
		loadingPhrases [1] = "Adding and subtracting\nlots of things...";
		loadingPhrases [2] = "Counting to infinity and beyond...";
		loadingPhrases [3] = "Dividing by zero...";
		loadingPhrases [4] = "Doing mental arithmetic...";
		loadingPhrases [5] = "Solving advanced math problems...";
		loadingPhrases [6] = "Plotting difficulty curves...";
		loadingPhrases [7] = "Doing calculus which is\npretty tricky...";
		loadingPhrases [8] = "Memorizing times tables...";
		loadingPhrases [9] = "Deducing probability theorum...";
		loadingPhrases [10] = "If you're enjoying this\nplease rate the game!";
		loadingPhrases [11] = "Unlock GENIUS LEVELS\nby getting rows of A+";
		loadingPhrases [12] = "Having fun?\nTell other smart folks!";
		loadingPhrases [13] = "Play Challenges to win Coins";
		loadingPhrases [14] = "Use Helpers to\nget A+ on tricky levels";
		loadingPhrases [15] = "If you're enjoying this\nplease rate the game!";
		loadingPhrases [16] = "Having fun?\nTell other smart folks!";
		loadingPhrases [17] = "Use the REDO button if\nyou mistakenly add or subract";
		
		// These ten general phrases are always usable, which guarantees the random pick in
		// LoadingScreen can succeed.
		loadingPhraseUsable [0] = true;
		loadingPhraseUsable [1] = true;
		loadingPhraseUsable [2] = true;
		loadingPhraseUsable [3] = true;
		loadingPhraseUsable [4] = true;
		loadingPhraseUsable [5] = true;
		loadingPhraseUsable [6] = true;
		loadingPhraseUsable [7] = true;
		loadingPhraseUsable [8] = true;
		loadingPhraseUsable [9] = true;
	}
	
	public void Test ()
	{
		
		int count = 10;
		Debug.Log ("Count = " + count.ToString ());
	}
	
	/// <summary>
	/// Initialises each manager now that every Awake has found its references. It builds the two
	/// dialog boxes off-screen at wC.hidden and then starts the state machine.
	/// </summary>
	void Start ()
	{
		// Inits which can't take place in the awake phase
		sE.InitScreenEffects ();
		sE.WipeScreen (Main);
		lD.InitLevelDisplayer ();
		lP.InitLevelPlayer ();
		pS.InitPlayerStats ();
		fM.InitFriendManager ();
		gM.InitGoalManager ();
		tU.InitTutorial ();
		fB.InitFriendBar ();
		pM.InitPauseMenu ();
		gN.InitGhostNumbers ();
		lM.InitLevelManager ();
		rC.InitRewardClaimer ();
		pOM.InitPowerOpManager ();
		tR.initTraining ();
		
		// Create rate the game object
		ratedGame = PlayerPrefsX.GetBool ("ratedGame", false);
		// The rating box and its counters are only set up while the game is unrated. RequestRating
		// returns before using them whenever ratedGame is true.
		if (!ratedGame) {
			rateTheGameBox = Instantiate ((GameObject)Resources.Load ("BOXES/RateGame", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;	
			tM.ScaleGameObjectToHeight (rateTheGameBox, wC.worldHeight / 2.8f);
			// Defaults for a first run: the first rating request comes at level 6, with no
			// requests made yet.
			nextLevelToRate = PlayerPrefs.GetInt ("nextLevelToRate", 6);
			numRatingRequests = PlayerPrefs.GetInt ("numRatingRequests", 0);
		}
		
		// Create the quit the game dialog
		quitTheGameBox = Instantiate ((GameObject)Resources.Load ("BOXES/QuitDialog", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;
		// Both dialog boxes are scaled to the same fraction of the world height.
		tM.ScaleGameObjectToHeight (quitTheGameBox, wC.worldHeight / 2.8f);
		quitBoxVisible = false;
		
		// Update starts TitleScreen on its next run.
		state = "TitleScreen";
		runState = true;
	}
	
	/// <summary>
	/// Shows the logo, title phrase and PLAY button over the attract-mode animation, and waits for
	/// a start choice. It then picks the next state: Intro if the intro hasn't been seen,
	/// BasicTutorial if tutorial 1 isn't done, otherwise LoadingScreen after any update notice.
	/// </summary>
	IEnumerator TitleScreen ()
	{
		// Without this, Update would start another copy of TitleScreen every frame while this one
		// waits.
		runState = false;

		// Show the title logo
		yield return StartCoroutine (ShowTitleLogo ());
				
		// Start the facebook SDK
		fC.InitFaceBookSDK ();
		Debug.Log ("inited FB SDK");
		
		// Use title screen upater trick to update the time system if connected
		if (!RealWorldTime.ValidateDateTime () && RealWorldTime.validationState == 1) {
			dP.MaximiseTimeForNewDiploma ();
		}

		yield return new WaitForSeconds (0.2f);
		// Read only after the delay; seenIntro decides the phrase, the like button and the next
		// state below.
		seenIntro = PlayerPrefsX.GetBool ("seenIntro", false);
		
		// Show facebook like button if haven't liked game
		likeButtonObject = Instantiate ((GameObject)Resources.Load ("BUTTONS/LikeButton", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;

		// Show title text
		titleTextObject = Instantiate (textGothamRoundLightIta, wC.hidden, Quaternion.identity)as GameObject;
		// The text is scaled while it holds a single character, and the chosen phrase is assigned
		// afterwards.
		titleTextObject.GetComponent<TextMesh> ().text = "T";
		tM.ScaleTextToHeight (titleTextObject, wC.worldHeight / 40f);
		if (!seenIntro) {
			titleTextObject.GetComponent<TextMesh> ().text = titlePhrases [0];
		} else {
			// Random.Range with int bounds excludes the upper bound, so this picks index 0 to 25,
			// covering every phrase.
			titleTextObject.GetComponent<TextMesh> ().text = titlePhrases [Random.Range (0, 26)];
		}
		
		// Show play object button
		playButtonObject = Instantiate ((GameObject)Resources.Load ("BUTTONS/ButtonWide", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;
		playButtonObject.transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text = "PLAY";
		tM.ScaleGameObjectToHeight (playButtonObject, wC.worldHeight / 12f);
		
		// Set title positions
		LeanTween.alpha (playButtonObject, 0f, 0.1f);
		// Fades to invisible, waits, then moves into place and fades in over a second, so the jump
		// to the new position is never visible.
		LeanTween.alpha (titleTextObject, 0f, 0.1f);
		yield return new WaitForSeconds (0.1f);
		titleTextObject.transform.position = new Vector3 (0, -wC.worldHeight * 0.3f, -1);
		playButtonObject.transform.position = new Vector3 (0, -wC.worldHeight * 0.1f, -1);
		LeanTween.alpha (playButtonObject, 1, 1f);
		LeanTween.alpha (titleTextObject, 1, 1f);
		
		if (!seenIntro) {
			// The version is stored on the first run so that CheckForUpdate shows no update notice
			// for the version the player started on.
			PlayerPrefs.SetString ("localVersion", Application.version);
			Debug.Log ("App Version: " + Application.version);
		} else {
			// Show the fb like button if neede
			clickedLike = PlayerPrefsX.GetBool ("clickedLike", false);
			// The like button only slides in for returning players past level 5 who haven't
			// clicked it. It starts one world width to the left, halfway between the logo and the
			// top edge, and eases to x = 0.
			if (!clickedLike && pS.levelReached > 5) {
				yield return new WaitForSeconds (0.5f);
				tM.ScaleGameObjectToHeight (likeButtonObject, wC.worldHeight / 17f);
				// Depends on logoTextObject, which ShowTitleLogo has already placed.
				likeButtonObject.transform.position = new Vector3 (-wC.worldWidth, logoTextObject.transform.position.y + (wC.worldTopRight.y - logoTextObject.transform.position.y) / 2f, -5);
				LeanTween.moveX (likeButtonObject, 0f, 0.5f).setEase (LeanTweenType.easeOutBack);
				
				yield return new WaitForSeconds (0.5f);
			}
		}

		// Start page flip animation
		atM.DisplayAttractMode ();
		
		// Wait until one of the start options is chosen. The back key's quit dialog answers on
		// choiceMade too, so while it is up its answers are left to it.
		choiceMade = 0;
		// Any non-zero choice ends the wait unless the quit dialog is up, in which case the
		// dialog's own answer is left for ShowingQuitAppDialog.
		while (choiceMade == 0 || quitBoxVisible) {
			yield return null;
		}
		// Cleared so the start choice isn't read as an answer by the next state.
		choiceMade = 0;
		
		// Destroy attract mode
		StartCoroutine (atM.KillAttractMode ());

		// Load appropriate music track
		sM.PlayTrack (SoundManager.TitleTrack);

		LeanTween.alpha (titleTextObject, 0f, 1f);
		LeanTween.alpha (playButtonObject, 0f, 1f);
		// The slide-out runs whether or not the button was ever shown; the object is destroyed
		// after the one-second wait below.
		RemoveLikeButton ();
		yield return new WaitForSeconds (1f);
		// The title text object becomes the loading-phrase display, lower on screen and at a new
		// scale; LoadingScreen fills in its text.
		titleTextObject.transform.position = new Vector3 (0, -wC.worldHeight * 0.1f, -1);
		titleTextObject.GetComponent<TextMesh> ().text = "S";
		tM.ScaleTextToHeight (titleTextObject, wC.worldHeight / 37f);
		Destroy (playButtonObject);
		Destroy (likeButtonObject);
		
		// Schoose what to do
		if (!seenIntro) {
			// The lettering logo is faded here on the intro and tutorial paths. On the loading
			// path it stays up until LoadingScreen fades it on its first pass.
			LeanTween.alpha (logoTextObject, 0f, 0.25f);
			state = "Intro";
		} else if (!tU.tutorialDone [1]) {
			LeanTween.alpha (logoTextObject, 0f, 0.25f);
			yield return new WaitForSeconds (0.5f);
			state = "BasicTutorial";
		} else {
			// Waits for any update notice before the loading screen starts.
			yield return StartCoroutine (CheckForUpdate ());
			
			// Levels above 150 are clamped. For example, levelReached 163 gives currentLevel 150,
			// the highest value UpdateWall is called with.
			currentLevel = pS.levelReached;
			if (currentLevel > 150) {
				currentLevel = 150;
			}
			state = "LoadingScreen";
		}
		
		runState = true;
	}
	
	/// <summary>
	/// Slides the like button off to the right with an ease-in-back over half a second.
	/// </summary>
	public void RemoveLikeButton ()
	{
		LeanTween.moveX (likeButtonObject, wC.worldWidth, 0.5f).setEase (LeanTweenType.easeInBack);
	}
		
	/// <summary>
	/// Compares the stored version with Application.version. When they differ, it shows an alert
	/// listing the changes for the stored version and waits for it to be dismissed, and only then
	/// stores the new version. A stored version with no matching branch gets an empty list.
	/// </summary>
	IEnumerator CheckForUpdate ()
	{
		string localVersion = PlayerPrefs.GetString ("localVersion", string.Empty);
		
		if (localVersion != Application.version) {
	
			string newStuff = string.Empty;
			// An empty stored value means no version was ever saved, and it gets the longest list.
			// The separate if tests can match at most one value.
			if (localVersion == string.Empty) {
				newStuff = "- Power-Ops are now called HELPERS\n- Get them ANYTIME in a level\n- KEEP any you don't use\n- New 'PLUS-1' helper\n- Challenges have FREE Helpers!\n- Feedback button\n - Invite Friends";
			} 
			if (localVersion == "1.2.3") {
				newStuff = "- Feedback button\n- Level balancing\n- Invite Friends";
				
			}
			if (localVersion == "1.2.7") {
				newStuff = "- Level Balancing\n- Invite Friends\n- Bug fixes";
				
			} 
			if (localVersion == "1.2.8") {
				newStuff = "- Invite Friends\n- Bug fixes";
				
			} 
			if (localVersion == "1.2.10") {
				newStuff = "- Important Bug Fixes";
				
			} 
	
			// Messenger.response stays 0 until the player answers, so the loop below polls it
			// every frame.
			Messenger m = new Messenger ();
			sE.DarkenScreen ();
			// Starts the ghost-number backdrop at the camera's height, 0.1 below the depth of the
			// darkening layer.
			gN.StartGhostNumbersBackdrop (Camera.main.transform.position.y, sE.GetDarkDepth () - 0.1f);
			
			m.Alert ("UPDATE!", "THANKS FOR UPDATING" + "\n\nNew stuff:\n\n<size=45>" + newStuff + "\n</size>", appLogo); 
			while (m.response == 0) {
				yield return null;
			}
			
			gN.StopGhostNumbers ();
			sE.LightenScreen ();
			yield return new WaitForSeconds (0.25f);
			
			// Written only after the alert is dismissed, so quitting during the alert shows it
			// again on the next launch.
			PlayerPrefs.SetString ("localVersion", Application.version);
		}
	}
	
	/// <summary>
	/// Rebuilds a level saved mid-play. It needs a valid level code and a successful
	/// ReloadSavedGame; otherwise it falls back to the wall as LoadingScreen does.
	/// </summary>
	IEnumerator RestoreSavedGame ()
	{
		bool validSavedGame = false;
		bool validLevel = false;
		
		runState = false;
		// Should an error have occured use a defult	
		Debug.Log ("restoring game");
		// The flag is cleared before anything else, so each saved flag leads to at most one
		// restore attempt, even if the restore fails.
		PlayerPrefsX.SetBool ("savedGame", false);
		
		// Load the level asscoaited with the saved game
		currentLevel = PlayerPrefs.GetInt ("currentLevel", 0);
		// -2 is the default when no challenge was stored. A prize challenge is loaded only when
		// the stored id is Easy, Medium or Hard.
		cM.currentPrizeChallenge = PlayerPrefs.GetInt ("currentChallenge", -2);
		if (currentLevel == 200000) {
			if (cM.currentPrizeChallenge == ChallengeManager.Easy
				|| cM.currentPrizeChallenge == ChallengeManager.Medium
				|| cM.currentPrizeChallenge == ChallengeManager.Hard) {

				// As on the MapScreen challenge path, the player's own helpers are saved before
				// the challenge loads. The challenge exit paths restore them with
				// RestorePlayerPowerOps.
				pOM.SavePlayerPowerOps ();
				lM.LoadChallenge ();
				validLevel = true;
			}
		}
		// Wall and genius levels are accepted in the range -30 to 150, except 0. Any other code
		// leaves validLevel false and goes to the wall.
		if (currentLevel != 0 && currentLevel >= -30 && currentLevel <= 150) {
			lM.LoadLevel (currentLevel);
			validLevel = true;
		}
		
		if (validLevel) {
			lD.InitDisplayObjectsForLevel ();
			// Display objects must exist before ReloadSavedGame fills them; its bool result
			// decides between resuming and the wall.
			validSavedGame = lP.ReloadSavedGame ();
		}
		Debug.Log ("validity: " + validSavedGame.ToString ());
		if (validSavedGame) {
			// Fade the music starting - onlhy when restoring a level
			sM.KillCurrentTrack ();
			// Music choice: the normal track for move-limited levels, the speed track for timed ones
			// (prize challenges, at 200000, take one of these too), and the genius track for genius
			// levels, which are below 0.
			if (currentLevel > 0) {
				if (lM.timer == 0) {	
					sM.PlayTrack (SoundManager.NormalLevel);
				} else {
					sM.PlayTrack (SoundManager.SpeedLevel);
				}
			} else {
				sM.PlayTrack (SoundManager.GeniusLevel);
			}
			
			// Places carrousel operators into level
			lP.currentOperator = lD.DisplayOperators (-1);
			
			// Unlock touch, sets operator state to active and displays selector circle, directional curves and goal text/cups
			yield return new WaitForSeconds (lD.DisplayLevel ());
			// DisplayLevel returns the length of its animation, which is waited out before the
			// highlighter starts. This path passes true to DisplayGoal, DisplayMoves and
			// DisplayScore, where PrepareCurrentLevel passes false.
			hL.InitHighlighter ();
			lD.DisplayGoal (true);
					
			// Animate cup numbers
			if (lM.timer > 0) {
				lD.DisplayTimer ();
			} else {
				lD.DisplayMoves (true);
			}
			
			// Display the pause button
			lD.DisplayPauseButton ();
			
			// Make level playable - wipes the captures stack, makes the level active, makes operators active, unlocks input
			lD.DisplayScore (true);
			// Restart resumes the saved position, where PrepareCurrentLevel calls Reset for a
			// fresh start.
			lP.Restart ();
			
			if (lP.RedoOn) {
				lD.DisplayRedo ();
			}
			lD.DisplayPowerOps ();
			
			// The play state is chosen from the level code, as in PrepareCurrentLevel.
			if (currentLevel == 200000) {
				state = "PlayingChallenge";
			} else if (currentLevel == 100000) {
				state = "PlayingCustom";
			} else {
				state = "PlayingLevel";
			}
		} else {
			// The fallback sets up the wall exactly as LoadingScreen's normal branch does,
			// including the clamp to level 150.
			yield return StartCoroutine (LoadWall ());
			
			currentLevel = pS.levelReached;
			if (currentLevel > 150) {
				currentLevel = 150;
			}

			// Ghost numbers run behind the wall and are stopped whenever the wall is unloaded.
			gN.StartGhostNumbers (3);
			
			// Give level selceted menu config
			mapDisplayed = false;
			choiceMade = 0;
			state = "MapScreen";
			inputHandledBy = 1;
		}
		runState = true;
	}
	
	/// <summary>
	/// Recomputes which progress-dependent loading phrases may be shown. For example, at
	/// levelReached 4 with challenge 0 locked and no helpers available, the usable entries are 0 to
	/// 9, 10, 12, 16 and 17.
	/// </summary>
	private void ValidateLoadingPhrases ()
	{
		// These phrases are based on levels, time or features the player has access to
		if (pS.levelReached > 1) {
			// Index 17 (the REDO hint) needs a level beyond the first.
			loadingPhraseUsable [17] = true;
		} else {
			loadingPhraseUsable [17] = false;
		}
		
		if (pS.levelReached > 3) {
			loadingPhraseUsable [10] = true;
			loadingPhraseUsable [12] = true;
		} else {
			loadingPhraseUsable [10] = false;
			loadingPhraseUsable [12] = false;
		}
		
		if (pS.levelReached > 5) {
			loadingPhraseUsable [11] = true;
		} else {
			loadingPhraseUsable [11] = false;
		}
		
		if (cM.unlockedChallenge [0]) {
			loadingPhraseUsable [13] = true;
			loadingPhraseUsable [15] = true;
		} else {
			loadingPhraseUsable [13] = false;
			loadingPhraseUsable [15] = false;
		}
		
		if (pOM.PowerOpsAvailable ()) {
			loadingPhraseUsable [14] = true;
		} else {
			loadingPhraseUsable [14] = false;
		}
		
		loadingPhraseUsable [16] = true;
	}
	
	/// <summary>
	/// Shows a random usable phrase and refreshes cloud, store and friend data. After a fixed wait
	/// it either restores a saved game (first pass only) or loads the wall and enters MapScreen,
	/// then fades the logo and phrase out.
	/// </summary>
	IEnumerator LoadingScreen ()
	{
	
		// Cleared so Update doesn't start a second LoadingScreen while this one waits.
		runState = false;
	
		// Show a phrase
		ValidateLoadingPhrases ();
		int l;
		// Draws until an enabled entry comes up; this always ends because entries 0 to 9 are
		// always usable.
		do {
			l = Random.Range (0, 18);
		} while (!loadingPhraseUsable [l]);
		titleTextObject.GetComponent<TextMesh> ().text = loadingPhrases [l];
		// The full logo is only faded in after the first pass. On the first pass the lettering
		// logo from the title screen is still up, and it is faded out below instead.
		if (!firstTime) {
			LeanTween.alpha (fullLogoObject, 1, 0.5f);
		}
		LeanTween.alpha (titleTextObject, 1, 0.5f);
		yield return new WaitForSeconds (0.5f);

		// Prepare Facebook if connected Prepare Cloud data
		eC.RefreshCloudData (); // use this as a fail safe				
		lM.RefreshCloudData (); // downloads fresh custom levels
		sTM.RefreshCloudData (); // check iaps to validate pack purchased states
		// Friend data is only requested when SetFacebookConnect has left facebookConnected true.
		fC.SetFacebookConnect ();
			
		// Load friends data and request new information
		System.DateTime t = System.DateTime.Now;
		if (fC.facebookConnected) {
			fM.RefreshFriendData (false);
		}
		// A fixed pause keeps the phrase on screen while the requests above start; nothing here
		// waits for them to finish.
		yield return new WaitForSeconds (1.5f);

		// Check if there is a save game
		if (firstTime && PlayerPrefsX.GetBool ("savedGame", false)) {
			// Only the first pass checks the saved-game flag; once firstTime is cleared a saved
			// game is not looked for again until the next launch.
			state = "RestoreSavedGame";
		} else {
			yield return StartCoroutine (LoadWall ());
			Debug.Log ("Starting them up");
			gN.StartGhostNumbers (3);
			
			// Give level selceted menu config
			mapDisplayed = false;
			choiceMade = 0;
			state = "MapScreen";
			inputHandledBy = 1;
		}
		
		// Each branch fades out the same logo it showed, as explained above.
		if (!firstTime) {
			LeanTween.alpha (fullLogoObject, 0f, 0.5f);
		} else {
			LeanTween.alpha (logoTextObject, 0f, 0.5f);
		}
		
		LeanTween.alpha (titleTextObject, 0f, 0.5f);
		yield return new WaitForSeconds (0.5f);
		// From here on, passes show the full logo and skip the saved-game check.
		firstTime = false;

		runState = true;
	}
		
	/// <summary>
	/// The wall scene is loaded and unloaded by this name.
	/// </summary>
	string NameOfFrontEndScene ()
	{
		return "FrontEndAndroid";
	}
	
	/// <summary>
	/// Loads the wall scene on top of the current one and polls isLoadingLevel until it is done.
	/// Only then can WallManager be found, so wM stays null until the first call completes.
	/// </summary>
	IEnumerator LoadWall ()
	{
		Application.LoadLevelAdditive (NameOfFrontEndScene ());
		while (Application.isLoadingLevel) {
			yield return null;
		}

		// Find info objects	
		wM = (WallManager)FindObjectOfType (typeof(WallManager));
	}
	
	public void UnloadWall ()
	{
		// Teardown order: unload the scene, let WallManager destroy its objects, destroy the
		// object named Wall, free unused assets, force a garbage collection, and move the camera
		// back to the origin at its current depth.
		SceneManager.UnloadScene (NameOfFrontEndScene ());
		wM.DestroyWallObjects ();
		Destroy (GameObject.Find ("Wall"));
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
		sE.MoveCamera (new Vector3 (0, 0, Camera.main.transform.position.z));
	}

	/// <summary>
	/// Restarted every frame while state stays MapScreen. The first pass (mapDisplayed false) shows
	/// the wall and plays any pending announcements and the rating request; every pass then checks
	/// for a tapped level and for choiceMade values 1, 2, 3, 4, 5 and 7.
	/// </summary>
	IEnumerator MapScreen ()
	{
	
	
		runState = false;
	
		// Only display the map once - this state is repeatedly switched to
		if (!mapDisplayed) {
			// Cleared so a tap made before the wall was ready isn't acted on.
			levelSelected = 0;
			wM.DisplayWall ();
			// After a prize challenge the wall opens on the challenge tab with scrolling disabled.
			if (currentLevel == 200000) {
				StartCoroutine (((TabManager)FindObjectOfType (typeof(TabManager))).SwitchTabs (TabManager.TabChallengeSelected));
				wM.DisAllowScrolling ();
			}
			sE.UnWipeScreen ();
			yield return new WaitForSeconds (0.5f);
			
			// A new level was unlocked so the wall should update
			if (currentLevel != 200000) {
			
				// Need to update map assuming updating wall start at level 1
				if (currentLevel == 0) {	
					// With currentLevel 0 (fresh from the basic tutorial) level 1 is selected
					// automatically. Since levelReached is 1, the check below starts level 1's
					// challenge screen in this same pass.
					levelSelected = 1;
				} else {
					// UpdateWall only runs for wall levels up to 150; 100000 skips it.
					if (currentLevel <= 150) {
						yield return StartCoroutine (wM.UpdateWall (currentLevel));
					}

					// Do map updates
					if (newLevelReached) {
					
						// Check if genius section complete and it needs moved
						if (currentLevel / 5 > 0 && pS.ratingPerExam [currentLevel / 5] == string.Empty) {
							// Integer division maps each block of five levels to a genius index.
							// For example, levels 10 to 14 give 2, and the announcement plays if
							// exam 2 has no rating yet. Levels 1 to 4 give 0 and are skipped.
							yield return StartCoroutine (wM.AnnounceGeniusLevel (currentLevel / 5, false));
						}

						yield return null;
						// The announcements are chained in order: section complete, next level
						// unlocked, then any challenge unlock. newLevelReached is cleared between
						// them so they play once.
						yield return StartCoroutine (wM.AnnounceSectionComplete (currentLevel));
						yield return StartCoroutine (wM.UnlockNextLevel ());
						newLevelReached = false;
						
						yield return null;
						yield return StartCoroutine (cM.AnnounceChallengeUnlock ());

						// After the announcements the wall's next playable level is preselected if
						// it's in range, which starts that level below in this same pass.
						if (levelSelected == 0 && pS.levelReached <= 150) {
							levelSelected = pS.levelReached;
						} else if (levelSelected == 200000) {
							wM.DisAllowScrolling ();
						} else {
							wM.AllowScrolling ();
						}
					} else {
						wM.AllowScrolling ();
					}
				}
			}
			
			mapDisplayed = true;
			
			// The rating request and HUD tips are skipped after challenges, training and custom
			// levels.
			if (levelSelected != 200000 && currentLevel != 200000 && currentLevel != 100000) {
				yield return StartCoroutine (RequestRating ());	
				yield return StartCoroutine (((InfoBar)FindObjectOfType (typeof(InfoBar))).PerformHUDTips ());
			}

			// Back from a training session or a custom level: its page comes up again
			if (currentLevel == 100000) {
				// 7 is handled further down in this same pass and opens the training calendar; 5
				// reopens the custom freeplay page.
				choiceMade = playingTraining ? 7 : 5;
			}
		}
		
		// Check to see if a level has been tapped and respond appropriately
		if (levelSelected > pS.levelReached) {
		
			// Seleceted a level above the reached level
			levelSelected = 0;
		} else if (levelSelected != 0) {
		
			// Disable scrolling
			wM.DisAllowScrolling ();
			// The wall stops scrolling, the screen darkens and inputHandledBy returns to 0 before
			// either the challenge box or the purchase message is shown.
			sE.DarkenScreen ();
			inputHandledBy = 0;
		
			// Check the player has a diploma to start a level
			if (dP.numDiplomas > 0 ||
			    (levelSelected < 0 && wM.geniusDisplayObject [levelSelected * -1].GetComponent<MapSquareController> ().locked)) {
				
				// Set the level and state
				currentLevel = levelSelected;
				// A level starts when a diploma is left, or for a genius level whose square is
				// locked; in that case ShowLevelChallenge turns a play answer into a back answer.
				levelSelected = 0;

				// Load the level
				lM.LoadLevel (currentLevel);

				// Show the challenge screen
				gM.ShowChallenge ();
				fB.DisplayFriendBar (currentLevel);
				choiceMade = 0;
				state = "ShowLevelChallenge";
			} else {
				// Create the messaging system
				Messenger m = new Messenger ();
				// An empty price means the store couldn't provide one, so an error alert is shown
				// instead of the purchase offer.
				string price = pU.GetPrice (Purchaser.snProductIDRefillDiplomas);
				if (price != string.Empty) {
					m.Choice ("No more diplomas!", "Replenish all diplomas\nnow for " + price + "\nand play without delay", 
						"Buy diplomas", diplomasIcon);
					while (m.response == 0) {
						yield return null;
					}
		
					// Buy the product
					if (m.response == 1) {		
						// The loop waits out the purchase. Whatever the result, the wall is
						// reactivated below and the level has to be tapped again, which succeeds
						// once a refill has raised numDiplomas.
						pU.BuyProduct (Purchaser.snProductIDRefillDiplomas);
						while (pU.purchaseState == Purchaser.Processing) {
							yield return null;
						}
					}
				} else {
					m.Alert ("OOPS - ERROR", "You need a diploma\nto play a level but\nthe store is unreachable\n\nPlease check internet\nconnection and\ntry again");
					while (m.response == 0) {
						yield return null;
					}
				}
		
				// Re-activate
				sE.LightenScreen ();
				// Restores the wall's input after either message: scrolling on, touches back to
				// the wall, selection cleared.
				wM.AllowScrolling ();
				inputHandledBy = 1;
				levelSelected = 0;
			}
		}
		
		// Check the challenge button
		if (choiceMade == 1 && !tU.tutorialIsRunning) {
			// 1 is the challenge button; it is only acted on when no tutorial is running.
			choiceMade = 0;
			// A locked challenge only switches the wall to the challenge tab.
			if (cM.isChallengeLocked ()) {
				StartCoroutine (((TabManager)FindObjectOfType (typeof(TabManager))).SwitchTabs (TabManager.TabChallengeSelected));
			} else {
				Debug.Log ("Challenge is trying to be played");
				// If the challenge isn't ready nothing more happens; the choice has already been
				// cleared.
				if (cM.isChallengeReady ()) {
					
					// Schedule the load of the appropriate challenge
					currentLevel = 200000;
					
					// The player's helpers are saved before OfferHelpers hands out the challenge's
					// own. The challenge exit paths restore them with RestorePlayerPowerOps.
					pOM.SavePlayerPowerOps ();
					yield return StartCoroutine (cM.OfferHelpers ());

					// The wall is wiped and torn down before the challenge loads, and the
					// half-second wait covers the wipe.
					sE.WipeScreen (Wall);
					gN.StopGhostNumbers ();
					sE.LightenScreen ();
					yield return new WaitForSeconds (0.5f);
					cM.HideChallengePage ();
					UnloadWall ();
					mapDisplayed = false;
					inputHandledBy = 0;
					lM.LoadChallenge ();
					state = "PrepareCurrentLevel";
				} 
			}
		}
		
		// Check the change challenge video button
		if (choiceMade == 2) {
			// 2 plays a reward video. rewardVideoState 1 is polled until it changes; a result of 2
			// recreates the current prize challenge and refreshes its page, and any other result
			// is logged as 0.
			AdManager aM = (AdManager)FindObjectOfType (typeof(AdManager));
			choiceMade = 0;
			
			aM.DeliverRewardVideo ();
			// Polled each frame until the ad leaves state 1.
			while (aM.rewardVideoState == 1) {
				yield return null;
			}
			
			// Analytics records 1 when the challenge was changed and 0 otherwise.
			if (aM.rewardVideoResult == 2) {
				cM.CreateChallenge (cM.currentPrizeChallenge);
				StartCoroutine (cM.RefreshChallengePage ());
				Analytics.CustomEvent ("Change Challenge Video", new Dictionary<string, object> {
					{ "Result", 1 }
				});
			} else {
				Analytics.CustomEvent ("Change Challenge Video", new Dictionary<string, object> {
					{ "Result", 0 }
				});
			}
		}

		// Check the game options button    	
		if (choiceMade == 3) {
			// 3 opens the options page over a darkened screen and 4 closes it; MapScreen stays the
			// current state throughout.
			choiceMade = 0;
			sE.DarkenScreen ();
			((OptionsPage)FindObjectOfType (typeof(OptionsPage))).DisplayOptionsPage ();
		}

		// Rmove the game options
		if (choiceMade == 4) {
			choiceMade = 0;
			sE.LightenScreen ();
			((OptionsPage)FindObjectOfType (typeof(OptionsPage))).RemoveOptionsPage ();
		}

		// The custom play sign - show the custom freeplay page
		if (choiceMade == 5) {
			// Touch handling leaves the wall while the custom page is up; ShowCustomFreeplay sets
			// it back to 1 when the page closes.
			choiceMade = 0;
			inputHandledBy = 0;
			cF.DisplayCustomPlayPage ();
			state = "ShowCustomFreeplay";
		}

		// The training banner - show the calendar and how the last session went
		if (choiceMade == 7) {
			// The calendar shows, then the last session's result is announced, before ShowTraining
			// starts polling.
			choiceMade = 0;
			inputHandledBy = 0;
			tR.DisplayCalendar ();
			yield return StartCoroutine (tR.AnnounceResult ());
			state = "ShowTraining";
		}
		// Setting runState true lets Update restart MapScreen on its next run.
		runState = true;
		yield return null;
	}

	/// <summary>
	/// The custom freeplay page is up. 6 (or the back key's 2) closes it, 7 buys custom freeplay or
	/// makes a new level, 8 plays the level made last.
	/// </summary>
	IEnumerator ShowCustomFreeplay ()
	{
		// Polled each frame while the custom page is up. A 7 that produces a level is turned into
		// 8 so the level starts in the same pass.
		runState = false;
		// 6 is the page's close button and 2 the back key's answer; both return to the wall.
		if (choiceMade == 6 || choiceMade == 2) {
			choiceMade = 0;
			cF.RemoveCustomFreePlayPage ();
			sE.LightenScreen ();
			levelSelected = 0;
			inputHandledBy = 1;
			state = "MapScreen";
		}
		if (choiceMade == 7) {
			choiceMade = 0;
			// Before purchase, 7 buys the feature, and the page is redrawn only if the purchase
			// succeeded.
			if (!cF.isBought) {
				pU.BuyProduct (Purchaser.snProductIDCustomFreeplay);
				while (pU.purchaseState == Purchaser.Processing) {
					yield return null;
				}
				// Redraw the page as bought
				if (pU.purchaseState == Purchaser.PurchaseSucceeded) {
					cF.DisplayCustomPlayPage ();
				}
			} else {
				// When bought, 7 runs the level builder. challengeTypeChosen of -1 means the
				// player declined, and the page stays up.
				yield return StartCoroutine (cF.CreateCustomLevel ());
				// A level the player said no to is not played
				if (cF.challengeTypeChosen != -1) {
					// Set so the block below starts the new level straight away.
					choiceMade = 8;
				}
			}
		}
		if (choiceMade == 8) {
			choiceMade = 0;
			// Lightens the screen, closes the page, wipes and unloads the wall, then builds the
			// custom level for PrepareCurrentLevel.
			sE.LightenScreen ();
			cF.RemoveCustomFreePlayPage ();
			yield return new WaitForSeconds (0.3f);

			sE.WipeScreen (Wall);
			yield return new WaitForSeconds (0.5f);
			gN.StopGhostNumbers ();
			UnloadWall ();
			mapDisplayed = false;

			// Load the custom level and play it
			currentLevel = 100000;
			// playingTraining tells RecordCustom and ReloadCustom that this 100000 level is a
			// custom one.
			playingTraining = false;
			// Custom levels go straight to PrepareCurrentLevel: there is no challenge box,
			// tutorial or diploma check.
			cF.RestoreCustomLevel ();
			state = "PrepareCurrentLevel";
		}
		runState = true;
	}

	/// <summary>
	/// The training calendar is up. 5 asks for today's next session (a finished day just closes
	/// the calendar), 6 (or the back key's 2) closes it.
	/// </summary>
	IEnumerator ShowTraining ()
	{
		// Polled each frame while the calendar is up.
		runState = false;
		if (choiceMade == 5) {
			choiceMade = 0;
			if (tR.TrainingAvailable ()) {
				tR.DisplayDifficulty ();
				state = "ShowTrainingDifficulty";
			} else {
				// With no session left today, 5 becomes 6 so the close block below runs in this
				// same pass.
				choiceMade = 6;
			}
		}
		if (choiceMade == 6 || choiceMade == 2) {
			choiceMade = 0;
			tR.RemoveCalendar ();
			levelSelected = 0;
			inputHandledBy = 1;
			state = "MapScreen";
		}
		runState = true;
		yield return null;
	}

	/// <summary>
	/// The difficulty box is up over the calendar. 7 builds today's session for the level reached
	/// at the slider's difficulty and shows its challenge box, 6 (or 2) goes back to the calendar.
	/// </summary>
	IEnumerator ShowTrainingDifficulty ()
	{
		// Polled each frame while the difficulty box is up over the calendar.
		runState = false;
		if (choiceMade == 6 || choiceMade == 2) {
			choiceMade = 0;
			tR.RemoveDifficulty ();
			state = "ShowTraining";
		}
		if (choiceMade == 7) {
			choiceMade = 0;
			tR.RemoveDifficulty ();
			// The two waits let each box finish leaving before the next step.
			yield return new WaitForSeconds (0.35f);
			tR.RemoveCalendar ();
			yield return new WaitForSeconds (0.35f);

			// Set the level and state as a wall level does
			wM.DisAllowScrolling ();
			// Prepares the challenge box as MapScreen does for a wall level, but without a diploma
			// check.
			sE.DarkenScreen ();
			currentLevel = 100000;
			playingTraining = true;
			// Training is built for the reached level clamped to 150. ShowLevelChallenge's play
			// answer then calls ReloadCustom, which restores this training level.
			tR.CreateTrainingForLevel (pS.levelReached > 150 ? 150 : pS.levelReached);
			gM.ShowChallenge ();
			state = "ShowLevelChallenge";
		}
		runState = true;
	}

	/// <summary>
	/// Offers the rating box only if the game is unrated, fewer than three requests have been
	/// declined, levelReached has reached nextLevelToRate, and the level just played was raised to
	/// an A+. Declining sets the threshold five levels ahead.
	/// </summary>
	IEnumerator RequestRating ()
	{
		// Check if the upgrade message is right to be shown
		if (ratedGame) {
			yield break;
		}
		// After three declines the game never asks again.
		if (numRatingRequests >= 3) {
			yield break;
		}
		if (pS.levelReached < nextLevelToRate) {
			yield break;
		}	
		// Positive levels use ratingPerLevel and negative ones ratingPerExam by absolute value;
		// currentLevel 0 skips both grade checks. For example, replaying level 7 from a B to an A+
		// with levelReached 8 and threshold 6 shows the box.
		if (currentLevel > 0) {
			if (gM.previousGradeOnWall == pS.ratingPerLevel [currentLevel]) {
				yield break;
			}	
			if (pS.ratingPerLevel [currentLevel] != "A+") {
				yield break;
			}	
		} else if (currentLevel < 0) {
			int i = -1 * currentLevel;
			if (gM.previousGradeOnWall == pS.ratingPerExam [i]) {
				yield break;
			}	
			if (pS.ratingPerExam [i] != "A+") {
				yield break;
			}	
		}
	
		// Dark 3d level, show text box which slides up
		sE.DarkenScreen ();
		// The box slides in from one world width to the left at depth -6.
		rateTheGameBox.transform.position = new Vector3 (-wC.worldWidth, 0, -6f);
		LeanTween.moveX (rateTheGameBox, 0f, 0.3f).setEase (LeanTweenType.easeOutBack);
		
		// wait for selection
		choiceMade = 0;
		// Any non-zero answer ends the wait; 1 is rate, and any other value counts as declined.
		while (choiceMade == 0) {
			yield return null;
		}
	
		// Remove the text box		
		LeanTween.moveX (rateTheGameBox, wC.worldWidth, 0.3f).setEase (LeanTweenType.easeInBack);
		
		// Open the app store or add 5 to level requirement
		if (choiceMade == 1) {
			ratedGame = true;
			PlayerPrefsX.SetBool ("ratedGame", ratedGame);
			// Opens the store page for this app's bundle identifier and stores ratedGame first, so
			// the player isn't asked again.
			Application.OpenURL ("market://details?id=" + Application.bundleIdentifier);
		
			// Scroll Disable
			wM.FreezeScroll ();
			// Scrolling is frozen while the thank-you alert is up and enabled again after it.
			wM.canBeScrolled = false;
			
			// Show a message to thank the player
			Messenger m = new Messenger ();
			m.Alert ("RATED", "<size=80>THANK YOU!!</size>\n\nYou've helped others\n'Stay Smart - Play Smarter'", appLogo); 
			while (m.response == 0) {
				yield return null;
			}
			
			// Scroll enable
			wM.canBeScrolled = true;
		
			// Lighten the screen
			sE.LightenScreen ();
			yield return new WaitForSeconds (0.3f);
		} else {
			// Lighten the screen
			sE.LightenScreen ();
			yield return new WaitForSeconds (0.3f);
			
			// Create new threshol to ask for ratings
			nextLevelToRate = pS.levelReached + 5;
			// Clamped to 150. For example, a decline at levelReached 148 gives 153, which becomes
			// 150.
			if (nextLevelToRate > 150) {
				nextLevelToRate = 150;
			}
			// Both values are saved at once so the next launch continues the count.
			numRatingRequests++;
			PlayerPrefs.SetInt ("nextLevelToRate", nextLevelToRate);
			PlayerPrefs.SetInt ("numRatingRequests", numRatingRequests);
		}
		
		// Reset text box and proceed
		rateTheGameBox.transform.position = wC.hidden;
		// Cleared because MapScreen goes on to read choiceMade after this coroutine, and a
		// leftover 1 would be taken as the challenge button.
		choiceMade = 0;
	}
		
	/// <summary>
	/// Started directly from HandleBackButton rather than as a state, so it runs next to the
	/// current state. While quitBoxVisible is true it owns choiceMade.
	/// </summary>
	IEnumerator ShowingQuitAppDialog ()
	{
		// Dark 3d level, show text box which slides up
		sE.DarkenScreen ();
		// Placed at the camera's height, so it appears wherever the wall is scrolled.
		quitTheGameBox.transform.position = new Vector3 (-wC.worldWidth, Camera.main.transform.position.y, -9.6f);
		LeanTween.moveX (quitTheGameBox, 0f, 0.3f).setEase (LeanTweenType.easeOutBack);
		// wM is null until the wall scene has been loaded once, for example on the title screen.
		if (wM != null) {
			wM.FreezeScroll ();
			wM.canBeScrolled = false;
		}
		// TitleScreen checks this flag to leave the dialog's answers alone.
		quitBoxVisible = true;
		
		// wait for selection
		choiceMade = 0;
		// Any non-zero answer ends the wait.
		while (choiceMade == 0) {
			yield return null;
		}
		
		// Exit the game
		if (choiceMade == 666) {
			// Only 666 quits; any other answer closes the dialog and puts the screen back.
			Application.Quit ();
		}
		
		// Lighten the screen
		sE.screenDark = false;
		sE.LightenScreen ();		
		quitTheGameBox.transform.position = wC.hidden;
		quitBoxVisible = false;
		if (wM != null) {
			wM.canBeScrolled = true;
		}
		
		// Reset text box and proceed
		choiceMade = 0;
	}
	
	/// <summary>
	/// Polled while the no-diplomas card is up. Once numDiplomas becomes positive it starts
	/// levelSelected's challenge box; 2 returns to the wall and 1 buys a refill.
	/// </summary>
	IEnumerator ShowingNoDiplomas ()
	{
		runState = false;
		// This check runs before the answers, so a refill completed on an earlier pass starts the
		// level here.
		if (dP.numDiplomas > 0) {
			gM.RemoveLoseDiploma ();
			yield return new WaitForSeconds (0.5f);

			// Set the level and state
			currentLevel = levelSelected;
			levelSelected = 0;
			
			lM.LoadLevel (currentLevel);
			gM.ShowChallenge ();
			fB.DisplayFriendBar (currentLevel);
			state = "ShowLevelChallenge";
		}
		// The back answer gives input back to the wall, with the map marked as already displayed
		// so MapScreen skips its display work.
		if (choiceMade == 2) {
			choiceMade = 0;
			gM.RemoveLoseDiploma ();
			sE.LightenScreen ();
			levelSelected = 0;
			mapDisplayed = true;
			wM.AllowScrolling ();			
			gN.StartGhostNumbers (3);
			inputHandledBy = 1;
			state = "MapScreen";
		}
		// The purchase is only waited out; the diploma check above picks up a success on the next
		// pass.
		if (choiceMade == 1) {
			choiceMade = 0;
			pU.BuyProduct (Purchaser.snProductIDRefillDiplomas);
			while (pU.purchaseState == Purchaser.Processing) {
				yield return null;
			}
		}
		runState = true;
	}
	
	/// <summary>
	/// Answers on the challenge box: 2 returns to the wall, 1 unloads the wall, runs the level's
	/// tutorial and loads the level, 3 opens helper assignment. Any other value is cleared at the
	/// end.
	/// </summary>
	IEnumerator ShowLevelChallenge ()
	{
		runState = false;
		// A locked genius level can't be played: play is turned into back.
		if (currentLevel < 0 && choiceMade == 1 && wM.geniusDisplayObject [-1 * currentLevel].GetComponent<MapSquareController> ().locked) {
			choiceMade = 2;	
		}	
		// On return the wall's friends and cups are refreshed, and the map stays marked as
		// displayed.
		if (choiceMade == 2) {
			gM.RemoveChallenge ();
			sE.LightenScreen ();
			fB.RemoveFriendBar ();
			yield return new WaitForSeconds (0.25f);
			
			wM.PlaceFriendsOnWall ();
			wM.RefreshCups ();
			mapDisplayed = true;
			wM.AllowScrolling ();			
			gN.StartGhostNumbers (3);
			inputHandledBy = 1;
			state = "MapScreen";
		} else if (choiceMade == 1) {
			// The wall is wiped and unloaded before the tutorial, so the tutorial runs without it.
			sE.LightenScreen ();
			gM.RemoveChallenge ();
			fB.RemoveFriendBar ();
			yield return new WaitForSeconds (0.3f);
			
			sE.WipeScreen (Wall);
			yield return new WaitForSeconds (0.5f);
			
			// Destroy the wall
			gN.StopGhostNumbers ();
			UnloadWall ();
			mapDisplayed = false;		
			
			// Display a tutorial
			yield return StartCoroutine (tU.RunTutorialForCurrentLevel ());
			
			// Wipe the screen back in, unlock input and activate current level
			if (currentLevel == 100000) {
				// For 100000 the training or custom level is rebuilt; wall and genius levels are
				// loaded again by number.
				ReloadCustom ();
			} else {
				lM.LoadLevel (currentLevel);
			}
			state = "PrepareCurrentLevel";
		} else if (choiceMade == 3) {	
			// Display the setting
			sE.SetDarkDepth (-6.5f);
			// Helper assignment runs with the dark layer at depth -6.5; the default depth is
			// restored and the screen darkened again for the challenge box.
			sE.DarkenScreen ();
			yield return StartCoroutine (pOM.AssignPowerOps ());
			
			// Refresh display
			gM.SetHelpers ();
			choiceMade = 0;	
			sE.SetDarkDepthDefault ();			
			sE.DarkenScreen ();
		}
		// Clearing here drops any answer this state doesn't handle.
		choiceMade = 0;
		runState = true;
		yield return null;
	}
	
	/// <summary>
	/// Builds and shows the board for whatever LevelManager holds, for every level kind, then runs
	/// contextual tutorials and hands over to the matching play state.
	/// </summary>
	IEnumerator PrepareCurrentLevel ()
	{
		runState = false;
				
		// Fade the music starting
		sM.KillCurrentTrack ();
		// Music: positive levels get the normal track without a timer and the speed track with
		// one; 0 and genius levels get the genius track.
		if (currentLevel > 0) {
			if (lM.timer == 0) {	
				sM.PlayTrack (SoundManager.NormalLevel);
			} else {
				sM.PlayTrack (SoundManager.SpeedLevel);
			}
		} else {	
			sM.PlayTrack (SoundManager.GeniusLevel);
		}
		
		// Display the level board
		lD.InitDisplayObjectsForLevel ();
		
		// Places carrousel operators into level
		lP.currentOperator = lD.DisplayOperators (-1);
		
		// Unlock touch, sets operator state to active and displays selector circle, directional curves and goal text/cups
		yield return new WaitForSeconds (lD.DisplayLevel ());
		// Same order as the restore path, but the display calls get false and the player starts
		// fresh with Reset.
		hL.InitHighlighter ();
		lD.DisplayGoal (false);
				
		// Animate cup numbers
		if (lM.timer > 0) {
			lD.DisplayTimer ();
		} else {
			lD.DisplayMoves (false);
		}
		
		// Display the pause button
		lD.DisplayPauseButton ();
		
		// Setup default level state
		lD.DisplayScore (false);
		// Reset is called before the redo and helper displays, which read lP.
		lP.Reset ();
		
		// Display interface for redo and power ops
		if (lP.RedoOn) {
			lD.DisplayRedo ();
		}
		lD.DisplayPowerOps ();
		
		// This runs important contextual tutorials determined inside the function
		yield return StartCoroutine (tU.RunContextualTutorials ());
		
		// 200000 and 100000 both lead to PlayingChallenge's body, the latter through
		// PlayingCustom.
		if (currentLevel == 200000) {
			state = "PlayingChallenge";
		} else if (currentLevel == 100000) {
			state = "PlayingCustom";
		} else {
			state = "PlayingLevel";
		}

		runState = true;
	}

	/// <summary>
	/// Polled every frame during play; it does nothing until LevelPlayer reports Finished, then
	/// handles Won, Lost, Replay or Quit once and moves on.
	/// </summary>
	IEnumerator PlayingLevel ()
	{

		runState = false;

		// If the game has been won....
		if (lP.gameState == LevelPlayer.Finished) {
			// A win records the score and the reached level, logs analytics, plays the win and
			// bonus animations, clears the board and shows the report card.
			if (lP.gameResult == LevelPlayer.Won) {
				// Update game state
				lP.gameState = LevelPlayer.Off;
				
				// Update level progress
				pS.UpdatePlayerScore (currentLevel, lP.GetFinalScore ());
				// Progress is saved before any animation runs.
				pS.IncrementLevelReached (currentLevel);
		
				// Stop the music
				sM.KillCurrentTrack ();

				// Stop the highlights				
				hL.RemoveHighlighter ();

				// Track progress				
				if (lM.timer == 0) {
					// Events are named by level, as in level12 or level-3. Remaining is the moves
					// left (maxMoves minus numMoves) or, on timed levels, the seconds left.
					Analytics.CustomEvent ("level" + currentLevel.ToString (), new Dictionary<string, object> {
						{ "Score", lP.GetFinalScore () }, 
						{ "Result", "Won" }, 
						{ "Remaining", lM.maxMoves - lP.numMoves }, 
						{ "PowerOps", lP.usedPowerOp ? 1 : 0 }, 
						{ "Coins", pS.coins }, 
						
					});
				} else {
					Analytics.CustomEvent ("level" + currentLevel.ToString (), new Dictionary<string, object> {
						{ "Score", lP.GetFinalScore () }, 
						{ "Result", "Won" }, 
						{ "Remaining", lP.GetNumSecsLeft () }, 
						{ "PowerOps", lP.usedPowerOp ? 1 : 0 }, 
						{ "Coins", pS.coins }, 
						
					});
				}

				// Let gameplay settle - in case multiple is very last action
				yield return new WaitForSeconds (0.25f);

				// Show you won cups animation
				gM.ShowLevelWon (string.Empty);
				// Fixed pause for the cups animation before the bonus count.
				yield return new WaitForSeconds (2.25f);

				// Apply bonus swipe score                				
				// Reduce swipes by amount shown on cups - has animation
				if (lM.timer == 0) {
					// The leftover swipes or seconds are turned into score before the board
					// explodes.
					yield return StartCoroutine (lP.AddScoreForSwipes ());
				} else {
					yield return StartCoroutine (lP.AddScoreForSeconds ());
				}
				
				// Explode the level - notice cup number used - do this after score counting
				yield return StartCoroutine (lD.ExplodeLevel ());
				yield return new WaitForSeconds (0.7f);

				// Destroy all the objects
				lD.HideGoalObjects ();
				lD.HideOperators ();
				lD.HidePowerOp ();
				// Redo is only hidden on move-limited levels.
				if (lM.timer == 0) {
					lD.HideRedo ();
				}
				lD.HidePauseButton ();
				lD.HideScore ();
				lD.HideMoveObjects ();

				// Wait before displaying report card
				yield return new WaitForSeconds (0.75f);				
				
				// Dark the screen and show the report card - 	
				sE.DarkenScreen ();
				// The grade is read back from the stats after AwardGrade, into previousGradePlayed
				// for the grade watcher.
				gM.AwardGrade ();
				
				// Save grade for use in gradewatcher
				if (currentLevel > 0) {
					// Genius levels index ratingPerExam by their absolute value.
					gM.previousGradePlayed = pS.ratingPerLevel [currentLevel];
				} else {
					gM.previousGradePlayed = pS.ratingPerExam [-1 * currentLevel];
				}
				
				choiceMade = 0;
				state = "ResultWin";
				sM.PlayTrack (SoundManager.GameOver);
			} else if (lP.gameResult == LevelPlayer.Lost) {
				// A loss first offers a paid continue: 5 swipes on move levels or 20 seconds on
				// timed ones. A failed or declined purchase falls through to response 2.
				lP.gameState = LevelPlayer.Off;				
				sE.DarkenScreen ();

				// Create the messaging system
				Messenger m = new Messenger ();
				string priceTime = string.Empty;
				// An empty price means the product isn't available, and an alert replaces the
				// offer.
				if (lM.timer == 0) {
					priceTime = pU.GetPrice (Purchaser.snProductIDExtraSwipes); 
				} else {
					priceTime = pU.GetPrice (Purchaser.snProductIDExtraTime); 
				}
				if (priceTime != string.Empty) {
					if (lM.timer == 0) {
						m.Choice ("OUT OF SWIPES", "Play on?\n\nBuy 5 more swipes\nfor " + priceTime, "Buy swipes", swipeIcon);
					} else {
						m.Choice ("OUT OF TIME", "Play on?\n\nBuy 20 more seconds\nfor " + priceTime, "Buy seconds", timerIcon);
					}
					while (m.response == 0) {
						yield return null;
					}
					yield return new WaitForSeconds (0.3f);
					
					// Buy the product
					if (m.response == 1) {		
						if (lM.timer == 0) {
							pU.BuyProduct (Purchaser.snProductIDExtraSwipes);
						} else {
							pU.BuyProduct (Purchaser.snProductIDExtraTime);
						}
						while (pU.purchaseState == Purchaser.Processing) {
							yield return null;
						}
					
						// Purchased
						if (pU.purchaseState == Purchaser.PurchaseSucceeded) {	
							sE.LightenScreen ();
		
							// Give player more time
							if (lM.timer == 0) {							
								// Winding numMoves back by 5 restores five swipes. For example,
								// maxMoves 20 with numMoves 20 becomes 15, leaving 5.
								lP.numMoves -= 5;
								lD.DisplayMoves (true);
								// Operators become unlimited and a default active operator is
								// selected again, so play can go on.
								lM.MakeOpsUnlimited ();
								lP.currentOperator = lM.FindDefaultActiveOperator (-1);
								lD.UpdateSelectedOperatorDisplay (lP.currentOperator);
							} else {
								// The timer is reset to 20 with timerStarted false.
								lP.timerStarted = false;
								lM.timer = 20;
								lD.DisplayTimer ();
							}
							// Play resumes with state still PlayingLevel, so polling continues.
							lP.gameState = LevelPlayer.Running;
							
							
						} else {
							// Purchase falure
							m.response = 2;
						}
					}
				} else {
					// Message there are no swipes
					if (lM.timer == 0) {
						m.Alert ("OUT OF SWIPES", "Sorry, extra swipes\nare not available\nto buy\n\n\nPlease check you\ninternet connection");
					} else {
						m.Alert ("OUT OF TIME", "Sorry, extra seconds\nare not available\nto buy\n\n\nPlease check you\ninternet connection");
					}
					while (m.response == 0) {
						yield return null;
					}
					yield return new WaitForSeconds (0.3f);
					// After the unavailable alert, the loss is handled as declined.
					m.response = 2;
				}
				
				
				// 2 means the player didn't continue: the loss sounds play, a diploma is taken and
				// the retry card follows.
				if (m.response == 2) {
					sM.PlayEffect (SoundManager.LevelLost);
					sM.KillCurrentTrack ();
					sM.PlayTrack (SoundManager.GameOver);
					// Take away a diploma
					if (dP.numDiplomas == 1) {
						// On the last diploma, the card comes from ShowNoDiplomas. If that returns
						// false, choiceMade is preset to 2 so QuitRetry goes straight to the
						// loading screen.
						dP.LoseDiploma ();
						if (!gM.ShowNoDiplomas ()) {
							choiceMade = 2;
						}
					} else {
						// With more than one diploma, the lose-diploma card is shown before the
						// count drops.
						gM.ShowLoseDiploma ();
						dP.LoseDiploma ();
					}

					// Track progress	
					Analytics.CustomEvent ("level" + currentLevel.ToString (), new Dictionary<string, object> {
						{ "Score", 0 },
						{ "Result", "Lost" }, 
						{ "RemainingCaptures", lP.NumCapturesLeft () }, 
						{ "PowerOps", lP.usedPowerOp ? 1 : 0 }, 
						{ "Coins", pS.coins }
					});

					state = "QuitRetry";
				}
			} else if (lP.gameResult == LevelPlayer.Replay) {
				// Take away a diploma
				if (lP.startedPlaying ()) {
					// Replay costs a diploma only if the player had started playing.
					dP.LoseDiploma ();
				}	
						
				// Track progress	
				Analytics.CustomEvent ("level" + currentLevel.ToString (), new Dictionary<string, object> {
					{ "Score", 0 },
					{ "Result", "Replay" }, 
					{ "RemainingCaptures", lP.NumCapturesLeft () }, 
					{ "PowerOps", lP.usedPowerOp ? 1 : 0 }, 
					{ "Coins", pS.coins }
				});
				
				// Do the exit animation for current level
				if (hL.RemoveHighlighter ()) {
					yield return new WaitForSeconds (0.2f);
				}
				// RemoveLevel returns the exit animation's length, which is waited out below
				// before the objects are destroyed.
				float delay = lD.RemoveLevel ();
				lD.HideOperators ();
				lD.HidePowerOp ();
				if (lM.timer > 0) {
					lD.HideTimerObjects ();
				} else {
					lD.HideRedo ();
					lD.HideMoveObjects ();
				}
				lD.HideGoalObjects ();
				lD.HidePauseButton ();
				lD.HideScore ();
				
				yield return new WaitForSeconds (delay);
				
				// Destroys all objects used by the level
				lD.ResetLevelDisplayObjects ();

				// Take away power ops
				yield return StartCoroutine (pOM.AssignPowerOps ());
		
				// Wipe the screen back in, unlock input and activate current level
				sE.LightenScreen ();
				// The state is set before the level loads; runState stays false until the end, so
				// nothing runs early.
				state = "PrepareCurrentLevel";
				lM.LoadLevel (currentLevel);
			} else if (lP.gameResult == LevelPlayer.Quit) {
				// Quit charges a diploma like Replay, drops the board and returns to the loading
				// screen.
				lP.gameState = LevelPlayer.Off;
				// Take away a diploma
				
				if (lP.startedPlaying ()) {
					Debug.Log ("removing a diploma");
					dP.LoseDiploma ();
				}	

				// Track progress	
				Analytics.CustomEvent ("level" + currentLevel.ToString (), new Dictionary<string, object> {
					{ "Score", 0 },
					{ "Result", "Quit" }, 
					{ "RemainingCaptures", lP.NumCapturesLeft () }, 
					{ "PowerOps", lP.usedPowerOp ? 1 : 0 }, 
					{ "Coins", pS.coins }
				});
				
				// Do the exit animation for current level
				lD.HideGoalObjects ();
				lD.HideOperators ();
				lD.HidePowerOp ();
				lD.HidePauseButton ();
				if (lM.timer > 0) {
					lD.HideTimerObjects ();
				} else {
					lD.HideRedo ();
					lD.HideMoveObjects ();
				}
				lD.HideScore ();
				hL.RemoveHighlighter ();
				yield return new WaitForSeconds (0.3f);
				// FallLevel returns the fall animation's length, which is waited out before the
				// reset.
				yield return new WaitForSeconds (lD.FallLevel ());
				sM.PlayTrack (SoundManager.GameOver);		
				lD.ResetLevelDisplayObjects ();
				state = "LoadingScreen";
			}
		}	
	
		runState = true;
		yield return null;
	}
	
	/// <summary>
	/// A training session or a custom level (currentLevel 100000) is played as a challenge is, but
	/// free: its result goes to the training calendar or the custom stats.
	/// </summary>
	IEnumerator PlayingCustom ()
	{
		// Returns PlayingChallenge's own enumerator, so starting PlayingCustom by name runs the
		// challenge body, which tests currentLevel for 100000.
		return PlayingChallenge ();
	}

	/// <summary>
	/// Sends the result of a 100000 level to Training when playingTraining is set, and otherwise to
	/// CustomPerformance with the chosen difficulty (a win also records whether a helper was used).
	/// </summary>
	void RecordCustom (bool won)
	{
		// playingTraining is set when ShowCustomFreeplay or ShowTrainingDifficulty start a level.
		if (playingTraining) {
			if (won) {
				tR.RegisterWin ();
			} else {
				tR.RegisterLoss ();
			}
		} else if (won) {
			cP.RegisterWin (cF.difficultyChosen, lP.usedPowerOp);
		} else {
			cP.RegisterLoss (cF.difficultyChosen);
		}
	}

	// Builds the training session or the custom level being played again
	void ReloadCustom ()
	{
		// Dispatches on the same playingTraining flag as RecordCustom.
		if (playingTraining) {
			tR.RestoreTrainingLevel ();
		} else {
			cF.RestoreCustomLevel ();
		}
	}

	/// <summary>
	/// Same result codes as PlayingLevel, but challenges never cost diplomas. For prize challenges,
	/// every path that returns to the loading screen restores the player's saved helpers.
	/// </summary>
	IEnumerator PlayingChallenge ()
	{
		// Polled during a prize challenge, training or custom level. It records results through
		// analytics for prize challenges and through RecordCustom otherwise.
		runState = false;
		
		// If the game has been won....
		if (lP.gameState == LevelPlayer.Finished) {
			if (lP.gameResult == LevelPlayer.Won) {
				// Update game state
				lP.gameState = LevelPlayer.Off;
				// Stop the music
				sM.KillCurrentTrack ();

				// Record
				if (currentLevel == 100000) {
					// Training and custom results go to RecordCustom; prize challenges log
					// Challenge plus the challenge id.
					RecordCustom (true);
				} else {
				Analytics.CustomEvent ("Challenge" + cM.currentPrizeChallenge.ToString (), new Dictionary<string, object> {
					{ "Result", 1 }
				});
				}
				
				// Let gameplay settle - in case multiple is very last action
				yield return new WaitForSeconds (0.25f);

				// Stop the highlights				
				hL.RemoveHighlighter ();
				
				// Show you won cups animation
				gM.ShowLevelWon ("");
				yield return new WaitForSeconds (2.25f);
				// Only prize challenges darken the screen and run WonChallenge.
				if (currentLevel != 100000) {
				sE.DarkenScreen ();

				// Add to essential metrics
				yield return StartCoroutine (cM.WonChallenge ());
				sE.LightenScreen ();
				}

				// Explode the level - notice cup number used - do this after score counting
				yield return StartCoroutine (lD.ExplodeLevel ());
				yield return new WaitForSeconds (0.75f);

				// Destroy all the objects
				lD.HideGoalObjects ();
				lD.HideOperators ();
				lD.HidePowerOp ();
				// Unlike PlayingLevel, redo is hidden here on every challenge.
				lD.HideRedo ();
				lD.HidePauseButton ();
				lD.HideScore ();
				lD.HideMoveObjects ();

				// Wait before displaying report card
				yield return new WaitForSeconds (0.75f);				
				sM.PlayTrack (SoundManager.GameOver);
				lD.ResetLevelDisplayObjects ();
				// Prize challenges hand back the helpers saved before they began.
				if (currentLevel != 100000) {
					pOM.RestorePlayerPowerOps ();
				}
				state = "LoadingScreen";
			} else if (lP.gameResult == LevelPlayer.Lost) {
				lP.gameState = LevelPlayer.Off;
				sE.DarkenScreen ();
				// A loss only records and shows the lose card; challenges take no diploma.
				if (currentLevel == 100000) {
					RecordCustom (false);
				} else {
				Analytics.CustomEvent ("Challenge" + cM.currentPrizeChallenge.ToString (), new Dictionary<string, object> {
					{ "Result", 0 }
				});
				}
				
				sM.PlayEffect (SoundManager.LevelLost);
				sM.KillCurrentTrack ();
				sM.PlayTrack (SoundManager.GameOver);
				// ShowLose is QuitRetry's card for challenges, where wall levels get
				// ShowLoseDiploma.
				gM.ShowLose ();
				state = "QuitRetry";
			} else if (lP.gameResult == LevelPlayer.Replay) {
				// Track progress	
				if (currentLevel != 100000) {
				Analytics.CustomEvent ("Challenge" + cM.currentPrizeChallenge.ToString (), new Dictionary<string, object> {
					{ "Result", 0 }					
				});
				}
				
				// Do the exit animation for current level
				if (hL.RemoveHighlighter ()) {
					yield return new WaitForSeconds (0.2f);
				}
				float delay = lD.RemoveLevel ();
				lD.HideOperators ();
				lD.HidePowerOp ();
				if (lM.timer > 0) {
					lD.HideTimerObjects ();
				} else {
					lD.HideRedo ();
					lD.HideMoveObjects ();
				}
				lD.HideGoalObjects ();
				lD.HidePauseButton ();
				lD.HideScore ();
				
				yield return new WaitForSeconds (delay);
				
				// Destroys all objects used by the level
				lD.ResetLevelDisplayObjects ();
				
				// A training session or custom level is built again, with the player's own helpers
				if (currentLevel == 100000) {
					// Training and custom levels are rebuilt with the player's own helpers.
					yield return StartCoroutine (pOM.AssignPowerOps ());
					sE.LightenScreen ();
					ReloadCustom ();
					state = "PrepareCurrentLevel";
					// runState is set here because yield break skips the reset at the end of the
					// method.
					runState = true;
					yield break;
				}
				
				// Toggle off temporay challenge power ops
				yield return StartCoroutine (cM.OfferHelpers ());
		
				// Wipe the screen back in, unlock input and activate current level
				lM.LoadChallenge ();
				// A prize challenge is offered its helpers again and reloaded.
				state = "PrepareCurrentLevel";
			} else if (lP.gameResult == LevelPlayer.Quit) {
				lP.gameState = LevelPlayer.Off;
				
				// Do the exit animation for current level
				lD.HideGoalObjects ();
				lD.HideOperators ();
				lD.HidePowerOp ();
				lD.HidePauseButton ();
				if (lM.timer > 0) {
					lD.HideTimerObjects ();
				} else {
					lD.HideRedo ();
					lD.HideMoveObjects ();
				}
				lD.HideScore ();
				hL.RemoveHighlighter ();
				if (currentLevel != 100000) {
				Analytics.CustomEvent ("Challenge" + cM.currentPrizeChallenge.ToString (), new Dictionary<string, object> {
					{ "Result", 0 }
				});
				}
				yield return new WaitForSeconds (0.3f);
				yield return new WaitForSeconds (lD.FallLevel ());
				sM.PlayTrack (SoundManager.GameOver);
				lD.ResetLevelDisplayObjects ();
				// Helpers are restored on quit as on a win.
				if (currentLevel != 100000) {
					pOM.RestorePlayerPowerOps ();
				}
				state = "LoadingScreen";
			}
		}	
		
		runState = true;
		yield return null;
	}
	
	/// <summary>
	/// Polled while the report card is up: 1 or 2 remove it and show friend progress.
	/// </summary>
	IEnumerator ResultWin ()
	{
		runState = false;
		
		// The answer is cleared, so FriendProgress waits for a new one.
		if (choiceMade == 1 || choiceMade == 2) {
			choiceMade = 0;

			gM.RemoveReportCard ();
			yield return new WaitForSeconds (0.5f);
			
			// Update friend bar with own animations
			fB.StartCoroutine ("UpdateFriendBar", currentLevel);
			
			// UpdateFriendBar was started on the FriendBar component itself, so it runs there next
			// to this state.
			state = "FriendProgress";
		}
		
		runState = true;
	}
	
	/// <summary>
	/// Polled while the friend bar is up: 1 continues (with any helper unlock) to the loading
	/// screen, 2 replays the same level.
	/// </summary>
	IEnumerator FriendProgress ()
	{
		runState = false;
			
		// PowerOpToUnlock returns -1 when this level unlocks no helper.
		if (choiceMade == 1) {
			choiceMade = 0;
			
			// Remove friend progress
			fB.RemoveFriendBar ();
			lD.ResetLevelDisplayObjects ();
			
			// Power Op Unlock
			int unlockIndex = pOM.PowerOpToUnlock (currentLevel);
			// The unlock sequence takes over; the screen is only lightened here when there is
			// nothing to unlock.
			if (unlockIndex != -1) {
				yield return new WaitForSeconds (0.3f);
				yield return StartCoroutine (pOM.UnlockPowerOp (unlockIndex));
			} else {
				sE.LightenScreen ();
				yield return new WaitForSeconds (0.5f);
			}
						
			state = "LoadingScreen";
		} else if (choiceMade == 2) {
			choiceMade = 0;
			
			// Remove friend progress
			fB.RemoveFriendBar ();
			yield return new WaitForSeconds (0.5f);

			lD.ResetLevelDisplayObjects ();
			// The replay is free: the state is set, helpers reassigned and the level loaded again
			// by number.
			state = "PrepareCurrentLevel";
			
			// Helpers are reassigned before the level reloads.
			yield return StartCoroutine (pOM.AssignPowerOps ());
			sE.LightenScreen ();
			
			// Reload the current level
			lM.LoadLevel (currentLevel);
		}
		
		runState = true;
	}
	
	/// <summary>
	/// Polled while the lose card is up: 1 retries and 2 leaves to the loading screen. Wall levels
	/// may need a diploma purchase first.
	/// </summary>
	IEnumerator QuitRetry ()
	{
		runState = false;
		if (choiceMade > 0) {
		
			
			// Retrying a wall or genius level with no diplomas requires a refill.
			if (choiceMade == 1 && dP.numDiplomas == 0 && currentLevel != 200000 && currentLevel != 100000) {
				pU.BuyProduct (Purchaser.snProductIDRefillDiplomas);
				while (pU.purchaseState == Purchaser.Processing) {
					yield return null;
				}
				// A failed purchase clears the answer and leaves the card up; runState is set by
				// hand because yield break skips the end.
				if (pU.purchaseState != Purchaser.PurchaseSucceeded) {
					choiceMade = 0;
					runState = true;
					// Wait and enable everything
					yield break;
				}
			}

			// Both answers clear the board in the same way before branching.
			lP.gameState = LevelPlayer.Off;
			sE.LightenScreen ();
			
			// Remove the card
			if (currentLevel != 200000 && currentLevel != 100000) {
				// Wall levels show the lose-diploma card, challenges the plain lose card.
				gM.RemoveLoseDiploma ();
			} else {
				gM.RemoveLose ();
			}
			yield return new WaitForSeconds (0.5f);
		
			// Do the exit animation for current level
			lD.HideGoalObjects ();
			lD.HideOperators ();
			lD.HidePowerOp ();
			lD.HidePauseButton ();
			if (lM.timer > 0) {
				lD.HideTimerObjects ();
			} else {
				lD.HideRedo ();
				lD.HideMoveObjects ();
			}
			lD.HideScore ();
			hL.RemoveHighlighter ();
			yield return new WaitForSeconds (0.3f);
			yield return new WaitForSeconds (lD.FallLevel ());
						
			if (choiceMade == 1) {
				// The answer is read again after the exit animations, so 1 and 2 are handled only
				// here.
				choiceMade = 0;
				// Reset objects
				lD.ResetLevelDisplayObjects ();
				// Prize challenges are offered helpers again; other levels reassign the player's
				// own.
				state = "PrepareCurrentLevel";
				
				// Manaae power ops
				if (currentLevel == 200000) {
					// Each kind is reloaded its own way: challenge, custom or training, or by
					// level number.
					yield return StartCoroutine (cM.OfferHelpers ());
				} else {
					yield return StartCoroutine (pOM.AssignPowerOps ());
				}
				sE.LightenScreen ();

				// Re-load the current level
				if (currentLevel == 200000) {
					lM.LoadChallenge ();
				} else if (currentLevel == 100000) {
					ReloadCustom ();
				} else {
					lM.LoadLevel (currentLevel);
				}
			}
			
			if (choiceMade == 2) {
				choiceMade = 0;
				// Reset objects
				lD.ResetLevelDisplayObjects ();
				if (currentLevel == 200000) {
					// Leaving a prize challenge hands back the helpers saved before it.
					pOM.RestorePlayerPowerOps ();
				}
				state = "LoadingScreen";
			}
		}
		
		runState = true;
	}
	
	/// <summary>
	/// Resumes the state saved by StartIdling, with any answer given while idle cleared.
	/// </summary>
	public void StopIdling ()
	{
		choiceMade = 0;
		state = previousState;
		runState = true;
	}
	
	/// <summary>
	/// Parks the state machine in Idling until StopIdling restores the saved state.
	/// </summary>
	public void StartIdling ()
	{
		previousState = state;
		state = "Idling";
		runState = true;
	}
	
	/// <summary>
	/// Takes one frame and releases the gate, so Update keeps restarting it while idle.
	/// </summary>
	IEnumerator Idling ()
	{
		runState = false;
		yield return null;
		runState = true;
	}
	
	/// <summary>
	/// Runs the current state, raycasts touch taps while inputHandledBy is 0, and checks the back
	/// key every frame.
	/// </summary>
	void Update ()
	{
		// Run the states
		if (runState) {
			// StartCoroutine with a string looks the method up by name, so state must name a
			// coroutine. Each state clears runState at once, so only one copy starts.
			StartCoroutine (state);
		}	
		
		// Detect user input on things that need checking in normal play
		if (inputHandledBy == 0) {
			// Only the first finger is used, and only while this class owns input.
			if (Input.touchCount > 0) {
				// only think about the first finger
				Touch oneTouch = Input.GetTouch (0);
                
				// A touch start is turned into a world point on this camera's near plane and cast
				// along +z; any collider hit receives OnTap, and a collider with no receiver is
				// ignored.
				if (oneTouch.phase == TouchPhase.Began) {
			
					// Get a world point based on input
					Vector3 vec = GetComponent<Camera>().ScreenToWorldPoint (
                    	new Vector3 (oneTouch.position.x, oneTouch.position.y, GetComponent<Camera>().nearClipPlane));
                   	// GetComponent<Camera> means this script must sit on the camera object.
                   	Ray raycast  = new Ray(vec, new Vector3(0, 0, 1));
					RaycastHit raycastHit;
					
					if (Physics.Raycast (raycast, out raycastHit)) {
						raycastHit.collider.SendMessage ("OnTap", SendMessageOptions.DontRequireReceiver);
					}        
				}
				// A touch end anywhere sets screenTouched for the intro's tap prompts.
				if (oneTouch.phase == TouchPhase.Ended) {    
					screenTouched = true; 	
				}
			}
		}

		// Runs even while a state is busy, so it can answer dialogs mid-coroutine.
		HandleBackButton ();
	}

	/// <summary>
	/// Maps the Escape key (the Android back key) to the right answer in priority order: ignored
	/// during scene loads and reward claims, then the top Messenger, then helper overlays, then
	/// pages on a dark screen, pause, or the quit dialog.
	/// </summary>
	private void HandleBackButton ()
	{
		if (Application.isLoadingLevel) {
			return;
		}
		
		// Business buying rewards on startup
		if (rC.status != RewardClaimer.Inactive) {
			// A reward claim in progress blocks the back key entirely.
			return;
		}
		
		// Escape is checked last, after both early returns.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			// Update this for any more states which need to decide the path back
			Messenger m = Messenger.GetTop ();
			// An open message is dismissed with response 2, which its waiting loop treats as
			// declined.
			if (m != null) {
				m.response = 2;
				m.Remove ();
			} else {
				// Helper overlays come before anything else on screen.
				if (pOM.instructionOn) {	
					((SoundManager)FindObjectOfType (typeof(SoundManager))).PlayEffect (SoundManager.ButtonPress);
					((PowerOpManager)FindObjectOfType (typeof(PowerOpManager))).KillPowerOp ();
				} else if (pOM.choosePowerOpVisible) {
					// With the helper chooser up, the key answers 1.
					choiceMade = 1;
				} else if (pOM.purchaseToolVisible) {
					((SoundManager)FindObjectOfType (typeof(SoundManager))).PlayEffect (SoundManager.ButtonPress);
					pOM.toolPurchaseState = PowerOpManager.ToolPurchaseExit;
				} else {
					// Handled here when this class owns input, or when the wall owns it and no
					// challenge page is shown; otherwise the wall goes back to its current tab.
					if (inputHandledBy == 0 || (inputHandledBy == 1 && !cM.isChallengeShowing ())) {
						// Handle back events depending on current dark level
						if (sE.IsDarkened () || lP.gameState == LevelPlayer.OfferingRedo) {
							// Check to see if a dark settings page is in use
							OptionsPage op = (OptionsPage)FindObjectOfType (typeof(OptionsPage));
							// An options page on the dark screen steps back: from the options list
							// it closes the page, from a sub-page it returns to the list.
							if (op != null && op.isVisible ()) {
								if (op.isShowingOptions ()) {
									op.RemoveOptionsPage ();
								} else {
									op.ShowOptions ();
								}
							} else {
								// Check to see pause menu and bump selction back up 
								if (lP.gameState == LevelPlayer.Paused) {
									// When paused, the key presses Continue on the pause menu.
									// Otherwise 2 is the back answer that ShowLevelChallenge,
									// ShowCustomFreeplay, ShowTraining, ShowingNoDiplomas and
									// QuitRetry act on, while 93 is sent during a tutorial or a
									// running level.
									pM.choiceMade = PauseMenu.Continue;
								} else {
									// Go back to previous dialog
									choiceMade = tU.tutorialIsRunning || lP.gameState == LevelPlayer.Running ? 93 : 2;
								}
							}
						} else {
							// Check for level playing - open pause menu	
							if (lP.gameState == LevelPlayer.Running && !tU.tutorialIsRunning) {
								// On a running level outside a tutorial the key sets choiceMade to
								// 3.
								choiceMade = 3;
							} else if (inputHandledBy == 0 && lP.gameResult == LevelPlayer.Won) {
								// Do nothing
							} else {
								// Elsewhere, except while a won level is showing its result, the
								// quit dialog opens.
								StartCoroutine (ShowingQuitAppDialog ());
							}
						}
					} else {
						// Switch back to the store
						TabManager tbM = (TabManager)FindObjectOfType (typeof(TabManager));
						// A tab switch already in progress is left to finish.
						if (tbM != null && !tbM.isSwitching) {
							StartCoroutine (tbM.SwitchTabs (tbM.currentTabConfig));        
						}
					}
				}
			}
		}		
	}

	/// <summary>
	/// Creates both logo objects at wC.hidden, makes them transparent, then sizes and places them.
	/// Only the lettering is faded in; the full logo stays transparent until a later LoadingScreen
	/// pass.
	/// </summary>
	IEnumerator ShowTitleLogo ()
	{
		logoTextObject = Instantiate ((GameObject)Resources.Load ("LOGO/LogoLettering", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;
		fullLogoObject = Instantiate ((GameObject)Resources.Load ("LOGO/LogoFull", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;

		LeanTween.alpha (logoTextObject, 0f, 0.1f);
		LeanTween.alpha (titleTextObject, 0f, 0.1f);
		LeanTween.alpha (fullLogoObject, 0f, 0.1f);
		yield return new WaitForSeconds (0.1f);
		tM.ScaleGameObjectToHeight (logoTextObject, wC.worldHeight / 15f);
		// The lettering is rescaled to three quarters of the world width when the height-based
		// scale comes out too large by this test.
		if (logoTextObject.transform.localScale.y > wC.worldWidth * 0.75f) {
			tM.ScaleGameObjectToWidth (logoTextObject, wC.worldWidth * 0.75f);
		}
		// The lettering sits a third of the world height above centre and the full logo a quarter
		// above.
		logoTextObject.transform.position = new Vector3 (0, wC.worldHeight / 3f, -1);
		fullLogoObject.transform.position = new Vector3 (0, wC.worldHeight / 4f, -1);
		tM.ScaleGameObjectToWidth (fullLogoObject, wC.worldHeight / 2f);
		LeanTween.alpha (logoTextObject, 1f, 0.25f);				
	}
	
	/// <summary>
	/// Sets the alpha at once, with no tween, on the renderer's material.
	/// </summary>
	void SetAlpha (GameObject g, float a)
	{
		Color col = g.GetComponent<Renderer> ().material.color;
		col.a = a;
		g.GetComponent<Renderer> ().material.color = col;
	}
	
	/// <summary>
	/// Plays a two-screen intro. Each screen waits for a tap, logs an introCompleted stage, then
	/// fades and destroys its objects. At the end seenIntro is saved and the state moves to
	/// BasicTutorial.
	/// </summary>
	IEnumerator Intro ()
	{
		runState = false;
		yield return new WaitForSeconds (1f);

		// Warning box description	
		GameObject warningBox = Instantiate ((GameObject)Resources.Load ("INTRO/WarningBox", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;
		GameObject warningRipple1 = Instantiate ((GameObject)Resources.Load ("INTRO/WarningRipple", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;
		GameObject warningRipple2 = Instantiate ((GameObject)Resources.Load ("INTRO/WarningRipple", typeof(GameObject)), wC.hidden, Quaternion.identity)as GameObject;

		tM.ScaleGameObjectToHeight (warningBox, wC.worldHeight / 8);
		tM.ScaleGameObjectToHeight (warningRipple1, wC.worldHeight / 8);
		tM.ScaleGameObjectToHeight (warningRipple2, wC.worldHeight / 8);
		Vector3 warningScale = warningBox.transform.localScale;
		// Ripples grow to 1.5 times width and 2 times height of their scaled size.
		Vector3 rippleScale = new Vector3 (warningRipple1.transform.localScale.x * 1.5f, warningRipple1.transform.localScale.y * 2, 1);

		SetAlpha (warningBox, 0);
		// Shrunk to zero after its size was saved, so the tween below pops it up to full size.
		warningBox.transform.localScale = Vector3.zero;
		warningBox.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.15f, -2);

		GameObject line2Object = Instantiate (textArialRoundPrefab, wC.hidden, Quaternion.identity)as GameObject;
		GameObject line3Object = Instantiate (textArialRoundPrefab, wC.hidden, Quaternion.identity)as GameObject;
		// Cloned from line2Object before the text objects are scaled; each is scaled on its own
		// below.
		GameObject titleObject = Instantiate (line2Object, wC.hidden, Quaternion.identity)as GameObject;
		GameObject candyObject = (GameObject)Resources.Load ("Candy", typeof(GameObject));
		candyObject = Instantiate (candyObject, wC.hidden, Quaternion.identity)as GameObject;
		GameObject cowObject = (GameObject)Resources.Load ("Cow", typeof(GameObject));
		cowObject = Instantiate (cowObject, wC.hidden, Quaternion.identity)as GameObject;
		GameObject crossObject1 = (GameObject)Resources.Load ("Cross", typeof(GameObject));
		GameObject crossObject2 = Instantiate (crossObject1, wC.hidden, Quaternion.identity)as GameObject;
		crossObject1 = Instantiate (crossObject1, wC.hidden, Quaternion.identity)as GameObject;
		GameObject continueObject = Instantiate (textArialRoundPrefab, wC.hidden, Quaternion.identity)as GameObject;
		
		tM.ScaleTextToHeight (titleObject, wC.worldHeight * 0.04f);
		tM.ScaleTextToHeight (line2Object, wC.worldHeight * 0.04f);
		tM.ScaleTextToHeight (line3Object, wC.worldHeight * 0.04f);
		tM.ScaleTextToHeight (continueObject, wC.worldHeight * 0.03f);
		titleObject.GetComponent<TextMesh> ().text = "There are no CANDIES";
		line2Object.GetComponent<TextMesh> ().text = "or CUTE ANIMALS";
		line3Object.GetComponent<TextMesh> ().text = "in this game";
		SetAlpha (titleObject, 0);
		SetAlpha (line2Object, 0);
		SetAlpha (line3Object, 0);
		SetAlpha (crossObject1, 0);
		SetAlpha (crossObject2, 0);
		
		// Drop in the warning box
		SetAlpha (warningRipple1, 0.5f);
		SetAlpha (warningRipple2, 0.5f);
		LeanTween.alpha (warningBox, 1, 0.5f);
		LeanTween.scale (warningBox, warningScale, 0.5f);
		yield return new WaitForSeconds (0.5f);
		// After the pop-in, the box pulses between full size and 95 percent.
		LeanTween.scale (warningBox, new Vector3 (warningBox.transform.localScale.x * 0.95f, 
			warningBox.transform.localScale.y * 0.95f, 1), 0.5f).setEase (LeanTweenType.linear).setLoopPingPong (); 

		warningRipple1.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.15f, -1.5f);
		warningRipple2.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.15f, -1.5f);
		// Each ripple grows and fades over one second on a clamped loop; the second starts half a
		// second later so they alternate.
		LeanTween.scale (warningRipple1, new Vector3 (rippleScale.x, rippleScale.y, 1), 1f).setEase (LeanTweenType.linear).setLoopClamp ();
		LeanTween.alpha (warningRipple1, 0, 1f).setLoopClamp ();
		yield return new WaitForSeconds (0.5f);
		// The second ripple is offset by the half-second wait above.
		LeanTween.scale (warningRipple2, new Vector3 (rippleScale.x, rippleScale.y, 1), 1f).setEase (LeanTweenType.linear).setLoopClamp ();
		LeanTween.alpha (warningRipple2, 0, 1f).setLoopClamp ();
		yield return new WaitForSeconds (0.5f);
		
		// Position titles and start show them
		titleObject.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.32f, -2);
		line2Object.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.40f, -2);
		line3Object.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.48f, -2);
		iTween.FadeTo (titleObject, iTween.Hash ("a", 1, "Time", 0.5f));
		yield return new WaitForSeconds (0.75f);
		iTween.FadeTo (line2Object, iTween.Hash ("a", 1, "Time", 0.5f));
		yield return new WaitForSeconds (0.75f);
		iTween.FadeTo (line3Object, iTween.Hash ("a", 1, "Time", 0.5f));
		yield return new WaitForSeconds (0.75f);
		
		// Next section - Show what exists or doesn't exist
		candyObject.transform.position = new Vector3 (-wC.worldWidth / 4, wC.worldHeight / 2 - wC.worldHeight * 0.65f, -2);
		iTween.ScaleFrom (candyObject, iTween.Hash ("x", 0, "y", 0, "time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
		cowObject.transform.position = new Vector3 (wC.worldWidth / 5, wC.worldHeight / 2 - wC.worldHeight * 0.65f, -2);
		iTween.ScaleFrom (cowObject, iTween.Hash ("x", 0, "y", 0, "time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
		yield return new WaitForSeconds (1f);
		crossObject2.transform.position = new Vector3 (wC.worldWidth / 4, wC.worldHeight / 2 - wC.worldHeight * 0.65f, -3f);
		crossObject1.transform.position = new Vector3 (-wC.worldWidth / 4, wC.worldHeight / 2 - wC.worldHeight * 0.65f, -3f);
		sM.PlayEffect (SoundManager.Swipe);
		iTween.FadeTo (crossObject1, iTween.Hash ("a", 1, "time", 0.5f));
		iTween.ScaleFrom (crossObject1, iTween.Hash (
			"x", crossObject1.transform.localScale.x * 3, 
			"y", crossObject1.transform.localScale.y * 3, 
			"time", 0.5f, 
			"easetype", iTween.EaseType.easeOutBounce));
		iTween.PunchScale (candyObject, iTween.Hash (
			"x", candyObject.transform.localScale.x * 0.4f, 
			"y", candyObject.transform.localScale.y * 0.2f, 
			"time", 0.4f, 
			"delay", 0.2f));
		yield return new WaitForSeconds (0.25f);
		sM.PlayEffect (SoundManager.Stamp);
		
		yield return new WaitForSeconds (0.15f);
		sM.PlayEffect (SoundManager.Swipe);
		iTween.FadeTo (crossObject2, iTween.Hash ("a", 1, "time", 0.5f));
		iTween.ScaleFrom (crossObject2, iTween.Hash (
			"x", crossObject2.transform.localScale.x * 3, 
			"y", crossObject2.transform.localScale.y * 3, 
			"time", 0.5f, 
			"easetype", iTween.EaseType.easeOutBounce));
		iTween.PunchScale (cowObject, iTween.Hash (
			"x", cowObject.transform.localScale.x * 0.4f, 
			"y", cowObject.transform.localScale.y * 0.2f, 
			"time", 0.4f, 
			"delay", 0.2f));
		yield return new WaitForSeconds (0.25f);
		sM.PlayEffect (SoundManager.Stamp);
		
		// Next section - continue buddy
		continueObject.transform.position = new Vector3 (0, -wC.worldHeight * 0.4f, -2);
		continueObject.GetComponent<TextMesh> ().text = "Tap if you can handle that";
		iTween.FadeTo (continueObject, iTween.Hash ("a", 1, "Time", 0.5f));
		yield return new WaitForSeconds (0.5f);
		
		// Button flicker to say something
		iTween.FadeTo (continueObject, iTween.Hash ("a", 0.3f, "looptype", iTween.LoopType.pingPong, "Time", 0.5f));
				
		// Cleared before the wait so an earlier touch can't skip the prompt.
		screenTouched = false;
		while (!screenTouched) {
			yield return null;
		}
		screenTouched = false;
		sM.PlayEffect (SoundManager.ButtonPress);
		
		// Game is not for early child - cancel ripple
		LeanTween.cancel (warningRipple1);
		LeanTween.cancel (warningRipple2);
		LeanTween.cancel (warningBox);
		LeanTween.alpha (warningRipple1, 0, 0.5f);
		LeanTween.alpha (warningRipple2, 0, 0.5f);
		// The looping tweens are cancelled before these fades, so the fade to zero isn't
		// overridden.
		LeanTween.alpha (warningBox, 0, 0.5f);
		
		// Track progress	
		Analytics.CustomEvent ("introCompleted", new Dictionary<string, object> {
			{ "stage", 1 }, 
		});

		// Stage 3
		iTween.FadeTo (continueObject, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		iTween.FadeTo (titleObject, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		iTween.FadeTo (line2Object, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		iTween.FadeTo (line3Object, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		iTween.FadeTo (cowObject, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		iTween.FadeTo (candyObject, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		iTween.FadeTo (crossObject1, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		iTween.FadeTo (crossObject2, iTween.Hash ("a", 0, "easetype", iTween.EaseType.linear, "Time", 0.5f));
		yield return new WaitForSeconds (0.55f);
		Destroy (line2Object);
		Destroy (line3Object);
		Destroy (candyObject);
		Destroy (cowObject);
		Destroy (crossObject1);
		Destroy (crossObject2);
		Destroy (warningBox);
		Destroy (warningRipple1);
		Destroy (warningRipple2);
		
		// Next sub section - what actually needs to be done
		GameObject statement1 = (GameObject)Resources.Load ("INTRO/IntroLabel", typeof(GameObject));
		GameObject statement2 = Instantiate (statement1, wC.hidden, Quaternion.identity)as GameObject;
		GameObject statement3 = Instantiate (statement1, wC.hidden, Quaternion.identity)as GameObject;
		GameObject statement4 = Instantiate (statement1, wC.hidden, Quaternion.identity)as GameObject;
		// Only instances are changed below; the prefab itself is untouched.
		statement1 = Instantiate (statement1, wC.hidden, Quaternion.identity)as GameObject;
		tM.ScaleGameObjectToHeight (statement1, wC.worldHeight / 10);
		statement1.transform.FindChild ("LabelText").GetComponent<TextMesh> ().text = "OBSERVE";
		statement1.GetComponent<Renderer> ().material.mainTexture = (Texture2D)Resources.Load ("BUTTONS/ButtonWideOrange", typeof(Texture2D));
		tM.ScaleGameObjectToHeight (statement2, wC.worldHeight / 10);
		statement2.transform.FindChild ("LabelText").GetComponent<TextMesh> ().text = "CALCULATE";
		statement2.GetComponent<Renderer> ().material.mainTexture = buttonRed;
		tM.ScaleGameObjectToHeight (statement3, wC.worldHeight / 10);
		statement3.transform.FindChild ("LabelText").GetComponent<TextMesh> ().text = "STRATEGISE";
		statement3.GetComponent<Renderer> ().material.mainTexture = buttonGreen;
		tM.ScaleGameObjectToHeight (statement4, wC.worldHeight / 10);
		statement4.transform.FindChild ("LabelText").GetComponent<TextMesh> ().text = "THINK";
		statement4.GetComponent<Renderer> ().material.mainTexture = buttonGrey;
		// The first title line is reused with new text for this screen.
		titleObject.GetComponent<TextMesh> ().text = "Instead, you need to...";
		
		// Position elements and begin
		SetAlpha (statement1, 0);
		SetAlpha (statement2, 0);
		SetAlpha (statement3, 0);
		SetAlpha (statement4, 0);
		titleObject.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.15f, -2);
		statement1.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.35f, -2);
		statement2.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.45f, -2);
		statement3.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.55f, -2);
		statement4.transform.position = new Vector3 (0, wC.worldHeight / 2 - wC.worldHeight * 0.65f, -2);
		iTween.FadeTo (titleObject, iTween.Hash ("a", 1, "Time", 0.5f));
		yield return new WaitForSeconds (1f);
		LeanTween.alpha (statement1, 1, 1.25f);
		yield return new WaitForSeconds (1f);
		LeanTween.alpha (statement2, 1, 1.25f);
		yield return new WaitForSeconds (1f);
		LeanTween.alpha (statement3, 1, 1.25f);
		yield return new WaitForSeconds (1f);
		LeanTween.alpha (statement4, 1, 1.25f);
		yield return new WaitForSeconds (1f);
		continueObject.GetComponent<TextMesh> ().text = "Tap if you feel smart";
		LeanTween.alpha (continueObject, 1, 0.3f);
		yield return new WaitForSeconds (0.3f);
		// The prompt pulses between 0.3 and full alpha until tapped.
		LeanTween.alpha (continueObject, 0.3f, 0.5f).setLoopPingPong ();
		
		// Cleared before each wait, as on the first screen.
		screenTouched = false;
		while (!screenTouched) {
			yield return null;
		}
		screenTouched = false;
		sM.PlayEffect (SoundManager.ButtonPress);
		
		// Track progress	
		Analytics.CustomEvent ("introCompleted", new Dictionary<string, object> {
			{ "stage", 2 }
		});
		
		// fade off
		LeanTween.alpha (continueObject, 0f, 0.5f);
		LeanTween.alpha (statement1, 0f, 0.5f);
		LeanTween.alpha (statement2, 0f, 0.5f);
		LeanTween.alpha (statement3, 0f, 0.5f);
		LeanTween.alpha (statement4, 0f, 0.5f);
		LeanTween.alpha (titleObject, 0f, 0.5f);
		yield return new WaitForSeconds (0.5f);
		
		Destroy (statement1);
		Destroy (statement2);
		Destroy (statement3);
		Destroy (statement4);
		Destroy (continueObject);
		Destroy (titleObject);
		
		// Update state
		seenIntro = true;
		// Persisted so TitleScreen skips the intro on later launches.
		PlayerPrefsX.SetBool ("seenIntro", true);
		state = "BasicTutorial";
		runState = true;
	}
	
	/// <summary>
	/// Runs the level 0 tutorial, then sets up the stats so the first wall shows level 1 and the
	/// loading screen follows.
	/// </summary>
	IEnumerator BasicTutorial ()
	{
		runState = false;
		// Run tutorial
		currentLevel = 0;
		// currentLevel is set to 0 before the call and again after it.
		yield return StartCoroutine (tU.RunTutorialForCurrentLevel ());

		// Change player stats to allow for displaying wall
		Debug.Log ("here");
		// levelReached 1 lets MapScreen auto-select level 1 (currentLevel 0) and pass the
		// reached-level check.
		pS.levelReached = 1;
		newLevelReached = false;
		
		// Update state
		currentLevel = 0;
		// Clearing firstTime skips the saved-game check in LoadingScreen, and that pass fades the
		// full logo.
		firstTime = false;
		state = "LoadingScreen";
		runState = true;
	}
	
	// Check to see if purchases need to be made
	void OnApplicationPause (bool status)
	{
		// A status of false means the app has resumed: the time check from TitleScreen runs again
		// and the cache folder is emptied.
		if (status == false) {
			// Resumed
			if (!RealWorldTime.ValidateDateTime () && RealWorldTime.validationState == 1) {
				dP.MaximiseTimeForNewDiploma ();
			}
			// The cache folder is cleaned only on resume, not on pause.
			CleanCacheData ();
		}
	}

	/// <summary>
	/// Deletes every file in the temporary cache folder, then every subdirectory with its contents.
	/// </summary>
	void CleanCacheData ()
	{
		string cacheLocation = Application.temporaryCachePath;
		System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo (cacheLocation);

		// Files at the top level are deleted one by one.
		System.IO.FileInfo[] files = directory.GetFiles ();
		foreach (System.IO.FileInfo t in files) {
			t.Delete ();
		}
		System.IO.DirectoryInfo[] childDirs = directory.GetDirectories ();
		// Delete(true) removes each subdirectory recursively.
		foreach (System.IO.DirectoryInfo t in childDirs) {
			t.Delete (true);
		}
	}
}
