/*
 * Fetches the ad SDK master list. The constructor sends an empty parameter string to
 * /api/master/applisdk. Once the base check passes, OnParseResponse parses the body into a
 * Response, whose appli_sdk_list is keyed by string, and appends it to m_Responses.
 */
using System.Collections.Generic;

// 広告マスタ
public class appNetElm_AppliSdk : appNetworkElement {
	public appNetElm_AppliSdk()
	{
		SetParamDefault(string.Empty);
	}
	
	protected override string ApiName { get { return "/api/master/applisdk"; } }
	
	public override bool OnParseResponse()
	{
		if (!base.OnParseResponse()) {
			return false;
		}
		Response res = ParseResponse<Response>(ResultSuccess);	// 成功時のコールバック
		m_Responses.Add(res);
		
		return true;
	}

	/// <summary>
	/// SDK情報
	/// </summary>
	public class ResSdkData
	{
		public string sdk_name = null;
		public int enable_flag = 0;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public Dictionary<string,ResSdkData> appli_sdk_list = null;
	}
}
