/*
 * Fetches the list of stamina requests from /api/stamina/begginglistinfo with no parameters; each
 * DataBeggingListInfo entry pairs a Facebook ID with a time. After the base check the parsed
 * Response is appended to m_Responses, or UNKNOWN_RESPONSE is set when parsing yields null.
 */
using System;

public class appNetElm_StaminaBeggingListInfo : appNetworkElement
{
    public appNetElm_StaminaBeggingListInfo()
    {
        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/stamina/begginglistinfo"; } }

    public class DataBeggingListInfo
    {
        public string facebook_id;//Facebook_id
        public DateTime exchange_date;//時刻
    }

    public class Response
    {
        /// <summary>
        /// An array, so entries keep the order in which they arrive.
        /// </summary>
        public DataBeggingListInfo[] begging_list_info;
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
