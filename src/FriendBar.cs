/*
 * Shows a horizontal strip of friend portraits ranked by score for one level, slides it on and off
 * screen with LeanTween, and lets the player drag or fling it sideways when it is wider than the
 * world area. InitFriendBar must run first, because it finds the managers and creates the bar,
 * connect prompt, progress box and highlight that every other method uses. DisplayFriendBar and
 * UpdateFriendBar both run OrderFriends and then BuildFriendBar, which share friendOrder,
 * numFriendsInBar and the width fields. UpdateFriendBar also fills the result box and animates the
 * player's portrait climbing past friends it beat. Positive level numbers index normal scores and
 * negative ones index exam scores by their absolute value, while Update refreshes the bar when
 * friend data arrives or connecting fails and runs the scrolling.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;

public class FriendBar : MonoBehaviour
{
	WorldCoords					wC;
	FriendsManager				fM;
	WallManager					wM;
	TextManager					tM;
	NumbersGameMain				nG;
	FacebookCallbacks			fC;
	
	/// <summary>
	/// Background strip. Portraits, the connect prompt and the invite slot are parented to it, so
	/// moving it moves them all, and its renderer width sets the scroll limits.
	/// </summary>
	GameObject					friendBarDisplayObject;

	/// <summary>
	/// Ring that UpdateFriendBar parents to the player's portrait and pulses in a loop.
	/// </summary>
	GameObject					playerHighlight;

	/// <summary>
	/// Result popup filled by SetFriendProgressBox; it starts one world height above centre and
	/// tweens down into view.
	/// </summary>
	GameObject					friendProgressBox;
	/// <summary>
	/// Target Y the bar slides up to: a third of the world height below the camera centre while
	/// unconnected, a quarter when connected.
	/// </summary>
	float						barYPos;
	GameObject					connectObject;
	/// <summary>
	/// Widths in world units set by BuildFriendBar; comparing totalWidth with the world width
	/// decides whether the bar scrolls.
	/// </summary>
	float						totalWidth;
	float						gapWidth;
	float						picWidth;
	
	/// <summary>
	/// Continue button's local X as the prefab places it, restored whenever the replay button is
	/// shown beside it.
	/// </summary>
	float						origButtonXPos;
	
	Texture2D					bottomContinue;
	Texture2D					bottomReplay;
	
	/// <summary>
	/// Indices into the friend manager arrays, best score first; index 0 in those arrays is the
	/// player.
	/// </summary>
	int[]						friendOrder;
	/// <summary>
	/// Length of friendOrder: friends who played the level plus one for the player.
	/// </summary>
	int							numFriendsInBar;
	
	/// <summary>
	/// True while the bar shows the connect prompt; Update polls for friend data or a failed
	/// connection only while this is set.
	/// </summary>
	bool						barUnconnected;
	bool						barDisplayed;
	bool						canBeScrolled;

	bool						amScrolling;
	bool						amDragging;
	float						lastDeltaTime;
	float						lastDeltaX;
	float						scrollVelocity;
	/// <summary>
	/// Seconds a fling takes to ease down to zero speed.
	/// </summary>
	float						inertiaDuration = 1.0f;
	float						timeTouchPhaseEnded;
	/// <summary>
	/// Horizontal clamp for the bar centre, set in EnableScrolling.
	/// </summary>
	float						friendsMaxX, friendsMinX;
	Vector3						friendsPos;
	/// <summary>
	/// Screen-space Y band of the bar; only touches inside it scroll.
	/// </summary>
	float						barTopY, barBottomY;
	
	/// <summary>
	/// Finds the scene managers and creates the display objects. It must run before any other
	/// public method, as all of them rely on these references.
	/// </summary>
	public void InitFriendBar()
	{
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		fM = (FriendsManager)FindObjectOfType(typeof(FriendsManager));
		tM = (TextManager)FindObjectOfType(typeof(TextManager));
		nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
		fC = (FacebookCallbacks)FindObjectOfType(typeof(FacebookCallbacks));
		
		friendBarDisplayObject = Instantiate((GameObject)Resources.Load("FRIENDS/FriendBar", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		// Bar is 2% wider than the world so its ends never show, and one sixth of the world height
		// tall.
		friendBarDisplayObject.transform.localScale = new Vector3(wC.worldWidth*1.02f,wC.worldHeight/6,1.0f);
		
		float barWidth = friendBarDisplayObject.GetComponent<Renderer>().bounds.size.x;
		float barHeight = friendBarDisplayObject.GetComponent<Renderer>().bounds.size.y;
		
		connectObject = Instantiate((GameObject)Resources.Load("FRIENDS/Connect", typeof(GameObject)), new Vector3(barWidth/4, -wC.worldHeight/2, -101.1f), Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight(connectObject,barHeight*0.4f);

		friendProgressBox = Instantiate((GameObject)Resources.Load("FRIENDS/FriendProgress", typeof(GameObject)), new Vector3(0,wC.worldHeight,-101.0f), Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight(friendProgressBox,wC.worldHeight*0.35f);
		
		// Stored before SetFriendProgressBox can centre the button, so the original spot can be
		// restored.
		origButtonXPos = friendProgressBox.transform.FindChild("ButtonContinue").transform.localPosition.x;
		
		playerHighlight = Instantiate((GameObject)Resources.Load("FRIENDS/FriendHighlight", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		
		bottomReplay = (Texture2D)Resources.Load("SHOW CHALLENGE/showchallengebottombox", typeof(Texture2D));
		bottomContinue = (Texture2D)Resources.Load("BOXES/boxbottomsolid", typeof(Texture2D));
		
		// Starting as unconnected lets Update trigger a refresh once friend data loads.
		barUnconnected = true;
		
		barDisplayed = false;
		
		numFriendsInBar = 0;
	}
	
	/// <summary>
	/// Lays out portraits left to right in friendOrder order, sets each score label and cup, and
	/// adds either the connect prompt or the invite slot at the end. OrderFriends must already have
	/// filled friendOrder and numFriendsInBar.
	/// </summary>
	void BuildFriendBar(int level)
	{
		Transform holder = friendBarDisplayObject.transform;
		
		// Parks the bar 1.5 bar heights below the bottom of the view, so the later tween slides it
		// up from off screen.
		holder.position = new Vector3(0, Camera.main.transform.position.y-wC.worldHeight/2-friendBarDisplayObject.transform.localScale.y*1.5f, -6);
		
		// Stops any running tween on the player's portrait so it cannot overwrite the scale set
		// below.
		LeanTween.cancel(fM.friendDisplayObject[0]);
		
		// Portraits are sized to 45% of the bar height, keeping their own z scale.
		float newSize = friendBarDisplayObject.GetComponent<Renderer>().bounds.size.y*0.45f;
		Vector3 newScale = new Vector3(newSize,newSize,fM.friendDisplayObject[0].transform.localScale.z);
		
		Vector3 newFriendScale;
		
		for(int i=0; i<numFriendsInBar; i++)
		{
			fM.friendDisplayObject[friendOrder[i]].transform.localScale = newScale;
			fM.SetFriendFrame(friendOrder[i],FriendsManager.FrameRound);
		}
		
		fM.friendInviteObject.transform.localScale = newScale;
		
		// The frame width of the top-ranked portrait is used as the slot width for all entries.
		float frameWidth = fM.friendDisplayObject[friendOrder[0]].transform.FindChild("Frame").GetComponent<Renderer>().bounds.size.x;
		
		newFriendScale.x = newFriendScale.y = frameWidth;
		
		gapWidth = newFriendScale.x*0.2f;
		picWidth = newFriendScale.x;
		// Slots plus gaps between them plus one gap at each end. Example: 4 entries with picWidth
		// 1 give gap 0.2 and 4 + 0.6 + 0.4 = 5.0; the trailing slot below adds 0.2 + 1 for 6.2.
		totalWidth = picWidth*numFriendsInBar + gapWidth*(numFriendsInBar-1) + gapWidth*2.0f;
		
		if(!fC.facebookConnected)
		totalWidth += gapWidth + connectObject.GetComponent<Renderer>().bounds.size.x;
		else
		totalWidth += gapWidth + picWidth;
		
		// First portrait centre: left edge plus one gap plus half a slot. With totalWidth 6.2:
		// -3.1 + 0.2 + 0.5 = -2.4.
		Vector3 nextFriendPos = new Vector3(-(totalWidth/2) + gapWidth + (picWidth/2), friendBarDisplayObject.transform.position.y, friendBarDisplayObject.transform.position.z-0.1f);
		
		// The bar stretches to its content only when the content fills the world width; otherwise
		// it keeps the 1.02 world width.
		if(totalWidth >= wC.worldWidth)
		{
			friendBarDisplayObject.transform.localScale = new Vector3(totalWidth, friendBarDisplayObject.transform.localScale.y, friendBarDisplayObject.transform.localScale.z);
		}
		else
		{
			friendBarDisplayObject.transform.localScale = new Vector3(wC.worldWidth*1.02f,friendBarDisplayObject.transform.localScale.y,friendBarDisplayObject.transform.localScale.z);
		}
		
		//new best scores on cups
		bool displayCup;
		int friendScore;
		GameObject cupObject;
		
		// With only the player in the bar there is no ranking to reward, so no cups.
		if(numFriendsInBar == 1)
		displayCup = false;
		else
		{
			// Cups are shown only if the player (row 0) has a positive score; a zero or unplayed
			// score hides all cups.
			if(level > 0)
			friendScore = fM.friendScores[0,level];
			else
			friendScore = fM.friendExamScores[0,level*-1];
			if(friendScore <= 0)
			displayCup = false;
			else
			displayCup = true;
		}
		
		// Positions each entry one slot and gap to the right of the last; a score of -1 means
		// unplayed and is shown as 0.
		for(int i=0; i<numFriendsInBar; i++)
		{
			fM.friendDisplayObject[friendOrder[i]].transform.position = nextFriendPos;
			
			fM.friendDisplayObject[friendOrder[i]].transform.FindChild("Name").gameObject.SetActive(true);
			cupObject = fM.friendDisplayObject[friendOrder[i]].transform.FindChild("Score").gameObject;
			cupObject.SetActive(true);
			
			if(level > 0)
			friendScore = fM.friendScores[friendOrder[i],level];
			else
			friendScore = fM.friendExamScores[friendOrder[i],level*-1];
			if(friendScore == -1)
			friendScore = 0;
			cupObject.GetComponent<Renderer>().GetComponent<TextMesh>().text = friendScore.ToString();
			
			// Only ranks 1 to 3 with a positive score get a cup, and cupTexture is indexed by that
			// rank.
			if(displayCup == true)
			{
				if(numFriendsInBar > 1 && i<3 && friendScore > 0)
				{
					cupObject = fM.friendDisplayObject[friendOrder[i]].transform.FindChild("Cup").gameObject;
					cupObject.SetActive(true);
					cupObject.GetComponent<Renderer>().material.mainTexture = fM.cupTexture[i];
				}
			}
			else
			fM.friendDisplayObject[friendOrder[i]].transform.FindChild("Cup").gameObject.SetActive(false);
			
			nextFriendPos.x += picWidth + gapWidth;
		}
		
		// Parented only after positioning so later bar moves carry the portraits with them.
		for(int i=0; i<numFriendsInBar; i++)
		fM.friendDisplayObject[friendOrder[i]].transform.parent = friendBarDisplayObject.transform;
		
		if(!fM.friendDataExists)
		{
			barUnconnected = true;
			
			connectObject.SetActive(true);
			
			// Steps back from the slot past the last portrait, then puts the prompt centre so its
			// left edge sits one gap after that portrait.
			nextFriendPos.x -= picWidth + gapWidth;
			nextFriendPos.x += (picWidth/2) + gapWidth + connectObject.GetComponent<Renderer>().bounds.size.x/2;
			connectObject.transform.position = nextFriendPos;
			connectObject.transform.parent = friendBarDisplayObject.transform;

			if(nG.state.Equals("ShowLevelChallenge") || nG.state.Equals("MapScreen"))
			connectObject.GetComponent<FBConnect>().EnableFBConnectButton("Find out your\nfriends' scores");
			else
			connectObject.GetComponent<FBConnect>().EnableFBConnectButton("Find out if you've beaten\nyour Facebook friends");
		}
		else
		{
			// Connected: the invite object fills the trailing slot sized for a portrait.
			barUnconnected = false;
			
			connectObject.SetActive(false);
			fM.friendInviteObject.transform.position = nextFriendPos;
			fM.friendInviteObject.transform.parent = friendBarDisplayObject.transform;
			fM.HighlightFriendInvite();
		}
		
		// Shifts a wide bar right by (barWidth - worldWidth)/2 so its left edge lines up with the
		// world's left edge and the first ranks are visible.
		if(totalWidth > wC.worldWidth)
		{
			friendBarDisplayObject.transform.position = new Vector3((friendBarDisplayObject.GetComponent<Renderer>().bounds.size.x - wC.worldWidth)/2,friendBarDisplayObject.transform.position.y,friendBarDisplayObject.transform.position.z);
		}
	}
	
	/// <summary>
	/// Ranks and lays out the bar, then slides it up over 0.25 s. A bar wider than the world
	/// enables scrolling only once the tween ends, so the limits come from its final position.
	/// </summary>
	public void DisplayFriendBar(int level)
	{
		OrderFriends(level);
		BuildFriendBar(level);
		
		if(barUnconnected)
		barYPos = Camera.main.transform.position.y-wC.worldHeight/3;
		else
		barYPos = Camera.main.transform.position.y-wC.worldHeight/4;
		
		if(totalWidth > wC.worldWidth)
		{
			LeanTween.moveY(friendBarDisplayObject, barYPos, 0.25f).setOnComplete(EnableScrolling);
		}
		else
		{
			LeanTween.moveY(friendBarDisplayObject, barYPos, 0.25f);
		}
		
		barDisplayed = true;
	}

	/// <summary>
	/// Resets drag state and sets the clamp to half the overflow on each side: a bar 12 wide in a
	/// world 10 wide can move its centre between -1 and 1.
	/// </summary>
	void EnableScrolling()
	{
		amScrolling = amDragging = false;
		scrollVelocity = 0;
		
		friendsMaxX = (friendBarDisplayObject.GetComponent<Renderer>().bounds.size.x - wC.worldWidth) / 2.0f;
		friendsMinX = -(friendBarDisplayObject.GetComponent<Renderer>().bounds.size.x - wC.worldWidth) / 2.0f;
		friendsPos = friendBarDisplayObject.transform.position;
	
		// Projects the bar's top and bottom edges to screen Y through the Camera on this same
		// GameObject, giving the touch band that Update tests.
		Vector3 info = friendBarDisplayObject.transform.position;
		info.y += friendBarDisplayObject.GetComponent<Renderer>().bounds.size.y/2.0f;
		barTopY = GetComponent<Camera>().WorldToScreenPoint(info).y;
		info.y -= friendBarDisplayObject.GetComponent<Renderer>().bounds.size.y;
		barBottomY = GetComponent<Camera>().WorldToScreenPoint(info).y;
		
		canBeScrolled = true;
	}
	
	/// <summary>
	/// Clears the flags first so Update stops moving and refreshing the bar while it slides away.
	/// </summary>
	public void RemoveFriendBar()
	{
		canBeScrolled = false;
		barDisplayed = false;
		
		StopCoroutine("RefreshFriendBar");
		
		// Cancels tweens on portraits and bar so none fights the exit tween.
		for(int i=0; i<numFriendsInBar; i++)
		LeanTween.cancel(fM.friendDisplayObject[friendOrder[i]]);
		LeanTween.cancel(friendBarDisplayObject);
		
		RemoveBar();
		
		LeanTween.cancel(friendProgressBox);
		// Raises the box by one world height, then after that 0.25 s moves it back to -hidden.z;
		// on completion the ghost-number backdrop stops.
		LeanTween.moveLocalY(friendProgressBox, friendProgressBox.transform.position.y+wC.worldHeight, 0.25f).setOnComplete(FriendProgressBoxGone);
		LeanTween.moveLocalZ(friendProgressBox, -wC.hidden.z, 0.10f).setDelay(0.25f);
	}

	void FriendProgressBoxGone()
	{
		((GhostNumbers)FindObjectOfType(typeof(GhostNumbers))).StopGhostNumbers();
	}
	
	/// <summary>
	/// Slides bar and highlight to the same off-screen Y that BuildFriendBar parks at;
	/// FriendBarGone runs when the bar arrives.
	/// </summary>
	void RemoveBar()
	{
		LeanTween.moveLocalY(friendBarDisplayObject, Camera.main.transform.position.y-wC.worldHeight/2-friendBarDisplayObject.transform.localScale.y*1.5f, 0.25f).setOnComplete(FriendBarGone);
		LeanTween.moveLocalY(playerHighlight, Camera.main.transform.position.y-wC.worldHeight/2-friendBarDisplayObject.transform.localScale.y*1.5f, 0.25f);
	}
	
	/// <summary>
	/// Moves bar and highlight to the hidden spot and unparents every piece, so the portraits are
	/// free for other screens.
	/// </summary>
	void FriendBarGone()
	{
		StopCoroutine("UpdateFriendBar");
		
		Transform f = friendBarDisplayObject.transform;
		
		Vector3 h = wC.hidden;
		
		playerHighlight.transform.position = h;
		f.position = h;
		LeanTween.cancel(playerHighlight);

		for(int i=0; i<numFriendsInBar; i++)
		{
			fM.friendDisplayObject[friendOrder[i]].transform.FindChild("Cup").gameObject.SetActive(false);
			fM.friendDisplayObject[friendOrder[i]].transform.parent = null;
		}
		
		// The connect prompt is parented only in the unconnected branch of BuildFriendBar, so a
		// null parent here means the invite slot was used.
		if(connectObject.transform.parent == null)
		{
			fM.UnHighlightFriendInvite();
			fM.friendInviteObject.transform.parent = null;
		}
		else
		connectObject.transform.parent = null;

		playerHighlight.transform.parent = null;
	}
	
	//reordering friends into correct order
	void OrderFriends(int level)
	{
		int i;
		int j;
		int topScore;
		int topScorer;
		bool[] ordered = new bool[fM.numFBfriends];
		
		Debug.Log("level " + level.ToString());
		
		for(i=0; i<fM.numFBfriends; i++)
		ordered[i] = false;
		
		if(level > 0)
		numFriendsInBar = fM.NumFriendsPlayedLevel(level) + 1;
		else
		numFriendsInBar = fM.NumFriendsPlayedExam(-level) + 1;

		Debug.Log("numFriendsInBar :" + numFriendsInBar.ToString());
		
		friendOrder = new int[numFriendsInBar];
		
		friendOrder = new int[numFriendsInBar];
		
		if(numFriendsInBar == 1)
		{
			friendOrder[0] = 0;
		}
		else
		{
			for(j=0; j<numFriendsInBar; j++)
			{
				topScore = -1;
				topScorer = -1;

				for(i=0; i<fM.numFBfriends; i++)
				{
					if(level > 0)
					{
						if(ordered[i] != true && fM.friendScores[i,level] >= topScore)
						{
							topScore = fM.friendScores[i,level];
							topScorer = i;
						}
					}
					else
					{
						if(ordered[i] != true && fM.friendExamScores[i,-level] >= topScore)
						{
							topScore = fM.friendExamScores[i,-level];
							topScorer = i;
						}
					}				
				}
				friendOrder[j] = topScorer;
				ordered[topScorer] = true;
			}
		}
		
		//player bottom of the pile if they haven't played (exam score of -1)
		if(level<0 && fM.friendExamScores[0,-level] == -1)
		friendOrder[numFriendsInBar-1] = 0;
	}
	
	/// <summary>
	/// Fills the result popup from the player's 1-based rank before (oldPos) and after (newPos).
	/// The messages are tried in order: not a personal best, alone, 1st, 2nd, 3rd, moved up, first
	/// win, otherwise catching up.
	/// </summary>
	void SetFriendProgressBox(int oldPos, int newPos)
	{
		bool firstTimeGoalBeaten;
		bool personalBest;
		LevelPlayer level = (LevelPlayer)FindObjectOfType(typeof(LevelPlayer));
		GoalManager gM = (GoalManager)FindObjectOfType(typeof(GoalManager));
		PowerOpManager powM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));
		
		Transform a;
		Transform b;
		
		// A previous score of zero or less counts as the goal never having been beaten.
		if(level.previousScore <= 0)
		firstTimeGoalBeaten = true;
		else
		firstTimeGoalBeaten = false;
		
		if(level.currentScore > level.previousScore)
		personalBest = true;
		else
		personalBest = false;
		
		if(nG.currentLevel > 0)
		{
			a=friendProgressBox.transform.FindChild("LevelNumber");
			b=a.transform;
			b.GetComponent<TextMesh>().text = "LEVEL " + nG.currentLevel.ToString();
			friendProgressBox.GetComponent<Renderer>().material.mainTexture = gM.showChallengeTexture;
		}
		else
		{
			a=friendProgressBox.transform.FindChild("LevelNumber");
			b=a.transform;
			b.GetComponent<TextMesh>().text = "GENIUS LEVEL " + (nG.currentLevel*-1).ToString();
			friendProgressBox.GetComponent<Renderer>().material.mainTexture = gM.showGeniusTexture;
		}
			
		friendProgressBox.transform.FindChild("Cup").gameObject.SetActive(false);
		
		if(!personalBest)
		{
			a=friendProgressBox.transform.FindChild("Message");
			a.GetComponent<TextMesh>().text = "Not a personal best\nKeep trying!";
		}
		else if(numFriendsInBar == 1)
		{
			a=friendProgressBox.transform.FindChild("Message");
			if(firstTimeGoalBeaten == true)
			a.GetComponent<TextMesh>().text = "Great, you won!";
			else
			a.GetComponent<TextMesh>().text = "New personal best!";
		}
		else if(newPos == 1)
		{
			a=friendProgressBox.transform.FindChild("Message");
			if(oldPos == 1 && firstTimeGoalBeaten == false)
			{
				if(numFriendsInBar == 1)
				a.GetComponent<TextMesh>().text = "New personal best!";
				else
				a.GetComponent<TextMesh>().text = "New personal best\nYou OWN this level!";
			}
			else
			{
				a.GetComponent<TextMesh>().text = "Congrats - 1st Place!\n\n\n";
				a=friendProgressBox.transform.FindChild("Cup");
				a.GetComponent<Renderer>().material.mainTexture = fM.cupTexture[0];
				a.gameObject.SetActive(true);
			}
		}
		else if(newPos == 2)
		{
			a=friendProgressBox.transform.FindChild("Message");
			if(oldPos == 2 && firstTimeGoalBeaten == false)
			a.GetComponent<TextMesh>().text = "New personal best!\nYou're catching\n"+fM.friendName[friendOrder[newPos-2]];
			else
			{
				a.GetComponent<TextMesh>().text = "Congrats - 2nd Place!\n\n\n";
				a=friendProgressBox.transform.FindChild("Cup");
				a.GetComponent<Renderer>().material.mainTexture = fM.cupTexture[1];
				a.gameObject.SetActive(true);
			}
		}
		else if(newPos == 3)
		{
			a=friendProgressBox.transform.FindChild("Message");
			if(oldPos == 3 && firstTimeGoalBeaten == false)
				a.GetComponent<TextMesh>().text = "New personal best!\nYou're catching\n"+fM.friendName[friendOrder[newPos-2]];
			else
			{
				a.GetComponent<TextMesh>().text = "Congrats - 3rd Place!\n\n\n";
				a=friendProgressBox.transform.FindChild("Cup");
				a.GetComponent<Renderer>().material.mainTexture = fM.cupTexture[2];
				a.gameObject.SetActive(true);
			}
		}
		else if(newPos < oldPos)
		{
			a=friendProgressBox.transform.FindChild("Message");
			// Names the entry that held the player's new rank in the old order, now overtaken:
			// going from 6th to 5th names friendOrder[4].
			a.GetComponent<TextMesh>().text = "You're smarter than\n" + fM.friendName[friendOrder[newPos-1]] + "!";
		}
		else if(firstTimeGoalBeaten == true)
		{
			a=friendProgressBox.transform.FindChild("Message");
			a.GetComponent<TextMesh>().text = "Great, you won!\nNow try and beat\n"+fM.friendName[friendOrder[newPos-2]];
		}
		else
		{
			a=friendProgressBox.transform.FindChild("Message");
			a.GetComponent<TextMesh>().text = "New personal best!\nYou're catching\n" + fM.friendName[friendOrder[newPos-2]];
		}
					
		// When this level unlocks a power-up, only Continue is shown, centred at x 0; otherwise
		// Replay comes back and Continue returns to its original X.
		if(powM.PowerOpToUnlock(nG.currentLevel) != -1)
		{
			friendProgressBox.transform.FindChild("Bottom").GetComponent<Renderer>().material.mainTexture = bottomContinue;
			friendProgressBox.transform.FindChild("ButtonReplay").gameObject.SetActive(false);
			Vector3	buttonPos = friendProgressBox.transform.FindChild("ButtonContinue").transform.localPosition;
			buttonPos.x = 0;
			friendProgressBox.transform.FindChild("ButtonContinue").transform.localPosition = buttonPos;
		}
		else
		{
			friendProgressBox.transform.FindChild("Bottom").GetComponent<Renderer>().material.mainTexture = bottomReplay;
			friendProgressBox.transform.FindChild("ButtonReplay").gameObject.SetActive(true);
			Vector3	buttonPos = friendProgressBox.transform.FindChild("ButtonContinue").transform.localPosition;
			buttonPos.x = origButtonXPos;
			friendProgressBox.transform.FindChild("ButtonContinue").transform.localPosition = buttonPos;
		}
	}
	
	/// <summary>
	/// Coroutine run after a level. friendOrder still holds the ranking from before the new score
	/// (built here if it is null), so oldPos is the player's old rank and newPos comes from the
	/// friend manager. It builds and shows the bar in the old order, then animates the climb.
	/// </summary>
	public IEnumerator UpdateFriendBar(int level)
	{
		if(friendOrder == null)
		{
			OrderFriends(level);
		}
		
		int newPos;
		
		if(level > 0)
		newPos = fM.PositionOnLevel(level, 0);
		else
		newPos = fM.PositionOnExam(-level, 0);
		
		int oldPos = -1;
		// oldPos stays -1 if the player's index is not in friendOrder.
		for(int i=0; i<numFriendsInBar; i++) //number of players in challenge
		{
			if(friendOrder[i] == 0)
			oldPos = i+1;
		}
		
		BuildFriendBar(level);
		SetFriendProgressBox(oldPos, newPos);
		
		GameObject cupObject = fM.friendDisplayObject[0].transform.FindChild("Cup").gameObject;
		Vector3 origCupScale = cupObject.transform.localScale;
		Vector3 origFriendScale = fM.friendDisplayObject[0].transform.localScale;
		
		// Hides all cups before the climb when the player moves up into the top three, or when the
		// player is the only entry, since cups are reassigned afterwards.
		if((fM.numFBfriends > 1 && newPos < oldPos && newPos < 4) || fM.numFBfriends == 1) //turn off number 1 cup
		for(int i=0; i<numFriendsInBar; i++)
		fM.friendDisplayObject[friendOrder[i]].transform.FindChild("Cup").gameObject.SetActive(false);
		
		float newBarX;
		// For a wide bar, shifts it so the player sits one slot in from the right edge, clamped to
		// the scroll limits.
		if(totalWidth > wC.worldWidth)
		{
			float idealPlayerX = wC.worldWidth/2 - picWidth;
			float actualPlayerX = fM.friendDisplayObject[0].transform.position.x;
			newBarX = friendBarDisplayObject.transform.position.x + (idealPlayerX-actualPlayerX);
			if(newBarX > friendsMaxX)
			newBarX = friendsMaxX;
			if(newBarX < friendsMinX)
			newBarX = friendsMinX;
			friendBarDisplayObject.transform.position = new Vector3(newBarX, friendBarDisplayObject.transform.position.y, friendBarDisplayObject.transform.position.z);
		}
		
		friendProgressBox.transform.position = new Vector3(0,Camera.main.transform.position.y+wC.worldHeight,-6.0f);
		
		if(barUnconnected)
		barYPos = Camera.main.transform.position.y-wC.worldHeight/3;
		else
		barYPos = Camera.main.transform.position.y-wC.worldHeight/4;
		
		LeanTween.moveLocalY(friendBarDisplayObject, barYPos, 0.30f).setEase(LeanTweenType.easeOutQuad);
		// Box drops from above to a tenth of the world height above the camera centre, in step
		// with the bar rising.
		LeanTween.move(friendProgressBox, new Vector3(0,Camera.main.transform.position.y+wC.worldHeight/10,friendProgressBox.transform.position.z), 0.30f).setEase(LeanTweenType.easeOutQuad);
		
		barDisplayed = true;
		
		ScreenEffects se = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		GhostNumbers gN = (GhostNumbers)FindObjectOfType(typeof(GhostNumbers));
		gN.StartGhostNumbersBackdrop(Camera.main.transform.position.y, se.GetDarkDepth()-0.1f, 0.15f, 20);
		
		LeanTween.alpha(playerHighlight, 1, 0.1f);
		
		yield return new WaitForSeconds(0.3f);
		
		// Moving up: the player's portrait lifts by 0.2 slot widths, comes 1 unit forward and
		// grows 10%, then swaps X with each entry above it one at a time.
		if(newPos < oldPos)
		{		
			LeanTween.moveLocalY(fM.friendDisplayObject[0], fM.friendDisplayObject[0].transform.localPosition.y + (picWidth*0.2f), 0.5f);
			LeanTween.moveLocalZ(fM.friendDisplayObject[0], fM.friendDisplayObject[0].transform.localPosition.z - 1, 1.0f);
			LeanTween.scale(fM.friendDisplayObject[0], origFriendScale*1.1f, 0.5f);
			
			yield return new WaitForSeconds(0.5f);
			
			// After this decrement, friendOrder[oldPos-1] is the entry directly above. Going from
			// 5th to 3rd: oldPos 4 swaps with rank 4, oldPos 3 with rank 3, then 2 < 3 ends the
			// loop.
			oldPos--;
			
			while(oldPos >= newPos)
			{
				// When the next swap target is within one slot of the left edge, the bar scrolls
				// right one slot, capped at friendsMaxX, to keep it in view.
				if(fM.friendDisplayObject[friendOrder[oldPos-1]].transform.position.x < -wC.worldWidth/2 + picWidth)
				{
					newBarX = friendBarDisplayObject.transform.position.x + picWidth + gapWidth;
					if(newBarX > friendsMaxX)
					newBarX = friendsMaxX;
					LeanTween.moveLocalX(friendBarDisplayObject, newBarX, 0.5f);
				}
				
				LeanTween.moveLocalX(fM.friendDisplayObject[0], fM.friendDisplayObject[friendOrder[oldPos-1]].transform.localPosition.x, 0.5f);
				LeanTween.moveLocalX(fM.friendDisplayObject[friendOrder[oldPos-1]], fM.friendDisplayObject[0].transform.localPosition.x, 0.5f);
				
				yield return new WaitForSeconds(0.5f);

				oldPos--;
			}
		
			LeanTween.moveLocalY(fM.friendDisplayObject[0], fM.friendDisplayObject[0].transform.localPosition.y - (picWidth*0.2f), 0.5f);
			LeanTween.moveLocalZ(fM.friendDisplayObject[0], fM.friendDisplayObject[0].transform.localPosition.z + 1, 0.5f);
			LeanTween.scale(fM.friendDisplayObject[0], origFriendScale, 1.0f);
			
			yield return new WaitForSeconds(0.5f);
			
			// Reranks with the new score so friendOrder matches the shown order before cups are
			// handed out.
			OrderFriends(level);
			
			if(newPos < 4 && numFriendsInBar>1)
			{
				// Starts at the lowest cup rank present: 2 with three or more entries, 1 with two.
				for(int i=(numFriendsInBar>=3?2:(numFriendsInBar==2?1:0)); i>=0; i--)
				{
					cupObject = fM.friendDisplayObject[friendOrder[i]].transform.FindChild("Cup").gameObject;
					cupObject.SetActive(true);
					cupObject.GetComponent<Renderer>().material.mainTexture = fM.cupTexture[i];
					iTween.PunchScale(cupObject, iTween.Hash("x",origCupScale.x*2, "y",origCupScale.y*2, "time",1));
				}
			}
		}
		
		// Highlight follows the player's portrait at frame size, just behind it, and loops a 1.5x
		// grow while fading out.
		playerHighlight.transform.parent = fM.friendDisplayObject[0].transform;
		cupObject = fM.friendDisplayObject[0].transform.FindChild("Frame").gameObject;
		playerHighlight.transform.localScale = cupObject.transform.localScale;
		
		playerHighlight.transform.position = new Vector3(fM.friendDisplayObject[0].transform.position.x, fM.friendDisplayObject[0].transform.position.y, fM.friendDisplayObject[0].transform.position.z+0.1f);
		LeanTween.scale(playerHighlight, playerHighlight.transform.localScale*1.5f, 1.0f).setEase(LeanTweenType.linear).setLoopClamp();
		LeanTween.alpha(playerHighlight, 0, 1).setLoopClamp();
		
		// This path doesn't use DisplayFriendBar's tween callback, so scrolling is enabled here
		// directly.
		if(totalWidth > wC.worldWidth)
		EnableScrolling();
	}
	
	/// <summary>
	/// Slides the bar out, waits 0.4 s so the 0.25 s exit tween and FriendBarGone are done, then
	/// rebuilds it for the current level.
	/// </summary>
	public IEnumerator RefreshFriendBar()
	{
		RemoveBar();
		
		yield return new WaitForSeconds(0.4f);
		
		DisplayFriendBar(nG.currentLevel);
	}

	void Update()
	{
		if(barDisplayed == false)
		return;
		
		// The flag is cleared before starting the refresh, so it starts only once per load.
		if(barUnconnected && fM.friendDataLoaded == true)
		{
			barUnconnected = false;
			
			StartCoroutine("RefreshFriendBar");
		}

		// A failed connection is acknowledged by resetting its flag and rebuilding the bar.
		if(barUnconnected && fC.connectionFailed == true)
		{
			fC.connectionFailed = false;
					
			StartCoroutine(RefreshFriendBar());
		}
		
		if(canBeScrolled == false)
		return;
				
		if(Input.touchCount == 1)
		{
			Touch t = Input.GetTouch(0);

			if(t.position.y >= barBottomY && t.position.y <= barTopY)
			{
				if(t.phase == TouchPhase.Moved)
				{
					// Only moves over 5 pixels in a frame count as a drag that may fling; smaller
					// moves still shift the bar.
					if(t.deltaPosition.x > 5.0f || t.deltaPosition.x < -5.0f)
					{
						amDragging = true;
					}
					
					// The horizontal drag delta, used for the fling speed.
					lastDeltaX = t.deltaPosition.x;
					
					// Converts the pixel delta to world units with worldHeight / Screen.height.
					friendsPos.x += t.deltaPosition.x * (wC.worldHeight/Screen.height);
					
					if(friendsPos.x > friendsMaxX)
					friendsPos.x = friendsMaxX;
					
					if(friendsPos.x < friendsMinX)
					friendsPos.x = friendsMinX;
					
					friendBarDisplayObject.transform.position = friendsPos;
					
				}
				else if(t.phase == TouchPhase.Ended)
				{
					// A tap without dragging stops any inertia still running.
					if(amDragging == false)
					{
						if(amScrolling == true)
						{
							scrollVelocity = 0;
							amScrolling = false;
						}
					}
					else
					{
						// Releasing at a limit gives no fling.
						if(friendsPos.x == friendsMinX || friendsPos.x == friendsMaxX)
						{
							amDragging = false;
							return;
						}
						
						// Floors the frame time at 0.01 s so a very short frame cannot make the
						// speed huge.
						lastDeltaTime = t.deltaTime;
						if(lastDeltaTime < 0.01f)
						lastDeltaTime = 0.01f;
						
						// Speed in world units per second, truncated to an integer. Example: 20 px
						// on an 800 px screen with worldHeight 10 is 0.25 units; over 0.02 s that
						// is 12.5, stored as 12.
						scrollVelocity = (int)((lastDeltaX * (wC.worldHeight/Screen.height)) / lastDeltaTime);
						timeTouchPhaseEnded = Time.time;
						
						amDragging = false;
						amScrolling = true;
						lastDeltaX = lastDeltaTime = 0.0f;
					}
				}
			}
		}
		else if(scrollVelocity != 0.0f)
		{		
			// t calculator for ease in out
			float t = (Time.time - timeTouchPhaseEnded)/inertiaDuration;
			
			// easing out
			float easingOut = scrollVelocity + (0.0f - scrollVelocity) * (t * t * (3.0f - 2.0f * t));
			
			// Smoothstep eases speed from the release value to 0: at t 0.5 the factor is 0.5, so
			// half speed.
			friendsPos.x += easingOut * Time.deltaTime;
			
			// Hitting a limit reverses the speed and caps its size at 2, giving a small bounce
			// back.
			if(friendsPos.x < friendsMinX)
			{
				scrollVelocity = -scrollVelocity;
				if(scrollVelocity > 2.0f)
				scrollVelocity = 2.0f;
				friendsPos.x = friendsMinX;
			}
			
			if(friendsPos.x > friendsMaxX)
			{
				scrollVelocity = -scrollVelocity;
				if(scrollVelocity < -2.0f)
				scrollVelocity = -2.0f;
				friendsPos.x = friendsMaxX;
			}
			
			// Inertia ends once t reaches inertiaDuration; with the default 1.0 that is one second
			// after release.
			if(t >= inertiaDuration)
			{
				scrollVelocity = 0;
				amScrolling = false;
			}
			
			friendBarDisplayObject.transform.position = friendsPos;
		}
	}
}
