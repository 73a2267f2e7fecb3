using System.IO;
using System.Text;

/// <summary>
/// The layout of the packed and binary resource files that sysResources reads. All numbers are
/// 32-bit little-endian.
///
/// Pack file ("*.pack"):
///   header (PACKING_HEADERSIZE = 16 bytes): tag PACKING_TAG ("PACK"), entry count, 8 bytes zero;
///   then one info per entry (PACKING_INFOSIZE = 72 bytes): file name in UTF-8, zero-padded to 64
///   bytes, then the offset of its data from the start of the file and the data's length;
///   then the entries' data, each one a binary file.
/// Binary file ("*.bin" and each pack entry):
///   header (FILE_HEADERSIZE = 16 bytes): tag BINARY_TAG ("BIN\0"), body length, cipher flag
///   (0: the body is plain), 4 bytes zero; then the body.
/// </summary>
public static class sysFileUtil
{
	public const int PACKING_TAG = 0x4B434150;
	public const int BINARY_TAG = 0x004E4942;
	public const int PACKING_HEADERSIZE = 16;
	public const int PACKING_INFOSIZE = 72;
	public const int FILE_HEADERSIZE = 16;
	private const int PACKING_NAMESIZE = 64;

	/// <summary>
	/// Header of a binary file.
	/// </summary>
	public class FileHeader
	{
		public int tag;
		public int size;
		public int cipher;
	}

	/// <summary>
	/// One entry of a pack: where its data lies, and the data once read.
	/// </summary>
	public class PackInfo
	{
		public string name;
		public int offset;
		public int length;
		public byte[] data;
	}

	/// <summary>
	/// Header of a pack file and its entries.
	/// </summary>
	public class PackHeader
	{
		public int num;
		public PackInfo[] list;

		/// <summary>
		/// The entry with this file name; the extension is not compared. null when none.
		/// </summary>
		public PackInfo GetInfo(string name)
		{
			if(list == null || name == null)
				return null;

			string key = Path.GetFileNameWithoutExtension(name);
			foreach(PackInfo info in list)
			{
				if(Path.GetFileNameWithoutExtension(info.name) == key)
					return info;
			}
			return null;
		}
	}

	/// <summary>
	/// The tag at the start of the data, 0 when it is too short.
	/// </summary>
	public static int GetFileTag(byte[] bytes)
	{
		return (bytes != null && bytes.Length >= 4) ? ReadInt(bytes, 0) : 0;
	}

	public static FileHeader GetFileHeader(byte[] bytes)
	{
		if(bytes == null || bytes.Length < FILE_HEADERSIZE)
			return null;

		FileHeader header = new FileHeader();
		header.tag = ReadInt(bytes, 0);
		header.size = ReadInt(bytes, 4);
		header.cipher = ReadInt(bytes, 8);
		return header;
	}

	/// <summary>
	/// The pack header from its first PACKING_HEADERSIZE bytes; with checkTag, null unless the
	/// tag is PACKING_TAG. The entry list is read separately by GetPackInfoHeader.
	/// </summary>
	public static PackHeader GetPackHeader(byte[] bytes, bool checkTag)
	{
		if(bytes == null || bytes.Length < PACKING_HEADERSIZE)
			return null;
		if(checkTag && GetFileTag(bytes) != PACKING_TAG)
			return null;

		PackHeader header = new PackHeader();
		header.num = ReadInt(bytes, 4);
		return header;
	}

	/// <summary>
	/// The header.num entries from the PACKING_INFOSIZE * num bytes that follow the header.
	/// </summary>
	public static PackInfo[] GetPackInfoHeader(PackHeader header, byte[] bytes)
	{
		PackInfo[] list = new PackInfo[header.num];
		for(int i = 0; i < header.num; i++)
		{
			int pos = i * PACKING_INFOSIZE;
			int len = 0;
			while(len < PACKING_NAMESIZE && bytes[pos + len] != 0)
				len++;

			list[i] = new PackInfo();
			list[i].name = Encoding.UTF8.GetString(bytes, pos, len);
			list[i].offset = ReadInt(bytes, pos + PACKING_NAMESIZE);
			list[i].length = ReadInt(bytes, pos + PACKING_NAMESIZE + 4);
		}
		return list;
	}

	/// <summary>
	/// The body of a binary file. A plain body is handed back as it is; an encrypted one is not
	/// decoded here, so it gives null, which every caller treats as a failed load.
	/// </summary>
	public static byte[] BinaryDecode(FileHeader header, sysCipher.SharedKey key, byte[] bytes)
	{
		if(header == null || header.cipher != 0 || bytes.Length < FILE_HEADERSIZE + header.size)
			return null;

		byte[] body = new byte[header.size];
		System.Array.Copy(bytes, FILE_HEADERSIZE, body, 0, header.size);
		return body;
	}

	private static int ReadInt(byte[] bytes, int pos)
	{
		return bytes[pos] | (bytes[pos + 1] << 8) | (bytes[pos + 2] << 16) | (bytes[pos + 3] << 24);
	}
}
