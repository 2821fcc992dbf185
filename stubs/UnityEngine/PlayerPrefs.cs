// Stand-in for Unity's engine: PlayerPrefs, kept in a JSON file: the environment variable PLAYERPREFS_PATH, else
// PlayerPrefs.json in the working folder. Every change is written through at once, so a killed process keeps it.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string s_Path;
		static JObject s_Data;

		static JObject Data
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json");
				if (path != s_Path)
				{
					s_Path = path;
					s_Data = new JObject();
					try { if (File.Exists(path)) s_Data = JObject.Parse(File.ReadAllText(path)); }
					catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message); }
				}
				return s_Data;
			}
		}

		static JValue Get(string key, JTokenType a, JTokenType b)
		{
			JValue v = Data[key] as JValue;
			return v != null && (v.Type == a || v.Type == b) ? v : null;
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			JValue v = Get(key, JTokenType.Integer, JTokenType.Integer);
			return v == null ? defaultValue : (int)v;
		}
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			JValue v = Get(key, JTokenType.Float, JTokenType.Integer);
			return v == null ? defaultValue : (float)v;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			JValue v = Get(key, JTokenType.String, JTokenType.String);
			return v == null ? defaultValue : (string)v;
		}

		public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
		public static void SetFloat(string key, float value) { Set(key, new JValue((double)value)); }
		public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }
		public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
		public static void DeleteAll() { Data.RemoveAll(); Save(); }

		static void Set(string key, JValue value)
		{
			Data[key] = value;
			// Unlike Unity, which keeps changes in memory until Save or a normal quit, every set
			// or delete here writes the whole file at once.
			Save();
		}

		public static void Save()
		{
			JObject data = Data;
			try
			{
				string dir = Path.GetDirectoryName(Path.GetFullPath(s_Path));
				Directory.CreateDirectory(dir);
				string tmp = s_Path + ".tmp";
				File.WriteAllText(tmp, data.ToString());
				File.Move(tmp, s_Path, true);
			}
			catch (Exception e) { Debug.LogError("PlayerPrefs: cannot write " + s_Path + ": " + e.Message); }
		}
	}
}
