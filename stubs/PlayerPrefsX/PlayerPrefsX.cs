// Stands in for PlayerPrefsX, the helper the game's scripts call to keep bools and int, bool and
// string arrays in PlayerPrefs (global static class). Only the members the scripts use.
// A bool is kept as the int 1 or 0; an array as one string: ints and bools as "1,0,5", strings
// as their count then each string escaped ("2|a%7Cb|c").
// A getter gives back the stored array at its stored length (PowerOpManager relies on that to
// find arrays saved by an older version), and when nothing is stored an array of the requested
// size (none if the size is below 0) filled with the default.
using System;
using UnityEngine;

public static class PlayerPrefsX {
	const string Missing = "\u0001missing";

	public static void SetBool(string key, bool value){ PlayerPrefs.SetInt(key, value ? 1 : 0); }
	public static bool GetBool(string key, bool defaultValue){
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	public static void SetIntArray(string key, int[] values){
		PlayerPrefs.SetString(key, string.Join(",", values));
	}
	public static int[] GetIntArray(string key, int defaultValue, int defaultSize){
		string[] parts = Parts(key);
		if (parts != null) {
			int[] stored = new int[parts.Length];
			bool ok = true;
			for (int i = 0; i < parts.Length && ok; i++) ok = int.TryParse(parts[i], out stored[i]);
			if (ok) return stored;
		}
		int[] r = new int[Math.Max(0, defaultSize)];
		for (int i = 0; i < r.Length; i++) r[i] = defaultValue;
		return r;
	}

	public static void SetBoolArray(string key, bool[] values){
		string[] parts = new string[values.Length];
		for (int i = 0; i < values.Length; i++) parts[i] = values[i] ? "1" : "0";
		PlayerPrefs.SetString(key, string.Join(",", parts));
	}
	public static bool[] GetBoolArray(string key, bool defaultValue, int defaultSize){
		string[] parts = Parts(key);
		if (parts != null) {
			bool[] stored = new bool[parts.Length];
			bool ok = true;
			for (int i = 0; i < parts.Length && ok; i++) {
				ok = parts[i] == "1" || parts[i] == "0";
				stored[i] = parts[i] == "1";
			}
			if (ok) return stored;
		}
		bool[] r = new bool[Math.Max(0, defaultSize)];
		for (int i = 0; i < r.Length; i++) r[i] = defaultValue;
		return r;
	}

	public static void SetStringArray(string key, string[] values){
		string s = values.Length.ToString();
		foreach (string v in values) s += "|" + Uri.EscapeDataString(v ?? "");
		PlayerPrefs.SetString(key, s);
	}
	public static string[] GetStringArray(string key, string defaultValue, int defaultSize){
		string s = PlayerPrefs.GetString(key, Missing);
		if (s != Missing) {
			string[] parts = s.Split('|');
			int n;
			if (int.TryParse(parts[0], out n) && n == parts.Length - 1) {
				string[] stored = new string[n];
				for (int i = 0; i < n; i++) stored[i] = Uri.UnescapeDataString(parts[i + 1]);
				return stored;
			}
		}
		string[] r = new string[Math.Max(0, defaultSize)];
		for (int i = 0; i < r.Length; i++) r[i] = defaultValue;
		return r;
	}

	// The comma-separated parts stored under the key, none for an empty array, null if nothing is stored.
	static string[] Parts(string key){
		string s = PlayerPrefs.GetString(key, Missing);
		if (s == Missing) return null;
		return s.Length == 0 ? new string[0] : s.Split(',');
	}
}
