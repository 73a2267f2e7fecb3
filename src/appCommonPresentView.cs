/*
 * Shows a present panel for one reward: a title, the reward's icon in a rarity frame, a name label
 * and an OK button. Loading runs two tracks side by side: the panel prefab goes through the shared
 * loader, while m_ItemIconState loads the icon texture from an item or equipment pack.
 * StateLoad_Main leaves loading only after both tracks have finished. StateLoad_End then builds
 * the panel, resolving GainItemID into item or recipe data where needed and writing the results
 * back into the PresentInfo it was given. Pressing OK pops the view and runs the callback,
 * directly when m_Once is set and otherwise only if ManagerBase.current.CheckPresent returns true.
 */
using UnityEngine;

public class appCommonPresentView : sysViewBase {
	/// <summary>
	/// Reward description; any one of ItemData, RecipeData or a non-empty GainItemID makes it
	/// valid, while Num is only used in the count text.
	/// </summary>
	public class PresentInfo
	{
		public appItemParam.ItemData ItemData;

		public appRecipeParam.RecipeData RecipeData;

		public string GainItemID;

		public int Num;

		public bool IsValid
		{
			get
			{
				return ItemData != null || RecipeData != null || !string.IsNullOrEmpty(GainItemID);
			}
		}
	}

	public delegate void Callback();

	private enum TouchEvent
	{
		RETURN,
		MAX
	};

	private GameObject m_ObjPanel;

	private string m_Title;

	private string m_PresentTitle;

	private string m_TextTop;

	private string m_LabelText;

	private PresentInfo m_ItemInfo;

	/// <summary>
	/// Icon for the item slot; when the constructor supplies it, the icon load is skipped,
	/// otherwise StateIconSet_Main fills it in.
	/// </summary>
	private Texture2D m_IconTexture;

	private Callback m_Callback;

	/// <summary>
	/// When true, OK calls the callback without asking CheckPresent, and the OK button's onClick is
	/// rebound to TouchReturnEvent.
	/// </summary>
	private bool m_Once;

	/// <summary>
	/// Icon load machine with the states load, set and idle; it is registered in
	/// RequestItemIconLoad and stepped from StateLoad_Main.
	/// </summary>
	private sysStateMachine m_ItemIconState = new sysStateMachine();

	/// <summary>
	/// Pack request for the icon; it stays null when no pack applies, which sends the icon machine
	/// straight to idle.
	/// </summary>
	private sysResources.RequestInfo ItemIconReq;

	private int ItemIconIndex;

	/// <summary>
	/// Frames spent waiting for the current icon file; after more than 200 the file is skipped.
	/// </summary>
	private int TryCount;

	/// <summary>
	/// File names requested from the pack; holds one name, built as the icon id plus ".png".
	/// </summary>
	private string[] m_ItemloadFile;

	public appCommonPresentView(string id)
		: base(id)
	{
	}

	public appCommonPresentView(string id, string title, string presentTitle, PresentInfo info)
		: base(id)
	{
		m_Title = title;
		m_PresentTitle = presentTitle;
		m_ItemInfo = info;
	}

	public appCommonPresentView(string id, string title, string presentTitle, string textTop, PresentInfo info)
		: base(id)
	{
		m_Title = title;
		m_PresentTitle = presentTitle;
		m_TextTop = textTop;
		m_ItemInfo = info;
	}

	public appCommonPresentView(string id, string title, string presentTitle, PresentInfo info, Callback callback)
		: base(id)
	{
		m_Title = title;
		m_PresentTitle = presentTitle;
		m_ItemInfo = info;
		m_Callback = callback;
	}

	public appCommonPresentView(string id, string title, string presentTitle, string textTop, PresentInfo info, Callback callback)
		: base(id)
	{
		m_Title = title;
		m_PresentTitle = presentTitle;
		m_TextTop = textTop;
		m_ItemInfo = info;
		m_Callback = callback;
	}

	public appCommonPresentView(string id, string title, string presentTitle, string textTop, string labelText, PresentInfo info, Texture2D texture, bool once, Callback callback)
		: base(id)
	{
		m_Title = title;
		m_PresentTitle = presentTitle;
		m_TextTop = textTop;
		m_LabelText = labelText;
		m_ItemInfo = info;
		m_IconTexture = texture;
		m_Once = once;
		m_Callback = callback;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		touchEvent.Initialize(1);
		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
	}

