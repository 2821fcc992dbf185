/*
 * Helpers for the game's scripts: child lookup by path and the components on it, random numbers
 * and shuffling, time and curve maths, and access to fields by name through reflection.
 * GetComponent, AddComponent and GetOrAddComponent all resolve their path through Find; only
 * AddComponent logs a missing path. SetFieldValue turns text into the field's own type, so string
 * data can fill fields of simple types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

// General helpers: child lookup by path, components, random, reflection, math.
public static class util
{
	// far off every camera: where pooled objects wait
	private static readonly Vector3 ANDROMEDA = new Vector3(100000f, 100000f, 0f);

	// the child at path ("a/b/c"); a null or empty path means go itself
	public static GameObject Find(GameObject go, string path)
	{
		if (go == null)
			return null;
		if (string.IsNullOrEmpty(path))
			return go;

		Transform tr = go.transform.Find(path);
		return tr == null ? null : tr.gameObject;
	}

	public static T GetComponent<T>(GameObject go, string path = null) where T : Component
	{
		GameObject goFound = Find(go, path);
		return goFound == null ? null : goFound.GetComponent<T>();
	}

	public static T AddComponent<T>(GameObject go, string path) where T : Component
	{
		GameObject goFound = Find(go, path);
		if (goFound == null)
		{
			WTLog.LogError("util.AddComponent: no " + path + " under " + go);
			return null;
		}
		return goFound.AddComponent<T>();
	}

	public static T GetOrAddComponent<T>(this GameObject go, string path = null) where T : Component
	{
		GameObject goFound = Find(go, path);
		if (goFound == null)
			return null;

		T comp = goFound.GetComponent<T>();
		if (comp == null)
			comp = goFound.AddComponent<T>();
		return comp;
	}

	// min and max both included
	public static int Random(int min, int max)
	{
		if (max <= min)
			return min;
		// Unity's int Range leaves out its upper bound, hence max + 1: Random(1, 3) calls Range(1,
		// 4) and gives 1, 2 or 3.
		return UnityEngine.Random.Range(min, max + 1);
	}

	public static void Shuffle<T>(this List<T> list)
	{
		// Fisher–Yates from the end: each slot swaps with one picked from 0..ix, both ends
		// included, so every order is equally likely; lists of 0 or 1 items stay as they are.
		for (int ix = list.Count - 1; ix > 0; --ix)
		{
			int jx = Random(0, ix);
			T tmp = list[ix];
			list[ix] = list[jx];
			list[jx] = tmp;
		}
	}

	public static bool HasIndex<T>(this List<T> list, int index)
	{
		return list != null && index >= 0 && index < list.Count;
	}

	public static void MoveToAndromeda(Transform tr)
	{
		tr.position = ANDROMEDA;
	}

	// remaining seconds as "m:ss", or "h:mm:ss" from an hour on
	public static string TimeToStr(float sec)
	{
		// Rounded up and floored at zero, so 59.2 s shows "1:00" and a negative shows "0:00"; 3725
		// gives h 1, m 2, s 5, so "1:02:05".
		int total = Mathf.CeilToInt(Mathf.Max(0f, sec));
		int h = total / 3600;
		int m = total / 60 % 60;
		int s = total % 60;
		if (h > 0)
			return string.Format("{0}:{1:00}:{2:00}", h, m, s);
		return string.Format("{0}:{1:00}", m, s);
	}

	// quadratic bezier from p0 to p2 pulled toward p1
	public static Vector3 LerpBezier2(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		t = Mathf.Clamp01(t);
		float u = 1f - t;
		// At t 0.5 this is a quarter of p0, half of p1 and a quarter of p2.
		return p0 * (u * u) + p1 * (2f * u * t) + p2 * (t * t);
	}

	private static FieldInfo GetField(Type type, string fieldName)
	{
		// Base types are walked because GetField does not return private fields declared in a base
		// class; the most derived match wins.
		for (; type != null; type = type.BaseType)
		{
			FieldInfo fi = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (fi != null)
				return fi;
		}
		return null;
	}

	public static object GetFieldValue(object obj, string fieldName)
	{
		FieldInfo fi = GetField(obj.GetType(), fieldName);
		if (fi == null)
		{
			WTLog.LogError("util.GetFieldValue: no field " + fieldName + " in " + obj.GetType().Name);
			return null;
		}
		return fi.GetValue(obj);
	}

	// a string value is converted to the field's type
	public static void SetFieldValue(object obj, string fieldName, object value)
	{
		FieldInfo fi = GetField(obj.GetType(), fieldName);
		if (fi == null)
		{
			WTLog.LogError("util.SetFieldValue: no field " + fieldName + " in " + obj.GetType().Name);
			return;
		}

		string str = value as string;
		Type type = fi.FieldType;
		// Non-string values go in as they are. Enum names match in any case; a bool is true only
		// for "1" or "true" in any case, so "yes" gives false; other types parse with the
		// invariant culture, so "1.5" reads the same under every device locale.
		if (str == null || type == typeof(string))
			fi.SetValue(obj, value);
		else if (type.IsEnum)
			fi.SetValue(obj, Enum.Parse(type, str.Trim(), true));
		else if (type == typeof(bool))
			fi.SetValue(obj, str.Trim() == "1" || str.Trim().Equals("true", StringComparison.OrdinalIgnoreCase));
		else
			fi.SetValue(obj, Convert.ChangeType(str.Trim(), type, CultureInfo.InvariantCulture));
	}
}
