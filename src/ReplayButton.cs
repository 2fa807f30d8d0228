/*
 * Replay button for custom freeplay. If custom freeplay is not bought, it shows a feature alert
 * over a darkened screen. Otherwise, when a challenge type is chosen and the last game at the
 * chosen difficulty was not won, it sets NumbersGameMain.choiceMade to 8.
 */
using UnityEngine;
using System.Collections;

public class ReplayButton : MonoBehaviour {
	Vector3 origScale;
	bool beingTapped;

	void OnTap () {

		if (beingTapped)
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

		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonPress);

		CustomFreeplay cF = FindObjectOfType(typeof(CustomFreeplay)) as CustomFreeplay;
		CustomPerformance cP = FindObjectOfType(typeof(CustomPerformance)) as CustomPerformance;

		// If challengeTypeChosen is -1 or the last game was won, choiceMade is left untouched and
		// only the press sound plays.
		if (!cF.isBought) {
			ScreenEffects sE = FindObjectOfType(typeof(ScreenEffects)) as ScreenEffects;
			Messenger m = new Messenger();
			// Depth -8 is set before darkening for the alert. After a non-zero response, depth
			// 0.26 is set and DarkenScreen is called again at that depth.
			sE.SetDarkDepth(-8.0f);
			sE.DarkenScreen();
			m.Alert("Custom Freeplay", "- Choose your challenge\n- Access all game-mechanics\n- Unlimited levels\n- Free Power-Ops\n- Track your Stats\n - Endless play", cF.customFreeplayIcon);
			while (m.response == 0)
				yield return null;
			sE.SetDarkDepth(0.26f);
			sE.DarkenScreen();
		}
		else if (cF.challengeTypeChosen != -1 && !cP.lastGameWon(cF.difficultyChosen))
			(FindObjectOfType(typeof(NumbersGameMain)) as NumbersGameMain).choiceMade = 8;

		beingTapped = false;
	}	
}
