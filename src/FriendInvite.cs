/*
 * On a tap, grows the object by 10% over 0.2 seconds, waits for the first touch to end or be
 * canceled, then restores its size, plays the button sound and opens the friend invite;
 * beingTapped blocks repeat taps until then.
 */
using UnityEngine;
using System.Collections;

public class FriendInvite : MonoBehaviour {

	bool beingTapped;
	Vector3 origScale;
	
	void OnTap ()
	{
		if (beingTapped)
			return;
		beingTapped = true;
		// Saved before tweening so the size can be restored exactly after the tween is cancelled.
		origScale = gameObject.transform.localScale;
		LeanTween.scale (gameObject, origScale * 1.1f, 0.2f);
		StartCoroutine(WaitForSelection());
	}
	
	IEnumerator WaitForSelection()
    {
		Touch touchinfo = Input.GetTouch (0);
        while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
        {
			touchinfo = Input.GetTouch (0);
            yield return null;
        }
		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;
		
		SoundManager scSounds = (SoundManager)FindObjectOfType(typeof(SoundManager));
		scSounds.PlayEffect(SoundManager.ButtonPress);
		
		FacebookCallbacks fbcb = (FacebookCallbacks)FindObjectOfType(typeof(FacebookCallbacks));
		fbcb.InviteFBFriends ();
		
		beingTapped = false;
	}
}
