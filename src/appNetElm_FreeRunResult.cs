/*
 * Reports a finished free run. The constructor serializes the caller's Request, with score,
 * mileage, candy, enemy count, items and character experience, into JSON once. OnParseResponse
 * checks the base result, then parses a Response carrying updated candy, stamina, items, the
 * free-run record, characters, missions, equipment and recipes. A null parse sets ResultError to
 * UNKNOWN_RESPONSE; otherwise the Response is stored in m_Responses.
 */
using System.Collections.Generic;

// フリーラン結果報告実行
public class appNetElm_FreeRunResult : appNetworkElement {
	public appNetElm_FreeRunResult(Request req)
	{
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}
	
	protected override string ApiName { get { return "/api/freerun/result"; } }
	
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
	/// リクエスト
	/// </summary>
	public class Request
	{
		/// <summary>
		/// friend_list starts as an empty array rather than null, so it is never null unless the
		/// caller sets it that way.
		/// </summary>
		public string[] 							friend_list		= new string[]{};
		public int									score			= 0;
		public int									mileage			= 0;
		public int									candy			= 0;
		public int									enemy			= 0;
		public Dictionary<string, DataItemCount>	item_list		= null;
		public Dictionary<string, DataCharaExp>		chara_list		= null;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public int									candy							= 0;
		public DataStamina					 		stamina_info					= null;
		public Dictionary<string, DataItemCount>	item_list						= null;
		public DataFreeRunRecord					free_record						= null;
		public Dictionary<string, DataChara>		chara_list						= null;
		public Dictionary<string, DataMission>		mission_list					= null;
		public Dictionary<string,DataItemCount>		mission_item_list				= null;
		public Dictionary<string, DataEquipment>	equipment_list					= null;
		
		/// <summary>
		/// rank_bonus has no initializer, unlike its neighbours.
		/// </summary>
		public DataItemCount						rank_bonus;
		public Dictionary<string,DataRecipes>		recipes_list					= null;
	}
}
