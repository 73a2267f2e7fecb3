/*
 * Requests the play log from /api/playlog/get with an empty parameter. When the base result check
 * passes, it parses the success text into a Response whose log_list maps string keys to DataLog
 * entries, and appends that Response to m_Responses.
 */
using System;
using System.Collections.Generic;

public class appNetElm_PlayLogGet : appNetworkElement
{
    public appNetElm_PlayLogGet()
    {
        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/playlog/get"; } }

    /// <summary>
    /// ログを取得.
    /// </summary>
    /// <returns> パラメータ. </returns>
    /// <returns> ログ. </returns>
    public class Response
    {
        public Dictionary<string, DataLog> log_list;	//				ログリスト
    }

    public class DataLog
    {
        public DateTime in_date;			//入手日時
        public long log_no;					//ログ番号
        public string message_id;			    //メッセージID
        /// <summary>
        /// Each log's parameters arrive as a string array that sits beside message_id.
        /// </summary>
        public string[] param; //			パラメータ
    }


    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

        Response response = ParseResponse<Response>(ResultSuccess);
        // A null parse marks the element with UNKNOWN_RESPONSE and returns false, so nothing is
        // added to m_Responses.
        if (response == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(response);
        return true;
    }
}
