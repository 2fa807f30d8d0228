/*
 * Turns single-finger horizontal drags inside a strip at the bottom of the screen into sideways
 * movement of this object, with an eased glide after release. InitScroll sets the strip height and
 * the x limits and claims input through inputHandledBy; StopScroll releases it. Touches outside
 * the strip, and taps inside it, are raycast forward and sent OnTap.
 */
using UnityEngine;

public class ScrollController : MonoBehaviour {
	private WorldCoords wC;
	private NumbersGameMain nG;
	public bool isRunning;
	private float minScrollY, maxScrollY;
	bool amDragging, amScrolling;
	float lastDeltaTime;
	float lastDeltaX;
	float ScrollHandleXPos;
	float scrollVelocity;
	float inertiaDuration = 1.0f;
	float timeTouchPhaseEnded;
	float maxXPos, minXPos;
	
	// Use this for initialization
	void Start () {
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
    	
		// Screen-space y of the world's bottom edge, the lower bound of the scroll strip.
		minScrollY = Camera.main.WorldToScreenPoint(new Vector3(0, ((wC.worldHeight/2.0f)*-1),0)).y;
		isRunning = false;
	}
	
	public void InitScroll(float panelHeight, float totalWidth) {
		maxScrollY = Camera.main.WorldToScreenPoint(new Vector3(0, ((wC.worldHeight/2.0f)*-1)+panelHeight,0)).y;
		
		// The limits are symmetric: totalWidth 30 and worldWidth 10 give x from -10 to 10.
		maxXPos = (totalWidth - wC.worldWidth) / 2.0f;  //x coord of rightmost starting position of scroller
		minXPos = ((totalWidth - wC.worldWidth) / 2.0f) * -1.0f;
		
		transform.position = new Vector3(0,transform.position.y,transform.position.z);
		ScrollHandleXPos = 0;
		amDragging = amScrolling = false;

		nG.inputHandledBy = 1; // our scroll controller
		
		isRunning = true;
	}
	
	public void StopScroll() {
		nG.inputHandledBy = 0; // nobody
		isRunning = false;
	}
	
	// Update is called once per frame
	void Update () {
		
		Touch touchinfo;
		Ray ray = new Ray();
		Vector3 touchPos = new Vector3();
		
		if (!isRunning)
			return;
		
		// Any other touch count falls through to the inertia branch.
		if (Input.touchCount == 1) {
			touchinfo = Input.GetTouch(0);
		
			// Touches outside the scroll area are only taps
			if (touchinfo.position.y > maxScrollY || touchinfo.position.y < minScrollY) {
				if (touchinfo.phase == TouchPhase.Began) {
					touchPos = Camera.main.ScreenToWorldPoint(new Vector3(touchinfo.position.x,touchinfo.position.y,Camera.main.nearClipPlane));
					ray = new Ray(touchPos, new Vector3(0.0f,0.0f,1.0f));
			        RaycastHit hit;
					if (Physics.Raycast(ray,out hit)) {
						hit.collider.SendMessage("OnTap", SendMessageOptions.DontRequireReceiver);
					}
				}
				if (touchinfo.phase == TouchPhase.Ended)
					amDragging = false;
				return; 
			}
			
			if (touchinfo.phase == TouchPhase.Moved) { // touch in scroll area
	 			if (touchinfo.deltaPosition.x > 5 || touchinfo.deltaPosition.x < -5) // prevents accidental drags while tapping
					amDragging = true;
				
				lastDeltaX = touchinfo.deltaPosition.x;
				
				// The pixel delta is converted to world units: worldWidth 10 on a 1000 px screen
				// turns a 20 px move into 0.2.
				ScrollHandleXPos += touchinfo.deltaPosition.x * (wC.worldWidth / Screen.width);
				
				if (ScrollHandleXPos > maxXPos) ScrollHandleXPos = maxXPos;
				if (ScrollHandleXPos < minXPos) ScrollHandleXPos = minXPos;
	        	transform.position = new Vector3(ScrollHandleXPos,transform.position.y,transform.position.z);
			}
			else if (touchinfo.phase == TouchPhase.Ended) {

				if (amDragging == false) { // must have been a tap, not a scroll
					// A tap during a glide stops the glide before the tap is delivered.
					if (amScrolling) {
						scrollVelocity = 0;
						amScrolling = false;
					}
					
					touchPos = Camera.main.ScreenToWorldPoint(new Vector3(touchinfo.position.x,touchinfo.position.y,Camera.main.nearClipPlane));
					ray = new Ray(touchPos, new Vector3(0.0f,0.0f,1.0f));
			        RaycastHit hit;
					if (Physics.Raycast(ray,out hit)) {
						hit.collider.SendMessage("OnTap", SendMessageOptions.DontRequireReceiver);
					}
				}
				else { // scrollin'
					// at an end of the scroll range there is no momentum to keep => end abruptly
					if (ScrollHandleXPos == minXPos || ScrollHandleXPos == maxXPos) { 
						amDragging = false;	
					}
					else {
						lastDeltaTime = touchinfo.deltaTime;
            			// deltaTime is floored at 0.01 s so a very short last frame can't make the
            			// speed huge.
            			if (lastDeltaTime < 0.01f) lastDeltaTime = 0.01f;
            			// Speed in world units per second from the last move, truncated to int: 30
            			// px at 1000 px and width 10 over 0.016 s gives 18.75, so 18.
            			scrollVelocity = (int)(lastDeltaX * (wC.worldWidth / Screen.width) / lastDeltaTime);
						
        				timeTouchPhaseEnded = Time.time;
        				amDragging = false;
						amScrolling = true;
						lastDeltaX = lastDeltaTime = 0;
					}
				}
			}
		}
		else if (scrollVelocity != 0) { // inertia after ScrollView finger release
	        // t runs from 0 to 1 over inertiaDuration seconds.
	        float t = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
	
	        // Smooth ease from full velocity down to zero
	        float frameVelocity = (scrollVelocity + (0 - scrollVelocity) * (t*t*(3f-2f*t)));
			
        	// Speed is scaled by one minus smoothstep(t); at t = 0.5 that is half the release
        	// speed.
        	ScrollHandleXPos += frameVelocity*Time.deltaTime;
			// Hitting either limit ends the glide at once.
			if (ScrollHandleXPos < minXPos) {
				scrollVelocity = 0;
				ScrollHandleXPos = minXPos;
			}
			
			if (ScrollHandleXPos > maxXPos) {
				scrollVelocity = 0;
				ScrollHandleXPos = maxXPos;
			}
			
			// With inertiaDuration 1, t reaches it after one second, which ends the glide.
			if (t >= inertiaDuration) {
				scrollVelocity = 0;
				amScrolling = false;
			}
        
        	transform.position = new Vector3(ScrollHandleXPos,transform.position.y,transform.position.z);
		}
	}
}
