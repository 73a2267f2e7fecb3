using System.Collections.Generic;

/// <summary>
/// Pause handles. While everything is paused (PauseAll(true)), only the handle on top of the pushed
/// stack keeps running; Default, held by whoever pushed nothing, is paused with the rest.
/// </summary>
public class sysPauseProc
{
	private static List<sysPauseProc>	m_Stack = new List<sysPauseProc>();
	private static bool					m_PauseAll = false;

	/// <summary>
	/// The handle of those who pushed none.
	/// </summary>
	public static readonly sysPauseProc Default = new sysPauseProc("default");

	private string m_Id;

	private sysPauseProc(string id)
	{
		m_Id = id;
	}

	public string id
	{
		get{ return m_Id; }
	}

	public bool isPaused
	{
		get{ return m_PauseAll && (this == Default || this != Peek()); }
	}

	/// <summary>
	/// Pushes a new handle, which keeps running while everything else is paused.
	/// </summary>
	public static sysPauseProc Push(string id)
	{
		sysPauseProc proc = new sysPauseProc(id);
		m_Stack.Add(proc);
		return proc;
	}

	public static void Pop(sysPauseProc proc)
	{
		m_Stack.Remove(proc);
	}

	/// <summary>
	/// The top handle, or Default when none is pushed.
	/// </summary>
	public static sysPauseProc Peek()
	{
		return (m_Stack.Count > 0) ? m_Stack[m_Stack.Count - 1] : Default;
	}

	public static void PauseAll(bool pause)
	{
		m_PauseAll = pause;
	}
}
