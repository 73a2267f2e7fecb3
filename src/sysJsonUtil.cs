/// <summary>
/// Helpers for building sysJson values.
/// </summary>
public static class sysJsonUtil
{
	/// <summary>
	/// A string node holding value as it is (not parsed as JSON text).
	/// </summary>
	public static sysJson CreateString(string value)
	{
		sysJson json = new sysJson(sysJson.Type.STRING);
		json.str = value;
		return json;
	}
}
