/// <summary>
/// Fetches the current stamina state from /api/stamina/info with no parameters, parses it into a
/// Response holding one DataStamina and appends it after the base check; a null parse sets
/// UNKNOWN_RESPONSE and returns false.
/// </summary>
public class appNetElm_StaminaInfo : appNetworkElement
{
    public appNetElm_StaminaInfo()
    {
        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/stamina/info"; } }

    public class Response
    {
        public DataStamina stamina_info;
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
