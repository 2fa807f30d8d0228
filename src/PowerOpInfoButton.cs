/*
 * Handles a tap on the power-op info button. Once the touch ends, it restores the button's scale,
 * plays a press sound and starts PowerOpManager.ShowInfo. A static flag shared by all instances
 * blocks repeat taps until then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerOpInfoButton : MonoBehaviour {
  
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
		LeanTween.cancel (gameObject); //cancel set animations
		gameObject.transform.localScale = origScale;
		
		((SoundManager)FindObjectOfType (typeof(SoundManager))).PlayEffect(SoundManager.ButtonPress);

		// ShowInfo is started, not awaited, so the flag clears right away.
		StartCoroutine(((PowerOpManager)FindObjectOfType (typeof(PowerOpManager))).ShowInfo());

		beingTapped = false;
	}
}
