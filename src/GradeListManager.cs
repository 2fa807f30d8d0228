/*
 * Moves this object under another transform and logs the new parent.
 */
using UnityEngine;

public class GradeListManager : MonoBehaviour {
	// Use this for initialization
	void Start () {

	}

	void ReParent(Transform parent) {
		transform.parent = parent;
		Debug.Log ("reassigned parent " + parent);
		}
		
}
