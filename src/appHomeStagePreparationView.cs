/*
 * Runs the stage preparation screen. It loads the panel prefab, shows the stage's area, name and
 * goal, and lets the player place up to four transform types into slots. m_SlotItems holds either
 * an index 0–4 into PLAYER_TRANSFORMS or a negative marker for each slot, and m_SlotInitials holds
 * what each slot falls back to when cleared. Initialize reads the last selected area and stage.
 * StateLoad_End builds the panel, and touch handlers then edit the slots and redraw them. Slot
 * choices are written to user data on start and whenever the view deactivates. Unlocking the
 * fourth slot goes through the item consume API, and starting goes through the island start API
 * before the Game scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

/// ページ : ホーム / ステージ準備
/// ステージ準備画面のパネル画像
public class appHomeStagePreparationView : sysViewBase
{
	/// 空き     : 上から塗りつぶし
	private const int SLOT_BRANK = -1;
	/// ロック   : ペットでないキャラクター
	private const int SLOT_LOCK = -2;
	/// 装備ロック: 特定の装備品を付けている場合 
	private const int SLOT_EQUIPLOCK = -3;
	/// 表示なし : 条件を満たしていない場合非表示
	private const int SLOT_DISABLED = -4;
	
	/// 表示中のエリア情報
	private appStageParam.AreaData m_AreaData = null;
	/// 表示中のステージ情報
	private appStageParam.StageData m_StageData = null;
	
	/// エリアID
	private string m_AreaId = string.Empty;
	/// ステージID
	private string m_StageId = string.Empty;
	
	/// パネルオブジェクト
	private GameObject m_ObjPanel = null;
	
	/// スタートボタン
	private UIButton m_ButtonStart = null;
	
	/// ロック解除ラベル
	private UILabel m_LabelStartLock = null;
	
	/// スロット管理
	private Transform m_TrsSlots = null;
	
	/// 変更アニメーション用
	private GameObject m_SetAnimationObj = null;
	/// <summary>
	/// Sprite names indexed by transform index, the same index used by PLAYER_TRANSFORMS,
	/// m_TransformButton and non-negative m_SlotItems values. SetDisplaySlotItem reads
	/// m_SpriteName[type] for any slot holding a transform, so this array needs at least as many
	/// entries as PLAYER_TRANSFORMS.
	/// </summary>
	private string[] m_SpriteName = new string[] 
	{
		"Trans_Icon_001",
		"Trans_Icon_002",
		"Trans_Icon_003",
		"Trans_Icon_004",
		"Trans_Icon_005",
	};
	/// <summary>
	/// Slot last filled by the one-argument SetSlotItem, or -1 before any fill. Nothing resets it
	/// afterwards, so once every open slot is taken, each new pick overwrites this same slot.
	/// </summary>
	private int m_LastChangeIndex = -1;
	
	/// トランスフォームボタン
	private class TransformButton
	{
		/// <summary>
		/// Set true in TransformSelectButtonInitialize only when the user has valid transform data
		/// for this type. OnTouchItem uses it to choose between slotting the type and showing where
		/// it is released.
		/// </summary>
		public bool Usable = false;		// アンロック済み
		public bool IsUse = false;		// 選択済み
		
		/// <summary>
		/// Frame object under TransSelect. Its children "lock", "Nonselect", "Tap" and "Set" are
		/// the four visual states, and the state methods below show exactly one of them.
		/// </summary>
		public GameObject Root;
		public GameObject NonActive;	// 非アクティブ
		public GameObject Normal;		// 未選択
		public GameObject Tap;			// 選択
		public GameObject Set;			// 配置
		
		public Player.TransformType type = Player.TransformType.NULL;
		
		public TransformButton()
		{
		}
		
		/// <summary>
		/// All four children must exist, because reading .gameObject on a Find result that is null
		/// throws before the remaining fields are set.
		/// </summary>
		public void SetObj(GameObject buttonroot)
		{
			Root = buttonroot;
			NonActive = Root.transform.Find("lock").gameObject;
			Set = Root.transform.Find("Set").gameObject;
			Normal = Root.transform.Find("Nonselect").gameObject;
			Tap = Root.transform.Find("Tap").gameObject;
		}
		
		/// <summary>
		/// A positive level writes the localized level label, a dot and the number, so level 3
		/// gives the label text followed by ".3". Zero or below hides the Lv object. Unowned types
		/// are passed 0.
		/// </summary>
		public void SetLevel(int level)
		{
			if(Root == null)
			{
				return;
			}
			
			Transform levelObj = Root.transform.Find("Lv");
			if(levelObj != null)
			{
				// The label text is only written here and the object is only ever hidden. A button
				// that once showed a level keeps its Lv object active.
				if(level > 0)
				{
					UILabel label = levelObj.GetComponent<UILabel>();
					if(label != null)
					{
						string strLevel = appMessageParam.GetString(appMessageParam.Category.UI, "Common", "Label", "level");
						label.text = strLevel + "." + level.ToString();
					}
				}
				else
				{
					levelObj.gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Shows only the Tap child, which is the highlighted look of the type currently picked for
		/// the info window. Children that are null are skipped.
		/// </summary>
		public void OnTap()
		{
			if(NonActive != null)
			{
				NonActive.SetActive(false);
			}
			if(Normal != null)
			{
				Normal.SetActive(false);
			}
			if(Tap != null)
			{
				Tap.SetActive(true);
			}
			if(Set != null)
			{
				Set.SetActive(false);
			}
		}
		/// <summary>
		/// Shows only the Set child. UpdateTransformButton and TransformSelectButtonInitialize use
		/// it for any type already placed in a slot.
		/// </summary>
		public void OnSet()
		{
			if(NonActive != null)
			{
				NonActive.SetActive(false);
			}
			if(Normal != null)
			{
				Normal.SetActive(false);
			}
			if(Tap != null)
			{
				Tap.SetActive(false);
			}
			if(Set != null)
			{
				Set.SetActive(true);
			}
		}
		/// <summary>
		/// Shows only the Nonselect child: an owned type that is neither slotted nor highlighted.
		/// </summary>
		public void OnNormal()
		{
			if(NonActive != null)
			{
				NonActive.SetActive(false);
			}
			if(Normal != null)
			{
				Normal.SetActive(true);
			}
			if(Tap != null)
			{
				Tap.SetActive(false);
			}
			if(Set != null)
			{
				Set.SetActive(false);
			}
		}
		
		/// <summary>
		/// Has the same effect as OnTap.
		/// </summary>
		public void SetTapButton()
		{
			if(NonActive != null)
			{
				NonActive.SetActive(false);
			}
			if(Normal != null)
			{
				Normal.SetActive(false);
			}
			if(Tap != null)
			{
				Tap.SetActive(true);
			}
			if(Set != null)
			{
				Set.SetActive(false);
			}
		}
		/// <summary>
		/// Shows only the lock child. It is applied to types the user has no valid transform data
		/// for.
		/// </summary>
		public void SetNonActiveButton()
		{
			if(NonActive != null)
			{
				NonActive.SetActive(true);
			}
			if(Normal != null)
			{
				Normal.SetActive(false);
			}
			if(Tap != null)
			{
				Tap.SetActive(false);
			}
			if(Set != null)
			{
				Set.SetActive(false);
			}
		}
		/// <summary>
		/// Has the same effect as OnNormal.
		/// </summary>
		public void SetNormalButton()
		{
			if(NonActive != null)
			{
				NonActive.SetActive(false);
			}
			if(Normal != null)
			{
				Normal.SetActive(true);
			}
			if(Tap != null)
			{
				Tap.SetActive(false);
			}
			if(Set != null)
			{
				Set.SetActive(false);
			}
		}
		/// <summary>
		/// Has the same effect as OnSet.
		/// </summary>
		public void SetSetButton()
		{
			if(NonActive != null)
			{
				NonActive.SetActive(false);
			}
			if(Normal != null)
			{
				Normal.SetActive(false);
			}
			if(Tap != null)
			{
				Tap.SetActive(false);
			}
			if(Set != null)
			{
				Set.SetActive(true);
			}
		}
	}
	/// <summary>
	/// One entry per PLAYER_TRANSFORMS index, created in TransformSelectButtonInitialize. An entry
	/// stays null if the TransSelect object is not found.
	/// </summary>
	private TransformButton[] m_TransformButton = new TransformButton[5];
	
	/// スロットの初期値
	private int[] m_SlotInitials = new int[4]
	{
		SLOT_DISABLED,
		SLOT_DISABLED,
		SLOT_EQUIPLOCK,
		SLOT_LOCK,
	};
	/// スロットの保持値
	private int[] m_SlotItems = new int[4]
	{
		SLOT_DISABLED,
		SLOT_DISABLED,
		SLOT_EQUIPLOCK,
		SLOT_LOCK,
	};
	
	/// レベル不足フラグ
	private bool m_NeedLevel = false;

	/// 選択強調表示中スロット番号
	private int m_SelectTransformItemId = -1;

	/// 説明文用ウィンドウ
	private class InfoWindow
	{
		/// <summary>
		/// Parent view, used only to find and fill the Name and Info labels inside the window.
		/// </summary>
		private sysViewBase m_view = null;
		
		private GameObject m_WindowObj = null;
		
		/// <summary>
		/// Set by Appear and cleared by Disappear, so Disappear does nothing on a window that is
		/// not showing and no hide tween replays.
		/// </summary>
		private bool m_IsShowing = false;
		public bool IsShowing
		{
			get{ return m_IsShowing; }
		}
		
		/// コンストラクタ
		/// @param view   親のビュー
		/// @param window ウィンドウオブジェクト
		public InfoWindow(sysViewBase view, GameObject window)
		{
			m_view = view;
			
			m_WindowObj = window;
			// The window starts hidden and stays inactive until the first Appear.
			window.SetActive(false);
		}
		
		public void SetLocalPos(Vector3 pos)
		{
			m_WindowObj.transform.localPosition = pos;
		}
		
		/// メッセージ設置
		/// @param name 名前
		/// @param desc 説明
		public void SetMessage(string name, string desc)
		{
			m_view.FindAndSetMessageToLabel(m_WindowObj, "Name", name);
			m_view.FindAndSetMessageToLabel(m_WindowObj, "Info", desc);
		}
		
		/// 表示する
		public void Appear()
		{
			if(m_WindowObj != null)
			{
				m_IsShowing = true;
				
				m_WindowObj.SetActive(true);
				
				// Every tweener is disabled first so a hide tween still running cannot fight the
				// show tween. The window must carry at least one UITweener, because element 0 is
				// played as the show animation.
				UITweener[] anms = m_WindowObj.GetComponents<UITweener>();
				if(anms != null)
				{
					foreach(UITweener anm in anms)
					{
						anm.enabled = false;
					}
					
					anms[0].enabled = true;
					anms[0].ResetToBeginning();
					anms[0].PlayForward();
				}
			}
		}
		
		/// 非表示にする
		public void Disappear()
		{
			// Early return makes repeated calls harmless. OnTouchStart and OnTouchItem call this
			// whether or not the window is open.
			if(!m_IsShowing)
			{
				return;
			}
			
			if(m_WindowObj != null)
			{
				m_IsShowing = false;
				
				UITweener[] anms = m_WindowObj.GetComponents<UITweener>();
				if(anms != null)
				{
					foreach(UITweener anm in anms)
					{
						anm.enabled = false;
					}
					
					// The second tweener is the hide animation. The object is never deactivated
					// here, so hiding depends on that tween. With fewer than two tweeners, the
					// tweens just stop and the window remains visible.
					if(anms.Length >= 2)
					{
						anms[1].enabled = true;
						anms[1].ResetToBeginning();
						anms[1].PlayForward();
					}
				}
			}
		}
	};
	
	/// トランスフォーム情報ウィンドウ
	private InfoWindow m_InfoWindow = null;
	
	/// 解放情報ウィンドウ
	private InfoWindow m_ReleaseInfoWindow = null;
	
	/// チュートリアルダイアログ表示済みフラグ
	private bool m_TransDialogOpened = false;
	
	/// 解放ラブリーチャンス数
	private int m_UnLockNum = 0;
	
	/// 画面操作定義
	private enum TouchEvent
	{
		RETURN,
		TRANS_SELECT,
		SLOT,
		START,
		STATUS,
		/// <summary>
		/// MAX is only the table size passed to touchEvent.Initialize and is not a real event.
		/// </summary>
		MAX
	}
	
	/// コンストラクタ
	/// @param id ビューID
	public appHomeStagePreparationView(string id) : base(id)
	{
	}
	
	/// 初期化
	/// @param controller コントローラ
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		
		// These two extra states are never entered on their own. CallbackRumblePopup requests
		// apiRumbleFlow and OnTouchStart requests apiIslandStart. Both return to main on error.
		state.AddState("apiRumbleFlow", new sysStateMachine.StateMethod(StateAPIRumbleFlow_Begin), null, null);
		state.AddState("apiIslandStart"	, new sysStateMachine.StateMethod(StateAPIIslandStart_Begin), null, null);
		
		// Each handler returns false. The TouchEvent values are the indices the panel's button
		// messages are mapped to.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.TRANS_SELECT, OnTouchItem);
		touchEvent.SetProcess(0, TouchEvent.SLOT, OnTouchSlot);
		touchEvent.SetProcess(0, TouchEvent.START, OnTouchStart);
		touchEvent.SetProcess(0, TouchEvent.STATUS, OnTouchStatus);

		// Area and stage come from the user's last selection and are resolved once here.
		// InitializePanel, OnTouchStart and the island start request all read them later.
		m_AreaId = appUserParam.current.IslandLastSelectAreaId;
		m_StageId = appUserParam.current.IslandLastSelectStageId;
		
		m_AreaData = appStageParam.GetAreaData(m_AreaId);
		m_StageData = m_AreaData.GetStageData(m_StageId);
	}
	
	/// リリース
	public override void Release()
	{
		// The panel is instantiated in StateLoad_End and owned by this view, so it is destroyed
		// here before the base release.
		if(m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}
		
		base.Release();
	}
	
	/// 通常更新
	public override void Update()
	{
		base.Update();
	}
	
	/// 背景更新
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	/// シーンが有効化された
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		
		if(m_ObjPanel != null)
		{
			// Passing true includes inactive children, which undoes OnActiveDisable turning off
			// every collider.
			Collider[] cols = m_ObjPanel.GetComponentsInChildren<Collider>(true);
			foreach(Collider col in cols)
			{
				col.enabled = true;
			}
			// Only enabled buttons are reset to Normal, so buttons left disabled keep their
			// disabled look.
			UIButton[] btns = m_ObjPanel.GetComponentsInChildren<UIButton>(true);
			foreach(UIButton btn in btns)
			{
				if(btn.isEnabled)
				{
					btn.SetState(UIButtonColor.State.Normal, true);
					btn.UpdateColor(true);
				}
			}
		}
		
		// 穿パック解放チュートリアル
		if(HomeManager.Instance.ShouldStart_DialogTutorial31 && !m_TransDialogOpened)
		{
			// OnActiveEnable runs every time the view becomes active again, for example after a
			// popup closes. This flag shows tips dialog 34 at most once per view instance, and the
			// debug flag is cleared at the same time.
			m_TransDialogOpened = true;
			DebugOption.Instance.DialogTutorial_31 = false;
			viewController.Push("tips", new appTipsView("tips", 34));
		}
	}
	
	/// シーンが無効化された
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		
		if(m_ObjPanel != null)
		{
			// Colliders are turned off so the panel ignores touches while another view, such as a
			// popup or the status window, is pushed over it.
			Collider[] cols = m_ObjPanel.GetComponentsInChildren<Collider>(true);
			foreach(Collider col in cols)
			{
				col.enabled = false;
			}

			// Each enabled button is set to Hover 0.1 seconds later. btn is declared inside the
			// loop, so every delayed call captures its own button.
			UIButton[] btns = m_ObjPanel.transform.GetComponentsInChildren<UIButton>(true);
			for(int i=0; i<btns.Length; i++)
			{
				UIButton btn = btns[i];
				
				//UIButtonを復帰
				Common.Instance.ExecuteLater(0.1f, ()=>{
					// The delayed call can run after the panel has been destroyed, so the button
					// is checked for null again.
					if(btn != null && btn.isEnabled)
					{
						btn.SetState(UIButtonColor.State.Hover, true);
						btn.UpdateColor(true);
					}
				});
			}
		}
		
		// Slot choices are saved each time the view deactivates. Negative markers are saved as
		// TransformType.NULL through IndexToPlayerTransformType.
		for(int i=0; i<4; i++)
		{
			appUserParam.current.SetUseTransform(i, IndexToPlayerTransformType(m_SlotItems[i]));
		}
	}

	/// <summary>
	/// The order here defines the transform index: index 0 is HEAVY through index 4 is GUARD.
	/// Button frames, slot values and sprite names all follow this order.
	/// </summary>
	public static readonly Player.TransformType[] PLAYER_TRANSFORMS = new Player.TransformType[5]
	{
		Player.TransformType.HEAVY,
		Player.TransformType.WALK,
		Player.TransformType.HORN,
		Player.TransformType.KUNGFU,
		Player.TransformType.GUARD
	};

	/// <summary>
	/// Every slot marker (-1 to -4) maps to NULL. Indices 0–4 map through the table.
	/// </summary>
	public static Player.TransformType IndexToPlayerTransformType(int index)
	{
		if(index < 0)
		{
			return Player.TransformType.NULL;
		}

		return PLAYER_TRANSFORMS[index];
	}

	public static int PlayerTransformTypeToIndex(Player.TransformType type)
	{
		// Linear inverse of the table. Any type not listed, NULL included, gives -1, which callers
		// treat as not placeable.
		for(int i=0; i<PLAYER_TRANSFORMS.Length; i++)
		{
			if(type == PLAYER_TRANSFORMS[i])
			{
				return i;
			}
		}

		return -1;
	}

	/// スタートボタン押下
	private bool OnTouchStart(sysEventController.Message msg)
	{
		// The for initializer reads the maximum once into i and counts j from 0. For a maximum of
		// 3 it clears the fields "UseBoostItem00", "UseBoostItem01" and "UseBoostItem02".
		for(int i = Common.Instance.valueList.GetFieldInt("UseBoostItemMaxNum"), j = 0; j < i; j++)
		{
			string boostItemId = "UseBoostItem" + j.ToString("00");
			Common.Instance.valueList.SetField(boostItemId, string.Empty);
		}
		
		DeleteInfo();
		DeleteReleaseInfo();

		// Both info windows are closed and the highlight is cleared before the screen is left.
		m_SelectTransformItemId = -1;
		
		string[] areaStageId = new string[2]
		{
			m_AreaData.GetId(),
			m_StageId
		};
		
		//...開始時に必要な情報
		Common.Instance.valueList.SetField("area", areaStageId[0]);
		// The shared value list carries the area and stage ids to the game side.
		Common.Instance.valueList.SetField("stage", areaStageId[1]);

		// Slots are saved before the stamina check, so the player's choices persist even when
		// starting is refused.
		for(int i=0; i<4; i++)
		{
			appUserParam.current.SetUseTransform(i, IndexToPlayerTransformType(m_SlotItems[i]));
		}

		// スタミナ残量チェック
		if(appUserParam.current.CheckStaminaStatus() == false &&
		   appUserParam.current.Stamina <= 0)
		{
			// Starting stops only when CheckStaminaStatus is false and stamina is zero or less.
			// The home manager's add-stamina flow opens instead, and no API request is sent.
			HomeManager.Instance.StaminaAddButton();
			return false;
		}

		AudioController.Play(GameDefines.SE_STAGE_CHANGE);

		//スタート
		state.RequestState("apiIslandStart");
		
		return false;
	}
	
	/// ステータスボタン押下
	private bool OnTouchStatus(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		viewController.Push("detail", new appEquipStatusWindowView("detail"));
		return false;
	}
	
	/// アイテムボタン押下
	private bool OnTouchItem(sysEventController.Message msg)
	{
		// msg.v_int is the value attached to the pressed frame in TransformSelectButtonInitialize,
		// which is a transform index 0–4 and not a slot number.
		int slotId = msg.v_int;
		
		//...現在のアイテム情報
		if(m_TransformButton[slotId].Usable == false)
		{
			//...情報だけ表示
			if(m_ReleaseInfoWindow == null)
			{
				// Without a release window, tapping an unowned type does nothing at all.
				return false;
			}

			AudioController.Play(GameDefines.SE_STAGE_CHANGE);
			
			SetDiscriptionMessage("info08");
			
			// A second tap on the same unowned type hides the windows and clears the highlight. A
			// tap on a different one highlights it and shows where it is released.
			if(m_SelectTransformItemId == slotId)
			{
				m_SelectTransformItemId = -1;
				DeleteInfo();
				DeleteReleaseInfo();
			}
			else
			{
				//...選択中に表示
				m_SelectTransformItemId = slotId;
				DeleteInfo();
				DisplayReleaseInfo(slotId);
			}
			
			return false;
		}
		
		// Owned types never use the release window, so it is closed before the slot is edited.
		DeleteReleaseInfo();

		// IndexOfTransformType returns the slot holding this type, or -1. This decides whether the
		// tap adds the type or removes it.
		int index = IndexOfTransformType(slotId);
		
		//...スロットになければ 編成
		if(index == -1)
		{
			// SetSlotItem fills the first blank slot, or overwrites m_LastChangeIndex when no slot
			// is blank. The slot it returns is where the set animation plays.
			int setIndex = SetSlotItem(slotId);
			PlaySetAnimation(setIndex);

			AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		
			// When the newly slotted type was already highlighted, the highlight is dropped.
			// Otherwise it becomes highlighted and its info window opens.
			if(m_SelectTransformItemId == slotId)
			{
				SetDiscriptionMessage("info08");
				m_SelectTransformItemId = -1;
			}
			else
			{
				SetDiscriptionMessage("info09");

				//...選択中に表示
				m_SelectTransformItemId = slotId;
				DisplayInfo(msg.v_int);
			}
		}
		else
		{
			//...編成のあるものは外す
			ClearSlotItem(index);

			// Removing a type resets its slot and shifts the later slots left (see ClearSlotItem),
			// so the remaining choices stay packed at the front.
			AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		
			SetDiscriptionMessage("info08");
			
			m_SelectTransformItemId = -1;
			DeleteInfo();
		}
		
		// Button visuals are rebuilt from m_SlotItems after every change, so Set, Tap and Normal
		// always match the slots.
		UpdateTransformButton();
		
		return false;
	}
	
	/// スロットボタン押下
	private bool OnTouchSlot(sysEventController.Message msg)
	{
		// msg.v_int is the slot index 0–3 attached in InitializePanel. It matches m_SlotItems and
		// the "IconNN" children minus one.
		int slotId = msg.v_int;
		
		//...ロック
		if(m_SlotItems[slotId] == SLOT_LOCK)
		{
			//...装備によるロック 設置個数が足りていて空きがないとき
			int transformDataNum =
				appUserParam.current.GetTransformDataNum();
			
			// setNum counts the slots open besides the fourth: 2 by default, plus 1 when an
			// equipped item opens the equip slot.
			int setNum = 2; //初期が2個
			if (IsReleaseEquipSlot() == true)
			{
				//装備ロック解除したら +1
				setNum += 1;
			}

			//ラブリー解除
			if (setNum + 2 >= transformDataNum)
			{
				// Reached when setNum + 2 >= the owned transform count. For example, setNum 2 with
				// 4 owned gives 4 >= 4, so popup info11 is shown with 3 (setNum + 1). With 5
				// owned, 4 < 5, so the key flow below runs instead.
				AudioController.Play(GameDefines.SE_STAGE_CHANGE);
				//...メッセージ
				string message = this.GetUIMessageFromMessageParam("Panel_StageReady", "Label", "info11");
				// The popup text's {0} receives setNum + 1.
				message = string.Format(message, setNum+1);
				
				//...ボタンOK
				string ok = this.GetUIMessageFromMessageParam("Common", "Button", "ok");
				
				appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(message, ok);
				viewController.Push("slotPopup", new appCommonPopupView("slotPopup", param));
				return false;
			}
			else
			{
				// The key item is the first special item whose boost type is RUMBLEKEY. The same
				// search is repeated in the rumble popup methods and in StateAPIRumbleFlow_Begin.
				appItemParam.ItemData rumbleKeyData = null;
				int spItemCnt = appItemParam.GetItemSpNum();
				for (int i = 0; i < spItemCnt; i++)
				{
					appItemParam.ItemData spData = appItemParam.GetItemSpData(i);
					if (spData != null)
					{
						if (appItemParam.ItemData.SpBoostType.RUMBLEKEY == spData.GetSpBoostType())
						{
							rumbleKeyData = spData;
							break;
						}
					}
				}
				AudioController.Play(GameDefines.SE_STAGE_CHANGE);
				
				// Owning at least one key leads to the confirm-use popup. Owning none, or having
				// no item record, leads to the purchase popup.
				appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, rumbleKeyData.GetId());
				if (haveItem != null)
				{
					int num = haveItem.Num;
					if (num > 0)
					{
						CallbackRumblePopup();
					}
					else
					{
						CallbackRumblePurchasePopup();
					}
				}
				else
				{
					CallbackRumblePurchasePopup();
				}
			}
		}
		//...装備によるロック
		else if(m_SlotItems[slotId] == SLOT_EQUIPLOCK)
		{
			// An equip-locked slot only explains itself with popup info07. The lock lifts only
			// when SlotInfoInitialize next finds a slot-releasing equipment item.
			AudioController.Play(GameDefines.SE_STAGE_CHANGE);

			//...メッセージ
			string message = this.GetUIMessageFromMessageParam("Panel_StageReady", "Label", "info07");
			
			//...ボタンOK
			string ok = this.GetUIMessageFromMessageParam("Common", "Button", "ok");
			
			appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(message, ok);
			viewController.Push("slotPopup", new appCommonPopupView("slotPopup", param));
		}
		//...ロックではないので
		else
		{
			//...編成されているときだけ有効
			if(IsSlotUsed(slotId))
			{
				// Only slots holding a transform react. Blank and disabled slots ignore the tap.
				AudioController.Play(GameDefines.SE_CANCEL);
				
				ClearSlotItem(msg.v_int);
				
				UpdateTransformButton();
			}
		}
		
		return false;
	}

	/// ステートが変更された
	/// @param state 設定されたステート
	protected override void StateChange(sysStateMachine state)
	{
	}

	/// ロード開始
	/// @param state ロード中に入ったステート
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The request key "HomeStageReady" must match the one read back in StateLoad_End.
		loader.RequestResource("HomeStageReady",
							   "Prefabs/UI/Panel_StageReady.prefab", typeof(GameObject));
	}
	
	/// ロード完了
	/// @param state ロード中のステート
	protected override void StateLoad_End(sysStateMachine state)
	{
		// The request info is removed whether or not instantiation succeeded. InitializePanel runs
		// only when a panel object was created.
		sysLoader.RequestInfo info = loader.GetRequestInfo("HomeStageReady");
		if(info != null)
		{
			Object resource = info.asset;
			if(resource != null)
			{
				// The panel is placed under the object tagged MainAnchor with its local scale
				// reset before any lookups by path.
				m_ObjPanel = OP13Util.InstantiateUIObject(resource);
				if(m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();
					
					InitializePanel();
				}
			}
			
			loader.RemoveRequestInfo(info);
		}
	}

	/// パネル初期化
	private void InitializePanel()
	{
		// The START and STATUS event names correspond to the TouchEvent members handled by
		// OnTouchStart and OnTouchStatus.
		this.SetViewButtonMessage(m_ObjPanel, "START", "Anchor_Center/StageReady_window/ButtonRoot/ButtonIslamd/ButtonSTART");
		this.SetViewButtonMessage(m_ObjPanel, "STATUS", "Anchor_Center/StageReady_window/ButtonRoot/EqipDetail");
		
		GameObject obj = this.FindObject(m_ObjPanel, "Anchor_Center/StageReady_window/ButtonRoot");
		if(obj != null)
		{
			//...フリーラン非表示
			GameObject buttonFree = this.FindObject(obj, "ButtonFreeRun");
			if(buttonFree != null)
			{
				buttonFree.SetActive(false);
			}

			//...スタートボタン
			GameObject buttonStart = this.FindObject(obj, "ButtonIslamd/ButtonSTART");
			
			//...スタートボタン ロック
			GameObject unlockObj = this.FindObject(obj, "Unlock");
			
			if(buttonStart != null && unlockObj != null)
			{
				
				m_ButtonStart = buttonStart.GetComponent<UIButton>();
				m_LabelStartLock = unlockObj.GetComponentInChildren<UILabel>();
				
				if(m_ButtonStart != null && m_LabelStartLock != null)
				{
					// The start button is enabled and the lock label hidden by default. They swap
					// only when the stage's condition form is owned below the required level.
					m_ButtonStart.isEnabled = true;
					
					unlockObj.SetActive(false);
					
					//...レベルによる制限
					string conditionForm = m_StageData.GetConditionForm();
					
					if(!string.IsNullOrEmpty(conditionForm))
					{
						//...クリア条件を満たすレベル
						int conditionLevel = m_StageData.GetConditionLevel();

						appUserParam.TransformData transformData =
							appUserParam.current.GetTransformData(conditionForm);
						
						// If the condition form's data is missing, no level lock applies and the
						// start button stays available.
						if(transformData != null && transformData.Level < conditionLevel)
						{
							//...必要なレベル未満
							m_NeedLevel = true;
							
							buttonStart.SetActive(false);
							unlockObj.SetActive(true);
							
							string format = this.GetUIMessageFromMessageParam("Panel_StageReady", "Button", "locked");
							// "<name>" is replaced first and then {0} receives the required level,
							// so a format mentioning level {0} with condition level 10 reads level
							// 10.
							m_LabelStartLock.text = format.Replace("<name>", transformData.GetName());
							// m_NeedLevel set just above later makes StateOpen_End show tips
							// dialog 28.
							m_LabelStartLock.text = string.Format(m_LabelStartLock.text, conditionLevel);
						}
					}
				}
			}
		}
		
		//...説明文
		SetDiscriptionMessage("info01");
		const string strTransformSelectPathNone = "Anchor_Center/StageReady_window/TransSelect/Labelinfo_NotOpen";
		int transformDataNum = appUserParam.current.GetTransformDataNum();
		
		// Owning more than two transforms hides the "not open" label. With two or fewer, the
		// selection area counts as locked here, in SetDiscriptionMessage and in
		// UpdateTransformButton.
		if (transformDataNum > 2)
		{
			GameObject transformSelectObjNone = this.FindObject(m_ObjPanel, strTransformSelectPathNone);
			if(transformSelectObjNone != null)
			{
				transformSelectObjNone.SetActive(false);
			}
		}

		//...エンチャント情報用ウィンドウ
		GameObject enchantWnd = this.FindObject(m_ObjPanel,
			"Anchor_Center/StageReady_window/TransSelect/InfoWindow");
		if(enchantWnd != null)
		{
			// The info windows exist only if their objects are found. DeleteInfo and
			// DeleteReleaseInfo call them without a null check, so these objects are required in
			// the prefab.
			m_InfoWindow = new InfoWindow(this, enchantWnd);
		}

		//...アイテム解放用ウィンドウ
		GameObject releaseWnd = this.FindObject(m_ObjPanel,
			"Anchor_Center/StageReady_window/TransSelect/ReleaseWindow");
		if(releaseWnd != null)
		{
			m_ReleaseInfoWindow = new InfoWindow(this, releaseWnd);
		}

		//...ブーストエリアは非表示
		GameObject boostObj = this.FindObject(m_ObjPanel,
			"Anchor_Center/StageReady_window/BoostItem");
		if(boostObj != null)
		{
			boostObj.SetActive(false);
		}
		
		string pathArea = "Anchor_Center/StageReady_window/BG/LabelTitle";
		string areaName = string.Empty;
		
		// When the area data is missing, the raw id is shown as the title. The stage name below
		// uses the same fallback.
		if(m_AreaData != null)
		{
			areaName = m_AreaData.GetName();
		}
		else
		{
			areaName = m_AreaId;
		}
		
		this.FindAndSetMessageToLabel(m_ObjPanel, pathArea, areaName);
		
		string pathStage = "Anchor_Center/StageReady_window/BG/LabelStageName";
		string stageName = string.Empty;
		
		if(m_StageData != null)
		{
			stageName = m_StageData.GetName();
		}
		else
		{
			stageName = m_StageId;
		}
		
		this.FindAndSetMessageToLabel(m_ObjPanel, pathStage, stageName);

		string goalKey = string.Empty;
		string goalCondition = this.GetUIMessageFromMessageParam("Common", "GoalCondition", "condition");
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/StageReady_window/TitleRecode/Label", goalCondition);
		//目標
		if(m_StageData.goalCondition.IsDistance)
		{
			// Exactly one goal kind is shown: distance, enemy count or item collection, each with
			// Value in {0}. If none applies, goalKey stays empty and the label is cleared.
			goalKey = this.GetUIMessageFromMessageParam("Common", "GoalCondition", "distance");
			goalKey = string.Format(goalKey, m_StageData.goalCondition.Value);
		}
		else if(m_StageData.goalCondition.IsEnemyKill)
		{
			goalKey = this.GetUIMessageFromMessageParam("Common", "GoalCondition", "enemy");
			goalKey = string.Format(goalKey, m_StageData.goalCondition.Value);
		}
		else if(m_StageData.goalCondition.IsItemCollection)
		{
			// ValueStr names the item to collect. Its name fills "<name>", or the generic item
			// label is used when the item is unknown, and the count then fills {0}.
			appItemParam.ItemData itemData = appItemParam.GetItemData(m_StageData.goalCondition.ValueStr);
			goalKey = this.GetUIMessageFromMessageParam("Common", "GoalCondition", "item");
			
			if(itemData != null)
			{
				goalKey = goalKey.Replace("<name>", itemData.GetName());
			}
			else
			{
				string itemName = this.GetUIMessageFromMessageParam("Common", "Label", "item");
				goalKey = goalKey.Replace("<name>", itemName);
			}
			
			goalKey = string.Format(goalKey, m_StageData.goalCondition.Value);
		}
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/StageReady_window/LabelRecode/LabelRecode", goalKey);

		//...装備スロット 表示
		m_TrsSlots =
			m_ObjPanel.transform.Find("Anchor_Center/StageReady_window/SelectedIcon");
		if(m_TrsSlots != null)
		{
			// The slot row is moved to local x 0 before the slot buttons are wired.
			m_TrsSlots.transform.SetLocalPositionX(0);
			for(int i=0; i<m_SlotItems.Length; i++)
			{
				// Slot index i is 0-based while the child names are 1-based, so slot 0 is "Icon01"
				// and slot 3 is "Icon04".
				Transform slot = m_TrsSlots.transform.Find("Icon" + (i+1).ToString("00"));
				if(slot != null)
				{
					UIButtonViewMessage[] slotButtons = slot.GetComponentsInChildren<UIButtonViewMessage>();
					foreach(UIButtonViewMessage slotButton in slotButtons)
					{
						// Every button under the slot sends "<viewId>@SLOT" with i as its value.
						// OnTouchSlot reads that value back as v_int.
						slotButton.eventType = GetId() + "@SLOT";
						slotButton.values.AddField(null, i);
					}
				}
			}
		}
		
		// Order matters here. The initial values are decided, the saved slots are loaded, the
		// buttons are set up from them, the icons are drawn and the buttons are updated last.
		SlotInfoInitialize();
		TransformSelectButtonInitialize();
		UpdateTransformSlot();
		UpdateTransformButton();
		
		m_SetAnimationObj =
			this.FindObject(m_ObjPanel, "Anchor_Center/StageReady_window/SelectedIcon/LabelSetAnim");
		
		if(m_SetAnimationObj != null)
		{
			// The set animation label stays hidden until PlaySetAnimation first moves and shows
			// it.
			m_SetAnimationObj.SetActive(false);
		}
		
		//...ボーナス用非表示
		GameObject bonusObj = this.FindObject(m_ObjPanel, "Anchor_Center/StageReady_window/SelectedIcon/LabelBonus");
		if(bonusObj != null)
		{
			bonusObj.SetActive(false);
		}
	}

	/// トランスフォーム編成表示更新
	private void UpdateTransformSlot()
	{
		// Each slot is written back with its own value. Nothing changes except that every icon is
		// redrawn from m_SlotItems.
		if(m_TrsSlots == null)
		{
			return;
		}
		
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			SetSlotItem(i, m_SlotItems[i]);
		}
	}
	
	/// スロット初期化
	private void SlotInfoInitialize()
	{
		//...持っている数だけ空きを見せる
		int transformDataNum = appUserParam.current.GetTransformDataNum();

		// The first two slots open as blank according to how many transforms are owned beyond two,
		// with at most two opened. With 3 owned, only slot 0 opens. With 4 or more, slots 0 and 1
		// open. With 2 or fewer, both stay disabled.
		for(int i=0; i<transformDataNum-2; i++)
		{
			if(i >= 2)
			{
				break;
			}
			
			//...なしをはずす
			m_SlotInitials[i] = SLOT_BRANK;
		}
		
		// Slot 2 opens only when an equipped item has SlotRelease. Otherwise it keeps its
		// equip-lock marker.
		if (IsReleaseEquipSlot() == true)
		{
			//...持っているモノなら ロックマークをはずす
			m_SlotInitials[2] = SLOT_BRANK;
		}

		//ラブリー解除数から
		string releaseNum = OP13PlayerPrefs.Instance.GetRumbleUseNum();
		// int.Parse throws on non-numeric text, so the stored count must always be an integer
		// string. This code writes it with ToString() or "0".
		m_UnLockNum = int.Parse(releaseNum);
		if (0 < m_UnLockNum)
		{
			m_SlotInitials[3] = SLOT_BRANK;
		}

		// The slots are drawn in their initial state first. The loop below then restores saved
		// choices into m_SlotItems only.
		ClearSlotItems();
		
		//...現在装備している内容
		List<string> levelTableKeyList = new List<string>();
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			// Slots still locked or disabled (value <= -2) are never filled from saved data. Only
			// blank slots can receive a saved transform.
			m_SlotItems[i] = m_SlotInitials[i];
			
			//...スロットを使えない場合は飛ばす
			if(m_SlotItems[i] <= SLOT_LOCK)
			{
				continue;
			}
			
			// The saved value for slot i is a TransformType cast to int, not a slot index. It is
			// turned into a table key and into an index below.
			int index = (int)appUserParam.current.GetUseTransform(i);
			
			//...チーム編成
			string levelTableKey = appLevelTable.LevelTableKey(index);
			if(string.IsNullOrEmpty(levelTableKey))
			{
				continue;
			}
			
			// levelTableKeyList keeps one slot per transform. If the same type was saved in two
			// slots, only the first is restored and the second stays blank.
			bool shouldCountinue = false;

			foreach(string value in levelTableKeyList)
			{
				if(value == levelTableKey)
				{
					shouldCountinue = true;
					break;
				}
			}
			
			if(shouldCountinue)
			{
				continue;
			}

			appUserParam.TransformData transformData =
				appUserParam.current.GetTransformData(levelTableKey);
			
			// A saved type that is no longer owned or valid leaves its slot blank.
			if(transformData == null || !transformData.IsValid)
			{
				continue;
			}
			
			// A type outside PLAYER_TRANSFORMS also leaves the slot blank, because it has no
			// sprite or button index.
			int transformIndex = PlayerTransformTypeToIndex((Player.TransformType)index);
			if(transformIndex < 0)
			{
				continue;
			}

			// 表示スロットにセット
			m_SlotItems[i] = transformIndex;
			
			// Only the array changes here. The icons are redrawn later by UpdateTransformSlot in
			// InitializePanel.
			levelTableKeyList.Add(levelTableKey);
			
		}
	}
	
	/// トランスフォーム 選択ボタン初期化
	private void TransformSelectButtonInitialize()
	{
		GameObject obj = this.FindObject(m_ObjPanel, "Anchor_Center/StageReady_window/TransSelect");
		if(obj != null)
		{
			for(int i=0; i<m_TransformButton.Length; i++)
			{
				m_TransformButton[i] = new TransformButton();
				
				// Frame names are 1-based: index 0 uses "Frame01" and index 4 uses "Frame05". If a
				// frame is missing, its entry keeps no objects and stays not usable.
				GameObject rootObj = this.FindObject(obj, "Frame" + (i+1).ToString("00"));
				
				if(rootObj != null)
				{
					m_TransformButton[i].SetObj(rootObj);
					// The frame is looked up again by name directly under TransSelect, and its
					// button messages are wired there.
					Transform buttonTrans = obj.transform.Find(rootObj.name);
					
					if(buttonTrans != null)
					{
						UIButtonViewMessage[] buttonMessages = buttonTrans.GetComponentsInChildren<UIButtonViewMessage>();
						foreach(UIButtonViewMessage buttonMessage in buttonMessages)
						{
							buttonMessage.eventType = GetId() + "@TRANS_SELECT";
							buttonMessage.values.AddField(null, i);
						}
					}

					// A type with no transform data is shown as not owned.
					string levelTableKey = appLevelTable.LevelTableKey((int)PLAYER_TRANSFORMS[i]);
					// Ownership is decided by the transform data found through the level table key
					// of PLAYER_TRANSFORMS[i].
					appUserParam.TransformData tData = appUserParam.current.GetTransformData(levelTableKey);
					int level = 0;

					//...所持しているものは 表示
					if(tData != null && tData.IsValid)
					{
						// Owned types start as Normal and usable, then switch to Set if any slot
						// already holds this index. That is why SlotInfoInitialize has to run
						// first.
						m_TransformButton[i].SetNormalButton();
						m_TransformButton[i].Usable = true;
						
						//...レベルを表示
						level = tData.Level;

						//...編成されているか
						for(int j = 0; j < m_SlotItems.Length; j++)
						{
							if(i == m_SlotItems[j])
							{
								m_TransformButton[i].OnSet();
							}
						}
					}
					else
					{
						//...非表示
						m_TransformButton[i].SetNonActiveButton();
					}

					m_TransformButton[i].SetLevel(level);
				}
			}
		}
	}
	
	/// オープン開始
	/// @param state オープン中に入ったステート
	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	/// オープン処理
	/// @param state オープン中のステート
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Opening has no animation of its own and moves straight to main.
		state.RequestState("main");
	}

	/// オープン完了
	/// @param state オープン中のステート
	protected override void StateOpen_End(sysStateMachine state)
	{
		if(m_ObjPanel != null)
		{
			if(!m_ObjPanel.activeSelf)
			{
				m_ObjPanel.SetActive(true);
			}
		}
		
		// m_OpenEnd and m_CloseEnd are the base view's completion flags, set here once the panel
		// is visible or hidden.
		m_OpenEnd = true;

		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}

		//...ラブリーチャンス解放チュートリアル必要ならする
		if (m_NeedLevel && HomeManager.Instance.ShouldStart_DialogTutorial28)
		{
			// Tips dialog 28 is shown only when the start button is locked by level, and its debug
			// flag is cleared so it does not repeat.
			DebugOption.Instance.DialogTutorial_28 = false;
			viewController.Push("tips", new appTipsView("tips", 28));
		}
	}

	/// クローズ開始
	/// @param state クローズ中に入ったステート
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}
	
	/// クローズ処理
	/// @param state クローズ中のステート
	protected override void StateClose_Main(sysStateMachine state)
	{
		// state.time / OUT_ANM_TIME reaches 1 after OUT_ANM_TIME seconds, at which point the state
		// moves to idle.
		float rate = state.time / OUT_ANM_TIME;
		if(rate >= 1.0f)
		{
			rate = 1.0f;
			
			state.RequestState("idle");
		};
	}
	
	/// クローズ完了
	/// @param state クローズ中のステート
	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		
		if(m_ObjPanel != null)
		{
			if(m_ObjPanel.activeSelf)
			{
				m_ObjPanel.SetActive(false);
			}
		}
	}
	
	/// メイン開始
	/// @param state メイン中に入ったステート
	protected override void StateMain_Begin(sysStateMachine state)
	{
		// Input is enabled only while in main. API states and opening and closing run with input
		// off.
		OnInputEnable();
	}
	
	/// メイン処理
	/// @param state メイン中のステート
	protected override void StateMain_Main(sysStateMachine state)
	{
	}

	/// メイン完了
	/// @param state メイン中のステート
	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();
	}

	/// API状態
	/// @param state API状態中のステート
	private void StateAPIRumbleFlow_Begin(sysStateMachine state)
	{
		// An item consume request is sent every time this state begins, even with an empty item
		// list.
		appNetElm_ItemConsume.Request apiReq = new appNetElm_ItemConsume.Request();
		apiReq.item_list = new Dictionary<string, appNetElm_FreeRunStart.DataItem>();

		// m_UnLockNum is the saved use count plus the increment made in the confirm popup.
		// Starting from a saved "0", one confirmation gives consumeNum 1.
		int consumeNum = m_UnLockNum;
		if (consumeNum > 0)
		{
			appItemParam.ItemData rumbleKeyData = null;
			int spItemCnt = appItemParam.GetItemSpNum();
			for (int i = 0; i < spItemCnt; i++)
			{
				appItemParam.ItemData spData = appItemParam.GetItemSpData(i);
				if (spData != null)
				{
					if (appItemParam.ItemData.SpBoostType.RUMBLEKEY == spData.GetSpBoostType())
					{
						rumbleKeyData = spData;
						break;
					}
				}
			}
			if (rumbleKeyData != null)
			{
				appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, rumbleKeyData.GetId());
				// The key is added to the request only when the owned count covers consumeNum.
				// Otherwise the request goes out with no items.
				if (haveItem != null && haveItem.Num >= consumeNum)
				{	
					string id = haveItem.Id;
					
					if(!string.IsNullOrEmpty(id))
					{ //個数で解放処理を行う
						appNetElm_FreeRunStart.DataItem dataItem = new appNetElm_FreeRunStart.DataItem();
						dataItem.num = consumeNum;
						apiReq.item_list.Add(id, dataItem);
					}
				}
			}
		}
		appNetElm_ItemConsume api = new appNetElm_ItemConsume(apiReq);
		
		api.OnError = delegate(appNetworkElement req){
			// On error, the increment made by the confirm popup is undone and the view returns to
			// main.
			m_UnLockNum -= 1;
			state.RequestState("main");
			return;
		};
		
		api.OnSuccess = delegate(appNetworkElement req){
			//...利用個数で表示
			m_SlotInitials[3] = SLOT_BRANK;
			SetSlotItem(3, SLOT_BRANK);

			//ラブリーチャンスの利用数保存
			OP13PlayerPrefs.Instance.SetRumbleUseNum(m_UnLockNum.ToString());
			
			//...レスポンスの内容を読む
			appNetElm_ItemConsume.Response res = api.GetResponse<appNetElm_ItemConsume.Response>();
			if(res != null)
			{
				// The user's item list is replaced from the response. The view returns to main
				// only when a response is parsed.
				appUserParam.current.UpdateItemList(res.item_list);
				
				state.RequestState("main");
			}
		};
		
		//...リクエスト追加
		appNetwork.instance.RequestAdd(api);
	}

	
	/// API状態
	/// @param state API状態中のステート
	private void StateAPIIslandStart_Begin(sysStateMachine state)
	{
		// The request carries the area and stage ids and one level-1 table id per slot.
		appNetElm_IslandStart.Request apiReq = new appNetElm_IslandStart.Request();
		apiReq.area_id = this.m_AreaId;
		apiReq.stage_id = this.m_StageId;

		List<string> list = new List<string>();
		for (int i = 0; i < m_SlotItems.Length; i++)
		{
			// Marker slots map to TransformType.NULL. Each slot adds an id only when the level
			// table returns data with a non-empty id, and the list follows slot order.
			Player.TransformType id = IndexToPlayerTransformType(m_SlotItems[i]);
			appLevelTable.LevelTableData.LevelInfo data = appLevelTable.GetLevelTableData(id, 1);
			if(data != null)
			{
				if(!string.IsNullOrEmpty(data.GetId()))
				{
					list.Add(data.GetId());
				}
			}
		}
		apiReq.chara_list = list.ToArray();

		appNetElm_IslandStart api = new appNetElm_IslandStart(apiReq);

		api.OnError = delegate(appNetworkElement req)
		{
			state.RequestState("main");
			return;
		};

		api.OnSuccess = delegate(appNetworkElement req)
		{
			//ラブリーチャンスの利用数を消す
			OP13PlayerPrefs.Instance.SetRumbleUseNum("0");

			appNetElm_IslandStart.Response res = req.GetResponse<appNetElm_IslandStart.Response>();
			if (res != null)
			{
				// The stamina flow runs and the stamina info is updated from the response before
				// the Game scene starts loading asynchronously. A response that is null returns to
				// main instead.
				HomeManager.Instance.StaminaFlow();
				// スタミナ情報更新
				appUserParam.current.UpdateStaminaInfo(res.stamina_info);

				ManagerBase.current.LoadLevelAsync("Game");
			}
			else
			{
				state.RequestState("main");
			}
		};

		appNetwork.instance.RequestAdd(api);
	}

	/// トランスフォーム為 スロットのセット
	/// @param slotId 対象となるスロットのID
	/// @param type 置き換えるトランスフォームのタイプ
	/// @return 設置されたスロットID 置き換えごとのアニメーションのために
	/// 置き換えされなかった場合は -1 を返す
	private int SetSlotItem(int slotId, int type)
	{
		// Only the upper bound is checked, and m_TrsSlots must already be set. The value is stored
		// and slot N is redrawn in "IconNN+1", so slot 2 redraws "Icon03".
		if(slotId >= m_SlotItems.Length)
		{
			return -1;
		}
		
		m_SlotItems[slotId] = type;
		
		//...表示
		Transform slot =
			m_TrsSlots.Find("Icon" + (slotId + 1).ToString("00"));
		
		if(slot != null)
		{
			SetDisplaySlotItem(slot.gameObject, type);
		}
		
		return slotId;
	}
	
	/// トランスフォーム為 スロットのセット
	/// @param type 置き換えるトランスフォームのタイプ
	/// @return 設置されたスロットID 置き換えごとのアニメーションのために
	/// 置き換えされなかった場合は -1 を返す
	private int SetSlotItem(int type)
	{
		// Scans left to right and fills the first blank. If the type is found before any blank, it
		// returns -1 and nothing changes. For example, [1,-1,-3,-2] with type 4 fills slot 1 and
		// returns 1.
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			//...置き換え対象が編成されていたら
			if(m_SlotItems[i] == type)
			{
				// A type sitting after the first blank is not caught here, because the scan stops
				// at that blank.
				return -1;
			}
			
			//...途中で空きスロットがあれば置き換え
			if(m_SlotItems[i] == SLOT_BRANK)
			{
				// The filled slot is remembered as the one to overwrite once every slot is taken.
				m_LastChangeIndex = i;
				
				return SetSlotItem(i, type);
			}
		}
		
		// ロック以外が一つでもセットされているなら最後の要素を記憶しておく
		if(m_LastChangeIndex == -1)
		{
			// With no slot filled yet in this view, the target becomes the rightmost slot that is
			// neither SLOT_LOCK nor SLOT_EQUIPLOCK. For [0,2,-3,-2], that is slot 1, which is
			// replaced.
			for(int i=m_SlotItems.Length-1; i>=0; i--)
			{
				if (m_SlotItems[i] != SLOT_LOCK &&
					m_SlotItems[i] != SLOT_EQUIPLOCK)
				{
					m_LastChangeIndex = i;
					break;
				}
			}
		}
		
		// Returns the overwritten slot, or -1 when no slot qualified.
		if(m_LastChangeIndex >= 0 && m_LastChangeIndex < m_SlotItems.Length)
		{
			return SetSlotItem(m_LastChangeIndex, type);
		}
		
		return -1;
	}

	/// トランスフォーム判定
	/// @param type セットされているトランスフォーム
	/// @return セットされているスロット番号 セットされていなければ -1
	private int IndexOfTransformType(int type)
	{
		// Returns the first slot whose value equals the argument. Markers are negative, so a
		// transform index 0–4 never matches them.
		for(int i=0; i<m_SlotItems.Length; i++)
		{
			//...置き換え対象が編成されていたら
			if(m_SlotItems[i] == type)
			{
				return i;
			}
		}
		
		return -1;
	}

	/// トランスフォーム判定
	/// @param index スロット番号
	/// @return セットされていれば true
	private bool IsSlotUsed(int index)
	{
		if(index >= m_SlotItems.Length)
		{
			return false;
		}
		
		// All markers are -1 or lower, so only slots holding a transform index count as used.
		if(m_SlotItems[index] <= SLOT_BRANK)
		{
			return false;
		}
		
		return true;
	}

	/// トランスフォーム スロットアイテムリセット
	private void ClearSlotItems()
	{
		// Writes every slot back to its initial marker and redraws it, which clears every chosen
		// transform.
		for(int i=0; i<m_SlotInitials.Length; i++)
		{
			SetSlotItem(i, m_SlotInitials[i]);
		}
	}

	/// トランスフォーム スロットアイテムリセット 指定位置
	/// @param index セットしているアイテムを外し空きを詰める
	private void ClearSlotItem(int index)
	{
		// The slot returns to its initial marker, which is blank for every slot that can hold a
		// transform.
		SetSlotItem(index, m_SlotInitials[index]);
		
		// A single left-to-right pass moves each transform one step into a blank before it and
		// jumps an equip-locked slot. Clearing slot 0 of [0,1,-1,-2] gives [1,-1,-1,-2]. Clearing
		// slot 1 of [0,1,-3,3] gives [0,3,-3,-1].
		for(int i=0; i<m_SlotItems.Length - 1; i++)
		{
			//...空きを詰める
			if(m_SlotItems[i] == SLOT_BRANK)
			{
				//...後ろが装備しているキャラクター
				if(m_SlotItems[i+1] >= 0)
				{
					//...詰める
					SetSlotItem(i, m_SlotItems[i+1]);
					SetSlotItem(i+1, SLOT_BRANK);
				}
				else if(m_SlotItems[i+1] == SLOT_EQUIPLOCK)
				{
					//...後ろが装備ロックのとき
					if(m_SlotItems[i+2] >= 0)
					{
						//...詰める
						SetSlotItem(i, m_SlotItems[i+2]);
						SetSlotItem(i+2, SLOT_BRANK);
					}
				}
			}
		}
	}

	/// トランスフォーム スロットアイテムのセット
	/// @param obj 対象となるスロットのゲームオブジェクト
	/// @param type 置き換えるトランスフォームのタイプ
	private void SetDisplaySlotItem(GameObject obj, int type)
	{
		// The slot object must have children named Lock, Empty, Ch and NotSelected, since all four
		// are toggled without null checks.
		Transform lockTransform = obj.transform.Find("Lock");
		Transform emptyTransform = obj.transform.Find("Empty");
		Transform transformTransform = obj.transform.Find("Ch");
		Transform notSelectTransform = obj.transform.Find("NotSelected");

		// Exactly one child is shown: NotSelected for disabled, Lock for either lock marker, Empty
		// for blank, and Ch for any other value, which is treated as a transform index.
		if(type == SLOT_DISABLED)
		{
			//...ロックを隠す
			lockTransform.gameObject.SetActive(false);
			
			//...空き表示なし
			emptyTransform.gameObject.SetActive(false);
			
			//...キャラ表示なし
			transformTransform.gameObject.SetActive(false);
			
			//...未選択表示
			notSelectTransform.gameObject.SetActive(true);
		}
		else if(type == SLOT_LOCK || type == SLOT_EQUIPLOCK)
		{
			//...ロックを表示する
			lockTransform.gameObject.SetActive(true);
			
			//...空き表示なし
			emptyTransform.gameObject.SetActive(false);
			
			//...キャラ表示なし
			transformTransform.gameObject.SetActive(false);
			
			//...未選択表示なし
			notSelectTransform.gameObject.SetActive(false);
		}
		else if(type == SLOT_BRANK)
		{
			//...ロックを隠す
			lockTransform.gameObject.SetActive(false);
			
			//...空き表示
			emptyTransform.gameObject.SetActive(true);
			
			//...キャラ表示なし
			transformTransform.gameObject.SetActive(false);
			
			//...未選択表示なし
			notSelectTransform.gameObject.SetActive(false);
		}
		else
		{
			//...ロックを隠す
			lockTransform.gameObject.SetActive(false);
			
			//...空き表示なし
			emptyTransform.gameObject.SetActive(false);
			
			//...キャラ表示
			transformTransform.gameObject.SetActive(true);
			
			//...未選択表示なし
			notSelectTransform.gameObject.SetActive(false);
			
			// The sprite lives on a second "Ch" object nested under the first one.
			Transform imageTransform = transformTransform.Find("Ch");
			if(imageTransform != null)
			{
				UISprite characterImage = imageTransform.GetComponent<UISprite>();
				
				if(characterImage != null)
				{
					// The sprite is chosen by transform index and then resized to its native pixel
					// size.
					characterImage.spriteName = m_SpriteName[type];
					characterImage.MakePixelPerfect();
				}
			}
		}
	}
	
	/// トランスフォーム スロットアイテムのセット アニメーション
	/// @param slotId 変更を行ったスロットのID
	private void PlaySetAnimation(int slotId)
	{
		// The one shared animation label moves to the slot's local position and its TweenScale
		// restarts from the beginning. The label stays active after the tween.
		Transform slot = m_TrsSlots.Find("Icon" + (slotId + 1).ToString("00"));
		if(slot != null &&
		   m_SetAnimationObj != null)
		{
			Vector3 pos = slot.localPosition;
			
			m_SetAnimationObj.transform.localPosition = pos;
			
			TweenScale sc = m_SetAnimationObj.GetComponent<TweenScale>();
			if(sc != null)
			{
				m_SetAnimationObj.SetActive(true);
				
				sc.enabled = true;
				sc.ResetToBeginning();
				sc.PlayForward();
			}
		}
	}

	/// トランスフォーム 選択ボタン属性更新
	private void UpdateTransformButton()
	{
		// With two or fewer transforms owned, the buttons keep the state set at initialization.
		int transformDataNum = appUserParam.current.GetTransformDataNum();
		if(transformDataNum <= 2)
		{
			return;
		}
		
		// Slotted types show Set, owned types show Tap when highlighted and Normal otherwise.
		// Unowned types are left untouched, so they keep their lock look.
		for(int i=0; i<m_TransformButton.Length; i++)
		{
			//...編成されているものはセット
			if(IndexOfTransformType(i) >= 0)
			{
				m_TransformButton[i].OnSet();
				continue;
			}
			else if(m_TransformButton[i].Usable)
			{
				if(i == m_SelectTransformItemId)
				{
					//...選択強調表示
					m_TransformButton[i].OnTap();
				}
				else
				{
					m_TransformButton[i].OnNormal();
				}
			}
		}
	}

	/// 情報表示
	/// @param slotId 表示を行うスロットID
	private void DisplayInfo(int slotId)
	{
		// Shows name and description for an owned type only, placed at its frame's local position.
		// Missing data leaves the window closed.
		if(m_InfoWindow == null)
		{
			return; 
		}
		if(m_TransformButton[slotId].Usable == false)
		{
			return;
		}
		
		TransformButton buttonData = m_TransformButton[slotId];
		// Reads Root from the button entry, so it needs a frame that was found in TransSelect.
		Vector3 plusLocalPos = buttonData.Root.transform.localPosition;
		
		m_InfoWindow.SetLocalPos(plusLocalPos);

		int key = (int)PLAYER_TRANSFORMS[slotId];
		appUserParam.TransformData data = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(key));
		if(data == null)
		{
			return;
		}
		m_InfoWindow.SetMessage(data.GetName(), data.GetDesc());
		
		m_InfoWindow.Appear();
	}

	/// 情報を非表示
	private void DeleteInfo()
	{
		m_InfoWindow.Disappear();
	}
	
	/// 情報表示
	/// @param slotId 表示を行うトランスフォームのID
	private void DisplayReleaseInfo(int slotId)
	{
		if(m_ReleaseInfoWindow == null)
		{
			return; 
		}
		if(m_TransformButton[slotId].Usable == true)
		{
			return;
		}
		
		TransformButton buttonData = m_TransformButton[slotId];
		Vector3 plusLocalPos = buttonData.Root.transform.localPosition;
		
		m_ReleaseInfoWindow.SetLocalPos(plusLocalPos);

		int key = (int)PLAYER_TRANSFORMS[slotId];
		appUserParam.TransformData data = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(key));
		if(data == null)
		{
			return;
		}
		
		// The release area and stage for this type come from the level table. A missing area
		// leaves both names empty, and a missing stage leaves only the stage name empty.
		string areaId = appLevelTable.GetReleaseAreaId((Player.TransformType)key);
		string stageId = appLevelTable.GetReleaseStageId((Player.TransformType)key);
		
		string areaName = string.Empty;
		string stageName = string.Empty;
		
		appStageParam.AreaData areaData = appStageParam.GetAreaData(areaId);
		
		if(areaData != null)
		{
			areaName = areaData.GetName();
			
			appStageParam.StageData stageData = appStageParam.GetStageData(areaId, stageId);
			if(stageData != null)
			{
				stageName = stageData.GetName();
			}
		}
		
		// "<area>" and "<stage>" in message info10 are replaced with those names and shown under
		// the type's name.
		string releaseStageMessage = this.GetUIMessageFromMessageParam("Panel_StageReady", "Label", "info10");
		releaseStageMessage = releaseStageMessage.Replace("<area>", areaName);
		releaseStageMessage = releaseStageMessage.Replace("<stage>", stageName);
		
		m_ReleaseInfoWindow.SetMessage(data.GetName(), releaseStageMessage);
		
		m_ReleaseInfoWindow.Appear();
	}
	
	/// 情報を非表示
	private void DeleteReleaseInfo()
	{
		m_ReleaseInfoWindow.Disappear();
	}

	/// 情報メッセージに反映
	/// @param key メッセージキー
	private void SetDiscriptionMessage(string key)
	{
		// The description label under the selection area shows the message for the given key, such
		// as info08 or info09.
		string pathTransformSelect = "Anchor_Center/StageReady_window/TransSelect/LabelInfo";
		
		int transformDataNum = appUserParam.current.GetTransformDataNum();
		// With two or fewer owned, the label is hidden and nothing is written. If the label cannot
		// be found, the code falls through and tries to set the text anyway.
		if(transformDataNum <= 2)
		{
			//...トランスフォーム未開放時は非表示
			GameObject transformSelectObj = this.FindObject(m_ObjPanel, pathTransformSelect);
			if(transformSelectObj != null)
			{
				transformSelectObj.SetActive(false);
				return;
			}
		}
		
		// The key is looked up in the Panel_StageReady label messages.
		string text = this.GetUIMessageFromMessageParam("Panel_StageReady", "Label", key);
		this.FindAndSetMessageToLabel(m_ObjPanel, pathTransformSelect, text);
	}
	
	private bool IsReleaseEquipSlot()
	{
		// Checks the body, hand and face equipment. Any one with SlotRelease set makes this true,
		// and it is read again on every call.
		bool isReleaseEquipSlot = false;
		//設定を取得
		string[] useEquipIds = new string[3];
		useEquipIds[0] = appUserParam.current.GetUseEquip_BodyID(); //体
		useEquipIds[1] = appUserParam.current.GetUseEquip_HandID(); //手持ち
		useEquipIds[2] = appUserParam.current.GetUseEquip_FaceID(); //顔
		for (int i = 0; i < useEquipIds.Length; i++)
		{
			if (string.IsNullOrEmpty(useEquipIds[i]))
			{
				continue;
			}
			// Only ids containing "Equip" are looked up in the equipment database. Others are
			// skipped.
			if (true == useEquipIds[i].Contains("Equip"))
			{
				appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData(useEquipIds[i]);
				if (data != null)
				{
					if (true == data.SlotRelease)
					{
						isReleaseEquipSlot = true;
					}
				}
			}
		}
		
		return isReleaseEquipSlot;
	}


	private void CallbackRumblePopup()
	{
		// Reached only when the user owns at least one key. The popup states the key's name and
		// owned count through "<name>" and {0}.
		appItemParam.ItemData rumbleKeyData = null;
		int spItemCnt = appItemParam.GetItemSpNum();
		for (int i = 0; i < spItemCnt; i++)
		{
			appItemParam.ItemData spData = appItemParam.GetItemSpData(i);
			if (spData != null)
			{
				if (appItemParam.ItemData.SpBoostType.RUMBLEKEY == spData.GetSpBoostType())
				{
					rumbleKeyData = spData;
					break;
				}
			}
		}
		appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, rumbleKeyData.GetId());
		
		int num = haveItem.Num;
		string message = this.GetUIMessageFromMessageParam("Panel_StageReady", "Label", "info05");
		message = message.Replace("<name>", rumbleKeyData.GetName());
		message = string.Format(message, num);
		
		string ok		= this.GetUIMessageFromMessageParam("Common", "Button", "yes");
		string cancel	= this.GetUIMessageFromMessageParam("Common", "Button", "no");
		
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			message, ok, delegate(){
				// The count is checked again when Yes is pressed, because it may have changed
				// while the popup was open. Only a positive count increments m_UnLockNum and
				// enters apiRumbleFlow.
				appUserParam.HaveItem data = appUserParam.current.GetItem(appItemParam.ItemData.Type.SP, rumbleKeyData.GetId());
				
				// Pressing No does nothing, so m_UnLockNum stays unchanged.
				if (data != null && data.Num > 0)
				{
					m_UnLockNum += 1;
					m_State.RequestState("apiRumbleFlow");
				}
			}, cancel, null);
		
		viewController.Push("addStamina", new appCommonPopupView("addStamina", param));
	}

	private void CallbackRumblePurchasePopup()
	{
		appItemParam.ItemData rumbleKeyData = null;
		int spItemCnt = appItemParam.GetItemSpNum();
		for (int i = 0; i < spItemCnt; i++)
		{
			appItemParam.ItemData spData = appItemParam.GetItemSpData(i);
			if (spData != null)
			{
				if (appItemParam.ItemData.SpBoostType.RUMBLEKEY == spData.GetSpBoostType())
				{
					rumbleKeyData = spData;
					break;
				}
			}
		}
		
		// Message info02 from the home panel, with "<name>" replaced by the key's name when a key
		// item exists.
		string message = this.GetUIMessageFromMessageParam("Panel_Home", "Label", "info02");
		if (rumbleKeyData != null)
		{
			message = message.Replace("<name>", rumbleKeyData.GetName());
		}
		
		string ok		= this.GetUIMessageFromMessageParam("Common", "Button", "yes");
		string cancel	= this.GetUIMessageFromMessageParam("Common", "Button", "no");
		
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			message, ok, delegate(){
				// Pressing Yes opens the shop for the key item. The slot stays locked until a
				// later tap finds keys owned.
				viewController.Push("shopMain", new appShopMainView("shopMain", rumbleKeyData.GetId(), true));
			}, cancel, null);
		
		viewController.Push("purchaseRumblekey", new appCommonPopupView("purchaseRumblekey", param));
	}
}
