/*
 * Drives full-screen transitions: a wipe panel that slides down over the camera view and back up,
 * and a shade whose alpha is faded to darken or lighten the view. InitScreenEffects must run
 * first, because it creates both objects from Resources and every other method moves or tweens
 * them. The shade's fades report back through DarkenDone and LightenDone, which set screenDark,
 * while the wipe keeps its own screenWiped flag. MoveCamera keeps a covering wipe aligned when the
 * camera jumps.
 */
using UnityEngine;

public class ScreenEffects : MonoBehaviour {
	private WorldCoords wC;
	private TextManager tM;
	private GameObject screenShadeDisplayObject;
	GameObject screenWipeDisplayObject;
	/// <summary>
	/// Set true as soon as a darken starts; cleared when the lighten fade ends, or at once by
	/// LightenScreenQuick.
	/// </summary>
	public bool screenDark;
	bool screenWiped;
	/// <summary>
	/// The z at which DarkenScreen places the shade; it starts at -5.
	/// </summary>
	public float fadeDepth;

	// Use this for initialization
	public void InitScreenEffects () {
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType(typeof(TextManager));
		
		screenWipeDisplayObject = Instantiate(Resources.Load("ScreenWipe",typeof(GameObject)),wC.hidden, Quaternion.identity) as GameObject;
		// Scaled 5% wider than the world so no edge of the view is left uncovered.
		tM.ScaleGameObjectToWidth(screenWipeDisplayObject, wC.worldWidth*1.05f);
		
		screenWiped = false;
		
		screenShadeDisplayObject = (GameObject)Resources.Load("ScreenShade",typeof(GameObject));
		screenShadeDisplayObject = Instantiate(screenShadeDisplayObject, wC.hidden, screenShadeDisplayObject.transform.rotation) as GameObject;
		// The shade starts fully transparent, so creating it does not darken the view.
		iTween.FadeTo(screenShadeDisplayObject, iTween.Hash("a",0,"Time",0.01f));
        Vector3 scaleStuff = new Vector3(wC.worldWidth*1.05f, wC.worldHeight*1.05f, 0.1f);
		screenShadeDisplayObject.transform.localScale = scaleStuff;
		
		fadeDepth = -5.0f;
	}
	
	public void WipeScreen(int style)	{
		// Repeated calls while covered do nothing.
		if (screenWiped)
			return;
		
		// Stops a running unwipe slide so it can't pull the panel back up.
		LeanTween.cancel(screenWipeDisplayObject);
		
		// The panel starts its localScale.y above the camera's y; style 0 then snaps it onto the
		// camera, and other styles slide it down over 0.5 s.
		screenWipeDisplayObject.transform.position = new Vector3(Camera.main.transform.position.x,
		                                                         screenWipeDisplayObject.transform.localScale.y + Camera.main.transform.localPosition.y, 
		                                                         0.0f);
		
		if (style == 0) {
			screenWipeDisplayObject.transform.position = new Vector3(Camera.main.transform.position.x,
		                                                         Camera.main.transform.position.y,
		                                                         0.0f);
		}
		else {
			LeanTween.moveLocalY(screenWipeDisplayObject, Camera.main.transform.position.y,0.5f)
					.setEase(LeanTweenType.easeInQuad);
		}
		
		// Set before any slide finishes, so an immediate UnWipeScreen still runs.
		screenWiped = true;
	}
	
	public void UnWipeScreen()	{
		if (!screenWiped)
			return;
		
		LeanTween.moveLocalY(screenWipeDisplayObject, Camera.main.transform.position.y + screenWipeDisplayObject.transform.localScale.y, 0.5f)
				.setEase(LeanTweenType.easeInQuad);
		// After the 0.5 s slide up, the panel is moved to the hidden depth.
		LeanTween.moveLocalZ(screenWipeDisplayObject, wC.hidden.z, 0.1f).setDelay(0.5f);
		
		screenWiped = false;
	}
	
	public void SetDarkDepth(float d) {
		fadeDepth = d;
	}
	
	public bool IsDarkened() {
		return screenDark;
	}
	
	public void SetDarkDepthDefault() {
		SetDarkDepth(-5f);
	}
	
	public float GetDarkDepth () {
		return fadeDepth;
	}
	
	public void DarkenScreen() {
		DarkenScreen(0.8f);
	}
	
	public void DarkenScreen(float fadeLevel) {
		// Stopping tweens first cancels a Lighten's pending move to z -101, which would otherwise
		// push the shade away after it darkened.
		iTween.Stop(screenShadeDisplayObject);
		screenShadeDisplayObject.transform.position = new Vector3(0, Camera.main.transform.position.y, fadeDepth);
		iTween.FadeTo(screenShadeDisplayObject, iTween.Hash("a",fadeLevel,"Time",0.25f, "onComplete","DarkenDone"));
		
		screenDark = true;
	}
	
	public void BlankScreen() // Hide the backdrop & panels while pages move around
	{
		GameObject killBack = GameObject.Find("Backdrop");
		iTween.MoveTo(killBack, iTween.Hash("z",-5,"time",0.01f));
	}
	
	public void ClearScreen() // Bring the backdrop back
	{
		GameObject killBack = GameObject.Find ("Backdrop");
		iTween.MoveTo(killBack, iTween.Hash("z",0,"time",0.01f));
	}
	
	public void LightenScreen() {
		iTween.Stop(screenShadeDisplayObject);
		iTween.FadeTo(screenShadeDisplayObject, iTween.Hash("a",0,"Time",0.25f,"onComplete", "LightenDone"));
		iTween.MoveTo(screenShadeDisplayObject, iTween.Hash("z", -101,"delay",0.25f));
	}
	
	public void LightenScreenQuick() {
		iTween.Stop(screenShadeDisplayObject);
		iTween.FadeTo(screenShadeDisplayObject, iTween.Hash("a",0,"Time",0.25f));
		iTween.MoveTo(screenShadeDisplayObject, iTween.Hash("z", -101,"delay",0.25f)); 
		screenDark = false;
	}
	
	public void MoveCamera(Vector3 cameraPos) {
		// The offset is taken before the camera moves: camera y 10 to 0 gives -10, and the wipe
		// shifts by the same amount.
		float yOffset = cameraPos.y - Camera.main.transform.position.y;
		Camera.main.transform.position = cameraPos;
        MoveWipe(yOffset);
	}
	
	public void MoveWipe(float yOffset) {
		screenWipeDisplayObject.transform.position = new Vector3(screenWipeDisplayObject.transform.position.x,
		                                                         screenWipeDisplayObject.transform.position.y + yOffset, 
		                                                         screenWipeDisplayObject.transform.position.z);
	}
	
	public void PositionWipe(float yPos) {
		screenWipeDisplayObject.transform.position = new Vector3(screenWipeDisplayObject.transform.position.x,
		                                                         yPos, 
		                                                         screenWipeDisplayObject.transform.position.z);
	}
}
