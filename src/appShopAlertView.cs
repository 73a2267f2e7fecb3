/*
 * Shows a notice dialog before a purchase, with a title that states a ticket day count. It works
 * in one of two modes. In the first, a single OK button only closes the dialog. In the second, Buy
 * pops the dialog and then invokes the caller's callback, and Cancel only closes it. The panel is
 * built hidden once loading ends and is shown when the open state begins; open and close finish
 * without waiting on a timer.
 */
using UnityEngine;

//--------------------------------------------------------------------------
//	アプリ：月パスチケット確認
//--------------------------------------------------------------------------
public class appShopAlertView : appViewBase{
	// コールバック引数
	public delegate void Callback();

	// タッチイベント.
	private enum TouchEvent{
		RETURN,	// 閉じるボタン
		BUY,	// 購入ボタン
		//==================
		MAX
	}
	//	メンバ変数
	//==============================================
	private GameObject						m_ObjPanel;				//!< 
	/// <summary>
	/// True selects the single OK mode with the "dontbuy" notice; false selects Buy/Cancel with the
	/// "warning" notice.
	/// </summary>
	private bool							m_IsDontBuy;			//!< 
	private appShopMainView.ProductData		m_Product;				//!< 
	/// <summary>
	/// Runs only from OnTouchBuy; a null value is skipped.
	/// </summary>
	private Callback						m_Callback;				//!< 


	//	メソッド/Function
	//==============================================
	//	コンストラクタ
	public appShopAlertView(string id, bool isDontBuy, appShopMainView.ProductData data, Callback callback) : base(id){
		m_IsDontBuy = isDontBuy;
		m_Product = data;
		m_Callback = callback;
	}

	//	初期化
	public override void Initialize(sysViewController controller){
		base.Initialize(controller);

		//	タッチイベントを初期化する.
		touchEvent.Initialize((int)TouchEvent.MAX);

		touchEvent.SetProcess(0,	TouchEvent.RETURN,		OnTouchReturn);		// 閉じるボタンタッチ
		touchEvent.SetProcess(0,	TouchEvent.BUY,			OnTouchBuy);		// 購入ボタンタップ
	}

