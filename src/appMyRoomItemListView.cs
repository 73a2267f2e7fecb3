/*
 * Shows the player's owned items in a tabbed, scrollable list with tabs for three equipment slots,
 * materials, and charge items. StateLoad_Begin requests the panel prefab and icon textures from
 * two packs. StateLoad_Main waits for all three loads, and StateLoad_End builds the panel.
 * Panel_Initialize keeps the first grid row as a hidden template. Each tab touch goes through
 * SetDrawInformation, which clears the grid, clones the template once per matching item via
 * AddButton, toggles the scrollbar and highlights the chosen tab. Ticket rows also get a detail
 * button, which pushes an item detail view.
 */
using UnityEngine;
using System.Collections.Generic;

public class appMyRoomItemListView : sysViewBase
{
    // タッチイベント
    private enum TouchEvent
    {
        RETURN = 0,
        EQUIP_BODY,
        EQUIP_HAND,
        EQUIP_FACE,
        MATERIAL,
        CHARGE,
        DETAIL,
        SELECT,

        MAX,
    }

    // パネル
    private GameObject m_ObjPanel = null;

    // グリッド
    private GameObject m_Grid = null;
    /// <summary>
    /// Scroll view that owns the grid; it also holds the row template so that clearing the grid
    /// never destroys it.
    /// </summary>
    private UIScrollView m_ScrollView = null;
    /// <summary>
    /// Hidden row template cloned by AddButton for every list entry; it is set once in
    /// Panel_Initialize from the grid's Item001.
    /// </summary>
    private GameObject m_ButtonObj = null;

    // 最後に描いたタブ情報
    private TouchEvent m_NowTab = TouchEvent.EQUIP_BODY;

    // テクスチャリクエスト
    sysResources.RequestInfo m_RequestPackEquip = null;
    /// <summary>
    /// Pack requests hold the equipment icons and the other item and ticket icons; AddButton reads
    /// textures from them, and Release unloads them.
    /// </summary>
    sysResources.RequestInfo m_RequestPackItem = null;

    // コンストラクタ
    public appMyRoomItemListView(string id)
        : base(id)
    {
    }

