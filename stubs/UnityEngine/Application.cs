// Part of the stand-in for the Unity engine: Application, scenes, Time, Screen, Random, Debug, SystemInfo.
using System;
using System.IO;

namespace UnityEngine {

	public enum RuntimePlatform { OSXPlayer, IPhonePlayer, Android, WebGLPlayer }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application {
		public static string version { get { return "1.0"; } }
		public static string bundleIdentifier { get { return "com.example.numbers"; } }
		/// <summary>
		/// Always Android in this stub, whatever it runs on, unlike Unity, which reports the
		/// running platform.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool isLoadingLevel { get { return false; } }

		public static NetworkReachability internetReachability {
			get { return Engine.online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		public static string temporaryCachePath {
			get {
				string p = Path.Combine(Path.GetTempPath(), "numbers-cache");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		// No browser or store here: the URL is only logged.
		public static void OpenURL(string url){ Debug.Log("OpenURL " + url); }
		public static void Quit(){ Engine.quitRequested = true; }

		public static void LoadLevelAdditive(string name){ Engine.LoadScene(name); }
		public static void LoadLevel(string name){
			// everything goes but DontDestroyOnLoad objects
			foreach (GameObject g in Engine.objects.ToArray())
				if (!g.destroyed && !g.keep && g.transform.parentRaw == null && !g.template) Object.Destroy(g);
			Engine.activeScene = name;
			Engine.LoadScene(name);
		}
	}

	public static class Time {
		internal const double Step = 1.0 / 60.0;
		internal static double timeD;
		static float scale = 1f;

		public static float time { get { return (float)timeD; } }
		/// <summary>
		/// Unity measures each frame; here a frame always lasts a sixtieth of a second times
		/// timeScale, so timeScale 0.5 gives 1/120.
		/// </summary>
		public static float deltaTime { get { return (float)(Step * scale); } }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }

		internal static void Advance(){ timeD += Step * scale; }
		internal static void Clear(){ timeD = 0; scale = 1f; }
	}

	public static class Screen {
		/// <summary>
		/// Fixed at 640 by 1136 here, unlike Unity, which gives the display's size.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	public static class SystemInfo {
		public static string deviceModel { get { return "Stand-in Phone"; } }
	}

	public static class Random {
		static System.Random rng = new System.Random();
		public static void InitState(int seed){ rng = new System.Random(seed); }
		// max exclusive
		public static int Range(int min, int max){ return max <= min ? min : rng.Next(min, max); }
		// max inclusive
		public static float Range(float min, float max){ return min + (float)rng.NextDouble() * (max - min); }
	}

	// Writes to standard error, so that standard output stays the player's screen.
	public static class Debug {
		public static void Log(object message){ Console.Error.WriteLine(message == null ? "Null" : message.ToString()); }
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		public static void UnloadScene(string sceneName){ Engine.UnloadScene(sceneName); }
	}
}

// Namespaces that src names in a using directive but takes nothing from.
namespace UnityEngine.UI {
	public abstract class Graphic : Component { }
}
namespace UnityEngine.SocialPlatforms {
	public interface ISocialPlatform { }
}
