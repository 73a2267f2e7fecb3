/*
 * Runs the continue screen shown when a run ends early. It loads a panel prefab and the continue
 * item's icon, fills in the item cost, the held count, the continues left and the items gathered
 * so far, then lets the player continue, move on, buy or restart. Control runs through the base
 * view's state machine: the load states wait for the prefab and the icon pack, StateLoad_End
 * builds and fills the panel, StateOpen_End shows it, and main turns input on. Button touches
 * either act directly or request one of three added states, each sending one network request whose
 * callbacks return to main. Most branches pick normal stage or free run by whether the "area"
 * value contains "free".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OP13;

/// <summary>
/// A view pushed on the view controller. Its life follows the sysViewBase load, open, main and
/// close states, plus the API states added in Initialize.
/// </summary>
public class appGameContinueView : sysViewBase
{
    private GameObject m_ObjPanel = null;
    private appStaminaUI m_StaminaUI = null;

    private UILabel m_LabelContinueCount = null;

    /// <summary>
    /// Number of continue items one continue uses. StateLoad_End picks it from CONTINUE_COST by how
    /// many continues have already been made.
    /// </summary>
    private int m_ContinueCost = 0;
    /// <summary>
    /// First SP item whose boost type is CONTINUE, found in StateLoad_Begin. While it is null, the
    /// continue and buy touches only log an error.
    /// </summary>
    private appItemParam.ItemData m_ContinueItem = null;

    /// <summary>
    /// Pack request for the continue item's icon. StateLoad_Main waits until it is no longer busy,
    /// and Release unloads it.
    /// </summary>
    private sysResources.RequestInfo m_RequestPackItem = null;

    // アイテムグリッドオブジェクト
    private UIGrid m_Grid = null;
    // アイテムオブジェクト
    private GameObject m_ItemObject = null;
    // 獲得アイテムのデータ
    private List<GainItemData> m_GainItemDataList = new List<GainItemData>();

	// constructor
	public appGameContinueView(string id)
        : base(id)
    {
    }


	/// <summary>
    /// Initializes the new instance.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // Each added state has only a Begin callback, which sends one request. The request
        // callbacks move the machine back to main.
        state.AddState("apiContinue", new sysStateMachine.StateMethod(StateAPIContinue_Begin));
        state.AddState("apiStart", new sysStateMachine.StateMethod(StateAPIStart_Begin));
        state.AddState("apiStamina", new sysStateMachine.StateMethod(StateAPIStamina_Begin));

        // event
        touchEvent.Initialize((int)TouchEvent.MAX);
        // Slot 0 handlers. The button messages set in StateLoad_End use the same words as these
        // TouchEvent members.
        touchEvent.SetProcess(0, TouchEvent.CONTINUE, OnTouchContinue);       // コンティニュー実行
        touchEvent.SetProcess(0, TouchEvent.NEXT, OnTouchNext);       // 次へ
        touchEvent.SetProcess(0, TouchEvent.BUY, OnTouchBuy);           // 購入
        touchEvent.SetProcess(0, TouchEvent.RESTART, OnTouchReStart);           // リスタート
    }

	/// <summary>
    /// Release this instance.
    /// </summary>
    public override void Release()
    {
        // The icon pack and the instantiated panel belong to this view, so they are freed here
        // before the base release runs.
        if (m_RequestPackItem != null)
        {
            m_RequestPackItem.Unload();
            m_RequestPackItem = null;
        }

        if (m_ObjPanel != null)
        {
            GameObject.Destroy(m_ObjPanel);
            m_ObjPanel = null;
        }

        base.Release();
    }

	/// <summary>
    /// Update this instance.
    /// </summary>
    public override void Update()
    {
        base.Update();
    }

	/// <summary>
    /// Updates the background.
    /// </summary>
    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

	/// <summary>
	/// オブジェクトがアクティブになった時のコールバック関数.
	/// </summary>
	public override void OnActiveEnable()
	{
		m_Active = true;

        // ボトルの数が変わっている可能性があるので再度更新する
        if (m_LabelContinueCount != null)
        {
            // Reads the held count again because the buy button and the shortage popup push the
            // shop over this view, so the player may come back holding more. A missing item shows
            // 0.
            int num = 0;
            if (m_ContinueItem != null)
            {
                appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, m_ContinueItem.GetId());
                if (item != null)
                {
                    num = (int)item.Num;
                }
            }

            m_LabelContinueCount.text = num.ToString();
        }

        // StateClose_End hides the panel, so it is shown again here when the view becomes active.
        if (m_ObjPanel != null &&
            !m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(true);
        }
	}

	/// <summary>
	/// オブジェクトが非アクティブになった時のコールバック関数.
	/// </summary>
	public override void OnActiveDisable()
	{
		m_Active = false;
	}
    #region イベントコールバック関数群

    bool OnTouchContinue(sysEventController.Message msg)
    {
        // Without a continue item, neither the held count nor the cost can be checked, so the
        // touch is dropped before any sound plays.
        if (m_ContinueItem == null)
        {
            Debug.LogError("コンティニューアイテムが取得できていません。");
            return false;
        }

        AudioController.Play(GameDefines.SE_OK);

        appUserParam.HaveItem item = appUserParam.current.GetItem(appItemParam.ItemData.Type.SP, m_ContinueItem.GetId());
        // This is only a local check. For example, with a cost of 2 and 1 held, the player goes to
        // the shop; with 2 or more held, the continue request is sent. The server may still answer
        // NOT_ENOUGH_CANDY, which also leads to the shop.
        if (item != null && (int)item.Num >= m_ContinueCost)
        {
            m_State.RequestState("apiContinue");
        }
        else
        {
            // アイテムが足りないので購入画面に行かせる
            GoToShop();
        }

        return false;
    }

    // アイテムが足りないので購入画面に行かせる
    private void GoToShop()
    {
        // 指定したアイテムを所持していません。ショップへ行きますか？
        string message = this.GetUIMessageFromMessageParam("Panel_Game", "Continue", "info02");
        // The "<name>" placeholder in the message text is replaced with the continue item's name.
        message = message.Replace("<name>", m_ContinueItem.GetName());

        string btnmessageYes = this.GetUIMessageFromMessageParam("Common", "Button", "yes");
        string btnmessageNo = this.GetUIMessageFromMessageParam("Common", "Button", "no");

        appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
            message,
            btnmessageYes, 
            delegate() 
            {
                // Yes opens the shop on the continue item. No is given a null callback.
                viewController.Push("shopMain", new appShopMainView("shopMain", m_ContinueItem.GetId(), true));
            },
            btnmessageNo, 
            null);

        viewController.Push("popup_GoToShop", new appCommonPopupView("popup_GoToShop", param));

    }

    /// <summary>
    /// On a free run, play data is rolled back and the game goes straight to its result state. On a
    /// normal stage, a confirmation showing what is lost opens first; its yes pops it and this view
    /// and loads the Home scene (GoToResult).
    /// </summary>
    bool OnTouchNext(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_CANCEL);

        // An area id containing "free" marks a free run; any other id is treated as a normal
        // stage.
        string area_id = Common.Instance.valueList.GetFieldString("area");
        if (!area_id.Contains("free"))
        {
            // The confirmation view gets GoToResult as its yes callback and null for no.
            viewController.Push("continueConf", new appGameContinueConfView("continueConf", GoToResult, null));
        }
        else
        {
            // Item and play data are rolled back, then this view is popped before the game manager
            // moves to its result state.
            GameItem.Instance.Rollback();
            GameManager.Instance.PlayDataRollback();
            viewController.Pop();
            GameManager.Instance.RequestState("result");
        }

        return false;
    }

    private void GoToResult()
    {
        // GoToResult checks the area again. OnTouchNext only hands it over on a normal stage, so
        // from there the first branch is the one taken.
        string area_id = Common.Instance.valueList.GetFieldString("area");
        if (!area_id.Contains("free"))
        {
            string gview = Common.Instance.valueList.GetFieldString("gotoView");
            // gotoView is set so the Home scene opens on stage select, then Home is loaded
            // asynchronously.
            Common.Instance.valueList.SetField("gotoView", "homeStageSelect");

            ManagerBase.current.LoadLevelAsync("Home");
        }
        else if (area_id.Contains("free"))
        {
            GameItem.Instance.Rollback();
            GameManager.Instance.PlayDataRollback();
            GameManager.Instance.RequestState("result");
        }
    }

    bool OnTouchBuy(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        if (m_ContinueItem == null)
        {
            Debug.LogError("コンティニューアイテムが取得できていません。");
            return false;
        }

        // Opens the shop on the continue item directly, without the shortage popup that GoToShop
        // shows.
        viewController.Push("shopMain", new appShopMainView("shopMain", m_ContinueItem.GetId(), true));

        return false;
    }

    bool OnTouchReStart(sysEventController.Message msg)
    {
        // With zero or negative stamina, the stamina-add window opens instead of a restart, and no
        // request is sent.
        if(appUserParam.current.Stamina <= 0)
        {
            // スタミナが不足しているウィンドウを表示
            if (m_StaminaUI != null)
            {
                m_StaminaUI.StaminaAddButton();
            }
        }
        else
        {
            AudioController.Play(GameDefines.SE_OK);

            // Stamina加算を行う
            if (m_StaminaUI != null)
            {
                // StaminaFlow runs before the start request. The stamina figures are then
                // overwritten from the start response.
                m_StaminaUI.StaminaFlow();
            }

            // The apiStart state picks between the island start and the free run start.
            state.RequestState("apiStart");
        }

        return false;
    }

    #endregion

	/// <summary>
	/// ステートが変更された直後に1度だけ呼び出される
	/// </summary>
	protected override void StateChange(sysStateMachine state)
	{
	}

    #region ステートマシンコールバック

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // 管理しているリソース読み込み
        loader.RequestResource("GameContinue", "Prefabs/UI/Panel_Continue.prefab", typeof(GameObject));

        /// コンティニューに使うアイテムを確認する
        {
            // Scans the SP items in index order and keeps the first with the CONTINUE boost type.
            // Any later matches are ignored, and null entries are skipped.
            int num = appItemParam.GetItemSpNum();
            for (int i = 0; i < num; ++i)
            {
                appItemParam.ItemData data = appItemParam.GetItemSpData(i);
                if (data == null) continue;
                if (data.GetSpBoostType() == appItemParam.ItemData.SpBoostType.CONTINUE)     // コンティニュー用のアイテム
                {
                    m_ContinueItem = data;
                    break;
                }
            }
        }

        {
            List<string> list = new List<string>();
            // Only the continue item's icon is requested from the item pack, by its icon name plus
            // ".png".
            list.Add(m_ContinueItem.GetIconName() + ".png");
            m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", list.ToArray());
        }
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
        // Loading ends only when both the prefab and the icon pack are done. The request to idle
        // ends the load state, which leads into StateLoad_End.
        if (loader.IsLoaded() &&
            m_RequestPackItem != null &&
            !m_RequestPackItem.isBusy)
        {
            state.RequestState("idle");
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        // 生成
        sysLoader.RequestInfo info = loader.GetRequestInfo("GameContinue");
        if (info != null)
        {
            UnityEngine.Object asset = info.asset;
            if (asset != null)
            {
                m_ObjPanel = OP13Util.InstantiateUIObject(asset);
                if (m_ObjPanel != null)
                {
                    // UIAnchor作成
                    this.AddMainAnchor(m_ObjPanel);
                    m_ObjPanel.transform.localScale = Vector3.one;
                }

                // The request info is removed once its asset has been instantiated.
                loader.RemoveRequestInfo(info);
            }
        }

        /// アイテムの所持数更新
        int num = 0;
        // The held count of the continue item, used for the held-count label below.
        if(m_ContinueItem != null)
        {
            appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, m_ContinueItem.GetId());
            if (item != null)
            {
                num = (int)item.Num; 
            }
        }
        {
            // Continues past the end of the table reuse its last cost. For example, with 3 costs
            // and a ContinueCount of 5, index 2 is used.
            int continuenum = GameManager.Instance.ContinueCount;
            if (continuenum >= GameManager.Instance.CONTINUE_COST.Length)
            {
                continuenum = GameManager.Instance.CONTINUE_COST.Length - 1;
            }
            m_ContinueCost = GameManager.Instance.CONTINUE_COST[continuenum];
        }

        {
            // 通常ステージかフリーラン修行なのかを調べる
            bool isOpenFreeRun = false;
            string area_id = Common.Instance.valueList.GetFieldString("area");
            if (area_id.Contains("free"))
            {
                isOpenFreeRun = true;
            }

            if (m_ObjPanel != null)
            {
                // Button messages are bound to the panel's button paths. The Cancel button sends
                // NEXT.
                this.SetViewButtonMessage(m_ObjPanel, "CONTINUE", "Anchor_TopCenter/BG/Button/Continue");
                this.SetViewButtonMessage(m_ObjPanel, "NEXT", "Anchor_TopCenter/BG/Button/Cancel");
                this.SetViewButtonMessage(m_ObjPanel, "BUY", "Anchor_TopCenter/BG/Buy");
                this.SetViewButtonMessage(m_ObjPanel, "RESTART", "Anchor_TopCenter/BG/Button/Retry");

                // フリーラン修行ならコンティニューと次へボタンを中央寄せにする
                if (isOpenFreeRun)
                {
                    // コンティニューボタンの位置調整
                    GameObject objContinue = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Button/Continue");
                    if (objContinue != null &&
                        objContinue.activeSelf)
                    {
                        // Only the x coordinate is overwritten, so y and z keep the prefab's
                        // values. Continue goes to +170 and Next to -170.
                        Vector3 vctContinue = objContinue.transform.localPosition;
                        vctContinue.x = +170.0f;
                        objContinue.transform.localPosition = vctContinue;
                    }

                    // 次へボタン
                    objContinue = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Button/Cancel");
                    if (objContinue != null &&
                        objContinue.activeSelf)
                    {
                        Vector3 vctContinue = objContinue.transform.localPosition;
                        vctContinue.x = -170.0f;
                        objContinue.transform.localPosition = vctContinue;
                    }


                    // リトライボタンを無くす
                    objContinue = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Button/Retry");
                    if (objContinue != null &&
                        objContinue.activeSelf)
                    {
                        objContinue.SetActive(false);
                    }

                    // 別のところにリトライを促す旨の警告文を消す
                    objContinue = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Text/Label");
                    if (objContinue != null &&
                        objContinue.activeSelf)
                    {
                        objContinue.SetActive(false);
                    }
                }

                // スタミナの設定
                do
                {
                    GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/StaminaWindow");
                    if (obj == null)
                    {
                        break;
                    }

                    // Uses the prefab's appStaminaUI if there is one, otherwise adds it.
                    // OnTouchReStart calls it only when it was found.
                    m_StaminaUI = obj.GetComponent<appStaminaUI>();
                    if (m_StaminaUI == null)
                    {
                        m_StaminaUI = obj.AddComponent<appStaminaUI>();
                    }
                } while (false);

                // ボトルのアイコンの設定
                do
                {
                    GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Ball/icon");
                    if (obj == null)
                    {
                        break;
                    }
                    UITexture uiTexture = obj.GetComponent<UITexture>();
                    if (uiTexture != null && m_ContinueItem != null)
                    {
                        // The icon is read only if the pack has finished loading, which
                        // StateLoad_Main already waited for.
                        if (m_RequestPackItem != null && !m_RequestPackItem.isBusy)
                        {
                            sysResources.PackObject po = m_RequestPackItem.LoadPackObject(m_ContinueItem.GetIconName() + ".png", typeof(Texture2D));
                            if (po != null)
                            {
                                uiTexture.mainTexture = (Texture)po.texture;
                            }
                        }
                    }
                } while (false);

                // ボトルの設定
                do
                {
                    GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Ball/Count");

                    if (obj == null)
                    {
                        break;
                    }

                    UILabel label = obj.GetComponent<UILabel>();

                    if (label == null)
                    {
                        break;
                    }

                    // This label shows the cost of this continue, not the held number.
                    label.text = m_ContinueCost.ToString();
                } while (false);

                do
                {
                    GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Ball/Label");

                    if (obj == null)
                    {
                        break;
                    }

                    // Kept in a field so OnActiveEnable can refresh the held count later.
                    m_LabelContinueCount = obj.GetComponent<UILabel>();

                    if (m_LabelContinueCount == null)
                    {
                        break;
                    }

                    m_LabelContinueCount.text = num.ToString();
                } while (false);

                // 説明文
                do
                {
                    GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Text/Q");

                    if (obj == null)
                    {
                        break;
                    }

                    UILabel label = obj.GetComponent<UILabel>();

                    if (label == null)
                    {
                        break;
                    }

                    string candyName = String.Empty;
                    if (m_ContinueItem != null)
                    {
                        candyName = m_ContinueItem.GetName();
                    }

                    // When the Panel_Game message array is missing, a fixed Japanese sentence with
                    // the item name is used instead.
                    appMessageParam.MessageArray msgs = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Game");
                    if (msgs != null)
                    {
                        label.text = msgs.GetString("Continue", "info03");
                        label.text = label.text.Replace("<name>", candyName);
                    }
                    else
                    {
                        label.text = candyName + "を消費して\nコンティニューしますか?";
                    }

                } while (false);

                do
                {
                    GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Text/Continue");

                    if (obj == null)
                    {
                        break;
                    }

                    UILabel label = obj.GetComponent<UILabel>();

                    if (label == null)
                    {
                        break;
                    }
                    Color originalColor = label.color;
                    // Builds an NGUI color tag from the label's own color. Each channel is scaled
                    // to 0–255 and written as two hex digits, so white (1,1,1) gives "[FFFFFF]".
                    string strNiceBoatColor = "[" + ((int)(originalColor.r * (float)0xff)).ToString("X2") + ((int)(originalColor.g * (float)0xff)).ToString("X2") + ((int)(originalColor.b * (float)0xff)).ToString("X2") + "]";

                    Color changeColor = Color.red;
                    // Color.red (1,0,0) gives "[FF0000]".
                    string strRedColor = "[" + ((int)(changeColor.r * (float)0xff)).ToString("X2") + ((int)(changeColor.g * (float)0xff)).ToString("X2") + ((int)(changeColor.b * (float)0xff)).ToString("X2") + "]";

                    // Continues left. For example, a limit of 3 with 1 used gives 2, which is
                    // shown in red and then switched back to the label's original color.
                    int leftContinueCount = GameManager.Instance.ContinueLimit - GameManager.Instance.ContinueCount;

                    string countString = strRedColor + leftContinueCount.ToString() + strNiceBoatColor;

                    // The label tint is set to white so the inline tags are not tinted by it. The
                    // original color is carried by the leading tag instead.
                    label.color = Color.white;
                    label.text = strNiceBoatColor + this.GetUIMessageFromMessageParam("Panel_Game", "Continue", "info01");
                    // The message is used as a format string, and its first placeholder receives
                    // the colored count.
                    label.text = string.Format(label.text, countString);
                } while (false);

                do
                {
                    GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Grid");
                    if (obj == null)
                    {
                        break;
                    }
                    m_Grid = obj.GetComponent<UIGrid>();

                    // 残っているオブジェクトの回収
                    int count = obj.transform.childCount;
                    for (int i = 0; i < count; ++i)
                    {
                        Transform trans = obj.transform.GetChild(i);
                        if (trans == null)
                        {
                            continue;
                        }

                        GameObject getObj = trans.gameObject;

                        if (i == 0)
                        {
                            // The first child becomes the item template and is hidden. Any other
                            // leftover children are destroyed.
                            m_ItemObject = getObj;
                            m_ItemObject.SetActive(false);
                        }
                        else
                        {
                            GameObject.Destroy(getObj);
                        }
                    }
                } while (false);                
            }

            // 獲得アイテムの設定
            SetItems();

            SetAppleCandy();
        }
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {

    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        state.RequestState("main");
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        m_OpenEnd = true;

        // ここでObjPanelが有効に
        if (m_ObjPanel != null &&
            !m_ObjPanel.activeSelf)
        {
            // The panel is shown only once opening ends. The grid is repositioned afterwards,
            // while its rows are active.
            m_ObjPanel.SetActive(true);
        }

        if (m_Grid != null)
        {
            m_Grid.Reposition();
        }

        // When the game manager flags this tutorial as due, it starts once the panel is open.
        if (GameManager.Instance.ShouldStart_DialogTutorial22)
        {
            // チュートリアルスタートの場合
            GameManager.Instance.DoDialogTutorial(DialogTutorialControl.TUTORIAL_P_ID.GameContinueUp_START, null);
        }
    }

    protected override void StateMain_Begin(sysStateMachine state)
    {
        // Input is on only while in main. Leaving main for an API state runs StateMain_End, so
        // touches do nothing while a request is pending.
        OnInputEnable();
    }

    protected override void StateMain_Main(sysStateMachine state)
    {
        // Checked every frame in main. The flag is cleared by both callbacks of the stamina
        // request.
        if (GameManager.Instance != null &&
            GameManager.Instance.IsReconnectStamina == true)
        {
            // スタミナ情報の再取得を行う
            state.RequestState("apiStamina");

        }
    }

    protected override void StateMain_End(sysStateMachine state)
    {
        OnInputDisable();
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

        if (m_ObjPanel != null &&
            m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(false);
        }
    }

	#endregion

    #region APIリクエスト

    void StateAPIContinue_Begin(sysStateMachine state)
    {
        // Normal stages use the island continue request; free runs use the free run one.
        string area_id = Common.Instance.valueList.GetFieldString("area");
        if (!area_id.Contains("free"))
        {
            StateAPIIslandContinue_Begin(state);
        }
        else
        {
            StateAPIFreeRunContinue_Begin(state);
        }
    }

    /// <summary>
    /// コンティニューAPI
    /// </summary>
    /// <param name="state">状態</param>
    void StateAPIIslandContinue_Begin(sysStateMachine state)
    {
        appNetElm_IslandContinue api = new appNetElm_IslandContinue();
        api.OnError = delegate(appNetworkElement elm)
        {
            // NOT_ENOUGH_CANDY returns to main and shows the shop popup. Any other error only
            // returns to main.
            if (elm.StatusCode == (int)appNetworkDefines.StatusCode.NOT_ENOUGH_CANDY)
            {
                state.RequestState("main");
                this.GoToShop();
            }
            else
            {
                state.RequestState("main");
            }
        };
        api.OnSuccess = delegate(appNetworkElement elm)
        {
            appNetElm_IslandContinue.Response res = api.GetResponse<appNetElm_IslandContinue.Response>();
            if (res != null)
            {
                // The server's continue count and item list replace the local ones. Every view is
                // then popped, and the game resumes through its continue state.
                GameManager.Instance.ContinueCount = res.continue_count;
                appUserParam.current.UpdateItemList(res.item_list);
                state.RequestState("main");

                // ステージの再スタート
                viewController.PopAll();
                GameManager.Instance.RequestState("continue");
            }
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// コンティニューAPI
    /// </summary>
    /// <param name="state">状態</param>
    void StateAPIFreeRunContinue_Begin(sysStateMachine state)
    {
        // Same flow as the island continue, using the free run request and response types.
        appNetElm_FreeRunContinue api = new appNetElm_FreeRunContinue();
        api.OnError = delegate(appNetworkElement elm)
        {
            if (elm.StatusCode == (int)appNetworkDefines.StatusCode.NOT_ENOUGH_CANDY)
            {
                state.RequestState("main");
                this.GoToShop();
            }
            else
            {
                state.RequestState("main");
            }
        };
        api.OnSuccess = delegate(appNetworkElement elm)
        {
            appNetElm_FreeRunContinue.Response res = api.GetResponse<appNetElm_FreeRunContinue.Response>();
            if (res != null)
            {
                GameManager.Instance.ContinueCount = res.continue_count;
                appUserParam.current.UpdateItemList(res.item_list);
                state.RequestState("main");

                // ステージの再スタート
                viewController.PopAll();
                GameManager.Instance.RequestState("continue");
            }
        };
        appNetwork.instance.RequestAdd(api);
    }

    void StateAPIStart_Begin(sysStateMachine state)
    {
        string area_id = Common.Instance.valueList.GetFieldString("area");
        if (!area_id.Contains("free"))
        {
            StateAPIIslandStart_Begin(state);
        }
        else
        {
            OP13Util.FreeRun_NextChapterSetup(0);
            StateAPIFreeRunStart_Begin(state);
        }
    }

    void StateAPIIslandStart_Begin(sysStateMachine state)
    {
        appNetElm_IslandStart.Request req = new appNetElm_IslandStart.Request();

        // エリアのID強引にゲットする
        req.area_id = Common.Instance.valueList.GetFieldString("area");
        // ステージのID強引にゲットする
        req.stage_id = Common.Instance.valueList.GetFieldString("stage");

        // 船に乗っているキャラクター一覧をゲットする
        List<string> charaids = new List<string>();
        // Checks four slots and skips empty ones. Each form in use sends the id of its level 1
        // table entry, and entries with no id are left out.
        for (int i = 0; i < 4; ++i)
        {
            Player.TransformType tf = appUserParam.current.GetUseTransform(i);
            if (tf == Player.TransformType.NULL)
            {
                continue;
            }

            // そのキャラクターに対応して状態を取得する
            appLevelTable.LevelTableData.LevelInfo info = appLevelTable.GetLevelTableData(tf, 1);
            if (info != null && !string.IsNullOrEmpty(info.GetId()))
            {
                charaids.Add(info.GetId());
            }
        }
        req.chara_list = charaids.ToArray();

        appNetElm_IslandStart api = new appNetElm_IslandStart(req);
        api.OnError = delegate(appNetworkElement elm)
        {
            state.RequestState("main");
        };
        api.OnSuccess = delegate(appNetworkElement elm)
        {
            appNetElm_IslandStart.Response res = elm.GetResponse<appNetElm_IslandStart.Response>();
            if (res != null)
            {
                // Stamina from the response replaces the local value before every view is popped.
                appUserParam.current.UpdateStaminaInfo(res.stamina_info);
            }

            state.RequestState("main");

            // ステージ初期化
            viewController.PopAll();

            // The loading root is created after all views are popped and before the restart is
            // requested.
            GameManager.Instance.CreateNowLoadingRoot();
            GameManager.Instance.RequestRestart();
        };

        // リクエスト開始
        appNetwork.instance.RequestAdd(api);
    }

    void StateAPIFreeRunStart_Begin(sysStateMachine state)
    {
        appNetElm_FreeRunStart.Request req = new appNetElm_FreeRunStart.Request();

        // 使用ブースターアイテム
        req.item_list = new Dictionary<string, appNetElm_FreeRunStart.DataItem>();
        {
            // Keys are built with two digits. For example, a max of 2 reads "UseBoostItem00" and
            // "UseBoostItem01". Empty entries are skipped, each item is sent with a count of 1,
            // and two slots with the same id make Dictionary.Add throw.
            int num = Common.Instance.valueList.GetFieldInt("UseBoostItemMaxNum");
            for (int i = 0; i < num; ++i)
            {
                string uniquekey = "UseBoostItem" + i.ToString("00");
                string itemId = Common.Instance.valueList.GetFieldString(uniquekey);
                if (string.IsNullOrEmpty(itemId) == false)
                {
                    appNetElm_FreeRunStart.DataItem item = new appNetElm_FreeRunStart.DataItem();
                    item.num = 1;
                    req.item_list.Add(itemId, item);
                }
            }
        }

        // 船に乗っているキャラクター一覧
        List<string> charaids = new List<string>();
        {
            for (int i = 0; i < 4; ++i)
            {
                Player.TransformType tf = appUserParam.current.GetUseTransform(i);
                if (tf == Player.TransformType.NULL)
                {
                    continue;
                }

                // そのキャラクターに対応して状態を取得する
                appLevelTable.LevelTableData.LevelInfo info = appLevelTable.GetLevelTableData(tf, 1);
                if (info != null && !string.IsNullOrEmpty(info.GetId()))
                {
                    charaids.Add(info.GetId());
                }
            }
        }
        req.chara_list = charaids.ToArray();

        appNetElm_FreeRunStart api = new appNetElm_FreeRunStart(req);
        api.OnError = delegate(appNetworkElement elm)
        {
            state.RequestState("main");
        };
        api.OnSuccess = delegate(appNetworkElement elm)
        {
            appNetElm_FreeRunStart.Response res = elm.GetResponse<appNetElm_FreeRunStart.Response>();
            if (res != null)
            {
                appUserParam.current.UpdateStaminaInfo(res.stamina_info);
                // Free run start also returns an item list, since boost items are sent with the
                // request.
                appUserParam.current.UpdateItemList(res.item_list);
            }

            state.RequestState("main");

            // ステージ初期化
            viewController.PopAll();

            GameManager.Instance.CreateNowLoadingRoot();
            GameManager.Instance.RequestRestart();
        };

        // リクエスト開始
        appNetwork.instance.RequestAdd(api);
    }

    void StateAPIStamina_Begin(sysStateMachine state)
    {
        appNetElm_StaminaInfo api = new appNetElm_StaminaInfo();
        api.OnError = delegate(appNetworkElement elm)
        {
            // Clearing the flag first stops StateMain_Main from requesting apiStamina again.
            GameManager.Instance.IsReconnectStamina = false;

            // リトライ不可
            ManagerBase.current.LoadLevelAsync("Title");

            // タイトルに飛ばされたらViewに戻さない
            viewController.PopAll();

            // ポーズも解除する
            // タイトルに戻されたらViewに戻さない
            /// PauseDLLのポーズ状態を解除
            sysPauseProc.PauseAll(false);
        };
        api.OnSuccess = delegate(appNetworkElement elm)
        {
            appNetElm_StaminaInfo.Response res = elm.GetResponse<appNetElm_StaminaInfo.Response>();
            if (res != null)
            {
                appUserParam.current.UpdateStaminaInfo(res.stamina_info);
            }

            // On success, the flag is cleared and the view returns to main even if the response
            // was null.
            GameManager.Instance.IsReconnectStamina = false;

            state.RequestState("main");
        };
        appNetwork.instance.RequestAdd(api);
    }
    #endregion

    /// <summary>
    /// One row of the gathered items grid: an item definition and its count, which is 1 until
    /// SetCount changes it.
    /// </summary>
    private class GainItemData
    {
		public GainItemData(appItemParam.ItemData data)
        {
            m_ItemData = data;
            m_Count = 1;
		}

        public GainItemData(string itemId)
        {
            // This constructor looks the id up in the material item table.
            m_ItemData = appItemParam.GetItemMatData(itemId);
            m_Count = 1;
        }

        public appItemParam.ItemData ItemData
        {
            get
            {
                return m_ItemData;
            }
        }

        public int Count
        {
            get
            {
                return m_Count;
            }
        }

        public void SetCount(int num)
        {
            m_Count = num;
        }

        private appItemParam.ItemData m_ItemData = null;

        private int m_Count = 1;

        public Texture2D texture;
    }

    /// <summary>
    /// MAX is the size passed to touchEvent.Initialize.
    /// </summary>
    private enum TouchEvent
    {
        CONTINUE = 0,
        NEXT,
        BUY,
        RESTART,
        MAX,
    };

    /// <summary>
    /// カンディの個数を表示
    /// </summary>
    private void SetAppleCandy()
    {
        if (m_ObjPanel == null)
        {
            return;
        }

        // The count is shown with a multiplication sign, so 12 becomes "×12".
        int num = GameItem.Instance.GetCandy();

        string strnum = "×" + num;

        string path = "Anchor_TopCenter/BG/AppleCandy/Count";
        this.FindAndSetMessageToLabel(m_ObjPanel, path, strnum);

        // When no gathered items are listed, the candy block is moved up by 30 units.
        if (m_GainItemDataList.Count == 0)
        {
            GameObject obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/AppleCandy");
            if (obj != null)
            {
                Vector3 v = obj.transform.localPosition;
                v.y = v.y + 30.0f;
                obj.transform.localPosition = v;
            }
        }
    }

    /// <summary>
    /// アイテムのリストの表示
    /// </summary>
    private void SetItems()
    {
        if (m_Grid == null)
        {
            return;
        }

        /// クリアして再度登録
        m_GainItemDataList.Clear();

        appItemParam.ItemData[] itemdatas = GameItem.Instance.GetBoxItems();
        if (itemdatas != null && itemdatas.Length > 0)
        {
            for (int i = 0; i < itemdatas.Length; i++)
            {
                // Each boxed item's count comes from GameItem, looked up by the item's id.
                int icount = GameItem.Instance.GetItemCount(itemdatas[i].GetId());
                GainItemData gitem = new GainItemData(itemdatas[i]);
                gitem.SetCount(icount);
                m_GainItemDataList.Add(gitem);
            }
        }

        // 設定したアイテムの数だけアイテムを取得する
        for (int i = 0; i < m_GainItemDataList.Count; ++i)
        {
            // アイテム情報を取得する
            AddItemObj(i, m_GainItemDataList[i]);
        }

        // リポジション
        m_Grid.enabled = true;
        m_Grid.Reposition();
    }

    /// <summary>
    /// アイテムオブジェクトを作る
    /// </summary>
    private void AddItemObj(int CreateId, GainItemData itemdata)
    {
        if (m_ItemObject == null)
        {
            return;
        }

        if (m_Grid == null)
        {
            return;
        }

        if (itemdata == null)
        {
            return;
        }

        if (itemdata.ItemData == null)
        {
            return;
        }

        // Index 0 uses the template itself, so the template becomes the first row; every later row
        // is a clone of it.
        GameObject addobj = m_ItemObject;

        // Clone
        if (CreateId != 0)
        {
            addobj = OP13Util.InstantiateUIObject(addobj);
        }

        addobj.SetActive(true);
        addobj.transform.parent = m_Grid.transform;
        addobj.transform.localPosition = Vector3.zero;
        addobj.transform.localScale = Vector3.one;
        // Rows are named with three digits, so a CreateId of 7 gives "Item007".
        addobj.name = "Item" + CreateId.ToString("000");

        do
        {
            GameObject obj = this.FindObject(addobj, "Item_frame");
            if (obj == null)
            {
                break;
            }

            UISprite sprite = obj.GetComponent<UISprite>();
            if (sprite != null)
            {
                // The rank is shifted down by one before being cast to Rarity. Values other than
                // RARE and SUPERRARE keep the plain treasure box sprite.
                int rank = itemdata.ItemData.GetRank() - 1;
                string spriteName = "result_list_treasurebox";

                switch ((appItemParam.ItemData.Rarity)rank)
                {
                    case appItemParam.ItemData.Rarity.RARE:
                        spriteName = "result_list_treasureboxRare";
                        break;
                    case appItemParam.ItemData.Rarity.SUPERRARE:
                        spriteName = "result_list_treasureboxSuperRare";
                        break;
                }

                sprite.spriteName = spriteName;
            }
        } while (false);

        do
        {
            int count = itemdata.Count;
            // The count label shows a multiplication sign and the number, for example "×3".
            string strCount = "×" + count.ToString();
            this.FindAndSetMessageToLabel(addobj, "Count", strCount);
        } while (false);
    }
}
