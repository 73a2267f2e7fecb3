/*
 * Runs HTTP requests one at a time from a queue, driving a Unity WWW download through a state
 * machine that Update advances once per frame. Callers build a sysNetworkElement, set its URL,
 * body and headers, and pass it to RequestAdd. The head of m_ConnectRequestList is normally the
 * request in flight, and it stays queued until it reaches End. Each element carries its own state
 * flags: the manager sets them on connect, success and error, and reads them back for cancel and
 * retry. Subclasses customise error handling, response checks and retries through the protected
 * virtual hooks and the element's virtual callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// システムネットワーク
/// </summary>
[AddComponentMenu("Scripts/System/Network/sysNetwork")]
public class sysNetwork : sysMonoSingleton<sysNetwork> {
    #region field

    /// <summary> 実行状態 </summary>
    protected enum UpdateState {
        /// <summary>
        /// Null, and any other value the switch does not list, falls to the default branch of
        /// Update, which resets the whole manager and empties the queue.
        /// </summary>
        Null = -1,
        Wait,
        Connecting,
        /// <summary>
        /// The three error states run OnErrorBegin once, then poll OnErrorMain each frame until it
        /// returns true, then run OnErrorEnd once.
        /// </summary>
        Error_Begin,
        Error_Main,
        Error_End,
        End,


        /// <summary>
        /// Num only counts the members; reaching the switch with it also takes the reset branch.
        /// </summary>
        Num,
    }

    /// <summary>
    /// The request in flight, normally the same object as the head of m_ConnectRequestList; it is
    /// null while idle.
    /// </summary>
    protected sysNetworkElement m_CurrentRequest;
    /// <summary>
    /// The download for m_CurrentRequest; ParamInitialize disposes it and sets it to null.
    /// </summary>
    protected WWW m_WWW;

    /// <summary>
    /// Starts as Null and becomes Wait as soon as Awake calls Reset.
    /// </summary>
    protected UpdateState m_UpdateState = UpdateState.Null;

    /// <summary>
    /// Pending requests, served first in, first out; an entry leaves only after End, on cancel,
    /// when skipped as cancelled at the head, or when Reset clears the list.
    /// </summary>
    protected List<sysNetworkElement> m_ConnectRequestList = new List<sysNetworkElement>();

    #endregion field



    #region accessor

    /// <summary>
    /// 通信中かどうか
    /// </summary>
    public bool IsConnecting {
        get {
            // True in every state but Wait, so the error states, the End frame and Null all count
            // as busy.
            return (m_UpdateState != UpdateState.Wait);
        }
    }

    public string ResultSuccess {
        get {
            string result = string.Empty;
            // Returns empty rather than null when no request is current, which is the case after
            // End has run ParamInitialize.
            if(m_CurrentRequest != null && !string.IsNullOrEmpty(m_CurrentRequest.ResultSuccess)) {
                result = m_CurrentRequest.ResultSuccess;
            }
            return result;
        }
    }

    /// <summary>
    /// リクエストを持っているか
    /// </summary>
    public bool HasRequest {
        get {
            // Counts the request in flight as well, since it stays in the list until End.
            return (m_ConnectRequestList.Count != 0);
        }
    }
    #endregion accessor



    #region mono/virtual

    /// <summary>
    /// シーンロード前に呼ばれる
    /// </summary>
    public override void OnSceneLoaded(int level) {
    }

    /// <summary>
    /// シーン遷移時に呼ばれる
    /// </summary>
    public void OnSceneChange() {
    }

    /// <summary>
    /// 破棄
    /// </summary>
    public override void OnDestroy() {
        base.OnDestroy();
    }

    /// <summary>
    /// 起動時呼び出し関数
    /// </summary>
    private void Awake() {
        // 初期化
        Reset();
        // Reset runs first, so the subclass hook sees an empty queue and the Wait state.
        OnAwake();
    }

    /// <summary>
    /// 最初のフレーム更新前に呼ばれる
    /// </summary>
    public override void Initialize() {
        base.Initialize();
    }

    /// <summary>
    /// パラメータの初期化
    /// </summary>
    private void ParamInitialize() {
        // Disposes the previous download rather than just dropping the reference.
        if(m_WWW != null) {
            m_WWW.Dispose();
            m_WWW = null;
        }

        m_CurrentRequest = null;

        OnParamInitialize();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Reset() {
        m_UpdateState = UpdateState.Wait;

        ParamInitialize();

        // Clearing the queue discards every pending request without calling OnComplete on any of
        // them.
        m_ConnectRequestList.Clear();

        OnReset();
    }

    /// <summary>
    /// 解放処理
    /// </summary>
    public override void Release() {
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected override void Update() {
        base.Update();

        // キャンセルしたらなにもかもリセット
        if(m_CurrentRequest != null && m_CurrentRequest.IsCancel) {
            // Cancellation is checked before the switch, so a current request cancelled from
            // outside is dropped on the next frame in any state, without OnComplete. The Wait
            // branch below can then start the next queued request in the same frame.
            m_CurrentRequest = null;
            
            if(m_ConnectRequestList != null && m_ConnectRequestList.Count > 0) {
                // Removes the head, relying on the cancelled current request being the first
                // entry.
                m_ConnectRequestList.RemoveAt(0);
            }

            ParamInitialize();
            m_UpdateState = UpdateState.Wait;
        }

        switch(m_UpdateState) {
            case UpdateState.Wait:
                // Cancelled requests waiting at the head are discarded here without a download
                // ever being started.
                while(m_ConnectRequestList != null && (m_ConnectRequestList.Count > 0 && m_ConnectRequestList[0].IsCancel)) {
                    m_ConnectRequestList.RemoveAt(0);
                }

                if(m_ConnectRequestList != null && m_ConnectRequestList.Count > 0) {
                    m_CurrentRequest = m_ConnectRequestList[0];
                    // Marks the element Connecting before the log lines and the WWW object are
                    // created.
                    m_CurrentRequest.StateConnect();

                    string str = m_CurrentRequest.ToString();
                    // The request description is split into several log lines, and only the first
                    // one carries the header text.
                    string[] strs = sysHelper.ResizeForLogTextArray(str);
                    for(int i = 0; i < strs.Length; i++) {
                        if(i == 0) {
                            Debug.Log("sysNetwork Log : 通信開始\n" + strs[i]);
                        } else {
                            Debug.Log(strs[i]);
                        }
                    }

                    // A retried request re-enters here and gets a fresh WWW built from the same
                    // URL, body and headers.
                    m_WWW = new WWW(m_CurrentRequest.URL, m_CurrentRequest.PostBytes, m_CurrentRequest.Headers);
                    m_UpdateState = UpdateState.Connecting;
                }
                break;
            case UpdateState.Connecting:

                // A missing request moves to Null here, and the next frame's default branch turns
                // that into a full Reset.
                if(m_CurrentRequest == null) {
                    m_UpdateState = UpdateState.Null;
                    break;
                }

                // Polled every frame; nothing happens until the download reports isDone.
                if(m_WWW != null && m_WWW.isDone) {
                    // A non-empty error string from WWW alone selects the transport failure
                    // branch.
                    m_CurrentRequest.ResultError = m_WWW.error;
                    if(!string.IsNullOrEmpty(m_CurrentRequest.ResultError)) {

                        // 通信エラー
                        Debug.LogError("sysNetwork Error : 通信エラー\nerror:" + m_CurrentRequest.ResultError);

                        m_CurrentRequest.StateError();
                        m_UpdateState = UpdateState.Error_Begin;
                    } else {

                        // 通信成功
                        m_CurrentRequest.ResultSuccess = m_WWW.text;
                        m_CurrentRequest.ResultBytes = m_WWW.bytes;

                        // レスポンスのパースに失敗したらエラー
                        if(OnCheckError(m_CurrentRequest) || !m_CurrentRequest.OnParseResponse()) {
                            // 通信エラー
                            Debug.LogError("sysNetwork Error : 通信エラー\nerror:" + m_CurrentRequest.ResultSuccess);

                            m_CurrentRequest.StateError();
                            m_UpdateState = UpdateState.Error_Begin;
                        } else {
                            // When a parse callback has cancelled the request, End is set here. On
                            // the next frame, though, the cancel check at the top of Update
                            // removes the request first, so OnComplete is not called for it.
                            if(m_CurrentRequest.IsCancel == true) {
                                // キャンセルされたら中断
                                m_UpdateState = UpdateState.End;
                            } else {

                                // 通信終了
                                string str = m_CurrentRequest.ResultSuccess;
                                string[] strs = sysHelper.ResizeForLogTextArray(str);
                                for(int i = 0; i < strs.Length; i++) {
                                    if(i == 0) {
                                        Debug.Log("sysNetwork Log : 通信成功\nresult:" + strs[i]);
                                    } else {
                                        Debug.Log(strs[i]);
                                    }
                                }

                                // Success is recorded before the branch, so both the chained path
                                // and the End path see IsSuccess.
                                m_CurrentRequest.StateSuccess();
                                // Chaining: the finished element gets OnComplete now, and its
                                // NextRequest takes its place in the queue and starts downloading
                                // while the state stays Connecting.
                                if(m_CurrentRequest.NextRequest != null) {
                                    // リクエストを続けて通信開始
                                    m_CurrentRequest.OnComplete();
                                    int index = m_ConnectRequestList.IndexOf(m_CurrentRequest);
                                    m_CurrentRequest = m_CurrentRequest.NextRequest;
                                    // IndexOf gives -1 when the element is no longer queued; the
                                    // follow-up then runs without a queue slot.
                                    if(index >= 0) {
                                        m_ConnectRequestList[index] = m_CurrentRequest;
                                    }

                                    Debug.Log("sysNetwork Log : 連続通信開始\n" + m_CurrentRequest.ToString());

                                    // Replacing m_WWW starts the follow-up download, and the next
                                    // frame polls it in this same Connecting branch.
                                    m_WWW = new WWW(m_CurrentRequest.URL, m_CurrentRequest.PostBytes, m_CurrentRequest.Headers);
                                } else {

                                    // 通信終了
                                    m_UpdateState = UpdateState.End;
                                }
                            }
                        }
                    }
                }
                break;
            case UpdateState.Error_Begin:
                // OnErrorBegin runs once per error, on the frame after the failure was detected.
                OnErrorBegin(m_CurrentRequest);
                m_UpdateState = UpdateState.Error_Main;
                break;
            case UpdateState.Error_Main:
                // OnErrorMain is called every frame until it returns true, so a subclass can keep
                // the manager in this state for as long as it needs.
                if(OnErrorMain(m_CurrentRequest)) {
                    m_UpdateState = UpdateState.Error_End;
                }
                break;
            case UpdateState.Error_End:
                OnErrorEnd(m_CurrentRequest);
                // The element is still in Error unless a hook or callback has called StateRetry;
                // only then does it go back to Wait instead of End.
                if(m_CurrentRequest.IsRetry) {
                    // リトライの場合は終了せず、そのまま開始状態へ移行
                    m_UpdateState = UpdateState.Wait;
                    // OnRetry clears the old results. The request is still at the head of the
                    // queue, so the Wait branch restarts it on the next frame.
                    m_CurrentRequest.OnRetry();
                } else {
                    m_UpdateState = UpdateState.End;
                }
                break;
            case UpdateState.End:
                // OnComplete runs here for successful requests without a follow-up and for errors
                // that are not retried.
                m_CurrentRequest.OnComplete();
                // Removes by reference, so the element is dropped wherever it sits in the list.
                m_ConnectRequestList.Remove(m_CurrentRequest);
                ParamInitialize();
                m_UpdateState = UpdateState.Wait;
                break;


            default:
                // Reached from Null or Num: Reset disposes the download, clears the queue and
                // returns to Wait.
                Reset();
                m_UpdateState = UpdateState.Wait;
                break;
        }
    }

    #endregion mono/virtual






    #region public

    /// <summary>
    /// リクエスト追加
    /// </summary>
    public void RequestAdd(sysNetworkElement request) {
        // Null requests are ignored and never queued.
        if(request == null) {
            return;
        }

        m_ConnectRequestList.Add(request);

        // When the manager is idle, the request starts at once instead of waiting for the next
        // Update; otherwise it waits its turn in the queue.
        if(!this.IsConnecting) {
            if(m_ConnectRequestList != null && m_ConnectRequestList.Count > 0) {
                // Takes the head of the queue, which after a retry is the retried request rather
                // than the one just added.
                m_CurrentRequest = m_ConnectRequestList[0];

                Debug.Log("sysNetwork Log : 通信開始\n" + m_CurrentRequest.ToString());

                // Starts the download directly; the element's own state is not switched to
                // Connecting on this path.
                m_WWW = new WWW(m_CurrentRequest.URL, m_CurrentRequest.PostBytes, m_CurrentRequest.Headers);
                m_UpdateState = UpdateState.Connecting;
            }
        }
    }

    #endregion public






    #region virtual

    /// <summary>
    /// Empty hooks for subclasses, called at the end of Awake, Reset and ParamInitialize
    /// respectively.
    /// </summary>
    protected virtual void OnAwake() { }
    protected virtual void OnReset() { }
    protected virtual void OnParamInitialize() { }

    /// <summary>
    /// With the default error hooks, OnErrorMain returns true on its first call, so an error
    /// reaches Error_End two frames after Error_Begin.
    /// </summary>
    protected virtual void OnErrorBegin(sysNetworkElement req) { }
    protected virtual bool OnErrorMain(sysNetworkElement req) { return true; }
    protected virtual void OnErrorEnd(sysNetworkElement req) { }

    /// <summary>
    /// Returning true marks a downloaded response as an error before OnParseResponse is called; the
    /// default accepts every response.
    /// </summary>
    protected virtual bool OnCheckError(sysNetworkElement req) { return false; }

    #endregion virtual
}



/// <summary>
/// ネットワークのリクエストとレスポンスを保持する
/// </summary>
public class sysNetworkElement {
    /// <summary> 実行状態 </summary>
    public enum State {
        /// <summary>
        /// Null is set only by StateEndAll, and none of the Is properties reports it.
        /// </summary>
        Null = -1,
        Wait,
        Connecting,
        Success,
        Error,
        Cancel,
        Retry,
        End,


        Num,
    }

    #region field

    //---内部変数
    protected byte[] m_PostBytes;
    /// <summary>
    /// Null until SetParamDefault, SetParamBytes or SetHeaders assigns it; sysNetwork passes it to
    /// WWW as the request headers.
    /// </summary>
    protected Dictionary<string, string> m_Headers;

    /// <summary> 通信結果（bytes） </summary>
    public byte[] ResultBytes;

    /// <summary>
    /// A follow-up that sysNetwork starts right after this request succeeds, putting it in this
    /// request's queue slot.
    /// </summary>
    public sysNetworkElement NextRequest;

    /// <summary>
    /// Set by the State methods and read through the Is properties; the constructor starts it at
    /// Wait.
    /// </summary>
    protected State m_State;

    #endregion field



    #region accessor

    /// <summary> 通信先URL </summary>
    protected string m_URL = string.Empty;
    public string URL { get { return m_URL; } }

    /// <summary> 送信データ(ポストデータ) </summary>
    protected string m_PostData = string.Empty;
    public string PostData { get { return m_PostData; } }

    public byte[] PostBytes { get { return m_PostBytes; } }

    public Dictionary<string, string> Headers { get { return m_Headers; } }

    /// <summary> 通信結果（成功） </summary>
    public string ResultSuccess = string.Empty;

    /// <summary> 通信結果（エラー） </summary>
    public string ResultError = string.Empty;

    /// <summary> HTTP状態コード </summary>
    public int StatusCode = -1;

    public bool IsWait { get { return m_State == State.Wait; } }
    public bool IsConnecting { get { return m_State == State.Connecting; } }
    public bool IsSuccess { get { return m_State == State.Success; } }
    public bool IsError { get { return m_State == State.Error; } }
    /// <summary>
    /// sysNetwork drops a cancelled current request on its next Update, and skips a cancelled
    /// queued request once it reaches the head.
    /// </summary>
    public bool IsCancel { get { return m_State == State.Cancel; } }
    /// <summary>
    /// Read only at Error_End, so StateRetry must have been called by then for the request to run
    /// again.
    /// </summary>
    public bool IsRetry { get { return m_State == State.Retry; } }
    public bool IsEnd { get { return m_State == State.End; } }

    #endregion accessor

    #region constructor

    /// <summary>
    /// Starts with an empty URL, no body or headers, and the Wait state; SetParamDefault or
    /// SetParamBytes fills these in.
    /// </summary>
    public sysNetworkElement() {
        m_URL = string.Empty;

        m_PostData = string.Empty;
        m_PostBytes = null;
        m_Headers = null;

        ResultSuccess = string.Empty;
        ResultBytes = null;

        ResultError = string.Empty;

        StatusCode = -1;

        NextRequest = null;

        m_State = State.Wait;
    }

    #endregion constructor

    #region public

    /// <summary>
    /// 通信開始時ステート設定
    /// </summary>
    public void StateConnect() {
        m_State = State.Connecting;
    }

    /// <summary>
    /// 成功時に呼ばれるステート設定
    /// </summary>
    public void StateSuccess() {
        m_State = State.Success;
    }

    /// <summary>
    /// キャンセル時に呼ばれるステート設定
    /// </summary>
    public void StateCancel() {
        m_State = State.Cancel;
    }

    /// <summary>
    /// リトライ宣言
    /// </summary>
    public void StateRetry() {
        m_State = State.Retry;
    }

    /// <summary>
    /// 終了宣言
    /// </summary>
    public void StateEnd() {
        m_State = State.End;
    }

    /// <summary>
    /// 全通信終了宣言
    /// </summary>
    public void StateEndAll() {
        m_State = State.Null;
    }

    /// <summary>
    /// エラー時に呼ばれるステート設定
    /// </summary>
    public void StateError() {
        m_State = State.Error;
    }

    /// <summary>
    /// リクエストヘッダをセットする
    /// </summary>
    public void SetHeaders(Dictionary<string, string> headers) {
        // Replaces the whole dictionary. The SetParam methods create a new one, so headers set
        // here before them are lost.
        m_Headers = headers;
    }

    /// <summary>
    /// パラメータを設定する
    /// </summary>
    public void SetParamDefault(string url, string postData) {
        m_URL = url;

        m_PostData = postData;
        // An empty or null body leaves m_PostBytes unchanged, which is null for a fresh element.
        if(!string.IsNullOrEmpty(m_PostData)) {
            m_PostBytes = System.Text.Encoding.UTF8.GetBytes(m_PostData);
        }
        // A new dictionary holding only the JSON Content-Type replaces any headers set earlier.
        m_Headers = new Dictionary<string, string>();
        m_Headers.Add("Content-Type", "application/json; charset=utf-8");
    }

    /// <summary>
    /// パラメータを設定する
    /// </summary>
    public void SetParamBytes(string url, byte[] postBytes) {
        m_URL = url;

        // The array is stored as given and m_PostData is left as it was, so ToString still prints
        // an earlier text body if one was set.
        m_PostBytes = postBytes;
        m_Headers = new Dictionary<string, string>();
        m_Headers.Add("Content-Type", "application/octet-stream; charset=utf-8");
    }

    /// <summary>
    /// [virtual]
    /// リトライの直前に呼ばれる
    /// </summary>
    public virtual void OnRetry() {
        // Clears the previous attempt's results back to the constructor's defaults; URL, body and
        // headers are kept for the new attempt.
        StatusCode = -1;
        ResultBytes = null;
        ResultError = string.Empty;
        ResultSuccess = string.Empty;
    }

    /// <summary>
    /// [virtual]
    /// 通信結果を受け取った直後に呼ばれる
    /// </summary>
    public virtual bool OnParseResponse() {
        // Returning false makes sysNetwork treat the downloaded response as an error; the default
        // accepts everything.
        return true;
    }

    /// <summary>
    /// [virtual]
    /// 通信終了後に呼ばれる
    /// </summary>
    public virtual void OnComplete() {
    }

    /// <summary>
    /// The text body is preferred over raw bytes. Bytes print as two-digit hex with a line break
    /// before every 25th byte, so 30 bytes give rows of 25 and 5.
    /// </summary>
    public override string ToString() {
        string str = string.Empty;
        str += "url:" + m_URL + "\n";
        if(!string.IsNullOrEmpty(m_PostData)) {
            str += "postData:" + m_PostData + "\n";
        } else if(m_PostBytes != null) {
            string postBytes = string.Empty;
            for(int i = 0; i < m_PostBytes.Length; i++) {
                if((i % 25) == 0) {
                    postBytes += "\n";
                }
                postBytes += m_PostBytes[i].ToString("X2") + " ";
            }
            str += "postBytes:" + postBytes + "\n";
        }
        if(m_Headers != null) {
            foreach(string value in m_Headers.Keys) {
                str += "headers[" + value + "]:" + m_Headers[value] + "\n";
            }
        }

        return str;
    }

    #endregion public
}
