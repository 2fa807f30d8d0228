using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Starts the game through the player's scene table and plays it through the player's touch device,
// as the program does. Shared by the job tests.
public static class Play {

	/// <summary>
	/// A fresh start on a new PlayerPrefs file. seed may write the progress a job starts from
	/// (e.g. levelReached, seenIntro, tutorialDone) before the scene comes up; nothing that is
	/// bought is ever seeded.
	/// </summary>
	public static NumbersGameMain Start(Action seed = null){
		Engine.Reset();
		PlayerPrefs.UseFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		if (seed != null) seed();
		Scene.Build();
		return UnityEngine.Object.FindObjectOfType<NumbersGameMain>();
	}

	/// <summary>Progress of a player who has seen the intro and done the basic tutorial.</summary>
	public static void Reached(int levelReached){
		PlayerPrefsX.SetBool("seenIntro", true);
		bool[] done = new bool[50];
		done[0] = done[1] = true;
		PlayerPrefsX.SetBoolArray("tutorialDone", done);
		PlayerPrefs.SetInt("levelReached", levelReached);
		PlayerPrefs.SetString("localVersion", Application.version);
	}

	/// <summary>Starts at levelReached and taps PLAY, then waits for the level wall.</summary>
	public static NumbersGameMain ToWall(int levelReached){
		NumbersGameMain nG = Start(() => Reached(levelReached));
		Until(() => Shows("PLAY"), 10f);
		Do("tap ButtonWide(Clone)");
		Until(() => nG.state == "MapScreen", 20f);
		Engine.Run(2f);
		return nG;
	}

	/// <summary>One device command; fails the test if the program would stop.</summary>
	public static void Do(string command){
		Assert.True(Device.Do(command, TextWriter.Null, TextWriter.Null), command);
	}

	/// <summary>True when a visible text on the screen holds s.</summary>
	public static bool Shows(string s){
		return Device.Screen().Any(line => line.Contains("text \"") && line.Contains(s));
	}

	/// <summary>Runs frames until done holds, or fails after that much game time.</summary>
	public static void Until(Func<bool> done, float seconds){
		for (float t = 0f; !done(); t += 1f / 60f) {
			Assert.True(t < seconds, "timed out");
			Assert.Empty(Engine.exceptions);
			Engine.Frame();
		}
	}
}
