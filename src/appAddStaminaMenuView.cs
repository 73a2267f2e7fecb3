/*
 * Shows a popup that offers three ways to restore stamina: use a held stamina boost item, go to
 * the shop to get one, or send a stamina request. Connect records whether a request can be sent
 * and moves straight to load, and load end places the popup prefab under the main anchor and has
 * Panel_Initialize wire its three-button layout from the item count and that flag. Touches reach
 * handlers through touchEvent. Each handler either pops the view controller and pushes another
 * view, or requests the "apiUseStaminaItem" state, which posts a recovery call and pops when the
 * state ends. Open and close only show or hide the panel and replay its tweens.
 */
using UnityEngine;

public class appAddStaminaMenuView : appViewBase {
    private enum TouchEvent {
        RETURN,
        STAMINA_REQUEST,
        STAMINA_RECEIVE,
        ITEM_USE,
        ITEM_SHOP,
        MAX
    }

    /// <summary>
    /// Master item whose SP boost type is STAMINA. It is found lazily as the first match in the SP
    /// list by Panel_Initialize or StaminaItemShop and then reused, and it stays null when no SP
    /// item matches.
    /// </summary>
    private appItemParam.ItemData m_StaminaItem;

    private GameObject m_ObjPanel;

    /// <summary>
    /// Snapshot taken in StateConnect_Begin; Panel_Initialize reads it to enable or disable the
    /// request button, so connect must run before load ends.
    /// </summary>
    private bool m_CanSendStaminaRequest;

    public appAddStaminaMenuView(string id)
        : base(id) {
    }

    public override void Initialize(sysViewController controller) {
        base.Initialize(controller);

        // The begin callback sends the recovery request and the end callback pops the view; with
        // no main callback the state simply waits until a request callback moves it to idle.
        m_State.AddState("apiUseStaminaItem", StateAPIUseStaminaItem_Begin, null, StateAPIUseStaminaItem_End);

        // Sized by MAX so every TouchEvent value below has a slot; the strings passed to
        // SetViewButtonMessage in Panel_Initialize match these enum names.
        touchEvent.Initialize((int)TouchEvent.MAX);

        touchEvent.SetProcess((int)sysViewTouchKind.TOUCH, (object)TouchEvent.RETURN, OnTouchReturn);
        touchEvent.SetProcess((int)sysViewTouchKind.TOUCH, (object)TouchEvent.STAMINA_REQUEST, OnTouchStaminaRequest);
        touchEvent.SetProcess((int)sysViewTouchKind.TOUCH, (object)TouchEvent.STAMINA_RECEIVE, OnTouchStaminaReceive);
        touchEvent.SetProcess((int)sysViewTouchKind.TOUCH, (object)TouchEvent.ITEM_USE, OnTouchItemUse);
        touchEvent.SetProcess((int)sysViewTouchKind.TOUCH, (object)TouchEvent.ITEM_SHOP, OnTouchItemShop);
    }

    public override void Release() {
        if (m_ObjPanel != null) {
            // The panel is created by this view in StateLoad_End, so it is destroyed here before
            // the base release.
            Object.Destroy(m_ObjPanel);
            m_ObjPanel = null;
        }

        base.Release();
    }

    public override void Update() {
        base.Update();
    }

    public override void UpdateBackground() {
        base.UpdateBackground();
    }

    public override void OnActiveEnable() {
        base.OnActiveEnable();
    }

    public override void OnActiveDisable() {
        base.OnActiveDisable();
    }

    private bool OnTouchStaminaRequest(sysEventController.Message msg) {
        AudioController.Play(GameDefines.SE_OK);

        // Pop then Push replaces this popup with the request-sending view instead of stacking it
        // on top.
        viewController.Pop();
        viewController.Push("SendstaminaRequest", new appFBSendStaminaRequestView("SendstaminaRequest"));

        return false;
    }

    private bool OnTouchStaminaReceive(sysEventController.Message msg) {
        AudioController.Play(GameDefines.SE_OK);
        return false;
    }

    private bool OnTouchItemUse(sysEventController.Message msg) {
        AudioController.Play(GameDefines.SE_OK);
        
        // The popup stays open until StateAPIUseStaminaItem_End pops it after the request
        // finishes.
        m_State.RequestState("apiUseStaminaItem");

        return false;
    }

    private bool OnTouchItemShop(sysEventController.Message msg) {
        AudioController.Play(GameDefines.SE_OK);

        StaminaItemShop();

        return false;
    }

    protected override void StateChange(sysStateMachine state) {
    }

    protected override void StateConnect_Begin(sysStateMachine state) {
        // No network request is made here; the flag is read once and load is requested
        // immediately.
        m_CanSendStaminaRequest = appUserParam.current.CheckStaminaBeggingStatus();
        
        state.RequestState("load");
    }

    protected override void StateConnect_Main(sysStateMachine state) {
    }

    protected override void StateConnect_End(sysStateMachine state) {
    }

