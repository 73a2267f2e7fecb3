// Stand-in for PlayMaker (PlayMakerFSM and its Fsm, FsmState, FsmVariables, FsmBool). Plain: no
// state graph runs; it keeps the active state name and the bool variables, and records the events
// sent to it in SentEvents. The active state changes only through Fsm.SetState.
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	// The state the machine starts in (a prefab may set it).
	public string startState = string.Empty;

	Fsm m_Fsm;

	public Fsm Fsm
	{
		get
		{
			// A copy made by Instantiate gets its own machine with the original's state and values.
			if (m_Fsm == null || m_Fsm.Owner != this)
			{
				m_Fsm = new Fsm(this, m_Fsm != null ? m_Fsm.ActiveStateName : startState, m_Fsm != null ? m_Fsm.Variables : null);
			}
			return m_Fsm;
		}
	}

	public FsmVariables FsmVariables { get { return Fsm.Variables; } }
	public string ActiveStateName { get { return Fsm.ActiveStateName; } }
	public List<string> SentEvents { get { return Fsm.SentEvents; } }

	public void SendEvent(string eventName)
	{
		Fsm.Event(eventName);
	}

	public void SendRemoteFsmEvent(string eventName)
	{
		Fsm.Event(eventName);
	}
}

public class Fsm
{
	internal Fsm(PlayMakerFSM owner, string startState, FsmVariables copyFrom)
	{
		Owner = owner;
		ActiveState = new FsmState(startState ?? string.Empty);
		Variables = new FsmVariables(copyFrom);
		SentEvents = new List<string>();
	}

	internal PlayMakerFSM Owner { get; private set; }
	public FsmState ActiveState { get; private set; }
	public string ActiveStateName { get { return ActiveState.Name; } }
	public FsmVariables Variables { get; private set; }
	public List<string> SentEvents { get; private set; }

	public void Event(string eventName)
	{
		SentEvents.Add(eventName);
	}

	public void SetState(string stateName)
	{
		ActiveState = new FsmState(stateName ?? string.Empty);
	}
}

public class FsmState
{
	public FsmState(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }
}

public class FsmVariables
{
	readonly Dictionary<string, FsmBool> m_Bools = new Dictionary<string, FsmBool>();

	internal FsmVariables(FsmVariables copyFrom)
	{
		if (copyFrom != null)
		{
			foreach (FsmBool b in copyFrom.m_Bools.Values)
			{
				m_Bools[b.Name] = new FsmBool(b.Name) { Value = b.Value };
			}
		}
	}

	// A name never used before gets a new variable set to false.
	public FsmBool GetFsmBool(string name)
	{
		FsmBool b;
		if (!m_Bools.TryGetValue(name, out b))
		{
			b = new FsmBool(name);
			m_Bools[name] = b;
		}
		return b;
	}
}

public class FsmBool
{
	public FsmBool(string name)
	{
		Name = name;
	}

	public string Name { get; private set; }
	public bool Value { get; set; }
}
