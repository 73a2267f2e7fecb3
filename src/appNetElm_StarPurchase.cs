/*
 * Buys a star-shop offer through /api/shop/starpurchase. The constructor serializes star_sale_id,
 * the same field name as DataStarProduct.star_sale_id in appNetElm_ShopList, as the parameter.
 * After the base check, OnParseResponse parses a star count with the granted items and recipes and
 * appends it to m_Responses.
 */
using System.Collections.Generic;

public class appNetElm_StarPurchase : appNetworkElement
{
   public appNetElm_StarPurchase(int star_sale_id)
    {
        Request request = new Request();
        request.star_sale_id = star_sale_id;
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/shop/starpurchase"; } }

    public class Request
    {
        public int star_sale_id;
    }


    public class Response
    {
        public int star; //スター
        public Dictionary<string, appNetworkElement.DataItemCount> item_list; //アイテムリスト
        public Dictionary<string, appNetworkElement.DataRecipes> recipes_list; //レシピリスト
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
