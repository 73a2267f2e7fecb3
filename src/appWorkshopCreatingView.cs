/*
 * Shows a waiting screen while an equipment-crafting request goes to the server, then swaps itself
 * for the workshop result view. The connect state builds the request from this view's valueList
 * (target recipe, chosen support item and count, per-material counts). It also stores the player's
 * pre-craft candy, support-item and material counts under "had..." fields, and the success
 * callback writes "isSuccess" and the gained recipes back into the same list. The load state
 * creates an effect panel that the open and close states show and hide. m_Phase keeps the main
 * state from pushing the result view twice.
 */
using UnityEngine;

public class appWorkshopCreatingView : appViewBase
{
    /// <summary>
    /// WAIT is set when the main state begins; END marks that the result view has already been
    /// pushed, so StateMain_Main swaps views only once.
    /// </summary>
    private enum Phase
    {
        WAIT = 0,
        END,

        NUM,
    }

    /// <summary>
    /// Indices into the touch event table; MAX is the table size passed to touchEvent.Initialize.
    /// </summary>
    private enum TouchEvent
    {
        RETURN = 0,
        NEXT,

        MAX,
    }

    /// <summary>
    /// Effect panel built in StateLoad_End, activated in StateOpen_End, deactivated in
    /// StateClose_End and destroyed in Release.
    /// </summary>
    private GameObject m_ObjPanel = null;

    /// <summary>
    /// True from StateConnect_Begin until the create request's success callback runs; while it is
    /// set, neither a NEXT tap nor the main state leaves for the result view.
    /// </summary>
    private bool m_IsConnecting = false;

    private Phase m_Phase;

    public appWorkshopCreatingView(string id) : base(id)
    {

    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        // ビューの初期化.
        base.Initialize(controller);

        touchEvent.Initialize((int)TouchEvent.MAX);

        // RETURN goes to the base class handler OnTouchReturn, NEXT to OnTouchNext below.
        touchEvent.SetProcess((int)sysEventController.Id.INPUT, TouchEvent.RETURN, new sysEventController.EventProcess(OnTouchReturn));
        touchEvent.SetProcess((int)sysEventController.Id.INPUT, TouchEvent.NEXT, new sysEventController.EventProcess(OnTouchNext));
    }

    public override void Release()
    {
        // The panel exists only if StateLoad_End got an asset, so it is destroyed only when
        // present, and the reference is cleared before the base release runs.
        if (m_ObjPanel != null)
        {
            GameObject.Destroy(m_ObjPanel);
            m_ObjPanel = null;
        }

        base.Release();
    }

