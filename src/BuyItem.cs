/*
 * Store item button. On tap it grows 10% and shows "Buying..." with an inactive texture and grey
 * text, then waits for the touch to be released. It starts the purchase of itemNum and polls the
 * Purchaser each frame until it leaves Processing. After that it puts back the saved label and
 * texture and turns the text white.
 */
using UnityEngine;
using System.Collections;

public class BuyItem : MonoBehaviour {

	/// <summary>
	/// Shared by all BuyItem buttons, so only one purchase flow runs at a time.
	/// </summary>
	static bool beingTapped = false;
	static Vector3 origScale;

	string text;
	Texture2D texture;
	NumbersGameMain nG;

	public int itemNum;

	// Use this for initialization
	void Start () {
	
		nG = FindObjectOfType(typeof(NumbersGameMain)) as NumbersGameMain;
	}
	
	void OnTap () {
		if (beingTapped)
			return;
		beingTapped = true;

		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale*1.1f, 0.25f);

		// Saves the current label and texture so the coroutine can put them back after the
		// purchase.
		text = transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text;
		texture = this.GetComponent<Renderer> ().material.mainTexture as Texture2D;

		transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text = "Buying...";
		this.GetComponent<Renderer> ().material.mainTexture = nG.buttonInactive;
		transform.FindChild ("ButtonText").GetComponent<TextMesh> ().color = new Color (165.0f / 255.0f, 170.0f / 255.0f, 196.0f / 255.0f);

		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection() {
		Purchaser pU = FindObjectOfType(typeof(Purchaser)) as Purchaser;

		Touch touchinfo = Input.GetTouch(0);
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		(FindObjectOfType(typeof(SoundManager)) as SoundManager).PlayEffect(SoundManager.ButtonPress);
		// Started rather than yielded, so completion is detected by the purchaseState polling
		// below.
		StartCoroutine((FindObjectOfType(typeof(StoreManager)) as StoreManager).BuyItem(itemNum));

		while (pU.purchaseState == Purchaser.Processing) {
			yield return null;
		}

		transform.FindChild ("ButtonText").GetComponent<TextMesh> ().text = text;
		this.GetComponent<Renderer> ().material.mainTexture = texture;
		transform.FindChild ("ButtonText").GetComponent<TextMesh> ().color = Color.white;

		beingTapped = false;
	}	
}
