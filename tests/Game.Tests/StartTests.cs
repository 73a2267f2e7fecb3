// The start (Title scene): the first start (language, notices, rules, name entry, player/create,
// the first tutorial), the returning start (player/get, Home) and the local save across a restart.
public class StartTests
{
	/// <summary>Taps START on the name view with NAME typed (null: nothing typed) and checks the refusal popup.</summary>
	private static void NameIsRefused(Play play, string name, string errorId)
	{
		if (name != null) play.Do("type TextBox " + name);
		OpenView(play, "tap Button_Start", "popup");
		string expected = appLocalMessageParam.GetMessageArray(appLocalMessageParam.Category.COMMON, "Panel_NameEntry").GetString("Error", errorId);
		Assert.Equal(expected, LabelText(play, "window/Label/LabelINFO"));
		OpenView(play, "tap ButtonOne/btn_YES", "name");
		Assert.Equal("", play.Session.Find("Windows/TextBox").GetComponent<UIInput>().value);
		Assert.False(OP13PlayerPrefs.Instance.HasUUID());
	}

	[Fact]
	public void FirstStartGoesThroughLanguageRulesAndNameEntryToTheFirstTutorial()
	{
		using (Play play = new Play())
		{
			Assert.True(play.WaitFor(() => ViewIsOpen("language")), play.Show());
			play.Do("wait 1");
			play.Do("tap Grid/en");
			OpenView(play, "tap ButtonOK", "freemium");
			OpenView(play, "tap Window/BG/Button/Ok", "rule");
			OpenView(play, "tap Button_rule/rule", "webview");
			OpenView(play, "tap Button_close", "rule");
			OpenView(play, "tap Button_rule/privacy", "webview");
			OpenView(play, "tap Button_close", "rule");
			OpenView(play, "tap Button_ok/ok", "title");
			OpenView(play, "tap Anchor_Center/start", "name");

			// Empty, longer than 10, and holding a double quote or a backslash: refused, nothing sent.
			NameIsRefused(play, null, "info01");
			NameIsRefused(play, "ABCDEFGHIJK", "info00");
			NameIsRefused(play, "Ru\"n", "info00");
			NameIsRefused(play, "Ru\\n", "info00");

			play.Do("type TextBox Kaito");
			play.Do("tap Button_Start");
			Assert.True(play.WaitFor(() => Application.loadedLevelName == "Game"), play.Show());
			// The UUID the request went out with is saved, the server's player/get carries the name.
			string uuid = OP13PlayerPrefs.Instance.GetUUID();
			Assert.True(OP13PlayerPrefs.Instance.HasUUID());
			Assert.Contains(uuid, File.ReadAllText(Path.Combine(play.SaveDir, "playerprefs.json")));
			Assert.Equal("Kaito", appUserParam.current.GetNickname());
			Assert.True(ManagerBase.current.ShouldStart_Tutorial1);
		}
	}

	[Fact]
	public void ReturningStartFetchesThePlayerAndStartGoesHome()
	{
		string save = Play.SaveWith("5d0c6b1e-2f4a-4b8e-9c37-1a2b3c4d5e6f");
		string getAnswer = File.ReadAllText(Path.Combine(Session.FindRoot(), "stubs", "GameServer", "api", "player", "get.json"));
		long publicId = JsonDocument.Parse(getAnswer).RootElement.GetProperty("public_id").GetInt64();
		using (Play play = new Play(save))
		{
			Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
			Assert.Equal(publicId, appUserParam.current.GetPublicId());
			play.Do("wait 1");
			play.Do("tap Anchor_Center/start");
			Assert.True(play.WaitFor(() => Application.loadedLevelName == "Home" && ManagerBase.current is HomeManager), play.Show());
			// The server has the first tutorial done, and the fetched data is still the current user's.
			Assert.False(ManagerBase.current.ShouldStart_Tutorial1);
			Assert.Equal(publicId, appUserParam.current.GetPublicId());
		}
	}

	[Fact]
	public void LocalSaveSurvivesARestart()
	{
		string save = Directory.CreateTempSubdirectory("game-save").FullName;
		try
		{
			using (Play play = new Play(save))
			{
				Assert.True(play.WaitFor(() => ViewIsOpen("language")), play.Show());
			play.Do("wait 1");
				play.Do("wait 1");
				play.Do("tap Grid/ja");
				OpenView(play, "tap ButtonOK", "freemium");
				// What the name entry, the settings, an unverified purchase and a stage result save.
				OP13PlayerPrefs.Instance.SetUUID("7e1f0a2b-3c4d-4e5f-8a9b-0c1d2e3f4a5b");
				OP13PlayerPrefs.Instance.Save();
				ManagerBase.current.SetBGMVolume(0.25f);
				ManagerBase.current.SetSEVolume(0.5f);
				OP13PlayerPrefs.Instance.SetUnsettledItem("sign", "price", "code", "value");
				OP13PlayerPrefs.Instance.SetBestDistanceAtNoon(0, 1234);
				OP13PlayerPrefs.Instance.Save();
			}
			// A new process starts with the engine's volumes untouched.
			AudioController.SetCategoryVolume("BGM", 1f);
			AudioController.SetCategoryVolume("SE", 1f);

			using (Play play = new Play(save))
			{
				string sign, price, code, value;
				Assert.True(OP13PlayerPrefs.Instance.GetUnsettledItem(out sign, out price, out code, out value));
				Assert.Equal(new[] { "sign", "price", "code", "value" }, new[] { sign, price, code, value });
				Assert.Equal("7e1f0a2b-3c4d-4e5f-8a9b-0c1d2e3f4a5b", OP13PlayerPrefs.Instance.GetUUID());
				Assert.Equal(sysLanguage.JAPANESE, OP13PlayerPrefs.Instance.GetLanguage());
				Assert.Equal(1234, OP13PlayerPrefs.Instance.GetBestDistanceAtNoon(0));

				// The boot applied the volumes and retried the purchase: the server's 471 is shown and
				// settles it; the saved UUID then opens the title at once.
				Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null), play.Show());
				play.Do("tap check/ButtonOK");
				Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
				Assert.Equal(0.25f, CriAtom.GetCategoryVolume("BGM"));
				Assert.Equal(0.5f, CriAtom.GetCategoryVolume("SE"));
				Assert.False(OP13PlayerPrefs.Instance.HasUnsettledItem);
			}
		}
		finally
		{
			// The messages stay loaded in the process: the next start loads them in its own language.
			appLocalMessageParam.Releace();
			appMessageParam.Releace();
		}
	}
}
