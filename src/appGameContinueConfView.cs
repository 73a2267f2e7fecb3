/*
 * Shows a confirmation popup listing the items collected from treasure boxes with their counts,
 * plus the current candy total, and hands the YES or NO answer to callbacks given by the caller.
 * The panel prefab is loaded in the load state. Panel_Initialize keeps the grid's first child as a
 * row template, and SetItems and SetAppleCandy then fill the panel in. Opening reveals the panel,
 * lays out the grid and replays its intro tweens.
 */
using UnityEngine;
using System.Collections.Generic;

public class appGameContinueConfView : sysViewBase {
	public appGameContinueConfView(string id, System.Action OnTouchYes, System.Action OnTouchNo) : base(id)
    {
		m_OnTouchYesCallback = OnTouchYes;
		m_OnTouchNoCallback = OnTouchNo;
    }
	
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// TouchEvent
		{
			touchEvent.Initialize((int)TouchEvent.MAX);
			touchEvent.SetProcess((int)TouchEvent.YES, TouchEvent.YES, OnTouchYes);
			touchEvent.SetProcess(0, TouchEvent.NO, OnTouchNo);
		}
	}

	public override void Release()
	{
		if (m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}
		
		base.Release();
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
	}
	
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}

	/// <summary>
	/// YES pops two views, this popup and the one under it, before running the callback. Returns
	/// false.
	/// </summary>
	protected bool OnTouchYes(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		viewController.Pop();
		viewController.Pop();
		
		if(m_OnTouchYesCallback != null)
		{
			m_OnTouchYesCallback();
		}
		return false;
    }
	
	/// <summary>
	/// NO pops only this popup before running the callback. Returns false.
	/// </summary>
	protected bool OnTouchNo(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		viewController.Pop();
        
		if(m_OnTouchNoCallback != null)
		{
			m_OnTouchNoCallback();
		}
		return false;
    }
	
	protected override void StateChange(sysStateMachine state)
	{

	}
	
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// パネル読みこみ
		loader.RequestResource("popup", "Prefabs/UI/Panel_ContinueConf.prefab", typeof(GameObject));
	}
	
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo loadInfo = loader.GetRequestInfo("popup");
		if(loadInfo != null)
		{
			Object obj = loadInfo.asset;
			if(obj != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);
				if(m_ObjPanel != null)
				{
					// The prefab's own scale is kept across reparenting to the main anchor.
					Vector3 scale = m_ObjPanel.transform.localScale;
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.localScale = scale;

					Panel_Initialize();
				}
				// The load request is removed once the asset exists, even if instantiation failed.
				loader.RemoveRequestInfo(loadInfo);
			}
		}
	}
	
	private void Panel_Initialize()
	{
		// ボタンコールバック設定
		this.SetViewButtonMessage(m_ObjPanel, "YES", "Anchor_Center/window/Button/btn_YES");
		this.SetViewButtonMessage(m_ObjPanel, "NO", "Anchor_Center/window/Button/btn_NO");
		
		// アイテム
		GameObject itemgridObj = this.FindObject(m_ObjPanel, "Anchor_Center/window/Grid");
		if (itemgridObj != null)
		{

			m_Grid = itemgridObj.GetComponent<UIGrid>();
			
			// Only the first child survives, hidden, as the template for AddItemObj; every other
			// child is destroyed.
			int max = itemgridObj.transform.childCount;
			for(int i = 0; i < max; i ++)
			{
				Transform itemTran = itemgridObj.transform.GetChild(i);
				if(itemTran != null)
				{
					GameObject itemObj = itemTran.gameObject;
					if(i == 0)
					{
						m_ItemObject = itemObj;
						m_ItemObject.SetActive(false);
					}
					else
					{
						GameObject.Destroy(itemObj);
					}
				}
			}
		}
		
		// SetItems runs first because SetAppleCandy checks whether any items were listed.
		SetItems();
		SetAppleCandy();
	}
	
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if(m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);
			// Reposition runs after activation so the grid lays out the rows that are now active.
			m_Grid.Reposition();
			
			UITweener[] tweens = m_ObjPanel.GetComponentsInChildren<UITweener>();
			if(tweens != null)
			{
				foreach(UITweener tween in tweens)
				{
					// Only tweens in group 100 are restarted from their beginning.
					if(tween.tweenGroup == 100)
					{
						tween.ResetToBeginning();
						tween.PlayForward();
					}
				}
			}
		}
	}
	
	protected override void StateOpen_Main(sysStateMachine state)
	{
		state.RequestState("main");
	}
	
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}
	
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}
	
	protected override void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}
	
	protected override void StateClose_End(sysStateMachine state)
	{
		if(m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}
	
	// タッチイベント.
	private enum TouchEvent
	{
		YES,	// OK
		NO,
		
		MAX,
	}
	
	private GameObject m_ObjPanel;
	private UIGrid m_Grid;
	private GameObject m_ItemObject;
	
	private System.Action m_OnTouchYesCallback;
	private System.Action m_OnTouchNoCallback;

	private List<GainItemData> m_GainItemDataList = new List<GainItemData>();
	
	/// <summary>
	/// One listed item and the count shown for it; the count starts at 1 until SetCount overrides
	/// it.
	/// </summary>
	private class GainItemData
	{
		public GainItemData(appItemParam.ItemData data)
		{
			m_ItemData = data;
			
			m_Count = 1;
		}

		public GainItemData(string itemId)
		{
			m_ItemData = appItemParam.GetItemMatData(itemId);

			m_Count = 1;
		}

		public appItemParam.ItemData ItemData
		{
			get
			{
				return m_ItemData;
			}
		}

		public int Count
		{
			get
			{
				return m_Count;
			}
		}

		public void SetCount(int num)
		{
			m_Count = num;
		}

		private appItemParam.ItemData m_ItemData;
		public Texture2D texture;
		
		private int m_Count = 1;
	}
	
	private void SetAppleCandy()
	{
		if (m_ObjPanel == null)
		{
			return;
		}
		int candy = GameItem.Instance.GetCandy();
		string apStr = "×" + candy;
		string AppleCandyNumLabelId = "Anchor_Center/window/AppleCandy/Count";
		this.FindAndSetMessageToLabel(m_ObjPanel, AppleCandyNumLabelId, apStr);
		
		// With no items, the candy row moves to y = 0 within its parent.
		if(m_GainItemDataList.Count == 0)
		{
			GameObject appleObj = this.FindObject(m_ObjPanel, "Anchor_Center/window/AppleCandy");
			if(appleObj != null)
			{
				Vector3 pos = appleObj.transform.localPosition;
				pos.y = 0f;
				appleObj.transform.localPosition = pos;
			}
		}
	}
	
	// アイテムセット.
	private void SetItems()
	{
		if (m_Grid == null)
		{
			return;
		}

		// The list is cleared first so a rebuild does not duplicate entries; each box item then
		// takes its count from GameItem.
		m_GainItemDataList.Clear();
		appItemParam.ItemData[] data = GameItem.Instance.GetBoxItems();
		
		if(data != null && data.Length > 0)
		{
			for(int i = 0; i < data.Length; i ++)
			{
				int count = GameItem.Instance.GetItemCount(data[i].GetId());

				GainItemData addData = new GainItemData(data[i]);
				addData.SetCount(count);
				m_GainItemDataList.Add(addData);
			}
		}
		
		for (int i = 0; i < m_GainItemDataList.Count; i++)
		{
			AddItemObj(i, m_GainItemDataList[i]);
		}
		
		m_Grid.enabled = true;
		m_Grid.Reposition();
	}
	
	// アイテム設定.
	private void AddItemObj(int CreateId, GainItemData itemdata)
	{
		if (m_ItemObject == null)
		{
			return;
		}
		
		if (m_Grid == null)
		{
			return;
		}
		
		if (itemdata == null)
		{
			return;
		}
		
		if (itemdata.ItemData == null)
		{
			return;
		}
		
		GameObject addObj = m_ItemObject;
		// Index 0 turns the template itself into the first row, and later indexes clone it. A row
		// whose data is missing is skipped but keeps its index.
		if (CreateId != 0)
		{
			addObj = OP13Util.InstantiateUIObject(addObj);
		}
		
		addObj.SetActive(true);
		addObj.transform.parent = m_Grid.transform;
		addObj.transform.localPosition = Vector3.zero;
		addObj.transform.localScale = Vector3.one;
		addObj.name = "Item" + CreateId.ToString("000");
		
		GameObject iconFrame = this.FindObject(addObj, "Item_frame");
		if(iconFrame != null)
		{
			UISprite sp = iconFrame.GetComponent<UISprite>();
			if(sp != null)
			{
				// Rank minus one is matched against Rarity. RARE and SUPERRARE pick their own
				// frame sprites; any other value keeps the plain treasure box frame.
				int itemType = itemdata.ItemData.GetRank() - 1;
				
				string spstr = "result_list_treasurebox";
				switch(itemType)
				{
				case (int)appItemParam.ItemData.Rarity.RARE:
						spstr = "result_list_treasureboxRare";
					break;
				case (int)appItemParam.ItemData.Rarity.SUPERRARE:
						spstr = "result_list_treasureboxSuperRare";
					break;
				}
				sp.spriteName = spstr;
			}
		}
		
		int count = (int)itemdata.Count;
		// The count shows as "×" followed by the number, e.g. ×3.
		string cstr = "×" + count;
		this.FindAndSetMessageToLabel(addObj, "Count", cstr);
		
	}
}
