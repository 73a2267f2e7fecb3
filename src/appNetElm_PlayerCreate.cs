/// <summary>
/// Registers a new player. The constructor places nickname, language and country in a private
/// Request and serializes it immediately. OnParseResponse returns only the base class's verdict and
/// parses no body, so this class adds nothing to m_Responses.
/// </summary>
public class appNetElm_PlayerCreate : appNetworkElement {					// プレイヤー新規登録
	public appNetElm_PlayerCreate(string nickname, string language, string country)
	{
		Request req = new Request();
		req.nickname = nickname;
		req.language = language;
		req.country = country;
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}

	protected override string ApiName { get { return "/api/player/create"; } }
	
	public override bool OnParseResponse()
	{
		if (!base.OnParseResponse()) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// リクエスト
	/// </summary>
	private class Request
	{
		public string nickname;
		public string language;
		public string country;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public string nickname;
	}
}
