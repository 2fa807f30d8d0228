/*
 * Opens the custom performance view. After touch release it plays the press sound, hides the
 * custom freeplay page, waits 0.2 s and displays the performance page, mirroring
 * CancelStatsButton.
 */
using UnityEngine;
using System.Collections;

public class StatsButton : MonoBehaviour {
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

		CustomPerformance cP = FindObjectOfType(typeof(CustomPerformance)) as CustomPerformance;
		CustomFreeplay cF = FindObjectOfType(typeof(CustomFreeplay)) as CustomFreeplay;

		cF.HideCustomFreePlayPage();

		// beingTapped stays set through this delay, so no second tap starts until the page is
		// shown.
		yield return new WaitForSeconds(0.2f);
		cP.DisplayCustomPerformance();

		beingTapped = false;
	}
}
