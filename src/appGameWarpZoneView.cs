/*
 * Shows the warp zone panel, with a fading countdown label and a row of boost item buttons the
 * player can toggle on and off. Selected boost items are stored in Common.Instance.valueList as
 * slots UseBoostItem00, UseBoostItem01 and so on, with the slot count kept in UseBoostItemMaxNum.
 * Items added in this view are also tracked in m_FlowItemList. Loading builds the buttons and
 * wires their click toggles, then UpdateItemButton restores each button's look from the slots.
 * Closing sends an item consume request for m_FlowItemList and goes idle after it succeeds; an
 * error loads the Title level.
 */
using System.Collections.Generic;
using UnityEngine;

public class appGameWarpZoneView : sysViewBase
{

    //-------------------------------------
    //	: メンバー変数
    //-------------------------------------

	GameObject m_ObjPanel;
	/// <summary>
	/// Countdown label whose alpha eases toward m_TimeTargetAlpha on every Update.
	/// </summary>
	UILabel m_LabelTimeLimit;
	/// <summary>
	/// Target alpha set by ViewTimeLimit: 1 to show the label, 0 to hide it.
	/// </summary>
	float m_TimeTargetAlpha;
	/// <summary>
	/// Boost items added while this view is open, keyed by item ID, each with num 1. The close step
	/// sends them to the consume API.
	/// </summary>
	private Dictionary<string, appNetElm_FreeRunStart.DataItem> m_FlowItemList = new Dictionary<string, appNetElm_FreeRunStart.DataItem> ();

	// 初期化情報
	class InitButtonViewMessageParam
	{
		public UIButtonViewMessage viewMessage;
		public string itemId = string.Empty;

		public InitButtonViewMessageParam( UIButtonViewMessage viewMsg, string id )
		{
			this.viewMessage = viewMsg;
			this.itemId = id;
		}
	}

	// リストアイテムの管理クラス
	class ItemButton
	{
		public appItemParam.ItemData itemData;
		public int HaveNum;

		// ゲーム内オブジェ
		public GameObject Root;
		/// <summary>
		/// The three state children. OnSet, SetNonActive and OnNormal each leave exactly one of
		/// them active.
		/// </summary>
		private GameObject NonActive;
		private GameObject Normal;
		private GameObject Set;

		//-------------------------------------
		//	: メンバー関数
		//-------------------------------------

		public ItemButton()
		{
		}

		public void SetObj( GameObject buttonroot )
		{
			Root = buttonroot;
			// Each child must exist, because gameObject is read straight from the Find result. The
			// child named Active is stored as Normal.
			NonActive = Root.transform.Find( "NonActive" ).gameObject;
			Set = Root.transform.Find( "Set" ).gameObject;
			Normal = Root.transform.Find( "Active" ).gameObject;
		}

		/// <summary>
		/// Puts the same icon on all three state children, so the icon does not change when the
		/// state switches. Missing children or UITexture components are skipped.
		/// </summary>
		public void SetTexture( Texture2D texture )
		{
			if( NonActive != null )
			{
				var child = NonActive.transform.Find( "Texture" );
				if( child != null )
				{
					var icontex = child.GetComponent<UITexture>();
					if( icontex != null )
					{
						icontex.mainTexture = texture;
					}
				}
			}
			if( Normal != null )
			{
				var child = Normal.transform.Find( "Texture" );
				if( child != null )
				{
					var icontex = child.GetComponent<UITexture>();
					if( icontex != null )
					{
						icontex.mainTexture = texture;
					}
				}
			}
			if( Set != null )
			{
				var child = Set.transform.Find( "Texture" );
				if( child != null )
				{
					var icontex = child.GetComponent<UITexture>();
					if( icontex != null )
					{
						icontex.mainTexture = texture;
					}
				}
			}
		}

		public void OnSet()
		{
			if( Normal != null )
			{
				Normal.SetActive( false );
			}
			if( NonActive != null )
			{
				NonActive.SetActive( false );
			}
			if( Set != null )
			{
				Set.SetActive( true );
			}
		}
		public void SetNonActive()
		{
			if( NonActive != null )
			{
				NonActive.SetActive( true );
			}
			if( Normal != null )
			{
				Normal.SetActive( false );
			}
			if( Set != null )
			{
				Set.SetActive( false );
			}
		}

		public void OnNormal()
		{
			if( NonActive != null )
			{
				NonActive.SetActive( false );
			}
			if( Normal != null )
			{
				Normal.SetActive( true );
			}
			if( Set != null )
			{
				Set.SetActive( false );
			}
		}
	}

	List<InitButtonViewMessageParam> m_ListInitParam = new List<InitButtonViewMessageParam>();
	/// <summary>
	/// One entry for each boost button whose item data was found at load.
	/// </summary>
	List<ItemButton> m_ListBoostItem = new List<ItemButton>();

