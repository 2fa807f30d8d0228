/*
 * On tap, shows a preview dialog over a darkened screen and, for tutorial buttons, can play that
 * tutorial in place before returning the player to where they were.
 */
using UnityEngine;
using System.Collections;

public class SneakPeakButton : MonoBehaviour {
 	ScreenEffects sE;
	public int tutorialType;
	bool beingTapped;
	public string previewText;
	public Texture2D previewImage;
	
	void Start () {
		sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
	}
	
	void OnTap() {
		// beingTapped is never set, so this check never returns early.
		if (beingTapped)
			return;
		
		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection()
	{
		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		WallManager wM = (WallManager)FindObjectOfType(typeof(WallManager));
		Touch touchinfo = Input.GetTouch(0);
		// Waits for the tapping finger to lift before opening the dialog.
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
		{
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		sM.PlayEffect(SoundManager.ButtonPress);
		sE.DarkenScreen();
		wM.DisAllowScrolling();
		
		Messenger m = new Messenger();
		m.imageLarge = true;
		if (tutorialType == 0)
			m.Alert("SNEAK PEAK", previewText, previewImage);
		else
			m.Choice("SNEAK PEAK", previewText, "Let's try", previewImage);
		
		// response stays 0 until the dialog is answered.
		while (m.response == 0)
			yield return null;
		
		sE.LightenScreen();
		if (tutorialType != 0 && m.response == 1) // i.e we picked "Let's try"
			yield return StartCoroutine(DoSneakPeak());
		// Scrolling is re-enabled whether or not the tutorial ran.
		wM.AllowScrolling();
	}
	
	IEnumerator DoSneakPeak ()
	{		
		NumbersGameMain nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
		Tutorial tU = (Tutorial)FindObjectOfType(typeof(Tutorial));
		
		// The 1.25 s wait outlasts the 0.5 s wipe slide, so the switch happens behind a covered
		// screen.
		sE.WipeScreen(1);
		yield return new WaitForSeconds(1.25f);
		
		// The current level and camera are saved here and restored after the tutorial so the
		// player returns where they were.
		int n = nG.currentLevel;
		tU.tutorialDone[tutorialType] = false;
		nG.currentLevel = tU.GetLevelForTutorial(tutorialType);
		nG.inputHandledBy = 0; // turn off number selection while the tutorial runs
		
		Vector3 origCameraPos = Camera.main.transform.position;
		sE.MoveCamera(new Vector3(0,0,Camera.main.transform.position.z));
		tU.sneakPeakRunning = true;
		
		yield return StartCoroutine(tU.RunTutorialForCurrentLevel());
		
		OptionsPage oP = (OptionsPage)FindObjectOfType(typeof(OptionsPage));
		oP.SetTutorialButtons();
		
		tU.sneakPeakRunning = false;
		// The camera goes back before the unwipe, so the reveal shows the original view.
		sE.MoveCamera(origCameraPos);
		sE.UnWipeScreen();
		nG.currentLevel = n;
		
		nG.inputHandledBy = 1; // back to numbers
		nG.choiceMade = 0;
		
	}
}
