// Part of the stand-in for the Unity engine: WWW, standing for the device's network (no network is reached; Engine.online decides).

namespace UnityEngine {

	public class WWW {
		readonly int doneFrame;
		readonly bool wasOnline;

		public WWW(string url){
			wasOnline = Engine.online;
			doneFrame = Engine.frameCount + 1;
		}

		// Completes after a frame.
		public bool isDone { get { return Engine.frameCount >= doneFrame; } }
		public string error {
			get {
				if (!isDone) return null;
				return wasOnline ? null : "Could not resolve host: no network";
			}
		}
		public Texture2D texture { get { return new Texture2D(); } }
	}
}