	public override void Release()
	{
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
			// All four home UI buttons are disabled while this panel is the active view and
			// re-enabled when it deactivates.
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

	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		TouchReturnEvent();
		return false;
	}

	private void TouchReturnEvent()
	{
		AudioController.Play(GameDefines.SE_CANCEL);
		viewController.Pop();
		// When m_Once is false, the callback is passed to CheckPresent and called here only if
		// CheckPresent returns true.
		bool flag = false;
		if (!m_Once)
		{
			flag = ManagerBase.current.CheckPresent(m_Callback);
		}
		else
		{
			flag = true;
		}
		if (flag && m_Callback != null)
		{
			m_Callback();
		}
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		loader.RequestResource("present", "Prefabs/UI/Panel_Present.prefab", typeof(GameObject));
		// The icon load starts together with the prefab request, so both progress during the load
		// state.
		RequestItemIconLoad();
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		m_ItemIconState.Update();
		// Loading finishes only when the loader has everything and the icon machine has reached
		// idle, whether the icon loaded, was skipped or timed out.
		if (loader.IsLoaded() && m_ItemIconState.GetCurrentStateName() == "idle")
		{
			m_State.RequestState("idle");
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo requestInfo = loader.GetRequestInfo("present");
		if (requestInfo != null)
		{
			Object asset = requestInfo.asset;
			if (asset != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if (m_ObjPanel != null)
				{
					Vector3 localScale = m_ObjPanel.transform.localScale;
					// Scale is saved and restored around AddMainAnchor so the panel keeps the
					// prefab's own scale.
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = localScale;
				}
				loader.RemoveRequestInfo(requestInfo);
			}
		}
		if (!(m_ObjPanel != null))
		{
			return;
		}
		string path = string.Empty;
		GameObject gameObject = null;
		// An empty or null title hides the whole Title object instead of showing an empty label.
		if (string.IsNullOrEmpty(m_Title))
		{
			path = "Anchor_TopCenter/Window/BG/Title";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null)
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			path = "Anchor_TopCenter/Window/BG/Title/LabelTitle";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null)
			{
				UILabel component = gameObject.GetComponent<UILabel>();
				if (component != null)
				{
					component.text = m_Title;
				}
			}
		}
		path = "Anchor_TopCenter/Window/BG/Button/Ok";
		gameObject = this.FindObject(m_ObjPanel, path);
		if (gameObject != null)
		{
			this.SetViewButtonMessage(m_ObjPanel, "RETURN", path);
			// With m_Once, onClick is cleared after SetViewButtonMessage and then holds only a
			// delegate that calls TouchReturnEvent directly.
			if (m_Once)
			{
				UIButton component2 = gameObject.GetComponent<UIButton>();
				if (component2 != null)
				{
					EventDelegate item = new EventDelegate(delegate
					{
						TouchReturnEvent();
					});
					component2.onClick.Clear();
					component2.onClick.Add(item);
				}
			}
		}
		path = "Anchor_TopCenter/Window/ItemInfo/item";
		gameObject = this.FindObject(m_ObjPanel, path);
		if (gameObject != null)
		{
			UITexture component3 = gameObject.GetComponent<UITexture>();
			if (component3 != null)
			{
				// This is either the constructor's texture or the one loaded by the icon machine,
				// which has reached idle before this runs; it may still be null.
				component3.mainTexture = m_IconTexture;
			}
		}
		path = "Anchor_TopCenter/Window/ItemInfo/Item_frame";
		gameObject = this.FindObject(m_ObjPanel, path);
		if (gameObject != null)
		{
			UISprite component4 = gameObject.GetComponent<UISprite>();
			if (component4 != null)
			{
				// Only material items get a frame. Its sprite follows rarity NORMAL, RARE or
				// SUPERRARE, and other rarities keep the prefab's sprite; non-materials get alpha
				// 0, which hides the frame.
				if (m_ItemInfo.ItemData != null && m_ItemInfo.ItemData.isMaterial)
				{
					switch (m_ItemInfo.ItemData.GetRarity())
					{
					case appItemParam.ItemData.Rarity.NORMAL:
						component4.spriteName = "Item_Frame_N";
						break;
					case appItemParam.ItemData.Rarity.RARE:
						component4.spriteName = "Item_Frame_R";
						break;
					case appItemParam.ItemData.Rarity.SUPERRARE:
						component4.spriteName = "Item_Frame_SR";
						break;
					}
					component4.alpha = 1f;
				}
				else
				{
					component4.alpha = 0f;
				}
			}
		}
		path = "Anchor_TopCenter/Window/ItemInfo/LabelTitle";
		gameObject = this.FindObject(m_ObjPanel, path);
		if (gameObject != null)
		{
			UILabel component5 = gameObject.GetComponent<UILabel>();
			if (component5 != null)
			{
				// A null present title is stored back as empty before it is displayed.
				if (m_PresentTitle == null)
				{
					m_PresentTitle = string.Empty;
				}
				component5.text = m_PresentTitle;
			}
		}
		path = "Anchor_TopCenter/Window/ItemInfo/Label";
		gameObject = this.FindObject(m_ObjPanel, path);
		if (!(gameObject != null))
		{
			return;
		}
		UILabel component6 = gameObject.GetComponent<UILabel>();
		if (!(component6 != null))
		{
			return;
		}
		string text = string.Empty;
		// With a label template, "<name>" is replaced by the reward's name; without one, the text
		// is built from TextTop and the item or recipe.
		if (!string.IsNullOrEmpty(m_LabelText))
		{
			string value = string.Empty;
			if (!string.IsNullOrEmpty(m_ItemInfo.GainItemID))
			{
				string gainItemID = m_ItemInfo.GainItemID;
				if (gainItemID.Contains("Item"))
				{
					appItemParam.ItemData itemData = appItemParam.GetItemData(gainItemID);
					// Candies other than Item_000, and every box, event, power-up or score item,
					// are shown as Item_000. For example, a GainItemID whose data isCandy ends up
					// with the data for "Item_000", the same rule as in StateIconLoad_Begin.
					if ((gainItemID != "Item_000" && itemData.isCandy) || itemData.isBox || itemData.isEvent || itemData.isPowerUp || itemData.isScore)
					{
						itemData = appItemParam.GetItemData("Item_000");
					}
					// Written back into m_ItemInfo, so the caller's PresentInfo now carries the
					// resolved data.
					m_ItemInfo.ItemData = itemData;
				}
				else if (gainItemID.Contains("Recipe"))
				{
					m_ItemInfo.RecipeData = appRecipeParam.GetRecipeData(gainItemID);
				}
				else if (gainItemID.Contains("Equip"))
				{
					appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(gainItemID);
					if (equipData != null)
					{
						// The equipment name survives only when no item or recipe data is set,
						// since the checks below overwrite value.
						value = equipData.GetName();
					}
				}
			}
			if (m_ItemInfo.ItemData != null)
			{
				value = m_ItemInfo.ItemData.GetName();
			}
			else if (m_ItemInfo.RecipeData != null)
			{
				value = m_ItemInfo.RecipeData.GetName();
			}
			text = m_LabelText.Replace("<name>", value);
		}
		else
		{
			if (!string.IsNullOrEmpty(m_TextTop))
			{
				text = text + m_TextTop + "\n";
			}
			if (m_ItemInfo.ItemData != null)
			{
				string value2 = string.Empty;
				// These item kinds are labelled with the shared "candy" message instead of their
				// own name.
				if (m_ItemInfo.ItemData.isCandy || m_ItemInfo.ItemData.isBox || m_ItemInfo.ItemData.isEvent || m_ItemInfo.ItemData.isPowerUp || m_ItemInfo.ItemData.isScore)
				{
					value2 = this.GetUIMessageFromMessageParam("Common", "Label", "candy");
				}
				else
				{
					value2 = m_ItemInfo.ItemData.GetName();
				}
				text = this.GetUIMessageFromMessageParam("Panel_Present", "Label", "item");
				// The "item" message is the count format ({0} is Num), put after the name. It
				// replaces any TextTop added above.
				text = value2 + " " + string.Format(text, m_ItemInfo.Num);
			}
			else if (m_ItemInfo.RecipeData != null)
			{
				// A recipe's name is appended after the TextTop line, unlike the item branch,
				// which replaces that line.
				text += m_ItemInfo.RecipeData.GetName();
			}
		}
		component6.text = text;
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		AudioController.Play("se05");
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// The ratio of state time to IN_ANM_TIME reaching 1 moves the state to "main"; closing
		// does the same with OUT_ANM_TIME and "idle".
		float num = state.time / IN_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
		// The panel is made visible only once opening has finished.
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
		float num = state.time / OUT_ANM_TIME;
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

