/*
 * Options button that turns music on or off once its touch ends, then sets its texture, text
 * colour and label to match the new state. It blocks repeat taps with its own flag, not
 * OptionsPage.buttonPressed, so it does not block the other option buttons and is not blocked by
 * them.
 */
using UnityEngine;
using System.Collections;

public class ToggleMusic : MonoBehaviour {
	
	NumbersGameMain nG;
	
	/// <summary>
	/// Set from the tap until the coroutine finishes, so a second tap during the press is ignored.
	/// </summary>
	bool buttonPressed;
	Vector3 origScale;
	
	// Use this for initialization
	void Start () {
		nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		buttonPressed = false;
	}
	

	
	void OnTap(){

		if (buttonPressed == true){
			return;
		}
		
		buttonPressed = true;
		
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
		
		TextMesh t = this.transform.FindChild("ButtonText").GetComponent<TextMesh>();
		
		// When turning music off, the cancel sound plays before DisbableMusic. When turning it on,
		// EnbableMusic runs before the press sound plays.
		if (sM.MusicOn()){
			sM.PlayEffect(SoundManager.ButtonCancel);
			this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
			t.color = nG.buttonTextInactive;
			
			t.text = "Music is off";
			
			sM.DisbableMusic();
			
		}else{
			sM.EnbableMusic();
			sM.PlayEffect(SoundManager.ButtonPress);
			this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonGreen; 
			t.color = Color.white;
			t.text = "Music is on";
		}
		
		buttonPressed = false;
	}   
}
