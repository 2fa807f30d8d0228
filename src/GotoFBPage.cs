/*
 * Handles a tap on a button by enlarging it while the first touch is held. On release it restores
 * the size, plays the button sound and opens a fixed URL. It then records in NumbersGameMain and
 * in player prefs that the link was clicked.
 */
using UnityEngine;
using System.Collections;

public class GotoFBPage : MonoBehaviour {
	
	private Vector3 origScale;
	private bool beingTapped;

	void OnTap(){

		// Stops a second tap from starting another coroutine before the first touch ends.
		if (beingTapped) {
			return;
		}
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
		
		SoundManager sm = FindObjectOfType (typeof(SoundManager)) as SoundManager;
		sm.PlayEffect (SoundManager.ButtonPress);
		
		Application.OpenURL ("https://www.facebook.com/examplegamepage/?ref=aymt_homepage_panel");
		
		
		NumbersGameMain nG = FindObjectOfType (typeof(NumbersGameMain)) as NumbersGameMain;
		nG.clickedLike = true;
		PlayerPrefsX.SetBool ("clickedLike", true);
		if (nG.state == "TitleScreen") {
			nG.RemoveLikeButton ();
		}

		beingTapped = false;

	}
	
}