	// タッチイベント定義
	enum TouchEvent {

		/// <summary>
		/// No touch slots are registered here; the boost buttons use NGUI onClick delegates
		/// instead.
		/// </summary>
		MAX,
	}

    //-------------------------------------
    //	: メンバー関数
    //-------------------------------------

    // 生成
    public appGameWarpZoneView(string id) : base(id)
    {
    }

    // 初期化
    public override void Initialize(sysViewController controller)
    {
        // 親クラスを初期化してから各種処理を行います
        base.Initialize(controller);

        // イベント準備
        touchEvent.Initialize((int)TouchEvent.MAX);
    }

    // 解放
    public override void Release()
    {
        if (m_ObjPanel != null)
        {
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
        }

        // 親クラスの解放
        base.Release();
    }

    // 更新
    public override void Update()
    {
        // 親クラスの更新
        base.Update();

        //アルファ更新
		if (m_LabelTimeLimit != null)
		{
			Color col = m_LabelTimeLimit.color;
			// Each frame the alpha covers 30% of the remaining gap, so going from 0 toward 1 it
			// reads 0.3, 0.51, 0.657 and so on.
			col.a = Mathf.Lerp (col.a, m_TimeTargetAlpha,0.3f);
			m_LabelTimeLimit.color = col;
		}
    }

    // 背面更新
	public override void UpdateBackground()
    {
        // 親クラスの更新
		base.UpdateBackground();
    }

	public void ViewTimeLimit(bool enable){
		if (enable) {
			m_TimeTargetAlpha = 1.0f;
		} else {
			m_TimeTargetAlpha = 0.0f;
		}
	}

	public void SetTimeLimit(float time){
		if (m_LabelTimeLimit != null) {
			string tmpMsg = sysViewBaseExtention.GetUIMessageFromMessageParam (this, "Panel_Game", "WarpZone", "second");
			// If the lookup returns the literal string null, only the number is shown.
			if( tmpMsg == "null" )
			{
				tmpMsg = "{0}";
			}
			// The time is truncated toward zero, so 9.8 shows as 9.
			m_LabelTimeLimit.text = tmpMsg.Replace( "{0}", ((int)time).ToString() );
		}
	}

	//-----------------------------------------
	// ボタンリクエスト
	//-----------------------------------------
	public void RequestClose()
    {
		viewController.Pop ();
	}

