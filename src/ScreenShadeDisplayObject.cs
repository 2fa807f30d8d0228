/*
 * iTween completion callbacks for the shade fades, which set screenDark on the ScreenEffects found
 * in the scene.
 */
using UnityEngine;

public class ScreenShadeDisplayObject : MonoBehaviour {
	void LightenDone() {
		ScreenEffects sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		sE.screenDark = false;
		Debug.Log ("ScreenShadeDisplayObject.LightenDone");
	}
	
	void DarkenDone() {
		ScreenEffects sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		sE.screenDark = true;
		Debug.Log ("ScreenShadeDisplayObject.DarkenDone");
	}
}
