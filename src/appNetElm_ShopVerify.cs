/*
 * Sends an Android purchase to /api/shop/androidverify for server verification. The constructor
 * copies the receipt, signature, price and country into Request and serializes it with ToJson as
 * the parameter. After the base check, OnParseResponse parses Response, holding the granted items,
 * recipes and tickets as string-keyed dictionaries, and appends it to m_Responses. A null parse
 * sets UNKNOWN_RESPONSE and returns false.
 */
using System;
using System.Collections.Generic;

public class appNetElm_ShopVerify : appNetworkElement
{
    public appNetElm_ShopVerify(string receipt, string signature, string price, string country)
    {
       // All four arguments, the price included, are strings and are copied without checks.
       Request request = new Request();
       request.purchase_data = receipt;
       request.signature = signature;
       request.purchase_price = price;
       request.country = country;
       string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/shop/androidverify"; } }

    /// <summary>
    /// 送信パラメータを保持するクラス.
    /// </summary>
    public class Request
    {

        [NonSerialized]
        public string purchase_data;    //レシート
        [NonSerialized]
        public string signature;        //sign
        [NonSerialized]
        public string purchase_price;   //価格
        [NonSerialized]
        public string country;          //国
    }

    /// <summary>
    /// Inside this class this DataRecipes, which holds only an id, hides
    /// appNetworkElement.DataRecipes. recipes_list therefore uses it, while item_list and
    /// ticket_list name the base types explicitly.
    /// </summary>
    public class DataRecipes
    {
        public string id;//レシピなのでレシピコードに統一します
    }

    public class Response
    {
        public Dictionary<string, appNetworkElement.DataItemCount> item_list;//購入アイテムリスト
        public Dictionary<string, DataRecipes> recipes_list;//レシピ購入リスト
        public Dictionary<string, appNetworkElement.DataTicket> ticket_list;//チケットリスト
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