	//	解放
	public override void Release(){
		if(m_ObjPanel != null){
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		//	ベースの破棄処理.
		base.Release();
	}

	//	更新
	public override void Update(){
		base.Update();
	}

	//	背景の更新.
	public override void UpdateBackground(){
		base.UpdateBackground();
	}

	//	アクティブ化通知.
	public override void OnActiveEnable(){
		base.OnActiveEnable();

		if(HomeManager.Instance != null){
			// Hides the first three home buttons and keeps the fourth; deactivation shows the
			// first and fourth and leaves the middle two hidden.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, true);
		}
	}

	//	非アクティブ化通知.
	public override void OnActiveDisable(){
		base.OnActiveDisable();

		if(HomeManager.Instance != null){
			HomeManager.Instance.SetHomeUIButtons(true, false, false, true);
		}
	}

	//	閉じるボタン
	protected override bool OnTouchReturn(sysEventController.Message msg){
		// Cancel only pops the view, so the purchase callback is never invoked on this path.
		AudioController.Play(GameDefines.SE_CANCEL);
		viewController.Pop();
		return false;
	}

	//	購入ボタンタップ
	private bool OnTouchBuy(sysEventController.Message msg){
		AudioController.Play(GameDefines.SE_OK);
		// Pop is called before the callback, so the purchase request starts after this dialog has
		// asked to close.
		viewController.Pop();		// ウィンドウを閉じる
		//　購入リクエスト
		if(m_Callback != null){
			m_Callback();
		}
		return false;
	}

	//	ステート変更.
	protected override void StateChange(sysStateMachine state){
	}
	//	ステート[通常].Load.Begin
	protected override void StateLoad_Begin(sysStateMachine state){
		loader.RequestResource("shopAlert", "Prefabs/UI/Panel_MonthlyPassNotice.prefab", typeof(GameObject));
	}
	//	ステート[通常].Load.Main
	protected override void StateLoad_Main(sysStateMachine state){
		// Moves to "idle" once the loader reports that all requested resources are loaded.
		if(loader.IsLoaded()){
			state.RequestState("idle");
		}
	}
	//	ステート[通常].Load.End
	protected override void StateLoad_End(sysStateMachine state){
		var request = loader.GetRequestInfo("shopAlert");
		if(request != null){
			var go = request.asset as GameObject;
			if(go != null){
				// プレファブをインスタンス化
				m_ObjPanel = GameObject.Instantiate(go) as GameObject;
				if(m_ObjPanel != null){
					// The panel is parented under the object tagged "MainAnchor" and its scale is
					// reset after the move.
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();

					// Runs only when instantiation succeeded, so Panel_Initialize always has a
					// panel to fill.
					Panel_Initialize();
				}

				//	リクエスト情報を破棄する.
				loader.RemoveRequestInfo(request);
			}
		}
	}
	/// <summary>
	/// Fills the title and notice texts and chooses which button group stays visible based on
	/// m_IsDontBuy.
	/// </summary>
	private void Panel_Initialize(){
		//　メッセージ
		GameObject label = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG/Title/LabelTitle");
		if(label != null){
			var uiLabel = label.GetComponent<UILabel>();
			if(uiLabel != null){
				// The day count stays 0 when the user holds no tickets; otherwise it comes from
				// GetTicketDays(0) and fills the title's format slot.
				int days = 0;
				var tickets = appUserParam.current.GetTicketNum();
				if(tickets > 0){
					days = appUserParam.current.GetTicketDays(0);
				}
				uiLabel.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Alert", "title");
				uiLabel.text = string.Format(uiLabel.text, days);
			}
		}
		if(m_IsDontBuy){
			// In this mode the standalone Ok button sends RETURN and the buy group is hidden.
			this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/BG/Button/Ok");
			var buyObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG/Button/buy");
			if(buyObj != null && buyObj.activeSelf){
				buyObj.SetActive(false);
			}
			label = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG/Label_notice");
			if(label != null){
				var uiLabel = label.GetComponent<UILabel>();
				if(uiLabel != null){
					uiLabel.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Alert", "dontbuy");
				}
			}
		}else{
			// In this mode Ok and Cancel inside the buy group send BUY and RETURN, and the
			// standalone Ok is hidden.
			this.SetViewButtonMessage(m_ObjPanel, "BUY",    "Anchor_TopCenter/Window/BG/Button/buy/Ok");
			this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/BG/Button/buy/Cancel");
			var okObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG/Button/Ok");
			if(okObj != null && okObj.activeSelf){
				okObj.SetActive(false);
			}
			label = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG/Label_notice");
			if(label != null){
				var uiLabel = label.GetComponent<UILabel>();
				if(uiLabel != null){
					uiLabel.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Alert", "warning");
				}
			}
		}
		// The panel stays hidden until StateOpen_Begin activates it.
		m_ObjPanel.SetActive(false);
	}
	//	ステート[開く].Begin
	protected override void StateOpen_Begin(sysStateMachine state){
		m_ObjPanel.SetActive(true);
	}
	//	ステート[開く].Main
	protected override void StateOpen_Main(sysStateMachine state){
		//	開くステートを終了.
		state.RequestState("main");
	}
	//	ステート[開く].End
	protected override void StateOpen_End(sysStateMachine state){
		m_OpenEnd = true;
	}

	//	ステート[閉じる].Begin
	protected override void StateClose_Begin(sysStateMachine state){
	}
	//	ステート[閉じる].Main
	protected override void StateClose_Main(sysStateMachine state){
		// Closing does not wait on OUT_ANM_TIME; the view moves to "idle" on the first update.
		state.RequestState("idle");
	}
	//	ステート[閉じる].End
	protected override void StateClose_End(sysStateMachine state){
		m_CloseEnd = true;
		if(m_ObjPanel != null && m_ObjPanel.activeSelf){
			m_ObjPanel.SetActive(false);
		}
	}
}
