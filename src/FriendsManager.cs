/*
 * Keeps a leaderboard table with the player in slot 0 and up to MaxFriends friends after it; each
 * slot has per-level scores, per-exam scores, the highest level reached, a title, a rank and a
 * display object. InitFriendManager must run before anything else, because it allocates the
 * arrays, spawns the player's display object and copies in the player's own scores.
 * LoadFriendData, or LoadFakeFriendData, fills slots 1 and up. A coroutine then fetches each
 * friend's scores from Firebase one key at a time, waiting on a cloudRetrievalState flag that the
 * fetch callbacks set; uploads wait on cloudUploadState the same way. RefreshFriendData uses
 * timestamps saved in PlayerPrefs to decide whether to reload friends and upload the player's
 * scores, and the ranking and counting methods read the filled arrays.
 */
using UnityEngine;
using System.Collections; 
using System;
using System.Collections.Generic;
using System.Linq;
using FirebaseCSharp;

public class FriendsManager : MonoBehaviour {

	/// <summary>
	/// Every per-slot array is sized MaxFriends+1 because index 0 always holds the player.
	/// </summary>
	public const int MaxFriends = 100;

	/// <summary>
	/// Frame type codes for SetFriendFrame; any other value only logs a message.
	/// </summary>
	public const int FrameRound = 0;
	public const int FrameSquare = 1;

	PlayerStats pS;
	LevelManager lM;
	GoalManager gM;
	FacebookCallbacks fC;
	WorldCoords wC;

	public GameObject[] friendDisplayObject;

	public Texture2D[] cupTexture;

	private Texture2D fakePic;

	private Texture2D picFrame;
	private Texture2D picFrameRound;

	public GameObject friendInviteObject;

	private Quaternion defaultRotation;

	private Vector3 picFrameScale;
	private Vector3 picFrameRoundScale;

	public string[] friendName;

	/// <summary>
	/// The first index is the slot (0 is the player); the second is the level (0..150) or the exam
	/// (0..30). Fake, failed and unloaded friend data uses -1 for unplayed entries.
	/// </summary>
	public int[,] friendScores;
	public int[,] friendExamScores;
	public int[] friendLevelReached;

	/// <summary>
	/// Count of slots in use, including the player, so friend loops run from 1 to numFBfriends-1; a
	/// value of 1 means there are no friends.
	/// </summary>
	public int numFBfriends;

	public string[] friendTitle;
	public string[] friendRank;

	private string[] friendFBID;

	/// <summary>
	/// friendDataLoaded means the data is ready to show; friendDataExists means it has been filled
	/// since the last unload and so can be reused.
	/// </summary>
	public bool friendDataLoaded;
	public bool friendDataFailedToLoad;
	public bool friendDataExists;

	/// <summary>
	/// Times when the next friend reload and the next score upload fall due, saved as strings in
	/// PlayerPrefs.
	/// </summary>
	private DateTime timeToRefreshFriendData;
	private DateTime timeToUploadPlayerData;

	/// <summary>
	/// Every fetch shares this one flag, and it is reset before each key, so only one fetch can be
	/// awaited at a time; retrievedData holds the last successful snapshot.
	/// </summary>
	private int cloudRetrievalState; // 0 = wait, 1 = success, 2 = fail;
	private int cloudUploadState; // 0 = wait, 1 = success, 2 = fail;
	DataSnapshot retrievedData;

	private Dictionary<string, bool> friendRewardStatus;
	private int[,] firstTenRewards;

	private int standardDiplomaReward;
	private int standardCoinReward;


	/// <summary>
	/// Later methods use these scene lookups without a null check, so each component has to exist
	/// in the scene.
	/// </summary>
	void Awake() {
		pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		gM = (GoalManager)FindObjectOfType(typeof(GoalManager));
		fC = (FacebookCallbacks)FindObjectOfType(typeof(FacebookCallbacks));
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
	}

