using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Receives the events sent through its group and runs the process registered for each.
/// An event named "&lt;id&gt;@&lt;EVENT&gt;" reaches the controllers of that group whose id matches,
/// and runs the process whose key's name is EVENT.
/// </summary>
public class sysEventController
{
	/// <summary>
	/// The kind given as the first SetProcess argument. Callers name it in several ways; every kind
	/// is handled alike.
	/// </summary>
	public enum EventType { TOUCH }
	public enum Type { SINGLE }
	public enum State { MAIN }
	public enum Id { INPUT }

	/// <summary>
	/// Returns whether handling may go on: false drops the rest of this update's events.
	/// </summary>
	public delegate bool EventProcess(Message msg);

	/// <summary>
	/// One sent event and the values it carries.
	/// </summary>
	public class Message
	{
		private string			m_EventType;
		private sysValueList	m_Values = new sysValueList();

		public Message(string eventType)
		{
			m_EventType = eventType;
		}

		public string eventType
		{
			get{ return m_EventType; }
		}

		public void AddField(sysValue value)
		{
			m_Values.AddField(value);
		}

		/// <summary>
		/// The first int value, or 0.
		/// </summary>
		public int v_int
		{
			get{
				sysValue v = m_Values.list.Find(o => o.type == sysValue.Type.Int);
				return (v != null) ? v.v_int : 0;
			}
		}

		public int ivalue
		{
			get{ return v_int; }
		}

		/// <summary>
		/// The first GameObject value, or null.
		/// </summary>
		public GameObject gameObject
		{
			get{
				sysValue v = m_Values.list.Find(o => o.v_GameObject != null);
				return (v != null) ? v.v_GameObject : null;
			}
		}

		public string GetValueString(string key)
		{
			sysValue v = m_Values.GetField(key);
			return (v != null) ? v.v_string : string.Empty;
		}

		public int GetValueInt(string key)
		{
			sysValue v = m_Values.GetField(key);
			return (v != null) ? v.v_int : 0;
		}
	}

	/// <summary>
	/// A named channel; Send hands the event to the matching controllers of this group.
	/// </summary>
	public class Group
	{
		private string m_Name;

		public Group(string name)
		{
			m_Name = name;
		}

		public string name
		{
			get{ return m_Name; }
		}

		public void Send(string eventType)
		{
			Send(eventType, null);
		}

		public void Send(string eventType, System.Action<Message> fill)
		{
			if(string.IsNullOrEmpty(eventType))
				return;

			int at = eventType.LastIndexOf('@');
			string id = (at >= 0) ? eventType.Substring(0, at) : string.Empty;

			Message msg = new Message(eventType);
			if(fill != null)
			{
				fill(msg);
			}
			foreach(sysEventController c in m_Controllers)
			{
				if(c.m_Group == m_Name && c.m_Id == id)
				{
					c.m_Messages.Add(msg);
				}
			}
		}
	}

	private static Dictionary<string, Group>	m_Groups = new Dictionary<string, Group>();
	private static List<sysEventController>		m_Controllers = new List<sysEventController>();

	private string								m_Group;
	private string								m_Id;
	private Dictionary<string, EventProcess>	m_Processes = new Dictionary<string, EventProcess>();
	private List<Message>						m_Messages = new List<Message>();

	public sysEventController(string group, string id)
	{
		m_Group = group;
		m_Id = id;
		m_Controllers.Add(this);
	}

	public static Group AddGroup(string name)
	{
		Group group;
		if(!m_Groups.TryGetValue(name, out group))
		{
			group = new Group(name);
			m_Groups.Add(name, group);
		}
		return group;
	}

	public static void RemoveGroup(string name)
	{
		m_Groups.Remove(name);
	}

	/// <summary>
	/// null when no group has this name.
	/// </summary>
	public static Group GetGroup(string name)
	{
		Group group;
		return (name != null && m_Groups.TryGetValue(name, out group)) ? group : null;
	}

	/// <summary>
	/// count is the number of events the caller declares; processes are kept by name.
	/// </summary>
	public void Initialize(long count)
	{
		m_Messages.Clear();
	}

	/// <summary>
	/// Registers process for the event named after key (an enum value gives its name).
	/// </summary>
	public void SetProcess(int kind, object key, EventProcess process)
	{
		SetProcess(key, process);
	}

	public void SetProcess(object key, EventProcess process)
	{
		m_Processes[key.ToString()] = process;
	}

	/// <summary>
	/// Runs the processes for the events received since the last Update, in order.
	/// </summary>
	public void Update()
	{
		if(m_Messages.Count == 0)
			return;

		Message[] messages = m_Messages.ToArray();
		m_Messages.Clear();
		foreach(Message msg in messages)
		{
			string key = msg.eventType.Substring(msg.eventType.LastIndexOf('@') + 1);
			EventProcess process;
			if(m_Processes.TryGetValue(key, out process) && process != null)
			{
				if(!process(msg))
					break;
			}
		}
	}

	/// <summary>
	/// Drops the events received so far.
	/// </summary>
	public void Clear()
	{
		m_Messages.Clear();
	}

	public void Release()
	{
		m_Messages.Clear();
		m_Processes.Clear();
		m_Controllers.Remove(this);
	}
}
