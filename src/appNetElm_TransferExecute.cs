/// <summary>
/// Requests an account transfer at /api/transfer/execute, sending one Facebook ID. OnParseResponse
/// only returns the base result, so no Response is parsed or stored and callers learn only success
/// or failure.
/// </summary>
public class appNetElm_TransferExecute : appNetworkElement
{
    public appNetElm_TransferExecute(string facebookId)
    {
        Request request = new Request();
        request.facebook_id = facebookId;
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }
    
    protected override string ApiName { get { return "/api/transfer/execute"; } }

    private class Request
    {
        public string facebook_id;
    }

    // 引き継ぎ
    public override bool OnParseResponse()
    {
        return base.OnParseResponse();
     }

}
