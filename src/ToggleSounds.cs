/*
 * Options button that turns sound effects on or off after its touch lifts, then relabels and
 * recolours itself for the new state. Its own buttonPressed flag blocks repeat taps on this button
 * only.
 */
using UnityEngine;
using System.Collections;

public class ToggleSounds : MonoBehaviour {
	
	NumbersGameMain nG;
	
	Vector3 origScale;
	
	private bool buttonPressed;
	
	// Use this for initialization
	void Start () {
		nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		buttonPressed = false;
	}
	

	
	private void OnTap(){
		
		if (buttonPressed == true){
			return;
		}
		buttonPressed = true;
		origScale = this.gameObject.transform.localScale;
		// Grows by 15% over a quarter second while the finger is down. WaitForSelection cancels
		// the tween and restores origScale.
		LeanTween.scale(this.gameObject, origScale*1.15f,0.25f);
		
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
		
		TextMesh t = this.transform.FindChild("ButtonText").GetComponent<TextMesh>();
		
		// The cancel sound plays before DisbableEffects and the press sound after EnbableEffects,
		// so each click falls while SFX are switched on.
		if (sM.SFXOn()){
			sM.PlayEffect(SoundManager.ButtonCancel);
			this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
			t.text = "Sounds are off";
			t.color = nG.buttonTextInactive;
				
			sM.DisbableEffects();
			
		}else{
			sM.EnbableEffects();
			sM.PlayEffect(SoundManager.ButtonPress);
			this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonGreen;
			t.text = "Sounds are on";
			t.color = Color.white;
		}
		
		buttonPressed = false;
	}   
}
