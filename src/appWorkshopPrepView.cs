/*
 * Runs the workshop screen where the player tunes a craft before it starts: it reads the target
 * recipe from the controller's shared values, builds one row per recipe material plus a single
 * special-item row, and turns extra materials and special items into a higher success rate.
 * StateLoad_Begin queues the panel prefab and an icon pack, StateLoad_Main waits for both, and
 * StateLoad_End instantiates the panel, fills the MatParam list and binds widgets and button
 * events. Each touch handler changes one counter and calls RefreshUI, which runs RecalcRate first
 * and then pushes the new rate, counts and button states to the widgets. OnTouchNext writes the
 * chosen counts and final rate back into valueList and swaps this view for the creating view.
 */
using UnityEngine;
using System.Collections.Generic;

public class appWorkshopPrepView : sysViewBase
{
	// 素材パラメータ.
	private class MatParam
	{
		public appItemParam.ItemData	ItemData		= null;
		public int 						Rank			= 0;
		/// <summary>
		/// Count the player has chosen to spend; it starts equal to FlowMinNum, and the touch
		/// handlers lower it no further than FlowMinNum and raise it no further than HaveNum.
		/// </summary>
		public int						FlowUseNum		= 0;
		/// <summary>
		/// Recipe-required count; only counts above it add to the success rate.
		/// </summary>
		public int						FlowMinNum		= 0;
		/// <summary>
		/// Stays 0 when the user data has no entry for this material.
		/// </summary>
		public int						HaveNum			= 0;
		public UITexture				TextureIcon		= null;
		public UISprite					SpriteFrame		= null;
		public UILabel					LabelMustNum	= null;		// 必要数
		public UILabel					LabelHaveNum	= null;		// 所持数
		public UILabel					LabelUseNum		= null;		// 使用数
		public UIButton					ButtonUp		= null;		// 増加ボタン
		public UIButton					ButtonDown		= null;		// 減少ボタン
		
		public string					Name			= string.Empty;
		public string					TextureName		= string.Empty;
		/// <summary>
		/// Shared pack request set by the view; until SetRequestInfo is called, UpdateUI cannot
		/// load the icon texture.
		/// </summary>
		private sysResources.RequestInfo m_RequestPackItem = null;
		
		public MatParam()
		{
		}
		
		public void SetRequestInfo(sysResources.RequestInfo req)
		{
			m_RequestPackItem = req;
		}
		
