/*
 * Builds and drives a vertically scrolling wall of level tiles. Start gathers the scene's manager
 * objects, loads status textures and colours indexed by grade constants, and calls BuildWall.
 * BuildWall lays out 150 level tiles in five columns, one genius tile beside each row of five, and
 * ten section headers, and returns a top Y from which cameraMaxPos is derived. SetWallLevel and
 * SetWallChallenge draw each tile from the player's stored ratings, and the coroutines animate
 * upgrades, unlocks, section rewards and promotions after a level is played. Update turns
 * one-finger drags, flings and taps into camera moves through Scroll, which keeps the backdrop,
 * status bar and tabs in step. Levels are positive numbers and genius levels are negative numbers,
 * both in nG.currentLevel and in MapSquareController.myLevelNumber.
 */
using UnityEngine;
using System.Collections;
using System;

public class WallManager : MonoBehaviour
{
	/// <summary>
	/// Depths along z: tiles sit at 8, friend pictures at 7 and the player picture at 6.5, while
	/// section headers use a literal 8.6. Taps are raycast along +z from the camera's near clip
	/// plane, so a smaller z lies nearer the camera and is drawn in front.
	/// </summary>
	const float WallZ = 8f;
	const float FriendPicZ = 7f;
	const float PlayerPicZ = 6.5f;

	//some 'magic number' constants
	const int NotReached = 0;
	/// <summary>
	/// The tile's status value is gM.GetRatingValue(rating) + 1, and it indexes levelStatus,
	/// challengeStatus and levelNumCol directly. Unlocked (10) is only given to challenge tiles, by
	/// SetWallChallenge.
	/// </summary>
	const int NotWon = 1;
	const int GradeC = 2;
	const int GradeCplus = 3;
	const int GradeBminus  = 4;
	const int GradeB = 5;
	const int GradeBplus = 6;
	const int GradeAminus = 7; 
	const int GradeA = 8;
	const int GradeAplus = 9;
	const int Unlocked = 10;


	//easy access to object of many game classes
	NumbersGameMain nG;
	/// <summary>
	/// Each reference is filled once in Start by FindObjectOfType, and every later method uses them
	/// without null checks. The matching objects must therefore exist in the scene before Start
	/// runs.
	/// </summary>
	LevelManager  lM;
	GoalManager   gM;
	PlayerStats   pS;
	WorldCoords   wC;
	ScreenEffects sE;
	TextManager   tM;
	InfoBar       iB;
	TabManager    tbM;
	StatusPage    sP;
	FriendsPage   fP;
	OptionsPage   oP;
	FriendsManager fM;
	StoreManager  stM;
	SoundManager  sM;
	FacebookCallbacks fC;
	CustomFreeplay    cF;
	
	/// <summary>
	/// Set to 150 in Start, and the layout is derived from it: 150/5 gives 30 rows and 30 genius
	/// tiles, and 150/15 gives 10 sections. The ten section names and colours are assigned one by
	/// one, so they must be kept in line with this count.
	/// </summary>
	int numLevels;
	
    /// <summary>
    /// Holds numLevels + 1 slots indexed by level number starting at 1. BuildWall never fills slot
    /// 0.
    /// </summary>
    public GameObject[] levelDisplayObject;
	/// <summary>
	/// Indexed by genius number 1..30, which is the negated level number. Genius n sits beside
	/// levels 5n-4 to 5n.
	/// </summary>
	public GameObject[] geniusDisplayObject;
	public GameObject backdropDisplayObject;
	public GameObject[] wallSectionDisplayObject;
	
	public GameObject moreLevelsDisplayObject;
	
	float tileWidth;
	/// <summary>
	/// The scale given to every level tile. Friend and player picture sizes and the upgrade
	/// animations are all derived from these two values.
	/// </summary>
	public float levelWidth;
	public float levelHeight;
	float tileHeight;
	/// <summary>
	/// Taken from the prefab's LevNum child. The NotReached branch of SetWallLevel recentres and
	/// rescales the number, so later redraws of the same tile restore these saved values.
	/// </summary>
	Vector3 levNumLocalPos;
	Vector3 levNumLocalScale;

	/// <summary>
	/// Records whether friend pictures were last laid out with friend data present. Update compares
	/// it with fM.friendDataExists and lays the pictures out again when the data arrives or goes
	/// away.
	/// </summary>
	bool friendsDisplayed = false;

	GameObject statusBarDisplayObject;
	
	float playerPicWidth;
	
	//a set of textures to show the status of each level
	//these textures are on the three state buttons
	//that are revealed when the player is on a given level	
	Texture2D[] levelStatus;
	Texture2D[] challengeStatus;
	Texture2D  levelLock;
	Texture2D  promotionTitleIcon;
	Texture2D  promotionRankIcon;

	Color[]    levelNumCol;
	
	public Texture2D[] position;

	/// <summary>
	/// Gate for all touch scrolling in Update. amDragging becomes true once a move exceeds 5 pixels
	/// and stays true until the finger lifts. amScrolling is true while a fling's inertia runs.
	/// </summary>
	public bool canBeScrolled = false;
	bool amScrolling = false;
	bool amDragging = false;
	
	/// <summary>
	/// Fling state. lastDeltaY and lastDeltaTime come from the last touch move and are turned into
	/// scrollVelocity at finger up. timeTouchPhaseEnded is the start time for easing that velocity
	/// out over inertiaDuration seconds.
	/// </summary>
	float lastDeltaTime = 0f;                
	float lastDeltaY = 0f;
	float scrollVelocity = 0f;
	float timeTouchPhaseEnded;
	float inertiaDuration = 1f;                

	/// <summary>
	/// Computed in Start as BuildWall's returned top Y minus one world height. Scroll and Update
	/// clamp the camera Y to the range 0..cameraMaxPos.
	/// </summary>
	float cameraMaxPos; //uppermost camera position allowed

	/// <summary>
	/// The camera's target position. BringCameraToCurrentLevel and the drag code change it, and
	/// Scroll copies it onto the camera.
	/// </summary>
	Vector3 cameraPos;
	Vector3 statusBarPos;
	Vector3 backdropPos;
	
	/// <summary>
	/// Vertical distance between the status bar and the camera, measured once in Start so the bar
	/// keeps its place on screen while the camera scrolls.
	/// </summary>
	float statusBarYOffset;
	
	Vector3 customPlayPos;
	float   customPlayYOffset;
	
