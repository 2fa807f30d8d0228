// The scene table: what the engine would load from the game's scene files and prefabs, which are
// not written. It lists the objects of the main scene and of "FrontEndAndroid" with the game
// scripts on them, the game scripts each Resources.Load prefab path carries and on which child,
// and the few local positions needed so that two tap targets do not lie on top of each other.
// Everything here is read from the code (file:line in the comments; "guess" where the code leaves
// it open). Children the code only looks up by name are left out: the engine stand-in makes them
// blank on first look-up, with a TextMesh, Renderer, ... on first ask.
//
// One rule is not in the rows: every object that carries a script with an OnTap method also gets a
// BoxCollider, because the taps reach scripts only through a ray that hits a collider
// (NumbersGameMain.cs:1844-1850, WallManager.cs:1563-1571, StatusPage.cs:379-385,
// FriendsPage.cs:517-520, StoreManager.cs:829-835).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Scene {

	// ---- the main scene: (object path, components) ----
	// Objects are made in this order. Their Awake runs once all of them are there
	// (Engine.LoadScene), and their Start in the same order before the first Update.
	static readonly (string path, Type[] components)[] MainScene = {
		// NumbersGameMain, GoalManager and FriendBar ask their own object for the Camera
		// (NumbersGameMain.cs:1844, GoalManager.cs:799, FriendBar.cs:290), and everything else
		// uses Camera.main, so they sit on the main camera.
		("Main Camera", new[] { typeof(Camera), typeof(NumbersGameMain), typeof(GoalManager), typeof(FriendBar) }),

		// Found with FindObjectOfType in NumbersGameMain.Awake (NumbersGameMain.cs:102-127).
		// One object each: TextManager moves and scales its own object to measure texts
		// (TextManager.cs:46-58), so it must not share one.
		("WorldCoords", new[] { typeof(WorldCoords) }),
		("ScreenEffects", new[] { typeof(ScreenEffects) }),
		("LevelManager", new[] { typeof(LevelManager) }),
		("LevelDisplayer", new[] { typeof(LevelDisplayer) }),
		("LevelPlayer", new[] { typeof(LevelPlayer) }),
		("PlayerStats", new[] { typeof(PlayerStats) }),
		("TextManager", new[] { typeof(TextManager) }),
		("Tutorial", new[] { typeof(Tutorial) }),
		("FriendsManager", new[] { typeof(FriendsManager) }),
		("PauseMenu", new[] { typeof(PauseMenu) }),
		("AttractMode", new[] { typeof(AttractMode) }),
		("GhostNumbers", new[] { typeof(GhostNumbers) }),
		("FacebookCallbacks", new[] { typeof(FacebookCallbacks) }),
		("RewardClaimer", new[] { typeof(RewardClaimer) }),
		("PowerOpManager", new[] { typeof(PowerOpManager) }),
		("ChallengeManager", new[] { typeof(ChallengeManager) }),
		("Highlighter", new[] { typeof(Highlighter) }),
		("Diploma", new[] { typeof(Diploma) }),
		("CustomFreeplay", new[] { typeof(CustomFreeplay) }),
		("CustomPerformance", new[] { typeof(CustomPerformance) }),
		("Purchaser", new[] { typeof(Purchaser) }),
		("Economy", new[] { typeof(Economy) }),
		("StoreManager", new[] { typeof(StoreManager) }),

		// Found with FindObjectOfType elsewhere: Training (GoalManager.cs:633, LevelDisplayer.cs:1090,
		// PauseMenu.cs:543), AdManager (NumbersGameMain.cs:869, ChallengeManager.cs:1093, WatchVideo.cs:49).
		("Training", new[] { typeof(Training) }),
		("AdManager", new[] { typeof(AdManager) }),

		// SoundManager plays on its own AudioSources: the last but one is the music channel and the
		// ones before it carry effects, so it needs at least three (SoundManager.cs:81-94).
		("SoundManager", new[] { typeof(SoundManager),
			typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource),
			typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource) }),
	};

	// ---- "FrontEndAndroid": loaded additively by NumbersGameMain.LoadWall (NumbersGameMain.cs:676)
	// and unloaded by UnloadWall (:691), which also destroys "Wall" (:693) ----
	static readonly (string path, Type[] components)[] FrontEnd = {
		// WallManager.Start finds these (WallManager.cs:118-122) and calls InitTabs, DisplayInfoBar,
		// DestroyStatusPage, DestroyFriendPage, DestroyOptionsPage on them (:209, :233, :258-260).
		// InitTabs needs TabManager.Start to have run (TabManager.cs:37-49), and the engine starts
		// the scripts in the order they are made, so "Wall" comes last (below).
		("TabManager", new[] { typeof(TabManager) }),
		("OptionsPage", new[] { typeof(OptionsPage) }),
		("StatusPage", new[] { typeof(StatusPage) }),
		("FriendsPage", new[] { typeof(FriendsPage) }),

		// The status bar: InfoBar works on its own children (InfoBar.cs:33-57); others reach it with
		// GameObject.Find("StatusBar") (WallManager.cs:235, InfoBar.cs:136). Its Options button sets
		// choiceMade 3, which MapScreen answers with the options page (NumbersGameMain.cs:893-896).
		("StatusBar", new[] { typeof(InfoBar) }),
		("StatusBar/Options", new[] { typeof(OptionsButton) }),
		// Under it the training banner (Training.cs:209-236), whose train button sets choiceMade 7
		// (the calendar, NumbersGameMain MapScreen), and the custom play sign that moves with it
		// (customPlayPos, WallManager.cs:97-98,1460), which sets 5 (the custom freeplay page).
		("StatusBar/TrainingBanner", new Type[0]),
		("StatusBar/TrainingBanner/ButtonTrain", new[] { typeof(LetsTrainButton) }),
		("StatusBar/CustomPlay", new[] { typeof(CustomPlayButton) }),

		// The options page's three panels, found by name in OptionsPage.Start (OptionsPage.cs:49-51).
		// OptionsConnect/Sounds/Music get the labels and textures that ToggleFacebook/ToggleSounds/
		// ToggleMusic set (OptionsPage.cs:99-143). The other buttons are not named in the code:
		// About and TutorialToggle use oP.buttonPressed and slide the panels (About.cs:24,
		// TutorialToggle.cs:23), RestorePurchases too (RestorePurchases.cs:23); OptionsQuitButton sets
		// choiceMade 4, which MapScreen answers by removing the page (NumbersGameMain.cs:900-903).
		// Middle is the child the panels are centred on (OptionsPage.cs:66).
		("OptionsBoxAndroid/Middle", new Type[0]),
		("OptionsBoxAndroid/OptionsConnect", new[] { typeof(ToggleFacebook) }),
		("OptionsBoxAndroid/OptionsSounds", new[] { typeof(ToggleSounds) }),
		("OptionsBoxAndroid/OptionsMusic", new[] { typeof(ToggleMusic) }),
		("OptionsBoxAndroid/OptionsTutorials", new[] { typeof(TutorialToggle) }),
		("OptionsBoxAndroid/OptionsAbout", new[] { typeof(About) }),
		("OptionsBoxAndroid/OptionsRestore", new[] { typeof(RestorePurchases) }),
		("OptionsBoxAndroid/OptionsClose", new[] { typeof(OptionsQuitButton) }),
		// OptionsTutorial1..9 are the tutorial buttons i (OptionsPage.cs:158-169); RunTutorial replays
		// its tutorialType (set below). The back button goes back to the options panel as the back key
		// does (NumbersGameMain.cs:1906): AboutBoxOK's ShowOptions (guess for the tutorials panel).
		("TutorialBox/OptionsTutorial1", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial2", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial3", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial4", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial5", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial6", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial7", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial8", new[] { typeof(RunTutorial) }),
		("TutorialBox/OptionsTutorial9", new[] { typeof(RunTutorial) }),
		("TutorialBox/TutorialsBack", new[] { typeof(AboutBoxOK) }),
		// The about panel: its Version text (OptionsPage.cs:67) and OK ("closes the about panel",
		// AboutBoxOK.cs:4-6).
		("AboutBox/AboutBoxOK", new[] { typeof(AboutBoxOK) }),

		// Plain objects of the front end that the pages find by name (no scripts), so that they go
		// with the scene: WallManager.cs:207,226; StatusPage.cs:70-156,198-316; FriendsPage.cs:139-158;
		// ChallengeManager.cs:720-737; StoreManager.cs:477-498.
		("Backdrop", new Type[0]),
		("MoreLevelsMessage", new Type[0]),
		("StatusHeader", new Type[0]),
		("StatusFooter", new Type[0]),
		("Ability", new Type[0]),
		("Rank", new Type[0]),
		("AbilityTarget1", new Type[0]),
		("AbilityTarget2", new Type[0]),
		("RankTarget1", new Type[0]),
		("RankTarget2", new Type[0]),
		("StatusA+", new Type[0]),
		("SpecialA+", new Type[0]),
		("ListBackdrop", new Type[0]),
		("CurrentAbility/Ripple", new Type[0]),
		("CurrentRank/Ripple", new Type[0]),
		("FriendPageBackground", new Type[0]),
		("StoreBackground", new Type[0]),

		// Found right after the load (NumbersGameMain.cs:682); "Wall" is the root UnloadWall destroys.
		("Wall", new[] { typeof(WallManager) }),
	};

	// ---- prefabs: (Resources.Load path, child path or "" for the root, components) ----
	static readonly (string prefab, string child, Type[] components)[] Prefabs = {
		// Level board and its controls: the code reads these scripts back with GetComponent
		// (LevelDisplayer.cs:504-507, :970, :1478; LevelPlayer.cs:171-183).
		("SquareEmpty", "", new[] { typeof(NumberController) }),
		("OPERATORS/Operator", "", new[] { typeof(OperatorController) }),
		("POWER OPS/PowerOp", "", new[] { typeof(PowerOpController) }),
		("Score", "", new[] { typeof(SuicideBomb) }),
		("Ribbon", "", new[] { typeof(SuicideBomb) }),
		// The challenge frames get ChallengeHighlighter from the code (LevelDisplayer.cs:314-320), so
		// only its collider is here.
		("SquareDone", "", new[] { typeof(BoxCollider) }),
		// RedoButton sets choiceMade 2 in a running level, which opens the redo offer
		// (RedoButton.cs:13,36; LevelPlayer.cs:409); PauseButton sets 3, which pauses (LevelPlayer.cs:377).
		("BUTTONS/Redo", "", new[] { typeof(RedoButton) }),
		("PAUSE/PauseButton", "", new[] { typeof(PauseButton) }),
		// The redo offer: 1 redoes, 2 cancels (LevelPlayer.cs:413-425).
		("OPERATORS/OfferRedo", "ButtonYes", new[] { typeof(ChooseYes) }),
		("OPERATORS/OfferRedo", "ButtonNo", new[] { typeof(ChooseNo) }),
		// The pause box (PauseMenu.cs:521): restart 1, quit 2, continue 3 (LevelPlayer.cs:392-400) and
		// the same sound/music buttons as the options page (PauseMenu.cs:563-595).
		("PAUSE/PauseBox", "ButtonContinue", new[] { typeof(ContinueButton) }),
		("PAUSE/PauseBox", "ButtonRestart", new[] { typeof(RestartButton) }),
		("PAUSE/PauseBox", "ButtonQuit", new[] { typeof(QuiButton) }),
		("PAUSE/PauseBox", "OptionsSounds", new[] { typeof(ToggleSounds) }),
		("PAUSE/PauseBox", "OptionsMusic", new[] { typeof(ToggleMusic) }),
		// The tutorial's "next" button: a step goes on at choiceMade 1 (LevelPlayer.cs:450-453).
		("TUTORIAL/TutorialButton", "", new[] { typeof(ChooseYes) }),

		// Title screen: PLAY ends the wait for any choiceMade (NumbersGameMain.cs:340;
		// CustomPlayButton.cs:20 "dummy play button"); the like button calls RemoveLikeButton
		// (GotoFBPage.cs:47-53).
		("BUTTONS/ButtonWide", "", new[] { typeof(CustomPlayButton) }),
		("BUTTONS/LikeButton", "", new[] { typeof(GotoFBPage) }),
		// Rate the game: 1 rates, anything else asks later (NumbersGameMain.cs:951-959).
		("BOXES/RateGame", "ButtonRate", new[] { typeof(ChooseYes) }),
		("BOXES/RateGame", "ButtonLater", new[] { typeof(ChooseNo) }),
		// Quit dialog: 666 quits, anything else stays (NumbersGameMain.cs:1020-1026).
		("BOXES/QuitDialog", "ButtonQuit", new[] { typeof(ChooseQuit) }),
		("BOXES/QuitDialog", "ButtonStay", new[] { typeof(ChooseNo) }),
		// The shade gets iTween's DarkenDone/LightenDone (ScreenEffects.cs:105,128).
		("ScreenShade", "", new[] { typeof(ScreenShadeDisplayObject) }),
		// Rewards: the device is tapped to collect (RewardClaimer.cs:113; ClaimReward.cs:19).
		("BOXES/RewardDevice", "", new[] { typeof(ClaimReward) }),

		// Level challenge box (GoalManager.cs:50): 1 plays, 2 goes back to the map, 3 chooses helpers
		// (NumbersGameMain.cs:1092-1125). ButtonChange needs a script that sets 3: OptionsButton (guess).
		("SHOW CHALLENGE/ShowChallengeBox", "Bottom/ButtonPlay", new[] { typeof(ChooseYes) }),
		("SHOW CHALLENGE/ShowChallengeBox", "ButtonCancel", new[] { typeof(ChooseNo) }),
		("SHOW CHALLENGE/ShowChallengeBox", "ButtonChange", new[] { typeof(OptionsButton) }),
		// Lost a level: 1 tries again, 2 quits (NumbersGameMain.cs:1756,1778); no diplomas left:
		// 1 buys, 2 goes to the map (:1063,1074).
		("LOSE CHALLENGE/LoseBox", "TryAgain", new[] { typeof(ChooseYes) }),
		("LOSE CHALLENGE/LoseBox", "ButtonQuit", new[] { typeof(ChooseNo) }),
		("LOSE CHALLENGE/LoseDiploma", "TryAgain", new[] { typeof(ChooseYes) }),
		("LOSE CHALLENGE/LoseDiploma", "ButtonBack", new[] { typeof(ChooseNo) }),
		// Won: the report card waits for 1 or 2 (NumbersGameMain.cs:1643), then the friend progress
		// box: 1 continues, 2 replays (:1666,1684; FriendBar.cs:548-556).
		("WIN CHALLENGE/ReportCardNew", "ButtonContinue", new[] { typeof(ChooseYes) }),
		("FRIENDS/FriendProgress", "ButtonContinue", new[] { typeof(ChooseYes) }),
		("FRIENDS/FriendProgress", "ButtonReplay", new[] { typeof(ChooseNo) }),

		// Helpers (PowerOpManager.cs:183-198): the picker's PowerOp0..6 (:188), done = 1 (:573), info
		// (ShowInfo, :781); the info box closes on 2 (:774); the instruction cancels the helper as the
		// back key does (NumbersGameMain.cs:1889-1890); the purchase box's tiers 2/3/4, exit 1
		// (:831-846, :857-875) and its Stash of coins opens the coin box (guess).
		("POWER OPS/ToolBox", "PowerOp0", new[] { typeof(PowerOpSelector) }),
		("POWER OPS/ToolBox", "PowerOp1", new[] { typeof(PowerOpSelector) }),
		("POWER OPS/ToolBox", "PowerOp2", new[] { typeof(PowerOpSelector) }),
		("POWER OPS/ToolBox", "PowerOp3", new[] { typeof(PowerOpSelector) }),
		("POWER OPS/ToolBox", "PowerOp4", new[] { typeof(PowerOpSelector) }),
		("POWER OPS/ToolBox", "PowerOp5", new[] { typeof(PowerOpSelector) }),
		("POWER OPS/ToolBox", "PowerOp6", new[] { typeof(PowerOpSelector) }),
		("POWER OPS/ToolBox", "ButtonDone", new[] { typeof(ChooseYes) }),
		("POWER OPS/ToolBox", "ButtonInfo", new[] { typeof(PowerOpInfoButton) }),
		// The extra slot offer, shown while the third slot is not bought (PowerOpManager.cs:609-615, 357)
		("POWER OPS/ToolBox", "ExtraTool", new[] { typeof(ExtraToolButton) }),
		("POWER OPS/ToolInfo", "ButtonClose", new[] { typeof(ChooseNo) }),
		("POWER OPS/HelperInstruction", "", new[] { typeof(CancelHelper) }),
		("POWER OPS/ToolPurchase", "Buy1", new[] { typeof(BuyToolTier1) }),
		("POWER OPS/ToolPurchase", "Buy3", new[] { typeof(BuyToolTier2) }),
		("POWER OPS/ToolPurchase", "Buy7", new[] { typeof(BuyToolTier3) }),
		("POWER OPS/ToolPurchase", "ButtonClose", new[] { typeof(CancelToolPurchase) }),
		("POWER OPS/ToolPurchase", "Stash", new[] { typeof(BuyCoins) }),

		// Store (StoreManager.cs:82-131): each item's ButtonWide buys (:590,621), its Info button
		// (guess: StoreInfoButton; the Info child is shown and hidden at :580-602); the coin box's
		// tiers buy (:130) and any other choice closes it (:701-708). The coin box only opens in a
		// running level (PowerOpManager.cs:913, the purchase box's Stash), where choiceMade 2 opens
		// the redo offer instead (LevelPlayer.cs:409), so its close sets 1 as a bought pack does (StoreManager.cs:754).
		("STORE/ShopItem", "ButtonWide", new[] { typeof(BuyItem) }),
		("STORE/ShopItem", "Info", new[] { typeof(StoreInfoButton) }),
		("STORE/CoinBox", "CoinTier0/ButtonWide", new[] { typeof(BuyItem) }),
		("STORE/CoinBox", "CoinTier1/ButtonWide", new[] { typeof(BuyItem) }),
		("STORE/CoinBox", "CoinTier2/ButtonWide", new[] { typeof(BuyItem) }),
		("STORE/CoinBox", "CoinTier3/ButtonWide", new[] { typeof(BuyItem) }),
		("STORE/CoinBox", "CoinTier4/ButtonWide", new[] { typeof(BuyItem) }),
		("STORE/CoinBox", "CoinTier5/ButtonWide", new[] { typeof(BuyItem) }),
		("STORE/CoinBox", "ButtonClose", new[] { typeof(ChooseYes) }),

		// Wall (WallManager.cs:318-566): level and genius tiles, the section's sneak peak button;
		// tabs (TabManager.cs:73-77).
		("WALL/WallLevel1", "", new[] { typeof(MapSquareController) }),
		("WALL/GeniusLevel", "", new[] { typeof(MapSquareController) }),
		("WALL/WallSection", "SneakPeak", new[] { typeof(SneakPeakButton) }),
		("MENU/Tab", "", new[] { typeof(TabController) }),
		// Challenge page (ChallengeManager.cs:116-130): the arrows scroll (:1003,1024), Play is the
		// challenge button 1 and Change the change-challenge video 2 in MapScreen
		// (NumbersGameMain.cs:835,868).
		("CHALLENGES/Challenge", "ScrollLeftIcon", new[] { typeof(LastChallengeButton) }),
		("CHALLENGES/Challenge", "ScrollRightIcon", new[] { typeof(NextChallengeButton) }),
		("CHALLENGES/Challenge", "Play", new[] { typeof(ChooseYes) }),
		("CHALLENGES/Challenge", "Change", new[] { typeof(ChooseNo) }),

		// Friends: the picture's Frame (FriendPicController.cs:77,114; WallManager.cs:943,968), the
		// connect button (FriendBar.cs:225; FriendsPage.cs:176; FBConnect.cs:74,83), the invite
		// (FriendsManager.cs:100; FriendInvite.cs:36).
		("FRIENDS/Friend", "Frame", new[] { typeof(FriendPicController) }),
		("FRIENDS/Connect", "", new[] { typeof(FBConnect) }),
		("FRIENDS/FriendInvite", "", new[] { typeof(FriendInvite) }),
		// The friends page's rows: no script, only the row shape below (FriendsPage.cs:68-73, 192).
		("FRIENDS/FriendEntry", "", new Type[0]),

		// Custom free play page (CustomFreeplay.cs:118-161, 286-305), shown from the custom play sign
		// (NumbersGameMain ShowCustomFreeplay: close 6, new/buy 7, replay 8). Stats and close buttons
		// are not named in the code.
		("CUSTOM/CustomFreePlay", "TickBoxEasy", new[] { typeof(DifficultyButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxMedium", new[] { typeof(DifficultyButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxHard", new[] { typeof(DifficultyButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxValue1", new[] { typeof(ChallengeTypeButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxValue2", new[] { typeof(ChallengeTypeButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxValue3", new[] { typeof(ChallengeTypeButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxCapture", new[] { typeof(ChallengeTypeButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxX", new[] { typeof(ChallengeTypeButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxCollect", new[] { typeof(ChallengeTypeButton) }),
		("CUSTOM/CustomFreePlay", "TickBox1-9", new[] { typeof(SizeValueButton) }),
		("CUSTOM/CustomFreePlay", "TickBox10-99", new[] { typeof(SizeValueButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxOp0", new[] { typeof(OperatorButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxOp1", new[] { typeof(OperatorButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxOp2", new[] { typeof(OperatorButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxOp3", new[] { typeof(OperatorButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxOp4", new[] { typeof(OperatorButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxSwipe", new[] { typeof(ConstraintButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxTimed", new[] { typeof(ConstraintButton) }),
		("CUSTOM/CustomFreePlay", "TickBoxBlocks", new[] { typeof(ExploderButton) }),
		("CUSTOM/CustomFreePlay", "ButtonRePlay", new[] { typeof(ReplayButton) }),
		("CUSTOM/CustomFreePlay", "ButtonNew", new[] { typeof(CreateLevelButton) }),
		("CUSTOM/CustomFreePlay", "ButtonStats", new[] { typeof(StatsButton) }),
		("CUSTOM/CustomFreePlay", "ButtonClose", new[] { typeof(CustomExitButton) }),
		// Its statistics box: the two tab labels (CustomPerformance.cs:454-465) and close.
		("CUSTOM/CustomPerformance", "Lifetime", new[] { typeof(Tab1Select) }),
		("CUSTOM/CustomPerformance", "Recent", new[] { typeof(Tab2Select) }),
		("CUSTOM/CustomPerformance", "ButtonClose", new[] { typeof(CancelStatsButton) }),

		// Training (Training.cs:183,200), shown from the banner (NumbersGameMain ShowTraining and
		// ShowTrainingDifficulty): the calendar's session button asks for a session (5), the
		// difficulty box's starts it (7), either close goes back (6). The slider knob sits on its
		// bar (SliderControl.cs:41-45).
		("TRAINING/TrainingDifficulty", "Bar/Knob", new[] { typeof(SliderControl) }),
		("TRAINING/TrainingDifficulty", "ButtonPlay", new[] { typeof(LetsTrainButton) }),
		("TRAINING/TrainingDifficulty", "ButtonClose", new[] { typeof(TrainingExitButton) }),
		("TRAINING/TrainingCalendar", "Bottom/ButtonPlay", new[] { typeof(TrainNowButton) }),
		("TRAINING/TrainingCalendar", "ButtonClose", new[] { typeof(TrainingExitButton) }),
		// The screen wipe covers the wall while a tutorial replays over it, so taps stop at it
		// (ScreenEffects.cs:19; a quad carries its collider)
		("ScreenWipe", "", new[] { typeof(BoxCollider) }),

		// The other prefab paths carry no game script: texts, logos, intro pictures,
		// HighlightSquareA, ValueTextMesh, the score board, friend bar and entries, labels and
		// BOXES/MessageBox (Messenger.cs:148 adds its buttons' script itself).
		// Not placed anywhere, as nothing in the code reaches them: HelpButton, WatchVideo,
		// MoveControl, ScrollController, GradeListManager, TEST, TestObjCount,
		// ExampleBehaviourScript, iTweenInit.
	};

	// ---- local positions (and sizes) where two tap targets would otherwise lie on top of each
	// other: (scene object path, prefab path or prefab path + "/" + child, local position, local scale) ----
	// A box's children are placed in the box's own units: the code scales the box root
	// (e.g. OptionsPage.cs:56-58) and centres some boxes on their Middle child (OptionsPage.cs:66,
	// PauseMenu.cs:525, ChallengeManager.cs:122).
	static readonly (string path, Vector3 position, Vector3 scale)[] Layout = {
		// options panel: a column of buttons under its top, Middle in the middle of them
		("OptionsBoxAndroid/Middle", new Vector3(0, -3f, 0), Vector3.one),
		("OptionsBoxAndroid/OptionsConnect", new Vector3(0, 0f, 0), new Vector3(3.5f, 0.8f, 1)),
		("OptionsBoxAndroid/OptionsSounds", new Vector3(0, -1f, 0), new Vector3(3.5f, 0.8f, 1)),
		("OptionsBoxAndroid/OptionsMusic", new Vector3(0, -2f, 0), new Vector3(3.5f, 0.8f, 1)),
		("OptionsBoxAndroid/OptionsTutorials", new Vector3(0, -3f, 0), new Vector3(3.5f, 0.8f, 1)),
		("OptionsBoxAndroid/OptionsAbout", new Vector3(0, -4f, 0), new Vector3(3.5f, 0.8f, 1)),
		("OptionsBoxAndroid/OptionsRestore", new Vector3(0, -5f, 0), new Vector3(3.5f, 0.8f, 1)),
		("OptionsBoxAndroid/OptionsClose", new Vector3(0, -6f, 0), new Vector3(3.5f, 0.8f, 1)),
		// tutorials panel: three rows of three, back below
		("TutorialBox/OptionsTutorial1", new Vector3(-1.4f, 0f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial2", new Vector3(0f, 0f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial3", new Vector3(1.4f, 0f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial4", new Vector3(-1.4f, -1f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial5", new Vector3(0f, -1f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial6", new Vector3(1.4f, -1f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial7", new Vector3(-1.4f, -2f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial8", new Vector3(0f, -2f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/OptionsTutorial9", new Vector3(1.4f, -2f, 0), new Vector3(1.3f, 0.8f, 1)),
		("TutorialBox/TutorialsBack", new Vector3(0, -3.5f, 0), new Vector3(3.5f, 0.8f, 1)),
		// wall section: the sneak peak sign sits in the header gap above the section's top row, not
		// over its middle row of level tiles (the section's own place, WallManager.cs:424-431): 1.875
		// tile heights up, in units of the section's width (tile height = width / 6 * 1.75, :294-296)
		("WALL/WallSection/SneakPeak", new Vector3(0, 0.55f, 0), new Vector3(0.4f, 0.1f, 1)),
		// the screen wipe: at least a screen tall
		("ScreenWipe", Vector3.zero, new Vector3(1f, 2f, 1)),

		// two-button boxes: yes on one side, no on the other
		("OPERATORS/OfferRedo/ButtonYes", new Vector3(0.25f, -0.3f, 0), new Vector3(0.4f, 0.25f, 1)),
		("OPERATORS/OfferRedo/ButtonNo", new Vector3(-0.25f, -0.3f, 0), new Vector3(0.4f, 0.25f, 1)),
		("BOXES/RateGame/ButtonRate", new Vector3(-0.25f, -0.3f, 0), new Vector3(0.45f, 0.15f, 1)),
		("BOXES/RateGame/ButtonLater", new Vector3(0.25f, -0.3f, 0), new Vector3(0.45f, 0.15f, 1)),
		("BOXES/QuitDialog/ButtonQuit", new Vector3(-0.25f, -0.3f, 0), new Vector3(0.45f, 0.15f, 1)),
		("BOXES/QuitDialog/ButtonStay", new Vector3(0.25f, -0.3f, 0), new Vector3(0.45f, 0.15f, 1)),
		("LOSE CHALLENGE/LoseBox/TryAgain", new Vector3(-0.22f, -0.35f, 0), new Vector3(0.4f, 0.12f, 1)),
		("LOSE CHALLENGE/LoseBox/ButtonQuit", new Vector3(0.22f, -0.35f, 0), new Vector3(0.4f, 0.12f, 1)),
		("LOSE CHALLENGE/LoseDiploma/TryAgain", new Vector3(-0.22f, -0.35f, 0), new Vector3(0.4f, 0.12f, 1)),
		("LOSE CHALLENGE/LoseDiploma/ButtonBack", new Vector3(0.22f, -0.35f, 0), new Vector3(0.4f, 0.12f, 1)),
		("FRIENDS/FriendProgress/ButtonContinue", new Vector3(0.22f, -0.35f, 0), new Vector3(0.4f, 0.12f, 1)),
		("FRIENDS/FriendProgress/ButtonReplay", new Vector3(-0.22f, -0.35f, 0), new Vector3(0.4f, 0.12f, 1)),
		// level challenge box: play and change at the bottom, cancel in the top corner
		("SHOW CHALLENGE/ShowChallengeBox/Bottom/ButtonPlay", new Vector3(0, -0.4f, 0), new Vector3(0.5f, 0.12f, 1)),
		("SHOW CHALLENGE/ShowChallengeBox/ButtonChange", new Vector3(0, -0.22f, 0), new Vector3(0.5f, 0.1f, 1)),
		("SHOW CHALLENGE/ShowChallengeBox/ButtonCancel", new Vector3(0.42f, 0.42f, 0), new Vector3(0.12f, 0.12f, 1)),
		// its goal row: three goal slots across the box, left, middle and right, which the code
		// reads as the design (GoalManager.cs:56-58, measured across at :451); a count label is placed
		// at its icon's left edge, as the code places it (:543)
		("SHOW CHALLENGE/ShowChallengeBox/ChallengeNum1", new Vector3(-0.3f, 0, 0), new Vector3(0.12f, 0.12f, 1)),
		("SHOW CHALLENGE/ShowChallengeBox/ChallengeNum2", new Vector3(0f, 0, 0), new Vector3(0.12f, 0.12f, 1)),
		("SHOW CHALLENGE/ShowChallengeBox/ChallengeNum3", new Vector3(0.3f, 0, 0), new Vector3(0.12f, 0.12f, 1)),
		("SHOW CHALLENGE/ShowChallengeBox/ChallengeNum1/Count", new Vector3(-0.5f, 0, 0), Vector3.one),
		("SHOW CHALLENGE/ShowChallengeBox/ChallengeNum2/Count", new Vector3(-0.5f, 0, 0), Vector3.one),
		("SHOW CHALLENGE/ShowChallengeBox/ChallengeNum3/Count", new Vector3(-0.5f, 0, 0), Vector3.one),
		// pause box: a column under its top, Middle in the middle of them
		("PAUSE/PauseBox/Middle", new Vector3(0, -2.25f, 0), Vector3.one),
		("PAUSE/PauseBox/ButtonContinue", new Vector3(0, 0f, 0), new Vector3(3.5f, 0.8f, 1)),
		("PAUSE/PauseBox/ButtonRestart", new Vector3(0, -1f, 0), new Vector3(3.5f, 0.8f, 1)),
		("PAUSE/PauseBox/ButtonQuit", new Vector3(0, -2f, 0), new Vector3(3.5f, 0.8f, 1)),
		("PAUSE/PauseBox/OptionsSounds", new Vector3(0, -3.5f, 0), new Vector3(3.5f, 0.8f, 1)),
		("PAUSE/PauseBox/OptionsMusic", new Vector3(0, -4.5f, 0), new Vector3(3.5f, 0.8f, 1)),
		// helper picker: four and three helpers, done and info below
		("POWER OPS/ToolBox/PowerOp0", new Vector3(-0.3f, 0.15f, 0), new Vector3(0.15f, 0.15f, 1)),
		("POWER OPS/ToolBox/PowerOp1", new Vector3(-0.1f, 0.15f, 0), new Vector3(0.15f, 0.15f, 1)),
		("POWER OPS/ToolBox/PowerOp2", new Vector3(0.1f, 0.15f, 0), new Vector3(0.15f, 0.15f, 1)),
		("POWER OPS/ToolBox/PowerOp3", new Vector3(0.3f, 0.15f, 0), new Vector3(0.15f, 0.15f, 1)),
		("POWER OPS/ToolBox/PowerOp4", new Vector3(-0.2f, -0.1f, 0), new Vector3(0.15f, 0.15f, 1)),
		("POWER OPS/ToolBox/PowerOp5", new Vector3(0f, -0.1f, 0), new Vector3(0.15f, 0.15f, 1)),
		("POWER OPS/ToolBox/PowerOp6", new Vector3(0.2f, -0.1f, 0), new Vector3(0.15f, 0.15f, 1)),
		("POWER OPS/ToolBox/ButtonDone", new Vector3(0.2f, -0.38f, 0), new Vector3(0.3f, 0.08f, 1)),
		("POWER OPS/ToolBox/ButtonInfo", new Vector3(-0.2f, -0.38f, 0), new Vector3(0.3f, 0.08f, 1)),
		("POWER OPS/ToolBox/ExtraTool", new Vector3(0.4f, -0.1f, 0), new Vector3(0.15f, 0.15f, 1)),
		// helper purchase: the three tiers, close and the coin stash below
		("POWER OPS/ToolPurchase/Buy1", new Vector3(0, 0.1f, 0), new Vector3(0.5f, 0.1f, 1)),
		("POWER OPS/ToolPurchase/Buy3", new Vector3(0, -0.05f, 0), new Vector3(0.5f, 0.1f, 1)),
		("POWER OPS/ToolPurchase/Buy7", new Vector3(0, -0.2f, 0), new Vector3(0.5f, 0.1f, 1)),
		("POWER OPS/ToolPurchase/ButtonClose", new Vector3(0.25f, -0.38f, 0), new Vector3(0.3f, 0.08f, 1)),
		("POWER OPS/ToolPurchase/Stash", new Vector3(-0.25f, -0.38f, 0), new Vector3(0.3f, 0.08f, 1)),
		// store item: a strip across the page, which StoreManager scales to the page width and
		// stacks by its height (StoreManager.cs:83, 502-533); buy button and info on it
		("STORE/ShopItem", Vector3.zero, new Vector3(1f, 0.2f, 1)),
		("STORE/ShopItem/ButtonWide", new Vector3(0.25f, -0.2f, 0), new Vector3(0.4f, 0.25f, 1)),
		("STORE/ShopItem/Info", new Vector3(-0.35f, 0.3f, 0), new Vector3(0.15f, 0.15f, 1)),
		// coin box: six tiers in a column, close below
		("STORE/CoinBox/CoinTier0", new Vector3(0, 0.3f, 0), Vector3.one),
		("STORE/CoinBox/CoinTier1", new Vector3(0, 0.2f, 0), Vector3.one),
		("STORE/CoinBox/CoinTier2", new Vector3(0, 0.1f, 0), Vector3.one),
		("STORE/CoinBox/CoinTier3", new Vector3(0, 0f, 0), Vector3.one),
		("STORE/CoinBox/CoinTier4", new Vector3(0, -0.1f, 0), Vector3.one),
		("STORE/CoinBox/CoinTier5", new Vector3(0, -0.2f, 0), Vector3.one),
		("STORE/CoinBox/CoinTier0/ButtonWide", new Vector3(0.2f, 0, 0), new Vector3(0.4f, 0.08f, 1)),
		("STORE/CoinBox/CoinTier1/ButtonWide", new Vector3(0.2f, 0, 0), new Vector3(0.4f, 0.08f, 1)),
		("STORE/CoinBox/CoinTier2/ButtonWide", new Vector3(0.2f, 0, 0), new Vector3(0.4f, 0.08f, 1)),
		("STORE/CoinBox/CoinTier3/ButtonWide", new Vector3(0.2f, 0, 0), new Vector3(0.4f, 0.08f, 1)),
		("STORE/CoinBox/CoinTier4/ButtonWide", new Vector3(0.2f, 0, 0), new Vector3(0.4f, 0.08f, 1)),
		("STORE/CoinBox/CoinTier5/ButtonWide", new Vector3(0.2f, 0, 0), new Vector3(0.4f, 0.08f, 1)),
		("STORE/CoinBox/ButtonClose", new Vector3(0, -0.35f, 0), new Vector3(0.3f, 0.06f, 1)),
		// challenge page: the arrows either side, play and change below, Middle between them
		("CHALLENGES/Challenge/Middle", new Vector3(0, -2f, 0), Vector3.one),
		("CHALLENGES/Challenge/ScrollLeftIcon", new Vector3(-2.2f, -2f, 0), new Vector3(0.6f, 0.6f, 1)),
		("CHALLENGES/Challenge/ScrollRightIcon", new Vector3(2.2f, -2f, 0), new Vector3(0.6f, 0.6f, 1)),
		("CHALLENGES/Challenge/Play", new Vector3(1.2f, -4f, 0), new Vector3(2f, 0.7f, 1)),
		("CHALLENGES/Challenge/Change", new Vector3(-1.2f, -4f, 0), new Vector3(2f, 0.7f, 1)),
		// custom free play page: rows of tick boxes, then its four buttons
		("CUSTOM/CustomFreePlay/TickBoxEasy", new Vector3(-0.25f, 0.35f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxMedium", new Vector3(0f, 0.35f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxHard", new Vector3(0.25f, 0.35f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxValue1", new Vector3(-0.25f, 0.27f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxValue2", new Vector3(0f, 0.27f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxValue3", new Vector3(0.25f, 0.27f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxCapture", new Vector3(-0.25f, 0.19f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxX", new Vector3(0f, 0.19f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxCollect", new Vector3(0.25f, 0.19f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBox1-9", new Vector3(-0.125f, 0.11f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBox10-99", new Vector3(0.125f, 0.11f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxOp0", new Vector3(-0.24f, 0.03f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxOp1", new Vector3(-0.12f, 0.03f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxOp2", new Vector3(0f, 0.03f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxOp3", new Vector3(0.12f, 0.03f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxOp4", new Vector3(0.24f, 0.03f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxSwipe", new Vector3(-0.25f, -0.05f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxTimed", new Vector3(0f, -0.05f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/TickBoxBlocks", new Vector3(0.25f, -0.05f, 0), new Vector3(0.1f, 0.05f, 1)),
		("CUSTOM/CustomFreePlay/ButtonRePlay", new Vector3(-0.15f, -0.2f, 0), new Vector3(0.25f, 0.06f, 1)),
		("CUSTOM/CustomFreePlay/ButtonNew", new Vector3(0.15f, -0.2f, 0), new Vector3(0.25f, 0.06f, 1)),
		("CUSTOM/CustomFreePlay/ButtonStats", new Vector3(-0.15f, -0.3f, 0), new Vector3(0.25f, 0.06f, 1)),
		("CUSTOM/CustomFreePlay/ButtonClose", new Vector3(0.15f, -0.3f, 0), new Vector3(0.25f, 0.06f, 1)),
		// custom statistics: the two tabs on top, close below
		("CUSTOM/CustomPerformance/Lifetime", new Vector3(-0.2f, 0.4f, 0), new Vector3(0.3f, 0.08f, 1)),
		("CUSTOM/CustomPerformance/Recent", new Vector3(0.2f, 0.4f, 0), new Vector3(0.3f, 0.08f, 1)),
		("CUSTOM/CustomPerformance/ButtonClose", new Vector3(0, -0.42f, 0), new Vector3(0.3f, 0.06f, 1)),
		// friends page row: a strip across the page, which FriendsPage scales to the page width and
		// stacks by its height (FriendsPage.cs:69-73, 192-226)
		("FRIENDS/FriendEntry", Vector3.zero, new Vector3(1f, 0.18f, 1)),
		// training: the banner a bar's height under the status bar with its button on the right, the
		// custom play sign beside it; the slider above its button, the closes in the corner
		("StatusBar/TrainingBanner", new Vector3(-0.15f, -1f, 0), new Vector3(0.7f, 1f, 1)),
		("StatusBar/TrainingBanner/ButtonTrain", new Vector3(0.3f, 0, 0), new Vector3(0.3f, 0.6f, 1)),
		("StatusBar/CustomPlay", new Vector3(0.35f, -1f, 0), new Vector3(0.25f, 0.6f, 1)),
		("TRAINING/TrainingDifficulty/Bar", new Vector3(0, 0.1f, 0), new Vector3(0.8f, 0.05f, 1)),
		("TRAINING/TrainingDifficulty/Bar/Knob", Vector3.zero, new Vector3(0.1f, 2f, 1)),
		("TRAINING/TrainingDifficulty/ButtonPlay", new Vector3(0, -0.3f, 0), new Vector3(0.4f, 0.1f, 1)),
		("TRAINING/TrainingDifficulty/ButtonClose", new Vector3(0.42f, 0.42f, 0), new Vector3(0.1f, 0.1f, 1)),
		("TRAINING/TrainingCalendar/Bottom/ButtonPlay", new Vector3(0, -0.4f, 0), new Vector3(0.4f, 0.1f, 1)),
		("TRAINING/TrainingCalendar/ButtonClose", new Vector3(0.42f, 0.42f, 0), new Vector3(0.1f, 0.1f, 1)),
	};

	// Prefab children that start switched off: the code only ever switches them on. The wall
	// section's lock, sneak peak sign and coin badge show on the sections that need them
	// (WallManager.cs:447, 451-452, 578).
	static readonly string[] StartInactive = {
		"WALL/WallSection/Lock", "WALL/WallSection/SneakPeak", "WALL/WallSection/CoinBadge",
	};

	// Where the camera is: z -10, where RewardClaimer puts it back after a reward (RewardClaimer.cs:107),
	// which leaves the hidden depth z -101 (WorldCoords.cs:24) behind it and the boxes at z -9.6 to 8
	// in front of it. Tagged as Unity's main camera.
	static readonly Vector3 CameraPosition = new Vector3(0, 0, -10);

	/// <summary>
	/// Registers both scenes and every prefab with the engine stand-in, then loads the main scene,
	/// as the device does at launch. Call after Engine.Reset() (tests) or at the start (program).
	/// </summary>
	public static void Build(){
		Engine.RegisterScene("Main", BuildMain);
		Engine.RegisterScene("FrontEndAndroid", BuildFrontEnd);
		foreach (var row in Prefabs) Engine.RegisterPrefab(row.prefab, g => SetUpPrefab(row.prefab, g));
		Engine.LoadScene("Main");
	}

	static void BuildMain(){
		Dictionary<string, GameObject> roots = MakeScene(MainScene);
		GameObject camera = roots["Main Camera"];
		camera.tag = "MainCamera";
		camera.transform.position = CameraPosition;
	}

	static void BuildFrontEnd(){
		Dictionary<string, GameObject> roots = MakeScene(FrontEnd);
		// Each tutorial button replays its own tutorial (OptionsPage.cs:158-169)
		for (int i = 1; i <= 9; i++)
			Child(roots, "TutorialBox/OptionsTutorial" + i).GetComponent<RunTutorial>().tutorialType = i;
	}

	// Makes a scene's objects (parents on the way), their components and places.
	static Dictionary<string, GameObject> MakeScene((string path, Type[] components)[] rows){
		Dictionary<string, GameObject> roots = new Dictionary<string, GameObject>();
		foreach (var row in rows) {
			GameObject g = Child(roots, row.path);
			AddComponents(g, row.components);
			Place(g.transform, row.path);
		}
		return roots;
	}

	static GameObject Child(Dictionary<string, GameObject> roots, string path){
		int slash = path.IndexOf('/');
		string first = slash < 0 ? path : path.Substring(0, slash);
		GameObject top;
		if (!roots.TryGetValue(first, out top)) roots[first] = top = new GameObject(first);
		return slash < 0 ? top : top.transform.Find(path.Substring(slash + 1)).gameObject;
	}

	static void SetUpPrefab(string prefab, GameObject root){
		foreach (var row in Prefabs) {
			if (row.prefab != prefab) continue;
			AddComponents(row.child == "" ? root : root.transform.Find(row.child).gameObject, row.components);
		}
		Place(root.transform, prefab);
		foreach (var row in Layout)
			if (row.path.StartsWith(prefab + "/")) Place(root.transform.Find(row.path.Substring(prefab.Length + 1)), row.path);
		foreach (string path in StartInactive)
			if (path.StartsWith(prefab + "/")) root.transform.Find(path.Substring(prefab.Length + 1)).gameObject.SetActive(false);
	}

	// Adds the components, and a BoxCollider when one of them takes taps.
	static void AddComponents(GameObject g, Type[] components){
		foreach (Type t in components) {
			g.AddComponent(t);
			if (t.GetMethod("OnTap", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null
				&& g.GetComponents<BoxCollider>().Length == 0)
				g.AddComponent<BoxCollider>();
		}
	}

	static void Place(Transform t, string path){
		foreach (var row in Layout) {
			if (row.path != path) continue;
			t.localPosition = row.position;
			t.localScale = row.scale;
		}
	}
}
