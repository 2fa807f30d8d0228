using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Reward videos. DeliverRewardVideo starts one and returns at once; callers wait while
/// rewardVideoState is 1 and then read rewardVideoResult (the ad service's ShowResult: 0 failed,
/// 1 skipped, 2 watched in full).
/// </summary>
public class AdManager : MonoBehaviour {
	const string RewardPlacement = "rewardedVideo";

	public int rewardVideoState;		// 1 while a video is playing, 0 otherwise
	public int rewardVideoResult;		// How the last video ended

	public void DeliverRewardVideo() {
		// Clear the last result so a caller never reads an old one
		rewardVideoResult = (int)ShowResult.Failed;

		// No video to show - nothing plays and the result stays a failure
		if (!Advertisement.IsReady(RewardPlacement)) {
			rewardVideoState = 0;
			return;
		}

		rewardVideoState = 1;
		ShowOptions options = new ShowOptions();
		options.resultCallback = RewardVideoFinished;
		Advertisement.Show(RewardPlacement, options);
	}

	void RewardVideoFinished(ShowResult result) {
		rewardVideoResult = (int)result;
		rewardVideoState = 0;
	}
}
