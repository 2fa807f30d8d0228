/*
 * Tracks a seven-day daily training streak of three sessions per day, stores it in PlayerPrefs,
 * and drives the calendar and difficulty panels. Awake loads textures and calls
 * GetTrainingHistory, which either restores the saved results or resets the streak. initTraining
 * must run before any panel method, since it instantiates both panels and records their original
 * sizes. RegisterWin or RegisterLoss fills the next empty session slot, and the AnnounceResult
 * coroutine animates that slot, closes the day after the third session and awards diplomas.
 * CreateTrainingForLevel snapshots a level's map and operators, and RestoreTrainingLevel writes
 * that snapshot back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using System;

public class Training : MonoBehaviour
{
    /// <summary>
    /// Looked up once in Awake; wC supplies world sizes, tM scales the panels and sE dims and
    /// lightens the screen.
    /// </summary>
    WorldCoords     wC;
    TextManager     tM;
    InfoBar         iB;
    ScreenEffects   sE;

    /// <summary>
    /// Created by initTraining, so both stay null until it has run.
    /// </summary>
    GameObject   calendarBox;
    GameObject   difficultyBox;

    /// <summary>
    /// Captured from DayShadow, Day1 and Day1/T1 in initTraining, so SetCalendarContent can undo
    /// the enlargement and pulsing it gives today's entry. origDarkDepth and origIsDark hold the
    /// dimming state found by DisplayDifficulty, for HideDifficulty to restore.
    /// </summary>
    Vector3      origDayScale;
    Vector3      origSessionScale;
    float        origDayLocalZ;
    float        origDarkDepth;
    bool         origIsDark;

    /// <summary>
    /// Indexed [day, session] over 7 days and 3 sessions: 1 is a win, 0 a loss, -1 not yet played.
    /// </summary>
    int[,]        resultPerDay;
    /// <summary>
    /// Day-of-year numbers of the streak's first and last completed days, or -1 when no streak is
    /// stored.
    /// </summary>
    int          firstDayTrained;
    int          lastDayTrained;
    /// <summary>
    /// Index 0 to 2 of the session RegisterResult last filled, or -1 when no result is waiting to
    /// be announced.
    /// </summary>
    public int   sessionJustTrained; 

    /// <summary>
    /// Slider value read in CreateTrainingForLevel; the two adjusters map it from a -5 to +5 scale.
    /// </summary>
    public float   trainingDifficulty;
	/// <summary>
	/// Row of resultPerDay that today's sessions go into, equal to the number of fully played rows
	/// counted by GetTrainingHistory.
	/// </summary>
	int	    trainingDay;
    /// <summary>
    /// Diplomas for completing each streak row; row d gives d+1, so the seventh day gives 7.
    /// </summary>
    int[]   numDiplomasForDay;
    /// <summary>
    /// Level grid and operator rows saved by CreateTrainingForLevel and written back by
    /// RestoreTrainingLevel.
    /// </summary>
    int[,]  levelMap;
    int[,]  trainingOps;
	int	    trainingNumOps;

   	/// <summary>
   	/// Calendar textures. TrainingToday serves as the not-done texture for future days, and
   	/// WallSectionWhite marks today's entry.
   	/// </summary>
   	Texture2D	trainingDoneTex;
	Texture2D 	trainingNotDoneTex;
	Texture2D	trainingWonTex;
	Texture2D	trainingLostTex;
	Texture2D	trainingNotPlayedTex;
    Texture2D   trainingTodayTex;
    Texture2D   trainingTodaySessionTex;

     
    void Awake()
    {
        wC = (WorldCoords) FindObjectOfType(typeof(WorldCoords));
        tM = (TextManager) FindObjectOfType(typeof(TextManager));
        sE = (ScreenEffects) FindObjectOfType(typeof(ScreenEffects));

        trainingDoneTex                  = ((Texture2D) Resources.Load( "TRAINING/TrainingDone", typeof( Texture2D )));
        trainingNotDoneTex               = ((Texture2D) Resources.Load( "TRAINING/TrainingToday", typeof( Texture2D )));
        trainingTodayTex                 = ((Texture2D) Resources.Load( "WALL/WallSectionWhite", typeof( Texture2D )));
        trainingWonTex               = ((Texture2D) Resources.Load( "TRAINING/GoldStar", typeof( Texture2D )));
        trainingLostTex              = ((Texture2D) Resources.Load( "TRAINING/GrayStar", typeof( Texture2D )));
        trainingNotPlayedTex         = ((Texture2D) Resources.Load( "TRAINING/OutlineStar", typeof( Texture2D )));
        trainingTodaySessionTex      = ((Texture2D) Resources.Load( "TRAINING/TodayStar", typeof( Texture2D )));

        numDiplomasForDay = new int[7];
        numDiplomasForDay[0] = 1;
        numDiplomasForDay[1] = 2;
        numDiplomasForDay[2] = 3;
        numDiplomasForDay[3] = 4;
        numDiplomasForDay[4] = 5;
        numDiplomasForDay[5] = 6;
        numDiplomasForDay[6] = 7;


        // Runs in Awake so the streak state is ready before any panel or result call.
        GetTrainingHistory();
    }
    /// <summary>
    /// Decides whether the stored streak is still running, then either loads its results or clears
    /// them. The streak counts only if its last completed day was today or yesterday and today
    /// falls within seven days of its first day, all measured on the unwrapped scale. With nothing
    /// stored both days are -1, so today minus end is above 1 and the reset branch runs.
    /// </summary>
    void GetTrainingHistory()
    {
        firstDayTrained = PlayerPrefs.GetInt("firstDayTrained", -1);
        lastDayTrained = PlayerPrefs.GetInt("lastDayTrained", -1);
        resultPerDay = new int[7,3];
              

        int     today;
        int     start;
        int     end;
        int[]   tempResults;

        today = System.DateTime.Today.DayOfYear;

        Debug.Log("Today is day num " + today.ToString());

        start = firstDayTrained;
        // Unwraps a streak that crosses the new year: first 360, last 3 gives end 368.
        end = (lastDayTrained<firstDayTrained)? (lastDayTrained + 365) : lastDayTrained;
        // Keeps today on the same unwrapped scale as end, e.g. today 2 against last 364
        // becomes 367.
        if (today < end) today += 365;
        Debug.Log("first: " + start.ToString() + "  last: " + end.ToString() + "  today:" + today.ToString());

        // Example: first 100, last 103, today 104 gives 104-103 = 1 and 104-100 = 4, so the
        // results load. Today 105 gives 2, so the streak resets.
        if ((today - end <= 1)  && (today - start < 7) )      // IE trained today or yesterday.  Note the added 365 or today
        {
            trainingDay = 0;
            Debug.Log("Trained either today or yesterday, so loading local results");

            // The flat array holds session 1 of every day at 0-6, session 2 at 7-13 and session 3
            // at 14-20.
            tempResults     = PlayerPrefsX.GetIntArray("resultPerDay",-1, 21);
            for (int i = 0; i < 7; i++)
            {
                resultPerDay[i,0] = tempResults[i];
                resultPerDay[i,1] = tempResults[i + 7];
                resultPerDay[i,2] = tempResults[i + 14];
                // trainingDay ends as the count of rows with all three sessions recorded, so it
                // points at the first unfinished row. For example, two full days give row 2.
                if ((resultPerDay[i,0] > -1)&&(resultPerDay[i,1] > -1)&&(resultPerDay[i,2] > -1)) trainingDay++;
            }
        }
        else   // re-init, reset local results, but don't reset level etc, that can be loaded in fresh in case we trained, then lost network connect etc
        {
            Debug.Log("Trained more than one day ago, or never trained yet, or for more than 7 days, so resetting calendar & results");
            // Writes -1 into both the in-memory grid and the saved array, so the reset lasts
            // across restarts.
            tempResults = new int[21];
            for (int i = 0; i < 7; i++)
            {
                resultPerDay[i,0] = tempResults[i] = -1;
                resultPerDay[i,1] = tempResults[i + 7] = -1;
                resultPerDay[i,2] = tempResults[i + 14] = -1;
            }
            PlayerPrefsX.SetIntArray("resultPerDay", tempResults);

            lastDayTrained = firstDayTrained = -1;
            PlayerPrefs.SetInt("firstDayTrained", -1);
            PlayerPrefs.SetInt("lastDayTrained", -1);
            trainingDay = 0; 
        }    

        // Cleared on every load, so nothing from an earlier run is announced.
        sessionJustTrained = -1;
    }



    /// <summary>
    /// Must run once before the calendar or difficulty methods. A world whose height divided by
    /// width is below 1.45 counts as widescreen and gets a narrower calendar. For example, 10 wide
    /// by 13 high is 1.3, so the calendar takes 70% of the width instead of 90%.
    /// </summary>
    public void initTraining()
    {

        bool widescreen = false;

        if ( (wC.worldHeight / wC.worldWidth) < 1.45f)
        {
            widescreen = true;
        }

        // Both panels spawn at the world's top edge at z -101 and stay there until shown.
        calendarBox = Instantiate(Resources.Load("TRAINING/TrainingCalendar", typeof(GameObject)),  new Vector3(0f, wC.worldHeight,-101f), Quaternion.identity) as GameObject;
        if (!widescreen)  
        {
            tM.ScaleGameObjectToWidth(calendarBox, wC.worldWidth * .9f);
        }
        else
        {
            tM.ScaleGameObjectToWidth(calendarBox, wC.worldWidth *.7f);
        }

        // Read before any changes, so these hold the prefab's unscaled values that later repaints
        // restore.
        origDayScale = calendarBox.transform.FindChild("DayShadow").transform.localScale;
        origDayLocalZ = calendarBox.transform.FindChild("Day1").transform.localPosition.z;
        origSessionScale = calendarBox.transform.FindChild("Day1").FindChild("T1").transform.localScale;


        difficultyBox = Instantiate(Resources.Load("TRAINING/TrainingDifficulty", typeof(GameObject)),  new Vector3(0f, wC.worldHeight,-101f), Quaternion.identity) as GameObject;
        tM.ScaleGameObjectToHeight(difficultyBox, wC.worldHeight *.4f);
    }




    /// <summary>
    /// Calendar mode hides the train button and diploma icons and shows a streak message. The other
    /// mode shows both again with the reward text.
    /// </summary>
    public void SetBannerContent(bool showingCalender)   // changes banner reward text and button text to reflect what mode we are in
    {
        GameObject targetContent = GameObject.Find("StatusBar").transform.FindChild("TrainingBanner").gameObject;

        if (showingCalender)
        {
            targetContent.transform.FindChild("ButtonTrain").gameObject.SetActive(false);
            targetContent.transform.FindChild("Diplomas").gameObject.SetActive(false);
            // Only a day finished today (lastDayTrained equal to today's day-of-year) shows the
            // finished message.
            if (lastDayTrained != System.DateTime.Today.DayOfYear)
            {
                targetContent.transform.FindChild("Message").GetComponent<TextMesh>().text = "DAILY DIPLOMAS\nTrain every day else the calendar will reset";
            }
            else
            {
                targetContent.transform.FindChild("Message").GetComponent<TextMesh>().text = "TODAY'S TRAINING DONE\nCome back tomorrow for more Diplomas"; 
            }

        }
        else
        {
            targetContent.transform.FindChild("ButtonTrain").gameObject.SetActive(true);
            targetContent.transform.FindChild("Diplomas").gameObject.SetActive(true);
            targetContent.transform.FindChild("Message").GetComponent<TextMesh>().text = "Get FREE\nDiplomas"; 
        }
    }

    /// <summary>
    /// Repaints all seven Day slots in three passes: completed streak days first, then a
    /// highlighted entry for today if today's training isn't finished, then blank future days. It
    /// is called again after each result, so stars and the play button label follow progress.
    /// </summary>
    public void SetCalendarContent()
    {
        int     day;
        int     numDays;
        int     sess;
        int     newNumDays;
        GameObject  day1;
        GameObject  theTexture;

        Color optionColor1 = new Color(245f/255f,245f/255f,245f/255f,1f);
        Color optionColor2 = new Color(82f/255f,87f/255f,95f/255f,1f);   
        
        // Same new-year unwrapping as GetTrainingHistory.
        int start = firstDayTrained;
        int end = (lastDayTrained<firstDayTrained)? (lastDayTrained + 365) : lastDayTrained;

        int today = System.DateTime.Today.DayOfYear;
        if (today < end) today += 365;

        // numDays counts completed streak days; for example, first 100 and last 102 give 3. With
        // no streak it is 0.
        if ((lastDayTrained == -1) || (firstDayTrained == -1))
        {
            numDays = 0;
        }
        else
        {
            numDays = end - firstDayTrained + 1;
        }

        // Scale and depth are reset first, since an earlier call may have enlarged this slot as
        // today's entry.
        for (day=0; day<numDays; day++)
        {
            day1 = calendarBox.transform.FindChild("Day" + (day+1).ToString()).gameObject;
            day1.transform.localScale = origDayScale;
            Vector3 pos = day1.transform.localPosition;
            pos.z = origDayLocalZ;
            day1.transform.localPosition = pos;

            day1.GetComponent<Renderer>().material.mainTexture = trainingDoneTex; 
            day1.transform.FindChild("Done").gameObject.SetActive(true);
            day1.transform.FindChild("Diplomas").gameObject.SetActive(false);
            day1.transform.FindChild("Day").GetComponent<TextMesh>().color = optionColor1;

            // Weekday labels count back from the last completed day. When that day is today, slot
            // numDays-1 shows today; otherwise it shows yesterday. For example, with numDays 3 and
            // training through yesterday, slot 0 shows three days ago.
            if (end == today)
            {
                day1.transform.FindChild("Day").GetComponent<TextMesh>().text = "DAY " + (day+1).ToString() + "\n" + "<size=40>" + (System.DateTime.Today.AddDays(-(numDays-day)+1).DayOfWeek.ToString()) + "\n" + "</size>";
            }
            else
            {
                day1.transform.FindChild("Day").GetComponent<TextMesh>().text = "DAY " + (day+1).ToString() + "\n" + "<size=40>" + (System.DateTime.Today.AddDays(-(numDays-day)).DayOfWeek.ToString()) + "\n" + "</size>";
            }

            for (sess=0; sess<3; sess++)
            {
                theTexture = day1.transform.FindChild("T" + (sess+1).ToString()).gameObject;
                theTexture.SetActive(true);
                if (resultPerDay[day,sess] == 1)
                {
                    theTexture.GetComponent<Renderer>().material.mainTexture = trainingWonTex;
                }
                else
                {
                    theTexture.GetComponent<Renderer>().material.mainTexture = trainingLostTex;
                }
            }
        }


        // Create entry for today
        if (today != end)
        {
            // Show last day training today
            day1 = calendarBox.transform.FindChild("Day" + (numDays+1).ToString()).gameObject;
            // Today's entry takes slot numDays+1, straight after the completed days.
            day1.GetComponent<Renderer>().material.mainTexture = trainingTodayTex; 
            day1.transform.FindChild("Done").gameObject.SetActive(false);
            day1.transform.FindChild("Diplomas").gameObject.SetActive(true);
            day1.transform.FindChild("Day").GetComponent<TextMesh>().color = optionColor2;
          
            // The reward shown is numDays+1, and only a first day uses the singular wording.
            if (numDays == 0)
            {
                day1.transform.FindChild("Day").GetComponent<TextMesh>().text = "TODAY" + "\n"  +  "<size=40>" + (numDays+1).ToString() + " FREE Diploma\n" + "</size>";
            }
            else
            {
                day1.transform.FindChild("Day").GetComponent<TextMesh>().text = "TODAY" + "\n"  + "<size=40>" + (numDays+1).ToString() + " FREE Diplomas\n" + "</size>";
            }

            // Enlarges today's slot by 10% and moves it 0.1 lower in local z. DayShadow then goes
            // 0.05 higher in z than the slot, shifted by 10% of the day width along +x and -y, at
            // 105% size.
            day1.transform.localScale = origDayScale * 1.1f;
            Vector3 pos = day1.transform.localPosition;
            pos.z = origDayLocalZ - .1f; 
            day1.transform.localPosition = pos;
            theTexture = calendarBox.transform.FindChild("DayShadow").gameObject;
            pos.z = pos.z + .05f; 
            pos.x = pos.x +  (origDayScale.x*.1f); 
            pos.y = pos.y -  (origDayScale.x*.1f); 
            theTexture.transform.localPosition = pos;
            theTexture.transform.localScale = origDayScale * 1.05f;


            for (sess=0; sess<3; sess++)
            {
                theTexture = day1.transform.FindChild("T" + (sess+1).ToString()).gameObject;
                theTexture.SetActive(true);
                // Cancels any pulse left from an earlier call and resets the scale, so tweens
                // don't stack on the same star. Here day still holds numDays from the first loop.
                LeanTween.cancel(theTexture);
                theTexture.transform.localScale = origSessionScale;

                if (resultPerDay[day,sess] == 1)
                {
                    theTexture.GetComponent<Renderer>().material.mainTexture = trainingWonTex;
                }
                else if (resultPerDay[day,sess] == 0)
                {
                    theTexture.GetComponent<Renderer>().material.mainTexture = trainingLostTex;
                }
                else     // Handle highlighting current session
                {
                    // Only the session after the last registered one pulses; for example,
                    // sessionJustTrained -1 pulses session 1. It ping-pongs to 1.5 times its size
                    // every half second without end.
                    if (sess == sessionJustTrained + 1) 
                    {
                        theTexture.GetComponent<Renderer>().material.mainTexture = trainingTodaySessionTex;
                        LeanTween.scale(theTexture,origSessionScale*1.5f,.5f).setRepeat(-1).setLoopPingPong();
                    }
                    else
                    {
                        theTexture.GetComponent<Renderer>().material.mainTexture = trainingNotPlayedTex;
                    }    
                }
            }
            newNumDays = numDays + 1;
            // Names the next session, e.g. -1 gives Session 1 and 0 gives Session 2.
            calendarBox.transform.FindChild("Bottom").FindChild("ButtonPlay").FindChild("ButtonText").GetComponent<TextMesh>().text = "Session " + (sessionJustTrained+2).ToString();
        }
        else
        {
            // Today is finished, so no extra slot is used and DayShadow is moved 1 unit along
            // world z.
            calendarBox.transform.FindChild("Bottom").FindChild("ButtonPlay").FindChild("ButtonText").GetComponent<TextMesh>().text = "Done";
            newNumDays = numDays;
            theTexture = calendarBox.transform.FindChild("DayShadow").gameObject;
            Vector3 pos = theTexture.transform.position;
            pos.z = pos.z +1f; 
            theTexture.transform.position = pos;
        }


        // Future slots get the not-done texture with their stars hidden.
        for (day=newNumDays; day<7; day++)
        {
            day1 = calendarBox.transform.FindChild("Day" + (day+1).ToString()).gameObject;
            day1.transform.localScale = origDayScale;
            Vector3 pos = day1.transform.localPosition;
            pos.z = origDayLocalZ;
            day1.transform.localPosition = pos;

            day1.GetComponent<Renderer>().material.mainTexture = trainingNotDoneTex; 
            day1.transform.FindChild("Done").gameObject.SetActive(false);
            day1.transform.FindChild("Diplomas").gameObject.SetActive(true);
            day1.transform.FindChild("Day").GetComponent<TextMesh>().color = optionColor2;
           
            // Weekdays count forward so the first future slot is tomorrow. That slot is numDays
            // when today is done, or numDays+1 after today's entry.
            if (end == today)
            {
                day1.transform.FindChild("Day").GetComponent<TextMesh>().text = "DAY " + (day+1).ToString() + "\n" + "<size=40>" + (System.DateTime.Today.AddDays(day-numDays+1).DayOfWeek.ToString()) + "\n" + "</size>";
            }
            else
            {
                day1.transform.FindChild("Day").GetComponent<TextMesh>().text = "DAY " + (day+1).ToString() + "\n" + "<size=40>" + (System.DateTime.Today.AddDays(day-numDays).DayOfWeek.ToString()) + "\n" + "</size>";
            }

            for (sess=0; sess<3; sess++)
            {
                day1.transform.FindChild("T" + (sess+1).ToString()).gameObject.SetActive(false);

            }
        }
    }

    /// <summary>
    /// Stops wall scrolling, fills the calendar, then slides it down in 0.3 s from one world height
    /// above the camera. targetY puts the calendar's top edge against the banner's bottom edge:
    /// banner centre minus half of each height. The screen is dimmed at z 6.45, 0.05 past the
    /// calendar's z of 6.4.
    /// </summary>
    public void DisplayCalendar()
    {
        ((WallManager) FindObjectOfType(typeof(WallManager))).DisAllowScrolling();

        calendarBox.transform.position = new Vector3(0f, Camera.main.transform.position.y + wC.worldHeight,6.4f);

        float targetY;
        GameObject   targetContent = GameObject.Find("StatusBar").transform.FindChild("TrainingBanner").gameObject;

        targetY = targetContent.transform.position.y - (targetContent.GetComponent<Renderer>().bounds.size.y/2f) - calendarBox.GetComponent<Renderer>().bounds.size.y/2f;
        SetCalendarContent();
        sE.SetDarkDepth(6.45f);
        sE.DarkenScreen();
        LeanTween.moveY(calendarBox,targetY,.3f); 
        SetBannerContent(true);
    }
    /// <summary>
    /// Lightens the screen at once and slides the calendar back up, leaving the rest to
    /// HideCalendar when the tween ends.
    /// </summary>
    public void RemoveCalendar()
    {
        sE.LightenScreen();
        LeanTween.moveY(calendarBox,(Camera.main.transform.position.y + wC.worldHeight),.3f).setOnComplete(HideCalendar); 
    }
    /// <summary>
    /// Scrolling comes back only after the calendar has left the screen.
    /// </summary>
    void HideCalendar()
    {
        calendarBox.transform.position = wC.hidden;
        sE.SetDarkDepthDefault();
        SetBannerContent(false);
        ((WallManager) FindObjectOfType(typeof(WallManager))).AllowScrolling();
    }
    /// <summary>
    /// Saves the current dim depth and state first, since this panel can open over the dimmed
    /// calendar. It then dims at the default depth and slides the panel in from one world width to
    /// the left, at the dim depth minus 1. The slider is set up only when the slide ends.
    /// </summary>
    public void DisplayDifficulty()
    {
        origDarkDepth = sE.GetDarkDepth();
        origIsDark = sE.IsDarkened();
        sE.SetDarkDepthDefault();
        sE.DarkenScreen();
        difficultyBox.transform.position = new Vector3(-wC.worldWidth, Camera.main.transform.position.y, sE.GetDarkDepth() - 1f );
        LeanTween.moveX(difficultyBox,0f, .3f).setOnComplete(((SliderControl) FindObjectOfType(typeof(SliderControl))).initSlider);
    }
    /// <summary>
    /// Stops the slider at once while the panel slides out to the right. HideDifficulty then puts
    /// the dimming back as it was.
    /// </summary>
    public void RemoveDifficulty()
    {
        LeanTween.moveX(difficultyBox,wC.worldWidth,.3f).setOnComplete(HideDifficulty);
        ((SliderControl) FindObjectOfType(typeof(SliderControl))).stopSlider();
    }
    void HideDifficulty()
    {
        sE.SetDarkDepth(origDarkDepth);
        if (origIsDark) { sE.DarkenScreen(); } else { sE.LightenScreen(); }
        difficultyBox.transform.position = wC.hidden;
    }

    /// <summary>
    /// Loads level l, saves its operators, allowed values and timer, and puts them back after the
    /// challenge code, so only the map can keep changes. Types 1 and 5 rebuild a random capture
    /// challenge from the level's ratios adjusted by the slider difficulty; the other types only
    /// compute ratios. The resulting map is copied into levelMap for RestoreTrainingLevel.
    /// </summary>
    public void CreateTrainingForLevel(int l)
    {
        LevelManager    lM = (LevelManager) FindObjectOfType(typeof(LevelManager));
        PlayerStats     pS = (PlayerStats) FindObjectOfType(typeof(PlayerStats));
        int             targetLev = l;
        float           origSwipeRatio;
        float           origPercentageSquaresToCapture;

        lM.LoadLevel(targetLev);

        trainingDifficulty = ((SliderControl) FindObjectOfType(typeof(SliderControl))).value;
        Debug.Log("Difficulty: " + trainingDifficulty.ToString());

        // Holds up to four operator rows copied from the level.
        trainingOps = new int[4,2];
        for (int op=0; op< lM.numOperators; op++)
        {
            trainingOps[op,0] = lM.operatorInfo[op,0];
            trainingOps[op,1] = lM.operatorInfo[op,1];
        }
        trainingNumOps = lM.numOperators;



        int     aNum;
        int     c;
        int     r;
        bool[]  oldAv = new bool[10];

        for (aNum=0; aNum<10; aNum++)
        {
            oldAv[aNum] = lM.allowedValues[aNum];
        }
        int oldTimer = lM.timer;

        // For types 0 and 4, the ratio is per target square, found by summing the second column of
        // levelValue.
        if ((lM.challengeType == 0)||(lM.challengeType == 4))
        {
            int     maxAv = 0;
            int     numTargetSquares = 0;
            for (aNum=0; aNum<lM.numNums; aNum++)
            {
                numTargetSquares += lM.levelValue[aNum, 1];
                if ( lM.levelValue[aNum,0] > maxAv )
                {
                    maxAv = lM.levelValue[aNum,0];
                }
            }
            if (lM.timer == 0)
            {
                // Moves per square, or timer units per square when a timer is set. For example, 20
                // moves for 10 squares gives 2.0.
                origSwipeRatio = (float) lM.maxMoves / (float) numTargetSquares;
            }
            else
            {
                origSwipeRatio = (float) lM.timer / (float)  numTargetSquares;;
            }
            // Share of the board to capture, e.g. 10 captures on 40 squares gives 0.25.
            origPercentageSquaresToCapture = (float) lM.numCaptures / (float) lM.GetNumSquares();

            // Buckets the largest level value: above 30 gives 2, 10 to 30 gives 1, anything else
            // 0.
            if (maxAv > 30)
            {
                maxAv = 2;
            }
            else if (maxAv > 9)
            {
                maxAv = 1;
            }
            else
            {
                maxAv = 0;
            }
        }
        if ((lM.challengeType == 1)||(lM.challengeType == 5))
        {
            if (lM.timer == 0)
            {
                origSwipeRatio = (float) lM.maxMoves / (float) lM.numCaptures;
            }
            else
            {
                origSwipeRatio = (float) lM.timer / (float)  lM.numCaptures;;
            }
            origPercentageSquaresToCapture = (float) lM.numCaptures / (float) lM.GetNumSquares();
            // Both ratios are adjusted by trainingDifficulty before the challenge is regenerated.
            lM.MakeRandomCaptureChallenge(GetDifficultyAdjustedSwipeRatio(origSwipeRatio,trainingDifficulty), GetDifficultyAdjustedPercentageSquaresToCapture(origPercentageSquaresToCapture,trainingDifficulty));
        }
        if ((lM.challengeType == 2)||(lM.challengeType == 6))
        {
            if (lM.timer == 0)
            {
                origSwipeRatio = (float) lM.maxMoves / (float) lM.numCaptures;
            }
            else
            {
                origSwipeRatio = (float) lM.timer / (float)  lM.numCaptures;;
            }
            origPercentageSquaresToCapture = (float) lM.numCaptures / (float) lM.GetNumSquares();
        }


        // Restore changes to level and save level map for restore

        for (int op=0; op<trainingNumOps; op++)
        {
            lM.operatorInfo[op,0] = trainingOps[op,0];
            lM.operatorInfo[op,1] = trainingOps[op,1];
        }
        lM.numOperators = trainingNumOps;
        for (aNum=0; aNum<10; aNum++)
        {
            lM.allowedValues[aNum] = oldAv[aNum];
        }
        lM.timer = oldTimer;
        // Reallocated at the loaded level's size on each call, so RestoreTrainingLevel expects the
        // level to keep those dimensions.
        levelMap = new int[lM.levelWidth, lM.levelHeight];

        for (c=0; c<lM.levelWidth; c++)
        {
            for (r=0; r<lM.levelHeight; r++)
            {
                levelMap[c,r] = lM.levelMap[c,r];
            }
        }
       
    }

    /// <summary>
    /// Maps difficulty from -5..+5 linearly onto a multiplier running from 1.25 down to 0.75: -5
    /// gives 1.25, 0 gives 1.0 and +5 gives 0.75. The result is floored at 1. For example, ratio
    /// 2.0 at +5 becomes 1.5, but ratio 1.2 at +5 would be 0.9, so it returns 1.
    /// </summary>
    public float GetDifficultyAdjustedSwipeRatio(float origSwipeRatio, float difficulty)
    {
        float newSwipeRatio;

        float minMult = .75f;
        float maxMult = 1.25f;

        float mult;
        mult = maxMult - minMult;

        // difficulty currently ranges from -5 to +5

        difficulty = difficulty + 5f;   // difficulty now in range 0..10  0 is hard, 10 is easy
        difficulty = difficulty * 10f;

        difficulty = difficulty/100f;

        difficulty = 1 - difficulty;     // difficulty now in range 0 .. 1  0 is easiest, 1 is most difficult

        newSwipeRatio = origSwipeRatio* (minMult + (difficulty * mult));

        if (newSwipeRatio < 1)
        {
            Debug.Log("Capping swipe ratio");
            newSwipeRatio = 1;
        }
        Debug.Log("Orig swipe ratio " + origSwipeRatio.ToString() + "  New ratio: " + newSwipeRatio.ToString());

        return newSwipeRatio;

    }

    /// <summary>
    /// Unlike the swipe adjuster, this mapping isn't inverted: -5 gives a 0.5 multiplier, 0 gives
    /// 1.0 and +5 gives 1.5. The result is capped at 0.9. For example, 0.5 at +5 gives 0.75, but
    /// 0.7 at +5 would be 1.05 and returns 0.9.
    /// </summary>
    public float GetDifficultyAdjustedPercentageSquaresToCapture(float origPercentageSquaresToCapture, float difficulty)
    {
        float newPercentageSquaresToCapture;

        float minMult = .5f;
        float maxMult = 1.5f;

        float mult;
        mult = maxMult - minMult;

        // difficulty currently ranges from -5 to +5

        difficulty = difficulty + 5f;   // difficulty now in range 0..10  0 is hard, 10 is easy
        difficulty = difficulty * 10f;

        difficulty = difficulty/100f;

        newPercentageSquaresToCapture = origPercentageSquaresToCapture*  (minMult + (difficulty * mult));

        

        if (newPercentageSquaresToCapture > .9f)
        {
            Debug.Log("Capping space ratio");
            newPercentageSquaresToCapture = 0.9f;
        }
        Debug.Log("Difficulty: " + difficulty.ToString() + "  Orig % sq to capture: " + origPercentageSquaresToCapture.ToString() + "  New % squares to capture " + newPercentageSquaresToCapture.ToString());

        return newPercentageSquaresToCapture;

    }

    public void RegisterWin()
    {
        RegisterResult(1);
    }
    public void RegisterLoss()
    {
        RegisterResult(0);

    }
    /// <summary>
    /// Stores the result in the first unplayed session of today's row and records its index for
    /// AnnounceResult. If all three are already filled, nothing changes and sessionJustTrained
    /// keeps its earlier value. The whole grid is then saved in the three-block layout
    /// GetTrainingHistory reads.
    /// </summary>
    private void RegisterResult(int result)
    {

        for (int sess=0; sess<3; sess++)
        {
            if (resultPerDay[trainingDay,sess] == -1)
            {
                resultPerDay[trainingDay,sess] = result;
                sessionJustTrained = sess;

                Debug.Log("Session just trained = " + sessionJustTrained.ToString());
                break;
            }
        }
        
        int[]   resultArray = new int [21];
        for (int day=0; day<7; day++)
        {
            resultArray[day] = resultPerDay[day,0];
            resultArray[day+7] = resultPerDay[day,1];
            resultArray[day+14] = resultPerDay[day,2];
        }

        PlayerPrefsX.SetIntArray("resultPerDay", resultArray);
    }

    /// <summary>
    /// Returns false only once AnnounceResult has closed today by storing today's day-of-year.
    /// </summary>
    public bool TrainingAvailable()
    {
        // Compares against the raw day-of-year that AnnounceResult stores.
        if (lastDayTrained == System.DateTime.Today.DayOfYear)
        {
            return false;
        }
        else
        {
            return true;  // if not done today!
        }
    }

   /// <summary>
   /// Coroutine that reveals the star for the session just registered and, after a third session,
   /// closes the day. It ends at once when no session is waiting.
   /// </summary>
   public IEnumerator AnnounceResult()
   {
        if (sessionJustTrained == -1) yield break;

        GameObject star = (calendarBox.transform.FindChild("Day" + (trainingDay+1).ToString()).transform.FindChild("T" + (sessionJustTrained+1).ToString()).gameObject) ;  

        if (resultPerDay[trainingDay,sessionJustTrained] == 1)
        {
           star.GetComponent<Renderer>().material.mainTexture = trainingWonTex;
        }
        else
        {
           star.GetComponent<Renderer>().material.mainTexture = trainingLostTex;
        }
        // Punches the star to twice its size over one second, then waits out that second.
        iTween.PunchScale(star, iTween.Hash("X",star.transform.localScale.x*2f, "y",star.transform.localScale.y*2f, "time",1f));
        yield return new WaitForSeconds(1f);


        // After sessions 1 and 2, sessionJustTrained stays set, so the next SetCalendarContent
        // pulses the following session.
        if (sessionJustTrained == 2)            // Just did session 3
        {
            lastDayTrained = System.DateTime.Today.DayOfYear;
            PlayerPrefs.SetInt("lastDayTrained",lastDayTrained);
            if (firstDayTrained == -1) firstDayTrained = lastDayTrained;     // first day of the streak
            PlayerPrefs.SetInt("firstDayTrained",firstDayTrained);

            Messenger m = new Messenger();
            float origDepth = sE.GetDarkDepth();
            // Dims at depth 0 rather than the calendar's 6.45 while the alert is up.
            sE.SetDarkDepth(0f);
            sE.DarkenScreen();
            if (trainingDay == 0)
            {
                m.Alert("TRAINING REWARD","CONGRATULATIONS\n\nYou have completed\ntoday's training!\n\nYou earn a Diploma");
            }
            else
            {
                m.Alert("TRAINING REWARD","CONGRATULATIONS\n\nYou have completed\ntoday's training!\n\nYou earn " + (trainingDay + 1).ToString() + " Diplomas");
            }
            while(m.response == 0) yield return null;

            // The loop above yields one frame at a time until the alert is answered. The award is
            // numDiplomasForDay[trainingDay], e.g. row 2 gives 3 diplomas.
            yield return new WaitForSeconds(.3f); 
            // Give Diploma
            ((Diploma) FindObjectOfType(typeof(Diploma))).AddDiploma( numDiplomasForDay[trainingDay]);

           // Show final day display content
            SetCalendarContent();
            SetBannerContent(true);

            // Cleared so a repeat call does nothing. trainingDay isn't advanced here;
            // GetTrainingHistory recounts full rows on the next load.
            sessionJustTrained = -1;

        }
    }

    /// <summary>
    /// Writes back the map and operators saved by CreateTrainingForLevel, which must have run
    /// first. The map is reallocated at the level's current size and copied cell by cell before
    /// InitSpecificData; the operators are written after that call.
    /// </summary>
    public void RestoreTrainingLevel()
    {
        int         c;
        int         r;
        int         op;
        LevelManager    lM = (LevelManager) FindObjectOfType(typeof(LevelManager));

        // Restore original level & user etc settings

        lM.levelMap = new int[lM.levelWidth, lM.levelHeight];
        for (c=0; c<lM.levelWidth; c++)
        {
            for (r=0; r<lM.levelHeight; r++)
            {
                lM.levelMap[c,r] = levelMap[c,r];
            }
        }
        lM.InitSpecificData();

       for (op=0; op<trainingNumOps; op++)
        {
            lM.operatorInfo[op,0] = trainingOps[op,0];
            lM.operatorInfo[op,1] = trainingOps[op,1];
        }
        lM.numOperators = trainingNumOps;
    }

}
