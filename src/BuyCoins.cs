/*
 * Store button that grows 10% over 0.25 s when tapped. It then waits for the first touch to end or
 * be cancelled, restores its size, plays the press sound and runs the store's coin-buying
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public class BuyCoins: MonoBehaviour {

	/// <summary>
	/// Static, so a tap in progress on any BuyCoins instance blocks taps on all of them until
	/// GetMoreCoins finishes.
	/// </summary>
	static bool beingTapped = false;
	static Vector3 origScale;
	NumbersGameMain nG;

	// Use this for initialization
	void Start () {
	
		nG = FindObjectOfType(typeof(NumbersGameMain)) as NumbersGameMain;
	}
	
	void OnTap () {
		if (beingTapped)
			return;
		beingTapped = true;

		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale*1.1f, 0.25f);

		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection () {
		Purchaser pU = FindObjectOfType(typeof(Purchaser)) as Purchaser;

		Touch touchinfo = Input.GetTouch(0);
		// Reads touch 0 once per frame, so the action fires on release rather than on press.
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		// Cancelling the tween first stops it from overwriting the restored scale on later frames.
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonPress);
		yield return StartCoroutine((FindObjectOfType(typeof(StoreManager)) as StoreManager).GetMoreCoins());


		beingTapped = false;
	}	
}
