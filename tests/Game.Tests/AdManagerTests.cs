using UnityEngine;
using Xunit;

public class AdManagerTests {

	static AdManager Load() {
		Engine.Reset();
		return new GameObject("Ads").AddComponent<AdManager>();
	}

	[Fact]
	public void StateIsOneWhileTheVideoPlaysThenTheResultSaysWatched() {
		AdManager aM = Load();
		aM.rewardVideoResult = 2;			// left from an earlier video

		aM.DeliverRewardVideo();
		Assert.Equal(1, aM.rewardVideoState);
		Assert.NotEqual(2, aM.rewardVideoResult);

		for (int i = 0; i < 600 && aM.rewardVideoState == 1; i++) Engine.Frame();
		Assert.Equal(0, aM.rewardVideoState);
		Assert.Equal(2, aM.rewardVideoResult);
	}

	[Fact]
	public void AVideoTheServiceCannotPlayEndsAtOnceUnwatched() {
		AdManager aM = Load();
		aM.DeliverRewardVideo();

		// The ad service is still playing the first video, so this one fails straight away
		AdManager second = new GameObject("Ads2").AddComponent<AdManager>();
		second.DeliverRewardVideo();
		Assert.NotEqual(1, second.rewardVideoState);
		Assert.Equal(0, second.rewardVideoResult);
	}
}
