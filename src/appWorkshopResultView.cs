/*
 * Shows the outcome of a workshop crafting attempt: the crafted item on success, before-and-after
 * counts of materials, candy and the special item, and a Chopper model posed for success or
 * failure. StateLoad_Begin reads the attempt's figures from valueList, works out the remaining
 * counts, and requests the panel prefab, two icon packs and the model. StateLoad_Main waits for
 * the loader and both packs. StateLoad_End builds the panel, and Panel_Initialize fills the
 * Success or Failure section through RefreshUI. OnTouchNext clears the creating flag, pops this
 * view and, when recipes were gained, pushes the new-recipe view.
 */
using System.Collections.Generic;
using UnityEngine;

public class appWorkshopResultView : sysViewBase
{
	private enum TouchEvent
	{
		RETURN,
		NEXT,
		MAX
	}

	/// <summary>
	/// Body, hand and face prefabs are filled by SetChopperModelPrefab and combined into
	/// m_ChopperModel by CreateChopperModel.
	/// </summary>
	private GameObject m_BodyModel;
	private GameObject m_HandModel_R;
	private GameObject m_HandModel_L;
	private GameObject m_FaceModel;
	private GameObject m_ObjPanel;
	/// <summary>
	/// The recipe named by the valueList field "targetRecipe". When it is null, the material lists
	/// stay empty and both candy counts stay zero.
	/// </summary>
	private appRecipeParam.RecipeData m_UsedRecipeData;
	/// <summary>
	/// m_HadCandy is the candy count before the attempt, taken from valueList. m_HaveCandy is the
	/// user's live balance read at load, not a computed difference.
	/// </summary>
	private int m_HadCandy;
	private int m_HaveCandy;
	/// <summary>
	/// Set only when the valueList field "flowSp" is positive. It decides whether the special item
	/// icon is requested and whether the SpItem section is shown.
	/// </summary>
	private bool m_IsUsedSpItem;
	private appItemParam.ItemData m_SpItemData;
	private int m_HadSpItem;
	private int m_HaveSpItem;
	private bool m_IsSuccess;
	private GameObject m_ChopperModel;
	private GameObject m_ChopperObj;
	/// <summary>
	/// Three parallel lists in FlowMaterials order. RefreshUI reads the two count lists with the
	/// same index i, and the item list can hold null entries.
	/// </summary>
	private List<appItemParam.ItemData> m_FlowMatItemList = new List<appItemParam.ItemData>();
	private List<int> m_HadMatList = new List<int>();
	private List<int> m_HaveMatList = new List<int>();
	/// <summary>
	/// Pack requests for equipment and item icons. StateLoad_Main waits until neither is busy, and
	/// Release unloads both.
	/// </summary>
	private sysResources.RequestInfo m_RequestPackEquip;
	private sysResources.RequestInfo m_RequestPackItem;

