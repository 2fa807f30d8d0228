/*
 * Manages three panels, the options, tutorial and about boxes, which slide sideways into one
 * centred spot using LeanTween. pageStatus records which panel is settled on screen. During a
 * slide it stays NotDisplayed until a NowShowing callback runs, and the Show methods return
 * without acting while it is NotDisplayed. Start finds, scales and hides the boxes and sets the
 * button labels. DisplayOptionsPage opens the page. RemoveOptionsPage slides the current panel
 * away and ends in PageGone, which hides all three boxes and lets the wall scroll again.
 */
using UnityEngine;

public class OptionsPage : MonoBehaviour {
	
	NumbersGameMain nG;
	WorldCoords wC;
	TextManager tM;
	SoundManager sM;
	FacebookCallbacks fC;
	ScreenEffects sE;
	WallManager wM;

	GameObject optionsBox;
	GameObject tutorialBox;
	GameObject aboutBox;
	
	float yOffset;
	
	/// <summary>
	/// Holds one of the four constants below.
	/// </summary>
	int pageStatus;
	const int NotDisplayed = 0;
	const int ShowingOptions = 1;
	const int ShowingTutorials = 2;
	const int ShowingAbout = 3;
	
	public bool buttonPressed; //used by various buttons to prevent repeated callbacks while an action is waiting to occur

	// Use this for initialization
	void Start () {
		
		wC = (WorldCoords) FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager) FindObjectOfType(typeof(TextManager));
		nG = (NumbersGameMain) FindObjectOfType(typeof(NumbersGameMain));
		sM = (SoundManager) FindObjectOfType(typeof(SoundManager));
		sE = (ScreenEffects) FindObjectOfType(typeof(ScreenEffects));
		fC = (FacebookCallbacks) FindObjectOfType(typeof(FacebookCallbacks));
		wM = (WallManager) FindObjectOfType(typeof(WallManager));

		optionsBox = GameObject.Find(NameOfOptionsBox());
		tutorialBox = GameObject.Find("TutorialBox");
		aboutBox = GameObject.Find("AboutBox");
		
		
		// yOffset is measured after this scaling, so it is in scaled world units.
		tM.ScaleGameObjectToHeight(optionsBox, wC.worldHeight*0.127f);
		tM.ScaleGameObjectToHeight(tutorialBox, wC.worldHeight*0.125f);
		tM.ScaleGameObjectToHeight(aboutBox, wC.worldHeight*0.85f);
		
		// Parks every box at wC.hidden, sets pageStatus to NotDisplayed and sets wM.canBeScrolled
		// to true before first use.
		PageGone();
		
		// Vertical distance from the box origin to its Middle child. For example, with the box at
		// y 2.0 and Middle at 1.4, yOffset is 0.6. With the camera at y 10, DisplayOptionsPage
		// puts the box at 10.6, so Middle sits at 10.0, level with the camera.
		yOffset = optionsBox.transform.position.y - optionsBox.transform.FindChild("Middle").transform.position.y;
		aboutBox.transform.FindChild("Version").transform.GetComponent<TextMesh>().text = "Vs " + Application.version;

