/*
 * Runs an age-check screen: it loads a panel, fills its year, month and day inputs from the stored
 * "birthday" value, and re-checks the typed date every frame in the main state to enable or
 * disable the Next buttons. Next saves the date back as an eight-digit string, pops this view and
 * pushes appShopAgeConfView with the same product data. The open and close states finish once
 * their timers pass IN_ANM_TIME or OUT_ANM_TIME. While the view is active, all four home UI
 * buttons are hidden.
 */
using UnityEngine;

//--------------------------------------------------------------------------
//	アプリ：年齢確認
//--------------------------------------------------------------------------
public class appShopAgeInputView : sysViewBase{
	//	メンバ変数
	//==============================================
	private GameObject						m_ObjPanel;				//!< 
	/// <summary>
	/// Every UIButton component on the Next button object; StateMain_Main switches them together
	/// and reads element 0 as the current state.
	/// </summary>
	private UIButton[]						m_ButtonNext;			//!< 
	private UIInput							m_InputYear;			//!< 
	private UIInput							m_InputMonth;			//!< 
	private UIInput							m_InputDay;				//!< 
	/// <summary>
	/// Not read here; it is passed on unchanged to the confirmation view.
	/// </summary>
	private appShopMainView.ProductData		m_ProductData;			//!< 


	//	メソッド/Function
	//==============================================
	//	コンストラクタ
	public appShopAgeInputView(string id, appShopMainView.ProductData data) : base(id){
		m_ProductData = data;
	}

	//	初期化
	public override void Initialize(sysViewController controller){
		base.Initialize(controller);

		//	タッチイベントを初期化する.
		touchEvent.Initialize((int)TouchEvent.MAX);

		// Touch slots are indexed by TouchEvent values; OnTouchReturn is inherited from the base
		// view.
		touchEvent.SetProcess(0,	TouchEvent.RETURN,		OnTouchReturn);		// 閉じるボタンタップ
		touchEvent.SetProcess(0,	TouchEvent.NEXT,		OnTouchNext);		// 次へボタンタップ
		touchEvent.SetProcess(0,	TouchEvent.RULE,		OnTouchRule);		// 利用規約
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
			// Hides every home UI button while this view is active; OnActiveDisable turns them all
			// back on.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	//	非アクティブ化通知.
	public override void OnActiveDisable(){
		base.OnActiveDisable();

		if(HomeManager.Instance != null){
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
	}

	//	次へボタンタップ
	protected bool OnTouchNext(sysEventController.Message msg){
		AudioController.Play(GameDefines.SE_OK);
		// Builds yyyyMMdd by zero-padding one-digit month and day, e.g. "1990", "5", "7" gives
		// "19900507"; StateLoad_End later reads this back at fixed offsets 0, 4 and 6.
		string str = m_InputYear.value +
					((m_InputMonth.value.Length == 1) ? "0" : string.Empty) + m_InputMonth.value +
					((m_InputDay.value.Length == 1) ? "0" : string.Empty)   + m_InputDay.value;
		Common.Instance.valueList.SetField("birthday", str);
		// Pop comes before Push, so the confirmation view replaces this one on the stack rather
		// than sitting above it.
		viewController.Pop();
		viewController.Push("shopAgeConf", new appShopAgeConfView("shopAgeConf", m_ProductData));
		return false;
	}

	//	利用規約
	protected bool OnTouchRule(sysEventController.Message msg){
		AudioController.Play(GameDefines.SE_OK);
		// 利用規約をオープン
		viewController.Push("webview", new appSystemFAQView("webview", Consts.URL_TERMS));
		return false;
	}

	//	ステート変更.
	protected override void StateChange(sysStateMachine state){
	}
	//	ステート[通常].Load.Begin
	protected override void StateLoad_Begin(sysStateMachine state){
		// The "shopAge" key is how StateLoad_End fetches this request again.
		loader.RequestResource("shopAge", "Prefabs/UI/Panel_ShopAgeVerif.prefab", typeof(GameObject));
	}
	//	ステート[通常].Load.End
	protected override void StateLoad_End(sysStateMachine state){
		var request = loader.GetRequestInfo("shopAge");
		if(request != null){
			var go = request.asset as GameObject;
			if(go != null){
				// プレファブをインスタンス化
				m_ObjPanel = OP13Util.InstantiateUIObject(go) as GameObject;
				if(m_ObjPanel != null){
					// The local scale is saved and restored around AddMainAnchor so that
					// reparenting leaves the panel's scale unchanged.
					var scale = m_ObjPanel.transform.localScale;
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = scale;
				}

				//	リクエスト情報を破棄する.
				loader.RemoveRequestInfo(request);
			}
		}
		// 入力欄作る
		string birth_day = Common.Instance.valueList.GetFieldString("birthday");
		// Zero means "not known"; a field is only pre-filled when its parsed value is above zero.
		int year = 0;
		int month = 0;
		int day = 0;
		if(!string.IsNullOrEmpty(birth_day)){
			int pos = 0;
			// Fixed offsets split "19900507" into 1990, 5 and 7; a failed TryParse leaves the out
			// value at 0, so that input is left empty.
			if(!int.TryParse(birth_day.Substring(pos, 4), out year)){
				Debug.LogWarning("生年パース失敗");
			}
			pos += 4;
			if(!int.TryParse(birth_day.Substring(pos, 2), out month)){
				Debug.LogWarning("生月パース失敗");
			}
			pos += 2;
			if(!int.TryParse(birth_day.Substring(pos, 2), out day)){
				Debug.LogWarning("生日パース失敗");
			}
		}

		if(m_ObjPanel != null){
			string path = string.Empty;
			GameObject obj = null;

			//	閉じるボタン.
			path = "Anchor_TopCenter/AgeVerif/Button_CLOSE";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				this.SetViewButtonMessage(m_ObjPanel, "RETURN", path);
			}

			//	次へボタン.
			path = "Anchor_TopCenter/AgeVerif/Button_NEXT";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				this.SetViewButtonMessage(m_ObjPanel, "NEXT", path);
				// GetComponents returns every UIButton on the object, and all of them are copied
				// so they can be switched as one.
				UIButton[] buttons = obj.GetComponents<UIButton>();
				m_ButtonNext = new UIButton[buttons.Length];
				for(int i = 0; i < buttons.Length; ++i){
					m_ButtonNext[i] = buttons[i];
				}
			}

			//	利用規約ボタン.
			path = "Anchor_TopCenter/AgeVerif/Button_rule";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				this.SetViewButtonMessage(m_ObjPanel, "RULE", path);
			}

			//	年
			path = "Anchor_TopCenter/AgeVerif/Windows/entryform/year";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				m_InputYear = obj.GetComponent<UIInput>();
				// int.ToString drops leading zeros, so month 5 is shown as "5"; OnTouchNext pads
				// it back to "05".
				if(m_InputYear != null && year > 0)
					m_InputYear.value = year.ToString();
			}

