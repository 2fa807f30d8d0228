/*
 * Button on the about box that waits for the touch to lift, then restores its scale, plays the
 * button sound and has OptionsPage slide the options box back in. It blocks repeat taps with its
 * own flag, not with OptionsPage.buttonPressed.
 */
using UnityEngine;
using System.Collections;

public class AboutBoxOK : MonoBehaviour {
	
	static Vector3 origScale;
	
	private OptionsPage oP;
	/// <summary>
	/// Set from the tap until the coroutine ends, so taps in between are ignored.
	/// </summary>
	private bool buttonPressed;
	
	// Use this for initialization
	void Start () {
		oP = (OptionsPage) FindObjectOfType(typeof(OptionsPage));
		buttonPressed = false;
	}
	
	
	private void OnTap(){
		if (buttonPressed == true){
			return;
		}
		
		buttonPressed = true;
		
		origScale = this.gameObject.transform.localScale;
		LeanTween.scale(this.gameObject, origScale*1.15f, 0.25f);
		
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
		
		oP.ShowOptions();
		buttonPressed = false;
	}
}
