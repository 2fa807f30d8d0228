// Stands in for PlayerPrefsX, the helper the game's scripts call to keep bools and int, bool and
// string arrays in PlayerPrefs (global static class). Only the members the scripts use.
// A bool is kept as the int 1 or 0; an array as one string: ints and bools as "1,0,5", strings
// as their count then each string escaped ("2|a%7Cb|c").
// A getter gives back the stored array at its stored length (PowerOpManager relies on that to
// find arrays saved by an older version), and when nothing is stored an array of the requested
// size (none if the size is below 0) filled with the default.
using System;
using System.Linq;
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
		return Stored<int>(key, int.TryParse) ?? Filled(defaultValue, defaultSize);
	}

	public static void SetBoolArray(string key, bool[] values){
		PlayerPrefs.SetString(key, string.Join(",", values.Select(v => v ? "1" : "0")));
	}
	public static bool[] GetBoolArray(string key, bool defaultValue, int defaultSize){
		return Stored(key, (string part, out bool b) => { b = part == "1"; return b || part == "0"; }) ?? Filled(defaultValue, defaultSize);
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
			if (int.TryParse(parts[0], out n) && n == parts.Length - 1) return parts.Skip(1).Select(p => Uri.UnescapeDataString(p)).ToArray();
		}
		return Filled(defaultValue, defaultSize);
	}

	delegate bool Parse<T>(string part, out T value);

	// The comma-separated array stored under the key (none for an empty one), null if nothing is
	// stored or a part does not read.
	static T[] Stored<T>(string key, Parse<T> parse){
		string s = PlayerPrefs.GetString(key, Missing);
		if (s == Missing) return null;
		string[] parts = s.Length == 0 ? new string[0] : s.Split(',');
		T[] stored = new T[parts.Length];
		for (int i = 0; i < parts.Length; i++)
			if (!parse(parts[i], out stored[i])) return null;
		return stored;
	}

	// An array of the requested size (none if the size is below 0) filled with the default.
	static T[] Filled<T>(T value, int size){ return Enumerable.Repeat(value, Math.Max(0, size)).ToArray(); }
}