			//	月
			path = "Anchor_TopCenter/AgeVerif/Windows/entryform/month";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				m_InputMonth = obj.GetComponent<UIInput>();
				if(m_InputMonth != null && month > 0)
					m_InputMonth.value = month.ToString();
			}

			//	日
			path = "Anchor_TopCenter/AgeVerif/Windows/entryform/day";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				m_InputDay = obj.GetComponent<UIInput>();
				if(m_InputDay != null && day > 0)
					m_InputDay.value = day.ToString();
			}
		}
	}
	//	ステート[開く].Begin
	protected override void StateOpen_Begin(sysStateMachine state){
	}
	//	ステート[開く].Main
	protected override void StateOpen_Main(sysStateMachine state){
		// Once state.time reaches IN_ANM_TIME, the view moves to the "main" state.
		float rate = state.time / sysViewBase.IN_ANM_TIME;
		if(rate >= 1.0f){
			rate = 1.0f;
			state.RequestState("main");	// 通常へ
		}
	}
	//	ステート[開く].End
	protected override void StateOpen_End(sysStateMachine state){
		m_OpenEnd = true;
		if(m_ObjPanel != null && !m_ObjPanel.activeSelf){
			m_ObjPanel.SetActive(true);
		}
	}
	//	ステート[閉じる].Begin
	protected override void StateClose_Begin(sysStateMachine state){
	}
	//	ステート[閉じる].Main
	protected override void StateClose_Main(sysStateMachine state){
		float rate = state.time / sysViewBase.OUT_ANM_TIME;
		if(rate >= 1.0f){
			rate = 1.0f;
			state.RequestState("idle");	// アイドルへ
		}
	}
	//	ステート[閉じる].End
	protected override void StateClose_End(sysStateMachine state){
		if(m_ObjPanel != null && m_ObjPanel.activeSelf){
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}
	//	ステート[通常].Begin
	protected override void StateMain_Begin(sysStateMachine state){
		OnInputEnable();
	}
	//	ステート[通常].Main
	protected override void StateMain_Main(sysStateMachine state){
		// Checking only runs once the Next buttons and all three inputs were found in the panel.
		if(m_ButtonNext != null && m_InputYear != null && m_InputMonth != null && m_InputDay != null){
			bool flag = true;
			// 現在日付
			System.DateTime now = sysTimerManager.GetTimeFromUnixMilliSec(sysTimerManager.GetNowUnixMilliSec());
			// 年
			int intYear = 0;
			if(string.IsNullOrEmpty(m_InputYear.value)){
				flag = false;
			}else if(!int.TryParse(m_InputYear.value, out intYear)){
				flag = false;
			}
			// 月
			int intMonth = 0;
			// A field is only parsed when every earlier field passed; after the first failure,
			// flag stays false.
			if(!flag || string.IsNullOrEmpty(m_InputMonth.value)){
				flag = false;
			}else if(!int.TryParse(m_InputMonth.value, out intMonth)){
				flag = false;
			}
			// 日
			int intDay = 0;
			if(!flag || string.IsNullOrEmpty(m_InputDay.value)){
				flag = false;
			}else if(!int.TryParse(m_InputDay.value, out intDay)){
				flag = false;
			}
			// 未来チェック
			if(flag){
				// Rejects future dates. If today is month 3, day 10 of year Y, then Y/3/11 and
				// Y/4/1 fail, while Y/3/10 passes.
				if(intYear > now.Year){
					flag = false;
				}else if(intYear == now.Year){
					if(intMonth > now.Month){
						flag = false;
					}
					if(intMonth == now.Month && intDay > now.Day){
						flag = false;
					}
				}
			}
			// 31日まで入力できる月 [1, 3, 5, 7, 8, 10, 12]
			// 30日まで入力できる月 [4, 6, 9, 11]
			// 28日まで入力できる月 [2]
			// となるので、次へ進める日数（maxDay）を定義して、判定する
			// 19XX年～現在まで入力できる
			// 月の変換ミスや入力ミスは考慮しない
			if(flag){
				// Day limit per month: 30 for months 4, 6, 9 and 11, 28 or 29 for month 2, and 31
				// otherwise.
				int maxDay = 31;
				if(intMonth == 4 || intMonth == 6 || intMonth == 9 || intMonth == 11){
					maxDay = 30;
				}else if(intMonth == 2){
					maxDay = 28;
					// Gregorian leap rule: divisible by 4 but not by 100, or divisible by 400. So
					// 2000 gives 29 and 1900 gives 28.
					if(intYear % 4 == 0 && intYear % 100 != 0 || intYear % 100 == 0 && intYear % 400 == 0){
						maxDay = 29;
					}
				}
				// Accepted range is year 1900 to the current year, month 1 to 12, and day 1 to
				// maxDay.
				if(intYear < 1900 || intYear > now.Year || intMonth < 1 || intMonth > 12 || intDay < 1 || intDay > maxDay){
					flag = false;
				}
			}
			// Buttons change only when the result differs from button 0's state: Hover when
			// enabled, Disabled otherwise, and UpdateColor(true) applies the colour at once.
			if(m_ButtonNext[0].isEnabled != flag){
				foreach(var btn in m_ButtonNext){
					btn.isEnabled = flag;
					if(flag){
						btn.SetState(UIButtonColor.State.Hover, true);
					}else{
						btn.SetState(UIButtonColor.State.Disabled, true);
					}
					btn.UpdateColor(true);
				}
			}
		}
	}
	//	ステート[通常].End
	protected override void StateMain_End(sysStateMachine state){
		OnInputDisable();
	}

	//	タッチイベント.
	private enum TouchEvent{
		/// <summary>
		/// These names match the "RETURN", "NEXT" and "RULE" strings given to SetViewButtonMessage;
		/// MAX sizes the touch table.
		/// </summary>
		RETURN,	// 閉じるボタン
		NEXT,	// 次へボタン
		RULE,	// 利用規約
		//==============
		MAX
	}
}
