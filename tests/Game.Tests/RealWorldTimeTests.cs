using System;
using System.IO;
using UnityEngine;
using Xunit;

public class RealWorldTimeTests {

	[Theory]
	[InlineData(false, -1, 2)]		// offline: can't validate
	[InlineData(true, -1, 0)]		// online, clock after the last validated time
	[InlineData(true, 1, 1)]		// online, clock a day behind the last validated time: turned back
	public void StateComesFromTheNetworkAndTheClock(bool online, int lastValidatedDaysFromNow, int state) {
		Engine.Reset();
		PlayerPrefs.UseFile(Path.Combine(Path.GetTempPath(), "realworldtime-" + Guid.NewGuid().ToString("N") + ".txt"));
		PlayerPrefs.SetString("lastValidatedTime", DateTime.UtcNow.AddDays(lastValidatedDaysFromNow).Ticks.ToString());
		Engine.online = online;

		Assert.Equal(state == 0, RealWorldTime.ValidateDateTime());
		Assert.Equal(state, RealWorldTime.validationState);
	}
}
