using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups the views shown together as one screen; the controller stacks these layers.
/// </summary>
public class sysViewLayer
{
	protected sysViewController		m_Controller;
	private bool					m_Active;
	private int						m_Depth;
	private string					m_Id = string.Empty;
	private List<sysViewBase>		m_Views = new List<sysViewBase>();
	
	/// <summary>
	/// アクティブ状態
	/// </summary>
	public bool isActive
	{
		get{ return m_Active; }
	}
	/// <summary>
	/// sysViewController
	/// </summary>
	public sysViewController viewController
	{
		get { return m_Controller; }
	}
	/// <summary>
	/// パート配列
	/// </summary>
	public sysViewBase[] views
	{
		get{ return m_Views.ToArray(); }
	}
	/// <summary>
	/// 全てのパートのオープンメソッドが呼び出されているかどうか
	/// </summary>
	public bool isOpen 
	{
		get {
			// With no views, every isOpen, isOpened, isClose and isClosed check returns true.
			for(int i = 0; i < m_Views.Count; ++i)
			{
				if (m_Views[i].isOpen == false)
				{
					return false;
				}
			}
			
			return true;
		}
	}
	/// <summary>
	/// 全てのパートのオープンが終了しているかどうか
	/// </summary>
	public bool isOpened
	{
		get {
			for(int i = 0; i < m_Views.Count; ++i)
			{
				if (m_Views[i].isOpenEnd == false)
				{
					return false;
				}
			}
			
			return true;
		}
	}
	/// <summary>
	/// 全てのパートのクローズメソッドが呼び出されているかどうか
	/// </summary>
	public bool isClose
	{
		get {
			for(int i = 0; i < m_Views.Count; ++i)
			{
				if (m_Views[i].isClose == false)
				{
					return false;
				}
			}
			
			return true;
		}
	}
	/// <summary>
	/// 全てのパートのクローズが終了しているかどうか
	/// </summary>
	public bool isClosed
	{
		get {
			for(int i = 0; i < m_Views.Count; ++i)
			{
				if (m_Views[i].isCloseEnd == false)
				{
					return false;
				}
			}
			
			return true;
		}
	}
	/// <summary>
	/// Constructor
	/// </summary>
	public sysViewLayer(string id)
	{
		m_Id = id;
	}
	/// <summary>
	/// to string
	/// </summary>
	/// <returns>ID</returns>
	public override string ToString()
	{
		return m_Id;
	}
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="controller"></param>
	public void Initialize(sysViewController controller)
	{
		m_Controller = controller;
		m_Active = false;
		m_Views.Clear();
	}
	/// <summary>
	/// 開放
	/// </summary>
	public virtual void Release()
	{
		// Releases every view and then empties the list, so a released layer holds no views.
		foreach (sysViewBase part in m_Views)
		{
			part.Release();
		}
		Initialize(m_Controller);
	}
	/// <summary>
	/// イベント更新処理
	/// </summary>
	public virtual void UpdateEvent()
	{
		if(m_Controller == null)
			return;
		
		// Stops passing events to later views as soon as one of them makes the controller busy.
		for (int i = 0; m_Controller.isBusy == false && i < m_Views.Count; ++i)
		{
			m_Views[i].UpdateEvent();
		}
	}
	/// <summary>
	/// 更新処理
	/// </summary>
	public virtual void Update()
	{
		if (m_Controller == null)
			return;
		
		foreach (sysViewBase part in m_Views)
		{
			part.Update();
		}
	}
	/// <summary>
	/// 識別子の取得
	/// </summary>
	/// <returns>識別子</returns>
	public string GetId()
	{
		return m_Id;
	}
	/// <summary>
	/// アクティブ状態の切り替え
	/// </summary>
	/// <param name="sw">true = アクティブ、false = 非アクティブ</param>
	public void SetActive(bool sw)
	{
		// Passes the change only to views whose own state differs, so each view is enabled or
		// disabled once.
		m_Active = sw;
		
		if (m_Active)
		{
			foreach (sysViewBase part in m_Views)
			{
				if (part.isActive == false)
				{
					part.OnActiveEnable();
				}
			}
		}
		else
		{
			foreach (sysViewBase part in m_Views)
			{
				if (part.isActive)
				{
					part.OnActiveDisable();
				}
			}
		}
	}
	/// <summary>
	/// 深度値の設定
	/// </summary>
	public void SetDepth(int depth)
	{
		m_Depth = depth;
	}
	/// <summary>
	/// 深度値の取得
	/// </summary>
	/// <returns>深度値</returns>
	public int GetDepth()
	{
		return m_Depth;
	}
	/// <summary>
	/// オープン要求
	/// </summary>
	public void Open()
	{
		foreach (sysViewBase part in m_Views)
		{
			part.Open();
		}
	}
	/// <summary>
	/// クローズ要求
	/// </summary>
	public void Close()
	{
		foreach (sysViewBase part in m_Views)
		{
			part.Close();
		}
	}
	/// <summary>
	/// 開始要求
	/// </summary>
	public void Start()
	{
		foreach (sysViewBase part in m_Views)
		{
			part.Start();
		}
	}
	/// <summary>
	/// 終了要求
	/// </summary>
	public void End()
	{
		foreach (sysViewBase part in m_Views)
		{
			part.End();
		}
	}
	/// <summary>
	/// パートの取得
	/// </summary>
	/// <param name="id">ID</param>
	/// <returns>sysViewBase</returns>
	public sysViewBase GetView(string id)
	{
		for(int i = 0; i < m_Views.Count; i++)
		{
			if(m_Views[i].GetId() == id)
			{
				return m_Views[i];
			}
		}
		
		return null;
	}
	/// <summary>
	/// パートの取得
	/// </summary>
	/// <typeparam name="T">取得したい型</typeparam>
	/// <returns>T</returns>
	public T GetView<T>() where T : sysViewBase
	{
		for(int i = 0; i < m_Views.Count; i++)
		{
			// Matches the exact type only; a subclass of T is not returned.
			if(m_Views[i].GetType() == typeof(T))
			{
				return m_Views[i] as T;
			}
		}
		
		return null;
	}
	/// <summary>
	/// パートの追加
	/// </summary>
	/// <param name="view"></param>
	public void Add(sysViewBase view)
	{
		// The view is initialized here, so it must be added after the layer itself has been
		// initialized.
		view.Initialize(m_Controller);
		m_Views.Add(view);
	}
}