		buttonPressed = false;
		// Moves the options box to wC.hidden again and sets the Facebook, sound and music labels
		// from the current state.
		SetOptionsBox();
		SetTutorialButtons();
	}

	/// <summary>
	/// Always returns the Android box name, which Start uses to find the options box.
	/// </summary>
	string NameOfOptionsBox(){

		return "OptionsBoxAndroid";
	}

	/// <summary>
	/// Stops wall scrolling, darkens the screen, then parks the options and about boxes one world
	/// width to the left and the tutorial box one width to the right. Only the options box is
	/// tweened in. pageStatus becomes ShowingOptions at once, not when the tween completes.
	/// </summary>
	public void DisplayOptionsPage(){
		wM.canBeScrolled = false;
		sE.SetDarkDepth(0.26f);
		sE.DarkenScreen();

		RefreshFBConnectionButton();

		optionsBox.transform.position = new Vector3(-wC.worldWidth, Camera.main.transform.position.y+yOffset, 0.25f);
		tutorialBox.transform.position = new Vector3(wC.worldWidth, Camera.main.transform.position.y+yOffset, 0.25f);
		// The about box is placed at the camera y itself, without yOffset.
		aboutBox.transform.position = new Vector3(-wC.worldWidth, Camera.main.transform.position.y, 0.25f);

		LeanTween.moveLocalX(optionsBox, 0.00f, 0.25f).setEase(LeanTweenType.easeOutSine);
		pageStatus = ShowingOptions;
	}

	/// <summary>
	/// Asks FacebookCallbacks to refresh its state, then reads fC.facebookConnected. Connected
	/// shows a green button with white text; otherwise the button gets the inactive texture and
	/// text colour.
	/// </summary>
	void RefreshFBConnectionButton(){
		FindObjectOfType<FacebookCallbacks>().SetFacebookConnect();
		GameObject connectButton = optionsBox.transform.FindChild("OptionsConnect").gameObject;
		TextMesh t = connectButton.transform.FindChild("ButtonText").GetComponent<TextMesh>();

		if (fC.facebookConnected){
			t.text = "FB Connected";
			t.color = Color.white;
			connectButton.GetComponent<Renderer>().material.mainTexture = nG.buttonGreen;
		}else{
			t.text = "FB Unconnected";
			t.color = nG.buttonTextInactive;
			connectButton.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
		}
	}

	/// <summary>
	/// Run once from Start. On states use the green texture and white text; off states use the
	/// inactive texture and inactive text colour.
	/// </summary>
	void SetOptionsBox(){

		optionsBox.transform.position = wC.hidden;

		RefreshFBConnectionButton();

		GameObject optionsSoundsButton = optionsBox.transform.FindChild("OptionsSounds").gameObject;
		TextMesh optionsSoundsText = optionsSoundsButton.transform.FindChild("ButtonText").GetComponent<TextMesh>();
		if (sM.SFXOn()){
			optionsSoundsText.text = "Sounds are on";
			optionsSoundsText.color = Color.white;
			optionsSoundsButton.GetComponent<Renderer>().material.mainTexture = nG.buttonGreen;
		}else{
			optionsSoundsText.text = "Sounds are off";
			optionsSoundsText.color = nG.buttonTextInactive;
			optionsSoundsButton.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
		}

		GameObject optionsMusicButton = optionsBox.transform.FindChild("OptionsMusic").gameObject;
		TextMesh optionsMusicText = optionsMusicButton.transform.FindChild("ButtonText").GetComponent<TextMesh>();
		if (sM.MusicOn()){
			optionsMusicButton.transform.FindChild("ButtonText").GetComponent<TextMesh>().text = "Music is on";
			optionsMusicText.color = Color.white;
			optionsMusicButton.GetComponent<Renderer>().material.mainTexture = nG.buttonGreen;
		}else{
			optionsMusicButton.transform.FindChild("ButtonText").GetComponent<TextMesh>().text = "Music is off";
			optionsMusicButton.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
			optionsMusicText.color = nG.buttonTextInactive;
		}


	}

	/// <summary>
	/// Labels buttons OptionsTutorial1 to OptionsTutorial9. A tutorial that is done, or any
	/// tutorial when cF.isBought is true, shows its name on a blue button. Otherwise the button is
	/// greyed and reads "Level " followed by tU.GetLevelForTutorial(i).
	/// </summary>
	public void SetTutorialButtons(){
		CustomFreeplay cF = (CustomFreeplay) FindObjectOfType(typeof(CustomFreeplay));

		Tutorial tU = (Tutorial) FindObjectOfType(typeof(Tutorial));
		string[] tutorialNames = {"Basics","Score","Match","Capture","Collect","Block","BigNumbers","Multiply","Divide"};

		// i runs from 1 to 9 and indexes tutorialDone directly, while tutorialNames starts at 0.
		// So button 3 reads names[2], "Match".
		for (int i=1; i<10; i++){
			GameObject tutorialButton = tutorialBox.transform.FindChild("OptionsTutorial"+i).gameObject;
			TextMesh tutorialButtonText = tutorialButton.transform.FindChild("ButtonText").GetComponent<TextMesh>();
			if (tU.tutorialDone[i] || cF.isBought){
				tutorialButton.GetComponent<Renderer>().material.mainTexture = nG.buttonBlue;
				tutorialButtonText.text = tutorialNames[i-1];
				tutorialButtonText.color = Color.white;
			}else{
				tutorialButton.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
				tutorialButtonText.text = "Level " + tU.GetLevelForTutorial(i);
				tutorialButtonText.color = nG.buttonTextInactive;
			}
		}
	}

	/// <summary>
	/// Options leaves to the left while tutorials come from the right; the about box also
	/// leaves to the left.
	/// </summary>
	public void ShowTutorialsPage(){
		// Returns while no panel is settled, which covers a closed page and a slide still running.
		// The tutorial box always enters, the panel that was showing leaves to the left, and
		// pageStatus stays NotDisplayed until NowShowingTutorials runs.
		if (pageStatus == NotDisplayed) return;
		LeanTween.moveLocalX(tutorialBox, 0.00f, 0.3f).setEase(LeanTweenType.easeOutSine).setOnComplete(NowShowingTutorials);

		if (pageStatus == ShowingOptions) {
			pageStatus = NotDisplayed;
			LeanTween.moveLocalX(optionsBox, -wC.worldWidth, 0.3f).setEase(LeanTweenType.easeOutSine);
		}else if (pageStatus == ShowingAbout){
			pageStatus = NotDisplayed;
			LeanTween.moveLocalX(aboutBox, -wC.worldWidth, 0.3f).setEase(LeanTweenType.easeOutSine);
		}
	}


	/// <summary>
	/// The about box was parked one width to the left, so it enters from the left, while the
	/// outgoing options or tutorial box leaves to the right.
	/// </summary>
	public void ShowAbout(){

		if (pageStatus == NotDisplayed) return;
		LeanTween.moveLocalX(aboutBox, 0.00f, 0.3f).setEase(LeanTweenType.easeOutSine).setOnComplete(NowShowingAbout);

		if (pageStatus == ShowingOptions) {
			pageStatus = NotDisplayed;
			LeanTween.moveLocalX(optionsBox, wC.worldWidth, 0.3f).setEase(LeanTweenType.easeOutSine);
		}else if (pageStatus == ShowingTutorials){
			pageStatus = NotDisplayed;
			LeanTween.moveLocalX(tutorialBox, wC.worldWidth, 0.3f).setEase(LeanTweenType.easeOutSine);
		}
	}

	/// <summary>
	/// The tutorial box leaves to the right and the about box to the left, the sides each one was
	/// parked on.
	/// </summary>
	public void ShowOptions(){
		if (pageStatus==NotDisplayed) return;
		LeanTween.moveLocalX(optionsBox, 0.00f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(NowShowingOptions);
		if (pageStatus == ShowingTutorials) {
			pageStatus = NotDisplayed;
			LeanTween.moveLocalX(tutorialBox, wC.worldWidth, 0.25f).setEase(LeanTweenType.easeOutSine);
		}else if (pageStatus == ShowingAbout){
			pageStatus = NotDisplayed;
			LeanTween.moveLocalX(aboutBox, -wC.worldWidth, 0.25f).setEase(LeanTweenType.easeOutSine);
		}

	}

	/// <summary>
	/// Completion callbacks for the slide-ins. Until one of them runs, the Show methods do nothing.
	/// </summary>
	void NowShowingTutorials(){
		pageStatus = ShowingTutorials;
	}

	void NowShowingOptions(){
		pageStatus = ShowingOptions;
	}
	void NowShowingAbout(){
		pageStatus = ShowingAbout;
	}
	
	
	/// <summary>
	/// Restores brightness and slides the current panel off to the left, then PageGone resets
	/// everything. Any status other than options or tutorials, including NotDisplayed during a
	/// slide, is handled as the about box.
	/// </summary>
	public void RemoveOptionsPage(){
		sE.LightenScreen();
		sE.SetDarkDepthDefault();

		if (pageStatus == ShowingOptions){
			LeanTween.moveLocalX(optionsBox, -wC.worldWidth, 0.25f).setEase(LeanTweenType.easeInSine).setOnComplete(PageGone);
		}else if (pageStatus == ShowingTutorials){
			LeanTween.moveLocalX(tutorialBox, -wC.worldWidth, 0.25f).setEase(LeanTweenType.easeInSine).setOnComplete(PageGone);
		}else{
			LeanTween.moveLocalX(aboutBox, -wC.worldWidth, 0.25f).setEase(LeanTweenType.easeInSine).setOnComplete(PageGone);
		}
	}
	
	/// <summary>
	/// Also called from Start to set the first state.
	/// </summary>
	void PageGone(){
		optionsBox.transform.position = wC.hidden;
		tutorialBox.transform.position = wC.hidden;
		aboutBox.transform.position = wC.hidden;
		
		pageStatus = NotDisplayed;
		wM.canBeScrolled = true;
	}
	
	
	/// <summary>
	/// After this, the methods here that move or relabel the boxes have no objects left to act on.
	/// </summary>
	public void DestroyOptionsPage(){
		Destroy(optionsBox);
		Destroy(tutorialBox);
		Destroy(aboutBox);
	}
	
	/// <summary>
	/// False while the page is closed and also while a slide between panels is running.
	/// </summary>
	public bool isVisible(){
		return pageStatus != NotDisplayed;
	}

	public bool isShowingOptions(){
		return pageStatus == ShowingOptions;
	}
}
