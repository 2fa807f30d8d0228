using UnityEngine;
using System.Collections;

/// <summary>
/// The player's progress: level reached, coins, best score and grade for every level and genius
/// level, and the title and rank those grades earn. All of it is kept in PlayerPrefs.
/// </summary>
public class PlayerStats : MonoBehaviour {

	private LevelManager lM;
	private GoalManager gM;
	private NumbersGameMain nG;
	private Economy eC;
	private FriendsManager fM;

	// Levels are 1 to 150 and genius levels 1 to 30, so index 0 of each array is unused.
	// A score of -1 is not played, and an empty grade is not reached.
	public int[] scoresPerLevel;
	public string[] ratingPerLevel;
	public int[] scoresPerExam;
	public string[] ratingPerExam;

	public int coins;
	public int playerTitle;
	public int playerRank;

	// Titles come from A+ grades on normal levels, ranks from A+ grades on genius levels. Entry n
	// is the number of A+ needed for title or rank n. The last entry can never be reached, so
	// counting up through the list always stops.
	public int[] AplusForTitle = new int[] {0, 1, 2, 3, 4, 5, 6, 8, 10, 12, 14, 17, 20, 23, 27, 31, 36, 41, 47, 53, 60, 68, 77, 87, 98, 110, 123, 136, 150, 151};
	public int[] AplusForRank = new int[] {0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 28, 30, 31};

	public string[] titleName = new string[] {
		"Curious", "Keen", "Eager", "Able", "Steady", "Capable", "Handy", "Skilled", "Nimble", "Quick",
		"Sharp", "Smart", "Bright", "Clever", "Astute", "Canny", "Shrewd", "Gifted", "Talented", "Expert",
		"Masterful", "Superb", "Brilliant", "Dazzling", "Exceptional", "Remarkable", "Extraordinary", "Phenomenal", "Legendary"};
	public string[] rankName = new string[] {
		"Beginner", "Pupil", "Student", "Counter", "Adder", "Tallier", "Reckoner", "Calculator", "Solver", "Puzzler",
		"Thinker", "Scholar", "Tutor", "Graduate", "Analyst", "Statistician", "Logician", "Strategist", "Mathematician", "Lecturer",
		"Doctor", "Professor", "Dean", "Mastermind", "Prodigy", "Wizard", "Genius", "Master Genius", "Supreme Genius"};

	// The tutorial sets this to 1 and nothing saves it after, so it saves itself
	private int reached;
	public int levelReached {
		get { return reached; }
		set {
			reached = value;
			PlayerPrefs.SetInt("levelReached", reached);
		}
	}

	public void InitPlayerStats() {
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		gM = (GoalManager)FindObjectOfType(typeof(GoalManager));
		nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
		eC = (Economy)FindObjectOfType(typeof(Economy));
		fM = (FriendsManager)FindObjectOfType(typeof(FriendsManager));

		// Level 0 is the tutorial, so a new player has reached nothing yet
		reached = PlayerPrefs.GetInt("levelReached", 0);
		coins = PlayerPrefs.GetInt("coins", 0);

		scoresPerLevel = PlayerPrefsX.GetIntArray("scoresPerLevel", -1, 151);
		ratingPerLevel = PlayerPrefsX.GetStringArray("ratingPerLevel", string.Empty, 151);
		scoresPerExam = PlayerPrefsX.GetIntArray("scoresPerExam", -1, 31);
		ratingPerExam = PlayerPrefsX.GetStringArray("ratingPerExam", string.Empty, 31);

		// Worked out from the saved grades so the first check after a start finds no promotion
		UpdateStatus();
	}

	/// <summary>
	/// After a win. Only a better score is kept, and the grade is worked out from it with the
	/// current level's C and A+ scores, the same way the report card does.
	/// </summary>
	public void UpdatePlayerScore(int level, int score) {
		int best;

		if (level > 0) best = scoresPerLevel[level];
		else best = scoresPerExam[-level];

		if (score > best) {
			UpdatePlayerScore(level, score, gM.GetRatingFromScore(score, lM.cGradeScore, lM.aPlusGradeScore));
		}
	}

	/// <summary>
	/// Sets the grade as given. Negative levels are genius levels. The wall uses a score of -1 to
	/// mark a genius level NOTWON or UNLOCKED, which leaves the score alone.
	/// </summary>
	public void UpdatePlayerScore(int level, int score, string rating) {
		if (level > 0) {
			if (score > scoresPerLevel[level]) scoresPerLevel[level] = score;
			ratingPerLevel[level] = rating;
			// The friend bar after the level places the player by this score
			fM.friendScores[0, level] = scoresPerLevel[level];
			PlayerPrefsX.SetIntArray("scoresPerLevel", scoresPerLevel);
			PlayerPrefsX.SetStringArray("ratingPerLevel", ratingPerLevel);
		}
		else {
			if (score > scoresPerExam[-level]) scoresPerExam[-level] = score;
			ratingPerExam[-level] = rating;
			fM.friendExamScores[0, -level] = scoresPerExam[-level];
			PlayerPrefsX.SetIntArray("scoresPerExam", scoresPerExam);
			PlayerPrefsX.SetStringArray("ratingPerExam", ratingPerExam);
		}
	}

	/// <summary>
	/// After every win. Only winning the last level reached moves on; replays and genius levels
	/// do nothing. The main game is told so the map can show the unlock.
	/// </summary>
	public void IncrementLevelReached(int level) {
		if (level <= 0 || level != levelReached) return;

		levelReached++;

		// The wall marks the new level NOTWON when it unlocks it. Doing it here too means a restart
		// before that still shows it as reached.
		if (levelReached <= 150 && ratingPerLevel[levelReached] == string.Empty) {
			ratingPerLevel[levelReached] = "NOTWON";
			PlayerPrefsX.SetStringArray("ratingPerLevel", ratingPerLevel);
		}

		nG.newLevelReached = true;
	}

	public void AddCoins(int amount) {
		coins += amount;
		PlayerPrefs.SetInt("coins", coins);
	}

	/// <summary>
	/// Takes the coins for a helper if there are enough. The caller adds the helpers.
	/// </summary>
	public bool BuyPowerOp(int helper, int tier) {
		int cost = eC.GetCostPowerOp(helper, tier);

		if (coins < cost) return false;

		coins -= cost;
		PlayerPrefs.SetInt("coins", coins);
		return true;
	}

	public int numAPlus() {
		return CountAPlus(ratingPerLevel);
	}

	public int numSpecialAPlus() {
		return CountAPlus(ratingPerExam);
	}

	/// <summary>
	/// Same count as FriendsManager.UpdateStatus uses for friends. Only this changes title and
	/// rank, so the wall can compare before and after to announce a promotion.
	/// </summary>
	public void UpdateStatus() {
		playerTitle = StatusFor(AplusForTitle, numAPlus());
		playerRank = StatusFor(AplusForRank, numSpecialAPlus());
	}

	private int CountAPlus(string[] ratings) {
		int noAPlus = 0;

		// Index 0 is unused
		for (int i = 1; i < ratings.Length; i++) {
			if (ratings[i] == "A+") noAPlus++;
		}
		return noAPlus;
	}

	// The highest title or rank that count A+ grades reach
	private int StatusFor(int[] aPlusNeeded, int count) {
		int index;

		for (index = 0; aPlusNeeded[index] <= count; index++) {
		}
		if (index > 0) return index - 1;
		return 0;
	}
}