	string[] wallSectionName;
	Color[]  wallSectionColor;
	
	
	/// <summary>
	/// The order of steps matters. Managers and textures must be loaded before BuildWall draws
	/// tiles, and moreLevelsDisplayObject must be found first because BuildWall positions it.
	/// cameraMaxPos must be set before BringCameraToCurrentLevel clamps against it. The camera
	/// itself is not moved here; DisplayWall later applies cameraPos through Scroll.
	/// </summary>
	private void Start()
	{
		numLevels = 150;
		nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		lM = (LevelManager)  FindObjectOfType(typeof(LevelManager));
		gM = (GoalManager)   FindObjectOfType(typeof(GoalManager));
		pS = (PlayerStats)   FindObjectOfType(typeof(PlayerStats));
		wC = (WorldCoords)   FindObjectOfType(typeof(WorldCoords));
		sE = (ScreenEffects) FindObjectOfType(typeof(ScreenEffects));
		tM = (TextManager)   FindObjectOfType(typeof(TextManager));
		iB = (InfoBar)       FindObjectOfType(typeof(InfoBar));
		tbM= (TabManager)    FindObjectOfType(typeof(TabManager));
		sP = (StatusPage)    FindObjectOfType(typeof(StatusPage));
		fP = (FriendsPage)   FindObjectOfType(typeof(FriendsPage));
		oP = (OptionsPage)   FindObjectOfType(typeof(OptionsPage));
		fM = (FriendsManager)FindObjectOfType(typeof(FriendsManager));
		sM = (SoundManager)  FindObjectOfType(typeof(SoundManager));
		fC = (FacebookCallbacks) FindObjectOfType(typeof(FacebookCallbacks));
		stM= (StoreManager)      FindObjectOfType(typeof(StoreManager));
		cF = (CustomFreeplay)    FindObjectOfType(typeof(CustomFreeplay));
		
	    levelStatus = new Texture2D[11];
		levelStatus[NotReached] = (Texture2D) Resources.Load("WALL/WallNotReached");
		// NotWon shares the NotReached picture and colour. The two differ only in how SetWallLevel
		// lays out the number: NotReached gets it centred, while NotWon keeps the prefab's
		// left-anchored layout.
		levelStatus[NotWon] = levelStatus[NotReached];
		levelStatus[GradeC] = (Texture2D) Resources.Load("WALL/WallC");
		levelStatus[GradeCplus] = (Texture2D) Resources.Load("WALL/WallC+");
		levelStatus[GradeBminus] = (Texture2D) Resources.Load("WALL/WallB-");
		levelStatus[GradeB] = (Texture2D) Resources.Load("WALL/WallB");
		levelStatus[GradeBplus] = (Texture2D) Resources.Load("WALL/WallB+");
		levelStatus[GradeAminus] = (Texture2D) Resources.Load("WALL/WallA-");
		levelStatus[GradeA] = (Texture2D) Resources.Load("WALL/WallA");
		levelStatus[GradeAplus] = (Texture2D) Resources.Load("WALL/WallA+");

        // Challenge slots 0 and 1 are the locked and reached pictures, chosen by SetWallChallenge
        // for a rating of string.Empty and "NOTWON". Slots 2..9 are grades and slot 10 is the
        // unlocked picture.
        challengeStatus = new Texture2D[11];
		challengeStatus[0] = (Texture2D) Resources.Load("WALL/WallGeniusLocked");
		challengeStatus[1] = (Texture2D) Resources.Load("WALL/WallGeniusReached");
		challengeStatus[Unlocked] = (Texture2D) Resources.Load("WALL/WallGeniusUnlocked");
		challengeStatus[GradeC] = (Texture2D) Resources.Load("WALL/GeniusC");
		challengeStatus[GradeCplus] = (Texture2D) Resources.Load("WALL/GeniusC+");
		challengeStatus[GradeBminus] = (Texture2D) Resources.Load("WALL/GeniusB-");
		challengeStatus[GradeB] = (Texture2D) Resources.Load("WALL/GeniusB");
		challengeStatus[GradeBplus] = (Texture2D) Resources.Load("WALL/GeniusB+");
		challengeStatus[GradeAminus] = (Texture2D) Resources.Load("WALL/GeniusA-");
		challengeStatus[GradeA] = (Texture2D) Resources.Load("WALL/GeniusA");
		challengeStatus[GradeAplus] = (Texture2D) Resources.Load("WALL/GeniusA+");
		
		levelLock          = (Texture2D) Resources.Load("WALL/WallGeniusLock");
		
		promotionTitleIcon = (Texture2D) Resources.Load("WALL/promotionTitleIcon");
		promotionRankIcon  = (Texture2D) Resources.Load("WALL/promotionRankIcon");
		
		// Number colours fall into bands: grey for not reached or not won, one colour for C
		// grades, one for B grades and one for A grades.
		levelNumCol = new Color[11];
		levelNumCol[NotReached] = new Color(47.0f/255.0f, 47.0f/255.0f, 47.0f/255.0f);
		levelNumCol[NotWon] = new Color(47.0f/255.0f, 47.0f/255.0f, 47.0f/255.0f);
		levelNumCol[GradeC] = new Color(235.0f/255.0f, 201.0f/255.0f, 167.0f/255.0f);
		levelNumCol[GradeCplus] = new Color(235.0f/255.0f, 201.0f/255.0f, 167.0f/255.0f);
		levelNumCol[GradeBminus] = new Color(242.0f/255.0f, 242.0f/255.0f, 242.0f/255.0f);
		levelNumCol[GradeB] = new Color(242.0f/255.0f, 242.0f/255.0f, 242.0f/255.0f);
		levelNumCol[GradeBplus] = new Color(242.0f/255.0f, 242.0f/255.0f, 242.0f/255.0f);
		levelNumCol[GradeAminus] = new Color(198.0f/255.0f,  39.0f/255.0f,  23.0f/255.0f);
		levelNumCol[GradeA] = new Color(198.0f/255.0f,  39.0f/255.0f,  23.0f/255.0f);
		levelNumCol[GradeAplus] = new Color(198.0f/255.0f,  39.0f/255.0f,  23.0f/255.0f);

		
		// Cup pictures for 1st, 2nd and 3rd place, read as position[pos - 1] only when pos is
		// between 1 and 3.
		position = new Texture2D[3];
		position[0] = (Texture2D) Resources.Load("WALL/1st");
        position[1] = (Texture2D) Resources.Load("WALL/2nd");
		position[2] = (Texture2D) Resources.Load("WALL/3rd");

		// Ten entries (150/15) that alternate between two greys, so neighbouring sections can be
		// told apart.
		wallSectionColor = new Color[numLevels/15];
		Color wallWhite = new Color(50.0f/255.0f,50.0f/255.0f,50.0f/255.0f);
		Color wallGray = new Color(80.0f/255.0f,80.0f/255.0f,80.0f/255.0f);
		wallSectionColor[0] = wallWhite;
			wallSectionColor[1] = wallGray;
			wallSectionColor[2] = wallWhite;
			wallSectionColor[3] = wallGray;
			wallSectionColor[4] = wallWhite;
			wallSectionColor[5] = wallGray;
			wallSectionColor[6] = wallWhite;
			wallSectionColor[7] = wallGray;
			wallSectionColor[8] = wallWhite;
			wallSectionColor[9] = wallGray;
		
		wallSectionName = new string[numLevels/15];
		wallSectionName[0] = "BASICS";
		wallSectionName[1] = "MATCHING";
		wallSectionName[2] = "CAPTURING";
		wallSectionName[3] = "COLLECTING";
		wallSectionName[4] = "EXPLODING";
		wallSectionName[5] = "MASTERING";
		wallSectionName[6] = "BIG NUMBERS";
		wallSectionName[7] = "PROFESSIONAL";
		wallSectionName[8] = "BIG SCORES";
		wallSectionName[9] = "ELITE";		


			moreLevelsDisplayObject = GameObject.Find ("MoreLevelsMessage");

		// InitTabs returns a height, and the wall's first row starts at 75% of it above the bottom
		// of the screen.
		float startY = tbM.InitTabs();
		          
		float endY = BuildWall(startY * .75f); //at this point the wall is build
		                                       //but it is positioned at starty * 75%
		
		cameraMaxPos = endY - wC.worldHeight; //you can see backdrop right up to last level on wall
		
		// Needs both the tiles and cameraMaxPos from the lines above. It only computes cameraPos.
		BringCameraToCurrentLevel();
		
		tbM.DisplayTabs();
		
		amDragging = false;
		amScrolling = false;
		canBeScrolled = false;
		lastDeltaY = lastDeltaTime = 0.0f;		

		 backdropDisplayObject = GameObject.Find ("Backdrop");
		 // The backdrop is sized 2% larger than the visible world so its edges stay off screen.
		 // Only its Y is changed later, through backdropPos in Scroll.
		 backdropDisplayObject.transform.localScale = new Vector3(
			          wC.worldWidth * 1.02f,
			          wC.worldHeight * 1.02f,
			          backdropDisplayObject.transform.localScale.z);
		backdropPos = backdropDisplayObject.transform.position;
		
		iB.DisplayInfoBar();
		
		statusBarDisplayObject = GameObject.Find ("StatusBar");
		// Measured before any scroll has moved the camera, so the offset is taken against the
		// camera's scene position.
		statusBarYOffset = statusBarDisplayObject.transform.position.y - Camera.main.transform.position.y;
		statusBarPos = statusBarDisplayObject.transform.position;

		friendsDisplayed = false;

	}
	
