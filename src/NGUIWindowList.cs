/*
 * Holds a keyed set of windows plus an optional background and lets only one window be current at
 * a time. Activate opens the chosen window and the background; Disactivate closes both and clears
 * the slot. Enable and Disable switch the GameObjects of every listed window and the background on
 * or off.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/System/NGUI/NGUIWindowList")]
public class NGUIWindowList : MonoBehaviour
{
	[System.Serializable]
	public class WindowObject
	{
		public string			key;
		public NGUIWindowBase	obj;
	}

	[SerializeField]
	private NGUIWindowBase		m_Background;
	private NGUIWindowBase		m_Current;
	
	[SerializeField]
	private List<WindowObject>	m_Objects = new List<WindowObject>();

	private void Awake()
	{
		Initialize();
	}
	public virtual void Initialize()
	{
	}
	public virtual void Release()
	{
	}
	/// <summary>
	/// When a window is already current, nothing opens and that window is returned instead. An
	/// unknown key leaves the slot empty but still opens the background.
	/// </summary>
	public NGUIWindowBase Activate(string key, bool useBg)
	{
		if (m_Current == null)
		{
			m_Current = GetWindow(key);
			if (m_Current != null)
			{
				m_Current.Open();
			}
			
			if (useBg && m_Background != null)
			{
				m_Background.Open();
			}
		}
		
		return m_Current;
	}
	public NGUIWindowBase Activate(string key)
	{
		return Activate(key, true);
	}
	
	public NGUIWindowBase Disactivate()
	{
		NGUIWindowBase ret = m_Current;
		
		if (m_Current != null)
		{
			if (m_Current != null)
			{
				m_Current.Close();
			}
			// The slot is cleared at once while the window's close animation still runs, so a new
			// Activate can open another window right away.
			m_Current = null;
		    
			// The background closes whether its open animation has finished or is still in
			// progress.
			if (m_Background != null && !m_Background.IsClose())
			{
				m_Background.Close();
		    }
		}
		
		return ret;
	}
	public void Enable()
	{
		for (int k = 0; k < m_Objects.Count; k++)
		{
			m_Objects[k].obj.gameObject.SetActive(true);
		}
		if (m_Background != null)
		{
			m_Background.gameObject.SetActive(true);
		}
	}
	public void Disable()
	{
		for (int k = 0; k < m_Objects.Count; k++)
		{
			m_Objects[k].obj.gameObject.SetActive(false);
		}
		if (m_Background != null)
		{
			m_Background.gameObject.SetActive(false);
		}
	}
	public virtual NGUIWindowBase GetWindow(string key)
	{
		WindowObject found = m_Objects.Find( (WindowObject obj)=>{ return obj.key == key; } );
		if (found != null)
		{
			return found.obj;
		}
		return null;
	}
	/// <summary>
	/// With an empty list, both IsOpen and IsClose return true.
	/// </summary>
	public bool IsOpen()
	{
		for (int k = 0; k < m_Objects.Count; k++)
		{
			if (m_Objects[k].obj.IsOpen() == false)
			{
				return false;
			}
		}
		
		return true;
	}
	public bool IsClose()
	{
		for (int k = 0; k < m_Objects.Count; k++)
		{
			if (m_Objects[k].obj.IsClose() == false)
			{
				return false;
			}
		}
		
		return true;
	}
	public virtual void SendEvent(string key)
	{
	}
}
