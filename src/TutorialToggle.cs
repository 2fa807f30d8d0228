/*
 * Options-page button that, once its touch ends, restores its scale, plays the button sound and
 * asks OptionsPage to slide in the tutorial panel. It shares OptionsPage.buttonPressed, so no
 * other option button can act until it finishes.
 */
using UnityEngine;
using System.Collections;

public class TutorialToggle : MonoBehaviour {
	
	
	Vector3 origScale;
	OptionsPage oP;
	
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
		LeanTween.scale(this.gameObject, origScale*1.1f,0.25f);
		
		StartCoroutine(WaitForSelection());
		
	}
	
	
	IEnumerator WaitForSelection(){
		

		SoundManager sM = (SoundManager) FindObjectOfType(typeof(SoundManager));

		
		Touch touchinfo = Input.GetTouch(0);
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		LeanTween.cancel(this.gameObject);
		this.gameObject.transform.localScale = origScale;
		sM.PlayEffect(SoundManager.ButtonPress);
		
		// Does nothing while the page is closed or mid-slide, because ShowTutorialsPage checks
		// pageStatus first.
		oP.ShowTutorialsPage();
		
		oP.buttonPressed = false;
	}   
}
