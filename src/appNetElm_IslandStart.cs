// アイランド開始実行
public class appNetElm_IslandStart : appNetworkElement {
	/// <summary>
	/// Serializes the caller's Request, with area, stage and chara_list, once; edits made
	/// afterwards are not sent.
	/// </summary>
	public appNetElm_IslandStart(Request req)
	{
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}
	
	protected override string ApiName { get { return "/api/island/start"; } }
	
	public override bool OnParseResponse()
	{
		if (!base.OnParseResponse()) {
			return false;
		}
		Response res = ParseResponse<Response>(ResultSuccess);		// 成功時のコールバック
		// Only stamina_info is read back. A body that fails to parse sets ResultError to
		// UNKNOWN_RESPONSE and returns false.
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
	public class Request
	{
		public string 							area_id			= null;
		public string 							stage_id		= null;
		public string[] 						chara_list		= null;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public DataStamina						stamina_info	= null;
	}
}
