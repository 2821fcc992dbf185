// Stand-in for Unity's engine: MonoBehaviour and coroutines (run at once to the first yield; then resumed
// by EngineLoop.Step after Update) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Coroutine.Start(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) { Stop(c => c.m_Root == routine); }
		public void StopCoroutine(string methodName) { Stop(c => c.m_Method == methodName); }
		public void StopAllCoroutines() { Stop(c => true); }

		void Stop(Predicate<Coroutine> match)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				if (match(c)) c.Finish();
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> s_All = new List<Coroutine>();
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal readonly string m_Method;
		readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
		object m_Wait;
		double m_ResumeAt;
		int m_Frame;
		internal bool m_Done;

		Coroutine(MonoBehaviour owner, IEnumerator root, string method)
		{
			m_Owner = owner;
			m_Root = root;
			m_Method = method;
			m_Stack.Add(root);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.m_GameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine, method);
			owner.m_Coroutines.Add(co);
			s_All.Add(co);
			co.Advance();
			return co;
		}

		internal void Finish()
		{
			m_Done = true;
			m_Stack.Clear();
			m_Owner.m_Coroutines.Remove(this);
		}

		// runs until the next yield; a yielded IEnumerator runs nested at once
		void Advance()
		{
			m_Frame = Time.frameCount;
			while (!m_Done)
			{
				IEnumerator top = m_Stack[m_Stack.Count - 1];
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(); return; }
				if (m_Done) return;
				if (!more)
				{
					m_Stack.RemoveAt(m_Stack.Count - 1);
					if (m_Stack.Count == 0) { Finish(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator inner && !(y is CustomYieldInstruction)) { m_Stack.Add(inner); continue; }
				m_Wait = y;
				if (y is WaitForSeconds w) m_ResumeAt = Time.s_Time + w.m_Seconds;
				return;
			}
		}

		bool Ready()
		{
			if (m_Wait is WaitForSeconds) return Time.s_Time >= m_ResumeAt;
			if (m_Wait is CustomYieldInstruction c) return !c.keepWaiting;
			// Any other yielded value, a Coroutine included, lets the routine go on in the next
			// frame. Unity instead waits for a yielded Coroutine to finish.
			return true;
		}

		// each frame after Update: resume those whose wait is over (not those run this frame)
		internal static void ResumeAll()
		{
			foreach (Coroutine co in s_All.ToArray())
			{
				// Here a coroutine ends only when its owner is destroyed. Unity also stops a
				// behaviour's coroutines when its GameObject is deactivated.
				if (!co.m_Done && co.m_Owner.m_Destroyed) co.Finish();
				if (co.m_Done || co.m_Frame == Time.frameCount) continue;
				bool ready;
				try { ready = co.Ready(); }
				catch (Exception e) { Debug.LogException(e); co.Finish(); continue; }
				if (ready) co.Advance();
			}
			s_All.RemoveAll(c => c.m_Done);
		}
	}
}
