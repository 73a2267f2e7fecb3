/*
 * Fetches the purchase history from /api/shop/history with no parameters. The reply parses into
 * Response, whose purchase_history_list maps string keys to DataPurchased entries. Each entry has
 * a processing date, a price kept as a string and the purchased items with type, ID and count.
 * After the base check the parsed Response is appended to m_Responses, and a null parse sets
 * UNKNOWN_RESPONSE.
 */
using System;
using System.Collections.Generic;

public class appNetElm_ShopHistory : appNetworkElement
{
    public appNetElm_ShopHistory()
    {
        SetParamDefault(string.Empty);
    }

    protected override string ApiName { get { return "/api/shop/history"; } }

    public class DataPurchasedItem
    {
        public int type; //アイテムタイプ
        public string item_id; //アイテムID
        public int get_num;			   //購入数
    }

    public class DataPurchased
    {
        public DateTime get_date; //処理日時
        /// <summary>
        /// Kept as a string, so no numeric conversion happens in this class.
        /// </summary>
        public string purchase_price; //価格
        public DataPurchasedItem[] item_list; //購入アイテムリスト
    }

    // 他の Response クラスとネストを合わせることを優先するため
    public class Response
    {
        public Dictionary<string, DataPurchased> purchase_history_list;
    }

    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

        Response response = ParseResponse<Response>(ResultSuccess);
        if (response == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(response);
        return true;
    }

}
