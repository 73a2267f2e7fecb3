/// <summary>
/// Sends a platform product ID to /api/shop/androidcheck and reads back a token. The constructor
/// serializes the ID as the parameter. Once the base check passes, OnParseResponse parses
/// ResponseAndroid and appends it to m_Responses, or sets UNKNOWN_RESPONSE and returns false.
/// </summary>
public class appNetElm_ShopCheck : appNetworkElement
{
    public appNetElm_ShopCheck(string productId)
    {
        Request request = new Request();
        request.platform_product_id = productId;
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/shop/androidcheck"; } }

    /// <summary>
    /// 送信パラメータを保持するクラス.
    /// </summary>
    public class Request
    {
        public string platform_product_id;
    }

    public class ResponseAndroid
    {
        public string token;
    }

    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

        // The success text is parsed as ResponseAndroid, the class holding the single token field,
        // not as a class named Response.
        ResponseAndroid response = ParseResponse<ResponseAndroid>(ResultSuccess);
        if (response == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(response);
        return true;
    }

}
