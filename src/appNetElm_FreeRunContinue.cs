/*
 * Requests a free-run continue and sends no parameters. After the base check passes, the parsed
 * Response with continue_count and item_list is appended to m_Responses. A body that does not
 * parse sets ResultError to UNKNOWN_RESPONSE and returns false.
 */
using System.Collections.Generic;

// FreeRun 1回休み実行コマンド
public class appNetElm_FreeRunContinue : appNetworkElement {
	public appNetElm_FreeRunContinue()
	{
		SetParamDefault(string.Empty);
	}
	
	protected override string ApiName { get { return "/api/freerun/continue"; } }
	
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
	/// レスポンス
	/// </summary>
	public class Response
	{
		public int									continue_count				= 0;
		public Dictionary<string, DataItemCount>	item_list					= null;
	}
}
