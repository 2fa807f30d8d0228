/*
 * Restore-purchases button. On tap it grows, greys out and reads "Restoring...". Once the touch
 * ends it calls Purchaser.RestorePurchases and waits for purchaseState to leave PurchaseRestoring,
 * then returns to its blue look. OptionsPage.buttonPressed stays set through the whole wait, so
 * the other option buttons stay blocked until the restore ends.
 */
using UnityEngine;
using System.Collections;

public class RestorePurchases : MonoBehaviour {

	NumbersGameMain nG;
	OptionsPage oP;
	Vector3 origScale;

	// Use this for initialization
	void Start () {
		nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		oP = (OptionsPage) FindObjectOfType(typeof(OptionsPage));
	}
	
	
	void OnTap(){
		
		if (oP.buttonPressed == true){
			return;
		}
		
		oP.buttonPressed = true;
		
		origScale = this.gameObject.transform.localScale;
		LeanTween.scale(this.gameObject, origScale*1.1f,0.25f);
		
		this.transform.FindChild("ButtonText").GetComponent<TextMesh>().text = "Restoring...";
		this.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
		// Colour channels are byte values scaled to the 0–1 range, for example 165/255 ≈ 0.647.
		this.transform.FindChild("ButtonText").GetComponent<TextMesh>().color = new Color(165.0f/255f, 170.0f/255f, 196.0f/255f);
		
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
		
		Purchaser pch = (Purchaser) FindObjectOfType(typeof(Purchaser));
		// The state is polled each frame after this call. If it never leaves PurchaseRestoring,
		// the button stays greyed and buttonPressed stays set.
		pch.RestorePurchases();

		while (pch.purchaseState == Purchaser.PurchaseRestoring) yield return null;
		this.transform.FindChild("ButtonText").GetComponent<TextMesh>().text = "Restore purchases";
		this.GetComponent<Renderer>().material.mainTexture = nG.buttonBlue;
		this.transform.FindChild("ButtonText").GetComponent<TextMesh>().color = Color.white;
		
		oP.buttonPressed = false;
	}
}
