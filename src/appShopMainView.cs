/*
 * Runs the shop screen as a state-driven view. The connect state steps a coroutine that fetches
 * the shop list from the server. It turns regular and star-shop entries into ProductData, asks the
 * native store for prices, and picks the opening tab. The load state loads the panel prefab and
 * the icon packs, and the open and refresh states fill the grid with the rows for the current tab.
 * m_ProductsDefault keeps every fetched product, and m_Products keeps only the rows on screen, in
 * the order the button index values use. A tab press destroys the rows and goes through tabChange
 * to refresh, which rebuilds them, and Update runs the sale countdown every frame.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class appShopMainView : appViewBase
{
	private enum TouchEvent
	{
		RETURN,
		TRADE,
		ITEM,
		TABITEM,
		TABRECIPE,
		TABSTARSHOP,
		DETAIL,

		MAX
	}

	/// <summary>
	/// The numbers are compared directly with item types through CheckType((int)m_CurrentTab), so
	/// ITEM matches type 0, RECIPE type 1 and STARSHOP type 3. Tickets (type 2) are added to ITEM
	/// and type 4 to STARSHOP in MakeProductItems.
	/// </summary>
	public enum TAB
	{
		NONE = -1,
		ITEM,
		RECIPE,
		STARSHOP = 3,
	}

	/// <summary>
	/// Wraps one server product. The single-value accessors read only the first entry of item_list.
	/// price and price_symbol are filled in by routineConnection, and labelNum points at the row's
	/// owned-count label so UpdateProductItems can rewrite it.
	/// </summary>
	public class ProductData
	{
		public appNetElm_ShopList.DataProduct data;
		public int    price;
		public string price_symbol;
		public UILabel labelNum;

		// 情報取得

		public string product_id
		{
			get
			{
				if ( null != data )
				{
					return data.product_id;          
				}
				// With no data this gives an empty string, while item_id gives null.
				return string.Empty;
			}
		}
		
		
		public int Count
		{
			get
			{
				if ( null != data && null != data.item_list )
				{
					return data.item_list.Length;
				}
				// A null product or item list counts as zero items, so every loop over this.Count
				// does nothing.
				return 0;
			}
		}

		// インデクサ
		public appNetElm_ShopList.DataItem this[int index]
		{
			get
			{
				if ( null != data && null != data.item_list && index >= 0 && index < data.item_list.Length )
				{
					return data.item_list[index];
				}
				// An index out of range, or missing data, gives null instead of throwing.
				return null;
			}
		}

		public string item_id
		{
			get
			{
				// Uses the first item only. A product with no items gives null here and 0 from
				// num, gain_num and type.
				appNetElm_ShopList.DataItem itm = this[ 0 ];
				if ( null != itm )
				{
					return itm.item_id;
				}
				return null;
			}
		}
		public int num
		{
			get
			{
				appNetElm_ShopList.DataItem itm = this[ 0 ];
				if ( null != itm )
				{
					return itm.num;
				}
				return 0;
			}
		}

		public int gain_num
		{
			get
			{
				appNetElm_ShopList.DataItem itm = this[ 0 ];
				if ( null != itm )
				{
					return itm.gain_num;
				}
				return 0;
			}
		}

		public int type
		{
			get
			{
				appNetElm_ShopList.DataItem itm = this[ 0 ];
				if ( null != itm )
				{
					return itm.type;
				}
				return 0;
			}
		}
		
		/// <summary>
		/// True if any item has the given type; false for a product with no items.
		/// </summary>
		public bool CheckType( int type )
		{
			bool result = false;
			for ( int i = 0; i < this.Count; i++ )
			{
				if ( this[i].type == type )
				{
					result = true;
					break;
				}
			}
			return result;
		}

		public long time_limit
		{
			get
			{
				if ( null != data )
				{
					return data.time_limit;
				}
				return 0 ;
			}
		}

		public bool sale
		{
			get
			{
				if ( null != data )
				{
					return data.sale_flag != 0;
				}
				return false;
			}
		}

		/// <summary>
		/// Types 3 and 4 are the values routineConnection gives to star-shop items in place of 1
		/// and 2.
		/// </summary>
		public bool isStarProduct
		{
			get
			{
				bool result = false ;
				for (int i = 0; i < this.Count; i++)
				{
					appNetElm_ShopList.DataItem item = this[i];
					if ( null != item )
					{
						if (item.type == 3 || item.type == 4) {
							result = true;
							break;
						}
					}
				}
				return result ;
			}
		}

		/// <summary>
		/// A product with more than one item.
		/// </summary>
		public bool isSet
		{
			get
			{
				if ( this.Count > 1 )
				{
					return true ;
				}
				return false ;
			}
		}

		/// <summary>
		/// Type 2 marks a ticket (pass) item.
		/// </summary>
		public bool isTicket
		{
			get
			{
				bool result = false;
				for ( int i = 0; i < this.Count; i++ )
				{
					appNetElm_ShopList.DataItem item = this[i];
					if ( null != item )
					{
						if ( item.type == 2 )
						{
							result = true;
							break;
						}
					}
				}
				return result ;
			}
		}

		// パスID取得
		public string GetTicketId()
		{
			// Id of the first type-2 item, or null when the product holds no ticket.
			for ( int i = 0; i < this.Count; i++ )
			{
				appNetElm_ShopList.DataItem item = this[i];
				if ( null != item )
				{
					if ( item.type == 2 )
					{
						return item.item_id;
					}
				}
			}
			return null;
		}

		// パス購入時アイテムリスト取得
		public appNetworkElement.DataTicketInfoBonus[] GetTicketPurchaseItemList()
		{
			// Collects every non-ticket item as a bonus entry (id, count, type); gives an empty
			// array when the product holds only the ticket.
			List<appNetworkElement.DataTicketInfoBonus> result = new List<appNetworkElement.DataTicketInfoBonus>();
			for ( int i = 0; i < this.Count; i++ )
			{
				appNetElm_ShopList.DataItem item = this[i];
				if ( null != item )
				{
					if ( item.type != 2 )
					{
						appNetworkElement.DataTicketInfoBonus data = new appNetworkElement.DataTicketInfoBonus();
						data.item_id   = item.item_id ;
						data.number    = item.num;
						data.type      = item.type ;
						result.Add(data);
					}
				}
			}
			return result.ToArray();
		}

		// パスログイン時アイテムリスト取得
		public appNetworkElement.DataTicketInfoBonus[] GetTicketLoginItemList()
		{
			// Returns null when there is no ticket id, no stored ticket info or an empty
			// login_list. Otherwise it returns the bonus list under the first key the key
			// collection yields.
			string ticketId = GetTicketId();
			if ( string.IsNullOrEmpty(ticketId) )
			{
				return null;
			}
			appNetworkElement.DataTicketInfo data = appUserParam.current.GetTicketInfo(ticketId);
			if ( null == data )
			{
				return null;
			}
			if ( data.login_list.Keys.Count <= 0 )
			{
				return null;
			}
			// The keys are copied into an array only so the first key can be picked by index.
			string[] keys = new string[data.login_list.Keys.Count];
			data.login_list.Keys.CopyTo(keys,0);
			appNetworkElement.DataTicketInfoBonus[] result = data.login_list[keys[0]];
			return result;
		}
	}
	
	/// <summary>
	/// True when GameManager.Instance existed at construction; only then does Panel_Initialize show
	/// the back button.
	/// </summary>
	private bool m_IsGame ;
	private bool m_BgFilter;
	private GameObject m_ObjPanel;
	private GameObject m_ObjItemTemplate;
	private UIGrid	m_Grid  ;
	private GameObject m_ArrowPrev;
	private GameObject m_ArrowNext;
	/// <summary>
	/// Rows on screen for the current tab. A button's index value is a position in this array.
	/// </summary>
	private ProductData[] m_Products;
	/// <summary>
	/// Every fetched product. MakeProductItems filters this list each time the grid is rebuilt.
	/// </summary>
	private ProductData[] m_ProductsDefault;
	private UIButton m_ButtonTrade ;
	private UIButton m_ButtonTabItem ;
	private UIButton m_ButtonTabRecipe ;
	private UIButton m_ButtonTabStarShop ;
	/// <summary>
	/// NONE until the first run of routineConnection picks a tab. After that a reconnect keeps the
	/// tab.
	/// </summary>
	private TAB		m_CurrentTab = TAB.NONE;
	private TAB		m_FirstTab = TAB.NONE;
	private IEnumerator m_Routine;
	private sysResources.RequestInfo m_RequestPackItem;
	private sysResources.RequestInfo m_RequestPackEquip;
	/// <summary>
	/// When set, it picks the opening tab and the row the list scrolls to, and it takes precedence
	/// over m_FirstTab.
	/// </summary>
	private string m_FirstItemId;
	private bool m_ShopClosed;
	/// <summary>
	/// Holds both price UILabels and sale GameObjects; UIEndSale tells them apart with casts.
	/// </summary>
	private List<UnityEngine.Object> m_SaleObjectList = new List<UnityEngine.Object>();
	/// <summary>
	/// The last non-yellow price colour, put back on sale prices when the sale ends.
	/// </summary>
	private Color m_PriceLabelColor = Color.white;
	private GameObject m_EmptyObject ;
	private UILabel m_LabelSaleTitle;
	private UITweener[] m_SaleTweenList;
	/// <summary>
	/// Replaced by the scroll area's collider in Panel_Initialize, if one is found.
	/// </summary>
	private Collider m_DragScrollMainCollider = new Collider();
	/// <summary>
	/// Row background colliders. Each row adds one, and refresh clears the list before rebuilding.
	/// </summary>
	private List<Collider> m_DragScrollCollider = new List<Collider>();
	/// <summary>
	/// Only the colliders DisableAllCollider switched off, so EnableAllCollider turns back on just
	/// those.
	/// </summary>
	private List<Collider> m_DisableColliderList = new List<Collider>();
	private bool m_IsReconnect;
	/// <summary>
	/// State that refresh returns to, saved before a rebuild is requested.
	/// </summary>
	private string m_NextState;
	private bool m_IsRefreshItemList;
	/// <summary>
	/// Lets the star-shop tips dialog open at most once for this view instance.
	/// </summary>
	private bool m_CanShowStarShopDialog = true;
	/// <summary>
	/// Set from the shop list response: true when first_billing_flag is 0.
	/// </summary>
	static private bool m_FirstBilling = false;

	static public bool FirstBilling{
		get{ return m_FirstBilling ; }
		set{ m_FirstBilling = value ; }
	}

	public appShopMainView( string id ) : base(id)
	{
		if ( null != GameManager.Instance )
		{
			m_IsGame = true;
		}
	}
	
	public appShopMainView( string id,bool bgFilter) : base(id)
	{
		if ( null != GameManager.Instance )
		{
			m_IsGame = true;
		}
		m_BgFilter = bgFilter ;
	}
	
	/// <summary>
	/// Tab choice from an item: routineConnection uses the item's colour to pick STARSHOP or ITEM,
	/// and SetFirstItemPosition scrolls to its row.
	/// </summary>
	public appShopMainView( string id ,string firstItemId,bool bgFilter) : base(id)
	{
		if ( null != GameManager.Instance )
		{
			m_IsGame = true;
		}
		m_FirstItemId = firstItemId;
		m_BgFilter    = bgFilter;
	}
	
	public appShopMainView( string id ,TAB firstTab,bool bgFilter) : base(id)
	{
		if ( null != GameManager.Instance )
		{
			m_IsGame = true;
		}
		m_FirstTab = firstTab;
		m_BgFilter    = bgFilter;
	}

	/// <summary>
	/// Adds shopClosed, refresh and tabChange to the state machine. It then binds each TouchEvent
	/// slot to its handler in group 0.
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		state.AddState( "shopClosed"	,new sysStateMachine.StateMethod(this.StateShopClosed_Begin),null			,new sysStateMachine.StateMethod(this.StateShopClosed_End));
		state.AddState( "refresh"	,new sysStateMachine.StateMethod(this.StateRefresh_Begin),null			,new sysStateMachine.StateMethod(this.StateRefresh_End));
		state.AddState( "tabChange"	,new sysStateMachine.StateMethod(this.StateTabChange_Begin),new sysStateMachine.StateMethod(this.StateTabChange),new sysStateMachine.StateMethod(this.StateTabChange_End));
		base.Initialize( controller );
		
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( 0, TouchEvent.RETURN, new sysEventController.EventProcess( this.OnTouchReturn ) );
		touchEvent.SetProcess( 0, TouchEvent.TRADE, new sysEventController.EventProcess( this.OnTouchTrade ) );
		touchEvent.SetProcess( 0, TouchEvent.ITEM, new sysEventController.EventProcess( this.OnTouchItem ) );
		touchEvent.SetProcess( 0, TouchEvent.TABITEM, new sysEventController.EventProcess( this.OnTouchTabItem ) );
		touchEvent.SetProcess( 0, TouchEvent.TABRECIPE, new sysEventController.EventProcess( this.OnTouchTabRecipe ) );
		touchEvent.SetProcess( 0, TouchEvent.TABSTARSHOP, new sysEventController.EventProcess( this.OnTouchTabStarShop ) );
		touchEvent.SetProcess( 0, TouchEvent.DETAIL, new sysEventController.EventProcess( this.OnTouchDetail ) );
	}
	
	/// <summary>
	/// Unloads both icon packs and destroys the panel instance before the base class releases the
	/// rest.
	/// </summary>
	public override void Release()
	{
		if ( null != m_RequestPackEquip )
		{
			m_RequestPackEquip.Unload();
		}

		if ( null != m_RequestPackItem )
		{
			m_RequestPackItem.Unload();
		}
		if ( null != m_ObjPanel )
		{
			UnityEngine.Object.Destroy ( m_ObjPanel );
			m_ObjPanel = null;
		}
		// 親クラスで解放する.
		base.Release();
	}
	
	public override void Update()
	{
		base.Update();

		// 上下矢印更新
		if ( m_State.GetCurrentStateName() != "main" || m_Products == null || m_Products.Length <= 0 )
		{
			if ( m_ArrowPrev != null && m_ArrowPrev.activeSelf == true )
			{
				m_ArrowPrev.SetActive( false );
			}
			if ( m_ArrowNext != null && m_ArrowNext.activeSelf == true )
			{
				m_ArrowNext.SetActive( false );
			}
		}
		else
		{
			if ( m_Grid != null && m_ArrowPrev != null && m_ArrowNext != null )
			{
				this.UpdateOnGridForArrow( m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical );
			}
		}

		// Checked every frame. Once the sale is over, UIEndSale clears its lists, so later calls
		// find nothing to undo; until then the countdown text is rewritten.
		if ( IsEndSale() )
		{
			UIEndSale();
		}
		else
		{
			UpdateSaleUI();
		}
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	public void SetReconnectOn()
	{
		m_IsReconnect = true;
	}
	
	public void SetRefreshOn()
	{
		m_IsRefreshItemList = true;
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		// 通信再接続フラグ
		string nextState = null;
		// Reconnect takes precedence over refresh. m_IsReconnect is cleared in StateConnect_End,
		// not here, because StateConnect_Main still reads it to pick refresh over load.
		if ( true == m_IsReconnect )
		{	// connect
			nextState = "connect";
		}
		else if ( true == m_IsRefreshItemList )
		{	// refresh
			nextState = "refresh";
		}
		if ( false == string.IsNullOrEmpty(nextState) )
		{
			// Destroys the built rows but keeps the hidden template that new rows are copied from.
			for ( int i = 0; i < m_Grid.transform.childCount; i++ )
			{
				Transform child = m_Grid.transform.GetChild(i);
				if ( null != child )
				{
					if ( child.gameObject != m_ObjItemTemplate )
					{
						GameObject.Destroy(child.gameObject);
					}
				}
			}
			
			// Saves the current state so StateRefresh_Begin can return to it after rebuilding.
			m_NextState = m_State.GetCurrentStateName();
			m_State.RequestState( nextState );
			m_IsRefreshItemList = false;
		}

		// Rewrites the owned counts on rows already built, since purchases made elsewhere may have
		// changed them.
		UpdateProductItems();

		if ( null != HomeManager.Instance )
		{
			HomeManager.Instance.SetHomeUIButtons( true, false, false, false );
		}
		SetEnableAllCollider(true);

		// Tab buttons are updated after a 0.1 second delay, not straight away.
		ManagerBase.current.ExecuteLater(0.1f, () => {
          	UpdateTab();
		});
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if ( null != HomeManager.Instance )
		{
			HomeManager.Instance.SetHomeUIButtons( true, true, true, true );
		}
		SetEnableAllCollider(false);
	}

	private void SetEnableAllCollider( bool isEnable )
	{
		if ( true == isEnable )
		{
			EnableAllCollider();
		}
		else
		{
			DisableAllCollider();
		}
	}

	private void EnableAllCollider()
	{
		// Nothing was recorded, so nothing is turned back on.
		if ( m_DisableColliderList.Count <= 0 )
		{
			return;
		}
		for ( int i = 0; i < m_DisableColliderList.Count; i++ )
		{
			m_DisableColliderList[i].enabled = true;
		}
		m_DisableColliderList.Clear();
	}

	private void DisableAllCollider()
	{
		if ( null == m_ObjPanel )
		{
			return;
		}
		// Includes inactive children. Only colliders that were enabled are turned off and
		// recorded, so ones already disabled stay that way after EnableAllCollider.
		Collider[] colliders = m_ObjPanel.GetComponentsInChildren<Collider>(true);
		if ( null == colliders || colliders.Length <= 0 )
		{
			return;
		}
		m_DisableColliderList.Clear();
		for ( int i = 0; i < colliders.Length; i++ )
		{
			if ( true == colliders[i].enabled )
			{
				colliders[i].enabled = false;
				m_DisableColliderList.Add(colliders[i]);
			}
		}
	}

	private bool OnTouchTrade( sysEventController.Message msg )
	{
		return false;
	}

	private bool OnTouchItem( sysEventController.Message msg )
	{
		// msg.ivalue is the row index MakeProductItems stored on the buy button, an index into
		// m_Products.
		Debug.Log("選択：" + m_Products[msg.ivalue].num);

		ProductData p = m_Products[msg.ivalue];
		NextView(p);
		return false;
	}

	private void NextView( ProductData product )
	{
		if ( null == product )
		{
			return ;
		}

		// A ticket that still has days left does nothing; its buy button is also disabled in
		// MakeProductItems.
		if ( product.isTicket )
		{
			int days = appUserParam.current.GetTicketDays(product.GetTicketId());
			if ( days > 0 )
			{	// 購入済み
				return;
			}
		}

		AudioController.Play( GameDefines.SE_OK );
		if ( product.isStarProduct) {
			if ( product.isStarProduct ) {
				bool isShort = false ;
				// The player counts as short of stars with a balance of 0 or one below the price.
				// Example: a balance of 40 against a price of 50 passes isShort = true to the
				// confirm view.
				int have = appUserParam.current.Star ;
				if( have == 0 || have < product.price ){
					isShort = true ;
				}

				viewController.Push( "shopStarItemConf", new appShopStarItemConfView( "shopStarItemConf" , product, isShort ) );	
			}

		}else{
			viewController.Push( "shopPurchase", new appShopPurchaseView( "shopPurchase", product ) );
		}
	}
	
	private bool OnTouchDetail( sysEventController.Message msg )
	{
        AudioController.Play( GameDefines.SE_OK );
		// Same row index as OnTouchItem, taken from the detail button's value.
		viewController.Push( "ItemDetail", new appShopItemDetailView( "ItemDetail", m_Products[msg.ivalue]) );
		return false;
	}

	// 切替タブ押下時の処理
	private bool OnTouchTabItem( sysEventController.Message msg )
	{
		// Pressing the tab already shown does nothing, so the list is not rebuilt.
		if ( m_CurrentTab == TAB.ITEM )
		{	// 同じタブ
			return false;
		}
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		OnChangeTab( TAB.ITEM );
		return false;
	}
	
	private bool OnTouchTabRecipe( sysEventController.Message msg )
	{
		if ( m_CurrentTab == TAB.RECIPE )
		{	// 同じタブ
			return false;
		}
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		OnChangeTab( TAB.RECIPE );
		return false;
	}

	private bool OnTouchTabStarShop( sysEventController.Message msg )
	{
		if ( m_CurrentTab == TAB.STARSHOP )
		{	// 同じタブ
			return false;
		}
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		OnChangeTab( TAB.STARSHOP );
		return false;
	}

	private void OnChangeTab( TAB tab )
	{
		// Set before the rebuild so MakeProductItems filters by the new tab.
		m_CurrentTab = tab;

		// 表示実体物削除
		for ( int i = 0; i < m_Grid.transform.childCount; i++ )
		{
			Transform child = m_Grid.transform.GetChild(i);
			if ( null != child )
			{
				if ( child.gameObject != m_ObjItemTemplate )
				{
					GameObject.Destroy(child.gameObject);
				}
			}
		}

		// tabChange waits one extra update before it requests refresh, which then returns to the
		// saved state.
		m_NextState = m_State.GetCurrentStateName();
		m_State.RequestState( "tabChange" );
	}
	
	#region Connect

	protected override void StateChange(sysStateMachine state)
	{
	}

	private Guid m_ConnectingUIGuid = Guid.Empty;

	/// <summary>
	/// Shows the connecting indicator and creates the coroutine that StateConnect_Main advances one
	/// step per call.
	/// </summary>
	protected override void StateConnect_Begin( sysStateMachine state )
	{
		ConnectingUICreate();
		m_Routine = routineConnection();
	}

	protected override void StateConnect_Main( sysStateMachine state )
	{
		// 通信処理
		if ( m_Routine.MoveNext() == false )
		{
			m_Routine = null;

			// After a reconnect the panel and packs are already loaded, so it goes to refresh; the
			// first connect goes to load. Errors and a closed shop also go on this way; load then
			// sends a closed shop to shopClosed.
			if ( m_IsReconnect )
			{
				state.RequestState( "refresh" );
			}
			else
			{
				state.RequestState( "load" );
			}
		}
	}

	protected override void StateConnect_End( sysStateMachine state )
	{
		m_IsReconnect = false;
		ConnectingUIRelease();
	}

	IEnumerator routineConnection()
	{
		TAB firstTab = TAB.NONE;
		// A first item with a yellow colour opens STARSHOP, and any other known item opens ITEM.
		// An unknown item id leaves the choice to the sale check below.
		if ( false == string.IsNullOrEmpty(m_FirstItemId) )
		{
			appItemParam.ItemData itemData = appItemParam.GetItemData(m_FirstItemId);
			if ( null != itemData )
			{
				if ( itemData.GetColor() == appItemParam.ItemData.Color.YELLOW )
				{	// カラーを黄色にしたら、技売りへ
					firstTab = TAB.STARSHOP;
				}
				else
				{	// それ以外はアイテムへ
					firstTab = TAB.ITEM;
				}
			}
		}
		else if ( m_FirstTab != TAB.NONE)
		{
			firstTab = m_FirstTab;
		}

		bool error = false ;
		bool   wait = false;
		string[] productIds = new string[ 0 ];

		// サーバーに依頼.
		wait = true;
		error = false;
		appNetElm_ShopList apiShopList = new appNetElm_ShopList();
		// Both callbacks clear wait so the loop below ends. The indicator may be released twice on
		// error, which ConnectingUIRelease allows.
		apiShopList.OnError = (appNetworkElement elm) =>
		{
			error = true;
			wait = false;
			ConnectingUIRelease();
		};
		apiShopList.OnSuccess = (appNetworkElement elm) =>
		{
			wait = false;
		};
		appNetwork.instance.RequestAdd( apiShopList );
		
		while( wait )
		{
			yield return null;
		}

		if ( error )
		{
			ConnectingUIRelease();
			yield break;
		}

		appNetElm_ShopList.Response shopList = apiShopList.GetResponse<appNetElm_ShopList.Response>();

		// A shop_flag of 0 marks the shop as closed; the coroutine ends with no products.
		if ( shopList.shop_flag == 0 )
		{	// ショップ閉鎖
			// ローディングUI削除
			ConnectingUIRelease();

			m_ShopClosed = true;
			yield break;
		}

		appUserParam.current.UpdateTicketInfo( shopList.ticket_list );
		FirstBilling = ( shopList.first_billing_flag == 0 );

		// XXX セール時間反映
		appUserParam.current.UpdateShopSaleTimeLimit(shopList.sale_time_limit);

		List<ProductData> productList = new List<ProductData>();
		List<string> productIdList = new List<string>();
		foreach( KeyValuePair<string,appNetElm_ShopList.DataProduct> data in shopList.shop_list )
		{
			if ( null == data.Value )
			{
				continue;
			}
			
			ProductData product = new ProductData();
			product.data = data.Value;

			// A recipe the player already owns is left out of the product list.
			if ( product.CheckType( 1 ) )
			{	// レシピの場合
				appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(product.item_id);
				if ( null != recipeData )
				{
					appUserParam.HaveItem haveItem = appUserParam.current.GetItem( recipeData.Category, recipeData.GetId() );
					if ( null != haveItem && haveItem.Num > 0 )
					{	// 所持済み
						continue;
					}
				}
			}

			// Product ids are collected only for regular products. They all come before star
			// products in productList, so productIds[i] matches m_Products[i].
			productIdList.Add( product.data.product_id );
			// When no tab was given, the first product on sale picks the tab from the type of its
			// first item.
			if ( firstTab == TAB.NONE )
			{
				if ( true == product.sale )
				{
					switch ( product.type )
					{
					case 0 :
					case 2 :	firstTab = TAB.ITEM ;
							break;
					case 1 : 	firstTab = TAB.RECIPE ;
							break;
					case 3 :
					case 4 :
							firstTab = TAB.STARSHOP ;
							break;
					}
				}
			}
			productList.Add( product );
		}
		if ( null != shopList.star_shop_list && 0 < shopList.star_shop_list.Count ) {
			string[] keyArray = new string[ shopList.star_shop_list.Count ];
			shopList.star_shop_list.Keys.CopyTo( keyArray, 0 );
			for ( int i = 0 ; i < keyArray.Length; ++i )
			{
				appNetElm_ShopList.DataStarProduct dataStarProduct = shopList.star_shop_list[ keyArray[ i ] ];
				if ( null != dataStarProduct )
				{
					ProductData product = new ProductData();
					product.data = new appNetElm_ShopList.DataProduct();
					// Array CopyTo copies references, so the type rewrite below also changes the
					// DataItem objects in the response.
					product.data.item_list = new appNetElm_ShopList.DataItem[ dataStarProduct.item_list.Length ] ;
					dataStarProduct.item_list.CopyTo( product.data.item_list, 0 );
					
					bool isContinue = false ;
					for (int j = 0; j < product.data.item_list.Length; j++) {

						// Star-shop type 1 becomes 3 and type 2 becomes 4, keeping them apart from
						// regular items and recipes in CheckType.
						if( product.data.item_list[j].type == 1) {
							product.data.item_list[j].type = 3 ;
						}else if( product.data.item_list[j].type == 2) {
							product.data.item_list[j].type = 4 ;
						}

						// Each type-4 entry looks up the recipe of the product's first item; a
						// missing or owned recipe drops the whole star product.
						if( product.data.item_list[j].type == 4){
							appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(product.item_id);
							if ( null == recipeData )
							{
								isContinue = true ;
								break;
							}
							appUserParam.HaveItem haveItem = appUserParam.current.GetItem( recipeData.Category, recipeData.GetId() );
							if ( null != haveItem && haveItem.Num > 0 )
							{	// 所持済み
								isContinue = true ;
								break;
							}
						}
					}

					if( isContinue == true ){
						continue ;
					}

					// Star products are keyed by their sale id, priced in stars, and shown as the
					// tender text followed by the price. Example: need_star 50 gives the tender
					// text with "50" after it.
					product.data.product_id = dataStarProduct.star_sale_id.ToString();
					product.price = dataStarProduct.need_star;

					product.price_symbol = this.GetUIMessageFromMessageParam( "Panel_Shop", "Star", "tender" ) + product.price ;

					productList.Add(product);
				}
			}
		}

		m_Products = productList.ToArray();
		productIds = productIdList.ToArray();

		// Regular prices come from the native store. The coroutine waits while the request is
		// PROCESS, and on failure the price_symbol values stay unset.
		if ( productIds.Length > 0 )
		{
			appDebugMenu.Log( "request product .... " );
			if ( NativePlugin.requestProduct(productIds) )
			{
				while( NativePlugin.getRequestStatus() == NativePlugin.eRequestStatus.PROCESS )
				{
					yield return null;
				}
				if ( NativePlugin.getRequestStatus() == NativePlugin.eRequestStatus.FAILED )
				{
					appDebugMenu.LogWarning( "request product connection failed...." );
				}
				else
				{
					for ( int i = 0; i < productIds.Length; i++ )
					{
						// Writes by position, which relies on regular products filling the front
						// of m_Products. Example: three regular and two star products give
						// productIds of length 3, so only m_Products[0..2] are written here.
						string priceSymbol = NativePlugin.getPrice(productIds[i]);
						m_Products[i].price_symbol = priceSymbol;
					}
				}
			}
			else
			{
				appDebugMenu.LogWarning( "request product failed...." );
			}
		}
		
		// Runs only on the first fetch. The default is RECIPE, or ITEM when no product has a
		// type-1 item, and a tab chosen earlier overrides both.
		if ( m_CurrentTab == TAB.NONE )
		{	// 無指定の場合
			m_CurrentTab = TAB.RECIPE;
			if( firstTab == TAB.NONE ){
				//売却券じゃないかチェック 
				
				bool isGotoItemTab = true;
				foreach(ProductData prd in m_Products ){
					if( prd.CheckType(1) ){
						isGotoItemTab = false;
					}
				}

				if( isGotoItemTab ){
					firstTab =  TAB.ITEM ;
				}
			}

			if ( firstTab != TAB.NONE )
			{
				m_CurrentTab = firstTab;
			}
		}

		// 再描画用
		m_ProductsDefault = new ProductData[ m_Products.Length ];
		m_Products.CopyTo( m_ProductsDefault , 0 );
	}

	private void ConnectingUICreate()
	{
		// Creates at most one indicator; the Guid records it until release.
		if ( m_ConnectingUIGuid == Guid.Empty )
		{
			m_ConnectingUIGuid = NowLoading.Create( NowLoading.Type.Connecting );
		}
	}

	private void ConnectingUIRelease()
	{
		// Does nothing after the first call, so repeated releases are harmless.
		if ( m_ConnectingUIGuid != Guid.Empty )
		{	// ローディングUI破棄
			NowLoading.Release( m_ConnectingUIGuid );
			m_ConnectingUIGuid = Guid.Empty;
		}
	}

	#endregion


	#region Load

	// ロード完了待ち
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// The panel already exists after a reconnect, so nothing is requested again.
		if ( true == m_IsReconnect )
		{	// 再接続の場合は、ローディング済み
			return;
		}
		loader.RequestResource( "shopMain", "Prefabs/UI/Panel_Shop.prefab", typeof(GameObject) );
		
		if ( null != m_ProductsDefault )
		{
			List<string> itemPackNameList = new List<string>();
			List<string> equipPackNameList = new List<string>();
			foreach( ProductData productData in m_ProductsDefault ) 
			{
				// Recipe icons (types 1 and 4) come from the Equip pack under the gained item's
				// name. Ticket icons come from the Item pack under the ticket id, and other items
				// from the Item pack under their icon name.
				if ( productData.CheckType( 1 ) || productData.CheckType( 4 ) )
				{	// レシピの場合
					appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(productData.item_id);
					if ( null != recipeData )
					{
						equipPackNameList.Add( recipeData.GainItem + ".png" );
					}
					continue;
				}
				else if ( productData.isTicket )
				{	// パスの場合
					itemPackNameList.Add( productData.GetTicketId()+ ".png");
					continue ;
				}
				else
				{	// それ以外の場合
					appItemParam.ItemData itemData = appItemParam.GetItemData( productData.item_id );
					if ( null != itemData )
					{
						itemPackNameList.Add( itemData.GetIconName() + ".png" );
					}
				}
			}
			// A pack is requested only when it has names; the load checks and LoadPackTexture
			// treat a null request as nothing to wait for.
			if ( itemPackNameList.Count>0 )
			{
				m_RequestPackItem = appResources.instance.LoadCommonPack( "Common2/GUI/Item.pack", itemPackNameList.ToArray(),null, false );
			}
			if ( equipPackNameList.Count>0 )
			{
				m_RequestPackEquip = appResources.instance.LoadCommonPack( "Common2/GUI/Equip.pack", equipPackNameList.ToArray(),null, false );
			}
		}
	}

	protected override void StateLoad_Main( sysStateMachine state )
	{
		// Waits for the prefab and for any pack that was requested.
		if ( loader.IsLoaded() &&
			 ( null == m_RequestPackItem || !m_RequestPackItem.isBusy) &&
			 ( null == m_RequestPackEquip || !m_RequestPackEquip.isBusy) )
		{
			// 店舗が閉鎖されている
			if ( m_ShopClosed )
			{
				state.RequestState( "shopClosed" );
			}
			else
			{
				state.RequestState( "idle" );
			}
		}
	}

	// 開始
	protected override void StateLoad_End( sysStateMachine state )
	{
		sysLoader.RequestInfo key = loader.GetRequestInfo( "shopMain" );
		if ( key != null )
		{
			UnityEngine.Object prefab = key.asset;
						
			if( prefab != null )
			{
				// Parents the panel under the MainAnchor tag with a reset scale, then binds its
				// parts; the loader entry is removed after it is used.
				m_ObjPanel = OP13Util.InstantiateUIObject(prefab);
				if ( null != m_ObjPanel )
				{
					m_ObjPanel.transform.SetParentWithTag( "MainAnchor" );
					m_ObjPanel.transform.ResetLocalScale();
					Panel_Initialize();
				}
				loader.RemoveRequestInfo( key );
			}
		}
	}

	private void Panel_Initialize()
	{
		string path = string.Empty;
		GameObject obj = null;

		path = "Anchor_TopCenter/Window/ButtonTrade";
		obj = this.FindObject(m_ObjPanel,path);
		if ( null != obj )
		{
			obj.SetActive(false);
		}

		GameObject objScroll = this.FindObject(m_ObjPanel,"Anchor_TopCenter/Window/scroll");
		if ( null != objScroll )
		{
			Collider collider = objScroll.GetComponent<Collider>();
			if ( null != collider )
			{
				m_DragScrollMainCollider = collider;
			}
		}

		m_EmptyObject = this.FindObject(m_ObjPanel,"Anchor_TopCenter/Window/Empty");

		// タブボタン
		path = "Anchor_TopCenter/Window/ButtonTab/Button002";
		this.SetViewButtonMessage(m_ObjPanel, "TABITEM", path);
		obj = this.FindObject(m_ObjPanel,path);
		if ( null != obj )
		{
			m_ButtonTabItem = obj.GetComponent<UIButton>();
		}
		path = "Anchor_TopCenter/Window/ButtonTab/Button001";
		this.SetViewButtonMessage(m_ObjPanel, "TABRECIPE", path);
		obj = this.FindObject(m_ObjPanel,path);
		if ( null != obj )
		{
			m_ButtonTabRecipe = obj.GetComponent<UIButton>();
		}
		path = "Anchor_TopCenter/Window/ButtonTab/Button003";
		this.SetViewButtonMessage(m_ObjPanel, "TABSTARSHOP", path);
		obj = this.FindObject(m_ObjPanel,path);
		if ( null != obj )
		{
			m_ButtonTabStarShop = obj.GetComponent<UIButton>();
		}
		
		// The sale title is bound only when a sale has time left at this point; otherwise
		// m_LabelSaleTitle stays null and the countdown never writes it.
		int saleTimeLimit = appUserParam.current.GetShopSaleTimeLimit();
		if ( saleTimeLimit > 0 )
		{
			// UI
			string path_saleTitle = "Anchor_TopCenter/Window/SaleTitle";
			GameObject obj_saleTitle = this.FindObject(m_ObjPanel,path_saleTitle);
			if ( null != obj_saleTitle )
			{
				m_LabelSaleTitle  = obj_saleTitle.GetComponentInChildren<UILabel>();
				UpdateSaleUI();

				m_SaleTweenList = obj_saleTitle.GetComponentsInChildren<UITweener>();
			}
		}

		// バックボタン
		if ( m_IsGame )
		{
			GameObject back = this.FindObject(m_ObjPanel,"Anchor_TopLeft/ButtonBack");
			if ( null != back )
			{
				back.SetActive(true);
				this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopLeft/ButtonBack");
			}
		}
		
		// 背景フィルター有効
		if ( m_BgFilter )
		{
			string path_panel = "Anchor_TopCenter/Window/Background";
			GameObject obj_panel = this.FindObject(m_ObjPanel,path_panel);
			if ( null != obj_panel )
			{
				obj_panel.SetActive(true);
			}
		}

		m_ArrowPrev = this.FindObject(m_ObjPanel,"Anchor_TopCenter/Window/Cursor/Up");
		m_ArrowNext = this.FindObject(m_ObjPanel,"Anchor_TopCenter/Window/Cursor/Down");

		GameObject objGrid = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Scroll View/Grid");
		if ( null != objGrid )
		{
			m_Grid = objGrid.GetComponent<UIGrid>();

			// The first row object is kept hidden as the template that MakeProductItems copies.
			GameObject objItemTemplate = this.FindObject(objGrid, "Item001");
			if ( null != objItemTemplate )
			{
				m_ObjItemTemplate = objItemTemplate.gameObject;
				m_ObjItemTemplate.SetActive(false);
			}
		}

		// Stays hidden until StateOpen_Begin shows it.
		m_ObjPanel.SetActive( false );
	}

	// アイテムのプロパティを作る
	private void MakeProductItems()
	{
		if ( null == m_ProductsDefault )
		{
			return ;
		}
		// Counts only the rows created, so each button's index value points into the new
		// m_Products.
		int index = 0;

		// XXX セール中であるとき
		int saleTimeLimit = appUserParam.current.GetShopSaleTimeLimit();
		bool isSale = saleTimeLimit > 0;

		List<ProductData> conditionsOK_list = new List<ProductData>();
		List<ProductData> conditionsOKShow_list = new List<ProductData>();
		
		foreach( ProductData productData in m_ProductsDefault ) 
		{
			// Every product goes back into m_ProductsDefault; only rows actually built go into
			// m_Products.
			conditionsOK_list.Add( productData );

			// タブ情報とプロダクト情報の差異チェック処理
			bool isContinue = false ;
			// A product matches the tab when one of its items has the tab's type number, when it
			// is a ticket on ITEM, or when it has a type-4 item on STARSHOP. Example: on RECIPE
			// (1), a star recipe has type 4 and is not shown.
			if ( productData.CheckType( (int)m_CurrentTab ) || ((int)m_CurrentTab == (int)TAB.ITEM && productData.isTicket) || (m_CurrentTab == TAB.STARSHOP && productData.CheckType( 4 )) )
			{	// 指定タブと一致
				isContinue = true ;
			}
			if ( false == isContinue )
			{
				continue;
			}

			// An owned recipe gets no row, so a recipe bought since the last fetch disappears on
			// the next rebuild.
			if ( productData.CheckType( 1 ) || productData.CheckType( 4 ) )
			{	// レシピの場合
				appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(productData.item_id);
				if ( null != recipeData )
				{
					appUserParam.HaveItem haveItem = appUserParam.current.GetItem( recipeData.Category, recipeData.GetId() );
					if ( null != haveItem && haveItem.Num > 0 )
					{	// 所持済み
						continue;
					}
				}
			}

			// 商品項目生成
			GameObject pinObject = OP13Util.InstantiateUIObject(m_ObjItemTemplate);
			if ( null != pinObject )
			{
				string name = string.Empty;
				string info = string.Empty;

				// The template's scale is read before reparenting and set again afterwards, so the
				// row keeps its size in the grid.
				Vector3 templateScale = pinObject.transform.localScale;
				pinObject.transform.parent = m_Grid.transform;
				pinObject.transform.localScale = templateScale;

				pinObject.SetActive(true);

				UITexture    icon      = this.GetItemComponent<UITexture     >( pinObject, "BG/Icon"     );
				UISprite     itemFrame = this.GetItemComponent<UISprite      >( pinObject, "BG/Item_frame" );
				UILabel      price     = this.GetItemComponent<UILabel       >( pinObject, "BG/Price"    );
				UILabel      numName   = this.GetItemComponent<UILabel       >( pinObject, "BG/have/Label" );
				UILabel      numNow    = this.GetItemComponent<UILabel       >( pinObject, "BG/have/have/now" );
				UILabel      text      = this.GetItemComponent<UILabel       >( pinObject, "BG/Text"     );
				UILabel      infoLabel = this.GetItemComponent<UILabel       >( pinObject, "BG/Info"     );
				GameObject saleObject = this.FindObject( pinObject, "BG/SaleLabel" );
				GameObject saleInfo01  = this.FindObject( pinObject, "BG/SaleInfo01" );
				GameObject saleInfo02  = this.FindObject( pinObject, "BG/SaleInfo02" );

				GameObject goDetail = this.FindObject(pinObject, "BG");
				if ( null != goDetail )
				{
					Collider collider = goDetail.GetComponent<Collider>();
					if ( null != collider )
					{
						m_DragScrollCollider.Add( collider );
					}
				}

				// 持数
				string fmt = "{0}({1}個)";
				if ( productData.isTicket )
				{
					fmt = this.GetUIMessageFromMessageParam( "Panel_Shop", "Pass", "name" );
				}
				else
				{
					fmt = this.GetUIMessageFromMessageParam( "Panel_Shop", "Label", "itemInfo" );
				}

				// The frame is hidden unless the item is a material, which shows a frame sprite
				// chosen by rarity.
				if ( null != icon && null != itemFrame )
				{
					itemFrame.alpha = 0.0f ;
					
					if ( productData.CheckType( 1 ) || productData.CheckType( 4 ) )
					{	// レシピの場合
						appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(productData.item_id);
						if ( null != recipeData )
						{
							appEquipmentDB.EquipDefaultData gainData = appEquipmentDB.GetEquipData(recipeData.GainItem);
							if ( null != gainData )
							{
								name = recipeData.GetName();
								info = gainData.GetDesc();
							}
							icon.mainTexture = LoadPackTexture(m_RequestPackEquip, recipeData.GainItem );
						}
					}
					else if ( productData.isTicket )
					{	// パスの場合
						appMessageParam.MessageArray message = appMessageParam.GetMessageArray( appMessageParam.Category.ITEM,  productData.GetTicketId() );
						if ( null != message )
						{
							name = message.GetString("base","name");
							info = message.GetString("base","desc");
							icon.mainTexture = LoadPackTexture(m_RequestPackItem, productData.GetTicketId() );
						}
					}
					else
					{
						appItemParam.ItemData itemData = appItemParam.GetItemData( productData.item_id );
						if ( null != itemData )
						{
							name = itemData.GetName();
							info = itemData.GetDesc();
							icon.mainTexture = LoadPackTexture(m_RequestPackItem, itemData.GetIconName() );

							if ( true == itemData.isMaterial )
							{	// 素材枠は、指定色を出す
								switch (itemData.GetRarity())
								{
								case appItemParam.ItemData.Rarity.NORMAL:  	itemFrame.spriteName = "Item_Frame_N" ;break;
								case appItemParam.ItemData.Rarity.RARE:  	itemFrame.spriteName = "Item_Frame_R" ;break;
								case appItemParam.ItemData.Rarity.SUPERRARE:itemFrame.spriteName = "Item_Frame_SR" ;break;
								}
								itemFrame.alpha = 1.0f ;
							}
						}
					}
				}

				if ( null != price )
				{
					price.text = productData.price_symbol;
					// Sale styling needs both a running sale and the product's own sale flag. The
					// original colour is saved unless the label is already yellow, so UIEndSale
					// restores the real colour.
					if ( isSale && productData.sale )
					{
						m_SaleObjectList.Add(price);
						// セール時間が切れたとき色変えロジック(現在の色が変わっていたら)
						if ( price.color != Color.yellow )
						{
							m_PriceLabelColor = price.color;
						}
						price.color = Color.yellow;
						price.effectStyle = UILabel.Effect.Outline;
					}
				}

				// パスの持数は有効期限
				if ( productData.isTicket && null != numName )
				{
					numName.text =this.GetUIMessageFromMessageParam( "Panel_Shop", "Pass", "days" );
				}

				// Tickets show days left and other items show the owned count; the label is kept
				// for UpdateProductItems.
				if ( null != numNow )
				{
					int have = 0;
					if ( productData.isTicket )
					{
						have = appUserParam.current.GetTicketDays(productData.GetTicketId());
					}
					else
					{
						have = GetHaveItemNum(productData);
					}
					numNow.text = have.ToString();
					productData.labelNum = numNow;
				}

				if ( null != text )
				{
					// The count shown is the first item's num, or the ticket's valid_days when
					// ticket info exists.
					int itemNum = productData.num;
					if ( productData.isTicket )
					{
						appNetworkElement.DataTicketInfo tktInfo = appUserParam.current.GetTicketInfo(productData.GetTicketId());
						if ( null != tktInfo )
						{
							itemNum = tktInfo.valid_days;
						}
					}
					text.text = string.Format( fmt,name ,itemNum);
				}
				if ( null != infoLabel )
				{
					infoLabel.text = info;
				}

				if ( null != saleObject )
				{
					m_SaleObjectList.Add(saleObject);
					saleObject.SetActive( isSale && productData.sale );
				}
				if ( null != saleInfo01 )
				{
					long timeLimit = productData.time_limit;
					bool isTime = ( timeLimit > 0 );
					if ( isTime )
					{
						UILabel  sceneneme = saleInfo01.GetComponentInChildren<UILabel>();
						if ( null != sceneneme )
						{
							if (isTime)
							{
								// The time limit is shown rounded up in minutes, hours or days.
								// Example: 5400 is over 3600, so the unit is 3600 and
								// (5400+3599)/3600 = 2; 90 gives (90+59)/60 = 2.
								int unit = 1;
								if ( timeLimit <= 3600 )
								{
									sceneneme.text = this.GetUIMessageFromMessageParam( "Panel_Shop", "Sale", "time02" );
									unit = 60;
								}
								else if ( timeLimit <= 86400 )
								{
									sceneneme.text = this.GetUIMessageFromMessageParam( "Panel_Shop", "Sale", "time01" );
									unit = 3600;
								}
								else
								{
									sceneneme.text = this.GetUIMessageFromMessageParam( "Panel_Shop", "Sale", "time00" );
									unit = 86400;
								}
								long deltaTime = (timeLimit + (unit-1))/unit;
								if ( deltaTime <= 0 )
								{
									deltaTime = 1;
								}
								sceneneme.text = string.Format(sceneneme.text,deltaTime);
							}
						}
					}
					saleInfo01.SetActive( isTime );
				}
				
				if( null != saleInfo02 )
				{
					int gainNum = productData.gain_num;
					// The bonus note is shown only for a positive gain_num.
					bool isGain = (gainNum > 0);
					if ( isGain )
					{
						UILabel  sceneneme = saleInfo02.GetComponentInChildren<UILabel>();
						if ( null != sceneneme )
						{
							string msg = this.GetUIMessageFromMessageParam( "Panel_Shop", "Info", "bonus" );
							sceneneme.text = string.Format(msg,gainNum);
						}
					}
					saleInfo02.SetActive( isGain );
				}

				Transform buy = pinObject.transform.Find("BG/Buy");
				if ( null != buy )
				{
					// A ticket with days left gets a disabled buy button, matching the check in
					// NextView.
					if ( productData.isTicket )
					{	// 購入済みの場合は、disable
						int days = appUserParam.current.GetTicketDays(productData.GetTicketId());
						if ( days > 0 )
						{
							UIButton button = buy.gameObject.GetComponent<UIButton>();
							if ( null != button && button.isEnabled )
							{
								button.isEnabled = false;
							}
						}
					}
					UIButtonViewMessage btnMsg = buy.GetComponent<UIButtonViewMessage>();
					if ( null != btnMsg )
					{
						btnMsg.eventType  = GetId() + "@ITEM" ;
						// Stores the row index that OnTouchItem reads as msg.ivalue.
						btnMsg.values.AddField( null, index  );
					}
				}
				Transform buyLab = pinObject.transform.Find("BG/Buy/Sprite/Label");
				if ( null != buyLab ){
					UILabel label = buyLab.GetComponent<UILabel>();
					if( null != label ){
						// STARSHOP rows use the trade text and all other tabs the buy text.
						if ( m_CurrentTab == TAB.STARSHOP )
						{	
							label.text = this.GetUIMessageFromMessageParam( "Panel_Shop", "Star", "trade" );
						}
						else
						{
							label.text = this.GetUIMessageFromMessageParam( "Panel_Shop", "Label", "buy" );
						}
					}
				}

				// 詳細ボタン
				Transform detail = pinObject.transform.Find("BG/ButtonDetail");
				if ( null != detail )
				{
					detail.gameObject.SetActive(true);
					UIButtonViewMessage btnMsg = detail.GetComponent<UIButtonViewMessage>();
					if ( null != btnMsg )
					{
						btnMsg.eventType  = GetId() + "@DETAIL" ;
						// Same index as the buy button, read by OnTouchDetail.
						btnMsg.values.AddField( null, index  );
					}
				}
				conditionsOKShow_list.Add( productData );

				index++;
			}
		}

		m_ProductsDefault = conditionsOK_list.ToArray();
		m_Products = conditionsOKShow_list.ToArray();

		if ( null != m_EmptyObject )
		{
			// The empty notice shows only when the current tab has no rows.
			bool empty = ( m_Products.Length <= 0 );
			if ( m_EmptyObject.activeSelf != empty )
			{
			    m_EmptyObject.SetActive(empty);
			}
		}

		// タブの状態更新
		UpdateTab();
	}

	private Texture LoadPackTexture( sysResources.RequestInfo request, string name )
	{
		if ( null != request )
		{
		    // Adds ".png" to the name, matching the names given to the packs in StateLoad_Begin.
		    // Gives null when the pack was never requested or has no such entry.
		    sysResources.PackObject packinfo = request.LoadPackObject(name + ".png", typeof( Texture2D ) );
			if ( null != packinfo )
			{
				return packinfo.texture;
			}
		}
		return null;
	}

	// 表示商品更新
	private void UpdateProductItems()
	{
		// Only rewrites the labels of rows already built; it creates no rows.
		if ( null == m_Products || m_Products.Length <= 0 )
		{
			return;
		}
		
		foreach( ProductData productData in m_Products ) 
		{
			if ( null != productData.labelNum )
			{
				int have = 0;
				if ( productData.isTicket )
				{
					have = appUserParam.current.GetTicketDays(productData.GetTicketId());
				}
				else
				{
					have = GetHaveItemNum(productData);
				}
				productData.labelNum.text = have.ToString();
			}
		}
	}

	private int GetHaveItemNum( ProductData product )
	{
		int num = 0;
		// Types 0 and 3 are counted as items, tickets as days left, and recipes (types 1 and 4) by
		// owned count; anything else counts 0.
		if ( product.CheckType( 0 ) || product.CheckType( 3 ) )
		{	// 消費アイテムの場合
			appItemParam.ItemData itemData = appItemParam.GetItemData( product.item_id );
			if ( null != itemData )
			{
				appUserParam.HaveItem haveItem = appUserParam.current.GetItem( itemData.GetType(), product.item_id );
				if ( null != haveItem )
				{
					num = haveItem.Num;
				}
			}
		}
		else if ( product.isTicket )
		{	// チケット
			num = appUserParam.current.GetTicketDays(product.GetTicketId());
		}
		else if ( product.CheckType( 1 ) || product.CheckType( 4 ) )
		{	// レシピの場合
			appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(product.item_id);
			if ( null != recipeData )
			{
				appUserParam.HaveItem haveItem = appUserParam.current.GetItem( recipeData.Category, recipeData.GetId() );
				if ( null != haveItem )
				{
					num = haveItem.Num;
				}
			}
		}
		return num ;
	}

	private T GetItemComponent<T>( GameObject obj, string path ) where T : Component
	{
		// Gives null when the path is not under the object.
		Transform buyTrans = obj.transform.Find( path );
		if ( null != buyTrans )
		{
			return buyTrans.GetComponent<T>();
		}
		return null;
	}
	#endregion

	#region Shop Closed

	private void StateShopClosed_Begin( sysStateMachine state )
	{
		string title = appLocalMessageParam.GetErrorDesc( "error011" );
		// Uses "OK" when the common UI messages are missing.
		string buttonName = "OK";
		appMessageParam.MessageArray uiCommonMsgArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");
		if ( null != uiCommonMsgArray )
		{
			buttonName = uiCommonMsgArray.GetString("Button", "ok");
		}

		// Closing the popup either way goes to main, and the popup is popped in
		// StateShopClosed_End.
		appCommonPopupView.InitParam	param = new appCommonPopupView.InitParam( title,
		                                                                              buttonName,      				         
		                                                                              () => { state.RequestState( "main" ); }
		                                                                               ,null  ,null ,
		                                                                              () => { state.RequestState( "main" ); }  );

		viewController.Push( "shopClosed",  new appCommonPopupView( "shopClosed", param )  );	
	}

	private void StateShopClosed_End( sysStateMachine state )
	{
		viewController.Pop();
	}

	#endregion

	#region RefreshItemList

	// 表示しているアイテムリストの更新
	private void StateRefresh_Begin(sysStateMachine state)
	{
		// MakeProductItems adds a collider per row, so the old ones are cleared first.
		if ( null != m_DragScrollCollider && m_DragScrollCollider.Count > 0 )
		{
			m_DragScrollCollider.Clear();
		}
		MakeProductItems();
		
		// repositionは1フレーム毎
		m_Grid.repositionNow = true;
		m_Grid.Reposition();
		
		// set scroll position is top.
		UIScrollView scrollview = m_ObjPanel.GetComponentInChildren<UIScrollView>();
		scrollview.ResetPosition();

		bool isScroll = true;
		// With 1 to 3 rows, the scroll collider and all row colliders are disabled; with 0 or more
		// than 3 they stay enabled.
		if ( null != m_DragScrollCollider && m_DragScrollCollider.Count > 0 )
		{
			if ( m_DragScrollCollider.Count <= 3 )
			{	
				isScroll = false;
			}
		}
		if ( null != m_DragScrollMainCollider && m_DragScrollMainCollider.enabled != isScroll )
		{
			m_DragScrollMainCollider.enabled = isScroll;
		}
		if ( null != m_DragScrollCollider && m_DragScrollCollider.Count > 0 )
		{
			for ( int i = 0; i < m_DragScrollCollider.Count; i++ )
			{
				if ( m_DragScrollCollider[i].enabled != isScroll )
				{
					m_DragScrollCollider[i].enabled = isScroll;
				}
			}
		}

		// Returns to the state saved before the rebuild was requested.
		state.RequestState( m_NextState );
	}
	
	private void StateRefresh_End(sysStateMachine state)
	{
		// Opens the star-shop tips once per view, on the first refresh onto STARSHOP while
		// HomeManager asks for it, and clears the debug flag.
		if ( m_CurrentTab == TAB.STARSHOP && m_CanShowStarShopDialog )
		{
			if ( null != HomeManager.Instance && true == HomeManager.Instance.ShouldStart_DialogTutorial32 )
			{
				m_CanShowStarShopDialog = false;
				DebugOption.Instance.DialogTutorial_32 = false;
				viewController.Push( "tips", new appTipsView( "tips", 35 ) );
			}
		}
	}

	#endregion

	#region TabChange

	private void StateTabChange_Begin( sysStateMachine state )
	{
		state.proc = 0;
	}

	private void StateTabChange( sysStateMachine state )
	{
		// proc starts at 0, so the first call only increments it. The second call requests
		// refresh, at least one call after the rows were destroyed.
		if ( state.proc == 1 )
		{
			state.RequestState( "refresh" );
		}
		state.proc++;
	}

	private void StateTabChange_End( sysStateMachine state )
	{
	}

	#endregion

	#region Open

	protected override void StateOpen_Begin( sysStateMachine state )
	{
		m_ObjPanel.SetActive( true );

		// タブ変更時のタイミング調整
		ManagerBase.current.ExecuteLater(0.15f, () => {
			if ( null != m_SaleTweenList )
			{
				for ( int i = 0; i < m_SaleTweenList.Length; i++ )
				{
					m_SaleTweenList[i].PlayForward();
				}
			}
		});
	}

	protected override void StateOpen_Main( sysStateMachine state )
	{
		if ( null != m_Grid && null != m_ObjItemTemplate )
		{
			// Builds the first set of rows, repositions the grid and scrolls to the top before
			// moving to main.
			MakeProductItems();
		
			// repositionは1フレーム毎
			m_Grid.repositionNow = true;
			m_Grid.Reposition();
			
			// set scroll position is top.
			UIScrollView scrollview = m_ObjPanel.GetComponentInChildren<UIScrollView>();
			scrollview.ResetPosition();
		}

		state.RequestState( "main" );
	}

	protected override void StateOpen_End( sysStateMachine state )
	{
		// Scrolls to m_FirstItemId's row, then opens the first-visit tips once if HomeManager asks
		// for it.
		SetFirstItemPosition();

		// 初回のみなら遷移・ダイアログ
		if ( null != HomeManager.Instance && true == HomeManager.Instance.ShouldStart_DialogTutorial7 )
		{
			DebugOption.Instance.DialogTutorial_7 = false;
			viewController.Push( "tips", new appTipsView( "tips", 19 ) );
		}

		m_OpenEnd = true;
	}

	private void SetFirstItemPosition()
	{
		if ( true == string.IsNullOrEmpty(m_FirstItemId) )
		{
			return;
		}
		
		int targetIndex = -1;
		// Matches a ticket by its ticket id and any product by its first item id. A null entry
		// stops the search with no scrolling.
		for ( int i = 0; i < m_Products.Length; i++ )
		{
			ProductData productData = m_Products[i];
			if ( productData == null )
			{
				return;
			}
			if ( productData.isTicket )
			{	// パス
				if ( productData.GetTicketId() == m_FirstItemId )
				{
					targetIndex = i;
					break;
				}
			}
			if ( productData.item_id == m_FirstItemId )
			{
				targetIndex = i;
				break;
			}
		}
		// Not found (-1) or already first (0) leaves the list where it is.
		if ( targetIndex <= 0 )
		{	// 先頭だったら何もしない
			return;
		}

		GameObject   obj = this.FindObject( m_ObjPanel, "Anchor_TopCenter/Window/Scroll View" );
		if ( null != obj )
		{
			UIPanel panel = obj.GetComponent<UIPanel>();
			if ( null != panel )
			{
				// アンカー変更
				Vector3 localAnchor = panel.transform.localPosition;
				// Moving the panel up and the clip offset down by the same amount scrolls the
				// view. Example: cellHeight 150 and index 3 give y 450 and clip offset -450.
				localAnchor.y = m_Grid.cellHeight * targetIndex;
				panel.transform.localPosition = localAnchor;
				// パネルオフセット移動
				Vector2 offset = panel.clipOffset;
				offset.y = - m_Grid.cellHeight * targetIndex; 
				panel.clipOffset = offset;
			}
		}
	}

	#endregion

	#region Close

	protected override void StateClose_Begin( sysStateMachine state )
	{
	}

	protected override void StateClose_Main( sysStateMachine state )
	{
		state.RequestState( "idle" );
	}

	protected override void StateClose_End( sysStateMachine state )
	{
		m_CloseEnd = true;
		if ( null != m_ObjPanel && m_ObjPanel.activeSelf )
		{
			m_ObjPanel.SetActive( false );
		}
	}
	#endregion

	#region County Down

	public bool IsEndSale()
	{
		// With no products, no product on sale or no sale time left, the sale counts as over.
		if ( null == m_ProductsDefault || m_ProductsDefault.Length <= 0 )
		{
			return true;
		}

		bool isSale = false;
		for ( int cnt = 0; cnt < m_ProductsDefault.Length; cnt++ )
		{
			if ( m_ProductsDefault[cnt].sale )
			{
				isSale = true;
				break;
			}
		}
		if ( false == isSale )
		{
			return true;
		}

		int saleTimeLimit = appUserParam.current.GetShopSaleTimeLimit();
		if ( saleTimeLimit <= 0 )
		{
			return true;
		}
		return false;
	}

	private void UpdateSaleUI()
	{
		int currentSaleTimeLimit = appUserParam.current.GetShopSaleTimeLimit();
		
		if ( null != m_LabelSaleTitle )
		{
			m_LabelSaleTitle.text = this.GetUIMessageFromMessageParam( "Panel_Shop", "Sale", "title" );

			// Same rounding as the row labels. Example: 100000 uses unit 86400 and gives
			// (100000+86399)/86400 = 2; 0 gives (0+59)/60 = 0, which becomes 1.
			int unit = 1;
			if ( currentSaleTimeLimit <= 3600 )
			{
				m_LabelSaleTitle.text += this.GetUIMessageFromMessageParam( "Panel_Shop", "Sale", "time02" );
				unit = 60;
			}
			else if ( currentSaleTimeLimit <= 86400 )
			{
				m_LabelSaleTitle.text += this.GetUIMessageFromMessageParam( "Panel_Shop", "Sale", "time01" );
				unit = 3600;
			}
			else
			{
				m_LabelSaleTitle.text += this.GetUIMessageFromMessageParam( "Panel_Shop", "Sale", "time00" );
				unit = 86400;
			}
			int deltaTime = (currentSaleTimeLimit + (unit-1))/unit;
			if ( deltaTime <= 0 )
			{
				deltaTime = 1;
			}
			// The title text joined with the unit text is used as a format string for the count.
			m_LabelSaleTitle.text = string.Format(m_LabelSaleTitle.text,deltaTime);
		}
	}

	private void UIEndSale()
	{
		// セール部分画像の消去
		if ( null != m_SaleObjectList && m_SaleObjectList.Count > 0 )
		{
			for ( int i = 0; i < m_SaleObjectList.Count; i++ )
			{
				// Price labels get their saved colour back and lose the outline; other entries are
				// hidden sale GameObjects.
				UILabel label = m_SaleObjectList[i] as UILabel;
				if ( label != null )
				{	// セール色のままだったら、元に戻す
					label.color = m_PriceLabelColor;
					label.effectStyle = UILabel.Effect.None;
				}
				else
				{
					GameObject obj = m_SaleObjectList[i] as GameObject;
					if ( obj != null && obj.activeSelf )
					{
						obj.SetActive(false);
					}
				}
			}
			m_SaleObjectList.Clear();
		}
		
		// タイトルを消去
		if ( null != m_SaleTweenList && m_SaleTweenList.Length > 0 )
		{
			for ( int i = 0; i < m_SaleTweenList.Length; i++ )
			{
				// Only tweens in group 10 are reversed, with no delay. Setting the list to null
				// stops this from running again.
				if ( m_SaleTweenList[i].tweenGroup == 10 )
				{
					m_SaleTweenList[i].delay = 0.0f;
					m_SaleTweenList[i].PlayReverse();
				}
			}
			m_SaleTweenList = null;
		}
	}

	#endregion

	private void UpdateTab()
	{
		// The current tab's button is disabled and its "Active" child shown; the other tabs are
		// enabled with "Active" hidden. Each change is made only when it differs from the present
		// state.
		if ( null != m_ButtonTabItem )
		{
			GameObject active = this.FindObject( m_ButtonTabItem.gameObject, "Active" );
			bool on = true;
			if ( m_CurrentTab == TAB.ITEM )
			{
				on = false;
			}
			if ( m_ButtonTabItem.isEnabled != on )
			{
				m_ButtonTabItem.isEnabled = on ;
			}
			if ( null != active && active.activeSelf != (!on) )
			{
				active.SetActive( !on );
			}
		}
		if ( null != m_ButtonTabRecipe )
		{
			GameObject active = this.FindObject( m_ButtonTabRecipe.gameObject, "Active" );
			bool on = true;
			if ( m_CurrentTab == TAB.RECIPE )
			{
				on = false;
			}
			if ( m_ButtonTabRecipe.isEnabled != on )
			{
				m_ButtonTabRecipe.isEnabled = on ;
			}
			if ( null != active && active.activeSelf != (!on) )
			{
				active.SetActive( !on );
			}
		}
		if ( null != m_ButtonTabStarShop )
		{
			GameObject active = this.FindObject( m_ButtonTabStarShop.gameObject, "Active" );
			bool on = true;
			if ( m_CurrentTab == TAB.STARSHOP )
			{
				on = false;
			}
			if ( m_ButtonTabStarShop.isEnabled != on )
			{
				m_ButtonTabStarShop.isEnabled = on ;
			}
			if ( null != active && active.activeSelf != (!on) )
			{
				active.SetActive( !on );
			}
		}
	}

}
