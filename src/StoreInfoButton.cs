/*
 * A tappable store item that grows 10% when it receives OnTap and waits until the first touch ends
 * or is cancelled. It then restores its scale, plays the button sound and asks StoreManager to
 * show info for itemNum. A static flag blocks every other button while one tap is pending.
 */
using UnityEngine;
using System.Collections;

public class StoreInfoButton : MonoBehaviour {
	/// <summary>
	/// Static, so shared by all buttons. It is safe only because beingTapped allows one pending tap
	/// at a time.
	/// </summary>
	static Vector3 origScale;
	public int itemNum;
	static bool beingTapped = false;
	
	// When you tap an item block in the store.
	void OnTap() {
		if (beingTapped) {
			return;
		}
		beingTapped = true;
		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale * 1.1f, 0.25f);
		StartCoroutine(WaitForSelection());
	}
	
	IEnumerator WaitForSelection() {
		// Touch 0 is polled once per frame until it ends or is cancelled.
		Touch touchinfo = Input.GetTouch(0);
			while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
				touchinfo = Input.GetTouch(0);
				yield return null;
			}
			// Tap confirmed.		
			LeanTween.cancel(gameObject);
			gameObject.transform.localScale = origScale;
			
			// Play sound.
			SoundManager soundMan = (SoundManager)FindObjectOfType(typeof(SoundManager));
			soundMan.PlayEffect(SoundManager.ButtonPress);
			
			// Show page.
			StoreManager storeMan = (StoreManager)FindObjectOfType(typeof(StoreManager));
			StartCoroutine(storeMan.ShowItemInfo(itemNum));
			// Cleared only after the info page coroutine has started.
			beingTapped = false;
	}
}
