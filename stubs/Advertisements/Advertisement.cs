// Stands in for UnityEngine.Advertisements (Unity Ads, 2016: reward videos).
// No ad network is reached. A video is always ready; Show "plays" it for 30 frames (half a second
// of frames, counted whatever Time.timeScale is) and then reports ShowResult.Finished to the
// ShowOptions' resultCallback. A Show while a video is playing reports Failed at once.
// Engine.Reset stops a video that is playing, without calling its callback.
// isShowing (true while a video plays) is read by the tests, not by the scripts.
using System;

namespace UnityEngine.Advertisements {

	public enum ShowResult { Failed = 0, Skipped = 1, Finished = 2 }

	public class ShowOptions {
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement {

		const int PlayFrames = 30;

		static int framesLeft;
		static Action<ShowResult> playing;

		static Advertisement() {
			Engine.AddFrameHook(Tick);
			Engine.AddResetHook(() => { isShowing = false; playing = null; });
		}

		public static bool isShowing { get; private set; }

		public static bool IsReady(string placementId = null) {
			return true;
		}

		public static void Show(string placementId = null, ShowOptions showOptions = null) {
			Action<ShowResult> callback = showOptions != null ? showOptions.resultCallback : null;
			if (isShowing) {
				if (callback != null) callback(ShowResult.Failed);
				return;
			}
			isShowing = true;
			playing = callback;
			framesLeft = PlayFrames;
		}

		static void Tick() {
			if (!isShowing || --framesLeft > 0) return;
			Action<ShowResult> callback = playing;
			isShowing = false;
			playing = null;
			if (callback != null) callback(ShowResult.Finished);
		}
	}
}
