/*
 * Challenge-target button that records for the tutorial that it was touched. For challenge types 0
 * and 4, it toggles the highlighting of its target value, or shows an alert instead when the
 * target is above 9. Taps are gated by tutorial progress and by a guard that all instances share.
 */
using UnityEngine;
using System.Collections;

public class ChallengeHighlighter: MonoBehaviour {

	Highlighter hL;
	Tutorial tU;
	LevelManager lM;

	static bool beingTapped = false;
	static Vector3 origScale;

	public int challenge;
	public bool isOn;

	// Use this for initialization
	void Start () {
		hL = FindObjectOfType(typeof(Highlighter)) as Highlighter;
		tU = FindObjectOfType(typeof(Tutorial)) as Tutorial;
		lM = FindObjectOfType(typeof(LevelManager)) as LevelManager;
		isOn = false;
	}
	
	void OnTap () {
		if (beingTapped)
			return;

		// Proceeds only on tutorial step 34 or once the MatchRowColTut tutorial is done.
		if (tU.tutorialStep != 34 && !tU.tutorialDone[Tutorial.MatchRowColTut])
			return;
		
		beingTapped = true;

		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale*1.1f, 0.25f);

		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection () {
		Touch touchinfo = Input.GetTouch(0);
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		// Set after release for every challenge type, including those that highlight nothing.
		tU.hasTouchedChallengeHighlighter = true;

		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonPress);

		if (lM.challengeType == 0 || lM.challengeType == 4) {
			// Example: challenge 12 shows "Making 12" over a darkened screen and waits until the
			// Messenger response is non-zero; isOn is left unchanged.
			if (challenge > 9) {
				ScreenEffects sE = FindObjectOfType(typeof(ScreenEffects)) as ScreenEffects;
				sE.DarkenScreen();
				Messenger m = new Messenger();
				string num = challenge.ToString();
				m.Alert("Making " + num, "You can make " + num + "\nin any square");
				while (m.response == 0) {
					yield return null;
				}
				sE.LightenScreen();
			}

			else if (isOn) {
				// isOn mirrors the highlight state, starting false in Start, so alternate taps
				// highlight and unhighlight.
				hL.UnHighlightTargetValue(challenge);
				isOn = false;
			}
			else {
				hL.HighlightTargetValue(challenge);
				isOn = true;
			}
		}

		beingTapped = false;
	}	
}