	/// <summary>
	/// Destroys every tile slot from 0 to numLevels and every genius slot from 0 to numLevels/5
	/// inclusive, then the headers, the message, the backdrop, the status bar, the tabs and the
	/// three pages. The arrays keep their now-destroyed references, so wall methods that read them
	/// must not run after this.
	/// </summary>
	public void DestroyWallObjects()
	{
		for(int n = 0; n <= numLevels; n++) Destroy(levelDisplayObject[n]);
		for(int n = 0; n <= numLevels/5; n++) Destroy(geniusDisplayObject[n]);
		for(int n = 0; n < numLevels/15; n++) Destroy (wallSectionDisplayObject[n]);
		Destroy (moreLevelsDisplayObject);
		Destroy(backdropDisplayObject);
		Destroy(statusBarDisplayObject);


		tbM.DestroyTabs();
		
		sP.DestroyStatusPage();
		fP.DestroyFriendPage();
		oP.DestroyOptionsPage();
	}
	
	
	/// <summary>
	/// Example layout for worldWidth 10 and worldHeight 16. The ratio is 1.6, so the screen is not
	/// wide and the factor is 1. tileWidth is 1.667, levelWidth 1.9, tileHeight 2.917 and
	/// levelHeight 2.375. Level columns sit at x = -4.17, -2.5, -0.83, 0.83 and 2.5, and the genius
	/// column at 4.17, which gives six centred columns. Rows climb by tileHeight, with an extra
	/// 0.75 tileHeight after every third row.
	/// </summary>
	float BuildWall(float startY)
	{
		
		Economy economy = (Economy) FindObjectOfType(typeof(Economy));
        levelDisplayObject = new GameObject[numLevels +1];
		geniusDisplayObject = new GameObject[numLevels/5 + 1];
		wallSectionDisplayObject = new GameObject[numLevels/15];
				
		
		//the tile width adjusted to fit same number across 
		//on wide screen and tall narrow screens
		
		bool wideScreen;
		float widthFactor;
		
		// A screen counts as wide when height/width is below 1.45. The grid then uses only 85% of
		// the width, so tiles do not grow too tall for the screen.
		if(wC.worldHeight/wC.worldWidth < 1.45f) wideScreen = true;
		else wideScreen = false;
		
		if(wideScreen) widthFactor = 0.85f;
		else widthFactor = 1.0f;

		float actualWidth = wC.worldWidth * widthFactor;
		tileWidth = actualWidth / 6.0f;
		// The tile scale is 0.95 × 1.2 = 1.14 tile widths, and its height is 1.25 times that.
		levelWidth = tileWidth * .95f * 1.2f;
		tileHeight = tileWidth * 1.75f;
		levelHeight = levelWidth * 1.25f;


		float currX = -tileWidth * 2.5f;
		// Centres the first row half a tile above the bottom edge of the visible world, then lifts
		// it by startY.
		float currY = -wC.worldHeight/2 + tileHeight/2 + startY;
		
		
		int level;
		int geniusLevel;
		
		int across;
		int column;
		int down;
		
		across = 0;
		GameObject gO;
		

		//Load a default level object
		//its properties will be modified for the first level	
		gO =(GameObject) Resources.Load("WALL/WallLevel1", typeof(GameObject));
		// The scale is set on the loaded prefab itself, so every Instantiate copy starts at the
		// tile size.
		gO.transform.localScale = new Vector3(levelWidth, levelHeight, gO.transform.localScale.z); 

		levNumLocalPos   = gO.transform.FindChild("LevNum").transform.localPosition;
		levNumLocalScale = gO.transform.FindChild("LevNum").transform.localScale;

		level = 1;
        // Fills the grid row by row from the bottom, left to right, so level numbers rise 1..150
        // upward.
        for(down = 0; down < numLevels/5; down++)
		{
	        for(column = 0; column < 5; column++)		
			{
		         levelDisplayObject[level] = (GameObject) Instantiate(gO,
												new Vector3(currX, currY, WallZ),
				                                Quaternion.identity);


				if (level==1 && nG.currentLevel == 0) SetWallLevel(level, NotReached, -1); //NOT REACHED
				
				// The level just played is drawn with its previous grade and cup position
				// (gM.previousGradeOnWall and previousPosition), so UpdateWall can animate the
				// change to the new rating. A newly reached level is drawn as not reached for the
				// same purpose, and UnlockNextLevel reveals it later.
				if(level == nG.currentLevel)
				{
					SetWallLevel(level, gM.GetRatingValue(gM.previousGradeOnWall)+1, gM.previousPosition);
				}
				else if (level == pS.levelReached && nG.newLevelReached) SetWallLevel(level, NotReached, -1); //NOT REACHED BUT LAST PLAYED
				else SetWallLevel(level); //as shown on wall currently
									
				((MapSquareController)levelDisplayObject[level].GetComponent(typeof(MapSquareController))).myLevelNumber = level;
							
				currX += tileWidth;
		        level++;
			}
			
			
			
			currX = -tileWidth * 2.5f;
			currY += tileHeight;

			across++;

			
			// After every third row an extra 0.75 tileHeight gap separates 15-level sections. One
			// section therefore spans 3.75 tileHeight, the same step used for the headers below.
			if(across == 3)
			{
				currY += tileHeight * 0.75f; 
				across = 0;
			}
		}
		
		
		gO =(GameObject) Resources.Load("WALL/GeniusLevel", typeof(GameObject));
		
		// The genius column uses the same starting Y and the same row and gap steps as the level
		// grid, so each genius tile lines up with its row of five.
		currX = tileWidth * 2.5f;
		currY = -wC.worldHeight/2 + tileHeight/2 + startY;

		geniusLevel = 1;
		across = 0; down = 0;
		

		for(down = 0; down < numLevels/5; down++)
        {
			geniusDisplayObject[geniusLevel] = (GameObject) Instantiate(gO,
												new Vector3(currX, currY, WallZ),
				                                Quaternion.identity);
			// Genius tiles are square, using levelHeight for both width and height.
			geniusDisplayObject[geniusLevel].transform.localScale = new Vector3(levelHeight, levelHeight, geniusDisplayObject[geniusLevel].transform.localScale.z); 
			

			// A genius level is played as a negative currentLevel, so negating it gives the genius
			// number. As with levels, the played one is drawn with its previous grade so
			// UpdateWall can animate the change.
			if (geniusLevel == nG.currentLevel * -1) 
			{
				SetWallChallenge(geniusLevel, gM.GetRatingValue(gM.previousGradeOnWall)+1, gM.previousPosition); //last grade
  	        }
			else 
			{
				// Runs before drawing, so any rating that RepairBuggyGeniusLevel rewrites is the
				// one SetWallChallenge reads.
				RepairBuggyGeniusLevel(geniusLevel);
				SetWallChallenge(geniusLevel); //as shown on wall currently
			}
							
			((MapSquareController)geniusDisplayObject[geniusLevel].GetComponent(typeof(MapSquareController))).myLevelNumber = geniusLevel *-1;
	
		        
			currY += tileHeight;

			across++;
			
			if(across == 3)
			{
				currY += tileHeight * 0.75f; 
				across = 0;
			}
			
			geniusLevel++;
		}

		// currY already points past the last row, so the message sits one more tileHeight up plus
		// half its own scaled height. It is scaled to 75% of the world width.
		tM.ScaleTextToWidth(moreLevelsDisplayObject.gameObject, wC.worldWidth*0.75f);
		currY += tileHeight + this.moreLevelsDisplayObject.transform.localScale.y/2;
		this.moreLevelsDisplayObject.transform.position = new Vector3(0,currY,WallZ);
			          
		//WALL SECTION TOP BARS
		gO =(GameObject) Resources.Load("WALL/WallSection", typeof(GameObject));
		currX = 0.0f;
		// Starts the headers at the Y of level 6, which is the middle row of the first section,
		// and steps 3.75 tileHeight per section. Each header therefore stays centred on its
		// section, at z 8.6 behind the tiles.
		currY = levelDisplayObject[1 * 15 - 9].transform.position.y;
		for(level = 0; level < numLevels/15; level++)
        {
			wallSectionDisplayObject[level] = (GameObject) Instantiate(gO,
												new Vector3(currX, currY, 8.6f),
				                                Quaternion.identity);

			// On wide screens the header is 5% wider than the narrowed grid.
			if(!wideScreen) tM.ScaleGameObjectToWidth(wallSectionDisplayObject[level], actualWidth);
			else tM.ScaleGameObjectToWidth(wallSectionDisplayObject[level], actualWidth * 1.05f);  
			
			wallSectionDisplayObject[level].transform.FindChild("Body").GetComponent<Renderer>().material.color = wallSectionColor[level];
			wallSectionDisplayObject[level].transform.FindChild("Top").GetComponent<Renderer>().material.color = wallSectionColor[level];
			wallSectionDisplayObject[level].transform.FindChild("Title").GetComponent<TextMesh>().text = wallSectionName[level];
			
			//if the player has not reached this section show lock
			int firstLevInSec = level * 15 + 1;
			int lastLevInSec = (level + 1) * 15;
			// There are three cases. A section beyond levelReached gets a lock, plus a sneak peek
			// when it is the next section. The section that contains levelReached shows its coin
			// reward. Earlier sections show neither. Example with levelReached 20: section 1
			// (levels 16..30) shows the badge; section 2 (31..45) is locked with a sneak peek
			// because 20 + 15 = 35 ≥ 31; section 3 and beyond are locked only.
			if(pS.levelReached < firstLevInSec)
			{
			     wallSectionDisplayObject[level].transform.FindChild("Lock").gameObject.SetActive (true);
				
				// Only a section starting within 15 levels of levelReached, that is the next one,
				// gets the sneak peek button.
				if(pS.levelReached + 15 >= firstLevInSec) // '15' is one section size
				{
					GameObject su = wallSectionDisplayObject[level].transform.FindChild("SneakPeak").gameObject;
					su.SetActive(true);
					
					
					// Here level is the zero-based section index, so 1 is MATCHING, matching
					// wallSectionName. Each branch gives SneakPeakButton a tutorialType number, a
					// preview text and, for most sections, a preview image.
					if(level == 1) 
					{
						su.GetComponent<SneakPeakButton>().tutorialType = 3;
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>MATCHING</size>" + "\n\n" + 
																 "Match numbers with\n" +
																 "their row or column." + "\n\n" +
																 "3 Number Challenges." + "\n\n" +
																 "Deeper strateiges to test you!"; 
					su.GetComponent<SneakPeakButton>().previewImage = (Texture2D) Resources.Load("WALL/MatchPreview", typeof(Texture2D));
					
				
					}
					
					if(level == 2) 
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 4;
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>CAPTURING</size>" + "\n\n" + 
																 "More freedom of choice" + "\n\n" +
																 "You decide which" + "\n" +
																 "squares to capture!"; 
					su.GetComponent<SneakPeakButton>().previewImage = (Texture2D) Resources.Load("WALL/CapturePreview", typeof(Texture2D));
					
				
					}

				
					if(level == 3) 
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 5;
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>COLLECTING</size>" + "\n\n" + 
																 "Collect Ribbons that are" + "\n" + 
																 "trapped in each level" + "\n\n" + 
																 "A more focussed challenge";
					su.GetComponent<SneakPeakButton>().previewImage = (Texture2D) Resources.Load("WALL/CollectPreview", typeof(Texture2D));
					
				
					}


					if(level == 4) 
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 6;
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>EXPLODING</size>" + "\n\n" + 
																 "Some squares are now blocked!" + "\n\n" +
																 "Capture adjacent sqaures" + "\n" +
																 "to 'explode' them" + "\n\n" +
																 "New tactics required!"; 
					su.GetComponent<SneakPeakButton>().previewImage = (Texture2D) Resources.Load("WALL/ExplodePreview", typeof(Texture2D));
					
				
					}

					
					// Sections 5, 7, 8 and 9 set tutorialType 0. Sections 7 and 9 assign no
					// previewImage here.
					if(level == 5)
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 0; //disable button
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>MASTERING</size>" + "\n\n" + 
															     "Push all your strategies" + "\n" + 
															     "to the limit with this series of" + "\n" +
																 "Master Class levels" + "\n\n" +
																 "Large coin rewards"; 
					su.GetComponent<SneakPeakButton>().previewImage = (Texture2D) Resources.Load("WALL/MasteringPreview", typeof(Texture2D));
					}	
					
