/*
 * Handles the redo button. A tap is accepted only while LevelPlayer's gameState is Running and no
 * other redo tap is in progress. It grows the button 10%, waits for the first touch to end or be
 * cancelled, restores the scale, plays the press sound and sets NumbersGameMain.choiceMade to 2.
 */
using System.Collections;
using UnityEngine;

public class RedoButton : MonoBehaviour {
	private static Vector3    origScale;
	
	private static bool beingTapped = false;
	
	private void OnTap() {
		if (beingTapped) {
			return;
		}
		if (((LevelPlayer)FindObjectOfType (typeof(LevelPlayer))).gameState != LevelPlayer.Running) {
			return;
		}
		
		beingTapped = true;
		
		origScale = gameObject.transform.localScale;
		LeanTween.scale (gameObject, origScale*1.1f, 0.25f);
		
		StartCoroutine( WaitForSelection() );
	}
	
	private IEnumerator WaitForSelection() {
		Touch touchinfo = Input.GetTouch(0);
		
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		LeanTween.cancel (gameObject);
		gameObject.transform.localScale = origScale;
		
		((SoundManager) FindObjectOfType (typeof(SoundManager))).PlayEffect (SoundManager.ButtonPress);
		((NumbersGameMain) FindObjectOfType (typeof(NumbersGameMain))).choiceMade = 2;
		
		beingTapped = false;
	}
}
