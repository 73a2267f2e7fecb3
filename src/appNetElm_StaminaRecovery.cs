/*
 * Uses an item to recover stamina through /api/stamina/recovery. The item ID goes into Request as
 * the JSON parameter. The Response carries the new DataStamina and a string-keyed item_list, and
 * OnParseResponse appends it after the base check or sets UNKNOWN_RESPONSE when parsing yields
 * null.
 */
using System.Collections.Generic;

public class appNetElm_StaminaRecovery : appNetworkElement
{
    public class Request
    {
        public string item_id;
    }

    public appNetElm_StaminaRecovery(string itemId)
    {
        Request request = new Request();
        request.item_id = itemId;
        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);
    }

    protected override string ApiName { get { return "/api/stamina/recovery"; } }
        
    public class Response
    {
        public DataStamina stamina_info;
        /// <summary>
        /// Uses appNetworkElement.DataItemCount, the same value type as the player and shop item
        /// lists.
        /// </summary>
        public Dictionary<string, appNetworkElement.DataItemCount> item_list;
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