					if(level == 6) 
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 7;
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>BIG NUMBERS</size>" + "\n\n" + 
														    "Forget all you've learned!" + "\n\n" + 
														    "Make numbers up to 99" + "\n" + 
														    "Multiply and Divide" + "\n" +
														    "Unlock your" + "\n" + 
														    "mathematical genius";
					su.GetComponent<SneakPeakButton>().previewImage = (Texture2D) Resources.Load("WALL/BigNumPreview", typeof(Texture2D));
					
				
					}
					
		
					if(level == 7) 
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 0; //none
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>PRO SERIES</size>\n\n" +
																 	 "This Professional Series" + "\n" +  
														             "of levels requires" + "\n" + 
														             "your best strategies" + "\n" + 
																	 "and likely some" + "\n" +
														             "new ones too!" + "\n\nComplete for a BIG coin reward";
					}	
					
					if(level == 8) 
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 0; //none
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>HI-SCORES</size>" + "\n\n" +
																     "Focus on huge scores!" + "\n\n" +
															         "Score 'multipliers' can be" + "\n" +
															         "found in the levels" + "\n" + 
															         "to help drive up your scores." + "\n\n" +
															         "And some levels have Score Targets" + "\n" +
															         "as additional goals."; 
					su.GetComponent<SneakPeakButton>().previewImage = (Texture2D) Resources.Load("WALL/HiScorePreview", typeof(Texture2D));

					}	
					
					if(level == 9) 
					{
					su.GetComponent<SneakPeakButton>().tutorialType = 0; //none
					su.GetComponent<SneakPeakButton>().previewText = "<size=85>ELITE SERIES</size>\n\n" +
															         "Elite levels represent the" +  "\n" + 
															         "ultimate Smart Numbers test." + "\n\n" + 
															         "Complete your journey to" + "\n" +
															         "mathematical greatness!"; 
					}
									
					//sign is bouncing	 
					LeanTween.scaleY(su, su.transform.localScale.y * 0.5f, 0.5f).setRepeat(-1).setLoopPingPong();
					
					
				}
				
			}
			else if(pS.levelReached >= firstLevInSec && pS.levelReached <= lastLevInSec) 
			{
				// The badge shows Economy.GetSectionCoins for this section index. The "#,###"
				// format groups thousands, so 2500 prints as "2,500".
				wallSectionDisplayObject[level].transform.FindChild("CoinBadge").gameObject.SetActive (true);
				wallSectionDisplayObject[level].transform.FindChild("CoinBadge").FindChild("NumCoins").GetComponent<TextMesh>().text 
				= String.Format("Complete\nto win\n{0:#,###}", economy.GetSectionCoins(level));
			}					
					
			// 3.75 tileHeight equals three rows plus the 0.75 section gap.
			currY += 3.75f * tileHeight;
		}
		
		// The wall's top is the last header step plus half the message's height plus 0.75 world
		// height. Start subtracts one world height, so the highest camera position still shows the
		// backdrop just above the message.
		return (currY + this.moreLevelsDisplayObject.transform.localScale.y/2 + wC.worldHeight * 0.75f);
	}
	
	
	/// <summary>
	/// If a genius level is stored as "NOTWON" while its whole row of five is rated "A+", it is
	/// rewritten as "UNLOCKED" through UpdatePlayerScore with the negated number. levNum × 5 is the
	/// row's last level: genius 3 passes 15, and RowOfAPlus checks levels 11..15.
	/// </summary>
	private void RepairBuggyGeniusLevel(int levNum)
	{
		
		if (pS.ratingPerExam[levNum] == "NOTWON" && (RowOfAPlus(levNum * 5)))
		{ 
			pS.UpdatePlayerScore(levNum * -1, -1, "UNLOCKED");
		}
	}
	
	
	
	/// <summary>
	/// Levels above pS.levelReached are drawn as not reached. Any other level is drawn from its
	/// stored rating (value + 1) and its friend ranking from fM.PositionOnLevel(levelNum, 0).
	/// </summary>
	private void SetWallLevel(int levelNum)
	{
		
		if(pS.levelReached < levelNum) SetWallLevel(levelNum, NotReached, -1);//not reached
		else SetWallLevel(levelNum, gM.GetRatingValue(pS.ratingPerLevel[levelNum])+1, fM.PositionOnLevel(levelNum, 0));
			
	}
	
	/// <summary>
	/// status indexes levelStatus and levelNumCol. pos is a leaderboard place, and only 1..3 shows
	/// a cup. The same tile object may be redrawn many times, for example by UpgradeLevel, so each
	/// branch sets every property the other branch may have changed.
	/// </summary>
	private void SetWallLevel(int levelNum, int status, int pos)
	{

		Transform txT = levelDisplayObject[levelNum].transform.FindChild("LevNum").transform;
		
		txT.GetComponent<TextMesh>().text = levelNum.ToString();

		//LEVEL NUMBER
		if(status == NotReached)
		{
			levelDisplayObject[levelNum].GetComponent<Renderer>().material.mainTexture = levelStatus[NotReached];
			levelDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(false);
			// The number is shrunk to a quarter of the tile height and centred, and the cup is
			// hidden.
			tM.ScaleNumericToHeight(txT.gameObject, levelHeight * 0.25f); 
			txT.localPosition = new Vector3(0, tM.GetYNumericCenteredOn(txT.transform.localScale.y, 0.0f), txT.localPosition.z);
			txT.GetComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;    
			txT.GetComponent<TextMesh>().color = levelNumCol[NotReached];
		}
		else
		{
			// Brings back the prefab's number offset, scale and left anchor, which an earlier
			// not-reached drawing of this tile may have replaced.
			levelDisplayObject[levelNum].GetComponent<Renderer>().material.mainTexture = levelStatus[status];
			txT.localPosition = levNumLocalPos; //we modified this during build wall
			txT.localScale = levNumLocalScale;
			txT.GetComponent<TextMesh>().anchor = TextAnchor.MiddleLeft;    
			txT.GetComponent<TextMesh>().color = levelNumCol[status];

			//POSITION NUMBER
			if(status != NotWon && pos > 0 && pos < 4 && fM.NumFriendsPlayedLevel(levelNum) > 0)
			{ 	
				levelDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(true);
	 			levelDisplayObject[levelNum].transform.FindChild("Position").GetComponent<Renderer>().material.mainTexture = position[pos-1];
			}
			else
			{
				levelDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(false);
			}
		}
		
	}
	
	/// <summary>
	/// Converts the stored exam rating into a status: string.Empty gives 0 (locked), "NOTWON" gives
	/// 1 (reached but locked), "UNLOCKED" gives Unlocked, and anything else gives its grade value +
	/// 1 with the friend ranking from PositionOnExam.
	/// </summary>
	private void SetWallChallenge(int levelNum)
	{
		if(pS.ratingPerExam[levelNum] == string.Empty) SetWallChallenge(levelNum, 0,-1); //locked
	    else if(pS.ratingPerExam[levelNum] == "NOTWON") SetWallChallenge(levelNum, 1,-1); 
		else if(pS.ratingPerExam[levelNum] == "UNLOCKED") SetWallChallenge(levelNum, Unlocked,-1); 
		else SetWallChallenge(levelNum, gM.GetRatingValue(pS.ratingPerExam[levelNum])+1, fM.PositionOnExam(levelNum, 0));	
	}
	
	/// <summary>
	/// Only the Unlocked and graded branches set MapSquareController.locked to false. The status 0
	/// and 1 branches leave that flag as it is.
	/// </summary>
	private void SetWallChallenge(int levelNum, int status, int pos)
	{
		GameObject qmark = geniusDisplayObject[levelNum].transform.FindChild("QuestionMark").gameObject;
		geniusDisplayObject[levelNum].GetComponent<Renderer>().material.mainTexture = challengeStatus[status];

		if (status == 0)
		{
			geniusDisplayObject[levelNum].GetComponent<Renderer>().material.mainTexture = challengeStatus[0];
			qmark.SetActive(false);
			geniusDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(false);
		}
		else if(status == 1)
		{
			// The reached state shows the lock texture on the QuestionMark child and rocks it back
			// and forth. iTween's RotateBy takes whole turns, so 0.2 is 72 degrees.
			qmark.SetActive(true);
			qmark.GetComponent<Renderer>().material.mainTexture = levelLock;
			iTween.RotateBy(qmark,iTween.Hash("z",0.2f,"time",1,"easetype", iTween.EaseType.easeInOutQuad, "looptype",iTween.LoopType.pingPong));	
			geniusDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(false);

		}
		else if(status == Unlocked) 
		{
			qmark.SetActive(false);
			geniusDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(false);
			
			((MapSquareController)geniusDisplayObject[levelNum].GetComponent(typeof(MapSquareController))).locked = false;

		}
		else 
		{
			qmark.SetActive(false);
			
			// A graded genius tile gets a cup only for place 1..3 with at least one friend having
			// played the exam.
			if(pos > 0 && pos < 4)
			{
				if(fM.NumFriendsPlayedExam(levelNum) > 0)
				{ 	
		          	geniusDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(true);
		 			geniusDisplayObject[levelNum].transform.FindChild("Position").GetComponent<Renderer>().material.mainTexture = position[pos-1];
				}
				else geniusDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(false);
			}
			else
			{
				geniusDisplayObject[levelNum].transform.FindChild("Position").gameObject.SetActive(false);
			}
			
			((MapSquareController)geniusDisplayObject[levelNum].GetComponent(typeof(MapSquareController))).locked = false;
		}
	}
	
	/// <summary>
	/// Recomputes every cup after friend data appears or disappears. numLv is levelReached - 1, so
	/// only levels below the current frontier are covered, or 150 once levelReached passes 150. For
	/// example, levelReached 12 gives levels 1..11.
	/// </summary>
	public void RefreshCups()
	{
		int numLv;
		int posLv;
		
		if(pS.levelReached > numLevels) numLv = numLevels; else numLv = pS.levelReached -1;
		
		// friendDisplayObject[0] is the player's own picture, so a count of 1 means only the
		// player.
		if(fM.numFBfriends == 1) //ie no friends
		{
			for(int l = 1; l < numLv; l++)
							{
								levelDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(false);
							}
			
			          for(int l = 1; l <= 30; l++)
                           {
								geniusDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(false);
							}		
		}
		else	
		{
	       // A cup is shown only when friends have played the level and PositionOnLevel returns a
	       // place from 1 to 3.
	       for(int l = 1; l <= numLv; l++)
           {
				if(fM.NumFriendsPlayedLevel(l) == 0) levelDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(false);
				else 
				{
					posLv = fM.PositionOnLevel(l,0); //0 means not discounting level
				    if(posLv > 0 && posLv < 4)
					{
						levelDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(true);
						levelDisplayObject[l].transform.FindChild("Position").GetComponent<Renderer>().material.mainTexture = position[posLv-1];
					}
					else
					{
						levelDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(false);
					}
				}
			}
			// Covers genius levels 1..30 with the same rule, using the exam counts and positions.
			for(int l = 1; l < numLevels/5 + 1; l++)
            {
				if(fM.NumFriendsPlayedExam(l) == 0) geniusDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(false);
				else 
				{

					posLv = fM.PositionOnExam(l,0); //0 means not discounting level
				    if(posLv > 0 && posLv < 4)
					{
						geniusDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(true);
						geniusDisplayObject[l].transform.FindChild("Position").GetComponent<Renderer>().material.mainTexture = position[posLv-1];
					}
					else
					{
						geniusDisplayObject[l].transform.FindChild("Position").gameObject.SetActive(false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshes a single cup after a replay that did not change the grade. A positive levNum is a
	/// level and a negative one a genius level. The cup hides when no friend has played or the
	/// player's stored score is 0 or less. Otherwise a place of 1..3 is shown with a 1.5× punch
	/// lasting one second.
	/// </summary>
	private void RefreshCup(int levNum)
	{
		GameObject cu;
		int pos;
		
		if(levNum > 0)
		{
			cu = levelDisplayObject[levNum].transform.FindChild("Position").gameObject;
			if(fM.NumFriendsPlayedLevel(levNum) == 0 || pS.scoresPerLevel[levNum] <= 0)
			{
				cu.SetActive(false);
				return;
			}

			pos = fM.PositionOnLevel(levNum, 0); //0 IS FOR ALL/DON'T REMOVE	
		}
		else
		{
			cu = geniusDisplayObject[(levNum *-1)].transform.FindChild("Position").gameObject;
            if(fM.NumFriendsPlayedExam((levNum *-1)) == 0 || pS.scoresPerExam[(levNum *-1)] <= 0)
			{
				cu.SetActive(false);
				return;
			}

			pos = fM.PositionOnExam((levNum * -1), 0); //0 IS FOR ALL/DON'T REMOVE	
		}

		if(pos > 0 && pos < 4)
		{
			cu.SetActive(true);
			cu.GetComponent<Renderer>().material.mainTexture = position[pos-1];
			iTween.PunchScale(cu, iTween.Hash("x", cu.transform.localScale.x * 1.5f, "y", cu.transform.localScale.y * 1.5f, "time", 1));
		}
		else
		{
			cu.SetActive(false);
		}	
	}
	
	/// <summary>
	/// Shrinks to zero, over 0.25 s, every friend picture whose friendLevelReached equals levNum.
	/// Index 0 is skipped because it is the player. Genius and zero levels are ignored, since
	/// friends are only placed on positive levels.
	/// </summary>
	private void HideFriendsOnLevel(int levNum)
	{
		if(levNum <= 0) return;
			
		if(fM.friendDataExists) 
		{
			for(int n = 1; n < fM.numFBfriends; n++)
            {
               if(fM.friendLevelReached[n] == levNum) LeanTween.scale(fM.friendDisplayObject[n], new Vector3(0, 0, 1), 0.25f);
			}
		}
	}
	
	/// <summary>
	/// Grows the friend pictures on levNum back to levelWidth / 2.4 and reports whether any exist.
	/// Callers use the result to wait 0.25 s only when something actually animated.
	/// </summary>
	private bool ShowFriendsOnLevel(int levNum)
	{
		int n;
		bool showingFriends = false;
		
		Vector3 newScale;
		
		if(levNum <= 0) return false;
		 
		newScale = new Vector3(levelWidth/1.2f/2.0f, levelWidth/1.2f/2.0f, 1.0f);
			
			if(fM.friendDataExists) 
			{
		        for(n = 1; n < fM.numFBfriends; n++)
                {
                  if(fM.friendLevelReached[n] == levNum) 
				   {
					   showingFriends = true;
					   LeanTween.scale(fM.friendDisplayObject[n], newScale, 0.25f); 
				   }
				}
			
			}
		
		return showingFriends;
	}
	         
	
	/// <summary>
	/// Lays out all profile pictures. Every frame is reset to square with its score, name and cup
	/// hidden. The player's picture (index 0) pulses on its frontier tile. Each friend is placed on
	/// the level in friendLevelReached. Pictures are positioned immediately, not tweened, so this
	/// can be rerun whenever friend data changes.
	/// </summary>
	public void PlaceFriendsOnWall()
	{
		int n;
		int j;
        int numFriends;
		int count;
		
		//FRIENDS PHOTO
		for(n = 0; n < fM.numFBfriends; n++)
        {
			fM.friendDisplayObject[n].transform.FindChild("Score").gameObject.SetActive(false);
			fM.friendDisplayObject[n].transform.FindChild("Name").gameObject.SetActive(false);
			fM.friendDisplayObject[n].transform.FindChild("Cup").gameObject.SetActive(false);
			fM.SetFriendFrame(n, FriendsManager.FrameSquare);
		}
		
        // The player picture is 0.65 × levelWidth / 1.2, and it pulses up to 1.35 times that.
        playerPicWidth = (levelWidth/1.2f)*0.65f;
		int offSetLev = 0;

		// When a new level has just been reached, the picture starts on the previous tile and
		// UnlockNextLevel moves it up later. Example: with levelReached 13 it first sits on level
		// 12.
		if(nG.newLevelReached) offSetLev = 1;
		
		// Cancels the earlier ping-pong tween before resetting the scale, so the new pulse starts
		// from the base size.
		LeanTween.cancel(fM.friendDisplayObject[0]);
		fM.friendDisplayObject[0].transform.localScale = new Vector3(playerPicWidth, playerPicWidth, 1.0f);	
		
		// Past the last level, the picture is parked 1.5 levelHeight above level 150 in the middle
		// of the wall.
		if(pS.levelReached > numLevels && !nG.newLevelReached) fM.friendDisplayObject[0].transform.position 
			        = new Vector3(0, levelDisplayObject[150].transform.position.y + levelHeight * 1.5f, PlayerPicZ);
		else fM.friendDisplayObject[0].transform.position 
			        = new Vector3(levelDisplayObject[pS.levelReached - offSetLev].transform.position.x, 
			                      levelDisplayObject[pS.levelReached - offSetLev].transform.position.y - levelHeight/8.0f,
			                      PlayerPicZ);
		
		LeanTween.scale(fM.friendDisplayObject[0], new Vector3(playerPicWidth * 1.35f, playerPicWidth * 1.35f, 1.0f), 1.0f).setLoopPingPong();
		
		if(fM.friendDataExists)
		{
			// For each level, NumFriendsOnLevel decides the layout and a scan over all friends
			// finds those whose friendLevelReached matches.
			for(n = 1; n <= numLevels; n++)
			{
				numFriends = fM.NumFriendsOnLevel(n);
				float friendPicSize = (levelWidth/1.2f)/2.2f;
				float friendX;
				float friendY;
				// Friend pictures sit in the tile's upper right: a quarter of levelWidth right of
				// centre and a third of tileHeight up. Their size is levelWidth / 1.2 / 2.2.
				friendX = levelDisplayObject[n].transform.position.x + levelWidth/4.0f;
				
				friendY = levelDisplayObject[n].transform.position.y + tileHeight/3;
				if(numFriends == 1)
				{
					for(j = 1; j < fM.numFBfriends; j++)
					{
						if(fM.friendLevelReached[j] == n)
						{
							fM.friendDisplayObject[j].transform.position = new Vector3(friendX, friendY, FriendPicZ);

						    fM.friendDisplayObject[j].transform.localScale = new Vector3(friendPicSize, friendPicSize, 1.0f);
							
							FriendPicController p = fM.friendDisplayObject[j].transform.FindChild("Frame").GetComponent<FriendPicController>();
							p.single = true;
							p.expanded = false;
							p.friendNum = j;
							p.myWidth = friendPicSize;
						}
					}
				}
				// With two or more friends, the first is nudged left by a sixth of its size at z
				// 7, and every later one is drawn a sixth right at z 7.2 (second) or 7.4 (rest),
				// so they overlap into a stack. The single flag on FriendPicController is false
				// for these.
				if(numFriends > 1)
				{
					j = 1;
					count = 0;
					for(j = 1; j < fM.numFBfriends; j++)
					{
						if(fM.friendLevelReached[j] == n)
						{
							if(count == 0) fM.friendDisplayObject[j].transform.position = new Vector3(friendX - friendPicSize/6.0f, friendY, FriendPicZ);
							else if (count == 1) fM.friendDisplayObject[j].transform.position = new Vector3(friendX - friendPicSize/6.0f + friendPicSize/3.0f, friendY, 7.2f);
							else  fM.friendDisplayObject[j].transform.position = new Vector3(friendX - friendPicSize/6.0f + friendPicSize/3.0f, friendY, 7.4f);
							 
						    fM.friendDisplayObject[j].transform.localScale = new Vector3(friendPicSize, friendPicSize, 1.0f);
							
							FriendPicController p = fM.friendDisplayObject[j].transform.FindChild("Frame").GetComponent<FriendPicController>();
							p.single = false;
							p.expanded = false;
							p.friendNum = j;
							p.myWidth = friendPicSize;
							
							count++;
						}
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Places friends, records whether friend data was used, then scrolls to the level being
	/// returned from. currentLevel values of 0, 100000 and 200000 keep the cameraPos from
	/// BringCameraToCurrentLevel. A positive value centres on its level tile, and a negative value
	/// centres on its genius tile. Scroll clamps the result.
	/// </summary>
	public void DisplayWall()
	{
		PlaceFriendsOnWall();
		
		if (fM.friendDataExists) friendsDisplayed = true;
		else friendsDisplayed = false;
		
		float scrollY;
		
		if(nG.currentLevel == 100000 || nG.currentLevel == 200000 || nG.currentLevel == 0) scrollY = cameraPos.y;
		else if(nG.currentLevel > 0 ) scrollY = levelDisplayObject[nG.currentLevel].transform.position.y;
		else scrollY = geniusDisplayObject[(nG.currentLevel * -1)].transform.position.y;
		
		Scroll(scrollY);
		sE.PositionWipe(Camera.main.transform.position.y);
	}
	
	/*
	 * 
	 * when a level has been won announce any additional reward
	 * 
	 * 
	 */
	
	public IEnumerator AnnounceSectionComplete(int levNum)
	{

		// Only a level that is a multiple of 15 closes a section, and any other level ends the
		// coroutine at once. secNum is zero-based: level 45 gives 2, which is CAPTURING. The
		// coroutine waits while m.response is 0, plays the reward claimer, and only then adds the
		// coins and refreshes the info bar.
		if(levNum % 15 == 0)
		{
						sE.DarkenScreen();
						sM.PlayEffect(SoundManager.SectionComplete);
						int secNum = (levNum / 15) - 1;
						int reward = ((Economy) FindObjectOfType(typeof(Economy))).GetSectionCoins(secNum);
					
						Messenger m = new Messenger();
						RewardClaimer rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));
						m.Alert("SECTION REWARD", 
									    "Congratulations!\n\n<size=85>" + wallSectionName[secNum] + "</size>" + "\nis completed\n\nYou have earned\n" + 
								reward.ToString() + " coins", rC.GetCoinImage(reward));
					
						while(m.response == 0) yield return null;
						
						yield return StartCoroutine(rC.ActivateRewardClaimer(reward, RewardClaimer.Coins)); //awards cash animation effects
						pS.AddCoins(reward);
						((InfoBar)FindObjectOfType(typeof(InfoBar))).RefreshCoins();
				
						sE.LightenScreen();
						}
	}
	
	
	/// <summary>
	/// levNum is the positive genius number. Both paths wait while m.response is 0. If unlocked,
	/// the tile pulses and its row highlights, the rating passes through "NOTWON" (lock icon) to
	/// "UNLOCKED", and a response of 1 selects the genius level to play next. If merely reached,
	/// "NOTWON" is stored. Either way UpgradeLevel then redraws the tile from the stored rating.
	/// </summary>
	public IEnumerator AnnounceGeniusLevel(int levNum, bool unlocked)
	{
		
			Messenger m = new Messenger();
			sE.DarkenScreen();

			if(unlocked)
			{
				m.Choice("GENIUS UNLOCKED", 
									    "CONGRATULATIONS!\n\nA new GENIUS LEVEL\nis now available", "Play Next", 
										challengeStatus[Unlocked]);
			}
			else
			{
				m.Alert("GENIUS REACHED",
				        			"You've reached a\nGENIUS LEVEL !!\n\nUnlock it with a row of A+",
									challengeStatus[0]);
			}
			
			while(m.response == 0) yield return null;
			
			sE.LightenScreen();
			
			if(unlocked) 
			{
				LeanTween.scale(geniusDisplayObject[levNum], geniusDisplayObject[levNum].transform.localScale * 1.25f, 0.5f).setRepeat(-1).setLoopPingPong();
				StartGeniusWinHighlight(levNum);
				// Stores "NOTWON" and redraws so the rocking lock shows for the 2 seconds before
				// the unlock is stored and flipped in.
				pS.UpdatePlayerScore((levNum * -1), -1, "NOTWON");
				SetWallChallenge(levNum);
	  	        sM.PlayEffect(SoundManager.UnlockGenius);
				yield return new WaitForSeconds(2.0f);
				LeanTween.cancel(geniusDisplayObject[levNum]);
			}
			else
			{
				sM.PlayEffect(SoundManager.ReachGenius);
				yield return new WaitForSeconds(0.25f);
			}
			
			if(unlocked)
			{
				// Started without waiting, so the five tiles settle one by one while the flip
				// runs.
				base.StartCoroutine(StopGeniusWinHighlight(levNum));
				pS.UpdatePlayerScore((levNum * -1), -1, "UNLOCKED");
				if (m.response == 1) nG.levelSelected = (levNum * -1);
			}
			else pS.UpdatePlayerScore((levNum * -1), -1, "NOTWON");
			
			yield return StartCoroutine(UpgradeLevel(levNum *-1));
			// Pulls the tile 1 unit toward the camera so the punch draws over its neighbours. The
			// moveLocalZ target adds 1 back to this already shifted z, restoring the original
			// depth 1.6 s later, just after the 1.5 s punch.
			geniusDisplayObject[levNum].transform.position = new Vector3(geniusDisplayObject[levNum].transform.position.x,
			                                                             geniusDisplayObject[levNum].transform.position.y,
																		 geniusDisplayObject[levNum].transform.position.z - 1.0f);
			
			iTween.PunchScale(geniusDisplayObject[levNum], iTween.Hash("x", levelHeight * 2.0f, "y", levelHeight * 2.0f, "time", 1.5f));
			LeanTween.moveLocalZ(geniusDisplayObject[levNum] , geniusDisplayObject[levNum].transform.position.z + 1.0f, 0.1f).setDelay(1.6f);
			yield return new WaitForSeconds(0.75f);
					
	}
	
	
	/// <summary>
	/// Captures title and rank, lets pS.UpdateStatus recompute them, and shows a promotion only if
	/// either changed. Both alerts may go to the same Messenger. The wording changes when the A+
	/// count or genius A+ count is exactly 1.
	/// </summary>
	IEnumerator AnnounceNewStatus()
	{
		int currentTitle = pS.playerTitle;
		int currentRank  = pS.playerRank;
		
		pS.UpdateStatus();

		if(currentTitle != pS.playerTitle || currentRank != pS.playerRank)
		{
			sE.DarkenScreen();
			
			sM.PlayEffect(SoundManager.NewStatus);
			
			Messenger m = new Messenger();
			if(currentTitle != pS.playerTitle)
			{
				if(pS.numAPlus() == 1) m.Alert("PROMOTION", 
				                               "CONGRATULATIONS !!\n\nYou have an A+ grade\nand earned the title of\n\n<size=85>'" + pS.titleName[pS.playerTitle] + "</size>'",
																									  promotionTitleIcon);
				else m.Alert("PROMOTION", "<size=65>CONGRATULATIONS !!</size>\n\nYou now have " + pS.numAPlus() + " A+ grades\nand earned the title of\n\n<size=85>'" + pS.titleName[pS.playerTitle] + "</size>'",
				                                                                                promotionTitleIcon);
			}
			if(currentRank != pS.playerRank)
			{
				if(pS.numSpecialAPlus() == 1) m.Alert("PROMOTION", "<size=65>CONGRATULATIONS !!</size>\n\nYour first GENIUS A+\nYou earn the rank of\n\n<size=85>'" + pS.rankName[pS.playerRank] + "'</size>",
				                                                                                   promotionRankIcon);
				else m.Alert("PROMOTION", "<size=65>CONGRATULATIONS !!</size>\n\nYou have " + pS.numSpecialAPlus() + " GENIUS A+\nand earned the rank of\n\n<size=85>'" + pS.rankName[pS.playerRank] + "'</size>",
				                                                                             promotionRankIcon);
			}
			
			while(m.response == 0) yield return null;
			
			sE.LightenScreen();
			
			iB.RefreshStatus();
			
			yield return new WaitForSeconds(0.3f);
		}
	}
	
	/// <summary>
	/// Past level 150, the player picture only moves above the top tile. Otherwise the new level is
	/// stored as "NOTWON" first, so the redraw in UpgradeLevel goes through the rating branch of
	/// SetWallLevel instead of not reached. The level's friends are hidden while the player picture
	/// slides in over 1 s. After the flip the picture pulses at 1.25× and the friends reappear.
	/// </summary>
	public IEnumerator UnlockNextLevel()
	{
		if(pS.levelReached > 150)
		{
			sM.PlayEffect(SoundManager.NewLevel);
			LeanTween.move(fM.friendDisplayObject[0], new Vector3(
				       0, 
				       levelDisplayObject[150].transform.position.y + levelHeight * 1.5f,
				       PlayerPicZ), 1.0f).setEase(LeanTweenType.easeOutQuad);
			yield return new WaitForSeconds(1.0f);
		}
		else
		{
			pS.ratingPerLevel[pS.levelReached] = "NOTWON";
			HideFriendsOnLevel (pS.levelReached);
			sM.PlayEffect(SoundManager.NewLevel);
			LeanTween.move(fM.friendDisplayObject[0],new Vector3(levelDisplayObject[pS.levelReached].transform.position.x, 
				                                  levelDisplayObject[pS.levelReached].transform.position.y - levelHeight/8.0f,
				                                  PlayerPicZ), 1.0f).setEase(LeanTweenType.easeOutQuad);
			yield return StartCoroutine(UpgradeLevel(pS.levelReached));
			LeanTween.scale(fM.friendDisplayObject[0], new Vector3(playerPicWidth * 1.25f, playerPicWidth * 1.25f, 1.0f), 1.0f).setLoopPingPong();
			if(ShowFriendsOnLevel(pS.levelReached)) yield return new WaitForSeconds(0.25f);
		}
	}
	
	/// <summary>
	/// Flips a tile in two halves. First it shrinks to zero while turning one full turn in 0.5 s.
	/// It is redrawn while invisible, then grows back to its normal size while turning back over
	/// 0.75 s. The wait totals 1.3 s. A positive levNum is a level and a negative one a genius
	/// level.
	/// </summary>
	public IEnumerator UpgradeLevel(int levNum)
	{		
		sM.PlayEffect(SoundManager.FinishLevel);
		
	 	if(levNum > 0)
		{
             LeanTween.scale(levelDisplayObject[levNum], new Vector3(0.0f, 0.0f, levelDisplayObject[levNum].transform.localScale.z), 0.5f);
  	         iTween.RotateBy(levelDisplayObject[levNum], iTween.Hash("z", 1,"time", 0.5f, "easetype", iTween.EaseType.easeOutQuad));		
			
			yield return new WaitForSeconds(0.5f);
			
			SetWallLevel(levNum);
			LeanTween.scale(levelDisplayObject[levNum], new Vector3(levelWidth, levelHeight, levelDisplayObject[levNum].transform.localScale.z), 0.75f);
  	       iTween.RotateBy(levelDisplayObject[levNum], iTween.Hash("z", -1,"time", 0.75f, "easetype", iTween.EaseType.easeOutQuad));		
			
			yield return new WaitForSeconds(0.8f);
		}
		else
		{
			int geniusLev = levNum * -1;
			LeanTween.scale(geniusDisplayObject[geniusLev], new Vector3(0.0f, 0.0f, geniusDisplayObject[geniusLev].transform.localScale.z), 0.5f);
  	       iTween.RotateBy(geniusDisplayObject[geniusLev], iTween.Hash("z", 1,"time", 0.5f, "easetype", iTween.EaseType.easeOutQuad));		
			
			yield return new WaitForSeconds(0.5f);
			
			SetWallChallenge(geniusLev);
			LeanTween.scale(geniusDisplayObject[geniusLev], new Vector3(levelHeight, levelHeight, geniusDisplayObject[geniusLev].transform.localScale.z), 0.75f);
  	        iTween.RotateBy(geniusDisplayObject[geniusLev], iTween.Hash("z", -1,"time", 0.75f, "easetype", iTween.EaseType.easeOutQuad));		
			
			yield return new WaitForSeconds(0.8f);
			
		}
	}
	
	/// <summary>
	/// Called after a level is played. If the stored rating differs from the grade BuildWall drew,
	/// the tile is flipped and punched. If only the friend ranking changed, just the cup is
	/// refreshed. Every path then waits a frame and runs AnnounceNewStatus.
	/// </summary>
	public IEnumerator UpdateWall(int currentLevel)
	{
		if(currentLevel < 0) //GENIUS LEVEL
		{
		        if(gM.previousGradeOnWall != pS.ratingPerExam[(currentLevel * -1)])
			    {
					
					yield return StartCoroutine(UpgradeLevel(currentLevel));

					iTween.PunchScale(geniusDisplayObject[(currentLevel * -1)], iTween.Hash("x", levelWidth * 1.25f, "y", levelHeight * 1.25f, "time", 1));						

					yield return new WaitForSeconds(1);	
				}
		        else if(gM.previousPosition != fM.PositionOnExam((currentLevel *-1), 0))
				{
					RefreshCup(currentLevel);
				}
		}
		else
		{
		        if(gM.previousGradeOnWall != pS.ratingPerLevel[currentLevel])
			    {	

					
					// True when the played level is the one the player picture sits on. After a
					// new level is reached, the played level is levelReached - 1 (play 12, reach
					// 13); otherwise it is levelReached itself. The picture then lifts by one
					// levelHeight while the tile flips.
					if((nG.newLevelReached == true && currentLevel == pS.levelReached - 1)
		          		|| (nG.newLevelReached == false && currentLevel == pS.levelReached) )
					{
						LeanTween.cancel(fM.friendDisplayObject[0]);
						LeanTween.moveLocalY(fM.friendDisplayObject[0], 
						                     fM.friendDisplayObject[0].transform.position.y + levelHeight,
											  1.0f).setEase(LeanTweenType.easeOutQuad);
					}
					
					HideFriendsOnLevel(currentLevel);
				
					yield return StartCoroutine(UpgradeLevel(currentLevel));
					// The same depth trick as for genius tiles, but only 0.05 units, keeps the
					// punched tile in front of its row.
					levelDisplayObject[currentLevel].transform.position = new Vector3(levelDisplayObject[currentLevel].transform.position.x,
			                                                             levelDisplayObject[currentLevel].transform.position.y,
																		 levelDisplayObject[currentLevel].transform.position.z - 0.05f);
			
			        iTween.PunchScale(levelDisplayObject[currentLevel], iTween.Hash("x", levelWidth * 2.0f, "y", levelHeight * 2.0f, "time", 1.5f));
			        LeanTween.moveLocalZ(levelDisplayObject[currentLevel] , levelDisplayObject[currentLevel].transform.position.z + 0.05f, 0.1f).setDelay(1.6f);
		            yield return new WaitForSeconds(1.25f);
					
		            // Integer division maps a level to its genius number: level 13 gives ((13 - 1)
		            // / 5) + 1 = 3.
		            if(RowOfAPlus(currentLevel))
					     yield return StartCoroutine(AnnounceGeniusLevel(((currentLevel-1)/5)+1, true));
					
					if(ShowFriendsOnLevel(currentLevel)) yield return new WaitForSeconds(0.25f);
				}
				else if(gM.previousPosition != fM.PositionOnLevel(currentLevel, 0))
				{
					RefreshCup(currentLevel);
				}
		}
		
		yield return null;
		yield return StartCoroutine(AnnounceNewStatus());
	}
	//assumes a redrawn wall situation reflects new ratings for each of the 5 levels
	bool RowOfAPlus(int levNum)
	{
		int n;
		// Integer division finds the start of the row of five: levNum 13 gives ((12) / 5) × 5 + 1
		// = 11, then levels 11..15 are checked. Any rating other than exactly "A+" fails.
		int firstLevel = ((levNum - 1)/5)*5 + 1;
		for(n = firstLevel; n <= firstLevel + 4; n++)
		{
			if(pS.ratingPerLevel[n] != "A+") return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Ripples the five levels of a genius row. Each shrinks to half size, grows to 1.25×, then
	/// returns, with a 0.1 s stagger. The coroutine waits only 0.75 s, while the last tile's tweens
	/// finish at about 1.15 s.
	/// </summary>
	IEnumerator HighlightExamUnlocked(int exam)
	{
		int n;
		int firstLevel = ((exam - 1) * 5) + 1;
		
		Vector3 origScale = levelDisplayObject[firstLevel].transform.localScale;
		Vector3 largeScale = origScale;
		Vector3 smallScale = origScale;
		largeScale.x *= 1.25f; largeScale.y *= 1.25f;
		smallScale.x *= 0.5f; smallScale.y *= 0.5f;
		
		float ripple = 0.0f;
		for(n = firstLevel; n < firstLevel + 5; n++)
		{
			LeanTween.scale(levelDisplayObject[n], smallScale, 0.25f).setEase(LeanTweenType.easeOutQuad).setDelay(ripple);		
			LeanTween.scale(levelDisplayObject[n], largeScale, 0.25f).setDelay(0.25f + ripple);		
            LeanTween.scale(levelDisplayObject[n], origScale, 0.25f).setDelay(0.50f + ripple);
			ripple = ripple + 0.1f;		
		}
		
		yield return new WaitForSeconds(0.75f);		
	}
	

	
	/// <summary>
	/// Starts an endless ping-pong between 0.85× and 1.15× on each of the row's five tiles,
	/// staggered by 0.1 s. It keeps running until StopGeniusWinHighlight cancels those tiles'
	/// tweens.
	/// </summary>
	void StartGeniusWinHighlight(int exam)
	{
		int n;
		
		int range;
		
		int firstLevel = ((exam - 1) * 5) + 1; //for Genius 30 START LEVEL = 146
		
		Vector3 largeScale;
		Vector3 origScale = levelDisplayObject[firstLevel].transform.localScale;
		Vector3 smallScale;
		largeScale = origScale;
		smallScale = origScale;
		
		largeScale.x *= 1.15f; largeScale.y *= 1.15f;
		smallScale.x *= 0.85f; smallScale.y *= 0.85f;

		float ripple = 0.0f;
		range = firstLevel + 5;
		for(n = firstLevel; n < range; n++)
        {	
	          LeanTween.scale(levelDisplayObject[n], smallScale, 0.5f).setEase(LeanTweenType.easeOutQuad).setDelay(ripple);		
		      LeanTween.scale(levelDisplayObject[n], largeScale, 0.5f).setDelay(0.5f + ripple).setLoopPingPong();		
		      ripple = ripple + 0.1f;		
	    }
	}
	
	IEnumerator StopGeniusWinHighlight(int exam)
	{
		
		int firstLevel = ((exam - 1) * 5) + 1; //for Genius 30 START LEVEL = 146
		int range  = firstLevel + 5;
		for(int n = firstLevel; n < range; n++)
        {
			LeanTween.cancel(levelDisplayObject[n]);
			// Restores the standard tile size instead of a saved one, because the ping-pong has
			// changed the current scale. One tile settles every 0.25 s, so all five take 1.25 s.
			LeanTween.scale(levelDisplayObject[n], new Vector3(levelWidth, levelHeight, 1.0f), 0.25f).setEase(LeanTweenType.easeOutQuad);
			yield return new WaitForSeconds(0.25f);
		}    
	}

	/// <summary>
	/// Chooses the level to centre on: currentLevel 0 gives level 1, 100000 or 200000 give
	/// levelReached, and otherwise currentLevel itself, negative for a genius tile. Past level 150
	/// the camera goes to the top. A tile lower than 40% of the world height keeps the camera at 0.
	/// With worldHeight 16, any tile with y below 6.4 gives camera Y 0. Other tiles are centred,
	/// capped at cameraMaxPos.
	/// </summary>
	void BringCameraToCurrentLevel()
	{
		int camTargetLev;
		if(nG.currentLevel == 0) camTargetLev = 1;
		else if(nG.currentLevel == 100000 || nG.currentLevel == 200000) camTargetLev = pS.levelReached;
		else camTargetLev = nG.currentLevel;

		if(camTargetLev > numLevels)
		{
			cameraPos = new Vector3(0.0f, cameraMaxPos, Camera.main.transform.position.z);
		}
		else if(camTargetLev > 0)
		{
			if(levelDisplayObject[camTargetLev].transform.position.y < wC.worldHeight/2.0f * .8f)
			{
				cameraPos = new Vector3(0, 0, Camera.main.transform.position.z);
			}
			else
			{
		         
			     if(levelDisplayObject[camTargetLev].transform.position.y > cameraMaxPos)
		            cameraPos = new Vector3(0, cameraMaxPos, Camera.main.transform.position.z);
				else	 
		            cameraPos = new Vector3(0, levelDisplayObject[camTargetLev].transform.position.y, Camera.main.transform.position.z);
			}
				
		}
		else 
		{
			if(geniusDisplayObject[camTargetLev * -1].transform.position.y < wC.worldHeight/2.0f * .8f)
			{
				cameraPos = new Vector3(0, 0, Camera.main.transform.position.z);
			}
			else
			{
		         
			     if(geniusDisplayObject[camTargetLev * -1].transform.position.y > cameraMaxPos)
		           cameraPos = new Vector3(0, cameraMaxPos, Camera.main.transform.position.z);
				else	 
		           cameraPos = new Vector3(0, geniusDisplayObject[camTargetLev * -1].transform.position.y, Camera.main.transform.position.z);
			}
		}
	}
	
	//SCROLL WALL STUFF

		
	public void AllowScrolling()
	{
		// Clears both flags so a touch already in progress when scrolling is enabled is not
		// treated as a drag or fling.
		amDragging = false;
		amScrolling = false;
		canBeScrolled = true;
	}
	
	public void DisAllowScrolling()
	{
		// Turning scrolling off also drops any drag or fling state, so Update's inertia branch
		// stops moving the camera.
		canBeScrolled = false;
		amDragging = false;
		amScrolling = false;
	}
	
	void Scroll(float newYPos)
	{
		// Clamps to 0..cameraMaxPos. Camera, backdrop and status bar move at once, and the tabs
		// are told to follow.
		if(newYPos > cameraMaxPos) newYPos = cameraMaxPos;
		if(newYPos < 0) newYPos = 0;		
		
		cameraPos.y = newYPos;
		
		statusBarPos.y = newYPos + statusBarYOffset;
		customPlayPos.y = newYPos + customPlayYOffset;
		backdropPos.y = newYPos;
		
		Camera.main.transform.position = cameraPos;
		backdropDisplayObject.transform.position = backdropPos;
		statusBarDisplayObject.transform.position = statusBarPos;
		
		tbM.ScrollTabs();
	}
	
	void Scroll(float newYPos, float time)
	{
		// The timed version tweens the objects, but sets cameraPos to the target straight away so
		// a later drag starts from where the camera will end.
		if(newYPos > cameraMaxPos) newYPos = cameraMaxPos;
		if(newYPos < 0) newYPos = 0;		
		
		cameraPos.y = newYPos;
		
		backdropPos.y = newYPos;
		statusBarPos.y = newYPos + statusBarYOffset;
		
		LeanTween.moveY(Camera.main.gameObject, cameraPos.y, time);
		LeanTween.moveY(backdropDisplayObject, cameraPos.y, time);
		LeanTween.moveY(statusBarDisplayObject, statusBarPos.y, time);
		
		tbM.ScrollTabs(newYPos, time);
	}
	
	public void FreezeScroll()
	{
		// Stops a running fling. A drag in progress is not cancelled, because amDragging is left
		// as it is.
		lastDeltaY = lastDeltaTime = 0.0F;
		scrollVelocity = 0.0f;
		amScrolling = false;
	}

	private void Update()
    {

		Touch t;
		Ray ray;
		RaycastHit hit;
		Vector3 wp = new Vector3();
				
		// The wall reacts only while nG.inputHandledBy is 1. Any other value skips friend syncing
		// and all touch handling.
		if(nG.inputHandledBy != 1) return;
		
		
		// Keeps friend pictures in line with the friend data. When the data appears or disappears,
		// pictures are laid out again and cups recomputed, once per change.
		if(fM.friendDataExists && !friendsDisplayed) 
		{
			PlaceFriendsOnWall();
			friendsDisplayed = true;
			RefreshCups();
		}
		if(friendsDisplayed && !fM.friendDataExists) 
		{
			PlaceFriendsOnWall();
			friendsDisplayed = false;
			RefreshCups();
		}
		
		// Converts screen pixels into world units, with a gain of 2.5. Example: worldHeight 16 on
		// a 1600-pixel screen gives 0.025 world units per pixel.
		float scrollVsPosRatio = 2.5f * (wC.worldHeight/Screen.height);
				
        if(Input.touchCount == 1)
        {    t = Input.GetTouch(0);
		 
            if (t.phase == TouchPhase.Moved && canBeScrolled) 
            {                 // scrolling
				// Moves of 5 pixels or less count as jitter, so a slightly shaky tap still reaches
				// the tap branch at finger up.
				if(t.deltaPosition.y > 5.0f || t.deltaPosition.y < -5.0f) amDragging = true; //some movement more than jitter?
				
				lastDeltaY = t.deltaPosition.y;
				// Subtracting the delta makes the wall follow the finger: dragging up lowers the
				// camera.
				cameraPos.y = cameraPos.y - t.deltaPosition.y * scrollVsPosRatio;
			  
				if(cameraPos.y > cameraMaxPos) cameraPos.y = cameraMaxPos;
				if(cameraPos.y < 0) cameraPos.y = 0;
				
				Scroll (cameraPos.y);
            }
            else if (t.phase == TouchPhase.Ended)                 // FINGER UP
            {   
				// A touch that never dragged is a tap. It first stops any running fling, then
				// raycasts from the touch point along +z and sends OnTap to whatever collider it
				// hits.
				if(!amDragging)
				{
					if(amScrolling && canBeScrolled) 
					{
						 scrollVelocity = 0.0f; //stop fling scrolling
					     amScrolling = false;
					}
					
					wp = Camera.main.ScreenToWorldPoint(new Vector3(t.position.x,
					                                                t.position.y,
																	Camera.main.nearClipPlane));
					ray = new Ray(wp, new Vector3(0,0,1));
					
					if (Physics.Raycast( ray, out hit )) 
					{
						hit.collider.SendMessage("OnTap", SendMessageOptions.DontRequireReceiver);
					}
					
				}
				else if(canBeScrolled)
				{
						// No fling starts when the drag ended at either clamp edge.
						if(cameraPos.y == 0 || cameraPos.y == cameraMaxPos) amDragging = false; 
						else
						{
							lastDeltaTime = t.deltaTime;
					        // A floor of 0.01 s keeps a very short last frame from producing a
					        // huge velocity.
					        if(lastDeltaTime < 0.01f) lastDeltaTime = 0.01f;
							
							// Example: lastDeltaY 20 px with a ratio of 0.025 and deltaTime 0.016
							// gives 0.5 / 0.016 = 31.25, truncated to 31 units per second. A fling
							// under 1 unit per second truncates to 0 and no inertia runs.
							scrollVelocity = (int)(lastDeltaY * scrollVsPosRatio / lastDeltaTime);
							timeTouchPhaseEnded = Time.time;      // for animating velocity defined above
							amDragging = false;
							amScrolling = true;
							lastDeltaY = lastDeltaTime = 0.0F; // for computing and animating drag velocity
						}
				}
            }
		}
		else
        {
			
			// Without a touch, any nonzero scrollVelocity continues as inertia, eased from the
			// speed at finger up.
			if(scrollVelocity != 0.0f)
			{
				// slide the object according to the last finger drag speed

				float timeSinceTouchPhaseEnded = Time.time - timeTouchPhaseEnded;
			    float progress = timeSinceTouchPhaseEnded / inertiaDuration;
			    // Smoothstep easing: speed = v0 × (1 - p²(3 - 2p)). At p = 0.5 half the speed
			    // remains, and at p = 1 none does.
			    float velocity = scrollVelocity + (0 - scrollVelocity) * (progress * progress * (3 - 2 * progress));
				cameraPos.y = cameraPos.y - velocity * Time.deltaTime;
			      
				// Hitting either end reverses the velocity and caps its size at 2, so the wall
				// bounces back gently instead of stopping dead.
				if(cameraPos.y < 0.0f)
				{
					scrollVelocity = -scrollVelocity;
					if(scrollVelocity < -2.0f) scrollVelocity = -2.0f;
					cameraPos.y = 0.0f;
				}
				if(cameraPos.y > cameraMaxPos) 
				{
					scrollVelocity= -scrollVelocity;
					if(scrollVelocity > 2.0f) scrollVelocity = 2.0f;
					
					cameraPos.y = cameraMaxPos;
				}
				
				// inertiaDuration is 1, so the fling stops one second after the finger lifts,
				// whatever speed remains.
				if(progress >= inertiaDuration)
				{
					scrollVelocity = 0.0f;
					amScrolling = false;
				}
				
				Scroll(cameraPos.y);
			}					         
		}	
	}
	
	
}
