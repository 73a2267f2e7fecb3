/*
 * Records tutorial progress at /api/tutorial/set. The constructor serializes the step number as
 * the parameter and keeps it in mStep. OnParseResponse parses the updated tutorial_list, reusing
 * appNetElm_PlayerGet.DataTutorial, and appends it to m_Responses. Only on success does it send an
 * Adjust tutorial event for step 2, and only when that SDK is enabled.
 */
using System.Collections.Generic;

public class appNetElm_TutorialSet : appNetworkElement
{
    public class Request
    {
        public int step;
    }

    public class Response
    {
        public System.Collections.Generic.Dictionary<string, appNetElm_PlayerGet.DataTutorial> tutorial_list;
    }

    public appNetElm_TutorialSet(int step)
    {
        Request request = new Request();
        request.step = step;

        string jsonString = ToJson<Request>(request);
        SetParamDefault(jsonString);

        // Kept because the parsed reply contains only tutorial_list, not the step that was sent.
        mStep = step;
    }

    protected override string ApiName { get { return "/api/tutorial/set"; } }

    private int mStep;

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

        // Runs after the Response is stored, so a failed base check or a null parse never fires
        // the event; any step other than 2 tracks nothing.
        if (mStep == 2)
        {
            if (OP13PlayerPrefs.Instance != null && OP13PlayerPrefs.Instance.IsEnabledExternalSdk("Adjust"))
            {
                Adjust.trackEvent(Consts.ADJUST_EV_TUTORIAL);
            }
        }

        return true;
    }

}
