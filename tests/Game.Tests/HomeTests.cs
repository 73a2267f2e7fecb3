/*
 * Drives the game as a returning player through the Home scene and checks what its screens show,
 * what they ask the server and what they save. Each test builds a Play from a saved UUID, optional
 * extra prefs and per-API answer overrides. It reaches Home through the title's START and the
 * download prompt, then closes the entry notices in their fixed order before acting. Requests are
 * checked through Asked, and local state through appUserParam, the saved prefs file and the
 * CriAtom volumes.
 */
using System.Globalization;

// The Home scene (HomeManager, appHomeMainView and the HUD): the player's data, stamina and the menus,
// adding stamina, news and presents, settings, the daily missions and sound through AudioController.
// Each starts as a returning player: a saved UUID, the title, START.
public class HomeTests
{
	private const string UUID = "9e4b1c7a-6d2f-4a8e-b3c5-1f0a7d9e2b64";

	private static void OpenView(Play play, string command, string id, float seconds = 10f)
	{
		Helpers.OpenView(play, command, id, seconds);
		// A moment, as a person takes: the HUD's back button comes back once the view takes input.
		play.Do("wait 0.1");
	}

	private static bool Active(Play play, string path)
	{
		// A path counts as shown when Session.Find returns an object for it.
		return play.Session.Find(path) != null;
	}

	/// <summary>A returning player at the title (PREFS: the saved prefs besides the UUID), the server
	/// answering as its files say except for the answers given.</summary>
	private static Play Title(string prefs = "", params (string api, string json)[] answers)
	{
		// Waiting for the title makes every test start from the same screen.
		Play play = Play.Returning(UUID, prefs, answers);
		Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
		return play;
	}

	/// <summary>START, the download: Home opens with the news.</summary>
	private static void EnterHome(Play play)
	{
		play.Do("tap Anchor_Center/start");
		// START leads to a download confirmation; the test waits for its yes button before
		// tapping.
		Assert.True(play.WaitFor(() => play.Session.Find("downloadconf/ButtonYes") != null), play.Show());
		// The download can take a while, so the news gets 30 seconds instead of the default 10.
		OpenView(play, "tap downloadconf/ButtonYes", "systemNotification", 30f);
	}

	/// <summary>The news closed: the weekly results, the presents and the day's missions follow.</summary>
	private static void CloseEntryNotices(Play play)
	{
		OpenView(play, "tap Panel_NewsList(Clone)/Anchor_TopCenter/Window/BG/Button/Ok", "scoreReward");
		OpenView(play, "tap Window/Button/Close", "distanceReward");
		// Three presents wait on the server: the first present view opens here, each OK shows the
		// next, and the third OK opens the missions.
		OpenView(play, "tap Window/Button/Close", "present");
		OpenView(play, "tap Window/BG/Button/Ok", "present");
		OpenView(play, "tap Window/BG/Button/Ok", "present");
		OpenView(play, "tap Window/BG/Button/Ok", "mission");
		// Opened by the entry chain, the missions have a Close button of their own, unlike when
		// opened from the HUD.
		OpenView(play, "tap Normal/BG/Button/Close", "homeMain");
	}

	private static Play AtHome(string prefs = "", params (string api, string json)[] answers)
	{
		Play play = Title(prefs, answers);
		EnterHome(play);
		CloseEntryNotices(play);
		return play;
	}

	private static int StaminaIcons(Play play)
	{
		// Counts the stamina icons named 1 to 5 that are shown; the count equals the stamina, 3
		// for the default answer.
		return Enumerable.Range(1, 5).Count(i => Active(play, "StaminaWindow/Contents/" + i));
	}

	// ---- Home ----

