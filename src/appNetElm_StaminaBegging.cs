/// <summary>
/// Asks the players whose Facebook IDs are given for stamina, through /api/stamina/begging. The
/// constructor wraps the IDs in Request.request_list and sets the JSON as the parameter.
/// OnParseResponse appends the parsed Response after the base check, and StaminaBeggingStatus reads
/// it back.
/// </summary>
public class appNetElm_StaminaBegging : appNetworkElement
{
    public class Request
    {
        public string[] request_list;
    }

    public appNetElm_StaminaBegging(string[] facebookIds)
    {
        Request request = new Request();
        request.request_list = facebookIds;
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/stamina/begging"; } }

    public class Response
    {
        public int stamina_begging_status;//スタミナを貰うお願いのステータス
    }

    public int StaminaBeggingStatus
    {
        get
        {
            Response response = GetResponse<Response>();
            if (response != null)
            {
                return response.stamina_begging_status;
            }

            // A missing response yields 0, the same value as a default status field.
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
