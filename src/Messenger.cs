using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The game's message box. new Messenger() shows nothing; Alert (one button) and Choice (two
/// buttons) slide a box in, and response says what the player did: 0 while the box is up, 1 for
/// the first button, 2 for the second button or the back key. The box takes itself away when a
/// button is tapped. Callers darken the screen themselves, so the box sits nearer the camera than
/// any depth they put the shade at (-5 by default, -8, -10).
/// </summary>
public class Messenger {

	public enum Response { NotResponded, ButtonOne, ButtonTwo }

	public int response;						// Polled by the callers, written by the buttons and the back key
	public bool imageLarge;						// Set before Alert/Choice to show the image big (sneak peak screenshots)
	public GameObject messageBox;				// The box on screen, null when this Messenger has none

	// Every open box, the newest last. GetTop gives the back key the newest.
	static List<Messenger> openMessengers = new List<Messenger>();

	const string SecondButtonLabel = "Cancel";	// No caller names the second button
	const float BoxDepth = -9.5f;				// Just past the near plane of the camera at -10, nearer than every shade
	const float SlideTime = 0.25f;				// Callers wait 0.3 s after a response before bringing other boxes back

	WorldCoords wC;
	bool isOpen;
	bool changingMessage;

	// A message that arrives while this box is still up waits here. WallManager.AnnounceNewStatus
	// sends two alerts through one Messenger and waits once, so each is shown in turn and
	// response is only set when the last one is dismissed.
	Queue<Message> waitingMessages = new Queue<Message>();
	Message waitingToShow;

	class Message {
		public string title;
		public string text;
		public string buttonOneLabel;		// null for an Alert
		public Texture2D image;
	}

	public void Alert(string title, string text) {
		Alert(title, text, null);
	}

	public void Alert(string title, string text, Texture2D image) {
		// No first button label: the box has just an OK button
		Choice(title, text, null, image);
	}

	public void Choice(string title, string text, string buttonOneLabel) {
		Choice(title, text, buttonOneLabel, null);
	}

	public void Choice(string title, string text, string buttonOneLabel, Texture2D image) {
		Message message = new Message();
		message.title = title;
		message.text = text;
		message.buttonOneLabel = buttonOneLabel;
		message.image = image;
		Show(message);
	}

	/// <summary>
	/// The newest open box, or null when none is up.
	/// </summary>
	public static Messenger GetTop() {
		ForgetGoneBoxes();
		if (openMessengers.Count == 0) {
			return null;
		}
		return openMessengers[openMessengers.Count - 1];
	}

	/// <summary>
	/// Takes the box away at once (the back key). Messages still waiting in it are dropped and
	/// response is left as the caller set it.
	/// </summary>
	public void Remove() {
		waitingMessages.Clear();
		if (!isOpen) {
			return;
		}
		isOpen = false;
		changingMessage = false;
		openMessengers.Remove(this);
		SlideOut(BoxGone);
	}

	/// <summary>
	/// Called by the box's buttons once the tap is released; button is 1 or 2.
	/// </summary>
	public void ButtonReleased(int button) {
		if (!isOpen || changingMessage) {
			return;
		}

		// More to say - swap in the next message and keep response at 0
		if (waitingMessages.Count > 0) {
			changingMessage = true;
			waitingToShow = waitingMessages.Dequeue();
			SlideOut(ShowNextMessage);
			return;
		}

		isOpen = false;
		openMessengers.Remove(this);
		response = button;
		SlideOut(BoxGone);
	}

	public bool IsOpen() {
		return isOpen;
	}

	// A box whose object has gone with its scene is no longer open
	static void ForgetGoneBoxes() {
		for (int i = openMessengers.Count - 1; i >= 0; i--) {
			if (openMessengers[i].messageBox == null) {
				openMessengers[i].isOpen = false;
				openMessengers[i].waitingMessages.Clear();
				openMessengers.RemoveAt(i);
			}
		}
	}

