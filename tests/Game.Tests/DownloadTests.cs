// Resource download (appResources / sysResources): the download lists, the "downloadconf"
// confirmation, fetching what is missing or changed (MD5), and the messages and master data read
// from the downloaded packs.
public class DownloadTests
{
	private const string PARAM_PACK = "Common2/Param/Param.pack";
	private const string ITEM_PACK = "Common2/GUI/Item.pack";
	private const string MESSAGE_PACK_JA = "Common1_ja/Message.pack";

	/// <summary>
	/// A save of a player who has been here before: a UUID, Japanese, and the three opening
	/// tutorials done, so the title checks the download lists (appTitleMainView "downloadAll").
	/// </summary>
	private static string ReturningSave()
	{
		return Play.SaveWith("0f3c2a9e-5b1d-4c7e-9a42-7d1e8b6c3f10", ",\"LANGUAGE\":0,\"DONE_TUTORIAL_0\":1,\"DONE_TUTORIAL_1\":1,\"DONE_TUTORIAL_2\":1");
	}

	/// <summary>Where the game keeps a downloaded file (under its cipher name).</summary>
	private static string Saved(Play play, string name)
	{
		return Path.Combine(play.SaveDir, sysResources.ConvertNameToCipherName(name));
	}

	private static string Storage(string name)
	{
		return Path.Combine(Session.FindRoot(), "data", "storage", name);
	}

	private static bool Confirming(Session session)
	{
		return session.Find("downloadconf/ButtonYes") != null;
	}

	private static bool TitleOpen(Session session)
	{
		sysViewLayer layer = ManagerBase.current != null ? ManagerBase.current.viewController.GetCurrentLayer() : null;
		return layer != null && layer.GetId() == "title" && layer.isOpened && session.Find("Anchor_Center/start") != null;
	}

	private static bool ParamsValid()
	{
		return appStageParam.isValid && appItemParam.isValid && appEquipmentDB.isValid && appLevelTable.isValid &&
			appEnemyParam.isValid && appGimmickParam.isValid && appRecipeParam.isValid && appMissionParam.isValid &&
			appSoundParam.isValid && appCheatAppParam.isValid;
	}

	private static JsonElement StorageJson(string name)
	{
		return JsonDocument.Parse(File.ReadAllText(Storage(name))).RootElement;
	}

	[Fact]
	public void YesFetchesTheFilesThenMessagesAndMasterDataComeFromThemAndASecondStartFetchesNothing()
	{
		string save = ReturningSave();
		using (Play play = new Play(save))
		{
			Assert.True(play.WaitFor(() => Confirming(play.Session)), play.Show());
			Assert.False(File.Exists(Saved(play, PARAM_PACK)));
			play.Do("tap downloadconf/ButtonYes");
			Assert.True(play.WaitFor(() => TitleOpen(play.Session)), play.Show());

			// The files of the Japanese list and the sound list are saved; the other language's are not.
			foreach (string name in new[] { PARAM_PACK, ITEM_PACK, MESSAGE_PACK_JA, "Common3/CueSheetSeAcb.org" })
			{
				Assert.True(File.Exists(Saved(play, name)), name);
			}
			Assert.False(File.Exists(Saved(play, "Common1_en/Message.pack")));

			// The messages are those of the downloaded Japanese pack.
			JsonElement messages = StorageJson("Common1_ja/Message.pack/Message.txt");
			string areaName = messages.GetProperty("Stage").GetProperty("100000").GetProperty("base").GetProperty("name")[0].GetString();
			Assert.Equal(areaName, appMessageParam.GetString(appMessageParam.Category.STAGE, "100000", "base", "name"));

			// A fresh Param pack leaves the master data stale until a scene decodes it again.
			Assert.False(ParamsValid());
			play.Do("tap Anchor_Center/start");
			Assert.True(play.WaitFor(() => ParamsValid()), play.Show());
			Assert.Equal(areaName, appStageParam.GetAreaData("100000").GetName());
			Assert.Equal(3, appStageParam.GetAreaData("100000").GetStageNum());
			Assert.Equal(appItemParam.ItemData.SpBoostType.STAMINA, appItemParam.GetItemData("Item_161").GetSpBoostType());
			Assert.Equal(appEquipmentDB.EquipCategory.HAND, appEquipmentDB.GetEquipData("Equip_100").Category);
			Assert.Equal("Equip_002", appRecipeParam.GetRecipeData("Recipe_00000").GainItem);
		}

		DateTime written = File.GetLastWriteTimeUtc(Path.Combine(save, sysResources.ConvertNameToCipherName(PARAM_PACK)));
		using (Play play = new Play(save))
		{
			Assert.True(play.WaitFor(() => TitleOpen(play.Session) || Confirming(play.Session)), play.Show());
			Assert.False(Confirming(play.Session), play.Show());
			Assert.Equal(written, File.GetLastWriteTimeUtc(Saved(play, PARAM_PACK)));
		}
	}