    // 初期化
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // The table is sized to MAX so that every TouchEvent value up to SELECT has a slot, and
        // each one is bound to its handler below.
        touchEvent.Initialize((uint)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.EQUIP_BODY, OnTouchEquipBody);
        touchEvent.SetProcess(0, TouchEvent.EQUIP_HAND, OnTouchEquipHand);
        touchEvent.SetProcess(0, TouchEvent.EQUIP_FACE, OnTouchEquipFace);
        touchEvent.SetProcess(0, TouchEvent.MATERIAL, OnTouchMaterial);
        touchEvent.SetProcess(0, TouchEvent.CHARGE, OnTouchCharge);
        touchEvent.SetProcess(0, TouchEvent.DETAIL, OnTouchDetail);
        touchEvent.SetProcess(0, TouchEvent.SELECT, OnTouchItem);
    }

    // 解放
    public override void Release()
    {
        // Both pack requests are unloaded before the panel is destroyed, so the icons assigned to
        // its row textures are freed together with it.
        if (m_RequestPackEquip != null)
        {
            m_RequestPackEquip.Unload();
        }

        if ( m_RequestPackItem != null )
        {
            m_RequestPackItem.Unload();
        }

        if (m_ObjPanel != null)
        {
            Object.Destroy(m_ObjPanel);
            m_ObjPanel = null;
        }

        // 親を解放する
        base.Release();
    }

    // ビューの更新
    public override void Update()
    {
        // 親を更新
        base.Update();
    }

    // 背景の更新
    public override void UpdateBackground()
    {
        // 親を更新
        base.UpdateBackground();
    }

    // アクティブになったときの処理
    public override void OnActiveEnable()
    {
        // 親を更新
        base.OnActiveEnable();

        // Colliders are searched including inactive children so that rows and tabs hidden at this
        // moment are re-enabled as well.
        if (m_ObjPanel != null)
        {
            // Collider 有効
            Collider[] collider = m_ObjPanel.transform.GetComponentsInChildren<Collider>(true);
            foreach (Collider cl in collider)
            {
                cl.enabled = true;
            }

            UIButton[] buttons = m_ObjPanel.transform.GetComponentsInChildren<UIButton>(true);
            foreach (UIButton btn in buttons)
            {
                if (btn.isEnabled)
                {
                    // Only buttons that are currently enabled are forced into the hover colour,
                    // which refreshes their tint after the view comes back.
                    btn.SetState(UIButtonColor.State.Hover, true);
                    btn.UpdateColor(true);
                }
            }
        }
    }

    // 非アクティブのタイミングの処理
    public override void OnActiveDisable()
    {
        // 親を更新
        base.OnActiveDisable();

        // Disabling every collider in the panel, inactive ones included, stops touches from
        // reaching this view while another view is on top.
        if (m_ObjPanel != null)
        {
            // Collider 無効
            Collider[] collider = m_ObjPanel.transform.GetComponentsInChildren<Collider>(true);
            foreach (Collider cl in collider)
            {
                cl.enabled = false;
            }

            UIButton[] buttons = m_ObjPanel.transform.GetComponentsInChildren<UIButton>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                UIButton btn = buttons[i];
                // The loop variable is copied into the local btn each time, so each delayed action
                // acts on its own button; the null check skips buttons destroyed during the 0.1
                // second delay.
                System.Action act = () =>
                {
                    if (btn != null)
                    {
                        btn.SetState(UIButtonColor.State.Hover, true);
                        btn.UpdateColor(true);
                    }
                };

                Common.Instance.ExecuteLater(0.1f, act);
            }
        }
    }

    // タッチイベントを行った場合のコールバック
    private bool OnTouchEquipBody(sysEventController.Message msg)
    {
        // The four tab handlers below follow the same pattern: play the confirm sound, then
        // rebuild the list for their TouchEvent value.
        AudioController.Play(GameDefines.SE_OK);

        // 表示を切り替える
        SetDrawInformation(TouchEvent.EQUIP_BODY);

        return false;
    }

    // タッチイベントを行った場合のコールバック
    private bool OnTouchEquipHand(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // 表示を切り替える
        SetDrawInformation(TouchEvent.EQUIP_HAND);

        return false;
    }

    // タッチイベントを行った場合のコールバック
    private bool OnTouchEquipFace(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // 表示を切り替える
        SetDrawInformation(TouchEvent.EQUIP_FACE);

        return false;
    }

    // タッチイベントを行った場合のコールバック
    private bool OnTouchMaterial(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // 表示を切り替える
        SetDrawInformation(TouchEvent.MATERIAL);

        return false;
    }

    // タッチイベントを行った場合のコールバック
    private bool OnTouchCharge(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // 表示を切り替える
        SetDrawInformation(TouchEvent.CHARGE);

        return false;
    }


    // タッチイベントを行った場合のコールバック
    private bool OnTouchDetail(sysEventController.Message msg)
    {
        // Reached from a ticket row's detail button; the "id" value read below is the ticket id
        // that AddButtonForTicket stored on that button.
        AudioController.Play(GameDefines.SE_OK);

        // 商品情報を作る
        appShopMainView.ProductData productData = new appShopMainView.ProductData();
        // The detail view gets a one-item product with an empty product_id, built only from the
        // touched ticket id.
        productData.data = new appNetElm_ShopList.DataProduct(); 
        productData.data.item_list = new appNetElm_ShopList.DataItem[1];

        appNetElm_ShopList.DataItem item = new appNetElm_ShopList.DataItem();
        item.item_id = msg.GetValueString("id");
        item.type = 2;

        productData.data.item_list[0] = item;
        productData.data.product_id = string.Empty;

        // アイテム詳細
        viewController.Push("ItemDetail", new appShopItemDetailView("ItemDetail", productData, true));

        return false;
    }

    /// <summary>
    /// タッチイベントを行った場合のコールバック
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private bool OnTouchItem(sysEventController.Message msg)
    {
        // Selecting a row only logs its id through SetItemNumber; no state in this view changes.
        AudioController.Play(GameDefines.SE_OK);

        SetItemNumber(msg.GetValueString("itemId"));
        return false;
    }

    /// <summary>
    /// アイテムIDをログに出力する
    /// </summary>
    /// <param name="itemId">Item identifier.</param>
    private void SetItemNumber(string itemId)
    {
        Debug.Log("アイテム"+itemId);
    }

    // メイン処理
    protected override void StateChange(sysStateMachine state) { }
    /// <summary>
    /// Builds two icon lists from the whole inventory so that every texture AddButton may later ask
    /// for is already loaded.
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // 利用するリソースをリストに追加
        loader.RequestResource("ItemList", "Prefabs/UI/Panel_ChopperRoomItemConfirmation.prefab", typeof(GameObject));

        // names collects equipment icon files for Equip.pack, and items collects all other icon
        // files for Item.pack.
        List<string> names = new List<string>();
        List<string> items = new List<string>();

        for (int i = 0; i < (int)appUserParam.UserData.ItemCategory.NUM; ++i)
        {
            int itemNum = appUserParam.current.GetItemNum((appUserParam.UserData.ItemCategory)i);

            for (int l = 0; l < itemNum; ++l)
            {
                appUserParam.HaveItem item = appUserParam.current.GetItem((appUserParam.UserData.ItemCategory)i, l);
                if (item == null)
                {
                    continue;
                }

                // Equipment uses its item id as the file name, while other categories use the icon
                // name from their item data; items without item data get no icon entry.
                if (i != (int)appUserParam.UserData.ItemCategory.EQUIP)
                {
                    appItemParam.ItemData param = appItemParam.GetItemData(item.Id);
                    if (param != null)
                    {
                        items.Add(param.GetIconName() + ".png");
                    }
                }
                else
                {
                    names.Add(item.Id + ".png");
                }
            }
        }
        // Ticket icons are added only when not already listed, so a ticket id that matches an
        // earlier icon name is requested once.
        for (int l = 0; l < appUserParam.current.GetTicketNum(); ++l)
        {
            string id = appUserParam.current.GetTicketId(l);
            if ( items.Contains(id+".png") == false )
            {
                items.Add(id + ".png");
            }
        }

        // テクスチャリクエスト
        m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", names.ToArray(), null, false);
        // The requests are stored in fields; StateLoad_Main polls them and AddButton loads
        // textures from them.
        m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", items.ToArray(), null, false);
    }

    // メイン処理:ロード中
    protected override void StateLoad_Main(sysStateMachine state)
    {
        // ローダーの処理が終了したら
        if (loader.IsLoaded() && m_RequestPackEquip != null && m_RequestPackEquip.isBusy == false
        && m_RequestPackItem != null && m_RequestPackItem.isBusy == false)
        {
            // アイドル状態に移行
            state.RequestState("idle");
        }
    }

    // 終了処理
    protected override void StateLoad_End(sysStateMachine state)
    {
        // リクエスト情報を取得する
        sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("ItemList");

        // The prefab request is removed only when its asset could be read; m_ObjPanel stays null
        // when loading failed, and the null checks elsewhere then skip panel work.
        if (reqInfo != null)
        {
            // オブジェクトを取得する
            Object obj = reqInfo.asset as Object;
            if (obj != null)
            {
                // プレハブからインスタンスを作成する
                m_ObjPanel = OP13Util.InstantiateUIObject(obj);
                if (m_ObjPanel != null)
                {
                    // 親の設定
                    m_ObjPanel.transform.SetParentWithTag("MainAnchor");
                    m_ObjPanel.transform.ResetLocalScale();

                    Panel_Initialize();
                }

                // リクエスト情報を排除する
                loader.RemoveRequestInfo(reqInfo);
            }
        }
    }

    /// <summary>
    /// ボタンなどのタッチイベント関連を設定
    /// </summary>
    private void Panel_Initialize()
    {
        //--------------
        // ボタン
        //--------------
        // 装備（武器）ボタン
        this.SetViewButtonMessage( m_ObjPanel, "EQUIP_BODY", "Anchor_TopCenter/BG/Tab/Tab01/Button" );

        // 装備（盾）ボタン
        this.SetViewButtonMessage(m_ObjPanel, "EQUIP_HAND", "Anchor_TopCenter/BG/Tab/Tab02/Button");

        // 装備（アクセ）ボタン
        this.SetViewButtonMessage(m_ObjPanel, "EQUIP_FACE", "Anchor_TopCenter/BG/Tab/Tab03/Button");

        // サボテンの花ボタン
        this.SetViewButtonMessage(m_ObjPanel, "MATERIAL", "Anchor_TopCenter/BG/Tab/Tab04/Button");

        // チャージアイテムボタン
        this.SetViewButtonMessage(m_ObjPanel, "CHARGE", "Anchor_TopCenter/BG/Tab/Tab05/Button");

        //--------------
        // タブ
        //--------------
        // タブを取得
        GameObject tab = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Tab");
        if (tab != null)
        {
            // 子供の数を数えながら
            for (int i = 0; i < tab.transform.childCount; ++i)
            {
                // The child index is turned into the two-digit tab name, so i=0 looks up
                // "Tab01/Button/Active".
                GameObject Active = this.FindObject(tab, "Tab" + (i + 1).ToString("00") + "/Button/Active");
                if (Active != null)
                {
                    Active.SetActive(false);
                }
                GameObject NonActive = this.FindObject(tab, "Tab" + (i + 1).ToString("00") + "/Button/NonActive");
                if (NonActive != null)
                {
                    NonActive.SetActive(true);
                }
            }
        }

        //--------------
        // リスト
        //--------------
        // スクロールビュー
        GameObject obj_ScrollView = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/List/Scroll View");
        if (obj_ScrollView != null)
        {
            m_ScrollView = obj_ScrollView.GetComponent<UIScrollView>();
        }

        //--------------
        // Grid
        //--------------
        m_Grid = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/List/Scroll View/Grid");
        if (m_Grid != null)
        {
            // 子供の数分
            int num = m_Grid.transform.childCount;
            for (int i = 0; i < num; i++)
            {
                // Rows are looked up by three-digit name, so i=0 finds Item001; only that row can
                // become the template.
                GameObject goItem = this.FindObject(m_Grid, "Item" + (i + 1).ToString("000"));
                if (goItem == null)
                {
                    continue;
                }

                if (i == 0)
                {
                    // 1つ目だけ残しておいてあとは消し
                    m_ButtonObj = goItem;
                    m_ButtonObj.name = "Item_Dummy";
                    // The template is moved out of the grid and under the scroll view so that
                    // DeleteButton, which destroys every grid child, leaves it in place.
                    m_ButtonObj.transform.parent = m_ScrollView.transform;
                    m_ButtonObj.SetActive(false);
                } else {
                    UnityEngine.Object.Destroy(goItem);
                }
            }
        }

        //--------------
        // その他
        //--------------
        m_ObjPanel.SetActive(false);
    }

    // メイン処理:開く準備
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // The list is filled before the panel is activated, so it opens on the body equipment tab
        // with its rows already built.
        SetDrawInformation(TouchEvent.EQUIP_BODY);

        if (m_ObjPanel != null)
        {
            m_ObjPanel.SetActive(true);

            // UITweener をサーチして、ツイーンを再生する
            UITweener[] arrTweener = m_ObjPanel.GetComponentsInChildren<UITweener>();
            if (arrTweener != null)
            {
                foreach (var twn in arrTweener)
                {
                    if (twn.tweenGroup == 100)
                    {
                        twn.ResetToBeginning();
                        twn.PlayForward();
                    }
                }
            }
        }
    }

    // メイン処理:開く遷移
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // メイン状態にシフト
        state.RequestState("main");
    }

    // メイン処理:終了処理
    protected override void StateOpen_End(sysStateMachine state)
    {
        // 表示
        m_OpenEnd = true;
    }

    // メイン処理:閉じる準備
    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    // メイン処理:閉じる遷移
    protected override void StateClose_Main(sysStateMachine state)
    {
        // アイドル状態にシフト
        state.RequestState("idle");
    }

    // メイン処理:終了処理
    protected override void StateClose_End(sysStateMachine state)
    {
        // Only the panel is hidden on close; the rows and textures remain until the next tab
        // rebuild or Release.
        if (m_ObjPanel != null)
        {
            m_ObjPanel.SetActive(false);
        }
        m_CloseEnd = true;
    }

    /// <summary>
    /// The switch rebuilds rows only for the five tab values; m_NowTab is stored before UpdateTab
    /// so that the highlight matches the rows just built.
    /// </summary>
    private void SetDrawInformation(TouchEvent nowDraw)
    {
        switch (nowDraw)
        {
        case TouchEvent.EQUIP_BODY: EquipBodyInitialize(); break;
        case TouchEvent.EQUIP_HAND: EquipHandInitialize(); break;
        case TouchEvent.EQUIP_FACE: EquipFaceInitialize(); break;
        case TouchEvent.MATERIAL:   MaterialInitialize();  break;
        case TouchEvent.CHARGE:     ChargeInitialize();    break;
        }

        m_NowTab = nowDraw;

        UpdateTab();
    }

    /// <summary>
    /// The row index num counts only matching items, so with equipment [BODY, HAND, BODY] the body
    /// tab gets rows 0 and 1 with no gap. The hand and face methods below differ only in the
    /// category they compare.
    /// </summary>
    private void EquipBodyInitialize()
    {
        DeleteButton();

        int num = 0;

        int itemNum = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.EQUIP);
        for (int i = 0; i < itemNum; ++i)
        {
            // 持ち物を取得する
            appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, i);

            // アイテム情報を取得
            var equipData = appEquipmentDB.GetEquipData(item.Id);

            if (equipData.Category == appEquipmentDB.EquipCategory.BODY)
            {
                // The equipment id is passed as the icon name; AddButton sends icon names
                // containing "Equip" to the equipment pack and gauge branch, where the rarity
                // argument is not read.
                AddButton(num, equipData.GetId(), equipData.GetName(), equipData.GetDesc(), (int)item.Rank, (int)item.Num, appItemParam.ItemData.Rarity.NORMAL);

                ++num;
            }
        }

        ScrollbarUpdate(num);
    }

    private void EquipHandInitialize()
    {
        DeleteButton();

        int num = 0;

        int itemNum = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.EQUIP);
        for (int i = 0; i < itemNum; ++i)
        {
            // 持ち物を取得する
            appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, i);

            // アイテム情報を取得
            var equipData = appEquipmentDB.GetEquipData(item.Id);

            if (equipData.Category == appEquipmentDB.EquipCategory.HAND)
            {
                AddButton(num, equipData.GetId(), equipData.GetName(), equipData.GetDesc(), (int)item.Rank, (int)item.Num, appItemParam.ItemData.Rarity.NORMAL);

                ++num;
            }
        }

        ScrollbarUpdate(num);
    }

    private void EquipFaceInitialize()
    {
        DeleteButton();

        int num = 0;

        int itemNum = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.EQUIP);
        for (int i = 0; i < itemNum; ++i)
        {
            // 持ち物を取得する
            appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, i);

            // アイテム情報を取得
            var equipData = appEquipmentDB.GetEquipData(item.Id);

            if (equipData.Category == appEquipmentDB.EquipCategory.FACE)
            {
                AddButton(num, equipData.GetId(), equipData.GetName(), equipData.GetDesc(), (int)item.Rank, (int)item.Num, appItemParam.ItemData.Rarity.NORMAL);

                ++num;
            }
        }

        ScrollbarUpdate(num);
    }

    /// <summary>
    /// Materials without item data are skipped and do not use up a row index.
    /// </summary>
    private void MaterialInitialize()
    {
        DeleteButton();

        int num = 0;

        int itemNum = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.MAT);
        for (int i = 0; i < itemNum; ++i)
        {
            // 持ち物を取得する
            appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.MAT, i);

            // アイテム情報を取得
            var itemData = appItemParam.GetItemData(item.Id);

            if (itemData != null)
            {
                AddButton(num, itemData.GetIconName(), itemData.GetName(), itemData.GetDesc(), (int)item.Rank, (int)item.Num, itemData.GetRarity());

                ++num;
            }
        }

        ScrollbarUpdate(num);
    }

    /// <summary>
    /// Rows are added in order: tickets with days remaining, then BOOST items, then SP items. A
    /// single num keeps counting across all three loops, so the rows stack without overlapping.
    /// </summary>
    private void ChargeInitialize()
    {
        DeleteButton();

        int num = 0;
        for (int i = 0; i < appUserParam.current.GetTicketNum(); ++i)
        {
            int remain = appUserParam.current.GetTicketDays(i);
            // Tickets with zero or negative remaining days get no row.
            if (remain <= 0)
            {
                continue;
            }

            string id = appUserParam.current.GetTicketId(i);

            // アイテム情報を取得
            appMessageParam.MessageArray message = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, id);

            string name = string.Empty;
            string info = string.Empty;
            // When the message data has no entry for the ticket id, the name and description stay
            // empty instead of failing.
            if (message != null)
            {
                name = message.GetString("base", "name");
                info = message.GetString("base", "desc");
            }

            // The remaining days go in the count slot, and AddButtonForTicket later replaces the
            // count label with a days label.
            AddButtonForTicket(num, id, name, info, 0, remain, appItemParam.ItemData.Rarity.NORMAL);

            ++num;
        }

        // ブーストアイテムの情報を取得
        int boostNum = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.BOOST);
        for (int i = 0; i < boostNum; ++i)
        {
            // 持ち物を取得する
            appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.BOOST, i);

            // アイテム情報を取得
            var itemData = appItemParam.GetItemData(item.Id);

            if (itemData != null)
            {
                AddButton(num, itemData.GetIconName(), itemData.GetName(), itemData.GetDesc(), (int)item.Rank, (int)item.Num, itemData.GetRarity());

                ++num;
            }
        }

        // スペシャルアイテムの情報を取得
        int spNum = appUserParam.current.GetItemNum(appUserParam.UserData.ItemCategory.SP);
        for (int i = 0; i < spNum; ++i)
        {
            // 持ち物を取得する
            appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, i);

            // アイテム情報を取得
            var itemData = appItemParam.GetItemData(item.Id);
            if (itemData != null)
            {
                AddButton(num, itemData.GetIconName(), itemData.GetName(), itemData.GetDesc(), (int)item.Rank, (int)item.Num, itemData.GetRarity());

                ++num;
            }
        }

        ScrollbarUpdate(num);
    }

    /// <summary>
    /// スクロールバーのアップデート
    /// </summary>
    /// <param name="itemNum"></param>
    private void ScrollbarUpdate(int itemNum)
    {
        // The vertical scrollbar appears only from 4 rows up: 3 rows hide it and 4 rows show it.
        if (itemNum < 4)
        {
            m_ScrollView.verticalScrollBar.gameObject.SetActive(false);
        } else {
            m_ScrollView.verticalScrollBar.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// リストアイテムの追加
    /// </summary>
    /// <param name="Id"></param>
    /// <param name="icon_name"></param>
    /// <param name="item_name"></param>
    /// <param name="item_info"></param>
    /// <param name="num"></param>
    private GameObject AddButton(int Id, string icon_name, string item_name, string item_info, int rank, int num, appItemParam.ItemData.Rarity rarity)
    {
        // 1つ目のオブジェクトを複製する
        GameObject goItem = m_ButtonObj;
        // The new row is cloned from the hidden template, so the template's layout and child paths
        // hold for every row.
        goItem = OP13Util.InstantiateUIObject(m_ButtonObj);

        // Local position and scale are saved first because assigning transform.parent keeps the
        // world transform; the scale is then written back under the grid.
        Vector3 pos = goItem.transform.localPosition;
        Vector3 scale = goItem.transform.localScale;

        goItem.transform.parent = m_Grid.transform;
        goItem.transform.localScale = scale;
        goItem.transform.localPosition = pos;

        // gridにレイアウトしてもらう為に1サイズ辺りのItem.yPosを使って配置する
        float gridCellHeight = 96;
        if (m_Grid != null)
        {
            UIGrid gridComponent = m_Grid.GetComponent<UIGrid>();

            if (gridComponent != null)
            {
                gridCellHeight = (float)gridComponent.cellHeight;
            }
        }
        goItem.transform.localPosition = new Vector3(0, -gridCellHeight * Id, 0);
        goItem.SetActive(true);

        // The row is named from its one-based index, so Id 0 becomes Item001.
        goItem.name = "Item" + (Id + 1).ToString("000");

        // ボタンの詳細があったら
        GameObject objDetail = this.FindObject(goItem, "BG/ButtonDetail");
        if (objDetail != null)
        {
            // 非表示
            if (objDetail.activeSelf == true)
            {
                objDetail.SetActive(false);
            }
        }


        GameObject objIcon = this.FindObject(goItem, "BG/Icon");
        GameObject objRarity = this.FindObject(goItem, "BG/Item_frame");
        GameObject objHave = this.FindObject(goItem, "BG/Have");

        // Labels and textures are set only when the icon, frame and count children all exist;
        // otherwise the row stays an unfilled copy of the template.
        if (objIcon != null && objRarity != null && objHave != null)
        {
            UITexture textureIcon = objIcon.GetComponent<UITexture>();
            if (textureIcon != null)
            {
                // Icon and rarity frame start fully transparent and are shown only after a texture
                // is found in a pack, so a missing texture leaves a blank slot.
                textureIcon.alpha = 0.0f;
            }

            UISprite spriteRarity = objRarity.GetComponent<UISprite>();
            if (spriteRarity != null)
            {
                spriteRarity.alpha = 0.0f;
            }

            string iconName = icon_name + ".png";
            // Choosing the branch by the substring "Equip" is what sends equipment icons to
            // Equip.pack and all other icons to Item.pack.
            if (iconName.Contains("Equip") == true)
            {
                //装備情報の補足
                if (rank > 1)
                {
                    item_name = item_name + "+" + (rank - 1).ToString();
                }

                // 文字情報をセット
                this.FindAndSetMessageToLabel(goItem, "BG/Name", item_name);
                this.FindAndSetMessageToLabel(goItem, "BG/Info", string.Empty);
                objHave.SetActive(false);

                // テクスチャをセット
                if (m_RequestPackEquip != null)
                {
                    sysResources.PackObject packObj = m_RequestPackEquip.LoadPackObject(iconName, typeof(Texture2D), false);
                    if (packObj != null)
                    {
                        textureIcon.alpha = 1.0f;
                        textureIcon.mainTexture = packObj.texture;
                    }
                }

                // ゲージ情報をセット
                GameObject objGauge = this.FindObject(goItem, "Gauge");
                if (objGauge != null)
                {
                    objGauge.SetActive(true);

                    // The gauge looks up the owned equipment by the icon name passed in, which for
                    // equipment rows is the equipment id.
                    appUserParam.HaveEquipItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, icon_name) as appUserParam.HaveEquipItem;
                    if (haveItem != null)
                    {
                        this.SetDressLevelSlider(objGauge, haveItem);
                    }
                }
            } else {
                // 文字情報をセット
                this.FindAndSetMessageToLabel(goItem, "BG/Name", item_name);
                this.FindAndSetMessageToLabel(goItem, "BG/Info", item_info);

                string message = this.GetUIMessageFromMessageParam("Common", "Label", "have");
                // The "have" text is used as a format string, with num filling its placeholder.
                message = string.Format(message, num);
                this.FindAndSetMessageToLabel(goItem, "BG/Have", message);

                // テクスチャをセット
                if (m_RequestPackItem != null)
                {
                    sysResources.PackObject packObj = m_RequestPackItem.LoadPackObject(iconName, typeof(Texture2D), false);
                    if (packObj != null)
                    {
                        textureIcon.alpha = 1.0f;
                        textureIcon.mainTexture = packObj.texture;

                        // レアリティをセット
                        if (spriteRarity != null)
                        {
                            spriteRarity.alpha = 1.0f;

                            // SUPERRARE and RARE get their own frames; every other rarity, NORMAL
                            // included, uses the N frame.
                            switch (rarity)
                            {
                                case appItemParam.ItemData.Rarity.SUPERRARE:
                                    spriteRarity.spriteName = "Item_Frame_SR";
                                    break;
                                case appItemParam.ItemData.Rarity.RARE:
                                    spriteRarity.spriteName = "Item_Frame_R";
                                    break;
                                default:
                                    spriteRarity.spriteName = "Item_Frame_N";
                                    break;
                            }
                        }
                    }

                    // ゲージ情報を非表示にする
                    GameObject objGauge = this.FindObject(goItem, "Gauge");
                    if (objGauge != null)
                    {
                        objGauge.SetActive(false);
                    }
                }
            }
        }

        // The scroll position is reset after every added row, so a rebuilt list starts at its top.
        m_ScrollView.ResetPosition();

        return goItem;
    }

    /// <summary>
    /// チケットのみ詳細を出せるリストアイテムの追加
    /// </summary>
    /// <param name="Id"></param>
    /// <param name="icon_name"></param>
    /// <param name="item_name"></param>
    /// <param name="item_info"></param>
    /// <param name="num"></param>
    private GameObject AddButtonForTicket(int Id, string icon_name, string item_name, string item_info, int rank, int num, appItemParam.ItemData.Rarity rarity)
    {
        // The row is built as an ordinary item row first; the ticket-specific detail button and
        // days label are then placed over it.
        GameObject goItem = AddButton(Id, icon_name, item_name, item_info, rank, num, rarity);

        GameObject objDetail = this.FindObject(goItem, "BG/ButtonDetail");
        if(objDetail != null )
        {
            if ( objDetail.activeSelf == false )
            {
                objDetail.SetActive(true);
            }
        }
        // The detail button sends the DETAIL event, and the ticket id stored as "id" is what
        // OnTouchDetail reads back.
        this.SetViewButtonMessage(goItem, "DETAIL", "BG/ButtonDetail");
        UIButtonViewMessage message = objDetail.GetComponent<UIButtonViewMessage>();
        if (message != null)
        {
            message.values.AddField("id", icon_name);
        }

        GameObject objHave = this.FindObject(goItem, "BG/Have");
        if ( objHave != null )
        {
            UILabel labelHave = objHave.GetComponent<UILabel>();
            if ( labelHave != null )
            {
                // The days text has its line breaks removed and the remaining day count appended
                // after a space, replacing the count text AddButton wrote.
                string message_have = this.GetUIMessageFromMessageParam("Panel_Shop", "Pass", "days");
                message_have = message_have.Replace("\n", string.Empty);
                message_have = message_have + " " + num;

                labelHave.text = message_have;
            }
        }

        return goItem;
    }

    /// <summary>
    /// ボタンの削除
    /// </summary>
    private void DeleteButton()
    {
        // すべての子オブジェクトを削除する
        foreach (Transform child in m_Grid.transform)
        {
            // Destroy takes effect at the end of the frame, so the old rows stay in the grid while
            // the new ones are added in the same frame; rows are placed by explicit position, not
            // by child order.
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Each tab is first set to neither state and then to exactly one state; with m_NowTab =
    /// MATERIAL (4) the loop reaches i = 3, so Tab04 shows Active and the others show NonActive.
    /// </summary>
    private void UpdateTab()
    {
        // タブを取得
        GameObject tab = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Tab");
        if (tab == null)
        {
            return;
        }

        // 子供の数を数えながら
        for (int i = 0; i < tab.transform.childCount; ++i)
        {
            // アクティブ 非アクティブを取得
            GameObject Active = this.FindObject(tab, "Tab" + (i + 1).ToString("00") + "/Button/Active");  
            GameObject NonActive = this.FindObject(tab, "Tab" + (i + 1).ToString("00") + "/Button/NonActive");

            // 全部非アクティブにする
            Active.SetActive(false);
            NonActive.SetActive(false);

            // 現在のタブだけ表示をアクティブ、それ以外非アクティブ
            if ((int)m_NowTab == i + 1)
            {
                Active.SetActive(true);
            } else {
                NonActive.SetActive(true);
            }
        }
    }
}
