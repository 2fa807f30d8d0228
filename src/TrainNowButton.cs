/*
 * Button that grows by 10% while held and, once touch 0 ends or is cancelled, restores its scale,
 * plays the press sound and sets NumbersGameMain.choiceMade to 5.
 */
using UnityEngine;
using System.Collections;

public class TrainNowButton : MonoBehaviour {

	/// <summary>
	/// Static, so every instance shares one saved scale and one tap guard: while any of these
	/// buttons is held, taps on the others are ignored.
	/// </summary>
	static Vector3 origScale;
	static bool beingTapped = false;

	void OnTap() {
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
		nG.choiceMade = 5;
		
		beingTapped = false;
	}
}
