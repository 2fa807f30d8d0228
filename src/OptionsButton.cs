/*
 * Button that waits for the touch to lift, then restores its scale, plays the button sound and
 * sets NumbersGameMain.choiceMade to 3.
 */
using UnityEngine;
using System.Collections;

public class OptionsButton : MonoBehaviour {
	
	static Vector3 origScale;
	
	/// <summary>
	/// Static, so all OptionsButton instances share one guard. While any of them waits for its
	/// touch to end, taps on every one of them are ignored.
	/// </summary>
	private static bool beingTapped = false;

	private void OnTap(){
		if (beingTapped == true){
			return;
		}

		beingTapped = true;

		origScale = this.gameObject.transform.localScale;
		LeanTween.scale(this.gameObject, origScale*1.1f, 0.25f);
		
		StartCoroutine(WaitForSelection());
		
	}
	
	
	IEnumerator WaitForSelection(){
		
		Touch touchinfo = Input.GetTouch(0);
		
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		LeanTween.cancel(this.gameObject);
		this.gameObject.transform.localScale = origScale;
		SoundManager s = (SoundManager) FindObjectOfType(typeof(SoundManager));
		s.PlayEffect(SoundManager.ButtonPress);
		
		NumbersGameMain main = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		main.choiceMade = 3;
		
		beingTapped = false;
	}
}
