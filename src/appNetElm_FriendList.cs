/*
 * Looks up friends by a list of Facebook ids. The ids go into a private Request that is serialized
 * once in the constructor. The parsed Response, a string-keyed dictionary of DataFriend entries,
 * is appended to m_Responses. A null parse sets ResultError to UNKNOWN_RESPONSE.
 */
using System;
using System.Collections.Generic;

// 友達取得コマンド
public class appNetElm_FriendList : appNetworkElement {
	public appNetElm_FriendList(string[] facebookIds)
	{
		// Request is private, so this constructor is the only place the id list can be set, and
		// later changes to the caller's array are not sent.
		Request req = new Request();
		req.friend_list = facebookIds;
		string json = ToJson<Request>(req);
		SetParamDefault(json);
	}

	protected override string ApiName { get { return "/api/friend/list"; } }
	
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
	private class Request
	{
		public string[] friend_list = new string[]{};
	}
	
	/// <summary>
	/// 友達情報
	/// </summary>
	public class DataFriend
	{
		public string facebook_id = null;					/// < FacebookID
		public string nickname = null;						/// < ニックネーム
		public DateTime play_date = DateTime.MinValue;		/// < 最終プレイ日時
	}
	
	/// <summary>
	/// レスポンス
	/// </summary>
	public class Response
	{
		public Dictionary<string,DataFriend> friend_list = null;
	}
}
