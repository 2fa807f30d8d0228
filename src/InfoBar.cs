/*
 * Drives the top status bar. Awake finds the shared managers and the diploma icon children.
 * DisplayInfoBar sizes the bar to the world width, lays out its children and fills in the coin
 * count, diploma icons and status text. Update keeps the diploma row and its countdown current.
 * PerformHUDTips is a coroutine that, once per player, spotlights the coin counter over a darkened
 * screen until an alert is answered, then saves that the tip was seen.
 */
using UnityEngine;
using System.Collections;

public class InfoBar : MonoBehaviour 
{
	WorldCoords wC;
	TextManager tM;
	PlayerStats pS;
	Diploma dP;
	
	/// <summary>
	/// Holds one icon per diploma slot, found as children Diploma1 to DiplomaN under Diplomas.
	/// </summary>
	private GameObject[] diplomaDisplayObject;
	private TextMesh timeTillNextDiploma;
	private Texture2D diplomaIcon;
	private Texture2D noDiplomaIcon;
	
	private int numDiplomasDisplayed;
	/// <summary>
	/// A persisted flag that defaults to true, so the coin tip runs until it has been shown once.
	/// </summary>
	private bool neverSeenCoinDisplay;

	// Use this for initialization
	void Awake () {
		
		wC = FindObjectOfType(typeof(WorldCoords)) as WorldCoords;
		tM = FindObjectOfType(typeof(TextManager)) as TextManager;
		pS = FindObjectOfType(typeof(PlayerStats)) as PlayerStats;
		dP = FindObjectOfType(typeof(Diploma)) as Diploma;
		
		diplomaDisplayObject = new GameObject[Diploma.MaxDiplomas];
		for (int i=0; i<Diploma.MaxDiplomas; i++) {
			diplomaDisplayObject[i] = transform.FindChild("Diplomas").FindChild("Diploma"+(i+1)).gameObject;
			
		}
		timeTillNextDiploma = transform.FindChild("Diplomas").FindChild("TimeTillNextDiploma").GetComponent<TextMesh>();
		
		diplomaIcon = Resources.Load<Texture2D>("HUD/diplomaHud");
		noDiplomaIcon = Resources.Load<Texture2D>("HUD/diplomaHudEmpty");
		
		neverSeenCoinDisplay = PlayerPrefsX.GetBool("neverSeenCoinDisplay", true);

	}
	

	public void DisplayInfoBar() 
	{

		tM.ScaleGameObjectToHeight(gameObject, wC.worldHeight*0.12f);
		
		
		GameObject coin 			= transform.FindChild("Coin").gameObject;
		GameObject numCoins 		= transform.FindChild("NumCoins").gameObject;
		GameObject statusBarButton 	= transform.FindChild("Status").gameObject;
		GameObject diplomas 		= transform.FindChild("Diplomas").gameObject;
		GameObject options			= transform.FindChild("Options").gameObject;
		

		Transform noParentT = null;
		// The children are detached before the bar is stretched so that their own scale is left
		// unchanged, and are reattached afterwards.
		coin.transform.parent = noParentT;
		numCoins.transform.parent = noParentT;
		statusBarButton.transform.parent = noParentT;
		diplomas.transform.parent = noParentT;
		options.transform.parent = noParentT;
		
		
		// scale the infobar to fit the world, ensuring everything is lined up
		transform.localScale = new Vector3(wC.worldWidth*1.05f, transform.localScale.y, transform.localScale.z);
		
		coin.transform.parent = transform;
		numCoins.transform.parent = transform;
		statusBarButton.transform.parent = transform;
		diplomas.transform.parent = transform;
		options.transform.parent = transform;
		
		Vector3 coinPos = coin.transform.position;
		Vector3 numCoinsPos = numCoins.transform.position;
		// The coin and its count share one x, placed one and a half coin widths in from the
		// world's left edge; options is placed one of its own widths in from the right edge.
		coinPos.x = numCoinsPos.x = (transform.position.x - wC.worldWidth/2) + 1.5f * coin.GetComponent<Renderer>().bounds.size.x;
		coin.transform.position = coinPos;
		numCoins.transform.position = numCoinsPos;
		
		Vector3 optPos = options.transform.position;
		optPos.x = transform.position.x + wC.worldWidth/2 - options.GetComponent<Renderer>().bounds.size.x;
		options.transform.position = optPos;
		
		RefreshCoins();
		RefreshDiplomas();
		RefreshStatus();
		
		// Sets the centre at z 6, 5% of the world height below the top edge: +0.01h - 0.06h =
		// -0.05h.
		transform.position = new Vector3(0, wC.worldTopRight.y + wC.worldHeight*0.01f - wC.worldHeight*0.06f, 6);
	}
	
