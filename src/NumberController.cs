/*
 * Each number square on the grid turns touches into game input. When a square is awaited, a tap
 * hands its coordinates to PowerOpManager; otherwise it starts a drag. Update follows that drag
 * along touch 0 and casts a ray along +z until it hits a neighbouring number square, which sets a
 * swipe in LevelPlayer. Two quick releases without a swipe run HighlightCaptureSquares, and
 * Tutorial.highlightingCaptureSquare blocks further taps while it runs.
 */
using UnityEngine;
using System.Collections;

public class NumberController : MonoBehaviour {

	LevelDisplayer lD = null;
	LevelPlayer lP = null;
	LevelManager lM = null;
	PowerOpManager pOM = null;
	Tutorial tU = null;
	Highlighter hL = null;

	/// <summary>
	/// Set by OnTap and cleared on a hit, on touch end or cancel, or when this cell's map value
	/// becomes -1.
	/// </summary>
	bool thisSquareIsTouched = false;
	Vector3 fingerScreenPos;

	public int thisX = 0;
	public int thisY = 0;

	/// <summary>
	/// Time of the last release that counted as a first tap. MinValue makes the gap huge, so no
	/// double tap is seen.
	/// </summary>
	System.DateTime timeOfFirstTap;

	// Use this for initialization
	void Start () {
		lD = (LevelDisplayer)FindObjectOfType(typeof(LevelDisplayer));
		lP = (LevelPlayer)FindObjectOfType(typeof(LevelPlayer));
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		pOM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));
		tU = (Tutorial)FindObjectOfType(typeof(Tutorial));
		hL = (Highlighter)FindObjectOfType(typeof(Highlighter));

		thisSquareIsTouched = false;
		fingerScreenPos = new Vector3(0, 0, 0);
		timeOfFirstTap = System.DateTime.MinValue;
	}
	
	// Update is called once per frame
	void Update () {
	
		Touch t;
		Vector3 pointInWorld = new Vector3();
		if (thisSquareIsTouched) {
			// When this cell's map value is -1, the drag is dropped before touch 0 is read.
			if (lM.levelMap[thisX, thisY] == -1) {
				thisSquareIsTouched = false;
				return;
			}
			t = Input.GetTouch(0);
			fingerScreenPos.x += t.deltaPosition.x;
			fingerScreenPos.y += t.deltaPosition.y;
			pointInWorld = Camera.main.ScreenToWorldPoint (fingerScreenPos);
			Vector3 orgin = new Vector3(0, 0, 0);
			// The ray starts on the near clip plane under the real touch and runs along world +z.
			orgin = Camera.main.ScreenToWorldPoint(new Vector3(t.position.x, t.position.y, Camera.main.nearClipPlane));
			
			Ray castTouch = new Ray(orgin, new Vector3(0, 0, 1));
			RaycastHit hitPoint;
			
			if (Physics.Raycast(castTouch, out hitPoint)) {
				// ensure this isn't the collider we started with
				if (hitPoint.collider.gameObject != gameObject) {
					NumberController num = hitPoint.collider.gameObject.GetComponent<NumberController>();
					if (num != null) {
						// The source cell is written for any other number square that is hit, and
						// the drag ends there. squareSwiped is set only one step away: from (2,3),
						// a hit at (2,2) gives swipeUp and (3,3) gives swipeRight.
						lP.swipedX = thisX;
						lP.swipedY = thisY;
						if (thisX == num.thisX && thisY-1 == num.thisY) {
							lP.swipeDirection = LevelPlayer.swipeUp;
							lP.squareSwiped = true;
						}
						
						if (thisX == num.thisX && thisY+1 == num.thisY) {
							lP.swipeDirection = LevelPlayer.swipeDown;
							lP.squareSwiped = true;
						}
						
						if (thisX-1 == num.thisX && thisY == num.thisY) {
							lP.swipeDirection = LevelPlayer.swipeLeft;
							lP.squareSwiped = true;
						}
						
						if (thisX+1 == num.thisX && thisY == num.thisY) {
							lP.swipeDirection = LevelPlayer.swipeRight;
							lP.squareSwiped = true;
						}

						lP.swipeOperator = lP.currentOperator;
						
						thisSquareIsTouched = false;

					}
				}
			}

			if (t.phase == TouchPhase.Canceled) {
				thisSquareIsTouched = false;
			}

			if (t.phase == TouchPhase.Ended) {
				thisSquareIsTouched = false;

				// A release with no swipe counts as a tap on an undone square. A second one less
				// than 0.15 s after the first, say at 10.10 s after 10.00 s, is a double tap.
				if (!lP.squareSwiped) {
					if (!lM.levelDone[thisX, thisY]) {
						if ((System.DateTime.Now - timeOfFirstTap).TotalSeconds < 0.15f) {
							// Allowed only after the capture tutorial is done, or at tutorial step
							// 40 or 41.
							if (tU.tutorialDone[Tutorial.CaptureTut] || tU.tutorialStep == 40 || tU.tutorialStep == 41) {
								// Reset so that a third quick release does not trigger again.
								timeOfFirstTap = System.DateTime.MinValue;
								tU.highlightingCaptureSquare = true;
								StartCoroutine(HighlightCaptureSquares());
								return;
							}
						}
						timeOfFirstTap = System.DateTime.Now;
					}
				}
			}
		}
	}

	void OnTap() {
		// Ignored during a cascade, during this square's own drag, or while a capture highlight is
		// showing.
		if (lP.amCascading || thisSquareIsTouched || tU.highlightingCaptureSquare) return;

		if (pOM.status == PowerOpManager.WaitingForChosenSquare) {
			if (tU.tutorialIsRunning) {
				// A running tutorial can reject the tap, leaving the chosen square unset.
				if (!tU.TapCorrectForTutorial(thisX, thisY)) {
					return;
				}
			}
			pOM.chosenX = thisX;
			pOM.chosenY = thisY;
		} else {
			thisSquareIsTouched = true;
			fingerScreenPos = Camera.main.WorldToScreenPoint(gameObject.transform.position);
		}
	}

	/// <summary>
	/// Shows which targets this square could be captured for, then restores the display and clears
	/// the tutorial flag. levelTarget index 0 is scanned along the row and index 1 along the
	/// column, and a negative value means none.
	/// </summary>
	public IEnumerator HighlightCaptureSquares() {

		bool didHighlight = false;

		Texture highlightTexture;

		// For challenge types 0 and 4 whose first challenge number is above 9, each of the numNums
		// targets is shown on this square alone for 0.5 s, and the coroutine ends here.
		if (lM.challengeType == 0 || lM.challengeType == 4) {
			if (lM.challengeNum[0,0] > 9) {
				for (int n=0; n<lM.numNums; n++)  {
					if (hL.AlreadyHighlighted(thisX, thisY) > 0) {
						yield return StartCoroutine(hL.UnHighlightSquare(thisX, thisY));
					}
					// The texture index is the target's last digit, so 27 - (27/10)*10 = 7.
					highlightTexture = lD.capturedBigSquare[lM.levelTarget[thisX, thisY, n]-(lM.levelTarget[thisX, thisY, n]/10)*10];
					lD.squareDisplayObject[thisX, thisY].GetComponent<Renderer>().material.mainTexture = highlightTexture;
					lD.valueDisplayObject[thisX, thisY].GetComponent<TextMesh>().text = lM.levelTarget[thisX, thisY, n].ToString();
					lD.valueDisplayObject[thisX, thisY].GetComponent<TextMesh>().color = Color.white;
					yield return new WaitForSeconds(0.5f);
				}
				lD.valueDisplayObject[thisX, thisY].GetComponent<TextMesh>().text = lM.GetValue(thisX, thisY).ToString();
				lD.SetValue(thisX, thisY);
				lD.SetSquare(thisX, thisY);
				hL.ReHighlightSquare(thisX, thisY);
				tU.highlightingCaptureSquare = false;
				yield break;
			}
		}
		
		if (lM.levelTarget[thisX, thisY, 0] >= 0) {
			highlightTexture = lD.capturedSquare[lM.levelTarget[thisX, thisY, 0]];
			int firstSquare = thisX;
			// The run extends left and right while map values stay non-negative. With thisX = 3
			// and a row of 5, -1, 2, 4, 7, -1, the run covers x = 2 to 4.
			for (int x=thisX-1; x>=0; x--) {
				if (lM.levelMap[x, thisY] >= 0) {
					firstSquare = x;
				} else {
					break;
				}
			}
			int lastSquare = thisX;
			for (int x=thisX+1; x<lM.levelWidth; x++) {
				if (lM.levelMap[x, thisY] >= 0) {
					lastSquare = x;
				} else {
					break;
				}
			}
			
			for (int x=firstSquare; x<=lastSquare; x++) {
				if (hL.AlreadyHighlighted(x, thisY) > 0) {
					StartCoroutine(hL.UnHighlightSquare(x, thisY));
				}
				lD.squareDisplayObject[x, thisY].GetComponent<Renderer>().material.mainTexture = highlightTexture;
				// Only this square shows the target, in white. The rest of the run is left blank.
				if (x == thisX) {
					lD.valueDisplayObject[thisX, thisY].GetComponent<TextMesh>().text = lM.levelTarget[thisX, thisY, 0].ToString();
					lD.valueDisplayObject[thisX, thisY].GetComponent<TextMesh>().color = Color.white;
				} else {
					lD.valueDisplayObject[x, thisY].GetComponent<TextMesh>().text = string.Empty;
				}
				yield return new WaitForSeconds(0.05f);
			}
			
			// The run stays coloured for 0.5 s, and then each square is restored 0.05 s after the
			// one before.
			yield return new WaitForSeconds(0.5f);
			
			for (int x=firstSquare; x<=lastSquare; x++) {
				lD.valueDisplayObject[x, thisY].GetComponent<TextMesh>().text = lM.GetValue(x, thisY).ToString();
				lD.SetValue(x, thisY);
				lD.SetSquare(x, thisY);
				yield return new WaitForSeconds(0.05f);
			}
			didHighlight = true;
		}
		
		// Same sweep down this square's column.
		if (lM.levelTarget[thisX, thisY, 1] >= 0) {
			highlightTexture = lD.capturedSquare[lM.levelTarget[thisX, thisY, 1]];
			int firstSquare = thisY;
			for (int y=thisY-1; y>=0; y--) {
				if (lM.levelMap[thisX, y] >= 0) {
					firstSquare = y;
				} else {
					break;
				}
			}
			int lastSquare = thisY;
			for (int y=thisY+1; y<lM.levelHeight; y++) {
				if (lM.levelMap[thisX, y] >= 0) {
					lastSquare = y;
				} else {
					break;
				}
			}
			
			for (int y=firstSquare; y<=lastSquare; y++) {
				if (hL.AlreadyHighlighted(thisX, y) > 0) {
					StartCoroutine(hL.UnHighlightSquare(thisX, y));
				}
				lD.squareDisplayObject[thisX, y].GetComponent<Renderer>().material.mainTexture = highlightTexture;
				if (y == thisY) {
					lD.valueDisplayObject[thisX, thisY].GetComponent<TextMesh>().text = lM.levelTarget[thisX, thisY, 1].ToString();
					lD.valueDisplayObject[thisX, thisY].GetComponent<TextMesh>().color = Color.white;
				} else {
					lD.valueDisplayObject[thisX, y].GetComponent<TextMesh>().text = string.Empty;
				}
				yield return new WaitForSeconds(0.05f);
			}
			
			yield return new WaitForSeconds(0.5f);
			
			for (int y=firstSquare; y<=lastSquare; y++) {
				lD.valueDisplayObject[thisX, y].GetComponent<TextMesh>().text = lM.GetValue(thisX, y).ToString();
				lD.SetValue(thisX, y);
				lD.SetSquare(thisX, y);
				yield return new WaitForSeconds(0.05f);
			}
			didHighlight = true;
		}

		// Neither target exists, so the screen darkens and an alert worded by challenge type
		// explains why.
		if (!didHighlight) {
			Messenger m = new Messenger();

			bool hasBlockers = false;

			ScreenEffects sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
			sE.DarkenScreen();

			// Blocked squares only add a line to the message.
			hasBlockers = lM.isLevelBlocked();

			if (lM.challengeType == 0 || lM.challengeType == 4) {
				if (hasBlockers) m.Alert("INFORMATION", "You cannot capture this\nsquare\n\nIt is not in a row or column\nequal to a target\nnumber\n\nIt is not adjacent to a\nblocked square"); else m.Alert("INFORMATION", "You cannot capture this\nsquare\n\nIt is not in a row or column\nequal to a target\nnumber");
			} else if (lM.challengeType == 2 || lM.challengeType == 6) {
				if (hasBlockers) m.Alert("INFORMATION", "You cannot capture this\nsquare\n\nIt does not contain\na ribbon\n\nIt is not adjacent to a\nblocked square"); else m.Alert("INFORMATION", "You cannot capture this\nsquare\n\nIt does not contain\na ribbon");
			} else {
				// Every other type gets the X message, and only type 3 adds the blocked line.
				if (lM.challengeType == 3 && hasBlockers) m.Alert("INFORMATION", "You cannot capture this\nsquare\n\nIt does not contain\nan X\n\nIt is not adjacent to a\nblocked square"); else m.Alert("INFORMATION", "You cannot capture this\nsquare\n\nIt does not contain\nan X");
			}

			// Waits frame by frame until the alert gives a nonzero response.
			while (m.response == 0) {
				yield return null;
			}
			sE.LightenScreen();
		}

		// OnTap accepts taps again only once this is cleared.
		tU.highlightingCaptureSquare = false;
	}

	/// <summary>
	/// Moves the square 0.05 along +z, capped at z = -1. From -1.03 it would reach -0.98 and be set
	/// to -1.0.
	/// </summary>
	void LowerSquare() {
		Vector3 pos = gameObject.transform.position;
		pos.z += 0.05f;
		if (pos.z > -1.0f) {
			pos.z = -1.0f;
		}
		gameObject.transform.position = pos;
	}
}
