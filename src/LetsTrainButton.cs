/*
 * Button that grows by 10% while held and, once touch 0 ends or is cancelled, restores its scale,
 * plays the press sound and sets NumbersGameMain.choiceMade to 7.
 */
using UnityEngine;
using System.Collections;

public class LetsTrainButton : MonoBehaviour {
	Vector3 origScale;
	bool beingTapped;

	void OnTap() {
		// The guard stops a second tap from starting another coroutine before the first one has
		// finished.
		if (beingTapped) { return; }
		beingTapped = true;
		
		origScale = gameObject.transform.localScale;
		LeanTween.scale (gameObject, origScale * 1.1f, 0.25f);
		StartCoroutine (WaitForSelection());
	}

	IEnumerator WaitForSelection() {
		// Reads touch 0 each frame until it ends or is cancelled.
		Touch touchinfo = Input.GetTouch (0);
		
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		LeanTween.cancel (gameObject);
		gameObject.transform.localScale = origScale;
		
		SoundManager sM = (SoundManager) FindObjectOfType (typeof (SoundManager));
		NumbersGameMain nG = (NumbersGameMain) FindObjectOfType (typeof (NumbersGameMain));
		
		sM.PlayEffect (SoundManager.ButtonPress);
		nG.choiceMade = 7;
		
		beingTapped = false;
	}
}
