/*
 * Tool-purchase button that grows 10% over 0.2 s. After the touch ends or is cancelled, it plays
 * the press sound and sets PowerOpManager's toolPurchaseState to ToolPurchaseTier2.
 */
using UnityEngine;
using System.Collections;

public class BuyToolTier2 : MonoBehaviour {
	/// <summary>
	/// Per-instance guard that ignores further taps on this button until its coroutine ends.
	/// </summary>
	bool beingTapped;
	Vector3 origScale;

	void OnTap () {
		if (beingTapped)
			return;
		beingTapped = true;

		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale*1.1f, 0.2f);

		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection() {
		// Looked up before the wait for release, so the manager found at tap time is the one
		// updated.
		PowerOpManager pOM = FindObjectOfType(typeof(PowerOpManager)) as PowerOpManager;

		Touch touchinfo = Input.GetTouch(0);
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonPress);
		pOM.toolPurchaseState = PowerOpManager.ToolPurchaseTier2;

		beingTapped = false;
	}	
}