	[Fact]
	public void NoFetchesNothingAndGoesBackToTheTitleWhichAsksAgain()
	{
		using (Play play = new Play(ReturningSave()))
		{
			Assert.True(play.WaitFor(() => Confirming(play.Session)), play.Show());
			TitleManager before = TitleManager.Instance;
			play.Do("tap downloadconf/ButtonNo");
			Assert.True(play.WaitFor(() => TitleManager.Instance != before && Confirming(play.Session)), play.Show());
			Assert.False(File.Exists(Saved(play, PARAM_PACK)));
			Assert.False(File.Exists(Saved(play, ITEM_PACK)));
		}
	}

	/// <summary>
	/// The MD5 decision (sysResources.IsDownloadEntry): a file is fetched when it is missing, when the
	/// list's MD5 differs from the one recorded at its download, and, for the master data under
	/// Common2/Param/ only, when the saved file's own MD5 differs; anything else is kept as it is.
	/// </summary>
	[Fact]
	public void OnlyMissingOrChangedFilesAreFetchedAgain()
	{
		string storage = Directory.CreateTempSubdirectory("game-storage").FullName;
		CopyTree(Path.Combine(Session.FindRoot(), "data", "storage"), storage);
		string save = ReturningSave();

		using (Own own = new Own(storage, save))
		{
			Assert.True(own.WaitFor(() => Confirming(own.Session)), own.Session.Show());
			own.Session.Execute("tap downloadconf/ButtonYes");
			Assert.True(own.WaitFor(() => TitleOpen(own.Session)), own.Session.Show());
		}

		string param = Path.Combine(save, sysResources.ConvertNameToCipherName(PARAM_PACK));
		string item = Path.Combine(save, sysResources.ConvertNameToCipherName(ITEM_PACK));
		string sound = Path.Combine(save, sysResources.ConvertNameToCipherName("Common3/CueSheetSeAcb.org"));
		string message = Path.Combine(save, sysResources.ConvertNameToCipherName(MESSAGE_PACK_JA));
		string equip = Path.Combine(save, sysResources.ConvertNameToCipherName("Common2/GUI/Equip.pack"));
		byte[] paramBytes = File.ReadAllBytes(param);
		byte[] messageBytes = File.ReadAllBytes(message);
		DateTime equipWritten = File.GetLastWriteTimeUtc(equip);

		File.WriteAllText(param, "spoiled");
		File.WriteAllText(item, "spoiled");
		File.Delete(sound);
		File.AppendAllText(Path.Combine(storage, "Common1_ja", "Message.pack", "Message.txt"), "\n");

		using (Own own = new Own(storage, save))
		{
			Assert.True(own.WaitFor(() => Confirming(own.Session)), own.Session.Show());
			own.Session.Execute("tap downloadconf/ButtonYes");
			Assert.True(own.WaitFor(() => TitleOpen(own.Session)), own.Session.Show());
		}
		Assert.Equal(paramBytes, File.ReadAllBytes(param));
		Assert.Equal("spoiled", File.ReadAllText(item));
		Assert.True(File.Exists(sound));
		Assert.NotEqual(messageBytes, File.ReadAllBytes(message));
		Assert.Equal(equipWritten, File.GetLastWriteTimeUtc(equip));
	}

