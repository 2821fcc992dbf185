// Stand-in for Unity's engine: Transform (hierarchy, Find by path, local and world position and scale;
// rotation is kept as local euler angles and does not move children).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition, m_LocalScale = Vector3.one, m_LocalEulerAngles;

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles
		{
			get { return new Vector3(Angle(m_LocalEulerAngles.x), Angle(m_LocalEulerAngles.y), Angle(m_LocalEulerAngles.z)); }
			set { m_LocalEulerAngles = value; }
		}
		static float Angle(float a) { a %= 360f; return a < 0f ? a + 360f : a; }

		/// <summary>
		/// Parent rotation plays no part here, unlike Unity, where a rotated parent also changes
		/// lossyScale.
		/// </summary>
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		// world position: the parents' positions and scales apply (not their rotation)
		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : Divide(value - m_Parent.position, m_Parent.lossyScale); }
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			for (Transform t = p; t != null; t = t.m_Parent)
				if (t == this) { Debug.LogError("Cannot make a Transform a child of itself"); return; }
			Vector3 pos = position, scale = lossyScale;
			Attach(p);
			if (worldPositionStays)
			{
				position = pos;
				m_LocalScale = p == null ? scale : Divide(scale, p.lossyScale);
			}
			EngineLoop.Refresh(m_GameObject);
		}

		// moves this object under p (null: a scene root), keeping local values, no callbacks
		internal void Attach(Transform p)
		{
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else EngineLoop.s_Roots.Remove(m_GameObject);
			if (p != null) AttachRaw(p);
			else
			{
				m_Parent = null;
				if (!m_GameObject.m_Asset) EngineLoop.s_Roots.Add(m_GameObject);
			}
		}

		internal void AttachRaw(Transform p)
		{
			m_Parent = p;
			p.m_Children.Add(this);
		}

		internal void CopyLocal(Transform t)
		{
			m_LocalPosition = t.m_LocalPosition;
			m_LocalScale = t.m_LocalScale;
			m_LocalEulerAngles = t.m_LocalEulerAngles;
		}

		// a descendant by relative path "a/b/c" (inactive ones too)
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.m_Children)
					if (child.m_GameObject.m_Name == part) { next = child; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}
}
