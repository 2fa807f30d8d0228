/*
 * Overlays coloured squares on grid cells whose target values the player has chosen to highlight.
 * Start builds a hidden 9 by 9 pool of squares. InitHighlighter, which needs Start and the level
 * display to have run first, places the squares over every cell not marked -4 and builds
 * half-transparent colours from the display palette. Up to three values are held in highlight1 to
 * highlight3, with 0 meaning a free slot. A cell matching one value shows a full square, and a
 * cell matching two shows a split square that uses the child HighlightSquareB.
 */
using UnityEngine;
using System.Collections;

public class Highlighter : MonoBehaviour {

	private LevelManager lM;
	private LevelDisplayer lD;

	/// <summary>
	/// The array is indexed [x,y] and fixed at 9 by 9, so levelWidth and levelHeight must not
	/// exceed 9.
	/// </summary>
	private 	GameObject[,] highlightSquares;

	private 	Color transparent;
	private 	Color[] highlightColors;

	private 	Texture2D full;
	private 	Texture2D half;
	
	/// <summary>
	/// A highlighted target value, or 0 for none; HighlightTargetValue returns early on a
	/// duplicate, so a value never sits in two slots.
	/// </summary>
	private 	int highlight1; 
	private 	int highlight2; 
	private 	int highlight3; 

	// Use this for initialization
	void Start () {
		lM = FindObjectOfType (typeof(LevelManager)) as LevelManager;
		lD = FindObjectOfType (typeof(LevelDisplayer)) as LevelDisplayer;

		highlightSquares = new GameObject[9,9];
		GameObject squaretemplate  = Resources.Load ("HighlightSquareA",typeof(GameObject)) as GameObject;

		for (int y=0; y<9; y++) {
			for(int x=0;x<9; x++) {
				highlightSquares[x,y] = Instantiate(squaretemplate, new Vector3(0,0,-10), Quaternion.identity) as GameObject;
				highlightSquares[x,y].gameObject.SetActive(false);
			}
		}

		transparent = new Color (1, 1, 1, 0);
		full = Resources.Load<Texture2D>("HighlightFull");
		half = Resources.Load<Texture2D>("highlighterA");
	}

	public void InitHighlighter() {
		
		// Only challenge types 0 and 4 use highlights; for other types the squares stay unplaced
		// and the colour table stays unset.
		if (lM.challengeType != 0 && lM.challengeType != 4) {
			return;
		}
		
		for (int x=0; x<lM.levelWidth; x++) {
			for (int y=0; y<lM.levelHeight; y++) {
				if (lM.levelMap[x,y] != -4) {
					Vector3 pos = lD.squareDisplayObject[x,y].transform.position;
					pos.z += 0.05f;
					highlightSquares[x,y].transform.position = pos;
					highlightSquares[x,y].transform.localScale = lD.squareDisplayObject[x,y].transform.localScale;

					highlightSquares[x,y].GetComponent<Renderer>().material.color = transparent;
					highlightSquares[x,y].transform.FindChild("HighlightSquareB").GetComponent<Renderer>().material.color = transparent;
				}
			}
		}

		highlight1 = highlight2 = highlight3 = 0;
		// There is one colour per value 0 to 9, so any value passed to SetSingle or SetDouble must
		// lie in that range.
		highlightColors = new Color[10];
		for (int h=0; h<10; h++) {
			highlightColors[h] = lD.squareColour[h];
			highlightColors[h].a = 0.5f;
		}
	}

	/// <summary>
	/// Checks only the cell's first two target slots and returns the first highlighted value found,
	/// or 0. For example, with highlights 3 and 7 and targets 7 and 5, the first pass matches
	/// highlight2 and returns 7.
	/// </summary>
	public int AlreadyHighlighted(int x, int y) {
		
		for (int i=0;i<2;i++) {
			if (highlight1 == lM.levelTarget[x,y,i]) {
				return highlight1;
			}
			if (highlight2 == lM.levelTarget[x,y,i]) {
				return highlight2;
			}
			if (highlight3 == lM.levelTarget[x,y,i]) {
				return highlight3;
			}
		}
		return 0;
	}

	public void HighlightTargetValue(int target) {
		
		if (highlight1 == target || highlight2 == target || highlight3 == target) {
			return;
		}
		
		for (int x=0; x<lM.levelWidth; x++) {
			for (int y=0; y<lM.levelHeight; y++) {
				if (lM.levelMap[x,y] >= 0 && !lM.levelDone[x,y]) {
					if (lM.levelTarget[x,y,0] == target || lM.levelTarget[x,y,1] == target || lM.levelTarget[x,y,2] == target) {
						if (!lD.squareMustBeRendered[x,y]) {
							lD.squareDisplayObject[x,y].GetComponent<Renderer>().enabled = false;
						}
						highlightSquares[x,y].gameObject.SetActive(true);

						// This runs before the new target is stored in a slot, so a non-zero
						// result is an earlier value and the cell becomes split.
						int alreadyHighlighted = AlreadyHighlighted(x,y);
						if (alreadyHighlighted > 0) {
							SetDouble(x,y,target,alreadyHighlighted);
						} else {
							SetSingle(x,y,target);
						}
					}
				}
			}
		}
		
		// Takes the first free slot; when all three are in use, highlight3 is overwritten.
		if (highlight1 == 0) {
			highlight1 = target;
		} else if (highlight2 == 0) {
			highlight2 = target;
		} else {
			highlight3 = target;
		}
	}

	private void SetSingle(int x, int y, int c) {
		highlightSquares[x,y].GetComponent<Renderer>().material.mainTexture = full;
		highlightSquares[x,y].transform.FindChild("HighlightSquareB").GetComponent<Renderer>().enabled = false;
		
		LeanTween.color(highlightSquares[x,y], highlightColors[c],0.2f);
	}

