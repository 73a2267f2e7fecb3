/// <summary>
/// Claims stamina at /api/stamina/receive. The caller builds the Request, a receive_list of
/// Facebook IDs each paired with a log number, and the constructor serializes it as the parameter.
/// The Response returns the updated DataStamina with the request, begging and return lists in the
/// shape appNetElm_StaminaInbox uses, and is appended after the base check.
/// </summary>
public class appNetElm_StaminaReceive : appNetworkElement
{
    public class DataBegging
    {
        public string facebook_id;  //Facebook_id
        public long log_no;//送った日付を大元とするログ番号
    }

    public class Request
    {
        public DataBegging[] receive_list; //　リクエストリスト
    }

    /// <summary>
    /// The Request is serialized as given; nothing here checks receive_list for null or duplicates.
    /// </summary>
    public appNetElm_StaminaReceive(Request request)
    {
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/stamina/receive"; } }

    public class Response
    {
        public DataStamina stamina_info;
        public DataStaminaRequest[] request_list;
        public DataStaminaRequest[] begging_list;
        public DataStaminaRequest[] return_list;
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
