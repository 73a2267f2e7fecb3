/*
 * Shows the player's purchase history as a scrolling list inside a loaded panel, driven by the
 * base view's state callbacks. The connect state clears the row data and requests the shop
 * history; success and failure both move on to "load", and on success the response is kept in
 * mShopHistory. Connect end turns that response into DrawInfo rows, and load end instantiates the
 * panel, turns two grid children into row templates and clones one row per DrawInfo. The rows must
 * therefore exist before Panel_Initialize runs, and the scroll arrows are only driven once opening
 * has finished.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class appSystemBuyingHistoryView : appViewBase
{
	/// <summary>
	/// One display row: local purchase time, the id used to look up a display name, the price text
	/// shown as is, and a type that picks which table AddButton resolves the name from.
	/// </summary>
	private class DrawInfo
	{
		public int m_type;
		public System.DateTime m_date = System.DateTime.Now;
		public string m_itemID = string.Empty;
		public string m_price = string.Empty;
		
		public DrawInfo(System.DateTime date, string itemID, string price, int type)
		{
			// The date is converted once here, so AddButton only has to format it.
			m_date = Utilitys.ConvertLocaleDateTime( date );
			m_itemID = itemID;
			m_price = price;
			m_type = type;	// 0:アイテム 2:チケット等 それ以外:レシピ
		}

		public DrawInfo()
		{
		}
	}
	
	
	private enum TouchEvent
	{
		RETURN = 0,
		MAX,
	}
	private GameObject m_ObjPanel;			//!< パネルのゲームオブジェクト
	private UIGrid m_Grid = null;			//!< 購入履歴リスト表示のグリッドオブジェクト
	private UIScrollView m_ScrollView = null;
	private GameObject m_ButtonObj01 = null;
	private GameObject m_ButtonObj02 = null;
	private GameObject m_ArrowPrev   = null;
	private GameObject m_ArrowNext   = null;
	private appNetElm_ShopHistory.Response mShopHistory = null;

	
	/// <summary>
	/// Filled by SetDebugDrawInfo and read by Initialize_DrawInfo; entry i becomes row i in the
	/// grid.
	/// </summary>
	private List<DrawInfo> m_DrawInfoList = new List<DrawInfo>();
	
	
	public appSystemBuyingHistoryView(string id)
		: base(id)
	{ }
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="controller">コントローラ</param>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		//タッチメッセージの登録
		touchEvent.Initialize((int)TouchEvent.MAX);
		// Only RETURN is wired, to the base class OnTouchReturn; this view registers no other
		// touch handlers.
		touchEvent.SetProcess((int)sysEventController.Type.SINGLE, TouchEvent.RETURN, OnTouchReturn);
	}
	/// <summary>
	/// 開放
	/// </summary>
	public override void Release()
	{
		//基底処理
		base.Release();
		//ポップアップオブジェクトの削除
		if (m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel); m_ObjPanel = null;
		}
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		base.Update();

		// The arrows follow the scroll position only after opening has finished; before that they
		// are forced hidden.
		if (m_Grid != null && m_ArrowPrev != null && m_ArrowNext != null)
		{
			if (m_OpenEnd == true)
			{
				sysViewBaseExtention.UpdateOnGridForArrow(this, m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical);
			}
			else
			{
				m_ArrowPrev.gameObject.SetActive(false);
				m_ArrowNext.gameObject.SetActive(false);
			}
		}
		
	}
	/// <summary>
	/// 背景面の更新
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	protected override void StateChange(sysStateMachine state)
	{ }
	
	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// Cleared before each request so reconnecting does not append duplicate rows.
		m_DrawInfoList.Clear();
		
		var task = new appNetElm_ShopHistory();
		// An error still advances to load, so the panel opens with whatever mShopHistory already
		// holds, which gives an empty list when it was never set.
		task.OnError = delegate(appNetworkElement elm)
		{
			state.RequestState("load");
		};
		task.OnSuccess = delegate(appNetworkElement elm)
		{
			mShopHistory = elm.GetResponse<appNetElm_ShopHistory.Response>();
			
			state.RequestState("load");
		};
		appNetwork.instance.RequestAdd(task);
	}
	
	protected override void StateConnect_Main(sysStateMachine state)
	{ }
	
	protected override void StateConnect_End(sysStateMachine state)
	{
		// Must run before Panel_Initialize in the load state, because Initialize_DrawInfo builds
		// the rows from m_DrawInfoList.
		SetDebugDrawInfo();
	}
	
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		loader.RequestResource("buyLog", "Prefabs/UI/Panel_BuyRecord.prefab", typeof(GameObject));
	}
	
	protected override void StateLoad_End(sysStateMachine state)
	{
		var lid = loader.GetRequestInfo("buyLog");
		if (lid != null)
		{
			UnityEngine.Object asset = lid.asset;
			if (asset != null)
			{
				//表示物生成
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				
				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();
					Panel_Initialize();
				}
				// The request info is removed only when an asset arrived; a null asset leaves it
				// registered and m_ObjPanel unset.
				loader.RemoveRequestInfo(lid);
			}
		}
	}
	
	private void Panel_Initialize()
	{
		m_ArrowPrev = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/List/Cursor/Up");
		if (m_ArrowPrev != null)
		{
			// Disabling UIButton keeps the arrows from reacting as buttons; Update switches them
			// on and off.
			m_ArrowPrev.GetComponent<UIButton>().enabled = false;
			m_ArrowPrev.gameObject.SetActive(false);
		}
		m_ArrowNext = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/List/Cursor/Down");
		if (m_ArrowNext != null)
		{
			m_ArrowNext.GetComponent<UIButton>().enabled = false;
			m_ArrowNext.gameObject.SetActive(false);
		}
		
		//バースデー情報を隠す
		var birthday = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Birthday");
		if (birthday != null)
		{
			birthday.SetActive(false);
		}
		
		//grid作成
		var scroll = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/List/Scroll View");
		if (scroll != null)
		{
			m_ScrollView = scroll.GetComponent<UIScrollView>();
			
			var tr = this.FindObject(scroll, "Grid");
			if (tr != null)
			{
				m_Grid = tr.GetComponent<UIGrid>();
				// The first two children, Item001 and Item002, become the even and odd row
				// templates and any further children are destroyed; the templates are moved under
				// the scroll view so they are no longer grid rows.
				int num = m_Grid.transform.childCount;
				for (int i = 0; i < num; i++)
				{
					GameObject news = this.FindObject(tr, "Item" + (i + 1).ToString("000"));
					if (news == null) continue;
					
					if (i == 0)
					{
						m_ButtonObj01 = news;
						m_ButtonObj01.name = "Item_Dummy01";
						m_ButtonObj01.transform.parent = m_ScrollView.transform;
						m_ButtonObj01.SetActive(false);
					}
					else if (i == 1)
					{
						m_ButtonObj02 = news;
						m_ButtonObj02.name = "Item_Dummy02";
						// Aligned with the first template so clones of either kind start from the
						// same position before AddButton sets their grid offset.
						m_ButtonObj02.transform.position = m_ButtonObj01.transform.position;
						m_ButtonObj02.transform.parent = m_ScrollView.transform;
						m_ButtonObj02.SetActive(false);
					}
					else
					{
						GameObject.Destroy(news);
					}
					
				}
			}
		}

		Initialize_DrawInfo();
		
		// Kept hidden until StateOpen_Begin activates it.
		m_ObjPanel.SetActive(false);
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		//表示ON
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);
			TweenPosition[] list = m_ObjPanel.GetComponentsInChildren<TweenPosition>();
			if (list != null)
			{
				//アニメーションオブジェクトをスタート状態にする
				foreach (TweenPosition tp in list)
				{
					// Only PAGE group tweens are restarted; other tweens in the panel keep their
					// current state.
					if (tp.tweenGroup != (int)TweenRaiseTools.TweenGroup.PAGE) continue;
					tp.ResetToBeginning();
					tp.PlayForward();
				}
			}
		}
	}
	
	protected override void StateOpen_Main(sysStateMachine state)
	{
			// Moves to main on the first frame without waiting for the tweens.
			state.RequestState("main");
	}
	
	protected override void StateOpen_End(sysStateMachine state)
	{
		// Setting m_OpenEnd lets Update start driving the arrows; the scroll view is reset again
		// now that the panel is active.
		m_OpenEnd = true;
		m_ScrollView.ResetPosition();
	}
	
	protected override void StateClose_Begin(sysStateMachine state)
	{ }
	
	protected override void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}
	
	protected override void StateClose_End(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}

	private void SetDebugDrawInfo()
	{
		// Builds one DrawInfo per purchase that has at least one item, in the dictionary's
		// enumeration order; nothing is added while mShopHistory is null.
		if(mShopHistory != null)
		{
				foreach (KeyValuePair<string, appNetElm_ShopHistory.DataPurchased> item in mShopHistory.purchase_history_list) {
					appNetElm_ShopHistory.DataPurchased dload = item.Value;
					
					if(dload.item_list == null)
					{
						continue;
					}
					if(dload.item_list.Length <= 0)
					{
						continue;
					}
					
					// The row shows the first item whose id contains "ticket", else the first
					// item: items ["a", "x_ticket"] give "x_ticket", items ["a", "b"] give "a".
					appNetElm_ShopHistory.DataPurchasedItem d_item = dload.item_list[0];
					
					for(int i = 0; i < dload.item_list.Length; i++)
					{
						
						if (dload.item_list[i].item_id.Contains("ticket") == true)
						{
							d_item = dload.item_list[i];
							break;
						}
					}
					
					DrawInfo draw_info = new DrawInfo(dload.get_date, d_item.item_id, dload.purchase_price, d_item.type);
					m_DrawInfoList.Add(draw_info);
				}
		}
	}
	
	private void Initialize_DrawInfo()
	{
		for (int i = 0; i < m_DrawInfoList.Count; i++) {
			AddButton(i, m_DrawInfoList[i]);
		}
		
		m_ScrollView.ResetPosition();
	}
	
	/// <summary>
	/// Clones the even or odd template for row Id, places it Id cell heights below the grid origin
	/// and fills the date, name and price labels; returns null without creating anything when
	/// either template is missing.
	/// </summary>
	private GameObject AddButton(int Id, DrawInfo drawInfo)
	{
		if (m_ButtonObj01 == null || m_ButtonObj02 == null) return null;
		GameObject obj = null;
		
		if (Id % 2 == 0) {
			obj = OP13Util.InstantiateUIObject(m_ButtonObj01) as GameObject;
		} else {
			obj = OP13Util.InstantiateUIObject(m_ButtonObj02) as GameObject;
		}
		
		//obj行列0に、実体化させる
		Vector3 tmp = obj.transform.localPosition;
		Vector3 lScale = obj.transform.localScale;
		obj.transform.parent = m_Grid.transform;
		obj.transform.localScale = lScale;
		obj.transform.localPosition = tmp;
		// Rows are stacked downward by hand: with cellHeight 80, row 3 sits at y = -240.
		obj.transform.localPosition = new Vector3(0, -m_Grid.cellHeight * Id, 0);
		obj.name = "List" + Id.ToString("000");
		
		{
			string date = Utilitys.GetLocaleDateTimeFormat(drawInfo.m_date);
			this.FindAndSetMessageToLabel(obj, "BG/Date", date);
		}
		
		// Type 2 names come from the ITEM message category, type 0 from item data and every other
		// type from recipe data; an id that does not resolve shows the "?????" placeholder.
		if (drawInfo.m_type == 2)
		{
			string message = "?????";
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, drawInfo.m_itemID);
			if(ma != null)
			{
				message = ma.GetString("base","name");
			}
			
			this.FindAndSetMessageToLabel(obj, "BG/Info", message);
		}
		else if (drawInfo.m_type == 0)
		{
			
			string message = "?????";
			appItemParam.ItemData item = appItemParam.GetItemData(drawInfo.m_itemID);
			if (item != null)
			{
				string resrult = item.GetName();
				// An item whose name is empty also keeps the placeholder, while the recipe branch
				// shows whatever GetName returns.
				if(string.IsNullOrEmpty(resrult) == false)
				{
					message = resrult;
				}
				
			}
			
			this.FindAndSetMessageToLabel(obj, "BG/Info", message);
		}
		else
		{
			string message = "?????";
			appRecipeParam.RecipeData recipe = appRecipeParam.GetRecipeData(drawInfo.m_itemID);
			if (recipe != null)
			{
				message = recipe.GetName();
			}
			this.FindAndSetMessageToLabel(obj, "BG/Info", message);
		}
		
		this.FindAndSetMessageToLabel(obj, "BG/price", drawInfo.m_price);
		obj.SetActive(true);
		
		return obj;
	}
}
