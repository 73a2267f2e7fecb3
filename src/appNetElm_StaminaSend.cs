/// <summary>
/// Sends stamina to other players through /api/stamina/send. Two constructors build the parameter:
/// one from Request, holding plain Facebook IDs, and one from RequestBegging, whose entries also
/// carry a log number. Both serialize their array under the same send_list name, so the JSON
/// differs only in the entry fields. OnParseResponse appends the parsed Response after the base
/// check, and StaminaSendStatus reads its status.
/// </summary>
public class appNetElm_StaminaSend : appNetworkElement
{
    public class DataBegging
    {
        public string facebook_id;	//　Facebook_id
        public long log_no; //送られたログ番号
    }
    public class RequestBegging
    {
        public DataBegging[] send_list;//リクエストリスト
    }
    public class DataStaminaSend
    {
        public string facebook_id;
    }
    public class Request
    {
        public DataStaminaSend[] send_list;
    }

    public appNetElm_StaminaSend(Request request)
    {
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    /// <summary>
    /// This overload is for entries that need a log_no; the other one sends facebook_id only.
    /// </summary>
    public appNetElm_StaminaSend(RequestBegging request)
    {
        string jsonString = ToJson<RequestBegging>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/stamina/send"; } }

    public class Response
    {
        public int stamina_send_status;//スタミナ送信のステータス
    }

    public int StaminaSendStatus
    {
        get
        {
            Response response = GetResponse<Response>();
            if (response != null)
            {
                return response.stamina_send_status;
            }

            // Returns 0 when no Response is available, the same value as a default status.
            return 0;
        }
    }

    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

        Response response = ParseResponse<Response>(ResultSuccess);
        if (response == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(response);
        return true;
    }

}
