// エリア選択コマンド
public class appNetElm_OpenArea : appNetworkElement {
	/// <summary>
	/// Wraps the area id in a private Request and serializes it at once.
	/// </summary>
	public appNetElm_OpenArea(string areaId)
	{
		Request req = new Request();
		req.area_id = areaId;
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}

	protected override string ApiName { get { return "/api/open/area"; } }
	
	public override bool OnParseResponse()
	{
		// No body is parsed here; the result is the base class's check alone, and this class adds
		// nothing to m_Responses.
		return base.OnParseResponse();
	}
	
	/// <summary>
	/// リクエスト
	/// </summary>
	private class Request
	{
		public string area_id = null;
	}
}
