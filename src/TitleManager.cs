/*
 * Drives the title scene through a chain of named states: a short wait, preload tasks, a server
 * call for external SDK flags, Facebook setup, a management call that fills AdList, level and user
 * data loading, settling any stored unsettled purchase, then opening the first view and running
 * the main state. Each state requests the next one from a task completion callback, a network
 * success delegate or a per-frame poll, so these requests fix the order. RequestNextLevel moves to
 * end, which loads Home or Game. RequestDownloadAll detours through downloadAll and then restarts
 * at preload. A static GUID tracks the single loading overlay shared by the static create and
 * release helpers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using System;
using System.Text;
using System.IO;

public class TitleManager : ManagerBase
{
    #region singleton
    /// <summary>
	/// instance
	/// </summary>
    private static TitleManager mInstance = null;

    /// <summary>
    /// instance accessor
    /// </summary>
    public static TitleManager Instance { get { return mInstance; } }
    #endregion

    #region Properties
    /// <summary>
	/// load status
	/// </summary>
    public bool IsLoading
    {
        get
        {
            // Compares the current state name of m_State with a fixed string, so each of these
            // properties is true only while that exact state is current.
            return m_State.GetCurrentStateName() == "load";
        }
    }

    /// <summary>
	/// download status
	/// </summary>
    public bool IsDownloading
    {
        get
        {
            return m_State.GetCurrentStateName() == "download";
        }
    }

    /// <summary>
    /// download all status
    /// </summary>
    public bool IsDownloadingAll
    {
        get
        {
            return m_State.GetCurrentStateName() == "downloadAll";
        }
    }


    public bool IsShowLinkAppliInput = false;

    /// <summary>
    /// Hidden in AwakeImpl and shown again when the start state begins, so it appears only after
    /// loading; it may be left unassigned.
    /// </summary>
    public UITexture TitleBg;

    /// <summary>
    /// NowLoading GUID
    /// </summary>
    private static System.Guid m_LoadingGUID = System.Guid.Empty;

    //--------------------------------------------------
    // m_LoadingGUIDの静的なメソッド。
    //--------------------------------------------------
    public static void CreateLoadingUI()
    {
        // Guid.Empty means no overlay exists, so repeated calls create at most one overlay until
        // ReleaseLoadingUI clears the field.
        if (m_LoadingGUID == System.Guid.Empty)
        {
            m_LoadingGUID = NowLoading.Create(NowLoading.Type.Loading);
        }
    }

    public static void ReleaseLoadingUI()
    {
        if (m_LoadingGUID != System.Guid.Empty)
        {
            // Resetting to Empty lets a later CreateLoadingUI make a new overlay and turns a
            // second release into a no-op.
            NowLoading.Release(m_LoadingGUID);
            m_LoadingGUID = System.Guid.Empty;
        }
    }

    /// <summary>
    /// Starts empty and is replaced wholesale by ad_list when the management call succeeds with a
    /// non-null response.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, appNetElm_Management.Ad> AdList = new System.Collections.Generic.Dictionary<string, appNetElm_Management.Ad>();

    /// <summary>
    /// back button ignored view names
    /// </summary>
    private string[] NotBackView = { "dummy", "language", "freemium", "rule", "facebook" };

    private string byte2str (byte[] bytes)
    {
        bytes = (byte[])bytes.Clone();
        for (var i = 0; i < bytes.Length; i++) {
            bytes [i] = (byte)~bytes [i];
        }
  
        return Encoding.UTF8.GetString (bytes);
    }
    #endregion

    #region MonoBehaviour messages
    protected override void AwakeImpl()
    {
        // 画面の向きを初期化
        Screen.orientation = ScreenOrientation.AutoRotation;
        // Auto-rotation is allowed only between the two landscape orientations.
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;

        // Destroys any Stage or GameSetting instance still alive when this scene awakes, so
        // neither carries into the title flow.
        if (Stage.Instance != null) { GameObject.Destroy(Stage.Instance.gameObject); }
        if (GameSetting.Instance != null) { GameObject.Destroy(GameSetting.Instance.gameObject); }

        // Instance stays null until this assignment runs.
        mInstance = this;

        if (this.TitleBg != null)
        {
            this.TitleBg.gameObject.SetActive(false);
        }
        
        CreateLoadingUI();
        // byte2str inverts every byte of a copy of the array before decoding it as UTF-8, so
        // Consts.PAYMENT_BYTES stays as it is for the next Title load.
        string _paymentKey = byte2str(Consts.PAYMENT_BYTES);
        // The decoded string goes to the native payment plugin before the network layer and the
        // state machine start.
        NativePlugin.initPayment(_paymentKey);
        appNetwork.instance.Initialize();

        StateMachineInitialize();
    }

    /// <summary>
    /// ステートマシンの初期化処理
    /// </summary>
    private void StateMachineInitialize()
    {
        // Each state gets begin, per-frame and end callbacks, with null where a phase does
        // nothing. Wait, fbInit, start, main, end and downloadAll have a per-frame callback; the
        // rest act only on entry.
        m_State.AddState("wait", null, StateWait, null);
        m_State.AddState("preload", StatePreLoad_Begin, null, null);
        m_State.AddState("apiAppliSdk", StateAPIAppliSdk_Begin, null, null);
        m_State.AddState("fbInit", StateFBInit_Begin, StateFBInit, null);
        m_State.AddState("unsettled", StateUnsettled_Begin, null, null);
        m_State.AddState("apiManagement", StateAPIManagement_Begin, null, null);
        m_State.AddState("load", StateLoad_Begin, null, null);
        m_State.AddState("start", StateStart_Begin, StateStart, null);
        m_State.AddState("main", StateMain_Begin, StateMain_Main, StateMain_End);
        m_State.AddState("end", StateEnd_Begin, StateEnd, null);

        m_State.AddState("downloadAll", StateDownloadAll_Begin, StateDownloadAll, StateDownloadAll_End);

        // Starts in wait, and StateWait then hands over to preload.
        m_State.Reset("wait");
    }
    #endregion

    #region private methods

    /// <summary>
    /// initialize
    /// </summary>
    private void Initialize()
    {
        // ガチャ共通化
        Common.Instance.valueList.SetField("CanShowSendStamina", true);

        // There are three entry paths. A stored UUID opens the title view directly. No UUID but a
        // finished first language pick clears that mark and opens freemium. Otherwise the language
        // view opens and pushes freemium from its callback. With a UUID the loading overlay is not
        // released here but in StateEnd_Begin.
        if (OP13PlayerPrefs.Instance.HasUUID())
        {
            // 言語の選択ビューをスキップ                                                                                                                    
            viewController.ClosePush("title", new appTitleMainView("title"));
        }
        else if (!OP13PlayerPrefs.Instance.HasUUID() && OP13PlayerPrefs.Instance.IsEndLganguageFirstSet() == 1)
        {
            OP13PlayerPrefs.Instance.ResetLanguageFirstSet();
            ReleaseLoadingUI();
            viewController.ClosePush("freemium", new appFreemiumView("freemium"));
        }
        else
        {
            ReleaseLoadingUI();
            // 言語の選択ビューを追加                                                                                                                        
            viewController.ClosePush("language", new appLanguageSelectView("language", () =>
            {
                // ファーストビューを開く（タイトルを開く前にファーストビューをスタックに加える）                                                                
                viewController.ClosePush("freemium", new appFreemiumView("freemium"));
            }));
        }
    }

    /// <summary>
    /// レベルの準備
    /// </summary>
    protected IEnumerator PreparationLevel()
    {
        // Yields one frame at a time until the system lock clears, then loads built-in audio,
        // requests resources for the level named after this GameObject and waits until they
        // finish.
        while (sysResources.IsSystemLock())
        {
            yield return 0;
        }

        yield return StartCoroutine(AudioController.Instance.LoadBuiltin());

        appResources.instance.LevelRequest(this.name);
        while (appResources.instance.isLoading)
        {
            yield return 0;
        }
    }

    protected override void LoadLevelAsyncPreprocess()
    {
    }
    #endregion

    #region Public methods
    /// <summary>
    /// 次のレベルへ移行する
    /// </summary>
    public void RequestNextLevel()
    {
        // Takes effect through the state machine rather than at once; the end state's begin
        // callback then picks Home or Game.
        m_State.RequestState("end");
    }

    /// <summary>
    /// ダウンロードを行う
    /// </summary>
    public void RequestDownloadAll()
    {
        // The downloadAll state polls the download and then sends the flow back to preload.
        m_State.RequestState("downloadAll");
    }
    #endregion

    #region state
    /// <summary>
	/// wait
	/// </summary>
	private void StateWait(sysStateMachine state)
    {
        // state.time counts up within this state, and the first frame it exceeds 0.2 moves on to
        // preload.
        if (state.time > 0.2f)
        {
            m_State.RequestState("preload");
        }
    }

    /// <summary>
    /// preload 
    /// </summary>
    private void StatePreLoad_Begin(sysStateMachine state)
    {
        // Preparation runs as a task, and the completion callback advances to the SDK flag request
        // once the queued tasks finish.
        m_Task.Add(Preparation());

        m_Task.CompleteCallback((prop) =>
        {
            m_State.RequestState("apiAppliSdk");
        });
    }

    private void StateAPIAppliSdk_Begin(sysStateMachine state)
    {
        appNetElm_AppliSdk api = new appNetElm_AppliSdk();

        api.OnError = delegate (appNetworkElement elm)
        {
            // Any failure of the SDK flag request reloads the Title level instead of continuing to
            // fbInit.
            ManagerBase.current.LoadLevelAsync("Title");
        };

        api.OnSuccess = delegate (appNetworkElement elm)
        {
            if( OP13PlayerPrefs.Instance != null )
            {
                // Flags are reset before the loop sets one per listed SDK: true only when
                // enable_flag is 1, so 0 or 2 stores false. The whole block is skipped if
                // OP13PlayerPrefs.Instance is null.
                OP13PlayerPrefs.Instance.ResetExternalSdkFlags();

                var res = elm.GetResponse<appNetElm_AppliSdk.Response>();
                if( res != null )
                {
                    foreach( var pair in res.appli_sdk_list )
                    {
                        OP13PlayerPrefs.Instance.SetExternalSdkFlag( pair.Value.sdk_name, pair.Value.enable_flag == 1 );
                    }
                }
            }

            if( OP13PlayerPrefs.Instance != null && OP13PlayerPrefs.Instance.IsEnabledExternalSdk( "Adjust" ) )
            {
                // Adjust starts only when the server list enabled it, using the production
                // environment and info log level.
                Adjust.appDidLaunch( Consts.ADJUST_APP_TOKEN, com.adjust.sdk.AdjustUtil.AdjustEnvironment.Production, com.adjust.sdk.AdjustUtil.LogLevel.Info, false );
            }

            m_State.RequestState("fbInit");
        };

        appNetwork.instance.RequestAdd(api);
    }

    private void StateFBInit_Begin(sysStateMachine state)
    {
        // SetEnabledSDK runs before IsEnabled is read, and init is requested only when enabled.
        // StateFBInit then waits each frame until IsBusy is false before the management call.
        sysMonoSingleton<FaceBookData>.instance.SetEnabledSDK();
        if (sysMonoSingleton<FaceBookData>.instance.IsEnabled)
        {
            sysMonoSingleton<FaceBookData>.instance.RequestInit();
        }
    }

    private void StateFBInit(sysStateMachine state)
    {
        if (!sysMonoSingleton<FaceBookData>.instance.IsBusy)
        {
            m_State.RequestState("apiManagement");
        }
    }

	private void StateAPIManagement_Begin(sysStateMachine state)
    {
        appNetElm_Management api = new appNetElm_Management();

        api.OnError = delegate (appNetworkElement elm)
        {
            ManagerBase.current.LoadLevelAsync("Title");
        };

        api.OnSuccess = delegate (appNetworkElement elm)
        {
            state.RequestState("load");

            var res = elm.GetResponse<appNetElm_Management.Response>();
            // AdList keeps its previous contents when the response is null.
            if (res != null)
            {
                this.AdList = res.ad_list;
            }
        };

        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
	/// load
	/// </summary>
	private void StateLoad_Begin(sysStateMachine state)
    {
        // User parameters, messages and the level run as three tasks, and the callback moves to
        // unsettled once the task list completes.
        m_Task.Add(PreparationParamUser());
        m_Task.Add(PreparationParamMessage());
		m_Task.Add(PreparationLevel());
		
		m_Task.CompleteCallback((prop) =>
		{
            m_State.RequestState("unsettled");
		});
    }

    /// <summary>
    /// 未課金分の消化
    /// </summary>
    /// <param name="state"></param>
    private void StateUnsettled_Begin(sysStateMachine state)
    {
        string _product_id;
        string _transactionId;
        string _receipt;
        string _signature;
        // With no stored unsettled purchase, go straight to start; every path that reaches start
        // also calls FinishMustConnect.
        if( !OP13PlayerPrefs.Instance.GetUnsettledItem( out _product_id, out _transactionId, out _receipt, out _signature ) )
        {
            state.RequestState( "start" );
            ManagerBase.FinishMustConnect();

            return;
        }

        appNetElm_ShopVerify api = new appNetElm_ShopVerify( _signature, _product_id, _transactionId, _receipt );
        api.OnError = delegate ( appNetworkElement elm )
        {
            // Statuses 471 and 472 are handled like success, clearing the receipt and the stored
            // item so it is not sent again. Any other error reloads Title and keeps the stored
            // item, so the next pass through this state resends it.
            switch( api.StatusCode )
            {
            // 支払い上限回数を超えていて特殊更新時の二重課金防止の通信にならない時は、仕方ないので、アイテムドブン持ちを許容。
            case 471:
            // 課金したユーザは指定期間内に再びリクエストを送ってきても成立しないことがある場合にこのエラーコードになる。このドブン持ちも許容。
            case 472:
                NativePlugin.resetReceiptData();
                OP13PlayerPrefs.Instance.ResetUnsettledItem();
                OP13PlayerPrefs.Instance.Save();
                state.RequestState( "start" );
                ManagerBase.FinishMustConnect();
                break;

            default:
                ManagerBase.current.LoadLevelAsync( "Title" );
                break;
            }
        };

        api.OnSuccess = delegate ( appNetworkElement elm )
        {
            // Clearing the receipt and the stored item, then saving, keeps a verified purchase
            // from being sent again on the next launch.
            NativePlugin.resetReceiptData();
            OP13PlayerPrefs.Instance.ResetUnsettledItem();
            OP13PlayerPrefs.Instance.Save();
            state.RequestState( "start" );
            ManagerBase.FinishMustConnect();
        };

        appNetwork.instance.RequestAdd( api );
    }

	private void StateStart_Begin(sysStateMachine state)
    {
        // Initialize pushes the first view, and the background is shown along with it.
        Initialize();
        if (this.TitleBg != null)
        {
            this.TitleBg.gameObject.SetActive(true);
        }
        
    }

    private void StateStart(sysStateMachine state)
    {
        // Waits until the current view layer reports it is open before entering main.
        sysViewLayer layer = viewController.GetCurrentLayer();

        if (layer != null && layer.isOpened)
        {
            state.RequestState("main");
        }
    }

	private void StateMain_Begin(sysStateMachine state)
    {
        // The check keeps bgm00 from restarting when it is already playing.
        if (!AudioController.IsPlaying("bgm00"))
        {
            AudioController.PlayMusic("bgm00");
        }
        ReleaseNowLoadingRoot();
        // Views get events only during main: this clears eventPause and StateMain_End sets it
        // again.
        viewController.eventPause = false;
    }


    private void StateMain_Main(sysStateMachine state)
    {
        CheckAndroidBackKey();
    }

    private void StateMain_End(sysStateMachine state)
    {
        viewController.eventPause = true;
    }

	private void StateEnd_Begin(sysStateMachine state)
    {
        // Home loads only when user params are valid and the first playable tutorial step is done.
        // Otherwise Game loads, for example for a fresh user without params.
        if (appUserParam.isValid && appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST))
        {
            ManagerBase.current.LoadLevelAsync("Home");
        }
        else
        {
            ManagerBase.current.LoadLevelAsync("Game");
        }

        // Releases the overlay created in AwakeImpl if Initialize has not already done so; this
        // does nothing when the GUID is already Empty.
        ReleaseLoadingUI();
    }

    private void StateEnd(sysStateMachine state)
    {

    }
    #endregion

    private void StateDownloadAll_Begin(sysStateMachine state)
    {
        // The confirm dialog stays enabled for this state only; StateDownloadAll_End disables it
        // again.
        appResources.instance.EnableConfirmDialog();
        appResources.instance.CheckDownloadListAll();
    }

    private void StateDownloadAll(sysStateMachine state)
    {
        if (appResources.instance.isDownloading) return; // ダウンロード中

        // Once downloading stops, preload runs again and repeats the SDK, Facebook, management and
        // loading steps.
        state.RequestState("preload");
    }

    private void StateDownloadAll_End(sysStateMachine state)
    {
        appResources.instance.DisableConfirmDialog();
    }

    #region back button
    protected override void CheckAndroidBackKey()
    {
        // The back key is ignored while a network request is running or Facebook is busy, and acts
        // only when the current view is in its main state.
        if (appNetwork.instance != null && appNetwork.instance.IsConnecting) return;
        if (sysMonoSingleton<FaceBookData>.instance != null && sysMonoSingleton<FaceBookData>.instance.IsBusy) return;

        sysViewLayer layer = viewController.GetCurrentLayer();

        if (layer != null && layer.GetView(layer.GetId()).isMainState && Input.GetKeyDown(KeyCode.Escape))
        {
            OnClickAndroidBackKey();
        }
    }

    protected override void OnClickAndroidBackKey()
    {
        // On title, the back key asks to quit through a yes/no popup, and views in NotBackView
        // ignore it. Any other view, or no layer at all, plays the cancel sound and pops.
        sysViewLayer layer = viewController.GetCurrentLayer();

        if (layer != null)
        {
            string id = layer.GetId();

            if (id == "title")
            {
                AudioController.Play(GameDefines.SE_OK);
                appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
                    GetUIMessageFromLocalParam("System", "base", "gameend"),
                    GetUIMessageFromLocalParam("System", "base", "no"), () => { },
                    GetUIMessageFromLocalParam("System", "base", "yes"), () =>
                    {
                        Debug.Log("アプリ終了");
                        Application.Quit();
                    });

                viewController.Push("popup", new appCommonPopupView("popup", param));
                return;
            }
            else
            {
                for (int i = 0; i < NotBackView.Length; i++)
                {
                    if (id == NotBackView[i]) return;
                }
            }
        }

        AudioController.Play(GameDefines.SE_CANCEL);
        viewController.Pop();
    }

    protected override bool OnClickBackKey()
    {
        // Returns false when the base handler took the key or a ServerDialog-tagged object exists,
        // so the quit event is sent only when no such dialog is present.
        if (base.OnClickBackKey()) return false;

        GameObject serverDialog = GameObject.FindWithTag("ServerDialog");
        if (serverDialog) return false;

        ServerDialogFSM.Instance.SendFsmEvent("CONFIRM_QUIT_APPLICATION");

        return true;
    }
    #endregion

    #region MOAD用

    private IEnumerator GetAdImageCoroutine()
    {
        // Takes the first entry of a shuffled array of the ad data as the current ad, then
        // requests its image URL.
        Common.Instance.currentAdmobData = OP13Util.Shuffle(Common.Instance.admobDataList.ToArray())[0];
        WWW www = new WWW(Convert.ToString(Common.Instance.currentAdmobData["admob_image_url"]));
        yield return www;
    }

    private void OnClickAd()
    {
        // Opens the link only when current ad data exists and holds a non-null admob_url.
        System.Object admob_link_url = null;
        if (Common.Instance.currentAdmobData != null)
        {
            admob_link_url = Common.Instance.currentAdmobData["admob_url"];
        }

        if (admob_link_url != null)
        {
            Application.OpenURL(System.Convert.ToString(admob_link_url));
        }

    }
    #endregion

    #region Cookie用
    private void SetCookieFromWebview(string hashId)
    {
        // Null or empty hash IDs are ignored, so any stored ID stays as it is.
        if (!string.IsNullOrEmpty(hashId))
        {
            OP13PlayerPrefs.Instance.SetHashID(hashId);
        }
    }
    #endregion
}