    protected override void StateLoad_Begin(sysStateMachine state) {
        // StateLoad_End fetches this request again by the "popup" key.
        loader.RequestResource("popup", "Prefabs/UI/Panel_PopUpWindow.prefab", typeof(GameObject));
    }

    protected override void StateLoad_End(sysStateMachine state) {
        sysLoader.RequestInfo resource = this.loader.GetRequestInfo("popup");

        if (resource != null) {
            Object asset = resource.asset;

            if (asset != null) {
                this.m_ObjPanel = OP13Util.InstantiateUIObject(asset);

                if (this.m_ObjPanel != null) {
                    // Local scale is saved before reparenting and restored afterwards so the panel
                    // keeps its prefab size under the anchor.
                    Vector3 scale = this.m_ObjPanel.transform.localScale;
                    
                    this.m_ObjPanel.transform.SetParentWithTag("MainAnchor");

                    this.m_ObjPanel.transform.localScale = scale;

                    this.Panel_Initialize();
                }

                // The loader entry is freed once its asset has been turned into the panel.
                this.loader.RemoveRequestInfo(resource);
            }
        }
    }

    /// <summary>
    /// Fills the popup's labels and binds its buttons from the stamina item, the user's held count
    /// of it and m_CanSendStaminaRequest.
    /// </summary>
    private void Panel_Initialize() {
        UIPanel uiPanel = this.m_ObjPanel.GetComponent<UIPanel>();
        
        if (uiPanel != null) {
            uiPanel.depth -= 10;
        }
 
        // The first SP item whose boost type is STAMINA wins, so the order of the SP list decides
        // which item is offered; StaminaItemShop repeats the same search.
        if(this.m_StaminaItem == null) {
            int itemCount = appItemParam.GetItemSpNum();
            
            for(int i = 0; i < itemCount; ++i) {
                appItemParam.ItemData itemData = appItemParam.GetItemSpData(i);
                
                if(itemData != null && itemData.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA) {
                    this.m_StaminaItem = itemData;
                    break;
                }
            }
        }

        // Stays 0 when no stamina item exists or the user holds none of it, which routes the YES
        // button to the shop branch below.
        int haveCount = 0;

        if(this.m_StaminaItem != null) {
            appUserParam.HaveItem userHaveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, this.m_StaminaItem.GetId());

            if(userHaveItem != null) {
                haveCount = (int)userHaveItem.Num;
            }
        }

        GameObject btnIN_01 = this.FindObject(this.m_ObjPanel, "Anchor_Center/window/ButtonOne");
        GameObject btnIN_02 = this.FindObject(this.m_ObjPanel, "Anchor_Center/window/ButtonDouble");
        GameObject btnIN_03 = this.FindObject(this.m_ObjPanel, "Anchor_Center/window/ButtonTriple");

        // Kept only when ButtonTriple is missing, since both branches below overwrite it; the
        // label at the end then shows this placeholder.
        string strInfo = "null";

        string btnYes = this.GetUIMessageFromMessageParam("Common", "Button", "yes");
        string btnNo = this.GetUIMessageFromMessageParam("Common", "Button", "no");

        string btnONEDARI = this.GetUIMessageFromMessageParam("Common", "Button", "begging");
        string btnCRY = this.GetUIMessageFromMessageParam("Common", "Button", "begging02");

        // Only the three-button layout is used; the one- and two-button layouts are hidden.
        if(btnIN_01 != null) btnIN_01.SetActive(false);
        if(btnIN_02 != null) btnIN_02.SetActive(false);

        if(btnIN_03 != null){
            this.FindAndSetMessageToLabel(btnIN_03, "btn_YES/label", btnYes);
            this.FindAndSetMessageToLabel(btnIN_03, "btn_NO/label", btnNo);
            // Both the canSend and cannotSend children get the same label, because only one of
            // them stays active after the check further down.
            this.FindAndSetMessageToLabel(btnIN_03, "btn_ONEDARI/canSend/label", btnONEDARI);
            this.FindAndSetMessageToLabel(btnIN_03, "btn_ONEDARI/cannotSend/label", btnONEDARI);
            this.FindAndSetMessageToLabel(btnIN_03, "btn_ONEDARI/cannotSend/label2", btnCRY);

            // Example: holding 3 items, info00 has "<name>" replaced by the item name, then
            // string.Format substitutes 3 for any {0} placeholder; YES then sends ITEM_USE.
            if(haveCount > 0) {
                strInfo = this.GetUIMessageFromMessageParam("Panel_Home", "Label", "info00");

                if(this.m_StaminaItem != null) {
                    strInfo = strInfo.Replace("<name>", this.m_StaminaItem.GetName());
                }

                strInfo = string.Format(strInfo, haveCount);

                this.SetViewButtonMessage(btnIN_03, "ITEM_USE", "btn_YES");
                this.SetViewButtonMessage(btnIN_03, "RETURN", "btn_NO");
                this.SetViewButtonMessage(btnIN_03, "STAMINA_REQUEST", "btn_ONEDARI");
            }
            else {
                // info01 does not go through string.Format, so it gets the item name but no count,
                // and YES sends ITEM_SHOP instead.
                strInfo = this.GetUIMessageFromMessageParam("Panel_Home", "Label", "info01");

                if(this.m_StaminaItem != null) {
                    strInfo = strInfo.Replace("<name>", this.m_StaminaItem.GetName());
                }

                this.SetViewButtonMessage(btnIN_03, "ITEM_SHOP", "btn_YES");
                this.SetViewButtonMessage(btnIN_03, "RETURN", "btn_NO");
                this.SetViewButtonMessage(btnIN_03, "STAMINA_REQUEST", "btn_ONEDARI");
            }

            // When no request can be sent, the request button stays visible but disabled and only
            // its cannotSend child shows; otherwise cannotSend is hidden and canSend stays.
            if(this.m_CanSendStaminaRequest == false) {
                GameObject btnO = this.FindObject(btnIN_03, "btn_ONEDARI");
                
                if(btnO != null) {
                    UIButton uiButton = btnO.GetComponent<UIButton>();
                    
                    if(uiButton != null) {
                        uiButton.isEnabled = false;
                    }
                    
                    GameObject obj = this.FindObject(btnO, "canSend");
                    
                    if(obj != null) {
                        obj.SetActive(false);
                    }
                }
            }
            else {
                GameObject btnX = this.FindObject(btnIN_03, "btn_ONEDARI/cannotSend");
                
                if(btnX != null) {
                    btnX.SetActive(false);
                }
            }
        }

