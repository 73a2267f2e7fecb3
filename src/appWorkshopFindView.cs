/*
 * Popup that tells the player where a workshop material can be obtained. StateLoad_Begin reads
 * "targetItem", runs SearchDropItem synchronously and requests the popup prefab. StateLoad_End
 * then fills the message and shows either a YES/NO pair bound to NEXT and RETURN or a single back
 * button bound to RETURN. The search treats yellow items as shop items; for other items it looks
 * for the first stage, up to the last one played, or free-run area whose drop list contains the
 * item. NEXT then opens the shop for that item, or stores the found stage and a "nextSeqView" code
 * before the popup pops itself.
 */
using UnityEngine;

public class appWorkshopFindView : sysViewBase
{
    #region Enum

    /// <summary>
    /// Indices into the touch event table; the names match the event strings that StateLoad_End
    /// binds to the popup's buttons.
    /// </summary>
    private enum TouchEvent
    {
        RETURN = 0,
        NEXT,

        MAX,
    }

    #endregion

    #region フィールド変数

    private GameObject m_ObjPanel = null;

    /// <summary>
    /// Set for yellow items; such items skip the stage search, get the shop message, and NEXT opens
    /// the shop for them.
    /// </summary>
    private bool m_IsShopItem = false;

    /// <summary>
    /// Material data for "targetItem"; it is null when the id is not a material, and the message
    /// then stays empty.
    /// </summary>
    private appItemParam.ItemData m_TargetItemData = null;
    /// <summary>
    /// Where the item drops, set together by SearchDropItem; the item counts as found only when
    /// both area and stage are non-null.
    /// </summary>
    private appStageParam.AreaData m_TargetAreaData = null;
    private appStageParam.StageData m_TargetStageData = null;

    /// <summary>
    /// StateLoad_Main waits until both flags are false; SearchDropItem sets m_IsSearching on entry
    /// and clears both on each of its returns.
    /// </summary>
    private bool m_IsSearching = false;
    private bool m_IsError = false;
    #endregion

    public appWorkshopFindView(string id)
        : base(id) { }

    #region unityコールバック

    /// <summary>
    /// 初期化.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        // ビューの初期化.
        base.Initialize(controller);

        touchEvent.Initialize((int)TouchEvent.MAX);

