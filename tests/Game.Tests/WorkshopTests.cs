// The workshop (recipes, materials and rate items, /api/equip/create, the result, new
// recipes, finding a material) and my room (dress up and /api/equip/set, the item list,
// the forms, the play record). Each starts as a returning player: a saved UUID, the title, START,
// Home.
public class WorkshopTests
{
	/// <summary>
	/// The saved UUID every test here starts from. AtHome and the tutorial test both pass it to
	/// Play.Returning.
	/// </summary>
	private const string UUID = "5d1e7c3a-2b9f-4e6a-8c0d-3f7b1a9e4c26";

	// The buttons that close what Home opens on entry (news, weekly results, presents, missions).
	private static readonly string[] ENTRY_CLOSE = new string[]
	{
		"Panel_NewsList(Clone)/Anchor_TopCenter/Window/BG/Button/Ok", "Window/Button/Close", "Window/BG/Button/Ok", "BG/Button/Close",
	};

	/// <summary>The view ID is on top, in its main state, with nothing left opening or closing.</summary>
	private static bool ViewIsOpen(string id)
	{
		sysViewController views = ManagerBase.current != null ? ManagerBase.current.viewController : null;
		sysViewLayer layer = views != null ? views.GetCurrentLayer() : null;
		// Safe to call while no manager or layer exists yet; it then returns false. The view must
		// be on top, opened, with its first view in its main state, and the controller must not be
		// busy, so a tap made right after it returns true is not lost to a transition.
		return layer != null && layer.GetId() == id && layer.isOpened && layer.views[0].isMainState && !views.isBusy;
	}

	private static void OpenView(Play play, string command, string id, float seconds = 10f)
	{
		play.Do(command);
		// The default wait is 10 seconds. A failure names the command and the view it expected,
		// above the play.Show() dump.
		Assert.True(play.WaitFor(() => ViewIsOpen(id), seconds), command + " -> " + id + "\n" + play.Show());
	}

	private static JsonObject Body(string sent)
	{
		// Drops everything up to and including the first space and parses the rest. For an entry
		// such as `x {"a":1}` it parses `{"a":1}`. If there is no space, IndexOf gives -1 and the
		// whole string is parsed.
		return JsonNode.Parse(sent.Substring(sent.IndexOf(' ') + 1)).AsObject();
	}

