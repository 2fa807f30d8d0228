/*
 * Keeps win and loss counts for easy, medium and hard games, saves them in PlayerPrefs, and draws
 * them on a prefab panel as bar charts and rated badges. Awake loads textures, rating labels and
 * the saved counts. Start creates and sizes the panel and measures two of its bars, so it must run
 * before anything is drawn. RegisterWin and RegisterLoss update the lifetime totals and a rolling
 * window of the last RecentTally results for each level, writing the changed values back to
 * PlayerPrefs. DisplayCustomPerformance slides the panel in and draws whichever tab is selected;
 * SelectLifetime and SelectRecent switch tabs, and RemoveCustomPerformance slides the panel out.
 */
using UnityEngine;

public class CustomPerformance : MonoBehaviour {
	/// <summary>
	/// Size of each rolling window of recent results, and the number of recent games a level needs
	/// before the recent tab charts it; the three result arrays are loaded at this length.
	/// </summary>
	private const int RecentTally = 10;

	/// <summary>
	/// Found in Awake by searching the scene. wC supplies the hidden position and the world width
	/// and height used for sizing and sliding, and tM scales the panel in Start.
	/// </summary>
	private WorldCoords wC;
	private TextManager tM;

	// Easy
	private int numEasyWins;
	/// <summary>
	/// Lifetime counters only ever grow through RegisterWin and RegisterLoss; their sum is the
	/// number of easy games played and also decides where the next result goes in
	/// recentEasyResults.
	/// </summary>
	private int numEasyLosses;
	/// <summary>
	/// Recent counters describe only the games held in recentEasyResults; the register methods keep
	/// them in step by decrementing for the result that drops out and incrementing for the new one.
	/// </summary>
	private int numRecentEasyWins;
	private int numRecentEasyLosses;
	/// <summary>
	/// Wins where power ops were used, a subset of the wins; divided by the wins to get the assist
	/// percentage.
	/// </summary>
	private int numEasyWinsWithPowerOps;
	private int numRecentEasyWinsWithPowerOps;

	// Medium
	private int numMediumWins;
	private int numMediumLosses;
	private int numRecentMediumWins;
	private int numRecentMediumLosses;
	private int numMediumWinsWithPowerOps;
	private int numRecentMediumWinsWithPowerOps;

	
	// Hard
	private int numHardWins;
	private int numHardLosses;
	private int numRecentHardWins;
	private int numRecentHardLosses;
	private int numHardWinsWithPowerOps;
	private int numRecentHardWinsWithPowerOps;

	// Win Ratings
	private string[] winRating;

	// Assist Ratings
	private string[] assistRating;
	/// <summary>
	/// One slot per recent game, oldest at index 0: 0 is a loss, 1 a win without power ops, 2 a win
	/// with power ops. InitStats loads them passing -1 as the default value.
	/// </summary>
	private int[] recentEasyResults;
	private int[] recentMediumResults;
	private int[] recentHardResults;

	/// <summary>
	/// Panel instance created in Start; every display method finds its parts by child name, so the
	/// prefab's child names must match the strings used here.
	/// </summary>
	private GameObject customPerformanceBox;

	// tabs
	private Texture2D lifetimeTab, recentTab;

	// badges
	private Texture2D greenBadge, yellowBadge, redBadge, orangeBadge, grayBadge, blueBadge; 

	/// <summary>
	/// True while the lifetime tab is selected; set true in Awake and flipped only by
	/// TogglePerfTab.
	/// </summary>
	private bool showingLifetime;

	// used for stat bar charts
	private float minBarHeight;
	/// <summary>
	/// Measured once in Start from the prefab's bars. SetBarChart maps a count into the range
	/// minBarHeight to maxBarHeight and rests every bar on the baseline minBarYPos.
	/// </summary>
	private float maxBarHeight;
	private float minBarYPos;

