/*
 * Starts a free run with the selected characters and items. The Request is serialized at
 * construction. After the base check, the parsed Response with stamina_info and item_list is
 * appended to m_Responses, and a null parse fails with UNKNOWN_RESPONSE.
 */
using System.Collections.Generic;

// フリーラン開始実行コマンド
public class appNetElm_FreeRunStart : appNetworkElement {
	public appNetElm_FreeRunStart(Request req)
	{
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}

	protected override string ApiName { get { return "/api/freerun/start"; } }
	
	public override bool OnParseResponse()
	{
		if (!base.OnParseResponse()) {
			return false;
		}
		Response res = ParseResponse<Response>(ResultSuccess);	// 成功時のコールバック
		if (res == null) {
			ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		m_Responses.Add(res);
		
		return true;
	}

	/// <summary>
	/// データアイテム
	/// </summary>
	public class DataItem {
		// アイテム個数
		public int								num = 0;
	}
	/// <summary>
	/// リクエスト
	/// </summary>
	public class Request
	{
		public string[] 						chara_list		= null;
		/// <summary>
		/// DataItem is declared here and also used by appNetElm_ItemConsume, so changing its fields
		/// changes both requests.
		/// </summary>
		public Dictionary<string, DataItem>		item_list		= null;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public DataStamina						stamina_info	= null;
		public Dictionary<string, DataItem>  	item_list		= null;
	}
}
