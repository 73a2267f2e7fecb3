using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Named states, each with optional Begin, Main and End callbacks. A requested state takes effect
/// on the next Update: End of the old state, then Begin of the new one, then its Main.
/// </summary>
public class sysStateMachine
{
	public delegate void StateMethod(sysStateMachine state);

	private class StateInfo
	{
		public string		name;
		public StateMethod	begin;
		public StateMethod	main;
		public StateMethod	end;
	}

	private List<StateInfo>	m_States = new List<StateInfo>();
	private int				m_Current = -1;
	private int				m_Request = -1;
	private int				m_Prev = -1;
	private StateMethod		m_ChangeCallback;

	/// <summary>
	/// Seconds spent in the current state; reset to 0 on entry.
	/// </summary>
	public float time;
	/// <summary>
	/// Free step counter for the state's own use; reset to 0 on entry.
	/// </summary>
	public int proc;
	/// <summary>
	/// Rate at which time advances.
	/// </summary>
	public float speed = 1.0f;
	/// <summary>
	/// Name of this machine.
	/// </summary>
	public string name = string.Empty;

	/// <summary>
	/// Adds a state and returns its index. Any callback may be null.
	/// </summary>
	public int AddState(string name, StateMethod begin = null, StateMethod main = null, StateMethod end = null)
	{
		StateInfo info = new StateInfo();
		info.name = name;
		info.begin = begin;
		info.main = main;
		info.end = end;
		m_States.Add(info);
		return m_States.Count - 1;
	}

	/// <summary>
	/// Leaves the current state without its End and requests the named one for the next Update.
	/// </summary>
	public void Reset(string name)
	{
		m_Current = -1;
		m_Prev = -1;
		m_Request = FindState(name);
	}

	/// <summary>
	/// Requests the named state; it begins on the next Update. An unknown name is ignored.
	/// </summary>
	public void RequestState(string name)
	{
		int index = FindState(name);
		if(index < 0)
		{
			Debug.LogWarning("sysStateMachine: unknown state > " + name);
			return;
		}
		m_Request = index;
	}

	public int GetCurrentState()
	{
		return m_Current;
	}

	public int GetRequestState()
	{
		return m_Request;
	}

	public string GetCurrentStateName()
	{
		return (m_Current >= 0) ? m_States[m_Current].name : string.Empty;
	}

	/// <summary>
	/// The state left by the last change; valid inside Begin.
	/// </summary>
	public string GetPrevStateName()
	{
		return (m_Prev >= 0) ? m_States[m_Prev].name : string.Empty;
	}

	/// <summary>
	/// Called on every change, after the old state's End and before the new state's Begin.
	/// </summary>
	public void SetChangeCallback(StateMethod callback)
	{
		m_ChangeCallback = callback;
	}

	public void Update()
	{
		if(m_Request >= 0)
		{
			int next = m_Request;
			m_Request = -1;

			if(m_Current >= 0 && m_States[m_Current].end != null)
			{
				m_States[m_Current].end(this);
			}

			m_Prev = m_Current;
			m_Current = next;
			time = 0.0f;
			proc = 0;

			if(m_ChangeCallback != null)
			{
				m_ChangeCallback(this);
			}
			if(m_States[m_Current].begin != null)
			{
				m_States[m_Current].begin(this);
			}
			// A state requested inside Begin wins: Main is skipped and the change runs next Update.
			if(m_Request >= 0)
			{
				return;
			}
		}

		if(m_Current >= 0)
		{
			if(m_States[m_Current].main != null)
			{
				m_States[m_Current].main(this);
			}
			time += Time.deltaTime * speed;
		}
	}

	private int FindState(string name)
	{
		return m_States.FindIndex(s => s.name == name);
	}
}
