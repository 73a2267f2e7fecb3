// Equipment : 装備セット (play_data作成コマンド)
public class appNetElm_EquipSet : appNetworkElement {
	/// <summary>
	/// Builds the Request from the three slot values and serializes it at once. Null arguments are
	/// placed into the DataEquipped object unchanged.
	/// </summary>
	public appNetElm_EquipSet(string face, string body, string holding)
	{
		Request req = new Request();
		req.equipment			= new DataEquipped();
		req.equipment.face		= face;
		req.equipment.body		= body;
		req.equipment.holding	= holding;
		
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}
	
	protected override string ApiName { get { return "/api/equip/set"; } }
	
	public override bool OnParseResponse()
	{
		if (!base.OnParseResponse()) {
			return false;
		}
		Response res = ParseResponse<Response>(ResultSuccess);		// 成功時のコールバック
		// A body that cannot be parsed sets ResultError to UNKNOWN_RESPONSE and returns false, so
		// only a parsed Response ever reaches m_Responses and the failure carries an error code.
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
		public DataEquipped						equipment			= null;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public DataEquipped						equipment			= null;
	}
}
