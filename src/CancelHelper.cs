/*
 * Button that grows 15% on tap. After the touch ends or is cancelled, it plays the press sound and
 * calls PowerOpManager.KillPowerOp.
 */
using UnityEngine;
using System.Collections;

public class CancelHelper: MonoBehaviour {

	/// <summary>
	/// Static, so a pending tap on any CancelHelper blocks taps on all of them.
	/// </summary>
	static bool beingTapped = false;
	static Vector3 origScale;

	void OnTap () {
		if (beingTapped)
			return;
		beingTapped = true;

		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale*1.15f, 0.25f);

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

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonPress);
		(FindObjectOfType(typeof(PowerOpManager)) as PowerOpManager).KillPowerOp();

		beingTapped = false;
	}	
}
