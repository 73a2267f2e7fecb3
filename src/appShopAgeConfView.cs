/*
 * Shows the birthday held in player data for confirmation before a shop purchase, then routes the
 * player by age. Initialize reads the birthday string. StateLoad_End splits it into year, month
 * and day for the label and wires the Yes button to NEXT and the No button to RETURN. On Yes the
 * birthday is written to player prefs, this view is popped, and the age read back from prefs
 * decides whether the parental consent view or the purchase view is pushed; each receives the same
 * product data. While this view is active the home UI buttons are turned off, and they are turned
 * back on when it is deactivated.
 */
using UnityEngine;
using System;


//------------------------------------------------------------------------------------
/// <summary>
/// 生年月日確認View.
/// </summary>
//------------------------------------------------------------------------------------
public class appShopAgeConfView : sysViewBase
{
	// タッチイベント.
	private enum TouchEvent
	{
		RETURN=0,	// 戻るボタンイベント.
		NEXT,// 次へボタンイベント.
		MAX,
	};
	private GameObject m_ObjPanel = null;
	
	/// <summary>
	/// Passed unchanged to whichever view is pushed next.
	/// </summary>
	private appShopMainView.ProductData m_ProductData = null;	// 商品データ.

	/// <summary>
	/// Birthday text read from valueList "birthday" in Initialize. It is read as 4 year, 2 month
	/// and 2 day characters, e.g. "19900415" gives 1990, 4 and 15.
	/// </summary>
	private string m_BirthDayStr  = string.Empty;

	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appShopAgeConfView(string id, appShopMainView.ProductData data):base(id)
	{
		m_ProductData = data;
	}
	
