using UnityEngine;

public class iTweenInit : MonoBehaviour {

	// Use this for initialization
	private void Start () 
	{
		// Runs once at launch so iTween is set up on this object.
		iTween.Init (gameObject);
	}
}
