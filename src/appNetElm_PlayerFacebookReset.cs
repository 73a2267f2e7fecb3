// プレイヤーFacebookリセット実行
public class appNetElm_PlayerFacebookReset : appNetworkElement {
	/// <summary>
	/// Wraps the Facebook id in a private Request and serializes it at once.
	/// </summary>
	public appNetElm_PlayerFacebookReset(string facebookId)
	{
		Request req = new Request();
		req.facebook_id = facebookId;
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}

	protected override string ApiName { get { return "/api/player/facebookreset"; } }
	
	public override bool OnParseResponse()
	{
		// No response body is parsed; success is the base class's check alone.
		return base.OnParseResponse();
	}
	
	/// <summary>
	/// リクエスト
	/// </summary>
	private class Request
	{
		public string facebook_id = null;
	}
}
