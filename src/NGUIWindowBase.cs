/*
 * Drives a UI window's open and close through the tween groups found under it and reports when
 * each ends through string-keyed callbacks. Open or Close plays group 0 or group 1 and arms
 * m_FlagActive. Update then polls the matching group each frame and, once no tweener in it is
 * enabled, sends ON_OPENED or ON_CLOSED. With operation active set, the GameObject is hidden on
 * Awake, shown by Open and hidden again only after the close group finishes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NGUIBase {
[AddComponentMenu("Scripts/System/NGUI/NGUIWindowBase")]
public class NGUIWindowBase : MonoBehaviour
{
	public delegate void EventMethod(EventDesc desc);
	public struct EventDesc
	{
		public string key;
		public object obj;
		public EventMethod method;
		
		public EventDesc( string _key, EventMethod _method, object _obj )
		{
			key		= _key;
			obj		= _obj;
			method	= _method;
		}
		/// <summary>
		/// The handler receives a copy of this descriptor, so it can read the key and the object
		/// stored with it.
		/// </summary>
		public void Call()
		{
			if (method != null)
				method(this);
		}
	}

	public static string EVENT_OPENED	= "ON_OPENED";
	public static string EVENT_CLOSED	= "ON_CLOSED";
	public static string EVENT_RETRY	= "ON_RETRY";
	public static string EVENT_BACK		= "ON_BACK";
	public static string EVENT_YES		= "ON_YES";
	public static string EVENT_NO		= "ON_NO";
	public static string EVENT_ENTER	= "ON_ENTER";
	
	public static int TWEEN_GRP_OPEN	= 0;
	public static int TWEEN_GRP_CLOSE	= 1;
	public static int TWEEN_GRP_USER	= 10;
	
	protected bool						m_FlagActive = false;
	protected bool						m_FlagOpen = false;
	/// <summary>
	/// Starts true, so a window that was never opened reports IsClose.
	/// </summary>
	protected bool						m_FlagClose = true;
	
	protected Dictionary<string, EventDesc>	m_Events = new Dictionary<string, EventDesc>();
	protected NGUITweenList				m_TweenList = new NGUITweenList();
	
	[SerializeField]
	private bool						m_OperationActive = true;
	[SerializeField]
	private sysValueList				m_ValueList = new sysValueList();

	public bool isOperationActive
	{
		get{ return m_OperationActive; }
	}
	public NGUITweenList tweenList
	{
		get{ return m_TweenList; }
	}
	public sysValueList valueList
	{
		get{ return m_ValueList; }
	}
	protected virtual void Awake()
	{
		Initialize();
	}
	public virtual void Initialize()
	{
	    m_Events.Clear();
		m_ValueList.Clear();
	    m_TweenList.Initialize(gameObject);

		if (m_OperationActive)
		{
			gameObject.SetActive(false);
		}
	}
	public virtual void Release()
	{
	    m_Events.Clear();
		m_ValueList.Clear();
	}
	public virtual void Update()
	{
	    if (!m_FlagActive)
		{
			return;
		}
		
		// Each finish event is sent once, after which the window stops checking until the next
		// Open or Close. The event goes last, so a handler that opens or closes the window again
		// keeps that.
		if (m_FlagOpen)
		{
	        if (IsOpened())
			{
				m_FlagActive = false;
				SendEvent( EVENT_OPENED );
			}
		}
		else if (m_FlagClose)
		{
			if (IsClosed())
			{
				m_FlagActive = false;
				
				if (m_OperationActive)
				{
					gameObject.SetActive(false);
				}
				SendEvent( EVENT_CLOSED );
			}
		}
	}
	/// <summary>
	/// The open flags are set even when there is no group 0. IsOpened then stays false, so
	/// ON_OPENED is sent only for windows that have an open tween group.
	/// </summary>
	public void Open()
	{
		NGUITweenList.Group open = m_TweenList.GetGroup(TWEEN_GRP_OPEN);
		if (open != null)
		{
			open.Play(true);
		}
		
		m_FlagActive = true;
		m_FlagOpen = true;
		m_FlagClose = false;

		if (m_OperationActive)
		{
			gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// Close does not touch the GameObject; Update hides it once group 1 has no enabled tweener. A
	/// window without group 1 stays visible and does not send ON_CLOSED.
	/// </summary>
	public void Close()
	{
		NGUITweenList.Group close = m_TweenList.GetGroup(TWEEN_GRP_CLOSE);
		if (close != null)
		{
			close.Play(true);
		}
		m_FlagActive = true;
		m_FlagOpen = false;
		m_FlagClose = true;
	}
	public bool IsOpen()
	{
		return m_FlagOpen;
	}
	public bool IsClose()
	{
		return m_FlagClose;
	}
	/// <summary>
	/// True only when Open was the last request and every tweener in group 0 is disabled. False
	/// when there is no such group.
	/// </summary>
	public bool IsOpened()
	{
		if (m_FlagOpen)
		{
			NGUITweenList.Group tg = m_TweenList.GetGroup(TWEEN_GRP_OPEN);
			if (tg != null)
			{
				return tg.IsDisable();
			}
		}
		
		return false;
	}
	public bool IsClosed()
	{
		if (m_FlagClose)
		{
			NGUITweenList.Group tg = m_TweenList.GetGroup(TWEEN_GRP_CLOSE);
			if (tg != null)
			{
				return tg.IsDisable();
			}
		}
		
		return false;
	}
	/// <summary>
	/// The first registration for a key wins and a later AddEvent with the same key is ignored, so
	/// replacing a handler needs Initialize or Release first.
	/// </summary>
	public virtual void AddEvent(string key, EventMethod method, object obj)
	{
		if (! m_Events.ContainsKey(key))
		{
			m_Events.Add( key, new EventDesc(key, method, obj) );
		}
	}
	public virtual void AddEvent(string key, EventMethod method)
	{
		if (! m_Events.ContainsKey(key))
		{
			m_Events.Add( key, new EventDesc(key, method, null) );
		}
	}
	public virtual void SendEvent(string key)
	{
		// Keys with no registered handler are ignored.
		EventDesc desc = new EventDesc();
		if (m_Events.TryGetValue( key, out desc ))
		{
			desc.Call();
		}
	}
	public virtual void OnRetry()
	{
		SendEvent( EVENT_RETRY );
	}
	public virtual void OnBack()
	{
		SendEvent( EVENT_BACK );
	}
}
}
