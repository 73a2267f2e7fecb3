/*
 * Shows one news message in a popup window. The title and body are settled when the view is built:
 * they are either passed in directly or looked up in the "Panel_News" message table by news type
 * and then filled with a name and count, or with a start and end time. In the load state the view
 * instantiates the window prefab, writes the stored strings into its labels and ties the Ok button
 * to the return event. The open and close states fade the panel's alpha along a sine curve. While
 * the view is active, the home screen's buttons are switched off.
 */
using UnityEngine;
using System;

public class appNewsDetailView : sysViewBase {
    /// <summary>
    /// タッチイベント.
    /// </summary>
    private enum TouchEvent
    {
        /// <summary>
        /// RETURN is reached through the button registered with the "RETURN" message in
        /// StateLoad_End. MAX sizes the event table in Initialize, so any new event must come
        /// before it.
        /// </summary>
        RETURN = 0,

        MAX,
    }

    /// <summary>
    /// Each value picks a message key in "Panel_News". PRESENT, APOLOGIZING and MAINTENANCE_INFO01
    /// are handled by the name-and-count constructor, and the remaining maintenance values by the
    /// time constructor. NUM maps to no key.
    /// </summary>
    public enum NewsType
    {
        PRESENT,	// プレゼント
        APOLOGIZING,	// お詫び
        MAINTENANCE_INFO00,	// メンテナンスのお知らせ 00
        MAINTENANCE_INFO01,	// メンテナンスのお知らせ 01
        MAINTENANCE_00,	// メンテナンス告知1
        MAINTENANCE_01,	// メンテナンス告知2
        MAINTENANCE_02,	// メンテナンス告知3
        NUM
    }

    /// <summary>
    /// UIオブジェクト.
    /// </summary>
    private GameObject m_ObjPanel;
    /// <summary>
    /// The final display strings. StateLoad_End writes them into the labels only when they are
    /// non-empty; otherwise the prefab's own label text stays.
    /// </summary>
    private string m_Title;
    private string m_Text;

    public appNewsDetailView(string id, string title, string text) : base(id)
    {
        // The strings are used exactly as given, with no table lookup or placeholder substitution.
        m_Title = title;
        m_Text = text;
    }

    public appNewsDetailView(string id, NewsType type, string name, int num)
        : base(id)
    {
        // A type not listed in this switch, such as MAINTENANCE_00, keeps this default and so
        // shows the present message.
        string typekey = "present";
        switch (type)
        {
            case NewsType.PRESENT:
                typekey = "present";
                break;
            case NewsType.APOLOGIZING:
                typekey = "apologizing";
                break;
            case NewsType.MAINTENANCE_INFO01:
                typekey = "maintenance_info01";
                break;
        }
        m_Title = this.GetUIMessageFromMessageParam("Panel_News", typekey, "title");
        m_Text = this.GetUIMessageFromMessageParam("Panel_News", typekey, "text");
        // "<name>" is replaced first, and then Format puts num into the "{0}" placeholder. For
        // example, the text "<name> x{0}" with name "Potion" and num 3 becomes "Potion x3". Any
        // literal brace in the stored message must be doubled, or Format throws a FormatException.
        m_Text = m_Text.Replace("<name>", name);
        m_Text = string.Format(m_Text, num);
    }

    public appNewsDetailView(string id, NewsType type, DateTime startTime, DateTime endTime)
        : base(id)
    {
        // A type not listed in the switch, including PRESENT, falls back to the
        // "maintenance_info00" message.
        string typekey = "maintenance_info00";
        switch (type)
        {
            case NewsType.MAINTENANCE_INFO00:
                typekey = "maintenance_info00";
                break;
            case NewsType.MAINTENANCE_00:
                typekey = "maintenance_00";
                break;
            case NewsType.MAINTENANCE_01:
                typekey = "maintenance_01";
                break;
            case NewsType.MAINTENANCE_02:
                typekey = "maintenance_02";
                break;
        }

        m_Title = this.GetUIMessageFromMessageParam("Panel_News", typekey, "title");
        m_Text = this.GetUIMessageFromMessageParam("Panel_News", typekey, "text");

        // Both times are printed as they are held, with no time-zone conversion: zero-padded year,
        // month and day, then 24-hour hours and minutes. The "/" is written as the current
        // culture's date separator.
        m_Text = m_Text.Replace("<time1>", startTime.ToString("yyyy/MM/dd HH:mm"));
        m_Text = m_Text.Replace("<time2>", endTime.ToString("yyyy/MM/dd HH:mm"));
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);

