// プレイヤーFacebook状態確認コマンド
public class appNetElm_PlayerFacebookCheck : appNetworkElement {
	public appNetElm_PlayerFacebookCheck(string facebookId)
	{
		Request req = new Request();
		req.facebook_id = facebookId;
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}

	protected override string ApiName { get { return "/api/player/facebookcheck"; } }

	// Values of FacebookStatus.
	public static class owner_status {
		/// <summary>
		/// The link type is cast to int so it can be compared directly with FacebookStatus.
		/// </summary>
		public const int USER_DOUBLE = (int)Define.FacebookLinkType.FACEBOOK_LINKED;	// this Facebook id is already linked to a user
	}
	
	/// <summary>
	/// Reads the stored Response. Returns -1 when GetResponse finds none, which is the same value
	/// the Response field defaults to.
	/// </summary>
	public int FacebookStatus {
		get {
			Response res = GetResponse<Response>();
			if (res != null) {
				return res.facebook_status;
			}
			return -1;
		}
	}
	
	public override bool OnParseResponse()
	{
		if (!base.OnParseResponse()) {
			return false;
		}
		// A null parse sets ResultError to UNKNOWN_RESPONSE, so FacebookStatus then has no
		// Response to read.
		Response res = ParseResponse<Response>(ResultSuccess);
		if (res == null) {
			ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		m_Responses.Add(res);
		
		return true;
	}
	
	/// <summary>
	/// リクエスト
	/// </summary>
	private class Request
	{
		public string facebook_id = null;
	}
	
	/// <summary>
	/// レスポンス
	/// </summary>
	private class Response	{
		/// <summary>
		/// Response is private, so FacebookStatus is the only way outside code can read this value.
		/// </summary>
		public int facebook_status = -1;
	}
}