	[Fact]
	public void HomeShowsThePlayerAndStaminaItsMenusOpenTheirScreensAndTheBackKeyLeavesForTheTitle()
	{
		using (Play play = AtHome())
		{
			Assert.Equal("Runner", LabelText(play, "Panel_HomeUI/IDname"));
			Assert.Equal(Message("Common", "Label", "level") + "5", LabelText(play, "Panel_HomeUI/Ch_Lv/Label"));
			Assert.Equal("1500", LabelText(play, "Panel_HomeUI/AppleCandyNumber"));
			Assert.Equal("30", LabelText(play, "Panel_HomeUI/StarNumber"));
			Assert.Equal(3, StaminaIcons(play));
			// At 3 stamina the add button is hidden; the zero-stamina tests below show it.
			Assert.False(Active(play, "StaminaWindow/Button_Add"));
			Assert.Equal("Title", LabelText(play, "Panel_HomeUI/ButtonBack/Label"));

			// These two views are closed with the Escape key rather than the HUD back button.
			foreach ((string button, string view) in new[] { ("System/Button", "systemSetting"), ("Button_dailymisson", "mission") })
			{
				OpenView(play, "tap " + button, view);
				OpenView(play, "key Escape", "homeMain");
			}
			foreach ((string button, string view) in new[] { ("IslandMode/Button", "homeStageSelect"), ("FreeRunMode/Button", "homeFreeRun"), ("ChopperRoom/Button", "homeMyRoom"),
				("Shop/Button", "shopMain"), ("Button_hammer/Button", "workshopMain") })
			{
				OpenView(play, "tap " + button, view);
				// While a screen is on top, the HUD's button reads Back instead of Title.
				Assert.Equal("Back", LabelText(play, "Panel_HomeUI/ButtonBack/Label"));
				// The HUD's back button takes touches while the screen on top takes input.
				Assert.True(play.WaitFor(() => ViewIsOpen(view) && play.Session.Find("Panel_HomeUI/ButtonBack").GetComponent<UIButton>().isEnabled), play.Show());
				OpenView(play, "tap Panel_HomeUI/ButtonBack", "homeMain");
			}

			// The inbox, signed out of Facebook: the inbox asks to connect first.
			OpenView(play, "tap Button_inbox", "popup");
			// The inbox opens under the connect popup, so both are on the view stack above Home.
			Assert.Equal(new[] { "homeMain", "receiveStamina", "popup" }, Session.ViewStack());
			OpenView(play, "tap window/btn_close", "homeMain");

			play.Do("key Escape");
			// Escape at Home leaves the scene: the title manager takes over, with 30 seconds
			// allowed.
			Assert.True(play.WaitFor(() => ManagerBase.current is TitleManager && ViewIsOpen("title"), 30f), play.Show());
		}
	}

	[Fact]
	public void StaminaRecoversOnTheHudAsTimePasses()
	{
		using (Play play = AtHome())
		{
			// player/get: 3 of 5, the next point in 30 s; the HUD counts down and adds it.
			string left = LabelText(play, "StaminaWindow/Label");
			// Under 30 seconds remain, so the label reads anything from 00:00 to 00:29.
			Assert.Matches(@"^00:[0-2]\d$", left);
			play.Do("wait 30");
			Assert.Equal(4, appUserParam.current.Stamina);
			Assert.Equal(4, StaminaIcons(play));
			TimeSpan next = TimeSpan.ParseExact(LabelText(play, "StaminaWindow/Label"), @"mm\:ss", CultureInfo.InvariantCulture);
			// After the point is added the count restarts, with between 560 and 600 seconds left,
			// that is 09:20 to 10:00.
			Assert.InRange(next.TotalSeconds, 560, 600);
			// At 4 of 5 the Max mark stays hidden.
			Assert.False(Active(play, "StaminaWindow/Max"));
		}
	}

	// ---- stamina ----

	private static string NoStamina(bool withItem)
	{
		return Answer("player/get", get =>
		{
			get["stamina_info"]["stamina"] = 0;
			if (!withItem)
			{
				// Removing Item_161 from the items takes away the stamina drink the add menu would
				// otherwise use.
				get["item_list"].AsObject().Remove("Item_161");
			}
		});
	}

