/*
 * Forwards a tap on a tab to TabManager.SwitchTabs with this tab's index, but only when touch 0
 * has ended, no switch is running and the map is displayed.
 */
using UnityEngine;

public class TabController : MonoBehaviour {
	public int tabFunction;

	private TabManager tbM;
	private NumbersGameMain nG;
	
	void Start () {
		tbM = (TabManager) GameObject.FindObjectOfType (typeof (TabManager));
		nG = (NumbersGameMain) GameObject.FindObjectOfType (typeof (NumbersGameMain));
	}

	void OnTap() {
		Touch touchinfo = Input.GetTouch (0);
		if (touchinfo.phase == TouchPhase.Ended && !tbM.isSwitching && nG.mapDisplayed) {
			StartCoroutine (tbM.SwitchTabs (tabFunction));
		}
	}
}