	bool CheckIsExistInUseBoostItemList( string item )
	{
		// Scans slots 00 up to UseBoostItemMaxNum - 1. A cleared slot holds an empty string.
		int boostItemMaxNum = Common.Instance.valueList.GetFieldInt( "UseBoostItemMaxNum" );
		for( int i = 0; i < boostItemMaxNum; i++ )
		{
			string key = "UseBoostItem" + i.ToString("00");
			var boostItem = Common.Instance.valueList.GetFieldString( key );
			if( item == boostItem )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fills the first empty slot, or appends a new slot and raises UseBoostItemMaxNum. With a max
	/// of 2 and both slots used, the item goes to UseBoostItem02 and the max becomes 3. The item
	/// enters m_FlowItemList only if appItemParam knows it. Dictionary.Add throws if the ID is
	/// already a key; the click handler calls this only when the slot scan did not find the ID.
	/// </summary>
	void AddBoostItem( string item )
	{
		int boostItemMaxNum = Common.Instance.valueList.GetFieldInt( "UseBoostItemMaxNum" );
		// 空きがあるインデックスを探してそこに登録する
		for( int i = 0; i < boostItemMaxNum;i++ )
		{
			string key = "UseBoostItem" + i.ToString("00");
			var boostItem = Common.Instance.valueList.GetFieldString( key );
			if( boostItem == string.Empty )
			{
				Common.Instance.valueList.SetField( key , item );
				var itemData = appItemParam.GetItemData( item );
				if (itemData != null) {
					var data = new appNetElm_FreeRunStart.DataItem();
					data.num = 1;
					m_FlowItemList.Add (item, data);
				}
				return;
			}
		}

		// 空きが無ければ追加して登録
		string newkey = "UseBoostItem" + boostItemMaxNum.ToString("00");
		Common.Instance.valueList.SetField( newkey , item );
		var newItemData = appItemParam.GetItemData( item );
		if (newItemData != null) {
			var data = new appNetElm_FreeRunStart.DataItem();
			data.num = 1;
			m_FlowItemList.Add (item, data);
		}
		boostItemMaxNum++;
		Common.Instance.valueList.SetField( "UseBoostItemMaxNum", boostItemMaxNum );
	}

	/// <summary>
	/// Removes the ID from m_FlowItemList and blanks its first matching slot. UseBoostItemMaxNum is
	/// left unchanged, so AddBoostItem can reuse that slot. Returns false if no slot held the ID.
	/// </summary>
	bool RemoveBoostItem( string item )
	{
		// 持ってたら解除
		if( m_FlowItemList.ContainsKey( item ) )
		{
			m_FlowItemList.Remove( item );
		}

		// 最大数-1でループ回して、最後までなにも見つからなかったらエラー
		int boostItemMaxNum = Common.Instance.valueList.GetFieldInt( "UseBoostItemMaxNum" );
		for( int i = 0; i < boostItemMaxNum; i++ )
		{
			string key = "UseBoostItem" + i.ToString("00");
			var boostItem = Common.Instance.valueList.GetFieldString( key );
			if( item == boostItem )
			{
				Common.Instance.valueList.SetField( key, string.Empty );
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Sets each button's count label and state. An owned count of zero or less hides the count and
	/// greys the button out. Otherwise the button starts as normal and switches to Set if any slot
	/// holds its ID, so selections saved in valueList appear again after loading.
	/// </summary>
	void UpdateItemButton(  )
	{
		int boostItemMaxNum = Common.Instance.valueList.GetFieldInt( "UseBoostItemMaxNum" );
		for( int i = 0; i < m_ListBoostItem.Count; i++ )
		{
			var itemid = m_ListBoostItem[i].itemData.GetId();
			var num = m_ListBoostItem[i].HaveNum;

			// 所持数ラベル設定
			sysViewBaseExtention.FindAndSetMessageToLabel( this, m_ListBoostItem[i].Root, "LabelCount", num.ToString() );
			var obj = sysViewBaseExtention.FindObject( this, m_ListBoostItem[i].Root,"LabelCount" );
			m_ListBoostItem[i].OnNormal();

			// 所持数が0以下なら使用できないので無効化
			if( num <= 0 )
			{
				m_ListBoostItem[i].SetNonActive();
				obj.SetActive( false );
				continue;
			}
			else
			{
				obj.SetActive( true );
			}

			// IDを探して選択状態になっているボタンを変えます
			for( int j = 0; j < boostItemMaxNum; j++ )
			{
				string key = "UseBoostItem" + j.ToString("00");
				var boostItem = Common.Instance.valueList.GetFieldString( key );
				if( boostItem == itemid )
				{
					m_ListBoostItem[i].OnSet();
				}
			}
		}
	}

    //-----------------------------------------
    // 開く
    //-----------------------------------------
    protected override void StateChange( sysStateMachine state )
    {
    }
    protected override void StateLoad_Begin( sysStateMachine state )
    {
		// The request key GameWarpZone must match the lookup in StateLoad_End.
		loader.RequestResource("GameWarpZone","Prefabs/UI/Panel_WarpZone.prefab",typeof(GameObject));
	}
	protected override void StateLoad_End( sysStateMachine state )
	{
		sysLoader.RequestInfo ri = loader.GetRequestInfo("GameWarpZone");
		if(ri != null){
			Object asset = ri.asset;
			if( asset != null )
			{
				//UIエンティティを生成
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if( m_ObjPanel != null )
				{
					//カレントアンカーツリー
					sysViewBaseExtention.AddMainAnchor(this,m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;
				}
				//読み込み管理から除外
				loader.RemoveRequestInfo(ri);
			}
		}

		if (m_ObjPanel != null) {
			var buttonrootobj = sysViewBaseExtention.FindObject(this,m_ObjPanel,"Anchor_Center/Buttons");
			var timeObj = sysViewBaseExtention.FindObject (this, m_ObjPanel, "Anchor_Center/Time/Time");
			if (timeObj != null) {
				m_LabelTimeLimit = timeObj.GetComponent<UILabel> ();
				if (m_LabelTimeLimit != null) {
					// The label starts invisible and empty until ViewTimeLimit and SetTimeLimit
					// are called.
					Color col = m_LabelTimeLimit.color;
					col.a = 0.0f;
					m_LabelTimeLimit.color = col;
					m_LabelTimeLimit.text = string.Empty;
				}
			}

			if (buttonrootobj != null) {
				// Buttons are looked up by name as BoostItem01, BoostItem02 and so on, up to the
				// boost item count; missing ones are skipped.
				int particlecount = appItemParam.GetItemBoostNum();
				m_ListInitParam.Clear();
				for (int i = 0; i < particlecount; i++) {
					// ボタン単体のオブジェクトを取得(SetNonActive,OnNormal,OnSetで利用してください)
					var buttonobj = sysViewBaseExtention.FindObject(this,buttonrootobj,"BoostItem" + (i+1).ToString("00"));
					if( buttonobj != null )
					{
						var itemButton = new ItemButton();
						itemButton.SetObj( buttonobj );

						// アイテムを探す
						Transform child = buttonrootobj.transform.Find( buttonobj.name );
						if( child != null )
						{
							// 画像とボタン
							UIButton[] buttons = ((Component)child).GetComponentsInChildren<UIButton>();
							foreach(var button in buttons)
							{
								var itemData = appItemParam.GetItemBoostData( i );
								if( itemData == null )
								{
									continue;
								}
								var itemid = itemData.GetId();

								// 使用済みかチェック
								bool isUsedBoostItem = GameSetting.Instance.IsUsedBoostItem( itemid );
								// 使用済みなら有効化しない
								if( isUsedBoostItem )
								{
									button.enabled = false;
									button.gameObject.collider.enabled = false;
								}
								else
								{
									// itemButton and itemid are declared inside the loop body, so
									// each handler captures its own button and ID. A click removes
									// the item if a slot already holds it and adds it otherwise,
									// switching the button's look first.
									EventDelegate boostDelegate = new EventDelegate (
										(EventDelegate.Callback)(() => {
											// 決定:音
											AudioController.Play( GameDefines.SE_OK );
											// 既に持ってるアイテムならは外す
											if( CheckIsExistInUseBoostItemList( itemid ) )
											{
												itemButton.OnNormal();
												RemoveBoostItem( itemid );
											}
											// 持ってないアイテムなら追加
											else
											{
												itemButton.OnSet();
												AddBoostItem( itemid );
											}
										}));
									button.onClick.Add(boostDelegate);
								}
							}
						}

						// アイテムデータ
						var boostitem = appItemParam.GetItemBoostData( i );
						// Buttons without boost data are not added to m_ListBoostItem, so
						// UpdateItemButton never reaches them.
						if(boostitem == null)
						{
							Debug.LogWarning( "アイテムが見つかりませんでした。" );
							continue;
						}
						// 所持数
						int itemNum = 0;
						// The owned count stays at zero when the player holds none of the item.
						var haveitem = appUserParam.current.GetItem( appUserParam.UserData.ItemCategory.BOOST, boostitem.GetId() );
						if( haveitem != null )
						{
							itemNum = (int)haveitem.Num;
						}
						itemButton.itemData = boostitem;
						itemButton.HaveNum = itemNum;

						// 画像
						Texture2D tex = GameManager.Instance.GetBoostIconTexture( i );
						itemButton.SetTexture( tex );

						m_ListBoostItem.Add( itemButton );
					}
				}
			}
		}
		// Applies the slot selections saved in valueList to the buttons just built.
		UpdateItemButton();
	}

	protected override void StateOpen_Begin( sysStateMachine state )
	{
	}
    protected override void StateOpen_Main( sysStateMachine state )
    {
        // The view stays in the open state until the state time reaches IN_ANM_TIME, then moves to
        // main.
        float time = state.time / IN_ANM_TIME;
		if( time >= 1.0f )
		{
            time = 1.0f;
            state.RequestState("main");
        }
    }
    protected override void StateOpen_End( sysStateMachine state )
    {
        m_OpenEnd = true;

		// The panel becomes visible only when opening ends.
		if (m_ObjPanel != null && m_ObjPanel.activeSelf == false)
			m_ObjPanel.SetActive (true);
    }

    //-----------------------------------------
    // 閉じる
    //-----------------------------------------
    protected override void StateClose_Begin(sysStateMachine state)
    {
		// With nothing added, closing goes straight to idle. Otherwise idle is requested only from
		// the consume request's success callback.
		if(m_FlowItemList != null && m_FlowItemList.Count > 0 )
		{
			APIItemConsume( );
		}
		else
		{
        	state.RequestState("idle");
		}
    }

	protected void APIItemConsume( )
	{
		if( m_FlowItemList == null )
		{
			state.RequestState("idle");
			return ;
		}

		appNetElm_ItemConsume.Request param_ = new appNetElm_ItemConsume.Request();
		param_.item_list = m_FlowItemList;
		var api = new appNetElm_ItemConsume(param_);
		// Any error on the request leaves this screen by loading the Title level.
		api.OnError = (elm) =>
		{
			// 落とす
			ManagerBase.current.LoadLevelAsync("Title");
			return;
		};
		api.OnSuccess = (elm) =>
		{
			// 情報を更新する
			var resp = api.GetResponse<appNetElm_ItemConsume.Response>();
			// The user's item list is refreshed from the response before going idle. A null
			// response requests no state change.
			if( resp != null )
			{
				appUserParam.current.UpdateItemList( resp.item_list );
				state.RequestState("idle");
			}
			return ;
		};
		appNetwork.instance.RequestAdd( api );
	}

    protected override void StateClose_Main(sysStateMachine state)
    {
    }

    // 閉じる完了
    protected override void StateClose_End(sysStateMachine state)
	{
        // Hides the panel once closing is done; the panel is destroyed only in Release.
        m_CloseEnd = true;

		if (m_ObjPanel != null && m_ObjPanel.activeSelf)
			m_ObjPanel.SetActive (false);
    }
}
