/*
 * Shows a reward panel that slides up over a darkened screen and waits for the player to claim
 * coins or diplomas. Awake loads the icon textures, and InitRewardClaimer must run before the
 * other calls because it creates the panel and the coin tiers. ActivateRewardClaimer sets up the
 * text and icon through SetUpReward, then polls until another component sets status to Claimed.
 * After that it restores the screen and camera. GetCoinImage maps an amount to an icon; Purchaser
 * uses it too.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RewardClaimer : MonoBehaviour {
	/// <summary>
	/// These are status values. This class only ever assigns Inactive and WaitingForClaims, so the
	/// wait ends only when another component sets Claimed.
	/// </summary>
	public const int Inactive = 0;
	public const int WaitingForClaims = 1;
	public const int Claimed = 2;
	public const int Coins = 0;
	public const int Diplomas = 1;
	public const int Helpers = 2;
	
	private WorldCoords         		wC;
	private TextManager					tM;
	private SoundManager				sM;
	
	private GameObject					rewardDeviceDisplayObject;
	private GameObject					rewardIcon;

	public Texture2D					coinSingle;
	public Texture2D[]					coinImage;
	public Texture2D					diplomaImage;
	private Vector3						origScale;
	private Vector3						cameraPos;
	
	public int[]		coinTier;
	
	public int			status;

	// Use this for initialization
	void Awake () {
		wC = (WorldCoords) FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager) FindObjectOfType (typeof(TextManager));
		sM = (SoundManager) FindObjectOfType (typeof(SoundManager));
		
		coinSingle = (Texture2D) Resources.Load ("HUD/coin", typeof(Texture2D));
		// The nine slots line up with coinTier: slots 0 to 2 hold the challenge item images and
		// slots 3 to 8 hold store items 0 to 5.
		coinImage = new Texture2D[9];
		for (int i = 0; i < 6; i++) {
			coinImage[i+3] = (Texture2D) Resources.Load ("STORE/item" + i, typeof(Texture2D));
		}
		coinImage[0] = (Texture2D) Resources.Load ("CHALLENGES/itemEasy", typeof(Texture2D));
		coinImage[1] = (Texture2D) Resources.Load ("CHALLENGES/itemMedium", typeof(Texture2D));
		coinImage[2] = (Texture2D) Resources.Load ("CHALLENGES/itemHard", typeof(Texture2D));
		
		diplomaImage = (Texture2D) Resources.Load ("TRAINING/DiplomaIcon", typeof (Texture2D));

		status = Inactive;
	}
	
	public void InitRewardClaimer() {
		Economy		ec  = (Economy) FindObjectOfType(typeof(Economy));
		
		rewardDeviceDisplayObject = Instantiate((GameObject) Resources.Load ("BOXES/RewardDevice", typeof(GameObject)),
			wC.hidden, Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToWidth (rewardDeviceDisplayObject, wC.worldHeight * 0.25f);
		rewardIcon = rewardDeviceDisplayObject.transform.FindChild ("CoinIcon").gameObject;
		origScale = rewardIcon.transform.localScale;
		
		// The thresholds rise with the index, which GetCoinImage needs because it scans from the
		// top.
		coinTier = new int[9];
		coinTier[0] = 200; coinTier[1] = 400; coinTier[2] = 1300; coinTier[3] = 5000;
		coinTier[4] = 25000; coinTier[5] = 50000; coinTier[6] = 100000;
		coinTier[7] = 225000; coinTier[8] = 500000;
	}
	
	public IEnumerator ActivateRewardClaimer(int numRewards, int rewardType) {  // StartCoroutine
		ScreenEffects sE = (ScreenEffects) FindObjectOfType (typeof (ScreenEffects));
		bool	isAlreadyDark = sE.IsDarkened();
		float origDarkDepth = sE.GetDarkDepth();
		sE.SetDarkDepth (-10.0f);
		sE.DarkenScreen();
		
		// The panel starts one world height below the camera and eases up with overshoot to one
		// eighth of a world height below it.
		float yPos = Camera.main.transform.position.y - wC.worldHeight/8.0f;
		
		rewardDeviceDisplayObject.transform.position = (new Vector3(0, Camera.main.transform.position.y - wC.worldHeight, -25.0f));
		rewardIcon.transform.localScale= origScale;
		
		SetUpReward (numRewards, rewardType);
		
		
		LeanTween.moveLocalY (rewardDeviceDisplayObject, yPos, 0.5f).setEase (LeanTweenType.easeOutBack);
		
		status = WaitingForClaims;
		cameraPos = Camera.main.transform.position;
		// The camera moves to z -100 while the panel waits, and goes back to -10 once the panel
		// has left.
		cameraPos.z = -100.0f;
		Camera.main.transform.position = cameraPos;
		
		while (status != Claimed) {
			yield return null;
		}
		
		// For coins only, the pulsing icon stops and shrinks to nothing over 2 seconds before the
		// panel leaves.
		if (rewardType == Coins) {
			LeanTween.cancel (rewardIcon);
			LeanTween.scale (rewardIcon, Vector3.zero, 2.0f).setEase (LeanTweenType.easeOutQuad);
			sM.PlayEffect (SoundManager.CoinReward);
			yield return new WaitForSeconds(2.0f);
		}
		    
		sE.SetDarkDepth (origDarkDepth);
		if (isAlreadyDark) {
			sE.DarkenScreen();
		} else {
			sE.LightenScreenQuick();
		}
		LeanTween.moveLocalY (rewardDeviceDisplayObject, -wC.worldHeight, 0.25f);
		// After the 0.25 s slide down, the panel is moved to z -11.
		LeanTween.moveLocalZ (rewardDeviceDisplayObject, -11.0f, 0.0f).setDelay (0.25f);
		yield return new WaitForSeconds(0.25f);
		cameraPos.z = -10.0f;
		Camera.main.transform.position = cameraPos;
		status = Inactive;
	}
	
	/// <summary>
	/// The claim flag is reset for each activation. The Helpers type gets no text or icon here.
	/// </summary>
	private void SetUpReward(int numRewards, int rewardType) {
		ClaimReward cR = rewardDeviceDisplayObject.GetComponent<ClaimReward>();
		cR.claimed = false;
		
		if (rewardType == Coins) {
			cR.numCoins = numRewards;
			rewardDeviceDisplayObject.transform.FindChild("Num").GetComponent<TextMesh>().text =
				"<size=125>" + string.Format("{0:#,###}", numRewards) + " COINS</size>\n\nTap to collect";
			rewardDeviceDisplayObject.transform.FindChild("CoinIcon").GetComponent<Renderer>().material.mainTexture = GetCoinImage (numRewards);
			// The icon pulses between its original scale and 1.25x without end, starting after 0.5
			// s; the claim path cancels it.
			LeanTween.scale(rewardIcon, origScale*1.25f, 0.5f).setRepeat (-1).setLoopPingPong().setDelay (0.5f);
		}
		
		if (rewardType == Diplomas) {
			if (numRewards == 1) {
				rewardDeviceDisplayObject.transform.FindChild("Num").GetComponent<TextMesh>().text =
					"<size=125>" + string.Format("{0:#,###}", numRewards) + " DIPLOMA</size>\n\nTap to collect";
			} else {
				rewardDeviceDisplayObject.transform.FindChild("Num").GetComponent<TextMesh>().text =
					"<size=125>" + string.Format("{0:#,###}", numRewards) + " DIPLOMAS</size>\n\nTap to collect";
			}
		}
		
		
	}
	
	/// <summary>
	/// Scans from the highest tier down and returns the first image whose threshold the amount
	/// reaches. For example, 30000 fails 500000 through 50000 and matches 25000 at index 4. Amounts
	/// below 200 fall back to image 0. It reads coinTier, so InitRewardClaimer must have run.
	/// </summary>
	public Texture2D GetCoinImage (int numCoins) {
		for (int i = 8; i >= 0; i--) {
			if (numCoins >= coinTier[i]) {
				return coinImage[i];
			}
		}
		return coinImage[0];
	}
}