		/// <summary>
		/// rate is the view's overall clamped success rate; an empty Name means no item data was
		/// found for this recipe material, so the row is blanked and both buttons are disabled.
		/// </summary>
		public void UpdateUI(float rate)
		{
			// 素材がなかったら非表示.
			if(string.IsNullOrEmpty(Name)) {
				// 素材アイコンカラー.
				if(TextureIcon != null) {
					TextureIcon.alpha = 0.0f;
				}
				// 必要数.
				if(LabelMustNum != null) {
					LabelMustNum.text = string.Empty;
				}
				// 所持数.
				if(LabelHaveNum != null) {
					LabelHaveNum.text = string.Empty;
				}
				// 使用数.
				if(LabelUseNum != null) {
					LabelUseNum.text = string.Empty;
				}
				// 追加ボタン.
				if(ButtonUp != null && ButtonUp.isEnabled == true) {
					ButtonUp.isEnabled = false;
				}
				// 減少ボタン.
				if(ButtonDown != null && ButtonDown.isEnabled == true) {
					ButtonDown.isEnabled = false;
				}
			}
			else {
				bool isMax = false;
				// Up is blocked once the total rate has reached 100, since more material would add
				// nothing, or once every owned piece is in use, e.g. HaveNum 5 and FlowUseNum 5.
				if(rate >= 100.0f || FlowUseNum >= HaveNum) {
					isMax = true;
				}
				bool isMin = false;
				// Down is blocked at the recipe requirement, so the count cannot fall below what
				// the recipe needs.
				if(FlowUseNum <= FlowMinNum) {
					isMin = true;
				}

				// 素材アイコンカラー.
				if(TextureIcon != null) {
					TextureIcon.alpha = 1.0f;
					// The icon is fetched from the pack on every refresh, but only after the pack
					// request is no longer busy.
					if(string.IsNullOrEmpty(TextureName) == false &&
						m_RequestPackItem != null && m_RequestPackItem.isBusy == false) {
						// packからテクスチャ取得.
						sysResources.PackObject packObj = m_RequestPackItem.LoadPackObject(TextureName + ".png", typeof(Texture2D));
						if(packObj != null) {
							TextureIcon.mainTexture = packObj.texture;
						}
					}
				}
				// フレーム.
				if(SpriteFrame != null && ItemData != null) {
					// SR and R get their own frames; every other rarity falls back to the N frame.
					switch(ItemData.GetRarity()) {
					case appItemParam.ItemData.Rarity.SUPERRARE:
						SpriteFrame.spriteName = "Item_Frame_SR";
						break;
					case appItemParam.ItemData.Rarity.RARE:
						SpriteFrame.spriteName = "Item_Frame_R";
						break;
					default:
						SpriteFrame.spriteName = "Item_Frame_N";
						break;
					}
				}
				// 必要数.
				if(LabelMustNum != null) {
					LabelMustNum.text = FlowMinNum.ToString();
				}
				// 所持数.
				if(LabelHaveNum != null) {
					// Shows what would remain after this craft, e.g. HaveNum 7 and FlowUseNum 3
					// gives "/4".
					LabelHaveNum.text = "/" + (HaveNum - FlowUseNum).ToString();
				}
				// 使用数.
				if(LabelUseNum != null) {
					// The use-count format comes from the message table; if the table is missing
					// the label keeps its previous text.
					appMessageParam.MessageArray array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
					if(array != null) {
						LabelUseNum.text = array.GetString("AddMaterial", "useCount");
						LabelUseNum.text = string.Format(LabelUseNum.text, FlowUseNum);
					}
				}
				// 追加ボタン.
				if(ButtonUp != null) {
					// isEnabled is written only when it differs, for both buttons below.
					if(isMax == true) {
						if(ButtonUp.isEnabled == true) {
							ButtonUp.isEnabled = false;
						}
					}
					else {
						if(ButtonUp.isEnabled == false) {
							ButtonUp.isEnabled = true;
						}
					}
				}
				// 減少ボタン.
				if(ButtonDown != null) {
					if(isMin == true) {
						if(ButtonDown.isEnabled == true) {
							ButtonDown.isEnabled = false;
						}
					}
					else {
						if(ButtonDown.isEnabled == false) {
							ButtonDown.isEnabled = true;
						}
					}
				}
			}
		}
	}

	// タッチイベント.
	private enum TouchEvent
	{
		/// <summary>
		/// Each value is both a process id in touchEvent and the suffix of the button event type,
		/// so names and order must match the button wiring.
		/// </summary>
		RETURN,
		MAT_UP,
		MAT_DOWN,
		SPITEM_UP,
		SPITEM_DOWN,
		PURCHASE,
		NEXT,
		
		/// <summary>
		/// Sizes the touch-event table in Initialize.
		/// </summary>
		MAX,
	}
	
	// チュートリアルステップ.
	private enum TutorialStep
	{
		First,
		Wait,
	}

	private GameObject		m_ObjPanel				= null;
	private	UILabel			m_LabelProbability		= null;
	private UILabel			m_LabelAddRate			= null;
	private UILabel			m_LabelUseSpItem		= null;
	private UILabel			m_LabelHaveSpItem		= null;
	private UIButton		m_ButtonSpItemUp		= null;
	private UIButton		m_ButtonSpItemDown		= null;
	
	/// <summary>
	/// Index i matches FlowMaterials[i] of the recipe and the "index" value carried by row buttons.
	/// </summary>
	private	List<MatParam>	m_MatParamList			= new List<MatParam>();
	private appRecipeParam.RecipeData	m_RecipeData	= null;
	/// <summary>
	/// Recipe base rate plus the bonus, kept between the recipe rate and 100 by RecalcRate.
	/// </summary>
	private float			m_Rate					= 0.0f;
	/// <summary>
	/// Unclamped bonus sum, shown as "(+N%)".
	/// </summary>
	private float			m_AddRate				= 0.0f;
	/// <summary>
	/// Bonus per extra material, indexed by item rank 0, 1 and 2; higher ranks use the last entry.
	/// </summary>
	private readonly float[]	ADD_MAT_ITEM_RATE	= { 2.0f, 5.0f, 10.0f };
	/// <summary>
	/// Bonus per special item used.
	/// </summary>
	private readonly float	ADD_SP_ITEM_RATE		= 20.0f;
	
