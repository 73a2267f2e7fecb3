/*
 * A free-run preparation screen built on the Panel_StageReady prefab. Initialize registers the
 * touch handlers and the API state and sizes the boost arrays, so it must run before the panel
 * loads. StateLoad_End then instantiates the panel and InitializePanel wires each button to a
 * TouchEvent name with its index. The four-entry m_SlotItems array is the state the slot icons,
 * the transformation buttons, SaveUseTransform and the start request all read. START writes the
 * run settings, checks stamina and enters apiFreeRunStart, whose success loads the Game scene.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Free run screen (Home, "homeFreeRun"): the free-run twin of appHomeStagePreparationView. It
/// loads the same Panel_StageReady, hides the island start (ButtonRoot/ButtonIslamd) and shows the
/// free-run buttons (ButtonRoot/ButtonFreeRun), the boost items and the free-run record. START
/// saves the four form slots and the boost picks and calls /api/freerun/start, then the Game scene
/// plays the first chapter of the free area.
/// </summary>
public class appFreeMainView : appViewBase
{
	/// 空き     : 上から塗りつぶし
	private const int SLOT_BRANK = -1;
	/// ロック   : ペットでないキャラクター
	private const int SLOT_LOCK = -2;
	/// 装備ロック: 特定の装備品を付けている場合
	private const int SLOT_EQUIPLOCK = -3;
	/// 表示なし : 条件を満たしていない場合非表示
	private const int SLOT_DISABLED = -4;

	/// 表示中のフリーランエリア
	private appStageParam.AreaData m_AreaData = null;

	/// パネルオブジェクト
	private GameObject m_ObjPanel = null;

	/// スロット管理
	private Transform m_TrsSlots = null;

	/// <summary>
	/// Sprite names indexed by a slot value of 0 or more, in the order of
	/// appHomeStagePreparationView.PLAYER_TRANSFORMS.
	/// </summary>
	private string[] m_SpriteName = new string[]
	{
		"Trans_Icon_001",
		"Trans_Icon_002",
		"Trans_Icon_003",
		"Trans_Icon_004",
		"Trans_Icon_005",
	};

	/// トランスフォームボタン ("lock", "Nonselect", "Set" の切り替え)
	private class TransformButton
	{
		/// <summary>
		/// Set in InitializePanel from the user's transform data existing and being valid; an
		/// unusable button shows "lock" and OnTouchItem ignores its taps.
		/// </summary>
		public bool Usable = false;		// アンロック済み
		public GameObject Root;

		/// Shows only the named child of the frame ("lock", "Nonselect" or "Set").
		public void Show(string name)
		{
			// Each child in this list but the named one is turned off, so "Tap" ends hidden on
			// every shown call.
			foreach(string child in new string[]{ "lock", "Nonselect", "Tap", "Set" })
			{
				Transform trs = Root.transform.Find(child);
				if(trs != null)
				{
					trs.gameObject.SetActive(child == name);
				}
			}
		}
	}
	/// <summary>
	/// One button per transformation index (0 to 4, the order of m_SpriteName); entries stay null
	/// if TransSelect is not found, and UpdateTransformButton skips them.
	/// </summary>
	private TransformButton[] m_TransformButton = new TransformButton[5];

	/// <summary>
	/// Value of each slot: 0 or more is an index into PLAYER_TRANSFORMS, and the negative SLOT_
	/// constants mark blank or locked states. Slot 3 opens only with the island's rumble key, so it
	/// stays locked here.
	/// </summary>
	private int[] m_SlotInitials = new int[4]
	{
		SLOT_DISABLED,
		SLOT_DISABLED,
		SLOT_EQUIPLOCK,
		SLOT_LOCK,
	};
	/// <summary>
	/// Live slot values, while m_SlotInitials holds what a slot returns to when cleared;
	/// SlotInfoInitialize copies the initials here before placing saved forms.
	/// </summary>
	private int[] m_SlotItems = new int[4]
	{
		SLOT_DISABLED,
		SLOT_DISABLED,
		SLOT_EQUIPLOCK,
		SLOT_LOCK,
	};

	/// ブーストアイテム (BoostItem01.. の順、appItemParam のブースト順)
	private GameObject[] m_BoostObj = null;
	/// ブーストアイテムの選択状態
	private bool[] m_BoostPick = null;

	/// 画面操作定義
	private enum TouchEvent
	{
		RETURN,
		TRANS_SELECT,
		SLOT,
		BOOST,
		START,
		STATUS,
		RANKING,
		WEEKLY_RANKING,
		/// <summary>
		/// MAX sizes touchEvent in Initialize, so it has to stay last.
		/// </summary>
		MAX
	}

	/// コンストラクタ
	/// @param id ビューID
	public appFreeMainView(string id) : base(id)
	{
	}

	/// 初期化
	/// @param controller コントローラ
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// Only a begin method is given: the request is sent once on entry, and its callbacks
		// decide the next state.
		state.AddState("apiFreeRunStart", new sysStateMachine.StateMethod(StateAPIFreeRunStart_Begin), null, null);

		// Every handler is registered in group 0.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.TRANS_SELECT, OnTouchItem);
		touchEvent.SetProcess(0, TouchEvent.SLOT, OnTouchSlot);
		touchEvent.SetProcess(0, TouchEvent.BOOST, OnTouchBoost);
		touchEvent.SetProcess(0, TouchEvent.START, OnTouchStart);
		touchEvent.SetProcess(0, TouchEvent.STATUS, OnTouchStatus);
		touchEvent.SetProcess(0, TouchEvent.RANKING, OnTouchRanking);
		touchEvent.SetProcess(0, TouchEvent.WEEKLY_RANKING, OnTouchWeeklyRanking);

		// The first free area; its chapters are played in turn (OP13Util.FreeRun_NextChapterSetup).
		m_AreaData = appStageParam.GetFreeRunData(0);

		// The boost arrays are sized here; InitializePanel fills m_BoostObj, so it relies on this
		// having run.
		int boostNum = appItemParam.GetItemBoostNum();
		m_BoostObj = new GameObject[boostNum];
		m_BoostPick = new bool[boostNum];
	}

	/// リリース
	public override void Release()
	{
		if(m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		base.Release();
	}

	/// シーンが有効化された
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		if(m_ObjPanel != null)
		{
			// The true argument includes inactive children, so colliders under hidden objects are
			// re-enabled as well.
			Collider[] cols = m_ObjPanel.GetComponentsInChildren<Collider>(true);
			foreach(Collider col in cols)
			{
				col.enabled = true;
			}
		}
	}

	/// シーンが無効化された
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();

		if(m_ObjPanel != null)
		{
			// Turning colliders off stops touches while another view is pushed on top.
			Collider[] cols = m_ObjPanel.GetComponentsInChildren<Collider>(true);
			foreach(Collider col in cols)
			{
				col.enabled = false;
			}
		}

		// As on the island, the slot selection is stored whenever the view leaves focus.
		SaveUseTransform();
	}

	/// スタートボタン押下
	private bool OnTouchStart(sysEventController.Message msg)
	{
		// The previous boost picks are cleared, then this screen's picks are written as
		// UseBoostItem00, UseBoostItem01 ... with their count in UseBoostItemMaxNum (read by
		// GameManager, the warp zone and the retry and continue requests).
		for(int i = Common.Instance.valueList.GetFieldInt("UseBoostItemMaxNum"), j = 0; j < i; j++)
		{
			// Empties the fields of the previous run up to its stored count; for example 3 old
			// picks and 1 new one clear 00 to 02, then 00 is written and the count becomes 1.
			Common.Instance.valueList.SetField("UseBoostItem" + j.ToString("00"), string.Empty);
		}
		int pickNum = 0;
		for(int i = 0; i < m_BoostPick.Length; i++)
		{
			if(m_BoostPick[i])
			{
				// pickNum is counted apart from i so the fields stay packed: picks at boost 0 and
				// 2 are written as UseBoostItem00 and UseBoostItem01.
				Common.Instance.valueList.SetField("UseBoostItem" + pickNum.ToString("00"), appItemParam.GetItemBoostData(i).GetId());
				pickNum++;
			}
		}
		Common.Instance.valueList.SetField("UseBoostItemMaxNum", pickNum);

		//...開始時に必要な情報 (area に "free" を含むIDでフリーランになる)
		Common.Instance.valueList.SetField("area", m_AreaData.GetId());
		// The settings and the formation are written before the stamina check, so they stay stored
		// even when the start stops there.
		OP13Util.FreeRun_NextChapterSetup(0);

		SaveUseTransform();

		// スタミナ残量チェック
		if(appUserParam.current.CheckStaminaStatus() == false &&
		   appUserParam.current.Stamina <= 0)
		{
			HomeManager.Instance.StaminaAddButton();
			// Leaves without entering the API state; the boost picks on screen stay as they were.
			return false;
		}

		AudioController.Play(GameDefines.SE_STAGE_CHANGE);

		//スタート
		state.RequestState("apiFreeRunStart");

		return false;
	}

	/// ステータスボタン押下
	private bool OnTouchStatus(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		viewController.Push("detail", new appEquipStatusWindowView("detail"));
		return false;
	}

	/// 友達ランキングボタン押下
	private bool OnTouchRanking(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		viewController.Push("ranking", new appRankingView("ranking"));
		return false;
	}

	/// 週間ランキングボタン押下
	private bool OnTouchWeeklyRanking(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		viewController.Push("weeklyRanking", new appWeeklyRankingView("weeklyRanking"));
		return false;
	}

	/// ブーストアイテム押下 : 選択を切り替える
	private bool OnTouchBoost(sysEventController.Message msg)
	{
		// v_int is the boost index that InitializePanel added to the button's values.
		int index = msg.v_int;
		// A boost the user does not own cannot be toggled, and no sound plays.
		if(GetBoostHaveNum(index) <= 0)
		{
			return false;
		}

		AudioController.Play(GameDefines.SE_OK);

		m_BoostPick[index] = !m_BoostPick[index];
		UpdateBoostButton();
		return false;
	}

	/// トランスフォームボタン押下 : 編成されていなければ編成し、されていれば外す
	private bool OnTouchItem(sysEventController.Message msg)
	{
		// v_int is the button index, which is also the transformation index.
		int type = msg.v_int;

		if(m_TransformButton[type].Usable == false)
		{
			return false;
		}

		AudioController.Play(GameDefines.SE_STAGE_CHANGE);

		// The button index doubles as the transformation index, so the slot search compares it
		// with the slot values directly.
		int index = IndexOfTransformType(type);
		if(index == -1)
		{
			// A form not yet placed goes to a slot with message info09; one already placed is
			// taken out with info08.
			SetSlotItem(type);
			SetDiscriptionMessage("info09");
		}
		else
		{
			ClearSlotItem(index);
			SetDiscriptionMessage("info08");
		}

		UpdateTransformButton();
		return false;
	}

	/// スロットボタン押下 : 編成されているときだけ外す
	private bool OnTouchSlot(sysEventController.Message msg)
	{
		// v_int is the slot index 0 to 3 set in InitializePanel.
		int slotId = msg.v_int;

		// Only filled slots (0 or more) react; blank, locked and disabled slots ignore the tap
		// silently.
		if(m_SlotItems[slotId] >= 0)
		{
			AudioController.Play(GameDefines.SE_CANCEL);

			ClearSlotItem(slotId);
			UpdateTransformButton();
		}
		return false;
	}

	/// ロード開始
	/// @param state ロード中に入ったステート
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The key "HomeFreeRun" is looked up again in StateLoad_End to reach the loaded asset.
		loader.RequestResource("HomeFreeRun",
							   "Prefabs/UI/Panel_StageReady.prefab", typeof(GameObject));
	}

	/// ロード完了
	/// @param state ロード中のステート
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo info = loader.GetRequestInfo("HomeFreeRun");
		if(info != null)
		{
			Object resource = info.asset;
			if(resource != null)
			{
				// If the asset or its instance is missing, InitializePanel does not run and
				// m_ObjPanel stays null.
				m_ObjPanel = OP13Util.InstantiateUIObject(resource);
				if(m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();

					InitializePanel();
				}
			}

			// The request info is removed after use, whether or not the panel was built.
			loader.RemoveRequestInfo(info);
		}
	}

	/// パネル初期化
	private void InitializePanel()
	{
		const string window = "Anchor_Center/StageReady_window/";

		// The names passed here match TouchEvent members, which is how a tap reaches OnTouchStart
		// and the others.
		this.SetViewButtonMessage(m_ObjPanel, "START", window + "ButtonRoot/ButtonFreeRun/ButtonSTART");
		this.SetViewButtonMessage(m_ObjPanel, "RANKING", window + "ButtonRoot/ButtonFreeRun/ButtonRanking");
		this.SetViewButtonMessage(m_ObjPanel, "WEEKLY_RANKING", window + "ButtonRoot/ButtonFreeRun/ButtonWeeklyRanking");
		this.SetViewButtonMessage(m_ObjPanel, "STATUS", window + "ButtonRoot/EqipDetail");

		//...アイランドのスタートとロック表示は使わない
		foreach(string path in new string[]{ "ButtonRoot/ButtonIslamd", "ButtonRoot/Unlock", "LabelRecode", "TitleRecode" })
		{
			GameObject obj = this.FindObject(m_ObjPanel, window + path);
			if(obj != null)
			{
				obj.SetActive(false);
			}
		}

		//...エリア名と説明
		this.FindAndSetMessageToLabel(m_ObjPanel, window + "BG/LabelTitle", m_AreaData.GetName());
		this.FindAndSetMessageToLabel(m_ObjPanel, window + "BG/LabelStageName", m_AreaData.GetDesc());

		//...フリーランの記録 (今日のハイスコア、ハイスコア、走行距離)
		GameObject recordObj = this.FindObject(m_ObjPanel, window + "FreeRecord");
		// The record block appears only when both the object and the record exist; "N0" adds digit
		// grouping, so 1234567 shows as 1,234,567 in a culture using commas.
		appNetworkElement.DataFreeRunRecord record = appUserParam.current.GetFreeRecord();
		if(recordObj != null && record != null)
		{
			recordObj.SetActive(true);
			this.FindAndSetMessageToLabel(recordObj, "DailyHighScore", record.daily_high_score.ToString("N0"));
			this.FindAndSetMessageToLabel(recordObj, "HighScore", record.synthesis_high_score.ToString("N0"));
			this.FindAndSetMessageToLabel(recordObj, "Mileage", record.synthesis_mileage.ToString("N0") + "m");
		}

		//...説明文
		SetDiscriptionMessage("info01");
		// The threshold of more than two transforms is the same one SlotInfoInitialize and
		// SetDiscriptionMessage use.
		if(appUserParam.current.GetTransformDataNum() > 2)
		{
			GameObject notOpen = this.FindObject(m_ObjPanel, window + "TransSelect/Labelinfo_NotOpen");
			if(notOpen != null)
			{
				notOpen.SetActive(false);
			}
		}

		//...情報ウィンドウは使わない
		foreach(string path in new string[]{ "TransSelect/InfoWindow", "TransSelect/ReleaseWindow", "SelectedIcon/LabelSetAnim", "SelectedIcon/LabelBonus" })
		{
			GameObject obj = this.FindObject(m_ObjPanel, window + path);
			if(obj != null)
			{
				obj.SetActive(false);
			}
		}

		//...ブーストアイテム
		GameObject boostRoot = this.FindObject(m_ObjPanel, window + "BoostItem");
		for(int i = 0; i < m_BoostObj.Length && boostRoot != null; i++)
		{
			// Object names are 1-based: index 0 looks for "BoostItem01".
			m_BoostObj[i] = this.FindObject(boostRoot, "BoostItem" + (i+1).ToString("00"));
			if(m_BoostObj[i] != null)
			{
				foreach(UIButtonViewMessage buttonMessage in m_BoostObj[i].GetComponentsInChildren<UIButtonViewMessage>(true))
				{
					// The view id plus "@BOOST" routes the tap to OnTouchBoost, and the index
					// added here comes back as msg.v_int.
					buttonMessage.eventType = GetId() + "@BOOST";
					buttonMessage.values.AddField(null, i);
				}
			}
		}
		// Runs after the boost objects are found so each one shows its owned count and pick state.
		UpdateBoostButton();

		//...装備スロット
		m_TrsSlots = m_ObjPanel.transform.Find(window + "SelectedIcon");
		if(m_TrsSlots != null)
		{
			for(int i=0; i<m_SlotItems.Length; i++)
			{
				// Slots are named "Icon01" to "Icon04", one for each entry of m_SlotItems.
				Transform slot = m_TrsSlots.Find("Icon" + (i+1).ToString("00"));
				if(slot != null)
				{
					// Without the true argument only active buttons are found, so buttons under an
					// inactive slot object get no message.
					foreach(UIButtonViewMessage slotButton in slot.GetComponentsInChildren<UIButtonViewMessage>())
					{
						slotButton.eventType = GetId() + "@SLOT";
						slotButton.values.AddField(null, i);
					}
				}
			}
		}

		//...トランスフォーム選択ボタン
		GameObject select = this.FindObject(m_ObjPanel, window + "TransSelect");
		for(int i=0; i<m_TransformButton.Length && select != null; i++)
		{
			m_TransformButton[i] = new TransformButton();
			m_TransformButton[i].Root = this.FindObject(select, "Frame" + (i+1).ToString("00"));
			if(m_TransformButton[i].Root == null)
			{
				continue;
			}
			foreach(UIButtonViewMessage buttonMessage in m_TransformButton[i].Root.GetComponentsInChildren<UIButtonViewMessage>(true))
			{
				buttonMessage.eventType = GetId() + "@TRANS_SELECT";
				buttonMessage.values.AddField(null, i);
			}

			// The level table key comes from PLAYER_TRANSFORMS at the same index, tying button i
			// to transformation i.
			appUserParam.TransformData data = appUserParam.current.GetTransformData(
				appLevelTable.LevelTableKey((int)appHomeStagePreparationView.PLAYER_TRANSFORMS[i]));
			m_TransformButton[i].Usable = (data != null && data.IsValid);

			Transform level = m_TransformButton[i].Root.transform.Find("Lv");
			if(level != null)
			{
				level.gameObject.SetActive(m_TransformButton[i].Usable);
				if(m_TransformButton[i].Usable)
				{
					string strLevel = this.GetUIMessageFromMessageParam("Common", "Label", "level");
					// The label joins the message and the level with a dot; a message "Lv" and
					// level 3 give "Lv.3".
					level.GetComponent<UILabel>().text = strLevel + "." + data.Level.ToString();
				}
			}
		}

		// Order matters: slot values are set first, then drawn, then the buttons show "Set" for
		// forms found in the slots.
		SlotInfoInitialize();
		UpdateTransformSlot();
		UpdateTransformButton();
	}

	/// オープン完了
	/// @param state オープン中のステート
	protected override void StateOpen_End(sysStateMachine state)
	{
		if(m_ObjPanel != null && !m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(true);
		}

		m_OpenEnd = true;

		if(HomeManager.Instance != null)
		{
			// Turns all four home UI buttons on once the open finishes.
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
	}

	/// クローズ処理
	/// @param state クローズ中のステート
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Stays in close until OUT_ANM_TIME has passed, then goes idle.
		if(state.time >= OUT_ANM_TIME)
		{
			state.RequestState("idle");
		}
	}

	/// クローズ完了
	/// @param state クローズ中のステート
	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;

		if(m_ObjPanel != null && m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(false);
		}
	}

	/// API状態 : フリーラン開始
	/// @param state API状態中のステート
	private void StateAPIFreeRunStart_Begin(sysStateMachine state)
	{
		appNetElm_FreeRunStart.Request apiReq = new appNetElm_FreeRunStart.Request();

		// The server gets the level 1 table id of each filled slot, as for the island.
		List<string> list = new List<string>();
		for(int i = 0; i < m_SlotItems.Length; i++)
		{
			// Slots whose type gives no level table data or an empty id are left out, so the list
			// can hold fewer than four ids.
			Player.TransformType id = appHomeStagePreparationView.IndexToPlayerTransformType(m_SlotItems[i]);
			appLevelTable.LevelTableData.LevelInfo data = appLevelTable.GetLevelTableData(id, 1);
			if(data != null && !string.IsNullOrEmpty(data.GetId()))
			{
				list.Add(data.GetId());
			}
		}
		apiReq.chara_list = list.ToArray();

		// One of each boost item picked is used.
		apiReq.item_list = new Dictionary<string, appNetElm_FreeRunStart.DataItem>();
		// Each picked boost is sent once with a count of 1, keyed by its id.
		for(int i = 0; i < m_BoostPick.Length; i++)
		{
			if(m_BoostPick[i])
			{
				appNetElm_FreeRunStart.DataItem item = new appNetElm_FreeRunStart.DataItem();
				item.num = 1;
				apiReq.item_list.Add(appItemParam.GetItemBoostData(i).GetId(), item);
			}
		}

		appNetElm_FreeRunStart api = new appNetElm_FreeRunStart(apiReq);

		// A failed request returns to main, where the player can press START again.
		api.OnError = delegate(appNetworkElement req)
		{
			state.RequestState("main");
		};

		api.OnSuccess = delegate(appNetworkElement req)
		{
			// A success without a response body is handled like an error.
			appNetElm_FreeRunStart.Response res = req.GetResponse<appNetElm_FreeRunStart.Response>();
			if(res != null)
			{
				HomeManager.Instance.StaminaFlow();
				// スタミナ、アイテム所持数更新
				appUserParam.current.UpdateStaminaInfo(res.stamina_info);
				appUserParam.current.UpdateItemList(res.item_list);

				// The Game scene is loaded only after stamina and items are updated from the
				// response.
				ManagerBase.current.LoadLevelAsync("Game");
			}
			else
			{
				state.RequestState("main");
			}
		};

		appNetwork.instance.RequestAdd(api);
	}

	/// 編成の保存 (負の値は NULL)
	private void SaveUseTransform()
	{
		// All four slots are saved, negative values included.
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			appUserParam.current.SetUseTransform(i, appHomeStagePreparationView.IndexToPlayerTransformType(m_SlotItems[i]));
		}
	}

	/// 所持しているブーストアイテムの数
	private int GetBoostHaveNum(int index)
	{
		appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.BOOST, appItemParam.GetItemBoostData(index).GetId());
		// An item the user does not have counts as 0.
		return haveItem != null ? (int)haveItem.Num : 0;
	}

	/// ブーストアイテムの表示更新 : 所持していなければ "NonActive"、選択中は "Set"、ほかは "Active"
	private void UpdateBoostButton()
	{
		for(int i = 0; i < m_BoostObj.Length; i++)
		{
			if(m_BoostObj[i] == null)
			{
				continue;
			}
			int num = GetBoostHaveNum(i);
			// None owned shows "NonActive", picked shows "Set", otherwise "Active".
			string show = num <= 0 ? "NonActive" : (m_BoostPick[i] ? "Set" : "Active");
			foreach(string child in new string[]{ "NonActive", "Active", "Set" })
			{
				GameObject obj = this.FindObject(m_BoostObj[i], child);
				if(obj != null)
				{
					obj.SetActive(child == show);
				}
			}
			this.FindAndSetMessageToLabel(m_BoostObj[i], "LabelCount", num.ToString());
		}
	}

	/// スロット初期化 : 開いているスロットに保存された編成を置く
	private void SlotInfoInitialize()
	{
		//...持っている数だけ空きを見せる
		int transformDataNum = appUserParam.current.GetTransformDataNum();
		// Opens one blank slot per transform beyond two, at most two: 3 owned opens slot 0, 4 or
		// more open slots 0 and 1, 2 or fewer open none.
		for(int i=0; i<transformDataNum-2 && i<2; i++)
		{
			m_SlotInitials[i] = SLOT_BRANK;
		}

		// Slot 2 opens only with equipment that releases it; otherwise it keeps SLOT_EQUIPLOCK.
		if(IsReleaseEquipSlot())
		{
			m_SlotInitials[2] = SLOT_BRANK;
		}

		List<string> levelTableKeyList = new List<string>();
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			m_SlotItems[i] = m_SlotInitials[i];
			// LOCK, EQUIPLOCK and DISABLED are all -2 or lower, so only blank slots (-1) go on to
			// take a saved form.
			if(m_SlotItems[i] <= SLOT_LOCK)
			{
				continue;
			}

			// A character saved in more than one slot is placed only once, and characters the
			// user does not own are dropped.
			int index = (int)appUserParam.current.GetUseTransform(i);
			string levelTableKey = appLevelTable.LevelTableKey(index);
			if(string.IsNullOrEmpty(levelTableKey) || levelTableKeyList.Contains(levelTableKey))
			{
				continue;
			}
			appUserParam.TransformData transformData = appUserParam.current.GetTransformData(levelTableKey);
			// A saved type that maps to no index (-1) is dropped like an unowned one.
			int transformIndex = appHomeStagePreparationView.PlayerTransformTypeToIndex((Player.TransformType)index);
			if(transformData == null || !transformData.IsValid || transformIndex < 0)
			{
				continue;
			}

			m_SlotItems[i] = transformIndex;
			levelTableKeyList.Add(levelTableKey);
		}
	}

	/// 装備によるスロット解放 (SlotRelease の装備を一つでも付けている)
	private bool IsReleaseEquipSlot()
	{
		string[] useEquipIds = new string[]
		{
			appUserParam.current.GetUseEquip_BodyID(),
			appUserParam.current.GetUseEquip_HandID(),
			appUserParam.current.GetUseEquip_FaceID(),
		};
		foreach(string id in useEquipIds)
		{
			// Empty ids and ids without "Equip" are never looked up in the equipment database.
			if(string.IsNullOrEmpty(id) || !id.Contains("Equip"))
			{
				continue;
			}
			appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData(id);
			if(data != null && data.SlotRelease)
			{
				return true;
			}
		}
		return false;
	}

	/// トランスフォームをスロットに置く : 最初の空きへ、空きがなければ最後の使えるスロットへ
	private void SetSlotItem(int type)
	{
		// Takes the first blank slot, or else the last filled one, which is replaced: [0, 2,
		// BLANK, LOCK] gives slot 2, [0, 2, 4, LOCK] also gives slot 2, and with no blank or
		// filled slot nothing happens.
		int target = -1;
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			if(m_SlotItems[i] == SLOT_BRANK)
			{
				target = i;
				break;
			}
			if(m_SlotItems[i] >= 0)
			{
				target = i;
			}
		}
		if(target >= 0)
		{
			SetSlotItem(target, type);
		}
	}

	/// スロットの値と表示を変える
	private void SetSlotItem(int slotId, int type)
	{
		// The value is stored before the view lookup, so it changes even if the slot object is
		// missing.
		m_SlotItems[slotId] = type;

		Transform slot = m_TrsSlots != null ? m_TrsSlots.Find("Icon" + (slotId + 1).ToString("00")) : null;
		if(slot == null)
		{
			return;
		}

		// Shows only the part of the slot that matches the value.
		string show = "Ch";
		if(type == SLOT_DISABLED)
		{
			show = "NotSelected";
		}
		else if(type == SLOT_LOCK || type == SLOT_EQUIPLOCK)
		{
			show = "Lock";
		}
		else if(type == SLOT_BRANK)
		{
			show = "Empty";
		}
		foreach(string child in new string[]{ "Lock", "Empty", "Ch", "NotSelected" })
		{
			Transform trs = slot.Find(child);
			if(trs != null)
			{
				trs.gameObject.SetActive(child == show);
			}
		}
		if(type >= 0)
		{
			Transform image = slot.Find("Ch/Ch");
			if(image != null)
			{
				// type indexes m_SpriteName directly, so it must be 0 to 4.
				image.GetComponent<UISprite>().spriteName = m_SpriteName[type];
			}
		}
	}

	/// トランスフォームのスロット番号 (なければ -1)
	private int IndexOfTransformType(int type)
	{
		// Returns the first slot holding the type; SlotInfoInitialize and SetSlotItem keep a form
		// in at most one slot.
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			if(m_SlotItems[i] == type)
			{
				return i;
			}
		}
		return -1;
	}

	/// スロットを外し、後ろの編成を空きに詰める
	private void ClearSlotItem(int index)
	{
		// The slot returns to its initial value, which is blank for an open slot, before the gaps
		// are closed.
		SetSlotItem(index, m_SlotInitials[index]);

		// Moves filled slots forward into blanks: [1, 3, 4, LOCK] with slot 0 cleared becomes
		// [BLANK, 3, 4, LOCK], then [3, BLANK, 4, LOCK], then [3, 4, BLANK, LOCK].
		for(int i=0; i<m_SlotItems.Length - 1; i++)
		{
			if(m_SlotItems[i] != SLOT_BRANK)
			{
				continue;
			}
			for(int j=i+1; j<m_SlotItems.Length; j++)
			{
				if(m_SlotItems[j] >= 0)
				{
					SetSlotItem(i, m_SlotItems[j]);
					SetSlotItem(j, SLOT_BRANK);
					break;
				}
				// The search steps over EQUIPLOCK slots only; any other unfilled slot ends it.
				if(m_SlotItems[j] != SLOT_EQUIPLOCK)
				{
					break;
				}
			}
		}
	}

	/// トランスフォーム編成表示更新
	private void UpdateTransformSlot()
	{
		// Redraws every slot from its stored value; used once after SlotInfoInitialize.
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			SetSlotItem(i, m_SlotItems[i]);
		}
	}

	/// トランスフォーム選択ボタン表示更新
	private void UpdateTransformButton()
	{
		for(int i=0; i<m_TransformButton.Length; i++)
		{
			if(m_TransformButton[i] == null || m_TransformButton[i].Root == null)
			{
				continue;
			}
			if(!m_TransformButton[i].Usable)
			{
				m_TransformButton[i].Show("lock");
			}
			else
			{
				// A usable button shows "Set" when its form sits in a slot and "Nonselect" when it
				// does not.
				m_TransformButton[i].Show(IndexOfTransformType(i) >= 0 ? "Set" : "Nonselect");
			}
		}
	}

	/// 情報メッセージに反映
	/// @param key メッセージキー
	private void SetDiscriptionMessage(string key)
	{
		string path = "Anchor_Center/StageReady_window/TransSelect/LabelInfo";
		// With two or fewer transforms the label is hidden and the key is not used.
		if(appUserParam.current.GetTransformDataNum() <= 2)
		{
			//...トランスフォーム未開放時は非表示
			GameObject obj = this.FindObject(m_ObjPanel, path);
			if(obj != null)
			{
				obj.SetActive(false);
			}
			return;
		}

		this.FindAndSetMessageToLabel(m_ObjPanel, path, this.GetUIMessageFromMessageParam("Panel_StageReady", "Label", key));
	}
}
