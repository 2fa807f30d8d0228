using UnityEngine;

/// <summary>
/// Touch demo: the "Cube" object grows while a touch is down, shrinks on release and logs
/// finger-to-cube distance.
/// </summary>
public class ExampleBehaviourScript : MonoBehaviour
{
	private GameObject cube;
	private Vector3 origCubeScale;

	void Start ()
	{
		// Find any game objects we need for Touch feedback and to handle touch/collider interactivity.
		cube = GameObject.Find("Cube");

		// Place the cube at the origin
		// Also need to Setup the Box Collider to be set to LayerTouch, and checked that it is a trigger.
		Vector3 origin = new Vector3 (0,0,0);
		// Needs a "Cube" object in the scene; without it Find returns null and this line throws.
		cube.transform.position = origin;

		// Set up original scales fo each button so that we can return to normal size after a touch
		origCubeScale = cube.transform.localScale;	
	}

	// Just an example usage of how to Get the touch and measure the distance to something (SCREEN SPACE to something with a DEPTH)
	void MoveCube (Touch touchinfo)
	{
		Vector3 worldPos;
		float distBetween;
		
		// Screen position has z of 0, so the point lands at the camera's near plane, not the
		// cube's depth.
		worldPos = Camera.main.ScreenToWorldPoint(touchinfo.position);
		distBetween = Vector3.Distance(worldPos, cube.transform.position);
		Debug.Log ("Distance between finger and cube: " + distBetween.ToString ());
	}

	void CubeKickOff()
	{
		LeanTween.scale(cube, origCubeScale * 1.25f, 0.15f);
	}
	
	void CubeWindDown()
	{
		// Cancelled first so an unfinished grow tween does not fight the shrink.
		LeanTween.cancel(cube);
		LeanTween.scale(cube, origCubeScale, 0.5f);
	}

	void Update ()
	{
		// Do nothing if no touch present
		if (Input.touchCount > 0)
		{
			Touch touchinfo = Input.GetTouch (0);  // very first touch.  Note that all touches must be finished before another one can be registered.

			// Kickoff animation when the Touch Phase is picked up, but not when they finish a tap and it staill counts as one tap.
			if (touchinfo.phase == TouchPhase.Began)
				CubeKickOff();

			// End touch animations
			if (touchinfo.phase == TouchPhase.Ended)
				CubeWindDown();

			MoveCube (touchinfo);
		}
	}
}
