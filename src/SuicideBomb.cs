/*
 * Pooled text pop-up: Fade is called repeatedly to hold the text opaque for one second and then
 * lower its alpha, and ReturnToPool hides it and marks it free for reuse.
 */
using UnityEngine;

public class SuicideBomb : MonoBehaviour {
	LevelDisplayer lD;
	public int type;	// 0 == actual result
						// 1 == red pop-up
	public bool inPool;
	public int objNum;	// so hotspots can reference object for random popping
						// their popCount

	private float fadeAmount;
	private bool started;
	private System.DateTime startFade;

	// inline text
	GameObject outline;
	TextMesh t1, t2;

	void Start () {
		// 0.6 / 45 is about 0.0133 alpha per Fade call, so 45 calls after the delay lower alpha by
		// 0.6, from 1 to 0.4.
		fadeAmount = 0.6f / ((float) 45.0);
		
		lD = (LevelDisplayer) FindObjectOfType (typeof (LevelDisplayer));

		if (transform.FindChild ("Outline") != null) {
			outline = transform.FindChild ("Outline").gameObject;
			t2 = outline.GetComponent<TextMesh> ();
		}

		t1 = GetComponent<TextMesh> ();

		started = false;
	}

	public void ReturnToPool () {
		transform.position = new Vector3 (0, 0, -101);
		gameObject.GetComponent<Renderer>().enabled = false;

		// Fade and this reset read t2, so these objects need an Outline child; clearing started
		// makes the next Fade restart the one-second hold.
		if (type == 0) {
			Color textColor = t1.color;
			textColor.a = 1.0f;
			t1.color = textColor;
			textColor = t2.color;
			textColor.a = 1.0f;
			t2.color = textColor;

			started = false;
		}

		if (type == 1) {
			lD.UpdateCollectDisplay ();
		}
		
		inPool = true;

	}

	public void Fade (float tweenVal) {
		if (!started) {
			Color textColor = t1.color;
			textColor.a = 1.0f;
			t1.color = textColor;
			textColor = t2.color;
			textColor.a = 1.0f;
			t2.color = textColor;

			started = true;
			startFade = System.DateTime.Now.AddSeconds(1.0);
		} else if (System.DateTime.Now > startFade) {
			Color textColor = t1.color;
			textColor.a -= fadeAmount;
			t1.color = textColor;

			textColor = t2.color;
			textColor.a -= fadeAmount;
			t2.color = textColor;
		}
	}

}
