// Stands in for FirebaseCSharp, the REST client the game uses for its cloud database (Firebase).
// No host is ever contacted: every Firebase object addresses a node of one in-memory JSON tree that
// all instances share, whatever host and credential they were made with. FullKey is the node's
// path ("Economy/SectionCoins/Version"; "" for the root). GetValue and SetValue read and write the
// node and raise their success or failure event before they return; a snapshot's RawJson is the
// node as JSON, "null" where nothing is stored. As in the real database, null values and empty
// objects are not stored, and writing null deletes. With the device offline (Engine.online false)
// both fail with a FirebaseError (Status 0, no answer).
//
// Stand-in only (not in the client), for the start's services file and for tests:
//   Firebase.Seed(string json)        replaces the whole tree with the given JSON.
//   Firebase.Peek(string path)        the node at "a/b/c" as JSON ("null" if nothing is there).
// Engine.Reset empties the tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace FirebaseCSharp {

	public class Firebase {

		static JsonNode root;

		readonly string[] path;
		int answers;	// events raised so far, for ToCoroutine

		public event Action<Firebase, DataSnapshot> OnFetchSuccess;
		public event Action<Firebase, FirebaseError> OnFetchFailed;
		public event Action<Firebase, DataSnapshot> OnUpdateSuccess;
		public event Action<Firebase, FirebaseError> OnUpdateFailed;

		static Firebase() {
			Engine.AddResetHook(Reset);
		}

		Firebase(string[] path) {
			this.path = path;
		}

		public string FullKey {
			get { return string.Join("/", path); }
		}

		public static Firebase CreateNew(string host, string credential = "") {
			return new Firebase(new string[0]);
		}

		public Firebase Child(string key) {
			string[] more = (key ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
			return new Firebase(path.Concat(more).ToArray());
		}

		public void GetValue(string param = "") {
			Answer(() => Find(path), OnFetchSuccess, OnFetchFailed);
		}

		public void SetValue(object val, string param = "") {
			Answer(() => {
				JsonNode node = Prune(val == null ? null : JsonSerializer.SerializeToNode(val, val.GetType()));
				Store(node);
				return node;
			}, OnUpdateSuccess, OnUpdateFailed);
		}

		// Online, does the work and raises success with the node it gives; offline, raises failure.
		void Answer(Func<JsonNode> work, Action<Firebase, DataSnapshot> success, Action<Firebase, FirebaseError> failed) {
			if (!Engine.online) {
				answers++;
				if (failed != null) failed(this, new FirebaseError((HttpStatusCode)0, "No network connection"));
				return;
			}
			JsonNode node = work();
			answers++;
			if (success != null) success(this, new DataSnapshot(Json(node)));
		}

		// Performs the call, then waits until this node has raised one of its events.
		public static IEnumerator ToCoroutine(Action<string> action, string param = "") {
			return Answered(action.Target as Firebase, () => action(param));
		}

		public static IEnumerator ToCoroutine(Action<object, string> action, object obj, string param = "") {
			return Answered(action.Target as Firebase, () => action(obj, param));
		}

		static IEnumerator Answered(Firebase f, Action call) {
			int before = f != null ? f.answers : 0;
			call();
			while (f != null && f.answers == before) yield return null;
		}

		public static void Seed(string json) {
			root = Prune(JsonNode.Parse(json));
		}

		public static string Peek(string path) {
			return Json(Find((path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries)));
		}

		static void Reset() {
			root = null;
		}

		static string Json(JsonNode node) {
			return node == null ? "null" : node.ToJsonString();
		}

		static JsonNode Find(string[] keys) {
			JsonNode node = root;
			foreach (string key in keys) {
				if (node is JsonObject o) {
					o.TryGetPropertyValue(key, out node);
				} else if (node is JsonArray a && int.TryParse(key, out int i) && i >= 0 && i < a.Count) {
					node = a[i];
				} else {
					return null;
				}
			}
			return node;
		}

		// Puts node (null = delete) at this object's path, making the objects on the way, and
		// removes the objects that a delete leaves empty.
		void Store(JsonNode node) {
			if (path.Length == 0) {
				root = node;
				return;
			}
			if (node == null && Find(path) == null) return;
			if (!(root is JsonObject)) root = AsObject(root);
			JsonObject parent = (JsonObject)root;
			List<JsonObject> chain = new List<JsonObject> { parent };
			for (int i = 0; i < path.Length - 1; i++) {
				parent.TryGetPropertyValue(path[i], out JsonNode next);
				if (!(next is JsonObject)) {
					next = AsObject(next);
					parent[path[i]] = next;
				}
				parent = (JsonObject)next;
				chain.Add(parent);
			}
			if (node != null) {
				parent[path[path.Length - 1]] = node;
				return;
			}
			parent.Remove(path[path.Length - 1]);
			for (int i = chain.Count - 1; i > 0 && chain[i].Count == 0; i--) {
				chain[i - 1].Remove(path[i - 1]);
			}
			if (((JsonObject)root).Count == 0) root = null;
		}

		// An array under a path that is written into becomes an object keyed "0", "1", ... as the
		// database stores arrays; anything else there is replaced.
		static JsonObject AsObject(JsonNode node) {
			JsonObject o = new JsonObject();
			if (node is JsonArray a) {
				for (int i = 0; i < a.Count; i++) {
					if (a[i] != null) o[i.ToString()] = a[i].DeepClone();
				}
			}
			return o;
		}

		// Drops nulls and empty objects and arrays, as the database does not store them.
		static JsonNode Prune(JsonNode node) {
			if (node is JsonObject o) {
				JsonObject r = new JsonObject();
				foreach (var kv in o) {
					JsonNode v = Prune(kv.Value);
					if (v != null) r[kv.Key] = v;
				}
				return r.Count == 0 ? null : r;
			}
			if (node is JsonArray a) {
				JsonArray r = new JsonArray();
				foreach (JsonNode item in a) {
					r.Add(Prune(item));
				}
				return r.All(x => x == null) ? null : r;
			}
			if (node is JsonValue v2 && v2.GetValueKind() == JsonValueKind.Null) return null;
			return node == null ? null : node.DeepClone();
		}
	}

	public class DataSnapshot {

		public string RawJson { get; private set; }

		internal DataSnapshot(string rawJson) {
			RawJson = rawJson;
		}

		// Objects come as Dictionary<string, object>, arrays as List<object>, whole numbers as long,
		// other numbers as double (the scripts ask for objects).
		public T Value<T>() {
			using (JsonDocument doc = JsonDocument.Parse(RawJson)) {
				return (T)Plain(doc.RootElement);
			}
		}

		static object Plain(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Plain(p.Value);
				return d;
			case JsonValueKind.Array:
				return e.EnumerateArray().Select(Plain).ToList();
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				if (e.TryGetInt64(out long l)) return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}

	public class FirebaseError : Exception {

		public HttpStatusCode Status { get; private set; }

		public FirebaseError(HttpStatusCode status, string message) : base(message) {
			Status = status;
		}
	}
}
