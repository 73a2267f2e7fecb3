/*
 * Sends an equipment crafting request. The constructor turns the caller's Request into a JSON
 * string immediately, so edits made to that object afterwards are not sent. OnParseResponse runs
 * the base check and then parses the body. If parsing gives null, it sets ResultError to
 * UNKNOWN_RESPONSE and returns false; otherwise it appends the Response to m_Responses.
 */
using System.Collections.Generic;

// Equipment : 錬成 (play_data作成コマンド)
public class appNetElm_EquipCreate : appNetworkElement {
	public appNetElm_EquipCreate(Request req)
	{
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}
	
	protected override string ApiName { get { return "/api/equip/create"; } }
	
	public override bool OnParseResponse()
	{
		if (!base.OnParseResponse()) {
			return false;
		}
		Response res = ParseResponse<Response>(ResultSuccess);		// 成功時のコールバック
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
		public string							recipes_id			= null;
		public Dictionary<string, DataItemCount> rate_item_list		= null;
		public Dictionary<string, DataItemCount> item_list			= null;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public int								success				= 0;
		public int								candy				= 0;
		public Dictionary<string, DataItemCount> item_list			= null;
		public Dictionary<string, DataEquipment> equipment_list		= null;
	}
}
