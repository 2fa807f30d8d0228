/*
 * Performance tab button. After a 10% grow and touch release, it plays the cancel sound and calls
 * CustomPerformance.SelectLifetime.
 */
using UnityEngine;
using System.Collections;

public class Tab1Select : MonoBehaviour {
	Vector3 origScale;
	/// <summary>
	/// Per-instance guard, so taps made while waiting for release are dropped.
	/// </summary>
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

		// Stopping the grow tween before resetting the scale keeps it from overriding the reset.
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonCancel);

		CustomPerformance cP = FindObjectOfType(typeof(CustomPerformance)) as CustomPerformance;

		cP.SelectLifetime();

		beingTapped = false;
	}	
}
