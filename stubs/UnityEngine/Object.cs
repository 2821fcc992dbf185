// Stand-in for Unity's engine: UnityEngine.Object (null after Destroy, Destroy at the end of the frame,
// Instantiate copying serialized fields, FindObjectOfType) and the serializer's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class Object
	{
		static int s_NextId;
		int m_Id = ++s_NextId;
		internal string m_Name = "";
		internal bool m_Destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public int GetInstanceID() { return m_Id; }
		public override int GetHashCode() { return m_Id; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

		// destroyed at the end of the frame (EngineLoop.Step)
		public static void Destroy(Object obj) { EngineLoop.ScheduleDestroy(obj); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject root in EngineLoop.Roots)
			{
				Component c = root.FindInChildren(type, false);
				if (c != null) return c;
			}
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent); }

		static Object Clone(Object original, Transform parent)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			// Only a GameObject can be cloned here: passing a component throws
			// InvalidCastException. Unity instead copies the component's whole GameObject and
			// returns the copied component.
			GameObject src = (GameObject)original;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject go = CloneTree(src, map);
			go.m_Name = src.m_Name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map)
				if (pair.Key is Component c && !(c is Transform))
				{
					Serial.CopyFields(c, (Component)pair.Value, map);
					Serial.FillDefaults(pair.Value, 0);
				}
			go.transform.Attach(parent);
			foreach (KeyValuePair<object, object> pair in map)
				if (pair.Value is Component c) EngineLoop.Register(c);
			EngineLoop.Refresh(go);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.m_Name, false, false);
			go.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyLocal(src.transform);
			foreach (Component c in src.m_Components)
			{
				if (c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				go.AttachRaw(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.m_Children)
				CloneTree(child.gameObject, map).transform.AttachRaw(go.transform);
			return go;
		}
	}

	// Unity's serializer rules, shared by Instantiate, AddComponent and JsonUtility
	internal static class Serial
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		// serialized fields of a type, base class first (engine base classes excluded)
		public static FieldInfo[] Fields(Type type)
		{
			if (s_Fields.TryGetValue(type, out FieldInfo[] result)) return result;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var own = new List<FieldInfo>();
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType, false))
						own.Add(f);
				list.InsertRange(0, own);
			}
			return s_Fields[type] = list.ToArray();
		}

		public static bool IsSerializable(Type t, bool inCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			Type e = ElementType(t);
			if (e != null) return !inCollection && IsSerializable(e, true);
			return IsSerializableClass(t);
		}

		public static bool IsSerializableClass(Type t)
		{
			return !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(IDictionary).IsAssignableFrom(t) && !t.IsGenericTypeDefinition;
		}

		public static Type ElementType(Type t)
		{
			if (t.IsArray) return t.GetElementType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}

		public static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
				f.SetValue(dst, Copy(f.GetValue(src), map, 0));
		}

		static object Copy(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (depth > 10) return null;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (v is IList list && ElementType(v.GetType()) != null)
			{
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (object item in list) nl.Add(Copy(item, map, depth + 1));
				return nl;
			}
			if (v.GetType().IsValueType) return v;
			// The copy keeps the value's runtime type. Unity serializes such a field by its
			// declared type, so there a derived instance comes back as the declared class.
			object copy = New(v.GetType());
			foreach (FieldInfo f in Fields(v.GetType()))
				f.SetValue(copy, Copy(f.GetValue(v), map, depth + 1));
			return copy;
		}

		public static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		// null serialized fields of [Serializable] class types and lists get default instances, as Unity's serializer gives them
		public static void FillDefaults(object obj, int depth)
		{
			if (obj == null || depth > 7) return;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				if (f.FieldType.IsValueType || f.GetValue(obj) != null) continue;
				// Only List fields and [Serializable] class fields are filled. A null array field
				// or string field stays null here, whereas Unity's serializer gives it an empty
				// array or an empty string.
				bool list = f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
				if (!list && !IsSerializableClass(f.FieldType)) continue;
				object value = New(f.FieldType);
				f.SetValue(obj, value);
				if (!list) FillDefaults(value, depth + 1);
			}
		}
	}
}
