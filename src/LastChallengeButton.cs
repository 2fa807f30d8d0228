/*
 * Handles a tap on the last-challenge button by growing it while the first touch is held. On
 * release it restores the size, plays a click and starts ChallengeManager's ScrollLeft coroutine.
 */
using UnityEngine;
using System.Collections;

public class LastChallengeButton : MonoBehaviour {
	
	/// <summary>
	/// These fields are static, so only one tap at a time is accepted across all instances of this
	/// button.
	/// </summary>
	private static Vector3 origScale;
	private static bool beingTapped = false;
	
	void OnTap(){
		if (beingTapped) {
			Debug.Log ("Got a tap BUT Already tapped");
			return;
		}
		Debug.Log ("Got a tap");
		beingTapped = true;
		
		origScale = gameObject.transform.localScale;
		LeanTween.scale (gameObject, origScale * 1.1f, 0.25f);
		
		StartCoroutine (WaitForSelection ());
	}
	
	IEnumerator WaitForSelection(){
		Touch touchinfo = Input.GetTouch (0);
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch (0);
			yield return null;
		}
		
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;
		
		Debug.Log ("calling scroll left");
		
		SoundManager sm = FindObjectOfType (typeof(SoundManager)) as SoundManager;
		sm.PlayEffect (SoundManager.ButtonPress);
		
		ChallengeManager cM = FindObjectOfType (typeof(ChallengeManager)) as ChallengeManager;
		// beingTapped is cleared right after the scroll starts, not when it finishes.
		StartCoroutine (cM.ScrollLeft ());
		beingTapped = false;
		
	}
	
}
