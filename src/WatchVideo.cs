/*
 * Button that, once its touch ends, plays the press sound, restores its scale, switches to the
 * inactive texture and asks AdManager to deliver a reward video.
 */
using UnityEngine;
using System.Collections;

public class WatchVideo : MonoBehaviour {

	private Vector3 origScale;
	/// <summary>
	/// Its own guard, separate from OptionsPage.buttonPressed. It is cleared as soon as
	/// DeliverRewardVideo returns.
	/// </summary>
	private bool buttonPressed;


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

	
		NumbersGameMain nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		SoundManager sM = (SoundManager) FindObjectOfType(typeof(SoundManager));

		Touch touchinfo = Input.GetTouch(0);

		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		LeanTween.cancel(this.gameObject);
		
		sM.PlayEffect(SoundManager.ButtonPress);
		
		this.gameObject.transform.localScale = origScale;
		this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
		AdManager aM = (AdManager) FindObjectOfType(typeof(AdManager));
		aM.DeliverRewardVideo();
		buttonPressed = false;

	}
}
