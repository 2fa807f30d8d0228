/*
 * Wraps the Facebook Unity SDK for the game. It initialises the SDK, logs in with read
 * permissions, queries the player's name and friends through the Graph API, downloads profile
 * pictures and sends app invites. Login finishes asynchronously in SDK callbacks, so the public
 * flags connectionFailed and facebookConnected record the outcome for other scripts to poll. A
 * successful login, whether already active or completed by LoginCallback, goes through OnLoggedIn,
 * which pays a one-time coin reward on the first ever connection. InitFaceBookSDK must run first,
 * since SetFacebookConnect and LoginFacebook bail out while FB.IsInitialized is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Facebook.Unity;

public class FacebookCallbacks : MonoBehaviour {
    /// <summary>
    /// Reset at the start of each LoginFacebook call and set on no network, an uninitialised SDK, a
    /// cancelled login or a failed login; a later successful login does not clear it.
    /// </summary>
    public bool connectionFailed;
    /// <summary>
    /// Set true on a confirmed login; on the first ever connection it becomes true only after the
    /// coin reward coroutine finishes.
    /// </summary>
    public bool facebookConnected;
    /// <summary>
    /// Persisted through PlayerPrefsX and defaulting to true when no saved value exists, so a fresh
    /// install counts as never connected.
    /// </summary>
    public bool haveNeverConnectedToFacebook;

    /// <summary>
    /// Guards FacebookUnavailableAlert so only one alert is shown at a time.
    /// </summary>
    bool messengerOn;

    // Use this for initialization
    void Start () {
        haveNeverConnectedToFacebook = PlayerPrefsX.GetBool("haveNeverConnectedToFacebook", true );
        connectionFailed = false;
    }

    public void InitFaceBookSDK () {
        // SetInit runs when initialisation completes; OnHideUnity runs whenever the SDK hides or
        // shows the game, for example around its login dialog.
        FB.Init (SetInit, OnHideUnity);
    }
    
    private void SetInit () {
        Debug.Log("Reached Set Init");
        FB.ActivateApp();
    }

    /// <summary>
    /// Restores the connected state for a session that is already logged in, without prompting; if
    /// no session exists, facebookConnected is left unchanged.
    /// </summary>
    public void SetFacebookConnect () {
        if (!FB.IsInitialized) {
            Debug.Log("FB SDK not initialised");
            facebookConnected = false;
            return;
        }
        if (Application.internetReachability==NetworkReachability.NotReachable) {
            Debug.Log("cannot reach the internet");
            facebookConnected = false;
            return;
        }

        // If we don't check this it causes an error
        if (FB.IsLoggedIn==true) {
            Debug.Log("Already logged in so setting FB connect");
            facebookConnected = true;
            (FindObjectOfType(typeof(FriendsManager)) as FriendsManager).SetPlayerID(AccessToken.CurrentAccessToken.UserId);

        }

    }

    /// <summary>
    /// Darkens the screen at depth -8 behind a modal alert and waits each frame until the Messenger
    /// reports a nonzero response. It then restores the previous depth and re-darkens or lightens
    /// the screen, so the screen returns to the state it had before.
    /// </summary>
    public IEnumerator FacebookUnavailableAlert () {
        // A second call while an alert is up ends at once instead of stacking alerts.
        if (messengerOn) {
            yield break;
        }
        Messenger m = new Messenger();

        ScreenEffects sE = FindObjectOfType( typeof( ScreenEffects )) as ScreenEffects;
        bool wasAlreadyDark = sE.IsDarkened();
        float prevDepth = sE.GetDarkDepth();
        sE.SetDarkDepth(-8.0f);
        sE.DarkenScreen();
        messengerOn = true;

        m.Alert("NO CONNECTION", "You are not connected\nto internet.\n\nPlease check your\ninternet connection\nand try again");
        while(m.response==0) {
            yield return null;
        }

        messengerOn = false;
        sE.SetDarkDepth(prevDepth);

        if (wasAlreadyDark) {
            sE.DarkenScreen();
        }
        else {
            sE.LightenScreenQuick();
        }
    }

    public void LoginFacebook () {
        connectionFailed = false;

        // The network check comes before the SDK check, so only a missing connection shows the
        // alert; an uninitialised SDK fails without telling the player.
        if (Application.internetReachability==NetworkReachability.NotReachable) {
            StartCoroutine(FacebookUnavailableAlert());
            connectionFailed = true;
            return;
        }

        if (!FB.IsInitialized) {
            connectionFailed = true;
            return;
        }

        // An existing session skips the login dialog; otherwise the SDK prompts for the two read
        // permissions and answers in LoginCallback.
        if (Application.internetReachability!=NetworkReachability.NotReachable && FB.IsLoggedIn) {
            OnLoggedIn();
        }
        else {
            var perms = new List<string>(){"public_profile", "user_friends"};
            FB.LogInWithReadPermissions(perms, LoginCallback);
        }
    }

    /// <summary>
    /// Pauses game time while the SDK overlay covers the game and resumes at speed 1 when it
    /// returns, so any earlier custom timeScale is not kept.
    /// </summary>
    private void OnHideUnity ( bool isGameShown ) {
        if (!isGameShown) {
            Time.timeScale = 0;

        }
        else {
            Time.timeScale = 1;

        }
    }

    /// <summary>
    /// Handles three outcomes. A cancelled login marks failure and disconnection, and a live
    /// session goes to OnLoggedIn. Any other outcome marks failure but leaves facebookConnected as
    /// it was.
    /// </summary>
    private void LoginCallback (IResult result) {
        if (result.Cancelled) {
            Debug.Log ("Request to login cancelled");
            connectionFailed = true;
            facebookConnected = false;
        }
        else if (FB.IsLoggedIn) {
            OnLoggedIn ();
        }
        else {
            connectionFailed = true;

            Debug.Log ("Failed to login to Facebook because: " + result.Error.ToString() );
        }
    }

    private void OnLoggedIn () {
        FriendsManager fM = FindObjectOfType(typeof(FriendsManager)) as FriendsManager;

        Debug.Log ("We are logged in to FB");
        if (haveNeverConnectedToFacebook) {
            // Give them coins just for connecting with FB (first time only)
            StartCoroutine( ClaimFBCoins() );

            // The flag is cleared and saved once the coin coroutine has started, before it pays,
            // so the bonus is paid at most once even if that coroutine is interrupted.
            haveNeverConnectedToFacebook = false;
            PlayerPrefsX.SetBool("haveNeverConnectedToFacebook", false );
        }
        else {
            facebookConnected = true;
            fM.SetPlayerID(AccessToken.CurrentAccessToken.UserId);
            fM.RefreshFriendData(true);
        }

    }

    /// <summary>
    /// Gets the coin amount from Economy and waits for the reward claimer presentation to finish
    /// before adding the coins to PlayerStats. InfoBar is refreshed only if one exists in the
    /// scene, and the friend data and facebookConnected are set last.
    /// </summary>
    IEnumerator ClaimFBCoins () {
        RewardClaimer rC = FindObjectOfType(typeof(RewardClaimer)) as RewardClaimer;
        Economy eC = FindObjectOfType(typeof(Economy)) as Economy;
        FriendsManager fM = FindObjectOfType(typeof(FriendsManager)) as FriendsManager;

        int coin = eC.GetFBCoins();

        yield return StartCoroutine( rC.ActivateRewardClaimer( coin, RewardClaimer.Coins ));

        (FindObjectOfType(typeof(PlayerStats)) as PlayerStats).AddCoins( coin );
        InfoBar iB = FindObjectOfType(typeof(InfoBar)) as InfoBar;
        if (iB != null) {
            iB.RefreshCoins();
        }
        fM.SetPlayerID(AccessToken.CurrentAccessToken.UserId);
        fM.RefreshFriendData(true);
        facebookConnected = true;
    }

    public void GetFBInfo () {
        // Asks in one Graph request for the player's first name and id and up to
        // FriendsManager.MaxFriends friends with the same fields; with MaxFriends at 25 the query
        // contains friends.limit(25).
        FB.API("/me?fields=first_name,id,friends.limit("+ FriendsManager.MaxFriends.ToString()+").fields(first_name,id)", HttpMethod.GET, GetFBInfoCallback);
    }

    /// <summary>
    /// On an error or a null dictionary it sets friendDataFailedToLoad for FriendsManager to react
    /// to; otherwise it passes the player's first name and the friend list to LoadFriendData.
    /// </summary>
    private void GetFBInfoCallback (IGraphResult result) {
        FriendsManager fM = FindObjectOfType(typeof(FriendsManager)) as FriendsManager;

        if (result.Error!=null) {
            Debug.Log("Error in getting player info from FB: " + result.Error.ToString());
            fM.friendDataFailedToLoad = true;
            return;
        }

        Debug.Log ("no error in GetFBInfo");

        // Retrieve the Dictionary of deserialized JSON from the IGraphResult
        if (result.ResultDictionary != null) {

            // Fill up list of friends and their ids with FB friends that have downloaded this game
            List<object> friends = new List<object>();
            object friendsObj;

            // When the response has no "friends" key, the list stays empty and LoadFriendData
            // still receives the name.
            if (result.ResultDictionary.TryGetValue("friends", out friendsObj)) {

                // Graph wraps the friend array in a "data" entry, and each element is a dictionary
                // holding the requested id and first_name.
                friends = (List<object>) ((Dictionary<string, object>)friendsObj)["data"];

                for (int i = 0; i < friends.Count; i++)
                {
                    var entry = (Dictionary<string, object>) friends[i];
                    var friend = new Dictionary<string, string>();
                    friend["id"] = (string)entry["id"];
                    friend["first_name"] = (string)entry["first_name"];
                }
            }

                fM.LoadFriendData(result.ResultDictionary["first_name"].ToString(), friends );
        }
        else {
            Debug.Log ("FB Result Dictionary is NULL");
            fM.friendDataFailedToLoad = true;
        }
    }
            
    /// <summary>
    /// f passes through unchanged to say which display slot the texture belongs to;
    /// FriendPictureCallback uses it as an index into friendDisplayObject.
    /// </summary>
    public delegate void LoadPictureCallback( Texture texture, int f );

    public void LoadPictureAPI (string url, LoadPictureCallback callback, int f ) {
        string pictureQuery;
        // iPad and WebGL request 300x300 pictures, and other devices request 50x50.
        if ((SystemInfo.deviceModel.Contains( "iPad" )) || (Application.platform == RuntimePlatform.WebGLPlayer )) {
            pictureQuery = "?fields=picture.width(300).height(300)";
        }
        else {
            pictureQuery = "?fields=picture.width(50).height(50)";
        }
        // url is a Graph node path placed after "/"; with url "123" on a phone the request is
        // "/123?fields=picture.width(50).height(50)".
        FB.API ("/" + url + pictureQuery, HttpMethod.GET, delegate (IGraphResult result) {
            if (result.Error != null) {
                Debug.Log("Error returning from GET picture: " + result.Error.ToString());
                return; 
            }
            // Graph nests the picture address under picture.data.url, and a second request then
            // downloads that address.
            var dictionary = (Dictionary<string, object>)(result.ResultDictionary)["picture"];
            var dataDictionary = (Dictionary<string, object>)dictionary["data"];
            string pictureUrl = (string)(dataDictionary["url"]);

            StartCoroutine (LoadPictureEnumerator( pictureUrl, callback, f));
            return;
        });
    }

    /// <summary>
    /// Ignores f and always writes to slot 0, the player's own display.
    /// </summary>
    public void MyPictureCallback(Texture texture, int f) {
        if (texture == null) {    
            Debug.Log("error loading player pic");
            return;
        }

        FriendsManager fM = FindObjectOfType(typeof(FriendsManager)) as FriendsManager;

        fM.friendDisplayObject[0].GetComponent<Renderer>().material.mainTexture = texture;

    }

    /// <summary>
    /// Being static, it finds FriendsManager itself and writes the texture into the slot given by
    /// f.
    /// </summary>
    public static void FriendPictureCallback(Texture texture, int f) {
        if (texture == null) {    
            Debug.Log("error loading friend pic");
            return;
        }

        FriendsManager fM = FindObjectOfType(typeof(FriendsManager)) as FriendsManager;

        fM.friendDisplayObject[f].GetComponent<Renderer>().material.mainTexture = texture;

    }

    IEnumerator LoadPictureEnumerator (string url, LoadPictureCallback callback, int f) {
        Debug.Log ("URL " + url);
        WWW www = new WWW (url);

        yield return www;
        callback(www.texture, f);
    }

    /// <summary>
    /// Skips the Graph lookup when the direct picture address is already known.
    /// </summary>
    void LoadPictureURL(string url, LoadPictureCallback callback, int f) {
        StartCoroutine (LoadPictureEnumerator (url, callback, f));
    }

    public void InviteFBFriends () {

        System.Uri appLinkUrl = new System.Uri("https://applink.example/invite");
        System.Uri previewImageUrl = new System.Uri("http://images.example/invite-preview.png");
        FB.Mobile.AppInvite(appLinkUrl, previewImageUrl, InviteCallback);
	}

	/// <summary>
	/// Records the custom analytics event "Invite Friend" with Result 0 when the invite is
	/// cancelled and 1 when it succeeds; an error is only logged and records no event.
	/// </summary>
	private void InviteCallback (IResult response) {
		if (response.Cancelled) {
            Dictionary<string, object> eventValues = new Dictionary<string, object>();
            eventValues.Add("Result", 0);
            UnityEngine.Analytics.Analytics.CustomEvent("Invite Friend", eventValues);

			Debug.Log ("Invite cancelled");
		} else if (!string.IsNullOrEmpty (response.Error)) {
			Debug.Log ("Error in invite");
		} else {
            Dictionary<string, object> eventValues = new Dictionary<string, object>();
            eventValues.Add("Result", 1);
            UnityEngine.Analytics.Analytics.CustomEvent("Invite Friend", eventValues);

			Debug.Log ("Invite made");
		}
	}

}
