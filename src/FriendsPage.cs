/*
 * Shows a scrollable friends leaderboard ranked by medal cups, or a Facebook connect prompt when
 * no friend data exists. Start caches the scene managers, loads textures and the row prefab, and
 * parents the connect prompt under scrollHandle. DisplayFriendPage calls BuildFriendPage, which
 * lays out the header, footer and rows and calls UpdateFriendPage to rank and fill them; it then
 * sets scroll limits and slides both containers in. Update watches for a connection result to
 * trigger a refresh, then turns single-touch drags into clamped scrolling, taps into OnTap
 * raycasts and releases into eased inertia. RemoveFriendPage slides the page out, then detaches
 * the friend pictures, which FriendsManager keeps.
 */
using UnityEngine;
using System.Collections;
using Facebook.MiniJSON;
using System.Collections.Generic;

public class FriendsPage : MonoBehaviour {
	
	/// <summary>
	/// Manager references found in Start; every other method uses them without checking them.
	/// </summary>
	PlayerStats pS;
	WorldCoords wC;
	TextManager tM;
	FriendsManager fM;
	LevelManager lM;
	FacebookCallbacks fC;
	
	/// <summary>
	/// Seconds over which a flick's velocity eases to zero in Update.
	/// </summary>
	float inertiaDuration = 1.0f;
	
	/// <summary>
	/// Fixed pool of 100 row slots; slot i is the i-th row counted from the bottom, and slots at or
	/// above numFBfriends are left unused.
	/// </summary>
	GameObject[] friendEntryDisplayObject;
	GameObject friendEntryPrefab;
	
	Texture2D lightBackground;
	Texture2D picFrameOnLight;
	Texture2D picFrameOnDark;
	
	/// <summary>
	/// scrollHandle carries the fixed parts (header, footer, title, background, connect prompt);
	/// scrollFriends carries the rows and is the only object moved by scrolling.
	/// </summary>
	GameObject scrollHandle;
	GameObject scrollFriends;
	float picX;
	float listY;
	/// <summary>
	/// Local X of the three cup slots as laid out in the prefab, used as anchors when fewer cups
	/// are shown.
	/// </summary>
	float cup1LocalX;
	float cup2LocalX;
	float cup3LocalX;
	/// <summary>
	/// True while the connect prompt is shown instead of the ladder; Update uses it to watch for a
	/// connection result.
	/// </summary>
	bool pageUnconnected;
	
	bool pageDisplayed;
	bool canBeScrolled;
	/// <summary>
	/// amDragging is set once a touch moves more than 5 pixels in one frame; amScrolling marks
	/// inertia running after a flick.
	/// </summary>
	bool amScrolling;
	bool amDragging;
	float lastDeltaTime;
	float lastDeltaY;
	/// <summary>
	/// World units per second, set when a drag is released away from the limits.
	/// </summary>
	float scrollVelocity;
	float timeTouchPhaseEnded;
	/// <summary>
	/// World-space bounds for the Y of scrollFriends, set in DisplayFriendPage.
	/// </summary>
	float friendsMaxY;
	float friendsMinY;
	Vector3 friendsPos;
	
	/// <summary>
	/// Layout heights in world units; the header and footer are each a tenth of the world height.
	/// </summary>
	float tableHeight;
	float headerHeight;
	float footerHeight;
	float rowHeight;
	