	public void RefreshCoins() {
		
		// Groups the digits by thousands using the current culture's separator and shows 0 for
		// zero coins; for example, 1234567 becomes 1,234,567.
		transform.FindChild("NumCoins").GetComponent<TextMesh>().text = string.Format("{0:#,###,##0}", pS.coins);
	}
	
	public void RefreshDiplomas() {
		
		transform.FindChild("Diplomas").FindChild("ExtraDiploma").gameObject.SetActive(false);
		
		transform.FindChild("Diplomas").FindChild("NumDiplomas").GetComponent<TextMesh>().text = string.Empty;
		
		// Earned slots get the full icon and the remaining slots get the empty icon; all slots
		// stay active.
		for (int i=0; i<dP.numDiplomas; i++) {
			diplomaDisplayObject[i].SetActive(true);
			diplomaDisplayObject[i].GetComponent<Renderer>().material.mainTexture = diplomaIcon;
		}
		for (int i=dP.numDiplomas; i<Diploma.MaxDiplomas; i++) {
			diplomaDisplayObject[i].SetActive(true);
			diplomaDisplayObject[i].GetComponent<Renderer>().material.mainTexture = noDiplomaIcon;
		}
		
		timeTillNextDiploma.text = string.Empty;
		// Stores the displayed count so that Update can notice a change and redraw.
		numDiplomasDisplayed = dP.numDiplomas;
	}
	
	public void RefreshStatus() {
		transform.FindChild("Status").GetComponent<TextMesh>().text = pS.titleName[pS.playerTitle]+" "+pS.rankName[pS.playerRank];
	}
	
	public IEnumerator PerformHUDTips() {
		
		ScreenEffects sE = FindObjectOfType(typeof(ScreenEffects)) as ScreenEffects;
		WallManager wM = FindObjectOfType(typeof(WallManager)) as WallManager;
		
		if (neverSeenCoinDisplay && pS.coins >0) {
			
			wM.DisAllowScrolling();
			GameObject coin = GameObject.Find("StatusBar").transform.FindChild("Coin").gameObject;
			GameObject numCoins = GameObject.Find("StatusBar").transform.FindChild("NumCoins").gameObject;
			Vector3 origPosC = coin.transform.position;
			Vector3 newPosC = origPosC;
			Vector3 origPosN = numCoins.transform.position;
			Vector3 newPosN = origPosN;
			
			// Moves both objects just in front of the darkening overlay so they stay visible while
			// the rest of the screen dims.
			newPosC.z = newPosN.z = sE.GetDarkDepth() - 0.1f;
			sE.DarkenScreen();
			
			coin.transform.position = newPosC;
			numCoins.transform.position = newPosN;
			
			Vector3 origScaleN = numCoins.transform.localScale;
			// Pulses the count between its normal size and 1.5 times that size until the alert is
			// answered.
			LeanTween.scale(numCoins, origScaleN*1.5f, 0.5f).setRepeat(-1).setLoopPingPong();
			
			Messenger m = new Messenger();
			PowerOpManager pOM = FindObjectOfType(typeof(PowerOpManager)) as PowerOpManager;
			// The wording depends on whether any helpers can be bought yet.
			if (pOM.NumPowerOpsAvailable() > 0) {
				m.Alert ("COINS", "Great, you have some\nCOINS!!\n\nUse them to buy HELPERS\n\nSpend wisely!");
			} else {
				m.Alert ("COINS", "Great, you have some\nCOINS!!\n\nUse them to buy HELPERS\n\nHELPERS unlock at level "+pOM.levelUnlocks[0]);
			}
			// Polls every frame; response stays 0 until the player dismisses the alert.
			while(m.response == 0) {
				yield return null;
			}
			
			LeanTween.cancel(numCoins);
			numCoins.transform.localScale = origScaleN;

			sE.LightenScreen();
			
			// Waits 0.25 s after lightening before returning the coin display to its original
			// depth.
			yield return new WaitForSeconds(0.25f);
			
			coin.transform.position = origPosC;
			numCoins.transform.position = origPosN;
			
			neverSeenCoinDisplay = false;
			PlayerPrefsX.SetBool("neverSeenCoinDisplay", neverSeenCoinDisplay);

			wM.AllowScrolling();
		}
	}
	
	
	
	void Update () {
		
		// The countdown is only shown while a diploma slot is still empty.
		if (numDiplomasDisplayed < Diploma.MaxDiplomas) {
			timeTillNextDiploma.text = dP.TimeTillNextDiploma();
		}
		
		if (numDiplomasDisplayed != dP.numDiplomas) {
			RefreshDiplomas();
		}		
		
	}

}
