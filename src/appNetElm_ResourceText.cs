using UnityEngine;

/// <summary>
/// bodyのみ送る. appNetworkElementに返信されたものをguiで処理する.
/// </summary>
public class appNetElm_ResourceText : appNetworkElement
{
    public enum Types
    {
        None = -1,
        Kiyaku,
        Tokuteisyo,
        Copyright,
    }
    private readonly string[] FileName = {
                                            "kiyaku",   //規約
                                            "tokuteisyo", //とくていしょ
                                            "license" //ライセンス
    };

    public appNetElm_ResourceText(Types type)
    {
        if (type == Types.Copyright)
        {
            m_URL = BaseUrl + string.Format("{0}_android.txt", FileName[(int)type]);
        }
        else
        {
            string prefixKey = sysLanguage.GetKey(OP13PlayerPrefs.Instance.GetLanguage());
            // For a language key K and Types.Kiyaku this gives BaseUrl +
            // "Common1_K/kiyaku_android_K.txt". {0} appears twice, so the key fills both the
            // folder and the file suffix.
            m_URL = BaseUrl + string.Format("Common1_{0}/{1}_android_{0}.txt", prefixKey, FileName[(int)type]);
        }
    }

    protected override string BaseUrl { get { return appNetwork.UrlStorage; } }
    protected override string ApiName { get { return "Common1_{0}/"; } }

    public string Result
    {
        get
        {
            return ResultSuccess;
        }
    }

	/// <summary>
	/// Does not call base.OnParseResponse, so the base result check never runs for this element.
	/// </summary>
	public override bool OnParseResponse()
	{
		//テキストに関しては改行を無理やり<br>タグにるため、XMLの解析が出来ません。

		return true;
	}
}
