/*
 * Encrypts and decrypts strings, byte arrays and files with RijndaelManaged, using a 128-bit key
 * and block. The key and IV come from a SharedKey derived by Rfc2898DeriveBytes from a passphrase.
 * A SharedKey must be assigned through Key before any call, otherwise every method returns null.
 * String encryption runs the text through m_Base64 before encrypting and encodes the ciphertext
 * with it. The string decrypt paths undo those steps in reverse and strip the zero bytes left by
 * Zeros padding. Byte-array methods work on raw bytes with no encoding step, and cipher failures
 * are caught and returned as null or an empty string.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System;

public class sysCipher
	{
	/// <summary>
	/// A key and IV derived deterministically: the same passphrase always yields the same pair,
	/// because the salt and the 1000 iterations are fixed.
	/// </summary>
	public class SharedKey
		{
		public SharedKey(string pass, int keySize, int blockSize) 
			{
			byte[] saltBytes = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

			Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(pass, saltBytes);
			deriveBytes.IterationCount = 1000;

			// The key is taken first and the IV next from the same derived stream, so swapping
			// these calls changes both values. With the 128-bit sizes, each is 16 bytes.
			m_BytesKey = deriveBytes.GetBytes(keySize/8);
			m_BytesIv = deriveBytes.GetBytes(blockSize/8);
			}


		public byte[] BytesKey
			{
			get { return m_BytesKey; }
			}

		public byte[] BytesIv
			{
			get { return m_BytesIv; }
			}

		private byte[] m_BytesKey;
		private byte[] m_BytesIv;
		}


	private const int KEY_SIZE = 128;
	private const int BLOCK_SIZE = 128;
	private SharedKey m_SharedKey = null;
	/// <summary>
	/// ECB does not use the IV, so the IV null check further down applies only when the mode is
	/// CBC.
	/// </summary>
	private CipherMode m_CipherMode = CipherMode.ECB;
	/// <summary>
	/// Zeros padding adds no length marker. Decryption therefore returns trailing zero bytes, and
	/// the string paths trim them.
	/// </summary>
	private PaddingMode m_PaddingMode = PaddingMode.Zeros;
	private appBase64Encoder m_Base64 = new appBase64Encoder("UTF-8");


	public sysCipher()
		{
		}

	public SharedKey Key 
		{
		set { m_SharedKey = value;  }
		}


	public static SharedKey CreateSharedKey(string pass)
		{
		return new SharedKey(pass, KEY_SIZE, BLOCK_SIZE);
		}


	/// <summary>
	/// Same pipeline as EncryptRijndael(string), but returns the raw ciphertext. Zeros padding
	/// rounds 20 input bytes up to 32 and leaves 16 bytes at 16.
	/// </summary>
	public byte[] EncryptRijndaelToByte(string encryptStr)
		{
		if (m_SharedKey == null || encryptStr == null || m_SharedKey.BytesKey == null ) return null;
		if (m_CipherMode == CipherMode.CBC && m_SharedKey.BytesIv == null) return null;

		string encryptBase64Str = m_Base64.Encode(encryptStr);
		byte[] encryptStrBytes = m_Base64.StringToBytes(encryptBase64Str);

		byte[] encryptByte = null;

		RijndaelManaged rijndael = new RijndaelManaged();
		rijndael.KeySize = KEY_SIZE;
		rijndael.BlockSize = BLOCK_SIZE;
		rijndael.Mode = m_CipherMode;
		rijndael.Padding = m_PaddingMode;

		var encryptor = rijndael.CreateEncryptor(m_SharedKey.BytesKey, m_SharedKey.BytesIv);
		try
			{
			using (var outStream = new MemoryStream())
				{
				using (var cs = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write))
					{
					cs.Write(encryptStrBytes, 0, encryptStrBytes.Length);
					// The final partial block is written only on FlushFinalBlock, so the output
					// array must be read after this call.
					cs.FlushFinalBlock();

					encryptByte = outStream.ToArray();
					}
				}

			}
		catch
			{
			// Cipher failures return null, the same value as a missing key or input.
			return null;
			}

		return encryptByte;
		}


	/// <summary>
	/// Returns null when the key or input is missing, but an empty string when encryption itself
	/// throws.
	/// </summary>
	public string EncryptRijndael(string encryptStr)
		{
		if (m_SharedKey == null || encryptStr == null || m_SharedKey.BytesKey == null ) return null;
		if (m_CipherMode == CipherMode.CBC && m_SharedKey.BytesIv == null) return null;

		string encryptBase64Str = m_Base64.Encode(encryptStr);
		byte[] encryptStrBytes = m_Base64.StringToBytes(encryptBase64Str);

		string encryptBase64ByteStr = string.Empty;

		RijndaelManaged rijndael = new RijndaelManaged();
		rijndael.KeySize = KEY_SIZE;
		rijndael.BlockSize = BLOCK_SIZE;
		rijndael.Mode = m_CipherMode;
		rijndael.Padding = m_PaddingMode;

		var encryptor = rijndael.CreateEncryptor(m_SharedKey.BytesKey, m_SharedKey.BytesIv);
		try
			{
			using (var outStream = new MemoryStream())
				{
				using (var cs = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write))
					{
					cs.Write(encryptStrBytes, 0, encryptStrBytes.Length);
					cs.FlushFinalBlock();

					var encryptByte = outStream.ToArray();
					encryptBase64ByteStr = m_Base64.Encode(encryptByte);
					}
				}

			}
		catch
			{
			return string.Empty;
			}

		return encryptBase64ByteStr;
		}


	/// <summary>
	/// Encrypts the bytes as given, with no m_Base64 step, so the output must be decrypted with a
	/// byte overload.
	/// </summary>
	public byte[] EncryptRijndael(byte[] encryptByte)
		{
		if (m_SharedKey == null || encryptByte == null || m_SharedKey.BytesKey == null ) return null;
		if (m_CipherMode == CipherMode.CBC && m_SharedKey.BytesIv == null) return null;

		byte[] byteBase64Str = encryptByte;

		byte[] encryptBase64Bytes = null;

		RijndaelManaged rijndael = new RijndaelManaged();
		rijndael.KeySize = KEY_SIZE;
		rijndael.BlockSize = BLOCK_SIZE;
		rijndael.Mode = m_CipherMode;
		rijndael.Padding = m_PaddingMode;

		var encryptor = rijndael.CreateEncryptor(m_SharedKey.BytesKey, m_SharedKey.BytesIv);
		try
			{
			using (var outStream = new MemoryStream())
				{
				using (var cs = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write))
					{
					cs.Write(byteBase64Str, 0, byteBase64Str.Length);
					cs.FlushFinalBlock();

					encryptBase64Bytes = outStream.ToArray();
					}
				}
			}
		catch
			{
			return null;
			}

		return encryptBase64Bytes;
		}


	public byte[] EncryptRijndaelFromFile(string filePath)
		{
		if (! File.Exists(filePath))
			{
			// A missing file is logged and gives null. The whole file is read into memory before
			// encrypting.
			Debug.LogWarning("file not found -> "+filePath);
			return null;
			}

		FileStream fileStream = File.OpenRead(filePath);

		byte[] datas = new byte[fileStream.Length];

		fileStream.Read(datas, 0, (int)fileStream.Length);
		fileStream.Close();

		return this.EncryptRijndael(datas);
		}


	/// <summary>
	/// Reverses EncryptRijndael(string): it decodes the input into bytes, decrypts them, decodes
	/// the result, trims the zero padding, then decodes once more. It returns an empty string on
	/// any cipher or decoding failure.
	/// </summary>
	public string DecryptRijndael(string decryptStr)
		{
		if (m_SharedKey == null || decryptStr == null || m_SharedKey.BytesKey == null) return null;
		if (m_CipherMode == CipherMode.CBC && m_SharedKey.BytesIv == null) return null;

		byte[] decryptByte = m_Base64.Base64StringToBytes(decryptStr);

		string decryptResult = string.Empty;

		RijndaelManaged rijndael = new RijndaelManaged();
		rijndael.KeySize = KEY_SIZE;
		rijndael.BlockSize = BLOCK_SIZE;
		rijndael.Mode = m_CipherMode;
		rijndael.Padding = m_PaddingMode;

		var decryptor = rijndael.CreateDecryptor(m_SharedKey.BytesKey, m_SharedKey.BytesIv);

		try
			{
			using (var inStream = new MemoryStream(decryptByte))
				{
				using (var cs = new CryptoStream(inStream, decryptor, CryptoStreamMode.Read))
					{
					using (var outStream = new MemoryStream())
						{
						// Reads 32 KB at a time until Read returns 0, so output of any length is
						// collected.
						var buffer = new byte[32768];

						while (true)
							{
							var length = cs.Read(buffer, 0, buffer.Length);

							if (length > 0)
								outStream.Write(buffer, 0, length);
							else
								break;
							}
						decryptResult = m_Base64.Decode(outStream.ToArray());
						// Trimming has to happen between the two decodes, because the padding
						// zeros sit at the end of the first decoded text.
						decryptResult = decryptResult.TrimEnd('\0');
						decryptResult = m_Base64.Decode(decryptResult);
						}
					}
				}
			}
		catch
			{
			return string.Empty;
			}

		return decryptResult;
		}


	// return bytes
	public byte[] DecryptRijndael(byte[] decryptByte, int seek, int size)
		{
		if (m_SharedKey == null || decryptByte == null || m_SharedKey.BytesKey == null) return null;
		if (m_CipherMode == CipherMode.CBC && m_SharedKey.BytesIv == null) return null;

		byte[] decryptResult = null;

		RijndaelManaged rijndael = new RijndaelManaged();
		rijndael.KeySize = KEY_SIZE;
		rijndael.BlockSize = BLOCK_SIZE;
		rijndael.Mode = m_CipherMode;
		rijndael.Padding = m_PaddingMode;

		var decryptor = rijndael.CreateDecryptor(m_SharedKey.BytesKey, m_SharedKey.BytesIv);
		try
			{
			using (var inStream = new MemoryStream(decryptByte, seek, size, false, true))
				{
				using (var cs = new CryptoStream(inStream, decryptor, CryptoStreamMode.Read))
					{
					using (var outStream = new MemoryStream())
						{
						var buffer = new byte[32768];

						while (true)
							{
							var length = cs.Read(buffer, 0, buffer.Length);

							if (length > 0)
								outStream.Write(buffer, 0, length);
							else
								break;
							}

						decryptResult = outStream.ToArray();
						}
					}
				}
			}
		catch
			{
			return null;
			}

		return decryptResult;
		}


	// return bytes
	public byte[] DecryptRijndael(byte[] decryptByte)
		{
		// decryptByte must be non-null here, because its Length is read before the callee's null
		// check.
		return this.DecryptRijndael(decryptByte, 0, decryptByte.Length);
		}



	/// <summary>
	/// Runs the same decode, trim and decode steps as the string overload on raw ciphertext. It
	/// returns an empty string when decryption fails.
	/// </summary>
	public string DecryptRijndaelToString(byte[] decryptByte)
		{
		string strDecryptByteResult = string.Empty;

		byte[] byteDecryptResult = this.DecryptRijndael(decryptByte, 0, decryptByte.Length);

		if (byteDecryptResult != null)
			{
			strDecryptByteResult = m_Base64.Decode(byteDecryptResult);
			strDecryptByteResult = strDecryptByteResult.TrimEnd('\0');
			strDecryptByteResult = m_Base64.Decode(strDecryptByteResult);
			}

		return strDecryptByteResult;
		}

	}
