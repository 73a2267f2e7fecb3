/*
 * Reports an island stage result and collects its rewards. The caller's Request names the area and
 * stage and carries score, rewards, character experience and clear_flag; it is serialized once at
 * construction. OnParseResponse checks the base result and parses the Response. A null parse fails
 * with UNKNOWN_RESPONSE; otherwise the Response is stored in m_Responses.
 */
using System.Collections.Generic;

// アイランド報酬獲得実行
public class appNetElm_IslandResult : appNetworkElement {
	public appNetElm_IslandResult(Request req)
	{
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}
	
	protected override string ApiName { get { return "/api/island/result"; } }
	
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
		public string 								area_id			= null;
		public string 								stage_id		= null;
		public int									score			= 0;
		public int									mileage			= 0;
		public int									candy			= 0;
		public int									enemy			= 0;
		public Dictionary<string, DataItemCount>	item_list		= null;
		public Dictionary<string, DataCharaExp>		chara_list		= null;
		/// <summary>
		/// clear_flag is sent as an int; its meaning is not defined in this class.
		/// </summary>
		public int									clear_flag		= 0;
	}
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public int									candy							= 0;
		public int									stamina_status					= 0;
		public DataStamina					 		stamina_info					= null;
		public Dictionary<string, DataItemCount>  	item_list						= null;
		/// <summary>
		/// Island records come back as a string-keyed dictionary, whereas FreeRunResult returns a
		/// single free_record.
		/// </summary>
		public Dictionary<string, DataIslandAreaRecord> island_record_list			= null;
		public Dictionary<string, DataChara>		chara_list						= null;
		public Dictionary<string, DataMission>		mission_list					= null;
		public Dictionary<string,DataItemCount>		mission_item_list				= null;
		public Dictionary<string, DataEquipment>	equipment_list					= null;
		public Dictionary<string,DataRecipes>		recipes_list					= null;
	}
}