	private void RequestItemIconLoad()
	{
		m_ItemIconState.AddState("load", StateIconLoad_Begin, StateIconLoad_Main, StateIconLoad_End);
		m_ItemIconState.AddState("set", StateIconSet_Begin, StateIconSet_Main, StateIconSet_End);
		m_ItemIconState.AddState("idle", null, null, null);
		m_ItemIconState.RequestState("load");
	}

	/// <summary>
	/// Chooses the pack and icon file for the reward. Items use Item.pack with their icon name, and
	/// a recipe uses Equip.pack with the id of the equipment it yields. A GainItemID containing
	/// "Equip" is used as the file name in Equip.pack. If none of these applies, no request is made
	/// and ItemIconReq stays null.
	/// </summary>
	private void StateIconLoad_Begin(sysStateMachine state)
	{
		if (m_IconTexture != null)
		{
			return;
		}
		// GainItemID is resolved here as well, because this runs from StateLoad_Begin, before
		// StateLoad_End resolves it for the label.
		if (m_ItemInfo.ItemData == null && m_ItemInfo.RecipeData == null)
		{
			string gainItemID = m_ItemInfo.GainItemID;
			if (gainItemID.Contains("Item"))
			{
				appItemParam.ItemData itemData = appItemParam.GetItemData(gainItemID);
				if ((gainItemID != "Item_000" && itemData.isCandy) || itemData.isBox || itemData.isEvent || itemData.isPowerUp || itemData.isScore)
				{
					itemData = appItemParam.GetItemData("Item_000");
				}
				m_ItemInfo.ItemData = itemData;
			}
			if (gainItemID.Contains("Recipe"))
			{
				m_ItemInfo.RecipeData = appRecipeParam.GetRecipeData(gainItemID);
			}
		}
		string text = string.Empty;
		string value = null;
		if (m_ItemInfo.ItemData != null)
		{
			text = "Common2/GUI/Item.pack";
			value = m_ItemInfo.ItemData.GetIconName();
		}
		else if (m_ItemInfo.RecipeData != null)
		{
			text = "Common2/GUI/Equip.pack";
			appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(m_ItemInfo.RecipeData.GainItem);
			if (equipData != null)
			{
				value = equipData.GetId();
			}
		}
		else if (m_ItemInfo.GainItemID.Contains("Equip"))
		{
			text = "Common2/GUI/Equip.pack";
			value = m_ItemInfo.GainItemID;
		}
		if (text != string.Empty)
		{
			m_ItemloadFile = new string[1]
			{
				value + ".png"
			};
			ItemIconReq = appResources.instance.LoadCommonPack(text, m_ItemloadFile, null, false);
		}
	}

