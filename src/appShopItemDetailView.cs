/*
 * Shows a detail panel for one shop product, either a plain item or equipment product or a ticket
 * product with tabbed bonus lists, and sends the buy button on to the next purchase view. In the
 * state machine, connect moves straight to load. Load requests the panel prefab and icon packs
 * built from the product's items, then moves to idle once everything has arrived. Load's end
 * instantiates the panel, fills it through MakeProductItem or MakeProductSetItem, and keeps it
 * hidden until open activates it. For tickets, each tab touch rebuilds the scroll grid from
 * m_CurrentTab and m_DisableBuy, and Release unloads both packs and destroys the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class appShopItemDetailView : appViewBase
{
	/// <summary>
	/// One displayed effect line. SetEquipEffect creates or merges these, so effects sharing a name
	/// and target end up as a single entry with a summed value.
	/// </summary>
	private class EquipEffect
	{
		public string EffectName;

		public float EffectValue;

		public string EffectUnit;

		public string Type;

		/// <summary>
		/// Decides whether the effect is listed in red. For MapSpeedUp only a positive value counts
		/// (0.1 gives true, -0.1 gives false). For every other type a negative value counts, and
		/// FinalScoreDownMag and ZoomLevel count whatever their sign. Example: a different type
		/// with -3 gives true.
		/// </summary>
		public bool isNegative()
		{
			appEquipmentDB.EffectType effectType = appEquipmentDB.EffectTypeTable[Type];
			if (effectType == appEquipmentDB.EffectType.MapSpeedUp)
			{
				return EffectValue > 0f;
			}
			if (EffectValue < 0f)
			{
				return true;
			}
			return effectType == appEquipmentDB.EffectType.FinalScoreDownMag || effectType == appEquipmentDB.EffectType.ZoomLevel;
		}
	}

	/// <summary>
	/// The values serve as touch event ids in Initialize, and TAB_FIRST and TAB_LOGIN also record
	/// the selected tab in m_CurrentTab. The button message strings set in MakeProductItem and
	/// MakeProductSetItem use these same member names.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		BUY,
		TAB_FIRST,
		TAB_LOGIN,
		MAX
	}

	/// <summary>
	/// Keyed by effect name joined with the effect target. SetEquipEffectList clears it at the
	/// start of every call.
	/// </summary>
	private Dictionary<string, EquipEffect> m_EquipEffectDictionary = new Dictionary<string, EquipEffect>();

	private GameObject m_ObjPanel;

	private appShopMainView.ProductData m_Product;

	/// <summary>
	/// Selects which bonus list the ticket grid shows. The three-argument constructor forces
	/// TAB_LOGIN when buying is disabled.
	/// </summary>
	private TouchEvent m_CurrentTab = TouchEvent.TAB_FIRST;

	private sysResources.RequestInfo m_RequestPackItem;

	private sysResources.RequestInfo m_RequestPackEquip;

	private UIButton m_ButtonTabFirst;

	private UIButton m_ButtonTabLogin;

	/// <summary>
	/// When set, this hides the buy button, the price and the login tab, and the first tab shows
	/// the login bonus list.
	/// </summary>
	private bool m_DisableBuy;

	private UIPanel m_ScrollPanel;

	private UIScrollView m_ScrollView;

	private UIGrid m_Grid;

	private GameObject m_ObjArrowUp;

	private GameObject m_ObjArrowDown;

	/// <summary>
	/// Captured once, when the scroll panel is first found. Each grid rebuild restores these values
	/// so the list starts at its top.
	/// </summary>
	private Vector3 m_ScrollPanelDefaultPos = Vector3.zero;

	private Vector2 m_ScrollPanelDefaultOffset = Vector2.zero;

	public appShopItemDetailView(string id, appShopMainView.ProductData data)
		: base(id)
	{
		m_Product = data;
	}

	public appShopItemDetailView(string id, appShopMainView.ProductData data, bool disableBuy)
		: base(id)
	{
		m_Product = data;
		m_DisableBuy = disableBuy;
		if (m_DisableBuy)
		{
			m_CurrentTab = TouchEvent.TAB_LOGIN;
		}
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Four handlers, one for each TouchEvent member before MAX.
		touchEvent.Initialize(4);
		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.BUY, OnTouchBuy);
		touchEvent.SetProcess(0, TouchEvent.TAB_FIRST, OnTouchTabFirst);
		touchEvent.SetProcess(0, TouchEvent.TAB_LOGIN, OnTouchTabLogin);
	}

	public override void Release()
	{
		// Either pack request stays null when StateLoad_Begin found no icon names for it.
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
		// The arrows stay hidden while the scroll panel is missing or at alpha 0.
		// MakeProductSetItem holds alpha at 0 during a rebuild and restores it 0.2 seconds later,
		// so the arrows are not updated against a half-built grid.
		if (!(m_ScrollPanel != null) || !(m_ScrollPanel.alpha > 0f))
		{
			if (m_ObjArrowUp != null && m_ObjArrowUp.activeSelf)
			{
				m_ObjArrowUp.SetActive(false);
			}
			if (m_ObjArrowDown != null && m_ObjArrowDown.activeSelf)
			{
				m_ObjArrowDown.SetActive(false);
			}
		}
		else
		{
			sysViewBaseExtention.UpdateOnGridForArrow(this, m_Grid, m_ObjArrowUp, m_ObjArrowDown, UIScrollView.Movement.Vertical);
		}
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// A selected tab has its button disabled and its "Active" child shown, and an unselected tab
	/// the reverse. With m_DisableBuy set, the first tab always looks selected and the login tab is
	/// hidden instead.
	/// </summary>
	private void UpdateTabButton()
	{
		if (m_ButtonTabFirst != null)
		{
			GameObject active = sysViewBaseExtention.FindObject(this, m_ButtonTabFirst.gameObject, "Active");
			if (m_DisableBuy || m_CurrentTab == TouchEvent.TAB_FIRST)
			{
				if (m_ButtonTabFirst.isEnabled)
				{
					m_ButtonTabFirst.isEnabled = false;
				}
				if (active != null && !active.activeSelf)
				{
					active.SetActive(true);
				}
			}
			else if (m_CurrentTab == TouchEvent.TAB_LOGIN)
			{
				if (!m_ButtonTabFirst.isEnabled)
				{
					m_ButtonTabFirst.isEnabled = true;
				}
				if (active != null && active.activeSelf)
				{
					active.SetActive(false);
				}
			}
		}
		if (!(m_ButtonTabLogin != null))
		{
			return;
		}
		if (m_DisableBuy)
		{
			if (m_ButtonTabLogin.gameObject.activeSelf)
			{
				m_ButtonTabLogin.gameObject.SetActive(false);
			}
			return;
		}
		GameObject active2 = sysViewBaseExtention.FindObject(this, m_ButtonTabLogin.gameObject, "Active");
		if (m_CurrentTab == TouchEvent.TAB_FIRST)
		{
			if (!m_ButtonTabLogin.isEnabled)
			{
				m_ButtonTabLogin.isEnabled = true;
			}
			if (active2 != null && active2.activeSelf)
			{
				active2.SetActive(false);
			}
		}
		else if (m_CurrentTab == TouchEvent.TAB_LOGIN)
		{
			if (m_ButtonTabLogin.isEnabled)
			{
				m_ButtonTabLogin.isEnabled = false;
			}
			if (active2 != null && !active2.activeSelf)
			{
				active2.SetActive(true);
			}
		}
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if (HomeManager.Instance != null)
		{
			// All four home buttons go off while this view is active, and OnActiveDisable turns
			// only the first back on.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true, false, false, false);
		}
	}

	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_CANCEL);
		viewController.Pop();
		return false;
	}

	private bool OnTouchBuy(sysEventController.Message msg)
	{
		appShopMainView.ProductData product = m_Product;
		NextView(product);
		return false;
	}

	/// <summary>
	/// A ticket product that still has remaining days does nothing here: no sound, and this view
	/// stays. Otherwise the view pops itself and pushes either the star confirmation view or the
	/// purchase view.
	/// </summary>
	private void NextView(appShopMainView.ProductData product)
	{
		if (product.isTicket)
		{
			int ticketDays = appUserParam.current.GetTicketDays(product.GetTicketId());
			if (ticketDays > 0)
			{
				return;
			}
		}
		AudioController.Play(GameDefines.SE_OK);
		viewController.Pop();
		if (product.isStarProduct)
		{
			bool disableBuy = false;
			int star = appUserParam.current.Star;
			// Example: price 100 with 80 stars disables buying. With 0 stars buying is disabled
			// even for a price of 0.
			if (star == 0 || star < product.price)
			{
				disableBuy = true;
			}
			viewController.Push("shopStarItemConf", new appShopStarItemConfView("shopStarItemConf", product, disableBuy));
		}
		else
		{
			viewController.Push("shopPurchase", new appShopPurchaseView("shopPurchase", product));
		}
	}

	private bool OnTouchTabFirst(sysEventController.Message msg)
	{
		// Tab touches only act on ticket products, and each one rebuilds the whole ticket panel
		// for the new tab.
		if (m_Product.isTicket)
		{
			AudioController.Play(GameDefines.SE_OK);
			m_CurrentTab = TouchEvent.TAB_FIRST;
			MakeProductSetItem();
		}
		return false;
	}

	private bool OnTouchTabLogin(sysEventController.Message msg)
	{
		if (m_Product.isTicket)
		{
			AudioController.Play(GameDefines.SE_OK);
			m_CurrentTab = TouchEvent.TAB_LOGIN;
			MakeProductSetItem();
		}
		return false;
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateConnect_Begin(sysStateMachine state)
	{
	}

	protected override void StateConnect_Main(sysStateMachine state)
	{
		// No network step here, so the state moves straight on to loading.
		state.RequestState("load");
	}

	protected override void StateConnect_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// Gathers icon file names into list, for the item pack, and list2, for the equipment pack,
	/// from every item the panel may show. This is done up front because the panel pulls textures
	/// from these packs synchronously when it is built.
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		if (m_Product == null)
		{
			return;
		}
		if (m_Product.isTicket)
		{
			loader.RequestResource("shopItem", "Prefabs/UI/Panel_ItemDetailMonthlyPass.prefab", typeof(GameObject));
		}
		else
		{
			loader.RequestResource("shopItem", "Prefabs/UI/Panel_ItemDetail.prefab", typeof(GameObject));
		}
		List<string> list = new List<string>();
		List<string> list2 = new List<string>();
		List<appNetElm_ShopList.DataItem> list3 = new List<appNetElm_ShopList.DataItem>();
		// For a ticket, the entries are the ticket itself (type 2), then the login bonuses, then
		// the purchase bonuses. This covers both tabs, so a tab switch needs no further loading.
		if (m_Product.isTicket)
		{
			appNetElm_ShopList.DataItem dataItem = new appNetElm_ShopList.DataItem();
			dataItem.item_id = m_Product.GetTicketId();
			dataItem.num = appUserParam.current.GetTicketDays(dataItem.item_id);
			dataItem.type = 2;
			list3.Add(dataItem);
			appNetworkElement.DataTicketInfoBonus[] array = null;
			array = m_Product.GetTicketLoginItemList();
			if (array != null)
			{
				appNetworkElement.DataTicketInfoBonus[] array2 = array;
				foreach (appNetworkElement.DataTicketInfoBonus dataTicketInfoBonus in array2)
				{
					appNetElm_ShopList.DataItem dataItem2 = new appNetElm_ShopList.DataItem();
					dataItem2.item_id = dataTicketInfoBonus.item_id;
					dataItem2.num = dataTicketInfoBonus.number;
					// Bonus type 1 becomes 0 and type 2 becomes 1 for the classification below. A
					// bonus of type 1 therefore gets its icon from item data, and a bonus of type
					// 2 from recipe data in the equipment pack.
					if (dataTicketInfoBonus.type == 1)
					{
						dataItem2.type = 0;
					}
					else if (dataTicketInfoBonus.type == 2)
					{
						dataItem2.type = 1;
					}
					else
					{
						dataItem2.type = dataTicketInfoBonus.type;
					}
					list3.Add(dataItem2);
				}
			}
			array = null;
			array = m_Product.GetTicketPurchaseItemList();
			if (array != null)
			{
				appNetworkElement.DataTicketInfoBonus[] array3 = array;
				foreach (appNetworkElement.DataTicketInfoBonus dataTicketInfoBonus2 in array3)
				{
					appNetElm_ShopList.DataItem dataItem3 = new appNetElm_ShopList.DataItem();
					dataItem3.item_id = dataTicketInfoBonus2.item_id;
					dataItem3.num = dataTicketInfoBonus2.number;
					if (dataTicketInfoBonus2.type == 1)
					{
						dataItem3.type = 0;
					}
					else if (dataTicketInfoBonus2.type == 2)
					{
						dataItem3.type = 1;
					}
					else
					{
						dataItem3.type = dataTicketInfoBonus2.type;
					}
					list3.Add(dataItem3);
				}
			}
		}
		else
		{
			list3.AddRange(m_Product.data.item_list);
		}
		foreach (appNetElm_ShopList.DataItem item in list3)
		{
			// Types 1 and 4 go through the recipe's GainItem into the equipment pack. An id with
			// no recipe adds no icon.
			if (item.type == 1 || item.type == 4)
			{
				appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(item.item_id);
				if (recipeData != null)
				{
					list2.Add(recipeData.GainItem + ".png");
				}
			}
			else if (item.type == 2)
			{
				// Type 2 uses the id itself as the file name. This matches MakeProductSetItem,
				// which loads the ticket icon by GetTicketId.
				list.Add(item.item_id + ".png");
			}
			else
			{
				appItemParam.ItemData itemData = appItemParam.GetItemData(item.item_id);
				if (itemData != null)
				{
					list.Add(itemData.GetIconName() + ".png");
				}
			}
		}
		// A pack is requested only when it has at least one name. Otherwise its field stays null,
		// and LoadPackTexture then returns null for it.
		if (list.Count > 0)
		{
			m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", list.ToArray(), null, false);
		}
		if (list2.Count > 0)
		{
			m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", list2.ToArray(), null, false);
		}
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		// Waits for the prefab and both packs. A pack that was never requested counts as done.
		if (loader.IsLoaded() && (m_RequestPackItem == null || !m_RequestPackItem.isBusy) && (m_RequestPackEquip == null || !m_RequestPackEquip.isBusy))
		{
			state.RequestState("idle");
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		// The panel is parented under the MainAnchor tag and filled in before being hidden. The
		// request info is removed only when it carried an asset.
		sysLoader.RequestInfo requestInfo = loader.GetRequestInfo("shopItem");
		if (requestInfo != null)
		{
			Object asset = requestInfo.asset;
			if (asset != null)
			{
				m_ObjPanel = Object.Instantiate(asset) as GameObject;
				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();
					Panel_Initialize();
				}
				loader.RemoveRequestInfo(requestInfo);
			}
		}
	}

	private void Panel_Initialize()
	{
		if (m_Product.isTicket)
		{
			MakeProductSetItem();
		}
		else
		{
			MakeProductItem();
		}
		// The panel is built hidden, and StateOpen_Begin activates it.
		m_ObjPanel.SetActive(false);
	}

	/// <summary>
	/// Fills the non-ticket panel: button bindings, the buy label (trade for star products), icon,
	/// name, description and price.
	/// </summary>
	private void MakeProductItem()
	{
		if (m_Product == null || m_ObjPanel == null)
		{
			return;
		}
		sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, "RETURN", "Anchor_Center/info/Button/ButtonCancel");
		sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, "BUY", "Anchor_Center/info/Button/ButtonBuy");
		GameObject gameObject = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/info/Button/ButtonBuy/Label");
		if (gameObject != null)
		{
			UILabel component = gameObject.GetComponent<UILabel>();
			if (component != null)
			{
				if (m_Product.isStarProduct)
				{
					component.text = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Star", "trade");
				}
				else
				{
					component.text = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Label", "buy");
				}
			}
		}
		if (m_DisableBuy)
		{
			GameObject gameObject2 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/info/Button/ButtonBuy");
			if (gameObject2 != null && gameObject2.activeSelf)
			{
				gameObject2.SetActive(false);
			}
		}
		// These hold the product name and description. They stay empty when the lookups fail, so
		// the name label is still formatted, just with an empty name.
		string empty = string.Empty;
		string empty2 = string.Empty;
		UITexture itemComponent = GetItemComponent<UITexture>(m_ObjPanel, "Anchor_Center/info/Icon");
		UISprite itemComponent2 = GetItemComponent<UISprite>(m_ObjPanel, "Anchor_Center/info/Item_frame");
		UILabel itemComponent3 = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_Center/info/Price/Price");
		UILabel itemComponent4 = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_Center/info/Name/Label_Name");
		GameObject gameObject3 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/info/info00");
		GameObject gameObject4 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/info/info01");
		if (gameObject3 != null)
		{
			gameObject3.SetActive(false);
		}
		if (gameObject4 != null)
		{
			gameObject4.SetActive(false);
		}
		string uIMessageFromMessageParam = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Label", "itemInfo");
		if (itemComponent != null && itemComponent2 != null)
		{
			// The frame stays hidden unless the product is a material item. Its rarity then picks
			// the sprite, and a rarity outside the three cases keeps the current sprite but still
			// becomes visible.
			itemComponent2.alpha = 0f;
			// Product types 1 and 4 are shown as equipment, through the recipe's GainItem.
			if (m_Product.CheckType(1) || m_Product.CheckType(4))
			{
				appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(m_Product.item_id);
				if (recipeData != null && gameObject3 != null)
				{
					appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(recipeData.GainItem);
					if (equipData != null)
					{
						empty = recipeData.GetName();
						empty2 = equipData.GetDesc();
						UILabel itemComponent5 = GetItemComponent<UILabel>(gameObject3, "Label_param02");
						if (itemComponent5 != null)
						{
							SetEquipEffectList(equipData.GetId(), itemComponent5);
						}
						itemComponent5 = GetItemComponent<UILabel>(gameObject3, "Label_info");
						if (itemComponent5 != null)
						{
							itemComponent5.text = empty2;
						}
					}
					// info00 is shown even when the equipment data is missing. The icon name
					// matches the GainItem name that StateLoad_Begin registered in the equipment
					// pack.
					gameObject3.SetActive(true);
					itemComponent.mainTexture = LoadPackTexture(m_RequestPackEquip, recipeData.GainItem);
				}
			}
			else if (gameObject4 != null)
			{
				appItemParam.ItemData itemData = appItemParam.GetItemData(m_Product.item_id);
				if (itemData != null)
				{
					empty = itemData.GetName();
					empty2 = itemData.GetDesc();
					UILabel itemComponent6 = GetItemComponent<UILabel>(gameObject4, "Label_info");
					if (itemComponent6 != null)
					{
						itemComponent6.text = empty2;
						// info01 is shown only when its description label exists.
						gameObject4.SetActive(true);
					}
					itemComponent.mainTexture = LoadPackTexture(m_RequestPackItem, itemData.GetIconName());
					if (itemData.isMaterial)
					{
						switch (itemData.GetRarity())
						{
						case appItemParam.ItemData.Rarity.NORMAL:
							itemComponent2.spriteName = "Item_Frame_N";
							break;
						case appItemParam.ItemData.Rarity.RARE:
							itemComponent2.spriteName = "Item_Frame_R";
							break;
						case appItemParam.ItemData.Rarity.SUPERRARE:
							itemComponent2.spriteName = "Item_Frame_SR";
							break;
						}
						itemComponent2.alpha = 1f;
					}
				}
			}
		}
		if (itemComponent3 != null)
		{
			itemComponent3.text = m_Product.price_symbol;
			if (m_Product.sale)
			{
				itemComponent3.color = Color.yellow;
				itemComponent3.effectStyle = UILabel.Effect.Outline;
			}
		}
		if (itemComponent4 != null)
		{
			// Formatted with the name as argument 0 and m_Product.num as argument 1.
			itemComponent4.text = string.Format(uIMessageFromMessageParam, empty, m_Product.num);
		}
	}

	/// <summary>
	/// Builds the ticket panel and rebuilds it on every tab touch. Button bindings and labels are
	/// reapplied each time, while the scroll, grid and arrow lookups are cached on the first call.
	/// </summary>
	private void MakeProductSetItem()
	{
		if (m_Product == null || m_ObjPanel == null)
		{
			return;
		}
		if (m_ScrollPanel != null)
		{
			// Hides the list while it is rebuilt. The delayed call near the end restores alpha to
			// 1.
			m_ScrollPanel.alpha = 0f;
		}
		appNetworkElement.DataTicketInfo ticketInfo = appUserParam.current.GetTicketInfo(m_Product.GetTicketId());
		sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, "RETURN", "Anchor_CenterBottom/Button/ButtonCancel");
		sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, "BUY", "Anchor_CenterBottom/Button/ButtonBuy");
		sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, "TAB_FIRST", "Anchor_TopCenter/Window/ButtonTab/Button001");
		m_ButtonTabFirst = GetItemComponent<UIButton>(m_ObjPanel, "Anchor_TopCenter/Window/ButtonTab/Button001");
		sysViewBaseExtention.SetViewButtonMessage(this, m_ObjPanel, "TAB_LOGIN", "Anchor_TopCenter/Window/ButtonTab/Button002");
		m_ButtonTabLogin = GetItemComponent<UIButton>(m_ObjPanel, "Anchor_TopCenter/Window/ButtonTab/Button002");
		if ((m_DisableBuy || !m_Product.isTicket) && m_ButtonTabLogin != null && m_ButtonTabLogin.gameObject.activeSelf)
		{
			m_ButtonTabLogin.gameObject.SetActive(false);
		}
		UILabel uILabel;
		// With buying disabled, the only visible tab carries the login label, matching the login
		// list chosen below.
		if (m_DisableBuy)
		{
			uILabel = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_TopCenter/Window/ButtonTab/Button001/Label");
			if (uILabel != null)
			{
				uILabel.text = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Tab", "login");
			}
		}
		else
		{
			uILabel = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_TopCenter/Window/ButtonTab/Button001/Label");
			if (uILabel != null)
			{
				uILabel.text = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Tab", "buy");
			}
			uILabel = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_TopCenter/Window/ButtonTab/Button002/Label");
			if (uILabel != null)
			{
				uILabel.text = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Tab", "login");
			}
		}
		uILabel = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_TopCenter/Window/Name/Label_Name");
		// With buying disabled, the title is the plain ticket name. Otherwise the Pass/name
		// message is formatted with the name and valid_days.
		if (uILabel != null && m_Product.isTicket && ticketInfo != null)
		{
			string text = string.Empty;
			appMessageParam.MessageArray messageArray = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, m_Product.GetTicketId());
			if (messageArray != null)
			{
				text = messageArray.GetString("base", "name");
			}
			if (m_DisableBuy)
			{
				uILabel.text = text;
			}
			else
			{
				int validDay = ticketInfo.valid_days;
				uILabel.text = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Pass", "name");
				uILabel.text = string.Format(uILabel.text, text, validDay);
			}
		}
		UILabel itemComponent = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_TopCenter/Window/info00/Label_info");
		if (itemComponent != null)
		{
			itemComponent.text = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Panel_Shop", "Pass", "desc");
		}
		UITexture itemComponent2 = GetItemComponent<UITexture>(m_ObjPanel, "Anchor_TopCenter/Window/Icon");
		if (m_RequestPackItem != null && itemComponent2 != null)
		{
			itemComponent2.mainTexture = LoadPackTexture(m_RequestPackItem, m_Product.GetTicketId());
		}
		UILabel itemComponent3 = GetItemComponent<UILabel>(m_ObjPanel, "Anchor_TopCenter/Window/Price/Price");
		if (itemComponent3 != null)
		{
			itemComponent3.text = m_Product.price_symbol;
			if (m_Product.sale)
			{
				itemComponent3.color = Color.yellow;
				itemComponent3.effectStyle = UILabel.Effect.Outline;
			}
		}
		if (m_ObjArrowUp == null)
		{
			m_ObjArrowUp = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Up");
		}
		if (m_ObjArrowDown == null)
		{
			m_ObjArrowDown = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Down");
		}
		if (m_ScrollPanel == null)
		{
			GameObject gameObject = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_TopCenter/Window/Scroll View");
			if (gameObject != null)
			{
				m_ScrollPanel = gameObject.GetComponent<UIPanel>();
				if (m_ScrollPanel != null)
				{
					m_ScrollPanelDefaultPos = m_ScrollPanel.transform.localPosition;
					m_ScrollPanelDefaultOffset = m_ScrollPanel.clipOffset;
				}
				m_ScrollView = gameObject.GetComponent<UIScrollView>();
			}
		}
		if (m_Grid == null)
		{
			GameObject gameObject2 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_TopCenter/Window/Scroll View/Grid");
			if (gameObject2 != null)
			{
				m_Grid = gameObject2.GetComponent<UIGrid>();
				// hideInactive keeps the deactivated Item001 template out of the grid layout.
				if (m_Grid != null && !m_Grid.hideInactive)
				{
					m_Grid.hideInactive = true;
				}
			}
		}
		// Item001 is the template row. Every other grid child comes from an earlier build and is
		// destroyed before new rows are cloned.
		GameObject gameObject3 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_TopCenter/Window/Scroll View/Grid/Item001");
		if (m_Grid != null && gameObject3 != null)
		{
			Transform[] array = m_Grid.transform.Children();
			for (int i = 0; i < array.Length; i++)
			{
				if (!(array[i] == gameObject3.transform))
				{
					Object.Destroy(array[i].gameObject);
				}
			}
			// The template is activated so its clones start active, then it is deactivated again
			// after cloning.
			if (!gameObject3.activeSelf)
			{
				gameObject3.SetActive(true);
			}
			List<appNetElm_ShopList.DataItem> list = new List<appNetElm_ShopList.DataItem>();
			if (m_Product.isTicket)
			{
				appNetworkElement.DataTicketInfoBonus[] array2 = null;
				// The login list is shown when buying is disabled or the login tab is selected,
				// and the purchase list on the first tab. Type is copied without the remapping
				// done in StateLoad_Begin.
				if (m_DisableBuy || m_CurrentTab == TouchEvent.TAB_LOGIN)
				{
					array2 = m_Product.GetTicketLoginItemList();
				}
				else if (m_CurrentTab == TouchEvent.TAB_FIRST)
				{
					array2 = m_Product.GetTicketPurchaseItemList();
				}
				if (array2 != null)
				{
					appNetworkElement.DataTicketInfoBonus[] array3 = array2;
					foreach (appNetworkElement.DataTicketInfoBonus dataTicketInfoBonus in array3)
					{
						appNetElm_ShopList.DataItem dataItem = new appNetElm_ShopList.DataItem();
						dataItem.item_id = dataTicketInfoBonus.item_id;
						dataItem.num = dataTicketInfoBonus.number;
						dataItem.type = dataTicketInfoBonus.type;
						list.Add(dataItem);
					}
				}
			}
			foreach (appNetElm_ShopList.DataItem item in list)
			{
				GameObject gameObject4 = Object.Instantiate(gameObject3) as GameObject;
				if (!(gameObject4 != null))
				{
					continue;
				}
				// Setting transform.parent keeps the world transform, so the template's local
				// position and scale are reapplied after reparenting.
				Vector3 localPosition = gameObject4.transform.localPosition;
				Vector3 localScale = gameObject4.transform.localScale;
				gameObject4.transform.parent = m_Grid.transform;
				gameObject4.transform.localPosition = localPosition;
				gameObject4.transform.localScale = localScale;
				gameObject4.name = "Item(" + item.item_id + ")";
				string text2 = string.Empty;
				Texture texture = null;
				// The row ignores type: it tries item data first and falls back to recipe data by
				// the same id.
				appItemParam.ItemData itemData = appItemParam.GetItemData(item.item_id);
				if (itemData != null)
				{
					text2 = itemData.GetName();
					texture = LoadPackTexture(m_RequestPackItem, itemData.GetIconName());
				}
				else
				{
					appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(item.item_id);
					if (recipeData != null)
					{
						text2 = recipeData.GetName();
						texture = LoadPackTexture(m_RequestPackEquip, recipeData.GainItem);
					}
				}
				UITexture itemComponent4 = GetItemComponent<UITexture>(gameObject4, "BG/Icon");
				UILabel itemComponent5 = GetItemComponent<UILabel>(gameObject4, "BG/Text");
				UILabel itemComponent6 = GetItemComponent<UILabel>(gameObject4, "BG/num/num");
				if (itemComponent4 != null && texture != null)
				{
					itemComponent4.mainTexture = texture;
				}
				if (itemComponent5 != null)
				{
					itemComponent5.text = text2;
				}
				if (itemComponent6 != null)
				{
					itemComponent6.text = item.num.ToString();
				}
			}
			gameObject3.SetActive(false);
			if (m_ScrollView != null)
			{
				// Clears momentum and spring and restores the saved position and clip offset, so a
				// rebuilt list does not keep the previous tab's scroll. Reposition then lays out
				// the new rows.
				m_ScrollView.currentMomentum = Vector3.zero;
				m_ScrollView.DisableSpring();
			}
			if (m_ScrollPanel != null)
			{
				m_ScrollPanel.transform.localPosition = m_ScrollPanelDefaultPos;
				m_ScrollPanel.clipOffset = m_ScrollPanelDefaultOffset;
			}
			if (m_Grid != null)
			{
				m_Grid.enabled = true;
				m_Grid.Reposition();
			}
		}
		if (m_DisableBuy)
		{
			GameObject gameObject5 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_CenterBottom/Button/ButtonBuy");
			if (gameObject5 != null && gameObject5.activeSelf)
			{
				gameObject5.SetActive(false);
			}
			gameObject5 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_TopCenter/Window/Price");
			if (gameObject5 != null && gameObject5.activeSelf)
			{
				gameObject5.SetActive(false);
			}
		}
		else
		{
			// A ticket with remaining days keeps a visible but disabled buy button, and NextView
			// also returns early in that case.
			int ticketDays = appUserParam.current.GetTicketDays(m_Product.GetTicketId());
			if (ticketDays > 0)
			{
				GameObject gameObject6 = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_CenterBottom/Button/ButtonBuy");
				if (gameObject6 != null)
				{
					UIButton component = gameObject6.GetComponent<UIButton>();
					if (component != null && component.isEnabled)
					{
						component.isEnabled = false;
					}
				}
			}
		}
		if (m_ScrollPanel != null)
		{
			ManagerBase.current.ExecuteLater(0.2f, delegate
			{
				m_ScrollPanel.alpha = 1f;
			});
		}
		// Runs last so the tab visuals match m_CurrentTab after the rebuild.
		UpdateTabButton();
	}

	/// <summary>
	/// Appends ".png" to match the names registered in StateLoad_Begin. Returns null when the
	/// request is null or the pack has no such entry.
	/// </summary>
	private Texture LoadPackTexture(sysResources.RequestInfo request, string name)
	{
		if (request != null)
		{
			sysResources.PackObject packObject = request.LoadPackObject(name + ".png", typeof(Texture2D), false);
			if (packObject != null)
			{
				return packObject.texture;
			}
		}
		return null;
	}

	/// <summary>
	/// path is relative to obj, as Transform.Find requires. A missing child gives null rather than
	/// an exception.
	/// </summary>
	private T GetItemComponent<T>(GameObject obj, string path) where T : Component
	{
		Transform transform = obj.transform.Find(path);
		if (transform != null)
		{
			return transform.GetComponent<T>();
		}
		return (T)null;
	}

	/// <summary>
	/// Builds the effect text from the level 1 effects and the additional-effect entries. Positive
	/// effects come first, then negative ones wrapped in NGUI color tags [ff0000]…[-]. An id
	/// without "Equip" leaves the dictionary empty, and the label becomes just "\n".
	/// </summary>
	private void SetEquipEffectList(string equipId, UILabel label)
	{
		if (label == null)
		{
			return;
		}
		m_EquipEffectDictionary.Clear();
		if (equipId.Contains("Equip"))
		{
			appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(equipId);
			GameObject gameObject = sysViewBaseExtention.FindObject(this, m_ObjPanel, "Anchor_Center/info/info00/Label_param01");
			if (gameObject != null)
			{
				if (equipData.SlotRelease)
				{
					UILabel component = gameObject.GetComponent<UILabel>();
					if (component != null)
					{
						// The slot release line gets a star prefix and is shown only for equipment
						// with SlotRelease set.
						string text = "★";
						text += sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Common", "Label", "slotrelease");
						component.text = text;
					}
					gameObject.SetActive(true);
				}
				else
				{
					gameObject.SetActive(false);
				}
			}
			appEquipmentDB.EquipLevelInfo equipLevelInfo = appEquipmentDB.GetEquipLevelInfo(equipId, 1);
			SetEquipEffect(equipId, equipLevelInfo);
			appEquipmentDB.EquipLevelInfo equipLevelInfo2 = appEquipmentDB.GetEquipLevelInfo(equipId, appEquipmentDB.AdditionalEffKey);
			SetEquipEffect(equipId, equipLevelInfo2);
		}
		string text2 = string.Empty;
		List<string> list = new List<string>();
		List<string> list2 = new List<string>();
		// Only the EquipEffect objects are changed inside the loop, not the dictionary, so
		// enumerating Keys stays valid.
		foreach (string key in m_EquipEffectDictionary.Keys)
		{
			EquipEffect equipEffect = m_EquipEffectDictionary[key];
			// Negativity is read before the sign flip below, because the flip makes every value
			// positive.
			bool flag = equipEffect.isNegative();
			string empty = string.Empty;
			if (equipEffect.EffectValue < 0f)
			{
				// Example: a name containing "+" with value -1.5 and unit "%" is shown with "-" in
				// place of "+" and as "1.5%".
				equipEffect.EffectName = equipEffect.EffectName.Replace("+", "-");
				equipEffect.EffectValue = Mathf.Abs(equipEffect.EffectValue);
			}
			if (appEquipmentDB.EffectTypeTable[equipEffect.Type] == appEquipmentDB.EffectType.LongAttackInvincible)
			{
				empty = empty + equipEffect.EffectName + "\n";
			}
			else
			{
				string empty2 = empty;
				// The "0.##" format keeps at most two decimals: 2.0 shows as "2" and 1.256 as
				// "1.26".
				empty = empty2 + equipEffect.EffectName + " " + equipEffect.EffectValue.ToString("0.##") + equipEffect.EffectUnit + "\n";
			}
			if (flag)
			{
				list2.Add(empty);
			}
			else
			{
				list.Add(empty);
			}
		}
		foreach (string item in list)
		{
			text2 += item;
		}
		if (list2.Count > 0)
		{
			text2 += "[ff0000]";
			foreach (string item2 in list2)
			{
				text2 += item2;
			}
			text2 += "[-]";
		}
		// A trailing newline is added even when no effects were listed.
		label.text = text2 + "\n";
	}

	/// <summary>
	/// Adds one level's effects to m_EquipEffectDictionary. The additional-effect level takes its
	/// names and units from the additional-effect getters at the same index. Example: a level 1
	/// effect of 10 and an additional effect of 5 with the same name and target become one entry of
	/// 15, keeping the first entry's Type.
	/// </summary>
	private void SetEquipEffect(string equipId, appEquipmentDB.EquipLevelInfo levelinfo)
	{
		if (levelinfo == null)
		{
			return;
		}
		List<appEquipmentDB.EquipEffect> equipEffect = levelinfo.m_EquipEffect;
		appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(equipId);
		if (equipEffect == null)
		{
			return;
		}
		if (equipData == null)
		{
			return;
		}
		for (int i = 0; i < equipEffect.Count; i++)
		{
			EquipEffect equipEffect2 = new EquipEffect();
			equipEffect2.Type = equipEffect[i].Effect;
			if (levelinfo.LevelKey == appEquipmentDB.AdditionalEffKey)
			{
				equipEffect2.EffectName = equipData.GetAdditonalEffectName(i);
				equipEffect2.EffectUnit = equipData.GetAdditonalEffectUnit(i);
			}
			else
			{
				equipEffect2.EffectName = equipData.GetEffectName(i);
				equipEffect2.EffectUnit = equipData.GetEffectUnit(i);
			}
			if (m_EquipEffectDictionary.ContainsKey(equipEffect2.EffectName + equipEffect[i].Target))
			{
				equipEffect2 = m_EquipEffectDictionary[equipEffect2.EffectName + equipEffect[i].Target];
				equipEffect2.EffectValue += equipEffect[i].EffectShowValue;
			}
			else
			{
				equipEffect2.EffectValue = equipEffect[i].EffectShowValue;
			}
			m_EquipEffectDictionary[equipEffect2.EffectName + equipEffect[i].Target] = equipEffect2;
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// Shows the panel that StateLoad_End built hidden.
		m_ObjPanel.SetActive(true);
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		state.RequestState("main");
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		// Closing only hides the panel. Release is what destroys it.
		if (m_ObjPanel != null && m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(false);
		}
	}
}
