// プレイヤーFacebook情報登録実行
public class appNetElm_PlayerFacebook : appNetworkElement {
	/// <summary>
	/// Wraps the Facebook id in a private Request and serializes it at once.
	/// </summary>
	public appNetElm_PlayerFacebook(string facebookId)
	{
		Request req = new Request();
		req.facebook_id = facebookId;
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}

	protected override string ApiName { get { return "/api/player/facebook"; } }
	
	public override bool OnParseResponse()
	{
		// Success is decided by the base class alone; no response body is read.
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
