/// <summary>
/// Asks for the player's consent state with no parameters. After the base check, the parsed
/// Response with purchase_consent_flag is appended to m_Responses. A body that fails to parse sets
/// ResultError to UNKNOWN_RESPONSE and returns false.
/// </summary>
public class appNetElm_PlayerConsent : appNetworkElement {					// プレイヤー承認
	public appNetElm_PlayerConsent()
	{
		SetParamDefault(string.Empty);
	}
	
	protected override string ApiName { get { return "/api/player/consent"; } }
	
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
		public int purchase_consent_flag = 0;
	}
}
