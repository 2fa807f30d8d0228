/*
 * Handles a tap on the help button by growing it while the first touch is held. On release it
 * restores the size, plays a click and sets NumbersGameMain.choiceMade to 4.
 */
using UnityEngine;
using System.Collections;

public class HelpButton : MonoBehaviour {
	
	/// <summary>
	/// These fields are static, so every HelpButton instance shares one tap guard and one saved
	/// scale.
	/// </summary>
	private static Vector3 origScale;
	private static bool beingTapped = false;
	
	// Use this for initialization
	void Start () {
	}
	
	void OnTap(){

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
		
		
		SoundManager sM = FindObjectOfType(typeof(SoundManager)) as SoundManager;
		sM.PlayEffect (SoundManager.ButtonPress);
		NumbersGameMain nG = FindObjectOfType (typeof(NumbersGameMain)) as NumbersGameMain;
		nG.choiceMade = 4;
		beingTapped = false;
		
	}
	
}
