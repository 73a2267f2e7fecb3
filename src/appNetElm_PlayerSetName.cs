/// <summary>
/// Asks /api/player/setname to change the player's nickname. The constructor serializes the
/// nickname into the private Request and sets it as the parameter. After the base check,
/// OnParseResponse parses the returned name into Response and appends it to m_Responses, or sets
/// UNKNOWN_RESPONSE and fails when parsing gives null.
/// </summary>
public class appNetElm_PlayerSetName : appNetworkElement
{
    public appNetElm_PlayerSetName(string nickname)
    {
        Request request = new Request();
        request.nickname = nickname;
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/player/setname"; } }

    /// <summary>
    /// 送信パラメータを保持するクラス.
    /// </summary>
    private class Request
    {
        public string nickname;
    }

    /// <summary>
    /// ステータスを取得.
    /// </summary>
    /// <returns> パラメータ. </returns>
    /// <returns> ステータス. </returns>
    public class Response
    {
        public string nickname;				//				名前
    }


    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

        // A failed base check has already returned false by this point, leaving m_Responses
        // unchanged.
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
