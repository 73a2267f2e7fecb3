/*
 * Gzip-compresses a file or byte array at a chosen level through Ionic.Zlib and expands gzip data
 * back, streaming through a fixed buffer in both directions.
 */
using System.IO;
using Ionic.Zlib;
using UnityEngine;
/// <summary>
/// Zip utility.
/// </summary>
public static class sysZip
{
	/// <summary>
	/// Values are cast straight to Ionic.Zlib.CompressionLevel, so each name must keep the numeric
	/// value of its level. The named aliases share values with the LEVEL_ entries.
	/// </summary>
	public enum CompressionLevel
	{
		NONE			= 0,
		DEFAULT			= 6,
		BEST_COMPRESSION= 9,
		BEST_SPEED		= 1,
		LEVEL_0			= 0,
		LEVEL_1			= 1,
		LEVEL_2			= 2,
		LEVEL_3			= 3,
		LEVEL_4			= 4,
		LEVEL_5			= 5,
		LEVEL_6			= 6,
		LEVEL_7			= 7,
		LEVEL_8			= 8,
		LEVEL_9			= 9,
	}

	public static byte[] Compress(string filePath, CompressionLevel level)
	{
		// ファイルが見つからない場合は null
		if (!File.Exists(filePath))
		{
			Debug.LogWarning("file not found ->" + filePath);
			// A missing file gives null instead of an exception.
			return null;
		}

		// ファイル読み込み
		FileStream fs = File.OpenRead(filePath);
		byte[] data = new byte[fs.Length];
		fs.Read(data, 0, (int)fs.Length);
		fs.Close();
		
		byte[] compData = Compress(data, level);

		return compData;
	}

	/// <summary>
	/// データを圧縮して返す
	/// </summary>
	/// <param name="data"></param>
	/// <returns>圧縮データ</returns>
	public static byte[] Compress(byte[] data, CompressionLevel level)
	{
		byte[] buf = new byte[32768];
		MemoryStream in_stream = new MemoryStream(data, 0, data.Length);
		MemoryStream out_stream = new MemoryStream();
		byte[] comp_data = null;

		GZipStream gz = new GZipStream(out_stream, CompressionMode.Compress, (Ionic.Zlib.CompressionLevel)level);
		
		int size;
		while ((size = in_stream.Read(buf, 0, buf.Length)) > 0)
		{
			gz.Write(buf, 0, size);
		}

		// Closing the gzip stream writes the remaining compressed data and the trailer, so the
		// output is read only after this.
		gz.Close();

		comp_data = out_stream.ToArray();

		out_stream.Close();
		in_stream.Close();

		// ヘッダの更新時刻フィールドをクリアする
        comp_data[4] = 0x00;
        comp_data[5] = 0x00;
        comp_data[6] = 0x00;
        comp_data[7] = 0x00;
		
		// With the time field zeroed, the output no longer depends on when compression ran.
		return comp_data;
	}

	/// <summary>
	/// データを展開して返す
	/// </summary>
	/// <param name="data"></param>
	/// <returns>展開データ（展開に失敗した場合はnull）</returns>
	public static byte[] Decompress(byte[] data)
	{
		byte[] buf = new byte[32768];
		// A null argument throws here, outside the try. Only failures while reading the gzip data
		// become a null result.
		MemoryStream in_stream = new MemoryStream(data, 0, data.Length);
		MemoryStream out_stream = new MemoryStream();
		byte[] decomp_data = null;
		
		try 
		{
			GZipStream gz = new GZipStream(in_stream, CompressionMode.Decompress);

			int size;
			while ((size = gz.Read(buf, 0, buf.Length)) > 0)
			{
				out_stream.Write(buf, 0, size);
			}

			decomp_data = out_stream.ToArray();

			out_stream.Close();
			gz.Close();
		}
		catch
		{
			decomp_data = null;
		}

		in_stream.Close();
		
		return decomp_data;
	}
}
