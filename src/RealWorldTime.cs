using UnityEngine;

/// <summary>
/// Says whether the device clock can be trusted for challenge and diploma times.
/// validationState: 0 validated, 1 device date/time wrong, 2 could not validate (no internet).
/// Callers only call ValidateDateTime while the state is not 0 (and on title screen and resume),
/// then read the state straight away, so the check gives its answer at once and nothing runs per
/// frame.
/// No time server answers this build, so the clock is checked against the latest time already
/// validated: a clock behind it has been turned back. Validating needs the device online, as the
/// game tells the player.
/// </summary>
public static class RealWorldTime {
	const int Validated = 0;
	const int WrongDateTime = 1;
	const int NoInternet = 2;

	// Not validated until the first check
	public static int validationState = NoInternet;

	// How far the clock may fall back (the device correcting itself) before it counts as turned back
	const double AllowedDriftMinutes = 10;

	public static bool ValidateDateTime() {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			validationState = NoInternet;
			return false;
		}

		// UTC so that travel and summer time don't move it
		long now = System.DateTime.UtcNow.Ticks;
		long lastValidated;
		long.TryParse(PlayerPrefs.GetString("lastValidatedTime", "0"), out lastValidated);
		if (now < lastValidated - System.TimeSpan.FromMinutes(AllowedDriftMinutes).Ticks) {
			validationState = WrongDateTime;
			return false;
		}

		if (now > lastValidated) {
			PlayerPrefs.SetString("lastValidatedTime", now.ToString());
		}
		validationState = Validated;
		return true;
	}
}