	/// <summary>
	/// First special item whose boost type is CREATERATE; stays null when none exists.
	/// </summary>
	private appItemParam.ItemData	m_SpItemData	= null;
	private int						m_HaveSpItemNum	= 0;
	private int						m_UseSpItemNum	= 0;
	/// <summary>
	/// Pack holding the material and special-item icons; shared with each MatParam and unloaded in
	/// Release.
	/// </summary>
	private sysResources.RequestInfo		m_RequestPackItem	= null;

	/// <summary>
	/// Read once in Initialize; controls the disabled buy button and the tutorial text and hand.
	/// </summary>
	private bool					m_IsPlayableTutorial	= false;
	

	// コンストラクタ.
	public appWorkshopPrepView(string id) : base(id)
	{
	}
	
	// 初期化.
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		if(HomeManager.Instance != null) {
			m_IsPlayableTutorial = HomeManager.Instance.IsPlayableTutorial;
		}

		// Every handler below returns false after handling its touch.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.RETURN, (sysEventController.Message message) => 
		{
			return OnTouchReturn(message);
		});
		touchEvent.SetProcess(0, TouchEvent.MAT_UP, (sysEventController.Message message) => 
		{
			return OnTouchMatUp(message);
		});
		touchEvent.SetProcess(0, TouchEvent.MAT_DOWN, (sysEventController.Message message) => 
		{
			return OnTouchMatDown(message);
		});
		touchEvent.SetProcess(0, TouchEvent.SPITEM_UP, (sysEventController.Message message) => 
		{
			return OnTouchSpItemUp(message);
		});
		touchEvent.SetProcess(0, TouchEvent.SPITEM_DOWN, (sysEventController.Message message) => 
		{
			return OnTouchSpItemDown(message);
		});
		touchEvent.SetProcess(0, TouchEvent.PURCHASE, (sysEventController.Message message) => 
		{
			return OnTouchPurchase(message);
		});
		touchEvent.SetProcess(0, TouchEvent.NEXT, (sysEventController.Message message) => 
		{
			return OnTouchNext(message);
		});
	}

	public override void Release()
	{
		// The pack is unloaded and the panel destroyed before the base release runs.
		if(m_RequestPackItem != null) {
			m_RequestPackItem.Unload();
		}
		
		if(m_ObjPanel != null) {
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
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

	// ビューが表示される時に呼ばれます.
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		// Refreshing here rereads the owned special-item count from user data, so counts are
		// current when this view is shown again, for example after the shop view opened from
		// OnTouchPurchase.
		RefreshUI();
		if(HomeManager.Instance != null) {
			if(HomeManager.Instance.IsPlayableTutorial == false) {
				// Outside the tutorial only the first home button stays enabled while this view is
				// active; OnActiveDisable turns all four back on.
				HomeManager.Instance.SetHomeUIButtons(true, false, false, false);
			}
		}
	}

	// ビューが非表示になる時に呼ばれます.
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if(HomeManager.Instance != null) {
			if(HomeManager.Instance.IsPlayableTutorial == false) {
				HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
			}
		}
	}

	// 素材+ボタンタッチ.
	private bool OnTouchMatUp(sysEventController.Message msg)
	{
		// The index was stored on the button in StateLoad_End and selects the matching MatParam
		// row.
		int index = msg.GetValueInt("index");

		AudioController.Play(GameDefines.SE_OK);

		// Increment first, then clamp to the owned count.
		m_MatParamList[index].FlowUseNum++;
		if(m_MatParamList[index].FlowUseNum >= m_MatParamList[index].HaveNum) {
			m_MatParamList[index].FlowUseNum = m_MatParamList[index].HaveNum;
		}
		RefreshUI();
		return false;
	}

	// 素材-ボタンタッチ.
	private bool OnTouchMatDown(sysEventController.Message msg)
	{
		int index = msg.GetValueInt("index");

		AudioController.Play(GameDefines.SE_OK);

		// Decrement first, then clamp back up to the recipe requirement.
		m_MatParamList[index].FlowUseNum--;
		if(m_MatParamList[index].FlowUseNum < m_MatParamList[index].FlowMinNum) {
			m_MatParamList[index].FlowUseNum = m_MatParamList[index].FlowMinNum;
		}
		RefreshUI();
		return false;
	}

	// スペシャルアイテム+ボタンタッチ.
	private bool OnTouchSpItemUp(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		// Clamped to the owned count only; the rate cap of 100 is enforced by disabling the Up
		// button in RefreshUI.
		m_UseSpItemNum++;
		if(m_UseSpItemNum > m_HaveSpItemNum) {
			m_UseSpItemNum = m_HaveSpItemNum;
		}
		RefreshUI();
		return false;
	}

	// スペシャルアイテム-ボタンタッチ.
	private bool OnTouchSpItemDown(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		m_UseSpItemNum--;
		if(m_UseSpItemNum < 0) {
			m_UseSpItemNum = 0;
		}
		RefreshUI();
		return false;
	}
	
	// 購入ボタン.
	private bool OnTouchPurchase(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		string message = this.GetUIMessageFromMessageParam("Panel_Workshop", "ItemConf", "purchase");
		// The message contains a "<name>" placeholder that takes the special item's name.
		message = message.Replace("<name>", m_SpItemData.GetName());

		string yes = this.GetUIMessageFromMessageParam("Common", "Button", "yes");
		string no  = this.GetUIMessageFromMessageParam("Common", "Button", "no");
		// Yes pushes the shop view opened on this special item's id; No has no callback.
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			message
			, yes
			, new appCommonPopupView.Callback( () => {
				//SHOPに遷移する.
				viewController.Push("shopMain", new appShopMainView("shopMain", m_SpItemData.GetId(), true));
			})
			, no
			, null
		);
		viewController.Push("popup", new appCommonPopupView("popup", param));
		return false;
	}

	// 次へボタン.
	private bool OnTouchNext(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		
		// Recalculated here so the stored rate matches the latest counts even if no refresh
		// followed the last change.
		RecalcRate();
		
		for(int i = 0; i < m_MatParamList.Count; i++) {
			// Keys run flowMat0Num, flowMat1Num, … in recipe material order.
			valueList.SetField("flowMat" + i + "Num", m_MatParamList[i].FlowUseNum);
		}
		valueList.SetField("flowSp", m_UseSpItemNum);
		valueList.SetField("createRate", m_Rate);
		valueList.SetField("isCreating", true);
		// This view is popped before the creating view is pushed, so returning does not land back
		// on this screen.
		viewController.Pop();
		viewController.Push("workshopCreating", new appWorkshopCreatingView("workshopCreating"));
		return false;
	}

	// ステートが遷移する時に呼ばれます.
	protected override void StateChange(sysStateMachine state)
	{
	}

	// ロード開始.
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The recipe id is taken from the controller's shared values under "targetRecipe".
		string recipeId = viewController.valueList.GetFieldString("targetRecipe");
		m_RecipeData = appRecipeParam.GetRecipeData(recipeId);
		// The panel prefab is queued under key "UFPrep" whether or not the recipe was found.
		loader.RequestResource("UFPrep", "Prefabs/UI/Panel_UFProbability.prefab", typeof(GameObject));
		if(m_RecipeData != null) {
			List<string> iconNameList = new List<string>();
			// 素材アイテムアイコン取得.
			for(int i = 0; i < m_RecipeData.FlowMaterials.Count; i++) {
				appItemParam.ItemData itemData = appItemParam.GetItemData(m_RecipeData.FlowMaterials[i].Id);
				if(itemData != null) {
					// Icons are requested only for materials whose item data exists.
					iconNameList.Add(itemData.GetIconName() + ".png");
				}
			}
			// スペシャルアイテムアイコン取得.
			int spCount = appItemParam.GetItemSpNum();
			// Stops at the first special item with the CREATERATE boost; later matches are
			// ignored.
			for(int i = 0; i < spCount; i++) {
				appItemParam.ItemData spItemData = appItemParam.GetItemSpData(i);
				if(spItemData != null && spItemData.GetSpBoostType() == appItemParam.ItemData.SpBoostType.CREATERATE) {
					m_SpItemData = spItemData;
					iconNameList.Add(m_SpItemData.GetIconName() + ".png");
					break;
				}
			}
			// Packからテクスチャ取得する.
			m_RequestPackItem = appResources.instance.LoadCommonPack ("Common2/GUI/Item.pack", iconNameList.ToArray(), null, false);
		}
	}

	// ロード中.
	protected override void StateLoad_Main(sysStateMachine state)
	{
		// Both the prefab loader and the icon pack must be finished before moving on.
		if(loader.IsLoaded() == true && m_RequestPackItem != null && m_RequestPackItem.isBusy == false) {
			state.RequestState("idle"); 
		}
	}
	
	// ロード終了.
	protected override void StateLoad_End(sysStateMachine state)
	{
		// Prefab生成.
		sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("UFPrep");
		if(reqInfo != null) {
			Object obj = reqInfo.asset;
			if(obj != null) {
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);
				if(m_ObjPanel != null) {
					// The prefab's own scale is saved before AddMainAnchor and put back
					// afterwards.
					Vector3 scale = m_ObjPanel.transform.localScale;
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = scale;
				}
				// The request is removed once its asset has been instantiated.
				loader.RemoveRequestInfo(reqInfo);
			}
		}
		
		if(m_RecipeData != null) {
			// マテリアルパラメータのリストを初期化.
			InitMatParamList();

			// 素材パラメータ設定.
			for(int i = 0; i < m_RecipeData.FlowMaterials.Count; i++) {
				string itemId = m_RecipeData.FlowMaterials[i].Id;
				// Minimum and use both start at the recipe count, so the starting bonus from
				// materials is zero.
				m_MatParamList[i].FlowMinNum = m_RecipeData.FlowMaterials[i].Num;
				m_MatParamList[i].FlowUseNum = m_RecipeData.FlowMaterials[i].Num;
				appItemParam.ItemData itemData = appItemParam.GetItemData(itemId);
				if(itemData != null) {
					m_MatParamList[i].Name = itemData.GetName();
					m_MatParamList[i].TextureName = itemData.GetIconName();
					m_MatParamList[i].ItemData = itemData;
					m_MatParamList[i].Rank = itemData.GetRank();
				}
				
				// ユーザーの所持数取得.
				appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.MAT, itemId);
				if(haveItem != null) {
					m_MatParamList[i].HaveNum = (int)haveItem.Num;
				}
			}
		}
		
		// SPアイテム所持数.
		if(m_SpItemData != null) {
			// Stored so RefreshUI can reread the owned count from user data by this id on each
			// refresh.
			valueList.SetField("flowSpId", m_SpItemData.GetId());
			
			// Reset first so a missing user entry leaves 0 rather than an older value.
			m_HaveSpItemNum = 0;
			appUserParam.HaveItem haveSpItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, m_SpItemData.GetId());
			if(haveSpItem != null) {
				m_HaveSpItemNum = (int)haveSpItem.Num;
			}
		}
		
		if(m_ObjPanel != null) {
			// UIを生成する.
			// 素材のグリッド.
			GameObject objGrid = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/MaterialList/Grid");
			if(objGrid != null && objGrid.transform.childCount > 0) {
				UIGrid comGrid = objGrid.GetComponent<UIGrid>();
				// The grid's first child is the row template: row 0 reuses it and later rows are
				// clones, then Reposition lays them out; with no child, no rows get widgets and
				// UpdateUI skips the null parts.
				GameObject objBase = objGrid.transform.GetChild(0).gameObject;
				for(int i = 0; i < m_MatParamList.Count; i++) {
					GameObject objMat = objBase;
					if(i > 0) {
						objMat = OP13Util.InstantiateUIObject(objBase);
					}
					objMat.transform.parent			= objGrid.transform;
					objMat.transform.localPosition	= Vector3.zero;
					objMat.transform.localScale		= Vector3.one;

					if(m_RequestPackItem != null) {
						m_MatParamList[i].SetRequestInfo (m_RequestPackItem);
					}
					GameObject objIcon = this.FindObject(objMat, "icon");
					if(objIcon != null) {
						m_MatParamList[i].TextureIcon = objIcon.GetComponent<UITexture>();
					}
					GameObject objFrame = this.FindObject(objMat, "Item_frame");
					if(objFrame != null) {
						m_MatParamList[i].SpriteFrame = objFrame.GetComponent<UISprite>();
					}
					GameObject objLabelMust = this.FindObject(objMat, "Info/LabelNecessary");
					if(objLabelMust != null) {
						m_MatParamList[i].LabelMustNum = objLabelMust.GetComponent<UILabel>();
					}
					GameObject objLabelHave = this.FindObject(objMat, "Info/LabelPossession");
					if(objLabelHave != null) {
						m_MatParamList[i].LabelHaveNum = objLabelHave.GetComponent<UILabel>();
					}
					GameObject objLabelUse = this.FindObject(objMat, "LabelNum");
					if(objLabelUse != null) {
						m_MatParamList[i].LabelUseNum = objLabelUse.GetComponent<UILabel>();
					}
					GameObject objButtonUp = this.FindObject(objMat, "ButtonUP");
					if(objButtonUp != null) {
						m_MatParamList[i].ButtonUp = objButtonUp.GetComponent<UIButton>();
					}
					GameObject objButtonDown = this.FindObject(objMat, "ButtonDOWN");
					if(objButtonDown != null) {
						m_MatParamList[i].ButtonDown = objButtonDown.GetComponent<UIButton>();
					}
					
					// Buttons are wired only for rows with a name, sending "workshopPrep@MAT_UP"
					// or "@MAT_DOWN" with the row index.
					if(string.IsNullOrEmpty(m_MatParamList[i].Name) == false) {
						if(m_MatParamList[i].ButtonUp != null) {
							UIButtonViewMessage viewMessage = m_MatParamList[i].ButtonUp.GetComponent<UIButtonViewMessage>();
							if(viewMessage != null) {
								viewMessage.eventGroup = "view";
								viewMessage.eventType = "workshopPrep" + "@" + TouchEvent.MAT_UP;
								viewMessage.values.SetField("index", i);
							}
						}
						if(m_MatParamList[i].ButtonDown != null) {
							UIButtonViewMessage viewMessage = m_MatParamList[i].ButtonDown.GetComponent<UIButtonViewMessage>();
							if(viewMessage != null) {
								viewMessage.eventGroup = "view";
								viewMessage.eventType = "workshopPrep" + "@" + TouchEvent.MAT_DOWN;
								viewMessage.values.SetField("index", i);
							}
						}
					}
				}
				if(comGrid != null) {
					comGrid.Reposition();
				}
			}
			
			// 潜在能力成功率.
			GameObject objProbLabel = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Probability/LabelRate");
			if(objProbLabel != null) {
				m_LabelProbability = objProbLabel.GetComponent<UILabel>();
			}
			
			// 追加成功率.
			GameObject objAddRateLabel = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Probability/LabelAddRate");
			if(objAddRateLabel != null) {
				m_LabelAddRate = objAddRateLabel.GetComponent<UILabel>();
			}
			
			// アイテム使用数.
			GameObject objLabelItemUse = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Item/LabelNum");
			if(objLabelItemUse != null) {
				m_LabelUseSpItem = objLabelItemUse.GetComponent<UILabel>();
			}
			
			// アイテム所持数.
			GameObject objLabelItemHave = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Item/LabelPossession");
			if(objLabelItemHave != null) {
				m_LabelHaveSpItem = objLabelItemHave.GetComponent<UILabel>();
			}
			
			// アイテムアイコン.
			GameObject objItemIcon = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Item/icon");
			if(objItemIcon != null) {
				UITexture texture = objItemIcon.GetComponent<UITexture>();
				if(texture != null) {
					if(m_SpItemData != null) {
						if(string.IsNullOrEmpty(m_SpItemData.GetIconName()) == false &&
							m_RequestPackItem != null && m_RequestPackItem.isBusy == false) {
							// packからテクスチャ取得.
							sysResources.PackObject packObj
								= m_RequestPackItem.LoadPackObject(m_SpItemData.GetIconName() + ".png", typeof(Texture2D));
							if(packObj != null) {
								texture.mainTexture = packObj.texture;
							}
						}
					}
				}
			}
			
			// アイテムフレーム.
			GameObject objItemFrame = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Item/Item_frame");
			if(objItemFrame != null) {
				UISprite sprite = objItemFrame.GetComponent<UISprite>();
				if(sprite != null) {
					// The special-item frame is fixed to the N frame, unlike material rows, which
					// follow rarity.
					sprite.spriteName = "Item_Frame_N";
				}
			}
			
			// アップボタン.
			this.SetViewButtonMessage(m_ObjPanel, TouchEvent.SPITEM_UP.ToString(), "Probability/Anchor_Center/window/Item/ButtonUP");
			GameObject objSpItemUp = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Item/ButtonUP");
			if(objSpItemUp != null) {
				m_ButtonSpItemUp = objSpItemUp.GetComponent<UIButton>();
			}
			
			// ダウンボタン.
			this.SetViewButtonMessage(m_ObjPanel, TouchEvent.SPITEM_DOWN.ToString(), "Probability/Anchor_Center/window/Item/ButtonDOWN");
			GameObject objSpItemDown = this.FindObject(m_ObjPanel, "Probability/Anchor_Center/window/Item/ButtonDOWN");
			if(objSpItemDown != null) {
				m_ButtonSpItemDown = objSpItemDown.GetComponent<UIButton>();
			}

			// 購入ボタン.
			this.SetViewButtonMessage(m_ObjPanel, TouchEvent.PURCHASE.ToString(), "Probability/Anchor_Center/window/Item/ButtonBUY");

			// チュートリアルの場合は押せない
			if (m_IsPlayableTutorial)
			{
				// 購入ボタン
				GameObject objBuy = this.FindObject (m_ObjPanel, "Probability/Anchor_Center/window/Item/ButtonBUY");
				if (objBuy != null) 
				{
					UIButton buttonBuy = objBuy.GetComponent<UIButton> ();
					if(buttonBuy != null)
					{
						buttonBuy.isEnabled = false;
					}
				}
			}

			// 開始ボタン.
			this.SetViewButtonMessage(m_ObjPanel, TouchEvent.NEXT.ToString(), "Probability/Anchor_Center/window/ButtonSTART");
			
			// First refresh, after all widgets have been found.
			RefreshUI();
		}
	}
	
	// オープン開始.
	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}
	
	// オープン中.
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Moves to main once the elapsed state time reaches IN_ANM_TIME.
		float rate = state.time / IN_ANM_TIME;
		if (rate >= 1.0f) {
			rate = 1.0f;
			state.RequestState("main");
		}
	}
	
	// オープン終了.
	protected override void StateOpen_End(sysStateMachine state)
	{
		// The panel is shown only when opening ends.
		if(m_ObjPanel != null && m_ObjPanel.activeSelf == false) {
			m_ObjPanel.SetActive(true);
		}
		
		// チュートリアル
		if (m_IsPlayableTutorial) 
		{
			// メッセージ表示.
			if (TutorialCutinText.Instance != null) {
				string pattern = this.GetUIMessageFromMessageParam ("Panel_Tutorial01", "Message", "info26");
				TutorialCutinText.Instance.Show (pattern);
			}

			// 指
			if (TutorialManager.Instance != null) {
				GameObject objHand = TutorialManager.Instance.HandCommon;
				if (objHand != null) 
				{
					// The tutorial hand is placed at a fixed local position over this panel.
					objHand.transform.localPosition = new Vector3 (150.0f, -260.0f, 0.0f);
					TutorialManager.Instance.SetActiveHand (objHand, true);
				}
			}	
		}

		// Tells the base view the open sequence has finished.
		m_OpenEnd = true;
	}

	// クローズ開始.
	protected override void StateClose_Begin(sysStateMachine state)
	{
		// メッセージを消す.
		if (m_IsPlayableTutorial) 
		{
			// メッセージ非表示.
			if (TutorialCutinText.Instance != null) 
			{
				// Tutorial text and hand are hidden as soon as closing starts.
				TutorialCutinText.Instance.Hide ();
			}

			// 指
			if (TutorialManager.Instance != null) 
			{
				GameObject objHand = TutorialManager.Instance.HandCommon;
				if (objHand != null) 
				{
					TutorialManager.Instance.SetActiveHand (objHand, false);
				}
			}
		}			
	}

	// クローズ中.
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Moves to idle once the elapsed state time reaches OUT_ANM_TIME.
		float rate = state.time / OUT_ANM_TIME;
		if (rate >= 1.0f) {
			rate = 1.0f;
			state.RequestState("idle");
		}
	}

	// クローズ終了.
	protected override void StateClose_End(sysStateMachine state)
	{
		// The panel is hidden only at the end of closing.
		if(m_ObjPanel != null && m_ObjPanel.activeSelf == true) {
			m_ObjPanel.SetActive(false);
		}
		
		// Tells the base view the close sequence has finished.
		m_CloseEnd = true;
	}

	// マテリアルパラメータのリストを初期化.
	private void InitMatParamList()
	{
		// Refilled with blank entries so indexes line up with FlowMaterials before StateLoad_End
		// fills them.
		m_MatParamList.Clear();
		if(m_RecipeData != null) {
			for(int i = 0; i < m_RecipeData.FlowMaterials.Count; i++) {
				MatParam param = new MatParam();
				m_MatParamList.Add(param);
			}
		}
	}

	// UIを更新する.
	private void RefreshUI()
	{
		// The rate is recalculated first so the rows and labels all show the same value.
		RecalcRate();
		for(int i = 0; i < m_MatParamList.Count; i++) {
			m_MatParamList[i].UpdateUI(m_Rate);
		}
		if(m_LabelProbability != null) {
			appMessageParam.MessageArray array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
			if(array != null) {
				m_LabelProbability.text = array.GetString("ItemConf", "sum");
				// The rate is truncated for display, e.g. 57.5 shows as 57; if the message table
				// is missing, a built-in fallback text is used.
				m_LabelProbability.text = string.Format(m_LabelProbability.text, (int)m_Rate);
			}
			else {
				m_LabelProbability.text = "成功率" + ((int)m_Rate).ToString() + "%";
			}
		}
		if(m_LabelAddRate != null) {
			// Shows the unclamped bonus, so a base of 80 with a bonus of 30 shows "(+30%)" while
			// the rate shows 100.
			m_LabelAddRate.text = "(+" + m_AddRate + "%)";
		}
		
		// SP
		string flowSpId = valueList.GetFieldString("flowSpId");
		// The owned special-item count is reread from user data; if no entry is found the previous
		// count is kept.
		appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, flowSpId);
		if(haveItem != null) {
			m_HaveSpItemNum = (int)haveItem.Num;
		}
		if(m_LabelUseSpItem != null) {
			m_LabelUseSpItem.text = this.GetUIMessageFromMessageParam("Panel_Workshop", "AddMaterial", "useCount");
			m_LabelUseSpItem.text = string.Format(m_LabelUseSpItem.text, m_UseSpItemNum);
		}
		if(m_LabelHaveSpItem != null) {
			m_LabelHaveSpItem.text = this.GetUIMessageFromMessageParam("Common", "Label", "have");
			// Shows how many would remain after this craft.
			m_LabelHaveSpItem.text = string.Format(m_LabelHaveSpItem.text, (m_HaveSpItemNum - m_UseSpItemNum));
		}
		if(m_ButtonSpItemUp != null) {
			// Same rule as the material rows: blocked at a rate of 100 or when every owned special
			// item is in use.
			if(m_Rate >= 100.0f || m_UseSpItemNum >= m_HaveSpItemNum) {
				if(m_ButtonSpItemUp.isEnabled == true) {
					m_ButtonSpItemUp.isEnabled = false;
				}
			}
			else {
				if(m_ButtonSpItemUp.isEnabled == false) {
					m_ButtonSpItemUp.isEnabled = true;
				}
			}
		}
		if(m_ButtonSpItemDown != null) {
			if(m_UseSpItemNum <= 0) {
				if(m_ButtonSpItemDown.isEnabled == true) {
					m_ButtonSpItemDown.isEnabled = false;
				}
			}
			else {
				if(m_ButtonSpItemDown.isEnabled == false) {
					m_ButtonSpItemDown.isEnabled = true;
				}
			}
		}
	}

	// 使用素材から成功率を再計算する.
	private void RecalcRate()
	{
		// Without a recipe the previous rate and bonus are kept.
		if(m_RecipeData == null) {
			return;
		}
		m_Rate = m_RecipeData.Rate;
		m_AddRate = 0.0f;
		for(int i = 0; i < m_MatParamList.Count; i++) {
			// Only counts above the recipe requirement earn a bonus; e.g. rank 1 with minimum 2
			// and use 4 gives 2 × 5 = 10.
			int addNum = m_MatParamList[i].FlowUseNum - m_MatParamList[i].FlowMinNum;
			if(addNum < 0) {
				addNum = 0;
			}
			int rank = m_MatParamList[i].Rank;
			// Rank is clamped into the table's range, so rank 5 uses the last entry, 10.
			if(rank < 0) {
				rank = 0;
			}
			else if(rank >= ADD_MAT_ITEM_RATE.Length) {
				rank = ADD_MAT_ITEM_RATE.Length-1;
			}
			m_AddRate += addNum * ADD_MAT_ITEM_RATE[rank];
		}
		// e.g. one special item adds 20, so 10 + 20 = 30 in bonus, and a base of 50 becomes 80.
		m_AddRate += m_UseSpItemNum * ADD_SP_ITEM_RATE;
		m_Rate += m_AddRate;
		// The result is kept within the recipe base rate and 100.
		if(m_Rate > 100.0f) {
			m_Rate = 100.0f;
		}
		else if(m_Rate < m_RecipeData.Rate) {
			m_Rate = m_RecipeData.Rate;
		}
	}
}
