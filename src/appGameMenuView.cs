/*
 * Runs the in-game pause menu as a view: it loads the menu panel, pauses the game while open, and
 * maps the return, give-up, restart and stage-select buttons to actions. Give-up and stage select
 * load the Home level at once, while restart first checks stamina and then goes through the
 * apiStart state, which sends an island or free-run start request and pops the view on success.
 * The chosen ClosePattern is shared state: StateClose_Begin reads it to show a loading root on
 * restart, and Release passes it as an int to the callback given to the constructor. While the
 * main state runs, a pending stamina reconnect diverts to the apiStamina state.
 */
using System;
using UnityEngine;

/// <summary>
/// ゲーム中のメニュー.
/// </summary>
public class appGameMenuView : sysViewBase
{
	/// <summary>
	/// Indices handed to touchEvent; MAX only sizes the handler table and is not a button.
	/// </summary>
	enum TouchEvent
	{
		RETURN,
		GIVEUP,
		RESTART,
		STAGE,
		MAX,
	}

	/// <summary>
	/// Cast to int for the closed callback, so the member order is the value the receiver gets; NUM
	/// is a count, not an outcome.
	/// </summary>
	enum ClosePattern
	{
		RESUME,
		GO_TO_HOME,
		RESTART,
		GO_TO_TITLE,
		NUM,
	}

	/// <summary>
	/// Found or added on the stamina window when the panel loads; stays null if that child is
	/// missing, so the restart handler checks it before each use.
	/// </summary>
	appStaminaUI m_StaminaUI = null;
	/// <summary>
	/// Set by the handlers and network callbacks before closing; if nothing sets it, it keeps the
	/// zero value RESUME.
	/// </summary>
	ClosePattern m_ClosePattern;
	Action<int> m_ClosedAction;

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="closedAct">Called with the close pattern on release.</param>
	public appGameMenuView(string id, Action<int> closedAct) : base(id)
	{
		m_ClosedAction = closedAct;
	}

	/// <summary>
	/// Initialize the specified controller.
	/// </summary>
	/// <param name="controller">Controller.</param>
	public override void Initialize(sysViewController controller)
	{
		// The two extra states are registered after base setup; apiStart is requested by the
		// restart button and apiStamina by a stamina reconnect seen in main.
		base.Initialize(controller);
		// 状態定義.
		state.AddState("apiStart", StateAPIStart_Begin);
		state.AddState("apiStamina", StateAPIStamina_Begin);
		// ポーズ処理.
		m_PauseProc = sysPauseProc.Push("game");
		// 入力排他.
		touchEvent.Initialize(((int)TouchEvent.MAX));
		touchEvent.SetProcess(0, TouchEvent.RETURN, this.OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.GIVEUP, this.OnTouchGiveup);
		touchEvent.SetProcess(0, TouchEvent.RESTART, this.OnTouchReStart);
		touchEvent.SetProcess(0, TouchEvent.STAGE, this.OnTouchStage);
	}

	/// <summary>
	/// Release this instance.
	/// </summary>
	public override void Release()
	{
		// Tears down the window and pops the pause pushed in Initialize before reporting the close
		// pattern, so the callback runs after the pause is released; base.Release comes last.
		appGameMenuWindow.Destroy();
		
		// ポーズ解除.
		sysPauseProc.Pop(m_PauseProc);
		m_PauseProc = sysPauseProc.Default;

		// The callback is optional; a null closedAct just skips the report.
		if(m_ClosedAction != null)
		{
			m_ClosedAction((int)m_ClosePattern);
		}
		base.Release();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// Updates the background.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// タッチイベント（ゲーム終了）.
	/// </summary>
	bool OnTouchGiveup(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		//チップ情報削除.
		GameManager.Instance.DeleteBoostItemValueList();
		ManagerBase.current.LoadLevelAsync("Home");
		// Recorded so Release reports GO_TO_HOME to the closed callback.
		m_ClosePattern = ClosePattern.GO_TO_HOME;

		return false;
	}

	/// <summary>
	/// タッチイベント（リトライ）.
	/// </summary>
	bool OnTouchReStart(sysEventController.Message msg)
	{
		// チケット使用.
		var area = Common.Instance.valueList.GetFieldString("area");
		// Play counts as free when the area name contains "free" or CheckStaminaStatus returns
		// false; only then does zero or negative stamina open the add-stamina button instead of
		// restarting.
		var free = area.Contains("free") || !appUserParam.current.CheckStaminaStatus();
		if(free && appUserParam.current.Stamina <= 0)
		{
			if(m_StaminaUI != null)
				m_StaminaUI.StaminaAddButton();
		}
		else
		{
			AudioController.Play(GameDefines.SE_OK);
			if(m_StaminaUI != null)
				m_StaminaUI.StaminaFlow();
			// The view only closes after the server answers; see the success callbacks of the
			// start requests.
			state.RequestState("apiStart");

		}
		return false;
	}

	/// <summary>
	/// タッチイベント（ステージ選択）.
	/// </summary>
	bool OnTouchStage(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		//チップ情報削除.
		GameManager.Instance.DeleteBoostItemValueList();

		var oldParam = Common.Instance.valueList.GetFieldString("gotoView");

		// Sets gotoView so the Home scene opens on stage select when it loads.
		Common.Instance.valueList.SetField("gotoView", "homeStageSelect");
		ManagerBase.current.LoadLevelAsync("Home");

		m_ClosePattern = ClosePattern.GO_TO_HOME;

		return false;
	}

	/// <summary>
	/// ステート変更時.
	/// </summary>
	protected override void StateChange(sysStateMachine state)
	{
	}

	/// <summary>
	/// ロード開始.
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// Queued under the key GameMenu, which StateLoad_End uses to fetch the loaded asset.
		loader.RequestResource("GameMenu", "Prefabs/UI/Panel_Game.prefab", typeof(GameObject));
	}