	/// <summary>
	/// Runs before Start, so stats and labels are ready before the panel exists. Expects
	/// WorldCoords, TextManager and, inside InitStats, CustomFreeplay to be present in the scene.
	/// </summary>
	void Awake () {
		wC = (WorldCoords)FindObjectOfType (typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType (typeof(TextManager));
		
		lifetimeTab = Resources.Load<Texture2D> ("CUSTOM/customPerfTab1");
		recentTab = Resources.Load<Texture2D> ("CUSTOM/customPerfTab2");

		grayBadge = Resources.Load<Texture2D>("BUTTONS/ButtonRoundGray");
		greenBadge = Resources.Load<Texture2D>("BUTTONS/ButtonRoundGreen");
		blueBadge = Resources.Load<Texture2D>("BUTTONS/ButtonRoundBlue");
		yellowBadge = Resources.Load<Texture2D>("BUTTONS/ButtonRoundYellow");
		orangeBadge = Resources.Load<Texture2D>("BUTTONS/ButtonRoundOrange");
		redBadge = Resources.Load<Texture2D>("BUTTONS/ButtonRoundRed");

		// The lifetime tab is the one shown the first time the panel is displayed.
		showingLifetime = true;

		// Win Rating
		winRating = new string[7];
		// Win labels run from best at index 0 to worst at index 6; SetWinRate picks one by
		// percentage band.
		winRating [0] = "'Perfect'";
		winRating [1] = "'Dominant'";
		winRating [2] = "'Strong'";
		winRating [3] = "'Leading'";
		winRating [4] = "'Trying'";
		winRating [5] = "'Learning'";
		winRating [6] = "'Struggling'";

		assistRating = new string[7];
		// Assist labels run from most help at index 0 to none at index 6, where 'Hero' means 0% of
		// wins used power ops; SetAssistRate picks one by band.
		assistRating[0] = "'Powered Up'";
		assistRating[1] = "'Much Help'";
		assistRating[2] = "'Aided'";
		assistRating[3] = "'Supported'";
		assistRating[4] = "'Helped'";
		assistRating[5] = "'Some Help'";
		assistRating[6] = "'Hero'"; 
		// init player stats
		InitStats ();
	}
	// Use this for initialization
	void Start () {

		// The panel is created at wC.hidden and stays parked there until DisplayCustomPerformance
		// moves it into view.
		customPerformanceBox = Instantiate((GameObject)Resources.Load("CUSTOM/CustomPerformance", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;

		// Fits the panel to 95% of the world height first; only if that leaves its x scale above
		// 95% of the world width is it refitted to that width instead.
		tM.ScaleGameObjectToHeight (customPerformanceBox, wC.worldHeight * 0.95f);
		if (customPerformanceBox.transform.localScale.x > wC.worldWidth * 0.95f) {
			tM.ScaleGameObjectToWidth (customPerformanceBox, wC.worldWidth * 0.95f);
		}

		// init bar chart bounds
		GameObject bar = customPerformanceBox.transform.FindChild ("EasyWin").gameObject;
		// The bars are measured as authored, before SetBarChart resizes anything. The EasyWin
		// bar's height becomes the tallest bar height, and the EasyLose bar's height and local y
		// become the empty-bar height and the baseline shared by every bar.
		maxBarHeight = bar.GetComponent<Renderer> ().bounds.size.y;
		bar = customPerformanceBox.transform.FindChild ("EasyLose").gameObject;
		minBarHeight = bar.GetComponent<Renderer> ().bounds.size.y;
		minBarYPos = bar.transform.localPosition.y;
	}
	
	// initialize player stats 
	private void InitStats () {

		// easy
		numEasyWins = PlayerPrefs.GetInt ("numEasyWins", 0);
		// Each counter reads its own PlayerPrefs key and is 0 on a first run; RegisterWin and
		// RegisterLoss write to the same keys.
		numEasyLosses = PlayerPrefs.GetInt ("numEasyLosses", 0);
		numRecentEasyWins = PlayerPrefs.GetInt ("numRecentEasyWins", 0);
		numRecentEasyLosses = PlayerPrefs.GetInt ("numRecentEasyLosses", 0);
		numEasyWinsWithPowerOps = PlayerPrefs.GetInt ("numEasyWinsWithPowerOps", 0);
		numRecentEasyWinsWithPowerOps = PlayerPrefs.GetInt ("numRecentEasyWinsWithPowerOps", 0);


		// medium
		numMediumWins = PlayerPrefs.GetInt ("numMediumWins", 0);
		numMediumLosses = PlayerPrefs.GetInt ("numMediumLosses", 0);
		numRecentMediumWins = PlayerPrefs.GetInt ("numRecentMediumWins", 0);
		numRecentMediumLosses = PlayerPrefs.GetInt ("numRecentMediumLosses", 0);
		numMediumWinsWithPowerOps = PlayerPrefs.GetInt ("numMediumWinsWithPowerOps", 0);
		numRecentMediumWinsWithPowerOps = PlayerPrefs.GetInt ("numRecentMediumWinsWithPowerOps", 0);


		// hard
		numHardWins = PlayerPrefs.GetInt ("numHardWins", 0);
		numHardLosses = PlayerPrefs.GetInt ("numHardLosses", 0);
		numRecentHardWins = PlayerPrefs.GetInt ("numRecentHardWins", 0);
		numRecentHardLosses = PlayerPrefs.GetInt ("numRecentHardLosses", 0);
		numHardWinsWithPowerOps = PlayerPrefs.GetInt ("numHardWinsWithPowerOps", 0);
		numRecentHardWinsWithPowerOps = PlayerPrefs.GetInt ("numRecentHardWinsWithPowerOps", 0);

		// recent results
		recentEasyResults = PlayerPrefsX.GetIntArray ("recentEasyResults", -1, RecentTally);
		// Loaded at length RecentTally; the register methods index these arrays from 0 up to
		// RecentTally - 1.
		recentMediumResults = PlayerPrefsX.GetIntArray ("recentMediumResults", -1, RecentTally);
		recentHardResults = PlayerPrefsX.GetIntArray ("recentHardResults", -1, RecentTally);

		// Without a purchase, the loaded counters are replaced in memory by fixed sample figures
		// and DisplayCustomPerformance titles the panel EXAMPLE; nothing here writes them to
		// PlayerPrefs. Each sample level has exactly RecentTally recent games, so all three recent
		// charts are drawn.
		CustomFreeplay cF = (CustomFreeplay)FindObjectOfType (typeof(CustomFreeplay));
		if (!cF.isBought) {
			numEasyWins = 15;
			numEasyLosses = 2;
			numRecentEasyWins = RecentTally;
			numRecentEasyLosses = 0;
			numEasyWinsWithPowerOps = 0;
			numRecentEasyWinsWithPowerOps = 0;

			numMediumWins = 12;
			numMediumLosses = 6;
			numRecentMediumWins = 4;
			numRecentMediumLosses = 6;
			numMediumWinsWithPowerOps = 2;
			numRecentMediumWinsWithPowerOps = 1;

			numHardWins = 5;
			numHardLosses = 19;
			numRecentHardWins = 2;
			numRecentHardLosses = 8;
			numHardWinsWithPowerOps = 4;
			numRecentHardWinsWithPowerOps = 2;
		}
	}

	/// <summary>
	/// Zeroes the eighteen in-memory counters only; PlayerPrefs and the three recent-result arrays
	/// are left as they are, and the panel is not redrawn here.
	/// </summary>
	public void ClearStats () {
		
		numEasyWins = 0;
		numEasyLosses = 0;
		numRecentEasyWins = 0;
		numRecentEasyLosses = 0;
		numEasyWinsWithPowerOps = 0;
		numRecentEasyWinsWithPowerOps = 0;
		
		numMediumWins = 0;
		numMediumLosses = 0;
		numRecentMediumWins = 0;
		numRecentMediumLosses = 0;
		numMediumWinsWithPowerOps = 0;
		numRecentMediumWinsWithPowerOps = 0;
		
		numHardWins = 0;
		numHardLosses = 0;
		numRecentHardWins = 0;
		numRecentHardLosses = 0;
		numHardWinsWithPowerOps = 0;
		numRecentHardWinsWithPowerOps = 0;
	}

	/// <summary>
	/// Draws lifetime figures for the three levels: a placeholder for a level with no games, or two
	/// bars, a win-rate badge and an assist badge.
	/// </summary>
	private void SetLifetimeTab () {
		// The largest of the six lifetime counts scales every bar on the tab, so bar heights
		// compare across levels; with the sample figures it is 19, the hard losses. It is at least
		// 1 whenever a bar is drawn, because bars are drawn only for a level that has games.
		int maxValue = numEasyWins;
		if (numEasyLosses > maxValue)
			maxValue = numEasyLosses;
		if (numMediumWins > maxValue)
			maxValue = numMediumWins;
		if (numMediumLosses > maxValue)
			maxValue = numMediumLosses;
		if (numHardWins > maxValue)
			maxValue = numHardWins;
		if (numHardLosses > maxValue)
			maxValue = numHardLosses;

		// easy
		if (numEasyWins + numEasyLosses == 0) { // user has not played any games yet
			// With no games the bars, their labels and both badges are hidden and the Quad
			// placeholder is shown; the run of newlines pushes the message well below the level
			// heading.
			customPerformanceBox.transform.FindChild ("EasyTitle").GetComponent<TextMesh> ().text = "EASY\n\n\n\n\n\n\n\n\n\n\n\n<size=50>No games\n\nplayed yet</size>";
			customPerformanceBox.transform.FindChild ("EasyWin").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyLose").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyWinText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyLoseText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyWinCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("QuadEasy").gameObject.SetActive (true);
		} else {
			// Everything is switched back on, because an earlier draw of either tab may have
			// hidden it.
			customPerformanceBox.transform.FindChild ("EasyTitle").GetComponent<TextMesh> ().text = "EASY\n<size=30>" + (numEasyWins + numEasyLosses).ToString() + " games played</size>";
			customPerformanceBox.transform.FindChild ("EasyWin").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyLose").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyWinText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyLoseText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyWinCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("QuadEasy").gameObject.SetActive (false);

			SetBarChart (customPerformanceBox.transform.FindChild ("EasyWin").gameObject, maxValue, numEasyWins);
			SetBarChart (customPerformanceBox.transform.FindChild ("EasyLose").gameObject, maxValue, numEasyLosses);

			// Wins over all games as a float, times 100, truncated by the int cast: the sample 15
			// wins and 2 losses give 88.2, shown as 88 and rated 'Strong'. The game total cannot
			// be zero here because that case is handled above.
			SetWinRate (customPerformanceBox.transform.FindChild ("EasyWinCircle").gameObject, (int)(((float)numEasyWins / (float)((float)numEasyWins + (float)numEasyLosses)) * 100));
			// With no wins the assist share would divide by zero, so -1 is passed, which
			// SetAssistRate shows as a gray badge with no rating.
			if (numEasyWins == 0) 
				SetAssistRate (customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject, -1);
			else
				SetAssistRate (customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject, (int)(((float)numEasyWinsWithPowerOps / (float)(numEasyWins)) * 100));
		}

		// medium
		if (numMediumWins + numMediumLosses == 0) { // user has not played any games yet
			customPerformanceBox.transform.FindChild ("MediumTitle").GetComponent<TextMesh> ().text = "MEDIUM\n\n\n\n\n\n\n\n\n\n\n\n<size=50>No games\n\nplayed yet</size>";
			customPerformanceBox.transform.FindChild ("MediumWin").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumLose").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumWinText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumLoseText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumWinCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("QuadMedium").gameObject.SetActive (true);
		} else {
			customPerformanceBox.transform.FindChild ("MediumTitle").GetComponent<TextMesh> ().text = "MEDIUM\n<size=30>" + (numMediumWins + numMediumLosses).ToString() + " games played</size>";
			customPerformanceBox.transform.FindChild ("MediumWin").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumLose").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumWinText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumLoseText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumWinCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("QuadMedium").gameObject.SetActive (false);
			
			SetBarChart (customPerformanceBox.transform.FindChild ("MediumWin").gameObject, maxValue, numMediumWins);
			SetBarChart (customPerformanceBox.transform.FindChild ("MediumLose").gameObject, maxValue, numMediumLosses);
			
			// Sample figures: 12 wins and 6 losses give 66.7, shown as 66 ('Leading'); 2 of the 12
			// wins with power ops give 16 ('Helped').
			SetWinRate (customPerformanceBox.transform.FindChild ("MediumWinCircle").gameObject, (int)(((float)numMediumWins / (float)((float)numMediumWins + (float)numMediumLosses)) * 100));
			if (numMediumWins == 0) 
				SetAssistRate (customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject, -1);
			else
				SetAssistRate (customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject, (int)(((float)numMediumWinsWithPowerOps / (float)(numMediumWins)) * 100));
		}

		// hard
		if (numHardWins + numHardLosses == 0) { // user has not played any games yet
			customPerformanceBox.transform.FindChild ("HardTitle").GetComponent<TextMesh> ().text = "HARD\n\n\n\n\n\n\n\n\n\n\n\n<size=50>No games\n\nplayed yet</size>";
			customPerformanceBox.transform.FindChild ("HardWin").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardLose").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardWinText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardLoseText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardWinCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("QuadHard").gameObject.SetActive (true);
		} else {
			customPerformanceBox.transform.FindChild ("HardTitle").GetComponent<TextMesh> ().text = "HARD\n<size=30>" + (numHardWins + numHardLosses).ToString() + " games played</size>";
			customPerformanceBox.transform.FindChild ("HardWin").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardLose").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardWinText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardLoseText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardWinCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("QuadHard").gameObject.SetActive (false);
			
			SetBarChart (customPerformanceBox.transform.FindChild ("HardWin").gameObject, maxValue, numHardWins);
			SetBarChart (customPerformanceBox.transform.FindChild ("HardLose").gameObject, maxValue, numHardLosses);
			
			// Sample figures: 5 wins and 19 losses give 20.8, shown as 20 ('Struggling').
			SetWinRate (customPerformanceBox.transform.FindChild ("HardWinCircle").gameObject, (int)(((float)numHardWins / (float)((float)numHardWins + (float)numHardLosses)) * 100));
			// Sample figures: 4 of the 5 hard wins used power ops, giving 80 ('Much Help').
			if (numHardWins == 0) 
				SetAssistRate (customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject, -1);
			else
				SetAssistRate (customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject, (int)(((float)numHardWinsWithPowerOps / (float)(numHardWins)) * 100));
		}
	}
	
	/// <summary>
	/// Draws the same layout as SetLifetimeTab from the rolling-window counters. A level is charted
	/// only once its recent wins and losses add up to RecentTally, that is, once its window is
	/// full; until then it shows the placeholder text.
	/// </summary>
	private void SetRecentTab () {
		// Shared scale across the three levels, as on the lifetime tab. A charted level holds
		// RecentTally games, so one of its two counts is at least 5 and the divisor in SetBarChart
		// is not zero.
		int maxValue = numRecentEasyWins;
		if (numRecentEasyLosses > maxValue)
			maxValue = numRecentEasyLosses;
		if (numRecentMediumWins > maxValue)
			maxValue = numRecentMediumWins;
		if (numRecentMediumLosses > maxValue)
			maxValue = numRecentMediumLosses;
		if (numRecentHardWins > maxValue)
			maxValue = numRecentHardWins;
		if (numRecentHardLosses > maxValue)
			maxValue = numRecentHardLosses;
		

		// easy
		if (numRecentEasyWins + numRecentEasyLosses < RecentTally) { // user have not played at least RecentTally games
			// The count in the message comes from RecentTally, so it follows any change to the
			// window size.
			customPerformanceBox.transform.FindChild ("EasyTitle").GetComponent<TextMesh> ().text = "EASY\n\n\n\n\n\n\n\n\n\n\n\n<size=50>less than\n\n" + RecentTally.ToString() + " games\n\nplayed</size>";
			customPerformanceBox.transform.FindChild ("EasyWin").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyLose").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyWinText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyLoseText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyWinCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("QuadEasy").gameObject.SetActive (true);
		} else {
			// No game count is added to the heading here, since a charted level always has
			// RecentTally recent games.
			customPerformanceBox.transform.FindChild ("EasyTitle").GetComponent<TextMesh> ().text = "EASY";
			customPerformanceBox.transform.FindChild ("EasyWin").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyLose").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyWinText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyLoseText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyWinCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("QuadEasy").gameObject.SetActive (false);
			
			SetBarChart (customPerformanceBox.transform.FindChild ("EasyWin").gameObject, maxValue, numRecentEasyWins);
			SetBarChart (customPerformanceBox.transform.FindChild ("EasyLose").gameObject, maxValue, numRecentEasyLosses);
			
			// Sample easy window: 10 wins and 0 losses give 100 ('Perfect'), and 0 power-op wins
			// give an assist of 0 ('Hero').
			SetWinRate (customPerformanceBox.transform.FindChild ("EasyWinCircle").gameObject, (int)(((float)numRecentEasyWins / (float)((float)numRecentEasyWins + (float)numRecentEasyLosses)) * 100));
			if (numRecentEasyWins == 0) 
				SetAssistRate (customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject, -1);
			else
				SetAssistRate (customPerformanceBox.transform.FindChild ("EasyAssistCircle").gameObject, (int)(((float)numRecentEasyWinsWithPowerOps / (float)(numRecentEasyWins)) * 100));
		}
		
		// medium
		if (numRecentMediumWins + numRecentMediumLosses < RecentTally) { // user have not played at least RecentTally games
			customPerformanceBox.transform.FindChild ("MediumTitle").GetComponent<TextMesh> ().text = "MEDIUM\n\n\n\n\n\n\n\n\n\n\n\n<size=50>less than\n\n" + RecentTally.ToString() + " games\n\nplayed</size>";
			customPerformanceBox.transform.FindChild ("MediumWin").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumLose").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumWinText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumLoseText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumWinCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("QuadMedium").gameObject.SetActive (true);
		} else {
			customPerformanceBox.transform.FindChild ("MediumTitle").GetComponent<TextMesh> ().text = "MEDIUM";
			customPerformanceBox.transform.FindChild ("MediumWin").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumLose").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumWinText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumLoseText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumWinCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("QuadMedium").gameObject.SetActive (false);
			
			SetBarChart (customPerformanceBox.transform.FindChild ("MediumWin").gameObject, maxValue, numRecentMediumWins);
			SetBarChart (customPerformanceBox.transform.FindChild ("MediumLose").gameObject, maxValue, numRecentMediumLosses);
			
			// Sample medium window: 4 wins and 6 losses give 40 ('Learning'); 1 of the 4 wins with
			// power ops gives 25 ('Helped').
			SetWinRate (customPerformanceBox.transform.FindChild ("MediumWinCircle").gameObject, (int)(((float)numRecentMediumWins / (float)((float)numRecentMediumWins + (float)numRecentMediumLosses)) * 100));
			if (numRecentMediumWins == 0) 
				SetAssistRate (customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject, -1);
			else
				SetAssistRate (customPerformanceBox.transform.FindChild ("MediumAssistCircle").gameObject, (int)(((float)numRecentMediumWinsWithPowerOps / (float)(numRecentMediumWins)) * 100));
		}
		
		// hard
		if (numRecentHardWins + numRecentHardLosses < RecentTally) { // user have not played at least RecentTally games
			customPerformanceBox.transform.FindChild ("HardTitle").GetComponent<TextMesh> ().text = "HARD\n\n\n\n\n\n\n\n\n\n\n\n<size=50>less than\n\n" + RecentTally.ToString() + " games\n\nplayed</size>";
			customPerformanceBox.transform.FindChild ("HardWin").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardLose").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardWinText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardLoseText").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardWinCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject.SetActive (false);
			customPerformanceBox.transform.FindChild ("QuadHard").gameObject.SetActive (true);
		} else {
			customPerformanceBox.transform.FindChild ("HardTitle").GetComponent<TextMesh> ().text = "HARD";
			customPerformanceBox.transform.FindChild ("HardWin").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardLose").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardWinText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardLoseText").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardWinCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject.SetActive (true);
			customPerformanceBox.transform.FindChild ("QuadHard").gameObject.SetActive (false);
			
			SetBarChart (customPerformanceBox.transform.FindChild ("HardWin").gameObject, maxValue, numRecentHardWins);
			SetBarChart (customPerformanceBox.transform.FindChild ("HardLose").gameObject, maxValue, numRecentHardLosses);
			
			// Sample hard window: 2 wins and 8 losses give 20 ('Struggling'); both wins used power
			// ops, giving 100 ('Powered Up').
			SetWinRate (customPerformanceBox.transform.FindChild ("HardWinCircle").gameObject, (int)(((float)numRecentHardWins / (float)((float)numRecentHardWins + (float)numRecentHardLosses)) * 100));
			if (numRecentHardWins == 0) 
				SetAssistRate (customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject, -1);
			else
				SetAssistRate (customPerformanceBox.transform.FindChild ("HardAssistCircle").gameObject, (int)(((float)numRecentHardWinsWithPowerOps / (float)(numRecentHardWins)) * 100));
		}
	}

	/// <summary>
	/// Flips the flag unconditionally, so callers must check which tab is showing; SelectLifetime
	/// and SelectRecent do.
	/// </summary>
	private void TogglePerfTab () {
		showingLifetime = !showingLifetime;
		SetPerfTab ();
	}
	
	/// <summary>
	/// Swaps the header texture and gives the selected tab's label the darker color (127, 135, 147
	/// out of 255) and the other the lighter one, then redraws the selected tab's figures.
	/// </summary>
	private void SetPerfTab () {
		if (showingLifetime) {
			customPerformanceBox.transform.FindChild ("Top").GetComponent<Renderer> ().material.mainTexture = lifetimeTab;
			customPerformanceBox.transform.FindChild ("Lifetime").GetComponent<TextMesh> ().color = new Color (127f/255f, 135f/255f, 147f/255f);
			customPerformanceBox.transform.FindChild ("Recent").GetComponent<TextMesh> ().color = new Color (176f/255f, 188f/255f, 206f/255f);
			SetLifetimeTab ();
		} else {
			customPerformanceBox.transform.FindChild ("Top").GetComponent<Renderer> ().material.mainTexture = recentTab;
			customPerformanceBox.transform.FindChild ("Recent").GetComponent<TextMesh> ().color = new Color (127f/255f, 135f/255f, 147f/255f);
			customPerformanceBox.transform.FindChild ("Lifetime").GetComponent<TextMesh> ().color = new Color (176f/255f, 188f/255f, 206f/255f);
			SetRecentTab ();
		}
	}

	/// <summary>
	/// Resizes one bar to represent value on a scale where maxValue fills the tallest bar, keeps
	/// its bottom on the shared baseline, and places its Total child label inside or above the bar.
	/// </summary>
	private void SetBarChart (GameObject bar, int maxValue, int value) {
		
		// Height range the counts are spread over; both bounds come from Start.
		float barHeightDiff = maxBarHeight - minBarHeight;
		// Linear map from count to height. With illustrative bounds of 0.2 and 2.0 and maxValue
		// 19, a value of 5 gives 0.2 + 5 × 1.8 / 19 ≈ 0.67; a value of 0 keeps the minimum and 19
		// reaches the maximum. maxValue must not be zero, which both tab methods ensure.
		float barHeight = minBarHeight + (value * (barHeightDiff/maxValue));
		
		// The label is a child of the bar and would be stretched along with it, so it is taken off
		// first.
		GameObject total = bar.transform.FindChild ("Total").gameObject;
		// With no parent, localScale is the world scale, so the height measured from world-space
		// bounds can be set directly as the y scale.
		total.transform.parent = null;
		bar.transform.parent = null;

		bar.transform.localScale = new Vector3 (bar.transform.localScale.x, barHeight, bar.transform.localScale.z);
		// The bar goes back under the panel before the label goes back under the bar; each keeps
		// its world position and size while being reparented.
		bar.transform.parent = customPerformanceBox.transform;
		total.transform.parent = bar.transform;
		// Resetting y to the baseline first keeps the result from depending on where an earlier
		// call left the bar.
		bar.transform.localPosition = new Vector3 (bar.transform.localPosition.x, minBarYPos, bar.transform.localPosition.z);
		// Moves the centre up by half the growth so the bottom edge stays where the shortest bar's
		// bottom is, given a centred pivot: growing from 0.2 to 0.67 raises the centre by 0.235.
		bar.transform.position = new Vector3 (bar.transform.position.x, bar.transform.position.y - minBarHeight / 2 + barHeight / 2, bar.transform.position.z);
		// Measured after the bar is resized, so the label's world height is current.
		float totalNumberLabelHeight = total.GetComponent<Renderer> ().bounds.size.y;
		// The label goes inside the bar, 0.75 label heights below its top, in white only when the
		// bar is over 1.1 times the label's height; otherwise it sits half a label height above
		// the top in gray so it stays readable.
		if (barHeight > totalNumberLabelHeight * 1.1f) {
			total.transform.position = new Vector3 (total.transform.position.x, bar.transform.position.y + barHeight / 2 - totalNumberLabelHeight * 0.75f,total.transform.position.z);
			total.GetComponent<TextMesh> ().color = Color.white;
		} else {
			total.transform.position = new Vector3 (total.transform.position.x, bar.transform.position.y + barHeight / 2 + totalNumberLabelHeight * 0.5f, total.transform.position.z);
			total.GetComponent<TextMesh> ().color = Color.gray;
		}
		total.GetComponent<TextMesh> ().text = value.ToString ();
	}
	
	/// <summary>
	/// Writes the percentage and picks a rating and badge color from fixed bands: 100 is green
	/// 'Perfect', 90 to 99 green, 75 to 89 blue, 60 to 74 and 50 to 59 yellow, 35 to 49 orange,
	/// below 35 red.
	/// </summary>
	private void SetWinRate (GameObject badge, int percentage) {
		// The percentage arrives already truncated to a whole number; the percent sign is drawn
		// smaller.
		badge.transform.FindChild ("Win%").GetComponent<TextMesh> ().text = percentage.ToString () + "<size=40>%</size>";
		
		// Exactly 100 only happens with no losses, since wins divided by an equal total is exactly
		// 1.
		if (percentage == 100) {
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = winRating[0];
			badge.GetComponent<Renderer> ().material.mainTexture = greenBadge;
		} else if (percentage >= 90) {
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = winRating[1];
			badge.GetComponent<Renderer> ().material.mainTexture = greenBadge;
		} else if (percentage >= 75) {
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = winRating[2];
			badge.GetComponent<Renderer> ().material.mainTexture = blueBadge;
		} else if (percentage >= 60) {
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = winRating[3];
			badge.GetComponent<Renderer> ().material.mainTexture = yellowBadge;
		} else if (percentage >= 50) {
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = winRating[4];
			badge.GetComponent<Renderer> ().material.mainTexture = yellowBadge;
		} else if (percentage >= 35) {
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = winRating[5];
			badge.GetComponent<Renderer> ().material.mainTexture = orangeBadge;
		} else {
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = winRating[6];
			badge.GetComponent<Renderer> ().material.mainTexture = redBadge;
		}
	}

	/// <summary>
	/// Shows the share of wins that used power ops. Bands run the other way from the win badge: 0
	/// is gray 'Hero', 1 to 10 green, 11 to 25 blue, 26 to 50 yellow, 51 to 90 orange, above 90
	/// red.
	/// </summary>
	private void SetAssistRate (GameObject badge, int percentage) {
		// -1 is the callers' marker for a level with no wins; the rating is cleared and the badge
		// turned gray.
		if (percentage == -1) {
			badge.transform.FindChild ("Assist%").GetComponent<TextMesh> ().text = "<size=20>No Wins\nwith\nPowerOps</size>";
			badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = string.Empty;
			badge.GetComponent<Renderer> ().material.mainTexture = grayBadge;
		} else {
			// Only an exact 0 gets the gray 'Hero' badge; 1 already falls in the green band.
			if (percentage == 0) {
				badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = assistRating[6];
				badge.GetComponent<Renderer> ().material.mainTexture = grayBadge;
			} else if (percentage <= 10) {
				badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = assistRating[5];
				badge.GetComponent<Renderer> ().material.mainTexture = greenBadge;
			} else if (percentage <= 25) {
				badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = assistRating[4];
				badge.GetComponent<Renderer> ().material.mainTexture = blueBadge;
			} else if (percentage <= 50) {
				badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = assistRating[3];
				badge.GetComponent<Renderer> ().material.mainTexture = yellowBadge;
			} else if (percentage <= 75) {
				badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = assistRating[2];
				badge.GetComponent<Renderer> ().material.mainTexture = orangeBadge;
			} else if (percentage <= 90) {
				badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = assistRating[1];
				badge.GetComponent<Renderer> ().material.mainTexture = orangeBadge;
			} else {
				badge.transform.FindChild ("Rating").GetComponent<TextMesh> ().text = assistRating[0];
				badge.GetComponent<Renderer> ().material.mainTexture = redBadge;
			}
			// Set after the band is chosen, for every value except the -1 marker.
			badge.transform.FindChild ("Assist%").GetComponent<TextMesh> ().text = percentage.ToString () + "\n<size=20>\n\nwon with\nPower-Ops</size>";
		}
	}
	
	/// <summary>
	/// Titles the panel by purchase state, draws the selected tab, then slides the panel in from
	/// the left.
	/// </summary>
	public void DisplayCustomPerformance () {
		
		TextMesh title = customPerformanceBox.transform.FindChild ("Title").GetComponent<TextMesh> ();
		// Checked again on each display with the same test InitStats used to swap in the sample
		// figures.
		CustomFreeplay cF = (CustomFreeplay)FindObjectOfType (typeof(CustomFreeplay));
		if (!cF.isBought)
			title.text = "<size=80>EXAMPLE</size>";
		else
			title.text = "CUSTOM PERFORMANCE";
		SetPerfTab ();
		
		if (showingLifetime)
			SetLifetimeTab ();
		else
			SetRecentTab ();
		
		// Places the panel one world width left of centre at the camera's height and z of -3, then
		// tweens its local x to 0 over 0.2 seconds.
		customPerformanceBox.transform.position = new Vector3 (-wC.worldWidth, Camera.main.transform.position.y, -3f);
		LeanTween.moveLocalX (customPerformanceBox, 0f, 0.2f).setEase (LeanTweenType.easeOutQuad);
	}

	public void RemoveCustomPerformance () {
		// Slides the panel one world width to the right over 0.2 seconds; OnRemoval then parks it
		// at wC.hidden.
		LeanTween.moveLocalX (customPerformanceBox, wC.worldWidth, 0.2f).setEase (LeanTweenType.easeInQuad).setOnComplete (OnRemoval);
	}

	/// <summary>
	/// Runs when the slide-out tween finishes, leaving the panel where Start first placed it.
	/// </summary>
	private void OnRemoval () {
		customPerformanceBox.transform.position = wC.hidden;
	}
	
	/// <summary>
	/// Returns early when the tab is already selected, because TogglePerfTab would otherwise switch
	/// to the other tab.
	/// </summary>
	public void SelectLifetime () {
		if (showingLifetime)
			return;
		TogglePerfTab ();
	}
	
	/// <summary>
	/// Same guard as SelectLifetime for the recent tab.
	/// </summary>
	public void SelectRecent () {
		if (!showingLifetime)
			return;
		TogglePerfTab ();
	}

	/// <summary>
	/// Reports whether the most recent game at a level was a win. Only a stored 0 counts as a loss;
	/// any other value counts as a win. It returns false for a level
	/// with no games or an unknown difficulty.
	/// </summary>
	public bool lastGameWon (int difficulty) {
	
		// Difficulty 0 is easy, 1 medium and 2 hard, matching RegisterWin and RegisterLoss.
		if (difficulty == 0) { // easy
			
			// The lifetime total tells where the newest result is stored.
			if (numEasyWins + numEasyLosses == 0) {
				return false;
			} else if (numEasyWins + numEasyLosses <= RecentTally) {
				if (recentEasyResults [numEasyWins + numEasyLosses - 1] == 0)
					return false;
				else
					return true;
			} else {
				if (recentEasyResults [RecentTally - 1] == 0)
					return false;
				else
					return true;						
			}

		} else if (difficulty == 1) { // medium
			
			if (numMediumWins + numMediumLosses == 0) {
				return false;
			} else if (numMediumWins + numMediumLosses <= RecentTally) {
				if (recentMediumResults [numMediumWins + numMediumLosses - 1] == 0)
					return false;
				else
					return true;
			} else {
				if (recentMediumResults [RecentTally - 1] == 0)
					return false;
				else
					return true;						
			}
			
		} else if (difficulty == 2) { // hard
			
			if (numHardWins + numHardLosses == 0) {
				return false;
			} else if (numHardWins + numHardLosses <= RecentTally) {
				if (recentHardResults [numHardWins + numHardLosses - 1] == 0)
					return false;
				else
					return true;
			} else {
				if (recentHardResults [RecentTally - 1] == 0)
					return false;
				else
					return true;						
			}
		}
		
		return false;
	}

	/// <summary>
	/// Records a win in the lifetime counters and the level's rolling window, saving as it goes.
	/// Difficulty 0, 1 or 2 picks the level; any other value changes nothing.
	/// </summary>
	public void RegisterWin (int difficulty, bool withPowerOps) {
		if (difficulty == 0) { // easy
			
			// The lifetime win count goes up before the window step, so the total below already
			// includes this game.
			numEasyWins++;
			PlayerPrefs.SetInt ("numEasyWins", numEasyWins);
			if (withPowerOps) { // user used power ops
				numEasyWinsWithPowerOps++;
				PlayerPrefs.SetInt ("numEasyWinsWithPowerOps", numEasyWinsWithPowerOps);
			}
			
			// Up to RecentTally games the window is still filling and nothing drops out.
			if (numEasyWins + numEasyLosses <= RecentTally) { // user have not played at least RecentTally games
				numRecentEasyWins++;
			
				if (withPowerOps) { // user used power ops
					// Stored at the slot for this game: with 3 earlier games the total is now 4
					// and the result goes to index 3. Code 2 marks a win with power ops and 1 one
					// without.
					recentEasyResults [numEasyWins + numEasyLosses - 1] = 2;
					numRecentEasyWinsWithPowerOps++;
					PlayerPrefs.SetInt ("numRecentEasyWinsWithPowerOps", numRecentEasyWinsWithPowerOps);
				} else 
					recentEasyResults [numEasyWins + numEasyLosses - 1] = 1;
				
				PlayerPrefs.SetInt ("numRecentEasyWins", numRecentEasyWins);
				PlayerPrefsX.SetIntArray ("recentEasyResults", recentEasyResults);
			} else {
				
				// The window is full, so the oldest result at index 0 is about to be dropped and
				// its counters are decremented first; a value other than 0, 1 or 2 there changes
				// no counter. This branch is first taken on the eleventh game.
				if (recentEasyResults [0] == 0) { // last was a loss
					numRecentEasyLosses--;
					PlayerPrefs.SetInt ("numRecentEasyLosses", numRecentEasyLosses);
				} else if (recentEasyResults [0] == 1) { // last was a win without powerops
					numRecentEasyWins--;
				} else if (recentEasyResults [0] == 2) { // last was a win with powerops
					numRecentEasyWins--;
					numRecentEasyWinsWithPowerOps--;
					PlayerPrefs.SetInt ("numRecentEasyWinsWithPowerOps", numRecentEasyWinsWithPowerOps);
				}
				
				// Shifts every result one place toward index 0, freeing the last slot for this
				// game.
				for (int i = 0; i < (RecentTally - 1); i++) {
					recentEasyResults [i] = recentEasyResults [i + 1];
				}
				
				// The new win goes in the last slot and its counters go up, so recent wins plus
				// losses stay at RecentTally.
				if (withPowerOps) {
					recentEasyResults [RecentTally - 1] = 2;
					numRecentEasyWins++;
					numRecentEasyWinsWithPowerOps++;
					PlayerPrefs.SetInt ("numRecentEasyWinsWithPowerOps", numRecentEasyWinsWithPowerOps);
				} else {
					recentEasyResults [RecentTally - 1] = 1;
					numRecentEasyWins++;
				}
				
				// Counters and the shifted array are written back together so the saved window
				// matches the saved counts.
				PlayerPrefs.SetInt ("numRecentEasyWins", numRecentEasyWins);
				PlayerPrefsX.SetIntArray ("recentEasyResults", recentEasyResults);
			}
			
		} else if (difficulty == 1) { // medium
			
			// Same steps as the easy branch, applied to the medium counters and
			// recentMediumResults.
			numMediumWins++;
			PlayerPrefs.SetInt ("numMediumWins", numMediumWins);
			if (withPowerOps) { // user used power ops
				numMediumWinsWithPowerOps++;
				PlayerPrefs.SetInt ("numMediumWinsWithPowerOps", numMediumWinsWithPowerOps);
			}
			
			if (numMediumWins + numMediumLosses <= RecentTally) { // user have not played at least RecentTally games
				numRecentMediumWins++;
				
				if (withPowerOps) { // user used power ops
					recentMediumResults [numMediumWins + numMediumLosses - 1] = 2;
					numRecentMediumWinsWithPowerOps++;
					PlayerPrefs.SetInt ("numRecentMediumWinsWithPowerOps", numRecentMediumWinsWithPowerOps);
				} else 
					recentMediumResults [numMediumWins + numMediumLosses - 1] = 1;
				
				PlayerPrefs.SetInt ("numRecentMediumWins", numRecentMediumWins);
				PlayerPrefsX.SetIntArray ("recentMediumResults", recentMediumResults);
			} else {
				
				if (recentMediumResults [0] == 0) { // last was a loss
					numRecentMediumLosses--;
					PlayerPrefs.SetInt ("numRecentMediumLosses", numRecentMediumLosses);
				} else if (recentMediumResults [0] == 1) { // last was a win without powerops
					numRecentMediumWins--;
				} else if (recentMediumResults [0] == 2) { // last was a win with powerops
					numRecentMediumWins--;
					numRecentMediumWinsWithPowerOps--;
					PlayerPrefs.SetInt ("numRecentMediumWinsWithPowerOps", numRecentMediumWinsWithPowerOps);
				}
				
				for (int i = 0; i < (RecentTally - 1); i++) {
					recentMediumResults [i] = recentMediumResults [i + 1];
				}
				
				if (withPowerOps) {
					recentMediumResults [RecentTally - 1] = 2;
					numRecentMediumWins++;
					numRecentMediumWinsWithPowerOps++;
					PlayerPrefs.SetInt ("numRecentMediumWinsWithPowerOps", numRecentMediumWinsWithPowerOps);
				} else {
					recentMediumResults [RecentTally - 1] = 1;
					numRecentMediumWins++;
				}
				
				PlayerPrefs.SetInt ("numRecentMediumWins", numRecentMediumWins);
				PlayerPrefsX.SetIntArray ("recentMediumResults", recentMediumResults);
			}
			
		} else if (difficulty == 2) { // hard
			
			// Same steps as the easy branch, applied to the hard counters and recentHardResults.
			numHardWins++;
			PlayerPrefs.SetInt ("numHardWins", numHardWins);
			if (withPowerOps) { // user used power ops
				numHardWinsWithPowerOps++;
				PlayerPrefs.SetInt ("numHardWinsWithPowerOps", numHardWinsWithPowerOps);
			}
			
			if (numHardWins + numHardLosses <= RecentTally) { // user have not played at least RecentTally games
				numRecentHardWins++;
				
				if (withPowerOps) { // user used power ops
					recentHardResults [numHardWins + numHardLosses - 1] = 2;
					numRecentHardWinsWithPowerOps++;
					PlayerPrefs.SetInt ("numRecentHardWinsWithPowerOps", numRecentHardWinsWithPowerOps);
				} else 
					recentHardResults [numHardWins + numHardLosses - 1] = 1;
				
				PlayerPrefs.SetInt ("numRecentHardWins", numRecentHardWins);
				PlayerPrefsX.SetIntArray ("recentHardResults", recentHardResults);
			} else {
				
				if (recentHardResults [0] == 0) { // last was a loss
					numRecentHardLosses--;
					PlayerPrefs.SetInt ("numRecentHardLosses", numRecentHardLosses);
				} else if (recentHardResults [0] == 1) { // last was a win without powerops
					numRecentHardWins--;
				} else if (recentHardResults [0] == 2) { // last was a win with powerops
					numRecentHardWins--;
					numRecentHardWinsWithPowerOps--;
					PlayerPrefs.SetInt ("numRecentHardWinsWithPowerOps", numRecentHardWinsWithPowerOps);
				}
				
				for (int i = 0; i < (RecentTally - 1); i++) {
					recentHardResults [i] = recentHardResults [i + 1];
				}
				
				if (withPowerOps) {
					recentHardResults [RecentTally - 1] = 2;
					numRecentHardWins++;
					numRecentHardWinsWithPowerOps++;
					PlayerPrefs.SetInt ("numRecentHardWinsWithPowerOps", numRecentHardWinsWithPowerOps);
				} else {
					recentHardResults [RecentTally - 1] = 1;
					numRecentHardWins++;
				}
				
				PlayerPrefs.SetInt ("numRecentHardWins", numRecentHardWins);
				PlayerPrefsX.SetIntArray ("recentHardResults", recentHardResults);
			}
		}
	}

	/// <summary>
	/// Records a loss in the lifetime counters and the level's rolling window, stored as code 0.
	/// Same window rules as RegisterWin; any difficulty other than 0, 1 or 2 changes nothing.
	/// </summary>
	public void RegisterLoss (int difficulty) {
	
		if (difficulty == 0) { // easy
			
			// Counted before the window step, so the total below includes this game.
			numEasyLosses++;
			PlayerPrefs.SetInt ("numEasyLosses", numEasyLosses);
			
			if (numEasyWins + numEasyLosses <= RecentTally) { // user have not played at least RecentTally games
				numRecentEasyLosses++;
				// With 6 earlier games the total is now 7, so the loss goes to index 6.
				recentEasyResults [numEasyWins + numEasyLosses - 1] = 0;
				PlayerPrefs.SetInt ("numRecentEasyLosses", numRecentEasyLosses);
				PlayerPrefsX.SetIntArray ("recentEasyResults", recentEasyResults);
			} else {
				// The oldest result leaves the window; its counters are decremented before the
				// shift. A dropped loss is saved further down, once the new loss has been counted
				// back in.
				if (recentEasyResults [0] == 0) { // last was a loss
					numRecentEasyLosses--;
				} else if (recentEasyResults [0] == 1) { // last was a win without powerops
					numRecentEasyWins--;
					PlayerPrefs.SetInt ("numRecentEasyWins", numRecentEasyWins);
				} else if (recentEasyResults [0] == 2) { // last was a win with powerops
					numRecentEasyWins--;
					numRecentEasyWinsWithPowerOps--;
					PlayerPrefs.SetInt ("numRecentEasyWins", numRecentEasyWins);
					PlayerPrefs.SetInt ("numRecentEasyWinsWithPowerOps", numRecentEasyWinsWithPowerOps);
				}
				
				// Shifts the window one place toward index 0 to free the last slot.
				for (int i = 0; i < (RecentTally - 1); i++) {
					recentEasyResults [i] = recentEasyResults [i + 1];
				}
				
				// The new loss goes into the last slot, keeping the window's counts summing to
				// RecentTally.
				recentEasyResults [RecentTally - 1] = 0;
				numRecentEasyLosses++;
				PlayerPrefs.SetInt ("numRecentEasyLosses", numRecentEasyLosses);
				PlayerPrefsX.SetIntArray ("recentEasyResults", recentEasyResults);
			}
		} else if (difficulty == 1) { // medium
			
			// Same steps as the easy branch, applied to the medium counters and
			// recentMediumResults.
			numMediumLosses++;
			PlayerPrefs.SetInt ("numMediumLosses", numMediumLosses);
			
			if (numMediumWins + numMediumLosses <= RecentTally) { // user have not played at least RecentTally games
				numRecentMediumLosses++;
				recentMediumResults [numMediumWins + numMediumLosses - 1] = 0;
				PlayerPrefs.SetInt ("numRecentMediumLosses", numRecentMediumLosses);
				PlayerPrefsX.SetIntArray ("recentMediumResults", recentMediumResults);
			} else {
				if (recentMediumResults [0] == 0) { // last was a loss
					numRecentMediumLosses--;
				} else if (recentMediumResults [0] == 1) { // last was a win without powerops
					numRecentMediumWins--;
					PlayerPrefs.SetInt ("numRecentMediumWins", numRecentMediumWins);
				} else if (recentMediumResults [0] == 2) { // last was a win with powerops
					numRecentMediumWins--;
					numRecentMediumWinsWithPowerOps--;
					PlayerPrefs.SetInt ("numRecentMediumWins", numRecentMediumWins);
					PlayerPrefs.SetInt ("numRecentMediumWinsWithPowerOps", numRecentMediumWinsWithPowerOps);
				}
				
				for (int i = 0; i < (RecentTally - 1); i++) {
					recentMediumResults [i] = recentMediumResults [i + 1];
				}
				
				recentMediumResults [RecentTally - 1] = 0;
				numRecentMediumLosses++;
				PlayerPrefs.SetInt ("numRecentMediumLosses", numRecentMediumLosses);
				PlayerPrefsX.SetIntArray ("recentMediumResults", recentMediumResults);
			}
		} else if (difficulty == 2) { // hard
			
			// Same steps as the easy branch, applied to the hard counters and recentHardResults.
			numHardLosses++;
			PlayerPrefs.SetInt ("numHardLosses", numHardLosses);
			
			if (numHardWins + numHardLosses <= RecentTally) { // user have not played at least RecentTally games
				numRecentHardLosses++;
				recentHardResults [numHardWins + numHardLosses - 1] = 0;
				PlayerPrefs.SetInt ("numRecentHardLosses", numRecentHardLosses);
				PlayerPrefsX.SetIntArray ("recentHardResults", recentHardResults);
			} else {
				if (recentHardResults [0] == 0) { // last was a loss
					numRecentHardLosses--;
				} else if (recentHardResults [0] == 1) { // last was a win without powerops
					numRecentHardWins--;
					PlayerPrefs.SetInt ("numRecentHardWins", numRecentHardWins);
				} else if (recentHardResults [0] == 2) { // last was a win with powerops
					numRecentHardWins--;
					numRecentHardWinsWithPowerOps--;
					PlayerPrefs.SetInt ("numRecentHardWins", numRecentHardWins);
					PlayerPrefs.SetInt ("numRecentHardWinsWithPowerOps", numRecentHardWinsWithPowerOps);
				}
				
				for (int i = 0; i < (RecentTally - 1); i++) {
					recentHardResults [i] = recentHardResults [i + 1];
				}
				
				recentHardResults [RecentTally - 1] = 0;
				numRecentHardLosses++;
				PlayerPrefs.SetInt ("numRecentHardLosses", numRecentHardLosses);
				PlayerPrefsX.SetIntArray ("recentHardResults", recentHardResults);
			}
		}
	}
}
