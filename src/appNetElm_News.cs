/*
 * Fetches the news master. The request has no parameters. The parsed Response carries news
 * entries, presents, items, recipes, candy, tickets and ticket bonuses, and is appended to
 * m_Responses after the base check. A null parse sets ResultError to UNKNOWN_RESPONSE and returns
 * false.
 */
using System;
using System.Collections.Generic;

// お知らせ実行コマンド
public class appNetElm_News : appNetworkElement {
	public appNetElm_News()
	{
		SetParamDefault(string.Empty);
	}
	
	protected override string ApiName { get { return "/api/master/news"; } }
	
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
	/// お知らせ情報
	/// </summary>
	public class DataNews {
		public string		title_id		= string.Empty;
		public string		message_id		= string.Empty;
		/// <summary>
		/// The maintenance dates and op_date default to DateTime.MinValue and the text fields
		/// default to empty strings. image_url and item_list default to null, so callers should
		/// check those two before use.
		/// </summary>
		public DateTime		mainte_op_date	= DateTime.MinValue;
		public DateTime		mainte_ed_date	= DateTime.MinValue;
		public string		extra			= string.Empty;
		public string		title			= string.Empty;
		public string		body			= string.Empty;
		public DateTime		op_date			= DateTime.MinValue;
		public string		image_url		= null;
		public Dictionary<string, DataItemCount>    item_list       = null;
	}
	
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public Dictionary<string,DataNews> news_list = null;
		/// <summary>
		/// present_list is an array, while every other list in this Response is a string-keyed
		/// dictionary.
		/// </summary>
		public DataPresent[]			present_list = null;                    // プレゼントリスト
		public Dictionary<string,DataItemCount>	item_list = null;				// アイテムリスト
		public Dictionary<string,DataRecipes> recipes_list = null;              // レシピリスト
		public int candy = 0;                                                   // 飴
		public Dictionary<string,DataTicket> ticket_list = null;				// チケットリスト
		public Dictionary<string,DataTicketBonus> ticket_bonus = null;			// チケットボーナス
	}
}