    /// <summary>
    /// 更新.
    /// </summary>
    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// バックグラウンドで動く必要のある更新をする
    /// </summary>
    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    public override void OnActiveEnable()
    {
        base.OnActiveEnable();

        if (HomeManager.Instance != null)
        {
            // All four home UI buttons are hidden while this view is active; OnActiveDisable turns
            // all four back on.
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

    /// <summary>
    /// OKがタッチされた時のイベント処理
    /// </summary>
    private bool OnTouchNext(sysEventController.Message msg)
    {
        // The result waits for the server's answer; a tap only skips the minimum display time.
        if (m_IsConnecting == true)
        {
            return (false);
        }

        // SE, OKの再生
        AudioController.Play(GameDefines.SE_OK);

        // Popping first lets the result view take this view's place on the stack rather than sit
        // above it; StateMain_Main performs the same swap once its timer has run.
        viewController.Pop();
        viewController.Push("workshopResult", new appWorkshopResultView("workshopResult"));

        return (false);
    }

    #region ステート処理

    /// <summary>
    /// ステート実行時の変労化時のイベント.
    /// </summary>
    protected override void StateChange(sysStateMachine state)
    {
    }

    /// <summary>
    /// 接続ステート.
    /// </summary>
    protected override void StateConnect_Begin(sysStateMachine state)
    {
        // Set before the request is queued; StateMain_Main waits on this flag. Success clears it;
        // an error or a missing recipe pops this view back to the workshop with no result.
        m_IsConnecting = true;
        StateAPIEquipCreate_Begin(state);
    }

    /// <summary>
    /// 装備作成
    /// </summary>
    private void StateAPIEquipCreate_Begin(sysStateMachine state)
    {
        // Recorded before the request is queued, so it holds the candy count from before
        // UpdateCandy in the success callback changes it.
        valueList.SetField("hadCandy", appUserParam.current.MoneyCandy);
        appNetElm_EquipCreate.Request request = new appNetElm_EquipCreate.Request();

        string recipeId = valueList.GetFieldString("targetRecipe");
        appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(recipeId);
        // Checked before any request field is filled; in this branch no request is queued, so the
        // success callback never runs and m_IsConnecting stays true.
        if (recipeData == null || string.IsNullOrEmpty(recipeId))
        {
            valueList.SetField("isCreating", false);
            viewController.Pop();
            return;
        }
        request.recipes_id = recipeId;

        // Always sent, and left empty when flowSp is zero or no support item matches.
        request.rate_item_list = new System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount>();
        int flowSp = valueList.GetFieldInt("flowSp");
        if (flowSp > 0)
        {
            string flowSpId = valueList.GetFieldString("flowSpId");
            appUserParam.HaveItem spItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, flowSpId);
            if (spItem != null)
            {
                // Pre-craft count of the chosen support item, kept under "hadSp" next to
                // "hadCandy" and the "hadMat" fields.
                valueList.SetField("hadSp", (int)spItem.Num);
            }
            int itemSpNum = appItemParam.GetItemSpNum();
            for (int i = 0; i < itemSpNum; i++)
            {
                appItemParam.ItemData itemSpData = appItemParam.GetItemSpData(i);
                // The flowSp count is added under the chosen CREATERATE item, flowSpId, alone.
                if (itemSpData != null && itemSpData.GetSpBoostType() == appItemParam.ItemData.SpBoostType.CREATERATE && itemSpData.GetId() == flowSpId)
                {
                    appNetworkElement.DataItemCount spItemListElm = new appNetworkElement.DataItemCount();
                    spItemListElm.num = flowSp;
                    request.rate_item_list.Add(itemSpData.GetId(), spItemListElm);
                }
            }
        }

        request.item_list = new System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount>();
        // The loop index ties the recipe's material order to the valueList fields: for materials
        // [A, B], A's count comes from "flowMat0Num" and B's from "flowMat1Num". A material
        // unknown to the item master is left out of item_list, but the index still advances, so
        // later fields stay aligned.
        for (int i = 0; i < recipeData.FlowMaterials.Count; i++)
        {
            string flowMatId = recipeData.FlowMaterials[i].Id;
            appItemParam.ItemData flowMatData = appItemParam.GetItemData(flowMatId);
            if (flowMatData != null)
            {
                appUserParam.HaveItem matItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.MAT, flowMatId);
                if (matItem != null)
                {
                    // Written only when the player holds the material; otherwise any earlier
                    // "hadMat" value for this index is left as it was.
                    valueList.SetField("hadMat" + i + "Num", (int)matItem.Num);
                }
                int numFlowMat = valueList.GetFieldInt("flowMat" + i + "Num");
                appNetworkElement.DataItemCount matItemListElm = new appNetworkElement.DataItemCount();
                matItemListElm.num = numFlowMat;
                request.item_list.Add(flowMatData.GetId(), matItemListElm);
            }
        }

        appNetElm_EquipCreate api = new appNetElm_EquipCreate(request);
        api.OnError = (elm) =>
        {
            // Only "isCreating" is reset here; m_IsConnecting is not, so StateMain_Main never
            // reaches its view swap.
            valueList.SetField("isCreating", false);
            viewController.Pop();
        };
        api.OnSuccess = (elm) =>
        {
            appNetElm_EquipCreate.Response response = elm.GetResponse<appNetElm_EquipCreate.Response>();
            if (response != null)
            {
                // Only a server value of 1 counts as success; any other value stores false.
                valueList.SetField("isSuccess", response.success == 1 ? true : false);
                Common.Instance.valueList.SetField("isReloadIcon", true);
                // A successful craft gains the recipe's follow-up recipes; the result view's NEXT
                // shows them (appWorkshopNewRecipeView).
                if (response.success == 1)
                {
                    // Stored as a count plus indexed ids: two gained recipes give "gainRecipeNum"
                    // 2, "gainRecipe0" and "gainRecipe1".
                    valueList.SetField("gainRecipeNum", recipeData.GainRecipes.Count);
                    for (int i = 0; i < recipeData.GainRecipes.Count; i++)
                    {
                        valueList.SetField("gainRecipe" + i, recipeData.GainRecipes[i]);
                    }
                }

                // Local candy, items and equipment are updated from the response whether or not
                // the craft succeeded.
                appUserParam.current.UpdateCandy(response.candy);
                appUserParam.current.UpdateItemList(response.item_list);
                appUserParam.current.UpdateEquipmentList(response.equipment_list);
            }
            // Cleared even when the response is null, so the view still moves on to the result
            // view with whatever "isSuccess" already held.
            m_IsConnecting = false;
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// 装備作成(ローカル処理)
    /// </summary>
    protected void StateLocalEquipCreate_Begin(sysStateMachine state)
    {
        // レシピ取得
        string recipeId = valueList.GetFieldString("targetRecipe");
        // Client-only form of the craft: it consumes the support item, materials and candy from
        // local user data and rolls for success, with no server request.
        appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(recipeId);
        if (recipeData != null)
        {
            // 成功率を決めます
            float randValue = UnityEngine.Random.Range(0.0f, 100.0f);
            float createRate = valueList.GetFieldFloat("createRate");

            // 消費サポートアイテムを消費する
            int flowSp = valueList.GetFieldInt("flowSp");
            if (flowSp > 0)
            {
                string flowSpId = valueList.GetFieldString("flowSpId");
                appItemParam.ItemData spData = appItemParam.GetItemData(flowSpId);
                // Stops before anything is consumed, leaving materials and candy untouched.
                if (spData == null)
                {
                    Debug.LogError("機材アイテムの取得に失敗しました。");
                    return;
                }

                appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, flowSpId);
                if (item != null)
                {
                    valueList.SetField("hadSp", (int)item.Num);
                }

                appUserParam.current.FlowItem(spData, flowSp);
            }

            // レシピの素材を消費する
            for (int i = 0; i < recipeData.FlowMaterials.Count; i++)
            {
                string flowMatId = recipeData.FlowMaterials[i].Id;
                appItemParam.ItemData matData = appItemParam.GetItemData(flowMatId);

                appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.MAT, flowMatId);
                if (item != null)
                {
                    valueList.SetField("hadMat" + i + "Num", (int)item.Num);
                }

                int numFlowMat = valueList.GetFieldInt("flowMat" + i + "Num");

                // Consumes the count chosen for material index i, read from the same
                // "flowMat{i}Num" field the server request uses.
                appUserParam.current.FlowItem(matData, numFlowMat);
            }

            // ガム消費
            valueList.SetField("hadCandy", appUserParam.current.MoneyCandy);
            // hadCandy is recorded just before this line, so it holds the amount before the
            // recipe's candy cost is taken.
            appUserParam.current.FlowCandy(recipeData.FlowCandy);

            // 作成成功
            if (randValue <= createRate)
            {
                // Only a success sets "isSuccess"; a failed roll leaves any earlier value in
                // place.
                valueList.SetField("isSuccess", true);
            }
        }
    }

