/// <summary>
/// Fetches the stamina inbox from /api/stamina/inbox with no parameters. The reply parses into
/// three DataStaminaRequest arrays (request_list, begging_list, return_list), the same three lists
/// appNetElm_StaminaReceive returns. The Response is appended after the base check.
/// </summary>
public class appNetElm_StaminaInbox : appNetworkElement
{
    public appNetElm_StaminaInbox()
    {
        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/stamina/inbox"; } }

    public class Response
    {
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
