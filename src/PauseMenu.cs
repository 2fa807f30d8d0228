using UnityEngine;
using System.Collections;

//--------------------------------------------------------------------------------
// BUTTON SCRIPTS
//--------------------------------------------------------------------------------

//--------------------------------------------------------------------------------
//	Button to contine playing the current level
//--------------------------------------------------------------------------------

public class ContinueButton : MonoBehaviour
{
	/// <summary>
	/// This is static, so it is shared by every ContinueButton instance. A tap on one copy blocks
	/// all of them until the coroutine ends. origScale is shared the same way.
	/// </summary>
	static bool		beingTapped = false;
	static Vector3	origScale;

	//------------------------------------------
	// Tapped
	//------------------------------------------

	void OnTap()
	{
		// Taps are ignored once the menu holds any choice. choiceMade is reset to NotChosen only
		// in DisplayPauseMenu.
		if (beingTapped || ((PauseMenu)FindObjectOfType(typeof(PauseMenu))).choiceMade > PauseMenu.NotChosen)
			return;

		// Ignore taps until we've finished with this button interaction (this stops the button being tapped quickly repeatedly)
		
		beingTapped = true;
		
		// Show button push effect
		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale * 1.1f, 0.25f);

		// Wait for button to be released and then carry out action
		StartCoroutine( WaitForSelection() );
	}
	
	//------------------------------------------
	// Waits for the button to be released
	//------------------------------------------
	
	IEnumerator WaitForSelection()
	{
		// Input.GetTouch(0) is read even though the tap arrived through OnTap, so this relies on
		// at least one touch being active while it runs.
		Touch touchinfo = Input.GetTouch(0);
		
		// Wait until the button is released
		while(touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
		{
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		// Then carry out the button's action
		LeanTween.cancel(gameObject);
		// LeanTween.cancel stops the scale tween part-way. Restoring origScale undoes any partial
		// growth. For example, a 1.0 scale that reached 1.06 goes back to 1.0.
		gameObject.transform.localScale = origScale;
		
		// Make a sound
		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		sM.PlayEffect( (int)SoundManager.SoundEffects.Tap );

		// Let the rest of the game know the choice that was made
		((PauseMenu)FindObjectOfType(typeof(PauseMenu))).choiceMade = PauseMenu.Continue;
		
		// The flag is cleared only when the coroutine reaches its end. Every early exit in the
		// other buttons clears it first, so the button never stays locked.
		beingTapped = false;
	}
}

//--------------------------------------------------------------------------------
//	Button to quit the current level
//--------------------------------------------------------------------------------

public class QuiButton : MonoBehaviour
{
	static bool		beingTapped = false;
	static Vector3	origScale;
	NumbersGameMain	nG;
	
	//------------------------------------------
	// Initialise local data
	//------------------------------------------

	void Start()
	{
		nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
	}
	
	//------------------------------------------
	// Button tapped
	//------------------------------------------
	void OnTap()
	{
		// This uses the same guard as ContinueButton. Once any pause choice is set, a second
		// button cannot overwrite it.
		if (beingTapped || ((PauseMenu)FindObjectOfType(typeof(PauseMenu))).choiceMade > PauseMenu.NotChosen)
			return;
		
		// Ignore taps until we've finished with this button interaction (this stops the button being tapped quickly repeatedly)
		
		beingTapped = true;
		
		// Show button push effect
		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale * 1.1f, 0.25f);

		// Wait for button to be released and then carry out action
		StartCoroutine( WaitForSelection() );
	}
	
	//------------------------------------------
	// Waits for the button to be released
	//------------------------------------------
	
	IEnumerator WaitForSelection()
	{
		PauseMenu pM		= (PauseMenu)FindObjectOfType(typeof(PauseMenu));
		Touch touchinfo = Input.GetTouch(0);
		
		// Wait until the button is released
		while(touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
		{
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		// Then carry out the button's action
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;
		
		// Make a sound
		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		sM.PlayEffect( (int)SoundManager.SoundEffects.Tap );
		
		// Training and challenges are free - quit without any fuss (there's nothing to gain by restarting them and the user]
		// doesn't need to be reminded to pay)
		if ( nG.currentLevel == 100000 || nG.currentLevel == 200000 || !((LevelPlayer)FindObjectOfType(typeof(LevelPlayer))).startedPlaying() )
		{
			pM.choiceMade = PauseMenu.Quit;
			beingTapped = false;
			yield break;
		}
		
		// The menu slides off before the confirmation so the two boxes don't overlap. The 0.35 s
		// wait is longer than the 0.25 s slide.
		pM.TakeOffPauseMenu();
		yield return new WaitForSeconds(0.35f);
		Messenger m		= new Messenger();
		m.Choice("Are you sure?", "If you exit you will\nlose a diploma", "Exit", nG.loseDiplomaIcon);
		while (m.response == (int)Messenger.Response.NotResponded)
			yield return null;
		
		if (m.response == (int)Messenger.Response.ButtonOne)
		{
			pM.choiceMade = PauseMenu.Quit;
		}
		else
		{
			// This waits for the message box to clear before the menu slides back in.
			// BringBackPauseMenu snaps the box to the left edge first, so the order matters.
			yield return new WaitForSeconds(0.35f);
			pM.BringBackPauseMenu();
		}
		
		beingTapped = false;
	}
}

//--------------------------------------------------------------------------------
//	Button to restart the current level
//--------------------------------------------------------------------------------

public class RestartButton : MonoBehaviour
{
	static bool		beingTapped = false;
	static Vector3	origScale;
	Diploma			dP;
	NumbersGameMain	nG;

	//------------------------------------------
	// Initialise local data
	//------------------------------------------
	
	void Start()
	{
		dP = (Diploma)FindObjectOfType(typeof(Diploma));
		nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
	}

	//------------------------------------------
	// Button tapped
	//------------------------------------------
	
	void OnTap()
	{
		if ( beingTapped || ((PauseMenu)FindObjectOfType(typeof(PauseMenu))).choiceMade > PauseMenu.NotChosen)
			return;
		
		// Ignore taps until we've finished with this button interaction (this stops the button being tapped quickly repeatedly)
		
		beingTapped = true;
		
		// Show button push effect
		origScale = gameObject.transform.localScale;
		// Restart grows by 15% rather than the 10% of the other buttons. For example, a scale of 2
		// tweens to 2.3 over 0.25 s.
		LeanTween.scale(gameObject, origScale * 1.15f, 0.25f);
		
		// Wait for button to be released and then carry out action
		StartCoroutine( WaitForSelection() );
	}
	
	//------------------------------------------
	// Waits for the button to be released
	//------------------------------------------
	
	IEnumerator WaitForSelection()
	{
		PauseMenu pM		= (PauseMenu)FindObjectOfType(typeof(PauseMenu));
		Touch touchinfo = Input.GetTouch(0);
		
		// Wait until the button is released
		while(touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
		{
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		// Then carry out the button's action
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		// Make a sound
		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		sM.PlayEffect( (int)SoundManager.SoundEffects.Tap );
		
		// Training and challenges are free - restart without any fuss (there's nothing to gain by making you lose a diploma for
		// restarting them and there is something to lose by playing annoying messages about diplomas)
		if ( nG.currentLevel == 100000 || nG.currentLevel == 200000)
		{
			pM.choiceMade = PauseMenu.Restart;
			beingTapped = false;
			yield break;
		}

		pM.TakeOffPauseMenu();
		yield return new WaitForSeconds(0.35f);

		Messenger m		= new Messenger();
		Purchaser pU	= (Purchaser)FindObjectOfType(typeof(Purchaser));
		
		// This is checked after the menu has already slid away. So even a free restart before play
		// starts goes through TakeOffPauseMenu, and is never brought back.
		if ( ((LevelPlayer)FindObjectOfType(typeof(LevelPlayer))).startedPlaying() == false )
		{
			// The game hasn't started playing yet - allow the player to restart without losing a diploma, as otherwise they'd feel ripped off
			pM.choiceMade = PauseMenu.Restart;
		}
		else
		{	
			// This is real play
			if (dP.numDiplomas == 1)
			{
				// this is the last diploma - offer the user a chance to buy more so they can complete the level, but tell them
				// that once they've completed the level, they'll need to buy again
				// BUT... we need to know the price to localise correctly AND if there's a network issue, that information
				// can't be retrieved

				string price = pU.GetPrice(Purchaser.snProductIDRefillDiplomas);

				// An empty price is taken to mean the store could not be reached. The buy offer is
				// shown only when a price string came back, because the message needs it.
				if (price != string.Empty)
				{
					// We got the price data, so should also be able to buy the diplomas
				
					m.Choice("No more diplomas!", "Replenish all diplomas\nnow for " + price + "\nand play without delay", "Buy diplomas", nG.diplomasIcon);
					while (m.response == (int)Messenger.Response.NotResponded)
						yield return null;
					
					if (m.response == (int)Messenger.Response.ButtonOne)
					{
						pU.BuyProduct(Purchaser.snProductIDRefillDiplomas);
						
						// The loop waits for as long as purchaseState stays at 1. Only a value of
						// 3 afterwards counts as paid. Any other value falls through to the
						// "didn't pay" branch.
						while (pU.purchaseState == Purchaser.Processing)
							yield return null;

						if (pU.purchaseState == Purchaser.PurchaseSucceeded)
						{
							// The user has paid for their diplomas
							((LevelPlayer)FindObjectOfType(typeof(LevelPlayer))).numMoves = 0;		// To prevent the in-game messages telling the user
																									// how they've not done well
							pM.choiceMade = PauseMenu.Restart;										// Restart the level
						}
						else
						{
							// The user didn't pay
							m.response = (int)Messenger.Response.ButtonTwo;							// No bought diplomas
						}
					}
				
					// This is reached both when the second button was chosen and when the purchase
					// branch above rewrote the response. A completed purchase leaves ButtonOne, so
					// the menu stays off-screen for the restart.
					if (m.response == (int)Messenger.Response.ButtonTwo)
					{
						yield return new WaitForSeconds(0.35f);
						pM.BringBackPauseMenu();
					}
				}
				else
				{
					// Something went wrong - we don't know the price - so tell the user that and let them try again later (when the netwok is back, for instance)
					m.Alert("OOPS - ERROR", "You need a diploma\nto restart the level\nbut store is unreachable\n\n\nPlease check internet\nconnection and\ntry again\n");
					while (m.response == (int)Messenger.Response.NotResponded)
						yield return null;
					
					yield return new WaitForSeconds(0.35f);
					pM.BringBackPauseMenu();
				}
			}
			else
			{
				// the player has at least 2 diplomas and can, therefore, afford to wipe this one out and who knows, they might have to do that a few times!
				m.Choice("Are you sure?", "Starting again will\nlose you a diploma", "Start again", nG.loseDiplomaIcon);
				while (m.response == (int)Messenger.Response.NotResponded)
					yield return null;
				
				if (m.response == (int)Messenger.Response.ButtonOne)
				{
					pM.choiceMade = PauseMenu.Restart;
				}
				else
				{
					yield return new WaitForSeconds(0.35f);
					pM.BringBackPauseMenu();
				}
			}
		}
		beingTapped = false;
	}
}

//--------------------------------------------------------------------------------
//	Pause button - causes the game to pause
//--------------------------------------------------------------------------------

public class PauseButton : MonoBehaviour
{
	/// <summary>
	/// Unlike the pause-menu buttons, these fields are per instance and not static. This button
	/// also skips the choiceMade guard, because the pause menu isn't showing yet.
	/// </summary>
	bool		beingTapped;
	Vector3		origScale;
	
	//------------------------------------------
	// Pause button tapped
	//------------------------------------------
	
	void OnTap()
	{
		// Ignore taps until we've finished with this button interaction (this stops the button being tapped quickly repeatedly)
		
		if ( beingTapped	)
			return;
		
		beingTapped = true;
		
		// Show button push effect

		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale * 1.1f, 0.2f);
		
		// Wait for button to be released and then carry out action
		StartCoroutine( WaitForSelection() );
	}
	
	//------------------------------------------
	// Waits for the button to be released
	//------------------------------------------
	
	IEnumerator WaitForSelection()
	{
		Touch touchinfo = Input.GetTouch(0);
		
		// Wait until the button is released
		while(touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
		{
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		// Then carry out the button's action
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		// Make a sound
		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		sM.PlayEffect( (int)SoundManager.SoundEffects.Tap );

		((NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain))).choiceMade = 3;

		beingTapped = false;
	}
}

//--------------------------------------------------------------------------------
//	Button to change options about the in-game sounds and music
//--------------------------------------------------------------------------------

public class OptionsQuitButton : MonoBehaviour
{
	static bool		beingTapped = false;
	static Vector3	origScale;
	
	//--------------------------------------------------------------------------------
	// Button pressed
	//--------------------------------------------------------------------------------

	void OnTap()
	{
		if ( beingTapped	)
			return;
		
		// Ignore taps until we've finished with this button interaction (this stops the button being tapped quickly repeatedly)
		
		beingTapped = true;
		
		// Show button push effect
		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale * 1.1f, 0.25f);
		
		// Wait for button to be released and then carry out action
		StartCoroutine( WaitForSelection() );
	}
	
	//------------------------------------------
	// Waits for the button to be released
	//------------------------------------------
	
	IEnumerator WaitForSelection()
	{
		Touch touchinfo = Input.GetTouch(0);
		
		// Wait until the button is released
		while(touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
		{
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		// Then carry out the button's action
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		// Make a sound
		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		sM.PlayEffect( (int)SoundManager.SoundEffects.Tap );
		
		((NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain))).choiceMade = 4;
		
		beingTapped = false;
	}
}

//--------------------------------------------------------------------------------
//	Pause Menu - displayed when the game is paused
//--------------------------------------------------------------------------------

public class PauseMenu : MonoBehaviour
{
	/// <summary>
	/// Any value above NotChosen counts as "chosen" in the buttons' guards. New choices must
	/// therefore stay positive.
	/// </summary>
	public const int NotChosen						= 0;						// Nothing chosen
	public const int Restart						= 1;						// User chose to restart the level
	public const int Quit							= 2;						// User chose to quit the level
	public const int Continue						= 3;						// User chose to continue the level

	WorldCoords 		wC;
	TextManager 		tM;
	ScreenEffects 		sE;
	LevelManager 		lM;
	SoundManager 		sM;
	NumbersGameMain 	nG;
	
	GameObject pauseBox;
	float yOffset;
	public int choiceMade;					// Which choice has the user made when they saw the pause menu?

	//------------------------------------------
	// Sort out the external references
	//------------------------------------------

	public void InitPauseMenu()
	{
		wC				= (WorldCoords)FindObjectOfType(typeof( WorldCoords ));
		tM				= (TextManager)FindObjectOfType(typeof(TextManager));
		sE				= (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		lM				= (LevelManager)FindObjectOfType(typeof(LevelManager));
		sM				= (SoundManager)FindObjectOfType(typeof(SoundManager));
		nG				= (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));

		// The box is created once at the hidden position and reused. InitPauseMenu must run before
		// any other PauseMenu method, because they all rely on wC, sM and pauseBox being set.
		pauseBox = Instantiate(Resources.Load("PAUSE/PauseBox", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight(pauseBox, wC.worldHeight * 0.115f);
		// This is the vertical distance from the box's pivot to its "Middle" child. Adding it to
		// the camera's y places Middle at the centre of the view.
		yOffset = pauseBox.transform.position.y - (pauseBox.transform.FindChild("Middle")).transform.position.y;
	}
	
	//------------------------------------------
	// Display the pause menu
	//------------------------------------------
	
	public void DisplayPauseMenu()
	{
		// A running level timer picks the DarkenScreen(1) overload. Otherwise the default
		// darkening is used.
		if (lM.timer > 0)
			sE.DarkenScreen(1);
		else
			sE.DarkenScreen();

		// Set up title
		if (nG.currentLevel == 100000)
			pauseBox.transform.FindChild("Title").GetComponent<TextMesh>().text = "TRAINING SESSION " + (((Training)FindObjectOfType(typeof(Training))).sessionJustTrained + 2);
		else if (nG.currentLevel == 200000)
		{
			ChallengeManager cM = ((ChallengeManager)FindObjectOfType(typeof(ChallengeManager)));
			// Only 0 and 1 are named here. Every other value, including negatives, shows as HARD.
			if (cM.currentPrizeChallenge == ChallengeManager.Easy)
				pauseBox.transform.FindChild("Title").GetComponent<TextMesh>().text = "EASY CHALLENGE";
			else if (cM.currentPrizeChallenge == ChallengeManager.Medium)
				pauseBox.transform.FindChild("Title").GetComponent<TextMesh>().text = "MEDIUM CHALLENGE";
			else
				pauseBox.transform.FindChild("Title").GetComponent<TextMesh>().text = "HARD CHALLENGE";
		}
		else if (nG.currentLevel < 0)
			pauseBox.transform.FindChild("Title").GetComponent<TextMesh>().text = "GENIUS LEVEL " + (-nG.currentLevel);
		else
			pauseBox.transform.FindChild("Title").GetComponent<TextMesh>().text = "LEVEL " + nG.currentLevel;

		// Print sound effect and music button settings
		// Sound effects
		
		GameObject button			= pauseBox.transform.FindChild("OptionsSounds").gameObject;
		TextMesh buttonDescription	= button.transform.FindChild("ButtonText").GetComponent<TextMesh>();
		
		if ( sM.SFXOn() )
		{
			buttonDescription.text	= "Sounds are on";
			buttonDescription.color	= Color.white;
			button.GetComponent<Renderer>().material.mainTexture			= nG.buttonGreen;
		}
		else
		{
			buttonDescription.text	= "Sounds are off";
			buttonDescription.color	= nG.buttonTextInactive;
			button.GetComponent<Renderer>().material.mainTexture			= nG.buttonInactive;
		}
		
		// Music
		
		button			= pauseBox.transform.FindChild("OptionsMusic").gameObject;
		buttonDescription= button.transform.FindChild("ButtonText").GetComponent<TextMesh>();
		
		if ( sM.MusicOn() )
		{
			button.transform.FindChild("ButtonText").GetComponent<TextMesh>().text	= "Music is on";
			button.GetComponent<Renderer>().material.mainTexture					= nG.buttonGreen;
			buttonDescription.color													= Color.white;
		}
		else
		{
			button.transform.FindChild("ButtonText").GetComponent<TextMesh>().text	= "Music is off";
			button.GetComponent<Renderer>().material.mainTexture					= nG.buttonInactive;
			buttonDescription.color													= nG.buttonTextInactive;
		}

		// Display the pause menu
		pauseBox.transform.position = new Vector3( -wC.worldWidth, Camera.main.transform.position.y + yOffset, -8f);
		LeanTween.moveLocalX(pauseBox, 0, 0.25f).setEase(LeanTweenType.easeOutQuad);

		// Clear out the last chosen option
		choiceMade = NotChosen;
	}

	//--------------------------------------------------------------------------------
	// Pause menu has completed it's exit animation
	//--------------------------------------------------------------------------------

	void PauseMenuGone()
	{
		sE.LightenScreen();
	}
	
	//------------------------------------------
	// Remove the pause menu
	//------------------------------------------
	
	public void HidePauseMenu()
	{
		// Only this exit lightens the screen, through PauseMenuGone. The z move waits the 0.25 s
		// slide so the box leaves view before it is pushed back to the hidden depth.
		LeanTween.moveLocalX(pauseBox, wC.worldWidth, 0.25f).setEase(LeanTweenType.easeInQuad).setOnComplete(PauseMenuGone);
		LeanTween.moveLocalZ(pauseBox, wC.hidden.z, 0.1f).setDelay(0.25f);
	}

	//------------------------------------------
	// Use when the user is quitting the level through the pause menu but we want to show a confirmation alert first
	// Quit/restart normally follow this step.
	//------------------------------------------
	
	public void TakeOffPauseMenu()
	{
		// This slides the box out but leaves the screen dark and z unchanged, so a message can
		// appear over the dimmed game.
		LeanTween.moveLocalX(pauseBox,  wC.worldWidth, 0.25f).setEase(LeanTweenType.easeInQuad);
	}

	//------------------------------------------
	// Use when the user started to quit the level through the pause menu but ended up staying
	//------------------------------------------
	
	public void BringBackPauseMenu()
	{
		pauseBox.transform.position = new Vector3( -wC.worldWidth, Camera.main.transform.position.y + yOffset, -8f );
		// This uses easeInQuad, not the easeOutQuad of DisplayPauseMenu, so the return slide
		// starts slowly.
		LeanTween.moveLocalX(pauseBox, 0, 0.25f).setEase(LeanTweenType.easeInQuad);
	}
}
