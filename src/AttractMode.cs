/*
 * Runs a self-playing demo of level 0. DisplayAttractMode shows the level in shrunken, raised
 * bounds, then resets the player into play state. While attractModeOn is set, Update starts one
 * MakeMove at a time, guarded by makingMove. When doneNum[0] passes 9, ExplodeAndReset clears the
 * board and restarts the demo. KillAttractMode clears the flag, which the waiting coroutines check
 * after each pause.
 */
using UnityEngine;
using System.Collections;

public class AttractMode : MonoBehaviour {

	private WorldCoords wC;
	private LevelDisplayer lD;
	private LevelPlayer lP;
	private LevelManager lM;

	private bool attractModeOn;
	/// <summary>
	/// makingMove is true during the display and after a win, so Update starts no moves until play
	/// begins again.
	/// </summary>
	private bool makingMove, levelReadyToExplode;

	void Start(){
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		lD = (LevelDisplayer)FindObjectOfType(typeof(LevelDisplayer));
		lP = (LevelPlayer)FindObjectOfType(typeof(LevelPlayer));
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		attractModeOn = false;
	}

	/// <summary>
	/// Worked example: width 20 and height 10 become 15 and 7.5, giving x from -7.5 to 7.5 and y
	/// from -2.25 to 5.25.
	/// </summary>
	private void SetAttractModeWorldDimensions(){
		wC.worldWidth *= 0.75f;
		wC.worldHeight *= 0.75f;
		wC.worldBottomLeft.x = -wC.worldWidth / 2f;
		wC.worldBottomLeft.y = -wC.worldHeight / 2f + wC.worldHeight / 5f;
		wC.worldTopRight.x = wC.worldWidth / 2f;
		wC.worldTopRight.y = wC.worldHeight / 2f + wC.worldHeight / 5f;
	}

	public void DisplayAttractMode(){
		StartCoroutine("DisplayKillableAttractMode");
	}
	private IEnumerator DisplayKillableAttractMode(){
		makingMove = true;
		attractModeOn = true;
		lM.LoadLevel(0);
		SetAttractModeWorldDimensions();
		lD.InitDisplayObjectsForLevel();
		yield return new WaitForSeconds(lD.DisplayLevel());
		// Stops here if KillAttractMode ran during the display wait.
		if (!attractModeOn){ yield break; }
		wC.CalculateGameWorldDimensions();
		lM.LoadLevel(0);
		lP.Reset();
		lP.gameState = STATE.STATE_PLAY;
		lP.showScores = false;
		makingMove = false;
		levelReadyToExplode = false;
		yield return null;
	}

	/// <summary>
	/// Callers must run this as a coroutine, because the display objects are reset only after the
	/// 1.5 s explosion wait.
	/// </summary>
	public IEnumerator KillAttractMode(){
		attractModeOn = false;
		lP.gameState = STATE.STATE_NONE;
		wC.CalculateGameWorldDimensions();
		StartCoroutine(lD.ExplodeLevel());
		yield return new WaitForSeconds(1.5f);
		lD.ResetLevelDisplayObjects();
	}
	
	void Update(){
		if (!attractModeOn){ return; }
		if (levelReadyToExplode){
			levelReadyToExplode = false;
			StartCoroutine("ExplodeAndReset");
		}
		if (!makingMove){
			makingMove = true;
			StartCoroutine("MakeMove");
		}
	}

	private bool SquareFree(int x, int y){
		// A square is free unless its map value is -4 or it is already done.
		if (lM.levelMap[x, y] == -4){ return false; }
		if (lM.levelDone[x, y]){ return false; }
		return true;
	}

	private bool SquareSwipable(int x, int y){
		if (!SquareFree(x, y)){ return false; }
		if (x > 0 && SquareFree(x - 1, y)){ return true; }
		if (x < lM.levelWidth - 1 && SquareFree(x + 1, y)){ return true; }
		if (y > 0 && SquareFree(x, y - 1)){ return true; }
		if (y < lM.levelHeight - 1 && SquareFree(x, y + 1)){ return true; }
		return false;
	}

	private IEnumerator MakeMove(){
		int x = 0, y = 0, newX = 0, newY = 0, op = 0;

		// Each retry yields a frame, so the random search is spread across frames.
		do {
			x = Random.Range(0, lM.levelWidth);
			y = Random.Range(0, lM.levelHeight);
			yield return null;
		} while (!SquareSwipable(x, y));
		lP.swipedX = x;
		lP.swipedY = y;

		bool validDirection = false;
		int direction;
		do {
			// Draws 1 to 4. The target must be in bounds, have map value 0 and not be done.
			direction = Random.Range(1, 5);
			if (direction == LevelPlayer.swipeUp){
				newX = lP.swipedX;
				newY = lP.swipedY - 1;
			}
			if (direction == LevelPlayer.swipeDown){
				newX = lP.swipedX;
				newY = lP.swipedY + 1;
			}
			if (direction == LevelPlayer.swipeLeft){
				newX = lP.swipedX - 1;
				newY = lP.swipedY;
			}
			if (direction == LevelPlayer.swipeRight){
				newX = lP.swipedX + 1;
				newY = lP.swipedY;
			}
			yield return null;
			if (newX < lM.levelWidth && newX >= 0 && newY < lM.levelHeight && newY >= 0
				&& lM.levelMap[newX, newY] == 0 && !lM.levelDone[newX, newY]){
				validDirection = true;
			}
		} while (!validDirection);
		lP.swipeDirection = direction;

		bool validOp = false;
		while (!validOp){
			// op 0 is kept only when the two values sum below 10. op 1 is always kept, so the loop
			// ends.
			op = Random.Range(0, 2);
			if (op == 0){
				if (lM.GetValue(x, y) + lM.GetValue(newX, newY) < 10){
					validOp = true;
				}
			} else {
				validOp = true;
			}
		}
		if (op == 0){
			lM.operatorInfo[0, 0] = 0;
		} else {
			lM.operatorInfo[0, 0] = 1;
		}
		lP.currentOperator = 0;
		
		SoundManager sm = (SoundManager)FindObjectOfType(typeof(SoundManager));
		sm.PlayEffect(SoundManager.Swipe);
		
		yield return StartCoroutine(lP.CombineNumbers());
		// makingMove stays true here, so no further moves start until the demo restarts.
		if (lP.doneNum[0] > 9){
			levelReadyToExplode = true;
		} else {
			// r runs from 0 to 9. A 9 pauses 3.1–4.1 s, 6 to 8 pause 0.5–1.5 s, and 0 to 5 pause
			// 0.1–0.4 s.
			int r = Random.Range(0, 10);
			if (r > 8){
				yield return new WaitForSeconds(Random.Range(3.1f, 4.1f));
			} else if (r > 5){
				yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));
			} else {
				yield return new WaitForSeconds(Random.Range(0.1f, 0.4f));
			}
			makingMove = false;
		}
	}
	
	private IEnumerator ExplodeAndReset(){
		
		yield return StartCoroutine(((GoalManager)FindObjectOfType(typeof(GoalManager))).RippleLevel());
		StartCoroutine(lD.ExplodeLevel());
		yield return new WaitForSeconds(1.0f);
		// A kill during either one-second wait stops the restart.
		if (!attractModeOn){ yield break; }
		lD.ResetLevelDisplayObjects();
		yield return new WaitForSeconds(1.0f);
		if (!attractModeOn){ yield break; }
		DisplayAttractMode();
	}

}