	private void SetDouble(int x, int y, int c1, int c2) {
		highlightSquares[x,y].GetComponent<Renderer>().material.mainTexture = half;
		highlightSquares[x,y].transform.FindChild("HighlightSquareB").GetComponent<Renderer>().enabled = true;
		LeanTween.color(highlightSquares[x,y], highlightColors[c1],0.2f);
		LeanTween.color(highlightSquares[x,y].transform.FindChild("HighlightSquareB").gameObject, highlightColors[c2], 0.2f);
	}

	/// <summary>
	/// The slot is cleared first so that AlreadyHighlighted below reports only the remaining
	/// values; a cell still matching one of them drops back to a single square.
	/// </summary>
	public void UnHighlightTargetValue(int target) {
		
		if (highlight1 == target) {
			highlight1 = 0;
		} else if (highlight2 == target) {
			highlight2 = 0;
		} else if (highlight3 == target) {
			highlight3 = 0;
		} else {
			return;
		}
		for (int x=0; x<lM.levelWidth; x++) {
			for (int y=0; y<lM.levelHeight; y++) {
				if (lM.levelMap[x,y] >= 0 && !lM.levelDone[x,y]) {
					if (lM.levelTarget[x,y,0] == target || lM.levelTarget[x,y,1] == target || lM.levelTarget[x,y,2] == target) {
						int alreadyHighlighted = AlreadyHighlighted(x,y);
						if (alreadyHighlighted > 0) {
							SetSingle(x,y,alreadyHighlighted);
						} else {
							StartCoroutine(UnHighlightSquare(x,y));
						}
					}
				}
			}
		}

	}

	/// <summary>
	/// Shows the cell's own renderer at once, fades both halves of the square over 0.2 s, and
	/// deactivates the square once the fade ends.
	/// </summary>
	public IEnumerator UnHighlightSquare (int x, int y) {
		lD.squareDisplayObject[x,y].GetComponent<Renderer>().enabled = true;

		LeanTween.color(highlightSquares[x,y].transform.FindChild("HighlightSquareB").gameObject, transparent, 0.2f);
		LeanTween.color(highlightSquares[x,y], transparent, 0.2f);
	
		yield return new WaitForSeconds (0.2f);
		highlightSquares[x,y].SetActive(false);
	}

	/// <summary>
	/// Returns false when nothing is highlighted; otherwise it fades every highlighted unfinished
	/// cell and clears all slots.
	/// </summary>
	public bool RemoveHighlighter()
	{
		if (highlight1 + highlight2 + highlight3 == 0) {
			return false;
		}

		for (int x=0; x<lM.levelWidth; x++) {
			for (int y=0; y<lM.levelHeight; y++) {
				if (lM.levelMap[x,y] >= 0 && !lM.levelDone[x,y]) {
					if (AlreadyHighlighted(x,y) > 0) {
						StartCoroutine(UnHighlightSquare(x,y));
					}
				}
			}
		}
		
		highlight1 = highlight2 = highlight3 = 0;

		return true;
	}

	/// <summary>
	/// Rebuilds one cell's highlight from the current slots and returns whether the cell is
	/// highlighted. In types 0 and 4 it returns false when challengeNum[0,0] exceeds 9, which makes
	/// RefreshHighlights fade the cell.
	/// </summary>
	public bool ReHighlightSquare(int x, int y) {

		if (lM.challengeType == 0 || lM.challengeType == 4) {
			if (lM.challengeNum[0,0] > 9) {
				return false;
			}
		}
		 
		int numHighlighted = 0;
		int[] alreadyHigh = new int[2];
		// Collects up to two matches, one per target slot, and the count decides between a single
		// and a split square.
		for (int i=0; i<2; i++) {
			if (highlight1 == lM.levelTarget[x,y,i]) {
				alreadyHigh[numHighlighted] = highlight1;
				numHighlighted++;
			} else if (highlight2 == lM.levelTarget[x,y,i]) {
				alreadyHigh[numHighlighted] = highlight2;
				numHighlighted++;
			} else if (highlight3 == lM.levelTarget[x,y,i]) {
				alreadyHigh[numHighlighted] = highlight3;
				numHighlighted++;
			}
		}

		if (numHighlighted == 0) {
			return false;
		}		

		if (!lD.squareMustBeRendered[x,y]) {
			Debug.Log ("Turning off renderer of " + x + "," + y);
			lD.squareDisplayObject[x,y].GetComponent<Renderer>().enabled = false;
		} 
		highlightSquares[x,y].gameObject.SetActive(true);
		
		if (numHighlighted == 1) {
			SetSingle(x,y,alreadyHigh[0]);
		} else {
			SetDouble(x,y,alreadyHigh[0],alreadyHigh[1]);
		}
		return true;
	}

	/// <summary>
	/// Hides the cell's own sprite under an existing highlight unless the cell is done or must stay
	/// visible.
	/// </summary>
	public void DisableRenderer(int x, int y) {
		if (!lM.levelDone[x,y] && AlreadyHighlighted(x,y) > 0 && !lD.squareMustBeRendered[x,y]) {
			lD.squareDisplayObject[x,y].GetComponent<Renderer>().enabled = false;
		} 
	}

	/// <summary>
	/// Reapplies highlights to every unfinished cell and fades those that no longer match.
	/// </summary>
	public void RefreshHighlights() {
		for (int x=0; x<lM.levelWidth; x++) {
			for (int y=0; y<lM.levelHeight; y++) {
				if (lM.levelMap[x,y] >= 0 && !lM.levelDone[x,y] && !ReHighlightSquare(x,y)) {
					StartCoroutine(UnHighlightSquare(x,y));
				}
			}
		}
	}
}
