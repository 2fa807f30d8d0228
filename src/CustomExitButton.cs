/*
 * Button that grows 10% on tap. After touch release it plays the press sound and sets
 * NumbersGameMain.choiceMade to 6.
 */
using UnityEngine;
using System.Collections;

public class CustomExitButton : MonoBehaviour {
	Vector3 origScale;
	/// <summary>
	/// Per-instance guard that is cleared at the end of the coroutine, so taps before release are
	/// ignored.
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

		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonPress);
		(FindObjectOfType(typeof(NumbersGameMain)) as NumbersGameMain).choiceMade = 6;

		beingTapped = false;
	}	
}
