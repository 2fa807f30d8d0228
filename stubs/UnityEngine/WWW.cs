// Part of the stand-in for the Unity engine: WWW, standing for the device's network (no network is reached; Engine.online decides).
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class WWW : IDisposable {
		readonly int doneFrame;
		readonly bool wasOnline;

		public WWW(string url){
			this.url = url;
			wasOnline = Engine.online;
			doneFrame = Engine.frameCount + 1;
		}
		public WWW(string url, byte[] postData) : this(url) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

		public string url { get; private set; }
		// Completes after a frame.
		public bool isDone { get { return Engine.frameCount >= doneFrame; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error {
			get {
				if (!isDone) return null;
				return wasOnline ? null : "Could not resolve host: no network";
			}
		}
		public string text { get { return isDone && wasOnline ? "" : ""; } }
		public byte[] bytes { get { return new byte[0]; } }
		public Texture2D texture { get { return new Texture2D(1, 1); } }
		public void Dispose(){ }
	}
}
