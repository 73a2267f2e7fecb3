/*
 * Loads the management master data. The request has no parameters; the Response holds the
 * environment flag, cipher keys and a string-keyed list of Ad entries. After the Response is
 * parsed and stored, the common response header is used to record the server date as the resource
 * update date, and decryption_key is passed to appResources as the cipher key.
 */
using System;
using System.Collections.Generic;

public class appNetElm_Management : appNetworkElement {
	public appNetElm_Management()
	{
		SetParamDefault(string.Empty);
	}
	
	protected override string ApiName { get { return "/api/master/management"; } }
	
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
		
		appNetwork.ResponseCommon common = GetResponse<appNetwork.ResponseCommon>();
		// Both updates depend on a ResponseCommon being found. The date is saved only when
		// OP13PlayerPrefs has an instance, but appResources.instance receives the key whenever
		// common is present.
		if( common != null ){
			if( OP13PlayerPrefs.Instance != null ){
				OP13PlayerPrefs.Instance.SetResourceUpdateDate(common.X_Server_Date);
			}
			appResources.instance.SetCipherKey(res.decryption_key);
		}
		
		return true;
	}
	
	public class Ad {
		public string banner_url;					// バナー画像パス
		public DateTime op_date;					// 公開日時
		public DateTime ed_date;					// 終了日時
		public string link_url;						// 画像リンク先URL
	}
	public class Response
	{
		public int env_flag;						// 実行環境ID 0:本番環境 1:検証環境
		public string cipher_key_save;				/// < CipherKey 暗号化情報保存キー
		public string decryption_key;				// 解凍キー
		public Dictionary<string, Ad> ad_list;		// 広告情報ディクショナリ
	}
}