	/// <summary>
	/// ロード完了.
	/// </summary>
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo req;
		req = loader.GetRequestInfo("GameMenu");
		if(req != null)
		{
			var asset = req.asset as UnityEngine.Object;
			if(asset != null)
			{
				var obj = OP13Util.InstantiateUIObject(asset);
				if(obj != (GameObject)null)
				{
					this.AddMainAnchor(obj);
					obj.transform.localScale = Vector3.one;
					
					// The window starts disabled; StateOpen_Begin activates it to play the open.
					appGameMenuWindow.instance.Disable();
	
					var staminaWindow = this.FindObject(obj, "Menu/StaminaWindow/StaminaWindow");
					if(staminaWindow != (UnityEngine.Object)null)
					{
						m_StaminaUI = staminaWindow.GetComponent<appStaminaUI>();
						if(m_StaminaUI == null)
						{
							m_StaminaUI = staminaWindow.AddComponent<appStaminaUI>();
						}
					}

					// After a game over the button at Menu/Button_Group/05 is hidden; GameManager
					// may be null here, hence the check.
					if(GameManager.Instance != null && GameManager.Instance.isGameOver)
					{
						var retryObj = this.FindObject(obj, "Menu/Button_Group/05");
						if(retryObj != null && retryObj.activeSelf)
						{
							retryObj.SetActive(false);
						}
					}
				}
				// The request entry is removed only when an asset came back.
				loader.RemoveRequestInfo(req);
			}
		}	
	}

	/// <summary>
	/// オープン開始.
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// The state stays in open until the window raises EVENT_OPENED; a null window leaves it
		// there.
		NGUIWindowBase window = appGameMenuWindow.instance.Activate("menu");
		if(window != null)
		{
			window.AddEvent(NGUIWindowBase.EVENT_OPENED, (NGUIWindowBase.EventDesc desc) => {
				state.RequestState("main");
			});
		}
	}

	/// <summary>
	/// オープン中.
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
	}

	/// <summary>
	/// オープン終了.
	/// </summary>
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	/// <summary>
	/// クローズ開始.
	/// </summary>
	protected override void StateClose_Begin(sysStateMachine state)
	{
		// Only a restart close creates the loading root, before the window starts closing.
		if(m_ClosePattern == ClosePattern.RESTART)
		{
			GameManager.Instance.CreateNowLoadingRoot();
		}

		// As with opening, the move to idle waits for the window's EVENT_CLOSED.
		NGUIWindowBase window = appGameMenuWindow.instance.Disactivate();
		if(window != null)
		{
			window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc desc) => {
				state.RequestState("idle");
			});
		}
	}

	/// <summary>
	/// クローズ中.
	/// </summary>
	protected override void StateClose_Main(sysStateMachine state)
	{
	}

	/// <summary>
	/// クローズ終了.
	/// </summary>
	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
	}

	/// <summary>
	/// メイン開始.
	/// </summary>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		this.OnInputEnable();
	}

	/// <summary>
	/// メイン中.
	/// </summary>
	protected override void StateMain_Main(sysStateMachine state)
	{
		// Polled every frame while in main; apiStamina clears the flag on both outcomes, so one
		// request is sent per reconnect.
		if(GameManager.Instance != null && GameManager.Instance.IsReconnectStamina)
		{
			state.RequestState("apiStamina");
		}
	}

	/// <summary>
	/// メイン終了.
	/// </summary>
	protected override void StateMain_End(sysStateMachine state)
	{
		this.OnInputDisable();
	}

	void StateAPIStart_Begin(sysStateMachine state)
	{
		var area = Common.Instance.valueList.GetFieldString("area");

		// Free-run areas set up chapter 0 before sending their own start request; any other area
		// uses the island start.
		if(!area.Contains("free"))
			StateAPIIslandStart_Begin(state);
		else
		{
			OP13Util.FreeRun_NextChapterSetup(0);
			StateAPIFreeRunStart_Begin(state);
		}
	}

	void StateAPIIslandStart_Begin(sysStateMachine state)
	{
		// エリアスタート取得
		appNetElm_IslandStart.Request req = new appNetElm_IslandStart.Request();
		req.area_id = Common.Instance.valueList.GetFieldString("area");
		req.stage_id = Common.Instance.valueList.GetFieldString("stage");

		var chara_list = new System.Collections.Generic.List<string>();
		// Reads four transform slots; NULL slots and those whose level-1 table entry has no id are
		// skipped, so the list can be shorter than four or empty.
		for(int i=0; i<4; i++)
		{
			Player.TransformType chara_id = appUserParam.current.GetUseTransform((int)i);
			
			if(chara_id != Player.TransformType.NULL)
			{
				var chara_lvl = appLevelTable.GetLevelTableData(chara_id, 1);
				if(chara_lvl != null && !string.IsNullOrEmpty(chara_lvl.GetId()))
					chara_list.Add(chara_lvl.GetId());
			}
		}
		req.chara_list = chara_list.ToArray();

		appNetElm_IslandStart netelm = new appNetElm_IslandStart(req);
		// On error the view returns to main so the player can choose again.
		netelm.OnError = (elm)=>{
			state.RequestState("main");
		};
		netelm.OnSuccess = (elm) => {
			var res = elm.GetResponse<appNetElm_IslandStart.Response>();
			//スタミナ更新
			if(res != null)
			{
				appUserParam.current.UpdateStaminaInfo(res.stamina_info);
			}
			
			// StateClose_Begin and Release read the RESTART set here to show the loading root and
			// report the restart.
			state.RequestState("main");

			viewController.Pop();
			m_ClosePattern = ClosePattern.RESTART;
		};
		appNetwork.instance.RequestAdd(netelm);
	}

	//フリーステージスタート
	void StateAPIFreeRunStart_Begin(sysStateMachine state)
	{
		appNetElm_FreeRunStart.Request req = new appNetElm_FreeRunStart.Request();
		req.item_list = new System.Collections.Generic.Dictionary<string, appNetElm_FreeRunStart.DataItem>();
		var MAX = Common.Instance.valueList.GetFieldInt("UseBoostItemMaxNum");
		// Keys run from UseBoostItem00 to UseBoostItemMaxNum minus one; for a max of 3 that is 00,
		// 01 and 02. Each non-empty id is sent with a count of 1, and Dictionary.Add throws if two
		// keys hold the same id.
		for(int i=0; i<MAX; i++)
		{
			var def_name = "UseBoostItem" + i.ToString("00");
			var id = Common.Instance.valueList.GetFieldString(def_name);
			if(!string.IsNullOrEmpty(id))
			{
				var param = new appNetElm_FreeRunStart.DataItem();
				param.num = 1;
				req.item_list.Add(id, param);
			}
		}

		// エリアスタート取得
		var chara_list = new System.Collections.Generic.List<string>();
		for(int i=0; i<4; i++)
		{
			Player.TransformType chara_id = appUserParam.current.GetUseTransform((int)i);
			
			if(chara_id != Player.TransformType.NULL)
			{
				var chara_lvl = appLevelTable.GetLevelTableData(chara_id, 1);
				if(chara_lvl != null && !string.IsNullOrEmpty(chara_lvl.GetId()))
					chara_list.Add(chara_lvl.GetId());
			}
		}
		req.chara_list = chara_list.ToArray();

		appNetElm_FreeRunStart netelm = new appNetElm_FreeRunStart(req);
		netelm.OnError = (elm)=>{
			state.RequestState("main");
		};
		netelm.OnSuccess = (elm) => {
			var res = elm.GetResponse<appNetElm_FreeRunStart.Response>();			
			// Unlike the island start, this response also carries updated item counts.
			if(res != null)
			{
				//スタミナ更新
				appUserParam.current.UpdateStaminaInfo(res.stamina_info);

				//アイテム所持数更新
				appUserParam.current.UpdateItemList(res.item_list);
			}
			
			state.RequestState("main");

			viewController.Pop();
			m_ClosePattern = ClosePattern.RESTART;
		};
		appNetwork.instance.RequestAdd(netelm);
	}

	void StateAPIStamina_Begin(sysStateMachine state)
	{
		appNetElm_StaminaInfo netelm = new appNetElm_StaminaInfo();
		netelm.OnError = (elm) =>
		{
			// The reconnect flag is cleared on failure too, so main does not request again; the
			// Title level is loaded while the pattern is recorded as GO_TO_HOME.
			GameManager.Instance.IsReconnectStamina = false;
			ManagerBase.current.LoadLevelAsync("Title");
			m_ClosePattern = ClosePattern.GO_TO_HOME;
		};
		netelm.OnSuccess = (elm) => {
			var res = elm.GetResponse<appNetElm_StaminaInfo.Response>();			
			if(res != null)
			{
				//スタミナ更新
				appUserParam.current.UpdateStaminaInfo(res.stamina_info);
			}
			GameManager.Instance.IsReconnectStamina = false;
			state.RequestState("main");
		};
		appNetwork.instance.RequestAdd(netelm);
	}
}
