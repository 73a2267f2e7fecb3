// The Game scene (GameManager): island stage select and preparation, playing a stage to
// the goal or an enemy hit, the pause and continue menus and the result chain, the first
// playable tutorial and the tips. The chopper jumps on a tap and meets the enemies the stage
// places through the engine stand-in's plain physics; the game computes the rest.
public class GameTests
{
	private const string UUID = "7c1e9a20-3b4d-4f6a-8e2c-5d9b0a1f2e3c";

	private static bool Playing()
	{
		return GameManager.Instance != null && GameManager.Instance.isPlay;
	}

	/// <summary>The requests of API NAME sent so far, as JSON.</summary>
	private static JsonElement[] Sent(Play play, string name)
	{
		return play.Session.Server.Asked().Where(a => a.StartsWith(name + " ")).Select(a => JsonDocument.Parse(a.Substring(name.Length + 1)).RootElement).ToArray();
	}

	/// <summary>A returning player (saved UUID) started and brought to the Home menu: START on the
	/// title, then every notice Home opens on entry closed.</summary>
	private static Play StartAtHome(string notDoneTutorial = null)
	{
		Play play = Play.Returning(UUID);
		if (notDoneTutorial != null)
		{
			// This player has not seen that tutorial step yet.
			play.Session.Server.SetAnswer("player/get", Answer("player/get", get => get["tutorial_list"].AsObject().Remove(notDoneTutorial)));
		}
		Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
		play.Do("wait 1");
		play.Do("tap Anchor_Center/start");
		Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager), play.Show());
		string[] closers = { "downloadconf/ButtonYes", "Window/BG/Button/Ok", "Window/Button/Close", "BG/Button/Close" };
		for (int i = 0; i < 30 && !ViewIsOpen("homeMain"); i++)
		{
			string closer = closers.FirstOrDefault(c => play.Session.Find(c) != null);
			play.Session.Execute(closer != null ? "tap " + closer : "wait 0.5");
			play.Do("wait 1");
		}
		Assert.True(ViewIsOpen("homeMain"), play.Show());
		return play;
	}

	/// <summary>ISLAND opens the last area reached; the arrow goes back to the first one.</summary>
	private static void OpenFirstArea(Play play)
	{
		OpenView(play, "tap IslandMode/Button", "homeStageSelect");
		play.Do("tap Button_arrow/Page_Previous");
		play.Do("wait 1");
	}

	/// <summary>ISLAND, stage STAGE of the first area, the forms of the FRAMES set in slots, START: the
	/// Game scene plays it.</summary>
	private static void StartStage(Play play, int stage, params string[] frames)
	{
		OpenFirstArea(play);
		OpenView(play, "tap StageIcon/button_item_" + stage.ToString("00") + "/Active", "homeStagePreparation");
		foreach (string frame in frames) play.Do("tap TransSelect/" + frame + "/Nonselect");
		play.Do("tap ButtonSTART");
		Assert.True(play.WaitFor(() => Playing(), 30f), play.Show());
	}

	[Fact]
	public void IslandStageSelectAndPreparationStartTheChosenStage()
	{
		using (Play play = StartAtHome())
		{
			int stamina = appUserParam.current.Stamina;
			OpenFirstArea(play);
			appStageParam.AreaData area = appStageParam.GetAreaData("100000");
			Assert.Equal(area.GetName(), LabelText(play, "Grid/IslandItem(100000)/StageName"));

			OpenView(play, "tap StageIcon/button_item_02/Active", "homeStagePreparation");
			Assert.Equal(area.GetStageData("st02").GetName(), LabelText(play, "StageReady_window/BG/LabelStageName"));

			play.Do("tap ButtonSTART");
			Assert.True(play.WaitFor(() => Application.loadedLevelName == "Game" && Playing(), 30f), play.Show());
			JsonElement start = Sent(play, "island/start").Single();
			Assert.Equal("100000", start.GetProperty("area_id").GetString());
			Assert.Equal("st02", start.GetProperty("stage_id").GetString());
			Assert.Equal("st02", Common.Instance.valueList.GetFieldString("stage"));
			Assert.Equal("st02", appUserParam.current.IslandLastSelectStageId);
			// The stage in play is the chosen one, its goal the stage data's.
			Assert.Equal(appStageParam.GoalCondition.Type.ITEM_COLLECTION, Stage.Instance.GetGoalCondition().GoalType);
		}
	}

	[Fact]
	public void AStartTheServerRefusesTakesNoStamina()
	{
		using (Play play = StartAtHome())
		{
			int stamina = appUserParam.current.Stamina;
			play.Session.Server.SetAnswer("island/start", "{\"status_code\":469}");
			OpenFirstArea(play);
			OpenView(play, "tap StageIcon/button_item_01/Active", "homeStagePreparation");
			play.Do("tap ButtonSTART");
			Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null, 5f), play.Show());
			OpenView(play, "tap check/ButtonOK", "homeStagePreparation");
			// The stage did not start: the stamina it would have cost is still there.
			Assert.Single(Sent(play, "island/start"));
			Assert.Equal("Home", Application.loadedLevelName);
			Assert.Equal(stamina, appUserParam.current.Stamina);
		}
	}

	[Fact]
	public void AStageRunsToItsGoalAndTheResultChainReturnsHome()
	{
		using (Play play = StartAtHome())
		{
			// The walk form (Frame02) in a slot.
			StartStage(play, 1, "Frame02");
			float goal = Stage.Instance.GetGoalCondition().Value;
			// The chopper comes down on each enemy the stage places on the way to the goal.
			Assert.True(StompUntil(play, () => GameManager.Instance.isGameClear, 200f), play.Show());
			Assert.True(GameManager.Instance.DefeatEnemyCount > 0 && GameManager.EnemyScore > 0);
			Assert.True(play.WaitFor(() => ViewIsOpen("gameResult"), 20f), play.Show());

			// What the result screen shows and what the server was told come from the same run.
			JsonElement result = Sent(play, "island/result").Single();
			Assert.Equal(1, result.GetProperty("clear_flag").GetInt32());
			Assert.Equal((int)GameManager.Instance.GetDistance(), result.GetProperty("mileage").GetInt32());
			Assert.True(result.GetProperty("mileage").GetInt32() >= goal && result.GetProperty("mileage").GetInt32() < goal + 5, "mileage " + result);
			Assert.Equal(GameManager.DistScore + GameManager.ItemScore + GameManager.EnemyScore, result.GetProperty("score").GetInt32());
			Assert.True(GameManager.DistScore > 0 && GameManager.ItemScore > 0, "dist " + GameManager.DistScore + " item " + GameManager.ItemScore);
			Assert.Equal(GameItem.Instance.GetCandy(), result.GetProperty("candy").GetInt32());
			Assert.Equal(GameManager.Instance.DefeatEnemyCount, result.GetProperty("enemy").GetInt32());
			// Each form used gets the stage's experience and the distance it ran.
			JsonElement chopper = result.GetProperty("chara_list").GetProperty("chopperDefault");
			Assert.Equal(Stage.Instance.stageData.GetGainExp(), chopper.GetProperty("exp").GetInt32());
			Assert.Equal(result.GetProperty("mileage").GetInt32(), chopper.GetProperty("mileage").GetInt32());
			Assert.Equal(Stage.Instance.stageData.GetGainExp(), result.GetProperty("chara_list").GetProperty("chopperWalk").GetProperty("exp").GetInt32());
			Assert.True(GameItem.Instance.GetCandy() > 0);
			Assert.Equal(GameItem.Instance.GetCandy().ToString(), LabelText(play, "ResultItem/Icon/num"));
			Assert.Equal(result.GetProperty("mileage").GetInt32().ToString("#,0") + "m", LabelText(play, "ResultDistance/num"));

			// SKIP ends the count-up, the same button then reads NEXT; the chain ends at the stage select.
			string skip = LabelText(play, "ButtonOK/BG/Label");
			play.Do("tap ResultWindow/ButtonOK");
			Assert.NotEqual(skip, LabelText(play, "ButtonOK/BG/Label"));
			// On the way, the worn clothes' dressing experience from island/result: the hat's 120 -> 250
			// ends 150 into dressing level 2.
			OpenView(play, "tap ResultWindow/ButtonOK", "addEquipXP", 20f);
			Assert.True(play.WaitFor(() => play.Session.Find("Window/Button/Ok") != null, 20f), play.Show());
			Assert.Equal("150", LabelText(play, "Grid/Item000/Gauge/exp/now"));
			play.Do("tap Window/Button/Ok");
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager && Session.ViewStack().Contains("homeStageSelect"), 30f), play.Show());
			// island/result left no stamina: Home shows the add-stamina button.
			Assert.Equal(0, appUserParam.current.Stamina);
			Assert.NotNull(play.Session.Find("StaminaWindow/Button_Add"));
		}
	}

	[Fact]
	public void DressingExperiencePastTheTopLevelEndsWithTheOkButton()
	{
		using (Play play = StartAtHome())
		{
			// island/result: the hat at the top dressing level (5, 1000) with 1,200 experience.
			play.Session.Server.SetAnswer("island/result", Answer("island/result", r => { r["equipment_list"]["Equip_000"]["dressing_lv"] = 5; r["equipment_list"]["Equip_000"]["dressing_exp"] = 1200; }));
			StartStage(play, 1);
			Assert.True(StompUntil(play, () => ViewIsOpen("gameResult"), 220f), play.Show());
			play.Do("tap ResultWindow/ButtonOK");
			OpenView(play, "tap ResultWindow/ButtonOK", "addEquipXP", 20f);
			// The bar stops at the top and OK goes on to the stage select.
			Assert.True(play.WaitFor(() => play.Session.Find("Window/Button/Ok") != null, 20f), play.Show());
			play.Do("tap Window/Button/Ok");
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager && Session.ViewStack().Contains("homeStageSelect"), 30f), play.Show());
		}
	}

	[Fact]
	public void ATapJumpsTheChopperWhichLandsAndRunsOn()
	{
		using (Play play = StartAtHome())
		{
			StartStage(play, 1);
			play.Do("wait 1");
			play.Do("tap");
			float top = 0f;
			Assert.True(play.WaitFor(() => (top = Math.Max(top, Player.Instance.transform.position.y)) > 0f && PlayerFSM.Instance.IsRun, 2f), play.Show());
			Assert.True(top > 0.5f, "top " + top);
			Assert.Equal(0f, Player.Instance.transform.position.y, 3);
			float distance = GameManager.Instance.GetDistance();
			play.Do("wait 1");
			Assert.True(Playing() && GameManager.Instance.GetDistance() > distance, play.Show());
		}
	}

	[Fact]
	public void JumpingOntoAnEnemyDefeatsItForTheStagesEnemyGoal()
	{
		using (Play play = StartAtHome())
		{
			StartStage(play, 3);
			Assert.True(StompUntil(play, () => GameManager.Instance.DefeatEnemyTargetCount == 1, 30f), play.Show());
			Assert.Equal("1", LabelText(play, "ConditionEnemy/num"));
			// It bounces off, lands and runs on.
			Assert.True(play.WaitFor(() => PlayerFSM.Instance.IsRun, 3f), play.Show());
			Assert.True(Playing());
		}
	}

	[Fact]
	public void AnEnemyHitEndsInTheContinueMenuWhereContinueCostsItemsAndGivingUpGoesToStageSelect()
	{
		using (Play play = StartAtHome())
		{
			StartStage(play, 1);
			// No tap: the chopper runs into the first enemy.
			Assert.True(play.WaitFor(() => ViewIsOpen("gameContinue"), 30f), play.Show());
			Assert.True(GameManager.Instance.isGameOver);
			Assert.Equal(GameManager.Instance.CONTINUE_COST[0].ToString(), LabelText(play, "BG/Ball/Count"));

			// The server refuses it for too little candy: after the error the shop is offered, and NO
			// comes back to the menu, which works again.
			play.Session.Server.SetAnswer("island/continue", "{\"status_code\":463,\"reason_phrase\":\"Short\"}");
			play.Do("tap Button/Continue");
			Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null, 5f), play.Show());
			OpenView(play, "tap check/ButtonOK", "popup_GoToShop");
			OpenView(play, "tap btn_NO", "gameContinue");
			play.Session.Server.SetAnswer("island/continue", ServerFile("island/continue").ToJsonString());
			play.Do("tap Button/Continue");
			Assert.True(play.WaitFor(() => Playing(), 10f), play.Show());
			Assert.Equal(2, play.Session.Server.Asked().Count(a => a == "island/continue"));
			Assert.True(Player.Instance.IsAlive);
			// After the continue's dash the chopper is back on the ground, taking candy again.
			int candy = GameItem.Instance.GetCandy();
			Assert.True(play.WaitFor(() => GameItem.Instance.GetCandy() > candy, 10f), play.Show());
			Assert.False(Player.Instance.IsFirstDash);
			Assert.Equal(0f, Player.Instance.transform.position.y, 3);

			// The server counted one continue: the next costs the second price.
			Assert.True(play.WaitFor(() => ViewIsOpen("gameContinue"), 30f), play.Show());
			Assert.Equal(GameManager.Instance.CONTINUE_COST[1].ToString(), LabelText(play, "BG/Ball/Count"));

			// Giving up asks first, then leaves for the stage select.
			OpenView(play, "tap Button/Cancel", "continueConf");
			play.Do("tap btn_YES");
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager && Session.ViewStack().Contains("homeStageSelect"), 30f), play.Show());
			Assert.Empty(Sent(play, "island/result"));
		}
	}

	[Fact]
	public void AfterTheLastContinueAFallOpensTheGameOverMenuWhichNeverResumesTheRun()
	{
		using (Play play = StartAtHome())
		{
			StartStage(play, 1);
			// The server counts this continue as the last one allowed.
			play.Session.Server.SetAnswer("island/continue", "{\"continue_count\":" + GameManager.Instance.ContinueLimit + ",\"item_list\":{}}");
			Assert.True(play.WaitFor(() => ViewIsOpen("gameContinue"), 30f), play.Show());
			play.Do("tap Button/Continue");
			Assert.True(play.WaitFor(() => Playing(), 10f), play.Show());
			Assert.Equal(GameManager.Instance.ContinueLimit, GameManager.Instance.ContinueCount);

			Assert.True(play.WaitFor(() => ViewIsOpen("gameMenu"), 30f), play.Show());
			Assert.Null(play.Session.Find("Button_Group/05"));
			// RETURN has no run to go back to: the game-over menu opens again.
			play.Do("tap Button_Group/01");
			Assert.True(play.WaitFor(() => ViewIsOpen("gameMenu"), 5f), play.Show());
			Assert.True(GameManager.Instance.isGameOver);
			Assert.False(Playing());
			Assert.False(Player.Instance.IsAlive);
			play.Do("tap Button_Group/02");
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager, 30f), play.Show());
		}
	}

	[Fact]
	public void ThePauseMenuHoldsTheStageAndResumesOrGivesUp()
	{
		using (Play play = StartAtHome())
		{
			StartStage(play, 1);
			OpenView(play, "tap ButtonPause", "gameMenu");
			Assert.Equal(new[] { "Resume", "Give up", "Stage select", "Restart" }, new[] { "01", "02", "03", "05" }.Select(b => LabelText(play, "Button_Group/" + b + "/Label")));
			Assert.True(GameManager.Instance.isPause);
			float distance = GameManager.Instance.GetDistance();
			Func<float[]> stage = () => UnityEngine.Object.FindObjectsOfType<Chunk>().Select(c => c.transform.position.z).ToArray();
			float[] held = stage();
			play.Do("wait 2");
			Assert.Equal(distance, GameManager.Instance.GetDistance());
			Assert.Equal(held, stage());

			play.Do("tap Button_Group/01");
			Assert.True(play.WaitFor(() => Playing() && GameManager.Instance.GetDistance() > distance, 5f), play.Show());

			OpenView(play, "tap ButtonPause", "gameMenu");
			play.Do("tap Button_Group/02");
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager, 30f), play.Show());
		}
	}

	/// <summary>A first start through language, rules and name entry to the first tutorial's dialog.</summary>
	private static Play NewPlayerAtTheFirstTutorial()
	{
		Play play = new Play();
		Assert.True(play.WaitFor(() => ViewIsOpen("language")), play.Show());
		play.Do("wait 1");
		play.Do("tap Grid/en");
		OpenView(play, "tap ButtonOK", "freemium");
		OpenView(play, "tap Window/BG/Button/Ok", "rule");
		OpenView(play, "tap Button_ok/ok", "title");
		OpenView(play, "tap Anchor_Center/start", "name");
		play.Do("type TextBox Kaito");
		play.Do("tap Button_Start");
		Assert.True(play.WaitFor(() => play.Session.Find("initial/window/ButtonNext") != null, 30f), play.Show());
		return play;
	}

	[Fact]
	public void TheFirstTutorialShowsItsDialogRunsAndCanBeSkippedToHome()
	{
		using (Play play = NewPlayerAtTheFirstTutorial())
		{
			Assert.True(Common.Instance.IsTutorial());
			Assert.Equal("tuto000", Stage.Instance.areaData.GetId());
			string[] texts = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Tutorial01") is appMessageParam.MessageArray m
				? new[] { m.GetString("MainWindow", "info00"), m.GetString("MainWindow", "info01") } : null;
			Assert.Equal(texts[0], LabelText(play, "initial/window/Label_Title"));
			Assert.Equal(texts[1], LabelText(play, "initial/window/Label_Desc"));

			// NEXT: the run starts, the chopper may jump; the tutorial pause offers the skip.
			play.Do("tap initial/window/ButtonNext");
			Assert.True(play.WaitFor(() => Playing(), 5f), play.Show());
			Assert.True(TutorialManager.Instance.ChopperCanJump);
			OpenView(play, "tap ButtonPause", "tutoPause");
			// RESTART asks what its Yes does; No goes back to the pause.
			play.Do("tap pause/window/Restart");
			Assert.True(play.WaitFor(() => LabelText(play, "confirm/window/Label_01") == "Restart the tutorial from the beginning?", 5f), play.Show());
			play.Do("tap Button_02");
			Assert.True(play.WaitFor(() => play.Session.Find("confirm/window") == null && play.Session.Find("pause/window/Skip") != null, 5f), play.Show());
			play.Do("tap pause/window/Skip");
			Assert.True(play.WaitFor(() => play.Session.Find("confirm/window/Button_Group/01/Button_01") != null, 5f), play.Show());
			play.Do("tap Button_01");
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager, 30f), play.Show());
			// Each playable tutorial is set done on the server, in order.
			Assert.Equal(new[] { 0, 1, 2 }, Sent(play, "tutorial/set").Select(s => s.GetProperty("step").GetInt32()).ToArray());
			Assert.True(appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST));
		}
	}

	[Fact]
	public void ANewPlayerPlaysTheFirstTutorialToItsEndAndGoesHome()
	{
		using (Play play = NewPlayerAtTheFirstTutorial())
		{

			// NEXT: the run starts with the cut-in "tap to jump"; a tap jumps; the practice ends by itself.
			play.Do("tap initial/window/ButtonNext");
			Assert.True(play.WaitFor(() => Playing() && ViewIsOpen("tutorialMessage"), 5f), play.Show());
			Assert.Equal(appMessageParam.GetString(appMessageParam.Category.UI, "Panel_Tutorial01", "MainWindow", "info01"), LabelText(play, "cutin/tutorial_cutin_text"));
			play.Do("tap");
			Assert.Contains("DO_JUMP", PlayerFSM.Instance.FsmComponent.SentEvents);
			Assert.True(play.WaitFor(() => ManagerBase.current is HomeManager, 30f), play.Show());
			// Only the first playable tutorial is set done: the workshop's come next.
			Assert.Equal(new[] { (int)appUserParam.TutotialStep.PLAYABLE_FIRST }, Sent(play, "tutorial/set").Select(s => s.GetProperty("step").GetInt32()).ToArray());
			Assert.True(appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST));
			Assert.False(appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_USOP));
		}
	}

	[Fact]
	public void AStageTipShowsBeforeTheRunAndDontShowAgainSetsItsTutorialStep()
	{
		using (Play play = StartAtHome(((int)appUserParam.TutotialStep.DIALOG_ISLAND_MODE).ToString()))
		{
			OpenFirstArea(play);
			OpenView(play, "tap StageIcon/button_item_01/Active", "homeStagePreparation");
			OpenView(play, "tap ButtonSTART", "tips", 30f);
			Assert.False(Playing());
			Assert.Equal("Island mode", LabelText(play, "Window/BG/Title"));
			Assert.Contains("next island", LabelText(play, "Window/BG/info"));

			play.Do("tap Window/BG/Button/Cancel");
			Assert.True(play.WaitFor(() => Playing(), 10f), play.Show());
			Assert.Equal(new[] { (int)appUserParam.TutotialStep.DIALOG_ISLAND_MODE }, Sent(play, "tutorial/set").Select(t => t.GetProperty("step").GetInt32()).ToArray());
			Assert.True(appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_ISLAND_MODE));
		}
	}
}
