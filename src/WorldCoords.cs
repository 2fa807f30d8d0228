/*
 * On Awake, converts the main camera's screen corners to world points at the near clip plane and
 * stores the visible world's width and height from them.
 */
using UnityEngine;

public class WorldCoords : MonoBehaviour {

	public float worldWidth;
	public float worldHeight;

	public Vector3 worldBottomLeft;
	public Vector3 worldTopRight;
	public Vector3 hidden;

	// Use this for initialization
	void Awake () {
		CalculateGameWorldDimensions ();
	}

	public void CalculateGameWorldDimensions () {
		worldBottomLeft = Camera.main.ScreenToWorldPoint (new Vector3 (0, 0, Camera.main.nearClipPlane));
		// The top-right corner uses the last pixel index (width - 1, height - 1), not the screen
		// size.
		worldTopRight = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width - 1, Screen.height - 1, Camera.main.nearClipPlane));
		worldWidth = worldTopRight.x - worldBottomLeft.x;
		worldHeight = worldTopRight.y - worldBottomLeft.y;
		hidden = new Vector3 (0, 0, -101);
	}
}
