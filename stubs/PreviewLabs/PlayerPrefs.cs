// Stand-in for PreviewLabs.PlayerPrefs (outside code): a key-value store kept in one file under
// Application.persistentDataPath, loaded by Init and written by Flush. With encryption on, the file is
// encoded (XOR-ed bytes in base64); a file that cannot be read back makes Init throw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace PreviewLabs {
	public static class PlayerPrefs {
		static readonly Dictionary<string, object> store = new Dictionary<string, object>();
		static bool encrypted;
		static readonly byte[] xorKey = Encoding.UTF8.GetBytes("stand-in-prefs");

		static PlayerPrefs() {
			// A reset stands for a new launch: what was not flushed is gone.
			PlayerLoop.onReset += () => store.Clear();
		}

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "plprefs.txt"); } }

		public static void EnableEncryption(bool enabled) {
			encrypted = enabled;
		}

		/// <summary>Loads the file; a missing file is an empty store, a corrupt one throws.</summary>
		public static void Init() {
			store.Clear();
			if (!File.Exists(FilePath)) return;
			string text = File.ReadAllText(FilePath);
			if (encrypted) text = Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));
			foreach (var line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
				var p = line.Split('\t');
				if (p.Length != 3 || (p[0] != "i" && p[0] != "s")) throw new FormatException("PreviewLabs.PlayerPrefs: corrupt line: " + line);
				string key = Uri.UnescapeDataString(p[1]);
				store[key] = p[0] == "i" ? (object)int.Parse(p[2], CultureInfo.InvariantCulture) : Uri.UnescapeDataString(p[2]);
			}
		}

		public static void Flush() {
			var sb = new StringBuilder();
			foreach (var kv in store) {
				sb.Append(kv.Value is int ? "i" : "s").Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t');
				sb.Append(kv.Value is int ? ((int)kv.Value).ToString(CultureInfo.InvariantCulture) : Uri.EscapeDataString((string)kv.Value)).Append('\n');
			}
			string text = sb.ToString();
			if (encrypted) text = Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
			File.WriteAllText(FilePath, text);
		}

		public static void DeleteAll() {
			store.Clear();
		}

		public static bool HasKey(string key) {
			return store.ContainsKey(key);
		}
		public static int GetInt(string key, int defaultValue = 0) {
			object v;
			return store.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "") {
			object v;
			return store.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}
		public static void SetInt(string key, int value) {
			store[key] = value;
		}
		public static void SetString(string key, string value) {
			store[key] = value;
		}

		static byte[] Xor(byte[] data) {
			for (int i = 0; i < data.Length; i++) data[i] ^= xorKey[i % xorKey.Length];
			return data;
		}
	}
}
