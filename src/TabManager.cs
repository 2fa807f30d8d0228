/*
 * Builds the four-tab bar along the bottom of the view and switches which page is open. InitTabs
 * must run after Start has found the managers; it creates the tabs, sizes each to a quarter of the
 * world width and derives rest offsets from the tab height. A tap runs SwitchTabs, which closes
 * the open page, opens the chosen one, sets NumbersGameMain.inputHandledBy and refreshes badges,
 * while isSwitching keeps TabController from starting another switch.
 */
using UnityEngine;
using System.Collections;

public class TabManager : MonoBehaviour {
	/// <summary>
	/// Unselected means no page is open; the other values index tabDisplayObjects and tabBadgeCount
	/// and equal the tabFunction given to each tab.
	/// </summary>
	public const int Unselected = -1;
	public const int TabStoreSelected = 0;
	public const int TabChallengeSelected = 1;
	public const int TabStatusSelected = 2;
	public const int TabFriendsSelected = 3;

	private WorldCoords wC;
	private TextManager tM;
	private ChallengeManager cM;
	private StatusPage sP;
	private FriendsPage fP;
	private WallManager wM;
	private StoreManager sM;

	private GameObject[] tabDisplayObjects;
	private float yOffset;
	private float yRise;
	private Vector3 badgeScale;
	public int currentTabConfig;

	private Texture2D tabUnSelected;
	private Texture2D tabIcons;
	private Texture2D tabSelected;
	
	public bool isSwitching;
	
	/// <summary>
	/// One count per tab; in this class only the challenge entry is ever set to a non-zero value.
	/// </summary>
	private int[] tabBadgeCount;

	void Start() {
		tabSelected = (Texture2D) Resources.Load ("MENU/TabSelected", typeof (Texture2D));
		tabUnSelected = (Texture2D) Resources.Load ("MENU/TabUnSelected", typeof (Texture2D));
		tabSelected = (Texture2D) Resources.Load ("MENU/TabSelected", typeof (Texture2D));

		wC = (WorldCoords) FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager) FindObjectOfType(typeof(TextManager));

