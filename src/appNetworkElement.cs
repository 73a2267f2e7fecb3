/*
 * Represents one API request and its parsed reply, shared by the specific requests that derive
 * from it. The constructor fixes the URL from appNetwork.UrlApi plus ApiName, and SetParamDefault,
 * SetParamLitJsonWrapper or SetParamBytes fill in the body bytes and rebuild the full header set.
 * When the reply arrives, OnParseResponse maps the JSON body into ResponseCommon and, for some
 * status codes, a second typed payload; both are kept in m_Responses for GetResponse, which
 * appNetwork's error handling reads. It also sets StatusCode and ResultError and copies the server
 * date and request id into static fields shared by every request. OnComplete then calls exactly
 * one of OnCancel, OnError or OnSuccess.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using LitJson;


/// <summary>
/// アプリケーション用の通信要素クラス
/// </summary>
public class appNetworkElement : sysNetworkElement
{
    /// <summary>
    /// サーバに送るURL
    /// </summary>
    protected virtual string BaseUrl { get { return appNetwork.UrlApi; } }

    /// <summary>
    /// 各章サーバへのパスが書かれたAPI名
    /// </summary>
    protected virtual string ApiName { get { return string.Empty; }}

    /// <summary>
    /// 不明なレスポンスの時に入る値
    /// </summary>
    public static readonly string UNKNOWN_RESPONSE = "ERROR: Unknown response";
    /// <summary>
    /// These statics are shared by all requests and updated from every parsed reply. X_Request_Id
    /// is sent back in the X-Request-Id header of requests whose headers are built later.
    /// </summary>
    protected static DateTime X_Server_Date = DateTime.MinValue;
    protected static long X_Request_Id = 0;

    public static DateTime LatestServerDate { get { return X_Server_Date; } }

    public Action<appNetworkElement> OnCancel;
    public Action<appNetworkElement> OnSuccess;
    public Action<appNetworkElement> OnError;

    /// <summary>
    /// The list is ordered with ResponseCommon first, followed by any status-specific payload.
    /// OnRetry clears it.
    /// </summary>
    protected List<System.Object> m_Responses = new List<System.Object>();

    public appNetworkElement()
    {
        // The virtual properties run before a subclass constructor body, so overrides must not
        // depend on state set there. The URL is fixed here, which means later URL changes do not
        // affect this request.
        m_URL = BaseUrl + ApiName;
    }

    /// <summary>
    /// post param stringをセットする
    /// Json仕様は考慮しない生の状態でセットする
    /// </summary>
    /// <param name="postData">post data json string</param>
    public void SetParamDefault(string postData)
    {
        // For null or empty data, m_PostBytes keeps its previous value, and that value is passed
        // on to SetParamBytes.
        m_PostData = postData;
        if( !string.IsNullOrEmpty(m_PostData) ){
            m_PostBytes = System.Text.Encoding.UTF8.GetBytes( m_PostData );
        }
        SetParamBytes(m_PostBytes);
    }

    /// <summary>
    /// post param bytesをセットする
    /// バイナリデータやOpenBoxをパースした形でセットする
    /// </summary>
    /// <param name="postBytes">post byte array data</param>
    public void SetParamBytes(byte[] postBytes)
    {
        // Every call builds a new header dictionary, so Content-Length always matches the bytes
        // given here. Null bytes give "0".
        m_PostBytes = postBytes;
        string version = Utilitys.GetBundleVersion();
        // Without player prefs, the resource date header is DateTime.MinValue formatted as
        // "0001-01-01 00:00:00", and the language is empty.
        string resource = DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss");
        // This is the id from the most recently parsed reply, or 0 before any reply has carried a
        // positive id.
        long req = X_Request_Id;
        string language = "";
        int cheat_data = 0;
        if (OP13PlayerPrefs.Instance != null)
        {
            resource = OP13PlayerPrefs.Instance.GetResourceUpdateDate();
            language = sysLanguage.GetKey(OP13PlayerPrefs.Instance.GetLanguage());

            if (OP13PlayerPrefs.Instance.IsExceptDevice)
            {
                // Bit 0 is set by IsExceptDevice and bit 1 by IsMemoryTampered. With both set,
                // cheat_data is 3 and the header is "00000011".
                cheat_data |= /*0x01*/1 << 0;
            }
            if (OP13PlayerPrefs.Instance.IsMemoryTampered)
            {
                cheat_data |= /*0x02*/1 << 1;
            }
        }

        m_Headers = new Dictionary<string, string>();
        m_Headers.Add("X-App-Version", version);
        m_Headers.Add("X-Resource-Date", resource);
        m_Headers.Add("X-Platform", Utilitys.GetPlatform());
        m_Headers.Add("X-Platform-Version", Utilitys.GetPlatformVersion());
        m_Headers.Add("X-Platform_User_Id", Utilitys.GetPlatformUserID());
        m_Headers.Add("X-Model", Utilitys.GetDeviceModel());
        m_Headers.Add("X-Uuid", Utilitys.GetUUID());
        m_Headers.Add("X-Request-Id", req.ToString());
        m_Headers.Add("X-Language-Id", language);
        m_Headers.Add("X-Backup-Id", Utilitys.GetBackupID());
        m_Headers.Add("X-Cheat-Status", System.Convert.ToString(cheat_data, 2).PadLeft(8, '0'));
        m_Headers.Add("X-Local-Flag", "GL");
        m_Headers.Add("Content-Type", "application/json");
        m_Headers.Add("Content-Length", (m_PostBytes == null ? /*"0"*/"0" : m_PostBytes.Length.ToString()));
    }

    /// <summary>
    /// post param stringをセットする
    /// </summary>
    /// <param name="postData">post data string</param>
    public void SetParamLitJsonWrapper(string postData)
    {
        // A null argument becomes empty. The string is nested under a "post" field inside a "root"
        // object, and the result goes through SetParamDefault.
        if (postData == null)
        {
            postData = string.Empty;
        }

        LitJsonWrapper lj_root = new LitJsonWrapper();
        LitJsonWrapper lj_post = new LitJsonWrapper();
        lj_post.AddField("post", postData);
        lj_root.AddField("root", lj_post);

        this.SetParamDefault( lj_root.ToString() );
    }

    /// <summary>
    /// Returns the first stored object of type T, or default(T) (null for these classes) when none
    /// was parsed. Callers such as OnErrorBegin check for null.
    /// </summary>
    public T GetResponse<T>()
    {
        foreach (var r in m_Responses)
        {
            if (r is T)
            {
                return (T)r;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Any mapping failure yields default(T) instead of throwing.
    /// </summary>
    public T ParseResponse<T>(string json)
    {
        T ret = default(T);
        try
        {
            ret = JsonMapper.ToObject<T>(json);
        }
        catch (Exception)
        {
            ret = default(T);
        }
        return ret;
    }

    /// <summary>
    /// A null object or a failed serialization both return an empty string.
    /// </summary>
    protected string ToJson<T>(T obj)
    {
        string json = string.Empty;
        if( obj != null ){
            try{
                json = JsonMapper.ToJson( obj );
            }
            catch(Exception){
            }
        }
        return json;
    }

    public override void OnRetry()
    {
        base.OnRetry();
        // Without clearing, GetResponse could return a payload from the previous attempt, because
        // it returns the first match.
        m_Responses.Clear();
    }

    /// <summary>
    /// レスポンスのパース
    /// レスポンス取得後の処理
    /// </summary>
    public override bool OnParseResponse()
    {
        bool retval = false;

        // 日付やリクエストIDは . で分解できないためreplace
        if (!string.IsNullOrEmpty(this.ResultSuccess))
        {
            // Both the "X-Serve-Date" and "X-Server-Date" spellings map to the same field. The
            // replacement applies anywhere in the body text, not only to keys.
            if (this.ResultSuccess.IndexOf("X-Serve-Date") != -1)
            {
                this.ResultSuccess = this.ResultSuccess.Replace("X-Serve-Date", "X_Server_Date");
            }
            if (this.ResultSuccess.IndexOf("X-Server-Date") != -1)
            {
                this.ResultSuccess = this.ResultSuccess.Replace("X-Server-Date", "X_Server_Date");
            }
            if (this.ResultSuccess.IndexOf("X-Request-Id") != -1)
            {
                this.ResultSuccess = this.ResultSuccess.Replace("X-Request-Id", "X_Request_Id");
            }
        }

        string json = this.ResultSuccess;

        try
        {
            // A JsonException leaves StatusCode unchanged, sets ResultError to UNKNOWN_RESPONSE
            // and returns false.
            appNetwork.ResponseCommon common = JsonMapper.ToObject<appNetwork.ResponseCommon>(json);
            m_Responses.Add(common);

            // Only non-default values overwrite the shared statics, so a reply without a date or
            // id keeps the previous ones.
            if (common.X_Server_Date != DateTime.MinValue)
            {
                X_Server_Date = common.X_Server_Date;
            }
            if (common.X_Request_Id > 0L)
            {
                X_Request_Id = common.X_Request_Id;
            }

            // Only 200 makes this return true. Only 400, 451, 452 and 503 add a second typed
            // payload, parsed from the same body. An unknown code is logged but is still stored in
            // StatusCode below.
            switch (common.status_code)
            {
                case /*200*/(int)appNetwork.Status.OK:
                    retval = true;
                    break;

                case /*400*/(int)appNetwork.Status.BadRequest:
                    m_Responses.Add(JsonMapper.ToObject<appNetwork.Response400>(json));
                    break;

                case /*403*/(int)appNetwork.Status.Forbidden:
                    break;

                case /*404*/(int)appNetwork.Status.NotFound:
                    break;

                case /*409*/(int)appNetwork.Status.Conflict:
                    break;

                case /*449*/(int)appNetwork.Status.UnsupportedModel:
                    break;

                case /*450*/(int)appNetwork.Status.SuspendedAccount:
                    break;

                case /*451*/(int)appNetwork.Status.ChangeHost:
                    m_Responses.Add(JsonMapper.ToObject<appNetwork.Response451>(json));
                    break;

                case /*452*/(int)appNetwork.Status.RequiredNewestVersion:
                    m_Responses.Add(JsonMapper.ToObject<appNetwork.Response452>(json));
                    break;

                case /*453*/(int)appNetwork.Status.RequiredNewestRevision:
                    break;
                    
                case /*454*/(int)appNetwork.Status.RequiredPlayerInfo:
                    break;

                case /*455*/(int)appNetwork.Status.DateUpdated:
                    break;

                case /*456*/(int)appNetwork.Status.ContainedNgword:
                    break;

                case /*457*/(int)appNetwork.Status.InvalidMigration:
                    break;

                case /*463*/(int)appNetwork.Status.Short:
                    break;

                case /*465*/(int)appNetwork.Status.Close:
                    break;

                case /*466*/(int)appNetwork.Status.NoData:
                    break;

                case /*468*/(int)appNetwork.Status.FriendLimit:
                    break;

                case /*469*/(int)appNetwork.Status.OverLimit:
                    break;

                case /*470*/(int)appNetwork.Status.InPreparation:
                    break;

                case /*471*/(int)appNetwork.Status.InvalidReceipt:
                    break;

                case /*472*/(int)appNetwork.Status.InvalidSignature:
                    break;

                case /*473*/(int)appNetwork.Status.InvalidToken:
                    break;

                case /*474*/(int)appNetwork.Status.PurchaseStateCanceled:
                    break;

                case /*475*/(int)appNetwork.Status.AlreadyMaxStrength:
                    break;

                case /*479*/(int)appNetwork.Status.ShopClose:
                    break;

                case /*480*/(int)appNetwork.Status.NotUpdatedManagementData:
                    break;

                case /*481*/(int)appNetwork.Status.ConflictResult:
                    break;

                case /*500*/(int)appNetwork.Status.InternalServerError:
                    break;

                case /*503*/(int)appNetwork.Status.ServiceUnavailable:
                    m_Responses.Add(JsonMapper.ToObject<appNetwork.Response503>(json));
                    break;

                case /*504*/(int)appNetwork.Status.GatewayTimeout:
                    break;

                default:
                    Debug.LogError(string.Format("未知のステータスコード（{0}）", common.status_code));
                    break;
            }

            StatusCode = common.status_code;
            // For example, reason_phrase "Not Found" with code 404 gives "Not Found(404)", which
            // appNetwork shows when local messages are unavailable.
            ResultError = string.Format("{0}({1})",common.reason_phrase,StatusCode);
        }
        catch (JsonException e)
        {
            Debug.LogError("未定義のレスポンス内容\n" + e.Message);
            ResultError = UNKNOWN_RESPONSE;
        }
        return retval;
    }

    /// <summary>
    /// 処理完了時のイベント処理
    /// </summary>
    public override void OnComplete()
    {
        // Cancel takes precedence over error, and exactly one callback runs. A null callback is
        // skipped.
        if (IsCancel)
        {
            if (this.OnCancel != null)
                this.OnCancel(this);
        }
        else if (IsError)
        {
            if(this.OnError != null)
                this.OnError(this);
        }
        else
        {
            if (OnSuccess != null)
                OnSuccess(this);
        }
    }

    /// <summary>
    /// data chara
    /// </summary>
    public class DataChara
    {
        /// <summary>
        /// These Data classes are JSON shapes for JsonMapper. Initializers such as string.Empty or
        /// DateTime.MinValue remain when the body has no matching key.
        /// </summary>
        public string chara_id = string.Empty;      // キャラクターID
        public int chara_unlock;                    // キャラクター解禁状態
        public int lv;                              // レべル
        public int exp;                             // 経験値
    }

    /// <summary>
    /// スタミナデータ
    /// </summary>
    public class DataStamina
    {
        public int stamina;             // スタミナ
        public int stamina_max;         // 最大スタミナ
        public int next_recovery_time;  // スタミナ回復時刻
    }

    public class DataEquipped
    {
        public string body = string.Empty;          // 装備中の衣装ID
        public string holding = string.Empty;       // 装備中の手持ち品ID
        public string face = string.Empty;          // 装備中のフェイスパーツID
    }

    public class DataEquipment
    {
        public int lv;
        public int dressing_lv;
        public int dressing_exp;
    }

    public class DataItemCount
    {
        public int num;     //アイテム所持数
    }

    /// <summary>
    /// 群島ステージごとの挑戦レコード（群島ステージごとのマイルdata)
    /// </summary>
    public class DataIslandStageRecord
    {
        public int total_mileage;                           // ステージ毎の累計マイル
        public int max_mileage;                             // ステージ毎の最高マイル
        /// <summary>
        /// DateTime.MinValue marks a date the server did not send.
        /// </summary>
        public DateTime total_mileage_up_date = DateTime.MinValue; // ステージ毎の累計マイルを更新した日付
        public DateTime max_mileage_up_date = DateTime.MinValue;   // ステージ毎の最高マイルを更新した日付
        public DateTime in_date = DateTime.MinValue;               // 挑戦した日付
    }

    /// <summary>
    /// エリア毎の挑戦レコード
    /// </summary>
    public class DataIslandAreaRecord
    {
        /// <summary>
        /// ステージ番号にランキング情報を紐づける
        ///	キー:1-1 front 等
        /// </summary>
        public Dictionary<string, appNetworkElement.DataIslandStageRecord> stage_record_list;  // Dictionary<string, DataIslandStageRecord>
        public int total_mileage;                            // ステージ毎の累計マイル
    }

    /// <summary>
    /// フリーランの挑戦記録
    /// </summary>
    public class DataFreeRunRecord
    {
        public int daily_high_score;            // デイリーチャレンジ最高スコア
        public DateTime daily_high_score_up_date;   // デイリーチャレンジ最高スコアを記録した日付
        public int daily_mileage;               // デイリーチャレンジ歩数
        public DateTime daily_mileage_up_date;      // デイリーチャレンジ歩数を更新した日付
        public int synthesis_high_score;        // 統合最高スコア
        public DateTime synthesis_high_score_up_date;// 統合最高スコアを記録した日付
        public int synthesis_mileage;           // 統合最高歩数
        public DateTime synthesis_mileage_up_date;// 統合最高歩数を記録した日付
    }

    /// <summary>
    /// ミッション
    /// </summary>
    public class DataMission
    {
        public string id = string.Empty;        // ID
        /// <summary>
        /// DateTime fields default to MinValue when absent.
        /// </summary>
        public int progress;                    // 進捗（progress が 1 以上で、進捗中を意味する）
        public DateTime date = DateTime.MinValue;// 進捗,クリア時の日付
        public DateTime in_date = DateTime.MinValue;// 受付開始日時
        public DateTime clear_date = DateTime.MinValue;// クリア日時
    }

    /// <summary>
    /// キャラクタの経験値
    /// </summary>
    public class DataCharaExp
    {
        public int exp;     //経験値
        public int mileage; //総マイル
    }

    public class DataPresent
    {
        public string item_id = string.Empty;           // ノーマルアイテムID
        public string recipe_id = string.Empty;         // レシピアイテムID
        public int num;                                 // 所持数
        public int candy;                               // 公式キャンディー
        public string message_id = string.Empty;        // メッセージID
        public string body = string.Empty;              // 本文
    }

    /// <summary>
    /// レシピ
    /// </summary>
    public class DataRecipes
    {
        public string id = string.Empty;           // アイテムID
    }

    /// <summary>
    /// 30日間毎日ログインボーナスチケット
    /// </summary>
    public class DataTicket
    {
        /// <summary>
        /// Unlike the classes above, these fields have no initializers, so a missing key leaves the
        /// DateTime at its default value and the int at 0.
        /// </summary>
        public System.DateTime valid_date;
        public int login_dates;
    }

    /// <summary>
    /// 30日間毎日ログインボーナスのチケット情報
    /// </summary>
    public  class DataTicketInfoBonus{
        public string item_id;
        public int number;
        public int type;
    };

    /// <summary>
    /// 30日間毎日ログインボーナスのチケット情報
    /// </summary>
    public class DataTicketInfo
    {
        public int valid_days;
        /// <summary>
        /// Each string key maps to an array of bonuses, and a key may list several items.
        /// </summary>
        public Dictionary<string, DataTicketInfoBonus[]> login_list;
    }

    /// <summary>
    /// 30日間毎日ログインボーナスの受取情報
    /// </summary>
    public class DataTicketBonusInfo
    {
        public string item_id;
        public int item_type;
        public int num;
    }

    /// <summary>
    /// 30日間毎日ログインボーナスの受取情報
    /// </summary>
    public class DataTicketBonus
    {
        public int days;
        /// <summary>
        /// A missing key leaves this array null, so callers must check it before iterating.
        /// </summary>
        public DataTicketBonusInfo[] bonus_list;
    }

    /// <summary>
    /// スタミナ要求の結果
    /// </summary>
    public class DataStaminaRequest
    {
        public string facebook_id;        // facebookID
        /// <summary>
        /// log_no is a long, so JSON values beyond the int range still map.
        /// </summary>
        public long log_no;                 // ログ通番
        public System.DateTime in_date;     // 追加日時,YYYY-MM-dd hh:mm:ss
    }
}
