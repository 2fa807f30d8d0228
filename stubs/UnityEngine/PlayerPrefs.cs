// Part of the stand-in for the Unity engine: PlayerPrefs kept in a plain text file (env PLAYERPREFS_FILE, default playerprefs.txt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {

	// File format, one key a line: <type letter> TAB <escaped key> TAB <escaped value>, type i or s.
	public static class PlayerPrefs {
		static string file;
		static Dictionary<string, object> values;

		// Stand-in only: switches to that file and loads it (fresh if missing).
		public static void UseFile(string path){
			file = path;
			values = new Dictionary<string, object>();
			if (File.Exists(path)) Load();
		}

		static Dictionary<string, object> Values {
			get {
				if (values == null) {
					string env = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
					UseFile(string.IsNullOrEmpty(env) ? "playerprefs.txt" : env);
				}
				return values;
			}
		}

		/// <summary>
		/// Each set and each delete rewrites the whole file at once, unlike Unity, which writes
		/// prefs to disk only on PlayerPrefs.Save or when the application quits.
		/// </summary>
		public static void SetInt(string key, int value){ Values[key] = value; Save(); }
		public static void SetString(string key, string value){ Values[key] = value ?? ""; Save(); }

		public static int GetInt(string key){ return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue){
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}
		public static string GetString(string key){ return GetString(key, ""); }
		public static string GetString(string key, string defaultValue){
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void DeleteKey(string key){ Values.Remove(key); Save(); }

		static void Save(){
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in Values) {
				string type = kv.Value is int ? "i" : "s";
				string val = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(file));
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(file, sb.ToString());
		}

		static void Load(){
			foreach (string line in File.ReadAllLines(file)) {
				string[] p = line.Split('\t');
				if (p.Length != 3) continue;
				string key = Unescape(p[1]), val = Unescape(p[2]);
				if (p[0] == "i") {
					int i;
					if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
				} else {
					values[key] = val;
				}
			}
		}

		static string Escape(string s){ return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s){
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				} else sb.Append(s[i]);
			}
			return sb.ToString();
		}
	}
}
