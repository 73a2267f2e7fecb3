// Stand-in for the game's storage server: builds a pack file from a folder of plain files, in the
// layout src/sysFileUtil.cs describes and sysResources.Coroutine_LoadPack reads (all numbers
// 32-bit little-endian):
//   header, 16 bytes: "PACK", entry count, 8 zero bytes;
//   one info per entry, 72 bytes: file name in UTF-8 zero-padded to 64 bytes, offset of its data
//   from the start of the file, length of its data;
//   the entries' data, each a binary file: "BIN\0", body length, 8 zero bytes, the body (the
//   file as it is: plain, never encrypted).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameServer
{
	internal static class Pack
	{
		private const int HEADER_SIZE = 16;
		private const int INFO_SIZE = 72;
		private const int NAME_SIZE = 64;
		private const int FILE_HEADER_SIZE = 16;
		private static readonly byte[] PACK_TAG = Encoding.ASCII.GetBytes("PACK");
		private static readonly byte[] BINARY_TAG = new byte[] { (byte)'B', (byte)'I', (byte)'N', 0 };

		/// <summary>The pack of the files in FOLDER (not its subfolders), by name order.</summary>
		public static byte[] Build(string folder)
		{
			List<string> files = new List<string>();
			foreach (string file in Directory.GetFiles(folder))
			{
				if (!Path.GetFileName(file).StartsWith("."))
				{
					files.Add(file);
				}
			}
			files.Sort(System.StringComparer.Ordinal);

			MemoryStream data = new MemoryStream();
			MemoryStream infos = new MemoryStream();
			int offset = HEADER_SIZE + INFO_SIZE * files.Count;
			foreach (string file in files)
			{
				byte[] body = File.ReadAllBytes(file);
				byte[] name = Encoding.UTF8.GetBytes(Path.GetFileName(file));
				if (name.Length > NAME_SIZE)
				{
					throw new IOException("pack entry name longer than " + NAME_SIZE + " bytes: " + file);
				}
				int length = FILE_HEADER_SIZE + body.Length;

				infos.Write(name, 0, name.Length);
				infos.Write(new byte[NAME_SIZE - name.Length], 0, NAME_SIZE - name.Length);
				WriteInt(infos, offset);
				WriteInt(infos, length);

				byte[] binary = Binary(body);
				data.Write(binary, 0, binary.Length);
				offset += length;
			}

			MemoryStream pack = new MemoryStream();
			pack.Write(PACK_TAG, 0, PACK_TAG.Length);
			WriteInt(pack, files.Count);
			pack.Write(new byte[8], 0, 8);
			infos.WriteTo(pack);
			data.WriteTo(pack);
			return pack.ToArray();
		}

		/// <summary>A binary file: "BIN\0", the body's length, 8 zero bytes (plain, no cipher), the body.</summary>
		public static byte[] Binary(byte[] body)
		{
			MemoryStream data = new MemoryStream();
			data.Write(BINARY_TAG, 0, BINARY_TAG.Length);
			WriteInt(data, body.Length);
			data.Write(new byte[8], 0, 8);
			data.Write(body, 0, body.Length);
			return data.ToArray();
		}

		private static void WriteInt(Stream s, int value)
		{
			s.WriteByte((byte)value);
			s.WriteByte((byte)(value >> 8));
			s.WriteByte((byte)(value >> 16));
			s.WriteByte((byte)(value >> 24));
		}
	}
}
