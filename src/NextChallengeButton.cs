/*
 * A tap enlarges the button. A coroutine then waits for the first touch to end or be canceled,
 * restores the scale, plays the button sound and starts the challenge manager's scroll to the
 * right.
 */
using UnityEngine;
using System.Collections;

public class NextChallengeButton : MonoBehaviour {

	/// <summary>
	/// This is static, so while one press is pending, taps on every instance are ignored.
	/// </summary>
	private static bool beingTapped = false;
	private static Vector3 origScale;

	void OnTap() {

		if (beingTapped) return;
		beingTapped = true;

		origScale = gameObject.transform.localScale;

		LeanTween.scale(gameObject, origScale*1.1f, 0.25f);

		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection() {

		Touch touchinfo = Input.GetTouch(0);

		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		sM.PlayEffect(SoundManager.ButtonPress);

		ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
		StartCoroutine(cM.ScrollRight());

		beingTapped = false;
	}
}