	[Fact]
	public void AtZeroStaminaTheAddButtonUsesAStaminaItem()
	{
		using (Play play = AtHome("", ("player/get", NoStamina(true))))
		{
			Assert.Equal(0, StaminaIcons(play));
			OpenView(play, "tap StaminaWindow/Button_Add", "addStamina");
			appItemParam.ItemData drink = appItemParam.GetItemData("Item_161");
			// The info00 text has the drink's name in place of <name> and 1, the number owned, in
			// its {0}.
			Assert.Equal(string.Format(Message("Panel_Home", "Label", "info00").Replace("<name>", drink.GetName()), 1), LabelText(play, "window/Label/LabelINFO"));

			OpenView(play, "tap ButtonTriple/btn_YES", "homeMain");
			// Asked gives each request as its API name, a space and its JSON body.
			Assert.Equal("stamina/recovery {\"item_id\":\"Item_161\"}", Asked(play, "stamina/recovery").Single());
			// stamina/recovery: full, no drink left.
			Assert.Equal(5, StaminaIcons(play));
			Assert.True(Active(play, "StaminaWindow/Max"));
			Assert.False(Active(play, "StaminaWindow/Button_Add"));
			Assert.Equal(0, appUserParam.current.GetItemNum("Item_161"));
		}
	}

	[Fact]
	public void WithoutAStaminaItemTheAddMenuOffersTheShopAndResumeRefreshesStamina()
	{
		// The news answer's item_list is emptied too, since the news also hands out items and
		// would otherwise bring the drink back.
		using (Play play = AtHome("", ("player/get", NoStamina(false)), ("master/news", Answer("master/news", news => news["item_list"] = new JsonObject()))))
		{
			OpenView(play, "tap StaminaWindow/Button_Add", "addStamina");
			appItemParam.ItemData drink = appItemParam.GetItemData("Item_161");
			Assert.Equal(Message("Panel_Home", "Label", "info01").Replace("<name>", drink.GetName()), LabelText(play, "window/Label/LabelINFO"));
			play.Do("tap ButtonTriple/btn_YES");
			// The shop is checked as the top of the view stack, and no recovery request may be
			// made.
			Assert.True(play.WaitFor(() => Session.ViewStack().Last() == "shopMain"), play.Show());
			Assert.Empty(Asked(play, "stamina/recovery"));
		}

		// A second session with the default answers checks the refresh on resume.
		using (Play play = AtHome())
		{
			// Back from the background, Home asks the server for the stamina again.
			play.Session.Server.SetAnswer("stamina/info", "{\"stamina_info\":{\"stamina\":1,\"stamina_max\":5,\"next_recovery_time\":300}}");
			play.Do("pause");
			Assert.True(play.WaitFor(() => Asked(play, "stamina/info").Length == 1 && StaminaIcons(play) == 1), play.Show());
			// 300 seconds to the next point show as 05:00.
			Assert.Equal("05:00", LabelText(play, "StaminaWindow/Label"));
		}
	}

	// ---- news and presents ----

