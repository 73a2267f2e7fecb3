using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs coroutines one after another, stepped by Update, and calls the complete callback once all
/// have finished. A yielded IEnumerator runs nested; anything else yielded (null, a number, a
/// Coroutine ...) waits one Update.
/// </summary>
public class sysTask
{
	public delegate void Callback(sysTask task);

	private List<IEnumerator>	m_Tasks = new List<IEnumerator>();
	private Stack<IEnumerator>	m_Running = new Stack<IEnumerator>();
	private Callback			m_CompleteCallback;

	public void Initialize()
	{
		Reset();
	}

	/// <summary>
	/// Drops every task and the callback.
	/// </summary>
	public void Reset()
	{
		m_Tasks.Clear();
		m_Running.Clear();
		m_CompleteCallback = null;
	}

	public void Add(IEnumerator task)
	{
		if(task != null)
		{
			m_Tasks.Add(task);
		}
	}

	/// <summary>
	/// Called once, on the Update that finds every task finished.
	/// </summary>
	public void CompleteCallback(Callback callback)
	{
		m_CompleteCallback = callback;
	}

	public void Update()
	{
		while(m_Running.Count > 0 || m_Tasks.Count > 0)
		{
			if(m_Running.Count == 0)
			{
				m_Running.Push(m_Tasks[0]);
				m_Tasks.RemoveAt(0);
			}
			IEnumerator e = m_Running.Peek();
			if(!e.MoveNext())
			{
				m_Running.Pop();
				continue;
			}
			if(e.Current is IEnumerator)
			{
				m_Running.Push((IEnumerator)e.Current);
				continue;
			}
			return;
		}

		if(m_CompleteCallback != null)
		{
			Callback callback = m_CompleteCallback;
			m_CompleteCallback = null;
			callback(this);
		}
	}
}
