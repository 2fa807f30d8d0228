/*
 * Drives the Facebook connect button. A tap scales it up until the first touch ends. Then it
 * restores the size, plays the press sound, switches the button to a grey waiting state and starts
 * the login through FacebookCallbacks. EnableFBConnectButton returns it to the active blue look,
 * offering the Economy connection reward only to players who have never connected.
 */
using System.Collections;
using UnityEngine;

public class FBConnect : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances, so one held tap blocks any other.
    /// </summary>
    private static bool beingTapped = false;
    private static Vector3 origScale;
    private FacebookCallbacks fC;

    void Start()
    {
        // EnableFBConnectButton reads this field, so Start must run before that is called.
        fC = FindObjectOfType<FacebookCallbacks>();
    }

    private void OnTap()
    {
        if (!beingTapped)
        {
            // Player has pressed the FB Connect button, so animate the plate and wait until it is released
            beingTapped = true;
            origScale = this.gameObject.transform.localScale;
            LeanTween.scale(gameObject, origScale * 1.1f, 0.25f);
            StartCoroutine(WaitForSelection());
        }
    }

    System.Collections.IEnumerator WaitForSelection()
    {
        // This local shadows the field, and the login call below uses the local.
        FacebookCallbacks fC = FindObjectOfType<FacebookCallbacks>();

        Touch touchinfo = Input.GetTouch(0);
        while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
        {
            touchinfo = Input.GetTouch(0);
            yield return null;
        }

        LeanTween.cancel(gameObject);
        this.gameObject.transform.localScale = origScale;
        FindObjectOfType<SoundManager>().PlayEffect(SoundManager.ButtonPress);
        // Turning off the collider first blocks further taps while the login runs.
        DisableFBConnectButton();
        fC.LoginFacebook();
        beingTapped = false;
    }

    /// <summary>
    /// Restores the collider that DisableFBConnectButton turned off and shows the given status
    /// text.
    /// </summary>
    public void EnableFBConnectButton(string message)
    {
        transform.FindChild("Message").GetComponent<TextMesh>().text = message;
        GetComponent<Renderer>().material.mainTexture = FindObjectOfType<NumbersGameMain>().buttonBlue;
        TextMesh tm = transform.FindChild("ButtonText").GetComponent<TextMesh>();
        tm.color = Color.white;
        if (fC.haveNeverConnectedToFacebook)
        {
            tm.text = "Connect\n\n<size=30>And get " + FindObjectOfType<Economy>().GetFBCoins().ToString() + " free coins</size>        ";
            transform.FindChild("CoinIcon").gameObject.SetActive(true);
        }
        else
        {
            tm.text = "Connect";
            transform.FindChild("CoinIcon").gameObject.SetActive(false);
        }
        GetComponent<BoxCollider>().enabled = true;
    }
    private void DisableFBConnectButton()
    {
        transform.FindChild("Message").GetComponent<TextMesh>().text = "Fetching your Facebook Friends\ninformation...";
        GetComponent<Renderer>().material.mainTexture = FindObjectOfType<NumbersGameMain>().buttonInactive;
        TextMesh tm = transform.FindChild("ButtonText").GetComponent<TextMesh>();
        // RGB 165, 170 and 176 out of 255 give the grey used for inactive text.
        tm.color = new Color((float)165 / 255, (float)170 / 255, (float)176 / 255);
        tm.text = "WAIT";
        GetComponent<BoxCollider>().enabled = false;
    }

}
