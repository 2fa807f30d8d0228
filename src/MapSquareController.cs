/*
 * A tap plays the button sound, pulses the square unless it is already tweening, and stores its
 * level number as the main game's selection.
 */
using UnityEngine;

public class MapSquareController : MonoBehaviour {

	public int myLevelNumber = 0;
	public bool locked = true;

	void OnTap() {

		NumbersGameMain main = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
		SoundManager sM = (SoundManager)FindObjectOfType(typeof(SoundManager));

		sM.PlayEffect(SoundManager.ButtonPress);

		if (!LeanTween.isTweening(gameObject)) {
			// Only x and y grow; the ping-pong repeat brings the square back to its size.
			LeanTween.scale(gameObject, new Vector3(gameObject.transform.localScale.x*1.3f, gameObject.transform.localScale.y*1.3f, gameObject.transform.localScale.z), 0.1f).setRepeat(2).setLoopPingPong();
		}

		main.levelSelected = myLevelNumber;
	}
}
