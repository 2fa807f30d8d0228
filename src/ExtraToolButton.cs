/*
 * Grows the button on a tap, waits for the first touch to end, then restores its size, plays the
 * button sound and runs PowerOpManager.OfferExtraSlot to its end; the static beingTapped makes
 * every instance ignore taps meanwhile.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The toolbox's extra slot button: offers the third helper slot for sale.
/// </summary>
public class ExtraToolButton : MonoBehaviour {

	static bool beingTapped = false;
	private static Vector3 origScale;

	void OnTap(){
		if(beingTapped )
			return;

		beingTapped = true;
		
		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale*1.1f, 0.25f);
		StartCoroutine(WaitForSelection());

	}

	IEnumerator WaitForSelection(){
		
		Touch touchinfo = Input.GetTouch (0);
		while(touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch (0);
			yield return null;
		}
		// Stops the grow tween first, or it could keep scaling after the size is put back.
		LeanTween.cancel (gameObject); //cancel set animations
		gameObject.transform.localScale = origScale;
		
		((SoundManager)FindObjectOfType (typeof(SoundManager))).PlayEffect(SoundManager.ButtonPress);

		yield return StartCoroutine(((PowerOpManager)FindObjectOfType (typeof(PowerOpManager))).OfferExtraSlot());

		beingTapped = false;
	}
}
