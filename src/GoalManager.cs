/*
 * Manages the pop-up panels around a level: the pre-level challenge box, two lose boxes (a plain
 * one and a diploma one), the sliding "level won" banner, and an animated report card that grades
 * the final score. InitGoalManager must run before anything else. It caches the other scene
 * managers, creates each panel from Resources just above the view at z -101, and records the
 * prefab layout that later calls restore. Each Show method fills in a panel and tweens it into
 * view at z -6, and the matching Remove method tweens it away. Update polls two flags: one counts
 * the score up while the report-card pointer slides, and the other keeps the diploma icons and
 * countdown current while the diploma box is shown.
 */
using UnityEngine;
using System.Collections;

public class GoalManager : MonoBehaviour {   
	
	/// <summary>
	/// Scene managers cached by InitGoalManager with FindObjectOfType. They stay null until it
	/// runs, and nearly every other method dereferences them.
	/// </summary>
	private LevelManager lM;
	private NumbersGameMain nG;
	private LevelDisplayer lD;
	private LevelPlayer lP;
	private PlayerStats pS;
	private WorldCoords wC;
	private TextManager tM;
	private FriendsManager fM;
	private SoundManager sM;
	private PowerOpManager pOM;
  private Diploma dP;

  /// <summary>
  /// Must be called once before any Show, Award or Remove method. Besides caching managers, it
  /// captures the prefab positions and scales that ShowChallenge, SetChallengeInfo and SetHelpers
  /// reset the panels to on each showing.
  /// </summary>
  public void InitGoalManager() {
    nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
    lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
    lD = (LevelDisplayer)FindObjectOfType(typeof(LevelDisplayer));
    lP = (LevelPlayer)FindObjectOfType(typeof(LevelPlayer));
    pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));
    wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
    tM = (TextManager)FindObjectOfType(typeof(TextManager));
    fM = (FriendsManager)FindObjectOfType(typeof(FriendsManager));
    sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
    pOM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));
    dP = (Diploma)FindObjectOfType(typeof(Diploma));

    // Grade boundaries as percentages of the span from the C score to the A+ score, with index 0
    // for C+ up to index 5 for A. With C at 1000 and A+ at 2000 the boundaries are C+ 1300, B-
    // 1500, B 1650, B+ 1750, A- 1850 and A 1950.
    gradePercentage = new int[6];
    gradePercentage[0] = 30;
    gradePercentage[1] = 50;
    gradePercentage[2] = 65;
    gradePercentage[3] = 75;
    gradePercentage[4] = 85;
    gradePercentage[5] = 95;

    // Each panel is created one world height above the origin and at z -101, which keeps it out of
    // view until a Show method moves it to z -6 and slides it down.
    loseDisplayObject = Instantiate(Resources.Load("LOSE CHALLENGE/LoseBox", typeof(GameObject)) as GameObject, new Vector3(0, wC.worldHeight, -101), Quaternion.identity) as GameObject;
    tM.ScaleGameObjectToHeight(loseDisplayObject, wC.worldHeight * 0.4f);

    loseDiplomaObject = Instantiate(Resources.Load("LOSE CHALLENGE/LoseDiploma", typeof(GameObject)) as GameObject, new Vector3(0, wC.worldHeight, -101), Quaternion.identity) as GameObject;
    tM.ScaleGameObjectToHeight(loseDiplomaObject, wC.worldHeight * 0.4f);
    // Text that Update rewrites each frame with the diploma countdown while the diploma lose box
    // is visible.
    timeTillNextDiploma = loseDiplomaObject.transform.FindChild("TimeTillNextDiploma").GetComponent<TextMesh>();

    showChallengeDisplayObject = Instantiate(Resources.Load("SHOW CHALLENGE/ShowChallengeBox", typeof(GameObject)) as GameObject, new Vector3(0, wC.worldHeight, -101), Quaternion.identity) as GameObject;
    tM.ScaleGameObjectToHeight(showChallengeDisplayObject, wC.worldHeight * 0.4f);
    // Full-size scale of the challenge box. ShowChallenge shrinks the box to the width of a level
    // tile and then tweens it back up to this scale.
    boxScale = showChallengeDisplayObject.transform.localScale;
    // SetChallengeInfo rescales and moves the three challenge icons on every showing, so their
    // prefab scale and x positions are stored here. The three x values are packed into one Vector3
    // in the order ChallengeNum1, ChallengeNum2, ChallengeNum3.
    origChallengeScale = showChallengeDisplayObject.transform.Find("ChallengeNum1").transform.localScale;
    origX = new Vector3(showChallengeDisplayObject.transform.Find("ChallengeNum1").transform.localPosition.x,
                                 showChallengeDisplayObject.transform.Find("ChallengeNum2").transform.localPosition.x,
                                 showChallengeDisplayObject.transform.Find("ChallengeNum3").transform.localPosition.x);

    origY = showChallengeDisplayObject.transform.Find("Captures").transform.localPosition.y;
    bottomYWithTools = showChallengeDisplayObject.transform.Find("Bottom").transform.localPosition.y;
    // Midpoint between the Bottom section and the Tool1 row, used when the tool row is hidden. For
    // example, with Bottom at -2 and Tool1 at -1 this gives -2 - (-1 / 2) = -1.5, so the bottom
    // section moves halfway up into the empty space.
    bottomYNoTools = bottomYWithTools - (bottomYWithTools - showChallengeDisplayObject.transform.Find("Tool1").transform.localPosition.y) / 2;

    // SetHelpers halves these x values for the two-slot layout and restores them for the
    // three-slot layout.
    origHelper1X = showChallengeDisplayObject.transform.Find("Tool1").transform.localPosition.x;
    origHelper3X = showChallengeDisplayObject.transform.Find("Tool3").transform.localPosition.x;

    ribbonTexture = Resources.Load<Texture2D>("SHOW CHALLENGE/ribbon");
    showChallengeTexture = Resources.Load<Texture2D>("SHOW CHALLENGE/showchallengebox");
    showCustomEasyTexture = Resources.Load<Texture2D>("SHOW CHALLENGE/showcustomeasybox");
    showCustomMedTexture = Resources.Load<Texture2D>("SHOW CHALLENGE/showcustommedbox");
    showCustomHardTexture = Resources.Load<Texture2D>("SHOW CHALLENGE/showcustomhardbox");
    showGeniusTexture = Resources.Load<Texture2D>("SHOW CHALLENGE/showgeniusbox");

    reportCardDisplayObject = Instantiate(Resources.Load("WIN CHALLENGE/ReportCardNew", typeof(GameObject)) as GameObject, new Vector3(0, wC.worldHeight, -101), Quaternion.identity) as GameObject;
    tM.ScaleGameObjectToHeight(reportCardDisplayObject, wC.worldHeight * 0.8f);
    // The grade badges are reset to 90% of the A+ badge's prefab scale before each report card,
    // which leaves room for the 1.2 times pop in Update.
    ratingScale = reportCardDisplayObject.transform.Find("A+").transform.localScale;
    ratingScale *= 0.9f;
    ratingDepth = reportCardDisplayObject.transform.Find("A+").transform.localPosition.z;
    reportCardPlayerPic = reportCardDisplayObject.transform.FindChild("Friend").gameObject;
    // The player picture is a child of the report card. The card was created at y = worldHeight,
    // so subtracting worldHeight gives the picture's world y once the card has slid down to 0.
    // That rest height is the zero point for the running score in Update.
    playerPicStartY = reportCardPlayerPic.transform.position.y - wC.worldHeight;
    reportCardScore = reportCardPlayerPic.transform.FindChild("TotalScoreAmount").GetComponent<TextMesh>();
    // One flag per grade value 1 to 8, indexed as value - 1. Each flag records that the badge has
    // already flashed during the current pointer slide.
    alreadyLit = new bool[8];

    levelCompletedBox = Instantiate(Resources.Load("WIN CHALLENGE/YouWon", typeof(GameObject)) as GameObject, wC.hidden, Quaternion.identity) as GameObject;
    tM.ScaleGameObjectToHeight(levelCompletedBox, wC.worldHeight / 10f);

    displayScore = false;

    // Levels above 150 are looked up as level 150. This seeds the previous-grade fields from the
    // furthest level reached, so they hold a value before any ShowChallenge call.
    if (pS.levelReached > 150) {
      previousGradeOnWall = previousGradePlayed = pS.ratingPerLevel[150];
      previousPosition = fM.PositionOnLevel(150, 0);
    } else {
      previousGradeOnWall = previousGradePlayed = pS.ratingPerLevel[pS.levelReached];
      previousPosition = fM.PositionOnLevel(pS.levelReached, 0);
    }
    showingLoseDiploma = false;
  }

  void Update() {
    if (displayScore) {
      // The running score scales with how far the picture has climbed. If scoreYRange is 4 and the
      // picture has risen 1 unit, the display shows a quarter of the current score.
      int runningScore = (int)((reportCardPlayerPic.transform.position.y - playerPicStartY) / scoreYRange * lP.currentScore);

      // While the pointer tween runs, the proportional score is shown. Once the tween stops, the
      // exact score is shown, so the final text never keeps a rounded-down partial value.
      if (LeanTween.isTweening(reportCardPlayerPic) == true)
        reportCardScore.text = string.Format("{0:#,##0}", runningScore);
      else
        reportCardScore.text = string.Format("{0:#,##0}", lP.currentScore);

      // When the picture reaches the next unlit badge's height, that badge lights. litRating
      // starts at 1 (C) and advances one grade each time, so at most one badge lights per frame
      // and the grades light in order.
      if (reportCardPlayerPic.transform.position.y >= reportCardDisplayObject.transform.FindChild(GetRatingFromValue(litRating)).transform.position.y && alreadyLit[litRating - 1] == false) {
        // The third argument is 1.05946 (the equal-tempered semitone ratio) raised to litRating -
        // 15, so each higher grade multiplies it by one more semitone step.
        sM.PlayEffect(SoundManager.GetGrade, 1, Mathf.Pow(1.05946f, litRating - 15));

        GameObject tmp = reportCardDisplayObject.transform.FindChild(GetRatingFromValue(litRating)).gameObject;
        Color col = tmp.GetComponent<Renderer>().material.color;
        col.a = 1f;
        tmp.GetComponent<Renderer>().material.color = col;
        iTween.ScaleTo(tmp, iTween.Hash("X", tmp.transform.localScale.x * 1.2f, "y", tmp.transform.localScale.y * 1.2f,
                                        "time", 0.5f,
                                        "easetype", iTween.EaseType.easeOutElastic));

        // Each badge has a sibling named with a "ripple" suffix. It is made visible, grows by
        // litRating + 1 over 0.5 + 0.2 × litRating seconds, and fades out over 2 seconds, so
        // higher grades ripple wider and for longer.
        tmp = reportCardDisplayObject.transform.FindChild(GetRatingFromValue(litRating) + "ripple").gameObject;
        col = tmp.GetComponent<Renderer>().material.color;
        col.a = 0.8f;
        tmp.GetComponent<Renderer>().material.color = col;
        iTween.ScaleTo(tmp, iTween.Hash("X", tmp.transform.localScale.x * (litRating + 1), "y", tmp.transform.localScale.y * (litRating + 1),
                                        "time", 0.5f + 0.2f * litRating,
                                        "easetype", iTween.EaseType.easeOutQuad));
        LeanTween.alpha(tmp, 0, 2);
        alreadyLit[litRating - 1] = true;
        // Capped at 8 (A+). After A+ lights, its alreadyLit flag stops any further triggering.
        if (litRating < 8)
          litRating++;
      }
    }

    // While the diploma box is up, the icons are redrawn whenever dP.numDiplomas differs from the
    // count last drawn. The countdown is refilled every frame until the maximum is reached,
    // because RefreshDiplomas clears it.
    if( showingLoseDiploma ) {
      if (numDiplomasDisplayed != dP.numDiplomas) {
        RefreshDiplomas();
      }
      if (numDiplomasDisplayed < Diploma.MaxDiplomas) {
        timeTillNextDiploma.text = "Next Diploma in " + dP.TimeTillNextDiploma();
      }
    }
  }

  /// <summary>
  /// Reuses the diploma lose box as a purchase prompt. If the store returns an empty price string,
  /// nothing is shown and false is returned, so callers must handle a panel that never appears.
  /// </summary>
  public bool ShowNoDiplomas() {

    Purchaser purchaser = (Purchaser)FindObjectOfType(typeof(Purchaser));
    string localizedPrice = purchaser.GetPrice(Purchaser.snProductIDRefillDiplomas);
    if (localizedPrice == string.Empty) {
      // IAP not ready
      return false;
    }

    // Placed one world height above the camera and then eased down to the camera's y with an
    // overshoot.
    loseDiplomaObject.transform.position = new Vector3(0, Camera.main.transform.position.y + wC.worldHeight, -6);
    loseDiplomaObject.transform.FindChild("Title").GetComponent<TextMesh>().text = "No more diplomas!";
    loseDiplomaObject.transform.FindChild("Message").GetComponent<TextMesh>().text = "Replenish all diplomas for " + localizedPrice;
    loseDiplomaObject.transform.FindChild("TryAgain").FindChild("ButtonText").GetComponent<TextMesh>().text = "Buy diplomas";

    RefreshDiplomas();
    LeanTween.moveLocalY(loseDiplomaObject, Camera.main.transform.position.y, 0.5f).setEase(LeanTweenType.easeOutBack);
    numDiplomasDisplayed = dP.numDiplomas;
    showingLoseDiploma = true;
    return true;
  }

  /// <summary>
  /// Builds and shows the pre-level box for nG.currentLevel. A positive value is a normal level. A
  /// negative value is a genius level whose index is the negated value. 100000 is the value handled
  /// as a training session. The box starts scaled to the level tile's width at that tile's position
  /// and then grows and moves towards the top of the camera view. It also records the player's
  /// previous grade and position on that level.
  /// </summary>
  public void ShowChallenge() {

		bool geniusLocked = false;
		bool unlockBox = false;

		WallManager wM = (WallManager)FindObjectOfType(typeof(WallManager));

		showChallengeDisplayObject.transform.position = new Vector3(0, Camera.main.transform.position.y + wC.worldHeight, -6);
		GameObject txtObj = showChallengeDisplayObject.transform.FindChild("LevelNumber").gameObject;
		GameObject txtObj2 = showChallengeDisplayObject.transform.FindChild("Bottom").FindChild("ButtonPlay").FindChild("ButtonText").gameObject;
		txtObj2.transform.GetComponent<TextMesh>().text = "Let's Play";

		if (nG.currentLevel > 0) {
			showChallengeDisplayObject.GetComponent<Renderer>().material.mainTexture = showChallengeTexture;
			txtObj.transform.GetComponent<TextMesh>().text = "LEVEL " + nG.currentLevel.ToString();
		} else {
			showChallengeDisplayObject.GetComponent<Renderer>().material.mainTexture = showGeniusTexture;
			txtObj.transform.GetComponent<TextMesh>().text = "GENIUS LEVEL " + (nG.currentLevel * -1).ToString();
			// A locked genius level shows an "OK" button, and further down its challenge details
			// and power-up row are replaced by the unlock requirement.
			if (wM.geniusDisplayObject[nG.currentLevel * -1].GetComponent<MapSquareController>().locked) {
				txtObj2.transform.GetComponent<TextMesh>().text = "OK";
				geniusLocked = true;
			}
		}

		GameObject rewBadge = showChallengeDisplayObject.transform.FindChild("RewardBadge").gameObject;
		GameObject rewMessage = showChallengeDisplayObject.transform.FindChild("RewardMessage").gameObject;
		GameObject rewBanner = showChallengeDisplayObject.transform.FindChild("RewardBanner").gameObject;

		if (nG.currentLevel > 0) {
      int i;
			// check through power up list to see if there's one unlocking at this level...
			for (i = 0; i < PowerOpManager.NumPowerOps; i++)
				if (pOM.levelUnlocks[i] == nG.currentLevel && pOM.powerOpLocked[i])
					break;

			if (i < PowerOpManager.NumPowerOps) {
				rewBadge.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[i,0];
				rewBadge.SetActive(true);
				rewMessage.GetComponent<TextMesh>().text = "  Unlock\n  " + pOM.powerOpName[i];
				rewMessage.SetActive(true);
				rewBanner.SetActive(true);
				tM.CentreObjects(rewBadge, rewMessage, 0);
				unlockBox = true;
			}

			// Only three prize challenges are checked. A match replaces the power-up badge and
			// text set just above, so only one reward is ever announced.
			ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
			// now, see if there's a prize challenge unlocking here
			for (i = 0; i < 3; i++)
				if ((cM.unlockAtLevel[i] == nG.currentLevel) && (cM.unlockedChallenge[i] == false))
					break;

			if (i < 3) {
				// yes - overwrite any powerop unlock message - there can only be one!
				RewardClaimer rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));
			
				rewBadge.GetComponent<Renderer>().material.mainTexture = rC.coinSingle;
				rewMessage.GetComponent<TextMesh>().text = "  Unlock\n  Prize Challenge";
				rewBadge.SetActive(true);
				rewMessage.SetActive(true);
				rewBanner.SetActive(true);
				tM.CentreObjects(rewBadge, rewMessage, 0);
				unlockBox = true;
			}
		}
		
		// if we're not unlocking anything, turn off the banner and messages
		if (!unlockBox) {
			rewBadge.SetActive(false);
			rewMessage.SetActive(false);
			rewBanner.SetActive(false);
		}

		// deal with genius display objects
		if (geniusLocked) {
			showChallengeDisplayObject.transform.FindChild("Points").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("ChallengeNum1").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("ChallengeNum2").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("ChallengeNum3").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("Captures").gameObject.SetActive(true);
			// Genius level n needs A+ on the five normal levels 5n-4 to 5n. For example, genius
			// level 2 shows "levels 6 to 10".
			showChallengeDisplayObject.transform.FindChild("Captures").GetComponent<TextMesh>().text = "Unlock by getting A+\nin levels " + (-nG.currentLevel * 5 - 4) + " to " + (-nG.currentLevel * 5);
			showChallengeDisplayObject.transform.FindChild("Captures").transform.localPosition = new Vector3(0, origY, showChallengeDisplayObject.transform.FindChild("Captures").transform.localPosition.z);
		} else {
			// not genius, or genius but unlocked
			SetChallengeInfo(showChallengeDisplayObject, origChallengeScale, origX, origY);
		}

		// work out if we need to show power up box
		GameObject objPowerOps;
		Vector3 tmpPos;
		objPowerOps = showChallengeDisplayObject.transform.FindChild("Bottom").gameObject;

		// With no power-up row, every tool element is hidden and the Bottom section moves up to
		// bottomYNoTools. The value left in tmpPos.y is checked again further down to choose the
		// box's final height.
		if (geniusLocked || !pOM.PowerOpsAvailable()) {
			showChallengeDisplayObject.transform.FindChild("Tool1").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("Tool2").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("Tool3").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("HelperText").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("ButtonChange").gameObject.SetActive(false);
			showChallengeDisplayObject.transform.FindChild("Panel").gameObject.SetActive(false);
			tmpPos = objPowerOps.transform.localPosition;
			tmpPos.y = bottomYNoTools;
			objPowerOps.transform.localPosition = tmpPos;
		} else {
			// move the bottom section below the power up box
			tmpPos = objPowerOps.transform.localPosition;
			tmpPos.y = bottomYWithTools;
			objPowerOps.transform.localPosition = tmpPos;
			SetHelpers();
		}

		// Scales the box down to the tile width so that the tween below looks like the box growing
		// out of the tile.
		showChallengeDisplayObject.transform.localScale = new Vector3(wM.levelWidth, wM.levelWidth, boxScale.z);

    // Training (100000) has no tile on the wall, so the box starts at the camera's centre instead
    // of at a level or genius tile.
    if (nG.currentLevel == 100000) {
      // show challenge on the screen
      showChallengeDisplayObject.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, -6);
    } else if (nG.currentLevel > 0) {
      // show challenge on top of the active level display object
      showChallengeDisplayObject.transform.position = new Vector3(wM.levelDisplayObject[nG.currentLevel].transform.position.x,
                                                                  wM.levelDisplayObject[nG.currentLevel].transform.position.y, -6);
    } else {
      // show challenge on top of the active level display object
      showChallengeDisplayObject.transform.position = new Vector3(wM.geniusDisplayObject[nG.currentLevel * -1].transform.position.x,
                                                                  wM.geniusDisplayObject[nG.currentLevel * -1].transform.position.y, -6);
    }

    LeanTween.scale(showChallengeDisplayObject, boxScale, 0.25f).setEase(LeanTweenType.easeOutBack);
    // The box's final y is the camera's y plus one tenth of the world height when the tool row is
    // hidden, or one seventh when it is shown.
    if (tmpPos.y == bottomYNoTools) {
      LeanTween.move(showChallengeDisplayObject, new Vector3(0, Camera.main.transform.position.y + wC.worldHeight / 10, showChallengeDisplayObject.transform.position.z), 0.25f).setEase(LeanTweenType.easeOutBack);
    } else {
      LeanTween.move(showChallengeDisplayObject, new Vector3(0, Camera.main.transform.position.y + wC.worldHeight / 7, showChallengeDisplayObject.transform.position.z), 0.25f).setEase(LeanTweenType.easeOutBack);
    }

    // Training sessions keep the earlier values. Normal levels read ratingPerLevel and genius
    // levels read ratingPerExam at the negated index. The wall grade and the played grade both
    // start out equal.
    if( nG.currentLevel != 100000 ) {
      if (nG.currentLevel > 0) {
        previousGradeOnWall = previousGradePlayed = pS.ratingPerLevel[nG.currentLevel];
        previousPosition = fM.PositionOnLevel(nG.currentLevel, 0);
      } else {
        previousGradeOnWall = previousGradePlayed = pS.ratingPerExam[-nG.currentLevel];
        previousPosition = fM.PositionOnExam(-nG.currentLevel, 0);
      }
    }
	}

	/// <summary>
	/// Fills the Tool1 to Tool3 slots with the icons of the chosen power-ups, in array order. One
	/// power-up uses only the centre slot. Two power-ups, or more than two without the third slot
	/// bought, use the outer slots pulled in to half their x. Any other count uses all three slots
	/// at their original x.
	/// </summary>
	public void SetHelpers() {
		GameObject helperObject1, helperObject2, helperObject3;
		int numPowerOps = pOM.NumPowerOpsAvailable();

		// if there are power ops available, display the helper text - otherwise the labels are off frame
		showChallengeDisplayObject.transform.FindChild("HelperText").gameObject.SetActive(true);
		showChallengeDisplayObject.transform.FindChild("Panel").gameObject.SetActive(true);

		helperObject1 = showChallengeDisplayObject.transform.FindChild("Tool1").gameObject;
		helperObject2 = showChallengeDisplayObject.transform.FindChild("Tool2").gameObject;
		helperObject3 = showChallengeDisplayObject.transform.FindChild("Tool3").gameObject;

		// if there's one chosen, display it
		if (numPowerOps == 1) {
			helperObject1.SetActive(false);
			helperObject2.SetActive(true);
			helperObject3.SetActive(false);
			// navigate through and show chosen one.
			for (int i = 0; i < PowerOpManager.NumPowerOps; i++)
				if (pOM.powerOpChosen[i])
					helperObject2.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[i,0];
		} else if ((numPowerOps == 2) || ((numPowerOps > 2) && (pOM.thirdSlotBought == false))) {
			helperObject1.SetActive(true);
			helperObject2.SetActive(false);
			helperObject3.SetActive(true);
			int i = 0;
			for (; i < PowerOpManager.NumPowerOps; i++)
				if (pOM.powerOpChosen[i]) {
					helperObject1.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[i,0];
					break;
				}
			// Skips past the power-up just placed, so the next scan finds the next chosen one. If
			// the first scan found nothing, this step pushes i past the end and the later scans do
			// nothing.
			i++;
			for (; i < PowerOpManager.NumPowerOps; i++)
				if (pOM.powerOpChosen[i]) {
					helperObject3.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[i,0];
					break;
				}
			Vector3 tmpPos = helperObject1.transform.localPosition;
			tmpPos.x = origHelper1X / 2;
			helperObject1.transform.localPosition = tmpPos;

			tmpPos = helperObject3.transform.localPosition;
			tmpPos.x = origHelper3X / 2;
			helperObject3.transform.localPosition = tmpPos;
		} else {
			helperObject1.SetActive(true);
			helperObject2.SetActive(true);
			helperObject3.SetActive(true);
			int i = 0;
			for (; i < PowerOpManager.NumPowerOps; i++)
				if (pOM.powerOpChosen[i]) {
					helperObject1.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[i,0];
					break;
				}
			i++;
			for (; i < PowerOpManager.NumPowerOps; i++)
				if (pOM.powerOpChosen[i]) {
					helperObject2.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[i,0];
					break;
				}
			i++;
			for (; i < PowerOpManager.NumPowerOps; i++)
				if (pOM.powerOpChosen[i]) {
					helperObject3.GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[i,0];
					break;
				}
			Vector3 tmpPos = helperObject1.transform.localPosition;
			tmpPos.x = origHelper1X;
			helperObject1.transform.localPosition = tmpPos;

			tmpPos = helperObject3.transform.localPosition;
			tmpPos.x = origHelper3X;
			helperObject3.transform.localPosition = tmpPos;
		}

		// The Change button appears only when there are more power-ups than visible slots: three
		// or more with two slots, or four or more once the third slot is bought.
		if (((numPowerOps > 2) && (pOM.thirdSlotBought == false)) || ((numPowerOps > 3) && (pOM.thirdSlotBought))) {
			showChallengeDisplayObject.transform.FindChild("ButtonChange").gameObject.SetActive(true);
		} else {
			showChallengeDisplayObject.transform.FindChild("ButtonChange").gameObject.SetActive(false);
		}

	}

	/// <summary>
	/// Lays out the challenge rows of panel g from the LevelManager data. The icons are reset to
	/// origS, origX and origY first, so repeated calls never compound earlier moves. Vertical
	/// placement depends on whether the Points line is shown, and the content depends on
	/// lM.challengeType. Types 0 and 4 are number targets, 1 and 5 capture squares, 2 and 6 collect
	/// ribbons, and 3 covers targets. Types 4, 5 and 6 also show a points score.
	/// </summary>
	public void SetChallengeInfo(GameObject g, Vector3 origS, Vector3 origX, float origY) {
		float sz;

		// level2Y is halfway between the capture row and the Points line, used when Points is
		// hidden. With origY at 0 and Points at 1, the rows sit at 0.5.
		float bottomLevelY = origY, level2Y = origY - (origY - g.transform.Find("Points").transform.localPosition.y) / 2;

		Transform obj, obj2, obj3;
		obj = g.transform.FindChild("ChallengeNum1").transform;
		obj2 = g.transform.FindChild("ChallengeNum2").transform;
		obj3 = g.transform.FindChild("ChallengeNum3").transform;

		obj.localScale = origS;
		obj2.localScale = origS;
		obj3.localScale = origS;
		
		obj.localPosition = new Vector3(origX.x, origY, obj.localPosition.z);
		obj2.localPosition = new Vector3(origX.y, origY, obj2.localPosition.z);
		obj3.localPosition = new Vector3(origX.z, origY, obj3.localPosition.z);

    // Measured after the reset and before any icon moves: the span from the left edge of
    // ChallengeNum1's Count label to the right edge of ChallengeNum3. The two-number and
    // three-number spreads below are insets within this width.
    float boxWidth = obj3.GetComponent<Renderer>().bounds.max.x - obj.FindChild("Count").transform.GetComponent<Renderer>().bounds.min.x;
		
    ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
		// Outside a prize challenge, the score types show the points target and keep the rows at
		// origY, and other types hide Points and lift the rows to level2Y. Inside a prize
		// challenge, Points shows a time limit if lM.timer is positive, and otherwise a move
		// limit.
		if (cM.currentPrizeChallenge == ChallengeManager.None) {
			if (lM.challengeType == 5 || lM.challengeType == 4 || lM.challengeType == 6) {
				g.transform.FindChild("Points").transform.GetComponent<TextMesh>().text = "score " + lM.cGradeScore.ToString() + " points";
				g.transform.FindChild("Points").gameObject.SetActive(true);
				g.transform.FindChild("Captures").transform.localPosition = new Vector3(0, origY, g.transform.FindChild("Captures").transform.localPosition.z);
				
				obj.localPosition = new Vector3(obj.localPosition.x, bottomLevelY, obj.localPosition.z);
				obj2.localPosition = new Vector3(obj2.localPosition.x, bottomLevelY, obj2.localPosition.z);
				obj3.localPosition = new Vector3(obj3.localPosition.x, bottomLevelY, obj3.localPosition.z);
			} else {
				g.transform.FindChild("Points").gameObject.SetActive(false);
				g.transform.FindChild("Captures").transform.localPosition = new Vector3(0, level2Y, g.transform.FindChild("Captures").transform.localPosition.z);
				
				obj.localPosition = new Vector3(obj.localPosition.x, level2Y, obj.localPosition.z);
				obj2.localPosition = new Vector3(obj2.localPosition.x, level2Y, obj2.localPosition.z);
				obj3.localPosition = new Vector3(obj3.localPosition.x, level2Y, obj3.localPosition.z);
			}
		} else {
			g.transform.FindChild("Points").gameObject.SetActive(true);
			if (lM.timer > 0) {
				// A timer of 125 gives 2 minutes and 125 - 120 = 5 seconds, which is shown as
				// "Time: 02:05".
				int minutes = lM.timer / 60;
				g.transform.FindChild("Points").transform.GetComponent<TextMesh>().text = string.Format("Time: {0:00}:{1:00}", minutes, lM.timer - minutes * 60);
			} else
				g.transform.FindChild("Points").transform.GetComponent<TextMesh>().text = lM.maxMoves.ToString() + " swipes";

			obj.localPosition = new Vector3(obj.localPosition.x, bottomLevelY, obj.localPosition.z);
			obj2.localPosition = new Vector3(obj2.localPosition.x, bottomLevelY, obj2.localPosition.z);
			obj3.localPosition = new Vector3(obj3.localPosition.x, bottomLevelY, obj3.localPosition.z);
		}

		if (lM.challengeType == 1 || lM.challengeType == 5) {
			g.transform.FindChild("Captures").transform.GetComponent<TextMesh>().text = "Capture " + lM.numCaptures.ToString() + " squares";
			obj.gameObject.SetActive(false);
			obj2.gameObject.SetActive(false);
			obj3.gameObject.SetActive(false);
			g.transform.FindChild("Captures").gameObject.SetActive(true);
		} else if (lM.challengeType == 2 || lM.challengeType == 6) {
			obj.gameObject.SetActive(false);
			obj3.gameObject.SetActive(false);
			obj2.gameObject.SetActive(true);
			obj2.GetComponent<Renderer>().material.mainTexture = ribbonTexture;
			obj2.FindChild("Number").GetComponent<TextMesh>().text = string.Empty;
			obj2.FindChild("Count").GetComponent<TextMesh>().text = "Collect " + lM.numCaptures.ToString() + " x";
			obj2.transform.localScale = origS * 1.1f;
			
			// sz is the combined width of the icon and its Count label. Positioning the icon's
			// centre at middle + sz/2 - iconWidth/2 puts its right edge at middle + sz/2.
			sz = obj2.GetComponent<Renderer>().bounds.size.x + obj2.FindChild("Count").transform.GetComponent<Renderer>().bounds.size.x;
			obj2.transform.position = new Vector3(g.transform.position.x + sz / 2 - obj2.GetComponent<Renderer>().bounds.size.x / 2, obj2.position.y, obj2.position.z);
			
			g.transform.FindChild("Captures").gameObject.SetActive(false);
		} else if (lM.challengeType == 3) {
			obj.gameObject.SetActive(false);
			obj3.gameObject.SetActive(false);
			obj2.gameObject.SetActive(true);
			obj2.GetComponent<Renderer>().material.mainTexture = lD.squareTarget;
			obj2.FindChild("Number").GetComponent<TextMesh>().text = string.Empty;
			obj2.FindChild("Count").GetComponent<TextMesh>().text = "Cover " + lM.numCaptures.ToString() + " ";
			obj2.transform.localScale = origS * 1.1f;
			
			sz = obj2.GetComponent<Renderer>().bounds.size.x + obj2.FindChild("Count").transform.GetComponent<Renderer>().bounds.size.x;
			obj2.transform.position = new Vector3(g.transform.position.x + sz / 2 - obj2.GetComponent<Renderer>().bounds.size.x / 2, obj2.position.y, obj2.position.z);
			
			g.transform.FindChild("Captures").gameObject.SetActive(false);			
		} else if (lM.challengeType == 0 || lM.challengeType == 4) {
			float middle = g.transform.position.x;
			
			g.transform.FindChild("Captures").gameObject.SetActive(false);
			
			if (lM.numNums == 1) {
				obj.gameObject.SetActive(false);
				obj3.gameObject.SetActive(false);
				obj2.gameObject.SetActive(true);

				// Values up to 9 use the capturedSquare texture with the same index. Larger values
				// use capturedBigSquare indexed by the last digit, so 23 becomes 23 - 20 = 3.
				if (lM.challengeNum[0,0] <= 9)
					obj2.GetComponent<Renderer>().material.mainTexture = lD.capturedSquare[lM.challengeNum[0,0]];
				else
					obj2.GetComponent<Renderer>().material.mainTexture = lD.capturedBigSquare[lM.challengeNum[0, 0] - (lM.challengeNum[0, 0] / 10) * 10];

        obj2.FindChild("Number").GetComponent<TextMesh>().text = lM.challengeNum[0, 0].ToString();
				obj2.FindChild("Count").GetComponent<TextMesh>().text = "make " + lM.challengeNum[0,1].ToString() + "x";
				obj2.transform.localScale = new Vector3(origS.x * 1.1f, origS.y * 1.1f, origS.z);
				
				// Same centring as the ribbon case. With an icon 1 wide and a label 2 wide, sz is
				// 3 and the icon spans middle + 0.5 to middle + 1.5.
				sz = obj2.FindChild("Count").transform.GetComponent<Renderer>().bounds.size.x + obj2.GetComponent<Renderer>().bounds.size.x;
				obj2.transform.position = new Vector3(middle + sz / 2 - obj2.GetComponent<Renderer>().bounds.size.x / 2, obj2.transform.position.y, obj2.transform.position.z);	
				// Sets the label's x to middle - sz/2 plus the label's width. In the example above
				// this is middle - 1.5 + 2 = middle + 0.5, which matches the icon's left edge.
				obj2.FindChild("Count").transform.position = new Vector3(middle - sz / 2 + obj2.FindChild("Count").transform.GetComponent<Renderer>().bounds.size.x, obj2.FindChild("Count").transform.position.y, obj2.FindChild("Count").transform.position.z);
				
			}
			
			if (lM.numNums == 2) {
				obj.gameObject.SetActive(true);
				obj3.gameObject.SetActive(true);
				obj2.gameObject.SetActive(false);
	
				if (lM.challengeNum[0,0] <= 9)
					obj.GetComponent<Renderer>().material.mainTexture = lD.capturedSquare[lM.challengeNum[0,0]];
				else
					obj.GetComponent<Renderer>().material.mainTexture = lD.capturedBigSquare[lM.challengeNum[0, 0] - (lM.challengeNum[0, 0] / 10) * 10];
				
        obj.FindChild("Number").GetComponent<TextMesh>().text = lM.challengeNum[0, 0].ToString();
				obj.FindChild("Count").GetComponent<TextMesh>().text = lM.challengeNum[0,1].ToString() + "x";

				if (lM.challengeNum[1,0] <= 9)
					obj3.GetComponent<Renderer>().material.mainTexture = lD.capturedSquare[lM.challengeNum[1,0]];
				else
					obj3.GetComponent<Renderer>().material.mainTexture = lD.capturedBigSquare[lM.challengeNum[1, 0] - (lM.challengeNum[1, 0] / 10) * 10];
				
        obj3.FindChild("Number").GetComponent<TextMesh>().text = lM.challengeNum[1, 0].ToString();
				obj3.FindChild("Count").GetComponent<TextMesh>().text = lM.challengeNum[1,1].ToString() + "x";
				
				obj.localScale = new Vector3(origS.x * 1.1f, origS.y * 1.1f, origS.z);
				obj3.localScale = new Vector3(origS.x * 1.1f, origS.y * 1.1f, origS.z);
				
				// With two numbers, the first group (label and icon) starts 12.5% of boxWidth in
				// from the left, and the second icon's right edge sits 12.5% in from the right.
				obj.position = new Vector3(middle - boxWidth / 2 + boxWidth * 0.125f + obj.FindChild("Count").transform.GetComponent<Renderer>().bounds.size.x + obj.GetComponent<Renderer>().bounds.size.x / 2, obj.position.y, obj.position.z);
				obj3.position = new Vector3(middle + boxWidth / 2 - boxWidth * 0.125f - obj3.GetComponent<Renderer>().bounds.size.x / 2, obj3.position.y, obj3.position.z);
			}

			if (lM.numNums == 3) {
				obj.gameObject.SetActive(true);
				obj2.gameObject.SetActive(true);
				obj3.gameObject.SetActive(true);
				
				if (lM.challengeNum[0,0] <= 9)
					obj.GetComponent<Renderer>().material.mainTexture = lD.capturedSquare[lM.challengeNum[0,0]];
				else
					obj.GetComponent<Renderer>().material.mainTexture = lD.capturedBigSquare[lM.challengeNum[0, 0] - (lM.challengeNum[0, 0] / 10) * 10];
				
        obj.FindChild("Number").GetComponent<TextMesh>().text = lM.challengeNum[0, 0].ToString();
				obj.FindChild("Count").GetComponent<TextMesh>().text = lM.challengeNum[0,1].ToString() + "x";
				
				if (lM.challengeNum[1,0] <= 9)
					obj2.GetComponent<Renderer>().material.mainTexture = lD.capturedSquare[lM.challengeNum[1,0]];
				else
					obj2.GetComponent<Renderer>().material.mainTexture = lD.capturedBigSquare[lM.challengeNum[1, 0] - (lM.challengeNum[1, 0] / 10) * 10];
				
        obj2.FindChild("Number").GetComponent<TextMesh>().text = lM.challengeNum[1, 0].ToString();
				obj2.FindChild("Count").GetComponent<TextMesh>().text = lM.challengeNum[1,1].ToString() + "x";

				if (lM.challengeNum[2,0] <= 9)
					obj3.GetComponent<Renderer>().material.mainTexture = lD.capturedSquare[lM.challengeNum[2,0]];
				else
					obj3.GetComponent<Renderer>().material.mainTexture = lD.capturedBigSquare[lM.challengeNum[2, 0] - (lM.challengeNum[2, 0] / 10) * 10];
				
        obj3.FindChild("Number").GetComponent<TextMesh>().text = lM.challengeNum[2, 0].ToString();
				obj3.FindChild("Count").GetComponent<TextMesh>().text = lM.challengeNum[2,1].ToString() + "x";
				
				// With three numbers, the outer groups use a 1% inset. The middle group is then
				// centred in the gap between the first icon's right edge and the third group's
				// label.
				obj.position = new Vector3(middle - boxWidth / 2 + boxWidth * 0.01f + obj.FindChild("Count").transform.GetComponent<Renderer>().bounds.size.x + obj.GetComponent<Renderer>().bounds.size.x / 2, obj.position.y, obj.position.z);
				obj3.position = new Vector3(middle + boxWidth / 2 - boxWidth * 0.01f - obj3.GetComponent<Renderer>().bounds.size.x / 2, obj3.position.y, obj3.position.z);

				float obj2CountWidth = obj2.transform.FindChild("Count").GetComponent<Renderer>().bounds.size.x;
				float obj2ObjWidth = obj2.GetComponent<Renderer>().bounds.size.x;
				float spaceLeft = obj3.FindChild("Count").GetComponent<Renderer>().bounds.min.x - obj.GetComponent<Renderer>().bounds.max.x;
				
				// With spaceLeft 4, label width 1 and icon width 1, the centre lands at obj's
				// right edge + 1 + 1 + 0.5. This leaves 1 unit of space on each side of the middle
				// group.
				obj2.position = new Vector3(obj.GetComponent<Renderer>().bounds.max.x + (spaceLeft - (obj2CountWidth + obj2ObjWidth)) / 2 + obj2CountWidth + obj2ObjWidth / 2, obj2.position.y, obj2.position.z);
			}
		}
   }

	/// <summary>
	/// Cancels the entry tweens first so they cannot keep moving the box. It then drops the box one
	/// world height and, once that finishes, parks it at z -101.
	/// </summary>
	public void RemoveChallenge() {
		LeanTween.cancel(showChallengeDisplayObject);
		LeanTween.moveLocalY(showChallengeDisplayObject, showChallengeDisplayObject.transform.position.y - wC.worldHeight, 0.25f).setEase(LeanTweenType.easeInBack);
		LeanTween.moveLocalZ(showChallengeDisplayObject, -101, 0.1f).setDelay(0.25f);
	}

  /// <summary>
  /// Sets the title and background texture by level code. 100000 is a training session, with the
  /// texture chosen by the sign of the difficulty. 200000 is a prize challenge, with the texture
  /// chosen by Easy, Medium or Hard. Positive values are normal levels and negative values are
  /// genius levels. A level of 0 matches no branch, so the box keeps its previous texture and
  /// title.
  /// </summary>
  private void SetLoseBoxForLevel(GameObject box) {
    if (nG.currentLevel == 100000) {
      Training tT = (Training)FindObjectOfType(typeof(Training));

      box.transform.FindChild("Title").GetComponent<TextMesh>().text = "Lost Session " + (tT.sessionJustTrained + 1);
      if (tT.trainingDifficulty < 0) {
        box.GetComponent<Renderer>().material.mainTexture = showCustomEasyTexture;
      }
      if (tT.trainingDifficulty == 0) {
        box.GetComponent<Renderer>().material.mainTexture = showCustomMedTexture;
      }
      if (tT.trainingDifficulty > 0) {
        box.GetComponent<Renderer>().material.mainTexture = showCustomHardTexture;
      }
    } else if (nG.currentLevel == 200000) {
      ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));

      box.transform.FindChild("Title").GetComponent<TextMesh>().text = "FAILED CHALLENGE";
      if (cM.currentPrizeChallenge == ChallengeManager.Easy) {
        box.GetComponent<Renderer>().material.mainTexture = showCustomEasyTexture;
      }
      if (cM.currentPrizeChallenge == ChallengeManager.Medium) {
        box.GetComponent<Renderer>().material.mainTexture = showCustomMedTexture;
      }
      if (cM.currentPrizeChallenge == ChallengeManager.Hard) {
        box.GetComponent<Renderer>().material.mainTexture = showCustomHardTexture;
      }

    } else if (nG.currentLevel > 0) {
      box.transform.FindChild("Title").GetComponent<TextMesh>().text = "FAILED LEVEL " + nG.currentLevel;
      box.GetComponent<Renderer>().material.mainTexture = showChallengeTexture;
    } else if (nG.currentLevel < 0) {
      box.transform.FindChild("Title").GetComponent<TextMesh>().text = "FAILED GENIUS LEVEL";
      box.GetComponent<Renderer>().material.mainTexture = showGeniusTexture;
    }
  }

  /// <summary>
  /// RefreshDiplomas draws the icons Diploma1 to DiplomaN opaque for the current count N, and then
  /// DiplomaN, the last lit icon, fades out over 1.5 seconds. Setting the displayed count to N - 1
  /// makes Update redraw whenever dP.numDiplomas differs from that value.
  /// </summary>
  public void ShowLoseDiploma() {
    SetLoseBoxForLevel(loseDiplomaObject);
    loseDiplomaObject.transform.FindChild("TryAgain").FindChild("ButtonText").GetComponent<TextMesh>().text = "Try Again";
    loseDiplomaObject.transform.position = new Vector3(0, Camera.main.transform.position.y + wC.worldHeight, -6);
    loseDiplomaObject.transform.FindChild("Message").GetComponent<TextMesh>().text = "Oops - lost a diploma\n" + GetLosingComment();
    RefreshDiplomas();
    LeanTween.moveLocalY(loseDiplomaObject, 0, 0.25f).setEase(LeanTweenType.easeOutBack);
    Debug.Log("num diploma " + dP.numDiplomas);
    LeanTween.alpha(loseDiplomaObject.transform.FindChild("Diploma" + dP.numDiplomas).gameObject,0,1.5f).setDelay(0.25f);
    nG.choiceMade = 0;
    numDiplomasDisplayed = dP.numDiplomas - 1;
    showingLoseDiploma = true;
  }

  /// <summary>
  /// Diploma icons are numbered from 1. With 2 of 5 diplomas, Diploma1 and Diploma2 are opaque and
  /// Diploma3 to Diploma5 are transparent. The countdown text is cleared here, and Update writes it
  /// again.
  /// </summary>
  private void RefreshDiplomas() {
    for (int i = 0; i < Diploma.MaxDiplomas; i++) {
      GameObject tmp = loseDiplomaObject.transform.FindChild("Diploma" + (i+1)).gameObject;
      Color c = tmp.GetComponent<Renderer>().material.color;
      if (i < dP.numDiplomas) c.a = 1;
      else c.a = 0;
      tmp.GetComponent<Renderer>().material.color = c;
    }
    numDiplomasDisplayed = dP.numDiplomas;
    timeTillNextDiploma.text = string.Empty;
  }

  /// <summary>
  /// Slides the box down, parks it at the hidden depth, and stops Update from polling the diplomas.
  /// </summary>
  public void RemoveLoseDiploma() {
    LeanTween.moveLocalY(loseDiplomaObject, loseDiplomaObject.transform.position.y - wC.worldHeight, 0.25f).setEase(LeanTweenType.easeInBack);
    LeanTween.moveLocalZ(loseDiplomaObject, wC.hidden.z, 0.1f).setDelay(0.25f);
    showingLoseDiploma = false;
  }

  /// <summary>
  /// Training returns a difficulty header and a fixed line. Otherwise the method measures how far
  /// short the player fell (numAway) and picks a random line from a band. Unity's integer
  /// Random.Range excludes its upper bound, so numAway 1 picks from entries 0–2, 2 or 3 picks from
  /// entries 3–5, and anything larger picks from entries 6–10.
  /// </summary>
  private string GetLosingComment() {
		int numAway, i;
    string[] comment = new string[11];
    
    if (nG.currentLevel == 100000) {
      Training tT = (Training)FindObjectOfType(typeof(Training));
      if (tT.trainingDifficulty < 0) {
        // The difficulty is negated so that easy values print as positive. For example, a
        // difficulty of -2 shows "EASY 2.0".
        comment[0] = string.Format("<size=50>Difficulty Rating - EASY {0:#.0}\n\n", -tT.trainingDifficulty);
      }
      if (tT.trainingDifficulty == 0) {
        comment[0] = string.Format("<size=50>Difficulty Rating - STANDARD\n\n");
      }
      if (tT.trainingDifficulty > 0) {
        comment[0] = string.Format("<size=50>Difficulty Rating - HARD {0:#.0}\n\n", tT.trainingDifficulty);
      }
      comment[0] += "Maybe lost, but still a decent\nwork-out for the brain!</size>";
      return comment[0];
    }
    
		comment[0] = "But you're so very close!";
		comment[1] = "But you almost had it!";
		comment[2] = "But you almost nailed it!";
		comment[3] = "But you're very nearly there!";
		comment[4] = "But you're getting close!";
		comment[5] = "But not far off!";
		comment[6] = "Keep on trying!";
		comment[7] = "You'll make it soon!";
		comment[8] = "Don't give up!";
		comment[9] = "It can be done!";
		comment[10] = "You can do it!";
		
    numAway = 0;
    
    if (lM.challengeType == 0) {
			// add up how many captures short we were, as a guide to comment chosen
			for (i = 0; i < lM.numNums; i++) {
				if (lP.doneNum[i] < lM.challengeNum[i,1])
					numAway += lM.challengeNum[i,1] - lP.doneNum[i];
			}
		}
		
		if (lM.challengeType == 1 || lM.challengeType == 2)
			if (lP.doneNum[0] < lM.numCaptures)
				numAway = lM.numCaptures - lP.doneNum[0];
			
		if (lM.challengeType == 5 || lM.challengeType == 6) {
			if (lP.doneNum[0] < lM.numCaptures)
				numAway = lM.numCaptures - lP.doneNum[0];
			// check on scores too - got the captures okay, and ran out of moves?
			if ((numAway == 0) && (lP.currentScore < lM.cGradeScore)) {
				numAway = lM.cGradeScore - lP.currentScore;
				if (numAway > 1000) numAway = 4;
				else if (numAway > 500)  numAway = 3;
				else numAway = 1;
			}
		}

		if (lM.challengeType == 4) {
			// add up how many captures short we were, as a guide to comment chosen
			for (i = 0; i < lM.numNums; i++) {
				if (lP.doneNum[i] < lM.challengeNum[i,1])
					numAway += lM.challengeNum[i,1] - lP.doneNum[i];
			}
			// check on scores too - got the captures okay, and ran out of moves?
			if ((numAway == 0) && (lP.currentScore < lM.cGradeScore)) {
				numAway = lM.cGradeScore - lP.currentScore;
				if (numAway > 1000) numAway = 4;
				else if (numAway > 500)  numAway = 3;
				else numAway = 1;
			}
		}

		// This is reached when no shortfall was found. Challenge type 3 is not tallied above, so
		// it also ends here.
		if (numAway == 0) {
      Debug.Log("ERROR - lost level doesnt appear lost!");
			return "Better luck next time!";
    }
		
		if (numAway == 1) return comment[Random.Range(0,3)];
		if (numAway <= 3) return comment[Random.Range(3,6)];
		return comment[Random.Range(6,11)];		
	}

  /// <summary>
  /// Reads a Camera component from this GameObject, so the script must sit on the camera's object.
  /// The box starts one world height above the camera's position and eases down to y 0.
  /// </summary>
  public void ShowLose() {
    Training tT = (Training)FindObjectOfType(typeof(Training));

    loseDisplayObject.transform.position = new Vector3(GetComponent<Camera>().transform.position.x, GetComponent<Camera>().transform.position.y + wC.worldHeight, -6);
    SetLoseBoxForLevel(loseDisplayObject);
    loseDisplayObject.transform.FindChild("Message").GetComponent<TextMesh>().text = GetLosingComment();
    if (nG.currentLevel == 100000) {
      // The title shows sessionJustTrained + 1, so the button offers the session number after
      // that.
      loseDisplayObject.transform.FindChild("TryAgain").FindChild("ButtonText").GetComponent<TextMesh>().text = "Session " + (tT.sessionJustTrained + 2);
    } else {
      loseDisplayObject.transform.FindChild("TryAgain").FindChild("ButtonText").GetComponent<TextMesh>().text = "Try Again";
    }
    LeanTween.moveLocalY(loseDisplayObject, 0, 0.25f).setEase(LeanTweenType.easeOutBack);
    nG.choiceMade = 0;
	}

	/// <summary>
	/// Only slides the box down by one world height. Its depth stays at -6.
	/// </summary>
	public void RemoveLose() {
		LeanTween.moveLocalY(loseDisplayObject, loseDisplayObject.transform.position.y - wC.worldHeight, 0.25f).setEase(LeanTweenType.easeInBack);
	}

	/// <summary>
	/// A non-empty text argument replaces the banner message and leaves levelRating as it was. An
	/// empty argument ranks the final score in steps of a = 11.5% of the A+ score. With an A+ score
	/// of 2000, a is 230, so a final score of 1500 beats 6a (1380) but not 7a (1610), giving
	/// "Awesome". levelRating is later shown on the report card.
	/// </summary>
	public void ShowLevelWon(string text) {
		TextMesh tmp;
		float a;
    if (text != string.Empty) {
      tmp = levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>();
      tmp.text = text;
    }else{
      a = (lM.aPlusGradeScore * 1.15f) / 10;
      int finalScore = lP.GetFinalScore();

      if (finalScore > a * 10) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Exceptional";
        levelRating = "Beyond Belief";
      } else if (finalScore > a * 9) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Astounding";
        levelRating = "Sublime Execution";
      } else if (finalScore > a * 8) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Incredible";
        levelRating = "Stunning Strategy";
      } else if (finalScore > a * 7) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Spectacular";
        levelRating = "Beautifully Calculated";
      } else if (finalScore > a * 6) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Awesome";
        levelRating = "A Masterclass";
      } else if (finalScore > a * 5) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Amazing";
        levelRating = "Memorable Math";
      } else if (finalScore > a * 4) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Brilliant";
        levelRating = "Admirable Arithmetic";
      } else if (finalScore > a * 3) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Terrific";
        levelRating = "Showing Real Talent";
      } else if (finalScore > a * 2) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Remarkable";
        levelRating = "Comfortable Performance";
      } else if (finalScore > a * 1) {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Great Stuff";
        levelRating = "Above Average";
      } else {
        levelCompletedBox.transform.FindChild("Message").GetComponent<TextMesh>().text = "Well Done";
        levelRating = "Enough To Win";
      }
    }

	  sM.PlayEffect(SoundManager.LevelWonA);

		// Enters from one world width to the left. When it stops, UnShowLevelWon sends it out to
		// the right after a 1-second delay and parks it at z -101 at 1.5 seconds.
		levelCompletedBox.transform.position = new Vector3(-wC.worldWidth, 0, -6);
    LeanTween.moveLocalX(levelCompletedBox, 0, 0.5f).setEase(LeanTweenType.easeOutBack).setOnComplete(UnShowLevelWon);

    StartCoroutine(RippleLevel());
	}

  void UnShowLevelWon() {
    LeanTween.moveLocalX(levelCompletedBox, wC.worldWidth, 0.5f).setEase(LeanTweenType.easeInBack).setDelay(1f);
    LeanTween.moveLocalZ(levelCompletedBox, -101, 0.1f).setDelay(1.5f);
  }

	/// <summary>
	/// Makes 25 random picks of a grid cell. Each cell that exists (levelMap &gt;= 0) and has no
	/// running iTween is punched, with a 0.1-second pause between punches, so fewer than 25 punches
	/// happen when picks land on holes or busy cells. Each punched cell is brought further forward
	/// than the one before, so later punches draw on top. Afterwards every existing cell returns to
	/// the standard LevelDisplayer depths.
	/// </summary>
	public IEnumerator RippleLevel() {
		int i, j, x, y, numTries;
		float newSquareDepth, newValueDepth;
    
    Vector3 tmp;
    
		yield return new WaitForSeconds(0.25f);
		
		newSquareDepth = -1.1f;
		newValueDepth = -1.3f;

    numTries = 0;
    while (numTries < 25) {
      x = Random.Range(0, lM.levelWidth);
      y = Random.Range(0, lM.levelHeight);
      
      if (lM.levelMap[x, y] >= 0 && iTween.Count(lD.squareDisplayObject[x, y]) == 0) {
        sM.PlayEffect(SoundManager.GridPop, 1, -1f);

        tmp = lD.squareDisplayObject[x, y].transform.position;
        tmp.z = newSquareDepth;
        lD.squareDisplayObject[x, y].transform.position = tmp;

        tmp = lD.valueDisplayObject[x, y].transform.position;
        tmp.z = newValueDepth;
        lD.valueDisplayObject[x, y].transform.position = tmp;

        lP.PunchSquare(x, y);
        
        newSquareDepth -= 0.1f;
        newValueDepth -= 0.1f;
        yield return new WaitForSeconds(0.1f);
      }
      numTries++;
    }

		for (i = 0; i < lM.levelWidth; i++)
			for (j = 0; j < lM.levelHeight; j++)
				if (lM.levelMap[i,j] >= 0) {
          tmp = lD.squareDisplayObject[i,j].transform.position;
          tmp.z = LevelDisplayer.squareDepth;
          lD.squareDisplayObject[i,j].transform.position = tmp;
					
          tmp = lD.valueDisplayObject[i,j].transform.position;
          tmp.z = LevelDisplayer.valueDepth;
          lD.valueDisplayObject[i,j].transform.position = tmp;
				}
	}

	/// <summary>
	/// Started by name so that RemoveReportCard can stop it with
	/// StopCoroutine("AwardGradeKillable").
	/// </summary>
	public void AwardGrade() {
		StartCoroutine("AwardGradeKillable");
	}

	/// <summary>
	/// Runs the report-card sequence. It labels the thresholds and resets the badges, slides the
	/// card in, and moves the player picture up to a height matching the score while Update counts
	/// and lights badges. It then enlarges the reached grade and shows the rating text.
	/// </summary>
	private IEnumerator AwardGradeKillable() {

    Vector3 tmpPos;

    string gradeReached = GetRatingFromScore(lP.currentScore, lM.cGradeScore, lM.aPlusGradeScore);
		int i, gradeValueReached = GetRatingValue(gradeReached);
		GameObject tmpObj;
		float pointerYPos = 0f;

		reportCardDisplayObject.transform.position = new Vector3(0, wC.worldHeight, -5);
		GameObject commentObj = reportCardDisplayObject.transform.FindChild("Comment").gameObject;
		commentObj.GetComponent<TextMesh>().text = "Grading...";
		
		reportCardScore.text = "0";
		
		// Score7 receives the A+ threshold and Score0 receives the C threshold. For example, i = 0
		// writes GetRatingFromValue(8), the A+ score, into Score7.
		for (i = 0; i < 8; i++) {
			// Score labels run from Score7 for A+ down to Score0 for C.
			reportCardDisplayObject.transform.FindChild("Score" + (7-i)).GetComponent<TextMesh>().text = string.Format("{0:#,##0}", GetScoreFromRating(GetRatingFromValue(8-i), lM.cGradeScore, lM.aPlusGradeScore));
		}
		
		// Puts the picture at its rest spot relative to the raised card. It then travels down with
		// the card as the card slides to y 0.
		reportCardPlayerPic.transform.position = new Vector3(reportCardPlayerPic.transform.position.x, playerPicStartY + wC.worldHeight, reportCardPlayerPic.transform.position.z);
		
		// Every badge is dimmed to alpha 0.25 at the base scale, every ripple is hidden, and every
		// lit flag is cleared, so a second award starts from a clean card.
		for (i = 0; i < 8; i++) {
			tmpObj = reportCardDisplayObject.transform.FindChild(GetRatingFromValue(i+1)).gameObject;
			tmpObj.transform.localScale = ratingScale;
			tmpPos = tmpObj.transform.localPosition;
			tmpPos.z = ratingDepth;
			tmpObj.transform.localPosition = tmpPos;
			Color col = tmpObj.GetComponent<Renderer>().material.color;
			col.a = 0.25f;
			tmpObj.GetComponent<Renderer>().material.color = col;
			alreadyLit[i] = false;
			
			tmpObj = reportCardDisplayObject.transform.FindChild(GetRatingFromValue(i+1) + "ripple").gameObject;
			tmpObj.transform.localScale = ratingScale;
			tmpPos = tmpObj.transform.localPosition;
			tmpPos.z = ratingDepth + 0.1f;
			tmpObj.transform.localPosition = tmpPos;
			col = tmpObj.GetComponent<Renderer>().material.color;
			col.a = 0;
			tmpObj.GetComponent<Renderer>().material.color = col;
		}
		
		LeanTween.moveLocalY(reportCardDisplayObject, 0, 0.25f).setEase(LeanTweenType.easeOutBack);
		yield return new WaitForSeconds(0.5f);

		// The pointer starts just above the reached grade's badge and moves up by the fraction of
		// the way the score is between that grade and the next one. With B at 1650, B+ at 1750 and
		// a score of 1700, it rises half the badge spacing.
		pointerYPos = reportCardDisplayObject.transform.FindChild(gradeReached).transform.position.y + 0.01f;
		
		// add so it hits the middle
		if (gradeValueReached < 8) {
			int nextGradeScore = GetScoreFromRating(GetRatingFromValue(gradeValueReached+1), lM.cGradeScore, lM.aPlusGradeScore);
			int gradeScore = GetScoreFromRating(GetRatingFromValue(gradeValueReached), lM.cGradeScore, lM.aPlusGradeScore);
			float yDiff = reportCardDisplayObject.transform.FindChild(GetRatingFromValue(gradeValueReached+1)).transform.position.y - pointerYPos;
			pointerYPos += yDiff * ((float)(lP.currentScore - gradeScore) / (nextGradeScore-gradeScore));
		} else {
			// For A+, the spacing between the A and A+ badges and the score gap between A and A+
			// are extended above A+. The pointer is capped at half a step above the A+ badge.
			float yDiff = pointerYPos - reportCardDisplayObject.transform.FindChild(GetRatingFromValue(gradeValueReached-1)).transform.position.y;
			int gradeScore = GetScoreFromRating(GetRatingFromValue(gradeValueReached), lM.cGradeScore, lM.aPlusGradeScore);
			int nextGradeScore = gradeScore + (gradeScore - GetScoreFromRating(GetRatingFromValue(7), lM.cGradeScore, lM.aPlusGradeScore));
			pointerYPos += yDiff * ((float)(lP.currentScore - gradeScore) / (nextGradeScore-gradeScore));
			float maxYPos = reportCardDisplayObject.transform.FindChild("A+").transform.position.y + (reportCardDisplayObject.transform.FindChild("A+").transform.position.y - reportCardDisplayObject.transform.FindChild("A").transform.position.y) / 2;
			if (pointerYPos > maxYPos)
				pointerYPos = maxYPos;
		}
		
		// Update divides by this value, so it is set before displayScore enables the counting.
		scoreYRange = pointerYPos - playerPicStartY;
		litRating = 1;
		displayScore = true;

		// The slide lasts 3.6 seconds × grade value / 8, so C takes 0.45 seconds and A+ takes 3.6
		// seconds.
		float slideTime = 1.2f * ((float)gradeValueReached / 8) * 3;
		LeanTween.moveY(reportCardDisplayObject.transform.FindChild("Friend").gameObject, pointerYPos, slideTime).setEase(LeanTweenType.easeOutQuad);
		
		// The wait is 0.1 seconds longer than the tween, so Update shows the exact score for at
		// least a few frames before counting stops.
		yield return new WaitForSeconds(slideTime + 0.1f);
		displayScore = false;

		// The reached badge moves one unit forward, doubles in size and pulses.
		tmpObj = reportCardDisplayObject.transform.FindChild(gradeReached).gameObject;
		tmpObj.transform.position = new Vector3(tmpObj.transform.position.x, tmpObj.transform.position.y, tmpObj.transform.position.z - 1);
		tmpObj.transform.localScale = new Vector3(tmpObj.transform.localScale.x * 2, tmpObj.transform.localScale.y * 2, tmpObj.transform.localScale.z);
		iTween.PunchScale(tmpObj, iTween.Hash("X", tmpObj.transform.localScale.x * 1.25f, "y", tmpObj.transform.localScale.y * 1.25f, "time", 1f));

    sM.PlayEffect(SoundManager.GetGrade, 1, Mathf.Pow(1.05946f, gradeValueReached));

    yield return new WaitForSeconds(0.5f);
		
		commentObj.transform.GetComponent<TextMesh>().text = levelRating;
		iTween.PunchScale(commentObj, iTween.Hash("X", commentObj.transform.localScale.x * 1.1f, "y", commentObj.transform.localScale.y * 1.1f, "time", 1));
    sM.PlayEffect(SoundManager.GetGrade, 1, Mathf.Pow(1.05946f, gradeValueReached - 19));
    
    yield return new WaitForSeconds(1f);
  }

  /// <summary>
  /// Stops the award sequence by name and cancels the picture's tween. The card then drops 1.5
  /// world heights.
  /// </summary>
  public void RemoveReportCard() {
    StopCoroutine("AwardGradeKillable");
    LeanTween.cancel(reportCardPlayerPic);
    LeanTween.moveLocalY(reportCardDisplayObject, reportCardDisplayObject.transform.position.y - wC.worldHeight * 1.5f, 0.3f).setEase(LeanTweenType.easeInBack);
  }

  /// <summary>
  /// Detaches the badge so it moves and scales in world space. It moves 1 unit forward and up by a
  /// quarter of its height while growing 2.5 times. The original parent is passed as the oncomplete
  /// parameter for ReParent.
  /// </summary>
  IEnumerator HighlightRating(GameObject dispObject) {
    Transform parent = dispObject.transform.parent;
    dispObject.transform.parent = null;
    iTween.MoveBy(dispObject, iTween.Hash("z", -1, "y", dispObject.transform.localScale.y * 0.25f, "time", 0.2f, "easetype", iTween.EaseType.linear));
    iTween.ScaleTo(dispObject, iTween.Hash("x", dispObject.transform.localScale.x * 2.5f, "y", dispObject.transform.localScale.y * 2.5f, "time", 0.2f, "easetype", iTween.EaseType.linear, "oncomplete", "ReParent", "oncompleteparams", parent));
    yield return null;
  }

  /// <summary>
  /// Mirrors HighlightRating. It shrinks the badge by 2.5 times and moves it back and down by the
  /// same quarter-height, computed from the pre-highlight scale.
  /// </summary>
  IEnumerator UnHighlightRating(GameObject dispObject) {
    Transform parent = dispObject.transform.parent;
    dispObject.transform.parent = null;
    iTween.MoveBy(dispObject, iTween.Hash("z", 1, "y", dispObject.transform.localScale.y / 2.5f * -0.25f, "time", 0.2f, "easetype", iTween.EaseType.linear));
    iTween.ScaleTo(dispObject, iTween.Hash("x", dispObject.transform.localScale.x / 2.5f, "y", dispObject.transform.localScale.y / 2.5f, "time", 0.2f, "easetype", iTween.EaseType.linear, "oncomplete", "ReParent", "oncompleteparams", parent));
    yield return null;
  }

  /// <summary>
  /// A+ and C return their scores directly. The other grades return the C score plus that grade's
  /// percentage of the span, rounded down to a multiple of 5. With C at 1003 and A+ at 2000, B
  /// gives 1003 + (int)(997 × 0.65) = 1651, which rounds down to 1650. Only C through A+ map into
  /// the six-entry percentage table.
  /// </summary>
  public int GetScoreFromRating(string rating, int cScore, int aPlusScore) {
		int sc = 0;
		
		if (rating == "A+")
			sc = aPlusScore;
		else if (rating == "C")
			sc = cScore;
		else {
			int a = GetRatingValue(rating) - 2;
			int diff = (int)((aPlusScore - cScore) * (gradePercentage[a] / 100f));
			sc = cScore + diff;
		}
		return (sc / 5)*5;
	}

	/// <summary>
	/// Checks the grades from A+ downwards and returns the first one the score reaches. Scores
	/// below the C score return "NOTWON".
	/// </summary>
	public string GetRatingFromScore (int score, int cScore, int aPlusScore) {
		if (score >= aPlusScore) return "A+";
		float total = aPlusScore - cScore;
		
		if (score >= cScore + (int)(total * (gradePercentage[5]/100f))) return "A";
		if (score >= cScore + (int)(total * (gradePercentage[4]/100f))) return "A-";
		if (score >= cScore + (int)(total * (gradePercentage[3]/100f))) return "B+";
		if (score >= cScore + (int)(total * (gradePercentage[2]/100f))) return "B";
		if (score >= cScore + (int)(total * (gradePercentage[1]/100f))) return "B-";
		if (score >= cScore + (int)(total * (gradePercentage[0]/100f))) return "C+";
		if (score >= cScore) return "C";

		return "NOTWON";
	}
	
	/// <summary>
	/// Value-to-name table for grades. These strings are also the child names of the badges on the
	/// report card. Values outside 0 to 9 return an empty string.
	/// </summary>
	public string GetRatingFromValue (int value) {
		if (value == 9) return "UNLOCKED";
		if (value == 8) return "A+";
		if (value == 7) return "A";
		if (value == 6) return "A-";
		if (value == 5) return "B+";
		if (value == 4) return "B";
		if (value == 3) return "B-";
		if (value == 2) return "C+";
		if (value == 1) return "C";
		if (value == 0) return "NOTWON";
		return string.Empty;		
	}
	
	/// <summary>
	/// Inverse of GetRatingFromValue. Unknown strings return -1.
	/// </summary>
	public int GetRatingValue(string grade) {
		if (grade == "UNLOCKED") return 9;
		if (grade == "NOTWON") return 0;
		if (grade == "C") return 1;
		if (grade == "C+") return 2;
		if (grade == "B-") return 3;
		if (grade == "B") return 4;
		if (grade == "B+") return 5;
		if (grade == "A-") return 6;
		if (grade == "A") return 7;
		if (grade == "A+") return 8;
		return -1;
	}

  private GameObject showChallengeDisplayObject;

	/// <summary>
	/// Prefab layout of the challenge icons and rows, captured in InitGoalManager and restored by
	/// SetChallengeInfo and SetHelpers.
	/// </summary>
	Vector3 origChallengeScale,origX;
	float origY, bottomYNoTools, bottomYWithTools, origHelper1X, origHelper3X;
	float spaceForChallenges;
	public Texture2D showChallengeTexture, showGeniusTexture;
	private Texture2D showCustomEasyTexture, showCustomMedTexture, showCustomHardTexture;
	public Texture ribbonTexture;
	Texture levelChallengeTexture;
	Vector3 boxScale;

  private GameObject loseDisplayObject, loseDiplomaObject;

  /// <summary>
  /// Turned on by ShowLoseDiploma and ShowNoDiplomas and off by RemoveLoseDiploma. It gates the
  /// diploma polling in Update.
  /// </summary>
  private bool showingLoseDiploma;
  private int numDiplomasDisplayed;
  private TextMesh timeTillNextDiploma;

	GameObject reportCardDisplayObject;
  private Vector3 ratingScale, starPos;
  private TextMesh reportCardScore;
  private GameObject reportCardPlayerPic;
	/// <summary>
	/// True only during the pointer slide in AwardGradeKillable. Update counts the score and lights
	/// badges while it is set.
	/// </summary>
	bool displayScore;
	int totalStarsWon;
	/// <summary>
	/// scoreYRange is the pointer's total rise from playerPicStartY, and ratingDepth is the badges'
	/// z before any pop.
	/// </summary>
	float scoreYRange, ratingDepth, playerPicStartY;
  /// <summary>
  /// Grade value (1–8) of the next badge Update will light.
  /// </summary>
  private int litRating;
  private bool[] alreadyLit;

  GameObject levelCompletedBox;
  /// <summary>
  /// Set from FriendsManager for the current level or exam in InitGoalManager and ShowChallenge.
  /// </summary>
  public int previousPosition;
  /// <summary>
  /// Grade string stored for the last level shown. Both fields receive the same value when set in
  /// this code.
  /// </summary>
  public string previousGradeOnWall, previousGradePlayed;
  private int[] gradePercentage;

  /// <summary>
  /// Rating phrase picked by ShowLevelWon and shown on the report card by AwardGradeKillable.
  /// </summary>
  private string levelRating;
  private int numFBfriendsOnLevel;

}