	void Show(Message message) {
		ForgetGoneBoxes();

		// Already up - this one waits its turn
		if (isOpen) {
			waitingMessages.Enqueue(message);
			return;
		}

		response = (int)Response.NotResponded;
		isOpen = true;
		openMessengers.Add(this);

		wC = (WorldCoords)GameObject.FindObjectOfType(typeof(WorldCoords));
		if (messageBox == null) {
			messageBox = GameObject.Instantiate(Resources.Load("BOXES/MessageBox", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
			AddButton("ButtonOne", (int)Response.ButtonOne);
			AddButton("ButtonTwo", (int)Response.ButtonTwo);
		}
		SlideIn(message);
	}

	void AddButton(string buttonName, int buttonResponse) {
		GameObject button = messageBox.transform.FindChild(buttonName).gameObject;
		button.GetComponent<BoxCollider>().enabled = true;
		MessengerButton mB = button.AddComponent<MessengerButton>();
		mB.messenger = this;
		mB.response = buttonResponse;
	}

	void ShowNextMessage() {
		changingMessage = false;
		if (isOpen) {
			SlideIn(waitingToShow);
		}
	}

	void SlideIn(Message message) {
		// A box still sliding out from the last message is brought straight back
		LeanTween.cancel(messageBox);
		SetUpBox(message);

		// Boxes opened over another box sit a little nearer so their buttons get the taps
		float z = BoxDepth - 0.02f * (openMessengers.Count - 1);
		messageBox.transform.position = new Vector3(-wC.worldWidth, Camera.main.transform.position.y, z);
		LeanTween.moveX(messageBox, 0f, 0.3f).setEase(LeanTweenType.easeOutBack);
	}

	void SlideOut(System.Action whenOut) {
		LeanTween.cancel(messageBox);
		LeanTween.moveX(messageBox, wC.worldWidth, SlideTime).setEase(LeanTweenType.easeInBack).setOnComplete(whenOut);
	}

	void BoxGone() {
		// Kept if the caller has already shown another message through this Messenger
		if (isOpen || messageBox == null) {
			return;
		}
		messageBox.transform.position = wC.hidden;
		GameObject.Destroy(messageBox);
		messageBox = null;
	}

	/// <summary>
	/// Lays the box out from the top down: title on the box top, image, text, buttons. The box is
	/// as tall as the text needs (texts are pre-wrapped with \n), up to nearly the whole screen.
	/// </summary>
	void SetUpBox(Message message) {
		Transform box = messageBox.transform;
		float boxWidth = wC.worldWidth * 0.9f;
		float gap = wC.worldHeight * 0.02f;
		float titleHeight = wC.worldHeight * 0.05f;
		float lineHeight = wC.worldHeight * 0.03f;
		float buttonHeight = wC.worldHeight / 12f;
		float buttonWidth = wC.worldWidth * 0.38f;
		float imageHeight = 0;
		if (message.image != null) {
			imageHeight = imageLarge ? wC.worldHeight * 0.3f : wC.worldHeight * 0.1f;
		}
		int numLines = message.text.Split('\n').Length;

		float boxHeight = gap + titleHeight + gap + imageHeight + numLines * lineHeight + gap + buttonHeight + gap;
		if (imageHeight > 0) {
			boxHeight += gap;
		}
		// Long texts squeeze their lines rather than run off the screen
		if (boxHeight > wC.worldHeight * 0.95f) {
			lineHeight -= (boxHeight - wC.worldHeight * 0.95f) / numLines;
			boxHeight = wC.worldHeight * 0.95f;
		}

		box.FindChild("Back").localScale = new Vector3(boxWidth, boxHeight, 1);
		box.FindChild("Back").localPosition = Vector3.zero;

		// Title on the box top
		float y = boxHeight / 2f - gap - titleHeight / 2f;
		Transform top = box.FindChild("Top");
		top.localScale = new Vector3(boxWidth, titleHeight + gap * 2f, 1);
		top.localPosition = new Vector3(0, boxHeight / 2f - (titleHeight + gap * 2f) / 2f, -0.01f);
		top.GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture2D>("BOXES/boxtopgreen");
		SetText(box.FindChild("Title"), message.title, y);
		y -= titleHeight / 2f + gap;

		// Image, if any
		Transform icon = box.FindChild("Icon");
		icon.GetComponent<Renderer>().enabled = message.image != null;
		if (message.image != null) {
			icon.GetComponent<Renderer>().material.mainTexture = message.image;
			icon.localScale = new Vector3(imageHeight, imageHeight, 1);
			icon.localPosition = new Vector3(0, y - imageHeight / 2f, -0.02f);
			y -= imageHeight + gap;
		}

		// Message text, centred in the space left above the buttons
		SetText(box.FindChild("Message"), message.text, y - numLines * lineHeight / 2f);

		// One button in the middle for an Alert, two side by side for a Choice
		float buttonY = -boxHeight / 2f + gap + buttonHeight / 2f;
		GameObject buttonOne = box.FindChild("ButtonOne").gameObject;
		GameObject buttonTwo = box.FindChild("ButtonTwo").gameObject;
		buttonOne.transform.localScale = new Vector3(buttonWidth, buttonHeight, 1);
		buttonTwo.transform.localScale = new Vector3(buttonWidth, buttonHeight, 1);
		buttonOne.GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture2D>("BUTTONS/ButtonWideGreen");
		buttonTwo.GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture2D>("BUTTONS/ButtonWideRed");
		if (message.buttonOneLabel == null) {
			buttonOne.transform.FindChild("ButtonText").GetComponent<TextMesh>().text = "OK";
			buttonOne.transform.localPosition = new Vector3(0, buttonY, -0.05f);
			buttonTwo.SetActive(false);
		} else {
			buttonOne.transform.FindChild("ButtonText").GetComponent<TextMesh>().text = message.buttonOneLabel;
			buttonTwo.transform.FindChild("ButtonText").GetComponent<TextMesh>().text = SecondButtonLabel;
			buttonOne.transform.localPosition = new Vector3(-boxWidth / 4f, buttonY, -0.05f);
			buttonTwo.transform.localPosition = new Vector3(boxWidth / 4f, buttonY, -0.05f);
			buttonTwo.SetActive(true);
		}
	}

	void SetText(Transform textObject, string text, float y) {
		TextMesh textMesh = textObject.GetComponent<TextMesh>();
		textMesh.anchor = TextAnchor.MiddleCenter;
		textMesh.text = text;
		textObject.localPosition = new Vector3(0, y, -0.02f);
	}
}

/// <summary>
/// A button on a Messenger box. Like the other buttons: grows on the tap, waits for the finger to
/// lift, then gives its answer to the box.
/// </summary>
public class MessengerButton : MonoBehaviour {
	public Messenger messenger;
	public int response;
	bool beingTapped;
	Vector3 origScale;

	void OnTap() {
		// Taps on a box that is already going are ignored
		if (beingTapped || !messenger.IsOpen())
			return;

		beingTapped = true;

		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale * 1.1f, 0.2f);

		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection() {
		Touch touchinfo = Input.GetTouch(0);

		// Wait until the button is released
		while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
			touchinfo = Input.GetTouch(0);
			yield return null;
		}

		LeanTween.cancel(gameObject);
		gameObject.transform.localScale = origScale;

		((SoundManager)FindObjectOfType(typeof(SoundManager))).PlayEffect(SoundManager.ButtonPress);
		messenger.ButtonReleased(response);
		beingTapped = false;
	}
}