	/// <summary>
	/// A pack as sysFileUtil reads it: entries are found by file name whatever the extension
	/// asked (sysResources looks them up both with and without it), a plain body is handed back
	/// as it is, and an encrypted one or a file without the pack tag gives nothing.
	/// </summary>
	[Fact]
	public void PackEntriesAreFoundByNameWithOrWithoutExtensionAndOnlyPlainBodiesRead()
	{
		byte[] body = Encoding.UTF8.GetBytes("{\"a\":1}");
		MemoryStream pack = new MemoryStream();
		BinaryWriter w = new BinaryWriter(pack);
		w.Write(Encoding.ASCII.GetBytes("PACK")); w.Write(2); w.Write(0L);
		int offset = sysFileUtil.PACKING_HEADERSIZE + 2 * sysFileUtil.PACKING_INFOSIZE;
		foreach (string name in new[] { "StageParam.txt", "Item_100_free.png" })
		{
			byte[] n = new byte[64];
			Encoding.UTF8.GetBytes(name).CopyTo(n, 0);
			w.Write(n); w.Write(offset); w.Write(sysFileUtil.FILE_HEADERSIZE + body.Length);
			offset += sysFileUtil.FILE_HEADERSIZE + body.Length;
		}
		for (int cipher = 0; cipher < 2; cipher++)
		{
			w.Write(Encoding.ASCII.GetBytes("BIN\0")); w.Write(body.Length); w.Write(cipher); w.Write(0); w.Write(body);
		}
		byte[] bytes = pack.ToArray();

		Assert.Null(sysFileUtil.GetPackHeader(Encoding.ASCII.GetBytes("BIN\0aaaaaaaaaaaa"), true));
		sysFileUtil.PackHeader header = sysFileUtil.GetPackHeader(bytes, true);
		header.list = sysFileUtil.GetPackInfoHeader(header, bytes.Skip(sysFileUtil.PACKING_HEADERSIZE).ToArray());
		Assert.Same(header.GetInfo("StageParam.txt"), header.GetInfo("StageParam"));
		Assert.Equal("Item_100_free.png", header.GetInfo("Item_100_free").name);
		Assert.Null(header.GetInfo("Item_100"));

		for (int i = 0; i < 2; i++)
		{
			sysFileUtil.PackInfo info = header.list[i];
			byte[] data = bytes.Skip(info.offset).Take(info.length).ToArray();
			Assert.Equal(sysFileUtil.BINARY_TAG, sysFileUtil.GetFileTag(data));
			byte[] read = sysFileUtil.BinaryDecode(sysFileUtil.GetFileHeader(data), null, data);
			Assert.Equal(i == 0 ? body : null, read);
		}
	}

	/// <summary>
	/// A master data table may leave out a list it does not use: the decode goes on without it
	/// (the old table stays, or the list stays empty) instead of failing on it.
	/// </summary>
	[Fact]
	public void TablesWithoutAnOptionalListStillDecode()
	{
		try
		{
			Assert.True(appItemParam.Decode(new LitJsonWrapper("{\"generator\":[],\"droplist\":[],\"cmn\":{\"Item_000\":{\"candy1\":[{\"rank\":1}]}}}")));
			Assert.True(appItemParam.isValid);
			Assert.Equal(0, appItemParam.GetItemSpNum());
			Assert.True(appItemParam.GetItemData("Item_000").isAppleCandy);

			// A drop list whose first rarity has no items: a rank-3 box still draws the rank-3 item.
			Assert.True(appItemParam.Decode(new LitJsonWrapper("{\"droplist\":[{\"id\":\"DropList100000\",\"array\":[{\"id\":\"st01\",\"array\":[{\"array\":[]},"
				+ "{\"array\":[{\"id\":\"Item_203\",\"incidence\":100}]},{\"array\":[{\"id\":\"Item_205\",\"incidence\":100}]}]}]}],\"cmn\":{}}")));
			Assert.Equal("Item_205", appItemParam.GetLotteryItem("100000", "st01", 2));
			Assert.Null(appItemParam.GetLotteryItem("100000", "st01", 0));

			Assert.True(appStageParam.Decode(new LitJsonWrapper("{\"area\":[{\"id\":\"100000\",\"stage\":[{\"id\":\"st01\"}]}],\"free\":[],\"tuto\":[]}")));
			Assert.Equal(0, appStageParam.GetStageData("100000", "st01").GetChunkGroupNum());

			appLevelTable.Decode(new LitJsonWrapper("{\"formLevelTable\":[{\"id\":\"chopperDefault\",\"array\":[{\"totalXP\":0}]}]}"));
			Assert.True(appLevelTable.Decode(new LitJsonWrapper("{\"other\":1}")));
			Assert.Equal(1, appLevelTable.GetLevelMax("chopperDefault"));
		}
		finally
		{
			// The next scene decodes the shipped tables again.
			appItemParam.SetReload();
			appStageParam.SetReload();
			appLevelTable.SetReload();
		}
	}

	private static void CopyTree(string from, string to)
	{
		foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
		{
			Directory.CreateDirectory(dir.Replace(from, to));
		}
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			File.Copy(file, file.Replace(from, to));
		}
	}

	/// <summary>A start as Play makes one, against a server stand-in serving its own storage copy.</summary>
	private sealed class Own : IDisposable
	{
		private readonly GameServer.Server m_Server;
		public readonly Session Session;

		public Own(string storage, string save)
		{
			EngineHost.Reset();
			m_Server = new GameServer.Server(storage, Path.Combine(Session.FindRoot(), "stubs", "GameServer", "api"));
			m_Server.Start();
			Session = new Session(Session.FindRoot(), m_Server.BaseUrl, save);
			Session.Start();
		}

		public bool WaitFor(Func<bool> condition)
		{
			for (int frame = 0; frame < 900 && !condition(); frame++) EngineHost.Step();
			return condition();
		}

		public void Dispose()
		{
			Session.Dispose();
			m_Server.Dispose();
			EngineHost.Reset();
		}
	}
}
