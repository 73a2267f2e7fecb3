// Stand-in for the game's storage server: serves the data/storage folder under the names the
// client asks for (sysResources: download lists, downloads, appNetElm_ResourceText).
//
// - A plain path is served as it is (data/storage/Common1_ja/kiyaku_android_ja.txt).
// - A folder whose name ends in ".pack" is served as one pack file built from the files in it, in
//   the layout sysFileUtil reads (see Pack.cs), each entry named by its file name
//   (sysFileUtil.PackHeader.GetInfo compares names without extension):
//   data/storage/Common1_ja/Message.pack/Message.txt is the pack "Common1_ja/Message.pack"
//   holding the entry "Message.txt".
// - A plain ".bin" file (an asset bundle, e.g. Platform/android/Prefabs/Stage/Common.bin, in the
//   engine stand-in's plain bundle form) is served in the binary file layout (see Pack.cs).
// - The client downloads a file under its cipher name (sysResources.ConvertNameToCipherName: the
//   file name without its extension turned into hex). The server computes that name forward
//   from each plain name and serves the file under it too.
// - The download lists are made from the files at each request, with each file's MD5:
//     index_cmn_<lang>.json       every top folder except Platform and Common3; a top folder
//                                 whose name is NAME_<key> (Common1_ja) only for that language
//     index_sound.json            the files under Common3 (AudioController's sound banks)
//     Platform/<p>/index_*.json   the files under Platform/<p> (the non-union files)
//   in the form Coroutine_DownloadListDecode parses: {"list":[{"name","grp","update","md5"}]},
//   "name" being the cipher name relative to the list's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal class Storage
	{
		private const string PLATFORM = "Platform";
		private const string SOUND = "Common3";

		private readonly string m_Root;

		public Storage(string root)
		{
			m_Root = Path.GetFullPath(root);
		}

		/// <summary>The bytes served under PATH (relative to the storage URL), or null.</summary>
		public byte[] Get(string path)
		{
			if (path.Length == 0 || path.EndsWith("/"))
			{
				return null;
			}
			string folder = Path.GetDirectoryName(path).Replace('\\', '/');
			string name = Path.GetFileName(path);
			if (name.StartsWith("index_") && name.EndsWith(".json"))
			{
				return BuildList(folder, name.Substring(0, name.Length - ".json".Length));
			}

			Dictionary<string, string> files = Collect();
			string full;
			if (files.TryGetValue(path, out full))
			{
				return Read(full);
			}
			foreach (KeyValuePair<string, string> pair in files)
			{
				if (CipherPath(pair.Key) == path)
				{
					return Read(pair.Value);
				}
			}
			return null;
		}

		/// <summary>
		/// Every servable file: its plain path relative to the storage root, and where it is. A
		/// ".pack" folder is one file.
		/// </summary>
		private Dictionary<string, string> Collect()
		{
			Dictionary<string, string> files = new Dictionary<string, string>();
			if (Directory.Exists(m_Root))
			{
				Collect(m_Root, files);
			}
			return files;
		}

		private void Collect(string dir, Dictionary<string, string> files)
		{
			foreach (string sub in Directory.GetDirectories(dir))
			{
				if (Path.GetFileName(sub).StartsWith("."))
				{
					continue;
				}
				if (sub.EndsWith(".pack"))
				{
					files[Relative(sub)] = sub;
				}
				else
				{
					Collect(sub, files);
				}
			}
			foreach (string file in Directory.GetFiles(dir))
			{
				if (!Path.GetFileName(file).StartsWith("."))
				{
					files[Relative(file)] = file;
				}
			}
		}

		private string Relative(string full)
		{
			return Path.GetRelativePath(m_Root, full).Replace('\\', '/');
		}

		private static byte[] Read(string full)
		{
			if (Directory.Exists(full))
			{
				return Pack.Build(full);
			}
			if (full.EndsWith(".bin"))
			{
				return Pack.Binary(File.ReadAllBytes(full));
			}
			return File.ReadAllBytes(full);
		}

		private static DateTime LastWrite(string full)
		{
			DateTime last = File.GetLastWriteTimeUtc(full);
			if (Directory.Exists(full))
			{
				foreach (string file in Directory.GetFiles(full))
				{
					DateTime t = File.GetLastWriteTimeUtc(file);
					if (t > last)
					{
						last = t;
					}
				}
			}
			return last;
		}

		/// <summary>
		/// The download list LIST (file name without ".json") of FOLDER ("" or "Platform/android").
		/// </summary>
		private byte[] BuildList(string folder, string list)
		{
			string lang = null;
			if (list.StartsWith("index_cmn_"))
			{
				lang = list.Substring("index_cmn_".Length);
			}

			JsonArray entries = new JsonArray();
			foreach (KeyValuePair<string, string> pair in Collect())
			{
				string path = pair.Key;
				string[] seqs = path.Split('/');
				if (seqs.Length < 2 || (folder.Length == 0) == (seqs[0] == PLATFORM))
				{
					continue;
				}
				if (folder.Length > 0)
				{
					if (!path.StartsWith(folder + "/"))
					{
						continue;
					}
					path = path.Substring(folder.Length + 1);
				}
				else if (list == "index_sound")
				{
					if (seqs[0] != SOUND)
					{
						continue;
					}
				}
				else
				{
					if (seqs[0] == SOUND)
					{
						continue;
					}
					int i = seqs[0].IndexOf('_');
					if (i != -1 && seqs[0].Substring(i + 1) != lang)
					{
						continue;
					}
				}

				JsonObject entry = new JsonObject();
				entry["name"] = CipherPath(path);
				entry["grp"] = string.Empty;
				entry["update"] = new DateTimeOffset(LastWrite(pair.Value)).ToUnixTimeMilliseconds();
				entry["md5"] = Md5(Read(pair.Value));
				entries.Add(entry);
			}

			JsonObject root = new JsonObject();
			root["list"] = entries;
			return Encoding.UTF8.GetBytes(root.ToJsonString());
		}

		private static string Md5(byte[] bytes)
		{
			StringBuilder s = new StringBuilder();
			foreach (byte b in MD5.HashData(bytes))
			{
				s.Append(b.ToString("x2"));
			}
			return s.ToString();
		}

		/// <summary>
		/// The name the client asks for a plain path: the file name without its extension in the
		/// form of sysResources.ConvertToCecurityName, the folder and the extension kept.
		/// </summary>
		public static string CipherPath(string path)
		{
			string ext = Path.GetExtension(path);
			string folder = Path.GetDirectoryName(path).Replace('\\', '/');
			string name = Path.GetFileNameWithoutExtension(path);
			if (name.Length == 0)
			{
				return path;
			}
			int num = name[0] - name[name.Length - 1];
			if (num < 0)
			{
				num = num & 0xFF;
			}
			int before = name.Length > 1 ? name[name.Length - 2] : 98;
			num = (num | before) & 0xFF;
			StringBuilder s = new StringBuilder();
			s.Append(num.ToString("X2"));
			foreach (char c in name)
			{
				s.Append((c ^ num).ToString("X2"));
			}
			return (folder.Length == 0 ? string.Empty : folder + "/") + s + ext;
		}
	}
}
