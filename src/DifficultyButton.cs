/*
 * Custom-freeplay option button. After a 10% grow and touch release, it plays the press sound and
 * passes its num to CustomFreeplay.ToggleDifficulty.
 */
using UnityEngine;
using System.Collections;

public class DifficultyButton : MonoBehaviour {
	Vector3 origScale;
	bool beingTapped;

	/// <summary>
	/// Forwarded unchanged to ToggleDifficulty; each button instance carries its own value.
	/// </summary>
	public int num;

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
		(FindObjectOfType(typeof(CustomFreeplay)) as CustomFreeplay).ToggleDifficulty(num);

		beingTapped = false;
	}	
}
