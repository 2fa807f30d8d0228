/*
 * Grows the play button by a tenth on tap, waits for the first touch to end or cancel, then
 * restores its size, plays the press sound and sets choiceMade to 5.
 */
using UnityEngine;

public class CustomPlayButton : MonoBehaviour
{
	private static Vector3 origScale;
	/// <summary>
	/// Shared by all instances, so one held tap blocks any other.
	/// </summary>
	private static bool beingTapped = false;
	
	void OnTap()
	{
		if (!beingTapped)
		{
			// Player has pressed the dummy play button, so present the main screen
			beingTapped = true;
			origScale = this.gameObject.transform.localScale;
			LeanTween.scale(gameObject, origScale * 1.1f, 0.25f);
			StartCoroutine(WaitForSelection());
		}
	}

	System.Collections.IEnumerator WaitForSelection()
	{
		Touch touchinfo = Input.GetTouch(0);
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
		{
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		LeanTween.cancel(gameObject);
		this.gameObject.transform.localScale = origScale;
		FindObjectOfType<SoundManager>().PlayEffect(SoundManager.ButtonPress); 
		FindObjectOfType<NumbersGameMain>().choiceMade = 5;
		beingTapped = false;
	}
}
