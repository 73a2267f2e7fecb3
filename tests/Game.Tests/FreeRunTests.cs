// Free run (appFreeMainView, /api/freerun/start, the Game scene's chapters and warp zones,
// /api/freerun/result), the weekly ranking (appWeeklyRankingView, its reward table) and the weekly
// result rewards shown on entering Home.
public class FreeRunTests
{
	/// <summary>The body of the last call of API (null: not called).</summary>
	private static JsonObject Sent(Play play, string api)
	{
		return Bodies(play, api).LastOrDefault();
	}

	/// <summary>A returning player (saved UUID) at the title, the server answering as its files say
	/// except for the answers given.</summary>
	private static Play ReturningPlayer(params (string api, string json)[] answers)
	{
		Play play = Play.Returning("3b9d2f4e-8a1c-4e6b-b5d7-0c2e4f6a8b1d", "", answers);
		Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
		play.Do("wait 1");
		return play;
	}

	/// <summary>Closes what the Home entry chain shows (weekly result rewards, presents, the day's
	/// missions) until Home's main menu is on top.</summary>
	private static void CloseEntryChain(Play play)
	{
		for (int i = 0; i < 10 && !ViewIsOpen("homeMain"); i++)
		{
			Assert.True(play.WaitFor(() => ViewIsOpen("homeMain") || ViewIsOpen("scoreReward") || ViewIsOpen("distanceReward") || ViewIsOpen("present") || ViewIsOpen("mission")), play.Show());
			if (ViewIsOpen("scoreReward") || ViewIsOpen("distanceReward")) play.Do("tap Window/Button/Close");
			else if (ViewIsOpen("present")) play.Do("tap Window/BG/Button/Ok");
			else if (ViewIsOpen("mission")) play.Do("tap BG/Button/Close");
			play.WaitFor(() => ManagerBase.current.viewController.GetCurrentLayer().isOpened, 5f);
		}
		Assert.True(ViewIsOpen("homeMain"), play.Show());
	}

	private static void AtHome(Play play)
	{
		EnterHome(play);
		CloseEntryChain(play);
	}

