/*
 * Consumes specific items. Both the request and the response use appNetElm_FreeRunStart.DataItem
 * counts keyed by string. The Request is serialized at construction. After the base check, a
 * parsed Response is appended to m_Responses, and a null parse fails with UNKNOWN_RESPONSE.
 */
using System.Collections.Generic;

// アイテム個別消費コマンド
public class appNetElm_ItemConsume : appNetworkElement {
	public appNetElm_ItemConsume(Request req)
	{
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}
	
	protected override string ApiName { get { return "/api/item/consume"; } }
	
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
		public Dictionary<string,appNetElm_FreeRunStart.DataItem>	item_list	= null;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public Dictionary<string,appNetElm_FreeRunStart.DataItem>  	item_list	= null;
	}
}