	void Start () {
		int i;
		GameObject g;
		
		pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType(typeof(TextManager));	
		fM = (FriendsManager)FindObjectOfType(typeof(FriendsManager));	
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));		
		fC = (FacebookCallbacks)FindObjectOfType(typeof(FacebookCallbacks));
		
		headerHeight = wC.worldHeight * 0.1f;
		footerHeight = wC.worldHeight * 0.1f;
		
		lightBackground = (Texture2D)Resources.Load("FRIENDS/lightbackground", typeof(Texture2D));
		picFrameOnDark = (Texture2D)Resources.Load("FRIENDS/FriendFrameRoundOnDark", typeof(Texture2D));
		picFrameOnLight = (Texture2D)Resources.Load("FRIENDS/FriendFrameRoundOnLight", typeof(Texture2D));
		
		friendEntryPrefab = (GameObject)Resources.Load("FRIENDS/FriendEntry", typeof(GameObject));
		// Scales the prefab uniformly so its width becomes 1.02 world widths, e.g. world width 10
		// and prefab x scale 2 give a factor of 5.1 on both X and Y.
		float widthScaling = wC.worldWidth * 1.02f / friendEntryPrefab.transform.localScale.x;
		friendEntryPrefab.transform.localScale = new Vector3(
			friendEntryPrefab.transform.localScale.x * widthScaling,
			friendEntryPrefab.transform.localScale.y * widthScaling,
			friendEntryPrefab.transform.localScale.z);
		
		// Both containers wait at wC.hidden until DisplayFriendPage moves them.
		scrollHandle = new GameObject();
		scrollHandle.transform.position = wC.hidden;
		
		scrollFriends = new GameObject();
		scrollFriends.transform.position = wC.hidden;
		
		friendEntryDisplayObject = new GameObject[100];
		for(i = 0; i < 100; i++) { 
			friendEntryDisplayObject[i] = null;
		}
		canBeScrolled = false;
		
		// The prompt sits a sixth of the world height below centre; BuildFriendPage later finds it
		// by the "Connect(Clone)" name that Instantiate gives it.
		g = (GameObject)Instantiate((GameObject)Resources.Load("FRIENDS/Connect", typeof(GameObject)), new Vector3(0, -wC.worldHeight/6, -101.1f), Quaternion.identity);
		
		tM.ScaleGameObjectToHeight(g, wC.worldHeight/10);
		g.transform.FindChild("Message").GetComponent<TextMesh>().text = "Smart Leaderboard is available\nif you connect to Facebook\n\n\nWe PROMISE to never,\never, post on your wall\n\n\n\n\n";
		g.transform.parent = scrollHandle.transform;
		pageUnconnected = true;
		pageDisplayed = false;
		
	}
	
	// Called from FACEBOOK or if just connected to Facebook from the BonusPage height OK button. Responsible for
	// getting the scroll list of friends on display
	// Simple display function 
	public void DisplayFriendPage () {
		Debug.Log ("display A");
		BuildFriendPage();
		Debug.Log ("display B");
		// Example: world height 10, header and footer 1, row height 1, 11 friends gives
		// tableHeight 12 and listY 2, so max is 2 and min is -2 above the camera; the 4 units of
		// travel equal the table height minus the 8 visible between header and footer.
		friendsMaxY = listY + Camera.main.transform.position.y;
		friendsMinY = listY - (tableHeight - wC.worldHeight) - headerHeight - footerHeight + Camera.main.transform.position.y;
				
		// A list that fits between header and footer is pinned to the camera Y, so drags cannot
		// move it.
		if(tableHeight < wC.worldHeight - headerHeight - footerHeight) {
			friendsMinY = friendsMaxY = Camera.main.transform.position.y;
		}
		
		// Scrolling starts at the lower limit.
		friendsPos = new Vector3(0f, friendsMinY, scrollFriends.transform.position.z);
		
		amDragging = false;
		amScrolling = false;
		lastDeltaY = lastDeltaTime = 0;
		
		canBeScrolled = true;
		
		// Both containers start 1.25 world widths to the right and ease to local X 0 over 0.25 s
		// after a 0.1 s delay.
		scrollHandle.transform.position = new Vector3(wC.worldWidth * 1.25f, Camera.main.transform.position.y, 1f);
		scrollFriends.transform.position = new Vector3(wC.worldWidth * 1.25f, friendsPos.y, 2f);
		LeanTween.moveLocalX(scrollHandle, 0, 0.25f).setEase(LeanTweenType.easeOutQuad).setDelay(0.1f);
		LeanTween.moveLocalX(scrollFriends, 0, 0.25f).setEase(LeanTweenType.easeOutQuad).setDelay(0.1f);
		pageDisplayed = true;
		
	}
	
	// Build the friend ladder display
	public void BuildFriendPage() {
		GameObject obj;
		int i;
		
		// Header and Footer		
		obj = GameObject.Find ("StatusHeader");
		// Header, footer, title and background go under scrollHandle, so they slide with the page
		// but stay put while the rows scroll.
		obj.transform.localScale = new Vector3(wC.worldWidth * 1.05f, headerHeight * 1.02f, obj.transform.localScale.z);
		obj.transform.position = new Vector3(0, wC.worldHeight/2 - headerHeight/2, -101.5f);
		obj.transform.parent = scrollHandle.transform;
		obj.GetComponent<Renderer>().material.color = new Color (130/255f, 5/255f, 5/255f);		
		
		obj = GameObject.Find ("StatusFooter");
		obj.transform.localScale = new Vector3(wC.worldWidth * 1.05f, footerHeight, obj.transform.localScale.z);
		obj.transform.position = new Vector3(0, -wC.worldHeight/2 + footerHeight/2, -101.5f);
		obj.transform.parent = scrollHandle.transform;
		obj.GetComponent<Renderer>().material.color = new Color (130/255f, 5/255f, 5/255f);
		
		obj = GameObject.Find("Ability");
		obj.transform.position = new Vector3(0, wC.worldHeight/2 - headerHeight/2, -101.6f);
		obj.GetComponent<TextMesh>().text = "WHO'S SMARTEST?";
		tM.ScaleTextToHeight(obj, headerHeight/3);	
		obj.transform.parent = scrollHandle.transform;
		
		// Backgrounds
		obj = GameObject.Find ("FriendPageBackground");	
		obj.transform.localScale = new Vector3(wC.worldWidth * 1.02f, wC.worldHeight, 1);
		obj.transform.position = new Vector3(0, 0, -99.9f);
		obj.transform.parent = scrollHandle.transform;
		
		
		// Destroy F.E.Ds if any exist
		for(i = 0; i < 100; i++) {
			if(friendEntryDisplayObject[i] != null) {
				Destroy (friendEntryDisplayObject[i]);
			}
		}
		
		// Get out if we don't have data yet
		if(!fM.friendDataExists) {
			// We DON'T have FB data yet
			obj = scrollHandle.transform.FindChild("Connect(Clone)").gameObject;
			// Without friend data the prompt is shown and the method returns, so no rows are built
			// and UpdateFriendPage is not called.
			obj.SetActive(true);
			obj.GetComponent<FBConnect>().EnableFBConnectButton("Find out your\n"+
				"facebook friends' scores\n\n"+
				"Compete with your friends\n"+
				"for medals\n\n"+
				"Access your personal\n"+
				"leaderboard\n\n"+
				"<size=45>(We promise never to post on your wall)</size>\n\n\n\n\n\n\n\n\n\n");
			pageUnconnected = true;
			return;
		} else {
			// We DO have FB data
			scrollHandle.transform.FindChild("Connect(Clone)").gameObject.SetActive(false);
			// Clearing this stops Update from polling for a connection result.
			pageUnconnected = false;
		}
		
		// We DO have FB data
		rowHeight = friendEntryPrefab.GetComponent<Renderer>().bounds.size.y;
		
		// One row per friend plus one for the invite button; 11 friends with row height 1 give 12.
		tableHeight = rowHeight * fM.numFBfriends + rowHeight;
		
		if(tableHeight <= wC.worldHeight - headerHeight - footerHeight) {
			listY = 0;
		} else {
			// Example: tableHeight 12, world height 10, footer 1 gives 6 - 5 + 1 = 2.
			listY = tableHeight/2 - (wC.worldHeight)/2 + footerHeight;
		}
		
		// Add the friend invite button
		float	rowY = -tableHeight/2 + (rowHeight/2);
		
		// The invite button takes the bottom row; friend rows stack upward from the next row.
		fM.friendInviteObject.transform.position = new Vector3(0, rowY, -101f);
		fM.friendInviteObject.transform.localScale = new Vector3(rowHeight*0.5f, rowHeight*0.5f, 1f);
		fM.HighlightFriendInvite();
		fM.friendInviteObject.transform.parent = scrollFriends.transform;
		rowY += rowHeight;
		
		
		// Add the friend entries
		bool lastWasLight = false;
		// Rows alternate backgrounds: even slots keep the prefab texture, odd slots get
		// lightBackground.
		for(i = 0; i < fM.numFBfriends; i ++) {
			friendEntryDisplayObject[i] = (GameObject)Instantiate (friendEntryPrefab, new Vector3(0, rowY, -101), Quaternion.identity);
			if(lastWasLight) {
				friendEntryDisplayObject[i].GetComponent<Renderer>().material.mainTexture = lightBackground;
			}
			lastWasLight = (!lastWasLight);
			rowY += rowHeight;
			friendEntryDisplayObject[i].transform.parent = scrollFriends.transform;
		}
		
		// Remember the screen properties of the Cups for adjusting positions of Cups in a Friend Entry Display
		cup1LocalX = friendEntryDisplayObject[0].transform.FindChild ("Cup1st").transform.localPosition.x;
		cup2LocalX = friendEntryDisplayObject[0].transform.FindChild ("Cup2nd").transform.localPosition.x;
		cup3LocalX = friendEntryDisplayObject[0].transform.FindChild ("Cup3rd").transform.localPosition.x;
		
		UpdateFriendPage();
	}
	
	// Update the ladder with an up-to-date reading of friend scores
	void UpdateFriendPage() {
		// Create 'rankings' a map from Friend Rank to Friend number
		// First sort lowest to highest
		int i;
		
		// fNumberOrder maps row slot to friend index; fScoreOrder holds a weighted cup score per
		// friend.
		int[] fNumberOrder = new int[fM.numFBfriends];
		int[] fScoreOrder = new int[fM.numFBfriends];
		bool[] usedUp = new bool[fM.numFBfriends];
		for(i = 0; i < fM.numFBfriends; i++) {
			// Treat a 1st as 150 2nds, and a 2nd as 150 3rds
			fScoreOrder[i] = (NumCups(i,1) * 150 * 150) + (NumCups(i,2) * 150) + NumCups(i,3);
		}
		
		for(i = 0; i < fM.numFBfriends; i++) {
			usedUp[i] = false;
		}
		
		int bestFid, bestScore;
		// Selection sort filling slots from the top down. Each pass takes the best unused friend;
		// with >= the higher friend index wins a tie, and since scores are never below zero a pick
		// is always found.
		for(int j = (fM.numFBfriends - 1); j >= 0; j--) {			
			bestScore = -1;
			bestFid = -1;
			for(i = 0; i < fM.numFBfriends; i++) {
				if(!usedUp[i] && fScoreOrder[i] >= bestScore) {
					bestScore = fScoreOrder[i];
					bestFid = i;
				}
			}
			fNumberOrder[j] = bestFid;
			usedUp[bestFid] = true;
		}
		
		// Cups with zero count get local z 0.1 and shown cups get -0.1; X is then set by how many
		// cups are shown.
		int c1, c2, c3, numPlayed;
		GameObject c1Obj ,c2Obj, c3Obj;
		for(i = 0; i < fM.numFBfriends; i++) {
			// Position cups
			numPlayed = 0;
			
			c1 = NumCups(fNumberOrder[i], 1);
			c1Obj = friendEntryDisplayObject[i].transform.FindChild("Cup1st").gameObject; 
			if(c1 > 0) {
				c1Obj.transform.FindChild("Num1sts").GetComponent<TextMesh>().text = c1.ToString();
				numPlayed ++;
			} else {
				c1Obj.transform.localPosition = new Vector3(c1Obj.transform.localPosition.x,c1Obj.transform.localPosition.y,0.1f);
			}			
			c2 = NumCups(fNumberOrder[i], 2);
			c2Obj = friendEntryDisplayObject[i].transform.FindChild("Cup2nd").gameObject; 
			if(c2 > 0) {
				c2Obj.transform.FindChild("Num2nds").GetComponent<TextMesh>().text = c2.ToString();
				numPlayed ++;
			} else {
				c2Obj.transform.localPosition = new Vector3(c2Obj.transform.localPosition.x,c2Obj.transform.localPosition.y,0.1f);
			}			
			c3 = NumCups(fNumberOrder[i], 3);
			c3Obj = friendEntryDisplayObject[i].transform.FindChild("Cup3rd").gameObject; 
			if(c3 > 0) {
				c3Obj.transform.FindChild("Num3rds").GetComponent<TextMesh>().text = c3.ToString();
				numPlayed ++;
			} else {
				c3Obj.transform.localPosition = new Vector3(c3Obj.transform.localPosition.x,c3Obj.transform.localPosition.y,0.1f);
			}
			
			// With all three cups shown, each keeps its prefab X.
			if(numPlayed == 3) {
				c1Obj.transform.localPosition = new Vector3(cup1LocalX,c1Obj.transform.localPosition.y,-0.1f);
				c2Obj.transform.localPosition = new Vector3(cup2LocalX,c2Obj.transform.localPosition.y,-0.1f);
				c3Obj.transform.localPosition = new Vector3(cup3LocalX,c3Obj.transform.localPosition.y,-0.1f);
			} 
			// With two cups shown, they go to the quarter points between slots 1 and 3, e.g.
			// anchors -2 and 2 give -1 and 1.
			if(numPlayed == 2) {
				if(c1 == 0) {	
					c2Obj.transform.localPosition = new Vector3((cup1LocalX) + ((cup3LocalX - cup1LocalX)/4),c2Obj.transform.localPosition.y,-0.1f);
					c3Obj.transform.localPosition = new Vector3((cup3LocalX) - ((cup3LocalX - cup1LocalX)/4),c3Obj.transform.localPosition.y,-0.1f);
				}
				if(c2 == 0) {	
					c1Obj.transform.localPosition = new Vector3((cup1LocalX) + ((cup3LocalX - cup1LocalX)/4),c1Obj.transform.localPosition.y,-0.1f);
					c3Obj.transform.localPosition = new Vector3((cup3LocalX) - ((cup3LocalX - cup1LocalX)/4),c3Obj.transform.localPosition.y,-0.1f);
				}
				if(c3 == 0) {	
					c1Obj.transform.localPosition = new Vector3((cup1LocalX) + ((cup3LocalX - cup1LocalX)/4),c1Obj.transform.localPosition.y,-0.1f);
					c2Obj.transform.localPosition = new Vector3((cup3LocalX) - ((cup3LocalX - cup1LocalX)/4),c2Obj.transform.localPosition.y,-0.1f);
				}
			} 
			// A single cup goes to the midpoint between slots 1 and 3, e.g. 0 for anchors -2 and
			// 2.
			if(numPlayed == 1) {
				// Only 1 Cup, is always reposition to centre
				if(c1 > 0) {
					c1Obj.transform.localPosition = new Vector3((cup1LocalX) + (cup3LocalX - cup1LocalX)/2,c1Obj.transform.localPosition.y,-0.1f);
				}
				if(c2 > 0) {
					c2Obj.transform.localPosition = new Vector3((cup1LocalX) + (cup3LocalX - cup1LocalX)/2,c2Obj.transform.localPosition.y,-0.1f);
				}
				if(c3 > 0) {
					c3Obj.transform.localPosition = new Vector3((cup1LocalX) + (cup3LocalX - cup1LocalX)/2,c3Obj.transform.localPosition.y,-0.1f);
				}
			}
			
			// The NoCups flag set here is read again below to choose the position text.
			if(numPlayed > 0) {
				friendEntryDisplayObject[i].transform.FindChild("NoCups").gameObject.SetActive(false);
			} else {
				friendEntryDisplayObject[i].transform.FindChild("NoCups").gameObject.SetActive(true);
			}
		}
		
		// Cancels any LeanTween running on the first friend picture before the pictures are
		// rescaled and reparented.
		LeanTween.cancel(fM.friendDisplayObject[0]);
		// Pictures are square, one seventh of the world width.
		Vector3 picScale = new Vector3(wC.worldWidth / 7f, wC.worldWidth / 7f, fM.friendDisplayObject[0].transform.localScale.z);
		
		// Draw the gameObjects for the F.E.D.'s
		for(i = 0; i < fM.numFBfriends; i++) {
			// Polaroid picture
			fM.friendDisplayObject[fNumberOrder[i]].transform.localScale = picScale;
			fM.SetFriendFrame(fNumberOrder[i], FriendsManager.FrameRound);
			
			// The picture becomes a child of its row, offset right of the "Position" label by its
			// own width.
			fM.friendDisplayObject[fNumberOrder[i]].transform.parent = friendEntryDisplayObject[i].transform;
			fM.friendDisplayObject[fNumberOrder[i]].transform.localPosition = new Vector3((friendEntryDisplayObject[i].transform.FindChild("Position").transform.localPosition.x) + fM.friendDisplayObject[fNumberOrder[i]].transform.localScale.x, rowHeight * 0.04f, -0.05f);
						
			// The picture's "Score" text is reused to show the friend's name while "Name" and
			// "Cup" are hidden.
			fM.friendDisplayObject[fNumberOrder[i]].transform.FindChild("Name").gameObject.SetActive(false);
			fM.friendDisplayObject[fNumberOrder[i]].transform.FindChild("Score").gameObject.SetActive(true);
			fM.friendDisplayObject[fNumberOrder[i]].transform.FindChild("Score").GetComponent<TextMesh>().text = fM.friendName[fNumberOrder[i]];
			fM.friendDisplayObject[fNumberOrder[i]].transform.FindChild("Cup").gameObject.SetActive(false);
			
			// Frame texture follows row parity to match the alternating row backgrounds.
			if(i%2==0){
				fM.friendDisplayObject[fNumberOrder[i]].transform.FindChild("Frame").GetComponent<Renderer>().material.mainTexture = picFrameOnDark;
			} else {
				fM.friendDisplayObject[fNumberOrder[i]].transform.FindChild("Frame").GetComponent<Renderer>().material.mainTexture = picFrameOnLight;
			}			
		}
		// Called before the loop below reads friendTitle and friendRank.
		fM.UpdateStatus();

		
		// Populate each F.E.D with a displayed description and position
		for(i = 0; i < fM.numFBfriends; i++) {
			// Friends without cups show "-"; others show numFBfriends - i, so with 11 friends the
			// top slot 10 shows 1 and slot 0 shows 11.
			friendEntryDisplayObject[i].transform.FindChild("FriendStatus").GetComponent<TextMesh>().text = fM.friendTitle[fNumberOrder[i]] + "\n" + fM.friendRank[fNumberOrder[i]];
			if(friendEntryDisplayObject[i].transform.FindChild("NoCups").gameObject.activeSelf) {
				friendEntryDisplayObject[i].transform.FindChild("Position").GetComponent<TextMesh>().text = "-";
			} else {
				friendEntryDisplayObject[i].transform.FindChild("Position").GetComponent<TextMesh>().text = (fM.numFBfriends - i).ToString();
			}
		}
	}
	
	// Hide the scrolllist when we enter another page. Somewhat tricky because we can't immediately remove the main scrollhandle
	// GameObject since it's child objects, the Friend images, are referenced by FriendsManager. Therefore, un link the child
	// objects first before sending the main scrollhandle off. 
	public void RemoveFriendPage() {
		// Scrolling stops at once; UnParentPics runs only when the scrollHandle tween completes.
		canBeScrolled = false;
		LeanTween.moveLocalX(scrollHandle, wC.worldWidth*1.25f, 0.25f).setEase(LeanTweenType.easeInQuad).setOnComplete(UnParentPics);
		LeanTween.moveLocalX(scrollFriends, wC.worldWidth*1.25f, 0.25f).setEase(LeanTweenType.easeInQuad);
		pageDisplayed = false;
	}
	
	// Detach the friend pictures from the scroll handle but keep object references in FriendsManager
	void UnParentPics() {
		// Detaches each friend picture and the invite button, then parks both containers at
		// wC.hidden.
		for(int i = 0; i < fM.numFBfriends; i++) {
			fM.friendDisplayObject[i].transform.parent = null;
		}
		fM.UnHighlightFriendInvite();
		fM.friendInviteObject.transform.parent = null;				
		
		scrollHandle.transform.position = wC.hidden;
		scrollFriends.transform.position = wC.hidden;
	}
	
	public void DestroyFriendPage() {
		// Destroys the rows and both containers; anything still parented to them is destroyed with
		// them.
		for(int i = 0; i < 100; i++) {
			if(friendEntryDisplayObject[i] != null) {
				Destroy (friendEntryDisplayObject[i]);
			}
		}
		Destroy (scrollHandle);
		Destroy (scrollFriends);
	}
	
	// Return the number of Cups that a friend has
	int NumCups(int friend, int cup) {
		// Counts the levels and exams on which this friend's position equals the given cup number
		// (1, 2 or 3).
		int nCups = 0;
		int lP, eP;
		
		// Levels run from 1 up to but not including friendLevelReached[0], counted only when at
		// least one friend played the level.
		for(lP=1; lP < (fM.friendLevelReached[0]); lP++) {
			if(fM.NumFriendsPlayedLevel(lP) >= 1) {
				if(fM.PositionOnLevel(lP,friend) == cup) {
					nCups ++;
				}
			}
		}
		// Exams 1 to 30 count only when the local player's own score for that exam is above zero;
		// scoresPerExam is indexed by exam number.
		for(eP=1; eP <= 30; eP++) {
			if(fM.NumFriendsPlayedExam(eP) >= 1 && pS.scoresPerExam[eP] > 0) {
				if(fM.PositionOnExam(eP, friend) == cup) {
					nCups ++;
				}
			}
		}
		return nCups;
	}
	
	/// <summary>
	/// The 0.4 s wait outlasts the 0.25 s slide-out, so UnParentPics has run before the page is
	/// rebuilt.
	/// </summary>
	public IEnumerator RefreshFriendPage() {
		RemoveFriendPage();
		yield return new WaitForSeconds(0.4f);
		DisplayFriendPage();
	}
	
	void Update() {
		Touch touch;
		Ray ray;
		Vector3 realPos = new Vector3();
		
		// Nothing runs while the page is off screen.
		if(!pageDisplayed) {
			return;
		}
		
		// pageUnconnected is cleared first so the refresh starts only once; a failed connection
		// flag is consumed and the page is rebuilt, which shows the prompt again.
		if(pageUnconnected && fM.friendDataLoaded) {
			// Coming back to the  page after connecting
			pageUnconnected = false;
			StartCoroutine(RefreshFriendPage());
		}
		
		if(pageUnconnected && fC.connectionFailed) {
			fC.connectionFailed = false;
			StartCoroutine(RefreshFriendPage());
		}
		
		if(!canBeScrolled) {
			return;
		}
		
		// Only a single touch drives dragging and taps; with zero or several touches the inertia
		// branch runs.
		if(Input.touchCount == 1) {
			touch = Input.GetTouch(0);	
			if(touch.phase == TouchPhase.Moved) {
				// A move over 5 pixels in one frame marks a drag, so its release is not treated as
				// a tap.
				if(touch.deltaPosition.y > 5 ||
				   touch.deltaPosition.y < -5) {
					amDragging = true;
				}				
				lastDeltaY = touch.deltaPosition.y;
				// Pixels convert to world units by worldHeight / Screen.height, e.g. 10 / 1000
				// makes a 20-pixel move 0.2 units.
				friendsPos.y += touch.deltaPosition.y * (wC.worldHeight/Screen.height);
				
				if(friendsPos.y > friendsMaxY) {
					friendsPos.y = friendsMaxY;
				}
				
				if(friendsPos.y < friendsMinY) {
					friendsPos.y = friendsMinY;
				}
				
				scrollFriends.transform.position = new Vector3(0,friendsPos.y,scrollFriends.transform.position.z);
				
			} else if(touch.phase == TouchPhase.Ended) {
				// Tap: stops any inertia and raycasts along +z from the touch point on the near
				// clip plane, sending OnTap to whatever collider is hit.
				if(!amDragging) {
					// Tap
					if(amScrolling) {
						scrollVelocity = 0;
						amScrolling = false;
					}
					RaycastHit hit;
					Debug.Log ("Friend Page sending tap message");
					realPos = Camera.main.ScreenToWorldPoint(new Vector3(touch.position.x,touch.position.y,Camera.main.nearClipPlane));
					ray = new Ray(realPos, new Vector3(0f, 0f, 1f));
					if(Physics.Raycast(ray, out hit)) {
						hit.collider.SendMessage("OnTap", SendMessageOptions.DontRequireReceiver);
					}
				} else {
					// Releasing at a limit gives no flick.
					if(friendsPos.y == friendsMinY || friendsPos.y == friendsMaxY) {
						amDragging = false;
					} else {
						// The 0.01 s floor keeps the division below bounded.
						lastDeltaTime = touch.deltaTime;
						if(lastDeltaTime < 0.01f) {
							lastDeltaTime = 0.01f;
						}
						// Example: lastDeltaY 20 px at 10 / 1000 units per pixel over 0.02 s gives
						// 10 units per second; the int cast truncates toward zero.
						scrollVelocity = (int)((lastDeltaY * ((float)wC.worldHeight/Screen.height)) / lastDeltaTime);
						timeTouchPhaseEnded = Time.time;
						amDragging = false;
						amScrolling = true;
						lastDeltaY = lastDeltaTime = 0;
					}
				}
			}
		} else {
			if(scrollVelocity != 0) {
				// Move based on scrollVelocity
				float t = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
				float frameVelocity = scrollVelocity + (0 - scrollVelocity) * (t * t * (3 - 2 * t));       
				friendsPos.y += frameVelocity * Time.deltaTime;
				
				// Hitting a limit reverses the velocity and caps the rebound at 2 units per second
				// back into range.
				if(friendsPos.y < friendsMinY) {
					scrollVelocity = -scrollVelocity;
					if(scrollVelocity > 2) {
						scrollVelocity = 2;
					}
					friendsPos.y = friendsMinY;
				} 

				if(friendsPos.y > friendsMaxY) {
					scrollVelocity = -scrollVelocity;
					if(scrollVelocity < -2) {
						scrollVelocity = -2;
					}
					friendsPos.y = friendsMaxY;
				} 
				
				// Once t reaches inertiaDuration the inertia ends.
				if(t >= inertiaDuration) {
					scrollVelocity = 0;
					amScrolling = false;
				}			
				
				scrollFriends.transform.position = new Vector3(0,friendsPos.y,scrollFriends.transform.position.z);
			}
		}		
	}
}
