// The start: does the engine player's part and no more. It gives the sign-in and cloud database
// stand-ins their starting contents (--services FILE), builds the scene (Scene.Build), and then
// runs the touch device from standard input, one command a line (Device.Do): frames run only when
// a command says so (tap, drag, back, wait), 60 a second of real time (--fast: as fast as they
// can). End of input, "quit" or Application.Quit end it.
//
//   dotnet run --project player [--services FILE] [--fast]
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Facebook.Unity;
using FirebaseCSharp;
using UnityEngine;

public static class Program {

	public static int Main(string[] args){
		string services = null;
		Device.RealTime = true;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--services" && i + 1 < args.Length) services = args[++i];
			else if (args[i] == "--fast") Device.RealTime = false;
			else {
				Console.Error.WriteLine("usage: dotnet run --project player [--services FILE] [--fast]");
				return 2;
			}
		}
		if (services != null) {
			try {
				LoadServices(File.ReadAllText(services));
			} catch (Exception e) when (e is IOException || e is JsonException || e is InvalidOperationException || e is UnauthorizedAccessException) {
				Console.Error.WriteLine("player: services file " + services + ": " + e.Message);
				return 2;
			}
		}

		Scene.Build();

		string line;
		while ((line = Console.In.ReadLine()) != null) {
			if (!Device.Do(line, Console.Out, Console.Error)) break;
		}
		Console.Out.Flush();
		return 0;
	}

	/// <summary>
	/// The services file: {"account": {"id", "name", "friends": [{"id", "name"}, ...]},
	/// "database": {the cloud database's starting JSON tree}}. Both parts are optional.
	/// </summary>
	static void LoadServices(string json){
		using (JsonDocument doc = JsonDocument.Parse(json)) {
			JsonElement root = doc.RootElement;
			JsonElement account, database;
			if (root.TryGetProperty("account", out account)) {
				List<(string id, string name)> friends = new List<(string id, string name)>();
				JsonElement list;
				if (account.TryGetProperty("friends", out list)) {
					foreach (JsonElement f in list.EnumerateArray()) friends.Add((Text(f, "id", null), Text(f, "name", "")));
				}
				FB.SetAccount(Text(account, "id", "local-player"), Text(account, "name", "Player"), friends);
			}
			if (root.TryGetProperty("database", out database)) {
				Firebase.Seed(database.GetRawText());
			}
		}
	}

	// A string field (numbers are taken as their text, as ids often are).
	static string Text(JsonElement e, string name, string otherwise){
		JsonElement v;
		if (!e.TryGetProperty(name, out v)) return otherwise;
		return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
	}
}