		cM = (ChallengeManager) FindObjectOfType(typeof(ChallengeManager));
		sP = (StatusPage) FindObjectOfType(typeof(StatusPage));
		fP = (FriendsPage) FindObjectOfType(typeof(FriendsPage));
		wM = (WallManager) FindObjectOfType(typeof(WallManager));
		sM = (StoreManager) FindObjectOfType(typeof(StoreManager));
	}
	
	public float InitTabs() {
		int i;
		float tHeight, xPos;
		GameObject tabPrefab = (GameObject)Resources.Load ("MENU/Tab", typeof(GameObject));

		// Centre of the first quarter: with worldBottomLeft.x -4 and worldWidth 8, the tabs sit at
		// -3, -1, 1 and 3.
		xPos = wC.worldBottomLeft.x + (wC.worldWidth / 8);

		tabDisplayObjects = new GameObject[4];

		// reset badge data
		tabBadgeCount = new int[4];

		// put tab objects and
		// cues off the main panel
		// this sequence allows tabs to be considered as part of the TilableResizingPanel
		// if resizes, the tab will resize too when needed then the tabs be repositioned below
		for (i = 0; i < 4; i++) {  
			// Created at z -101, off the main panel, until DisplayTabs moves them to z 0.3 under
			// the camera.
			tabDisplayObjects[i] = Instantiate(tabPrefab, new Vector3(xPos, 0, -101), Quaternion.identity) as GameObject;
			tM.ScaleGameObjectToWidth(tabDisplayObjects[i], wC.worldWidth / 4.0f);
			xPos += wC.worldWidth / 4.0f;

			(tabDisplayObjects[i].GetComponent<TabController>()).tabFunction = i;
			
			tabDisplayObjects[i].GetComponent<Renderer>().material.mainTexture = tabUnSelected;

			// no notifications at the start
			tabBadgeCount[i] = 0;
		}

		// now switch Icon image for end tabbar icons
		tabIcons = (Texture2D) Resources.Load ("MENU/ShoppingCart", typeof (Texture2D));
		(tabDisplayObjects[0].transform.FindChild ("Icon")).GetComponent<Renderer>().material.mainTexture = tabIcons;
		
		tabIcons = (Texture2D) Resources.Load ("MENU/Challenge", typeof (Texture2D));
		(tabDisplayObjects[1].transform.FindChild ("Icon")).GetComponent<Renderer>().material.mainTexture = tabIcons;
		
		tabIcons = (Texture2D) Resources.Load ("MENU/Status", typeof (Texture2D));
		(tabDisplayObjects[2].transform.FindChild ("Icon")).GetComponent<Renderer>().material.mainTexture = tabIcons;
		
		tabIcons = (Texture2D) Resources.Load ("MENU/Friends", typeof (Texture2D));
		(tabDisplayObjects[3].transform.FindChild ("Icon")).GetComponent<Renderer>().material.mainTexture = tabIcons;

		tHeight = tabDisplayObjects [0].transform.GetComponent<Renderer>().bounds.size.y;		// return to resize other panel objects to our current height
		yRise = tHeight * 0.2f;								// how far up screen to lift each tab to 'light it up'
		// Distance from the camera centre down to a tab centre: worldHeight 10 and tHeight 1.5
		// give (5 - 0.5) * 1.01 = 4.545.
		yOffset = (((wC.worldHeight / 2) - (tHeight/3)) * 1.01f);

		// Saved so UpdateBadge can put a badge back to size after cancelling its pulse tween.
		badgeScale = ((tabDisplayObjects [0].transform.FindChild ("Badge"))).transform.localScale;

		isSwitching = false;
		
		currentTabConfig = Unselected;
		return tHeight;
	}
	
	
	public void DestroyTabs() {
		for (int i=0; i<4; i++) {
			DestroyObject (tabDisplayObjects[i]);
		}
	}
	
	public void DisplayTabs() {
		// Reads the due count before the loop so the first badge drawn is current.
		tabBadgeCount [TabChallengeSelected] = cM.NumChallengesDue ();

		for (int i=0; i<4; i++) {
			// move each by the known tab height to their right position	
			tabDisplayObjects [i].transform.position = new Vector3 (tabDisplayObjects [i].transform.position.x, 
			                                                        Camera.main.transform.position.y - yOffset, 0.3f);
			UpdateBadge (i);
		}
	}
	
	public void ScrollTabs() {
		for (int i=0; i<4; i++) {
			tabDisplayObjects [i].transform.position = new Vector3 (tabDisplayObjects [i].transform.position.x, 
			                                                        Camera.main.transform.position.y - yOffset, 0.3f);
		}
	}

	/// <summary>
	/// Tweens each tab's local y to newYPos - yOffset over time seconds; unlike the other overload
	/// this is relative to the parent, not the camera.
	/// </summary>
	public void ScrollTabs(float newYPos, float time) {
		for (int i=0; i<4; i++) {
			LeanTween.moveLocalY (tabDisplayObjects[i], newYPos - yOffset, time);
		}
	}

	/// <summary>
	/// A zero count hides the badge. A positive count shows it with the FREE coins text on the
	/// challenge tab or the number elsewhere, then hides it again if that tab is open; on a closed
	/// challenge tab with challenges due it pulses between 1x and 1.5x with no end.
	/// </summary>
	private void UpdateBadge(int tab) {
		GameObject badge = ((tabDisplayObjects [tab].transform.FindChild ("Badge"))).gameObject;
		
		if (tabBadgeCount [tab] > 0) {
			// turn it on and update it
			badge.SetActive (true);
			if (tab == TabChallengeSelected) {
				((badge.transform.FindChild ("Count")).GetComponent<TextMesh> ()).text = "\n<size=36>FREE\ncoins\n</size>";
			} else {
				((badge.transform.FindChild ("Count")).GetComponent<TextMesh> ()).text = tabBadgeCount [tab].ToString ();
			}
		
			if (currentTabConfig != tab) {
				// turn it on
				badge.SetActive (true);

				// cancel any tween
				LeanTween.cancel(badge);

				// return to original scale
				badge.transform.localScale = badgeScale;

				// show it as informative
				if (tab == TabChallengeSelected && cM.NumChallengesDue () > 0) {
					// setRepeat(-1) loops without end; the cancel above stops it before each new
					// call, so pulses never stack.
					LeanTween.scale (badge, badgeScale*1.5f, 0.5f).setRepeat(-1).setLoopPingPong();
				}
			} else {
				// turn it off
				badge.SetActive (false);			
			}
		} else {
			// no need to show it
			((tabDisplayObjects [tab].transform.FindChild ("Badge"))).gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Tapping the open tab closes it; any other tab is lifted at once, the open page is removed
	/// with a 0.25 s pause, and the new page is shown. Only one of the four removal blocks can
	/// match, since currentTabConfig changes only after them.
	/// </summary>
	public IEnumerator SwitchTabs(int tabSelected) {
		SoundManager aM = (SoundManager)FindObjectOfType (typeof(SoundManager));
		wM.FreezeScroll ();

		// The cancel sound plays for the tab already open, the button press for a new one.
		if (tabSelected == currentTabConfig) {
			// trying to tap on already displayed tab
			aM.PlayEffect (SoundManager.ButtonCancel);
		} else {
			aM.PlayEffect (SoundManager.ButtonPress);
			TurnOn (tabSelected);
		}		
		
		// remove current tab?
		if (currentTabConfig == TabStoreSelected) {	// Store
			TurnOff (TabStoreSelected);
			sM.RemoveStore();
			yield return new WaitForSeconds(0.25f);
		}
		if (currentTabConfig == TabChallengeSelected) {	// Challenges
			TurnOff (TabChallengeSelected);
			cM.RemoveChallengePage ();
			yield return new WaitForSeconds(0.25f);
		}
		if (currentTabConfig == TabStatusSelected) {	// Status
			TurnOff (TabStatusSelected);
			sP.RemoveStatus ();
			yield return new WaitForSeconds(0.25f);
		}
		if (currentTabConfig == TabFriendsSelected) { 	// Friends Page
			TurnOff (TabFriendsSelected);
			fP.RemoveFriendPage ();
			yield return new WaitForSeconds(0.25f);
			// Friends are placed back on the wall only after the friends page has been removed and
			// the pause has passed.
			wM.PlaceFriendsOnWall ();
		}

		// Display new Tab
		int origTabConfig = currentTabConfig;
		if (currentTabConfig != tabSelected) {
			currentTabConfig = tabSelected;
			
			if (tabSelected == TabChallengeSelected) {	// Challenges
				NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
				nG.inputHandledBy = 1;
				cM.DisplayChallengePage();
			}
			if (tabSelected == TabFriendsSelected) {	// Friends Page
				NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
				nG.inputHandledBy = 2;
				fP.DisplayFriendPage();
			}
			if (tabSelected == TabStatusSelected) {		// Status Page
				NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
				nG.inputHandledBy = 3;
				sP.DisplayStatus();
			}
			
			if (tabSelected == TabStoreSelected) {		// Store Page
				// The store opens only after the connection check calls back, so the badge refresh
				// and isSwitching reset below can run first; on no connection, or when
				// DisplayStore returns false, the tab drops back to Unselected.
				StartCoroutine( checkIntConnection((isConnected) => {
					if(isConnected) {
						if(sM.DisplayStore()) {
							NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
							nG.inputHandledBy = 4;
						}
						else {
							TurnOff(TabStoreSelected);
							currentTabConfig = Unselected;
							NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
							nG.inputHandledBy = 1;
						}
					}
					else {
						TurnOff(TabStoreSelected);
						currentTabConfig = Unselected;
						NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
						nG.inputHandledBy = 1;
						StartCoroutine(sM.StoreUnavailableAlert());
					}
				}));
			}
		} else {
			// Same tab tapped again: nothing is left open and inputHandledBy returns to 1.
			NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
			nG.inputHandledBy = 1;
			currentTabConfig = TabManager.Unselected;
		}
		
		// update badges
		if (origTabConfig != Unselected) {
			UpdateBadge (origTabConfig);
		}
		if (currentTabConfig != Unselected) {
			UpdateBadge (currentTabConfig);
		}
		
		// isSwitching is cleared only after a further 0.25 s, longer than the 0.1 s tab tweens.
		yield return new WaitForSeconds(0.25f);
		isSwitching = false;

		if (currentTabConfig == TabManager.Unselected) {
			yield return StartCoroutine (((InfoBar)FindObjectOfType (typeof (InfoBar))).PerformHUDTips ());
		}
	}

	/// <summary>
	/// Drops the tab back to rest height over 0.1 s, restores its icon and hides Back.
	/// </summary>
	private void TurnOff(int tab) {
		isSwitching = true;
		tabDisplayObjects [tab].GetComponent<Renderer> ().material.mainTexture = tabUnSelected;
		((tabDisplayObjects [tab].transform.FindChild ("Icon"))).gameObject.SetActive (true);
		((tabDisplayObjects [tab].transform.FindChild ("Back"))).gameObject.SetActive (false);
		LeanTween.moveY (tabDisplayObjects [tab], Camera.main.transform.position.y - yOffset, 0.1f);
	}
	
	/// <summary>
	/// Raises the tab by yRise above rest, swaps the icon for Back and hides its badge.
	/// </summary>
	private void TurnOn(int tab) {
		isSwitching = true;
		tabDisplayObjects [tab].GetComponent<Renderer> ().material.mainTexture = tabSelected;
		((tabDisplayObjects [tab].transform.FindChild ("Icon"))).gameObject.SetActive (false);
		((tabDisplayObjects [tab].transform.FindChild ("Back"))).gameObject.SetActive (true);
		((tabDisplayObjects [tab].transform.FindChild ("Badge"))).gameObject.SetActive (false);
		LeanTween.moveY (tabDisplayObjects [tab], Camera.main.transform.position.y - yOffset + yRise, 0.1f);
	}

	public GameObject GetChallengeTabDisplayObject() {
		return tabDisplayObjects [TabChallengeSelected];
	}

	/// <summary>
	/// Runs only while RealWorldTime.validationState is 0, and redraws the badge only when the due
	/// count changes, so the pulse tween is not restarted every frame.
	/// </summary>
	void Update () {
		if (RealWorldTime.validationState == 0) {
			int newBadgeCount = cM.NumChallengesDue();

			if(newBadgeCount != tabBadgeCount[TabChallengeSelected])
			{
				tabBadgeCount[TabChallengeSelected] = newBadgeCount;
				UpdateBadge(TabChallengeSelected);
			}
		}
	}

	/// <summary>
	/// Requests a fixed web address and passes true to action when the request finishes without an
	/// error.
	/// </summary>
	private IEnumerator checkIntConnection(System.Action<bool> action) {
		WWW www = new WWW ("http://google.com");
		yield return www;
		
		if (www.error != null) {
			action(false);
		} else {
			action(true);
		}
	}
}
