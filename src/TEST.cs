/*
 * Each frame copies the renderer's world-space bounds width into the public field sizeX.
 */
using UnityEngine;

public class TEST : MonoBehaviour {
	public float sizeX;

	void Start () {
	
	}

	void Update () {
		sizeX = GetComponent<Renderer>().bounds.size.x;
	}
}
