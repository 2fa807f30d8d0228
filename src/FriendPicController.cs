/*
 * Tapping a friend picture toggles all friend pictures on its level between a spread-out row and a
 * stacked cluster, using 0.25-second LeanTween moves and scales. Each picture in the group gets
 * its expanded flag set, so tapping any of them toggles the group back.
 */
using UnityEngine;

public class FriendPicController : MonoBehaviour {

	public bool expanded;
	public bool single;
	public int friendNum;
	public float myWidth;

	FriendsManager fM;
	WallManager wM;
	WorldCoords wC;
	PlayerStats pS;
	
	void Start ()
	{
		fM = (FriendsManager)FindObjectOfType(typeof(FriendsManager));
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));
	}
	
	void OnTap()
	{
		// Taps are ignored without a WallManager, for single pictures, when the wall cannot
		// scroll, or mid-tween, so animations never overlap.
		if ((WallManager)FindObjectOfType (typeof(WallManager)) == null)
			return;
		
		wM = (WallManager)FindObjectOfType(typeof(WallManager));
		if (single || !wM.canBeScrolled)
			return;
		
		if (LeanTween.isTweening (fM.friendDisplayObject [friendNum]))
			return;

		if (!expanded)
		{
			ExpandPicsOnLevel (fM.friendLevelReached [friendNum]);
		}
		else
		{
			ContractPicsOnLevel (fM.friendLevelReached [friendNum]);
		}
	}

	void ExpandPicsOnLevel(int level)
	{
		int numFBfriendsOnLevel = fM.NumFriendsOnLevel (level);

		float spacing = myWidth / 2;
		// With myWidth 2 and three friends, spacing is 1 and totalWidth is 3*2 + 2*1 = 8.
		float totalWidth = numFBfriendsOnLevel * myWidth + (numFBfriendsOnLevel - 1) * spacing;
		float xPos = wM.levelDisplayObject [level].transform.position.x;

		// The row centres on the level object, shifting inward with an extra myWidth margin if
		// either end passes a screen edge.
		if (xPos - totalWidth / 2 < wC.worldBottomLeft.x)
		{
			xPos = wC.worldBottomLeft.x + totalWidth / 2 + myWidth;
		}
		if (xPos + totalWidth / 2 > wC.worldTopRight.x)
		{
			xPos = wC.worldTopRight.x - totalWidth / 2 - myWidth;
		}
		Vector3 tempPos = new Vector3 ();
		tempPos.y = fM.friendDisplayObject [friendNum].transform.position.y;
		// In the example the first x is xPos - 4 + 1.2, and each later picture is 3 further right.
		tempPos.x = xPos - totalWidth / 2 + myWidth * 1.2f / 2;
		for (int i = 1; i < fM.numFBfriends; i++)
		{
			if (fM.friendLevelReached [i] == level)
			{
				// Depth drops by 2 while expanded and contraction adds 2 back.
				tempPos.z = fM.friendDisplayObject [i].transform.position.z - 2;
				LeanTween.move (fM.friendDisplayObject [i], tempPos, 0.25f).setEase (LeanTweenType.easeOutQuad);
				LeanTween.scale (fM.friendDisplayObject [i], new Vector3 (myWidth * 1.3f, myWidth * 1.3f, 1.0f), 0.25f);
				fM.friendDisplayObject [i].transform.FindChild ("Frame").GetComponent<FriendPicController> ().expanded = true;
				tempPos.x += myWidth + spacing;
			}
		}
	}

	void ContractPicsOnLevel(int level)
	{
		Vector3 tempPos = new Vector3 ();
		// Levels the player has reached get an extra half-width offset.
		if (level <= pS.levelReached)
		{
			tempPos.x = wM.levelDisplayObject [level].transform.position.x + myWidth / 2 - myWidth / 6;
		}
		else
		{
			tempPos.x = wM.levelDisplayObject [level].transform.position.x - myWidth / 6;
		}
		tempPos.y = fM.friendDisplayObject [friendNum].transform.position.y;
		
		int j = 0;
		for (int i = 1; i < fM.numFBfriends; i++)
		{
			if (fM.friendLevelReached [i] == level)
			{
				tempPos.z = fM.friendDisplayObject [i].transform.position.z + 2;
				// Only the second picture is nudged a third of myWidth; the rest stack at one x.
				if (j == 1)
				{
					LeanTween.move (fM.friendDisplayObject [i], new Vector3 (tempPos.x + myWidth / 3, tempPos.y, tempPos.z), 0.25f).setEase (LeanTweenType.easeOutQuad);
				}
				else
				{
					LeanTween.move (fM.friendDisplayObject [i], tempPos, 0.25f).setEase (LeanTweenType.easeOutQuad);
				}
				LeanTween.scale (fM.friendDisplayObject [i], new Vector3 (myWidth, myWidth, 1.0f), 0.25f);
				fM.friendDisplayObject [i].transform.FindChild ("Frame").GetComponent<FriendPicController> ().expanded = false;
				j++;
			}
		}
	}
}
