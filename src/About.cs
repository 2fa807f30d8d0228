/*
 * Button that waits for the tapping touch to lift, then restores its size, plays the button sound
 * and asks OptionsPage to show the about box. It shares OptionsPage.buttonPressed with the other
 * option buttons, so none of them can act while one is waiting.
 */
using UnityEngine;
using System.Collections;

public class About : MonoBehaviour {
	
	/// <summary>
	/// Static, so every About instance shares one saved scale.
	/// </summary>
	static Vector3 origScale;
	private OptionsPage oP;

	// Use this for initialization
	void Start () {
		oP = (OptionsPage) FindObjectOfType(typeof(OptionsPage));
	}
	


	private void OnTap(){

		if (oP.buttonPressed == true){
			return;
		}

		oP.buttonPressed = true;

		origScale = this.gameObject.transform.localScale;
		LeanTween.scale(this.gameObject, origScale*1.15f, 0.25f);

		StartCoroutine(WaitForSelection());

	}
	
	
	IEnumerator WaitForSelection(){

		// Needs an active touch when the coroutine starts, and it then rechecks touch 0 each
		// frame.
		Touch touchinfo = Input.GetTouch(0);
		
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		LeanTween.cancel(this.gameObject);
		this.gameObject.transform.localScale = origScale;
		
		SoundManager s = (SoundManager) FindObjectOfType(typeof(SoundManager));
		s.PlayEffect(SoundManager.ButtonPress);
		
		oP.ShowAbout();
		oP.buttonPressed = false;
	}
}
