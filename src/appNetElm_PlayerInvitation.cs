/// <summary>
/// Sends a list of Facebook IDs to /api/player/invitation and reads back an invitation status. The
/// constructor wraps the IDs in a Request whose invitation_list field becomes the JSON parameter.
/// OnParseResponse stores the parsed Response after the base check passes, and InvitationStatus
/// reads that stored Response, returning 0 when none is available.
/// </summary>
public class appNetElm_PlayerInvitation : appNetworkElement
{
    public appNetElm_PlayerInvitation(string[] facebookIds)
    {
        Request request = new Request();
        request.invitation_list = facebookIds;
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/player/invitation"; } }

    /// <summary>
    /// 招待が成功した場合に返される結果.
    /// </summary>
    public class Response
	{
		public int invitation_status; //			招待ステータス
	}

    // 送信パラメータはリストで受けているので、Requestクラスを明示的に定義する
    public class Request
    {
        public string[] invitation_list;
    }

    public int InvitationStatus
    {
        get
        {
            Response response = GetResponse<Response>();
            if (response != null)
            {
                return response.invitation_status;
            }

            // A default int field is also 0, so a caller cannot tell a missing response from a
            // zero status.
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
