/*
 * Lets the player choose body, hand and face equipment for a character model, preview the result,
 * and save the choice to the server when the view closes. Initialize registers the states and
 * touch handlers. The inherited load state loads the closet and detail prefabs and the equipment
 * icons, and the open state builds the item buttons for one tab. Each touch edits
 * m_CurrentEquipIdList and requests "modelLoad", which rebuilds the model, the equipped-names
 * label and the effect texts. In playable-tutorial mode a second machine, m_TutorialState, is
 * ticked only from the main state and walks through its messages, the first equip, the save and
 * the completion report.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class appMyRoomDressUpView : sysViewBase {

	/// <summary>
	/// Model parts filled through ref parameters by SetChopperModelPrefab inside CreateChopperModel
	/// and then passed on to CreateChopperClosetModel.
	/// </summary>
	private GameObject		m_BodyModel = null;
	private GameObject		m_HandModel_R = null;
	private GameObject		m_HandModel_L = null;
	private GameObject		m_FaceModel = null;

	//全体
	private GameObject		m_ObjPanel = null;

	//スクロール
	private GameObject 		m_Grid = null;
	/// <summary>
	/// Found in Panel_Initialize. It becomes the parent of the two template buttons, is reset on
	/// every tab change and owns the vertical scroll bar that ScrollbarUpdate toggles, so it must
	/// be present once the panel is built.
	/// </summary>
	private UIScrollView	m_ScrollView = null;
	
	/// <summary>
	/// Row templates cut out of the prefab grid (Item000 and Item001). AddButton clones
	/// m_ButtonObj01 for even rows and m_ButtonObj02 for odd rows, and builds nothing while either
	/// one is null.
	/// </summary>
	private GameObject		m_ButtonObj01 = null;
	private GameObject		m_ButtonObj02 = null;

	/// <summary>
	/// Shows the names of the equipped items, or a fallback message when no slot holds a counted
	/// item; written by UpdateUseEquipSlot.
	/// </summary>
	private UILabel			m_EffectLabel = null;

	/// <summary>
	/// Row spacing read from the prefab's UIGrid; the -1 start value makes AddButton fall back to
	/// 84 units when no grid component was found.
	/// </summary>
	private float			m_GridHeight = -1;
	/// <summary>
	/// Drag components of the buttons added for the current tab. AddButton fills the list and
	/// CheckEnableScroll consumes and empties it.
	/// </summary>
	private List<UIDragScrollView> m_DragScrollItemList = new List<UIDragScrollView>();

	/// <summary>
	/// Detail dialog that holds the effect texts; it is hidden until OpenDetail.
	/// </summary>
	private GameObject		m_DetailPanel = null;

	private GameObject		m_ChopperModelRoot = null;
	private GameObject		m_ChopperModel = null;

	/// <summary>
	/// Name of the button last touched on the current tab, which equals an equipment id because
	/// AddButton names each button after its id; UpdateTab empties it and a successful _RemoveEquip
	/// sets it to null.
	/// </summary>
	private string			m_selectObj = null;		//タブ以下で選択したオブジェクト

	/// <summary>
	/// Tab currently listed; it decides which slot index and which EquipData list the equip, remove
	/// and highlight methods act on.
	/// </summary>
	private TouchEvent		m_DrawEquip = TouchEvent.EQUIP_BODY;

	/// <summary>
	/// Icon pack request started in StateLoad_Begin. The load state waits until it is no longer
	/// busy, AddButton reads textures from it, and Release unloads it.
	/// </summary>
	private sysResources.RequestInfo	m_RequestPackEquip = null;

	/// <summary>
	/// Working equipment ids by slot: 0 body, 1 hand, 2 face, with null meaning an empty slot; only
	/// indexes 0 to 2 are read or written here. The values diverge from the saved user data until a
	/// close or the tutorial finish sends them to the server.
	/// </summary>
	private string[]		m_CurrentEquipIdList = new string[4];		//現在装備しているパーツのID
	/// <summary>
	/// Effect lines keyed by effect name plus target. SetEquipEffect sums values under equal keys,
	/// and UpdateEquipEffectList clears, refills and prints them.
	/// </summary>
	private Dictionary<string, EquipEffect>		m_EquipEffectDictionary = new Dictionary<string, EquipEffect>();
	/// <summary>
	/// One printed effect line; EffectValue holds the sum over every equipped item that shares the
	/// same name and target key.
	/// </summary>
	private class EquipEffect
	{
		public	string	EffectName = null;	//効果名
		public	float	EffectValue = 0;	//効果値
		public	string	EffectUnit = null;	//効果単位
		public	string	Type = null;
		public EquipEffect()
		{}
		/// <summary>
		/// Picks whether the line is listed in red. MapSpeedUp counts as negative when its value is
		/// above zero, every other type when the value is below zero, and FinalScoreDownMag and
		/// ZoomLevel always count as negative. For example, MapSpeedUp at 5 gives true, and any
		/// other type at -3 gives true. Type must be a key of EffectTypeTable.
		/// </summary>
		public bool isNegative()
		{
			appEquipmentDB.EffectType effectTypeValue = appEquipmentDB.EffectTypeTable[Type];
			if(effectTypeValue == appEquipmentDB.EffectType.MapSpeedUp )
			{
				if( EffectValue > 0 )
				{
					return true;
				}
				return false;
			}
			else
			{
				if( EffectValue < 0 )
				{
					return true;
				}
				else
				{
					if( effectTypeValue == appEquipmentDB.EffectType.FinalScoreDownMag || effectTypeValue == appEquipmentDB.EffectType.ZoomLevel )
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// One owned item inside a slot list. useFlg is set and cleared by _SetEquip and _RemoveEquip,
	/// while the button highlight is driven by ids rather than by this flag.
	/// </summary>
	private class EquipData {
		private string	m_id = string.Empty;
		private int		m_rank;
		public	bool	useFlg;

		public EquipData(string Id,int Rank,bool use) {
			m_id   = Id;
			m_rank = Rank;
			useFlg = use;
		}

		public string id   {get{return m_id;}}
		public int    rank {get{return m_rank;}}
	}
	
	//要求アイテム
	private List<EquipData> m_BodyEquip = new List<EquipData>();
	/// <summary>
	/// Rebuilt from the user's equipment by EquipInitialize each time the view opens, split by the
	/// item's category.
	/// </summary>
	private List<EquipData> m_HandEquip = new List<EquipData>();
	private List<EquipData> m_FaceEquip = new List<EquipData>();

	/// <summary>
	/// The values serve both as touch-table indexes and, through their names, as button messages in
	/// Panel_Initialize. EQUIP_BODY to EQUIP_FACE are 1 to 3, which UpdateTab maps onto Button001
	/// to Button003, and MAX sizes the touch table.
	/// </summary>
	private enum TouchEvent {
		RETURN = 0,
		EQUIP_BODY,
		EQUIP_HAND,
		EQUIP_FACE,
		REMOVE,		//現在装備を解除
		SET,		//現在見ているアイテムを装備
		SELECT,		//ボタンをタッチ
		DETAIL,		//詳細を表示
		DETAIL_CLOSE,	//詳細を閉じる
		MAX,
	}

	/// <summary>
	/// Read once from HomeManager in Initialize; it stays false when no HomeManager exists.
	/// </summary>
	private bool	m_IsPlayableTutorial;
	/// <summary>
	/// Tutorial progress, starting at First. StateModelLoad_End, OnTouchItem and
	/// TutorialStateWait_Main move it forward, and OnActiveEnable reads it to resume the tutorial
	/// machine.
	/// </summary>
	private TutorialStep	m_TutorialStep;

	/// <summary>
	/// Separate from m_State and updated only by StateMain_Main, so tutorial states advance only
	/// while the view is in its main state.
	/// </summary>
	private sysStateMachine	m_TutorialState = new sysStateMachine();

	/// <summary>
	/// Runs in the order First, SetWait, Set, Wait, Finish.
	/// </summary>
	private enum TutorialStep {
		First=0,
		Wait= 1,
		SetWait =2,
		Set =3,
		Finish,
	}
	
	public appMyRoomDressUpView(string id) : base(id)
	{}

	/// <summary>
	/// Registers the "tutorialMake" and "modelLoad" states on the inherited machine. In tutorial
	/// mode it also builds the tutorial machine, and when the user owns no equipment it restarts at
	/// "tutorialMake" so an item is crafted before loading.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		m_State.AddState("tutorialMake", new sysStateMachine.StateMethod(StatetutorialMake_Begin));

		m_State.AddState("modelLoad", StateModelLoad_Begin, StateModelLoad_Main, StateModelLoad_End);
		
		if (HomeManager.Instance != null)
		{
			m_IsPlayableTutorial = HomeManager.Instance.IsPlayableTutorial;

			if (m_IsPlayableTutorial)
			{
				m_TutorialState.AddState("Text1", TutorialStateText1_Begin, TutorialStateText1_Main, TutorialStateText1_End);
				m_TutorialState.AddState("WaitSet", TutorialStateWaitSet_Begin, TutorialStateWaitSet_Main, TutorialStateWaitSet_End);
				m_TutorialState.AddState("Text2", TutorialStateText2_Begin, TutorialStateText2_Main, TutorialStateText2_End);
				m_TutorialState.AddState("Wait", TutorialStateWait_Begin, TutorialStateWait_Main, TutorialStateWait_End);
				m_TutorialState.AddState("Finish", TutorialStateFinish_Begin, TutorialStateFinish_Main, TutorialStateFinish_End);
				// Idle has no callbacks, so the tutorial machine does nothing until
				// StateModelLoad_End requests its first message.
				m_TutorialState.AddState("Idle", null);

				m_TutorialState.RequestState("Idle");

				//HaveItem, 装備を持っているかのチェック
				appUserParam.HaveItem uitem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, 0);
				if (uitem == null)
				{
					//レシピ作成へ
					m_State.Reset("tutorialMake");
				}
			}
		}

		// Every handler sits in group 0, and its index is the TouchEvent value.
		touchEvent.Initialize((int)TouchEvent.MAX);

		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.EQUIP_BODY, OnTouchEquipBody);
		touchEvent.SetProcess(0, TouchEvent.EQUIP_HAND, OnTouchEquipHand);
		touchEvent.SetProcess(0, TouchEvent.EQUIP_FACE, OnTouchEquipFace);
		touchEvent.SetProcess(0, TouchEvent.REMOVE, OnTouchRemove);
		touchEvent.SetProcess(0, TouchEvent.SET, OnTouchSet);
		touchEvent.SetProcess(0, TouchEvent.SELECT, OnTouchItem);
		touchEvent.SetProcess(0, TouchEvent.DETAIL, OnTouchDetail);
		touchEvent.SetProcess(0, TouchEvent.DETAIL_CLOSE, OnTouchDetailClose);
	}

	/// <summary>
	/// Unloads the icon pack and destroys the three instantiated roots, clearing each reference so
	/// a second call does nothing more.
	/// </summary>
	public override void Release()
	{
		//サムネイル画像
		if( m_RequestPackEquip != null ) {
			m_RequestPackEquip.Unload();
		}
		
		if (m_ObjPanel != null) {
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		if (m_DetailPanel != null) {
			GameObject.Destroy(m_DetailPanel);
			m_DetailPanel = null;
		}

		if (m_ChopperModelRoot != null)
		{
			GameObject.Destroy(m_ChopperModelRoot);
			m_ChopperModelRoot = null;
		}
		
		base.Release();
		
	}

	public override void Update()
	{
		base.Update();
		
	}

	
	public override void UpdateBackground()
	{
		base.UpdateBackground();
		
	}
	
	/// <summary>
	/// In tutorial mode it hides the home UI buttons and resumes the tutorial machine: SetWait
	/// moves it to WaitSet and Wait moves it to Wait, while other steps leave it where it is. Since
	/// StateModelLoad_End sets SetWait right after pushing the first message view, the next
	/// activation lands in WaitSet.
	/// </summary>
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		if (m_IsPlayableTutorial)
		{
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);			

			switch (m_TutorialStep)
			{			
				case TutorialStep.SetWait:
					m_TutorialState.RequestState("WaitSet");
					break;
					
				case TutorialStep.Wait:
					m_TutorialState.RequestState("Wait");
					break;
			}
		}
	}
	
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}
	

	/// <summary>
	/// ボディを装備ボタンタッチ
	/// </summary>
	private bool OnTouchEquipBody(sysEventController.Message msg)
	{
		// Switches the listed tab to body items; SetDrawInformation rebuilds the buttons and
		// clears the current selection.
		AudioController.Play(GameDefines.SE_OK);
		SetDrawInformation(TouchEvent.EQUIP_BODY);

		return false;
	}
	
	/// <summary>
	/// ハンドを装備ボタンタッチ
	/// </summary>
	private bool OnTouchEquipHand(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		SetDrawInformation(TouchEvent.EQUIP_HAND);

		return false;
	}
	
	/// <summary>
	/// 顔を装備ボタンタッチ
	/// </summary>
	private bool OnTouchEquipFace(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		SetDrawInformation(TouchEvent.EQUIP_FACE);

		return false;
	}


	/// <summary>
	/// ボタンタッチ
	/// </summary>
	private bool OnTouchItem(sysEventController.Message msg)
	{
		// A touch on an item that fills any slot empties the slot of the current tab. Any other
		// touch equips that item in the current tab's slot and replaces what was there. For
		// example, with body "EquipA" equipped, touching EquipA leaves the body slot null, and
		// touching EquipB removes EquipA and stores EquipB. The model is reloaded in both cases.
		AudioController.Play(GameDefines.SE_OK);

		//もし装備した物にカーソルが合ったら、装備をはずす
		if( m_CurrentEquipIdList[0] == msg.gameObject.name
		   || m_CurrentEquipIdList[1] == msg.gameObject.name
		   || m_CurrentEquipIdList[2] == msg.gameObject.name )
		{
			_RemoveEquip();
		}
		else
		{
			//それ以外は選択されたボタン(装備したアイテム)を表示する
			m_selectObj = msg.gameObject.name;
			_SetEquip(m_selectObj);
		}
		
		UpdateButton();
		
		//装備するチコプタを変更
		m_State.RequestState("modelLoad");
				
		// StateModelLoad_End reads this step once the reload finishes, so this change is what
		// makes it push the second tutorial message and move on to Wait.
		if (m_TutorialStep == TutorialStep.SetWait)
		{
			m_TutorialStep = TutorialStep.Set;
		}

		return false;
	}

	/// <summary>
	/// 解除タッチ
	/// </summary>
	private bool OnTouchRemove(sysEventController.Message msg)
	{
		// Empties the current tab's slot and reloads the model even when the slot was already
		// empty.
		AudioController.Play(GameDefines.SE_CANCEL);
		_RemoveEquip();

		UpdateButton();
		
		//装備するチコプタを変更
		m_State.RequestState("modelLoad");
		
		
		return false;
	}
	
	/// <summary>
	/// 装着タッチ
	/// </summary>
	private bool OnTouchSet(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		//装着するアイテムが選ばれていない場合はスルー
		if( string.IsNullOrEmpty(m_selectObj) )
		{
			return false;
		}
		
		_SetEquip(m_selectObj);
		
		UpdateButton();
		
		//装備するチコプタを変更
		m_State.RequestState("modelLoad");

		return false;
	}
	
	private bool OnTouchDetail(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		
		OpenDetail();
		
		return false;
	}

	private bool OnTouchDetailClose(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		CloseDetail();
		
		return false;
	}
	
	/// <summary>
	/// Turns off the colliders of the Remove and Detail buttons so they cannot be hit behind the
	/// dialog; CloseDetail turns them back on. m_DetailPanel must already be loaded.
	/// </summary>
	private void OpenDetail()
	{
		GameObject removeButton = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Button01/Button_Remove");
		if( removeButton != null )
		{
			BoxCollider[] collider = removeButton.GetComponents<BoxCollider>();
			foreach( BoxCollider column in collider )
			{
				column.enabled = false;
			}
		}
		
		GameObject detailButton = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Info_window/Button_detail");
		if( detailButton != null )
		{
			BoxCollider[] collider = detailButton.GetComponents<BoxCollider>();
			foreach( BoxCollider column in collider )
			{
				column.enabled = false;
			}
		}

		m_DetailPanel.SetActive(true);
	}
	
	private void CloseDetail()
	{
		GameObject removeButton = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Button01/Button_Remove");
		if( removeButton != null )
		{
			BoxCollider[] collider = removeButton.GetComponents<BoxCollider>();
			foreach( BoxCollider column in collider )
			{
				column.enabled = true;
			}
		}
		
		GameObject detailButton = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Info_window/Button_detail");
		if( detailButton != null )
		{
			BoxCollider[] collider = detailButton.GetComponents<BoxCollider>();
			foreach( BoxCollider column in collider )
			{
				column.enabled = true;
			}
		}
		
		m_DetailPanel.SetActive(false);
	}

	//State 
	protected override void StateChange(sysStateMachine state)
	{
	}

	/// <summary>
	/// Crafts the first clothes recipe the user holds so the tutorial has equipment. It sends the
	/// recipe id, an empty rate_item_list and an item_list built from the recipe's materials. Both
	/// a success and a null response continue to "load". An error, or having no recipe, sends the
	/// player back to Home. When the recipe data is missing it returns without sending anything.
	/// </summary>
	private void StatetutorialMake_Begin(	sysStateMachine state )
	{
		appNetElm_EquipCreate.Request apiReq = new appNetElm_EquipCreate.Request();

		appUserParam.HaveItem hitem = appUserParam.current.GetItem(appRecipeParam.Category.CLOTHES, 0);
		if (hitem == null)
		{
			UnityEngine.Debug.LogWarning("レシピを持っていない");

			//HOME戻し
			AudioController.StopAll();

			ManagerBase.current.LoadLevelAsync("Home");

			return;
		}

		string recipeId = hitem.Id;

		appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(recipeId);
		if (recipeData == null || string.IsNullOrEmpty(recipeId))
		{
			return;
		}

		apiReq.recipes_id = recipeId;

		apiReq.rate_item_list = new System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount>();


		apiReq.item_list = new System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount>();

		//setup item list
		for (int i = 0; i < recipeData.FlowMaterials.Count; ++i)
		{
			string itemId = recipeData.FlowMaterials[i].Id;
			appItemParam.ItemData itemData = appItemParam.GetItemData(itemId);
			if (itemData != null)
			{
				int iNum = recipeData.FlowMaterials[i].Num;
				
				appNetworkElement.DataItemCount itemCount = new appNetworkElement.DataItemCount();				
				itemCount.num = iNum;

				// Dictionary.Add throws on a duplicate key, so a recipe that lists the same item
				// twice would stop here.
				apiReq.item_list.Add(itemData.GetId(), itemCount);
			}
		}


		appNetElm_EquipCreate api = new appNetElm_EquipCreate(apiReq);
		
		api.OnError= (appNetworkElement elm) => 
		{
			//HOME戻し 
			ManagerBase.current.LoadLevelAsync("Home");

			return;
		};
		
		api.OnSuccess = (appNetworkElement elm) => 
		{
			appNetElm_EquipCreate.Response res = elm.GetResponse<appNetElm_EquipCreate.Response>();
			
			
			if (res != null)
			{
				
				//データ更新
				appUserParam.current.UpdateCandy(res.candy);
				appUserParam.current.UpdateItemList(res.item_list);
				appUserParam.current.UpdateEquipmentList(res.equipment_list);

				// A null response skips the data update but still continues to "load".
				m_State.RequestState("load");
			}
			else {
				m_State.RequestState("load");
			}
			
			return;
		};
		
		appNetwork.instance.RequestAdd(api);	
	}

	/// <summary>
	/// Queues both panel prefabs and copies the saved equipment ids into the working slots, which
	/// are compared with the saved ones again when the view closes. It also loads one icon per
	/// owned equipment item into a single pack. The names are the item id plus ".png", which
	/// AddButton later looks up through def.GetId().
	/// </summary>
	protected override void StateLoad_Begin(	sysStateMachine state )
	{
		//Prefabを読み込む
		loader.RequestResource("ItemCloset", "Prefabs/UI/Panel_Closet.prefab", typeof(GameObject));
		loader.RequestResource("EquipDetail", "Prefabs/UI/Panel_EquipDetail.prefab", typeof(GameObject));

		//現在装備している装備品のIDを取得
		m_CurrentEquipIdList[0] = appUserParam.current.GetUseEquip_BodyID();
		m_CurrentEquipIdList[1] = appUserParam.current.GetUseEquip_HandID();
		m_CurrentEquipIdList[2] = appUserParam.current.GetUseEquip_FaceID();
		
		List<string> iconListname = new List<string>();
		//装備品すべてのIconを読み込むみ
		for(int i = 0, count = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.EQUIP); i < count; i++) {
			appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, i);
			if( item == null ) {
				continue;
			}
			iconListname.Add(item.Id+".png");
		}
		m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", iconListname.ToArray());
		
	}
	
	protected override void StateLoad_Main(	sysStateMachine state )
	{
		// Waits for both the prefab loader and the icon pack; when the pack request is null the
		// state keeps waiting.
		if( loader.IsLoaded() && m_RequestPackEquip != null && m_RequestPackEquip.isBusy == false ) {
			state.RequestState("idle");
		}
	}
	
	/// <summary>
	/// Instantiates both panels under the tagged main anchor, initialises them and drops the loader
	/// entries. Panel_Initialize leaves the closet panel hidden until StateOpen_Begin shows it.
	/// </summary>
	protected override void StateLoad_End(	sysStateMachine state )
	{
		sysLoader.RequestInfo info = loader.GetRequestInfo("ItemCloset");
		if (info != null)
		{
			UnityEngine.Object obj = info.asset;
			
			if (obj != null)
			{
				//パネルをロードして表示
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);
				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();

					Panel_Initialize();
				}

				//読み込んだパックを消す
				loader.RemoveRequestInfo(info);
			}
		}

		info = loader.GetRequestInfo("EquipDetail");
		if (info != null)
		{
			UnityEngine.Object obj = info.asset;
			
			if (obj != null)
			{
				//パネルをロードして表示
				m_DetailPanel = OP13Util.InstantiateUIObject(obj);
				if (m_DetailPanel != null)
				{
					m_DetailPanel.transform.SetParentWithTag("MainAnchor");
					m_DetailPanel.transform.ResetLocalScale();
					
					DetailPanel_Initialize();
				}
				
				//読み込んだパックを消す
				loader.RemoveRequestInfo(info);
			}
		}
	}

	/// <summary>
	/// The message strings must match TouchEvent names, because they route the buttons to the
	/// handlers set in Initialize.
	/// </summary>
	private void Panel_Initialize()
	{
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_Center/WindowRight/Button_back");	
		this.SetViewButtonMessage(m_ObjPanel, "EQUIP_BODY", "Anchor_Center/WindowRight/ButtonTab/Button001");
		this.SetViewButtonMessage(m_ObjPanel, "EQUIP_HAND", "Anchor_Center/WindowRight/ButtonTab/Button002");
		this.SetViewButtonMessage(m_ObjPanel, "EQUIP_FACE", "Anchor_Center/WindowRight/ButtonTab/Button003");
		this.SetViewButtonMessage(m_ObjPanel, "REMOVE", "Anchor_Center/WindowLeft/Button01/Button_Remove");
		this.SetViewButtonMessage(m_ObjPanel, "SET", "Anchor_Center/WindowLeft/Button01/Button_equip");
		this.SetViewButtonMessage(m_ObjPanel, "DETAIL", "Anchor_Center/WindowLeft/Info_window/Button_detail");

		// Root under which the model is rebuilt; an empty root is what makes the open and main
		// states request "modelLoad".
		m_ChopperModelRoot = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/cho_000");

		//ラベル
		GameObject labelObj = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Info_window/Label");
		if( labelObj != null )
		{
			m_EffectLabel = labelObj.GetComponent<UILabel>();
		}

		//ボタンActive用の色を非表示
		GameObject tabObj = this.FindObject(m_ObjPanel, "Anchor_Center/WindowRight/ButtonTab");	//ButtonTab
		if( tabObj != null )
		{
			// Each tab child must be named Button001, Button002 and so on in order and hold Active
			// and NonActive children, because the results are used here without null checks.
			for(int i = 0;i < tabObj.transform.childCount;i++)
			{
				GameObject btnActive = this.FindObject(tabObj, "Button" + (i+1).ToString("000") + "/Active");
				GameObject btnNonActive = this.FindObject(tabObj, "Button" + (i+1).ToString("000") + "/NonActive");
				btnActive.SetActive(false); 
				btnNonActive.SetActive(true);
			}
		}
		
		//スクロール初期化
		GameObject scrollObj = this.FindObject(m_ObjPanel, "Anchor_Center/WindowRight/Scroll View");
		if( scrollObj != null )
		{
			m_ScrollView = scrollObj.GetComponent<UIScrollView>();
		}

		//プレハブで登録されている子供からボタンオブジェクトをコピー
		m_Grid = this.FindObject(m_ObjPanel,"Anchor_Center/WindowRight/Scroll View/Grid");	
		if( m_Grid != null )
		{
			UIGrid uiGrid = m_Grid.GetComponent<UIGrid>();
			if( uiGrid != null )
			{
				m_GridHeight = uiGrid.cellHeight;
			}

			// Item000 and Item001 become the two templates, and any further prefab rows are
			// destroyed. Moving the templates under the scroll view takes them out of the grid, so
			// DeleteButton, which clears all grid children, never destroys them. m_ScrollView must
			// have been found before this loop.
			int  iChildCount = m_Grid.transform.childCount;
			
			for(int i = 0;i < iChildCount;i++) 
			{
				GameObject dupObj = this.FindObject(m_Grid, "Item" + i.ToString("000"));
				if( dupObj == null )
				{
					continue;
				}

				if(i == 0)
				{
					m_ButtonObj01 = dupObj;
					m_ButtonObj01.name = "Item_Dummy01";
					m_ButtonObj01.transform.parent = m_ScrollView.transform;
					m_ButtonObj01.SetActive(false);
				}
				else if(i == 1)
				{
					if( m_ButtonObj01 == null )
					{
						continue;
					}
					m_ButtonObj02 = dupObj;
					m_ButtonObj02.name = "Item_Dummy02";
					// Starts the second template at the first one's position; AddButton sets the
					// real row position afterwards.
					m_ButtonObj02.transform.position = m_ButtonObj01.transform.position;
					m_ButtonObj02.transform.parent = m_ScrollView.transform;
					m_ButtonObj02.SetActive(false);
				}
				else
				{
					GameObject.Destroy(dupObj);
				}
			}
		}
		

		//全体のみ非表示
		m_ObjPanel.SetActive(false);
	}
	
	
	private void DetailPanel_Initialize()
	{
		this.SetViewButtonMessage(m_DetailPanel, "DETAIL_CLOSE", "Anchor_Center/Dialog/Button_Close");
		
		// Hidden until OpenDetail; only the close button is wired here.
		m_DetailPanel.SetActive(false);
	}
	
	//装備しているモデルをロードするステート

	private void StateModelLoad_Begin(sysStateMachine state)
	{
		string bodyId	= m_CurrentEquipIdList[0];
		string handId	= m_CurrentEquipIdList[1];
		string faceId	= m_CurrentEquipIdList[2];
		
		//装備品Idを渡す
		this.RequestChopperModelLoad("Prefabs/3DModel/",
								bodyId,
								handId,
								faceId);
	}
	
	
	private void StateModelLoad_Main(sysStateMachine state)
	{
		if (loader.IsLoaded())
		{
			state.RequestState("main");
		}
	}
	
	/// <summary>
	/// Rebuilds the model and the names label first, then the effect texts. In the tutorial, First
	/// pushes the first message and moves to SetWait, and Set pushes the second message and moves
	/// to Wait.
	/// </summary>
	private void StateModelLoad_End(sysStateMachine state)
	{
		UpdateUseEquipSlot();
		UpdateEquipEffectList();

		if (m_IsPlayableTutorial)
		{
			switch (m_TutorialStep)
			{
				case TutorialStep.First:
					
					m_TutorialState.RequestState("Text1");
					m_TutorialStep = TutorialStep.SetWait;

					break;

				case TutorialStep.Set:
					
					m_TutorialState.RequestState("Text2");
					m_TutorialStep = TutorialStep.Wait;

					break;
			}
		}
	}	
	
	/// <summary>
	/// Starts the music if it is not already playing, shows the panel, rebuilds the slot lists,
	/// opens on the body tab and rebuilds the model and names. It also restarts the intro tweens.
	/// EquipInitialize relies on the ids loaded in StateLoad_Begin to mark which items are in use.
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if (!AudioController.IsPlaying("bgm13"))
		{
			AudioController.PlayMusic("bgm13");
		}
		
		if( m_ObjPanel != null )
		{
			//状態をもとに戻す
			m_ObjPanel.SetActive(true);
			
			EquipInitialize();		//装備品のデータを格納
			DeleteButton();
			
			//ボディを装備ボタンの装備一覧をロードする
			SetDrawInformation(TouchEvent.EQUIP_BODY);
			//現在装備品反映
			UpdateUseEquipSlot();
			
			UITweener[] tweenerss = m_ObjPanel.GetComponentsInChildren<UITweener>();
			if( tweenerss != null ) {
				foreach(UITweener tween in tweenerss) {
					// Only tweens in group 100 are rewound and replayed.
					if( tween.tweenGroup != 100 ) {
						continue;
					}
					tween.ResetToBeginning();
					tween.PlayForward();
				}
			}
		}
	}
	
	/// <summary>
	/// Loads the model when the root is still empty, otherwise goes straight to main; nothing
	/// changes while the root is null.
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		if (m_ChopperModelRoot != null)
		{
			if( m_ChopperModelRoot.transform.childCount == 0 )
			{
				m_State.RequestState("modelLoad");
			}
			else
			{
				m_State.RequestState("main");
			}
		}
	}
	
	/// <summary>
	/// Outside the tutorial it may push one tips dialog, checking the first flag before the second.
	/// In the tutorial it locks scrolling and greys out the Remove button instead. m_OpenEnd is set
	/// in every case.
	/// </summary>
	protected override void StateOpen_End(sysStateMachine state)
	{
		if (HomeManager.Instance != null)
		{
			if (!m_IsPlayableTutorial)
			{
				if (HomeManager.Instance.ShouldStart_DialogTutorial5)
				{
					DebugOption.Instance.DialogTutorial_5 = false;
					
					viewController.Push("tips", new appTipsView("tips", 29));
				}
				//オデッセイ
				else if (HomeManager.Instance.ShouldStart_DialogTutorial24)
				{
					DebugOption.Instance.DialogTutorial_24 = false;
					
					viewController.Push("tips", new appTipsView("tips", 23));

				}
			}
			else
			{
				//スクロールを無効にする
				if (m_ScrollView != null)
				{
					m_ScrollView.enabled = false;
				}

				//解除ボタンを押しても無駄
				GameObject removeButton = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Button01/Button_Remove");
				if( removeButton != null )
				{
					UIButton[] buttons = removeButton.GetComponents<UIButton>();
					foreach( UIButton column in buttons )
					{
						column.isEnabled = false;
						column.SetState(UIButtonColor.State.Disabled, true);
						column.UpdateColor(true);
					}
				}
			}
		}
		
		m_OpenEnd = true;
	}
	
	/// <summary>
	/// When all three working ids equal the saved ones it just hides the panels and finishes the
	/// close. Otherwise it sends the new set and finishes only when the request ends.
	/// </summary>
	protected override void StateClose_Begin(sysStateMachine state)
	{
		
		string bodyId = m_CurrentEquipIdList[0];
		string oldBody = appUserParam.current.GetUseEquip_BodyID();
		string handId = m_CurrentEquipIdList[1];
		string oldHand = appUserParam.current.GetUseEquip_HandID();
		string faceId = m_CurrentEquipIdList[2];
		string oldFace = appUserParam.current.GetUseEquip_FaceID();

		//もし装備をいじっていない場合はスルー
		if( bodyId == oldBody 
		   && handId == oldHand
		   && faceId == oldFace )
		{
			if( m_ObjPanel != null ) {
				m_ObjPanel.SetActive(false);
			}
			if( m_DetailPanel != null ) {
				m_DetailPanel.SetActive(false);
			}
			
			m_CloseEnd = true;
			state.RequestState("idle");
			
			return;
		}

		// The constructor takes face, then body, then hand.
		appNetElm_EquipSet api = new appNetElm_EquipSet(faceId,bodyId,handId);
		
		// On failure the close still ends (the view was popped); the equipment stays as saved.
		api.OnError= (appNetworkElement elm) => {
			
			m_CloseEnd = true;
			state.RequestState("idle");
			
			return;
		};
		
		api.OnSuccess = (appNetworkElement elm) => {
			
			appNetElm_EquipSet.Response res = elm.GetResponse<appNetElm_EquipSet.Response>();
			
			
			if (res != null)
			{
				
				appUserParam.current.UpdateEquipment(res.equipment);
				
				if( m_ObjPanel != null ) {
					m_ObjPanel.SetActive(false);
				}
				
				m_CloseEnd = true;
				state.RequestState("idle");
			}
			else {
				// A null response returns to main without setting m_CloseEnd, so the player stays
				// in the view with the edits kept.
				state.RequestState("main");
			}
			
			return;
		};
		
		appNetwork.instance.RequestAdd(api);
	}
	
	protected override void StateClose_Main(sysStateMachine state)
	{
		
	}
	
	protected override void StateClose_End(sysStateMachine state)
	{
	}	
	
	
	/// <summary>
	/// Input is enabled only while in the main state and is turned off again when main ends.
	/// </summary>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		OnInputEnable();	
	}
	
	protected override void StateMain_Main(sysStateMachine state)
	{
		//ロードした後にNULCHE対策
		if( m_ChopperModelRoot != null && m_ChopperModelRoot.transform.childCount == 0 )
		{
			m_State.RequestState("modelLoad");
		}

		if (m_IsPlayableTutorial)
		{
			m_TutorialState.Update();
		}
	}
	
	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();		
	}



	// 現在装着アイテム


	private bool _RemoveEquip()
	{
		List<EquipData> equipList = null;
		string id = string.Empty;
		switch(m_DrawEquip)
		{
			case TouchEvent.EQUIP_BODY: 
				{	
					equipList = m_BodyEquip;
					id = m_CurrentEquipIdList[0];
					m_CurrentEquipIdList[0] = null;
				} break;

			case TouchEvent.EQUIP_HAND:
				{
					equipList = m_HandEquip;
					id = m_CurrentEquipIdList[1];
					m_CurrentEquipIdList[1] = null;
				} break;

			case TouchEvent.EQUIP_FACE: 
				{
					equipList = m_FaceEquip;
					id = m_CurrentEquipIdList[2];
					m_CurrentEquipIdList[2] = null;
				} break;
		}

		//省略チェック
		if (string.IsNullOrEmpty(id))
		{
			return false;
		}

		foreach(EquipData temp in equipList)
		{
			if(temp.id == id)
			{
				temp.useFlg = false;
				//解除してるからキャンセル
				m_selectObj = null;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Empties the slot first so the slot holds at most one id. It then stores the id only if it is
	/// in the current tab's list, so an unknown id leaves the slot empty and returns false. For
	/// example, setting "EquipB" on the body tab with "EquipA" worn gives slot 0 = "EquipB" and
	/// clears EquipA's flag.
	/// </summary>
	private bool _SetEquip(string id)
	{
		//解除チェック
		_RemoveEquip();
		
		
		List<EquipData> equipList = null;
		switch(m_DrawEquip)
		{
			case TouchEvent.EQUIP_BODY: 
				{	
					equipList = m_BodyEquip;
				} break;
				
			case TouchEvent.EQUIP_HAND:
				{
					equipList = m_HandEquip;
				} break;
				
			case TouchEvent.EQUIP_FACE: 
				{
					equipList = m_FaceEquip;
				} break;
		}
		
		foreach(EquipData temp in equipList)
		{
			if(temp.id == id)
			{
				temp.useFlg = true;
				switch(m_DrawEquip)
				{
					case TouchEvent.EQUIP_BODY: 
						{	
							m_CurrentEquipIdList[0] = temp.id;
						} break;
						
					case TouchEvent.EQUIP_HAND:
						{
							m_CurrentEquipIdList[1] = temp.id;
						} break;
						
					case TouchEvent.EQUIP_FACE: 
						{
							m_CurrentEquipIdList[2] = temp.id;
						} break;
				}
				return true;
								
			}		
		}	

		return false;
	}

	// 装備一覧初期化
	private void EquipInitialize()
	{
		//一旦クリア
		m_BodyEquip.Clear();
		m_HandEquip.Clear();
		m_FaceEquip.Clear();

		for(int i = 0 ,count = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.EQUIP); i < count; i++) {
			appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, i);
			if( item == null ) {
				continue;
			}

			appEquipmentDB.EquipDefaultData def = appEquipmentDB.GetEquipData(item.Id);

			bool use = _CheckUseEquip(item.Id);

			EquipData dat = new EquipData(item.Id,(int)item.Rank,use);

			switch(def.Category) {
			case appEquipmentDB.EquipCategory.BODY:
					m_BodyEquip.Add(dat);
					break;
			case appEquipmentDB.EquipCategory.HAND:
					m_HandEquip.Add(dat);
					break;
			case appEquipmentDB.EquipCategory.FACE:
					m_FaceEquip.Add(dat);
					break;
			}
		}
	}

	/// <summary>
	/// Matches the id against all three slots, not only the slot of the item's own category.
	/// </summary>
	private bool _CheckUseEquip(string id)
	{
		if(m_CurrentEquipIdList[0] == id) {
			return true;
		}
		if(m_CurrentEquipIdList[1] == id) {
			return true;
		}
		if(m_CurrentEquipIdList[2] == id) {
			return true;
		}	
		return false;
	}
	
	
	//データをセットする
	private void SetDrawInformation(TouchEvent nowDraw)
	{
		m_DrawEquip = nowDraw;	//何を装備するか記憶
		
		// Destroy takes effect only at the end of the frame, so the old buttons are still grid
		// children while the rest of this method runs.
		DeleteButton();
		
		switch(m_DrawEquip) {
		case TouchEvent.EQUIP_BODY:
			EquipBodyInitialize();
			break;
		case TouchEvent.EQUIP_HAND:
			EquipHandInitialize();
			break;
		case TouchEvent.EQUIP_FACE:
			EquipFaceInitialize();	
			break;
		}
	
		//スクロールバーを先頭へ
		if( m_ScrollView != null )
		{
			m_ScrollView.ResetPosition();
		}

		UpdateTab();	//Scroll生成後にタブを更新
		UpdateButton();	//Scroll生成後にボタンを更新
	}
	
	
	//ボディの初期化
	private void EquipBodyInitialize()
	{
		int buttonId = 0;

		//プレハブから複製して生成
		for(int i = 0; i < m_BodyEquip.Count; i++) 
		{
			EquipData data = m_BodyEquip[i];

			AddButton(buttonId,data);

			buttonId++;		
		}
		
		CheckEnableScroll();
		
		ScrollbarUpdate(buttonId);
	}
	
	
	//腕の初期化
	private void EquipHandInitialize()
	{		
		int buttonId = 0;

		//プレハブから複製して生成
		for(int i = 0; i < m_HandEquip.Count; i++) 
		{
			EquipData data = m_HandEquip[i];	

			AddButton(buttonId,data);
			
			buttonId++;		
		}
		
		CheckEnableScroll();
		
		ScrollbarUpdate(buttonId);
	}
	
	//顔の初期化	
	private void EquipFaceInitialize()
	{
		int buttonId = 0;

		//プレハブから複製して生成
		for(int i = 0; i < m_FaceEquip.Count; i++) 
		{
			EquipData data = m_FaceEquip[i];	

			AddButton(buttonId,data);
			
			buttonId++;		
		}
		
		CheckEnableScroll();
		
		ScrollbarUpdate(buttonId);
	}

	
    /// スクロールの無効、有効設定
	private void CheckEnableScroll()
	{
		if(m_DragScrollItemList != null)
		{
			if(m_DragScrollItemList.Count <= 5)
			{
				foreach(UIDragScrollView value in m_DragScrollItemList)
				{
					value.enabled = false;
				}
			}
			m_DragScrollItemList.Clear();
		}
	}
	
	//スクロールバーの演出処理
	private void ScrollbarUpdate(int itemNum)
	{
		//アイテムが一定数以下なら非表示にする
		if(itemNum < 5)
		{
			m_ScrollView.verticalScrollBar.gameObject.SetActive(false);
		}
		else
		{
			m_ScrollView.verticalScrollBar.gameObject.SetActive(true);
		}
	}
	
	//現在装備一覧の更新
	private void UpdateUseEquipSlot()
	{
		//モデルは一度削除して再度生成
		Vector3 lastEulerAngles = new Vector3(0.0f, 150.0f, 0.0f);
		if (m_ChopperModel != null)lastEulerAngles = m_ChopperModel.transform.localEulerAngles;
		DeleteChopperModel();
		CreateChopperModel(lastEulerAngles);

		string equipNameList = string.Empty;
		
		//現在使用している装備の名前を取得する
		m_EquipEffectDictionary.Clear();
		string[]	equips = new string[3]{
								m_CurrentEquipIdList[0],
								m_CurrentEquipIdList[1],
								m_CurrentEquipIdList[2]
								};
		for( int slot = 0;slot < equips.Length;slot++ )
		{
			if( string.IsNullOrEmpty(equips[slot]) ) {
				continue;
			}
			// Only slot ids containing "Equip" that resolve to an owned item with default data add
			// a name.
			if(equips[slot].Contains("Equip") == true)
			{
				appUserParam.HaveEquipItem useEquipItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP,equips[slot]) as appUserParam.HaveEquipItem;
				if( useEquipItem == null ) {
					continue;
				}
				appEquipmentDB.EquipDefaultData def = appEquipmentDB.GetEquipData(useEquipItem.Id);
				if( def == null ) {
					continue;
				}
				equipNameList += def.GetName()+"\n";
			
			}
		}
		
		//1つもつけていなかったら
		if(string.IsNullOrEmpty(equipNameList))
		{

			string str = this.GetUIMessageFromMessageParam("Panel_Closet", "Label", "info00");
			equipNameList += str+"\n";
		}
		
		if( m_EffectLabel != null )
		{
			m_EffectLabel.text = equipNameList;
		}
	}

	//エフェクトList更新
	private void UpdateEquipEffectList()
	{
		bool slotRelease = false;
		m_EquipEffectDictionary.Clear();
		
		string[]	equips = new string[3]{
			m_CurrentEquipIdList[0],
			m_CurrentEquipIdList[1],
			m_CurrentEquipIdList[2]
		};
		for( int slot = 0;slot < equips.Length;slot++ )
		{
			if( string.IsNullOrEmpty(equips[slot]) ) {
				continue;
			}
			if(equips[slot].Contains("Equip") == true)
			{
				//スロット解放装備はここで見分けるとよい
				appUserParam.HaveEquipItem useEquipItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP,equips[slot]) as appUserParam.HaveEquipItem;
				if( useEquipItem == null ) {
					continue;
				}
				appEquipmentDB.EquipDefaultData def = appEquipmentDB.GetEquipData(useEquipItem.Id);
				if( def.SlotRelease == true )
				{
					slotRelease = true;
				}
			
				// Each equipped item adds its effects at its own rank and then its additional
				// effects, both summed into the same dictionary.
				appEquipmentDB.EquipLevelInfo lvInfo = appEquipmentDB.GetEquipLevelInfo(useEquipItem.Id,(int)useEquipItem.Rank);
				SetEquipEffect(useEquipItem.Id,lvInfo);
				
				lvInfo = appEquipmentDB.GetEquipLevelInfo(useEquipItem.Id,appEquipmentDB.AdditionalEffKey);
				SetEquipEffect(useEquipItem.Id,lvInfo);

			}
		}
		
		string effInfo = string.Empty;
		List<string> effInfoPositive = new List<string>();
		List<string> effInfoNegative = new List<string>();
		float effValue = 0;

		List<appEquipmentDB.EquipEffect> bonusEffectList = appUserParam.current.GetTotalDressingBonusEffectList();
		if( bonusEffectList != null )
		{
			//着せ替えレベル
			string dressingBonusMsg = this.GetUIMessageFromMessageParam("Panel_Closet", "Label", "info01");
			int lv = appUserParam.current.GetTotalDressingLevel();
			effInfo += dressingBonusMsg.Replace("{0}",lv.ToString())+"\n";
			// Numbers the message keys effect00, effect01 and so on, in list order, counting only
			// the entries that are shown with the generic message.
			int dressBonusId = 0;
			for(int i = 0;i < bonusEffectList.Count;i++)
			{
				if( appEquipmentDB.EffectTypeTable.ContainsKey(bonusEffectList[i].Effect) == false )
				{
					continue;
				}
				
				effValue = bonusEffectList[i].EffectShowValue;
				if( appEquipmentDB.EffectTypeTable[bonusEffectList[i].Effect] == appEquipmentDB.EffectType.CoolTimeSub )
				{
					//着せ替えレベル
					string dressMsg = this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info04");
					// NGUI colour markup: the text is wrapped in white and closed with [-], and
					// the replace below turns it red once the value reaches CoolTimeSubMax.
					dressMsg = "[ffffff]" + dressMsg.Replace("{0}",effValue.ToString("#0.##")) + "[-]";

					//Max値超えていたら赤文字
					if( effValue >= appEquipmentDB.CoolTimeSubMax )
					{
						dressMsg = dressMsg.Replace("[ffffff]","[ff0000]");
					}
					
					effInfo += dressMsg + "\n";
				}
				else if( appEquipmentDB.EffectTypeTable[bonusEffectList[i].Effect] != appEquipmentDB.EffectType.None )
				{
					//着せ替えレベル
					string dressMsg = this.GetUIMessageFromMessageParam("Panel_Closet", "DressingBonus", "effect"+dressBonusId.ToString("00"));
					dressMsg = "[ffffff]" + dressMsg.Replace("{0}",effValue.ToString("#0.##")) + "[-]";
					dressBonusId++;

					effInfo += dressMsg + "\n";
				}
			}
			
			// Shown as a percentage change. For example, a bonus of 1.15 gives 15, and 0.96 gives
			// -4, which is printed in red; the format keeps one decimal at most.
			effValue = GetChopperBonus() * 100.0f - 100.0f;
			string drsMsg = this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info00");
			// The [-] closes the colour tag that is added to effInfo just before drsMsg.
			drsMsg = drsMsg.Replace("{0}" ,effValue.ToString("#0.#")) + "[-]";
			if( effValue < 0 )
			{
				effInfo += "[ff0000]";
			}
			else
			{
				effInfo += "[ffffff]";
			}
			effInfo += drsMsg;
		}
		
		//先にえふぇくと
		string labelPath = "Anchor_Center/Dialog/Label/Label_info1";
		this.FindAndSetMessageToLabel( m_DetailPanel , labelPath , effInfo );
		
		effInfo = string.Empty;
		//通常アイテム効果
		if( m_EquipEffectDictionary.Count == 0 )
		{
			string str = this.GetUIMessageFromMessageParam("Panel_Closet", "Label", "info00");
			effInfo += str + "\n";			
		}
		else
		{
			string sign = string.Empty;
			foreach( string key in m_EquipEffectDictionary.Keys )
			{
				EquipEffect equipEffect = m_EquipEffectDictionary[key];
				// Classified before the value is made positive, so isNegative sees the raw sign.
				bool isNegative = equipEffect.isNegative();
				sign = string.Empty;
				
				//マイナス効果
				if( equipEffect.EffectValue < 0 )
				{
					// A negative sum is shown as its size with the name's "+" turned into "-". For
					// example, a name with "+" and a value of -3.5 prints with "-" and 3.5.
					equipEffect.EffectName = equipEffect.EffectName.Replace("+","-");
					equipEffect.EffectValue = Mathf.Abs(equipEffect.EffectValue);
					
				}
				// This effect type prints its name alone, with no value or unit.
				if( appEquipmentDB.EffectTypeTable[equipEffect.Type] == appEquipmentDB.EffectType.LongAttackInvincible )
				{
					sign += equipEffect.EffectName + "\n";
				}
				else
				{
					// Up to two decimals, so 2.50 prints as 2.5 followed by the unit.
					sign += equipEffect.EffectName + " " + equipEffect.EffectValue.ToString("0.##")+ equipEffect.EffectUnit + "\n";
				}
				
				if( isNegative )
				{
					effInfoNegative.Add(sign);
				}
				else
				{
					effInfoPositive.Add(sign);
				}
			}
		}
		
		//まずは良い効果から追加
		foreach( string effInfoIt in effInfoPositive )
		{
			effInfo += effInfoIt;
		}
		
		//スロット解放効果
		if(slotRelease)
		{
			string slotMsg = this.GetUIMessageFromMessageParam("Common", "Label", "slotrelease");

			effInfo += slotMsg+"\n";
		}
		
		//わるい効果を追加
		if( effInfoNegative.Count > 0 )
		{
			effInfo += "[ff0000]";
			foreach( string effInfoIt in effInfoNegative )
			{
				effInfo += effInfoIt;
			}
			effInfo += "[-]";
		}
		
		labelPath = "Anchor_Center/Dialog/Label/Label_info3";
		this.FindAndSetMessageToLabel( m_DetailPanel , labelPath , effInfo );
	}
	
	/// <summary>
	/// Turns one level entry into dictionary lines. Name and unit come by position from the item's
	/// default data, using the additional-effect texts when the level key is AdditionalEffKey.
	/// Lines with the same name and target are summed: two items giving 5 and 3 under one key end
	/// as a single line of 8 that keeps the first line's type and unit.
	/// </summary>
	private void SetEquipEffect(string equipId,appEquipmentDB.EquipLevelInfo levelinfo)
	{
		if( levelinfo == null ) {
			return;
		}
		List<appEquipmentDB.EquipEffect> level_effectlist = levelinfo.m_EquipEffect;
		appEquipmentDB.EquipDefaultData defaultEquip = appEquipmentDB.GetEquipData(equipId);
		if( level_effectlist == null ) {
			return;
		}
		if( defaultEquip == null ) {
			return;
		}
		for(int i = 0; i < level_effectlist.Count; i++) {
			EquipEffect effect = new EquipEffect();
			effect.Type = level_effectlist[i].Effect;
			if( levelinfo.LevelKey ==  appEquipmentDB.AdditionalEffKey ) {
				effect.EffectName = defaultEquip.GetAdditonalEffectName(i);
				effect.EffectUnit = defaultEquip.GetAdditonalEffectUnit(i);
			} else {
				effect.EffectName = defaultEquip.GetEffectName(i);
				effect.EffectUnit = defaultEquip.GetEffectUnit(i);
			}

			if (m_EquipEffectDictionary.ContainsKey(effect.EffectName+level_effectlist[i].Target))
			{
				effect = m_EquipEffectDictionary[effect.EffectName+level_effectlist[i].Target];
				effect.EffectValue += level_effectlist[i].EffectShowValue;
			}
			else
			{
				effect.EffectValue = level_effectlist[i].EffectShowValue;
			}
			
			m_EquipEffectDictionary[effect.EffectName+level_effectlist[i].Target] = effect;
		}
		
	}

	
	/// ボタン追加
	private GameObject AddButton(int Id,EquipData data)
	{	
		if( m_ButtonObj01 == null || m_ButtonObj02 == null ) {
			return null;
		}
		GameObject dupObj = null;
		if( Id%2 == 0)
		{
			dupObj = OP13Util.InstantiateUIObject(m_ButtonObj01);
		}
		else
		{
			dupObj = OP13Util.InstantiateUIObject(m_ButtonObj02);
		}
		
		Vector3 orgScale = dupObj.transform.localScale;
		dupObj.transform.parent = m_Grid.transform;
		dupObj.transform.localScale = orgScale; //親Transformが持つscaleの影響を受けないように
		
		float setDistance = 84.0f;
		if( m_GridHeight > 0 )
		{
			setDistance = m_GridHeight;
		}
		dupObj.transform.localPosition = new Vector3(0.0f,-setDistance*Id,0.0f);	
		dupObj.name = data.id;	

		//スクロール有効、無効の追加
		if(m_DragScrollItemList != null && m_DragScrollItemList.Count <= 5)
		{
			UIDragScrollView uidragscroll = dupObj.GetComponent<UIDragScrollView>();
			if(uidragscroll != null)
			{
				m_DragScrollItemList.Add(uidragscroll);
			}
		}

		appEquipmentDB.EquipDefaultData def = appEquipmentDB.GetEquipData(data.id);
		string plusRank = string.Empty;
		if( (data.rank-1) > 0 )
		{
			plusRank += " +"+(data.rank-1).ToString();
		}
		//名前とアイコン
		GameObject icon = this.FindObject( dupObj , "Icon" );
		if( icon != null )
		{
			UITexture tex = icon.GetComponent<UITexture>();
			if( tex != null && m_RequestPackEquip != null ) {
				sysResources.PackObject pack = m_RequestPackEquip.LoadPackObject(def.GetId()+".png",typeof(Texture2D),false);
				if( pack != null ) {
					tex.mainTexture = pack.texture;
				}
			}
		}
		this.FindAndSetMessageToLabel( dupObj , "Name" , def.GetName()+plusRank );
		
		
		UIButtonViewMessage msg = dupObj.GetComponent<UIButtonViewMessage>();
		if( msg != null ) {
			msg.eventGroup = "view";
			// Routes the touch to this view's SELECT handler, OnTouchItem, with the button object
			// attached to the message.
			msg.eventType =  GetId() + "@SELECT";
			msg.values.AddField(null, dupObj);
		}
		
		//成長度
		GameObject gauge = this.FindObject( dupObj , "Gauge" );
		if( gauge != null )
		{
			appUserParam.HaveEquipItem equipItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP,data.id) as appUserParam.HaveEquipItem;
			if( equipItem != null ) {
				this.SetDressLevelSlider(gauge,equipItem);
			}
		}
		
		dupObj.SetActive(true);	

		return dupObj;	
	}

	/// <summary>
	/// Only grid children are destroyed; the templates survive because Panel_Initialize moved them
	/// under the scroll view.
	/// </summary>
	private void DeleteButton()
	{
		if( m_Grid == null ) {return;}
		
		foreach (Transform child in m_Grid.transform) {
			GameObject.Destroy(child.gameObject);
		}	
		
	}
	
	//タブの更新
	private void UpdateTab()
	{
		GameObject tabObj = this.FindObject(m_ObjPanel, "Anchor_Center/WindowRight/ButtonTab");	//ButtonTab
		if( tabObj == null )
		{
			return;
		}
		for(int i = 0;i < tabObj.transform.childCount;i++)
		{
			GameObject btnActive = this.FindObject(tabObj, "Button" + (i+1).ToString("000") + "/Active");
			GameObject btnNonActive = this.FindObject(tabObj, "Button" + (i+1).ToString("000") + "/NonActive");
			if( btnActive == null || btnNonActive == null )
			{
				continue;
			}
			btnActive.SetActive(false);
			btnNonActive.SetActive(false);
			
			if (m_DrawEquip == ((TouchEvent)(i+1)))
			{
				btnActive.SetActive(true);
			}
			else
			{
				btnNonActive.SetActive(true);
			}
		}

		//タブ変更したら、前選んでいたボタンを非表示に
		m_selectObj = string.Empty;
	}
	
	//ButtonのカーソルUpdate
	private void UpdateButton()
	{
		if( m_Grid == null ) {return;}

		string nowObjName = string.Empty;
		switch(m_DrawEquip) {
		case TouchEvent.EQUIP_BODY:
			nowObjName = m_CurrentEquipIdList[0];
			break;
		case TouchEvent.EQUIP_HAND:
			nowObjName = m_CurrentEquipIdList[1];
			break;
		case TouchEvent.EQUIP_FACE:
			nowObjName = m_CurrentEquipIdList[2];
			break;
		}


		foreach (Transform child in m_Grid.transform) {
			GameObject childEquipObj = this.FindObject(child.gameObject , "Select/bg_select");
			GameObject childObj = this.FindObject(child.gameObject , "Select/bg_Equip");
			if( childObj == null || childEquipObj == null )
			{
				continue;
			}
			
			childObj.SetActive(false);
			childEquipObj.SetActive(false);
			
			if(child.gameObject.name == nowObjName)
			{
				childEquipObj.SetActive(true);
			}
		}
	}

	// Chopperモデル作成
	private void CreateChopperModel(Vector3 preAngle)
	{
		if( m_ChopperModelRoot == null )
		{
			return;
		}
		
		//Prefabをつくる
		this.SetChopperModelPrefab(ref m_BodyModel,
								ref m_HandModel_R,
								ref m_HandModel_L,
								ref m_FaceModel);
		
		//生成
		m_ChopperModel = this.CreateChopperClosetModel(m_ChopperModelRoot.transform,
													Vector3.zero,
													Vector3.one,
													m_BodyModel,
													m_HandModel_R,
													m_HandModel_L,
													m_FaceModel);	
		if( m_ChopperModel != null ) {
			m_ChopperModel.transform.localEulerAngles = preAngle;
		}
	}

	/// <summary>
	/// Emptying the root is what the open and main states test to decide on a model reload.
	/// </summary>
	private void DeleteChopperModel()
	{
		//子オブジェクト全破棄
		this.DeleteAllChild(m_ChopperModelRoot);		
	}
	
	//チコプタモデルを待機モーションに変える
	private void PlayNeutralAnimation()
	{
		if( m_ChopperModel == null )
		{
			return;
		}
				
		Animator childAnim = null;
		Vector3 preAngle = m_ChopperModel.transform.localEulerAngles;
		//再生すると向きが変わるのでその対処
		childAnim = m_ChopperModel.GetComponent<Animator>();
		if( childAnim != null )
		{
			if( !childAnim.GetCurrentAnimatorStateInfo(0).IsName("Neutral") )
			{
				childAnim.Play("Neutral");
				m_ChopperModel.transform.localEulerAngles = preAngle;
			}
		}
	}

	/// <summary>
	/// Locks the Remove and Detail buttons for the rest of the tutorial, then pushes a message view
	/// with two entries.
	/// </summary>
	private void TutorialStateText1_Begin(sysStateMachine state)
	{
		GameObject removeButton = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Button01/Button_Remove");
		if (removeButton != null)
		{
			BoxCollider[] collider = removeButton.GetComponents<BoxCollider>();
			foreach (BoxCollider column in collider)
			{
				column.enabled = false;
			}
		}
		
		GameObject detailButton = this.FindObject(m_ObjPanel, "Anchor_Center/WindowLeft/Info_window/Button_detail");
		if (detailButton != null)
		{
			BoxCollider[] collider = detailButton.GetComponents<BoxCollider>();
			foreach (BoxCollider column in collider)
			{
				column.enabled = false;
			}
		}
		
		appTutorialMessageView.InitParam initParam = new appTutorialMessageView.InitParam();
		
		initParam.arrayKey = "Panel_Tutorial01";
		initParam.setKey = "Message";
		initParam.fields = new string[] { "info28", "info29" };

		viewController.Push("tutorialMessage", new appTutorialMessageView("tutorialMessage", initParam));
	}
	
	private void TutorialStateText1_Main(sysStateMachine state)
	{
		
	}
	
	private void TutorialStateText1_End(sysStateMachine state)
	{
		
	}
	
	/// <summary>
	/// Disables every tab button, inactive ones included, so the player stays on the body tab, and
	/// shows the pointing hand. OnTouchItem moves the step on once an item is touched.
	/// </summary>
	private void TutorialStateWaitSet_Begin(sysStateMachine state)
	{
		GameObject tabObj = this.FindObject(m_ObjPanel, "Anchor_Center/WindowRight/ButtonTab");
		if (tabObj == null)
		{
			return;
		}
		
		UIButton[] columns = tabObj.transform.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton column in columns)
		{
			column.isEnabled = false;
		}
		
		//hand
		if (TutorialManager.Instance != null)
		{
			GameObject kungfoObj = TutorialManager.Instance.HandKungfo;

			if (kungfoObj != null)
			{
				TutorialManager.Instance.SetActiveHand(kungfoObj, true);
			}
		}
	}
	
	private void TutorialStateWaitSet_Main(sysStateMachine state)
	{
		
	}
	
	/// <summary>
	/// Hides the cut-in text and the pointing hand when the machine leaves this state.
	/// </summary>
	private void TutorialStateWaitSet_End(sysStateMachine state)
	{
		TutorialCutinText.Instance.Hide();
		
		//hand
		if (TutorialManager.Instance != null)
		{
			GameObject kungfoObj = TutorialManager.Instance.HandKungfo;
			
			if (kungfoObj != null)
			{
				TutorialManager.Instance.SetActiveHand(kungfoObj, false);
			}
		}
	}

	/// <summary>
	/// Disables every collider in the grid so no other item can be chosen, then pushes the second
	/// message view with three entries.
	/// </summary>
	private void TutorialStateText2_Begin(sysStateMachine state)
	{
		if (m_Grid != null)
		{
			BoxCollider[] columns = m_Grid.transform.GetComponentsInChildren<BoxCollider>(true);
			foreach (BoxCollider column in columns)
			{
				column.enabled = false;
			}
		}
		
		appTutorialMessageView.InitParam initParam = new appTutorialMessageView.InitParam();
		
		initParam.arrayKey = "Panel_Tutorial01";
		initParam.setKey = "Message";
		initParam.fields = new string[] { "info30", "info31", "info32" };
		
		viewController.Push("tutorialMessage", new appTutorialMessageView("tutorialMessage", initParam));
	}
	
	private void TutorialStateText2_Main(sysStateMachine state)
	{
		
	}
	
	private void TutorialStateText2_End(sysStateMachine state)
	{
		
	}

	private void TutorialStateWait_Begin(sysStateMachine state)
	{
		
	}
	
	/// <summary>
	/// A mouse press or running longer than TUTORIAL_AUTO_DO_NEXT_SECONDS moves the tutorial to
	/// Finish.
	/// </summary>
	private void TutorialStateWait_Main(sysStateMachine state)
	{
		if (Input.GetMouseButtonDown(0))
		{
			state.RequestState("Finish");
			m_TutorialStep = TutorialStep.Finish;
			
			return;
		}
		
		if (state.time > GameDefines.Instance.TUTORIAL_AUTO_DO_NEXT_SECONDS)
		{
			state.RequestState("Finish");
			m_TutorialStep = TutorialStep.Finish;
			
			return;
		}
	}
	
	private void TutorialStateWait_End(sysStateMachine state)
	{
		
	}

	/// <summary>
	/// Saves the equipment like StateClose_Begin, but every outcome requests Idle. Leaving Finish
	/// runs TutorialStateFinish_End, so the completion report is sent whether or not the save
	/// succeeded.
	/// </summary>
	private void TutorialStateFinish_Begin(sysStateMachine state)
	{
		string bodyId = m_CurrentEquipIdList[0];
		string oldBody = appUserParam.current.GetUseEquip_BodyID();
		string handId = m_CurrentEquipIdList[1];
		string oldHand = appUserParam.current.GetUseEquip_HandID();
		string faceId = m_CurrentEquipIdList[2];
		string oldFace = appUserParam.current.GetUseEquip_FaceID();
		
		//もし装備をいじっていない場合はスルー
		if (bodyId == oldBody
		    && handId == oldHand
		    && faceId == oldFace)
		{
			if (m_ObjPanel != null)
			{
				m_ObjPanel.SetActive(false);
			}
			
			state.RequestState("Idle");
			
			return;
		}
		
		appNetElm_EquipSet api = new appNetElm_EquipSet(faceId, bodyId, handId);
		
		api.OnError = (appNetworkElement elm) =>
		{
			state.RequestState("Idle");
			
			return;
		};
		
		api.OnSuccess = (appNetworkElement elm) =>
		{
			appNetElm_EquipSet.Response res = elm.GetResponse<appNetElm_EquipSet.Response>();
			
			
			if (res != null)
			{
				appUserParam.current.UpdateEquipment(res.equipment);
				
				if (m_ObjPanel != null)
				{
					m_ObjPanel.SetActive(false);
				}
				
				m_CloseEnd = true;
				state.RequestState("Idle");
			}
			else
			{
				state.RequestState("Idle");
			}
			
			return;
		};
		
		appNetwork.instance.RequestAdd(api);
	}
	
	private void TutorialStateFinish_Main(sysStateMachine state)
	{
		
	}
	
	/// <summary>
	/// Clears the debug tutorial flag and reports this tutorial step as done. On success it updates
	/// the local tutorial data, stops all audio and returns to Home; on error it returns to Home
	/// straight away.
	/// </summary>
	private void TutorialStateFinish_End(sysStateMachine state)
	{
		if (DebugOption.Instance != null)
		{
			DebugOption.Instance.sholdStart_Tutorial2 = false;
		}

		//チュートリアルを終了
		appNetElm_TutorialSet api = new appNetElm_TutorialSet((int)appUserParam.TutotialStep.PLAYABLE_EQUIP);
		
		api.OnError = (appNetworkElement elm) =>
		{
			ManagerBase.current.LoadLevelAsync("Home");
			return;
		};
		
		api.OnSuccess = (appNetworkElement elm) =>
		{
			// The response is read from api, the same request object that was sent.
			appNetElm_TutorialSet.Response res = api.GetResponse<appNetElm_TutorialSet.Response>();
			
			if (res != null)
			{
				appUserParam.current.UpdateTutorialList(res.tutorial_list);
			}
			
			if(appUserParam.isValid)
			{
				appUserParam.current.SetTutorialStep(appUserParam.TutotialStep.PLAYABLE_EQUIP);
			}
			
			AudioController.StopAll();
			
			ManagerBase.current.LoadLevelAsync("Home");
			
			return;
		};
		
		appNetwork.instance.RequestAdd(api);
	}

	/// <summary>
	/// Sums the normalScoreMagAdd values and the FinalScoreDownMag values over each filled slot's
	/// rank effects and additional effects, the dressing bonuses and the transform data's
	/// ScoreBonus. A down sum above zero then scales the result. These use EffectValue, while the
	/// effect lists print EffectShowValue.
	/// </summary>
	private float GetChopperBonus()
	{
		float addScore = 0f;
		float subScore = 0f;

		//GetChopperScore
		string bodyId = m_CurrentEquipIdList[0];
		string handId = m_CurrentEquipIdList[1];
		string faceId = m_CurrentEquipIdList[2];
		
		// Only slot ids containing "Equip" are read, and the item must be owned because its Rank
		// is used straight away.
		if (!string.IsNullOrEmpty(bodyId) && bodyId.Contains("Equip"))
		{
			appUserParam.HaveItem bodyitem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, bodyId);
			List<appEquipmentDB.EquipEffect> efflist = appEquipmentDB.GetEquipLevelEffectList(bodyId, (int)bodyitem.Rank);
			
			if (efflist != null)
			{
				for (int i = 0; i < efflist.Count; ++i)
				{
					if (efflist[i].Effect == "normalScoreMagAdd")
					{
						addScore = addScore + efflist[i].EffectValue;
					}

					if (efflist[i].Effect == "FinalScoreDownMag")
					{
						subScore = subScore + efflist[i].EffectValue;
					}
				}
			}

			//追加効果も探してくる
			List<appEquipmentDB.EquipEffect> addefflist = appEquipmentDB.GetEquipLevelEffectList(bodyId, appEquipmentDB.AdditionalEffKey);
			
			if (addefflist != null)
			{
				for (int i = 0; i < addefflist.Count; ++i)
				{
					if (addefflist[i].Effect == "normalScoreMagAdd")
					{
						addScore = addScore + addefflist[i].EffectValue;
					}

					if (addefflist[i].Effect == "FinalScoreDownMag")
					{
						subScore = subScore + addefflist[i].EffectValue;
					}
				}
			}
		}

		if ( !string.IsNullOrEmpty(handId) && handId.Contains("Equip") )
		{
			appUserParam.HaveItem handitem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, handId);
			List<appEquipmentDB.EquipEffect> efflist = appEquipmentDB.GetEquipLevelEffectList(handId, (int)handitem.Rank);
			
			if (efflist != null)
			{
				for (int i = 0; i < efflist.Count; ++i)
				{
					if (efflist[i].Effect == "normalScoreMagAdd")
					{
						addScore = addScore + efflist[i].EffectValue;
					}

					if (efflist[i].Effect == "FinalScoreDownMag")
					{
						subScore = subScore + efflist[i].EffectValue;
					}
				}
			}
			
			//追加効果も探してくる
			List<appEquipmentDB.EquipEffect> addefflist = appEquipmentDB.GetEquipLevelEffectList(handId, appEquipmentDB.AdditionalEffKey);
			
			if (addefflist != null)
			{
				for (int i = 0; i < addefflist.Count; ++i)
				{
					if (addefflist[i].Effect == "normalScoreMagAdd")
					{
						addScore = addScore + addefflist[i].EffectValue;
					}

					if (addefflist[i].Effect == "FinalScoreDownMag")
					{
						subScore = subScore + addefflist[i].EffectValue;
					}
				}
			}
		}

		if (!string.IsNullOrEmpty(faceId) && faceId.Contains("Equip"))
		{
			appUserParam.HaveItem faceitem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, faceId);
			List<appEquipmentDB.EquipEffect> efflist = appEquipmentDB.GetEquipLevelEffectList(faceId, (int)faceitem.Rank);
			
			if (efflist != null)
			{
				for (int i = 0; i < efflist.Count; ++i)
				{
					if (efflist[i].Effect == "normalScoreMagAdd")
					{
						addScore = addScore + efflist[i].EffectValue;
					}

					if (efflist[i].Effect == "FinalScoreDownMag")
					{
						subScore = subScore + efflist[i].EffectValue;
					}
				}
			}
			
			//追加効果も探してくる
			List<appEquipmentDB.EquipEffect> addefflist = appEquipmentDB.GetEquipLevelEffectList(faceId, appEquipmentDB.AdditionalEffKey);
			
			if (addefflist != null)
			{
				for (int i = 0; i < addefflist.Count; ++i)
				{
					if (addefflist[i].Effect == "normalScoreMagAdd")
					{
						addScore = addScore + addefflist[i].EffectValue;
					}

					if (addefflist[i].Effect == "FinalScoreDownMag")
					{
						subScore = subScore + addefflist[i].EffectValue;
					}
				}
			}
		}
		
		//着せ替えレベルでの加算
		List<appEquipmentDB.EquipEffect> bonusEffectList = appUserParam.current.GetTotalDressingBonusEffectList();
		if (bonusEffectList != null)
		{
			for (int i = 0; i < bonusEffectList.Count; ++i)
			{
				if (bonusEffectList[i].Effect == "normalScoreMagAdd")
				{
					addScore = addScore + bonusEffectList[i].EffectValue;
				}

				if (bonusEffectList[i].Effect == "FinalScoreDownMag")
				{
					subScore = subScore + bonusEffectList[i].EffectValue;
				}
			}
		}
		
		// The transform data's score bonus is always added, even when every slot is empty.
		appUserParam.TransformData transformData = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(0));
		addScore = addScore + transformData.ScoreBonus;
		
		//FinalScore下げ効果があれば
		if (subScore > 0)
		{
			//100(1.0)から0.8とかにする処理
			subScore = 1.0f - subScore;
			addScore = addScore * subScore;
		}
		
		return addScore;
	}
}
