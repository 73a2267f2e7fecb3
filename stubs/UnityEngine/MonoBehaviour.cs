// Stand-in for Unity's engine: MonoBehaviour (message calls in Unity's order, coroutines),
// and the yield instructions a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Calls Awake once, when the behaviour's object is first active in the scene, then OnEnable
	/// while it is enabled, and OnDisable when it is disabled or its object is deactivated, which
	/// also stops its coroutines. StartCoroutine registers a Coroutine with EngineHost and runs its
	/// first step at once. Each step steps into any IEnumerator it yields and pauses at the first
	/// other value, which IsReady then checks before the step resumes.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnabled;

		internal override void ResetEngineState(GameObject owner)
		{
			base.ResetEngineState(owner);
			m_awoken = m_started = m_onEnabled = false;
		}

		// This behaviour's GameObject is (now) active in the scene: Awake once, then OnEnable if enabled.
		internal void OnBecameActive()
		{
			if (m_destroyed || !m_gameObject.m_inScene || !m_gameObject.activeInHierarchy) return;
			if (!m_awoken)
			{
				m_awoken = true;
				EngineHost.AddBehaviour(this);
				Messages.Call(this, "Awake", null, false);
				if (m_destroyed || !m_gameObject.activeInHierarchy) return;
			}
			if (m_enabled && !m_onEnabled)
			{
				m_onEnabled = true;
				Messages.Call(this, "OnEnable", null, false);
			}
		}
		internal void OnBecameInactive()
		{
			if (m_onEnabled)
			{
				m_onEnabled = false;
				Messages.Call(this, "OnDisable", null, false);
			}
			StopAllCoroutines();
		}
		internal void OnEnabledChanged()
		{
			if (m_gameObject == null || !m_gameObject.m_inScene || !m_gameObject.activeInHierarchy) return;
			if (m_enabled) OnBecameActive();
			else if (m_onEnabled)
			{
				m_onEnabled = false;
				Messages.Call(this, "OnDisable", null, false);
			}
		}

		// --- coroutines ---
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_gameObject == null || !m_gameObject.activeInHierarchy || !m_gameObject.m_inScene)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			EngineHost.AddCoroutine(co);
			co.Resume();
			return co;
		}
		public void StopAllCoroutines() => EngineHost.StopCoroutines(c => c.m_owner == this);
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	// A running coroutine: a stack of nested IEnumerators and what the innermost one waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		object m_wait;
		int m_waitFrame;
		float m_waitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}

		// Whether the coroutine may continue (checked once a frame, after Update).
		internal bool IsReady()
		{
			if (m_done) return false;
			switch (m_wait)
			{
				case WaitForSeconds _: return Time.time >= m_waitUntil && Time.frameCount > m_waitFrame;
				case Coroutine c: return c.m_done;
				case WWW w: return w.isDone;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > m_waitFrame;
			}
		}

		internal void Resume()
		{
			while (!m_done)
			{
				if (m_stack.Count == 0) { m_done = true; break; }
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); m_done = true; break; }
				if (m_done) break;          // stopped from inside
				if (!more) { m_stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
				m_wait = y;
				m_waitFrame = Time.frameCount;
				if (y is WaitForSeconds ws) m_waitUntil = Time.time + ws.m_seconds;
				return;
			}
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		public bool isDone => m_isDone;
	}
}