	public appWorkshopResultView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize(2);
		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.NEXT, OnTouchNext);
	}

	public override void Release()
	{
		// The icon packs are unloaded before the panel is destroyed and the base view released.
		if (m_RequestPackEquip != null)
		{
			m_RequestPackEquip.Unload();
		}
		if (m_RequestPackItem != null)
		{
			m_RequestPackItem.Unload();
		}
		if (m_ObjPanel != null)
		{
			Object.Destroy(m_ObjPanel);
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

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if (HomeManager.Instance != null)
		{
			// All four home buttons are off while the result is shown; OnActiveDisable restores
			// them.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
	}

	private bool OnTouchNext(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		// Clears the shared isCreating flag before this view is popped. The new-recipe view is
		// pushed only when gainRecipeNum is positive.
		valueList.SetField("isCreating", false);
		viewController.Pop();
		if (valueList.GetFieldInt("gainRecipeNum") > 0)
		{
			viewController.Push("workshopNewRecipe", new appWorkshopNewRecipeView("workshopNewRecipe"));
		}
		return false;
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		string fieldString = valueList.GetFieldString("targetRecipe");
		m_UsedRecipeData = appRecipeParam.GetRecipeData(fieldString);
		if (m_UsedRecipeData != null)
		{
			for (int i = 0; i < m_UsedRecipeData.FlowMaterials.Count; i++)
			{
				string id = m_UsedRecipeData.FlowMaterials[i].Id;
				appItemParam.ItemData itemData = appItemParam.GetItemMatData(id);
				m_FlowMatItemList.Add(itemData);
				// Per-material fields are keyed by index: flowMat{i}Num is the amount used and
				// hadMat{i}Num the amount held before. For example, held 5 and used 3 leaves 2,
				// while held 2 and used 3 gives -1, which is clamped to 0.
				int fieldInt = valueList.GetFieldInt("flowMat" + i + "Num");
				int fieldInt2 = valueList.GetFieldInt("hadMat" + i + "Num");
				m_HadMatList.Add(fieldInt2);
				int value = fieldInt2 - fieldInt;
				if (value < 0)
				{
					value = 0;
				}
				m_HaveMatList.Add(value);
			}
			m_HadCandy = valueList.GetFieldInt("hadCandy");
			// This is the current balance, so it already reflects the attempt.
			m_HaveCandy = appUserParam.current.MoneyCandy;
		}
		// "flowSp" is the number of special items used. For example, hadSp 4 with flowSp 1 leaves
		// 3, and the result is floored at 0. A value of 0 or less leaves all special item fields
		// at their defaults.
		int fieldInt3 = valueList.GetFieldInt("flowSp");
		if (fieldInt3 > 0)
		{
			m_IsUsedSpItem = true;
			m_HadSpItem = valueList.GetFieldInt("hadSp");
			m_HaveSpItem = m_HadSpItem - fieldInt3;
			if (m_HaveSpItem < 0)
			{
				m_HaveSpItem = 0;
			}
		}
		loader.RequestResource("UFResult", "Prefabs/UI/Panel_UFResult.prefab", typeof(GameObject));
		List<string> list = new List<string>();
		List<string> list2 = new List<string>();
		if (m_UsedRecipeData != null)
		{
			// The equipment pack gets the gained item's name plus ".png". The item pack gets the
			// icon of each material whose data exists, plus the special item icon when one was
			// used.
			list.Add(m_UsedRecipeData.GainItem + ".png");
			for (int j = 0; j < m_UsedRecipeData.FlowMaterials.Count; j++)
			{
				appItemParam.ItemData itemData2 = appItemParam.GetItemMatData(m_UsedRecipeData.FlowMaterials[j].Id);
				if (itemData2 != null)
				{
					list2.Add(itemData2.GetIconName() + ".png");
				}
			}
		}
		if (m_IsUsedSpItem)
		{
			int itemSpNum = appItemParam.GetItemSpNum();
			// Takes the first CREATERATE special item and stops.
			for (int k = 0; k < itemSpNum; k++)
			{
				appItemParam.ItemData itemSpData = appItemParam.GetItemSpData(k);
				if (itemSpData != null && itemSpData.GetSpBoostType() == appItemParam.ItemData.SpBoostType.CREATERATE)
				{
					m_SpItemData = itemSpData;
					list2.Add(m_SpItemData.GetIconName() + ".png");
					break;
				}
			}
		}
		m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", list.ToArray(), null, false);
		m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", list2.ToArray(), null, false);
		// The Chopper model load is requested in the same step; ReqLoadEquip decides what
		// equipment it wears.
		ReqLoadEquip();
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		// Loading ends only when the loader reports done and both pack requests exist and are no
		// longer busy. A null pack request keeps the view in the load state.
		if (loader.IsLoaded() && m_RequestPackEquip != null && !m_RequestPackEquip.isBusy && m_RequestPackItem != null && !m_RequestPackItem.isBusy)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		// The previous layer's workshop main view deletes its own Chopper model before this view
		// builds its result model.
		appWorkshopMainView view = viewController.GetCurrentLayerPrev().GetView<appWorkshopMainView>();
		if (view != null)
		{
			view.DeleteChopperModel();
		}
		sysLoader.RequestInfo requestInfo = loader.GetRequestInfo("UFResult");
		if (requestInfo != null)
		{
			Object asset = requestInfo.asset;
			if (asset != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if (m_ObjPanel != null)
				{
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;
					// Panel_Initialize runs only when the panel was instantiated.
					Panel_Initialize();
				}
				loader.RemoveRequestInfo(requestInfo);
			}
		}
	}

	private void Panel_Initialize()
	{
		// isSuccess selects the sound, the model's animation and which of the Success or Failure
		// sections is visible.
		m_IsSuccess = valueList.GetFieldBool("isSuccess");
		if (m_IsSuccess)
		{
			AudioController.Play("se66");
		}
		else
		{
			AudioController.Play("se67");
		}
		// Builds and poses the model under the panel's choRoot node.
		CreateResultChopper(m_IsSuccess);
		if (!(m_ObjPanel != null))
		{
			return;
		}
		string nodeName = string.Empty;
		nodeName = "Common";
		GameObject gameObject = this.FindObject(m_ObjPanel, nodeName);
		if (gameObject != null)
		{
			nodeName = "Anchor_Center/window/ButtonNext";
			// The NEXT message matches TouchEvent.NEXT registered in Initialize.
			this.SetViewButtonMessage(gameObject, "NEXT", nodeName);
		}
		nodeName = "Success";
		GameObject gameObject2 = this.FindObject(m_ObjPanel, nodeName);
		if (gameObject2 != null)
		{
			// The Success section is active only on success, and the Failure section below only on
			// failure. Each is filled only while it is shown.
			gameObject2.SetActive(m_IsSuccess);
			if (m_IsSuccess)
			{
				nodeName = "Anchor_Center/window/Item";
				GameObject gameObject3 = this.FindObject(gameObject2, nodeName);
				if (gameObject3 != null)
				{
					nodeName = "Icon";
					GameObject gameObject4 = this.FindObject(gameObject3, nodeName);
					if (gameObject4 != null)
					{
						appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(m_UsedRecipeData.GainItem);
						UITexture component = gameObject4.GetComponent<UITexture>();
						if (component != null && equipData != null && m_RequestPackEquip != null)
						{
							// The icon is looked up by the equipment data's id plus ".png" in the
							// equipment pack requested in StateLoad_Begin.
							sysResources.PackObject packObject = m_RequestPackEquip.LoadPackObject(equipData.GetId() + ".png", typeof(Texture2D), false);
							if (packObject != null)
							{
								component.mainTexture = packObject.texture;
							}
						}
					}
					nodeName = "LabelName";
					GameObject gameObject5 = this.FindObject(gameObject3, nodeName);
					if (gameObject5 != null)
					{
						UILabel component2 = gameObject5.GetComponent<UILabel>();
						if (component2 != null && m_UsedRecipeData != null)
						{
							// The label shows the recipe's name.
							component2.text = m_UsedRecipeData.GetName();
						}
					}
				}
				// Fills the material, candy and special item counts inside the visible section.
				RefreshUI(gameObject2);
			}
		}
		nodeName = "Failure";
		GameObject gameObject6 = this.FindObject(m_ObjPanel, nodeName);
		if (!(gameObject6 != null))
		{
			return;
		}
		gameObject6.SetActive(!m_IsSuccess);
		if (!m_IsSuccess)
		{
			RefreshUI(gameObject6);
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		float num = state.time / sysViewBase.IN_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
		if (m_ObjPanel != null && !m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(true);
		}
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		float num = state.time / sysViewBase.OUT_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		if (m_ObjPanel != null && m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}

	private void RefreshUI(GameObject rootObj)
	{
		string nodeName = string.Empty;
		// The grid's first child serves as the template and as row 0; rows 1 and up are clones of
		// it. When the grid has no child, no material rows are filled.
		nodeName = "Anchor_Center/window/MaterialList/Grid";
		GameObject gameObject = this.FindObject(rootObj, nodeName);
		if (gameObject != null)
		{
			UIGrid component = gameObject.GetComponent<UIGrid>();
			if (component != null && component.transform.childCount > 0)
			{
				GameObject gameObject2 = component.transform.GetChild(0).gameObject;
				if (gameObject2 != null && m_UsedRecipeData != null)
				{
					for (int i = 0; i < m_UsedRecipeData.FlowMaterials.Count; i++)
					{
						GameObject gameObject3 = gameObject2;
						if (i > 0)
						{
							// For example, three materials use the template plus two clones. Each
							// row is parented under the grid with zero local position and unit
							// scale.
							gameObject3 = OP13Util.InstantiateUIObject(gameObject3);
						}
						gameObject3.transform.parent = component.transform;
						gameObject3.transform.localPosition = Vector3.zero;
						gameObject3.transform.localScale = Vector3.one;
						appItemParam.ItemData itemData = appItemParam.GetItemMatData(m_UsedRecipeData.FlowMaterials[i].Id);
						nodeName = "Icon";
						GameObject gameObject4 = this.FindObject(gameObject3, nodeName);
						if (gameObject4 != null)
						{
							UITexture component2 = gameObject4.GetComponent<UITexture>();
							if (itemData != null && component2 != null && m_RequestPackItem != null)
							{
								sysResources.PackObject packObject = m_RequestPackItem.LoadPackObject(itemData.GetIconName() + ".png", typeof(Texture2D), false);
								if (packObject != null)
								{
									// Alpha is set to 1 only when a texture was found.
									component2.alpha = 1f;
									component2.mainTexture = packObject.texture;
								}
							}
						}
						nodeName = "Frame";
						GameObject gameObject5 = this.FindObject(gameObject3, nodeName);
						if (gameObject5 != null)
						{
							UISprite component3 = gameObject5.GetComponent<UISprite>();
							if (itemData != null && component3 != null)
							{
								// The frame sprite follows rarity: SUPERRARE uses SR, RARE uses R,
								// and any other rarity uses N.
								switch (itemData.GetRarity())
								{
								case appItemParam.ItemData.Rarity.SUPERRARE:
									component3.spriteName = "Item_Frame_SR";
									break;
								case appItemParam.ItemData.Rarity.RARE:
									component3.spriteName = "Item_Frame_R";
									break;
								default:
									component3.spriteName = "Item_Frame_N";
									break;
								}
							}
						}
						nodeName = "LabelHad";
						GameObject gameObject6 = this.FindObject(gameObject3, nodeName);
						if (gameObject6 != null)
						{
							UILabel component4 = gameObject6.GetComponent<UILabel>();
							if (component4 != null)
							{
								// The index is valid because the Had and Have lists were built
								// from the same recipe's FlowMaterials in StateLoad_Begin.
								component4.text = m_HadMatList[i].ToString();
							}
						}
						nodeName = "LabelHave";
						GameObject gameObject7 = this.FindObject(gameObject3, nodeName);
						if (gameObject7 != null)
						{
							UILabel component5 = gameObject7.GetComponent<UILabel>();
							if (component5 != null)
							{
								component5.text = m_HaveMatList[i].ToString();
							}
						}
					}
				}
			}
		}
		nodeName = "Anchor_Center/window/AppleCandy";
		GameObject gameObject8 = this.FindObject(rootObj, nodeName);
		if (gameObject8 != null)
		{
			nodeName = "LabelHad";
			GameObject gameObject9 = this.FindObject(gameObject8, nodeName);
			if (gameObject9 != null)
			{
				UILabel component6 = gameObject9.GetComponent<UILabel>();
				if (component6 != null)
				{
					// Candy before the attempt and the live balance after it.
					component6.text = m_HadCandy.ToString();
				}
			}
			nodeName = "LabelHave";
			GameObject gameObject10 = this.FindObject(gameObject8, nodeName);
			if (gameObject10 != null)
			{
				UILabel component7 = gameObject10.GetComponent<UILabel>();
				if (component7 != null)
				{
					component7.text = m_HaveCandy.ToString();
				}
			}
		}
		nodeName = "Anchor_Center/window/SpItem";
		GameObject gameObject11 = this.FindObject(rootObj, nodeName);
		if (!(gameObject11 != null))
		{
			return;
		}
		// When no special item was used, the whole SpItem section is hidden.
		if (m_IsUsedSpItem)
		{
			nodeName = "SpIcon";
			GameObject gameObject12 = this.FindObject(gameObject11, nodeName);
			if (gameObject12 != null)
			{
				UITexture component8 = gameObject12.GetComponent<UITexture>();
				if (m_SpItemData != null && component8 != null && m_RequestPackItem != null)
				{
					sysResources.PackObject packObject2 = m_RequestPackItem.LoadPackObject(m_SpItemData.GetIconName() + ".png", typeof(Texture2D), false);
					if (packObject2 != null)
					{
						component8.mainTexture = packObject2.texture;
					}
				}
			}
			nodeName = "LabelHad";
			GameObject gameObject13 = this.FindObject(gameObject11, nodeName);
			if (gameObject13 != null)
			{
				UILabel component9 = gameObject13.GetComponent<UILabel>();
				if (component9 != null)
				{
					component9.text = m_HadSpItem.ToString();
				}
			}
			nodeName = "LabelHave";
			GameObject gameObject14 = this.FindObject(gameObject11, nodeName);
			if (gameObject14 != null)
			{
				UILabel component10 = gameObject14.GetComponent<UILabel>();
				if (component10 != null)
				{
					component10.text = m_HaveSpItem.ToString();
				}
			}
		}
		else
		{
			gameObject11.SetActive(false);
		}
	}

	private void CreateResultChopper(bool isSuccess)
	{
		// choRoot sits under the Common section, and the model is built only when that node is
		// found.
		m_ChopperObj = this.FindObject(m_ObjPanel, "Common/Anchor_Center/choRoot");
		if (m_ChopperObj != null)
		{
			CreateChopperModel();
			if (isSuccess)
			{
				if (m_ChopperModel != null)
				{
					// Success plays the goal clip and failure plays UF_Fail. Both cases turn the
					// model 90 degrees about Y.
					m_ChopperModel.GetComponent<Animator>().Play("cho_000_goal_00");
					m_ChopperModel.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
				}
			}
			else if (m_ChopperModel != null)
			{
				m_ChopperModel.GetComponent<Animator>().Play("UF_Fail");
				m_ChopperModel.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
			}
		}
	}

	private void CreateChopperModel()
	{
		if (!(m_ChopperObj == null))
		{
			// SetChopperModelPrefab fills the four prefab fields by ref. CreateChopperClosetModel
			// combines them under choRoot with zero offset and unit scale.
			this.SetChopperModelPrefab(ref m_BodyModel, ref m_HandModel_R, ref m_HandModel_L, ref m_FaceModel);
			m_ChopperModel = this.CreateChopperClosetModel(m_ChopperObj.transform, Vector3.zero, Vector3.one, m_BodyModel, m_HandModel_R, m_HandModel_L, m_FaceModel);
		}
	}

	private void ReqLoadEquip()
	{
		// Picks the equipment the result model wears, starting from the user's current body, hand
		// and face ids. On success, only the slot matching the gained item's category takes
		// GainItem; for example, a HAND item replaces just the hand id. On failure, or for any
		// other category, the current equipment is kept.
		string fieldString = valueList.GetFieldString("targetRecipe");
		appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(fieldString);
		m_IsSuccess = valueList.GetFieldBool("isSuccess");
		string text = appUserParam.current.GetUseEquip_BodyID();
		string text2 = appUserParam.current.GetUseEquip_HandID();
		string text3 = appUserParam.current.GetUseEquip_FaceID();
		if (recipeData != null && m_IsSuccess)
		{
			appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(recipeData.GainItem);
			if (equipData != null)
			{
				switch (equipData.Category)
				{
				case appEquipmentDB.EquipCategory.BODY:
					text = recipeData.GainItem;
					break;
				case appEquipmentDB.EquipCategory.HAND:
					text2 = recipeData.GainItem;
					break;
				case appEquipmentDB.EquipCategory.FACE:
					text3 = recipeData.GainItem;
					break;
				}
			}
		}
		this.RequestChopperModelLoad("Prefabs/3DModel/", text, text2, text3);
	}

	private void DeleteChopperModel()
	{
		// Removes every child of choRoot and drops the model reference.
		this.DeleteAllChild(m_ChopperObj);
		m_ChopperModel = null;
	}
}