        // タッチイベント設定.
        touchEvent.Initialize((uint)TouchEvent.MAX);
        // The handler is bound here by enum value; the Ok button is linked to it by the "RETURN"
        // message name once the panel exists.
        touchEvent.SetProcess(TouchEvent.RETURN, OnTouchReturn);
    }

    /// <summary>
    /// 解放.
    /// </summary>
    public override void Release()
    {
        // リソースの解放.
        if (m_ObjPanel != null)
        {
            // The field is cleared after Destroy, so a second Release does not touch the destroyed
            // panel.
            UnityEngine.Object.Destroy(m_ObjPanel);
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
    /// 背面処理.
    /// </summary>
    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    /// <summary>
    /// 表示した時の処理.
    /// </summary>
    public override void OnActiveEnable()
    {
        base.OnActiveEnable();
        // 下画面のボタンを無効.
        if (HomeManager.Instance != null)
        {
            // All four home buttons are disabled while the popup is shown, so the home UI
            // underneath cannot be used. OnActiveDisable turns them back on.
            HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
        }
    }

    /// <summary>
    /// 表示しない時の処理.
    /// </summary>
    public override void OnActiveDisable()
    {
        base.OnActiveDisable();
        // 下画面のボタンを有効.
        if (HomeManager.Instance != null)
        {
            HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
        }
    }

    /// <summary>
    /// 状態変更.
    /// </summary>
    /// <param name="state">状態ステート.</param>
    protected override void StateChange(sysStateMachine state)
    {
    }

    /// <summary>
    /// 読み込みステートの開始時処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The "lawWindow" key must match the key StateLoad_End uses to fetch the loaded asset.
        loader.RequestResource(
          "lawWindow",
          "Prefabs/UI/Panel_LawWindow.prefab",
          typeof(GameObject)
        );
    }

    /// <summary>
    /// 読み込みステート終了時処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateLoad_End(sysStateMachine state)
    {
        // プレハブレスポンス取得.
        sysLoader.RequestInfo info = loader.GetRequestInfo("lawWindow");
        // If the request or its asset is missing, m_ObjPanel stays null and all the label and
        // button setup below is skipped.
        if (info != null)
        {
            UnityEngine.Object resource = info.asset as UnityEngine.Object;
            if (resource != null)
            {
                // プレハブからゲームオブジェクト作る.
                m_ObjPanel = OP13Util.InstantiateUIObject(resource);
                if (m_ObjPanel != null)
                {
                    // プレハブサイズ保存.
                    Vector3 vecResize = m_ObjPanel.transform.localScale;

                    // 自身の子ビューにUIパネルを登録.
                    this.AddMainAnchor(m_ObjPanel);

                    // プレハブサイズ復元.
                    m_ObjPanel.transform.localScale = vecResize;
                }
                // The request entry is removed only after its asset has been used.
                loader.RemoveRequestInfo(info);
            }
        }

        // UIパネル取得できていたら、以降は登録だけ済ませる.
        if (m_ObjPanel != null)
        {
            string strPath = string.Empty;
            GameObject objInfo = null;

            // はいボタン
            strPath = "Anchor_TopCenter/Window/BG/Button/Ok";
            objInfo = this.FindObject(m_ObjPanel, strPath);
            if (objInfo != null)
            {
                // The button is tied to the "RETURN" message, which matches the TouchEvent.RETURN
                // handler registered in Initialize.
                this.SetViewButtonMessage(m_ObjPanel, "RETURN", strPath);
            }
            // タイトルLabel
            strPath = "Anchor_TopCenter/Window/BG/Title/LabelTitle";
            objInfo = this.FindObject(m_ObjPanel, strPath);
            if (objInfo != null)
            {
                UILabel uiLabel = objInfo.GetComponent<UILabel>();
                if (uiLabel != null && string.IsNullOrEmpty(m_Title) == false)
                {
                    uiLabel.text = m_Title;
                }
            }
            // infoLabel
            strPath = "Anchor_TopCenter/Window/BG/Text/ScrollView/info";
            objInfo = this.FindObject(m_ObjPanel, strPath);
            if (objInfo != null)
            {
                UILabel uiLabel = objInfo.GetComponent<UILabel>();
                if (uiLabel != null && string.IsNullOrEmpty(m_Text) == false)
                {
                    uiLabel.text = m_Text;
                }
                // The URL click component is added only when it is absent, and SetURLCollider is
                // called after the body text has been assigned.
                ClickUILabelURL labelURL = objInfo.GetComponent<ClickUILabelURL>();
                if (labelURL == null)
                {
                    labelURL = objInfo.AddComponent<ClickUILabelURL>();
                }
                if (labelURL != null)
                {
                    labelURL.SetURLCollider();
                }
            }
        }
    }

    /// <summary>
    /// オープンステートの開始時処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
    }

    /// <summary>
    /// オープンステートのメイン処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // グローバルタイマー取得.
        float fTime = state.time / sysViewBase.IN_ANM_TIME;

        // サイン進行で直線的だった動きを曲線で動かす.
        if (fTime >= 1.0f)
        {
            // The time ratio is clamped at 1, and the main state is requested on the frame the
            // fade-in completes.
            fTime = 1.0f;
            state.RequestState("main");
        }
        // Sine easing maps the linear ratio to a curve that rises quickly and then flattens out.
        // For example, a ratio of 0.5 gives sin 45° ≈ 0.707, and a ratio of 1 gives exactly 1.
        fTime = Mathf.Sin(fTime * 90.0f * Mathf.Deg2Rad);

        m_ObjPanel.GetComponent<UIPanel>().alpha = fTime;
    }

    /// <summary>
    /// オープンステートの終了時処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateOpen_End(sysStateMachine state)
    {
        // m_OpenEnd tells the base view that opening has finished. The panel is activated here if
        // it is still inactive.
        m_OpenEnd = true;

        // パネル表示.
        if (m_ObjPanel != null && m_ObjPanel.activeSelf == false)
        {
            m_ObjPanel.SetActive(true);
        }
    }

    /// <summary>
    /// クローズステートの開始時処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    /// <summary>
    /// クローズステートの実行中処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateClose_Main(sysStateMachine state)
    {
        // グローバルタイマー取得.
        float fTime = state.time / sysViewBase.OUT_ANM_TIME;

        // サイン進行で直線的だった動きを曲線で動かす.
        if (fTime >= 1.0f)
        {
            fTime = 1.0f;
            // Once the fade-out is complete, the view returns to the idle state.
            state.RequestState("idle");
        }
        fTime = Mathf.Sin(fTime * 90.0f * Mathf.Deg2Rad);
        // The alpha runs from 1 down to 0 along the same curve. At a ratio of 0.5 it is 1 − 0.707
        // ≈ 0.293.
        m_ObjPanel.GetComponent<UIPanel>().alpha = 1.0f - fTime;
    }

    /// <summary>
    /// クローズステートの終了時処理.
    /// </summary>
    /// <param name="state">親ステート.</param>
    protected override void StateClose_End(sysStateMachine state)
    {
        // m_CloseEnd marks closing as finished, and the panel is deactivated so it stays hidden
        // until the view is opened again.
        m_CloseEnd = true;

        // パネル非表示.
        if (m_ObjPanel != null && m_ObjPanel.activeSelf == true)
        {
            m_ObjPanel.SetActive(false);
        }
    }
}
