// Stand-in for PlayMaker (PlayMakerFSM and its Fsm, FsmState, FsmVariables, FsmBool). Plain: it
// keeps the active state name and the bool variables, and records the events sent to it in
// SentEvents. The state graph is what the FSM asset holds, given here as two plain lists (a prefab
// or the scene sets them; empty lists leave the state to Fsm.SetState alone):
//   transitions "EVENT>State" (from any state) or "From/EVENT>State": an event sent moves to State;
//   messages "State:Method", "State:Object/Method" or "...Method(arg)": entering State calls Method
//   on the first behaviour that has it, of this object or of the object of that name, with one
//   argument if given (PlayMaker's Call Method action); then the state is done, and a
//   "State/FINISHED>Next" transition moves on (PlayMaker's FINISHED); "State:Wait(seconds)" holds
//   that FINISHED until the seconds have passed in frames (PlayMaker's Wait action).
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	// The state the machine starts in (a prefab may set it).
	public string startState = string.Empty;
	public string[] transitions = new string[0];
	public string[] messages = new string[0];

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

	void Update()
	{
		if (m_Fsm != null && m_Fsm.WaitLeft > 0f && (m_Fsm.WaitLeft -= Time.deltaTime) <= 0f) m_Fsm.Event("FINISHED");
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
	internal float WaitLeft;

	public void Event(string eventName)
	{
		SentEvents.Add(eventName);
		string from = ActiveStateName;
		foreach (string t in Owner.transitions)
		{
			int arrow = t.IndexOf('>');
			string key = t.Substring(0, arrow);
			if (key != eventName && key != from + "/" + eventName) continue;
			SetState(t.Substring(arrow + 1));
			WaitLeft = 0f;
			string state = ActiveStateName;
			foreach (string m in Owner.messages)
			{
				if (m.StartsWith(state + ":Wait(")) WaitLeft = float.Parse(m.Substring(state.Length + 6).TrimEnd(')'), System.Globalization.CultureInfo.InvariantCulture);
				else if (m.StartsWith(state + ":")) Send(m.Substring(state.Length + 1));
			}
			if (ActiveStateName == state && WaitLeft <= 0f && System.Array.Exists(Owner.transitions, x => x.StartsWith(state + "/FINISHED>"))) Event("FINISHED");
			return;
		}
	}

	// Calls the method on the first behaviour of the target that has it, as PlayMaker's Call Method
	// does; an exception is logged and the machine goes on.
	void Send(string action)
	{
		GameObject target = Owner.gameObject;
		int slash = action.IndexOf('/');
		if (slash >= 0)
		{
			target = GameObject.Find(action.Substring(0, slash));
			action = action.Substring(slash + 1);
			if (target == null) return;
		}
		int paren = action.IndexOf('(');
		string method = paren < 0 ? action : action.Substring(0, paren);
		string arg = paren < 0 ? null : action.Substring(paren + 1, action.Length - paren - 2);
		foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
		{
			foreach (System.Reflection.MethodInfo mi in mb.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (mi.Name != method || mi.GetParameters().Length != (arg == null ? 0 : 1)) continue;
				try
				{
					mi.Invoke(mb, arg == null ? null : new object[] { System.Convert.ChangeType(arg, mi.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) });
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
				return;
			}
		}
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
