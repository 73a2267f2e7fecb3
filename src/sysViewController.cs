/*
 * Keeps a stack of view layers, with the last list entry on top, and carries out push, pop and
 * close requests over several Update calls so the views can finish their open and close states.
 * Popped layers leave the stack, keep updating in a pop queue until closed, and are then released.
 * Queued opens wait until no pop or close is pending, and then only the top layer is made active.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// View管理
/// </summary>
[System.Serializable]
public class sysViewController
{
	/// <summary>
	/// Starts true, and Initialize and Release set it true again, so UpdateEvent does nothing until
	/// a caller sets eventPause to false.
	/// </summary>
	protected bool m_EventPause = true;
	protected List<sysViewLayer> m_OpenRequests = new List<sysViewLayer>();
	protected List<sysViewLayer> m_CloseRequests = new List<sysViewLayer>();
	protected List<sysViewLayer> m_PopRequests = new List<sysViewLayer>();
	protected List<sysViewLayer> m_Layers = new List<sysViewLayer>();
	
	private sysLoader m_Loader = new sysLoader();
	private sysValueList m_ValueList = new sysValueList();
	
	/// <summary>
	/// イベント
	/// </summary>
	public bool eventPause
	{
		set{ m_EventPause = value; }
	}
	/// <summary>
	/// ビジー中かどうか
	/// </summary>
	public bool isBusy
	{
		get{
			if(m_PopRequests.Count == 0 && 
				m_OpenRequests.Count == 0 && 
				m_CloseRequests.Count == 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
	/// <summary>
	/// ローダー
	/// </summary>
	public sysLoader loader
	{
		get{ return m_Loader; }
	}
	/// <summary>
	/// 値リスト
	/// </summary>
	public sysValueList valueList
	{
		get{ return m_ValueList; }
	}
	/// <summary>
	/// Constructor
	/// </summary>
	public sysViewController()
	{
		
	}
	/// <summary>
	/// 初期化
	/// </summary>
	public virtual void Initialize()
	{
		m_EventPause = true;
		m_OpenRequests.Clear();
		m_CloseRequests.Clear();
		m_PopRequests.Clear();
		m_Layers.Clear();
		m_ValueList.Clear();
		sysEventController.AddGroup("view");
	}
	/// <summary>
	/// 開放
	/// </summary>
	public virtual void Release()
	{
		for(int i = 0; i < m_PopRequests.Count; i++)
		{
			if(i < m_PopRequests.Count && m_PopRequests[i] != null)
				m_PopRequests[i].Release();
		}
		
		for(int i = m_Layers.Count-1; i >= 0; i--)
		{
			if(i < m_Layers.Count && m_Layers[i] != null)
				m_Layers[i].Release();
		}
		
		m_EventPause = true;
		m_OpenRequests.Clear();
		m_CloseRequests.Clear();
		m_PopRequests.Clear();
		m_Layers.Clear();
		m_ValueList.Clear();
		sysEventController.RemoveGroup("view");
	}
	/// <summary>
	/// イベント更新
	/// </summary>
	public virtual void UpdateEvent()
	{
		if(m_EventPause)
			return;
		
		if(isBusy)
			return;
		
		// isBusy is checked again for each layer. When one layer's event handler pushes or pops,
		// the remaining layers get no events this frame.
		for(int i = 0; !isBusy && i < m_Layers.Count; i++)
		{
			m_Layers[i].UpdateEvent();
		}
	}
	/// <summary>
	/// 更新
	/// </summary>
	public virtual void Update()
	{
		if(m_PopRequests.Count > 0)
		{
			// Popped layers are no longer in m_Layers and would not update otherwise. Updating
			// them here lets their views run through the close state.
			foreach(sysViewLayer v in m_PopRequests)
			{
				v.Update();
			}
			
			sysViewLayer popCurrent = m_PopRequests[0];
			
			// Only the oldest pop is tested each frame, so layers whose close finishes in the same
			// frame are released on successive frames.
			if(popCurrent.isClosed)
			{
				ReleaseLayer(popCurrent);
				m_PopRequests.RemoveAt(0);
			}
			
			if(m_PopRequests.Count == 0 && m_OpenRequests.Count == 0)
			{
				Activate(GetCurrentLayer());
			}
		}
		
		if(m_CloseRequests.Count > 0)
		{
			sysViewLayer closeCurrent = m_CloseRequests[0];
			
			// The first frame only calls Close. Later frames wait for every view to report close
			// end before the next queued close starts.
			if (!closeCurrent.isClose)
			{
				closeCurrent.Close();
			}
			else if(closeCurrent.isClosed)
			{
				m_CloseRequests.RemoveAt(0);
			}
		}
		
		// A pushed layer opens only after all pending pops and closes end, so the old screen
		// finishes closing before the new one starts opening.
		if(m_PopRequests.Count == 0 && 
			m_CloseRequests.Count == 0)
		{
			if(m_OpenRequests.Count > 0)
			{
				for(int i = 0; i < m_OpenRequests.Count; i++)
				{
					m_OpenRequests[i].Open();
				}
				
				m_OpenRequests.Clear();
			}
			
			sysViewLayer openCurrent = GetCurrentLayer();
			if(openCurrent != null)
			{
				// Open resets each view's open-end flag, so it is called only when some view is
				// not open. Example: after ClosePush from A to B and a later Pop of B, A is still
				// on the stack but closed, and this reopens it.
				if (openCurrent.isOpen == false)
				{
					openCurrent.Open();
				}
				Activate(openCurrent);
			}
		}
		
		// A snapshot is taken because a view's Update may push or pop. Layers added during the
		// loop are first updated next frame.
		sysViewLayer[] layers = m_Layers.ToArray();
		for(int i = 0; i < layers.Length; i++)
		{
			if(layers[i] != null)
				layers[i].Update();
		}
	}
	/// <summary>
	/// 指定したレイヤーのみをアクティブにする
	/// </summary>
	/// <param name="activate"></param>
	private void Activate(sysViewLayer activate)
	{
		foreach(sysViewLayer v in m_Layers)
		{
			if(v != activate && v.isActive)
			{
				v.SetActive(false);
				continue;
			}
		}
		
		if(activate != null && !activate.isActive)
		{
			activate.SetActive(true);
		}
	}
	/// <summary>
	/// 現在のレイヤーの取得
	/// </summary>
	/// <returns>sysViewLayer</returns>
	public sysViewLayer GetCurrentLayer()
	{
		if(m_Layers.Count > 0)
			return m_Layers[m_Layers.Count-1];
		else
			return null;
	}

	/// <summary>
	/// 現在のレイヤーの取得
	/// </summary>
	/// <typeparam name="T">sysViewLayer型</typeparam>
	/// <returns>T</returns>
	public T GetCurrentLayer<T>() where T : sysViewLayer
	{
		return GetCurrentLayer() as T;
	}

	
	/// <summary>
	/// 戻る先のレイヤーの取得
	/// </summary>
	/// <returns>sysViewLayer</returns>
	public sysViewLayer GetCurrentLayerPrev()
	{
		if(m_Layers.Count > 1)
			return m_Layers[m_Layers.Count - 2];
		else
			return null;
	}
	/// <summary>
	/// 指定したIDのレイヤーを取得する。
	/// </summary>
	/// <param name="layerId">ID</param>
	/// <returns>sysViewLayer</returns>
	public sysViewLayer GetLayer(string layerId)
	{
		return m_Layers.Find( (obj)=>{ return obj.GetId() == layerId; } );
	}
	/// <summary>
	/// レイヤーの新規生成
	/// </summary>
	/// <returns>sysViewLayer</returns>
	private sysViewLayer CreateLayer(string layerId)
	{
		sysViewLayer layer = new sysViewLayer(layerId);
		// Initialize runs before any Add, because it clears the view list and Add hands this
		// controller to each view.
		layer.Initialize(this);
		return layer;
	}
	/// <summary>
	/// レイヤーの破棄
	/// </summary>
	/// <param name="layer">sysViewLayer</param>
	private void ReleaseLayer(sysViewLayer layer)
	{
		layer.SetActive(false);
		layer.Release();
	}
	/// <summary>
	/// レイヤーの深度値更新
	/// </summary>
	private void RefreshLayerDepth()
	{
		for(int i = 0; i < m_Layers.Count; i++)
		{
			m_Layers[i].SetDepth(i);
		}
	}
	/// <summary>
	/// Viewの追加
	/// </summary>
	/// <param name="layerId">ID</param>
	/// <param name="view">sysViewBase</param>
	/// <returns>false = 失敗、true = 成功</returns>
	public bool Push(string layerId, sysViewBase view)
	{
		if(view == null)
			return false;
		
		sysViewLayer layer = CreateLayer(layerId);
		layer.Add(view);
		m_OpenRequests.Add(layer);
		m_Layers.Add(layer);
		RefreshLayerDepth();
		return true;
	}
	/// <summary>
	/// Viewの追加
	/// </summary>
	/// <param name="layerId">ID</param>
	/// <param name="views">sysViewBase[]</param>
	/// <returns>false = 失敗、true = 成功</returns>
	public bool Push(string layerId, sysViewBase[] views)
	{
		if(views == null)
			return false;
		
		sysViewLayer layer = CreateLayer(layerId);
		for(int i = 0; i < views.Length; i++)
		{
			layer.Add(views[i]);
		}
		m_OpenRequests.Add(layer);
		m_Layers.Add(layer);
		RefreshLayerDepth();
		return true;
	}
	/// <summary>
	/// 現在のレイヤーを閉じてから新規レイヤーを開く
	/// </summary>
	/// <param name="layerId">ID</param>
	/// <param name="view">sysViewBase</param>
	/// <returns>false = 失敗、true = 成功</returns>
	public bool ClosePush(string layerId, sysViewBase view)
	{
		sysViewLayer closeCurrent = GetCurrentLayer();
		
		if(closeCurrent != null)
		{
			// 開くリクエストがあるなら開くリクエストを削除
			m_OpenRequests.Remove(closeCurrent);
			
			// 閉じるリクエストに追加
			m_CloseRequests.Add(closeCurrent);
		}
		
		// The closed layer stays in m_Layers beneath the new one, so a later Pop returns to it.
		return Push(layerId, view);
	}
	/// <summary>
	/// 全てのレイヤーを削除する
	/// </summary>
	public void PopAll()
	{
		// Layers enter the pop queue bottom first, so the bottom layer is released first, each
		// only once its own views finish closing.
		for(int i = 0; i < m_Layers.Count; i++)
		{
			m_Layers[i].Close();
			m_OpenRequests.Remove(m_Layers[i]);
			m_PopRequests.Add(m_Layers[i]);
		}
		m_Layers.Clear();
	}
	/// <summary>
	/// 一番上のレイヤーを削除する
	/// </summary>
	public void Pop()
	{
		sysViewLayer layer = GetCurrentLayer();
		if(layer != null)
		{
			layer.Close();
			m_OpenRequests.Remove(layer);
			m_PopRequests.Add(layer);
			m_Layers.Remove(layer);
			RefreshLayerDepth();
		}
	}
	/// <summary>
	/// 指定したレイヤーまで戻る
	/// </summary>
	/// <param name="layerId">ID</param>
	/// <returns>指定したレイヤーが存在する場合は true、しない場合は false</returns>
	public bool Rollback(string layerId)
	{
		sysViewLayer layer = GetLayer(layerId);
		
		if(layer != null)
		{
			// Layers above the target are popped from the top down; the target stays and becomes
			// the top. Example: with A, B, C and target A, C then B are popped. True is returned
			// even when the target is already on top.
			for(int i = m_Layers.Count - 1; i >= 0; i--)
			{
				if(m_Layers[i] == layer)
					break;
				
				m_Layers[i].Close();
				m_OpenRequests.Remove(m_Layers[i]);
				m_PopRequests.Add(m_Layers[i]);
				m_Layers.Remove(m_Layers[i]);
				RefreshLayerDepth();
			}
			
			return true;
		}
		
		return false;
	}
}
