// Stand-in for Unity's engine: Resources.Load from the folder Resources/ next to the program (AppContext.BaseDirectory):
// `path` or `path.EXT` (case-insensitive); .prefab -> GameObject asset (the prefab reader below), .json/.txt ->
// TextAsset, .wav -> AudioClip, .png -> Sprite. Missing: null.
// Assets are cached: a prefab is read once and stays outside the scene (no callbacks, not found by Find);
// Instantiate makes the live copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, List<string>> s_Index;
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly string[] s_Order = { ".prefab", ".json", ".txt", ".wav", ".png" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			if (s_Index == null) BuildIndex();
			if (string.IsNullOrEmpty(path) || !s_Index.TryGetValue(path.Replace('\\', '/').TrimStart('/').ToLowerInvariant(), out List<string> files)) return null;
			foreach (string ext in s_Order)
				foreach (string file in files)
				{
					if (!file.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) continue;
					if (!s_Cache.TryGetValue(file, out Object asset)) s_Cache[file] = asset = Read(file, ext);
					if (asset != null && type.IsInstanceOfType(asset)) return asset;
				}
			return null;
		}

		static void BuildIndex()
		{
			s_Index = new Dictionary<string, List<string>>();
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (!Directory.Exists(root)) return;
			foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
			{
				string rel = Path.GetRelativePath(root, file).Replace('\\', '/').ToLowerInvariant();
				string ext = Path.GetExtension(rel);
				foreach (string key in new[] { rel, rel.Substring(0, rel.Length - ext.Length) })
				{
					if (!s_Index.TryGetValue(key, out List<string> list)) s_Index[key] = list = new List<string>();
					list.Add(file);
				}
			}
		}

		static Object Read(string file, string ext)
		{
			Object asset;
			switch (ext)
			{
				case ".prefab": return PrefabReader.Read(file);
				case ".json": case ".txt": asset = new TextAsset(File.ReadAllText(file)); break;
				case ".wav": asset = new AudioClip(); break;
				default: asset = new Sprite(); break;
			}
			asset.name = Path.GetFileNameWithoutExtension(file);
			return asset;
		}
	}

	// Prefab files: one line an object, children after their parent, in child order.
	//   # a comment                                  blank lines are ignored
	//   .                      Comp Comp(field=value, field=value)     the root (named after the file)
	//   pivot/btn_close                                                a path below the root; missing parents are made
	//   !pivot/panel           UIGrid(cellHeight=40)                   `!` before the path: the object starts inactive
	//   body   Animation(clips=Pop1:0.3|Close1:0.3)
	//   floor  BoxCollider(size=720/1280/1) pos=0/0/10                 pos: the local position
	// A component is a type name (game types, NGUI types, UnityEngine types), optionally with fields or properties in
	// brackets, separated by commas or spaces; a line may name a path again to add more. Values: numbers, words
	// (strings, enum names), x/y/z vectors (Vector3), `|` between list items, Name:length for an AnimationClip, and a
	// Resources path for a GameObject or asset field (e.g. PrefabInstance(_prefab=Prefab/UI/UI_CoolTime)).
	// Components are added without Awake/OnEnable (the asset is outside the scene); Instantiate's copy runs them.
	internal static class PrefabReader
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		static string s_Where;

		public static GameObject Read(string file)
		{
			var root = new GameObject(Path.GetFileNameWithoutExtension(file), true, false);
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i < lines.Length; i++)
			{
				s_Where = file + ":" + (i + 1);
				string line = lines[i];
				int hash = line.IndexOf('#');
				if (hash >= 0) line = line.Substring(0, hash);
				line = line.Trim();
				if (line.Length == 0) continue;
				bool inactive = line[0] == '!';
				if (inactive) line = line.Substring(1).TrimStart();
				int end = 0;
				while (end < line.Length && !char.IsWhiteSpace(line[end])) end++;
				GameObject go = Ensure(root, line.Substring(0, end));
				if (inactive) go.m_ActiveSelf = false;
				try { ReadComponents(go, line.Substring(end)); }
				catch (Exception e) { Debug.LogError(s_Where + ": " + e.Message); }
			}
			return root;
		}

		static GameObject Ensure(GameObject root, string path)
		{
			Transform t = root.transform;
			foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				if (part == ".") continue;
				Transform next = t.Find(part);
				if (next == null)
				{
					next = new GameObject(part, true, false).transform;
					next.AttachRaw(t);
				}
				t = next;
			}
			return t.gameObject;
		}

		static void ReadComponents(GameObject go, string s)
		{
			int i = 0;
			while (true)
			{
				while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
				if (i >= s.Length) return;
				int start = i;
				while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.' || s[i] == '+')) i++;
				string name = s.Substring(start, i - start);
				if (i < s.Length && s[i] == '=')
				{
					string value = Token(s, ref i, true);
					Set(go.transform, name == "pos" ? "localPosition" : name, value);
					continue;
				}
				Type type = FindType(name);
				if (type == null) throw new Exception("unknown component type '" + name + "'");
				Component c = go.AddComponent(type);
				if (i < s.Length && s[i] == '(')
				{
					int close = s.IndexOf(')', i);
					if (close < 0) close = s.Length;
					string inner = s.Substring(i + 1, close - i - 1);
					i = close + 1;
					for (int j = 0; ;)
					{
						while (j < inner.Length && (char.IsWhiteSpace(inner[j]) || inner[j] == ',')) j++;
						if (j >= inner.Length) break;
						int eq = inner.IndexOf('=', j);
						if (eq < 0) throw new Exception("expected field=value in " + name + "(" + inner + ")");
						string field = inner.Substring(j, eq - j).Trim();
						j = eq;
						Set(c, field, Token(inner, ref j, false));
					}
				}
				else if (i < s.Length && !char.IsWhiteSpace(s[i])) throw new Exception("unexpected '" + s[i] + "' after " + name);
			}
		}

		// the value after '=' at s[i]: up to whitespace (or ',' inside brackets)
		static string Token(string s, ref int i, bool outside)
		{
			int start = ++i;
			while (i < s.Length && !char.IsWhiteSpace(s[i]) && (outside || s[i] != ',')) i++;
			return s.Substring(start, i - start);
		}

		static Type FindType(string name)
		{
			if (s_Types.TryGetValue(name, out Type found)) return found;
			try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (string full in new[] { name, "UnityEngine." + name })
				{
					Type t = asm.GetType(full);
					if (t != null && typeof(Component).IsAssignableFrom(t)) return s_Types[name] = t;
				}
			return null;
		}

		static void Set(object target, string name, string value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
				PropertyInfo p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
			}
			throw new Exception(target.GetType().Name + " has no field '" + name + "'");
		}

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static object Convert(string s, Type type)
		{
			if (type == typeof(string)) return s;
			if (type.IsEnum) return Enum.Parse(type, s, true);
			if (type.IsPrimitive) return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
			string[] p = s.Split('/');
			if (type == typeof(Vector3)) return new Vector3(F(p[0]), F(p[1]), F(p[2]));
			Type element = Serial.ElementType(type);
			if (element != null)
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (string item in s.Split('|')) list.Add(Convert(item, element));
				return list;
			}
			if (type == typeof(AnimationClip))
			{
				string[] c = s.Split(':');
				return new AnimationClip { name = c[0], length = F(c[1]) };
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object asset = Resources.Load(s, type);
				if (asset == null) throw new Exception("no resource '" + s + "' for a " + type.Name);
				return asset;
			}
			throw new Exception("cannot read a " + type.Name + " from '" + s + "'");
		}
	}
}
