/*
 * Tutorial-panel button that replays one tutorial. After the touch lifts it closes the options
 * page. If that tutorial is done or CustomFreeplay is bought, it wipes the screen, switches to the
 * tutorial's level with the camera at x and y 0, and runs the tutorial to the end. It then puts
 * back the camera, level, input owner and choice.
 */
using UnityEngine;
using System.Collections;

public class RunTutorial : MonoBehaviour {
	
	OptionsPage oP;
	
	/// <summary>
	/// Index into tU.tutorialDone, and the value passed to GetLevelForTutorial.
	/// </summary>
	public int tutorialType;
	Vector3 origScale;

	// Use this for initialization
	void Start () {
		
		oP = (OptionsPage) FindObjectOfType(typeof(OptionsPage));
	}
	

	
	void OnTap(){
		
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
		NumbersGameMain nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		Tutorial tU = (Tutorial) FindObjectOfType(typeof(Tutorial));

		ScreenEffects sE = (ScreenEffects) FindObjectOfType(typeof(ScreenEffects));
		
		CustomFreeplay cF = (CustomFreeplay) FindObjectOfType(typeof(CustomFreeplay));
		
		// Needs an active touch when the coroutine starts.
		Touch touchinfo = Input.GetTouch(0);
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		LeanTween.cancel(this.gameObject);
		this.gameObject.transform.localScale = origScale;
		oP.RemoveOptionsPage();
		sM.PlayEffect(SoundManager.ButtonPress);
		
		
		// When neither condition holds, only the page closes and the guard is released.
		if (tU.tutorialDone[tutorialType] == true || cF.isBought == true){
			sE.WipeScreen(1);
			// Gives the screen wipe time to cover the screen before level and camera
			// change underneath it.
			yield return new WaitForSeconds(1.0f);


			// Saved so the player's level can be restored once the tutorial ends.
			int currentLevel = nG.currentLevel;

			// The done flag is cleared before the tutorial runs, and this coroutine does not set
			// it again.
			tU.tutorialDone[tutorialType] = false;
			nG.currentLevel = tU.GetLevelForTutorial(tutorialType);
			nG.inputHandledBy = 0;
			Vector3 origCameraPos = Camera.main.transform.position;
			sE.MoveCamera(new Vector3(0.0f, 0.0f, Camera.main.transform.position.z));
			// Waits for the whole tutorial coroutine before anything is restored.
			yield return StartCoroutine(tU.RunTutorialForCurrentLevel());

			sE.MoveCamera(origCameraPos);
			sE.UnWipeScreen();
			nG.currentLevel = currentLevel;
			// inputHandledBy is 0 during the tutorial and 1 afterwards, and choiceMade is reset to
			// 0.
			nG.inputHandledBy = 1;
			nG.choiceMade = 0;

		}
		oP.buttonPressed = false;
	}   
}