	public void InitFriendManager() {

		cupTexture = new Texture2D[3];

		cupTexture[0] = (Texture2D)Resources.Load("WALL/1st", typeof(Texture2D));
		cupTexture[1] = (Texture2D)Resources.Load("WALL/2nd", typeof(Texture2D));
		cupTexture[2] = (Texture2D)Resources.Load("WALL/3rd", typeof(Texture2D));

		picFrame = (Texture2D)Resources.Load("FRIENDS/FriendFrame", typeof(Texture2D));
		picFrameRound = (Texture2D)Resources.Load("FRIENDS/FriendFrameRound", typeof(Texture2D));

		numFBfriends = 1;
		
		friendName = new string[MaxFriends+1];
		friendName[0] = "You";	
		friendDisplayObject = new GameObject[MaxFriends+1];
		// Slot 0's object is placed at wC.hidden, and the load and unload methods never destroy
		// it; they only touch slots 1 and up.
		friendDisplayObject[0] = Instantiate((GameObject)Resources.Load("FRIENDS/Friend", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		friendDisplayObject[0].GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture2D>("FRIENDS/WomanFB");
		picFrameRoundScale = friendDisplayObject[0].transform.FindChild("Frame").transform.localScale;
		// The square frame scale is derived from the prefab's round frame scale times 0.63829786
		// on x and y, with z set to 1. For example, a round scale of (1,1,1) gives a square scale
		// of about (0.638,0.638,1).
		picFrameScale = new Vector3(picFrameRoundScale.x*0.63829786f, picFrameRoundScale.y*0.63829786f, 1);
		Debug.Log("picframescle " + picFrameScale.ToString());
		fakePic = Resources.Load<Texture2D>("FRIENDS/samplepic");
		friendDisplayObject[0].transform.FindChild("Name").GetComponent<TextMesh>().text = friendName[0];
		// With its collider off, the player's own frame is not hit by raycasts.
		friendDisplayObject[0].transform.FindChild("Frame").GetComponent<BoxCollider>().enabled = false;

		friendInviteObject = Instantiate((GameObject)Resources.Load("FRIENDS/FriendInvite", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		defaultRotation = friendInviteObject.transform.FindChild("Frame").transform.localRotation;

		friendScores = new int[MaxFriends+1, 151];
		friendExamScores = new int[MaxFriends+1, 31];
		friendLevelReached = new int[MaxFriends+1];

		friendTitle = new string[MaxFriends+1];
		friendRank = new string[MaxFriends+1];
		friendFBID = new string[MaxFriends+1];

		// Above level 150 all 151 entries are copied; otherwise entries 0..levelReached-1 are
		// copied. For example, levelReached 12 copies indices 0..11.
		friendLevelReached[0] = pS.levelReached;
		if(pS.levelReached > 150) {
			for(int i=0; i<151; i++) {
				friendScores[0,i] = pS.scoresPerLevel[i];
			}
		} else {
			for(int i=0; i<friendLevelReached[0]; i++) {		
				friendScores[0,i] = pS.scoresPerLevel[i];
			}
		}
		for(int i=0; i<31; i++) {
			friendExamScores[0,i] = pS.scoresPerExam[i];
		}

		// A missing key defaults to now, and a failed parse leaves DateTime.MinValue; either way
		// the first refresh and upload are due at once.
		DateTime.TryParse(PlayerPrefs.GetString("timeToRefreshFriendData", DateTime.Now.ToString()), out timeToRefreshFriendData);
		DateTime.TryParse(PlayerPrefs.GetString("timeToUploadPlayerData", DateTime.Now.ToString()), out timeToUploadPlayerData);

		friendDataLoaded = false;
		friendDataExists = false;
	}

	private void GetFriendRewardStatus() {
		return;
	}

	private void SetFriendRewardStatus() {
		return;
	}

	public void GetCloudDataFailHandler(Firebase sender, FirebaseError err) {
		Debug.Log("[ERR] Get from key: <" + sender.FullKey + ">,  " + err.Message + " (" + (int)err.Status + ")");
		cloudRetrievalState = 2;
	}

	public void GetCloudDataOKHandler(Firebase sender, DataSnapshot snapshot) {
		// snapshot.Value is the data sent from Firebase
		Debug.Log("Get worked from key: " + sender.FullKey);
		// Firebase returns the literal JSON "null" for a key that does not exist, so that case
		// counts as a failure.
		if(snapshot.RawJson == "null") {
			Debug.Log("But FAIL as data was null"); 
			cloudRetrievalState = 2;
		} else {
			retrievedData = snapshot;
			cloudRetrievalState = 1;
		}
	}

	public void SetCloudDataOKHandler(Firebase sender, DataSnapshot snapshot) {
		Debug.Log("Set worked OK");
		cloudUploadState = 1;
	}

	public void SetCloudDataFailHandler(Firebase sender, FirebaseError err) {
		Debug.Log("[ERR] Set from key: <" + sender.FullKey + ">, " + err.Message + " (" + (int)err.Status + ")");
		cloudUploadState = 2;
	}

	/// <summary>
	/// Fills the table with test friends, then starts an upload and marks the data loaded without
	/// waiting for the upload to finish.
	/// </summary>
	public void LoadFakeFriendData(int numFake) {
		
		// The old friend display objects are destroyed before the count changes, so none are left
		// orphaned.
		for(int n=1; n<numFBfriends; n++) {
				Destroy(friendDisplayObject[n]);
		}		

		numFBfriends = 1+numFake;
		GameObject tempResource;
		tempResource = (GameObject)Resources.Load("FRIENDS/Friend", typeof(GameObject));
		for(int n=1; n<numFBfriends; n++) {
			friendDisplayObject[n] = Instantiate(tempResource, wC.hidden, Quaternion.identity) as GameObject;
		}

		friendName[0] = "me";
		friendDisplayObject[0].transform.FindChild("Name").GetComponent<TextMesh>().text = friendName[0];
		friendFBID[0]= "test - id";

		int rand;
		int i;
		for(int n=1; n<numFBfriends; n++) {
			friendFBID[n] = "test - id";
			friendName[n] = "fake name " + n.ToString();
			friendDisplayObject[n].transform.FindChild("Name").GetComponent<TextMesh>().text = friendName[n];		
			friendDisplayObject[n].GetComponent<Renderer>().material.mainTexture = fakePic;
			// Range(1,25) on ints excludes the upper bound, so each fake friend reaches a level
			// from 1 to 24.
			rand = UnityEngine.Random.Range(1,25);
			friendLevelReached[n] = rand;
			for(i=1; i<=rand; i++) {
				// Each score lies between the level's C score and its A+ score plus 999. For
				// example, with C=1000 and A+=5000 the score falls in 1000..5999.
				friendScores[n,i] = UnityEngine.Random.Range(lM.scoreCPerLevel[i], lM.scoreAPlusPerLevel[i]+1000);
			}
			for(i=rand+1; i<150; i++) {
				friendScores[n,i] = -1;
			}

			// Gives 0 to level/5-1 exams; for levels under 5, Range(0,0) yields 0, so no exams are
			// scored. For example, level 17 gives 0 to 2 exams.
			rand = UnityEngine.Random.Range(0, friendLevelReached[n]/5);
			for(i=1; i<=rand; i++) {
				friendExamScores[n,i] = UnityEngine.Random.Range(lM.scoreCGeniusLevel[i], lM.scoreAPlusGeniusLevel[i]+1000);
			}
			for(i=rand+1; i<=30; i++) {
				friendExamScores[n,i] = -1;
			}
			
			Debug.Log("Fake friend " + n.ToString() + " reached level " + friendLevelReached[n].ToString() + " and played exams 1 to " + rand.ToString());
		}

		friendLevelReached[0] = pS.levelReached;
		if(pS.levelReached > 150) {
			for(i=0; i<150; i++) {
				friendScores[0,i] = pS.scoresPerLevel[i];
			}
		} else {
			for(i=0; i<friendLevelReached[0]; i++) {
				friendScores[0,i] = pS.scoresPerLevel[i];
		}
		}
		for(i=0; i<30; i++) {
			friendExamScores[0,i] = pS.scoresPerExam[i];
		}	

		StartCoroutine(UploadPlayerScoresToFirebase());
		friendDataLoaded = true;
		friendDataExists = true;
	}

	/// <summary>
	/// Expects each list entry to be a dictionary with "id" and "first_name". Any friends beyond
	/// MaxFriends are ignored.
	/// </summary>
	public void LoadFriendData(string name, List<object> friends) {

		for(int n=1; n<numFBfriends; n++) {
				Destroy(friendDisplayObject[n]);
		}
		

		// For example, 130 friends give numFBfriends = 101.
		numFBfriends = 1+Math.Min(friends.Count, MaxFriends);
		GameObject tempResource;
		tempResource = (GameObject)Resources.Load("FRIENDS/Friend", typeof(GameObject));
		for(int n=1; n<numFBfriends; n++) {
			friendDisplayObject[n] = Instantiate(tempResource, wC.hidden, Quaternion.identity) as GameObject;
		}

		fC.LoadPictureAPI("me", fC.MyPictureCallback, 0);
		friendName[0] = name;
		friendDisplayObject[0].transform.FindChild("Name").GetComponent<TextMesh>().text = friendName[0];


		int friendIndex = 1;
		foreach(Dictionary<string, object> friend in friends) {
			if(friendIndex >= numFBfriends) break;
			friendFBID[friendIndex] = (string)friend["id"];
			friendName[friendIndex] = (string)friend["first_name"];
			friendDisplayObject[friendIndex].transform.FindChild("Name").GetComponent<TextMesh>().text = friendName[friendIndex];
			// The slot index travels with the picture request, so the callback can find the right
			// display object.
			fC.LoadPictureAPI(friendFBID[friendIndex], FacebookCallbacks.FriendPictureCallback, friendIndex);
			friendIndex++;
		}

		friendLevelReached[0] = pS.levelReached;
		if(pS.levelReached > 150) {
			for(int i=0; i<151; i++) {
				friendScores[0,i] = pS.scoresPerLevel[i];
			}
		} else {
			for(int i=0; i<friendLevelReached[0]; i++) {
				friendScores[0,i] = pS.scoresPerLevel[i];
		}
		}
		for(int i=0; i<31; i++) {
			friendExamScores[0,i] = pS.scoresPerExam[i];
		}	

		// The Firebase load sets the loaded flags when it finishes; with no friends they are set
		// here straight away.
		if(numFBfriends > 1) StartCoroutine(LoadFriendDataFromFirebase());
		else {
			friendDataLoaded = true;
			friendDataExists = true;
		}
	}

	/// <summary>
	/// Clears slots 1 and up. Level scores are reset only up to each friend's levelReached, while
	/// exams are reset from 1 to 30. Slot 0 keeps its name but gets the default picture back.
	/// </summary>
	public void UnloadFriendData() {

		for(int n=1; n<numFBfriends; n++) {
			Destroy(friendDisplayObject[n]);
			for(int i=1; i<= friendLevelReached[n]; i++) {
				friendScores[n,i] = -1;
			}
			for(int i=1; i<=30; i++) {
				friendExamScores[n,i] = -1;
			}
			friendName[n] = string.Empty;
			friendFBID[n] = string.Empty;
			friendTitle[n] = string.Empty;
			friendRank[n] = string.Empty;
		}
		friendDisplayObject[0].GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture2D>("FRIENDS/WomanFB");
		friendDisplayObject[0].transform.FindChild("Name").GetComponent<TextMesh>().text = friendName[0];

		numFBfriends = 1;

		friendDataLoaded = false;
		friendDataExists = false;


	}

	public void RefreshFriendData(bool now) {

		// Cached data is reused only when it exists, the refresh time has not been reached and now
		// is false; otherwise the flags are cleared and fC.GetFBInfo is called.
		if(friendDataExists == true && (DateTime.Now < timeToRefreshFriendData) && (!now)) {
			Debug.Log("Thinks its not time to load friend data " + timeToRefreshFriendData.ToString());
			// data already there so good to go
			friendDataLoaded = true;
		} else {
			// need to load from firebase again
			friendDataLoaded = false;
			friendDataFailedToLoad = false;	
			fC.GetFBInfo();

		}
		// The upload is checked separately from the friend reload and runs only when it is due and
		// a connectivity check passes.
		if(DateTime.Now < timeToUploadPlayerData) {
			Debug.Log("Thinks its not time to upload player data " + timeToUploadPlayerData.ToString());
		} else {
			System.Action<bool> isConnectToInternetCallback = (isConnected) => {
				if (isConnected) {
					Debug.Log ("Connected: uploading player scores to cloud");
					this.StartCoroutine(UploadPlayerScoresToFirebase());
				}
				else Debug.Log("Not connected so player scores not uploaded");
			};
			this.StartCoroutine(checkIntConnection(isConnectToInternetCallback));
		}
	}

	/// <summary>
	/// Reports true when the web request finishes without an error, and false otherwise.
	/// </summary>
	IEnumerator checkIntConnection(System.Action<bool> action){
		WWW www = new WWW("http://google.com");
		yield return www;
		if (www.error != null) action (false);
		else action(true);
	}

	public void SetPlayerID(string iD) {
		friendFBID[0] = iD;
	}

	/// <summary>
	/// For each friend, attaches handlers to that friend's key under AllScores, starts the fetch,
	/// and polls once per frame for up to 3 seconds.
	/// </summary>
	IEnumerator LoadFriendDataFromFirebase() {

		var firebase = Firebase.CreateNew("game-scores.example", string.Empty);
		var usersFirebase = firebase.Child("AllScores");
		bool success = true;

		Debug.Log("In load friend data from firebase");

		for(int n=1; n<numFBfriends; n++) {
			Debug.Log("n is " + n.ToString());
			Debug.Log(" with ID " + friendFBID[n].ToString());

			Firebase keyToGet = usersFirebase.Child(friendFBID[n]);
			keyToGet.OnFetchSuccess += GetCloudDataOKHandler;
			keyToGet.OnFetchFailed += GetCloudDataFailHandler;
			cloudRetrievalState = 0;
			StartCoroutine(Firebase.ToCoroutine(keyToGet.GetValue));

			// If the wait times out, the state stays 0, and the code below treats that the same as
			// a failure.
			DateTime tempTime = DateTime.Now.AddSeconds(3);
			while((cloudRetrievalState == 0) && (DateTime.Now < tempTime))  yield return null;

			if(cloudRetrievalState == 1) {
				Debug.Log("Success - got key");
				Dictionary<string, object> temp = retrievedData.Value<Dictionary<string, object>>();
				// The list index is the level, and friendLevelReached becomes the highest index
				// with a positive score. For example, [0,500,0,300] gives level 3.
				List<object> temp3 = (List<object>)temp["levelScores"];
				if(temp3 != null) {
					int index = 0;
					friendLevelReached[n] = 0;
					foreach(object text in temp3) {
						// Extra entries beyond the array size are dropped instead of overflowing
						// it.
						if(index >= friendScores.GetLength(1)) break;
						friendScores[n,index] = int.Parse(text.ToString());
						if(friendScores[n,index] > 0) friendLevelReached[n] = index;
						index++;		
					}												   
				}
				temp3 = (List<object>)temp["geniusScore"];
				if(temp3 != null) {
					int index = 0;
					foreach(object text in temp3) {
						if(index >= friendExamScores.GetLength(1)) break;
						friendExamScores[n,index] = int.Parse(text.ToString());
						index++;
					}												   
				}

				// The refresh time is set after each key that is fetched, and again after the loop
				// if every fetch succeeded.
				timeToRefreshFriendData = DateTime.Now.AddDays(1);
				PlayerPrefs.SetString("timeToRefreshFriendData", timeToRefreshFriendData.ToString());
			} else {
				Debug.Log("Failed to find ID so generating default data");
				success = false;
				// A friend who could not be fetched counts as having played nothing.
				for(int i=0; i<151; i++) { friendScores[n,i] = -1; }
				friendLevelReached[n] = 0;
				for(int i=0; i<31; i++) { friendExamScores[n,i] = -1; }  
			}
			// The handlers are detached so that the next key's handlers do not stack with these.
			keyToGet.OnFetchSuccess -= GetCloudDataOKHandler;
			keyToGet.OnFetchFailed -= GetCloudDataFailHandler;
			yield return null;
		}

		if(success) {
			timeToRefreshFriendData = DateTime.Now.AddDays(1);
			PlayerPrefs.SetString("timeToRefreshFriendData", timeToRefreshFriendData.ToString());
		}

		UpdateStatus();

		friendDataLoaded = true;
		friendDataExists = true;

		Debug.Log("Finished loading friend data from firebase");
	}

	/// <summary>
	/// Writes the player's scores under friendFBID[0], so SetPlayerID or LoadFakeFriendData must
	/// set that ID first. The wait here has no timeout; it ends only when one of the handlers
	/// fires.
	/// </summary>
	IEnumerator UploadPlayerScoresToFirebase() {

		var firebase = Firebase.CreateNew("game-scores.example", string.Empty);
		var usersFirebase = firebase.Child("AllScores");

		cloudUploadState = 0;

		Dictionary<string, object> dataToSave = new Dictionary<string, object>();
		dataToSave.Add("levelScores", pS.scoresPerLevel);
		dataToSave.Add("geniusScore", pS.scoresPerExam);

		Debug.Log("uploading to iD: " + friendFBID[0]);

		Firebase keyToSet = usersFirebase.Child(friendFBID[0]);
		keyToSet.OnUpdateSuccess += SetCloudDataOKHandler;
		keyToSet.OnUpdateFailed += SetCloudDataFailHandler;

		StartCoroutine(Firebase.ToCoroutine(keyToSet.SetValue, dataToSave));

		while(cloudUploadState == 0)  yield return null;
		if(cloudUploadState == 2) {
			// fail so do nothing

		} else {
			// On success, the next upload is pushed one day ahead and saved.
			timeToUploadPlayerData = DateTime.Now.AddDays(1);
			PlayerPrefs.SetString("timeToUploadPlayerData", timeToUploadPlayerData.ToString());
		}

		keyToSet.OnUpdateSuccess -= SetCloudDataOKHandler;
		keyToSet.OnUpdateFailed -= SetCloudDataFailHandler;
	}

	public void SetFriendFrame(int friend, int frameType) {
		GameObject frameToMod = friendDisplayObject[friend].transform.FindChild("Frame").gameObject;

		if(frameType == FrameRound) {
			frameToMod.GetComponent<Renderer>().material.mainTexture = picFrameRound;
			frameToMod.transform.localScale = picFrameRoundScale;
		} else if(frameType == FrameSquare) {
			frameToMod.GetComponent<Renderer>().material.mainTexture = picFrame;
			frameToMod.transform.localScale = picFrameScale;
		} else {
			Debug.Log("Invalid Friend Frame requested");
		}

	}

	/// <summary>
	/// Counts only friends, not slot 0. NumFriendsOnLevel counts those whose highest level equals
	/// level, and NumFriendsPlayedLevel counts those who reached level or beyond.
	/// </summary>
	public int NumFriendsOnLevel(int level) {
		int noFriends = 0;

		for(int f=1; f<numFBfriends; f++) {
			if(friendLevelReached[f] == level) noFriends++;
		}

		return noFriends;
	}

	public int NumFriendsPlayedLevel(int level) {
		int noFriends = 0;

		for(int f=1; f<numFBfriends; f++) {
			if(friendLevelReached[f] >= level) noFriends++;
		}

		return noFriends;
	}

	/// <summary>
	/// Any score above -1 counts as played, including 0.
	/// </summary>
	public int NumFriendsPlayedExam(int exam) {
		int noFriends = 0;
		
		for(int f=1; f<numFBfriends; f++) {
			if(friendExamScores[f,exam] > -1) noFriends++;
		}
		
		return noFriends;
	}

	/// <summary>
	/// Does a selection sort over all slots, picking the highest remaining score each round;
	/// because of &gt;=, ties go to the later slot. It ranks played+1 entries (the +1 is the
	/// player) and returns who's position counting from 1, or -1 if who is not in that list. For
	/// example, player 300, friend1 500 and friend2 300 rank as [1,2,0], so the player is 3rd.
	/// </summary>
	public int PositionOnLevel(int level, int who) {

		int i, j, max, maxi;
		bool[] got = new bool[numFBfriends];

		int numWithLevel = NumFriendsPlayedLevel(level)+1;


		for(i=0; i<numFBfriends; i++) {
			got[i] = false;
		}

		int[] ranking = new int[numWithLevel];

		for(j=0; j<numWithLevel; j++) {
			max = -1;
			maxi = -1;	
			for(i=0; i<numFBfriends; i++) {
				if((!got[i]) && (friendScores[i, level] >= max)) {
					max = friendScores[i, level];
					maxi = i;
				}
			}
			ranking[j] = maxi;
			got[maxi] = true;
		}

		for(i=0; i<numWithLevel; i++) {
			if(ranking[i] == who) {
				return i+1;
			}
		}
		
		return -1;

	}

	/// <summary>
	/// Ranks an exam the same way as PositionOnLevel ranks a level, using exam scores and
	/// NumFriendsPlayedExam.
	/// </summary>
	public int PositionOnExam(int exam, int who) {
		int i, j, max, maxi;
		bool[] got = new bool[numFBfriends];
		
		int numWithExam = NumFriendsPlayedExam(exam)+1;
		
		
		for(i=0; i<numFBfriends; i++) {
			got[i] = false;
		}
		
		int[] ranking = new int[numWithExam];
		
		for(j=0; j<numWithExam; j++) {
			max = -1;
			maxi = -1;	
			for(i=0; i<numFBfriends; i++) {
				if((!got[i]) && (friendExamScores[i, exam] >= max)) {
					max = friendExamScores[i, exam];
					maxi = i;
				}
			}
			ranking[j] = maxi;
			got[maxi] = true;
		}
		
		for(i=0; i<numWithExam; i++) {
			if(ranking[i] == who) {
				return i+1;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// For every slot including the player, the title index is the number of leading
	/// pS.AplusForTitle thresholds that are at or below the A+ count. For example, thresholds
	/// [5,10,20] with 12 A+ give index 2, so the title is titleName[1]; with none met, titleName[0]
	/// is used. Ranks work the same way from the exam A+ count.
	/// </summary>
	public void UpdateStatus() {

		for(int n=0;n<numFBfriends; n++) {

			int temp;
			int index;
				
			temp = numAPlus(n);
				
			for(index=0; pS.AplusForTitle[index] <= temp; index++) {
			}
			if(index>0) friendTitle[n] = pS.titleName[index-1];
			else friendTitle[n] = pS.titleName[0];
				
			temp = numGeniusAPlus(n);
				
			for(index=0; pS.AplusForRank[index] <= temp; index++) {
			}
			if(index>0) friendRank[n] = pS.rankName[index-1];
			else friendRank[n] = pS.rankName[0];
		}


	}

	/// <summary>
	/// Rates levels 1 to min(levelReached,150) with gM.GetRatingFromScore using lM's thresholds and
	/// counts the "A+" results.
	/// </summary>
	private int numAPlus(int friend) {
		int i;
		int noAPlus = 0;
		
		for(i=1; i<= (friendLevelReached[friend] <= 150 ? friendLevelReached[friend] : 150); i++) {
			if(gM.GetRatingFromScore(friendScores[friend,i], lM.scoreCPerLevel[i], lM.scoreAPlusPerLevel[i]) == "A+") noAPlus++;
		}
		
		return noAPlus;
	}

	private int numGeniusAPlus(int friend) {
		int i;
		int noAPlus = 0;
		
		// Only exams 1..30 with a positive score are rated.
		for(i=1; i<=30; i++) {
			if((friendExamScores[friend,i] > 0) && (gM.GetRatingFromScore(friendExamScores[friend,i], lM.scoreCGeniusLevel[i], lM.scoreAPlusGeniusLevel[i]) == "A+")) noAPlus++;
		}
		
		return noAPlus;
	}

	public void HighlightFriendInvite() {
		// The rotation is reset first, so repeated highlights do not add to a half-finished tilt;
		// the frame then rocks back and forth in a ping-pong loop lasting 1 second each way.
		friendInviteObject.transform.FindChild("Frame").transform.localRotation = defaultRotation;
		iTween.RotateBy(friendInviteObject.transform.FindChild("Frame").gameObject, iTween.Hash("z", 0.2f, "time", 1, "easetype", iTween.EaseType.easeInOutQuad, "looptype", iTween.LoopType.pingPong));
	}

	public void UnHighlightFriendInvite() {
		// Stopping the tween leaves the frame at whatever angle it had reached; the next highlight
		// restores the default rotation.
		iTween.Stop(friendInviteObject.transform.FindChild("Frame").gameObject);
	}
	

}