        touchEvent.SetProcess((int)sysEventController.Id.INPUT, TouchEvent.RETURN, new sysEventController.EventProcess(OnTouchReturn));
        touchEvent.SetProcess((int)sysEventController.Id.INPUT, TouchEvent.NEXT, new sysEventController.EventProcess(OnTouchNext));
    }

    public override void Release()
    {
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
            // Hides all four home UI buttons while the popup is active; OnActiveDisable turns them
            // back on.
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

    #endregion

    private bool OnTouchNext(sysEventController.Message msg)
    {
        // SE, OKの再生
        AudioController.Play(GameDefines.SE_OK);

        // NEXT is bound only when the item is a shop item or a stage was found, so the target data
        // each branch reads is non-null.
        if (m_IsShopItem == true)
        {
            viewController.Pop();
            // The popup is replaced by the shop view opened for this item id, and the global
            // "isReloadIcon" flag is raised.
            viewController.Push("shopMain", new appShopMainView("shopMain", m_TargetItemData.GetId(), true));
            Common.Instance.valueList.SetField("isReloadIcon", true);
        }
        else
        {
            // Area ids containing "free" come from the free-run search; they store 2 in
            // "nextSeqView" without changing the last selected area and stage.
            if (m_TargetAreaData.GetId().Contains("free"))
            {
                viewController.valueList.SetField("nextSeqView", 2);
            }
            else
            {
                // Regular stages are saved as the last selected island area and stage, and 1 is
                // stored in "nextSeqView" before the popup pops itself.
                appUserParam.current.IslandLastSelectAreaId = m_TargetAreaData.GetId();
                appUserParam.current.IslandLastSelectStageId = m_TargetStageData.GetId();
                viewController.valueList.SetField("nextSeqView", 1);
            }
            viewController.Pop();
        }

        return (false);
    }

    #region ステート

    /// <summary>
    /// ステート実行時の変労化時のイベント.
    /// </summary>
    protected override void StateChange(sysStateMachine state) { }

    /// <summary>
    /// 読込ステートの更新.
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Read from viewController.valueList rather than from this view's own list.
        string targetId = viewController.valueList.GetFieldString("targetItem");

        // Must be set before SearchDropItem runs, because the search checks its color.
        m_TargetItemData = appItemParam.GetItemMatData(targetId);
        SearchDropItem(targetId);

        loader.RequestResource("UFFind", "Prefabs/UI/Panel_PopUpWindow.prefab", typeof(GameObject));
    }

    /// <summary>
    /// ドロップテーブルからターゲットのアイテムIDを探す
    /// </summary>
    private void SearchDropItem(string targetItemId)
    {
        m_IsSearching = true;
        m_IsError = false;

        m_IsShopItem = false;
        // A yellow item ends the search at once, so the target area and stage fields are not set.
        if (m_TargetItemData != null && m_TargetItemData.GetColor() == appItemParam.ItemData.Color.YELLOW)
        {
            m_IsShopItem = true;
            m_IsSearching = false;
            m_IsError = false;

            return;
        }

        // The search covers areas up to the last area the player reached.
        string areaId = appUserParam.current.IslandLastAreaId;
        appStageParam.AreaData lastAreaData = appStageParam.GetAreaData(areaId);

        bool isFind = false;
        // Areas are visited by index from 0 through the last area's index, inclusive: if the last
        // area has index 2, areas 0, 1 and 2 are searched.
        for (int iArea = 0; iArea <= lastAreaData.GetIndex(); iArea++)
        {
            appStageParam.AreaData searchAreaData = appStageParam.GetAreaData(iArea);
            int stageNum = searchAreaData.GetStageNum();

            //同じエリアの場合はステージも@@まで
            if (searchAreaData.GetId() == areaId)
            {
                string lastStageId = appUserParam.current.IslandLastStageId;
                appStageParam.StageData lastStageData = appStageParam.GetStageData(areaId, lastStageId);
                if (lastStageData != null)
                {
                    //最後にプレイしたエリアIDにindexを@@しています
                    stageNum = lastStageData.GetIndex();
                }
            }

            // With a last stage index of 3, stages 0 through 3 of that area are searched; the
            // stage data is null-checked below before use.
            for (int iStage = 0; iStage <= stageNum; iStage++)
            {
                appStageParam.StageData searchStageData = searchAreaData.GetStageData(iStage);

                if (searchAreaData != null && searchStageData != null)
                {
                    appItemParam.ItemDropListArea itemDropListArea = appItemParam.GetItemDropListArea(searchAreaData.GetId());
                    if (itemDropListArea != null)
                    {
                        appItemParam.ItemDropListStage itemDropListStage = itemDropListArea.GetItemDropListStage(searchStageData.GetId());
                        if (itemDropListStage != null)
                        {
                            int lotteryRarityNum = itemDropListStage.GetLotteryRarityNum();
                            // The first match in area, stage, rarity, item order wins; isFind then
                            // breaks out of each enclosing loop in turn.
                            for (int iRarity = 0; iRarity < lotteryRarityNum; iRarity++)
                            {
                                int lotteryItemNum = itemDropListStage.GetLotteryItemNum(iRarity);
                                for (int iItem = 0; iItem < lotteryItemNum; iItem++)
                                {
                                    string itemId = itemDropListStage.GetLotteryItem(iRarity, iItem);
                                    if (itemId == targetItemId)
                                    {
                                        m_TargetAreaData = searchAreaData;
                                        m_TargetStageData = searchStageData;
                                        isFind = true;
                                        break;
                                    }
                                }

                                if (isFind == true)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                if (isFind == true)
                {
                    break;
                }
            }

            if (isFind == true)
            {
                break;
            }
        }

        // どのステージのドロップリストにもない場合はフリーマラソンのドロップリストを検索する
        if (isFind == false)
        {
            // The fallback runs only when the last area id parses as an integer of at least
            // 200000: "200003" is searched, while "10002" or a non-numeric id is not, and the item
            // then stays unfound.
            int maxAreaIndex = 100000;
            if (int.TryParse(appUserParam.current.IslandLastAreaId, out maxAreaIndex) && maxAreaIndex >= 200000)
            {
                //フリーマラソンモード専用
                int freeRunAreaNum = appStageParam.GetFreeRunDataNum();
                // Every free-run area and its stages are searched with the same first-match rule
                // as above.
                for (int iArea = 0; iArea < freeRunAreaNum; iArea++)
                {
                    appStageParam.AreaData searchAreaData = appStageParam.GetFreeRunData(iArea);

                    if (searchAreaData != null)
                    {
                        appItemParam.ItemDropListArea itemDropListArea = appItemParam.GetItemDropListArea(searchAreaData.GetId());
                        if (itemDropListArea != null)
                        {
                            int stageNum = searchAreaData.GetStageNum();
                            // Here the bound is exclusive, so stage indices run from 0 to stageNum
                            // - 1.
                            for (int iStage = 0; iStage < stageNum; iStage++)
                            {
                                appStageParam.StageData searchStageData = searchAreaData.GetStageData(iStage);

                                if (searchStageData != null)
                                {
                                    appItemParam.ItemDropListStage itemDropListStage = itemDropListArea.GetItemDropListStage(searchStageData.GetId());
                                    if (itemDropListStage != null)
                                    {
                                        int lotteryRarityNum = itemDropListStage.GetLotteryRarityNum();
                                        for (int iRarity = 0; iRarity < lotteryRarityNum; iRarity++)
                                        {
                                            int lotteryItemNum = itemDropListStage.GetLotteryItemNum(iRarity);
                                            for (int iItem = 0; iItem < lotteryItemNum; iItem++)
                                            {
                                                string itemId = itemDropListStage.GetLotteryItem(iRarity, iItem);
                                                if (itemId == targetItemId)
                                                {
                                                    m_TargetAreaData = searchAreaData;
                                                    m_TargetStageData = searchStageData;
                                                    isFind = true;
                                                    break;
                                                }
                                            }

                                            if (isFind == true)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (isFind == true)
                                {
                                    break;
                                }
                            }

                            if (isFind == true)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Both flags are cleared whether or not a match was found; an unfound item shows as null
        // target area and stage data instead.
        m_IsSearching = false;
        m_IsError = false;
    }

    /// <summary>
    /// 読み込みステート.
    /// </summary>
    protected override void StateLoad_Main(sysStateMachine state)
    {
        // Leaves loading only once the prefab has loaded and the search flags are clear.
        if (loader.IsLoaded() == true &&
            m_IsSearching == false &&
            m_IsError == false)
        {
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// 読み込みステート.
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        sysLoader.RequestInfo info = loader.GetRequestInfo("UFFind");

        if (info != null)
        {
            Object obj = info.asset;
            if (obj != null)
            {
                m_ObjPanel = OP13Util.InstantiateUIObject(obj);
                if (m_ObjPanel != null)
                {
                    // The prefab's scale is saved and put back after AddMainAnchor reparents the
                    // panel.
                    Vector3 localScale = m_ObjPanel.transform.localScale;
                    this.AddMainAnchor(m_ObjPanel);
                    m_ObjPanel.transform.localScale = localScale;
                }

                // The request record is removed only when an asset was returned.
                loader.RemoveRequestInfo(info);
            }
        }

        bool isFindItem = false;
        // Shop items never set these fields, so isFindItem is false for them; the button choice
        // below checks m_IsShopItem separately.
        if (m_TargetAreaData != null && m_TargetStageData != null)
        {
            isFindItem = true;
        }

        if (m_ObjPanel != null)
        {
            string path;
            GameObject obj;
            string message = string.Empty;

            {
                // With no material data the message stays empty, and the label below is cleared.
                if (m_TargetItemData != null)
                {
                    if (m_IsShopItem == true)
                    {
                        message = this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "find");
                    }
                    else
                    {
                        string targetStageName = string.Empty;
                        if (m_TargetAreaData != null)
                        {
                            // Free-run areas are named by a shared label instead of area and stage
                            // names; regular stages use the area name and stage name joined by one
                            // space.
                            if (m_TargetAreaData.GetId().Contains("free"))
                            {
                                targetStageName = this.GetUIMessageFromMessageParam("Common", "Label", "freerunmode");
                            }
                            else
                            {
                                if (m_TargetStageData != null)
                                {
                                    targetStageName = m_TargetAreaData.GetName() + " " + m_TargetStageData.GetName();
                                }
                            }
                        }
                        // If the message array is missing, the message stays empty.
                        appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
                        if (msgArray != null)
                        {
                            if (isFindItem == true)
                            {
                                // The template's "<name>" and "<stage>" placeholders are replaced
                                // by the item name and the stage text built above.
                                message = msgArray.GetString("GoStage", "info");
                                message = message.Replace("<name>", m_TargetItemData.GetName());
                                message = message.Replace("<stage>", targetStageName);
                            }
                            else
                            {
                                // targetStageName is empty here, because area and stage are set
                                // only together when a match is found.
                                message = msgArray.GetString("CannotGoStage", "info");
                                message = message.Replace("<name>", m_TargetItemData.GetName());
                                message = message.Replace("<stage>", targetStageName);
                            }
                        }
                    }

                }
            }

            {
                // The label is overwritten even when the message is empty.
                path = "Anchor_Center/window/Label/LabelINFO";
                obj = this.FindObject(m_ObjPanel, path);
                if (obj != null)
                {
                    UILabel uilabel = obj.GetComponent<UILabel>();
                    if (uilabel != null)
                    {
                        uilabel.text = message;
                    }
                }
            }

            // ButtonTriple is hidden in both branches; the two-button row is used when there is
            // something to act on, and the single button otherwise.
            if (m_IsShopItem == true ||
                isFindItem == true)
            {
                // 買えるアイテム or 行けるステージがある
                {
                    path = "Anchor_Center/window/ButtonOne";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null && obj.activeSelf == true)
                    {
                        obj.SetActive(false);
                    }

                    path = "Anchor_Center/window/ButtonTriple";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null && obj.activeSelf == true)
                    {
                        obj.SetActive(false);
                    }

                    path = "Anchor_Center/window/ButtonDouble";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null && obj.activeSelf == false)
                    {
                        obj.SetActive(true);
                    }

                    path = "Anchor_Center/window/ButtonDouble/btn_YES";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null)
                    {
                        // YES sends NEXT, which OnTouchNext handles.
                        this.SetViewButtonMessage(m_ObjPanel, "NEXT", path);
                    }

                    path = "Anchor_Center/window/ButtonDouble/btn_YES/label";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null)
                    {
                        UILabel uilabel = obj.GetComponent<UILabel>();
                        if (uilabel != null)
                        {
                            uilabel.text = this.GetUIMessageFromMessageParam("Common", "Button", "yes");
                        }
                    }

                    path = "Anchor_Center/window/ButtonDouble/btn_NO";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null)
                    {
                        // NO is bound to RETURN, the same event the single back button uses.
                        this.SetViewButtonMessage(m_ObjPanel, "RETURN", path);
                    }

                    path = "Anchor_Center/window/ButtonDouble/btn_NO/label";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null)
                    {
                        UILabel uilabel = obj.GetComponent<UILabel>();
                        if (uilabel != null)
                        {
                            uilabel.text = this.GetUIMessageFromMessageParam("Common", "Button", "no");
                        }
                    }
                }
            }
            else
            {
                // アイテムが買えない or 行けるステージがない
                {
                    path = "Anchor_Center/window/ButtonTriple";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null && obj.activeSelf == true)
                    {
                        obj.SetActive(false);
                    }

                    path = "Anchor_Center/window/ButtonOne";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null && obj.activeSelf == false)
                    {
                        obj.SetActive(true);
                    }

                    path = "Anchor_Center/window/ButtonOne/btn_YES";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null)
                    {
                        // The lone button is bound to RETURN, so NEXT cannot fire when nothing was
                        // found.
                        this.SetViewButtonMessage(m_ObjPanel, "RETURN", path);
                    }

                    path = "Anchor_Center/window/ButtonOne/btn_YES/label";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null)
                    {
                        UILabel uilabel = obj.GetComponent<UILabel>();
                        if (uilabel != null)
                        {
                            uilabel.text = this.GetUIMessageFromMessageParam("Common", "Button", "back");
                        }
                    }

                    path = "Anchor_Center/window/ButtonDouble";
                    obj = this.FindObject(m_ObjPanel, path);
                    if (obj != null && obj.activeSelf == true)
                    {
                        obj.SetActive(false);
                    }

                }
            }

        }
    }

    /// <summary>
    /// 表示ステート.
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state) { }

    /// <summary>
    /// 表示ステート.
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Moves to main once state.time reaches IN_ANM_TIME; the panel itself is activated only in
        // StateOpen_End.
        float rate = state.time / IN_ANM_TIME;
        if (rate >= 1.0f)
        {
            rate = 1.0f;
            state.RequestState("main");
        }
    }

    /// <summary>
    /// 表示ステート.
    /// </summary>
    protected override void StateOpen_End(sysStateMachine state)
    {
        if (m_ObjPanel != null)
        {
            if (m_ObjPanel.activeSelf == false)
            {
                m_ObjPanel.SetActive(true);
            }
        }

        m_OpenEnd = true;
    }

    /// <summary>
    /// 非表示ステート.
    /// </summary>
    protected override void StateClose_Begin(sysStateMachine state) { }

    /// <summary>
    /// 非表示ステート.
    /// </summary>
    protected override void StateClose_Main(sysStateMachine state)
    {
        // Moves to idle once state.time reaches OUT_ANM_TIME.
        float rate = state.time / OUT_ANM_TIME;
        if (rate >= 1.0f)
        {
            rate = 1.0f;
            state.RequestState("idle");
        }
    }

    /// <summary>
    /// 非表示ステート.
    /// </summary>
    protected override void StateClose_End(sysStateMachine state)
    {
        // The panel is deactivated before m_CloseEnd is set.
        if (m_ObjPanel != null)
        {
            if (m_ObjPanel.activeSelf == true)
            {
                m_ObjPanel.SetActive(false);
            }
        }

        m_CloseEnd = true;
    }

    #endregion
}