    /// <summary>
    /// 接続ステート.
    /// </summary>
    protected override void StateConnect_Main(sysStateMachine state)
    {
        // The create request is not waited on here; StateMain_Main does the waiting, so loading
        // starts at once.
        state.RequestState("load");
    }

    /// <summary>
    /// 接続ステート.
    /// </summary>
    protected override void StateConnect_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// 読込ステートの更新.
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The key "ufeffect" is how StateLoad_End finds this request again.
        loader.RequestResource("ufeffect", "Prefabs/UI/Panel_UFEffect.prefab", typeof(GameObject));
    }

    /// <summary>
    /// 読み込みステート.
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        sysLoader.RequestInfo info = loader.GetRequestInfo("ufeffect");

        if (info != null)
        {
            Object obj = info.asset;
            if (obj != null)
            {
                m_ObjPanel = OP13Util.InstantiateUIObject(obj);
                if (m_ObjPanel != null)
                {
                    // Parented under the object tagged "MainAnchor", with its local scale reset
                    // after the reparenting.
                    m_ObjPanel.transform.SetParentWithTag("MainAnchor");
                    m_ObjPanel.transform.ResetLocalScale();
                    Panel_Initialize();
                }
                // The request record is removed only when an asset was returned.
                loader.RemoveRequestInfo(info);
            }
        }
    }

    void Panel_Initialize()
    {
    }

    /// <summary>
    /// 表示ステート.
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // In the playable tutorial, opening this view also clears the debug tutorial flag and
        // sends a tutorial progress request; an error loads the Home scene.
        if (HomeManager.Instance != null
            && HomeManager.Instance.IsPlayableTutorial)
        {
            DebugOption debugOption = DebugOption.Instance;
            if (debugOption != null)
            {
                debugOption.sholdStart_Tutorial2 = false;
            }

            appNetElm_TutorialSet api = new appNetElm_TutorialSet(1);	// ユーザーの前チュートリアルまで進める
            api.OnError = (elm) =>
            {
                // エラー: ホームに戻る
                ManagerBase.current.LoadLevelAsync("Home");
            };
            api.OnSuccess = (elm) =>
            {
                appNetElm_TutorialSet.Response response = api.GetResponse<appNetElm_TutorialSet.Response>();
                if (response != null)
                {
                    // 取得情報の保存
                    appUserParam.current.UpdateTutorialList(response.tutorial_list);
                }
                //★注意：プレイアブルの場合はここでプレイアブルの#3のステップに進める
                if (appUserParam.isValid)
                {
                    // Runs after the optional list update, so the local step advances even if the
                    // response could not be read, as long as user data is valid.
                    appUserParam.current.SetTutorialStep(appUserParam.TutotialStep.PLAYABLE_USOP);
                }
            };
            appNetwork.instance.RequestAdd(api);
        }
    }

    /// <summary>
    /// 表示ステート.
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Requests the main state straight away, with no timed open animation.
        state.RequestState("main");
    }

    /// <summary>
    /// 表示ステート.
    /// </summary>
    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;
        if (m_ObjPanel != null)
        {
            // The panel is activated only once opening has ended.
            if (m_ObjPanel.activeSelf == false)
            {
                m_ObjPanel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 非表示ステート.
    /// </summary>
    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    /// <summary>
    /// 非表示ステート.
    /// </summary>
    protected override void StateClose_Main(sysStateMachine state)
    {
        state.RequestState("idle");
    }

    /// <summary>
    /// 非表示ステート.
    /// </summary>
    protected override void StateClose_End(sysStateMachine state)
    {
        if (m_ObjPanel != null)
        {
            if (m_ObjPanel.activeSelf == true)
            {
                m_ObjPanel.SetActive(false);
            }
        }
        m_CloseEnd = true;
    }

    /// <summary>
    /// 基本処理ステート.
    /// </summary>
    protected override void StateMain_Begin(sysStateMachine state)
    {
        // Input is accepted only during the main state; StateMain_End disables it again.
        OnInputEnable();

        m_Phase = Phase.WAIT;
    }

    /// <summary>
    /// 基本処理ステート.
    /// </summary>
    protected override void StateMain_Main(sysStateMachine state)
    {
        if (m_IsConnecting == true)
        {
            return;
        }

        // The result view appears no earlier than 1.5 seconds into the main state and no earlier
        // than the server answer: a response at 0.4 s swaps at 1.5 s, and one at 3 s swaps on the
        // next update after it.
        if (state.time < 1.5f)
        {
            return;
        }

        if (m_Phase != Phase.END)
        {
            viewController.Pop();
            viewController.Push("workshopResult", new appWorkshopResultView("workshopResult"));
            m_Phase = Phase.END;
        }
    }

    /// <summary>
    /// 基本処理ステート.
    /// </summary>
    protected override void StateMain_End(sysStateMachine state)
    {
        OnInputDisable();
    }

    #endregion
}
