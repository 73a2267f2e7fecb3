/*
 * Turns failed server requests into on-screen dialogs on top of the sysNetwork request loop, and
 * holds the API and storage base URLs that every request is built from. When a request fails,
 * OnErrorBegin turns its status code into a Status, looks it up in StatusInfoTable to get a
 * localized message id and a Notice kind, and opens the system window through ShowNoticeOk,
 * ShowNoticeRetry or ShowNoticeMaintenance. Each window's closed handler destroys the window and
 * sets m_UpdateState to Error_End, so the error phase ends only when the player dismisses the
 * dialog. A 451 reply that carries host names works differently: it rewrites the shared static
 * URLs, cancels the request and reloads the Title scene with no dialog. Update keeps a connecting
 * indicator on screen while m_ConnectRequestList is non-empty. The nested Response classes are the
 * typed payloads that appNetworkElement parses for particular status codes.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using LitJson;

/// <summary>
/// アプリケーション用のネットワーク管理クラス
/// </summary>
[AddComponentMenu("Scripts/Game/appNetwork")]
public class appNetwork : sysNetwork
{
    #region String statements

    /// <summary>
    /// Api server URL for development
    /// </summary>
    public static readonly string SERVER_URL_API_DEV = "https://api-dev.example";

    /// <summary>
    /// Api server URL for stagging
    /// </summary>
    public static readonly string SERVER_URL_API_STG = "https://api-apple.example/";

    /// <summary>
    /// Api server URL for release
    /// </summary>
    public static readonly string SERVER_URL_API_REL = "https://api.example/";

    /// <summary>
    /// Api server URL for release iOS
    /// </summary>
    public static readonly string SERVER_URL_API_APPLE = "https://api-apple.example/";

    /// <summary>
    /// Api server URL
    /// </summary>
    public static readonly string SERVER_URL_API = SERVER_URL_API_REL;


    /// <summary>
    /// Storage server URL for development
    /// </summary>
    public static readonly string SERVER_URL_STORAGE_DEV = "https://storage-dev.example/Resources/";

    /// <summary>
    /// Storage server URL for stagging
    /// </summary>
    public static readonly string SERVER_URL_STORAGE_STG = "https://storage-apple.example/Resources/";

    /// <summary>
    /// Storage server URL for release
    /// </summary>
    public static readonly string SERVER_URL_STORAGE_REL = "http://storage.example/Resources/";

    /// <summary>
    /// Storage server URL for release iOS
    /// </summary>
    public static readonly string SERVER_URL_STORAGE_APPLE = "https://storage-apple.example/";

    /// <summary>
    /// Storage server URL
    /// </summary>
    public static readonly string SERVER_URL_STORAGE = SERVER_URL_STORAGE_REL;

    #endregion

    #region Static variable

    /// <summary>
    /// appNetworkElement reads this in its constructor to build m_URL, so a change made through
    /// ChangeServerUrlApi affects only requests created afterwards.
    /// </summary>
    public static string UrlApi { get { return sServerUrlApi; } }
    private static string sServerUrlApi = SERVER_URL_API;

    /// <summary>
    /// After a 451 redirect this always ends in "Resources/", because OnErrorBegin appends that
    /// suffix before storing the new host.
    /// </summary>
    public static string UrlStorage { get { return sServerUrlStorage; } }
    private static string sServerUrlStorage = SERVER_URL_STORAGE;

    /// <summary>
    /// サーバのURLを変更
    /// </summary>
    /// <param name="url">New server URL</param>
    public static void ChangeServerUrlApi(string url)
    {
        // The value is stored with no checks, and any string becomes the base for later request
        // URLs.
        sServerUrlApi = url;
    }

    /// <summary>
    /// ストレージのURLを変更
    /// </summary>
    /// <param name="url">New server URL</param>
    public static void ChangeServerUrlStorage(string url)
    {
        sServerUrlStorage = url;
    }

    /// <summary>
    /// Instance
    /// </summary>
    private static appNetwork m_Instance = null;
    /// <summary>
    /// Resolves the instance lazily in three steps: the cached field, then a scene search with
    /// FindObjectOfType, then a new object from CreateObject. If the created object lacks the
    /// component, it logs an error and quits the application. If CreateObject returns null, this
    /// returns null.
    /// </summary>
    public static appNetwork instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<appNetwork>() as appNetwork;
                if (m_Instance == null)
                {
                    GameObject obj = CreateObject(typeof(appNetwork));
                    if (obj != null)
                    {
                        m_Instance = obj.GetComponent<appNetwork>();
                        if (m_Instance == null)
                        {
                            Debug.LogError("Non component > FilesBuiltin/Singleton/" + typeof(appNetwork).ToString());
                            Application.Quit();
                        }
                    }
                }
            }
            return m_Instance;
        }
    }

    /// <summary>
    /// Whether there is an instance
    /// </summary>
    /// <returns></returns>
	public static bool HasInstance()
	{
		// Only the cached field is checked, and only the instance getter sets it. An appNetwork
		// already in the scene therefore reports false until instance has been read once.
		return ( m_Instance != null );
	}

    #endregion

    /// <summary>
    /// message_id selects the title and description in appLocalMessageParam's error table, and an
    /// empty id keeps the generic error000 text. notice picks which dialog OnErrorBegin shows and
    /// what happens when it closes.
    /// </summary>
    public class StatusInfo
    {
        public string message_id;
        public Notice notice;
        public Action action;

        public StatusInfo(string m, Notice n, Action a)
        {
            message_id = m;
            notice = n;
            action = a;
        }
    }

    public readonly Dictionary<Status, StatusInfo> StatusInfoTable;
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so each Status may appear only once here. A status
    /// with no entry, such as OK (200), gets no StatusInfo in OnErrorBegin and falls back to
    /// error000 text in an OK dialog.
    /// </summary>
    public appNetwork()
    {
        var dict = new Dictionary<Status, StatusInfo>();
        dict.Add(Status.BadRequest, new StatusInfo("error000", Notice.OK, null));
        dict.Add(Status.Forbidden, new StatusInfo("", Notice.Quit, null));
        dict.Add(Status.NotFound, new StatusInfo("error000", Notice.OK, null));
        dict.Add(Status.Conflict, new StatusInfo("error000", Notice.OK, null));
        dict.Add(Status.UnsupportedModel, new StatusInfo("error001", Notice.Quit, null));
        dict.Add(Status.SuspendedAccount, new StatusInfo("error002", Notice.Quit, null));
        // This entry takes effect only when a 451 response lacks usable host names, because a 451
        // with both hosts returns before the table is consulted.
        dict.Add(Status.ChangeHost, new StatusInfo("", Notice.Host, null));
        dict.Add(Status.RequiredNewestVersion, new StatusInfo("error003", Notice.Store, null));
		dict.Add(Status.RequiredNewestRevision, new StatusInfo("error019", Notice.Title, null));
        dict.Add(Status.RequiredPlayerInfo, new StatusInfo("error018", Notice.Title, null));
        dict.Add(Status.DateUpdated, new StatusInfo("error004", Notice.Title, null));
        dict.Add(Status.ContainedNgword, new StatusInfo("error005", Notice.OK, null));
        dict.Add(Status.InvalidMigration, new StatusInfo("error006", Notice.OK, null));
        dict.Add(Status.Short, new StatusInfo("error007", Notice.OK, null));
        dict.Add(Status.Close, new StatusInfo("error008", Notice.OK, null));
        dict.Add(Status.NoData, new StatusInfo("error009", Notice.OK, null));
        dict.Add(Status.FriendLimit, new StatusInfo("", Notice.OK, null));
        dict.Add(Status.OverLimit, new StatusInfo("error010", Notice.OK, null));
        dict.Add(Status.InPreparation, new StatusInfo("error011", Notice.OK, null));
        dict.Add(Status.InvalidReceipt, new StatusInfo("error012", Notice.OK, null));
        dict.Add(Status.InvalidSignature, new StatusInfo("error013", Notice.OK, null));
        dict.Add(Status.InvalidToken, new StatusInfo("", Notice.OK, null));
        dict.Add(Status.PurchaseStateCanceled, new StatusInfo("", Notice.OK, null));
        dict.Add(Status.AlreadyMaxStrength, new StatusInfo("error014", Notice.OK, null));
        dict.Add(Status.ShopClose, new StatusInfo("", Notice.OK, null));
        dict.Add(Status.NotUpdatedManagementData, new StatusInfo("", Notice.OK, null));
        // ConflictResult and GatewayTimeout map to Retry, so the player can resend the same
        // request from the dialog instead of just dismissing it.
        dict.Add(Status.ConflictResult, new StatusInfo("", Notice.Retry, null));
        dict.Add(Status.CanNotBuy, new StatusInfo("error017", Notice.OK, null));
        dict.Add(Status.CanNotBuyTicket, new StatusInfo("error021", Notice.OK, null));
        dict.Add(Status.NotCooperation, new StatusInfo("error022", Notice.OK, null));
        dict.Add(Status.InternalServerError, new StatusInfo("", Notice.OK, null));
        // Maintenance is the only notice whose text can come from the server's Response503 instead
        // of this message id.
        dict.Add(Status.ServiceUnavailable, new StatusInfo("error015", Notice.Maintenance, null));
        dict.Add(Status.GatewayTimeout, new StatusInfo("error016", Notice.Retry, null));
        StatusInfoTable = dict;
    }


    /// <summary>
    /// Awake
    /// </summary>
    protected override void OnAwake()
    {
    }

    /// <summary>
    /// 状態リセットの前の処理を行う。
    /// </summary>
    protected override void OnReset()
    {

    }

    /// <summary>
    /// 通信の更新処理の後の処理を行う。
    /// </summary>
    protected override void OnParamInitialize()
    {
    }

	/// <summary>
	/// Process on error start
	/// </summary>
	/// <param name="req">Request num.</param>
	protected override void OnErrorBegin(sysNetworkElement req)
	{
        // A negative code becomes 500 so that the cast and the table lookup see a known status.
        // For example, -1 becomes 500, which has an empty message id and shows the generic
        // error000 text in an OK dialog.
        if (req.StatusCode < 0)
        {
            req.StatusCode = (int)Status.InternalServerError;
        }
        Status status = (Status)req.StatusCode;

        StatusInfo ejection = null;
        // For 451 the host names come from the parsed Response451 that appNetworkElement stored
        // when it parsed the body. If either name is missing or empty, execution falls through to
        // the normal dialog with Notice.Host.
        if (status == Status.ChangeHost)
        {
            // バージョンによっては、urlが変わっている可能性があるので、
            // 特例的に451の時だけは、responseのurl情報を使う
            Response451 resp = ((appNetworkElement)req).GetResponse<Response451>();
            if (resp != null)
            {
                string api = resp.app_review_host;
                string storage = resp.app_resource_host;
                if (!string.IsNullOrEmpty(api) && !string.IsNullOrEmpty(storage))
                {
                    // The API host loses one trailing '/'. The storage host gains '/' if it lacks
                    // one and then "Resources/", so both "host" and "host/" become
                    // "host/Resources/".
                    if (api[api.Length - 1] == '/')
                    {
                        api = api.Remove(api.Length - 1);
                    }
                    if (storage[storage.Length - 1] != '/') 
                    {
                        storage += "/";
                    }
                    storage += "Resources/";
                    appNetwork.ChangeServerUrlApi(api);
                    appNetwork.ChangeServerUrlStorage(storage);
                    // The request is cancelled rather than failed, so no dialog or Error_End
                    // handling follows. Requests created after the Title reload use the new URLs.
                    req.StateCancel();
                    ManagerBase.current.LoadLevelAsync("Title");
                    return;
                }
            }
        }

		// The dialog is parented under the object tagged MainAnchor. If the prefab fails to load,
		// no dialog is shown and nothing here sets Error_End.
		GameObject prefab = OP13Util.InstantiateUIObject( Resources.Load("FilesBuiltin/Prefabs/UI/Panel_SystemWindow") );
		if(prefab!=null){
			prefab.transform.parent = GameObject.FindGameObjectWithTag("MainAnchor").transform;
			prefab.transform.localPosition = new Vector3(0.0f,0.0f,-500.0f);
			prefab.transform.localScale = Vector3.one;

            appSystemWindow.instance.Disable();

            if (StatusInfoTable.ContainsKey(status))
            {
                ejection = StatusInfoTable[status];
            }

            // When local messages are not loaded, the raw "ERROR" title and ResultError are shown,
            // for example "Not Found(404)" as built in OnParseResponse. When they are loaded, the
            // error000 text is used unless the table entry names its own message id.
            string title = "ERROR";
            string message = req.ResultError;
            if (appLocalMessageParam.isValid)
            {
                title = appLocalMessageParam.GetErrorTitle("error000");
                message = appLocalMessageParam.GetErrorDesc("error000");
                if (ejection != null && !string.IsNullOrEmpty(ejection.message_id))
                {
                    title = appLocalMessageParam.GetErrorTitle(ejection.message_id);
                    message = appLocalMessageParam.GetErrorDesc(ejection.message_id);
                }
            }

            // Statuses missing from the table default to an OK dialog.
            Notice notice = Notice.OK;
            if (ejection != null)
            {
                notice = ejection.notice;
            }

            switch (notice)
            {
                case Notice.OK:
                    // OK only dismisses the dialog, with an empty callback.
                    ShowNoticeOk(req, title, message, (() => { }));
                    break;
                case Notice.Retry:
                    ShowNoticeRetry(req, title, message);
                    break;
                case Notice.Quit:
                    // Quit closes the application once the player dismisses the dialog.
                    ShowNoticeOk(req, title, message, (() => { Application.Quit(); }));
                    break;
                case Notice.Host:
                    // Host shows the dialog with no follow-up action.
                    ShowNoticeOk(req, title, message, null);
                    break;
                case Notice.Store:
                    // The default store URL is used only when no Response452 was parsed. If one
                    // was parsed, its store_url replaces the default unconditionally.
                    string storeUrl = "https://play.google.com/store/apps/";
                    Response452 resp452 = ((appNetworkElement)req).GetResponse<Response452>();
                    if (resp452 != null)
                    {
                        storeUrl = resp452.store_url;
                    }
                    // The closure captures storeUrl, loads the Title scene, and then opens the
                    // store page.
                    ShowNoticeOk(req, title, message, (() => { 
                        ManagerBase.current.LoadLevelAsync("Title");
                        Application.OpenURL(storeUrl); 
                    }));
                    break;
                case Notice.Title:
                    // Title routes through OnErrorReturnTitle, which may reset player identity
                    // before loading Title.
                    ShowNoticeOk(req, title, message, (() => { OnErrorReturnTitle((appNetworkElement)req); }));
                    break;
                case Notice.Maintenance:
                    // Maintenance uses a separate window that can take its text from the 503
                    // payload.
                    ShowNoticeMaintenance(req, title, message, (() => { ManagerBase.current.LoadLevelAsync("Title"); }));
                    break;
                default:
                    ShowNoticeOk(req, title, message, null);
                    break;
            }
		}
    }

    /// <summary>
    /// エラー中の処理
    /// </summary>
    protected override bool OnErrorMain(sysNetworkElement req)
    {
        return false;
    }

    /// <summary>
    /// エラー終了時の処理
    /// </summary>
    protected override void OnErrorEnd(sysNetworkElement req)
    {
    }



    /// <summary>
    /// 通信ユーティリティの共通エラー情報チェック
    /// </summary>
    protected override bool OnCheckError(sysNetworkElement req)
    {
        return false;
    }

    /// <summary>
    /// エラー時にタイトルに戻る
    /// </summary>
    private static void OnErrorReturnTitle(appNetworkElement req)
    {
        // プレイヤー情報が変なのでUUID再発行
        if (req.StatusCode == (int)Status.RequiredPlayerInfo)
        {
            // Without the player prefs instance, both the UUID reset and the FB logout are
            // skipped.
            if (OP13PlayerPrefs.Instance != null)
            {
                OP13PlayerPrefs.Instance.ResetUUID();
                // facebookはログアウトさせる
                if (FB.IsLoggedIn)
                {
                    FB.Logout();
                    if (FaceBookData.instance != null)
                    {
                        FaceBookData.instance.Reset();
                    }
                }
            }
        }
        ManagerBase.current.LoadLevelAsync("Title");
    }

    /// <summary>
    /// Guid.Empty means no indicator is on screen. Any other value is the handle from
    /// NowLoading.Create, needed to release that indicator.
    /// </summary>
    private System.Guid mIndicator = System.Guid.Empty;

    /// <summary>
    /// Creates the indicator only when none exists and releases it only when one does, so calling
    /// this every frame opens or closes it exactly once per change.
    /// </summary>
    void DisplayIndicator(bool sw)
    {
        if (sw && mIndicator == System.Guid.Empty)
        {
            mIndicator = NowLoading.Create(NowLoading.Type.Connecting);
        }
        else if (!sw && mIndicator != System.Guid.Empty)
        {
            NowLoading.Release(mIndicator);
            mIndicator = System.Guid.Empty;
        }
    }

    /// <summary>
    /// 更新.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        // The indicator stays visible while any connect request is queued, and it is released on
        // the first frame the list is empty.
        DisplayIndicator(m_ConnectRequestList.Count != 0);
    }

    /// <summary>
    /// Opens the "check" window. Cleanup, setting Error_End and running actClosed all happen in the
    /// closed handler, in that order. The back event only deactivates the window. If Activate
    /// returns null, nothing is shown and nothing here sets Error_End.
    /// </summary>
    void ShowNoticeOk(sysNetworkElement req, string title, string message, Action actClosed)
    {
        NGUIWindowBase window = appSystemWindow.instance.Activate("check");
		if(window!=null){
            string btn_ok = "OK";
            if (appLocalMessageParam.isValid)
            {
                // The OK button label is localized only when local messages are loaded. Otherwise
                // it stays "OK".
                btn_ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
            }
			window.valueList.SetField( "title" , title );
			window.valueList.SetField( "text" , message );
			window.valueList.SetField( "btn_ok" , btn_ok);
			window.AddEvent( NGUIBase.NGUIWindowBase.EVENT_CLOSED, delegate(NGUIBase.NGUIWindowBase.EventDesc desc){
                appSystemWindow.Destroy();
                m_UpdateState = UpdateState.Error_End;
                if (actClosed != null)
                    actClosed();
            });
			window.AddEvent( NGUIBase.NGUIWindowBase.EVENT_BACK, delegate(NGUIBase.NGUIWindowBase.EventDesc desc){
                appSystemWindow.instance.Disactivate();
            });
		}
	}

    /// <summary>
    /// Opens the "retry" window and uses its "button" field to remember the player's choice: 0
    /// means retry, 1 means back to title. The closed handler reads that field, loads Title only
    /// for 1, and in both cases destroys the window and sets Error_End.
    /// </summary>
    void ShowNoticeRetry(sysNetworkElement req, string title, string message)
    {
        NGUIWindowBase window = appSystemWindow.instance.Activate("retry");
        if (window != null)
        {
            string btn_retry = "RETRY";
            string btn_back = "TO TITLE";
            if (appLocalMessageParam.isValid)
            {
                btn_retry = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "retry");
                btn_back = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "title");
            }
            // The field starts at 0, so a close that follows neither the retry nor the back event
            // is treated as a retry.
            window.valueList.AddField("button", /*int*/0);
            window.valueList.SetField("title", title);
            window.valueList.SetField("text", message);
            window.valueList.SetField("btn_retry", btn_retry);
            window.valueList.SetField("btn_back", btn_back);
            window.AddEvent(NGUIBase.NGUIWindowBase.EVENT_CLOSED, delegate(NGUIBase.NGUIWindowBase.EventDesc desc){
                // The window is captured by the closure, so the value read here is whatever the
                // retry or back handler last wrote.
                int button = window.valueList.GetFieldInt("button");
                if (button == 0)
                {
                    //Retry
                    AudioController.Play("se00");
                }
                else
                {
                    //To Title
                    AudioController.Play("se00");
                    ManagerBase.current.LoadLevelAsync("Title");
                }
                appSystemWindow.Destroy();
                m_UpdateState = UpdateState.Error_End;
            });
            window.AddEvent(NGUIBase.NGUIWindowBase.EVENT_RETRY, delegate(NGUIBase.NGUIWindowBase.EventDesc desc)
            {
                window.valueList.SetField("button", /*int*/0);
                appSystemWindow.instance.Disactivate();
                // The choice is recorded and the window deactivated before the request is put back
                // into its retry state.
                req.StateRetry();
            });
            window.AddEvent(NGUIBase.NGUIWindowBase.EVENT_BACK, delegate(NGUIBase.NGUIWindowBase.EventDesc desc)
            {
                // Choosing back only marks the choice. The Title load happens later, in the closed
                // handler.
                window.valueList.SetField("button", /*int*/1);
                appSystemWindow.instance.Disactivate();
            });
        }
    }

    /// <summary>
    /// The title and message passed in are used as a fallback. With a Response503 that has a
    /// message_id, they are replaced by localized text from the ERROR category, and an empty lookup
    /// keeps the old value. With a Response503 that has no message_id, the server's title and body
    /// are used as they are. Without any Response503, the text from OnErrorBegin is shown
    /// unchanged.
    /// </summary>
    void ShowNoticeMaintenance(sysNetworkElement req, string title, string message, Action actClosed)
    {
        Response503 resp = ((appNetworkElement)req).GetResponse<Response503>();
        if (resp != null)
        {
            if (!string.IsNullOrEmpty(resp.message_id))
            {
                // 503（システムエラー）のメッセージをローカルメッセージから取得
                if (appLocalMessageParam.isValid)
                {
                    string _title = appLocalMessageParam.GetString(appLocalMessageParam.Category.ERROR, "System",
                        resp.message_id, "title");
                    string _message = appLocalMessageParam.GetString(appLocalMessageParam.Category.ERROR, "System",
                        resp.message_id, "desc");

                    if (!string.IsNullOrEmpty(_title))
                    {
                        title = _title;
                    }

                    if (!string.IsNullOrEmpty(_message))
                    {
                        message = _message;
                    }
                }

                // Both placeholders must be present for either to be replaced. For example, "from
                // <time1> to <time2>" gets op_date and ed_date, converted to local time and
                // formatted. A message with only "<time1>" is left untouched.
                int idx1 = message.IndexOf("<time1>");
                int idx2 = message.IndexOf("<time2>");
                if (idx1 != -1 && idx2 != -1)
                {
                    DateTime start = Utilitys.ConvertLocaleDateTime(resp.op_date);
                    string date1 = Utilitys.GetLocaleDateTimeFormat(start);
                    message = message.Replace("<time1>", date1);

                    DateTime end = Utilitys.ConvertLocaleDateTime(resp.ed_date);
                    string date2 = Utilitys.GetLocaleDateTimeFormat(end);
                    message = message.Replace("<time2>", date2);
                }
            }
            else
            {
                // 503時に流れてきている場合は取得済み
                title = resp.title;
                message = resp.body;
            }
        }
        // The closed handler destroys the window, sets Error_End and then runs actClosed, which
        // OnErrorBegin uses to load Title.
        NGUIWindowBase window = appSystemWindow.instance.Activate("infomation");
        if (window != null)
        {
            string btn_ok = "OK";
            if (appLocalMessageParam.isValid)
            {
                btn_ok = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
            }
            window.valueList.SetField("title", title);
            window.valueList.SetField("text", message);
            window.valueList.SetField("btn_ok", btn_ok);
            window.AddEvent(NGUIBase.NGUIWindowBase.EVENT_CLOSED, delegate(NGUIBase.NGUIWindowBase.EventDesc desc)
            {
                appSystemWindow.Destroy();
                m_UpdateState = UpdateState.Error_End;
                if (actClosed != null)
                    actClosed();
            });
            window.AddEvent(NGUIBase.NGUIWindowBase.EVENT_BACK, delegate(NGUIBase.NGUIWindowBase.EventDesc desc)
            {
                appSystemWindow.instance.Disactivate();
            });
        }
    }

    /// <summary>
    /// HTTPステータスコード
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// These are compared with the status_code field inside the JSON body in
        /// appNetworkElement.OnParseResponse. That value becomes the element's StatusCode.
        /// </summary>
        OK = 200,
        BadRequest = 400,       //不正なリクエストです
        Forbidden = 403,        //不正なヘッダによるアクセス
        NotFound = 404,         //リソースが見つかりません
        Conflict = 409,         //資源の状態が競合している
        UnsupportedModel = 449, //対応していない機種
        SuspendedAccount = 450, //アカウントが停止中
        ChangeHost = 451,       //テストサーバにリダイレクトする際のステータスコード
        RequiredNewestVersion = 452, //バージョンが古い
        RequiredNewestRevision = 453,   //リソースバージョンが古い
        RequiredPlayerInfo = 454,    //プレイヤー情報が間違っています
        DateUpdated = 455,          //サーバ日付とクライアント日付が違う
        ContainedNgword = 456,      //NGワードが含まれている
        InvalidMigration = 457,     //不正な引き継ぎ
        Short = 463,            //リソースデータの長さが足りない
        Close = 465,            //現在は使用できない
        NoData = 466,           //データがない
        FriendLimit = 468,          //フレンド制限
        OverLimit = 469,            //制限を越える行動
        InPreparation = 470,        //開催準備中
        InvalidReceipt = 471,       //レシートが公正でない
        InvalidSignature = 472,     //レシートの正当性が確認できない
        InvalidToken = 473,         //不正なトークン
        PurchaseStateCanceled = 474,    //購入がキャンセル
        AlreadyMaxStrength = 475,       //スタミナが満タン状態
        ShopClose = 479,            //ショップが終了
        NotUpdatedManagementData = 480, //管理データ未更新
        ConflictResult = 481,           //リザルト上書き
        CanNotBuy = 482,            //購入出来ない
        CanNotBuyTicket = 483,      //チケット購入出来ない
        NotCooperation = 484,       //連携エラー
        InternalServerError = 500,    //内部サーバエラー
        ServiceUnavailable = 503,   //サービスが提供できない
        GatewayTimeout = 504,   //ゲートウェイタイムアウト
    }

    /// <summary>
    /// StatusInfoTable never uses None, and any value without a case in OnErrorBegin's switch falls
    /// to its default OK dialog with no action.
    /// </summary>
    public enum Notice
    {
        None,
        OK,
        Retry,
        Quit,
        Host,
        Store,
        Title,
        Maintenance,
    }

    /// <summary>
    /// The fields are named with underscores because OnParseResponse rewrites the hyphenated keys
    /// in the body to these names before mapping.
    /// </summary>
    public class ResponseCommon
    {
        public int status_code;
        public string reason_phrase;
        public long X_Request_Id;       // 現在のリクエストID
        public DateTime X_Server_Date;  // サーバ日付
    };

    //400
    public class Response400
    {
        public string error_message;
    }

    //451
    public class Response451
    {
        public string app_review_host;
        public string app_resource_host;
    }

    //452
    public class Response452
    {
        public string store_url;
    }

    //503
    public class Response503 
    {
        public string message_id;   // メッセージID
        public string title;        // タイトル
        public string body;         // 本文
        public DateTime op_date;    // 開始日時
        public DateTime ed_date;    // 終了日時
    }
}
