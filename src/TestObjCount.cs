using UnityEngine;
using System.Collections;

/// <summary>
/// Loads a scene additively, then swaps to an empty scene ten times, waiting for NextStep each
/// time.
/// </summary>
public class TestObjCount : MonoBehaviour {
	public bool NextStep = false;

	void Start () {
		StartCoroutine(Test());
	}

	IEnumerator Test ()
	{
		int n = 0;
		while (n < 10) {
			yield return StartCoroutine(LoadSingleObjectScene());
			yield return new WaitForSeconds (2.5f);
			UnloadEmptyScene();

			// NextStep has to be set from outside before the next round starts; this loop clears
			// it again.
			while(!NextStep) {
				yield return null;
			}

			NextStep = false;
			++n;
		}
	}
	
	IEnumerator LoadSingleObjectScene()
	{
		Application.LoadLevelAdditive("SingleObjectScene");
		while(Application.isLoadingLevel) {
			yield return null;
		}
	}
	
	void UnloadEmptyScene()
	{
		// Keeps this object, and its running coroutine, alive through the non-additive load.
		DontDestroyOnLoad(gameObject);
		Application.LoadLevel("EmptyScene"); // Loads a completely new scene - removing the old additive one in the process
		Resources.UnloadUnusedAssets();
		System.GC.Collect(); // Let's make sure the GC collects all garbage
	}
}