	/// <summary>A returning player at Home with the entry notices closed, the server answering as its
	/// files say except for the answers given.</summary>
	private static Play AtHome(params (string api, string json)[] answers)
	{
		// Each (api, json) pair replaces the server's file answer for that api.
		Play play = Play.Returning(UUID, "", answers);
		Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
		play.Do("tap Anchor_Center/start");
		Assert.True(play.WaitFor(() => play.Session.Find("downloadconf/ButtonYes") != null), play.Show());
		play.Do("tap downloadconf/ButtonYes");
		// At most 12 rounds. Each round waits for Home with a layer in its main state, returns if
		// homeMain is on top, and otherwise taps the first ENTRY_CLOSE button present. First
		// throws if none of them is present.
		for (int i = 0; i < 12; i++)
		{
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager && ManagerBase.current.viewController.GetCurrentLayer() != null
				&& ManagerBase.current.viewController.GetCurrentLayer().views[0].isMainState), play.Show());
			if (ViewIsOpen("homeMain"))
			{
				return play;
			}
			play.Do("tap " + ENTRY_CLOSE.First(path => play.Session.Find(path) != null));
			// Gives the closing notice time to leave before the next round looks at the top layer.
			play.Do("wait 0.5");
		}
		// Assert.Fail throws, so the return below only satisfies the compiler.
		Assert.Fail(play.Show());
		return null;
	}

	private static Play InWorkshop(params (string api, string json)[] answers)
	{
		Play play = AtHome(answers);
		OpenView(play, "tap Button_hammer/Button", "workshopMain");
		return play;
	}

	// ---- the workshop ----

	[Fact]
	public void TheWorkshopCraftsTheRecipeWithTheChosenMaterialsAndRateItemAndShowsTheResultAndTheNewRecipe()
	{
		using (Play play = InWorkshop())
		{
			appRecipeParam.RecipeData sweater = appRecipeParam.GetRecipeData("Recipe_00000");
			Assert.Equal(sweater.GetName(), LabelText(play, "RecipeInfo(Recipe_00000)/Item/Label"));
			// The recipe's own rate of 80 is shown before any material or item is added.
			Assert.Equal(string.Format(Message("Panel_Workshop", "Main", "probability"), 80), LabelText(play, "RecipeInfo(Recipe_00000)/Rate"));

			OpenView(play, "tap ButtonStart", "workshopPrep");
			play.Do("tap Grid/Material/ButtonUP");
			play.Do("tap Item/ButtonUP");
			// One extra herb (+5) and the booster (+20) give 80 + 5 + 20 = 105, shown as 100.
			Assert.Equal(string.Format(Message("Panel_Workshop", "ItemConf", "sum"), 100), LabelText(play, "Probability/LabelRate"));
			// Taken before crafting because the result shows it as LabelHad, while LabelHave shows
			// the 1000 that equip/create answers.
			int candy = appUserParam.current.MoneyCandy;

			OpenView(play, "tap ButtonSTART", "workshopResult");
			JsonObject create = Body(Asked(play, "equip/create").Single());
			Assert.Equal("Recipe_00000", (string)create["recipes_id"]);
			// 4 herbs is the recipe's 3 plus the one extra added above; the flowers stay at the
			// required 2.
			Assert.Equal(4, (int)create["item_list"]["Item_200"]["num"]);
			Assert.Equal(2, (int)create["item_list"]["Item_201"]["num"]);
			Assert.Equal(1, (int)create["rate_item_list"]["Item_162"]["num"]);
			// equip/create: success, the candy and items left.
			Assert.Equal(sweater.GetName(), LabelText(play, "Success/Anchor_Center/window/Item/LabelName"));
			Assert.Equal(candy.ToString(), LabelText(play, "Success/Anchor_Center/window/AppleCandy/LabelHad"));
			Assert.Equal("1000", LabelText(play, "Success/Anchor_Center/window/AppleCandy/LabelHave"));
			Assert.Null(play.Session.Find("Failure/Anchor_Center"));

			// The sweater gains the backpack's recipe (Recipe_00100, the backpack owned at +2).
			OpenView(play, "tap Common/Anchor_Center/window/ButtonNext", "workshopNewRecipe");
			// The new recipe is named after the owned backpack with its "+2" level added.
			Assert.Equal(appEquipmentDB.GetEquipData("Equip_100").GetName() + "+2", LabelText(play, "NewRecipe/Anchor_Center/window/Item/LabelName"));
			OpenView(play, "tap NewRecipe/Anchor_Center/window/ButtonNext", "workshopMain");
			// The sweater is owned now, so the reloaded list no longer holds its create recipe.
			Assert.True(play.WaitFor(() => play.Session.Find("RecipeInfo(Recipe_00000)") == null), play.Show());
			Assert.NotNull(play.Session.Find("RecipeInfo(Recipe_00001)"));
		}
	}

	/// <summary>With a second support item that raises the rate, the count goes under the one chosen
	/// (the first) alone.</summary>
	[Fact]
	public void TheRateItemCountGoesUnderTheChosenSupportItemAlone()
	{
		using (Play play = InWorkshop())
		{
			try
			{
				JsonObject items = JsonNode.Parse(File.ReadAllText(Path.Combine(Session.FindRoot(), "data", "storage", "Common2", "Param", "Param.pack", "ItemParam.txt"))).AsObject();
				// Gives Item_163 a support entry with value 20, then decodes the changed table in
				// place of the shipped one.
				items["sp"]["Item_163"] = JsonNode.Parse("{\"sp\":[{\"rank\":1,\"prefab\":\"163\",\"iconName\":\"Item_163\",\"target\":2,\"value\":20}]}");
				Assert.True(appItemParam.Decode(new LitJsonWrapper(items.ToJsonString())));

				OpenView(play, "tap ButtonStart", "workshopPrep");
				play.Do("tap Grid/Material/ButtonUP");
				play.Do("tap Item/ButtonUP");
				OpenView(play, "tap ButtonSTART", "workshopResult");
				JsonObject rates = Body(Asked(play, "equip/create").Single())["rate_item_list"].AsObject();
				// Only the item whose button was tapped is sent, even though Item_163 could also
				// raise the rate.
				Assert.Equal(new[] { "Item_162" }, rates.Select(rate => rate.Key));
			}
			finally
			{
				// The next scene decodes the shipped table again.
				appItemParam.SetReload();
			}
		}
	}

	[Fact]
	public void TheArrowPagesToTheNextRecipeAndMakeCraftsIt()
	{
		using (Play play = InWorkshop())
		{
			play.Do("tap Button_arrow/Page_Next");
			// The Next arrow disappears on the last page, and the start button must be enabled
			// before it can be tapped.
			Assert.True(play.WaitFor(() => Enabled(play, "PanelButtonStart/ButtonStart") && play.Session.Find("Button_arrow/Page_Next") == null), play.Show());
			OpenView(play, "tap ButtonStart", "workshopPrep");
			OpenView(play, "tap ButtonSTART", "workshopResult");
			Assert.Equal("Recipe_00001", (string)Body(Asked(play, "equip/create").Single())["recipes_id"]);
			Assert.Equal(appRecipeParam.GetRecipeData("Recipe_00001").GetName(), LabelText(play, "Success/Anchor_Center/window/Item/LabelName"));
			// equip/create answered this recipe: the coat went up a level, no sweater was made.
			Assert.Equal(2, appUserParam.current.GetEquipment("Equip_001").lv);
			Assert.Null(appUserParam.current.GetEquipment("Equip_002"));
		}
	}

	private static bool Enabled(Play play, string path)
	{
		return play.Session.Find(path).GetComponent<UIButton>().isEnabled;
	}

	[Fact]
	public void TheRateIsTheRecipeRatePlusEachExtraMaterialByRankAndEachRateItemCappedAt100()
	{
		using (Play play = InWorkshop())
		{
			// Recipe_00000: 80%, 3 herbs and 2 flowers (both rank 1: +5 each extra), the booster +20.
			OpenView(play, "tap ButtonStart", "workshopPrep");
			string sum = Message("Panel_Workshop", "ItemConf", "sum");
			Assert.Equal(string.Format(sum, 80), LabelText(play, "Probability/LabelRate"));
			// DOWN is disabled while a material is at its required count.
			Assert.False(Enabled(play, "Grid/Material/ButtonDOWN"));

			play.Do("tap Material(Clone)/ButtonUP");
			// The count shown afterwards is 3, the flowers' 2 plus the one extra, worth +5 at rank
			// 1: 80 + 5 = 85.
			Assert.Equal(string.Format(sum, 85), LabelText(play, "Probability/LabelRate"));
			Assert.Equal("(+5%)", LabelText(play, "Probability/LabelAddRate"));
			Assert.Equal(string.Format(Message("Panel_Workshop", "AddMaterial", "useCount"), 3), LabelText(play, "Material(Clone)/LabelNum"));
			Assert.Equal("/5", LabelText(play, "Material(Clone)/Info/LabelPossession"));
			Assert.True(Enabled(play, "Material(Clone)/ButtonDOWN"));

			// The booster takes it past 100: the rate stops there and no more can be added.
			play.Do("tap Item/ButtonUP");
			// 85 + 20 = 105 is capped at 100, yet LabelAddRate shows the uncapped +25%. Both UP
			// buttons are disabled because the rate cannot rise further.
			Assert.Equal(string.Format(sum, 100), LabelText(play, "Probability/LabelRate"));
			Assert.Equal("(+25%)", LabelText(play, "Probability/LabelAddRate"));
			Assert.False(Enabled(play, "Grid/Material/ButtonUP"));
			Assert.False(Enabled(play, "Item/ButtonUP"));

			// The first DOWN brings the count back to its required 2. The second tap then meets a
			// disabled button and changes nothing.
			play.Do("tap Material(Clone)/ButtonDOWN");
			play.Do("tap Material(Clone)/ButtonDOWN");
			Assert.Equal(string.Format(Message("Panel_Workshop", "AddMaterial", "useCount"), 2), LabelText(play, "Material(Clone)/LabelNum"));
			Assert.Equal(string.Format(sum, 100), LabelText(play, "Probability/LabelRate"));
			// 80 + 20 = 100, so the rate stays at 100 and the added rate drops to +20%.
			Assert.Equal("(+20%)", LabelText(play, "Probability/LabelAddRate"));
		}
	}

	[Fact]
	public void AFailedCraftRequestShowsNoResultAndGoesBackToTheWorkshop()
	{
		using (Play play = InWorkshop())
		{
			// From here on equip/create answers with a 400 error.
			play.Session.Server.SetAnswer("equip/create", "{\"status_code\":400,\"reason_phrase\":\"Bad Request\"}");
			OpenView(play, "tap ButtonStart", "workshopPrep");
			play.Do("tap ButtonSTART");
			Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null), play.Show());
			OpenView(play, "tap check/ButtonOK", "workshopMain");
			// Exactly one request: the error dialog does not send equip/create again.
			Assert.Single(Asked(play, "equip/create"));
			Assert.Null(play.Session.Find("Panel_UFResult(Clone)/Common"));
			// Start is enabled again, so another craft can begin.
			Assert.True(play.WaitFor(() => Enabled(play, "PanelButtonStart/ButtonStart")), play.Show());
		}
	}

	[Fact]
	public void FindingAMaterialOffersTheShopForAShopItemElseTheFirstStageThatDropsItAndItsPreparation()
	{
		// The last island played is 100000 (st01 and st02 run, st03 not yet); the hat +3's recipe
		// (Recipe_00003) needs a drop (Item_205, a yellow item: the shop's).
		string get = Answer("player/get", json =>
		{
			// Dropping island 200000's record leaves 100000 as the last island played, which
			// decides the drop stage found below.
			json["island_record_list"].AsObject().Remove("200000");
			json["recipes_list"]["Recipe_00003"] = new JsonObject { ["id"] = "Recipe_00003" };
		});
		using (Play play = InWorkshop(("player/get", get)))
		{
			OpenView(play, "tap RecipeInfo(Recipe_00003)/Material/Item0003/Button", "workshopFind");
			Assert.Equal(Message("Panel_Shop", "Star", "find"), LabelText(play, "window/Label/LabelINFO"));
			OpenView(play, "tap ButtonDouble/btn_YES", "shopMain");
			// Lets the shop finish opening before Back is tapped.
			play.Do("wait 1");
			OpenView(play, "tap Panel_HomeUI/ButtonBack", "workshopMain");

			// Recipe_00000's flower (Item_201) drops on 100000 st01 first.
			OpenView(play, "tap RecipeInfo(Recipe_00000)/Material/Item0002/Button", "workshopFind");
			appStageParam.AreaData area = appStageParam.GetAreaData("100000");
			string where = area.GetName() + " " + area.GetStageData("st01").GetName();
			// The message's <name> and <stage> placeholders are filled with the flower's name and
			// "area stage".
			Assert.Equal(Message("Panel_Workshop", "GoStage", "info").Replace("<name>", appItemParam.GetItemData("Item_201").GetName()).Replace("<stage>", where),
				LabelText(play, "window/Label/LabelINFO"));

			OpenView(play, "tap ButtonDouble/btn_YES", "homeStagePreparation");
			// Going to the stage also selects it, so preparation opens on 100000 st01.
			Assert.Equal("100000", appUserParam.current.IslandLastSelectAreaId);
			Assert.Equal("st01", appUserParam.current.IslandLastSelectStageId);
		}
	}

	[Fact]
	public void ARunThatMakesARecipeCraftableEndsWithItsNoticeAndUsoppOpensTheWorkshop()
	{
		// Two herbs: the sweater (3 herbs) cannot be made; island/result brings the herbs to 14.
		string get = Answer("player/get", json => json["item_list"]["Item_200"]["num"] = 2);
		using (Play play = AtHome(("player/get", get)))
		{
			Assert.False(appUserParam.current.IsCreatableRecipe("Recipe_00000"));
			OpenView(play, "tap IslandMode/Button", "homeStageSelect");
			OpenView(play, "tap StageIcon/button_item_01/Active", "homeStagePreparation");
			play.Do("tap ButtonSTART");
			Assert.True(play.WaitFor(() => GameManager.Instance != null && GameManager.Instance.isPlay, 30f), play.Show());
			// StompUntil may take up to 200 seconds to clear the stage.
			Assert.True(StompUntil(play, () => GameManager.Instance.isGameClear, 200f), play.Show());
			Assert.True(play.WaitFor(() => ViewIsOpen("gameResult"), 20f), play.Show());
			// The result needs two OK taps; the second leads to addEquipXP.
			play.Do("tap ResultWindow/ButtonOK");
			OpenView(play, "tap ResultWindow/ButtonOK", "addEquipXP", 20f);
			Assert.True(play.WaitFor(() => play.Session.Find("Window/Button/Ok") != null, 20f), play.Show());
			play.Do("tap Window/Button/Ok");

			Assert.True(play.WaitFor(() => ViewIsOpen("news"), 20f), play.Show());
			string sweater = appRecipeParam.GetRecipeData("Recipe_00000").GetName();
			Assert.Equal(Message("Panel_WorkshopNews", "Label", "info00").Replace("<name>", sweater), LabelText(play, "Window/ItemInfo/Label"));
			play.Do("tap NewCreatable/Usopp");
			// Leaving the news has to end on workshopMain with the sweater's recipe listed.
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager && Session.ViewStack().Contains("workshopMain")
				&& play.Session.Find("RecipeInfo(Recipe_00000)/Item/Label") != null, 30f), play.Show());
		}
	}

	private static string Tutorial(string field)
	{
		// Reads Panel_Tutorial01's Message set; for example, Tutorial("info25") is the line shown
		// when the workshop tutorial opens.
		return Message("Panel_Tutorial01", "Message", field);
	}

	[Fact]
	public void AfterTheFirstRunTheWorkshopAndDressUpTutorialsMakeTheSweaterAndPutItOn()
	{
		// The first playable tutorial done, the workshop and dress-up ones not, nothing to wear yet.
		string get = Answer("player/get", json =>
		{
			// Removing tutorials 1 and 2 and all equipment makes Home start the workshop and
			// dress-up tutorials.
			json["tutorial_list"].AsObject().Remove("1");
			json["tutorial_list"].AsObject().Remove("2");
			json["equipment_list"] = new JsonObject();
			json["equipment"] = new JsonObject { ["body"] = "", ["holding"] = "", ["face"] = "" };
		});
		// AtHome is not used because Home opens the tutorial's workshop instead of homeMain.
		using (Play play = Play.Returning(UUID, "", ("player/get", get)))
		{
			Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
			play.Do("tap Anchor_Center/start");
			Assert.True(play.WaitFor(() => play.Session.Find("downloadconf/ButtonYes") != null), play.Show());
			play.Do("tap downloadconf/ButtonYes");

			// Home opens the workshop: the tutorial's lines, then only MAKE can be pressed.
			Assert.True(play.WaitFor(() => LabelText(play, "cutin/tutorial_cutin_text") == Tutorial("info25") && ViewIsOpen("workshopMain"), 30f), play.Show());
			OpenView(play, "tap ButtonStart", "workshopPrep");
			Assert.Equal(Tutorial("info26"), LabelText(play, "cutin/tutorial_cutin_text"));
			OpenView(play, "tap ButtonSTART", "workshopResult");
			OpenView(play, "tap Common/Anchor_Center/window/ButtonNext", "workshopNewRecipe");
			play.Do("tap NewRecipe/Anchor_Center/window/ButtonNext");

			// Home again, now the closet: it holds the sweater just made.
			Assert.True(play.WaitFor(() => LabelText(play, "cutin/tutorial_cutin_text") == Tutorial("info29") && ViewIsOpen("equipView"), 60f), play.Show());
			play.Do("tap Grid/Equip_002");
			// The check only starts once systemNotification is in the view stack.
			Assert.True(play.WaitFor(() => Session.ViewStack().Contains("systemNotification"), 60f), play.Show());

			Assert.Equal("Recipe_00000", (string)Body(Asked(play, "equip/create").Single())["recipes_id"]);
			// Two tutorial/set calls with steps 1 then 2, in that order.
			Assert.Equal(new[] { 1, 2 }, Asked(play, "tutorial/set").Select(t => (int)Body(t)["step"]).ToArray());
			Assert.Equal("Equip_002", (string)Body(Asked(play, "equip/set").Single())["equipment"]["body"]);
			Assert.True(appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_EQUIP));
		}
	}

	// ---- my room ----

	[Fact]
	public void MyRoomSavesTheDressedUpEquipmentAndShowsTheItemsTheFormsAndThePlayRecord()
	{
		using (Play play = AtHome())
		{
			OpenView(play, "tap ChopperRoom/Button", "homeMyRoom");
			OpenView(play, "tap Closet/Button", "myRoomDressUp");
			play.Do("tap Grid/Equip_001");
			// The info label begins with the coat's name followed by a line break.
			string coat = appEquipmentDB.GetEquipData("Equip_001").GetName() + "\n";
			Assert.True(play.WaitFor(() => LabelText(play, "Info_window/Label").StartsWith(coat)), play.Show());
			OpenView(play, "tap WindowRight/Button_back", "homeMyRoom");
			// Leaving dress-up after a change sends exactly one equip/set.
			JsonObject set = Body(Asked(play, "equip/set").Single());
			Assert.Equal("Equip_001", (string)set["equipment"]["body"]);
			Assert.Equal("Equip_001", appUserParam.current.GetUseEquip_BodyID());

			OpenView(play, "tap ButtonRight/Item/Button", "myRoomItemList");
			play.Do("tap Tab04/Button");
			Assert.Equal(appItemParam.GetItemData("Item_200").GetName(), LabelText(play, "Grid/Item001/BG/Name"));
			play.Do("tap Tab05/Button");
			OpenView(play, "tap Item001/BG/ButtonDetail", "ItemDetail");
			Assert.Equal(Message("Panel_Shop", "Pass", "desc"), LabelText(play, "Window/info00/Label_info"));
			OpenView(play, "tap Button/ButtonCancel", "myRoomItemList");
			OpenView(play, "tap Panel_HomeUI/ButtonBack", "homeMyRoom");

			OpenView(play, "tap ButtonRight/Status/Button", "myRoomFormList");
			// The first form's level is 5, the level the score bonus below is worked from.
			Assert.Equal("Lv.5", LabelText(play, "Grid/List000/Lv"));
			// Level 5's 1.4 and the dressing's 0.10 (the coat adds no score), shown less one.
			Assert.Equal("Score bonus 50%", LabelText(play, "Grid/List000/labal"));
			OpenView(play, "tap List000/Button_detail", "detail");
			// Only requires that the detail dialog shows some text.
			Assert.NotEmpty(LabelText(play, "Dialog/Label/Label_info3"));
			OpenView(play, "tap Dialog/Button_Close", "myRoomFormList");
			OpenView(play, "tap Anchor_TopLeft/ButtonBack", "homeMyRoom");

			OpenView(play, "tap ButtonRight/Record/Button", "myRoomPlayer");
			// Opening the record sends playlog/get exactly once.
			Assert.Single(Asked(play, "playlog/get"));
			// playlog/get: the third entry is the coat +1 made in the workshop.
			Assert.Equal(Message("Panel_PlayRecord", "Label", "info02").Replace("<name>", appRecipeParam.GetRecipeData("Recipe_00001").GetName()),
				LabelText(play, "Grid/List002/BG/Info"));
		}
	}

	[Fact]
	public void DressUpSavesOnlyAChangedOutfitAndAFailedSaveClosesOnceKeepingTheSavedOne()
	{
		using (Play play = AtHome())
		{
			OpenView(play, "tap ChopperRoom/Button", "homeMyRoom");
			OpenView(play, "tap Closet/Button", "myRoomDressUp");
			OpenView(play, "tap WindowRight/Button_back", "homeMyRoom");
			// Opening and closing the closet without a change sends no equip/set.
			Assert.Empty(Asked(play, "equip/set"));

			// Taking off the worn hand part (the hand tab) saves the outfit without it.
			OpenView(play, "tap Closet/Button", "myRoomDressUp");
			play.Do("tap ButtonTab/Button002");
			play.Do("tap Button01/Button_Remove");
			play.Do("wait 1");
			OpenView(play, "tap WindowRight/Button_back", "homeMyRoom");
			JsonObject set = Body(Asked(play, "equip/set").Single());
			// Removing the hand part leaves holding out of the body and keeps body at Equip_000.
			Assert.Null(set["equipment"]["holding"]);
			Assert.Equal("Equip_000", (string)set["equipment"]["body"]);
			Assert.Null(appUserParam.current.GetUseEquip_HandID());

			// From here on equip/set answers with a 400 error.
			play.Session.Server.SetAnswer("equip/set", "{\"status_code\":400,\"reason_phrase\":\"Bad Request\"}");
			OpenView(play, "tap Closet/Button", "myRoomDressUp");
			play.Do("tap Grid/Equip_001");
			play.Do("wait 1");
			play.Do("tap WindowRight/Button_back");
			Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null), play.Show());
			OpenView(play, "tap check/ButtonOK", "homeMyRoom");
			play.Do("wait 1");
			// Two calls in all: the earlier successful save and the one that failed. Only one
			// error dialog had to be closed.
			Assert.Equal(2, Asked(play, "equip/set").Length);
			// The failed save leaves the body at the saved Equip_000, not the Equip_001 tapped.
			Assert.Equal("Equip_000", appUserParam.current.GetUseEquip_BodyID());
		}
	}
}
