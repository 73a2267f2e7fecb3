/*
 * Shows a scrollable list of items and recipes granted together, titled as a purchase or as a
 * non-purchase gain depending on m_IsPurchase. Load requests the window prefab and icon packs,
 * taking Equip.pack icons for keys that contain "Recipe" and Item.pack icons for the other keys,
 * and it stays in load until the loader and both packs are finished. Panel_Initialize then clones
 * the grid's template row once per key, fills each row's name, icon and count, hides the template
 * and repositions the grid, while Update keeps the scroll arrows in step. Returning pops the view
 * and may invoke the callback, and the BUY handler opens the shop on a ticket id and then always
 * invokes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class appCommonGainSetItemView : appViewBase
{
    private enum TouchEvent
    {
        RETURN,     // 戻る
        BUY,        // 購入
        MAX,
    }

    private GameObject  m_ObjPanel;
    /// <summary>
    /// Chooses the title00/info00 texts when true and title01/info01 when false.
    /// </summary>
    private bool m_IsPurchase;
    /// <summary>
    /// Keyed by item or recipe id; each value's num is shown as that row's count. The keys are
    /// walked in StateLoad_Begin to request icons and in Panel_Initialize to build rows.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount> m_ItemList;
    /// <summary>
    /// Set by the constructors; the shortest constructor sets it to 0.
    /// </summary>
    private int m_ValidDays;
    /// <summary>
    /// Null with the two shorter constructors; both touch handlers check for null before calling
    /// it.
    /// </summary>
    private appCommonPresentView.Callback m_Callback;
    private UIGrid m_Grid;
    private GameObject m_ObjArrowUp;
    private GameObject m_ObjArrowDown;
    /// <summary>
    /// Left null when no key yielded an item icon name; StateLoad_Main treats null as nothing to
    /// wait for, and Panel_Initialize then leaves item icons unset.
    /// </summary>
    private sysResources.RequestInfo m_RequestPackItem;
    /// <summary>
    /// Same rule as m_RequestPackItem, for recipe icons taken from Equip.pack.
    /// </summary>
    private sysResources.RequestInfo m_RequestPackEquip;

    public appCommonGainSetItemView(string id, bool isPurchase, System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount> item_list)
    : base (id)
    {
        m_IsPurchase = isPurchase;
        m_ItemList = item_list;
        m_ValidDays = 0;
    }

    public appCommonGainSetItemView(string id, bool isPurchase, System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount> item_list, int days)
    : base (id)
    {
        m_IsPurchase = isPurchase;
        m_ItemList = item_list;
        m_ValidDays = days;
    }

    public appCommonGainSetItemView(string id, bool isPurchase, System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount> item_list, int days, appCommonPresentView.Callback callback)
    : base (id)
    {
        m_IsPurchase = isPurchase;
        m_ItemList = item_list;
        m_ValidDays = days;
        m_Callback = callback;
    }

    public override void Initialize( sysViewController controller )
    {
        base.Initialize(controller);

        touchEvent.Initialize( (int)TouchEvent.MAX );

        // 戻る
        touchEvent.SetProcess( (int)sysViewTouchKind.TOUCH, (object)TouchEvent.RETURN, OnTouchReturn);

        // 購入
        touchEvent.SetProcess((int)sysViewTouchKind.TOUCH, (object)TouchEvent.BUY, OnTouchBuy);
    }

    public override void Release()
    {
        if( m_ObjPanel != null )
        {
            Object.Destroy( m_ObjPanel );
            m_ObjPanel = null;
        }

        base.Release();
    }

    public override void Update()
    {
        base.Update();

        // All three are found in Panel_Initialize; until then, or when any of them is missing from
        // the prefab, the arrows are not updated.
        if (this.m_Grid != null && this.m_ObjArrowUp != null && this.m_ObjArrowDown != null) {
            this.UpdateOnGridForArrow(this.m_Grid, this.m_ObjArrowUp, this.m_ObjArrowDown, UIScrollView.Movement.Vertical);
        }
    }

    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    public override void OnActiveEnable()
    {
        base.OnActiveEnable();

        if(HomeManager.Instance != null) {
            // Hides the four home screen buttons while this view is active.
            HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
        }
    }

    public override void OnActiveDisable()
    {
        base.OnActiveDisable();
    }

    // 戻る
    protected override bool OnTouchReturn(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_CANCEL);

        // The view is popped first, so the callback below runs after this popup has left the
        // stack.
        viewController.Pop();

        bool result = false;

        // 親コールバック呼び出し
        result = ManagerBase.current.CheckTicketBonus(m_Callback);

        // CheckTicketBonus receives the callback; when it returns true the callback is skipped
        // here, otherwise a non-null callback is invoked.
        if (!result && m_Callback != null)
        {
            m_Callback();
        }

        return false;
    }

    // 購入
    private bool OnTouchBuy(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.Pop();

        string ticketId = appUserParam.current.GetTicketId(0); // index 0: the normal grade
        
        // Falls back to a fixed ticket id when the user has none at index 0, so the shop always
        // receives a non-empty id.
        if(string.IsNullOrEmpty(ticketId)) {
            ticketId = "ticket_000";
        }

        viewController.Push("shopMain", new appShopMainView("shopMain", ticketId, true));

        // 親コールバック呼び出し
        if (m_Callback != null)
        {
            // Unlike OnTouchReturn, there is no CheckTicketBonus check here; the callback runs
            // right after the shop is pushed.
            m_Callback();
        }

        return false;
    }

    protected override void StateChange(sysStateMachine state)
    {
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
		// StateLoad_Main waits for this prefab and for any icon packs requested below, and
		// StateLoad_End fetches the prefab by the "gainSetItem" key.
		loader.RequestResource("gainSetItem", "Prefabs/UI/Panel_PresentMonthlyPass.prefab", typeof(GameObject));
		
		List<string> itemPackList = new List<string>();
		List<string> recipePackList = new List<string>();
		
		// Keys are sorted by substring: any key containing "Recipe" is looked up as a recipe and
		// contributes its GainItem + ".png" to the Equip list, other keys contribute their item
		// icon name, and ids found in neither table add nothing. Panel_Initialize instead tries
		// the item table first and only then the recipe table.
		foreach(string key in m_ItemList.Keys) {
            if(key.Contains("Recipe")) {
                appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(key);
                
                if(recipeData != null) {
                    recipePackList.Add(recipeData.GainItem + ".png");
                }
            }
            else {
                appItemParam.ItemData itemData = appItemParam.GetItemData(key);
                
                if(itemData != null) {
                    itemPackList.Add(itemData.GetIconName() + ".png");
                }
            }
        }

        // A pack is requested only when it has names to load, so its request field stays null
        // otherwise.
        if(itemPackList.Count > 0) {
            this.m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", itemPackList.ToArray(), null, false);
        }

        if(recipePackList.Count > 0) {
            this.m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", recipePackList.ToArray(), null, false);
        }
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
		// Load ends only when the prefab loader is done and each existing pack request is no
		// longer busy; a null pack request counts as done.
		if(this.loader.IsLoaded()) {
            if(this.m_RequestPackItem == null || !this.m_RequestPackItem.isBusy) {
                if(this.m_RequestPackEquip == null || !this.m_RequestPackEquip.isBusy) {
                    state.RequestState("idle");
                }
            }
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
		sysLoader.RequestInfo resource = this.loader.GetRequestInfo("gainSetItem");

        if (resource != null) {
            Object asset = resource.asset;

            if (asset != null) {
                this.m_ObjPanel = Object.Instantiate(asset) as GameObject;

                if (this.m_ObjPanel != null) {
                    this.m_ObjPanel.transform.SetParentWithTag("MainAnchor");
                    // After reparenting under the main anchor, the scale is reset instead of being
                    // restored from the prefab.
                    this.m_ObjPanel.transform.ResetLocalScale();
                    
                    this.Panel_Initialize();
                }

                this.loader.RemoveRequestInfo(resource);
            }
        }
    }

	private void Panel_Initialize() {
        GameObject obj = null;
	    // The Ok button sends RETURN, which OnTouchReturn handles.
	    this.SetViewButtonMessage(this.m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/BG/Button/Ok");
        
        obj = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Title/LabelTitle");
        
        if (obj != null) {
            UILabel uiText = obj.GetComponent<UILabel>();
            
            if (uiText != null) {
                if (this.m_IsPurchase) {
                    uiText.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Gain", "title00");
                } else {
                    uiText.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Gain", "title01");
                }
            }
        }

        obj = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Label_notice");

        if (obj != null) {
            UILabel uiText = obj.GetComponent<UILabel>();
            
            if (uiText != null) {
                if (this.m_IsPurchase) {
                    uiText.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Gain", "info00");
                }
                else {
                    uiText.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Gain", "info01");
                }
            }
        }

        if (this.m_ObjArrowUp == null) {
            this.m_ObjArrowUp = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Cursor/Up");
        }

        if (this.m_ObjArrowDown == null) {
            this.m_ObjArrowDown = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Cursor/Down");
        }

        if (this.m_Grid == null) {
            GameObject g = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Scroll View/Grid");

            if (g != null) {
                this.m_Grid = g.GetComponent<UIGrid>();

                // hideInactive is forced on so the template row, once deactivated, takes no slot
                // when the grid repositions.
                if (this.m_Grid != null && this.m_Grid.hideInactive == false) {
                    this.m_Grid.hideInactive = true;
                }
            }
        }

        // The prefab's first row acts as the template that every list row is cloned from.
        GameObject itemBaseObj = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Scroll View/Grid/Item001");

        if(this.m_Grid != null && itemBaseObj != null) {
            // 既存のアイテムを削除
            Transform[] children = this.m_Grid.transform.Children();

            // Every grid child except the template is destroyed, so running the setup again does
            // not leave old rows behind.
            for(int i = 0; i < children.Length; ++i) {
                if(children[i] == itemBaseObj.transform) {
                    continue;
                }

                Object.Destroy(children[i].gameObject);
            }
            
            // The template is activated before cloning so that the clones start out active.
            if(itemBaseObj.activeSelf == false) {
                itemBaseObj.SetActive(true);
            }

            // アイテム名
            string itemName = string.Empty;

            string itemInformation = string.Empty;

            // アイテム画像
            Texture itemTexture = null;

            foreach(string key in m_ItemList.Keys) {
                // One row is cloned per key in m_ItemList.
                GameObject itemObj = Object.Instantiate(itemBaseObj) as GameObject;

                if(itemObj != null) {
                    // Position and scale are captured before reparenting and reapplied afterwards,
                    // so each clone keeps the template's local values under the grid.
                    Vector3 localPosition = itemObj.transform.localPosition;
                    Vector3 localScale = itemObj.transform.localScale;

                    itemObj.transform.parent = this.m_Grid.transform;
                    itemObj.transform.localPosition = localPosition;
                    itemObj.transform.localScale = localScale;

                    // Rows are named after their key, as in "Item(" + key + ")".
                    itemObj.name = "Item(" + key + ")";
 
                    // Reset for each row so a key that is found in neither table shows a blank row
                    // instead of the previous row's data.
                    itemName = string.Empty;
                    itemInformation = string.Empty;
                    itemTexture = null;
 
                    // The item table is tried first; the recipe table is consulted only when no
                    // item has this key.
                    appItemParam.ItemData itemData = appItemParam.GetItemData(key);

                    if(itemData != null) {
                        itemName = itemData.GetName();
                        itemInformation = itemData.GetDesc();

                        if(this.m_RequestPackItem != null) {
                            sysResources.PackObject packObject = this.m_RequestPackItem.LoadPackObject(itemData.GetIconName() + ".png", typeof(Texture2D), false);

                            if(packObject != null) {
                                itemTexture = packObject.texture;
                            }
                        }
                    }
                    else{
                        appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(key);

                        if(recipeData != null) {
                            itemName = recipeData.GetName();
                            itemInformation = recipeData.GetDesc();

                            if(this.m_RequestPackEquip != null) {
                                // The recipe icon is the gained equipment's, by the GainItem name
                                // requested from Equip.pack during loading.
                                sysResources.PackObject packObject = this.m_RequestPackEquip.LoadPackObject(recipeData.GainItem + ".png", typeof(Texture2D), false);

                                if(packObject != null) {
                                    itemTexture = packObject.texture;
                                }
                            }
                        }
                    }

                    UITexture uiIcon = null;

                    obj = this.FindObject(itemObj, "BG/Icon");

                    if(obj != null) {
                        uiIcon = obj.GetComponent<UITexture>();
                    }

                    UILabel uiName = null;

                    obj = this.FindObject(itemObj, "BG/Text");

                    if(obj != null) {
                        uiName = obj.GetComponent<UILabel>();
                    }
                    
                    UILabel uiNum = null;

                    obj = this.FindObject(itemObj, "BG/num/num");

                    if(obj != null) {
                        uiNum = obj.GetComponent<UILabel>();
                    }

                    // When no texture was found the icon keeps whatever the template had.
                    if(uiIcon != null && itemTexture != null) {
                        uiIcon.mainTexture = itemTexture;
                    }

                    if(uiName != null) {
                        uiName.text = itemName;
                    }

                    if(uiNum != null) {
                        // The key comes from the dictionary's own keys, so this lookup always
                        // finds an entry.
                        uiNum.text = this.m_ItemList[key].num.ToString();
                    }
                }
            }

            // The template is hidden after cloning; with hideInactive set, Reposition skips it.
            itemBaseObj.SetActive(false);

            if(this.m_Grid != null) {
                m_Grid.Reposition();
            }
        }
        // The panel stays hidden after setup until StateOpen_Begin activates it.
        this.m_ObjPanel.SetActive( false );
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
	    // There is no transition animation; the panel is shown here and main is requested as soon
	    // as StateOpen_Main runs.
	    m_ObjPanel.SetActive( true );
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
        // The panel is only hidden here; Release destroys it.
        m_CloseEnd = true;
		if( m_ObjPanel != null && m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(false);
		}
	}
}
