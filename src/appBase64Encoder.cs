/*
 * Converts text to and from Base64 using a text encoding chosen by name. Encode(string) turns text
 * into bytes with that encoding and then into Base64, and Decode(string) reverses both steps.
 */
using UnityEngine;
using System.Text;
using System;

public class appBase64Encoder
{
	private Encoding m_Encoding;
	
	public appBase64Encoder (string encodingStr)
	{
		// Encoding.GetEncoding throws for an unknown name, so a bad name fails here.
		m_Encoding = Encoding.GetEncoding (encodingStr);
	}
	
	//ストリングからバイト配列へ変換
	public byte[] StringToBytes (string str)
	{	
		if (m_Encoding == null)
			return null;
	
		if (str == null)
			return null;
		
		return m_Encoding.GetBytes (str);
	}
	
	//Base64変換されたストリングからバイト配列へ変換
	public byte[] Base64StringToBytes (string str)
	{		
		if (m_Encoding == null)
			return null;
	
		if (str == null)
			return null;

		// Throws FormatException if the string is not valid Base64.
		return Convert.FromBase64String (str);
	}

	//バイトデータからストリングへ変換
	public string BytesToString (byte[] bytes)
	{		
		if (m_Encoding == null)
			return null;
	
		if (bytes == null)
			return null;

		return m_Encoding.GetString (bytes);
	}
	

	//Base64形式の符号化
	public string Encode (byte[] bytes)
	{
		if (bytes == null)
			return null;
		
		string encodedText = string.Empty;

		encodedText = Convert.ToBase64String (bytes);

		return encodedText;
	}
	
	public string Encode (string str)
	{
		
		if (str == null)
			return null;

		// With UTF-8, "AB" becomes bytes 0x41 0x42, then "QUI=".
		return Encode (StringToBytes (str));
	}
	
	//Base64形式の復号
	public string Decode (byte[] bytes)
	{
		if (bytes == null)
			return null;

		string decodedText = string.Empty;

		// Only applies the text encoding, so the bytes must already be Base64-decoded.
		decodedText = BytesToString (bytes);

		return decodedText;
	}

	public string Decode (string str)
	{
		if (str == null)
			return null;
		
		return Decode (Base64StringToBytes (str));
	}	
}