	private void StateIconLoad_Main(sysStateMachine state)
	{
		// Without a pack request there is no icon to set, so the machine goes straight to idle.
		if (ItemIconReq == null)
		{
			m_ItemIconState.RequestState("idle");
		}
		else if (!ItemIconReq.isBusy)
		{
			m_ItemIconState.RequestState("set");
		}
	}

	private void StateIconLoad_End(sysStateMachine state)
	{
	}

	private void StateIconSet_Begin(sysStateMachine state)
	{
		ItemIconIndex = 0;
	}

	/// <summary>
	/// Tries once per frame to pull the texture. With the single file, a success stores the texture
	/// and moves the index to 1, so the next frame goes idle. If the texture never appears, the
	/// 201st try resets TryCount and moves the index, and the frame after that goes idle.
	/// </summary>
	private void StateIconSet_Main(sysStateMachine state)
	{
		if (ItemIconReq == null)
		{
			m_ItemIconState.RequestState("idle");
			return;
		}
		TryCount++;
		if (TryCount > 200)
		{
			TryCount = 0;
			ItemIconIndex++;
			return;
		}
		if (ItemIconIndex >= m_ItemloadFile.Length)
		{
			m_ItemIconState.RequestState("idle");
			return;
		}
		sysResources.PackObject packObject = ItemIconReq.LoadPackObject(m_ItemloadFile[ItemIconIndex], typeof(Texture2D), false);
		if (packObject != null && packObject.texture != null)
		{
			m_IconTexture = packObject.texture;
			TryCount = 0;
			ItemIconIndex++;
		}
	}

	private void StateIconSet_End(sysStateMachine state)
	{
		// ItemIconReq is non-null here, because "set" is entered only when a request exists; the
		// pack is unloaded once the texture has been taken or skipped.
		ItemIconReq.Unload();
		ItemIconReq = null;
	}
}
