/*
 * Moves the object each frame by the drag delta of the first touch, scaled by speed and frame
 * time; it stays still when there is no touch or the touch is not moving.
 */
using UnityEngine;

public class MoveControl : MonoBehaviour {

	public float speed = 75.0f;
	
	// Update is called once per frame
	private void Update () 
	{
		float h, v;
		GetMobile (out h, out v);//移动端
		// For example, a 4-pixel rightward drag at speed 75 and 0.02 s per frame moves x by 4 × 75
		// × 0.02 = 6 units.
		transform.position +=new Vector3(h,v) * speed * Time.deltaTime;
	}

	private void GetMobile (out float h, out float v)
	{
		if (Input.touchCount > 0)
		{
			var touch = Input.GetTouch (0);
			if (touch.phase == TouchPhase.Moved)
			{
				var touchDeltaPosition = Input.GetTouch (0).deltaPosition;
				h = touchDeltaPosition.x;
				v = touchDeltaPosition.y;
			}
			else
			{
				h = v = 0;
			}

		}
		else
		{
			h = v = 0;
		}
	}

	private void GetDesktop (out float h, out float v)//桌面端
	{
		h = Input.GetAxis ("Horizontal");
		v = Input.GetAxis ("Vertical");
	}
}
