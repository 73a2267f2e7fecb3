/*
 * Runs one play session of the runner, from loading to the result screens, through the named-state
 * machine in m_State: load, preStart, start and play, plus side states for pause, item cutscenes,
 * continue, the warp between free-run chapters, clear and game over. Loading coroutines queued on
 * m_Task fetch audio, the stage, player and enemy models and icons, and their completion callback
 * moves the machine on. Distance and score partly live in static fields so they survive chapter
 * reloads, and preStart zeroes them. After a clear or game over, NextResultState walks a fixed
 * chain of result screens and skips any with nothing to show. It ends by loading Home or reopening
 * the game-over menu.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ゲーム本編の進行管理
/// </summary>
public class GameManager : ManagerBase
{
	[SerializeField]
	private Animation m_CameraAnimation;
	[SerializeField]
	private GameObject m_GameCamerasGO;
	[SerializeField]
	private UIPanel m_MainUIPanel;
	[SerializeField]
	private UILabel m_DistanceLabel;
	[SerializeField]
	private UILabel m_AppleCandyLabel;
	/// <summary>
	/// These three objects are hidden in preStart and switched on and rewound in start. The option
	/// button is also shown on entering play and hidden on leaving it outside the tutorial.
	/// </summary>
	[SerializeField]
	private GameObject m_OptionButtonGO;
	[SerializeField]
	private GameObject m_WoodFramesGO;
	[SerializeField]
	private GameObject m_TransformsGO;

	/// <summary>
	/// Distance run in the current chapter only. The label and GetFinalDistance add SumDistance,
	/// the sum of earlier chapters, on top.
	/// </summary>
	private float m_Distance;
	private int m_Score;
	/// <summary>
	/// Set when the monster item is picked up or the monster transformation starts. It makes
	/// GetUsedTransformList include MONSTER.
	/// </summary>
	private bool m_UsedMonsterPoint;
	private int m_AppearAppleCandyCount;
	private int m_AppearCottonCandyCount;
	private int m_AppearEnemyCount;
	private int m_DefeatEnemyCount;
	/// <summary>
	/// Snapshot of m_DefeatEnemyCount taken at every warp zone. A free-run game over with no
	/// continues left restores the count to the start of the current chapter.
	/// </summary>
	private int m_DefeatEnemyCountBackup;
	private int m_DefeatEnemyTargetCount;
	private int m_OvertakingBonus;
	/// <summary>
	/// Counts up through the 1.5 s warp intro. It is then set to WARPZONE_TIMELIMIT and counts down
	/// while the warp view is open.
	/// </summary>
	private float m_WarpZoneTime;
	private appGameWarpZoneView m_WarpZoneView;
	/// <summary>
	/// Compared with ContinueLimit when the game-over sequence decides whether to offer a continue.
	/// This class only zeroes it; the public ContinueCount setter is its other writer.
	/// </summary>
	private int m_ContinueCount;
	private GameResult m_GameResult;
	/// <summary>
	/// Incremented at each warp zone. PlayDataSave scales free-run experience by it, up to a cap.
	/// </summary>
	private int m_FreeRunChapter;
	/// <summary>
	/// Equipment effects of the normal form. Fetched in preStart, or lazily by ContinueLimit if
	/// that is read first.
	/// </summary>
	private appEquipmentDB.EquipEffectData m_EffectData;
	/// <summary>
	/// These four prefabs are loaded only for the first tutorial run by PreparationTutorial and
	/// handed to TutorialManager in preStart.
	/// </summary>
	private GameObject m_Panel_Tutorial;
	private GameObject m_TutorialManagerGO;
	private GameObject m_Tuto_enemyGO;
	private GameObject m_Tuto_gimmickGO;
	/// <summary>
	/// Entry i holds the icon of appItemParam.GetItemBoostData(i). Filled by
	/// PreparationBoostIconTexture and read by both GetBoostIconTexture overloads.
	/// </summary>
	private Texture2D[] m_BoostIconTexture;
	private Texture2D[] m_TutorialIconTexture;
	/// <summary>
	/// False until play is entered for the first time. After that, preStart skips the
	/// start-of-stage dialog tutorials, so restarts go straight to the start state.
	/// </summary>
	private bool m_IsRetry;
	/// <summary>
	/// Raised by OnApplicationPause when the app comes back. This class only exposes it through
	/// IsReconnectStamina.
	/// </summary>
	private bool m_ReconnectStamina;
	private static GameManager m_Instance;

	/// <summary>
	/// Ids of friends passed during the run, kept unique by AddOvertakingFbUserId.
	/// </summary>
	private List<string> m_OvertakingFbUserIds = new List<string>();
	/// <summary>
	/// Seconds the warp-zone view stays open before it is asked to close.
	/// </summary>
	private readonly float WARPZONE_TIMELIMIT = 5f;
	public readonly int CONTINUE_LIMIT_DEFAULT = 3;
	public readonly int[] CONTINUE_COST = new int[] { 1, 2, 3 };
	/// <summary>
	/// Holds the player rigidbody constraints from entering pause until leaving it. The pause
	/// update freezes the body every frame in between.
	/// </summary>
	private RigidbodyConstraints m_TmpConstraints = RigidbodyConstraints.FreezeAll;
	/// <summary>
	/// Instantiated models for the normal form and each loaded transform form.
	/// PreparationChopperModel clears it before loading.
	/// </summary>
	private List<GameObject> m_TransformModelList = new List<GameObject>();
	/// <summary>
	/// View layer ids that the back key closes with a cancel sound when they are active and in
	/// their main state.
	/// </summary>
	private string[] m_BackkeyPopLayer = new string[] { "gameMenu", "addStamina", "SendstaminaRequest", "fbpopup_CannotUse", "popup_FBLogin", "popup_FBConnect", "popup_AutoLogout", "popup_FbLoginNotice", "popup_FbSendStaminaReqNotice", "popup_GoToShop" };

	public static readonly int FREERUN_SCORE_MAX = int.MaxValue;
	/// <summary>
	/// Static, so the loading text opened during a warp can still be released by
	/// LoadLevelAsyncPreprocess if a scene load comes first. Guid.Empty means no loading text is
	/// open.
	/// </summary>
	private static Guid m_LoadingTextUI = Guid.Empty;
	/// <summary>
	/// These statics outlive any GameManager instance and so carry totals across chapter reloads.
	/// RemoveTempVars zeroes all four at preStart.
	/// </summary>
	private static float m_SumDistance = 0f;
	private static Md5int m_DistScore = new Md5int(0);
	private static Md5int m_EnemyScore = new Md5int(0);
	private static Md5int m_ItemScore = new Md5int(0);

	public Animation CameraAnimation
	{
		get { return m_CameraAnimation; }
	}

	public GameObject GameCamerasGO
	{
		get { return m_GameCamerasGO; }
	}

	/// <summary>
	/// Story areas always get CONTINUE_LIMIT_DEFAULT. Free-run areas add the
	/// FreeRunContinueLimitAdd equipment value, truncated to int, so a value of 2 gives 5
	/// continues. The effect data is fetched and cached on the first read if preStart has not set
	/// it yet.
	/// </summary>
	public int ContinueLimit
	{
		get
		{
			int limit = CONTINUE_LIMIT_DEFAULT;
			string areaId = Common.Instance.valueList.GetFieldString("area");
			if (areaId.Contains("free"))
			{
				if (m_EffectData == null && GameSetting.Instance != null)
				{
					m_EffectData = GameSetting.Instance.GetEquipEffect(Player.TransformType.NORMAL);
				}
				if (m_EffectData != null)
				{
					limit += (int)m_EffectData.GetValue(appEquipmentDB.EffectType.FreeRunContinueLimitAdd);
				}
			}
			return limit;
		}
	}

	/// <summary>
	/// Each state query compares the current state name with a string registered in
	/// StateMachineInitialize, so renaming a state there silently breaks these checks.
	/// </summary>
	public bool isReset
	{
		get { return m_State.GetCurrentStateName() == "reset"; }
	}

	public bool isStart
	{
		get { return m_State.GetCurrentStateName() == "start"; }
	}

	public bool isPlay
	{
		get { return m_State.GetCurrentStateName() == "play"; }
	}

	public bool isItemCutin
	{
		get { return m_State.GetCurrentStateName() == "rumble" || m_State.GetCurrentStateName() == "scope"; }
	}

	public bool isPause
	{
		get { return m_State.GetCurrentStateName() == "pause" || m_State.GetCurrentStateName() == "tutopause"; }
	}

	public bool isTransform
	{
		get { return m_State.GetCurrentStateName() == "transform"; }
	}

	public bool isWarpZone
	{
		get { return m_State.GetCurrentStateName() == "warpZone"; }
	}

	public bool isContinue
	{
		get { return m_State.GetCurrentStateName() == "continue"; }
	}

	/// <summary>
	/// The m_GameResult half keeps this true after the machine has left gameclear for the result
	/// screens.
	/// </summary>
	public bool isGameClear
	{
		get { return m_State.GetCurrentStateName() == "gameclear" || m_GameResult == GameResult.GAME_CLEAR; }
	}

	/// <summary>
	/// The m_GameResult half keeps this true through continue and the game-over menu, until
	/// preStart or play sets PLAYING again.
	/// </summary>
	public bool isGameOver
	{
		get { return m_State.GetCurrentStateName() == "gameover" || m_GameResult == GameResult.GAME_OVER; }
	}

	public bool isResult
	{
		get { return m_GameResult == GameResult.GAME_OVER || m_GameResult == GameResult.GAME_CLEAR; }
	}

	public bool isUsedMonsterPoint
	{
		get { return m_UsedMonsterPoint; }
	}

	/// <summary>
	/// Every dialog-tutorial check follows the same pattern. A stage or goal gate comes first, then
	/// the debug force flag, then the debug suppress flag, and finally whether the user has not yet
	/// finished that step. The check is false when user params are invalid.
	/// </summary>
	public bool ShouldStart_DialogTutorial1
	{
		get
		{
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			if (stageId == "st01" && areaId == "100000")
			{
				if (DebugOption.Instance.DialogTutorial_1) return true;
				if (DebugOption.Instance.notStart_Tutorial) return false;
				return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_ISLAND_MODE);
			}
			return false;
		}
	}

	public bool ShouldStart_DialogTutorial2
	{
		get
		{
			// With no Stage instance the goal gate is skipped and only the debug flags and user
			// progress decide.
			if (Stage.Instance != null)
			{
				if (Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN) return false;
			}
			if (DebugOption.Instance.DialogTutorial_2) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FREERUN_MODE);
		}
	}

	public bool ShouldStart_DialogTutorial3
	{
		get
		{
			if (Stage.Instance != null)
			{
				if (Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.ENEMY_KILL) return false;
			}
			if (DebugOption.Instance.DialogTutorial_3) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_STAGE_NORM_ENEMY);
		}
	}

	public bool ShouldStart_DialogTutorial4
	{
		get
		{
			if (Stage.Instance != null)
			{
				if (Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.ITEM_COLLECTION) return false;
			}
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			// Stage st04 in area 100000 is excluded here; that stage shows tutorial 11 instead.
			if (stageId == "st04" && areaId == "100000") return false;
			if (DebugOption.Instance.DialogTutorial_4) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_STAGE_NORM_ITEM);
		}
	}

	public bool ShouldStart_DialogTutorial10
	{
		get
		{
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			if (stageId == "st02" && areaId == "100000")
			{
				if (DebugOption.Instance.DialogTutorial_10) return true;
				if (DebugOption.Instance.notStart_Tutorial) return false;
				return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_ITEM_GRAVITATE);
			}
			return false;
		}
	}

	public bool ShouldStart_DialogTutorial11
	{
		get
		{
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			if (stageId == "st04" && areaId == "100000")
			{
				if (DebugOption.Instance.DialogTutorial_11) return true;
				if (DebugOption.Instance.notStart_Tutorial) return false;
				return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_ITEM_SCOPE);
			}
			return false;
		}
	}

	public bool ShouldStart_DialogTutorial12
	{
		get
		{
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			if (stageId == "st05" && areaId == "100000")
			{
				if (DebugOption.Instance.DialogTutorial_12) return true;
				if (DebugOption.Instance.notStart_Tutorial) return false;
				return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_CHOPPER_MONSTER);
			}
			return false;
		}
	}

	/// <summary>
	/// Tutorials 14 and 17 show only after a clear, from the tutoPopup result step.
	/// </summary>
	public bool ShouldStart_DialogTutorial14
	{
		get
		{
			if (m_GameResult != GameResult.GAME_CLEAR) return false;
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			if (stageId == "st05" && areaId == "100000")
			{
				if (DebugOption.Instance.DialogTutorial_14) return true;
				if (DebugOption.Instance.notStart_Tutorial) return false;
				return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FREERUN_MODE_RELEASE);
			}
			return false;
		}
	}

	public bool ShouldStart_DialogTutorial17
	{
		get
		{
			if (m_GameResult != GameResult.GAME_CLEAR) return false;
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			if (stageId == "st05" && areaId == "300000")
			{
				if (DebugOption.Instance.DialogTutorial_17) return true;
				if (DebugOption.Instance.notStart_Tutorial) return false;
				return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_ITEM_SLOT_ADD);
			}
			return false;
		}
	}

	public bool ShouldStart_DialogTutorial20
	{
		get
		{
			if (Stage.Instance != null)
			{
				if (Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN) return false;
			}
			// Tutorial 20 yields to tutorial 2 on the same free-run stage, so the two never both
			// start at once.
			if (ShouldStart_DialogTutorial2) return false;
			if (DebugOption.Instance.DialogTutorial_20) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_ITEM_BOOST);
		}
	}

	public bool ShouldStart_DialogTutorial21
	{
		get
		{
			if (Stage.Instance != null)
			{
				if (Stage.Instance.GetGoalCondition().GoalType != appStageParam.GoalCondition.Type.FREERUN) return false;
			}
			// The last island area id must parse as an int of at least 300000. For example,
			// "300000" passes, "250000" returns false, and an empty or non-numeric id logs a
			// warning and returns false.
			string lastAreaId = appUserParam.current.IslandLastAreaId;
			if (string.IsNullOrEmpty(lastAreaId))
			{
				Debug.LogWarning("エリアIDが設定されていません。");
				return false;
			}
			int areaNo = 0;
			if (!int.TryParse(lastAreaId, out areaNo))
			{
				Debug.LogWarning("エリアIDが不正です。[" + lastAreaId + "]");
				return false;
			}
			if (areaNo < 300000) return false;
			if (DebugOption.Instance.DialogTutorial_21) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_TRANSFORM_COMBO);
		}
	}

	public bool ShouldStart_DialogTutorial22
	{
		get
		{
			if (DebugOption.Instance.DialogTutorial_22) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FREERUN_CONTINUE);
		}
	}

	public bool ShouldStart_DialogTutorial26
	{
		get
		{
			if (DebugOption.Instance.DialogTutorial_26) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			return appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_MISSION_CLEAR);
		}
	}

	/// <summary>
	/// Write-only. It just shows the value on the candy label and stores nothing.
	/// </summary>
	public int AppleCandyGainCount
	{
		set { m_AppleCandyLabel.text = value.ToString(); }
	}

	public int AppearAppleCandyCount
	{
		get { return m_AppearAppleCandyCount; }
		set { m_AppearAppleCandyCount = value; }
	}

	public int AppearCottonCandyCount
	{
		get { return m_AppearCottonCandyCount; }
		set { m_AppearCottonCandyCount = value; }
	}

	public int AppearEnemyCount
	{
		get { return m_AppearEnemyCount; }
		set { m_AppearEnemyCount = value; }
	}

	public int DefeatEnemyCount
	{
		get { return m_DefeatEnemyCount; }
		set { m_DefeatEnemyCount = value; }
	}

	public int DefeatEnemyTargetCount
	{
		// Story areas report 0 after a game over, matching GetScore.
		get
		{
			string areaId = Common.Instance.valueList.GetFieldString("area");
			if (!areaId.Contains("free") && Instance.isGameOver)
			{
				return 0;
			}
			return m_DefeatEnemyTargetCount;
		}
		// On enemy-kill goals the remaining count picks a cutin before clamping. With a goal of
		// 10, setting 8 shows ShowEnemy2 and 10 shows ShowEnemyClear. Setting 12 gives remain -2,
		// so no cutin shows, and the value is then clamped to 10.
		set
		{
			m_DefeatEnemyTargetCount = value;
			appStageParam.GoalCondition goal = Stage.Instance.GetGoalCondition();
			if (goal.IsEnemyKill)
			{
				int remain = (int)goal.Value - m_DefeatEnemyTargetCount;
				if (remain == 2)
				{
					Cutin.Instance.ShowEnemy2();
				}
				else if (remain == 1)
				{
					Cutin.Instance.ShowEnemy1();
				}
				else if (remain == 0)
				{
					Cutin.Instance.ShowEnemyClear();
				}
			}
			if (m_DefeatEnemyTargetCount > Stage.Instance.GetGoalCondition().Value)
			{
				m_DefeatEnemyTargetCount = (int)Stage.Instance.GetGoalCondition().Value;
			}
		}
	}

	public bool IsReconnectStamina
	{
		get { return m_ReconnectStamina; }
		set { m_ReconnectStamina = value; }
	}

	public int ContinueCount
	{
		get { return m_ContinueCount; }
		set { m_ContinueCount = value; }
	}

	public int FreeRunChapter
	{
		get { return m_FreeRunChapter; }
	}

	public int OvertakingBonus
	{
		get { return m_OvertakingBonus; }
		set { m_OvertakingBonus = value; }
	}

	public static float SumDistance
	{
		get { return m_SumDistance; }
		set { m_SumDistance = value; }
	}

	/// <summary>
	/// Only this getter guards against a null holder; the other score properties read Value
	/// directly.
	/// </summary>
	public static int DistScore
	{
		get
		{
			if (m_DistScore == null) return 0;
			return m_DistScore.Value;
		}
		set { m_DistScore.Value = value; }
	}

	public static int EnemyScore
	{
		get { return m_EnemyScore.Value; }
		set { m_EnemyScore.Value = value; }
	}

	public static int ItemScore
	{
		get { return m_ItemScore.Value; }
		set { m_ItemScore.Value = value; }
	}

	/// <summary>
	/// Called from preStart so a new run or restart begins at zero distance and score, while warps
	/// between chapters keep the totals.
	/// </summary>
	public static void RemoveTempVars()
	{
		m_SumDistance = 0f;
		m_DistScore.Value = 0;
		m_EnemyScore.Value = 0;
		m_ItemScore.Value = 0;
	}

	public static GameManager Instance
	{
		get { return m_Instance; }
	}

	/// <summary>
	/// Without the required connection it loads Title and returns before m_Instance is assigned and
	/// before any state is registered.
	/// </summary>
	protected override void AwakeImpl()
	{
		if (!IsMustConnected())
		{
			Debug.LogWarning("必須通信を行う為、タイトルに戻ります。");
			LoadLevelAsync("Title");
			return;
		}
		m_Instance = this;
		AudioController.StopAll();
		// Creates GameSetting from the built-in prefab when no object tagged GameSetting exists,
		// because the next line needs GameSetting.Instance.
		if (GameObject.FindWithTag("GameSetting") == null)
		{
			GameObject settingPrefab = Resources.Load("FilesBuiltin/Prefabs/GameSetting") as GameObject;
			if (settingPrefab != null)
			{
				Instantiate(settingPrefab);
			}
		}
		GameSetting.Instance.InitializeTransformComboBonus();
		m_ContinueCount = 0;
		m_GameResult = GameResult.PLAYING;
		StateMachineInitialize();
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	/// <summary>
	/// States that have only a Begin handler are single-step result screens; they advance through
	/// NextResultState or callbacks, not per-frame updates. The end state has only an update, which
	/// does nothing. The machine starts in load.
	/// </summary>
	private void StateMachineInitialize()
	{
		m_State.AddState("load", StateLoad_Begin, StateLoad, StateLoad_End);
		m_State.AddState("reset", StateReset_Begin, StateReset, StateReset_End);
		m_State.AddState("preStart", StatePreStart_Begin, null, null);
		m_State.AddState("start", StateStart_Begin, StateStart, StateStart_End);
		m_State.AddState("play", StatePlay_Begin, StatePlay, StatePlay_End);
		m_State.AddState("pause", StatePause_Begin, StatePause, StatePause_End);
		m_State.AddState("tutopause", StateTutoPause_Begin, StateTutoPause, StateTutoPause_End);
		m_State.AddState("rumble", StateRumble_Begin, StateRumble, StateRumble_End);
		m_State.AddState("scope", StateScope_Begin, StateScope, StateScope_End);
		m_State.AddState("transform", StateTransform_Begin, StateTransform, StateTransform_End);
		m_State.AddState("continue", StateContinue_Begin, StateContinue, StateContinue_End);
		m_State.AddState("gameclear", StateGameClear_Begin, StateGameClear, StateGameClear_End);
		m_State.AddState("gameover", StateGameOver_Begin, StateGameOver, StateGameOver_End);
		m_State.AddState("warpZone", StateWarpZone_Begin, StateWarpZone, StateWarpZone_End);
		m_State.AddState("result", StateResult_Begin, null, null);
		m_State.AddState("equipXp", StateEquipXp_Begin, null, null);
		m_State.AddState("boxOpen", StateBoxOpen_Begin, null, null);
		m_State.AddState("recipeNew", StateRecipeNew_Begin, null, null);
		m_State.AddState("mission", StateMission_Begin, null, null);
		m_State.AddState("transformNew", StateTransformNew_Begin, null, null);
		m_State.AddState("freeRecord", StateFreeRecord_Begin, null, null);
		m_State.AddState("tutoPopup", StateTutoPopup_Begin, null, null);
		m_State.AddState("recipeValid", StateRecipeValid_Begin, null, null);
		m_State.AddState("gameoverResultMenu", StateGameOverResultMenu_Begin, null, null);
		m_State.AddState("end", null, StateEnd, null);
		m_State.Reset("load");
	}

	/// <summary>
	/// Waits for the system lock to clear, then, only when the first tutorial is due, loads the
	/// tutorial panel, manager, enemy, gimmick and two icon textures one after another. Each
	/// request is unloaded once its object has been taken out.
	/// </summary>
	private IEnumerator PreparationTutorial()
	{
		while (sysResources.IsSystemLock())
		{
			yield return 0;
		}

		if (ShouldStart_Tutorial1)
		{
			sysResources.RequestInfo req = appResources.instance.LoadBuiltin("Prefabs/Tutorial/Panel_Tutorial.prefab", typeof(GameObject), null, false);
			while (req.isBusy)
			{
				yield return null;
			}
			GameObject panel = req.LoadObject("Panel_Tutorial.prefab", typeof(GameObject), false) as GameObject;
			if (panel != null)
			{
				m_Panel_Tutorial = panel;
			}
			else
			{
				// A missing prefab keeps this coroutine yielding forever, so the load task never
				// completes and the state machine stays in load.
				while (true)
				{
					yield return null;
				}
			}
			req.Unload();

			req = appResources.instance.LoadBuiltin("Prefabs/Tutorial/TutorialManager.prefab", typeof(GameObject), null, false);
			while (req.isBusy)
			{
				yield return null;
			}
			GameObject tuto_manager = req.LoadObject("TutorialManager.prefab", typeof(GameObject), false) as GameObject;
			if (tuto_manager != null)
			{
				m_TutorialManagerGO = tuto_manager;
			}
			else
			{
				while (true)
				{
					yield return null;
				}
			}
			req.Unload();

			req = appResources.instance.LoadBuiltin("Prefabs/Tutorial/Enemy.prefab", typeof(GameObject), null, false);
			while (req.isBusy)
			{
				yield return null;
			}
			GameObject tuto_enemy = req.LoadObject("Enemy.prefab", typeof(GameObject), false) as GameObject;
			if (tuto_enemy != null)
			{
				m_Tuto_enemyGO = tuto_enemy;
			}
			else
			{
				while (true)
				{
					yield return null;
				}
			}
			req.Unload();

			req = appResources.instance.LoadBuiltin("Prefabs/Tutorial/gimmick_00.prefab", typeof(GameObject), null, false);
			while (req.isBusy)
			{
				yield return null;
			}
			GameObject tuto_gimmick = req.LoadObject("gimmick_00.prefab", typeof(GameObject), false) as GameObject;
			if (tuto_gimmick != null)
			{
				m_Tuto_gimmickGO = tuto_gimmick;
			}
			else
			{
				while (true)
				{
					yield return null;
				}
			}
			req.Unload();

			// Icon order matters: GetTutorialIconTexture(0) returns the item icon and (1) the
			// equipment icon.
			string[] ItemTexName = new string[] { "Item_100_tutorial.png", "Equip_000_tutorial.png" };
			m_TutorialIconTexture = new Texture2D[ItemTexName.Length];
			for (int i = 0; i < ItemTexName.Length; i++)
			{
				req = appResources.instance.LoadBuiltin("Prefabs/Tutorial/" + ItemTexName[i], typeof(Texture2D), null, false);
				while (req.isBusy)
				{
					yield return null;
				}
				Texture2D texture = req.LoadObject(ItemTexName[i], typeof(Texture2D), false) as Texture2D;
				if (texture != null)
				{
					m_TutorialIconTexture[i] = texture;
				}
				else
				{
					while (true)
					{
						yield return null;
					}
				}
				req.Unload();
			}
		}
	}

	/// <summary>
	/// Loads built-in audio, and the full audio set only after the first playable tutorial is done.
	/// It then creates the stage (the fixed tutorial stage or the selected area and stage) and
	/// waits until level loading finishes, the map is valid and no error is flagged.
	/// </summary>
	protected IEnumerator PreparationLevel()
	{
		while (sysResources.IsSystemLock())
		{
			yield return 0;
		}

		yield return StartCoroutine(AudioController.Instance.LoadBuiltin());
		if (appUserParam.isValid && appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST))
		{
			yield return StartCoroutine(AudioController.Instance.Load());
		}

		if (ShouldStart_Tutorial1)
		{
			Stage.Create("tuto000", "100000");
		}
		else
		{
			string areaId = Common.Instance.valueList.GetFieldString("area");
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			Stage.Create(areaId, stageId);
		}

		// name is this component's GameObject name, used as the level request key.
		appResources.instance.LevelRequest(name);
		while (appResources.instance.isLoading)
		{
			yield return 0;
		}
		while (!MapManager.isValid)
		{
			yield return 0;
		}
		while (isError)
		{
			yield return 0;
		}
	}

	/// <summary>
	/// Rebuilds the stage for the next free-run chapter or a free-run restart. Unlike
	/// PreparationLevel, it resets scrollables, the map and the enemy pool right after the request
	/// and only then waits for loading, map validity and the error flag.
	/// </summary>
	private IEnumerator PreparationNextChapter()
	{
		while (sysResources.IsSystemLock())
		{
			yield return 0;
		}

		string areaId = Common.Instance.valueList.GetFieldString("area");
		string stageId = Common.Instance.valueList.GetFieldString("stage");
		Stage.Create(areaId, stageId);
		appResources.instance.LevelRequest(name);
		ActiveScrollable.Instance.Reset();
		StockScrollable.Instance.Reset();
		MapManager.Instance.Restart();
		PoolManager.Instance.EnemyObjectInitialize();

		while (appResources.instance.isLoading)
		{
			yield return 0;
		}
		while (!MapManager.isValid)
		{
			yield return 0;
		}
		while (isError)
		{
			yield return 0;
		}
	}

	/// <summary>
	/// Picks model names for the normal form, with equipped body, hand and face items overriding
	/// the defaults. It loads them, builds the normal form, and then, after the first playable
	/// tutorial, loads each transform form one at a time.
	/// </summary>
	private IEnumerator PreparationChopperModel()
	{
		GameSetting.Instance.ResetTransformSetting();
		m_TransformModelList.Clear();

		string[] modelkey = new string[] { "bodyModel", "handModel_R", "handModel_L", "faceModel" };
		string bodyname = appLevelTable.GetModelName(Player.TransformType.NORMAL);
		string handname1 = string.Empty;
		string handname2 = string.Empty;
		string facename = string.Empty;

		// An equip id counts only if it contains "Equip". A body item replaces the default body
		// model, a hand item gives both hand models (Model_1 right, Model_2 left), and a face item
		// gives the face model.
		if (!string.IsNullOrEmpty(appUserParam.current.GetUseEquip_BodyID()) && appUserParam.current.GetUseEquip_BodyID().Contains("Equip"))
		{
			string key = appUserParam.current.GetUseEquip_BodyID();
			appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData(key);
			if (data != null)
			{
				bodyname = data.Model_1;
			}
		}
		if (!string.IsNullOrEmpty(appUserParam.current.GetUseEquip_HandID()) && appUserParam.current.GetUseEquip_HandID().Contains("Equip"))
		{
			string key = appUserParam.current.GetUseEquip_HandID();
			appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData(key);
			if (data != null)
			{
				handname1 = data.Model_1;
				handname2 = data.Model_2;
			}
		}
		if (!string.IsNullOrEmpty(appUserParam.current.GetUseEquip_FaceID()) && appUserParam.current.GetUseEquip_FaceID().Contains("Equip"))
		{
			string key = appUserParam.current.GetUseEquip_FaceID();
			appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData(key);
			if (data != null)
			{
				facename = data.Model_1;
			}
		}

		if (!string.IsNullOrEmpty(bodyname))
		{
			// The default body is a prefab loaded as a resource; any other model name is fetched
			// as a .bin file under the same path.
			if (bodyname.Contains("cho_chopperDefault_mdl"))
			{
				viewController.loader.RequestResource(modelkey[0], "Prefabs/3DModel/" + bodyname + ".prefab", typeof(GameObject));
			}
			else
			{
				viewController.loader.RequestFile(modelkey[0], "Prefabs/3DModel/" + bodyname + ".bin");
			}
		}
		if (!string.IsNullOrEmpty(handname1))
		{
			viewController.loader.RequestFile(modelkey[1], "Prefabs/3DModel/" + handname1 + ".bin");
		}
		if (!string.IsNullOrEmpty(handname2))
		{
			viewController.loader.RequestFile(modelkey[2], "Prefabs/3DModel/" + handname2 + ".bin");
		}
		if (!string.IsNullOrEmpty(facename))
		{
			viewController.loader.RequestFile(modelkey[3], "Prefabs/3DModel/" + facename + ".bin");
		}

		while (!viewController.loader.IsLoaded())
		{
			yield return null;
		}

		CreateNormalChopper(bodyname, handname1, handname2, facename);

		// Before the first playable tutorial is done, only the normal form is built.
		if (appUserParam.isValid && !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST))
		{
			yield break;
		}

		// Transform type values 1 to 6 are checked. A type loads if it appears in m_UseTransData,
		// and value 6 always loads. A type with no model name falls back to the default model.
		for (int i = 1; i < 7; i++)
		{
			bool isUse = false;
			for (int j = 0; j < GameSetting.Instance.m_UseTransData.Count; j++)
			{
				GameSetting.UseTransform data = GameSetting.Instance.m_UseTransData[j];
				if ((int)data.transformType == i)
				{
					isUse = true;
					break;
				}
			}
			if (i == 6)
			{
				isUse = true;
			}
			if (!isUse)
			{
				continue;
			}

			string modelName = appLevelTable.GetModelName((Player.TransformType)i);
			if (string.IsNullOrEmpty(modelName))
			{
				modelName = "cho_chopperDefault_mdl";
			}
			if (modelName.Contains("cho_chopperDefault_mdl"))
			{
				// Every form shares the FormModel request key, so each load waits, instantiates
				// and removes its request before the next type is requested.
				viewController.loader.RequestResource("FormModel", "Prefabs/3DModel/" + modelName + ".prefab", typeof(GameObject));
			}
			else
			{
				viewController.loader.RequestFile("FormModel", "Prefabs/3DModel/" + modelName + ".bin");
			}
			while (!viewController.loader.IsLoaded())
			{
				yield return null;
			}

			sysLoader.RequestInfo req = viewController.loader.GetRequestInfo("FormModel");
			if (req != null)
			{
				GameObject Modelprefab = req.LoadObject(modelName + ".prefab", typeof(GameObject)) as GameObject;
				GameObject obj = Instantiate(Modelprefab) as GameObject;
				obj.AddComponent<appColliderParam>().SetParam((Player.TransformType)i);
				obj.name = modelName;
				m_TransformModelList.Add(obj);
				viewController.loader.RemoveRequestInfo(req);
			}
		}
	}

	/// <summary>
	/// Instantiates the body, hands and face from the loader requests keyed by modelkey, then
	/// parents hands and face onto named bones with zeroed local transform and unit scale, copying
	/// the body layer down. Only the body is added to m_TransformModelList.
	/// </summary>
	private void CreateNormalChopper(string bodyName, string hand_r_Name, string hand_l_Name, string faceName)
	{
		string[] modelkey = new string[] { "bodyModel", "handModel_R", "handModel_L", "faceModel" };
		GameObject bodyObj = null;
		GameObject handRightObj = null;
		GameObject handLeftObj = null;
		GameObject faceObj = null;

		sysLoader.RequestInfo bodyReq = viewController.loader.GetRequestInfo(modelkey[0]);
		if (bodyReq != null)
		{
			GameObject prefab = bodyReq.LoadObject(bodyName + ".prefab", typeof(GameObject)) as GameObject;
			bodyObj = Instantiate(prefab) as GameObject;
			bodyObj.AddComponent<appColliderParam>().SetParam(Player.TransformType.NORMAL);
			// The instance first takes this manager's name. It is renamed to the normal-form model
			// name further down once the body is known to exist.
			bodyObj.name = name;
			m_TransformModelList.Add(bodyObj);
			viewController.loader.RemoveRequestInfo(bodyReq);
		}

		sysLoader.RequestInfo handRightReq = viewController.loader.GetRequestInfo(modelkey[1]);
		if (handRightReq != null)
		{
			GameObject prefab = handRightReq.LoadObject(hand_r_Name + ".prefab", typeof(GameObject)) as GameObject;
			handRightObj = Instantiate(prefab) as GameObject;
			viewController.loader.RemoveRequestInfo(handRightReq);
		}

		sysLoader.RequestInfo handLeftReq = viewController.loader.GetRequestInfo(modelkey[2]);
		if (handLeftReq != null)
		{
			GameObject prefab = handLeftReq.LoadObject(hand_l_Name + ".prefab", typeof(GameObject)) as GameObject;
			handLeftObj = Instantiate(prefab) as GameObject;
			viewController.loader.RemoveRequestInfo(handLeftReq);
		}

		sysLoader.RequestInfo faceReq = viewController.loader.GetRequestInfo(modelkey[3]);
		if (faceReq != null)
		{
			GameObject prefab = faceReq.LoadObject(faceName + ".prefab", typeof(GameObject)) as GameObject;
			faceObj = Instantiate(prefab) as GameObject;
			viewController.loader.RemoveRequestInfo(faceReq);
		}

		// Without a body there are no bones to attach to, so the method returns after logging.
		if (bodyObj == null)
		{
			Debug.LogWarning("ノーマルチョッパーの読み込みに失敗しました");
			return;
		}

		bodyObj.name = appLevelTable.GetModelName(Player.TransformType.NORMAL);
		bodyObj.layer = Player.Instance.gameObject.layer;
		foreach (Transform child in bodyObj.transform)
		{
			child.gameObject.layer = bodyObj.layer;
		}

		if (handRightObj != null || handLeftObj != null)
		{
			// The hand bone path is filled in with "r" or "l", e.g.
			// body/m_spine/r_arm/r_elbow/r_hand for the right hand.
			string handPath = "body/m_spine/<dir>_arm/<dir>_elbow/<dir>_hand";
			Transform rightHandBone = bodyObj.transform.Find(handPath.Replace("<dir>", "r"));
			Transform leftHandBone = bodyObj.transform.Find(handPath.Replace("<dir>", "l"));

			if (handRightObj != null)
			{
				handRightObj.transform.parent = rightHandBone.transform;
				handRightObj.transform.localPosition = Vector3.zero;
				handRightObj.transform.localEulerAngles = Vector3.zero;
				handRightObj.transform.localScale = Vector3.one;
				// The layer is copied only three levels below each attached part; deeper children
				// keep the layer they already had.
				foreach (Transform part in handRightObj.transform)
				{
					part.gameObject.layer = bodyObj.layer;
					foreach (Transform subPart in part.transform)
					{
						subPart.gameObject.layer = part.gameObject.layer;
						foreach (Transform leaf in subPart.transform)
						{
							leaf.gameObject.layer = subPart.gameObject.layer;
						}
					}
				}
			}

			if (handLeftObj != null)
			{
				handLeftObj.transform.parent = leftHandBone.transform;
				handLeftObj.transform.localPosition = Vector3.zero;
				handLeftObj.transform.localEulerAngles = Vector3.zero;
				handLeftObj.transform.localScale = Vector3.one;
				foreach (Transform part in handLeftObj.transform)
				{
					part.gameObject.layer = bodyObj.layer;
					foreach (Transform subPart in part.transform)
					{
						subPart.gameObject.layer = part.gameObject.layer;
						foreach (Transform leaf in subPart.transform)
						{
							leaf.gameObject.layer = subPart.gameObject.layer;
						}
					}
				}
			}
		}

		if (faceObj != null)
		{
			string headPath = "body/m_spine/head";
			Transform headBone = bodyObj.transform.Find(headPath);
			faceObj.transform.parent = headBone.transform;
			faceObj.transform.localPosition = Vector3.zero;
			faceObj.transform.localEulerAngles = Vector3.zero;
			faceObj.transform.localScale = Vector3.one;
			foreach (Transform part in faceObj.transform)
			{
				part.gameObject.layer = bodyObj.layer;
				foreach (Transform subPart in part.transform)
				{
					subPart.gameObject.layer = part.gameObject.layer;
					foreach (Transform leaf in subPart.transform)
					{
						leaf.gameObject.layer = subPart.gameObject.layer;
					}
				}
			}
		}
	}

	/// <summary>
	/// Both requests read the same Common.bin. The enemy and enemy attack prefabs are taken from it
	/// and handed to PoolManager before the enemy pool is built.
	/// </summary>
	private IEnumerator PreparationEnemyModel()
	{
		viewController.loader.RequestFile("enemyModel", "Prefabs/Stage/Common.bin");
		viewController.loader.RequestFile("enemyAttackObj", "Prefabs/Stage/Common.bin");
		while (!viewController.loader.IsLoaded())
		{
			yield return null;
		}

		sysLoader.RequestInfo enemyReq = viewController.loader.GetRequestInfo("enemyModel");
		if (enemyReq != null)
		{
			GameObject enemyPrefab = enemyReq.LoadObject("Enemy.prefab", typeof(GameObject)) as GameObject;
			PoolManager.Instance.enemyPrefab = enemyPrefab;
			viewController.loader.RemoveRequestInfo(enemyReq);
		}

		sysLoader.RequestInfo attackReq = viewController.loader.GetRequestInfo("enemyAttackObj");
		if (attackReq != null)
		{
			GameObject attackPrefab = attackReq.LoadObject("EnemyAttackObject.prefab", typeof(GameObject)) as GameObject;
			PoolManager.Instance.enemyAttackPrefab = attackPrefab;
			viewController.loader.RemoveRequestInfo(attackReq);
		}

		PoolManager.Instance.EnemyObjectInitialize();
	}

	/// <summary>
	/// Static, but it writes into the current Instance, so it must run while a GameManager exists.
	/// It builds one icon file name per boost item, loads them as a single pack, and then copies
	/// the textures out.
	/// </summary>
	public static IEnumerator PreparationBoostIconTexture()
	{
		int ItemNum = appItemParam.GetItemBoostNum();
		string[] ItemloadFile = new string[ItemNum];
		Instance.m_BoostIconTexture = new Texture2D[ItemNum];

		for (int i = 0; i < ItemNum; i++)
		{
			appItemParam.ItemData itemData = appItemParam.GetItemBoostData(i);
			if (itemData != null)
			{
				// When an item's data is missing its slot stays null, and the retry loop below
				// spends its attempts on that slot and then moves on.
				ItemloadFile[i] = itemData.GetIconName() + "_free.png";
			}
		}

		string Path = "Common2/GUI/Item.pack";
		sysResources.RequestInfo req = appResources.instance.LoadCommonPack(Path, ItemloadFile, null, false);
		while (req.isBusy)
		{
			yield return null;
		}

		// Each icon gets up to 200 load attempts within one frame. A success stores the texture
		// and resets the counter. On the 201st attempt the loop skips to the next icon and yields
		// a frame, so an icon that never loads stays null.
		int TryCnt = 0;
		int ItemIconIndex = 0;
		while (true)
		{
			TryCnt++;
			if (TryCnt > 200)
			{
				TryCnt = 0;
				ItemIconIndex++;
				yield return null;
			}
			if (ItemIconIndex >= ItemloadFile.Length)
			{
				break;
			}
			sysResources.PackObject packObject = req.LoadPackObject(ItemloadFile[ItemIconIndex], typeof(Texture2D), false);
			if (packObject != null && packObject.texture != null)
			{
				Instance.m_BoostIconTexture[ItemIconIndex] = packObject.texture;
				TryCnt = 0;
				ItemIconIndex++;
			}
		}
		req.Unload();
	}

	/// <summary>
	/// Runs once the load tasks complete: it initialises the player, zeroes the gainExp field and
	/// resets fonts used by the cutin and main panels.
	/// </summary>
	private void Initialize()
	{
		Player.Instance.Inisialize();
		Common.Instance.valueList.SetField("gainExp", 0f);

		GameObject fontRoot = GameObject.Find("DR_Cutin");
		if (fontRoot != null)
		{
			OP13Util.ResetUsedFont(fontRoot);
		}
		fontRoot = GameObject.Find("Panel_Main");
		if (fontRoot != null)
		{
			OP13Util.ResetUsedFont(fontRoot);
		}
	}

	/// <summary>
	/// Zeroes per-run counters. GameItem is cleared first so the candy label shows the cleared
	/// count.
	/// </summary>
	private void MemberVariableReset()
	{
		GameItem.Instance.Clear();
		m_Distance = 0f;
		m_Score = 0;
		m_UsedMonsterPoint = false;
		AppleCandyGainCount = GameItem.Instance.GetCandy();
		m_AppearAppleCandyCount = 0;
		m_AppearCottonCandyCount = 0;
		m_AppearEnemyCount = 0;
		m_DefeatEnemyCount = 0;
		m_DefeatEnemyCountBackup = 0;
		m_DefeatEnemyTargetCount = 0;
		m_OvertakingFbUserIds.Clear();
		m_OvertakingBonus = 0;
		m_WarpZoneTime = 0f;
		m_WarpZoneView = null;
		m_ContinueCount = 0;
		m_FreeRunChapter = 0;
	}

	/// <summary>
	/// Runs before any scene load: it closes a loading text left open by a warp and stops music.
	/// </summary>
	protected override void LoadLevelAsyncPreprocess()
	{
		if (m_LoadingTextUI != Guid.Empty)
		{
			NowLoading.Release(m_LoadingTextUI);
			m_LoadingTextUI = Guid.Empty;
		}
		AudioController.StopMusic();
	}

	/// <summary>
	/// Queues every loading coroutine on m_Task. Enemy models and boost icons are needed only after
	/// the first playable tutorial. When all tasks finish, Initialize runs and the machine moves to
	/// preStart.
	/// </summary>
	private void StateLoad_Begin(sysStateMachine state)
	{
		m_Task.Add(Preparation());
		m_Task.Add(PreparationParam());
		m_Task.Add(PreparationTutorial());
		m_Task.Add(PreparationLevel());
		m_Task.Add(PreparationChopperModel());
		if (appUserParam.isValid && appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST))
		{
			m_Task.Add(PreparationEnemyModel());
			m_Task.Add(PreparationBoostIconTexture());
		}
		m_Task.CompleteCallback((sysTask prop) =>
		{
			Initialize();
			state.RequestState("preStart");
		});
	}

	private void StateLoad(sysStateMachine state)
	{
	}

	private void StateLoad_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// Restart path: it undoes mission progress back to the backup taken in the previous preStart,
	/// zeroes gainExp, resets the map and goes to preStart.
	/// </summary>
	private void StateReset_Begin(sysStateMachine state)
	{
		GameSetting.Instance.ResetTransformSetting();
		appUserParam.current.RollbackMission();
		Common.Instance.valueList.SetField("gainExp", 0f);
		MapManager.Instance.Reset();
		state.RequestState("preStart");
	}

	private void StateReset(sysStateMachine state)
	{
	}

	private void StateReset_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// Shared by the first run and every restart. It undoes the gm pause pushed by
	/// OnPauseMenuRequestStateReset, resets counters, scores, equipment effects, the player, the
	/// map and the UI, and then either starts a dialog tutorial or requests start.
	/// </summary>
	private void StatePreStart_Begin(sysStateMachine state)
	{
		// Only the pause entry pushed under the id gm is popped, so other pause owners are left in
		// place.
		if (sysPauseProc.Peek().id == "gm")
		{
			sysPauseProc.Pop(m_PauseProc);
			m_PauseProc = sysPauseProc.Default;
			sysPauseProc.PauseAll(false);
		}

		ReleaseNowLoadingRoot();
		VisibleMainUI();
		MemberVariableReset();

		DebugOption.Instance.pokapoka = false;
		// The in-game tutorial manager is built from the prefabs loaded in PreparationTutorial and
		// sent its first event.
		if (ShouldStart_Tutorial1)
		{
			GameObject tutorialObj = Instantiate(m_TutorialManagerGO) as GameObject;
			tutorialObj.transform.parent = transform;
			TutorialManager tutorialManager = tutorialObj.GetComponent<TutorialManager>();
			tutorialManager.Initialize(m_Panel_Tutorial, m_Tuto_enemyGO, m_Tuto_gimmickGO);
			DebugOption.Instance.pokapoka = true;
			TutorialFSM.Instance.SendFsmEvent("SHOW_NORMAL");
		}

		RemoveTempVars();
		if (GameSetting.Instance != null)
		{
			GameSetting.Instance.GameInitialize();
			m_EffectData = GameSetting.Instance.GetEquipEffect(Player.TransformType.NORMAL);
		}
		// BackupMission here pairs with RollbackMission in the reset state, so a restart discards
		// the mission progress made during the abandoned run.
		appUserParam.current.BackupMission();

		// Stops coroutines started on this component, such as delayed actions from the previous
		// run, before the map and player are reset.
		StopAllCoroutines();
		Stage.Instance.ResetGoalDistance();
		Common.Instance.ExecuteLaterActionList.Clear();
		ActiveScrollable.Instance.chunkList.Clear();
		Cutin.Instance.Reset();
		appTransformButtonController.Instance.Reset();
		CameraController.Instance.Reset();
		EffectManager.Instance.DestroyAllChopperEffects();
		AudioController.Stop();
		Player.Instance.Reset();
		GameItem.Instance.Clear();
		m_OptionButtonGO.SetActive(false);
		m_WoodFramesGO.SetActive(false);
		m_TransformsGO.SetActive(false);
		DistanceLabel.Instance.AllInfoInitialize();
		MapManager.Instance.Prepare();

		// Zeroes the per-form distance field named "dist" plus the level-table key for each form
		// in use.
		List<Player.TransformType> usedTransforms = GetUsedTransformList();
		for (int i = 0; i < usedTransforms.Count; i++)
		{
			string levelKey = appLevelTable.LevelTableKey((int)usedTransforms[i]);
			if (!string.IsNullOrEmpty(levelKey))
			{
				Common.Instance.valueList.SetField("dist" + levelKey, 0f);
			}
		}
		appTransformButtonController.Instance.Reset();

		// When a TutorialManager exists the dialog tutorials are skipped and start is requested
		// directly.
		if (DebugOption.Instance != null && TutorialManager.Instance == null)
		{
			if (!ShouldStart_DialogTutorial1 && !ShouldStart_DialogTutorial2 && !ShouldStart_DialogTutorial3 && !ShouldStart_DialogTutorial4 && !ShouldStart_DialogTutorial10 && !ShouldStart_DialogTutorial11 && !ShouldStart_DialogTutorial12 && !ShouldStart_DialogTutorial20 && !ShouldStart_DialogTutorial21)
			{
				m_State.RequestState("start");
			}
			else if (!m_IsRetry)
			{
				if (ShouldStart_DialogTutorial1)
				{
					DoDialogTutorial(3, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial2)
				{
					DoDialogTutorial(15, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial3)
				{
					DoDialogTutorial(9, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial4)
				{
					DoDialogTutorial(5, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial10)
				{
					DoDialogTutorial(4, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial11)
				{
					DoDialogTutorial(6, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial12)
				{
					DoDialogTutorial(7, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial20)
				{
					DoDialogTutorial(16, OnStartTutorialDialogClose);
				}
				else if (ShouldStart_DialogTutorial21)
				{
					DoDialogTutorial(17, OnStartTutorialDialogClose);
				}
			}
			else
			{
				m_State.RequestState("start");
			}
		}
		else
		{
			m_State.RequestState("start");
		}
	}

	private void OnStartTutorialDialogClose()
	{
		Instance.RequestState("start");
	}

	/// <summary>
	/// In the tutorial, only music starts and the tutorial drives the next state. Otherwise the
	/// start animations are rewound and played, and a 5.3 s UI animation callback switches to the
	/// stage's normal music and requests play, unless play was already entered.
	/// </summary>
	private void StateStart_Begin(sysStateMachine state)
	{
		if (Common.Instance.IsTutorial())
		{
			AudioController.PlayMusic("bgm01");
		}
		else
		{
			Player.Instance.PlayStartAnimation();
			string startBgm = Stage.Instance.stageData.GetChunkGroupData(appStageParam.ChunkGroupData.Type.START).GetBgmName();
			AudioController.PlayMusic(startBgm);
			CameraAnimation.Play("motion_startcamera");

			m_WoodFramesGO.SetActive(true);
			Animation frameAnim = m_WoodFramesGO.GetComponent<Animation>();
			// Time is reset to 0 and speed to 1 so the clip replays from the beginning on every
			// restart.
			frameAnim[frameAnim.clip.name].time = 0f;
			frameAnim[frameAnim.clip.name].speed = 1f;
			frameAnim.Play();

			m_TransformsGO.SetActive(true);
			Animation transformsAnim = m_TransformsGO.GetComponent<Animation>();
			transformsAnim[transformsAnim.clip.name].time = 0f;
			transformsAnim[transformsAnim.clip.name].speed = 1f;
			transformsAnim.Play();

			UIEffectManager.Instance.Start_StartAnimation(5.3f, () =>
			{
				if (m_State.GetCurrentStateName() != "play")
				{
					string normalBgm = Stage.Instance.stageData.GetChunkGroupData(appStageParam.ChunkGroupData.Type.NORMAL).GetBgmName();
					if (!string.IsNullOrEmpty(normalBgm))
					{
						AudioController.PlayMusic(normalBgm);
					}
					m_State.RequestState("play");
				}
			});
		}

		// Story stages compare against the stage record score and free run against the free-run
		// high score. isHiScore is cleared until PlayDataSave sets it.
		int currentScore = 0;
		string areaId = Common.Instance.valueList.GetFieldString("area");
		if (!areaId.Contains("free"))
		{
			string stageId = Common.Instance.valueList.GetFieldString("stage");
			appUserParam.StageRecordData record = appUserParam.current.GetStageRecord(areaId, stageId);
			if (record != null)
			{
				currentScore = (int)record.Score;
			}
		}
		else
		{
			appNetworkElement.DataFreeRunRecord freeRecord = appUserParam.current.GetFreeRecord();
			if (freeRecord != null)
			{
				currentScore = freeRecord.synthesis_high_score;
			}
		}
		Common.Instance.valueList.SetField("currentScore", currentScore);
		Common.Instance.valueList.SetField("isHiScore", false);
	}

	private void StateStart(sysStateMachine state)
	{
	}

	private void StateStart_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// Marks the run as playing and re-enables scrolling, the option button, transform buttons and
	/// boost effects. The player's resume depends on where play was entered from.
	/// </summary>
	private void StatePlay_Begin(sysStateMachine state)
	{
		m_GameResult = GameResult.PLAYING;
		viewController.eventPause = false;
		MapManager.Instance.NotifyScrollForce();
		m_OptionButtonGO.SetActive(true);
		appTransformButtonController.Instance.On();
		SetBoostItemEffect();

		if (Player.Instance.IsAlive)
		{
			string prevState = m_State.GetPrevStateName();
			if (prevState == "pause" || prevState == "tutopause")
			{
				Player.Instance.OnReturnFromPause();
			}
			else if (prevState == "start")
			{
				// From start, the first dash lasts the equipment FirstDashSecond plus the boost
				// FirstDashTime, e.g. 1.5 + 2 = 3.5 s. With no dash at all the player is sent
				// DO_RUN directly. Returning from a warp adds only the boost part.
				float dashTime = GameSetting.Instance.GetEquipEffect(Player.Instance.CurrentForm.TransformType).GetValue(appEquipmentDB.EffectType.FirstDashSecond);
				dashTime += GameSetting.Instance.FirstDashTime;
				if (dashTime > 0f)
				{
					Player.Instance.AddFirstDash(dashTime);
				}
				if (!Player.Instance.IsFirstDash)
				{
					PlayerFSM.Instance.SendFsmEvent("DO_RUN");
				}
			}
			else if (prevState == "warpZone")
			{
				float dashTime = GameSetting.Instance.FirstDashTime;
				if (dashTime > 0f)
				{
					Player.Instance.AddFirstDash(dashTime);
				}
			}
		}

		if (!Common.Instance.IsTutorial())
		{
			DistanceLabel.Instance.SetBonus();
			DistanceLabel.Instance.VisualizeBonus();
			DistanceLabel.Instance.SetBoostItem();
			DistanceLabel.Instance.VisualizeBoostItem();
		}
		// Any later preStart is treated as a retry, so the start-of-stage dialog tutorials no
		// longer show.
		m_IsRetry = true;
	}

	/// <summary>
	/// Restarts the stage's normal music whenever it has stopped, except while in monster form,
	/// which uses its own music.
	/// </summary>
	private void StatePlay(sysStateMachine state)
	{
		if (appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST) && Stage.Instance != null && Stage.Instance.stageData != null && Stage.Instance.stageData.GetChunkGroupData(appStageParam.ChunkGroupData.Type.NORMAL) != null)
		{
			string normalBgm = Stage.Instance.stageData.GetChunkGroupData(appStageParam.ChunkGroupData.Type.NORMAL).GetBgmName();
			if (Player.Instance != null && !(Player.Instance.CurrentForm is appTransformMonster) && !AudioController.IsPlaying(normalBgm))
			{
				AudioController.PlayMusic(normalBgm);
			}
		}

		appTransformButtonController.Instance.Ctrl();
		DistanceLabel.Instance.Refresh();

		if (Input.GetKeyDown(KeyCode.A))
		{
			OnGetRumble();
		}
		CheckAndroidBackKey();
	}

	private void StatePlay_End(sysStateMachine state)
	{
		appTransformButtonController.Instance.Off();
		if (!Common.Instance.IsTutorial())
		{
			m_OptionButtonGO.SetActive(false);
		}
		viewController.eventPause = true;
	}

	/// <summary>
	/// Pauses the player and everything registered for pause, stops scrolling and opens the game
	/// menu. The rigidbody constraints are saved so StatePause_End can restore them.
	/// </summary>
	private void StatePause_Begin(sysStateMachine state)
	{
		Player.Instance.OnPause();
		sysPauseProc.PauseAll(true);
		MapManager.Instance.NotifyStopScroll();
		viewController.Push("gameMenu", new appGameMenuView("gameMenu", OnPauseMenuClosed));
		viewController.eventPause = false;
		if (Player.Instance != null && Player.Instance.rigidbody != null)
		{
			m_TmpConstraints = Player.Instance.rigidbody.constraints;
		}
	}

	/// <summary>
	/// Menu choice 0 resumes play (after a game over it opens the game-over menu again) and 2
	/// restarts. Any other value only closes the menu.
	/// </summary>
	private void OnPauseMenuClosed(int selected)
	{
		viewController.PopAll();
		sysPauseProc.PauseAll(false);
		if (selected == 0)
		{
			m_State.RequestState(isGameOver ? "gameoverResultMenu" : "play");
		}
		else if (selected == 2)
		{
			RequestRestart();
		}
	}

	/// <summary>
	/// Pushes a pause entry under the id gm so the world stays still while the reset runs; preStart
	/// pops it again.
	/// </summary>
	private void OnPauseMenuRequestStateReset()
	{
		m_GameResult = GameResult.PLAYING;
		sysPauseProc.PauseAll(true);
		m_PauseProc = sysPauseProc.Push("gm");
		MemberVariableReset();
		m_State.RequestState("reset");
	}

	/// <summary>
	/// Free-run areas rebuild the chapter through PreparationNextChapter before resetting. HORN
	/// form is reverted first and the object pool is cleared. Story areas reset at once.
	/// </summary>
	public void RequestRestart()
	{
		string areaId = Common.Instance.valueList.GetFieldString("area");
		if (areaId.Contains("free"))
		{
			if (Player.Instance.CurrentForm.TransformType == Player.TransformType.HORN)
			{
				Player.Instance.CurrentForm.OnChangeTransform();
			}
			PoolManager.Instance.Reset();
			Resources.UnloadUnusedAssets();
			GC.Collect();
			m_Task.Add(PreparationNextChapter());
			m_Task.CompleteCallback((sysTask t) =>
			{
				OnPauseMenuRequestStateReset();
			});
		}
		else
		{
			OnPauseMenuRequestStateReset();
		}
	}

	/// <summary>
	/// The player is paused and frozen every frame, so nothing moves it while the menu is open.
	/// </summary>
	private void StatePause(sysStateMachine state)
	{
		if (Player.Instance != null)
		{
			Player.Instance.Pause();
			Player.Instance.RigidBodyFreezeAll();
		}
		CheckAndroidBackKey();
	}

	private void StatePause_End(sysStateMachine state)
	{
		viewController.eventPause = true;
		if (Player.Instance != null && Player.Instance.rigidbody != null)
		{
			Player.Instance.rigidbody.constraints = m_TmpConstraints;
		}
	}

	private void StateTutoPause_Begin(sysStateMachine state)
	{
		Player.Instance.OnPause();
		sysPauseProc.PauseAll(true);
		MapManager.Instance.NotifyStopScroll();
		viewController.Push("tutoPause", new appTutorialPauseView("tutoPause", OnTutoPauseClosed));
		viewController.eventPause = false;
		if (Player.Instance != null && Player.Instance.rigidbody != null)
		{
			m_TmpConstraints = Player.Instance.rigidbody.constraints;
		}
	}

	/// <summary>
	/// Everything is unpaused only when the tutorialPause flag is off; play is requested either
	/// way.
	/// </summary>
	private void OnTutoPauseClosed()
	{
		if (!Instance.tutorialPause)
		{
			sysPauseProc.PauseAll(false);
		}
		m_State.RequestState("play");
	}

	private void StateTutoPause(sysStateMachine state)
	{
		if (Player.Instance != null)
		{
			Player.Instance.Pause();
			Player.Instance.RigidBodyFreezeAll();
		}
		CheckAndroidBackKey();
	}

	private void StateTutoPause_End(sysStateMachine state)
	{
		viewController.eventPause = true;
		if (Player.Instance != null && Player.Instance.rigidbody != null)
		{
			Player.Instance.rigidbody.constraints = m_TmpConstraints;
		}
	}

	/// <summary>
	/// Saves the player's velocity, fixed flag and position, then holds the player still with no
	/// gravity and a stopped animator. It also stops scrolling and attack-object tweens and plays
	/// the rumble cutin.
	/// </summary>
	private void StateRumble_Begin(sysStateMachine state)
	{
		Player.Instance.StopRunSE();
		Player.Instance.tmpVelocity = Player.Instance.rigidbody.velocity;
		Player.Instance.tmpFixed = Player.Instance.Fixed;
		Player.Instance.tmpPrevPos = Player.Instance.transform.position;
		Player.Instance.Fixed = true;
		Player.Instance.rigidbody.useGravity = false;
		Player.Instance.CurrentAnimator.speed = 0f;
		MapManager.Instance.NotifyStopScroll();
		RunAttackObjectsiTween(false);
		GameItemCutin.Instance.PlayRumbleCutin();
		if (!AudioController.IsPlaying("bgm06"))
		{
			AudioController.PlayMusic("bgm06");
		}
	}

	/// <summary>
	/// The player is pinned to the saved position every frame. After more than 1 s the machine
	/// moves to transform and the monster transformation begins.
	/// </summary>
	private void StateRumble(sysStateMachine state)
	{
		DistanceLabel.Instance.AddFieldItemIcon(FieldItemIcon.Type.RUMBLE);
		Player.Instance.transform.position = Player.Instance.tmpPrevPos;
		if (state.time > 1f)
		{
			m_State.RequestState("transform");
			OnTransformMonster();
		}
	}

	/// <summary>
	/// The saved velocity is restored only when the player was not already fixed before the rumble.
	/// </summary>
	private void StateRumble_End(sysStateMachine state)
	{
		RunAttackObjectsiTween(true);
		Player.Instance.Fixed = Player.Instance.tmpFixed;
		if (!Player.Instance.tmpFixed)
		{
			Player.Instance.rigidbody.velocity = Player.Instance.tmpVelocity;
		}
		Player.Instance.rigidbody.useGravity = true;
		Player.Instance.CurrentAnimator.speed = 1f;
	}

	/// <summary>
	/// Pauses or resumes the iTween on every active attack object so enemy attacks freeze during
	/// item cutins.
	/// </summary>
	private void RunAttackObjectsiTween(bool run)
	{
		List<GameObject> attackObjects = PoolManager.Instance.GetActiveAttackObjectList();
		for (int i = 0; i < attackObjects.Count; i++)
		{
			GameObject attackObj = attackObjects[i];
			if (attackObj != null)
			{
				iTween tween = attackObj.GetComponent<iTween>();
				if (tween != null)
				{
					tween.isRunning = run;
				}
			}
		}
	}

	private void StateScope_Begin(sysStateMachine state)
	{
		Player.Instance.StopRunSE();
		DistanceLabel.Instance.AddFieldItemIcon(FieldItemIcon.Type.SCOPE);
		Player.Instance.tmpVelocity = Player.Instance.rigidbody.velocity;
		Player.Instance.tmpFixed = Player.Instance.Fixed;
		Player.Instance.tmpPrevPos = Player.Instance.transform.position;
		// Velocity is zeroed only on a non-kinematic body, where setting it has an effect.
		if (!Player.Instance.rigidbody.isKinematic)
		{
			Player.Instance.rigidbody.velocity = Vector3.zero;
		}
		Player.Instance.Fixed = true;
		Player.Instance.rigidbody.useGravity = false;
		Player.Instance.CurrentAnimator.speed = 0f;
		MapManager.Instance.NotifyStopScroll();
		RunAttackObjectsiTween(false);
		GameItemCutin.Instance.PlayScopeCutin();
	}

	/// <summary>
	/// After more than 1 s of the scope cutin the machine returns to play.
	/// </summary>
	private void StateScope(sysStateMachine state)
	{
		Player.Instance.transform.position = Player.Instance.tmpPrevPos;
		if (state.time > 1f)
		{
			m_State.RequestState("play");
		}
	}

	/// <summary>
	/// The scope effect starts only once the cutin ends: its duration is SCOPE_TIME plus the
	/// equipment ScopeTimeAdd, e.g. 10 + 2 = 12 s.
	/// </summary>
	private void StateScope_End(sysStateMachine state)
	{
		RunAttackObjectsiTween(true);
		float addTime = GameSetting.Instance.GetEquipEffect(Player.Instance.CurrentForm.TransformType).GetValue(appEquipmentDB.EffectType.ScopeTimeAdd);
		Player.Instance.AddItemScope(GameDefines.Instance.SCOPE_TIME + addTime);
		Player.Instance.Fixed = Player.Instance.tmpFixed;
		if (!Player.Instance.tmpFixed)
		{
			Player.Instance.rigidbody.velocity = Player.Instance.tmpVelocity;
		}
		Player.Instance.rigidbody.useGravity = true;
		Player.Instance.CurrentAnimator.speed = 1f;
		Player.Instance.PlayRunSE();
	}

	/// <summary>
	/// The transform state has no handlers; it only marks the period that isTransform reports.
	/// </summary>
	private void StateTransform_Begin(sysStateMachine state)
	{
	}

	private void StateTransform(sysStateMachine state)
	{
	}

	private void StateTransform_End(sysStateMachine state)
	{
	}

	private void StateContinue_Begin(sysStateMachine state)
	{
		state.proc = 0;
		VisibleMainUI();
	}

	/// <summary>
	/// Step 0 waits 0.3 s, revives the player, stops camera shake and gives a 3 s dash. Step 10
	/// restarts the normal music and requests play. Step 100 idles until the switch happens.
	/// </summary>
	private void StateContinue(sysStateMachine state)
	{
		switch (state.proc)
		{
			case 0:
				if (state.time > 0.3f)
				{
					Player.Instance.DoContinue();
					CameraController.Instance.StopShake();
					Player.Instance.AddFirstDash(3f);
					state.proc = 10;
				}
				break;
			case 10:
				string normalBgm = Stage.Instance.stageData.GetChunkGroupData(appStageParam.ChunkGroupData.Type.NORMAL).GetBgmName();
				AudioController.PlayMusic(normalBgm);
				state.RequestState("play");
				state.proc = 100;
				break;
			case 100:
				break;
		}
	}

	private void StateContinue_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// Records the clear, stops scrolling and replaces the active chunks with two random end
	/// chunks. It plays the end music and clear camera and saves the play data. After the 3.5 s
	/// clear animation it hides the main UI and opens the result screen.
	/// </summary>
	private void StateGameClear_Begin(sysStateMachine state)
	{
		m_GameResult = GameResult.GAME_CLEAR;
		DistanceLabel.Instance.Refresh();
		DistanceLabel.Instance.InvisualizeBonus();
		MapManager.Instance.NotifyStopScroll();
		AudioController.Stop();

		foreach (Chunk chunk in ActiveScrollable.Instance.ChunkChildren)
		{
			chunk.Deactive();
		}
		ActiveScrollable.Instance.AddChunk(StockScrollable.Instance.GetEndChunkGroupGo().GetComponent<ChunkGroup>().GetChunkRandom().gameObject);
		ActiveScrollable.Instance.AddChunk(StockScrollable.Instance.GetEndChunkGroupGo().GetComponent<ChunkGroup>().GetChunkRandom().gameObject);
		MapManager.Instance.RefillChunkIfNotEnough();

		string endBgm = Stage.Instance.stageData.GetChunkGroupData(appStageParam.ChunkGroupData.Type.END).GetBgmName();
		AudioController.PlayMusic(endBgm);
		CameraAnimation.Play("motion_clearcamera");
		// Saving happens before the animation, while isGameClear is already true, so the stage
		// record and transform releases are written as cleared.
		PlayDataSave();

		UIEffectManager.Instance.Start_ClearAnimation(3.5f, () =>
		{
			InvisibleMainUI();
			state.RequestState("result");
		});
	}

	private void StateGameClear(sysStateMachine state)
	{
	}

	private void StateGameClear_End(sysStateMachine state)
	{
	}

	private void StateGameOver_Begin(sysStateMachine state)
	{
		m_GameResult = GameResult.GAME_OVER;
	}

	/// <summary>
	/// While the game is paused nothing advances. Step 0 plays the jingle. After 2 s, step 10 hides
	/// the UI and either offers a continue or ends the run. Step 100 only listens for the back key.
	/// </summary>
	private void StateGameOver(sysStateMachine state)
	{
		if (isPaused)
		{
			return;
		}

		switch (state.proc)
		{
			case 0:
				AudioController.PlayMusic("jingle01");
				state.proc = 10;
				break;
			case 10:
				if (state.time > 2f)
				{
					viewController.eventPause = false;
					InvisibleMainUI();
					// With ContinueLimit 3, a fourth game over (ContinueCount 3) is not offered a
					// continue.
					if (ContinueCount < ContinueLimit)
					{
						viewController.Push("gameContinue", new appGameContinueView("gameContinue"));
					}
					else
					{
						string areaId = Common.Instance.valueList.GetFieldString("area");
						if (!areaId.Contains("free"))
						{
							m_State.RequestState("gameoverResultMenu");
						}
						else
						{
							// Free run without continues rolls items and the defeat count back to
							// the last warp-zone backup, then goes to the results and saves.
							GameItem.Instance.Rollback();
							PlayDataRollback();
							state.RequestState("result");
							PlayDataSave();
						}
					}
					state.proc = 100;
				}
				break;
			case 100:
				CheckAndroidBackKey();
				break;
		}
	}

	private void StateGameOver_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// Entering a warp closes the finished chapter. The chapter count is raised, the data is saved,
	/// and items and defeat count are backed up for a later rollback. SumDistance is advanced and
	/// the warp camera starts.
	/// </summary>
	private void StateWarpZone_Begin(sysStateMachine state)
	{
		DistanceLabel.Instance.InvisualizeBoostItem();
		m_FreeRunChapter++;
		PlayDataSave();
		GameItem.Instance.Backup();
		PlayDataBackup();
		CameraController.Instance.SetWarpCamera(true);
		if (Player.Instance.IsFirstDash)
		{
			Player.Instance.EndFirstDash();
		}
		OP13Util.FreeRun_NextChapterSetup(m_FreeRunChapter);
		state.proc = 0;
		m_WarpZoneTime = 0f;

		// The chapter's goal distance is added and the total is truncated, e.g. 1200 + 500.5 gives
		// 1700; chapter distance then restarts at 0.
		float sumDistance = SumDistance;
		SumDistance = (int)(sumDistance + Stage.Instance.GetGoalDistance());
		SetDistance(0f);
		DistanceLabel.Instance.Refresh();

		if (Player.Instance.CurrentForm.TransformType == Player.TransformType.MONSTER)
		{
			CameraAnimation.Play("motion_warpcamera_monster");
		}
		else
		{
			CameraAnimation.Play("motion_warpcamera");
		}
	}

	/// <summary>
	/// Runs the warp as a stepped sequence in state.proc, skipped entirely while paused. Every form
	/// except GUARD is kept from falling below y 0 and is kept running.
	/// </summary>
	private void StateWarpZone(sysStateMachine state)
	{
		if (isPaused)
		{
			return;
		}

		if (Player.Instance.CurrentForm.TransformType != Player.TransformType.GUARD)
		{
			Vector3 pos = Player.Instance.transform.position;
			if (pos.y < 0f)
			{
				Player.Instance.rigidbody.useGravity = false;
				Player.Instance.rigidbody.velocity = Vector3.zero;
				Player.Instance.RigidBodyFreezeExceptPositionY();
				if (!PlayerFSM.Instance.IsRun)
				{
					Player.Instance.CurrentForm.JumpFlgReset();
					PlayerFSM.Instance.SendFsmEvent("DO_RUN");
				}
				pos.y = 0f;
			}
			Player.Instance.transform.position = pos;
		}

		switch (state.proc)
		{
			// Step 0 waits 1.5 s, refreshes the label and starts the warp jingle.
			case 0:
				m_WarpZoneTime += sysTimerManager.DeltaTime;
				if (m_WarpZoneTime >= 1.5f)
				{
					state.proc = 1;
					m_WarpZoneTime = 0f;
					DistanceLabel.Instance.Refresh();
					if (!AudioController.IsPlaying("jingle10"))
					{
						AudioController.PlayMusic("jingle10");
					}
				}
				break;
			// Step 1 waits for the warp camera animation to end. It then opens a loading text,
			// reverts HORN form, clears the pool and frees memory before the next chapter is
			// loaded.
			case 1:
				if (!CameraController.Instance.IsWarpZoneAnim)
				{
					if (m_LoadingTextUI == Guid.Empty)
					{
						m_LoadingTextUI = NowLoading.Create(NowLoading.Type.LoadingText);
					}
					if (Player.Instance.CurrentForm.TransformType == Player.TransformType.HORN)
					{
						Player.Instance.CurrentForm.OnChangeTransform();
					}
					PoolManager.Instance.Reset();
					Resources.UnloadUnusedAssets();
					GC.Collect();
					state.proc = 2;
				}
				break;
			// Step 2 starts loading the next chapter and parks in step 3. The completion callback
			// closes the loading text, opens the warp view with its time limit and moves to step
			// 4.
			case 2:
				m_Task.Add(PreparationNextChapter());
				m_Task.CompleteCallback((sysTask t) =>
				{
					if (m_LoadingTextUI != Guid.Empty)
					{
						NowLoading.Release(m_LoadingTextUI);
						m_LoadingTextUI = Guid.Empty;
					}
					m_WarpZoneView = new appGameWarpZoneView("gameWarpZone");
					viewController.Push("gameWarpZone", m_WarpZoneView);
					m_WarpZoneView.ViewTimeLimit(true);
					m_WarpZoneTime = WARPZONE_TIMELIMIT;
					state.proc = 4;
				});
				state.proc = 3;
				break;
			case 3:
				break;
			// Step 4 counts the 5 s limit down and asks the view to close at zero.
			case 4:
				m_WarpZoneTime -= sysTimerManager.DeltaTime;
				if (m_WarpZoneTime <= 0f)
				{
					m_WarpZoneTime = 0f;
					m_WarpZoneView.ViewTimeLimit(false);
					m_WarpZoneView.RequestClose();
					state.proc = 5;
				}
				break;
			case 5:
				// Step 5 waits for the view to finish closing. It then restarts the normal music,
				// appends two random end chunks (each missing link is logged) and turns the warp
				// camera off.
				if (m_WarpZoneView == null || m_WarpZoneView.isCloseEnd)
				{
					string normalBgm = Stage.Instance.stageData.GetChunkGroupData(appStageParam.ChunkGroupData.Type.NORMAL).GetBgmName();
					AudioController.PlayMusic(normalBgm);

					GameObject endChunkGroupGo = StockScrollable.Instance.GetEndChunkGroupGo();
					if (endChunkGroupGo == null)
					{
						Debug.LogError("エラー : endChunkGroupGo == null");
					}
					else
					{
						ChunkGroup chunkGroup = endChunkGroupGo.GetComponent<ChunkGroup>();
						if (chunkGroup == null)
						{
							Debug.LogError("エラー : chunkGroup == null");
						}
						else
						{
							Chunk chunk = chunkGroup.GetChunkRandom();
							if (chunk == null)
							{
								Debug.LogError("エラー : chunk == null");
							}
							else
							{
								ActiveScrollable.Instance.AddChunk(chunk.gameObject);
								chunk = chunkGroup.GetChunkRandom();
								if (chunk == null)
								{
									Debug.LogError("エラー : chunk == null");
								}
								else
								{
									ActiveScrollable.Instance.AddChunk(chunk.gameObject);
									MapManager.Instance.RefillChunkIfNotEnough();
								}
							}
						}
					}
					CameraController.Instance.SetWarpCamera(false);
					state.proc = 6;
				}
				break;
			// Step 6 waits for the camera animation to end before returning to play.
			case 6:
				if (!CameraController.Instance.IsWarpZoneAnim)
				{
					state.RequestState("play");
					state.proc = 100;
				}
				break;
			case 100:
				break;
		}

		if (m_WarpZoneView != null)
		{
			// The view is given the remaining time plus 0.9 s, so a fresh 5 s limit is passed as
			// 5.9.
			m_WarpZoneView.SetTimeLimit(m_WarpZoneTime + 0.9f);
		}
	}

	/// <summary>
	/// Restores gravity for forms other than GUARD and resets the goal distance for the new
	/// chapter.
	/// </summary>
	private void StateWarpZone_End(sysStateMachine state)
	{
		if (Player.Instance.CurrentForm.TransformType != Player.TransformType.GUARD)
		{
			Player.Instance.rigidbody.velocity = Vector3.zero;
			Player.Instance.RigidBodyFreezeExceptPositionY();
			Player.Instance.rigidbody.useGravity = true;
		}
		m_WarpZoneView = null;
		Stage.Instance.ResetGoalDistance();
	}

	/// <summary>
	/// Story areas set the view to return to after the results to stage select; free run leaves it
	/// unchanged.
	/// </summary>
	private void StateResult_Begin(sysStateMachine state)
	{
		string areaId = Common.Instance.valueList.GetFieldString("area");
		if (!areaId.Contains("free"))
		{
			Common.Instance.valueList.SetField("gotoView", "homeStageSelect");
		}
		viewController.eventPause = false;
		viewController.ClosePush("gameResult", new appGameResultView("gameResult"));
	}

	private void StateEquipXp_Begin(sysStateMachine state)
	{
		viewController.ClosePush("addEquipXP", new appGameAddDressingXPView("addEquipXP"));
	}

	private void StateBoxOpen_Begin(sysStateMachine state)
	{
		viewController.ClosePush("gameResultBox", new appGameResultBoxView("gameResultBox"));
	}

	/// <summary>
	/// Shows the first gained recipe and removes it from the gained list. Closing the dialog
	/// requests recipeNew again while more remain, or moves on through NextResultState. With no
	/// recipe id it moves on at once.
	/// </summary>
	private void StateRecipeNew_Begin(sysStateMachine state)
	{
		string recipeId = appUserParam.current.GetGainRecipe(0);
		if (!string.IsNullOrEmpty(recipeId))
		{
			appRecipeParam.RecipeData recipe = appRecipeParam.GetRecipeData(recipeId);
			if (recipe != null)
			{
				appUserParam.current.RemoveGainRecipe(recipeId);

				// This built-in text is used only when the Panel_Workshop message table is
				// missing; <name> is replaced with the recipe name.
				string message = "<name>が解放!\n素材を集めて開発しよう!";
				appMessageParam.MessageArray messages = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
				if (messages != null)
				{
					message = messages.GetString("GainRecipe", "info");
					message = message.Replace("<name>", recipe.GetName());
				}

				appCommonPresentView.PresentInfo info = new appCommonPresentView.PresentInfo();
				info.GainItemID = recipe.GainItem;
				Instance.viewController.ClosePush("gainRecipe", new appCommonPresentView("gainRecipe", string.Empty, string.Empty, string.Empty, message, info, (Texture2D)null, true, () =>
				{
					if (appUserParam.current.GetGainRecipeNum() > 0)
					{
						m_State.RequestState("recipeNew");
					}
					else
					{
						NextResultState();
					}
				}));
			}
		}
		else
		{
			NextResultState();
		}
	}

	private void StateFreeRecord_Begin(sysStateMachine state)
	{
		viewController.ClosePush("gameRecord", new appGameRecordView("gameRecord"));
	}

	/// <summary>
	/// Shows dialog 30 or 12 depending on which tutorial applies. Closing it advances the result
	/// chain.
	/// </summary>
	private void StateTutoPopup_Begin(sysStateMachine state)
	{
		if (ShouldStart_DialogTutorial14)
		{
			DoDialogTutorial(30, NextResultState, true);
		}
		else if (ShouldStart_DialogTutorial17)
		{
			DoDialogTutorial(12, NextResultState, true);
		}
	}

	/// <summary>
	/// Shows the first present from mission rewards and removes it from the list before the view
	/// opens. Closing it may show dialog 31 and then advances. Only one present is shown per visit.
	/// </summary>
	private void StateMission_Begin(sysStateMachine state)
	{
		appNetworkElement.DataPresent present = appUserParam.current.GetPresent(0);
		if (present != null)
		{
			// A present holding only candy is shown as item Item_000 with its count, e.g. 50 candy
			// becomes Item_000 × 50.
			if (string.IsNullOrEmpty(present.item_id) && present.candy > 0)
			{
				present.item_id = "Item_000";
				present.num = present.candy;
			}

			appCommonPresentView.PresentInfo info = new appCommonPresentView.PresentInfo();
			if (!string.IsNullOrEmpty(present.item_id))
			{
				info.GainItemID = present.item_id;
				info.Num = present.num;
			}
			else if (!string.IsNullOrEmpty(present.recipe_id))
			{
				info.GainItemID = present.recipe_id;
			}

			appMessageParam.MessageArray messages = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Present");
			string title = "null";
			string subTitle = "null";
			string message = string.Empty;
			if (messages != null)
			{
				title = messages.GetString("Label", "info01");
				subTitle = messages.GetString("Label", "mission");
			}

			appUserParam.current.RemovePresentList(0);
			viewController.ClosePush("present", new appCommonPresentView("present", title, subTitle, message, info, () =>
			{
				if (ShouldStart_DialogTutorial26)
				{
					DoDialogTutorial(31, NextResultState);
				}
				else
				{
					NextResultState();
				}
			}));
			return;
		}
		NextResultState();
	}

	/// <summary>
	/// Adds the form named by ReleaseType to the forms in use and shows its dialog tutorial.
	/// Unknown or missing forms advance immediately. Removing ReleaseType afterwards stops
	/// NextResultState from coming back here.
	/// </summary>
	private void StateTransformNew_Begin(sysStateMachine state)
	{
		string releaseType = Common.Instance.valueList.GetFieldString("ReleaseType");
		appUserParam.TransformData transformData = appUserParam.current.GetTransformData(releaseType);
		if (transformData != null)
		{
			appUserParam.current.AddUseTransform(transformData.TransformType);
		}

		switch (transformData != null ? transformData.TransformType : Player.TransformType.NULL)
		{
			case Player.TransformType.HEAVY:
				Instance.DoDialogTutorial(8, Instance.NextResultState, true);
				break;
			case Player.TransformType.WALK:
				Instance.DoDialogTutorial(10, Instance.NextResultState, true);
				break;
			case Player.TransformType.HORN:
				Instance.DoDialogTutorial(11, Instance.NextResultState, true);
				break;
			case Player.TransformType.KUNGFU:
				Instance.DoDialogTutorial(13, Instance.NextResultState, true);
				break;
			case Player.TransformType.GUARD:
				Instance.DoDialogTutorial(14, Instance.NextResultState, true);
				break;
			default:
				Instance.NextResultState();
				break;
		}
		Common.Instance.valueList.RemoveField("ReleaseType");
	}

	/// <summary>
	/// Reads the first creatable recipe; the chain reaches this state only when that list is
	/// non-empty.
	/// </summary>
	private void StateRecipeValid_Begin(sysStateMachine state)
	{
		string recipeId = GameSetting.Instance.CreatableRecipeList[0];
		if (!string.IsNullOrEmpty(recipeId))
		{
			viewController.ClosePush("news", new appCommonWorkshopNewsView("news", recipeId, OnRecipeNewClose, OnTouchUsopp));
		}
		else
		{
			NextResultState();
		}
	}

	private void OnRecipeNewClose()
	{
		NextResultState();
	}

	/// <summary>
	/// Sets the view and recipe to open and forces GAME_CLEAR. isGameOver is then false, so
	/// NextResultState loads Home instead of the game-over menu.
	/// </summary>
	private void OnTouchUsopp()
	{
		string recipeId = GameSetting.Instance.CreatableRecipeList[0];
		if (!string.IsNullOrEmpty(recipeId))
		{
			Common.Instance.valueList.SetField("gotoView", "usopView");
			Common.Instance.valueList.SetField("nowRecipeId", recipeId);
			Instance.m_GameResult = GameResult.GAME_CLEAR;
			NextResultState();
		}
	}

	/// <summary>
	/// Reuses the pause menu after a game over, with everything paused; OnPauseMenuClosed routes
	/// its choices.
	/// </summary>
	private void StateGameOverResultMenu_Begin(sysStateMachine state)
	{
		sysPauseProc.PauseAll(true);
		viewController.ClosePush("gameMenu", new appGameMenuView("gameMenu", OnPauseMenuClosed));
		viewController.eventPause = false;
	}

	public void StateEnd(sysStateMachine state)
	{
	}

	/// <summary>
	/// The label shows the truncated sum of chapter distance and earlier chapters, e.g. 345.7 +
	/// 1200 shows "1545m".
	/// </summary>
	public void SetDistance(float dist)
	{
		m_Distance = dist;
		float total = dist + SumDistance;
		m_DistanceLabel.text = ((int)total).ToString() + "m";
	}

	public float GetDistance()
	{
		return m_Distance;
	}

	public float GetFinalDistance()
	{
		float total = m_Distance + SumDistance;
		return total;
	}

	/// <summary>
	/// The three parts are summed in int, and an overflow wraps negative. A negative sum is mapped
	/// to FREERUN_SCORE_MAX. For example, 2,000,000,000 + 200,000,000 wraps to -2,094,967,296 and
	/// becomes 2,147,483,647.
	/// </summary>
	public void UpdateScore()
	{
		int score = 0;
		score += DistScore;
		score += EnemyScore;
		score += ItemScore;
		if (score > FREERUN_SCORE_MAX || score < 0)
		{
			score = FREERUN_SCORE_MAX;
		}
		m_Score = score;
	}

	/// <summary>
	/// Story stages score 0 after a game over; otherwise the score is recomputed before returning.
	/// </summary>
	public int GetScore()
	{
		string areaId = Common.Instance.valueList.GetFieldString("area");
		if (!areaId.Contains("free") && Instance.isGameOver)
		{
			return 0;
		}
		UpdateScore();
		return m_Score;
	}

	public void GainItem(appItemParam.ItemData itemData)
	{
		if (GameItem.Instance == null || itemData == null)
		{
			return;
		}

		// Candy gains add the candy boost and the equipment CandyGainCountAdd, and event items add
		// ClearItemGainCountAdd. A boost of 1 plus an effect of 1 gives 3. The floor below keeps
		// at least 1 even with negative values.
		int gainCount = 1;
		switch (itemData.GetType())
		{
			case appItemParam.ItemData.Type.APPLECANDY:
			{
				gainCount += GameSetting.Instance.CandyBonusAdd;
				appEquipmentDB.EquipEffectData effect = GameSetting.Instance.GetEquipEffect(Player.TransformType.NORMAL);
				if (effect != null)
				{
					gainCount += (int)effect.GetValue(appEquipmentDB.EffectType.CandyGainCountAdd);
				}
				break;
			}
			case appItemParam.ItemData.Type.COTTONCANDY:
			{
				gainCount += GameSetting.Instance.CandyBonusAdd;
				appEquipmentDB.EquipEffectData effect = GameSetting.Instance.GetEquipEffect(Player.TransformType.NORMAL);
				if (effect != null)
				{
					gainCount += (int)effect.GetValue(appEquipmentDB.EffectType.CandyGainCountAdd);
				}
				break;
			}
			case appItemParam.ItemData.Type.EVENT:
			{
				appEquipmentDB.EquipEffectData effect = GameSetting.Instance.GetEquipEffect(Player.TransformType.NORMAL);
				if (effect != null)
				{
					gainCount += (int)effect.GetValue(appEquipmentDB.EffectType.ClearItemGainCountAdd);
				}
				break;
			}
		}
		if (gainCount < 1)
		{
			gainCount = 1;
		}
		GameItem.Instance.AddItem(itemData, gainCount);

		// The multiplier adds the form score rate, the score boost and the transform combo bonus,
		// then multiplies by the final rate. The item score is truncated per item before
		// multiplying by the count. With 1 + 0.5 + 0.2 = 1.7, times 2, a 100-point item gives 340,
		// and 2 of them add 680.
		double magnification = GameSetting.Instance.GetNormalScoreMagnification(Player.Instance.CurrentForm.TransformType) + GameSetting.Instance.ScoreBonusAdd;
		magnification += GameSetting.Instance.GetTransformComboBonusAdd(Player.Instance.TransformComboNum);
		magnification *= GameSetting.Instance.GetFinalScoreMag();
		int itemScore = (int)(itemData.GetScore() * magnification);
		ItemScore = itemScore * gainCount + ItemScore;
		UpdateScore();

		switch (itemData.GetType())
		{
			case appItemParam.ItemData.Type.APPLECANDY:
			case appItemParam.ItemData.Type.COTTONCANDY:
				AppleCandyGainCount = GameItem.Instance.GetCandy();
				break;
			// Power-up ids choose the effect: Item_004 triggers rumble and marks monster use,
			// Item_005 scope, Item_006 gravitation, and Item_007 shortens the transform cooldown.
			case appItemParam.ItemData.Type.POWERUP:
				if (itemData.GetId() == "Item_004")
				{
					m_UsedMonsterPoint = true;
					OnGetRumble();
				}
				else if (itemData.GetId() == "Item_005")
				{
					OnGetScope();
				}
				else if (itemData.GetId() == "Item_006")
				{
					OnGetBreath();
				}
				else if (itemData.GetId() == "Item_007")
				{
					appTransformButtonController.Instance.CoolTimeReduce(GameDefines.Instance.COOLTIME_DECREASE);
				}
				break;
			case appItemParam.ItemData.Type.EVENT:
				int eventItemNum = GameItem.Instance.GetEventItemNum();
				appStageParam.GoalCondition goal = Stage.Instance.GetGoalCondition();
				// On item-collection goals, 2 or 1 remaining show countdown cutins and 0 or fewer
				// show the clear cutin, so overshooting still shows it.
				if (goal.IsItemCollection)
				{
					int remain = (int)goal.Value - eventItemNum;
					if (remain == 2)
					{
						Cutin.Instance.ShowItemCollect2();
					}
					else if (remain == 1)
					{
						Cutin.Instance.ShowItemCollect1();
					}
					else if (remain <= 0)
					{
						Cutin.Instance.ShowItemCollectClear();
					}
				}
				break;
		}
	}

	/// <summary>
	/// Applies each boost item stored under UseBoostItem00 up to the count in UseBoostItemMaxNum; a
	/// count of 3 reads 00, 01 and 02. It runs on every entry into play.
	/// </summary>
	private void SetBoostItemEffect()
	{
		if (!Common.Instance.valueList.HasField("UseBoostItemMaxNum"))
		{
			return;
		}
		int maxNum = Common.Instance.valueList.GetFieldInt("UseBoostItemMaxNum");
		for (int i = 0; i < maxNum; i++)
		{
			string itemId = string.Empty;
			string key = "UseBoostItem" + i.ToString("00");
			if (!Common.Instance.valueList.HasField(key))
			{
				continue;
			}
			itemId = Common.Instance.valueList.GetFieldString(key);
			if (itemId != string.Empty)
			{
				UseBoostItem(itemId);
			}
			appItemParam.ItemData itemData = appItemParam.GetItemData(itemId);
			if (itemData != null && itemData.isBoost)
			{
				appItemParam.ItemData.BoostTarget target = itemData.GetBoostTarget();
				// BOOST items are blanked after use so the first-dash boost applies only to the
				// first entry into play. The other boosts are re-applied each time, and since they
				// are assignments, not additions, the result stays the same.
				if (target == appItemParam.ItemData.BoostTarget.BOOST)
				{
					Common.Instance.valueList.SetField(key, string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Removes every stored boost item key and then the count key itself.
	/// </summary>
	public void DeleteBoostItemValueList()
	{
		if (!Common.Instance.valueList.HasField("UseBoostItemMaxNum"))
		{
			return;
		}
		int maxNum = Common.Instance.valueList.GetFieldInt("UseBoostItemMaxNum");
		for (int i = 0; i < maxNum; i++)
		{
			string key = "UseBoostItem" + i.ToString("00");
			if (!Common.Instance.valueList.HasField(key))
			{
				continue;
			}
			Common.Instance.valueList.RemoveField(key);
		}
		Common.Instance.valueList.RemoveField("UseBoostItemMaxNum");
	}

	/// <summary>
	/// Boost values are assigned, not added. For an id GameSetting reports as used, EXP, CANDY and
	/// SCORE are set but the first-dash BOOST is not; otherwise BOOST also sets FirstDashTime.
	/// </summary>
	public void UseBoostItem(string id)
	{
		appItemParam.ItemData itemData = appItemParam.GetItemData(id);
		if (itemData != null && itemData.isBoost)
		{
			appItemParam.ItemData.BoostTarget target = itemData.GetBoostTarget();
			if (GameSetting.Instance.IsUsedBoostItem(id))
			{
				switch (target)
				{
					case appItemParam.ItemData.BoostTarget.EXP:
						GameSetting.Instance.ExpBonus = itemData.GetValue();
						break;
					case appItemParam.ItemData.BoostTarget.CANDY:
						GameSetting.Instance.CandyBonusAdd = (int)itemData.GetValue();
						break;
					case appItemParam.ItemData.BoostTarget.SCORE:
						GameSetting.Instance.ScoreBonusAdd = itemData.GetValue();
						break;
				}
				return;
			}

			switch (target)
			{
				case appItemParam.ItemData.BoostTarget.EXP:
					GameSetting.Instance.ExpBonus = itemData.GetValue();
					break;
				case appItemParam.ItemData.BoostTarget.CANDY:
					GameSetting.Instance.CandyBonusAdd = (int)itemData.GetValue();
					break;
				case appItemParam.ItemData.BoostTarget.SCORE:
					GameSetting.Instance.ScoreBonusAdd = itemData.GetValue();
					break;
				case appItemParam.ItemData.BoostTarget.BOOST:
					GameSetting.Instance.FirstDashTime = itemData.GetValue();
					break;
			}
		}
	}

	public void AddOvertakingFbUserId(string fbUserId)
	{
		if (!m_OvertakingFbUserIds.Contains(fbUserId))
		{
			m_OvertakingFbUserIds.Add(fbUserId);
		}
	}

	/// <summary>
	/// Returns a new array, so callers cannot change the stored list.
	/// </summary>
	public string[] GetOvertakingFbUserIds()
	{
		return m_OvertakingFbUserIds.ToArray();
	}

	public void ClearOvertakingFbUserIds()
	{
		m_OvertakingFbUserIds.Clear();
	}

	/// <summary>
	/// The pause is refused while the player is dead, a tutorial dialog is showing, already paused,
	/// transforming, past the goal or not in play.
	/// </summary>
	public void OnClickPauseButton()
	{
		if (!Player.Instance.IsAlive) return;
		if (Common.Instance.IsTutorial() && TutorialDialog.Instance.Showing) return;
		if (isPaused) return;
		if (PlayerFSM.Instance.IsTransform || PlayerFSM.Instance.IsResetTransform) return;
		if (MapManager.Instance.isReachGoal) return;
		if (!Instance.isPlay) return;

		AudioController.Stop();
		AudioController.Play("se00");
		if (Common.Instance.IsTutorial())
		{
			m_State.RequestState("tutopause");
		}
		else
		{
			m_State.RequestState("pause");
		}
	}

	/// <summary>
	/// The thresholds let these snap the panel fully visible or hidden, leaving it untouched when
	/// it is already near the target.
	/// </summary>
	protected void VisibleMainUI()
	{
		if (m_MainUIPanel != null && m_MainUIPanel.alpha <= 0.9f)
		{
			m_MainUIPanel.alpha = 1f;
		}
	}

	protected void InvisibleMainUI()
	{
		if (m_MainUIPanel != null && m_MainUIPanel.alpha >= 0.1f)
		{
			m_MainUIPanel.alpha = 0f;
		}
	}

	/// <summary>
	/// In monster form the transformation is extended. Otherwise the player gets 10 s of
	/// invincibility and the rumble cutin starts.
	/// </summary>
	public void OnGetRumble()
	{
		if (Player.Instance.CurrentForm.TransformType == Player.TransformType.MONSTER)
		{
			OnTransformMonster();
		}
		else
		{
			Player.Instance.InvincibleTime = 10f;
			m_State.RequestState("rumble");
		}
	}

	/// <summary>
	/// The first scope goes through the cutin state; a second one while active just extends the
	/// scope time.
	/// </summary>
	public void OnGetScope()
	{
		if (!Player.Instance.IsItemScope)
		{
			m_State.RequestState("scope");
		}
		else
		{
			float addTime = GameSetting.Instance.GetEquipEffect(Player.Instance.CurrentForm.TransformType).GetValue(appEquipmentDB.EffectType.ScopeTimeAdd);
			Player.Instance.AddItemScope(GameDefines.Instance.SCOPE_TIME + addTime);
		}
	}

	/// <summary>
	/// The field icon is added only when the gravitate effect is not running or comes from a
	/// transformation. Monster form uses its own larger pull radius.
	/// </summary>
	public void OnGetBreath()
	{
		if (!Player.Instance.IsItemGravitate || Player.Instance.IsItemTransGravitate)
		{
			DistanceLabel.Instance.AddFieldItemIcon(FieldItemIcon.Type.BREATH);
		}
		float addTime = GameSetting.Instance.GetEquipEffect(Player.Instance.CurrentForm.TransformType).GetValue(appEquipmentDB.EffectType.CollectTimeAdd);
		float range = GameDefines.Instance.GRAVITATE_RANGE;
		if (Player.Instance.CurrentForm.TransformType == Player.TransformType.MONSTER)
		{
			range = GameDefines.Instance.MONSTER_CHOPPER_ITEMGRAV_RADIUS;
		}
		Player.Instance.AddItemGravitate(GameDefines.Instance.GRAVITATE_TIME + addTime, range);
	}

	/// <summary>
	/// リザルト画面の遷移を次へ進めます
	/// </summary>
	public void NextResultState()
	{
		string currentState = m_State.GetCurrentStateName();
		string areaId = Common.Instance.valueList.GetFieldString("area");

		// Each case shows its screen if it has something to show and breaks; otherwise goto case
		// falls through to the next step. For example, after equipXp in a story clear with no
		// materials and one gained recipe, it passes boxOpen and opens recipeNew.
		switch (currentState)
		{
			case "result":
				m_State.RequestState("equipXp");
				break;
			case "equipXp":
				// The box screen needs materials and either a free-run area or a clear.
				if (GameItem.Instance.GetMatItemNum() > 0)
				{
					if (areaId.Contains("free") || Instance.isGameClear)
					{
						m_State.RequestState("boxOpen");
						break;
					}
				}
				goto case "boxOpen";
			case "boxOpen":
				if (appUserParam.current.GetGainRecipeNum() > 0)
				{
					m_State.RequestState("recipeNew");
					break;
				}
				goto case "recipeNew";
			case "recipeNew":
				if (areaId.Contains("free"))
				{
					m_State.RequestState("freeRecord");
					break;
				}
				goto case "freeRecord";
			case "freeRecord":
				if (IsMissionClear())
				{
					m_State.RequestState("mission");
					break;
				}
				goto case "mission";
			case "mission":
				string releaseType = Common.Instance.valueList.GetFieldString("ReleaseType");
				if (!string.IsNullOrEmpty(releaseType))
				{
					m_State.RequestState("transformNew");
					break;
				}
				goto case "transformNew";
			case "transformNew":
				if (ShouldStart_DialogTutorial14 || ShouldStart_DialogTutorial17)
				{
					m_State.RequestState("tutoPopup");
					break;
				}
				goto case "tutoPopup";
			case "tutoPopup":
				if (GameSetting.Instance.CreatableRecipeList.Count > 0)
				{
					string recipeId = GameSetting.Instance.CreatableRecipeList[0];
					if (!string.IsNullOrEmpty(recipeId))
					{
						m_State.RequestState("recipeValid");
						break;
					}
				}
				goto default;
			// Reached when the game-over menu calls back; nothing further happens here.
			case "gameoverResultMenu":
				break;
			// The end of the chain: after a game over the game-over menu opens again, otherwise
			// the machine ends and the home scene loads.
			default:
				if (Instance.isGameOver)
				{
					m_State.RequestState("gameoverResultMenu");
				}
				else
				{
					m_State.RequestState("end");
					ManagerBase.current.LoadLevelAsync("Home");
				}
				break;
		}
	}

	private bool IsMissionClear()
	{
		return appUserParam.current.GetPresentListNum() > 0;
	}

	/// <summary>
	/// Finds the stage data (story first, then free run) and works out experience and the record.
	/// On a clear it adds experience, candy and box-lottery items. It then writes the stage record
	/// and the hi-score flag.
	/// </summary>
	private void PlayDataSave()
	{
		string areaId = Common.Instance.valueList.GetFieldString("area");
		string stageId = Common.Instance.valueList.GetFieldString("stage");
		appStageParam.StageData stageData = appStageParam.GetStageData(areaId, stageId);
		if (stageData == null)
		{
			stageData = appStageParam.GetFreeRunStageData(areaId, stageId);
			if (stageData == null)
			{
				return;
			}
		}

		double record = 0d;
		// Exp boost replaces the 1× rate when positive: 100 × 1.5 gives 150. In free run it is
		// then multiplied by the chapter count, capped at FREERUN_CHAPTER_RATE_MAX, so chapter 3
		// gives 450 and chapter 0 gives 0.
		float expRate = GameSetting.Instance.ExpBonus > 0f ? GameSetting.Instance.ExpBonus : 1f;
		int gainExp = stageData.GetGainExp();
		gainExp = (int)(gainExp * expRate);

		if (!Stage.Instance.stageData.goalCondition.IsFreeRun)
		{
			record = Instance.GetDistance();
			if (isGameClear)
			{
				CheckTransformRelease(areaId, stageId);
			}
		}
		else
		{
			record = GetScore();
			float chapterRate = m_FreeRunChapter;
			if (chapterRate > GameDefines.Instance.FREERUN_CHAPTER_RATE_MAX)
			{
				chapterRate = GameDefines.Instance.FREERUN_CHAPTER_RATE_MAX;
			}
			gainExp = (int)(gainExp * chapterRate);
		}

		bool isClear = false;
		// && binds tighter than ||, so this means a free-run warp zone, or any clear.
		if (Stage.Instance.stageData.goalCondition.IsFreeRun && isWarpZone || isGameClear)
		{
			isClear = true;
			// gainExp accumulates across chapters in the shared value list, so each warp adds to
			// the total shown on the result screen.
			gainExp += Common.Instance.valueList.GetFieldInt("gainExp");
			Common.Instance.valueList.SetField("gainExp", gainExp);
			appUserParam.current.GainCandy(GameItem.Instance.GetCandy());

			appItemParam.ItemData[] boxItems = GameItem.Instance.GetBoxItems();
			if (boxItems != null && boxItems.Length > 0)
			{
				// Each box held draws one lottery item for this stage at the box rank minus one.
				// Each draw gives 1 plus the equipment MaterialGainCountAdd, in game and in user
				// data. The boxes are then removed.
				for (int i = 0; i < boxItems.Length; i++)
				{
					int boxCount = GameItem.Instance.GetItemCount(boxItems[i].GetId());
					int rank = boxItems[i].GetRank() - 1;
					for (int j = 0; j < boxCount; j++)
					{
						string lotteryItemId = appItemParam.GetLotteryItem(areaId, stageId, rank);
						if (!string.IsNullOrEmpty(lotteryItemId))
						{
							appItemParam.ItemData lotteryItem = appItemParam.GetItemData(lotteryItemId);
							if (lotteryItem != null)
							{
								int gainNum = 1;
								appEquipmentDB.EquipEffectData effect = GameSetting.Instance.GetEquipEffect(Player.TransformType.NORMAL);
								if (effect != null)
								{
									gainNum += (int)effect.GetValue(appEquipmentDB.EffectType.MaterialGainCountAdd);
								}
								GameItem.Instance.AddItem(lotteryItem, gainNum);
								appUserParam.current.GainItem(lotteryItem, gainNum);
							}
							else
							{
								Debug.LogWarning(lotteryItemId + "というアイテムが見つかりません。");
							}
						}
						else
						{
							Debug.LogWarning("獲得アイテムのIDが不正です。");
						}
					}
				}
				GameItem.Instance.RemoveBoxItems();
			}
		}

		// The record is the chapter distance on story stages and the score in free run.
		bool isHiScore = appUserParam.current.UpdateStageRecord(areaId, stageId, isClear, (int)record, "C");
		Common.Instance.valueList.SetField("isHiScore", isHiScore);
	}

	public void PlayDataBackup()
	{
		m_DefeatEnemyCountBackup = m_DefeatEnemyCount;
	}

	public void PlayDataRollback()
	{
		m_DefeatEnemyCount = m_DefeatEnemyCountBackup;
	}

	/// <summary>
	/// Always starts with NORMAL, then adds the four transform slots that are set, then MONSTER if
	/// monster was used this run.
	/// </summary>
	public List<Player.TransformType> GetUsedTransformList()
	{
		List<Player.TransformType> list = new List<Player.TransformType>();
		list.Add(Player.TransformType.NORMAL);
		for (int i = 0; i < 4; i++)
		{
			Player.TransformType type = appUserParam.current.GetUseTransform(i);
			if (type != Player.TransformType.NULL)
			{
				list.Add(type);
			}
		}
		if (isUsedMonsterPoint)
		{
			list.Add(Player.TransformType.MONSTER);
		}
		return list;
	}

	/// <summary>
	/// Destroys the se10 audio object if present and then tries the normal pause, whose guards skip
	/// it when not in play.
	/// </summary>
	private void DoAtApplicationPause()
	{
		GameObject seObj = GameObject.Find("AudioObject:se10");
		if (seObj != null)
		{
			Destroy(seObj);
		}
		OnClickPauseButton();
	}

	private void OnApplicationFocus(bool focus)
	{
		DoAtApplicationPause();
	}

	/// <summary>
	/// The argument is Unity's pause status, so false means the app is returning and stamina must
	/// be reconnected.
	/// </summary>
	private void OnApplicationPause(bool focus)
	{
		if (!focus)
		{
			m_ReconnectStamina = true;
		}
		DoAtApplicationPause();
	}

	public void OnTransformReset()
	{
		PlayerFSM.Instance.SendFsmEvent("DO_RESET_TRANSFORM");
	}

	/// <summary>
	/// These transform methods set the next form, send DO_TRANSFORM and play a camera clip. HEAVY,
	/// WALK, GUARD and KUNGFU share one clip and HORN has its own.
	/// </summary>
	public void OnTransformHeavy()
	{
		Player.Instance.NextTransformType = Player.TransformType.HEAVY;
		PlayerFSM.Instance.SendFsmEvent("DO_TRANSFORM");
		CameraAnimation.Play("motion_transcamera_kungfu");
		OnTransform();
	}

	public void OnTransformWalk()
	{
		Player.Instance.NextTransformType = Player.TransformType.WALK;
		PlayerFSM.Instance.SendFsmEvent("DO_TRANSFORM");
		CameraAnimation.Play("motion_transcamera_kungfu");
		OnTransform();
	}

	public void OnTransformGuard()
	{
		Player.Instance.NextTransformType = Player.TransformType.GUARD;
		PlayerFSM.Instance.SendFsmEvent("DO_TRANSFORM");
		CameraAnimation.Play("motion_transcamera_kungfu");
		OnTransform();
	}

	public void OnTransformKungfu()
	{
		Player.Instance.NextTransformType = Player.TransformType.KUNGFU;
		PlayerFSM.Instance.SendFsmEvent("DO_TRANSFORM");
		CameraAnimation.Play("motion_transcamera_kungfu");
		OnTransform();
	}

	public void OnTransformHorn()
	{
		Player.Instance.NextTransformType = Player.TransformType.HORN;
		PlayerFSM.Instance.SendFsmEvent("DO_TRANSFORM");
		CameraAnimation.Play("motion_transcamera_horn");
		OnTransform();
	}

	/// <summary>
	/// Ignored while the player is dying. Already in monster form, it only extends the
	/// transformation time.
	/// </summary>
	public void OnTransformMonster()
	{
		if (PlayerFSM.Instance.IsDie || Player.Instance.WillDie)
		{
			return;
		}
		if (Player.Instance.CurrentForm.TransformType == Player.TransformType.MONSTER)
		{
			((appTransformMonster)Player.Instance.CurrentForm).AddTransformTime();
			return;
		}
		Player.Instance.NextTransformType = Player.TransformType.MONSTER;
		PlayerFSM.Instance.SendFsmEvent("DO_TRANSFORM");
		m_UsedMonsterPoint = true;
		OnTransform();
	}

	/// <summary>
	/// The monster transformation moves the player and cameras to the origin. The other forms move
	/// the camera rig to the player and return it to the origin 2 s later.
	/// </summary>
	private void OnTransform()
	{
		if (Player.Instance.NextTransformType == Player.TransformType.MONSTER)
		{
			Player.Instance.transform.position = Vector3.zero;
			m_GameCamerasGO.transform.position = Vector3.zero;
			CameraAnimation.Play("motion_transcamera_monster");
		}
		else
		{
			m_GameCamerasGO.transform.position = Player.Instance.transform.position;
			this.ExecuteLater(2f, () =>
			{
				m_GameCamerasGO.transform.position = Vector3.zero;
			});
		}
		UIEffectManager.Instance.Start_TransformAnimation();
		MapManager.Instance.NotifyStopScroll();
	}

	public int TotalEnemyDefeatCount
	{
		get { return DefeatEnemyCount; }
	}

	/// <summary>
	/// Opens a tips view with the given dialog id; the view calls callback when it closes.
	/// </summary>
	public void DoDialogTutorial(int id, Action callback)
	{
		viewController.Push("tips", new appTipsView("tips", id, callback));
	}

	public void DoDialogTutorial(int id, Action callback, bool tutorialSetflg)
	{
		viewController.Push("tips", new appTipsView("tips", id, callback, tutorialSetflg));
	}

	/// <summary>
	/// Checks all seven level-table forms that exist but are not yet valid. It releases the one
	/// whose release area and stage match, with the last match winning, and records it as
	/// ReleaseType for the transformNew result step.
	/// </summary>
	public void CheckTransformRelease(string nowArea, string nowStage)
	{
		string releaseKey = string.Empty;
		for (int i = 0; i < 7; i++)
		{
			string levelKey = appLevelTable.LevelTableKey(i);
			appUserParam.TransformData tData = appUserParam.current.GetTransformData(levelKey);
			if (tData == null || tData.IsValid)
			{
				continue;
			}
			if (nowArea == appLevelTable.GetReleaseAreaId((Player.TransformType)i) && nowStage == appLevelTable.GetReleaseStageId((Player.TransformType)i))
			{
				releaseKey = levelKey;
			}
		}
		if (releaseKey != string.Empty)
		{
			appUserParam.current.TransformRelease(releaseKey);
			Common.Instance.valueList.AddField("ReleaseType", releaseKey);
		}
	}

	/// <summary>
	/// The back key is ignored while a network request or the social data is busy.
	/// </summary>
	protected override void CheckAndroidBackKey()
	{
		if (appNetwork.instance != null && appNetwork.instance.IsConnecting)
		{
			return;
		}
		if (FaceBookData.instance != null && FaceBookData.instance.IsBusy)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnClickAndroidBackKey();
		}
	}

	/// <summary>
	/// Pops the current layer when it is one of m_BackkeyPopLayer and in its main state. Shop
	/// layers pop without a sound. Any open layer stops here; only with no layer does the key act
	/// as the pause button.
	/// </summary>
	protected override void OnClickAndroidBackKey()
	{
		sysViewLayer layer = viewController.GetCurrentLayer();
		if (layer != null)
		{
			foreach (string popLayerId in m_BackkeyPopLayer)
			{
				if (layer.GetId() == popLayerId && layer.isActive && layer.GetView(layer.GetId()).isMainState)
				{
					AudioController.Play(GameDefines.SE_CANCEL);
					viewController.Pop();
					return;
				}
			}
			if (layer.GetId() == "shop" && layer.isActive || layer.GetId() == "shopMain" && layer.isActive)
			{
				if (layer.GetView(layer.GetId()).isMainState)
				{
					viewController.Pop();
				}
			}
			return;
		}
		OnClickPauseButton();
	}

	/// <summary>
	/// Finds the boost item's position in appItemParam's boost list and returns the icon loaded at
	/// that index. An unknown id logs and returns null.
	/// </summary>
	public Texture2D GetBoostIconTexture(string itemID)
	{
		int boostNum = appItemParam.GetItemBoostNum();
		for (int i = 0; i < boostNum; i++)
		{
			appItemParam.ItemData itemData = appItemParam.GetItemBoostData(i);
			if (itemData.GetId() == itemID)
			{
				return GetBoostIconTexture(i);
			}
		}
		Debug.LogWarning("ブーストアイテムIDが不正\u3000ID:" + itemID);
		return null;
	}

	public Texture2D GetBoostIconTexture(int index)
	{
		if (0 <= index && index < m_BoostIconTexture.Length)
		{
			return m_BoostIconTexture[index];
		}
		Debug.LogWarning("ブーストアイテムのテクスチャが読み込まれていない\u3000index:" + index);
		return null;
	}

	public Texture2D GetTutorialIconTexture(int index)
	{
		if (0 <= index && index < m_TutorialIconTexture.Length)
		{
			return m_TutorialIconTexture[index];
		}
		Debug.LogWarning("チュートリアルアイテムのテクスチャが読み込まれていない\u3000index:" + index);
		return null;
	}

	/// <summary>
	/// PLAYING is set on awake, reset and play. GAME_CLEAR and GAME_OVER persist through the result
	/// screens and drive isGameClear, isGameOver and isResult.
	/// </summary>
	public enum GameResult
	{
		PLAYING,
		GAME_CLEAR,
		GAME_OVER,
	}

	private enum WarpPhase
	{
		WAIT,
		START,
		LOAD,
		LOADING,
		LOADED,
		CLOSE,
		END,
	}
}
