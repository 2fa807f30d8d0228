/*
 * Builds and runs a scrollable status screen: 29 title rows and 29 rank rows, plus a fixed header
 * and footer showing A+ and special A+ counts and how many more are needed for the next title and
 * rank. Start finds the shared managers, sizes everything from the world dimensions, and sets up
 * two holders. Fixed pieces go under scrollHandle, and the backdrop, rows and current-row
 * highlights go under scrollStatus. DisplayStatus refreshes text and highlights through
 * UpdateStatusPage, sets the scroll limits and slides both holders in. RemoveStatus slides them
 * out, and StatusGone then stops the ripple tweens. Update drags, taps and flings the list only
 * between DisplayStatus and RemoveStatus, and Start must have run before DisplayStatus.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusPage : MonoBehaviour {
	private PlayerStats pS;
	private WorldCoords wC;
	private TextManager tM;
	private LevelManager lM;
	/// <summary>
	/// Holder for pieces that stay put while the list scrolls: header, footer, column titles and
	/// target numbers. It slides in and out together with scrollStatus.
	/// </summary>
	private GameObject scrollHandle;
	private GameObject scrollStatus;
	private float abilityX;
	private float rankX;
	/// <summary>
	/// Rest y of the list holder's centre, chosen so the lowest row sits just above the footer.
	/// </summary>
	private float listY;
	private GameObject[] ability;
	private GameObject[] rank;
	private bool canBeScrolled = false;
	private bool amScrolling = false;
	private bool amDragging = false;
	private float lastDeltaTime;
	private float lastDeltaY;
	/// <summary>
	/// Fling speed in world units per second, set when a drag is released and cleared when inertia
	/// ends.
	/// </summary>
	private float scrollVelocity;
	private float timeTouchPhaseEnded;
	/// <summary>
	/// Scroll limits for statusPos.y, computed in DisplayStatus with the camera's y already added.
	/// </summary>
	private float statusMaxY;
	private float statusMinY;
	/// <summary>
	/// Tracked y of scrollStatus. Update changes it and writes it back to the holder every frame.
	/// </summary>
	private Vector3 statusPos;
	/// <summary>
	/// Seconds over which a fling slows to rest.
	/// </summary>
	private float inertiaDuration = 1.0f;
	
	// Sizing
	float tableHeight; // The height of the table, including the 1/2 row as shadow at the bottom.
	float headerHeight; // The height of the header
	float footerHeight; // The height of the footer.
	float rowHeight; // The height of each row.
	Vector3 origRippleScale; // The original scale of the ripples.
	
	//** UNITY FUNCTIONS **//
	void Start() {	
		// These managers must already exist in the scene, because every later method uses them
		// without checking.
		pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType(typeof(TextManager));
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		
		int i;
		float storeY, textHeight;
		GameObject look;
		Vector3 storeSize, tempScale;
		
		NumbersGameMain nGM = (NumbersGameMain)GameObject.FindObjectOfType(typeof(NumbersGameMain));
		
		// Positions.
		abilityX = wC.worldWidth * -0.25f;
		rankX = wC.worldWidth * 0.25f;
		tableHeight = wC.worldHeight * 1.2f;
		// Example with worldHeight 10: tableHeight 12, rowHeight about 0.387, headerHeight 1,
		// footerHeight about 1.667 + 0.194 = 1.86.
		rowHeight = tableHeight / 31;
		headerHeight = wC.worldHeight * 0.1f;
		footerHeight = wC.worldHeight / 6 + rowHeight / 2;
		// Puts the A+ line three quarters of the footer's height above the bottom edge of the
		// view.
		storeY = -wC.worldHeight / 2 + footerHeight - footerHeight / 4;
		// Solving for the table's bottom edge, listY − tableHeight/2 equals −worldHeight/2 +
		// footerHeight − rowHeight/2. That leaves the bottom edge half a row below the footer's
		// top, behind the footer.
		listY = tableHeight / 2 - wC.worldHeight / 2 + footerHeight - rowHeight / 2;
		
		scrollHandle = new GameObject();
		// Parked at wC.hidden until DisplayStatus brings the page on screen.
		scrollHandle.transform.position = wC.hidden;
		
		scrollStatus = new GameObject();
		scrollStatus.transform.position = new Vector3 (0, listY, -101.0f);
		// A+ target numbers.
		look = GameObject.Find("AbilityTarget1");
		tM.ScaleNumericToHeight(look, rowHeight * 0.7f);
		// tempScale keeps the scale fitted to 70% of a row so RankTarget1 can reuse it. storeSize
		// is half of that scale, for the smaller "more for next" lines.
		tempScale = storeSize = look.transform.localScale;
		storeSize.y = storeSize.y * 0.5f;
		storeSize.x = storeSize.x * 0.5f;
		look.transform.parent = scrollHandle.transform;
		look.GetComponent<TextMesh>().color = Color.white;
		
		look = GameObject.Find("StatusA+");
		// StatusA+ is made 1.25 times taller than wide. SpecialA+ below is square.
		look.transform.localScale = new Vector3(footerHeight / 3 / 1.25f, footerHeight / 3, look.transform.localScale.z);
		look.transform.parent = scrollHandle.transform;	
		
		look = GameObject.Find("AbilityTarget2");
		look.transform.localScale = storeSize;
		look.transform.parent = scrollHandle.transform;	
		
		look = GameObject.Find("AbilityTarget1");
		look.transform.position = new Vector3 (0, tM.GetYNumericCenteredOn(rowHeight * 0.7f, storeY), -101.6f);
		look = GameObject.Find("StatusA+");
		look.transform.position = new Vector3 (0, storeY, -101.6f);
		look = GameObject.Find("AbilityTarget2");
		// The "more for next Title" line sits a further quarter footer below the count, under the
		// title column.
		look.transform.position = new Vector3 (abilityX, storeY - footerHeight / 4, -101.6f);
		
		// Special A+ Target numbers.
		look = GameObject.Find("RankTarget1");
		look.transform.localScale = tempScale;
		look.transform.parent = scrollHandle.transform;
		look.GetComponent<TextMesh>().color = Color.white;
		
		look = GameObject.Find("SpecialA+");
		look.transform.localScale = new Vector3(footerHeight / 3, footerHeight / 3, look.transform.localScale.z);
		look.transform.parent = scrollHandle.transform;
		
		look = GameObject.Find("RankTarget2");
		look.transform.localScale = storeSize;
		look.transform.parent = scrollHandle.transform;
		
		look = GameObject.Find("RankTarget1");
		look.transform.position = new Vector3 (0, tM.GetYNumericCenteredOn(rowHeight * 0.7f, storeY), -101.6f);	
		look = GameObject.Find("SpecialA+");	
		look.transform.position = new Vector3 (0, storeY, -101.6f);
		look = GameObject.Find("RankTarget2");
		look.transform.position = new Vector3 (rankX, storeY - footerHeight / 4, -101.6f);
		
		
		
		// List.
		look = GameObject.Find("ListBackdrop");
		look.transform.localScale = new Vector3(wC.worldWidth * 1.01f, tableHeight, look.transform.localScale.z);
		look.transform.position = new Vector3 (0, listY, -101.0f);
		look.transform.parent = scrollStatus.transform;
		// Ability and rank rows.
		storeY = -wC.worldHeight / 2 + footerHeight + rowHeight;
		// Row i is centred at −worldHeight/2 + footerHeight + (i + 1) × rowHeight.
		// UpdateStatusPage repeats this formula to place the highlights.
		textHeight = rowHeight * 0.65f;
		// Indexed by pS.playerTitle and pS.playerRank (0–28). pS.titleName and pS.rankName need at
		// least 29 entries.
		ability = new GameObject[29];
		rank = new GameObject[29];
		for (i = 0; i <= 28; i++) {
			ability[i] = Instantiate(nGM.textGothamRoundLightIta, new Vector3 (0, wC.worldHeight, -101.0f), Quaternion.identity) as GameObject;
			ability[i].transform.position = new Vector3(abilityX, tM.GetYCenteredOn(textHeight, storeY), -101.1f);
			tM.ScaleTextToHeight(ability[i], textHeight);
			ability[i].GetComponent<TextMesh>().text = pS.titleName[i];
			ability[i].transform.parent = scrollStatus.transform;
			ability[i].GetComponent<TextMesh>().color = Color.gray;
			
			// Rank
			rank[i] = Instantiate(nGM.textGothamRoundLightIta, new Vector3 (0, wC.worldHeight, -101.0f), Quaternion.identity) as GameObject;
			rank[i].transform.position = new Vector3(rankX, tM.GetYCenteredOn(textHeight, storeY), -101.1f);
			tM.ScaleTextToHeight(rank[i], textHeight);
			rank[i].GetComponent<TextMesh>().text = pS.rankName[i];	
			rank[i].GetComponent<TextMesh>().color = Color.gray;		
			rank[i].transform.parent = scrollStatus.transform;
			storeY = storeY + rowHeight;
		}
			
		// Current title and rank.
		look = GameObject.Find("CurrentAbility");
		look.transform.localScale = new Vector3(wC.worldWidth / 2, rowHeight, 1.0f);
		// Kept out of view until UpdateStatusPage moves it under the current title row.
		look.transform.position = wC.hidden;
		look.transform.parent = scrollStatus.transform;
		
		// Taken from CurrentAbility's ripple only, but UpdateStatusPage also resets CurrentRank's
		// ripple to this scale.
		origRippleScale = look.transform.FindChild("Ripple").transform.localScale;
		
		look = GameObject.Find("CurrentRank");
		look.transform.localScale = new Vector3(wC.worldWidth / 2, rowHeight, 1.0f);
		look.transform.position = wC.hidden;
		look.transform.parent = scrollStatus.transform;
		
		canBeScrolled = false;
	}
	
	//** STATUS FUNCTIONS **//
	public void DisplayStatus() {
		// Both holders go back to known rest positions before UpdateStatusPage assigns world
		// positions to their children. The slide-in then carries those children along at fixed
		// offsets.
		scrollHandle.transform.position = wC.hidden;
		scrollStatus.transform.position = new Vector3 (0, listY, -101.0f);
		UpdateStatusPage();
		
		// Starts at the same y that the slide-in gives scrollStatus, so the first drag continues
		// from where the list is.
		statusPos = new Vector3 (0.0f, listY + Camera.main.transform.position.y, scrollStatus.transform.position.z);
		statusMaxY = listY + Camera.main.transform.position.y;
		// Example with worldHeight 10, camera y 0: listY ≈ 2.67, so the list can scroll between
		// about −1.80 and 2.67.
		statusMinY = listY - (tableHeight - wC.worldHeight) - headerHeight - footerHeight + rowHeight + Camera.main.transform.position.y;
		
		// Reset.
		amDragging = false;
		amScrolling = false;
		lastDeltaY = lastDeltaTime = 0.0f;
		
		// Both holders start 1.25 view widths to the right and ease to x = 0 in 0.25 s.
		scrollHandle.transform.position = new Vector3 (wC.worldWidth * 1.25f, Camera.main.transform.position.y, 1.0f);
		scrollStatus.transform.position = new Vector3 (wC.worldWidth * 1.25f, Camera.main.transform.position.y + listY, 2.0f);
		LeanTween.moveLocalX(scrollHandle, 0.0f, 0.25f).setEase(LeanTweenType.easeOutQuad);
		LeanTween.moveLocalX(scrollStatus, 0.0f, 0.25f).setEase(LeanTweenType.easeOutQuad);
		// Scrolling is enabled only once the limits and statusPos above are valid.
		canBeScrolled = true;
	}
	
	private void UpdateStatusPage() {
		GameObject look;
		float numWidth, targetWidth;
		int i;
	
		// Header and footer.
		look = GameObject.Find("StatusHeader");
		look.transform.localScale = new Vector3(wC.worldWidth * 1.05f, headerHeight * 1.02f, look.transform.localScale.z);
		look.transform.position = new Vector3(0f, wC.worldHeight / 2 - headerHeight / 2, -101.5f);
		look.transform.parent = scrollHandle.transform;
		// Header and footer share this dark red.
		look.GetComponent<Renderer>().material.color = new Color (0.50980395f, 0.019607844f, 0.019607844f);
		
		look = GameObject.Find( "StatusFooter");
		look.transform.localScale = new Vector3(wC.worldWidth * 1.05f, footerHeight, look.transform.localScale.z);
		look.transform.position = new Vector3(0f, -wC.worldHeight / 2 + footerHeight / 2, -101.5f);
		look.transform.parent = scrollHandle.transform;
		look.GetComponent<Renderer>().material.color = new Color (0.50980395f, 0.019607844f, 0.019607844f);
		// Table header.
		look = GameObject.Find("Ability");
		look.transform.position = new Vector3(abilityX, wC.worldHeight / 2 - headerHeight / 2, -101.6f);
		look.GetComponent<TextMesh>().text = "TITLE";
		tM.ScaleTextToHeight(look, headerHeight / 3);
		look.transform.parent = scrollHandle.transform;
		
		look = GameObject.Find("Rank");
		look.transform.position = new Vector3(rankX, wC.worldHeight / 2 - headerHeight / 2, -101.6f);
		look.GetComponent<TextMesh>().text = "RANK";
		tM.ScaleTextToHeight(look, headerHeight / 3);
		look.transform.parent = scrollHandle.transform;
		
		// Target numbers.
		if ( pS.playerTitle == 28 ) {
			// Title 28 is the last one, so there is no next target. Finding the object through
			// scrollHandle still works once it has been deactivated, whereas GameObject.Find skips
			// inactive objects.
			scrollHandle.transform.Find("AbilityTarget2").gameObject.SetActive(false);
		} else {
			// Example: if the next title needs 40 A+ and the player has 32, this shows "8 more for
			// next Title".
			GameObject.Find("AbilityTarget2").GetComponent<TextMesh>().text = (pS.AplusForTitle[pS.playerTitle + 1] - pS.numAPlus()).ToString() + " more for next Title";
		}
		
		look = GameObject.Find("AbilityTarget1").gameObject;
		look.GetComponent<TextMesh>().text = pS.numAPlus() + "/" + 150;
		GameObject lookTemp = GameObject.Find("StatusA+").gameObject;
		numWidth = look.GetComponent<Renderer>().bounds.size.x;
		targetWidth = lookTemp.GetComponent<Renderer>().bounds.size.x;
		// Centres the count and the A+ icon as one group on abilityX. With numWidth 2, targetWidth
		// 1 and abilityX −2.5, the number is centred at −3.0 (spanning −4 to −2) and the icon at
		// −1.5.
		look.transform.position = new Vector3(abilityX - (numWidth + targetWidth) / 2 + numWidth / 2, look.transform.position.y, look.transform.position.z);
		lookTemp.transform.position = new Vector3(abilityX + (numWidth + targetWidth) / 2 - targetWidth / 2, lookTemp.transform.position.y, lookTemp.transform.position.z);
		
		if ( pS.playerRank == 28 ) {
			scrollHandle.transform.Find("RankTarget2").gameObject.SetActive(false);
		} else {
			GameObject.Find("RankTarget2").GetComponent<TextMesh>().text = (pS.AplusForRank[pS.playerRank + 1] - pS.numSpecialAPlus()).ToString() + " more for next Rank";
		}
		look = GameObject.Find("RankTarget1").gameObject;
		look.GetComponent<TextMesh>().text = pS.numSpecialAPlus() + "/" + 30;
		lookTemp = GameObject.Find("SpecialA+").gameObject;
		numWidth = look.GetComponent<Renderer>().bounds.size.x;
		targetWidth = lookTemp.GetComponent<Renderer>().bounds.size.x;
		look.transform.position = new Vector3(rankX - (numWidth + targetWidth) / 2 + numWidth / 2, look.transform.position.y, look.transform.position.z);
		lookTemp.transform.position = new Vector3(rankX + (numWidth + targetWidth) / 2 - targetWidth / 2, lookTemp.transform.position.y, lookTemp.transform.position.z);
		
		// Rows up to and including the current title turn white, the rest keep the gray from
		// Start, and the current row becomes bold.
		for ( i = 0; i <= pS.playerTitle; i++ ) {
			ability[i].GetComponent<TextMesh>().color = Color.white;
		}
		ability[pS.playerTitle].GetComponent<TextMesh>().font = tM.gothamBold;
		ability[pS.playerTitle].GetComponent<Renderer>().material = tM.gothamBold.material;
		
		Vector3 tempScale;
		// This local shadows the statusPos field, so the scroll position is not touched here.
		Vector3 statusPos = ability[pS.playerTitle].transform.position;
		
		look = GameObject.Find("CurrentAbility");
		statusPos.z = statusPos.z + 0.01f;
		// Uses the row formula from Start. This matches the row's world position because
		// DisplayStatus has just put scrollStatus back at its rest position.
		statusPos.y = -wC.worldHeight / 2 + footerHeight + rowHeight + pS.playerTitle * rowHeight;	
		look.transform.position = statusPos;

		lookTemp = look.transform.FindChild("Ripple").gameObject;
		// Scale and alpha are reset before new tweens start, so each display begins the ripple
		// from the same state.
		lookTemp.transform.localScale = origRippleScale;
		Color tempColor = lookTemp.GetComponent<Renderer>().material.color;
		tempColor.a = 1.0f;
		lookTemp.GetComponent<Renderer>().material.color = tempColor;
		tempScale = lookTemp.transform.localScale;
		// Each 1 s loop stretches the ripple to 2.5 times its height while fading it out, then
		// clamps back to the start.
		LeanTween.scaleY(lookTemp, tempScale.y * 2.5f, 1.0f).setEase(LeanTweenType.linear).setLoopClamp();
		LeanTween.alpha(lookTemp, 0.0f, 1.0f).setLoopClamp();
		
		// Same highlighting for ranks, using pS.playerRank.
		for ( i = 0; i <= pS.playerRank; i++ ) {
			rank[i].GetComponent<TextMesh>().color = Color.white;
		}
		rank[pS.playerRank].GetComponent<TextMesh>().font = tM.gothamBold;
		rank[pS.playerRank].GetComponent<Renderer>().material = tM.gothamBold.material;
		
		statusPos = rank[pS.playerRank].transform.position;
		
		look = GameObject.Find("CurrentRank");
		statusPos.z = statusPos.z + 0.01f;
		statusPos.y = -wC.worldHeight / 2 + footerHeight + rowHeight + pS.playerRank * rowHeight;	
		look.transform.position = statusPos;

		lookTemp = look.transform.FindChild("Ripple").gameObject;
		lookTemp.transform.localScale = origRippleScale;
		tempColor = lookTemp.GetComponent<Renderer>().material.color;
		tempColor.a = 1.0f;
		lookTemp.GetComponent<Renderer>().material.color = tempColor;
		tempScale = lookTemp.transform.localScale;
		LeanTween.scaleY(lookTemp, tempScale.y * 2.5f, 1.0f).setEase(LeanTweenType.linear).setLoopClamp();
		LeanTween.alpha(lookTemp, 0.0f, 1.0f).setLoopClamp();
	}
	
	public void RemoveStatus() {
		// Disabled first so touches during the slide-out cannot move the list.
		canBeScrolled = false;
		// Reset.
		LeanTween.moveLocalX(scrollHandle, wC.worldWidth * 1.25f, 0.25f).setEase(LeanTweenType.easeInQuad);
		// Only this tween calls StatusGone, and both tweens last the same 0.25 s.
		LeanTween.moveLocalX(scrollStatus, wC.worldWidth * 1.25f, 0.25f).setEase(LeanTweenType.easeInQuad).setOnComplete(StatusGone);
	}
	
	void StatusGone() {
		// Stops the endlessly looping ripple tweens started in UpdateStatusPage.
		LeanTween.cancel(GameObject.Find("CurrentAbility").transform.FindChild("Ripple").gameObject);
		LeanTween.cancel(GameObject.Find("CurrentRank").transform.FindChild("Ripple").gameObject);
		// Restores the z depth used by Start, replacing the z values the slide-in set.
		scrollHandle.transform.position = new Vector3 (scrollHandle.transform.position.x, scrollHandle.transform.position.y, -101.0f);
		scrollStatus.transform.position = new Vector3 (scrollStatus.transform.position.x, scrollStatus.transform.position.y, -101.0f);
	}
	
	public void DestroyStatusPage() {
		// Destroying the holders also destroys everything parented to them: rows, backdrop,
		// highlights, header, footer and targets.
		Destroy(scrollHandle);
		Destroy(scrollStatus);
	}
	
	//** SCROLLING **//
	void Update () {
		Touch touchinfo;
		Ray ray;
		RaycastHit hit;
		Vector3 touchPos = new Vector3();
		
		// If can't be scrolled.
		if ( !canBeScrolled ) {
			return;
		}
		
		// Is one touch detected?
		if ( Input.touchCount == 1 ) {
			touchinfo = Input.GetTouch(0);
			
			// Movement.
			if ( touchinfo.phase == TouchPhase.Moved ) {
				// See if the user is starting to move the table.
				if ( touchinfo.deltaPosition.y > 5.0f || touchinfo.deltaPosition.y < -5.0f ) {
					// Moves larger than 5 pixels in one frame mark a drag. Smaller moves still
					// scroll, but if the touch then ends it counts as a tap.
					amDragging = true;
				}
				// Movement speed is lastDeltaY each frame. Flip it around for velocity later.
				lastDeltaY = touchinfo.deltaPosition.y;
				
				// Converts pixels to world units. Example: 96 px on a 1920 px screen with
				// worldHeight 10 moves 0.5.
				statusPos.y = statusPos.y + touchinfo.deltaPosition.y * (wC.worldHeight / Screen.height);
				
				// Don't expose the edges of the list.
				if ( statusPos.y > statusMaxY ) {
					// The clamps assign the limits exactly, which lets the Ended branch compare
					// with ==.
					statusPos.y = statusMaxY;
				}
				if ( statusPos.y < statusMinY ) {
					statusPos.y = statusMinY;
				}
				
				// Move the screen.
				scrollStatus.transform.position = new Vector3 (0.0f, statusPos.y, scrollStatus.transform.position.z);
			}
			
			// Tapped.
			if ( touchinfo.phase == TouchPhase.Ended ) {
				// If user wasn't dragging, treat as a selection.
				if  ( !amDragging ) {
					// Reset the velocity.
					if ( amScrolling ) {
						scrollVelocity = 0;
						amScrolling = false;
					}
					
					Debug.Log("Status Page sending tap message");
					// Touch a level and fire the OnTap event.
					touchPos = Camera.main.ScreenToWorldPoint(new Vector3( touchinfo.position.x, touchinfo.position.y, Camera.main.nearClipPlane ));
					ray = new Ray (touchPos, new Vector3(0.0f, 0.0f, 1.0f));
					if ( Physics.Raycast(ray, out hit) ) {
						// Any collider hit gets OnTap, and it is fine if none handles it.
						hit.collider.SendMessage("OnTap", SendMessageOptions.DontRequireReceiver);
					}
				} else {
					// If scrolling reached the end, stop.
					if ( statusPos.y == statusMinY || statusPos.y == statusMaxY ) {
						// Released at a limit, so no fling starts.
						amDragging = false;
					} else {
						// Scrolling velocity.
						lastDeltaTime = touchinfo.deltaTime;
						if ( lastDeltaTime < 0.01f ) {
							lastDeltaTime = 0.01f;
						}
						
						// Distance/time = velocity.
						scrollVelocity = (int)(lastDeltaY * (wC.worldHeight / Screen.height) / lastDeltaTime);
						
						// Change in time.
						timeTouchPhaseEnded = Time.time;
						
						amDragging = false;
						amScrolling = true;
						
						// Reset movement for next time.
						lastDeltaY = lastDeltaTime = 0.0f;
					}
				}
			}
		} else {
			// If still scrolling, make it smooth.
			if ( scrollVelocity != 0.0f ) {
				// Calculate how for along we are on the scroll.
				float t = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
				
				// Smooth step.
				float frameVelocity = scrollVelocity + (0 - scrollVelocity) * (t * t * (3 - (2 * t)));
				// Scroll.
				statusPos.y = statusPos.y + frameVelocity * Time.deltaTime;
				
				// If it reached the min or max, bounce.
				if ( statusPos.y < statusMinY ) {
					// Hitting a limit reverses the fling and caps the rebound at 2 units/s away
					// from the edge.
					scrollVelocity = -scrollVelocity;
					if ( scrollVelocity > 2.0f ) {
						scrollVelocity = 2.0f;
					}
					statusPos.y = statusMinY;
				}
				if ( statusPos.y > statusMaxY ) {
					scrollVelocity = -scrollVelocity;
					if ( scrollVelocity < -2.0f ) {
						scrollVelocity = -2.0f;
					}
					statusPos.y = statusMaxY;
				}
	
				// If smooth step is done, stop.
				if ( t >= inertiaDuration ) {
					// Reset.
					scrollVelocity = 0.0f;
					// With inertiaDuration 1.0, inertia stops one second after release.
					amScrolling = false;
				}
				
				// Move the table.
				scrollStatus.transform.position = new Vector3 (0.0f, statusPos.y, scrollStatus.transform.position.z);
			}			
		}
	}
}