	[Fact]
	public void TheNewsListsTheServersNewsAndItsDetailThenThePresentsFollowOneByOne()
	{
		// The first news body holds links: a stray closing tag, then a link opened inside another.
		string body = "see [url=http://x/a]the list[/url] or the stray [/url] tag.\n[url=http://x/a]the list and [url=http://x/b]more";
		// The news keyed "1" is the first row, News000, whose detail is opened below.
		using (Play play = Title("", ("master/news", Answer("master/news", news => news["news_list"]["1"]["body"] = body))))
		{
			EnterHome(play);
			Assert.Equal("Welcome to the islands", LabelText(play, "Grid/News000/text"));
			Assert.Equal("Weekly ranking", LabelText(play, "Grid/News001/text"));
			// The news brings the candy, items and presents waiting on the server.
			Assert.Equal("1500", LabelText(play, "Panel_HomeUI/AppleCandyNumber"));
			// The stamina drink arrives with the news, one of it, in the special items.
			Assert.Equal(1, appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, "Item_161").Num);

			OpenView(play, "tap News001/ButtonDetail", "newsDetail");
			Assert.Equal("Weekly ranking", LabelText(play, "Panel_LawWindow(Clone)/Anchor_TopCenter/Window/BG/Title/LabelTitle"));
			// The detail text is checked by its end only.
			Assert.EndsWith("The weekly ranking resets every Monday.", LabelText(play, "Text/ScrollView/info"));
			OpenView(play, "tap Panel_LawWindow(Clone)/Anchor_TopCenter/Window/BG/Button/Ok", "systemNotification");
			// Its links are coloured and underlined; the text reads as the server gave it.
			OpenView(play, "tap News000/ButtonDetail", "newsDetail");
			string text = LabelText(play, "Text/ScrollView/info");
			Assert.Contains("[0000ff][u][url=http://x/b]more", text);
			// Stripping every bracketed tag leaves the server's text, so the stray [/url] leaves a
			// double space before "tag".
			Assert.Equal("see the list or the stray  tag.\nthe list and more", System.Text.RegularExpressions.Regex.Replace(text, @"\[[^\]]*\]", ""));
			OpenView(play, "tap Panel_LawWindow(Clone)/Anchor_TopCenter/Window/BG/Button/Ok", "systemNotification");

			OpenView(play, "tap Panel_NewsList(Clone)/Anchor_TopCenter/Window/BG/Button/Ok", "scoreReward");
			OpenView(play, "tap Window/Button/Close", "distanceReward");
			OpenView(play, "tap Window/Button/Close", "present");
			Assert.Equal(Message("Panel_Present", "Label", "info01"), LabelText(play, "Window/BG/Title/LabelTitle"));
			Assert.Equal("A stamina drink for you.", LabelText(play, "ItemInfo/LabelTitle"));
			Assert.Equal("Stamina drink x1", LabelText(play, "ItemInfo/Label"));
			OpenView(play, "tap Window/BG/Button/Ok", "present");
			Assert.Equal("Thank you for playing!", LabelText(play, "ItemInfo/LabelTitle"));
			Assert.Equal("Candy x300", LabelText(play, "ItemInfo/Label"));
			OpenView(play, "tap Window/BG/Button/Ok", "present");
			// The third present is a recipe, labelled with its name only.
			Assert.Equal(appRecipeParam.GetRecipeData("Recipe_00004").GetName(), LabelText(play, "ItemInfo/Label"));
			// Then the day's missions, once a day.
			OpenView(play, "tap Window/BG/Button/Ok", "mission");
			// Showing the missions saves today's date as the mission check date.
			Assert.Equal(DateTime.Now.Date, OP13PlayerPrefs.Instance.GetMissionCheckDate().Date);
			OpenView(play, "tap Normal/BG/Button/Close", "homeMain");
		}
	}

	// ---- settings ----

	[Fact]
	public void SettingsVolumeSlidersAreSavedAndAppliedToTheSound()
	{
		using (Play play = AtHome())
		{
			OpenView(play, "tap System/Button", "systemSetting");
			// With no saved volume, the BGM slider starts at full.
			Assert.Equal(1f, play.Session.Find("BGM/Slider").GetComponent<UISlider>().value);
			play.Do("type BGM/Slider 0.3");
			play.Do("type SE/Slider 0.6");
			// Typing into a slider sets its category volume at once.
			Assert.Equal(0.3f, CriAtom.GetCategoryVolume("BGM"));
			Assert.Equal(0.6f, CriAtom.GetCategoryVolume("SE"));
			// The volumes are also written to playerprefs.json in the save directory.
			JsonObject saved = JsonNode.Parse(File.ReadAllText(Path.Combine(play.SaveDir, "playerprefs.json"))).AsObject();
			Assert.Equal(0.3f, (float)saved["BGM_VOLUME"]);
			Assert.Equal(0.6f, (float)saved["SE_VOLUME"]);
		}
	}

	[Fact]
	public void SettingsRenameSendsTheNewNameAndHomeShowsIt()
	{
		using (Play play = AtHome())
		{
			OpenView(play, "tap System/Button", "systemSetting");
			OpenView(play, "tap Grid/button05", "name");
			play.Do("type UserName/Windows/TextBox Hero");
			OpenView(play, "tap UserName/Button_Start", "systemSetting");
			// The rename sends exactly one player/setname request carrying the new nickname.
			Assert.Equal("player/setname {\"nickname\":\"Hero\"}", Asked(play, "player/setname").Single());
			Assert.Equal("Hero", LabelText(play, "Panel_HomeUI/IDname"));
		}
	}

	[Fact]
	public void SettingsOpenTheHelpPagesTheWebPagesAndTheCopyright()
	{
		using (Play play = AtHome())
		{
			OpenView(play, "tap System/Button", "systemSetting");
			OpenView(play, "tap Grid/button00", "systemHelp");
			Assert.Equal(Message("Panel_HowtoPlay", "Page00", "info00"), LabelText(play, "Grid/000/Howto_label/Label_01"));
			// Help has two pages: on the first the previous-page arrow is hidden, and on the last
			// the next-page arrow is.
			Assert.Equal("1/2", LabelText(play, "PageNoLabel/Label_00"));
			Assert.False(Active(play, "Button_arrow/Page_Previous"));
			play.Do("tap Button_arrow/Page_Next");
			// A second lets the page turn finish before the page number is read.
			play.Do("wait 1");
			Assert.Equal("2/2", LabelText(play, "PageNoLabel/Label_00"));
			Assert.False(Active(play, "Button_arrow/Page_Next"));
			OpenView(play, "tap Anchor_Topleft/Button_back", "systemSetting");

			// FAQ: the web view over a hidden HUD.
			OpenView(play, "tap Grid/button01", "systemFAQ");
			// The web view hides the HUD by setting its panel alpha to 0, and closing it restores
			// 1.
			Assert.Equal(0f, play.Session.Find("Panel_HomeUI").GetComponent<UIPanel>().alpha);
			OpenView(play, "tap Anchor_TopLeft/Button_close", "systemSetting");
			Assert.Equal(1f, play.Session.Find("Panel_HomeUI").GetComponent<UIPanel>().alpha);

			// Terms: the law menu; the copyright text comes from the storage server.
			OpenView(play, "tap Grid/button03", "systemLawMenu");
			OpenView(play, "tap Grid/Button_Copyrioght", "systemCopyright");
			Assert.Equal(appMessageParam.GetMessageArray(appMessageParam.Category.TEXT, "Copyright").GetString("Label", "title"), LabelText(play, "Panel_LawWindow(Clone)/Anchor_TopCenter/Window/BG/Title/LabelTitle"));
			string license = File.ReadAllText(Path.Combine(Session.FindRoot(), "data", "storage", "license_android.txt"));
			Assert.Equal(license, LabelText(play, "Text/ScrollView/info"));
			OpenView(play, "tap Panel_LawWindow(Clone)/Anchor_TopCenter/Window/BG/Button/Ok", "systemLawMenu");
			OpenView(play, "tap Grid/Button_Privacy", "webview");
			OpenView(play, "tap Anchor_TopLeft/Button_close", "systemLawMenu");
			OpenView(play, "tap Panel_HomeUI/ButtonBack", "systemSetting");
		}
	}

	[Fact]
	public void SettingsShowTheBuyingHistoryTheNewsAndTheLanguages()
	{
		using (Play play = AtHome())
		{
			OpenView(play, "tap System/Button", "systemSetting");
			OpenView(play, "tap Grid/button04", "systemBuyingHistory");
			// The buying history makes one shop/history request; its first row is the stamina
			// drink at $0.99.
			Assert.Single(Asked(play, "shop/history"));
			Assert.Equal(appItemParam.GetItemData("Item_161").GetName(), LabelText(play, "Grid/List000/BG/Info"));
			Assert.Equal("$0.99", LabelText(play, "Grid/List000/BG/price"));
			OpenView(play, "tap Panel_HomeUI/ButtonBack", "systemSetting");

			OpenView(play, "tap Grid/button02", "systemNotification");
			// master/news has now been asked twice: once on entering Home and once for this list.
			Assert.Equal(2, Asked(play, "master/news").Length);
			Assert.Equal("Welcome to the islands", LabelText(play, "Grid/News000/text"));
			OpenView(play, "tap Panel_NewsList(Clone)/Anchor_TopCenter/Window/BG/Button/Ok", "present");
			// The presents are tapped through however many there are, until the settings come
			// back.
			while (ViewIsOpen("present"))
			{
				play.Do("tap Window/BG/Button/Ok");
				play.WaitFor(() => ViewIsOpen("present") || ViewIsOpen("systemSetting"));
				play.Do("wait 0.1");
			}
			Assert.True(ViewIsOpen("systemSetting"), play.Show());

			OpenView(play, "tap Grid/button06", "language");
			// Languages open over the settings, which stay on the stack.
			Assert.Equal(new[] { "homeMain", "systemSetting", "language" }, Session.ViewStack());
		}
	}

	// ---- missions ----

	[Fact]
	public void TheDailyMissionButtonShowsTheMissionTabsWithTheClearedStamp()
	{
		using (Play play = AtHome())
		{
			OpenView(play, "tap Button_dailymisson", "mission");
			string[] tabs = { "Easy", "Normal", "Hard" };
			for (int i = 0; i < tabs.Length; i++)
			{
				// Tab i shows the player's i-th held mission: 0 Easy, 1 Normal, 2 Hard.
				appMissionParam.MissionData data = appUserParam.current.GetHaveMissionData(i);
				Assert.Equal(data.GetDesc(), LabelText(play, tabs[i] + "/BG/Subject/Label"));
				// The target is shown as a whole number.
				Assert.Equal(((int)data.TargetValue).ToString(), LabelText(play, tabs[i] + "/BG/Mission/max"));
			}
			// Mission_001 is cleared: its tab has the stamp; the others are still a challenge.
			Assert.True(Active(play, "Easy/BG/Stamp/Sprite"));
			Assert.False(Active(play, "Easy/BG/Challenge"));
			Assert.False(Active(play, "Normal/BG/Stamp/Sprite"));
			Assert.True(Active(play, "Normal/BG/Challenge"));
			// The Normal mission's progress reads 3.
			Assert.Equal("3", LabelText(play, "Normal/BG/Mission/now"));
			// Opened from the HUD it closes with the HUD's back button.
			Assert.False(Active(play, "Normal/BG/Button/Close"));
			// The HUD's back button must be enabled before it is tapped to leave the missions.
			Assert.True(play.WaitFor(() => play.Session.Find("Panel_HomeUI/ButtonBack").GetComponent<UIButton>().isEnabled), play.Show());
			OpenView(play, "tap Panel_HomeUI/ButtonBack", "homeMain");
		}
	}

	// ---- sound ----

	[Fact]
	public void HomePlaysItsMusicAndButtonSoundsAtTheSavedVolumes()
	{
		// The cue sheets are cleared so the count below holds only what this session loads.
		CriAtom.CueSheets.Clear();
		// Saved volumes of 0.25 and 0.5 are set before start and must reach both the mixer and the
		// sliders.
		using (Play play = AtHome(",\"BGM_VOLUME\":0.25,\"SE_VOLUME\":0.5"))
		{
			Assert.True(AudioController.IsPlaying("bgm14"));
			Assert.Equal(0.25f, CriAtom.GetCategoryVolume("BGM"));
			Assert.Equal(0.5f, CriAtom.GetCategoryVolume("SE"));
			// The built-in, SE, Home and stage banks, and the music banks of the sound table.
			Assert.Equal(4 + appSoundParam.GetBgmDataNum(), CriAtom.CueSheets.Count);

			OpenView(play, "tap System/Button", "systemSetting");
			// Each OK sound ends a frame after it starts, so AudioController's limit of ten alike is never reached.
			for (int i = 0; i < 20; i++) play.Do("tap SE/Slider");
			play.Do("wait 0.1");
			// After the wait, none of the twenty OK sounds is still playing.
			Assert.False(AudioController.IsPlaying(GameDefines.SE_OK));
			play.Do("tap SE/Slider");
			// A single new tap plays OK again, so the earlier taps did not block it.
			Assert.True(AudioController.IsPlaying(GameDefines.SE_OK));
			// The taps leave the sliders unmoved, still at the saved volumes.
			Assert.Equal(0.25f, play.Session.Find("BGM/Slider").GetComponent<UISlider>().value);
			Assert.Equal(0.5f, play.Session.Find("SE/Slider").GetComponent<UISlider>().value);
		}
	}
}
