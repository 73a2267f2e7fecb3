/*
 * Shows a carousel of areas and a row of up to seven stage buttons for the selected area, and
 * moves a character icon to the stage the player taps before pushing the preparation view.
 * Initialize limits the saved selection and the player's progress to existing areas and stages,
 * and keeps the selection from running ahead of progress. The inherited state machine then runs
 * connect (with an optional open-area request), load (panel prefab, area image pack and an inner
 * item-icon state machine), open, an animationCheck/NewPlaceReleace loop for unlock effects, and
 * finally main. StageInitialize rebuilds the stage buttons whenever the area changes. Area ids are
 * numeric strings stepped by 100000 and stage ids are "st" plus two digits. The
 * Common.Instance.valueList fields openAnimAreaId and openAnimStageId mark an unlock animation
 * that is still pending.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Uses inherited members (m_State, touchEvent, loader, viewController, m_Active) and overrides the
/// inherited Begin/Main/End state hooks.
/// </summary>
public class appHomeStageSelectView : appViewBase
{
	/// <summary>
	/// タッチイベント
	/// </summary>
	private enum TouchEvent
	{
		/// <summary>
		/// 戻る
		/// </summary>
		RETURN,		
		/// <summary>
		/// エリア選択　前へボタン
		/// </summary>
		PREVAREA,		
		/// <summary>
		/// エリア選択　次へボタン
		/// </summary>
		NEXTAREA,		
		/// <summary>
		/// ステージ選択
		/// </summary>
		STAGESELECT,
		
		/// <summary>
		/// 招待ボタン
		/// </summary>
		INVITE,
		
		/// <summary>
		/// イベント数
		/// </summary>
		MAX
	}

	/// <summary>
	/// ステージ選択時の動作
	/// </summary>
	private enum SelectPhase
	{
		/// <summary>
		/// Idle accepts area and stage input; IconMove waits for the icon glide to end; GoStage
		/// lasts one main-state frame and pushes the preparation view.
		/// </summary>
		Idle = 0,
		IconMove,
		GoStage,
	}


	//////////////////////////////////////////////////
	// areaUI操作用の変数
	//////////////////////////////////////////////////
#region

	// エリア情報UI格納クラス
	private class AreaUIObjectInfo
	{
		/// <summary>
		/// Filled once per area in StateLoad_End and added to m_AreaUIObjectInfoList in area order;
		/// fields stay null when the matching child object or component is missing.
		/// </summary>
		public UILabel LabelAreaName = null;
		public UILabel LabelAreaDesc = null;
		public UITexture TextureAreaImage = null;
		public TweenAlpha LockedObjectMask = null;
		public Animation LockedObjectAnimation = null;
		public UILabel LockedObjectLabelInfo = null;
		public appStageParam.AreaData AreaData = null;
		/// <summary>
		/// Null for the first area, because StateLoad_End chains each area to the one before it.
		/// </summary>
		public appStageParam.AreaData PreAreaData = null; 	// 前のエリア情報
	}
	private class ItemIcon
	{
		/// <summary>
		/// Id is the icon name without ".png"; texture stays null until StateIconSet_Main loads it,
		/// and stays null if that load is skipped.
		/// </summary>
		public string Id;
		public Texture texture;
	}
	//ステージアイテム格納クラス
	private class StageItem
	{
		/// <summary>
		/// One entry per area, in appStageParam area order, holding the st01 drop icons for the
		/// three rarities.
		/// </summary>
		public ItemIcon Normal;
		public ItemIcon Rare;
		public ItemIcon SRare;
		
		public StageItem()
		{
			Normal = new ItemIcon();
			Rare = new ItemIcon();
			SRare = new ItemIcon();
		}
	}	

	// エリア情報
	private List<AreaUIObjectInfo> m_AreaUIObjectInfoList = new List<AreaUIObjectInfo>();

#endregion

	/// <summary>
	/// Instance of Panel_Stage created in StateLoad_End and destroyed in Release; nearly every
	/// object lookup below is made relative to it.
	/// </summary>
	[SerializeField]
	// 基準点（パネル）
	private GameObject m_ObjPanel;

	/// <summary>
	/// The area and stage currently selected on screen.
	/// </summary>
	private appStageParam.AreaData m_AreaData;
	private appStageParam.StageData m_StageData;

	/// <summary>
	/// The player's progress position, read from IslandLastAreaId/IslandLastStageId; the selection
	/// is never allowed past it.
	/// </summary>
	private appStageParam.AreaData m_LastAreaData;
	private appStageParam.StageData m_LastStageData;

	// データ取得用
	private string m_AreaId = string.Empty;
	/// <summary>
	/// Stage ids have the form "st" plus two digits, as parsed by StageIdToInt.
	/// </summary>
	private string m_StageId = string.Empty;
	private string m_LastAreaId = string.Empty;
	private string m_LastStageId = string.Empty;

	/// <summary>
	/// Area and stage where the character icon rests; updated when a glide finishes or when a
	/// pending unlock is consumed.
	/// </summary>
	private string m_ChopperAreaId = string.Empty;
	private string m_ChopperStageId = string.Empty;

	// Newオブジェクト
	private GameObject m_NewLabelObj = null;

	// エリア切り替え矢印
	private GameObject m_ArrowAreaPrev = null;
	/// <summary>
	/// Shown or hidden each frame by UpdateOnGridForArrow, and forced hidden during open, unlock
	/// and icon-move phases.
	/// </summary>
	private GameObject m_ArrowAreaNext = null;

	// スクロールビュー
	private UIScrollView m_AreaScrollView = null;
	// グリッド
	private UIGrid m_AreaItemGrid = null;
	// チョッパー
	private GameObject m_CharaIcon = null;
	//ステージアイテム格納
	private List<StageItem> m_StageItemList = new List<StageItem>();
	
	// ステージ選択演出
	private SelectPhase m_StageSelectPhase = SelectPhase.Idle;
	
	// ステージアイテムオブジェクト
	private GameObject m_StageItemPrefab = null;

	// requeset
	private sysResources.RequestInfo m_RequiestImages = null;

	// region init -------------------------------------
	private bool m_PlayAreaReleace = false;
	/// <summary>
	/// m_PlayAreaReleace is set in StateLoad_End and m_PlayStageReleace in StageInitialize; both
	/// are cleared in StateNewPlaceReleace_End.
	/// </summary>
	private bool m_PlayStageReleace = false;

	/// <summary>
	/// The lockedContents object of the area being unlocked.
	/// </summary>
	private GameObject m_AreaReleaceEffObj = null;
	/// <summary>
	/// Release effect that StageInitialize reparents onto the stage button being unlocked.
	/// </summary>
	private GameObject m_StageReleaceEffObj = null;
	/// <summary>
	/// The stage button whose unlock animation is pending.
	/// </summary>
	private GameObject m_NewStageObj = null;

	/// <summary>
	/// BGM volume saved before the unlock animation drops it to 20%; restored one second after that
	/// state ends.
	/// </summary>
	private float m_PreVolume = 0;

	// TutorialDialog
	private sysViewBase m_TutorialDialogView = null;
	/// <summary>
	/// Keeps this view instance from pushing more than one tips dialog.
	/// </summary>
	private bool m_TransDialogOpened = false;
	// endregion init ----------------------------------

	// ItemIcon
	private sysResources.RequestInfo ItemIconReq = null;
	/// <summary>
	/// Index into m_ItemloadFile of the next icon to copy; TryCount counts frames spent on that
	/// index.
	/// </summary>
	private int ItemIconIndex = 0;
	private int TryCount;
	private string[] m_ItemloadFile;
	/// <summary>
	/// Inner state machine that loads item icons, stepped from StateLoad_Main.
	/// </summary>
	private sysStateMachine m_ItemIconState = new sysStateMachine();

	/// <summary>
	/// True from a stage tap until ChopperIconUpdate finds the icon at its target.
	/// </summary>
	private bool m_IsIconMove = false;

	// Constructor -------------------------------------
	public appHomeStageSelectView(string id) : base(id)
	{
	}


	// 初期化
	public override void Initialize(sysViewController controller)
	{
		// Ids are reset to null so the emptiness checks below start from scratch on each
		// Initialize.
		m_StageSelectPhase = SelectPhase.Idle;

		m_AreaId = null;
		m_StageId = null;
		m_LastAreaId = null;
		m_LastStageId = null;

		// エリアを取得
		// 前回選択していた場所を取る
		m_AreaId = appUserParam.current.IslandLastSelectAreaId;
		// GetAreaData returns null for an unknown id, and the block below then picks a
		// replacement.
		m_AreaData = appStageParam.GetAreaData(m_AreaId);
		if( m_AreaData == null )
		{
			// A saved id at or above the last area's id, for example 900000 against a last area of
			// 800000, snaps to the last area and its last stage. Anything lower, including -1 for
			// an unparsable id, falls back to the first area.
			int areaId = this.AreaIdToInt(m_AreaId);
			// 一番大きいエリアIDか調べる
			appStageParam.AreaData lastArea = appStageParam.GetAreaData(appStageParam.GetAreaDataNum()-1);
			string lastAreaId = lastArea.GetId();
			int lastAreaIdInt = this.AreaIdToInt(lastAreaId);
			if( areaId >= lastAreaIdInt )
			{
				// 一番大きいエリアが選択されている場合、プレイで一番大きいエリアを取る
				m_AreaId = lastAreaId;

				// また、一緒にステージの初期化を行う
				m_StageData  = lastArea.GetStageData(lastArea.GetStageNum()-1);
				// Setting m_StageId here makes the stage-recovery block below skip, because the
				// stage is already chosen.
				m_StageId = m_StageData.GetId();

				// ステージIDを保存しておく
				appUserParam.current.IslandLastSelectStageId = m_StageId;
			}
			else
			{
				// それ以外は最初のエリアを送る
				m_AreaId = "100000";
			}
			m_AreaData = appStageParam.GetAreaData(m_AreaId);
		}
		// エリアIDを保存しておく
		appUserParam.current.IslandLastSelectAreaId = m_AreaId;

		// 前回選択していたステージを取る
		if(string.IsNullOrEmpty(m_StageId) == true)
		{
			// The stage is recovered the same way: ids at or past the area's last stage snap to
			// it, others fall back to st01.
			m_StageId = appUserParam.current.IslandLastSelectStageId;
			m_StageData = m_AreaData.GetStageData(m_StageId);
			if( m_StageData == null )
			{
				// For example "st12" becomes 12; an empty or malformed id becomes -1 and so takes
				// the st01 branch.
				int stageId = this.StageIdToInt(m_StageId);
				// 一番大きいエリアのステージを超えていないか調べる
				appStageParam.StageData lastStage = m_AreaData.GetStageData(m_AreaData.GetStageNum()-1);
				string lastStageId = lastStage.GetId();
				int lastStageIdInt = this.StageIdToInt(lastStageId);
				if( stageId >= lastStageIdInt )
				{
					// 一番大きいステージが選択されている場合、プレイで一番大きいステージを取る
					m_StageId = lastStageId;
				}
				else
				{
					// それ以外は最初のステージを送る
					m_StageId = "st01";
				}
			}
			// ステージIDを保存しておく
			appUserParam.current.IslandLastSelectStageId = m_StageId;
		}
		// Looked up again because m_StageId may have changed in the blocks above.
		m_StageData = m_AreaData.GetStageData(m_StageId);

		// プレイヤーが現在どこのエリアのどのステージにいるか取る
		m_LastAreaId = appUserParam.current.IslandLastAreaId;
		// The progress position is clamped by the same rules; m_LastStageId is preset only when
		// the area snaps to the last one.
		m_LastAreaData = appStageParam.GetAreaData(m_LastAreaId);
		if( m_LastAreaData == null )
		{
			// The player's own position is clamped by the same rule as the selection.
			int areaId = this.AreaIdToInt(m_LastAreaId);
			// 一番大きいエリアIDか調べる
			appStageParam.AreaData lastArea = appStageParam.GetAreaData(appStageParam.GetAreaDataNum()-1);
			string lastAreaId = lastArea.GetId();
			int lastAreaIdInt = this.AreaIdToInt(lastAreaId);
			if( areaId >= lastAreaIdInt )
			{
				// 一番大きいエリアが選択されている場合、プレイで一番大きいエリアを取る
				m_LastAreaId = lastAreaId;
				// また、一緒にステージの初期化を行う
				appStageParam.StageData lastStage  = lastArea.GetStageData(lastArea.GetStageNum()-1);
				m_LastStageId = lastStage.GetId();
			}
			else
			{
				// それ以外は最初のエリアを送る
				m_LastAreaId = "100000";
			}
			m_LastAreaData = appStageParam.GetAreaData(m_LastAreaId);
		}
		// m_LastStageId was nulled at the top, so this block runs unless the last-area snap
		// already set it.
		if(string.IsNullOrEmpty(m_LastStageId) == true)
		{
			m_LastStageId = appUserParam.current.IslandLastStageId;
			m_LastStageData = m_LastAreaData.GetStageData(m_LastStageId);
			if( m_LastStageData == null )
			{
				int stageId = this.StageIdToInt(m_LastStageId);
				// 一番大きいエリアのステージを超えていないか調べる
				appStageParam.StageData lastStage = m_LastAreaData.GetStageData(m_LastAreaData.GetStageNum()-1);
				string lastStageId = lastStage.GetId();
				int lastStageIdInt = this.StageIdToInt(lastStageId);
				if( stageId >= lastStageIdInt )
				{
					// 一番大きいステージが選択されている場合、プレイで一番大きいステージを取る
					m_LastStageId = lastStageId;
				}
				else
				{
					// それ以外は最初のステージを送る
					m_LastStageId = "st01";
				}
			}
		}
		// Looked up again after any replacement of the id.
		m_LastStageData = m_LastAreaData.GetStageData(m_LastStageId);

		// int型に変更
		int selectAreaIndex = this.AreaIdToInt(m_AreaId);
		int selectStageIndex = this.StageIdToInt(m_StageId);
		int lastAreaIndex = this.AreaIdToInt(m_LastAreaId);
		int lastStageIndex = this.StageIdToInt(m_LastStageId);

		// 現在選択しているエリアが、プレイヤーが現在いるエリアよりも先にある場合は
		if( selectAreaIndex > lastAreaIndex )
		{
			m_AreaId = m_LastAreaId;
			m_StageId = m_LastStageId;

			m_AreaData	= m_LastAreaData;
			m_StageData	= m_LastStageData;

			appUserParam.current.IslandLastSelectAreaId = m_AreaId;
			appUserParam.current.IslandLastSelectStageId = m_StageId;
		}
		// 現在選択しているエリアが、プレイヤーが現在いるエリアの場合
		// 現在選択しているステージが、プレイヤーが現在いるステージよりも先にある場合は
		else if( selectAreaIndex == lastAreaIndex && selectStageIndex > lastStageIndex )
		{
			m_StageId = m_LastStageId;
			m_StageData	= m_LastStageData;

			appUserParam.current.IslandLastSelectStageId = m_StageId;
		}

		// Persists every id adjustment made above before the view starts.
		appUserParam.current.SaveUserData();

		// Base initialization runs only after the ids are settled and saved.
		base.Initialize(controller);

		// ステートの設定
		m_State.AddState("animationCheck", new sysStateMachine.StateMethod(StateAnimationCheck_Begin), new sysStateMachine.StateMethod(StateAnimationCheck_Main), new sysStateMachine.StateMethod(StateAnimationCheck_End));
		m_State.AddState("NewPlaceReleace", new sysStateMachine.StateMethod(StateNewPlaceReleace_Begin), new sysStateMachine.StateMethod(StateNewPlaceReleace_Main), new sysStateMachine.StateMethod(StateNewPlaceReleace_End));

		// イベントのセット
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.RETURN, new sysEventController.EventProcess(this.OnTouchReturn));
		touchEvent.SetProcess(0, TouchEvent.PREVAREA, new sysEventController.EventProcess(this.OnTouchPrevArea));
		touchEvent.SetProcess(0, TouchEvent.NEXTAREA, new sysEventController.EventProcess(this.OnTouchNextArea));
		touchEvent.SetProcess(0, TouchEvent.STAGESELECT, new sysEventController.EventProcess(this.OnTouchStageSelect));
		touchEvent.SetProcess(0, TouchEvent.INVITE, new sysEventController.EventProcess(this.OnTouchInviteButton));
	}

	/// <summary>
	/// Called from StateLoad_End once the panel exists; returns early when the prefab failed to
	/// load.
	/// </summary>
	void InitializePanel()
	{
		if(m_ObjPanel == null)
		{
			return;
		}

		// 一回ここで設定
		string selectAreaId = appUserParam.current.IslandLastSelectAreaId;
		// If progress sits in a different area than the selection and its stage has not been
		// checked as opened, the carousel starts on the progress area so the unlock is visible.
		if( m_LastAreaId != appUserParam.current.IslandLastSelectAreaId )
		{
			if(appUserParam.current.GetCheckedOpenStage(m_LastAreaId, m_LastStageId) == false)
			{
				selectAreaId = m_LastAreaId;
			}
		}
		
		// The icon starts at the saved selection rather than at selectAreaId.
		m_ChopperAreaId = appUserParam.current.IslandLastSelectAreaId;
		m_ChopperStageId = appUserParam.current.IslandLastSelectStageId;
		
		#region Clear画像の置き換え
		// Clones the Label_Clear template under the Active child of each of the seven stage
		// buttons, then hides the template.
		GameObject Label_Clear = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/Label_Clear");
		if(Label_Clear != null)
		{
			GameObject StageItemList = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/StageIcon");
			if(StageItemList != null)
			{
				for(int i =0; i< 7; i++)
				{
					GameObject item = sysViewBaseExtention.FindObject(this, StageItemList, "button_item_" + (i +1).ToString("00"));
					if(item != null)
					{
						GameObject Active = sysViewBaseExtention.FindObject(this,item,"Active");
						
						if(Active != null)
						{
							GameObject obj = OP13Util.InstantiateUIObject(Label_Clear);
							obj.transform.parent = Active.transform;
							obj.transform.localPosition = Vector3.zero;
							obj.transform.localScale = Vector3.one;
						}
					}
				}
			}
			Label_Clear.SetActive(false);
		}
		#endregion Clear画像の置き換え

		// OnSelectAreaItem sets the area and builds the stage buttons; ReposGridArea(true) then
		// snaps the carousel to that area without animation.
		this.OnSelectAreaItem(selectAreaId);

		this.ReposGridArea(true);
	}

	/// <summary>
	/// Unloads the area image pack and destroys the panel before the base release.
	/// </summary>
	public override void Release()
	{
		if(m_RequiestImages != null)
		{
			m_RequiestImages.Unload();
		}

		if( m_ObjPanel != null )
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		base.Release();
	}

	public override void Update()
	{
		// Frame work, including the icon glide, is skipped while the view is inactive.
		if( m_Active == false )
		{
			return;
		}

		base.Update();

		if( m_AreaItemGrid != null
			&& m_ArrowAreaPrev != null
			&& m_ArrowAreaNext != null
			)
		{
			// Toggles the area arrows according to the carousel's horizontal scroll position.
			sysViewBaseExtention.UpdateOnGridForArrow(this, m_AreaItemGrid, m_ArrowAreaPrev, m_ArrowAreaNext, UIScrollView.Movement.Horizontal);
		}

		// Advances the icon glide one step each frame.
		this.ChopperIconUpdate();
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	public override void OnActiveEnable() {
		base.OnActiveEnable();
		
		#region Tutotial Dialog
		// チュートリアルダイアログ表示
		if(HomeManager.Instance.ShouldStart_DialogTutorial30)
		{
			// Ⅺ章スタートのメッセージ表示
			if (m_TransDialogOpened == false)
			{
				m_TransDialogOpened = true;
				DebugOption.Instance.DialogTutorial_30 = false;
				m_TutorialDialogView = new appTipsView("tips", 33);
				viewController.Push("tips", m_TutorialDialogView);
			}
		}
		else if(HomeManager.Instance.ShouldStart_DialogTutorial9)
		{
			if (m_TransDialogOpened == false)
			{
				m_TransDialogOpened = true;
				DebugOption.Instance.DialogTutorial_9 = false;
				m_TutorialDialogView = new appTipsView("tips", 26);
				viewController.Push("tips", m_TutorialDialogView);
			}
		}
		#endregion Tutotial Dialog
		
		//メインステートならボタン無効化解除
		if(m_StageSelectPhase == SelectPhase.Idle && m_ObjPanel != null)
		{
			UIPanel mpanel = m_ObjPanel.GetComponent<UIPanel>();
			if(mpanel != null)
			{
				mpanel.alpha = 1;
			}
			if(m_ObjPanel != null)
			{
				foreach(Transform grid in m_ObjPanel.transform)
				{
					UIButton[] ibs = grid.GetComponentsInChildren<UIButton>(true);
					foreach(UIButton ib in ibs)
					{
						ib.isEnabled = true;
					}
					UIButtonColor[] cols = grid.GetComponentsInChildren<UIButtonColor>(true);
					foreach(UIButtonColor col in cols)
					{
						col.enabled = true;
					}
				}
			}
			
		}
	}

	// エリア選択時
	void OnSelectAreaItem(GameObject obj)
	{
		// Also the UICenterOnChild onCenter callback, so swiping the carousel lands here; input is
		// ignored while a stage pick is in progress.
		if( m_StageSelectPhase != SelectPhase.Idle )
		{
			return;
		}

		if( obj == null )
		{
			return;
		}

		// Takes the id between the parentheses of a name built in StateLoad_End, so
		// "IslandItem(200000)" gives "200000".
		int startIndex = obj.name.IndexOf("(") + "(".Length;
		int endIndex = obj.name.IndexOf(")");
		string id = obj.name.Substring(startIndex, (endIndex - startIndex));

		m_AreaId = id;
		m_AreaData = appStageParam.GetAreaData(m_AreaId);

		// A -1 from the parsers means an invalid id, which is replaced by the first area or by
		// st01.
		int lastAreaIndex = this.AreaIdToInt(m_LastAreaId);
		if( lastAreaIndex == -1 )
		{
			m_LastAreaId = "100000";
			lastAreaIndex = 100000;
		}
		int areaIndex = this.AreaIdToInt(m_AreaId);
		if( areaIndex == -1 )
		{
			m_AreaId = "100000";
			areaIndex = 100000;
		}


		int lastStageIndex = this.StageIdToInt(m_LastStageId);
		if( lastStageIndex == -1 )
		{
			m_LastStageId = "st01";
			lastStageIndex = 1;
		}
		int stageIndex = this.StageIdToInt(m_StageId);
		if( stageIndex == -1 )
		{
			m_StageId = "st01";
			stageIndex = 1;
		}

		// 最後のステージIDを格納しておく
		// 前のエリアの場合は、あるエリアのステージ数を取得する
		// 現在のエリアの場合は、現在選択しているエリアのステージ数を取得する
		int lastStageId = lastStageIndex;
		if( areaIndex < lastAreaIndex )
		{
			lastStageId = m_AreaData.GetStageNum();
		}

		// 前回選択のエリアを超えていた場合は、エリアを超えていないステージ数から最後のステージを選ぶ
		if( areaIndex <= lastAreaIndex && stageIndex > lastStageId )
		{
			stageIndex = lastStageId;
		}


		// Rebuilds the id, for example 4 becomes "st04".
		string stageId = "st" + stageIndex.ToString("00");
		if( m_StageId != stageId )
		{
			m_StageId = stageId;
		}

		// Rebuilds the stage buttons for the new area.
		this.StageInitialize();
	}

	// エリア選択時
	void OnSelectAreaItem(string areaId)
	{
		// Finds the carousel item by the name given in StateLoad_End; if it is missing, the area
		// is not changed but the grid still recenters.
		string path = "Anchor_Center/IslandsList/ScrollView/Grid/IslandItem(" + areaId + ")";
		GameObject obj = sysViewBaseExtention.FindObject(this, m_ObjPanel, path);
		if( obj != null )
		{
			this.OnSelectAreaItem(obj);
		}

		// Without a reset, ReposGridArea animates the carousel to m_AreaId.
		this.ReposGridArea();
	}

	/// <summary>
	/// タッチイベント : 前へボタン
	/// </summary>
	private bool OnTouchPrevArea(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);

		// Area ids step by 100000, so 300000 becomes 200000, clamped to the first area's id; an
		// invalid id (-1) does nothing beyond the sound.
		int areaIndex = this.AreaIdToInt(m_AreaId);
		if( areaIndex > 0)
		{
			areaIndex = areaIndex - 100000;
			
			appStageParam.AreaData firstArea = appStageParam.GetAreaData(0);
			int firstAreaIndex = this.AreaIdToInt(firstArea.GetId());
			if( areaIndex < firstAreaIndex )
			{
				areaIndex = firstAreaIndex;
			}

			this.OnSelectAreaItem(areaIndex.ToString());
		}
		return false;
	}
	
	/// <summary>
	/// タッチイベント : 次へボタン
	/// </summary>
	private bool OnTouchNextArea(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);

		// 200000 becomes 300000, clamped to the last area's id; recentering then fires onCenter,
		// which updates the selection.
		int areaIndex = this.AreaIdToInt(m_AreaId);
		if( areaIndex > 0)
		{
			areaIndex = areaIndex + 100000;

			appStageParam.AreaData lastArea = appStageParam.GetAreaData(appStageParam.GetAreaDataNum()-1);
			int lastAreaIndex = this.AreaIdToInt(lastArea.GetId());
			if( areaIndex > lastAreaIndex )
			{
				areaIndex = lastAreaIndex;
			}

			this.OnSelectAreaItem(areaIndex.ToString());
		}
		return false;
	}

	/// <summary>
	/// タッチイベント : ステージ選択
	/// </summary>
	private bool OnTouchStageSelect(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		
		// msg.v_int is the zero-based button index set in StageInitialize, so index 3 selects
		// "st04".
		string stageId = "st" + ((int)msg.v_int + 1).ToString("00");
		m_StageId = stageId;

		string basename = "Anchor_Center/StageList/StageIcon/button_item_";

		GameObject obj = sysViewBaseExtention.FindObject(this, m_ObjPanel, basename + ((int)msg.v_int + 1).ToString("00"));

		// When the button is found, the phase moves to IconMove and the icon starts gliding toward
		// it with input locked; StateMain_Main pushes the preparation view after the glide.
		if(obj != null)
		{
			m_StageSelectPhase = SelectPhase.IconMove;
			this.ChopperIconSetDistItem(obj,true);
		}

		// Only saves the selection; the preparation view itself is pushed in the GoStage phase.
		this.GoToPreparation();

		return false;
	}
	
	/// <summary>
	/// タッチイベント : 招待リクエスト送信
	/// </summary>
	private bool OnTouchInviteButton(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		// Pushes the request view for the invite button that StateLoad_End enables on area items.
		viewController.Push("FBappRequest", new appFBSendAppRequestView("FBappRequest", true));
		
		return false;
	}
	
	// ================================================== state

	// 状態の変更
	protected override void StateChange(sysStateMachine state)
	{
		// Empty override, so any state change behavior of the base class is not used by this view.
		return;
	}

	// 接続
	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// Same condition as in InitializePanel: an unlocked progress area that has not yet been
		// checked sends an open-area request before loading.
		if( m_LastAreaId != appUserParam.current.IslandLastSelectAreaId )
		{
			if(appUserParam.current.GetCheckedOpenStage(m_LastAreaId, m_LastStageId) == false)
			{
				this.ConnectAPIOpenArea();
				return;
			}
		}

		state.RequestState("load");
	}
	protected void ConnectAPIOpenArea()
	{
		// Both the error and the success callback continue to load, so a failed request never
		// blocks the view.
		appNetElm_OpenArea element = new appNetElm_OpenArea(m_LastAreaId);
		element.OnError = (appNetworkElement elm) =>
		{
			this.state.RequestState("load");
			return;
		};
		element.OnSuccess = (appNetworkElement elm) =>
		{
			this.state.RequestState("load");
			return;
		};
		appNetwork.instance.RequestAdd(element);
	}
	
	protected override void StateConnect_Main(sysStateMachine state)
	{
	}
	
	protected override void StateConnect_End(sysStateMachine state)
	{
	}

	// ロード
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// ホームのボタンを消す
		if( HomeManager.Instance != null )
		{
			// Home buttons stay hidden until StateAnimationCheck_Main shows them again.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}

		// メインパネルの呼び出し
		loader.RequestResource("HomeStage", "Prefabs/UI/Panel_Stage.prefab", typeof(GameObject));
		
		// Starts the inner item-icon machine, which StateLoad_Main steps each frame.
		ItemIconStateInitialize();
		
		// One image per area, for example area 200000 gives "area_image_200000.png".
		string ImageFile = "area_image_<area>.png";
		List<string> ImageList = new List<string>();
		for(int i =0, areaNum = appStageParam.GetAreaDataNum(); i < areaNum; i ++)
		{
			appStageParam.AreaData area = appStageParam.GetAreaData(i);
			if(area != null)
			{
				string imageFile = ImageFile.Replace("<area>",area.GetId());
				ImageList.Add(imageFile);
			}
		}
		
		m_RequiestImages = appResources.instance.LoadCommonPack("Common2/GUI/Images.pack", ImageList.ToArray());
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		// Loading pauses while a tips dialog is still open.
		if (m_TutorialDialogView != null && m_TutorialDialogView.isCloseEnd == false) return;
		
		m_ItemIconState.Update();
		// Leaves load only when the prefab is loaded, the icon machine has reached idle and the
		// image pack is no longer busy.
		if(loader.IsLoaded() && m_ItemIconState.GetCurrentStateName() == "idle" && !m_RequiestImages.isBusy)
		{
			m_State.RequestState( "idle" );
		}
	}
	
	protected override void StateLoad_End(sysStateMachine state)
	{
		// Instantiates the loaded panel under the MainAnchor-tagged parent and drops the loader
		// request.
		sysLoader.RequestInfo req = loader.GetRequestInfo("HomeStage");
		if( req != null )
		{
			UnityEngine.Object obj = req.asset;
			if( obj != null )
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);
				if( m_ObjPanel != null )
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();
				}
			}

			loader.RemoveRequestInfo(req);
		}

		if( m_ObjPanel != null )
		{
			// スクロールビューを参照する
			string path = null;
			GameObject subobj = null;

			path = "Anchor_Center/IslandsList/ScrollView";
			subobj = sysViewBaseExtention.FindObject(this, m_ObjPanel, path);
			if( subobj != null )
			{
				m_AreaScrollView = subobj.GetComponent<UIScrollView>();
			}

			path = "Anchor_Center/IslandsList/ScrollView/Grid";
			subobj = sysViewBaseExtention.FindObject(this, m_ObjPanel, path);
			if( subobj != null )
			{
				m_AreaItemGrid = subobj.GetComponent<UIGrid>();
				UICenterOnChild centerScript = subobj.GetComponent<UICenterOnChild>();
				if( centerScript != null )
				{
					// Centering on a child calls OnSelectAreaItem, so each swipe or arrow recenter
					// changes the selected area.
					centerScript.onCenter = this.OnSelectAreaItem;
				}
			}

			path = "Anchor_Center/IslandsList/Button_arrow/Page_Previous";
			subobj = sysViewBaseExtention.FindObject(this, m_ObjPanel, path);
			if( subobj != null )
			{
				// The arrow buttons send PREVAREA/NEXTAREA messages but stay hidden until the open
				// animation ends.
				sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, TouchEvent.PREVAREA.ToString() , path);

				m_ArrowAreaPrev = subobj;
				if( m_ArrowAreaPrev != null )
				{
					m_ArrowAreaPrev.SetActive(false);
				}

			}

			path = "Anchor_Center/IslandsList/Button_arrow/Page_Next";
			subobj = sysViewBaseExtention.FindObject(this, m_ObjPanel, path);
			if( subobj != null )
			{
				sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, TouchEvent.NEXTAREA.ToString() , path);

				m_ArrowAreaNext = subobj;
				if( m_ArrowAreaNext != null )
				{
					m_ArrowAreaNext.SetActive(false);
				}

			}

			// エリアアイテムを生成する
			// エリアアイテムのグリッド
			if( m_AreaItemGrid != null )
			{
				// エリアアイテムプレファブを取得
				path = "Anchor_Center/IslandsList/ScrollView/Grid/IslandItem000";
				subobj = sysViewBaseExtention.FindObject(this, m_ObjPanel, path);
				if( subobj != null )
				{
					GameObject targetGrid = subobj;
					appStageParam.AreaData preAreaData = null;	// 前のエリア

					for( int i = 0, max = appStageParam.GetAreaDataNum(); i < max; i++ )
					{
						appStageParam.AreaData areaData	= appStageParam.GetAreaData(i);

						GameObject client = null;
						if( i <= 0 )
						{
							// 最初は配置済みのアイテムを使う(配置済みのアイテムを先に破壊するとControllerが見つからずアニメーションが止まる)
							client = subobj;
						}
						else
						{
							// 2個目以降は新規に作成
							client = OP13Util.InstantiateUIObject(targetGrid);
						}
						
						// Scale is saved across the reparent and restored afterwards.
						client.name = "IslandItem(" + areaData.GetId() + ")";
						Vector3 scale = client.transform.localScale;
						client.transform.parent = m_AreaItemGrid.transform;
						client.transform.localPosition = Vector3.zero;
						client.transform.localScale = scale;

						AreaUIObjectInfo uiInfo = new AreaUIObjectInfo();

						path = "StageName";
						subobj = sysViewBaseExtention.FindObject(this, client, path);
						if( subobj != null )
						{
							uiInfo.LabelAreaName = subobj.GetComponent<UILabel>();
							if( uiInfo.LabelAreaName != null )
							{
								uiInfo.LabelAreaName.text = areaData.GetName();
							}
						}

						path = "StageInfo/stageInfo/info";
						subobj = sysViewBaseExtention.FindObject(this, client, path);
						if( subobj != null )
						{
							uiInfo.LabelAreaDesc = subobj.GetComponent<UILabel>();
							if( uiInfo.LabelAreaDesc != null )
							{
								uiInfo.LabelAreaDesc.text = areaData.GetDesc();
							}
						}

						path = "StageIconFrame/StageIcon";
						subobj = sysViewBaseExtention.FindObject(this, client, path);
						if( subobj != null )
						{
							uiInfo.TextureAreaImage = subobj.GetComponent<UITexture>();
							if( uiInfo.TextureAreaImage != null )
							{
								sysResources.PackObject packObj = m_RequiestImages.LoadPackObject("area_image_" + areaData.GetId() + ".png", typeof(Texture2D));

								if( packObj != null )
								{
									uiInfo.TextureAreaImage.mainTexture = packObj.texture;
								}
							}
						}

						path = "StageItem/ItemIcon";
						subobj = sysViewBaseExtention.FindObject(this, client, path);
						if( subobj != null && m_StageItemList != null && m_StageItemList.Count > 0)
						{
							// Relies on m_StageItemList, built in StateIconLoad_Begin, being
							// indexed the same way as areaData.GetIndex().
							ItemIconUpdate(subobj,m_StageItemList[areaData.GetIndex()]);
						}
						
						path = "lockedContents";
						subobj = sysViewBaseExtention.FindObject(this, client, path);
						if( subobj != null )
						{
							UIButtonViewMessage inviteButtonObj = null;
							GameObject invobj = sysViewBaseExtention.FindObject(this, client, "Invite_button");
							if(invobj != null)
							{
								inviteButtonObj = invobj.GetComponent<UIButtonViewMessage>();
								if(inviteButtonObj != null) inviteButtonObj.enabled = false;
							}

							GameObject targetObj = subobj;
							// Whether an area counts as open is judged by the record of its st01
							// and by the record of the previous area's last stage.
							string defaultStageId = "st01";

							// 現在のエリアの最初のステージを取る
							appUserParam.StageRecordData currentStageRecord = appUserParam.current.GetStageRecord(areaData.GetId(), defaultStageId);
							// 前回のエリアステージ情報を取る
							appUserParam.StageRecordData preStageRecord = null;
							appStageParam.StageData preStageData = null;
							if( preAreaData != null )
							{
								preStageData = preAreaData.GetStageData(preAreaData.GetStageNum()-1);
								if( preStageData != null )
								{
									preStageRecord = appUserParam.current.GetStageRecord(preAreaData.GetId(), preStageData.GetId());
								}
							}
							
							path = "lockedContents/Mask";
							subobj = sysViewBaseExtention.FindObject(this, client, path);
							if(subobj != null)
							{
								uiInfo.LockedObjectMask = subobj.GetComponent<TweenAlpha>();
							}

							path = "lockedContents/lockIcon/animation";
							subobj = sysViewBaseExtention.FindObject(this, client, path);
							if(subobj != null)
							{
								uiInfo.LockedObjectAnimation = subobj.GetComponent<Animation>();
							}
							
							path = "lockedContents/Label";
							subobj = sysViewBaseExtention.FindObject(this, client, path);
							// The lock text is set only for areas that have a previous area, with
							// <name> replaced by that area's name.
							if(subobj != null && preAreaData != null)
							{
								UILabel lockLabel = subobj.GetComponent<UILabel>();
								if(lockLabel != null)
								{
									appMessageParam.MessageArray retMsg = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Stage");
									if(retMsg != null)
									{
										lockLabel.text = retMsg.GetString("IslandList", "locked");
										lockLabel.text = lockLabel.text.Replace("<name>", preAreaData.GetName());
									}
									
									uiInfo.LockedObjectLabelInfo = lockLabel;
									
								}
							}
							
							// The first area, or an area whose st01 has a record, shows no lock.
							// Otherwise, if the previous area's last stage is cleared but this
							// area's st01 is not yet checked as opened, the lock stays with its
							// mask tween disabled and the area is marked for the release
							// animation. When the previous last stage has no record, the lock
							// stays and the invite button stays disabled.
							bool isInvite = false;
							// 現在のエリアのステージ一番目データか、前回のエリアのステージ最後尾データがない場合はロックを行う
							targetObj.SetActive(true);

							if( areaData.GetId() == "100000" )
							{
								isInvite = true;
								targetObj.SetActive(false);
							}
							else if( currentStageRecord != null )
							{
								isInvite = true;
								targetObj.SetActive(false);
							}
							else
							{
								if( preStageRecord != null )
								{
									// 最後尾ステージをクリアしているかどうか
									if(appUserParam.current.IsStageClear(preAreaData.GetId(), preStageData.GetId()) == true)
									{
										// クリアしているか
										if(uiInfo.LockedObjectMask != null) uiInfo.LockedObjectMask.enabled = false;
																
										if(appUserParam.current.GetCheckedOpenStage(areaData.GetId(), defaultStageId) == false)
										{
											isInvite = true;
											m_PlayAreaReleace = true;
											
											m_AreaReleaceEffObj = targetObj;
											if(uiInfo.LockedObjectLabelInfo != null)
											{
												uiInfo.LockedObjectLabelInfo.gameObject.SetActive(false);
											}

										}
										else
										{
											isInvite = true;
											targetObj.SetActive(false);
										}
									}
									else
									{
										isInvite = true;
										targetObj.SetActive(false);
									}

								}
							}
							// In every branch that sets isInvite, the invite button is enabled and
							// wired to the INVITE event.
							if(isInvite == true)
							{
								if(inviteButtonObj != null) inviteButtonObj.enabled = true;
								sysViewBaseExtention.SetViewButtonMessage(this, client, "INVITE" , "Invite_button");
							}
						}

						uiInfo.AreaData = areaData;
						uiInfo.PreAreaData = preAreaData;
						m_AreaUIObjectInfoList.Add(uiInfo);

						// Becomes the previous area for the next iteration.
						preAreaData = areaData;
					}
				}

				// Lays out the newly added items.
				m_AreaItemGrid.Reposition();
			}

			// The release effect stays hidden until StateNewPlaceReleace_Begin shows it.
			m_StageReleaceEffObj = sysViewBaseExtention.FindObject(this, m_ObjPanel,"Anchor_Center/StageList/Effect_Release");
			if(m_StageReleaceEffObj != null)
			{
				m_StageReleaceEffObj.SetActive(false);
			}
			
			m_CharaIcon = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/Icon_Ch");
			m_NewLabelObj = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/Label_New");
			
			// InitializePanel selects the area; StageInitialize runs again afterwards so the stage
			// buttons are built even when the area item was not found.
			this.InitializePanel();

			this.StageInitialize();
		}
	}

	// 開く
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		//----region スクロールビューの回りどめ
		if(m_AreaScrollView != null) m_AreaScrollView.enabled = false;
		if(m_ArrowAreaPrev != null)
		{
			m_ArrowAreaPrev.SetActive(false);
		}
		if(m_ArrowAreaNext != null)
		{
			m_ArrowAreaNext.SetActive(false);
		}
		//-----endregion
		

		GameObject StageItemList = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/StageIcon");
		if(StageItemList != null)
		{
			foreach(Transform grid in StageItemList.transform)
			{
				UIButton[] ibs = grid.GetComponentsInChildren<UIButton>();
				foreach(UIButton ib in ibs)
				{
					ib.isEnabled = false;
				}
			}
		}
	}

	// 開く
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// After IN_ANM_TIME seconds the view moves on to the unlock check.
		float easingt = state.time / sysViewBase.IN_ANM_TIME;

		if( easingt >= 1.0f )
		{
			easingt = 1.0f;
			state.RequestState("animationCheck");
		}
	}

	// 開く
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;

		if( m_ObjPanel != null )
		{
			if( m_ObjPanel.activeSelf == false )
			{
				m_ObjPanel.SetActive(true);
			}
		}
	}

	#region New開放演出

	protected void StateAnimationCheck_Begin(sysStateMachine state)
	{
	}
	
	protected void StateAnimationCheck_Main(sysStateMachine state)
	{
		// Goes to the unlock animation only when a release flag is set, both pending fields exist
		// and a target button was chosen; otherwise it enters main and restores the UI locked
		// during open.
		if(m_PlayAreaReleace == true || m_PlayStageReleace == true)
		{
			string areaId = Common.Instance.valueList.GetFieldString("openAnimAreaId");
			string stageId = Common.Instance.valueList.GetFieldString("openAnimStageId");
			
			if(string.IsNullOrEmpty(areaId) == false && string.IsNullOrEmpty(stageId) == false)
			{
				if(m_NewStageObj != null)
				{
					state.RequestState("NewPlaceReleace");
					return;
				}
			}
		}
		
		state.RequestState("main");
		
		if(HomeManager.Instance != null)
		{
			// ボタンは配置時に所持しているものを表示するように変更
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
		if(m_AreaScrollView != null) m_AreaScrollView.enabled = true;
		if(m_ArrowAreaPrev != null)
		{
			m_ArrowAreaPrev.SetActive(true);
		}
		if(m_ArrowAreaNext != null)
		{
			m_ArrowAreaNext.SetActive(true);
		}
		
		GameObject StageItemList = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/StageIcon");
		if(StageItemList != null)
		{
			foreach(Transform grid in StageItemList.transform)
			{
				UIButton[] ibs = grid.GetComponentsInChildren<UIButton>();
				foreach(UIButton ib in ibs)
				{
					ib.isEnabled = true;
				}
				UIButtonColor[] cols = grid.GetComponentsInChildren<UIButtonColor>();
				foreach(UIButtonColor col in cols)
				{
					col.enabled = true;
				}
			}
		}
	}
	
	protected void StateAnimationCheck_End(sysStateMachine state)
	{
		//-------
		string areaId = Common.Instance.valueList.GetFieldString("openAnimAreaId");
		string stageId = Common.Instance.valueList.GetFieldString("openAnimStageId");
		
		if(string.IsNullOrEmpty(areaId) == false && string.IsNullOrEmpty(stageId) == false)
		{
			appUserParam.current.UpdateCheckedOpenStage(areaId, stageId);

			m_ChopperAreaId = areaId;
			m_ChopperStageId = stageId;

			appUserParam.current.IslandLastSelectAreaId = areaId;
			appUserParam.current.IslandLastSelectStageId = stageId;

			// エリアを取得
			m_AreaId = appUserParam.current.IslandLastSelectAreaId;
			m_AreaData = appStageParam.GetAreaData(m_AreaId);
			
			// ステージを取得
			m_StageId = appUserParam.current.IslandLastSelectStageId;
			// m_AreaData is assumed non-null here because areaId came from StageInitialize, which
			// uses the current m_AreaId.
			m_StageData	= m_AreaData.GetStageData(m_StageId);

			Common.Instance.valueList.RemoveField("openAnimAreaId");
			Common.Instance.valueList.RemoveField("openAnimStageId");
		}
	}
	
	private void StateNewPlaceReleace_Begin(sysStateMachine state)
	{
		m_PreVolume = ManagerBase.current.GetBGMVolume();
		// Dims the BGM to 20% during the effect; StateNewPlaceReleace_End restores it.
		AudioController.SetCategoryVolume("BGM", m_PreVolume * 0.2f);
		
		if(m_PlayStageReleace == true)
		{
			m_StageReleaceEffObj.SetActive(true);
			
			// se40 plays only for a stage unlock on its own; an area unlock plays se66 below
			// instead.
			if(m_PlayAreaReleace == false)
			{
				AudioController.Play("se40");
			}
			
			// After one second the new button switches from NonActive to New and the button colors
			// are disabled.
			Common.Instance.ExecuteLater(
				1.0f,
				() =>
				{
					GameObject NonActive = sysViewBaseExtention.FindObject(this,m_NewStageObj,"NonActive");
					GameObject New = sysViewBaseExtention.FindObject(this,m_NewStageObj,"New");
					
					if(NonActive != null) NonActive.SetActive(false);
					if(New != null) New.SetActive(true);
					
					GameObject StageItemList = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/StageIcon");
					if(StageItemList != null)
					{
						foreach(Transform grid in StageItemList.transform)
						{
							UIButtonColor[] cols = grid.GetComponentsInChildren<UIButtonColor>();
							foreach(UIButtonColor col in cols)
							{
								col.enabled = false;
							}
						}
					}
				}
			);
		}
		
		if(m_PlayAreaReleace == true)
		{
			AudioController.Play("se66");
			
			// The area unlock plays the mask fade and the lock-icon animation on the
			// lockedContents saved in StateLoad_End.
			GameObject mask = sysViewBaseExtention.FindObject(this, m_AreaReleaceEffObj, "Mask");
			if(mask != null)
			{
				TweenAlpha tween = mask.GetComponent<TweenAlpha>();
				if(tween != null)
				{
					tween.enabled = true;
					tween.ResetToBeginning();
					tween.PlayForward();
				}
			}
			
			GameObject lockIcon = sysViewBaseExtention.FindObject(this, m_AreaReleaceEffObj, "lockIcon/animation");
			
			if(lockIcon != null)
			{
				Animation anim = lockIcon.GetComponent<Animation>();
				if(anim != null)
				{
					anim.Play();
				}
			}
		}
	}
	
	private void StateNewPlaceReleace_Main(sysStateMachine state)
	{
		float time = state.time;
		
		// After one second the view returns to animationCheck and the icon glides to the new stage
		// without starting a game.
		if(time >= 1)
		{
			state.RequestState("animationCheck");
			
			ChopperIconSetDistItem(m_NewStageObj,false);
		}
	}
	
	private void StateNewPlaceReleace_End(sysStateMachine state)
	{
		// With both flags cleared, the next animationCheck pass goes to main.
		m_PlayAreaReleace = false;
		m_PlayStageReleace = false;

		// BGM and effect visibility are reset one second later, leaving time for the effects to
		// finish.
		Common.Instance.ExecuteLater(
			1.0f,
			() =>
			{
				AudioController.SetCategoryVolume("BGM", m_PreVolume);
				
				if(m_AreaReleaceEffObj != null)
				{
					m_AreaReleaceEffObj.SetActive(false);
				}

				if(m_StageReleaceEffObj != null)
				{
					m_StageReleaceEffObj.SetActive(false);
				}
			}
		);
	}
	
	#endregion New開放演出

	// メイン
	protected override void StateMain_Begin(sysStateMachine state)
	{
		// Turns on input on entering the main state.
		this.OnInputEnable();
	}

	// メイン
	protected override void StateMain_Main(sysStateMachine state)
	{
		switch(m_StageSelectPhase)
		{
			case SelectPhase.Idle:
				// A pending unlock that appears while idle, for example after StageInitialize runs
				// on an area change, sends the view back to animationCheck.
				string areaId = Common.Instance.valueList.GetFieldString("openAnimAreaId");
				string stageId = Common.Instance.valueList.GetFieldString("openAnimStageId");
				
				if(string.IsNullOrEmpty(areaId) == false && string.IsNullOrEmpty(stageId) == false)
				{
					state.RequestState("animationCheck");
				}
				break;
			case SelectPhase.IconMove:
				// m_IsIconMove is cleared by ChopperIconUpdate when the glide ends.
				if(m_IsIconMove == false)
				{
						m_StageSelectPhase = SelectPhase.GoStage;
				}
				break;
			case SelectPhase.GoStage:
				// Resets to Idle before the push so that input can resume when the view is shown
				// again.
				m_StageSelectPhase = SelectPhase.Idle;
				viewController.Push("homeStagePreparation", new appHomeStagePreparationView("homeStagePreparation"));
				// Scroll and arrows were disabled by ChopperIconSetDistItem and are restored here.
				if(m_AreaScrollView != null) m_AreaScrollView.enabled = true;
				if(m_ArrowAreaPrev != null)
				{
					m_ArrowAreaPrev.SetActive(true);
				}
				if(m_ArrowAreaNext != null)
				{
					m_ArrowAreaNext.SetActive(true);
				}
				
				//入力無効化
				UIPanel panel = m_ObjPanel.GetComponent<UIPanel>();
				if(panel != null)
				{
					panel.alpha = 0.0f;
				}
				if(m_ObjPanel != null)
				{
					foreach(Transform grid in m_ObjPanel.transform)
					{
						UIButton[] ibs = grid.GetComponentsInChildren<UIButton>();
						foreach(UIButton ib in ibs)
						{
							ib.isEnabled = false;
						}
					}
				}
				break;
			default:
			break;
		}		
	}

	// 閉じる
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	// 閉じる
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Closing has no animation and goes straight to idle.
		state.RequestState("idle");
	}

	// 閉じる
	protected override void StateClose_End(sysStateMachine state)
	{
		// The panel is hidden rather than destroyed; Release destroys it.
		m_CloseEnd = true;

		if( m_ObjPanel != null )
		{
			if( m_ObjPanel.activeSelf == true )
			{
				m_ObjPanel.SetActive(false);
			}
		}
	}


	// プリパレーション画面へ向かう
	private void GoToPreparation()
	{
		// Empty ids fall back to the first area and st01 before being saved; this method does not
		// push any view.
		if(string.IsNullOrEmpty(m_AreaId) == true)
		{
			Debug.LogWarning("エリアIDの取得がうまくいっていません");
			m_AreaId = "100000";
		}
		if(string.IsNullOrEmpty(m_StageId) == true)
		{
			Debug.LogWarning("ステージIDの取得がうまくいっていません");
			m_StageId = "st01";
		}

		appUserParam.current.IslandLastSelectAreaId = m_AreaId;
		appUserParam.current.IslandLastSelectStageId = m_StageId;
		appUserParam.current.SaveUserData();
	}
	
	/// <summary>
	/// 指定されたエリアIDの数値化
	/// </summary>
	/// <returns>The id.</returns>
	/// <param name="areaId">Area identifier.</param>
	private int AreaIdToInt(string areaId)
	{
		// Returns -1 for empty or non-numeric ids, which callers treat as invalid; "200000" gives
		// 200000.
		if( string.IsNullOrEmpty(areaId) == true )
		{
			Debug.LogWarning("エリアIDが設定されていません。");
			return -1;
		}

		int areaIndex = 0;
		if( int.TryParse(areaId, out areaIndex) == false )
		{
			Debug.LogWarning("エリアIDが不正です。[" + areaId + "]");
			return -1;
		}
		
		return areaIndex;
	}

	/// <summary>
	/// 指定されたステージIDの数値化
	/// </summary>
	/// <returns>The id.</returns>
	/// <param name="stageId">Stage identifier.</param>
	private int StageIdToInt(string stageId)
	{
		// The first two characters are dropped without checking them, so "st07" gives 7; "st"
		// alone leaves an empty string, which fails to parse and gives -1.
		string baseStage = "st";
		
		if( string.IsNullOrEmpty(stageId) == true || stageId.Length < baseStage.Length )
		{
			Debug.LogWarning("ステージIDが設定されていません。");
			return -1;
		}

		int stageIndex = 0;
		if( int.TryParse( stageId.Substring( baseStage.Length, stageId.Length - baseStage.Length ), out stageIndex) == false )
		{
			Debug.LogWarning("ステージIDが不正です。[" + stageId + "]");
			return -1;
		}
		
		return stageIndex;
	}

	/// <summary>
	/// グリッドの再配置
	/// </summary>
	private void ReposGrid()
	{
		this.ReposGridArea();

	}
	
	private void ReposGridArea()
	{
		this.ReposGridArea(false);
	}

	private void ReposGridArea(bool isReset)
	{
		if(m_AreaItemGrid != null)
		{
			// エリアIDの番号を取る
			int areaNo = 0;
			// An unparsable m_AreaId only logs and leaves the grid where it is.
			if(int.TryParse(m_AreaId, out areaNo) == false )
			{
				Debug.LogWarning("エリアIDが不正な値になっています。\nAreaId : "+m_AreaId);
				
			}
			else
			{
				// Converts the id to a zero-based grid slot, for example 300000 / 100000 - 1 = 2.
				areaNo = areaNo / 100000 - 1;
				
				if(isReset == false)
				{
					// 目標の場所を求める
					string path = "Anchor_Center/IslandsList/ScrollView/Grid/IslandItem(" + m_AreaId + ")";
					GameObject targetObj = sysViewBaseExtention.FindObject(this, m_ObjPanel, path);
					if(targetObj != null)
					{
						UICenterOnChild centerScript = m_AreaItemGrid.GetComponent<UICenterOnChild>();
						if( centerScript != null )
						{
							// Animated recentering, which in turn fires onCenter and
							// OnSelectAreaItem.
							centerScript.CenterOn(targetObj.transform);
						}
					}
				}
				else
				{
					// Shifts the panel by -cellWidth*slot and its clip offset by +cellWidth*slot,
					// so the content scrolls to the slot at once while the visible window stays
					// put.
					Transform scrollTranform = m_AreaItemGrid.transform.parent;
					UIPanel scrollPanel = scrollTranform.GetComponent<UIPanel>();
					UIGrid grid = m_AreaItemGrid.GetComponent<UIGrid>();
					Vector3 pos = scrollPanel.transform.localPosition;
					pos.x = -(grid.cellWidth * areaNo);
					scrollPanel.transform.localPosition = pos;
					
					Vector2 offa = scrollPanel.clipOffset;
					offa.x = grid.cellWidth * areaNo;
					scrollPanel.clipOffset = offa;
				}	
			}
		}
	}
	
	private void StageInitialize()
	{
		int lastAreaIndex = this.AreaIdToInt(m_LastAreaId);
		int currentAreaIndex = this.AreaIdToInt(m_AreaId);
		int chopperAreaIndex = this.AreaIdToInt(m_ChopperAreaId);
		int lastStageIndex = this.StageIdToInt(m_LastStageId);
		int chopperStageIndex = this.StageIdToInt(m_ChopperStageId);

		// Number of stages unlocked in the viewed area: every stage for an area before progress,
		// the progress stage for the progress area, and 0 for an area after it. For example, with
		// progress at st03 in the viewed area, only buttons 1–3 can be shown.
		int progressIndex = lastStageIndex;
		if(currentAreaIndex < lastAreaIndex)
		{
			progressIndex = m_AreaData.GetStageNum();
		}
		else if(currentAreaIndex == lastAreaIndex)
		{
			progressIndex = lastStageIndex;
		}
		else
		{
			progressIndex = 0;
		}
		
		GameObject StageItemList = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/StageIcon");
		if(StageItemList != null)
		{
			//チョッパーをStageItemListの親に
			
			m_CharaIcon.transform.parent = StageItemList.transform;
			// When the icon rests in another area, it is parked off screen at x = ±700 on the side
			// of that area, and any glide is cancelled.
			if(chopperAreaIndex > currentAreaIndex)
			{
				ChopperIconSetDistItem(null,false);
				this.ChopperIconSetPos(new Vector3(700,-50,0));
			}
			else if(chopperAreaIndex < currentAreaIndex)
			{
				ChopperIconSetDistItem(null,false);
				this.ChopperIconSetPos(new Vector3(-700,-50,0));
			}
			
			//NewラベルをStageItemContentsの親に
			if(m_NewLabelObj != null)
			{
				m_NewLabelObj.transform.parent = m_ObjPanel.transform.Find("Anchor_Center/StageList");
				m_NewLabelObj.SetActive(false);
			}
			
			bool isFirstNonStage = true;
			for(int i =0; i < 7; i ++)
			{
				GameObject item = sysViewBaseExtention.FindObject(this, StageItemList, "button_item_" + (i +1).ToString("00"));
	
				if(item != null)
				{
					// In the icon's own area, the icon sits on its stage button, except during the
					// unlock states, where the glide places it.
					if(currentAreaIndex == chopperAreaIndex && chopperStageIndex == i + 1
					   && m_State.GetCurrentStateName() != "animationCheck" && m_State.GetCurrentStateName() != "NewPlaceReleace"
						)
					{
						ChopperIconSetPos(item.transform.localPosition);
					}
					
					GameObject Active = sysViewBaseExtention.FindObject(this,item,"Active");
					if(Active == null)
					{
						continue;
					}
					
					GameObject NonActive = sysViewBaseExtention.FindObject(this,item,"NonActive");
					if(NonActive == null)
					{
						continue;
					}
					
					GameObject New = sysViewBaseExtention.FindObject(this,item,"New");
					if(New == null)
					{
						continue;
					}
					//-------仕様変更によりSelectボタン復活
					Active.SetActive(false);
					
					UIButtonViewMessage ubm = Active.GetComponent<UIButtonViewMessage>();
					if(ubm != null)
					{
						ubm.eventType = this.GetId() + "@" + "STAGESELECT";
						ubm.values.SetField(null, i);
					}
					
					New.SetActive(false);
					
					UIButtonViewMessage ubm2 = New.GetComponent<UIButtonViewMessage>();
					if(ubm2 != null)
					{
						ubm2.eventType = this.GetId() + "@" + "STAGESELECT";
						ubm2.values.SetField(null, i);
					}	
					//-------
					
					NonActive.SetActive(false);
					
					if(m_AreaData != null)
					{
						
						// Buttons past the area's stage count stay fully hidden.
						if(i >= m_AreaData.GetStageNum())
						{
							continue;
						}
						
						// A stage not yet checked as opened requests the release animation, except
						// when progress is the first area's stage 1.
						if(appUserParam.current.GetCheckedOpenStage(m_AreaId, "st" + (i+1).ToString("00")) == false)
						{
							if(lastAreaIndex == 100000)
							{
								if(lastStageIndex != 1 )
								{
									m_PlayStageReleace = true;
								}
							}
							else
							{
								m_PlayStageReleace = true;
							}
						}
						
						// isFirstNonStage lets each cleared stage pass the turn to the next one.
						// For example, with stages 1–2 cleared and 3 played but not cleared,
						// buttons 1–3 are Active and 4–7 NonActive. If stage 3 has no record, it
						// shows New and the later stages show NonActive.
						if(i < progressIndex && isFirstNonStage == true)
						{
							isFirstNonStage = false;
							
							appUserParam.StageRecordData retrecord = appUserParam.current.GetStageRecord(m_AreaId ,"st" + (i+1).ToString("00"));
							if(retrecord != null)
							{
								if(retrecord.IsClear == true)
								{
									Active.SetActive(true);
									
									isFirstNonStage = true;
								}
								else
								{
									Active.SetActive(true);
								}
							}
							else
							{
								New.SetActive(true);
								
								if(m_PlayStageReleace == true)
								{
									// For an unseen New stage, the pending fields are recorded,
									// any earlier candidate is switched to New, and this button
									// shows NonActive with the effect attached until the unlock
									// animation swaps it.
									if(appUserParam.current.GetCheckedOpenStage(m_AreaId, "st" + (i+1).ToString("00")) == false)
									{
										//初回開放処理が動くので、ここで値をセットしておく
										Common.Instance.valueList.SetField("openAnimAreaId", m_AreaId);
										Common.Instance.valueList.SetField("openAnimStageId", "st" + (i+1).ToString("00"));
										
										if(m_NewStageObj != null)
										{
											GameObject NonActive2 = sysViewBaseExtention.FindObject(this,m_NewStageObj,"NonActive");
											if(NonActive2 != null) NonActive2.SetActive(false);
											GameObject New2 = sysViewBaseExtention.FindObject(this,m_NewStageObj,"New");
											if(New2 != null) New2.SetActive(true);
										}
										
										//初回開放処理
										m_NewStageObj = item;
										New.SetActive(false);
										NonActive.SetActive(true);
										
										m_StageReleaceEffObj.transform.parent = item.transform;
										m_StageReleaceEffObj.transform.localPosition = Vector3.zero;
									}
								}
								
								// The shared New label follows the New child of this button.
								m_NewLabelObj.transform.parent = New.transform;
								m_NewLabelObj.transform.localPosition = Vector3.zero;
								m_NewLabelObj.SetActive(true);
							}
						}
						else
						{
							NonActive.SetActive(true);
						}
					}	
				}
			}
		}
	}


	// アイテムアイコン読み込みの初期化
	void ItemIconStateInitialize()
	{
		// Item icons go through load, then set, then idle; StateLoad_Main waits for idle.
		m_ItemIconState.AddState("load", new sysStateMachine.StateMethod(StateIconLoad_Begin), new sysStateMachine.StateMethod(StateIconLoad_Main), new sysStateMachine.StateMethod(StateIconLoad_End));
		m_ItemIconState.AddState("set", new sysStateMachine.StateMethod(StateIconSet_Begin), new sysStateMachine.StateMethod(StateIconSet_Main), new sysStateMachine.StateMethod(StateIconSet_End));
		m_ItemIconState.AddState("idle");
		m_ItemIconState.RequestState("load");
	}
	
	private void StateIconLoad_Begin(sysStateMachine state)
	{
		// Builds icon names from each area's st01 drop list for normal, rare and super rare.
		m_StageItemList.Clear();

		//アイテムリストを格納
		for(int i = 0,areaNum = appStageParam.GetAreaDataNum(); i < areaNum; i++)
		{
			string retareaid = appStageParam.GetAreaData(i).GetId();
			//保存用アイテムデータ
			StageItem stageitem = new StageItem();
			
			appItemParam.ItemDropListArea itemdata = appItemParam.GetItemDropListArea(retareaid);
			
			//アイテム情報格納
			stageitem.Normal.Id = appItemParam.GetItemData(itemdata.GetItem("st01",(int)appItemParam.ItemData.Rarity.NORMAL)).GetIconName();
			stageitem.Rare.Id = appItemParam.GetItemData(itemdata.GetItem("st01",(int)appItemParam.ItemData.Rarity.RARE)).GetIconName();
			stageitem.SRare.Id = appItemParam.GetItemData(itemdata.GetItem("st01",(int)appItemParam.ItemData.Rarity.SUPERRARE)).GetIconName();
			m_StageItemList.Add(stageitem);
		}
		
		// Files are flattened as area0 N, R, SR, then area1 N, R, SR, so the file at index k
		// belongs to area k/3 with rarity k%3.
		int ItemLoadNum = m_StageItemList.Count * 3;
		m_ItemloadFile = new string[ItemLoadNum];
		int i2 = 0;
		for(int i = 0; i < m_StageItemList.Count; i ++)
		{
			m_ItemloadFile[i2] = m_StageItemList[i].Normal.Id + ".png";
			m_ItemloadFile[i2 + 1] = m_StageItemList[i].Rare.Id + ".png";
			m_ItemloadFile[i2 + 2] = m_StageItemList[i].SRare.Id + ".png";

			i2 += 3;
		}
		
		ItemIconReq = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack",m_ItemloadFile);
	}

	private void StateIconLoad_Main(sysStateMachine state)
	{
		// Without a request the machine goes straight to idle and no textures are set.
		if( ItemIconReq == null )
		{
			m_ItemIconState.RequestState( "idle" );
			return;
		}

		if( !ItemIconReq.isBusy)
		{
			m_ItemIconState.RequestState("set");
		}
	}
	
	private void StateIconLoad_End(sysStateMachine state) {
	}
	
	
	private void StateIconSet_Begin(sysStateMachine state) {
	    ItemIconIndex = 0;
	}
	
	private void StateIconSet_Main(sysStateMachine state) {
		// Copies one file per frame. A file that yields no texture is retried, and after 200
		// failed frames it is skipped with its texture left null.
		TryCount++;
		if (TryCount > 200) {
			TryCount = 0;
			ItemIconIndex++;
			return;
		}
		
		if(ItemIconIndex >= m_ItemloadFile.Length)
		{
			m_ItemIconState.RequestState("idle");
			return;
		}
		
		sysResources.PackObject packObj = ItemIconReq.LoadPackObject(m_ItemloadFile[ItemIconIndex], typeof(Texture2D));
		
		if(packObj != null && packObj.texture != null)
		{
			// For example index 7 fills area 2's Rare icon.
			int ii = ItemIconIndex / 3;
			int ti = ItemIconIndex % 3;
			
			switch(ti) 
			{
			case 0:
				m_StageItemList[ii].Normal.texture = packObj.texture;
				break;
			case 1:
				m_StageItemList[ii].Rare.texture = packObj.texture;
				break;
			case 2:
				m_StageItemList[ii].SRare.texture = packObj.texture;
				break;
			}
			
			TryCount = 0;
			ItemIconIndex++;
		}	
	}

	private void StateIconSet_End(sysStateMachine state) {
		// Releases the item pack once every index has been handled.
		ItemIconReq.Unload();
	}

	private void ItemIconUpdate(GameObject ItemIconRoot, StageItem stageItem) {
		
		// Shows the three rarity icons under an area item; a missing texture clears the UITexture.
		GameObject normalItem = sysViewBaseExtention.FindObject(this,ItemIconRoot,"N/item");
		GameObject rareItem = sysViewBaseExtention.FindObject(this,ItemIconRoot,"R/item");
		GameObject SRareItem = sysViewBaseExtention.FindObject(this,ItemIconRoot,"SR/item");
		
		if(normalItem != null)
		{
			UITexture tex = normalItem.GetComponent<UITexture>();
			if(tex != null)
			{
				if(stageItem.Normal.texture != null)
				{
					tex.mainTexture = stageItem.Normal.texture;
				}
				else
				{
					tex.mainTexture = null;	
				}
			}
		}
		
		if(rareItem != null)
		{
			UITexture tex = rareItem.GetComponent<UITexture>();
			if(tex != null)
			{
				if(stageItem.Rare.texture != null)
				{
					tex.mainTexture = stageItem.Rare.texture;
				}
				else
				{
					tex.mainTexture = null;	
				}
			}
		}
		
		if(SRareItem != null)
		{
			UITexture tex = SRareItem.GetComponent<UITexture>();
			if(tex != null)
			{
				if(stageItem.SRare.texture != null)
				{
					tex.mainTexture = stageItem.SRare.texture;
				}
				else
				{
					tex.mainTexture = null;	
				}
			}
		}
	}
	


	// Chopper
	private void ChopperIconSetPos(Vector3 pos)
	{
		if(m_CharaIcon == null)
		{
			return;
		}
		
		// Clearing the glide target stops ChopperIconUpdate from pulling the icon away from the
		// placed position.
		m_StageItemPrefab = null;
		m_CharaIcon.transform.localPosition = pos;
	}
	
	private void ChopperIconSetDistItem(GameObject stagebutton, bool GotoGame)
	{
		// A null button only cancels the glide.
		m_StageItemPrefab = stagebutton;
		
		if(stagebutton != null)
		{
			// The icon is mirrored on x so it faces the button it moves toward.
			if(stagebutton.transform.localPosition.x < m_CharaIcon.transform.localPosition.x)
			{
				m_CharaIcon.transform.localScale = new Vector3(-1, 1, 1);
			}
			if(stagebutton.transform.localPosition.x >= m_CharaIcon.transform.localPosition.x)
			{
				m_CharaIcon.transform.localScale = new Vector3(1, 1, 1);
			}
			
			
			// When starting a game, scrolling, arrows and stage buttons are locked and
			// m_IsIconMove holds the IconMove phase until arrival.
			if(GotoGame == false) return;		
			if(m_AreaScrollView != null) m_AreaScrollView.enabled = false;
			if(m_ArrowAreaPrev != null)
			{
				m_ArrowAreaPrev.SetActive(false);
			}
			if(m_ArrowAreaNext != null)
			{
				m_ArrowAreaNext.SetActive(false);
			}
			
			GameObject StageItemList = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/StageList/StageIcon");
			if(StageItemList != null)
			{
				foreach(Transform grid in StageItemList.transform)
				{
					UIButton[] ibs = grid.GetComponentsInChildren<UIButton>();
					foreach(UIButton ib in ibs)
					{
						ib.isEnabled = false;
					}
				}
			}
			m_IsIconMove = true;
		}
	}
	
	private void ChopperIconUpdate()
	{
		if(m_CharaIcon == null)
		{
			return;
		}
		
		if(m_StageItemPrefab == null)
		{
			return;
		}
		
		Vector3 ch_pos = m_CharaIcon.transform.localPosition;
		Vector3 as_pos = m_StageItemPrefab.transform.localPosition;
		// Each frame covers 20% of the remaining distance, so a gap of 100 shrinks to 80, then 64,
		// and so on.
		m_CharaIcon.transform.localPosition = Vector3.Lerp(ch_pos,as_pos,0.2f);
		
		// Arrival is judged on the distance before this frame's step; the current selection is
		// then recorded as the icon's place and m_IsIconMove is cleared, which lets StateMain_Main
		// move on.
		if(Vector3.Distance(ch_pos,as_pos) < 0.01f)
		{
			m_ChopperAreaId = m_AreaId;
			m_ChopperStageId = m_StageId;
			
			m_StageItemPrefab = null;
			m_IsIconMove = false;
		}
	}
}
