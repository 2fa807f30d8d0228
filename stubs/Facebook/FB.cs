// Stands in for Facebook.Unity (the Facebook SDK for Unity, 2016): sign-in and the graph API.
// No network is reached. The stand-in holds one local account (an id, a name and its friends):
// FB.Init completes at once, LogInWithReadPermissions signs in as that account without a dialog,
// FB.API answers the graph queries the game sends from it ("/me" or a friend's id, with the fields
// id, first_name, picture and friends), LogOut signs out, and app invites answer cancelled.
// Every callback is called synchronously, before the call returns. With the device offline
// (Engine.online false) login and graph requests answer with an error. As the SDK keeps the
// sign-in on the device, the account stays signed in from one run to the next (FB.Init brings it
// back) until LogOut; the device's store here is the PlayerPrefs file, key "FacebookSdk.UserId".
//
// Stand-in only (not in the SDK), for the start's services file and for tests:
//   FB.SetAccount(string id, string name, IEnumerable<(string id, string name)> friends)
//     sets the account that signs in; friends may be null (none). Default: id "local-player",
//     name "Player", no friends.
// Engine.Reset brings back the default account, signed out and not initialized.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Facebook.Unity {

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult {
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult {
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult {
	}

	public interface IAppInviteResult : IResult {
	}

	public enum HttpMethod { GET }

	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; private set; }

		internal AccessToken(string userId) {
			UserId = userId;
		}
	}

	class Result : IGraphResult, ILoginResult, IAppInviteResult {
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	public static class FB {

		const string NoNetwork = "Network unavailable";
		const string SavedUserId = "FacebookSdk.UserId";

		static string accountId;
		static string accountName;
		static List<(string id, string name)> accountFriends;

		static FB() {
			Reset();
			Engine.AddResetHook(Reset);
		}

		public static void SetAccount(string id, string name, IEnumerable<(string id, string name)> friends) {
			accountId = id;
			accountName = name;
			accountFriends = friends == null ? new List<(string id, string name)>() : friends.ToList();
			AccessToken.CurrentAccessToken = null;
		}

		static void Reset() {
			IsInitialized = false;
			SetAccount("local-player", "Player", null);
		}

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn {
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity) {
			IsInitialized = true;
			if (PlayerPrefs.GetString(SavedUserId, "") == accountId) AccessToken.CurrentAccessToken = new AccessToken(accountId);
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() {
			CheckInit();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
			CheckInit();
			Result r = new Result();
			if (Engine.online) {
				AccessToken.CurrentAccessToken = new AccessToken(accountId);
				PlayerPrefs.SetString(SavedUserId, accountId);
			} else {
				r.Error = NoNetwork;
			}
			if (callback != null) callback(r);
		}

		public static void LogOut() {
			CheckInit();
			AccessToken.CurrentAccessToken = null;
			PlayerPrefs.DeleteKey(SavedUserId);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) {
			CheckInit();
			Result r = new Result();
			if (!Engine.online) {
				r.Error = NoNetwork;
			} else if (!IsLoggedIn) {
				r.Error = "An active access token must be used to query information about the current user.";
			} else {
				r.ResultDictionary = Answer(query, out string error);
				r.Error = error;
			}
			if (callback != null) callback(r);
		}

		public static class Mobile {
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback) {
				CheckInit();
				if (callback != null) callback(new Result { Cancelled = true });
			}
		}

		static void CheckInit() {
			if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
		}

		// "/who?fields=a,b.limit(n).fields(c,d),picture.width(w).height(h)"
		static Dictionary<string, object> Answer(string query, out string error) {
			error = null;
			string[] parts = query.TrimStart('/').Split(new[] { "?fields=" }, 2, StringSplitOptions.None);
			string who = parts[0];
			string fields = parts.Length > 1 ? parts[1] : "";
			if (who == "me" || who == accountId) {
				return Person(accountId, accountName, fields, true);
			}
			foreach (var f in accountFriends) {
				if (f.id == who) return Person(f.id, f.name, fields, false);
			}
			error = "(#803) Some of the aliases you requested do not exist: " + who;
			return null;
		}

		static Dictionary<string, object> Person(string id, string name, string fields, bool isAccount) {
			Dictionary<string, object> d = new Dictionary<string, object>();
			foreach (string field in SplitFields(fields)) {
				string key = field.Split('.', '(')[0];
				Dictionary<string, string> mods = new Dictionary<string, string>();
				foreach (Match m in Regex.Matches(field, @"\.(\w+)\(([^)]*)\)")) {
					mods[m.Groups[1].Value] = m.Groups[2].Value;
				}
				switch (key) {
				case "id":
					d["id"] = id;
					break;
				case "first_name":
					d["first_name"] = name.Split(' ')[0];
					break;
				case "picture":
					d["picture"] = new Dictionary<string, object> {
						{ "data", new Dictionary<string, object> {
							{ "url", "https://graph.example/" + id + "/picture?width=" + mods.GetValueOrDefault("width", "50") + "&height=" + mods.GetValueOrDefault("height", "50") } } } };
					break;
				case "friends":
					List<object> data = new List<object>();
					if (isAccount) {
						int limit = int.Parse(mods.GetValueOrDefault("limit", "25"));
						foreach (var f in accountFriends.Take(limit)) data.Add(Person(f.id, f.name, mods.GetValueOrDefault("fields", "id"), false));
					}
					d["friends"] = new Dictionary<string, object> { { "data", data } };
					break;
				}
			}
			return d;
		}

		// Splits "a,b.fields(c,d),e" at the commas outside brackets.
		static List<string> SplitFields(string fields) {
			List<string> list = new List<string>();
			int depth = 0, start = 0;
			for (int i = 0; i <= fields.Length; i++) {
				if (i == fields.Length || (fields[i] == ',' && depth == 0)) {
					if (i > start) list.Add(fields.Substring(start, i - start));
					start = i + 1;
				} else if (fields[i] == '(') depth++;
				else if (fields[i] == ')') depth--;
			}
			return list;
		}
	}
}
