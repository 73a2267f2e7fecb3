/*
 * Runs the workshop screen, where the player picks an owned recipe from a horizontally scrolling
 * list split into three tabs, sees its material and candy requirements and success rate, previews
 * the resulting equipment on a 3D model, and pushes a preparation view to create it. Control moves
 * through a state machine: load (panel prefab plus Equip and Item icon packs), then iconLoad,
 * tabRefresh, listInitialize, listReposition, listRefresh and gotoLastSelected, then whatever
 * state m_NextState names, usually main. Each main frame finds the recipe entry nearest the scroll
 * centre, rebuilds the preview when that recipe changes, and restarts the chain when icons must be
 * reloaded. Other views share data through valueList and Common.Instance.valueList keys such as
 * "targetRecipe", "nowRecipeId", "isReloadIcon" and "nextSeqView". When HomeManager reports a
 * playable tutorial, a second state machine driven from the main state shows tutorial messages.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ワークショップメインビュー
/// </summary>
public class appWorkshopMainView : sysViewBase
{
	// 遷移先ビューの種類
	public enum NextSeqView
	{
		/// <summary>
		/// Read from the "nextSeqView" field in OnActiveEnable; any value other than STAGE_READY
		/// and FREERUN_READY takes the branch that keeps the workshop in place.
		/// </summary>
		NONE = 0,
		STAGE_READY,
		FREERUN_READY,

		NUM,
	}
	// タブの種類
	private enum Tab
	{
		/// <summary>
		/// A tab's integer value is used as an index into TAB_MESSAGE_KEY and m_TabButtonList and
		/// is compared with msg.v_int from tab touches, so this order must match both the key array
		/// and the child order under ButtonTab.
		/// </summary>
		CLOTHES = 0,
		HAND,
		FACE,
		NUM
	}

	/// <summary>
	/// タブ名用のUIメッセージキー
	/// </summary>
	public static readonly string[] TAB_MESSAGE_KEY = {
		"body",
		"hand",
		"face",
	};

	// イベントの種類
	private enum TouchEvent
	{
		RETURN = 0,	///< 戻る
		TAB,		///< タブ
		BLENDING,	///< 作る
		FIND,		///< 探す
		/// <summary>
		/// MAX sizes the touch event table in Initialize; each value before it is bound to a
		/// handler there.
		/// </summary>
		MAX,
	}

	/// <summary>
	/// Model prefab references filled by SetChopperModelPrefab and passed on to
	/// CreateChopperClosetModel in CreateChopperModel.
	/// </summary>
	private GameObject m_BodyModel = null;
	private GameObject m_HandModel_R = null;
	private GameObject m_HandModel_L = null;
	private GameObject m_FaceModel = null;

	// パネルオブジェクト
	private GameObject m_ObjPanel = null;
	/// <summary>
	/// Fetched from the recipe grid the first time gotoLastSelected begins; its spring strength is
	/// raised while the list auto-scrolls to the saved recipe.
	/// </summary>
	private UICenterOnChild m_CenterOnChild = null;
	/// <summary>
	/// Holds the spring strength read from m_CenterOnChild when it is first fetched, so the boosted
	/// value can be undone after the auto-scroll; the initial 8 is only a placeholder until that
	/// read.
	/// </summary>
	private float m_DefaultStrength = 8f;
	/// <summary>
	/// Tweens of group 0 collected by Panel_Initialize, held disabled at their start, and played
	/// forward in StateOpen_Begin.
	/// </summary>
	private List<TweenPosition> m_TweenList = new List<TweenPosition>();
	private Tab m_CurrentTab = Tab.CLOTHES;
	/// <summary>
	/// Id of the recipe whose list entry sits nearest the scroll centre, recomputed every unlocked
	/// main frame from the entry names; empty when the grid has no children.
	/// </summary>
	private string m_NowRecipeId = string.Empty;
	/// <summary>
	/// The recipe id seen on the previous main frame; when it differs from m_NowRecipeId the
	/// preview model is deleted so a following frame rebuilds it.
	/// </summary>
	private string m_PreRecipeId = string.Empty;
	private GameObject m_ArrowPrev = null;
	private UIButton m_ArrowPrevButton = null;
	private GameObject m_ArrowNext = null;
	private UIButton m_ArrowNextButton = null;
	private UIPanel m_PanelRecipeScrollView = null;
	private SpringPanel m_SpringPanelRecipeRoot = null;
	private UIGrid m_GridRecipeRoot = null;
	/// <summary>
	/// The grid's first child, kept as the template for list entries; it is itself reused as the
	/// first entry and later entries are cloned from it.
	/// </summary>
	private GameObject m_RecipeInfoPrefab = null;
	private UILabel m_LabelItemInfo = null;
	private UILabel m_LabelWarning = null;
	/// <summary>
	/// Container object in the panel under which the preview model is created; when it has no
	/// children during main, modelLoad is requested.
	/// </summary>
	private GameObject m_ChopperObj = null;
	/// <summary>
	/// The current preview model instance; its rotation is carried over when the model is rebuilt.
	/// </summary>
	private GameObject m_ChopperModel = null;

	// さっくん
	private UIButton m_ButtonStart = null;
	/// <summary>
	/// Effect object shown together with the start button; Update keeps its active state equal to
	/// the button's enabled state.
	/// </summary>
	private GameObject m_EffectStart = null;
	/// <summary>
	/// Scroll collider turned off while the list is rebuilt and turned back on when
	/// gotoLastSelected ends, provided the grid holds more than one child.
	/// </summary>
	private BoxCollider m_ColliderScroll = null;

	// UI操作ロック
	private bool m_IsLock = false;

	/// <summary>
	/// Starts true so the first unlocked main frame sends the view through iconLoad; iconLoad
	/// clears it on exit and OnActiveEnable sets it again when the global "isReloadIcon" flag is
	/// found.
	/// </summary>
	private bool m_IconReload = true;

	// アイテムエフェクト
	private class EquipEffect
	{
		/// <summary>
		/// One aggregated line of the info window: EffectValue is summed over entries that share a
		/// key, and Type is the key into appEquipmentDB.EffectTypeTable.
		/// </summary>
		public string EffectName = string.Empty;
		public float EffectValue = 0f;
		public string EffectUnit =string.Empty;
		public string Type = string.Empty;

		public EquipEffect()
		{
		}

		/// <summary>
		/// Decides whether the line is drawn in red. For MapSpeedUp the sign is inverted, so a
		/// positive value counts as negative. For any other type a value below zero is negative,
		/// and FinalScoreDownMag and ZoomLevel are negative for every value. E.g. MapSpeedUp +5
		/// gives true, MapSpeedUp -5 gives false, another type at -3 gives true, and
		/// FinalScoreDownMag at 2 gives true.
		/// </summary>
		public bool isNegative()
		{
			appEquipmentDB.EffectType type = appEquipmentDB.EffectTypeTable[Type];
			if(type == appEquipmentDB.EffectType.MapSpeedUp)
			{
				if(EffectValue > 0)
				{
					return true;
				}
				return false;
			}
			
			if(EffectValue < 0)
			{
				return true;
			}

			bool b = type == appEquipmentDB.EffectType.FinalScoreDownMag ||
					 type == appEquipmentDB.EffectType.ZoomLevel;

			return b;
		}
	}

	/// <summary>
	/// Wraps one tab button child: toggles its active and non-active graphics, shows a badge with
	/// the number of creatable items in the tab's category, and sets the localized tab name.
	/// </summary>
	private class TabButtonObject
	{
		private Tab m_Tab = Tab.CLOTHES;
		private bool m_Activate = false;
		private UIButton m_Button = null;
		private GameObject m_ActiveObject = null;
		private GameObject m_NonActiveObject = null;
		private GameObject m_BadgeObject = null;
		private UILabel m_NumLabel = null;
		private UILabel m_Label = null;

		/// <summary>
		/// Children are looked up by name; a child that is not found leaves its field null, and the
		/// matching part of Update is then skipped. Update runs here only when root is not null.
		/// </summary>
		public TabButtonObject(Tab tab, GameObject root)
		{
			m_Tab = tab;
			if(root != null)
			{
				m_Button = root.GetComponent<UIButton>();
				m_ActiveObject = root.FindChild("Active");
				m_NonActiveObject = root.FindChild("NonActive");
				// The badge child is named "bacth"; its own "Label" child holds the count shown by
				// Update.
				m_BadgeObject = root.FindChild("bacth");

				GameObject labelObj = root.FindChild("Label");
				if(labelObj != null)
				{
					m_Label = labelObj.GetComponent<UILabel>();
				}
				if(m_BadgeObject != null)
				{
					GameObject numLabelObj = m_BadgeObject.FindChild("Label");
					if(numLabelObj != null)
					{
						m_NumLabel = numLabelObj.GetComponent<UILabel>();
					}
				}

				Update();
			}
		}

		/// <summary>
		/// Setting the property refreshes the graphics and badge immediately through Update.
		/// </summary>
		public bool Activate
		{
			get
			{
				return m_Activate;
			}
			set
			{
				m_Activate = value;
				Update();
			}
		}

		/// <summary>
		/// Returns early when the button already has the requested state, so child UIButtonColor
		/// states are reset only on an actual change, to Normal when enabling and Disabled when
		/// disabling.
		/// </summary>
		public void SetEnable(bool isEnable)
		{
			if(m_Button != null && m_Button.isEnabled != isEnable)
			{
				m_Button.isEnabled = isEnable;
				UIButtonColor.State state = UIButtonColor.State.Normal;
                if (!m_Button.isEnabled)
                {
                    state = UIButtonColor.State.Disabled;
                }
				
				UIButtonColor[] colors = m_Button.GetComponentsInChildren<UIButtonColor>();
				foreach(UIButtonColor color in colors)
				{
					color.SetState(state, false);
				}
			}
		}

		/// <summary>
		/// Either a positive creatable count or being the active tab re-enables the button, but
		/// neither branch disables it; only SetEnable(false) does that, as called by SetTabEnable.
		/// </summary>
		public void Update()
		{
			// アイテム作成可能数更新
			appRecipeParam.Category category = appRecipeParam.Category.CLOTHES;
			switch(m_Tab)
			{
			case Tab.CLOTHES:
				category = appRecipeParam.Category.CLOTHES;
				break;
			case Tab.HAND:
				category = appRecipeParam.Category.HAND;
				break;
			case Tab.FACE:
				category = appRecipeParam.Category.FACE;
				break;
			}
			// The count drives the badge: e.g. 3 creatable items shows "3" and activates the
			// badge, while 0 hides the badge and leaves the enabled state unchanged.
			int num = appUserParam.current.GetCreatableItemNum(category);
			if(m_Label != null)
			{
				appMessageParam.MessageArray array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");
				if(array != null)
				{
					// The tab value indexes TAB_MESSAGE_KEY, so CLOTHES reads "body", HAND reads
					// "hand" and FACE reads "face" from the "ItemCategory" set of the Common UI
					// messages.
					string key = TAB_MESSAGE_KEY[(int)m_Tab];
					m_Label.text = array.GetString("ItemCategory", key);
				}
			}

			if(m_NumLabel != null && m_BadgeObject != null)
			{
				if(num > 0)
				{
					m_NumLabel.text = num.ToString();
					m_BadgeObject.SetActive(true);
					SetEnable(true);
				}
				else
				{
					m_BadgeObject.SetActive(false);
				}
			}

			if(m_ActiveObject != null && m_NonActiveObject != null)
			{
				if(m_Activate == true)
				{
					m_ActiveObject.SetActive(true);
					m_NonActiveObject.SetActive(false);
					SetEnable(true);
				}
				else
				{
					m_ActiveObject.SetActive(false);
					m_NonActiveObject.SetActive(true);
				}
			}
		}
	}
	/// <summary>
	/// Filled in child order by Panel_Initialize, so index i corresponds to Tab value i.
	/// </summary>
	private List<TabButtonObject> m_TabButtonList = new List<TabButtonObject>();

	// パック
	private string m_NextState = "idle";
	/// <summary>
	/// Handles for the Equip and Item icon packs; they are requested in the load state and again on
	/// every iconLoad, unloaded before each new request, and unloaded in Release.
	/// </summary>
	private sysResources.RequestInfo m_RequestPackEquip = null;
	private sysResources.RequestInfo m_RequestPackItem = null;

	// チュートリアル時？
	private bool m_IsPlayableTutorial = false;

	// チュートリアルのテキスト時のステータスマシン
	private sysStateMachine m_TutorialState = new sysStateMachine();

	// チュートリアルイベント一覧
	private enum TutorialStep
	{
		First,		// 最初の警告ダイアログ表示時
		Wait,		// 作成して下さいとメッセージを出してOKキー待ち
		CreateWait,	// ブレンドOK待ち
		Created,	// 作成直後の「できたてホヤホヤ～」のメッセージ表示時
		Finish,		// チュートリアル終了
	}
	/// <summary>
	/// Advances First to Wait when a model first finishes loading, Wait to CreateWait and
	/// CreateWait to Created on reactivation after a pushed view closes, and Created to Finish on
	/// the next reactivation.
	/// </summary>
	private TutorialStep m_TutorialStep = TutorialStep.First;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public appWorkshopMainView( string id ) : base( id )
	{
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// These join the load, open, main and close states whose handlers are overridden below.
		// The list chain runs iconLoad, tabRefresh, listInitialize, listReposition, listRefresh,
		// then gotoLastSelected outside the tutorial, ending in the state stored in m_NextState.
		m_State.AddState( "iconLoad", new sysStateMachine.StateMethod(this.StateIconLoad_Begin), new sysStateMachine.StateMethod(this.StateIconLoad_Main), new sysStateMachine.StateMethod(this.StateIconLoad_End) );
		m_State.AddState( "tabRefresh", new sysStateMachine.StateMethod(this.StateTabRefresh_Begin), new sysStateMachine.StateMethod(this.StateTabRefresh_Main), new sysStateMachine.StateMethod(this.StateTabRefresh_End) );
		m_State.AddState( "listInitialize", new sysStateMachine.StateMethod(this.StateListInitialize_Begin), new sysStateMachine.StateMethod(this.StateListInitialize_Main), new sysStateMachine.StateMethod(this.StateListInitialize_End) );
		m_State.AddState( "listReposition", new sysStateMachine.StateMethod(this.StateListReposition_Begin), new sysStateMachine.StateMethod(this.StateListReposition_Main), new sysStateMachine.StateMethod(this.StateListReposition_End) );
		m_State.AddState( "listRefresh", new sysStateMachine.StateMethod(this.StateListRefresh_Begin), new sysStateMachine.StateMethod(this.StateListRefresh_Main), new sysStateMachine.StateMethod(this.StateListRefresh_End) );
		m_State.AddState( "modelLoad", new sysStateMachine.StateMethod(this.StateModelLoad_Begin), new sysStateMachine.StateMethod(this.StateModelLoad_Main), new sysStateMachine.StateMethod(this.StateModelLoad_End) );
		m_State.AddState( "gotoLastSelected", new sysStateMachine.StateMethod(this.StateGotoLastSelected_Begin), new sysStateMachine.StateMethod(this.StateGotoLastSelected_Main), new sysStateMachine.StateMethod(this.StateGotoLastSelected_End) );

		// チュートリアル？
		if(HomeManager.Instance != null && true == HomeManager.Instance.IsPlayableTutorial)
		{
			// Tutorial mode is decided once, at initialization, from HomeManager; every later
			// tutorial branch tests this flag.
			m_IsPlayableTutorial = true;

			// チュートリアル用ステートマシーンの作成
			// 「作り方」の説明＆OK待ち
			m_TutorialState.AddState(
				"Text1",
				new sysStateMachine.StateMethod(this.TutorialStateText_Begin),
				new sysStateMachine.StateMethod(this.TutorialStateText_Main),
				new sysStateMachine.StateMethod(this.TutorialStateText_End)
			);

			// OKキー割り当てのみでキー待ち
			m_TutorialState.AddState(
				"WaitOK",
				new sysStateMachine.StateMethod(this.TutorialStateWaitOK_Begin),
				new sysStateMachine.StateMethod(this.TutorialStateWaitOK_Main),
				new sysStateMachine.StateMethod(this.TutorialStateWaitOK_End)
			);

			// 作った直後の「できたてホヤホヤ～」テキスト
			m_TutorialState.AddState(
				"Text2",
				new sysStateMachine.StateMethod(this.TutorialStateCreatedText_Begin),
				new sysStateMachine.StateMethod(this.TutorialStateCreatedText_Main),
				new sysStateMachine.StateMethod(this.TutorialStateCreatedText_End)
			);

			// 最後
			m_TutorialState.AddState(
				"sleep",
				new sysStateMachine.StateMethod(this.TutorialStateSleep_Begin),
				new sysStateMachine.StateMethod(this.TutorialStateSleep_Main),
				new sysStateMachine.StateMethod(this.TutorialStateSleep_End)
			);

			// チュートリアル終了
			m_TutorialState.AddState(
				"finish",
				new sysStateMachine.StateMethod(this.TutorialStateFinish_Begin),
				new sysStateMachine.StateMethod(this.TutorialStateFinish_Main),
				new sysStateMachine.StateMethod(this.TutorialStateFinish_End)
			);
			// The "idle" state has no handlers, so the tutorial machine does nothing until a step
			// requests Text1, WaitOK, Text2 or sleep.
			m_TutorialState.AddState(
				"idle",
				null,
				null,
				null
			);
			m_TutorialState.RequestState("idle");
		}

		// Panel buttons get event types such as "workshopMain@BLENDING" and "workshopMain@FIND";
		// the part after "@" matches the TouchEvent value bound to a handler here in group 0.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( 0, ( System.Object )TouchEvent.RETURN, this.OnTouchReturn );
		touchEvent.SetProcess( 0, ( System.Object )TouchEvent.BLENDING, this.OnTouchBlending );
		touchEvent.SetProcess( 0, ( System.Object )TouchEvent.TAB, this.OnTouchTab );
		touchEvent.SetProcess( 0, ( System.Object )TouchEvent.FIND, this.OnTouchFind );

		// Registers "chopperModel" with a null object so the field exists; Release removes it.
		GameObject obj = null;
		valueList.SetField("chopperModel", obj);
	}
	
	/// <summary>
	/// 初期化向け値リストの初期化
	/// </summary>
	public void InitValueList()
	{
		//初期化時
		valueList.SetField("targetRecipe", string.Empty);
		// Resets the fields the prep and result views read, each time the view becomes active; the
		// loops over three match the three material slots built in InitializeRecipes.
		valueList.SetField("targetItem", string.Empty);

		valueList.SetField("gainRecipeNum", 0);
		for(int i = 0; i < 3; i++)
		{
			valueList.SetField("gainRecipe" + i, string.Empty);
		}

		//合体確認時
		for(int i = 0; i < 3; i++)
		{
			valueList.SetField("flowMat" + i + "Num", 0);
			valueList.SetField("hadMat" + i + "Num", 0);
		}
		valueList.SetField("flowSp", 0);
		valueList.SetField("hadSp", 0);
		valueList.SetField("hadCandy",0);
		// createRate is stored as a float, unlike the integer counts above.
		valueList.SetField("createRate",0f);

		//結果表示時
		valueList.SetField("isSuccess", false);
	}

	/// <summary>
	/// 解放
	/// </summary>
	public override void Release()
	{
		// 初期化向け値リストの解放
		valueList.RemoveField("targetRecipe");
		// Removes every key InitValueList sets, plus nextSeqView, chopperModel and the global
		// isReloadIcon flag, before unloading packs and destroying objects.
		valueList.RemoveField("targetItem");

		valueList.RemoveField("gainRecipeNum");
		for(int i = 0; i < 3; i++)
		{
			valueList.RemoveField("gainRecipe" + i);
		}
		//合体確認時
		for(int i = 0; i < 3; i++)
		{
			valueList.RemoveField("flowMat" + i + "Num");
			valueList.RemoveField("hadMat" + i + "Num");
		}
		valueList.RemoveField("flowSp");
		valueList.RemoveField("hadSp");
		valueList.RemoveField("hadCandy");
		valueList.RemoveField("createRate");

		//結果表示時
		valueList.RemoveField("isSuccess");

		valueList.RemoveField("nextSeqView");

		valueList.RemoveField("chopperModel");

		// The global reload flag is dropped so a later workshop instance does not start an extra
		// icon reload.
		Common.Instance.valueList.RemoveField("isReloadIcon");

		// Both icon packs are unloaded here because they were requested by this view in load or
		// iconLoad.
		if(m_RequestPackEquip != null)
		{
			m_RequestPackEquip.Unload();
			m_RequestPackEquip = null;
		}
		if(m_RequestPackItem != null)
		{
			m_RequestPackItem.Unload();
			m_RequestPackItem = null;
		}

		// Destroying the panel also removes every UI object found inside it, including the model
		// container.
		if(m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		// チョッパー削除
		if(m_ChopperObj != null)
		{
			GameObject.Destroy(m_ChopperObj);
			m_ChopperObj = null;
		}

		// 親の処理
		base.Release();
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		// Runs every frame whether or not the state is main; the arrow and start button logic
		// below checks the state name itself.
		base.Update();

		// 矢印更新
		if(m_GridRecipeRoot != null && m_ArrowPrev != null && m_ArrowNext != null && m_State.GetCurrentStateName() == "main")
		{
			// Arrow visibility is updated only in main, since the list states hide both arrows
			// while the grid is being rebuilt.
			this.UpdateOnGridForArrow(m_GridRecipeRoot, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Horizontal);
		}

		// 「さっくん」ボタン制御
		if(m_ButtonStart != null && m_EffectStart != null)
		{
			// Outside main the page arrows and the start button are all disabled, so nothing can
			// be pressed mid-rebuild or during a transition.
			bool isEnable = true;
			if(m_State.GetCurrentStateName() != "main")
			{
				isEnable = false;
			}
			if(m_ArrowPrevButton != null && m_ArrowPrevButton.isEnabled != isEnable)
			{
				m_ArrowPrevButton.isEnabled = isEnable;
			}
			if(m_ArrowNextButton != null && m_ArrowNextButton.isEnabled != isEnable)
			{
				m_ArrowNextButton.isEnabled = isEnable;
			}

			// While "isCreating" is true, the start button and its effect are left exactly as they
			// are.
			bool isCreating = valueList.GetFieldBool("isCreating");
			if(isCreating == false)
			{
				if(isEnable == true)
				{
					// In main the start button is enabled only when the centred recipe id resolves
					// to recipe data and the user can create it; an empty or unknown id disables
					// it.
					appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(m_NowRecipeId);
					if(recipeData != null)
					{
						isEnable = appUserParam.current.IsCreatableRecipe(recipeData.GetId());
					}
					else
					{
						isEnable = false;
					}
				}

				// Button colors are reset only when the enabled state changes, and the effect
				// object follows the same enabled value.
				if(m_ButtonStart.isEnabled != isEnable)
				{
					m_ButtonStart.isEnabled = isEnable;
					UIButtonColor.State state = UIButtonColor.State.Normal;
					if(!isEnable)
					{
						state = UIButtonColor.State.Disabled;
					}
					
					UIButtonColor[] colors = m_ButtonStart.GetComponentsInChildren<UIButtonColor>();
					foreach(UIButtonColor color in colors)
					{
						color.SetState(state, false);
					}
				}
				if(m_EffectStart.activeSelf != isEnable)
				{
					m_EffectStart.SetActive(isEnable);
				}
			}
		}
	}

	/// <summary>
	/// 裏画面時の更新
	/// </summary>
	public override void UpdateBackground()
	{
		// Background updates force the start button disabled and hide its effect; Update restores
		// both from the recipe state once the view updates normally again.
		base.UpdateBackground();

		// 「さっくん」ボタン制御
		if(m_ButtonStart != null && m_EffectStart != null)
		{
			if(m_ButtonStart.isEnabled == true)
			{
				m_ButtonStart.isEnabled = false;
				UIButtonColor.State state = UIButtonColor.State.Disabled;
				UIButtonColor[] colors = m_ButtonStart.GetComponentsInChildren<UIButtonColor>();
				foreach(UIButtonColor color in colors)
				{
					color.SetState(state, false);
				}
			}
			if(m_EffectStart.activeSelf == true)
			{
				m_EffectStart.SetActive(false);
			}
		}
	}

	/// <summary>
	/// アクティブになったら
	/// </summary>
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		// Clears the lock set by OnActiveDisable so main processing resumes.
		m_IsLock = false;

		// 値リストの初期化
		InitValueList();

		// 遷移先ビューを見て、このワークショップを管理しているView(prefab)を破棄して再生成するか
		NextSeqView view = (NextSeqView)valueList.GetFieldInt("nextSeqView");
		// STAGE_READY and FREERUN_READY replace this view via ClosePush with the stage or free-run
		// preparation view, after removing the request so it is handled once and deleting the
		// preview model.
		if(NextSeqView.STAGE_READY == view)
		{
			valueList.RemoveField("nextSeqView");

			DeleteChopperModel();

			// ステージ準備View
			viewController.ClosePush("homeStagePreparation", new appHomeStagePreparationView("homeStagePreparation"));

			// Viewの再生成した際にワークショップで作った武器が選択状態になるよう、
			// staticな値を保持しておきます。
			Common.Instance.valueList.SetField("nowRecipeId", m_NowRecipeId);
			// Together with nowRecipeId, this flag makes a rebuilt workshop reload icons and
			// recentre on the recipe just used.
			Common.Instance.valueList.SetField("isReloadIcon", true);
		}
		else if(NextSeqView.FREERUN_READY == view)
		{
			valueList.RemoveField("nextSeqView");

			DeleteChopperModel();

			// フリーラン準備View
			viewController.ClosePush("homeFreeRun", new appFreeMainView("homeFreeRun"));

			// Viewの再生成した際にワークショップで作った武器が選択状態になるよう、
			// staticな値を保持しておきます。
			Common.Instance.valueList.SetField("nowRecipeId", m_NowRecipeId);
			Common.Instance.valueList.SetField("isReloadIcon", true);
		}
		else
		{
			// On an ordinary return, a set "isReloadIcon" flag is consumed and m_IconReload makes
			// the next unlocked main frame go through iconLoad.
			bool isReload = Common.Instance.valueList.GetFieldBool("isReloadIcon");
			if(isReload == true)
			{
				Common.Instance.valueList.RemoveField("isReloadIcon");

				// アイコンの読み込み状態を更新
				m_IconReload = true;
			}
		}

		// チュートリアル
		if(m_IsPlayableTutorial == true)
		{
			// During the tutorial the home UI buttons are turned off on each activation, and the
			// step machine advances one step per activation as traced on m_TutorialStep.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);

			// ブレンド準備OKダイアログが終わってBLENDひるふれさせたら
			if(m_TutorialStep == TutorialStep.Wait)
			{
				// OK待ち
				m_TutorialState.RequestState("WaitOK");
				// ステップをインクリメント
				m_TutorialStep = TutorialStep.CreateWait;
			}
			// ブレンド完了時で作ったらできたてホヤホヤのAAを出す
			else if(m_TutorialStep == TutorialStep.CreateWait)
			{
				// ここで初期化処理を始めないと、
				// 初期化が終わるまでAAが表示されないので
				Panel_Initialize();

				// ステップをインクリメント
				m_TutorialStep = TutorialStep.Created;
			}
			else if(m_TutorialStep == TutorialStep.Created)
			{
				// 最後
				m_TutorialState.RequestState("sleep");
				// ステップをインクリメント
				m_TutorialStep = TutorialStep.Finish;
			}
		}
	}

	/// <summary>
	/// 非アクティブになったら
	/// </summary>
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		m_IsLock = true;
	}

	/// <summary>
	/// 「作る」ボタン
	/// </summary>
	private bool OnTouchBlending( sysEventController.Message msg )
	{
		// クリックしたら音
		AudioController.Play(GameDefines.SE_OK);

		// チュートリアル？
		if(true == m_IsPlayableTutorial)
		{
			// 「キッチン坊やが見てるぜ！」AAを消す
			if(null != TutorialCutinText.Instance)
			{
				// In the tutorial, pressing the start button hides the cut-in text and the
				// pointing hand over the gauge before the prep view opens.
				TutorialCutinText.Instance.Hide();
			}

			// カップゲージ上の指AA消去
			if(null != TutorialManager.Instance)
			{
				GameObject handGauge = TutorialManager.Instance.HandGauge;
				if(null != handGauge)
				{
					TutorialManager.Instance.SetActiveHand(handGauge, false);
				}
			}
		}

		// レシピ合成時に必要な情報をvalueListに登録
		string recipeId = m_NowRecipeId;
		// The prep view reads "targetRecipe"; nowRecipeId is also saved globally so the list
		// recentres on this recipe when the workshop is shown again.
		valueList.SetField("targetRecipe", recipeId);
		viewController.Push("workshopPrep", new appWorkshopPrepView("workshopPrep"));
		
		// Viewの再生成した際にワークショップで作った武器が選択状態になるよう、
		// staticな値を保持しておきます。
		Common.Instance.valueList.SetField("nowRecipeId", m_NowRecipeId);

		return false;
	}

	/// <summary>
	/// タブ
	/// </summary>
	private bool OnTouchTab( sysEventController.Message msg )
	{
		// msg.v_int carries the tab index, and touching the tab already shown does nothing. E.g.
		// on HAND (1), touching FACE (2) sets FACE, drops the saved recipe id, stores the current
		// state name in m_NextState and restarts the chain from tabRefresh, which ends by
		// returning to that state.
		if((int)m_CurrentTab != msg.v_int)
		{
			AudioController.Play(GameDefines.SE_OK);
			m_CurrentTab = (Tab)msg.v_int;

			// 更新が走った際にワークショップで作った武器が選択状態になるよう、
			// staticな値を破棄（カテゴリが違うので仕方なくここで破棄してます）
			Common.Instance.valueList.RemoveField("nowRecipeId");

			// アイコンの読み込み状態を更新
			m_NextState = m_State.GetCurrentStateName();
			// iconLoad is skipped here; the packs loaded earlier already cover all three
			// categories.
			m_State.RequestState("tabRefresh");
		}
		return false;
	}

	/// <summary>
	/// 探す
	/// </summary>
	private bool OnTouchFind( sysEventController.Message msg )
	{
		// SE
		AudioController.Play(GameDefines.SE_OK);

		// Viewの再生成した際にワークショップで作った武器が選択状態になるよう、
		// staticな値を保持しておきます。
		Common.Instance.valueList.SetField("nowRecipeId", m_NowRecipeId);

		// "targetItem" was put on the material button's message values in InitializeRecipes, and
		// the find view reads it from valueList.
		string itemId = msg.GetValueString("targetItem");
		valueList.SetField("targetItem", itemId);
		viewController.Push("workshopFind", new appWorkshopFindView("workshopFind"));

		return false;
	}

	//! @Override
	//! ステートが変化するときに実行されるコールバック関数
	//! @return none
	//! @param state 現在実行中の状態
	override protected void StateChange( sysStateMachine state )
	{
	}
	//! @Override
	//! ロード開始時
	//! @return non
	//! @param state 現在実行中の状態
	override protected void StateLoad_Begin( sysStateMachine state )
	{
		// prefabのみ直読み
		loader.RequestResource( "UFMain", "Prefabs/UI/Panel_UFMain.prefab", typeof(GameObject) );

		// パック
		List<string> itemEquipList = new List<string>();
		// Collects icon file names for the gain item of every owned recipe in all three categories
		// and for each of its materials; duplicates are kept, and only recipes with data
		// contribute.
		List<string> itemMatList = new List<string>();
		appUserParam.UserData.ItemCategory[] categoryArray = {
			appUserParam.UserData.ItemCategory.RECIPE_CLOTHES,
			appUserParam.UserData.ItemCategory.RECIPE_HAND,
			appUserParam.UserData.ItemCategory.RECIPE_FACE,
		};
		for(int i = 0; i < categoryArray.Length; i++)
		{
			int num = appUserParam.current.GetItemNum(categoryArray[i]);
			for(int n = 0; n < num; n++)
			{
				appUserParam.HaveItem item = appUserParam.current.GetItem(categoryArray[i], n);
				if(item != null)
				{
					appRecipeParam.RecipeData recipe = appRecipeParam.GetRecipeData(item.Id);
					if(recipe != null)
					{
						itemEquipList.Add(recipe.GainItem + ".png");

						// 素材情報
						{
							for(int m = 0; m < recipe.FlowMaterials.Count; m++)
							{
								appItemParam.ItemData itemData = appItemParam.GetItemMatData(recipe.FlowMaterials[m].Id);
								if(itemData != null)
								{
									itemMatList.Add(itemData.GetIconName() + ".png");
								}
							}
						}
					}
				}
			}
		}

		// Only the collected names are requested from each pack; StateLoad_Main waits until
		// neither request is busy.
		m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", itemEquipList.ToArray());
		m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", itemMatList.ToArray());
	}
	//! @Override
	//! ロード中
	//! @return non
	//! @param state 現在実行中の状態
	override protected void StateLoad_Main( sysStateMachine state )
	{
		// Waits for the prefab and both packs. m_NextState is set to "idle" so the list chain
		// started here ends in idle; listRefresh or gotoLastSelected then resets it to "main".
		if(loader.IsLoaded() == true &&
		   m_RequestPackEquip != null && !m_RequestPackEquip.isBusy &&
		   m_RequestPackItem != null && !m_RequestPackItem.isBusy)
		{
			m_NextState = "idle";
			state.RequestState("iconLoad");
		}
	}
	//! @Override
	//! ロード終了時
	//! @return non
	//! @param state 現在実行中の状態
	override protected void StateLoad_End( sysStateMachine state )
	{
		// The panel is built here, when load ends, so Panel_Initialize has run before iconLoad,
		// which needs the list and tab references.
		sysLoader.RequestInfo reqInfo = loader.GetRequestInfo( "UFMain" );
		if( reqInfo != null )
		{
			// パネルを生成
			UnityEngine.Object asset = reqInfo.asset as UnityEngine.Object;
			if( asset != null )
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if( m_ObjPanel != null )
				{
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;

					// 初期設定
					Panel_Initialize();
				}

				// The loader entry is removed once the asset has been instantiated.
				loader.RemoveRequestInfo( reqInfo );
			}
		}
	}

	/// <summary>
	/// パネルの初期化
	/// </summary>
	private void Panel_Initialize()
	{
		// Tween
		m_TweenList.Clear();
		// Group 0 tweens get 0.5 s added to their existing delay, are reset to their start and
		// disabled until StateOpen_Begin plays them; each call adds another 0.5 s.
		TweenPosition[] tweenPositions = m_ObjPanel.GetComponentsInChildren<TweenPosition>();
		if(tweenPositions != null)
		{
			foreach(TweenPosition tw in tweenPositions)
			{
				if(tw.tweenGroup == 0)
				{
					tw.delay = tw.delay + 0.5f;
					tw.ResetToBeginning();
					tw.enabled = false;
					m_TweenList.Add(tw);
				}
			}
		}

		// 製作物情報
		GameObject infoObj = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowLeft/Info_window/Label");
		if(infoObj != null)
		{
			m_LabelItemInfo = infoObj.GetComponent<UILabel>();
			if(m_LabelItemInfo != null)
			{
				// The info text starts empty and is filled by UpdateItemInfoWindow once a model
				// has loaded.
				m_LabelItemInfo.text = string.Empty;
			}
		}
		string warningPath = "Compounding/Anchor_Center/WindowRight/LabelWarning";
		GameObject warningObj = this.FindObject(m_ObjPanel, warningPath);
		if(warningObj != null)
		{
			m_LabelWarning = warningObj.GetComponent<UILabel>();
		}

		// チョッパーオブジェクト
		string path = "Compounding/Anchor_Center/WindowLeft/cho_000";
		// The model container; the empty-container check in StateMain_Main depends on this object.
		m_ChopperObj = this.FindObject(m_ObjPanel, path);

		// スクロール
		GameObject scrollObj = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/RecipeRoot/ScrollView");
		if(scrollObj != null)
		{
			m_PanelRecipeScrollView = scrollObj.GetComponent<UIPanel>();
		}
		
		GameObject scrollScriptObj = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/ScrollScript");
		if(scrollScriptObj != null)
		{
			m_ColliderScroll = scrollScriptObj.GetComponent<BoxCollider>();
		}

		// グリッド
		GameObject gridObj = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/RecipeRoot/ScrollView/Grid");
		if(gridObj != null)
		{
			m_GridRecipeRoot = gridObj.GetComponent<UIGrid>();
		}

		// 作るさっくんボタン
		GameObject btnStart = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/RecipeRoot/PanelButtonStart/ButtonStart");
		if(btnStart != null)
		{
			m_ButtonStart = btnStart.GetComponent<UIButton>();
			UIButtonViewMessage uiBtnMes = btnStart.GetComponent<UIButtonViewMessage>();
			if(uiBtnMes != null)
			{
				uiBtnMes.eventGroup = "view";
				// The part after "@" matches TouchEvent.BLENDING, which Initialize binds to
				// OnTouchBlending.
				uiBtnMes.eventType = "workshopMain@BLENDING";
			}
		}
		m_EffectStart = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/RecipeRoot/PanelButtonStart/Effect");

		// 矢印
		m_ArrowPrev = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/Button_arrow/Page_Previous");
		if(m_ArrowPrev != null)
		{
			m_ArrowPrevButton = m_ArrowPrev.GetComponent<UIButton>();
		}
		m_ArrowNext = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/Button_arrow/Page_Next");
		if(m_ArrowNext != null)
		{
			m_ArrowNextButton = m_ArrowNext.GetComponent<UIButton>();
		}

		// タブ
		this.SetViewButtonMessage(m_ObjPanel,"TAB","Compounding/Anchor_Center/WindowRight/ButtonTab");
		GameObject tabRootObj = this.FindObject(m_ObjPanel, "Compounding/Anchor_Center/WindowRight/ButtonTab");
		// Child index i becomes the Tab value, so the children must be ordered CLOTHES, HAND, FACE
		// to match the enum and TAB_MESSAGE_KEY.
		for(int i = 0; i < tabRootObj.transform.childCount; i++)
		{
			GameObject child = tabRootObj.transform.GetChild(i).gameObject;
			if(child != null)
			{
				TabButtonObject tab = new TabButtonObject((Tab)i, child);
				m_TabButtonList.Add(tab);
			}
		}

		// 初期タブ
		m_CurrentTab = GetLastSelectedTab();
	}

	//! ステート:アイコンロード 開始時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateIconLoad_Begin( sysStateMachine state )
	{
		// Hides the list and arrows and disables the tabs for the whole reload; listRefresh or
		// gotoLastSelected show the list again and tabRefresh re-enables the tabs.
		if(m_PanelRecipeScrollView != null)
		{
			m_PanelRecipeScrollView.alpha = 0;
		}
		if(m_ArrowPrev != null && m_ArrowPrev.activeSelf == true)
		{
			m_ArrowPrev.SetActive(false);
		}
		if(m_ArrowNext != null && m_ArrowNext.activeSelf == true)
		{
			m_ArrowNext.SetActive(false);
		}
		SetTabEnable(false);

		// The old packs are released before new ones are requested, and the name lists are rebuilt
		// from current ownership, so recipes gained since the last load also get icons.
		if(m_RequestPackEquip != null)
		{
			m_RequestPackEquip.Unload();
			m_RequestPackEquip = null;
		}
		if(m_RequestPackItem != null)
		{
			m_RequestPackItem.Unload();
			m_RequestPackItem = null;
		}

		// パック
		List<string> itemEquipList = new List<string>();
		List<string> itemMatList = new List<string>();
		appUserParam.UserData.ItemCategory[] categoryArray = {
			appUserParam.UserData.ItemCategory.RECIPE_CLOTHES,
			appUserParam.UserData.ItemCategory.RECIPE_HAND,
			appUserParam.UserData.ItemCategory.RECIPE_FACE,
		};
		for(int i = 0; i < categoryArray.Length; i++)
		{
			int num = appUserParam.current.GetItemNum(categoryArray[i]);
			for(int n = 0; n < num; n++)
			{
				appUserParam.HaveItem item = appUserParam.current.GetItem(categoryArray[i], n);
				if(item != null)
				{
					appRecipeParam.RecipeData recipe = appRecipeParam.GetRecipeData(item.Id);
					if(recipe != null)
					{
						itemEquipList.Add(recipe.GainItem + ".png");

						// 素材情報
						{
							for(int m = 0; m < recipe.FlowMaterials.Count; m++)
							{
								appItemParam.ItemData itemData = appItemParam.GetItemMatData(recipe.FlowMaterials[m].Id);
								if(itemData != null)
								{
									itemMatList.Add(itemData.GetIconName() + ".png");
								}
							}
						}
					}
				}
			}
		}

		m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", itemEquipList.ToArray());
		m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", itemMatList.ToArray());
	}
	//! ステート:アイコンロード 中
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateIconLoad_Main( sysStateMachine state )
	{
		// Moves on once both pack requests have finished.
		if(m_RequestPackEquip != null && !m_RequestPackEquip.isBusy &&
		   m_RequestPackItem != null && !m_RequestPackItem.isBusy)
		{
			state.RequestState("tabRefresh");
		}
	}
	//! ステート:アイコンロード 終了時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateIconLoad_End( sysStateMachine state )
	{
		// Clearing the flag on exit stops StateMain_Main from starting another iconLoad.
		m_IconReload = false;
	}

	//! ステート:タブ更新 開始時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateTabRefresh_Begin( sysStateMachine state )
	{
		// Tabs are enabled first, then each tab's graphics and badge are refreshed for the current
		// tab.
		SetTabEnable(true);
		TabRefresh();

		// ディレイ
		state.proc = 0;
	}
	//! ステート:タブ更新 中
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateTabRefresh_Main( sysStateMachine state )
	{
		// proc counts Main calls: the first call only moves it from 0 to 1, and the second sees 1
		// and moves on, giving the refreshed tabs one frame before the list rebuild.
		if(state.proc > 0)
		{
			state.RequestState("listInitialize");
		}
		state.proc++;
	}
	//! ステート:タブ更新 終了時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateTabRefresh_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// タブ更新
	/// </summary>
	private void TabRefresh()
	{
		// Exactly one tab, the one whose index equals m_CurrentTab, becomes active; the rest show
		// their non-active graphics.
		for(int i = 0; i < m_TabButtonList.Count; i++)
		{
			if((int)m_CurrentTab == i)
			{
				m_TabButtonList[i].Activate = true;
			}
			else
			{
				m_TabButtonList[i].Activate = false;
			}
		}
	}

	/// <summary>
	/// タブの有効化・無効化
	/// </summary>
	private void SetTabEnable(bool isEnable)
	{
		// Applies to every tab; disabling resets each button's colors to Disabled.
		for(int i = 0; i < m_TabButtonList.Count; i++)
		{
			m_TabButtonList[i].SetEnable(isEnable);
		}
	}

	//! ステート:一覧初期化 開始時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListInitialize_Begin( sysStateMachine state )
	{
		// The list, arrows and scroll collider are hidden or turned off before the rebuild so no
		// half-built list is seen or dragged.
		if(m_PanelRecipeScrollView != null)
		{
			m_PanelRecipeScrollView.alpha = 0;
		}
		if(m_ArrowPrev != null && m_ArrowPrev.activeSelf == true)
		{
			m_ArrowPrev.SetActive(false);
		}
		if(m_ArrowNext != null && m_ArrowNext.activeSelf == true)
		{
			m_ArrowNext.SetActive(false);
		}
		if(m_ColliderScroll != null)
		{
			m_ColliderScroll.enabled = false;
		}

		// Rebuilds all entries for the current tab in one call.
		InitializeRecipes(m_CurrentTab);

		// ディレイ
		state.proc = 0;
	}
	//! ステート:一覧初期化 中
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListInitialize_Main( sysStateMachine state )
	{
		// Waits one frame after the rebuild; Unity's Destroy takes effect at the end of the frame,
		// so the removed entries are gone from the grid before Reposition runs.
		if(state.proc > 0)
		{
			state.RequestState("listReposition");
		}
		state.proc++;
	}
	//! ステート:一覧初期化 終了時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListInitialize_End( sysStateMachine state )
	{
	}

	//! ステート:一覧再配置 開始時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListReposition_Begin( sysStateMachine state )
	{
		// ディレイ
		state.proc = 0;
	}
	//! ステート:一覧再配置 中
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListReposition_Main( sysStateMachine state )
	{
		// Another one-frame wait; Reposition runs in the End handler, when this state hands over
		// to listRefresh.
		if(state.proc > 0)
		{
			state.RequestState("listRefresh");
		}
		state.proc++;
	}
	//! ステート:一覧再配置 終了時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListReposition_End( sysStateMachine state )
	{
		// Lays out the grid children after the rebuilt entries exist and the removed ones are
		// gone.
		m_GridRecipeRoot.Reposition();
	}

	//! ステート:一覧更新 開始時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListRefresh_Begin( sysStateMachine state )
	{
		// Resets the frame counter used by StateListRefresh_Main.
		state.proc = 0;
	}
	//! ステート:一覧更新 中
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListRefresh_Main( sysStateMachine state )
	{
		// Outside the tutorial the list is auto-scrolled to the saved recipe by gotoLastSelected;
		// in the tutorial the list is unlocked and shown at once and the chain goes straight to
		// m_NextState.
		if(state.proc > 0)
		{
			// チュートリアル中はスクロールさせまへん
			if(false == m_IsPlayableTutorial)
			{
				state.RequestState("gotoLastSelected");
			}
			else
			{
				m_IsLock = false;
				state.RequestState(m_NextState);
				// m_NextState is reset to "main" after being used, so a later chain without an
				// explicit target returns to main.
				m_NextState = "main";

				if(m_PanelRecipeScrollView != null)
				{
					m_PanelRecipeScrollView.alpha = 1;
				}
				if(m_ArrowPrev != null && m_ArrowPrev.activeSelf == false)
				{
					m_ArrowPrev.SetActive(true);
				}
				if(m_ArrowNext != null && m_ArrowNext.activeSelf == false)
				{
					m_ArrowNext.SetActive(true);
				}
			}
		}
		state.proc++;
	}
	//! ステート:一覧更新 終了時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateListRefresh_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// レシピ情報の初期化
	/// </summary>
	private void InitializeRecipes(appUserParam.UserData.ItemCategory category)
	{
		// Builds one entry per owned recipe of the category; without the scroll panel or grid
		// nothing is built.
		if(m_PanelRecipeScrollView == null || m_GridRecipeRoot == null)
		{
			return;
		}

		// 元々あるオブジェクトの削除
		if(m_GridRecipeRoot.transform.childCount > 0)
		{
			// Child 0 is kept as the template and renamed "Info"; every other child, left from the
			// previous build, is destroyed.
			List<GameObject> objList = new List<GameObject>();
			for(int i = 0; i < m_GridRecipeRoot.transform.childCount; i++)
			{
				GameObject child = m_GridRecipeRoot.transform.GetChild(i).gameObject;
				if(i == 0)
				{
					m_RecipeInfoPrefab = child;
					m_RecipeInfoPrefab.name = "Info";
				}
				else
				{
					objList.Add(child);
				}
			}
			for(int i = 0; i < objList.Count; i++)
			{
				GameObject.Destroy(objList[i]);
			}
		}
		
		// レシピオブジェクトの初期化
		if(m_RecipeInfoPrefab == null)
		{
			return;
		}

		// The template is activated before use because the empty-category branch below may have
		// deactivated it on a previous build.
		m_RecipeInfoPrefab.SetActive(true);

		// The scroll panel's position, scale and clip offset are reset and its spring disabled, so
		// the rebuilt list starts from the origin before gotoLastSelected scrolls it.
		m_PanelRecipeScrollView.transform.localPosition = Vector3.zero;
		m_PanelRecipeScrollView.transform.localScale = Vector3.one;
		m_PanelRecipeScrollView.clipOffset = Vector2.zero;
		if(m_SpringPanelRecipeRoot == null)
		{
			m_SpringPanelRecipeRoot = m_PanelRecipeScrollView.GetComponent<SpringPanel>();
		}
		if(m_SpringPanelRecipeRoot != null)
		{
			m_SpringPanelRecipeRoot.enabled = false;
		}

		appRecipeParam.Category recipeCategory = appRecipeParam.Category.CLOTHES;
		// Maps the user item category to the recipe category used for recipe lookups below.
		switch(category)
		{
		case appUserParam.UserData.ItemCategory.RECIPE_CLOTHES:
			recipeCategory = appRecipeParam.Category.CLOTHES;
			break;
		case appUserParam.UserData.ItemCategory.RECIPE_HAND:
			recipeCategory = appRecipeParam.Category.HAND;
			break;
		case appUserParam.UserData.ItemCategory.RECIPE_FACE:
			recipeCategory = appRecipeParam.Category.FACE;
			break;
		}
		// The user's candy amount, compared with each recipe's FlowCandy for the coloured label.
		int haveSp = appUserParam.current.MoneyCandy;

		// このタブが所持レシピ0個なら、警告を出して何も表示しない
		int recipeCount = appUserParam.current.GetItemNum(category);
		// With no owned recipes in this category, the template is hidden and a warning shown with
		// "<name>" replaced by the tab name; e.g. an empty HAND tab inserts the "hand" item
		// category text.
		if(recipeCount <= 0)
		{
			if(m_RecipeInfoPrefab.gameObject.activeSelf == true)
			{
				m_RecipeInfoPrefab.gameObject.SetActive(false);
			}

			if(m_LabelWarning != null)
			{
				string catName = TAB_MESSAGE_KEY[(int)m_CurrentTab];
				string tabName = string.Empty;
				appMessageParam.MessageArray array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");
				if(array != null)
				{
					tabName = array.GetString("ItemCategory", catName);
				}

				array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
				if(array != null)
				{
					m_LabelWarning.text = array.GetString("Main", "warning");
					m_LabelWarning.text = m_LabelWarning.text.Replace("<name>", tabName);
				}

				if(m_LabelWarning.gameObject.activeSelf == false)
				{
					m_LabelWarning.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			if(m_LabelWarning != null && m_LabelWarning.gameObject.activeSelf == true)
			{
				m_LabelWarning.gameObject.SetActive(false);
			}

			// Recipes whose data is not found in this category are skipped.
			for(int i = 0; i < recipeCount; i++)
			{
				appUserParam.HaveItem haveItem = appUserParam.current.GetItem(category, i);
				appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(recipeCategory, haveItem.Id);
				if(recipeData == null)
				{
					continue;
				}
				appEquipmentDB.EquipDefaultData gainItem = appEquipmentDB.GetEquipData(recipeData.GainItem);

				// リスト構築

				// 初回はprefabを流用する
				GameObject recipe = m_RecipeInfoPrefab;
				// Entry 0 is the template itself, and later entries are cloned from it after it
				// was filled, so every field of a clone is overwritten again below, including the
				// empty material slots.
				if(i > 0)
				{
					recipe = OP13Util.InstantiateUIObject(m_RecipeInfoPrefab);
				}
				// The "RecipeInfo(id)" name is parsed back in StateMain_Main to find the centred
				// recipe and searched in GotoLastSelectedRecipe.
				recipe.name = "RecipeInfo(" + recipeData.GetId() + ")";
				recipe.transform.parent = m_GridRecipeRoot.transform;
				recipe.transform.localPosition = Vector3.zero;
				recipe.transform.localScale = Vector3.one;

				// アイコン
				Transform iconObj = recipe.transform.Find("Item/Icon");
				if(iconObj != null)
				{
					UITexture tex = iconObj.GetComponent<UITexture>();
					// The icon is set only once the Equip pack has finished loading; otherwise the
					// texture is left as it was.
					if(tex != null && gainItem != null && m_RequestPackEquip != null && !m_RequestPackEquip.isBusy)
					{
						sysResources.PackObject po = m_RequestPackEquip.LoadPackObject(gainItem.GetId() + ".png", typeof(Texture2D));
						if(po != null)
						{
							tex.mainTexture = po.texture;
						}
					}
				}

				// 名前
				UILabel labelNameObj = null;
				GameObject nameObj = this.FindObject(recipe, "Item/Label");
				if(nameObj != null)
				{
					labelNameObj = nameObj.GetComponent<UILabel>();
					if(labelNameObj != null)
					{
						labelNameObj.text = recipeData.GetName();
					}
				}

				// ここ経験値初期化
				{
					// An owned equipment item shows its own dress level; otherwise the gauge shows
					// 0 progress against the level 1 TotalXP, and is hidden if that level data
					// does not exist.
					GameObject gaugeObj = this.FindObject(recipe, "Item/Gauge");
					if(gaugeObj != null)
					{
						appUserParam.HaveEquipItem equipItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, gainItem.GetId()) as appUserParam.HaveEquipItem;
						if(equipItem != null)
						{
							gaugeObj.SetActive(true);

							this.SetDressLevelSlider(gaugeObj, equipItem);
						}
						else
						{
							appEquipmentDB.EquipLevelInfo levelInfo = appEquipmentDB.GetEquipDressingBonusLevelInfo(appUserParam.DRESSING_TABLE_KEY, 1);
							if(levelInfo != null)
							{
								gaugeObj.SetActive(true);

								this.SetDressLevelSlider(gaugeObj, 0, 0, (long)levelInfo.TotalXP, false);
							}
							else
							{
								gaugeObj.SetActive(false);
							}
						}
					}
				}

				// 素材情報
				for(int m = 0; m < 3; m++)
				{
					// All three slots are processed every time; slots beyond the recipe's material
					// count get an empty id and are hidden and cleared. E.g. a recipe with two
					// materials hides Item0003.
					string itemId = string.Empty;
					int needNum = 0;
					if(m < recipeData.FlowMaterials.Count)
					{
						itemId = recipeData.FlowMaterials[m].Id;
						needNum = recipeData.FlowMaterials[m].Num;
					}
					bool isEmpty = string.IsNullOrEmpty(itemId);

					// オブジェクト
					GameObject materialObj = this.FindObject(recipe, "Material/Item" + (m + 1).ToString("0000"));
					UITexture materialIconObj = null;
					UISprite materialFrameObj = null;
					UILabel materialNameObj = null;
					UILabel materialNumObj = null;
					UIButton materialButtonObj = null;
					if(materialObj != null)
					{
						GameObject iconObj2 = this.FindObject(materialObj, "Item/Icon");
						if(iconObj2 != null)
						{
							materialIconObj = iconObj2.GetComponent<UITexture>();
						}
						GameObject itemFrameObj = this.FindObject(materialObj, "Item/Item_frame");
						if(itemFrameObj != null)
						{
							materialFrameObj = itemFrameObj.GetComponent<UISprite>();
						}
						GameObject nameObj2 = this.FindObject(materialObj, "Item/Name");
						if(nameObj2 != null)
						{
							materialNameObj = nameObj2.GetComponent<UILabel>();
						}
						GameObject numObj = this.FindObject(materialObj, "Item/Num");
						if(numObj != null)
						{
							materialNumObj = numObj.GetComponent<UILabel>();
						}
						GameObject buttonObj = this.FindObject(materialObj, "Button");
						if(buttonObj != null)
						{
							materialButtonObj = buttonObj.GetComponent<UIButton>();
						}
					}

					// 指定素材が指定無しなら
					if(isEmpty == true)
					{
						// The slot is hidden and its icon, frame, texts and search button cleared,
						// since a cloned entry may carry values from entry 0.
						if(materialObj != null && materialObj.activeSelf == true)
						{
							materialObj.SetActive(false);
						}

						// オブジェクトクリア
						if(materialIconObj != null && materialIconObj.alpha != 0)
						{
							materialIconObj.alpha = 0;
						}
						if(materialFrameObj != null && materialFrameObj.alpha != 0)
						{
							materialFrameObj.alpha = 0;
						}
						if(materialNameObj != null && materialNameObj.text != string.Empty)
						{
							materialNameObj.text = string.Empty;
						}
						if(materialNumObj != null && materialNumObj.text != string.Empty)
						{
							materialNumObj.text = string.Empty;
						}
						if(materialButtonObj != null && materialButtonObj.isEnabled == true)
						{
							materialButtonObj.isEnabled = false;
						}
					}
					// 素材がセットされてるなら
					else
					{
						// オブジェクトセット
						if(materialObj != null && materialObj.activeSelf == false)
						{
							materialObj.SetActive(true);
						}

						// 素材情報を拾ってくる
						appItemParam.ItemData materialParam = appItemParam.GetItemMatData(itemId);
						if(materialParam != null)
						{
							// 所持素材数を拾ってくる
							int num = 0;
							// The owned count comes from the user's MAT items and stays 0 when the
							// material is not owned.
							appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.MAT, itemId);
							if(item != null)
							{
								num = (int)item.Num;
							}

							// 素材オブジェクトを色々セット↓

							// アイコン
							if(materialIconObj != null && m_RequestPackItem != null && !m_RequestPackItem.isBusy)
							{
								sysResources.PackObject po = m_RequestPackItem.LoadPackObject(materialParam.GetIconName() + ".png", typeof(Texture2D));
								if(po != null)
								{
									materialIconObj.alpha = 1;
									materialIconObj.mainTexture = po.texture;
								}
							}

							// 枠
							if(materialFrameObj != null)
							{
								materialFrameObj.alpha = 1;

								// フレーム色
								switch(materialParam.GetRarity())
								{
								// The frame sprite follows the material rarity: SR and R get their
								// own frames and every other rarity uses the N frame.
								case appItemParam.ItemData.Rarity.SUPERRARE:
									materialFrameObj.spriteName = "Item_Frame_SR";
									break;
								case appItemParam.ItemData.Rarity.RARE:
									materialFrameObj.spriteName = "Item_Frame_R";
									break;
								default:
									materialFrameObj.spriteName = "Item_Frame_N";
									break;
								}
							}

							// 名前
							if(materialNameObj != null)
							{
								materialNameObj.text = materialParam.GetName();
							}

							// 所持数、必要数
							if(materialNumObj != null)
							{
								// NGUI colour tags: the owned count is white and the needed count
								// turns red when short. E.g. owning 2 of 5 gives
								// "[ffffff]2/[ff0000]5".
								string numColor = "[ffffff]";
								if(needNum > num)
								{
									numColor = "[ff0000]";
								}
								materialNumObj.text = "[ffffff]" + num + "/" + numColor + needNum;
							}

							// 検索ボタン
							if(materialButtonObj != null)
							{
								// Re-enabling also resets the colors of all UIButtonColor
								// children, inactive ones included, to Normal.
								if(materialButtonObj.isEnabled == false)
								{
									materialButtonObj.isEnabled = true;
									UIButtonColor.State state = UIButtonColor.State.Normal;
									UIButtonColor[] colors = materialButtonObj.GetComponentsInChildren<UIButtonColor>(true);
									foreach(UIButtonColor color in colors)
									{
										color.SetState(state, false);
									}
								}
								UIButtonViewMessage btnMsg = materialButtonObj.GetComponent<UIButtonViewMessage>();
								if(btnMsg != null)
								{
									btnMsg.eventGroup = "view";
									btnMsg.eventType = "workshopMain@FIND";
									// The material id travels on the button message and reaches
									// OnTouchFind as "targetItem".
									btnMsg.values.SetField("targetItem", itemId);
								}
							}
						}
					}
				} // 素材情報

				// ブレンド情報
				
				// サラダ油
				GameObject haveObj = this.FindObject(recipe, "Apple/LabelNum");
				if(haveObj != null)
				{
					UILabel label = haveObj.GetComponent<UILabel>();
					if(label != null)
					{
						// Same format as the material counts; e.g. 100 candy against a FlowCandy
						// of 150 gives "[ffffff]100/[ff0000]150".
						string colorString = "[ffffff]";
						if(recipeData.FlowCandy > haveSp)
						{
							colorString = "[ff0000]";
						}
						label.text = "[ffffff]" + haveSp + "/" + colorString + recipeData.FlowCandy;
					}
				}

				// 成功率
				GameObject rateObj = this.FindObject(recipe, "Rate");
				if(rateObj != null)
				{
					UILabel label = rateObj.GetComponent<UILabel>();
					if(label != null)
					{
						appMessageParam.MessageArray array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
						if(array != null)
						{
							label.text = array.GetString("Main", "probability");
							// The localized text is a format string taking the rate truncated to
							// an integer, e.g. 75.9 becomes 75; the literal fallback is used only
							// when the message array is not found.
							label.text = string.Format(label.text, (int)recipeData.Rate);
						}
						else
						{
							label.text = "成功率" + ((int)recipeData.Rate) + "%";
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// タブに合わせて一覧を構築
	/// </summary>
	private void InitializeRecipes(Tab tab)
	{
		// Maps each tab to its recipe item category and builds that list.
		switch(tab)
		{
		case Tab.CLOTHES:
			InitializeRecipes(appUserParam.UserData.ItemCategory.RECIPE_CLOTHES);
			break;
		case Tab.HAND:
			InitializeRecipes(appUserParam.UserData.ItemCategory.RECIPE_HAND);
			break;
		case Tab.FACE:
			InitializeRecipes(appUserParam.UserData.ItemCategory.RECIPE_FACE);
			break;
		}
	}

	/// <summary>
	/// 最後に選んでいたタブを取得
	/// </summary>
	private Tab GetLastSelectedTab()
	{
		// Returns the category tab of the globally saved recipe; with no saved id, unknown recipe
		// data or another category, m_CurrentTab is kept.
		string recipeId = Common.Instance.valueList.GetFieldString("nowRecipeId");
		if(!string.IsNullOrEmpty(recipeId))
		{
			appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(recipeId);
			if(recipeData != null)
			{
				switch(recipeData.Category)
				{
				case appRecipeParam.Category.CLOTHES:
					return Tab.CLOTHES;
				case appRecipeParam.Category.HAND:
					return Tab.HAND;
				case appRecipeParam.Category.FACE:
					return Tab.FACE;
				}
			}
		}

		return m_CurrentTab;
	}

	//! ステート:最後に選んでいたレシピへ移動 開始時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateGotoLastSelected_Begin( sysStateMachine state )
	{
		// CenterOnChild is fetched once, and the spring strength it has at that moment becomes the
		// value restored after each boosted scroll.
		if(m_CenterOnChild == null && m_GridRecipeRoot != null)
		{
			m_CenterOnChild = m_GridRecipeRoot.GetComponent<UICenterOnChild>();
			m_DefaultStrength = m_CenterOnChild.springStrength;
		}

		// Either starts a centring scroll or finishes the chain at once; gotoLastSelected's Main
		// does nothing while the scroll runs.
		GotoLastSelectedRecipe();
	}
	//! ステート:最後に選んでいたレシピへ移動 中
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateGotoLastSelected_Main( sysStateMachine state )
	{
	}
	//! ステート:最後に選んでいたレシピへ移動 終了時
	//! @return non
	//! @param state 現在実行中の状態
	protected void StateGotoLastSelected_End( sysStateMachine state )
	{
		// Runs when the state is left; with a single entry there is nothing to scroll, so the
		// collider stays off.
		if(m_ColliderScroll != null && m_CenterOnChild != null && m_CenterOnChild.transform.childCount > 1)
		{
			m_ColliderScroll.enabled = true;
		}
	}

	/// <summary>
	/// 最後に選んでいたレシピまで自動スクロール
	/// </summary>
	private void GotoLastSelectedRecipe()
	{
		// isEnd stays true when no id is saved, the centring component is absent or no entry
		// matches, and in that case the list is shown and the chain ends immediately.
		bool isEnd = true;
		string recipeId = Common.Instance.valueList.GetFieldString("nowRecipeId");
		if(!string.IsNullOrEmpty(recipeId) && m_CenterOnChild != null)
		{
			for(int i = 0; i < m_CenterOnChild.transform.childCount; i++)
			{
				Transform child = m_CenterOnChild.transform.GetChild(i);
				// Matches by substring after dropping the last two characters of the saved id, so
				// entries whose ids differ only in those characters also match, and the first
				// match in child order wins. E.g. a saved "abc_01" searches for "abc_" in names
				// like "RecipeInfo(abc_02)".
				if(child.gameObject.name.Contains(recipeId.Substring(0, recipeId.Length - 2)))
				{
					// 移動が運悪くちょっとしか動かないとそのまま戻れないので、
					// 普段はそんなに早くならないバネ係数を強引に倍化して移動完了を促す
					m_CenterOnChild.springStrength = m_DefaultStrength * 50f;
					// The callback acts only while the state is still gotoLastSelected, so a
					// finish that arrives after the state has moved on changes nothing; otherwise
					// it shows the list and arrows, restores the spring, unlocks and requests
					// m_NextState.
					m_CenterOnChild.onFinished = delegate()
					{
						if(m_State.GetCurrentStateName() == "gotoLastSelected")
						{
							if(m_PanelRecipeScrollView != null)
							{
								m_PanelRecipeScrollView.alpha = 1;
							}

							if(m_ArrowPrev != null && m_ArrowPrev.activeSelf == false)
							{
								m_ArrowPrev.SetActive(true);
							}
							if(m_ArrowNext != null && m_ArrowNext.activeSelf == false)
							{
								m_ArrowNext.SetActive(true);
							}

							m_CenterOnChild.springStrength = m_DefaultStrength;
							m_IsLock = false;
							m_State.RequestState(m_NextState);
							m_NextState = "main";
						}
					};

					// Starting the centring move ends the search; the chain continues only when
					// onFinished fires.
					m_CenterOnChild.CenterOn(child);
					isEnd = false;
					break;
				}
			}
		}

		// The non-scrolling path does the same work as onFinished: unlock, move to m_NextState,
		// reset it to main, and show the list and arrows.
		if(isEnd == true)
		{
			m_IsLock = false;
			m_State.RequestState(m_NextState);
			m_NextState = "main";

			if(m_PanelRecipeScrollView != null)
			{
				m_PanelRecipeScrollView.alpha = 1;
			}

			if(m_ArrowPrev != null && m_ArrowPrev.activeSelf == false)
			{
				m_ArrowPrev.SetActive(true);
			}
			if(m_ArrowNext != null && m_ArrowNext.activeSelf == false)
			{
				m_ArrowNext.SetActive(true);
			}
		}
	}

	/// <summary>
	/// ステート:モデル読み込み 開始
	/// </summary>
	/// <param name="state">ステートマシン</param>
	private void StateModelLoad_Begin(sysStateMachine state)
	{
		// With no centred recipe nothing is requested, and the state waits only for what the
		// loader already holds.
		if(!string.IsNullOrEmpty(m_NowRecipeId))
		{
			appRecipeParam.RecipeData recipe = appRecipeParam.GetRecipeData(m_NowRecipeId);
			// A null recipe, when the id is unknown, makes ReqLoadEquip load the currently
			// equipped parts unchanged.
			ReqLoadEquip(recipe);
		}
	}
	/// <summary>
	/// ステート:モデル読み込み 更新
	/// </summary>
	/// <param name="state">ステートマシン</param>
	private void StateModelLoad_Main(sysStateMachine state)
	{
		// Returns to main once every pending loader request has finished, which runs the End
		// handler below.
		if(loader.IsLoaded() == true)
		{
			state.RequestState("main");
		}
	}
	/// <summary>
	/// ステート:モデル読み込み 終わり
	/// </summary>
	/// <param name="state">ステートマシン</param>
	private void StateModelLoad_End(sysStateMachine state)
	{
		// 以前の服の角度保存しておく
		Vector3 preAngle = new Vector3(0f, 150f, 0f);
		// A new model faces (0, 150, 0); a model that already exists hands its rotation on, so the
		// preview keeps its angle when the recipe changes.
		if(m_ChopperModel != null)
		{
			preAngle = m_ChopperModel.transform.localEulerAngles;
		}
		// Delete→Create
		DeleteChopperModel();
		// The old model is deleted before the new one is created from the prefabs just loaded.
		CreateChopperModel(preAngle);

		if(m_IsPlayableTutorial)
		{
			// チュートリアルの状態によって何かの処理
			{
				// In the tutorial, the first model load shows the "Text1" messages and advances to
				// Wait; a load in the Created step shows the "Text2" message.
				if(TutorialStep.First == m_TutorialStep)
				{
					// 「武器を作りましょう」を出し、OKキー押されるのを待つ
					m_TutorialStep = TutorialStep.Wait;
					m_TutorialState.RequestState("Text1");
				}
				else if(TutorialStep.Created == m_TutorialStep)
				{
					// 「できたてホヤホヤ～」を出してクリック待ちへ
					m_TutorialState.RequestState("Text2");
				}
			}
		}

		// アイテムのインフォウインドウを更新
		UpdateItemInfoWindow();
	}

	//! @Override
	//! ステート:開く
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		// BGMを鳴らす
		if(false == AudioController.IsPlaying("bgm13"))
		{
			// The music is started only if "bgm13" is not already playing, so returning from a
			// pushed view does not restart it.
			AudioController.PlayMusic("bgm13");
		}

		// Plays the group 0 tweens that Panel_Initialize held at their start.
		if(m_TweenList.Count > 0)
		{
			for(int i = 0; i < m_TweenList.Count; i++)
			{
				m_TweenList[i].PlayForward();
			}
		}
	}
	//! @Override
	//! ステート: 開く
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// すぐ次のステートへ飛ぶ
		state.RequestState( "main" );
	}
	//! @Override
	//! ステート: 開く
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateOpen_End( sysStateMachine state )
	{
		// 開き終わり
		m_OpenEnd = true;

		// The panel is shown when opening ends, and hidden again in StateClose_End.
		if(m_ObjPanel != null && m_ObjPanel.activeSelf == false)
		{
			m_ObjPanel.SetActive(true);
		}

		// 起動ダイアログ
		if(!m_IsPlayableTutorial)
		{
			// Outside the tutorial at most one tips dialog is pushed per open: the first condition
			// that holds pushes its tips and returns.
			if (HomeManager.Instance.ShouldStart_DialogTutorial6) {
				// Clears the debug flag as well, since the same dialog can be started from the
				// debug UI.
				DebugOption.Instance.DialogTutorial_6 = false; // デバッグ用にUIから起動できるのでやっておく
				viewController.Push("tips", new appTipsView("tips", 20)); //初めての服作りTips
				return;
			}
			
			if (HomeManager.Instance.ShouldStart_DialogTutorial23) {
				DebugOption.Instance.DialogTutorial_23 = false; // デバッグ用にUIから起動できるのでやっておく
				viewController.Push("tips", new appTipsView("tips", 21)); //高度な服作りTips
				return;
			}
		}
	}
	
	//! @Override
	//! ステート: 閉じる
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateClose_Begin( sysStateMachine state )
	{
		// Saves the centred recipe globally when closing, so a later workshop opens on it.
		Common.Instance.valueList.SetField("nowRecipeId", m_NowRecipeId);
	}
	//! @Override
	//! ステート: 閉じる
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateClose_Main( sysStateMachine state )
	{
		// Requests idle once state.time reaches OUT_ANM_TIME, letting the close animation run
		// first.
		float time = state.time;
		float rate = time / sysViewBase.OUT_ANM_TIME;
		if( rate >= 1.0f )
		{
			rate = 1.0f;
			// 終わり
			state.RequestState( "idle" );
		}

	}
	//! @Override
	//! ステート: 閉じる
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateClose_End( sysStateMachine state )
	{
		// Hides the panel once closing is complete, before flagging m_CloseEnd.
		if(m_ObjPanel != null && m_ObjPanel.activeSelf == true)
		{
			m_ObjPanel.SetActive(false);
		}

		m_CloseEnd = true;
	}

	//! @Override
	//! ステート: メイン
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateMain_Begin( sysStateMachine state )
	{
		// 入力有効
		OnInputEnable();
	}
	//! @Override
	//! ステート: メイン
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateMain_Main( sysStateMachine state )
	{
		// チュートリアルのステートマシーン実行
		if(true == m_IsPlayableTutorial)
		{
			// The tutorial machine only advances while the view is in main.
			m_TutorialState.Update();
		}

		// Icon reload takes priority over the lock: it sets main as the return state, starts
		// iconLoad and locks until the chain finishes.
		if(m_IconReload == true)
		{
			m_NextState = "main";
			m_State.RequestState("iconLoad");
			m_IsLock = true;
			return;
		}
		else if(m_IsLock == true)
		{
			return;
		}
		
		// 現在指定しているレシピ名を更新
		if(m_PanelRecipeScrollView != null)
		{
			// Picks the child whose localPosition.x is nearest to minus the panel's x. E.g. panel
			// x -300 with children at 0, 300 and 600 gives distances 300, 0 and 300, so the second
			// child wins; on equal distances the earlier child is kept.
			Vector3 pos = m_PanelRecipeScrollView.transform.localPosition;
			float x = pos.x;
			float ref_x = 99999;
			string recipeInfoName = string.Empty;
			if(m_GridRecipeRoot.transform.childCount > 0)
			{
				foreach( Transform child in m_GridRecipeRoot.transform )
				{
					float ref_now = Mathf.Abs(x + child.transform.localPosition.x);
					if(ref_now < ref_x)
					{
						ref_x = ref_now;
						recipeInfoName = child.gameObject.name;
					}
				}

				if(!string.IsNullOrEmpty(recipeInfoName))
				{
					// Stripping "RecipeInfo(" and ")" leaves the recipe id; a name without that
					// pattern, such as the template named "Info", comes through unchanged.
					recipeInfoName = recipeInfoName.Replace("RecipeInfo(", string.Empty);
					recipeInfoName = recipeInfoName.Replace(")", string.Empty);
				}
				m_NowRecipeId = recipeInfoName;
			}
			else
			{
				m_NowRecipeId = string.Empty;
			}
		}

		// チョッパーモデルロード
		if(m_ChopperObj != null && m_ChopperObj.transform.childCount == 0)
		{
			// An empty model container, for example after a recipe change deleted the model, sends
			// the view to modelLoad, which returns to main when loading is done.
			m_State.RequestState("modelLoad");
		}

		// カレントレシピ違うなら前回のフレームのと同じか判断
		if(m_PreRecipeId != m_NowRecipeId)
		{
			// The model is deleted on the frame the centred recipe changes, and the
			// empty-container check above then starts a model load on a following main frame.
			m_PreRecipeId = m_NowRecipeId;

			// チョッパー削除
			DeleteChopperModel();
		}
	}
	//! @Override
	//! ステート: メイン
	//! @return non
	//! @param state 現在実行中の状態
	protected override void StateMain_End( sysStateMachine state )
	{
		// 次のステートへ行くため、入力無効
		OnInputDisable();
	}

	/// <summary>
	/// チョッパーモデル生成
	/// </summary>
	private void CreateChopperModel(Vector3 preAngle)
	{
		// Without a container nothing is created and m_ChopperModel keeps its previous value.
		if(m_ChopperObj == null)
		{
			return;
		}

		// Fills the four prefab fields through ref parameters before the model is assembled from
		// them under the container.
		this.SetChopperModelPrefab(ref m_BodyModel, ref m_HandModel_R, ref m_HandModel_L, ref m_FaceModel);
		m_ChopperModel = this.CreateChopperClosetModel(m_ChopperObj.transform, Vector3.zero, Vector3.one, m_BodyModel, m_HandModel_R, m_HandModel_L, m_FaceModel);
		if(m_ChopperModel != null)
		{
			m_ChopperModel.transform.localEulerAngles = preAngle;
		}
	}

	/// <summary>
	/// パーツのロード
	/// </summary>
	/// <param name="recipe">レシピの情報</param>
	private void ReqLoadEquip(appRecipeParam.RecipeData recipe)
	{
		appEquipmentDB.EquipDefaultData equip;
		// Starts from the user's equipped body, hand and face ids; the recipe's gain item replaces
		// only the slot of its category, e.g. a HAND item replaces handId alone.
		string bodyId = appUserParam.current.GetUseEquip_BodyID();	// 体ID
		string handId = appUserParam.current.GetUseEquip_HandID();	// 手ID
		string faceId = appUserParam.current.GetUseEquip_FaceID();	// 顔ID
		
		// 指定レシピから着せ替え情報に反映
		if(recipe != null)
		{
			equip = appEquipmentDB.GetEquipData(recipe.GainItem);

			if(equip != null)
			{
				switch(equip.Category)
				{
				case appEquipmentDB.EquipCategory.BODY:
					bodyId = recipe.GainItem;
					break;
				case appEquipmentDB.EquipCategory.HAND:
					handId = recipe.GainItem;
					break;
				case appEquipmentDB.EquipCategory.FACE:
					faceId = recipe.GainItem;
					break;
				}
			}
		}
		
		// 呼ぶ
		this.RequestChopperModelLoad("Prefabs/3DModel/", bodyId, handId, faceId);
	}

	/// <summary>
	/// チョッパー削除
	/// </summary>
	/// 出来たレシピに切り替えた時など
	public void DeleteChopperModel()
	{
		// Removes every child of the model container, which makes StateMain_Main request a model
		// load again.
		this.DeleteAllChild(m_ChopperObj);
	}

	/// <summary>
	/// アイテムのインフォウインドウを更新
	/// </summary>
	private void UpdateItemInfoWindow()
	{
		// Does nothing until Panel_Initialize has found the info label.
		if(m_LabelItemInfo == null)
		{
			return;
		}

		// 選択しているレシピのゲインアイテム
		appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(m_NowRecipeId);
		if(recipeData == null)
		{
			// With no recipe data for the centred id, a fixed "info00" message is shown instead of
			// effects.
			m_LabelItemInfo.text = sysViewBaseExtention.GetUIMessageFromMessageParam( this, "Panel_Workshop", "Label", "info00" );
			return;
		}
		string itemId = recipeData.GainItem;
		var effectMap = new Dictionary<string, EquipEffect>();

		// 既に作っているアイテムならレベルAAA表示
		appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData( itemId );
		List<appEquipmentDB.EquipEffect> effectList = null;
		// Effects are read at level 1 for an item not owned yet, and at level Rank + 1 for an
		// owned one.
		appUserParam.HaveEquipItem equipItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, itemId) as appUserParam.HaveEquipItem; // 所持アイテムからアイテム取ってくる
		if( equipItem == null )
		{
			effectList = appEquipmentDB.GetEquipLevelEffectList(itemId, 1);
		}
		else
		{
			effectList = appEquipmentDB.GetEquipLevelEffectList(itemId, (int)equipItem.Rank + 1);
		}

		// エフェクトパラメーターなしID指定ならば空にする。[rock]が絡んでくるやつとか
		if( effectList == null )
		{
			// An item without an effect list shows an empty info window.
			m_LabelItemInfo.text = string.Empty;
			return;
		}

		// レベルテーブルによる補正
		for(int i = 0; i < effectList.Count; i++)
		{
			EquipEffect equipEffect = null;
			if(effectMap.ContainsKey(effectList[i].Effect + effectList[i].Target))
			{
				equipEffect = effectMap[effectList[i].Effect + effectList[i].Target];
				equipEffect.EffectValue += effectList[i].EffectShowValue;
			}
			else
			{
				equipEffect = new EquipEffect();
				equipEffect.Type = effectList[i].Effect;
				equipEffect.EffectName = equipData.GetEffectName( i );
				equipEffect.EffectValue = effectList[i].EffectShowValue;
				equipEffect.EffectUnit = equipData.GetEffectUnit( i );
			}
			effectMap[effectList[i].Effect + effectList[i].Target] = equipEffect;
		}
		// 追加効果
		List<appEquipmentDB.EquipEffect> additionalEffectList = appEquipmentDB.GetEquipLevelEffectList(itemId, appEquipmentDB.AdditionalEffKey);
		if(additionalEffectList != null)
		{
			for(int i = 0; i < additionalEffectList.Count; i++)
			{
				var effect = new EquipEffect();
				effect.Type = additionalEffectList[i].Effect;
				effect.EffectName = equipData.GetAdditonalEffectName(i);
				effect.EffectUnit = equipData.GetAdditonalEffectUnit(i);
				if(effectMap.ContainsKey(effect.EffectName + additionalEffectList[i].Target))
				{
					effect = effectMap[effect.EffectName + additionalEffectList[i].Target];
					effect.EffectValue += additionalEffectList[i].EffectShowValue;
				}
				else
				{
					effect.EffectValue = additionalEffectList[i].EffectShowValue;
				}
				effectMap[effect.EffectName + additionalEffectList[i].Target] = effect;
			}
		}

		// インフォウインドウの更新
		string infoText = string.Empty;
		List<string> infoListNormal = new List<string>();
		List<string> infoListNegative = new List<string>();
		foreach(string effectKey in effectMap.Keys)
		{
			var equipEffect = effectMap[effectKey];

			// Redness is decided from the signed value, before the sign is removed for display.
			bool isNegative = equipEffect.isNegative();
			string effectText = string.Empty;
			// A negative value is shown as a positive number with "+" in the name replaced by "-".
			// E.g. name "ATK+" with value -2.5 becomes "ATK-" followed by 2.5.
			if(equipEffect.EffectValue < 0)
			{
				equipEffect.EffectName = equipEffect.EffectName.Replace("+", "-");
				equipEffect.EffectValue = Mathf.Abs(equipEffect.EffectValue);
			}
			if(isNegative == true)
			{
				effectText = "[ff0000]";
			}

			// LongAttackInvincible lines show only their name, without a value or unit.
			if(appEquipmentDB.EffectTypeTable[equipEffect.Type] == appEquipmentDB.EffectType.LongAttackInvincible)
			{
				effectText += equipEffect.EffectName + "\n";
			}
			else
			{
				// "0.##" keeps at most two decimals and drops trailing zeros, e.g. 2 shows "2" and
				// 1.256 shows "1.26".
				effectText += equipEffect.EffectName + " " + equipEffect.EffectValue.ToString("0.##") + equipEffect.EffectUnit + "\n";
			}

			if(isNegative == true)
			{
				// "[-]" ends the NGUI colour opened with "[ff0000]", and red lines are collected
				// separately.
				effectText += "[-]";
				infoListNegative.Add(effectText);
			}
			else
			{
				infoListNormal.Add(effectText);
			}
		}

		// 表示文字列に登録
		foreach(string text in infoListNormal)
		{
			// Normal lines come first, then the slot release line if the item has one, then the
			// red lines.
			infoText += text;
		}
		if(equipData.SlotRelease == true)
		{
			string testString = this.GetUIMessageFromMessageParam("Common", "Label", "slotrelease");
			infoText += testString + "\n";
		}
		for(int i = 0; i < infoListNegative.Count; i++)
		{
			string text = infoListNegative[i];

			// 一番最後ならそこにある改行を消しておく
			if(i + 1 == infoListNegative.Count)
			{
				// Only the final red line loses its newline; when there are no red lines the text
				// keeps the trailing newline of the last normal line.
				text = text.Replace("\n", string.Empty);
			}

			infoText += text;
		}

		// 表示
		m_LabelItemInfo.text = infoText;
	}

	/// <summary>
	/// -------------------------------------------------------------------- //
	/// チュートリアルのテキスト表示状態
	/// -------------------------------------------------------------------- //
	/// </summary>
	/// <param name="state">ステートマシン</param>
	private void TutorialStateText_Begin(sysStateMachine state)
	{
		// 操作不可
		{
			// Disables every button in the panel, inactive ones included, and the start button's
			// collider while the three tutorial messages are shown.
			UIButton[] btns = m_ObjPanel.transform.GetComponentsInChildren<UIButton>(true);
			foreach(UIButton btn in btns)
			{
				btn.isEnabled = false;
			}
			if(null != m_ButtonStart)
			{
				m_ButtonStart.collider.enabled = false;
			}
		}

		// 表示
		appTutorialMessageView.InitParam param = new appTutorialMessageView.InitParam();
		param.arrayKey	= "Panel_Tutorial01";
		param.setKey	= "Message";
		param.fields	= new string[]{ "info23", "info24", "info25" };
		// The pushed message view waits for the player; this machine stays in Text1 until
		// OnActiveEnable requests WaitOK.
		viewController.Push( "tutorialMessage", new appTutorialMessageView( "tutorialMessage", param ) );
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateText_Main(sysStateMachine state)
	{
		// 何もしなくてtutorialMessageが待ってくれます
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateText_End(sysStateMachine state)
	{
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// チュートリアルのOK待ち状態
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateWaitOK_Begin(sysStateMachine state)
	{
		// 操作不可
		{
			// All buttons are disabled again, but the start button's collider is turned on; Update
			// then re-evaluates the start button in main, so it is the only button that can become
			// usable.
			UIButton[] btns = m_ObjPanel.transform.GetComponentsInChildren<UIButton>(true);
			foreach(UIButton btn in btns)
			{
				btn.isEnabled = false;
			}
			if(null != m_ButtonStart)
			{
				m_ButtonStart.collider.enabled = true;
			}
		}

		// 下の「作る!」を指す指AA点滅
		if(null != TutorialManager.Instance)
		{
			GameObject handGauge = TutorialManager.Instance.HandGauge;
			if(null != handGauge)
			{
				// Shows the pointing hand over the gauge; OnTouchBlending hides it when the start
				// button is pressed.
				TutorialManager.Instance.SetActiveHand(handGauge, true);
			}
		}
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateWaitOK_Main(sysStateMachine state)
	{
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateWaitOK_End(sysStateMachine state)
	{
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// チュートリアルの作った直後のテキスト表示状態
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateCreatedText_Begin(sysStateMachine state)
	{
		// 表示
		appTutorialMessageView.InitParam param = new appTutorialMessageView.InitParam();
		// Pushes the single message shown right after the item is created, in the Created step.
		param.arrayKey	= "Panel_Tutorial01";
		param.setKey	= "Message";
		param.fields	= new string[]{ "info27" };
		viewController.Push( "tutorialMessage", new appTutorialMessageView( "tutorialMessage", param ) );
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateCreatedText_Main(sysStateMachine state)
	{
		// 何もしなくてtutorialMessageが待ってくれます
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateCreatedText_End(sysStateMachine state)
	{
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// チュートリアルの最終状態
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateSleep_Begin(sysStateMachine state)
	{
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateSleep_Main(sysStateMachine state)
	{
		// クリックを受け取ったら次へ行く
		if(Input.GetMouseButtonDown(0))
		{
			// A left click, or half of TUTORIAL_AUTO_DO_NEXT_SECONDS spent in this state, moves on
			// to finish.
			state.RequestState("finish");
		}
		// 自動終了時間の半分になったら、もう「できたてほやほや」ダイアログは出ないだろうから
		// 次の状態にイクゾー
		else if(state.time > GameDefines.Instance.TUTORIAL_AUTO_DO_NEXT_SECONDS * 0.5f)
		{
			state.RequestState("finish");
		}
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateSleep_End(sysStateMachine state)
	{
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateFinish_Begin(sysStateMachine state)
	{
		// Ends the tutorial by stopping all audio and loading the "Home" scene asynchronously.
		AudioController.StopAll();
		ManagerBase.current.LoadLevelAsync( "Home" );
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateFinish_Main(sysStateMachine state)
	{
	}
	/// <summary>
	/// -------------------------------------------------------------------- //
	/// </summary>
	private void TutorialStateFinish_End(sysStateMachine state)
	{
	}
}