	private static bool GameState(string name)
	{
		if (!(ManagerBase.current is GameManager)) return false;
		var field = typeof(ManagerBase).GetField("m_State", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		return ((sysStateMachine)field.GetValue(ManagerBase.current)).GetCurrentStateName() == name;
	}

	/// <summary>FREERUN on Home, an EXP boost and the heavy form picked, START: the first chapter plays.</summary>
	private static void StartFreeRun(Play play)
	{
		OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
		play.Do("tap BoostItem/BoostItem01/Active");
		play.Do("tap TransSelect/Frame01/Nonselect");
		play.Do("tap ButtonFreeRun/ButtonSTART");
		Assert.True(play.WaitFor(() => GameState("play")), play.Show());
	}

	[Fact]
	public void FreeRunPlaysChapterAfterChapterThroughWarpZonesAndReportsItsResult()
	{
		using (Play play = ReturningPlayer())
		{
			AtHome(play);
			OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
			// The record from player/get.
			Assert.Equal("15,200", LabelText(play, "FreeRecord/DailyHighScore"));
			Assert.Equal("28,400", LabelText(play, "FreeRecord/HighScore"));
			Assert.Equal("2,350m", LabelText(play, "FreeRecord/Mileage"));
			Assert.Null(play.Session.Find("ButtonIslamd/ButtonSTART"));

			play.Do("tap BoostItem/BoostItem01/Active");
			play.Do("tap TransSelect/Frame01/Nonselect");
			play.Do("tap ButtonFreeRun/ButtonSTART");
			Assert.True(play.WaitFor(() => GameState("play")), play.Show());
			// The heavy form (level 1 table id) and one EXP boost go out; the first chapter of the
			// free area plays with the boost in effect.
			JsonObject start = Sent(play, "freerun/start");
			Assert.Equal("[\"chopperHeavy\"]", start["chara_list"].ToJsonString());
			Assert.Equal(1, (int)start["item_list"]["Item_100"]["num"]);
			Assert.Equal("free000", Common.Instance.valueList.GetFieldString("area"));
			Assert.Equal("free_01", Common.Instance.valueList.GetFieldString("stage"));
			Assert.True(GameSetting.Instance.IsUsedBoostItem("Item_100"));
			Assert.Equal(Player.TransformType.HEAVY, appUserParam.current.GetUseTransform(0));
			// The score bonus as the form list shows it: level 5's 1.4, the hat's 0.07, the dressing's 0.10.
			Assert.Equal("57%", LabelText(play, "Bonus/Num"));

			// At the end of the chapter (each enemy jumped on): the warp zone, where a candy boost is
			// picked for the next one.
			Assert.True(StompUntil(play, () => ViewIsOpen("gameWarpZone"), 200f), play.Show());
			play.Do("tap Buttons/BoostItem02/Active");
			Assert.True(play.WaitFor(() => GameState("play"), 20f), play.Show());
			Assert.Equal(1, (int)Sent(play, "item/consume")["item_list"]["Item_101"]["num"]);
			Assert.Equal("free_02", Common.Instance.valueList.GetFieldString("stage"));
			Assert.Equal(1, GameManager.Instance.FreeRunChapter);
			// The stage holds this chapter's sections only, none left from the first.
			Assert.Equal(Stage.Instance.stageData.GetChunkGroupNum(), Stage.Instance.MaxGroupNum);

			// The chopper runs into an enemy; no continue.
			Assert.True(play.WaitFor(() => ViewIsOpen("gameContinue"), 30f), play.Show());
			OpenView(play, "tap Button/Cancel", "gameResult", 20f);
			JsonObject result = Sent(play, "freerun/result");
			Assert.True((int)result["mileage"] > 1000, result.ToJsonString());
			Assert.Equal((int)result["score"], GameManager.Instance.GetScore());
			// result.json's record replaces the one from player/get.
			Assert.Equal(15900, appUserParam.current.GetFreeRecord().daily_high_score);
			// The result chain: the result, the free-run record (short of the best, 28,400), then the
			// game-over menu whose "give up" goes Home.
			play.Do("wait 3");
			play.Do("tap ResultWindow/ButtonOK");
			OpenView(play, "tap ResultWindow/ButtonOK", "gameRecord");
			Assert.True((int)result["score"] < 28400, result.ToJsonString());
			Assert.Equal("Record\nWell done!", LabelText(play, "Text/Label0"));
			OpenView(play, "tap BG/Button/Ok", "gameMenu");
			play.Do("tap Button_Group/02");
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager && ManagerBase.current.viewController.GetCurrentLayer() != null), play.Show());
			CloseEntryChain(play);
		}
	}

	[Fact]
	public void WeeklyRankingShowsScoreAndMileageTabsAndTheirRewardTables()
	{
		using (Play play = ReturningPlayer())
		{
			AtHome(play);
			OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
			OpenView(play, "tap ButtonFreeRun/ButtonWeeklyRanking", "weeklyRanking");
			Assert.Single(Asked(play, "ranking/list"));
			// Score tab, players near me: Ken (rank 2) and me; the one above me is Ken.
			Assert.Equal("28,400", LabelText(play, "BestScore/Label01"));
			Assert.Equal("Ken", LabelText(play, "Grid/List000/bg/Info/AppName"));
			Assert.Equal("41,000", LabelText(play, "Grid/List000/bg/Info/Score"));
			Assert.Equal("Ken is next with 41,000", LabelText(play, "RankingInfo/Label"));
			Assert.Equal("Group 1", LabelText(play, "Ranking/BOX_Label"));

			// Mileage tab, top rankers.
			play.Do("tap ButtonTab/Button002");
			play.Do("tap Button/ButtonTOP");
			Assert.Equal("2,350m", LabelText(play, "BestMileage/Label01"));
			Assert.Null(play.Session.Find("BestScore/Label01"));
			Assert.Equal("Mika", LabelText(play, "Grid/List000/bg/Info/AppName"));
			Assert.Equal("9,800m", LabelText(play, "Grid/List000/bg/Info/Score"));
			Assert.Equal("Runner", LabelText(play, "Grid/List002/bg/Info/AppName"));

			// The mileage tab's reward table: 1st, 2nd to 10th, 11th and below.
			OpenView(play, "tap BG_Right/Reward_button", "reward");
			Assert.Equal("Distance rewards", LabelText(play, "Window/Title"));
			Assert.Equal("x10", LabelText(play, "List000/Reward01/num_Label"));
			Assert.Equal("x500", LabelText(play, "List000/Reward02/num_Label"));
			Assert.Equal("x3", LabelText(play, "List000/Reward03/num_Label"));
			Assert.Equal("Rank 2-10", LabelText(play, "List001/RankNo/Label"));
			Assert.Equal("Rank 11+", LabelText(play, "List002/RankNo/Label"));
			Assert.Null(play.Session.Find("List002/Reward03"));

			OpenView(play, "tap Button/Close", "weeklyRanking");
			OpenView(play, "tap Panel_HomeUI/ButtonBack", "homeFreeRun");
		}
	}

	[Fact]
	public void WeeklyRankingOpensForAPlayerWithNoRankNearby()
	{
		// ranking/list lists no players near me in the score ranking: I have no rank there this week.
		string list = Answer("ranking/list", l => l["ranking_weekly_high_score"].AsObject().Remove("near_rank"));
		using (Play play = ReturningPlayer(("ranking/list", list)))
		{
			AtHome(play);
			OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
			OpenView(play, "tap ButtonFreeRun/ButtonWeeklyRanking", "weeklyRanking");
			// The top rankers are still there.
			play.Do("tap Button/ButtonTOP");
			Assert.Equal("Mika", LabelText(play, "Grid/List000/bg/Info/AppName"));
		}
	}

	[Fact]
	public void HomeEntryShowsLastWeeksScoreThenDistanceRewardsOnce()
	{
		using (Play play = ReturningPlayer())
		{
			EnterHome(play);
			Assert.True(play.WaitFor(() => ViewIsOpen("scoreReward")), play.Show());
			Assert.Equal("Weekly score ranking", LabelText(play, "Window/Title"));
			Assert.Equal("Last week: rank 3", LabelText(play, "Rank/Label01"));
			Assert.Equal("x5", LabelText(play, "Item/Reward01/num_Label"));
			Assert.Equal("x100", LabelText(play, "Item/Reward02/num_Label"));
			Assert.Equal("x1", LabelText(play, "Item/Reward03/num_Label"));
			OpenView(play, "tap Window/Button/Close", "distanceReward");
			Assert.Equal("Weekly distance ranking", LabelText(play, "Window/Title"));
			Assert.Equal("Last week: rank 5", LabelText(play, "Rank/Label01"));
			play.Do("tap Window/Button/Close");
			CloseEntryChain(play);
			Assert.Null(appUserParam.current.GetRankingInfo());
		}
	}

	[Fact]
	public void WeeklyRewardsWithoutItemsStillOpen()
	{
		// Last week's distance ranking gave no items, and the score ranking gave nothing (rank 0).
		string get = Answer("player/get", g =>
		{
			g["ranking_result_info"]["ranking_weekly_total_mileage"].AsObject().Remove("item");
			g["ranking_result_info"]["ranking_weekly_high_score"]["rank"] = 0;
		});
		// This week's first reward band has no item list.
		JsonObject list = ServerFile("ranking/list");
		list["ranking_weekly_high_score"]["reward"][0].AsObject().Remove("item_list");
		using (Play play = ReturningPlayer(("player/get", get), ("ranking/list", list.ToJsonString())))
		{
			EnterHome(play);
			Assert.True(play.WaitFor(() => ViewIsOpen("distanceReward")), play.Show());
			Assert.Equal("x2", LabelText(play, "Item/Reward01/num_Label"));
			Assert.Equal("x50", LabelText(play, "Item/Reward02/num_Label"));
			Assert.Null(play.Session.Find("Item/Reward03"));
			play.Do("tap Window/Button/Close");
			CloseEntryChain(play);

			OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
			OpenView(play, "tap ButtonFreeRun/ButtonWeeklyRanking", "weeklyRanking");
			OpenView(play, "tap BG_Right/Reward_button", "reward");
			Assert.Equal("Score rewards", LabelText(play, "Window/Title"));
			Assert.Equal("x10", LabelText(play, "List000/Reward01/num_Label"));
			Assert.Null(play.Session.Find("List000/Reward03"));
			OpenView(play, "tap Button/Close", "weeklyRanking");
		}
	}

	[Fact]
	public void FreeRunNeedsStaminaAndKeepsTheFormsPicked()
	{
		string get = Answer("player/get", g => g["stamina_info"]["stamina"] = 0);
		using (Play play = ReturningPlayer(("player/get", get)))
		{
			AtHome(play);
			OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
			play.Do("tap TransSelect/Frame02/Nonselect");
			play.Do("tap ButtonFreeRun/ButtonSTART");
			play.Do("wait 2");
			// No start: the stamina offer opens instead, and the form is kept for the next visit.
			Assert.Empty(Asked(play, "freerun/start"));
			Assert.Equal("addStamina", ManagerBase.current.viewController.GetCurrentLayer().GetId());
			Assert.Equal(Player.TransformType.WALK, appUserParam.current.GetUseTransform(0));
		}
	}

	[Fact]
	public void FreeRunRetryStartsAgainWithTheSameBoosts()
	{
		using (Play play = ReturningPlayer())
		{
			AtHome(play);
			StartFreeRun(play);
			OpenView(play, "tap Panel_Main/ButtonPause", "gameMenu");
			play.Do("tap Button_Group/05");
			Assert.True(play.WaitFor(() => Asked(play, "freerun/start").Length == 2), play.Show());
			Assert.Equal(1, (int)Sent(play, "freerun/start")["item_list"]["Item_100"]["num"]);
			Assert.True(play.WaitFor(() => GameState("play"), 30f), play.Show());
			Assert.Equal("free_01", Common.Instance.valueList.GetFieldString("stage"));
		}
	}

	[Fact]
	public void FreeRunContinueResumesOrOffersTheShopWhenCandyIsShort()
	{
		using (Play play = ReturningPlayer())
		{
			AtHome(play);
			StartFreeRun(play);
			// With no tap the first enemy hits: running into it is no stomp.
			Assert.True(play.WaitFor(() => ViewIsOpen("gameContinue"), 30f), play.Show());
			Assert.Equal(0, GameManager.Instance.DefeatEnemyCount);
			play.Do("tap Button/Continue");
			Assert.True(play.WaitFor(() => GameState("play"), 20f), play.Show());
			Assert.Single(Asked(play, "freerun/continue"));
			Assert.Equal(1, GameManager.Instance.ContinueCount);

			play.Session.Server.SetAnswer("freerun/continue", "{\"status_code\":463,\"reason_phrase\":\"Short\"}");
			Assert.True(play.WaitFor(() => ViewIsOpen("gameContinue"), 30f), play.Show());
			OpenView(play, "tap Button/Continue", "popup_GoToShop");
		}
	}
}
