/*
 * Options button that connects to or disconnects from Facebook once the touch ends. Disconnecting
 * logs out, unloads friend data and shows the inactive look at once. Connecting shows
 * "Connecting...", calls LoginFacebook, then polls FacebookCallbacks and FriendsManager each frame
 * until login and friend loading each succeed or fail. OptionsPage.buttonPressed is held for the
 * whole exchange, which blocks the other option buttons.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;

public class ToggleFacebook : MonoBehaviour {
	
	NumbersGameMain nG;
	FriendsManager fM;
	FacebookCallbacks fC;
	OptionsPage oP;
	
	Vector3 origScale;
	
	// Use this for initialization
	void Start () {
		nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		fM = (FriendsManager) FindObjectOfType(typeof(FriendsManager));
		fC = (FacebookCallbacks) FindObjectOfType(typeof(FacebookCallbacks));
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

		Touch touchinfo = Input.GetTouch(0);
		
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch(0);
			yield return null;
		}
		
		LeanTween.cancel(this.gameObject);
		this.gameObject.transform.localScale = origScale;
		
		TextMesh t = this.transform.FindChild("ButtonText").GetComponent<TextMesh>();
		
		if (fC.facebookConnected){
			sM.PlayEffect(SoundManager.ButtonCancel);
			this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
			t.text = "FB Unconnected";
			t.color = nG.buttonTextInactive;
			Facebook.Unity.FB.LogOut();
			fM.UnloadFriendData();
			// Cleared here, so the next tap takes the connect branch.
			fC.facebookConnected = false;
			
		}else{
			
			sM.PlayEffect(SoundManager.ButtonPress);
			
			this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonGrey; 
			t.text = "Connecting...";
			t.color = Color.white;
			
			// The wait below ends only when facebookConnected or connectionFailed is set. Until
			// then the coroutine and buttonPressed stay held.
			fC.LoginFacebook();

			
			while (!fC.facebookConnected && !fC.connectionFailed) yield return null;
			
			// The button turns green once connected, whether or not friend data loaded. Friends
			// are placed on the wall only when their data did load.
			if (fC.facebookConnected){
				while (!fM.friendDataLoaded && !fM.friendDataFailedToLoad) yield return null;

				if (fM.friendDataLoaded){
					FindObjectOfType<WallManager>().PlaceFriendsOnWall();
				}
				t.text = "FB Connected";
				t.color = Color.white;
				this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonGreen;
			}
			
			// Checked separately from the connected case. If both flags are set, this unconnected
			// look is the one left showing.
			if (fC.connectionFailed){
				t.text = "FB Unconnected";
				t.color = nG.buttonTextInactive;
				this.gameObject.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
			}
		}
                
		oP.buttonPressed = false;
	}   
}