	//----------------------------------------------------------------
	// 初期化.
	//----------------------------------------------------------------
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);	

		// タッチイベント初期化.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)TOUCH_FINGER.ONE, (object)TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess((int)TOUCH_FINGER.ONE, (object)TouchEvent.NEXT, OnTouchNext);

		// プレイヤーパラメータから取得している生年月日文字列を初期値としてセットしておく.
		m_BirthDayStr = Common.Instance.valueList.GetFieldString("birthday");
	}
	//----------------------------------------------------------------
	// 解放.
	//----------------------------------------------------------------
	public override void Release()
	{
		if( m_ObjPanel != null )
		{
			GameObject.Destroy( m_ObjPanel );
			m_ObjPanel = null;
		}
		
		base.Release();
	}
	//----------------------------------------------------------------
	// 更新.
	//----------------------------------------------------------------
	public override void Update()
	{
		base.Update();
	}
	//----------------------------------------------------------------
	// 背景更新.
	//----------------------------------------------------------------
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	//----------------------------------------------------------------
	// アクティブ時.
	//----------------------------------------------------------------
	public override void OnActiveEnable () 
	{
		base.OnActiveEnable ();
		
		if(HomeManager.Instance != null)
		{
			// Turns all four home UI buttons off while this view is active, if a HomeManager
			// exists.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}
	//----------------------------------------------------------------
	// 非アクティブ時.
	//----------------------------------------------------------------
	public override void OnActiveDisable()
	{
		base.OnActiveDisable ();
		
		if(HomeManager.Instance != null)
		{
			// Turns the four buttons back on when the view is deactivated.
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
	}

	//----------------------------------------------------------------
	// タッチ：戻る.
	//----------------------------------------------------------------
	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		// SE再生.
		AudioController.Play(GameDefines.SE_CANCEL);
		
		// 戻る.
		viewController.Pop();

		return false;
	}
	//----------------------------------------------------------------
	// タッチ：次へ.
	//----------------------------------------------------------------
	protected bool OnTouchNext( sysEventController.Message msg )
	{
		// SE再生.
		AudioController.Play(GameDefines.SE_OK);

		// Saves the confirmed birthday first; the age is read from prefs after the pop.
		OP13PlayerPrefs.Instance.SetBirthDay(m_BirthDayStr);

		// 戻る.
		viewController.Pop();

		// 状態遷移.
			int age = OP13PlayerPrefs.Instance.GetAge ();
			// 20歳未満なら.
			if (age < 20)
			{
				// 保護者承諾.
				viewController.Push("shopParent", new appShopParentConsentView("shopParent", m_ProductData));
			}
			// 成人なら確認なし.
			else
			{
				// Age 20 or more goes straight to purchase; e.g. age 19 goes to parental consent
				// instead.
				viewController.Push("shopPurchase", new appShopPurchaseView("shopPurchase", m_ProductData));
			}
		
		return false;
	}
	
	//----------------------------------------------------------------
	// 通常時状態.
	//----------------------------------------------------------------
	protected override void StateChange(sysStateMachine state)
	{
	}
	//----------------------------------------------------------------
	// ロード開始.
	//----------------------------------------------------------------
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// 読み込みリクエスト.
		loader.RequestResource("shopAgeConf", "Prefabs/UI/Panel_ShopAgeVerifWindow.prefab", typeof(GameObject));
	}
	//----------------------------------------------------------------
	// ロード終了.
	//----------------------------------------------------------------
	protected override void StateLoad_End(sysStateMachine state)
	{
		// UIを探す.
		sysLoader.RequestInfo info = loader.GetRequestInfo("shopAgeConf");
		if( info != null )
		{
			UnityEngine.Object asset = info.asset;
			if( asset != null )
			{
				// 読み込んだデータからインスタンスを作成.
				m_ObjPanel = OP13Util.InstantiateUIObject(asset) as GameObject;
				if( m_ObjPanel != null )
				{
					//-----------------------------------
					// スケールがリセットされてしまう問題に対処
					#region SCALE_RESET_CORRECT
					Vector3 scale = m_ObjPanel.transform.localScale;
					// オーバーレイ.
					this.AddMainAnchor( m_ObjPanel );
					// Scale is read before AddMainAnchor and written back after it, so attaching
					// the panel cannot change its size.
					m_ObjPanel.transform.localScale = scale;
					#endregion
				}

				// 読み込みリクエストを消す.
				loader.RemoveRequestInfo( info );
			}
		}

		int birthDayYear = 0;
		int birthDayMonth = 0;
		int birthDayDay = 0;
		// An empty birthday leaves year, month and day at 0. A failed parse only logs a warning,
		// and TryParse leaves that part at 0.
		if (string.IsNullOrEmpty (m_BirthDayStr) == false)
		{
			int charCount = 0;
			if (int.TryParse (m_BirthDayStr.Substring (charCount, 4), out birthDayYear) == false)
			{
				Debug.LogWarning ("生年パース失敗");
			}
			charCount += 4;
			if (int.TryParse (m_BirthDayStr.Substring (charCount, 2), out birthDayMonth) == false)
			{
				Debug.LogWarning ("生月パース失敗");
			}
			charCount += 2;
			if (int.TryParse (m_BirthDayStr.Substring (charCount, 2), out birthDayDay) == false)
			{
				Debug.LogWarning ("生日パース失敗");
			}
		}

		// 初期化.
		if( m_ObjPanel != null )
		{
			string path = string.Empty;
			GameObject obj = null;
			
			path = "Anchor_TopCenter/AgeVerif/Label/Labelbirth";
			obj = this.FindObject( m_ObjPanel, path );
			if( obj != null )
			{
				UILabel label = obj.GetComponent<UILabel>();

				if( label != null )
				{
					label.text = this.GetUIMessageFromMessageParam( "Panel_BuyRecord", "Label", "birthdayValue" );

					// The message text is a format string whose first three placeholders receive
					// year, month and day.
					label.text = string.Format(label.text, birthDayYear, birthDayMonth, birthDayDay);

				}
			}

			// "はい"ボタン.
			path = "Anchor_TopCenter/AgeVerif/Button_YES";
			obj = this.FindObject( m_ObjPanel, path );
			if( obj != null )
			{
				// NEXT routes to OnTouchNext and RETURN to OnTouchReturn. Each button is wired
				// only when its object is found.
				this.SetViewButtonMessage( m_ObjPanel, "NEXT", path );
			}

			// "いいえ"ボタン.
			path = "Anchor_TopCenter/AgeVerif/Button_NO";
			obj = this.FindObject( m_ObjPanel, path );
			if( obj != null )
			{
				this.SetViewButtonMessage( m_ObjPanel, "RETURN", path );
			}
		}
	}
	
	//----------------------------------------------------------------
	// 解放開始.
	//----------------------------------------------------------------
	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}
	//----------------------------------------------------------------
	// 解放中.
	//----------------------------------------------------------------
	protected override void StateOpen_Main(sysStateMachine state)
	{
		float rate = state.time/IN_ANM_TIME;
		
		// アニメーションが終了していたら.
		if( rate >= 1.0f )
		{
			rate = 1.0f;
			state.RequestState( "main" );
		}
	}
	//----------------------------------------------------------------
	// 解放終了.
	//----------------------------------------------------------------
	protected override void StateOpen_End(sysStateMachine state)
	{
		// The panel is activated at the end of the open phase, after the IN_ANM_TIME wait, not at
		// its start.
		m_OpenEnd = true;
		
		// パネルをアクティブにする.
		if( m_ObjPanel != null )
		{
			if (!m_ObjPanel.activeSelf)
			{
				m_ObjPanel.SetActive( true );
			}
		}
	}
	
	//----------------------------------------------------------------
	// 終了開始.
	//----------------------------------------------------------------
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}
	//----------------------------------------------------------------
	// 終了中.
	//----------------------------------------------------------------
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Once state.time reaches OUT_ANM_TIME the view goes idle, and the end handler hides the
		// panel.
		float rate = state.time/OUT_ANM_TIME;
		
		// アニメーションが終了していたら.
		if( rate >= 1.0f )
		{
			rate = 1.0f;
			state.RequestState( "idle" );
		}
	}
	//----------------------------------------------------------------
	// 終了終了.
	//----------------------------------------------------------------
	protected override void StateClose_End(sysStateMachine state)
	{
		// パネルを非アクティブにする.
		if( m_ObjPanel != null )
		{
			if (m_ObjPanel.activeSelf)
			{
				m_ObjPanel.SetActive( false );
			}
		}
		
		m_CloseEnd = true;
	}
}