        this.FindAndSetMessageToLabel(this.m_ObjPanel, "Anchor_Center/window/Label/LabelINFO", strInfo);
    }
    
    protected void StateAPIUseStaminaItem_Begin(sysStateMachine state) {
        // With no stamina item nothing is sent; leaving the state for idle still runs the end
        // callback, which pops the view.
        if(this.m_StaminaItem == null) {
            state.RequestState("idle");
            return;
        }
        
        appNetElm_StaminaRecovery api = new appNetElm_StaminaRecovery(this.m_StaminaItem.GetId());

        // Error and success both leave through idle, so the popup closes whatever the outcome.
        api.OnError = (appNetworkElement elm) => {
            state.RequestState("idle");
        };

        api.OnSuccess = (appNetworkElement elm) => {
            // The response is read from the captured api object, not from the elm argument.
            appNetElm_StaminaRecovery.Response res = api.GetResponse<appNetElm_StaminaRecovery.Response>();
            
            if(res != null) {
                 // スタミナ情報取得
                appUserParam.current.UpdateStaminaInfo(res.stamina_info);

                // ユーザアイテム情報取得
                appUserParam.current.UpdateItemList(res.item_list);
            }

            state.RequestState("idle");
        };

        // Only queues the request; the state waits here until OnError or OnSuccess fires.
        appNetwork.instance.RequestAdd(api);
    }
    
    private void StateAPIUseStaminaItem_End(sysStateMachine state) {
        // Runs on every exit from the recovery state: success, error or no stamina item.
        viewController.Pop();
    }
    
    protected override void StateOpen_Begin(sysStateMachine state) {
        // Tweens replay only when the panel was hidden, for example after StateClose_End
        // deactivated it.
        if(this.m_ObjPanel != null && !this.m_ObjPanel.activeSelf) {
            this.m_ObjPanel.SetActive(true);
            
            UITweener[] tweenList = this.m_ObjPanel.GetComponentsInChildren<UITweener>();
            
            foreach(UITweener tween in tweenList) {
                // Each tween is reset before it plays, so every open animates from the start.
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }

    protected override void StateOpen_Main(sysStateMachine state) {
        // The open state hands over to main as soon as Main runs and does not wait for the tweens.
        state.RequestState("main");
    }

    protected override void StateOpen_End(sysStateMachine state) {
        m_OpenEnd = true;
    }

    protected override void StateClose_Begin(sysStateMachine state) {
    }

    protected override void StateClose_Main(sysStateMachine state) {
        state.RequestState("idle");
    }

    protected override void StateClose_End(sysStateMachine state) {
        m_CloseEnd = true;

        // The panel is only hidden here; Release destroys it.
        if (this.m_ObjPanel != null && this.m_ObjPanel.activeSelf) {
            this.m_ObjPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Repeats the Panel_Initialize lookup so a shop id is available even if the item was not
    /// cached yet; with no STAMINA item found, str stays empty and the shop view gets an empty id.
    /// </summary>
    private void StaminaItemShop() {
        if(this.m_StaminaItem == null) {
            int itemCount = appItemParam.GetItemSpNum();

            for(int i = 0; i < itemCount; ++i) {
                appItemParam.ItemData itemData = appItemParam.GetItemSpData(i);

                if(itemData != null && itemData.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA) {
                    this.m_StaminaItem = itemData;
                    break;
                }
            }
        }

        string str = string.Empty;

        if(this.m_StaminaItem != null) {
            str = this.m_StaminaItem.GetId();
        }

        // The shop replaces this popup rather than opening on top of it.
        viewController.Pop();
        viewController.Push("shopMain", new appShopMainView("shopMain", str, true));
    }
}
