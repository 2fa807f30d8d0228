/*
 * Runs a pooled background effect of drifting digit sprites. InitGhostNumbers must run first to
 * create fifty hidden, inactive objects. The Start methods then set the spawn height, depth,
 * opacity and slot limit and launch FireOffNumber coroutines. Each coroutine claims a slot, fades
 * its object in and tweens it diagonally; the tween's completion callback EndOfLife frees the slot
 * and, unless status is Off, queues two more spawns, so the count grows until the pool is
 * exhausted. Every coroutine rechecks the shared status after waiting.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GhostNumbers : MonoBehaviour {
	
	/// <summary>
	/// Status values; Update polls for WaitingToRun to begin a delayed start.
	/// </summary>
	const int Off = 0;
	const int WaitingToRun = 1;
	const int Running = 2;

	const int PoolSize = 50;

	WorldCoords wC;
	LevelDisplayer lD;
	int status;
	/// <summary>
	/// When the effect began, used to unlock faster movement after 10 seconds and scaling and
	/// rotation after 20; InitGhostNumbers sets MaxValue so neither unlocks.
	/// </summary>
	DateTime timeToStart;
	float startingY, startingZ, maxAlpha;
	/// <summary>
	/// Upper bound of slots GetNextFreeGhostFromPool scans; values above PoolSize would index past
	/// the arrays.
	/// </summary>
	int maxNum;
	GameObject[] ghostNumbers;
	/// <summary>
	/// True means the matching slot in ghostNumbers is free to claim.
	/// </summary>
	bool[] inPool;
	Vector3 ghostScale;



	void Awake () {
		status = Off;
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		lD = (LevelDisplayer)FindObjectOfType(typeof(LevelDisplayer));
	}

	public void InitGhostNumbers() {
		
		GameObject ghostNumberPrefab = Resources.Load("INTRO/GhostNumber", typeof(GameObject)) as GameObject;
		
		ghostNumbers = new GameObject[PoolSize];
		inPool = new bool[PoolSize];
		
		ghostScale = new Vector3(lD.minSquareWidth, lD.minSquareHeight, 1f);
		
		for( int i=0; i<PoolSize; i++ )
		{
			ghostNumbers[i] = Instantiate (ghostNumberPrefab, wC.hidden, Quaternion.identity) as GameObject;
			ghostNumbers[i].transform.localScale = ghostScale;
			inPool[i] = true;
			ghostNumbers[i].SetActive(false);

		}

		timeToStart = DateTime.MaxValue;
		maxAlpha = 0.5f;
		maxNum = PoolSize;
	}

	/// <summary>
	/// Linear scan that claims and returns the first free index below maxNum, or -1 when none is
	/// free.
	/// </summary>
	int GetNextFreeGhostFromPool()
	{
		for (int i=0; i<maxNum; i++)
		{
			if (inPool[i])
			{
				inPool[i] = false;
				return i;
			}
		}

		return -1;
	}

	public void StartGhostNumbersForVideo () {
		GameObject vB = GameObject.Find ("VideoBackdrop");
		vB.transform.localScale = new Vector3 (wC.worldWidth * 1.5f, wC.worldHeight * 1.5f, 1f);
		vB.transform.position = new Vector3 (0f, 100f, 10f);

		StartGhostNumbersBackdrop (100f, 8f);
	}

	public void StartGhostNumbersBackdrop (float yPos, float zPos) {
		StartGhostNumbersBackdrop (yPos, zPos, 0.5f, PoolSize);
	}

	/// <summary>
	/// Stopping first frees every slot, so the maxNum coroutines launched together each claim one;
	/// numG of 20 fills slots 0 to 19.
	/// </summary>
	public void StartGhostNumbersBackdrop (float yPos, float zPos, float mA, int numG) {
		StopGhostNumbers ();
		startingY = yPos;
		startingZ = zPos;
		maxAlpha = mA;
		maxNum = numG;
		timeToStart = DateTime.Now;
		status = Running;
		for (int i=0; i<maxNum; i++)
		{
			StartCoroutine (FireOffNumber ());
		}
	}

	/// <summary>
	/// Launches a single number and relies on the EndOfLife chain to grow the crowd; a second call
	/// while running does nothing.
	/// </summary>
	public void StartGhostNumbers () {
		if (status == Running)
			return;

		GameObject mLM = GameObject.Find ("MoreLevelsMessage");

		startingY = mLM.transform.position.y - wC.worldHeight / 5f;
		startingZ = 8.5f;
		maxAlpha = 0.5f;
		maxNum = PoolSize;

		timeToStart = DateTime.Now;
		status = Running;
		StartCoroutine (FireOffNumber ());
	}

	/// <summary>
	/// Defers the start; Update switches to Running and fires the first number once secs have
	/// passed.
	/// </summary>
	public void StartGhostNumbers (int secs) {
		if (status == Running)
			return;

		GameObject mLM = GameObject.Find ("MoreLevelsMessage");

		startingY = mLM.transform.position.y - wC.worldHeight / 5f;
		startingZ = 8.5f;
		maxAlpha = 0.5f;
		maxNum = PoolSize;

		timeToStart = DateTime.Now.AddSeconds (secs);
		status = WaitingToRun;
	}

	/// <summary>
	/// Cancels tweens and zeroes alpha on every slot so reused objects start transparent and
	/// stationary.
	/// </summary>
	public void StopGhostNumbers () {
		status = Off;
		for (int i=0; i<PoolSize; i++) {
			LeanTween.cancel(ghostNumbers[i]);
			ghostNumbers [i].transform.position = wC.hidden;
			ghostNumbers[i].SetActive(false);
			Color c = ghostNumbers [i].GetComponent<Renderer> ().material.color;
			c.a = 0f;
			ghostNumbers [i].GetComponent<Renderer> ().material.color = c;
			inPool[i] = true;
		}
	}

	/// <summary>
	/// Destroys the pooled objects without clearing the arrays, so InitGhostNumbers must run again
	/// before reuse.
	/// </summary>
	public void KillGhostNumbers () {
		status = Off;
		for (int i=0; i<PoolSize; i++) {
			Destroy (ghostNumbers [i]);
		}
	}

	IEnumerator FireOffNumber () {
		int n = GetNextFreeGhostFromPool ();
		if (n == -1)
		{
			yield break;
		}

		if (!ghostNumbers[n].activeSelf)
		{
			ghostNumbers[n].SetActive(true);
		}

		// The integer overload excludes the upper bound, giving 1 to 9, which also indexes
		// capturedSquare.
		int value = UnityEngine.Random.Range (1, 10);


		ghostNumbers [n].transform.FindChild ("Value").GetComponent<TextMesh> ().text = value.ToString();
		
		ghostNumbers [n].GetComponent<Renderer> ().material.mainTexture = lD.capturedSquare [value];
		float startX = UnityEngine.Random.Range (wC.worldBottomLeft.x, wC.worldTopRight.x) + Camera.main.transform.position.x;
		float startY = UnityEngine.Random.Range (wC.worldBottomLeft.y, wC.worldTopRight.y) + startingY;
		float distanceX = UnityEngine.Random.Range (wC.worldWidth / 4f, wC.worldWidth * 0.5f);
		float distanceY = UnityEngine.Random.Range (wC.worldWidth / 4f, wC.worldWidth * 0.5f);
		// Duration is three times the longer leg: legs of 3 and 4 give 12 seconds.
		float time = Mathf.Max (distanceX, distanceY) * 3f;

		// Range(1, 10) yields 1 to 9, so values up to 3 give a 3 in 9 chance of the faster speed,
		// 4 seconds in that example.
		if ((DateTime.Now > timeToStart.AddSeconds (10)) && (UnityEngine.Random.Range(1, 10) <= 3)) {
			time = Mathf.Max (distanceX, distanceY);
		}

		int direction = UnityEngine.Random.Range (1, 5);
		// Hides the object and waits before moving it into view; status is rechecked because
		// StopGhostNumbers may have run meanwhile.
		LeanTween.alpha(ghostNumbers [n], 0f, 0.01f);
		yield return new WaitForSeconds (0.2f);
		if (status == Off)
			yield break;

		ghostNumbers [n].transform.position = new Vector3 (startX, startY, startingZ);
		LeanTween.alpha(ghostNumbers [n], maxAlpha, 1f);
		// Fade-out begins one second before the move ends, so the object is invisible when
		// EndOfLife fires.
		LeanTween.alpha(ghostNumbers [n], 0f, 1f).setDelay(time-1f);
		if (direction == 1) {
			// The slot index travels as a string inside an object array and is parsed back in
			// EndOfLife.
			LeanTween.move (ghostNumbers [n], new Vector3 (startX + distanceX, startY + distanceY, startingZ), time).setEase (LeanTweenType.linear).setOnComplete (EndOfLife).setOnCompleteParam (new object[]{(n + string.Empty)});
		}
		if (direction == 2) {
			LeanTween.move (ghostNumbers [n], new Vector3 (startX - distanceX, startY + distanceY, startingZ), time).setEase (LeanTweenType.linear).setOnComplete (EndOfLife).setOnCompleteParam (new object[]{(n + string.Empty)});
		}

		if (direction == 3) {
			LeanTween.move (ghostNumbers [n], new Vector3 (startX - distanceX, startY - distanceY, startingZ), time).setEase (LeanTweenType.linear).setOnComplete (EndOfLife).setOnCompleteParam (new object[]{(n + string.Empty)});
		}

		if (direction == 4) {
			LeanTween.move (ghostNumbers [n], new Vector3 (startX + distanceX, startY - distanceY, startingZ), time).setEase (LeanTweenType.linear).setOnComplete (EndOfLife).setOnCompleteParam (new object[]{(n + string.Empty)});
		}

		// Both checks test the same r, so scaling and rotation always occur together, in 3 of 9
		// cases.
		if (DateTime.Now > timeToStart.AddSeconds (20)) {
			int r = UnityEngine.Random.Range (1, 10);
			if (r <= 3) {
				LeanTween.scale (ghostNumbers [n], ghostNumbers [n].transform.localScale * UnityEngine.Random.Range (0.5f, 1.5f), time/4f).setLoopPingPong ();
			}
			if (r <= 3) {
				LeanTween.rotateZ (ghostNumbers [n], UnityEngine.Random.Range (-270, 270), time);
			}
		}
	}

	/// <summary>
	/// Restores rotation and scale that the late-stage tweens may have changed, then frees the
	/// slot.
	/// </summary>
	void EndOfLife(object val) {
		object[] valArr = (object[])val;
		int n = int.Parse ((string)valArr [0]);
		LeanTween.cancel(ghostNumbers[n]);
		ghostNumbers [n].transform.position = wC.hidden;
		ghostNumbers [n].transform.rotation = Quaternion.identity;
		ghostNumbers [n].transform.localScale = ghostScale;
		
		inPool [n] = true;

		if (status != Off) {
			StartCoroutine (SpawnTwoMore ());
		}
	}

	/// <summary>
	/// Staggers two spawns 0.5 to 4 seconds apart; a spawn finding no free slot simply ends.
	/// </summary>
	IEnumerator SpawnTwoMore () {
		yield return new WaitForSeconds (UnityEngine.Random.Range (0.5f, 4f));
		if (status == Off)
			yield break;

		StartCoroutine (FireOffNumber ());
		yield return new WaitForSeconds (UnityEngine.Random.Range (0.5f, 4f));
		if (status == Off)
			yield break;

			StartCoroutine (FireOffNumber ());
	}

	void Update () {
		if (status == WaitingToRun) {
			if (DateTime.Now > timeToStart) {
				status = Running;
				StartCoroutine (FireOffNumber ());
			}
		}
	}
}
