using UnityEngine;

/// <summary>
/// An error code with its detail text. Assigning a Code gives a fresh value.
/// </summary>
public class sysError
{
	public enum Code
	{
		NONE = 0,
		NETWORK_FAILED,
		RESOURCES_TIMEOUT,
		RESOURCES_INVALIDLOAD,
		RESOURCES_ASSETNOTFOUND,
		RESOURCES_OBJECTNOTFOUND,
	}

	private Code m_Code;

	/// <summary>
	/// Detail text, e.g. the file that failed.
	/// </summary>
	public string subText = string.Empty;

	public sysError(Code code)
	{
		m_Code = code;
	}

	public static implicit operator sysError(Code code)
	{
		return new sysError(code);
	}

	/// <summary>
	/// A fresh value meaning no error.
	/// </summary>
	public static sysError None
	{
		get{ return new sysError(Code.NONE); }
	}

	public bool isError
	{
		get{ return m_Code != Code.NONE; }
	}

	public string codeText
	{
		get{ return m_Code.ToString(); }
	}

	public void Print()
	{
		Debug.LogError("sysError " + codeText + " : " + subText);
	}
}
