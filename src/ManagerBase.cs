using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Root of a scene (Title, Home, Game). It owns the scene's state machine, task list, pause handle
/// and view controller, and updates them every frame in that order. Subclasses register their
/// states in AwakeImpl.
/// </summary>
public class ManagerBase : MonoBehaviour
{
	// 現在のシーンのマネージャ
	private static ManagerBase m_Current = null;
	// 必須通信（タイトルでの未課金処理まで）が済んだか
	private static bool m_MustConnected = false;
	// シーン切り替え中の読み込み画面
	private static Guid m_NowLoadingGUID = Guid.Empty;

	protected sysStateMachine m_State = new sysStateMachine();
	protected sysTask m_Task = new sysTask();
	protected sysPauseProc m_PauseProc = sysPauseProc.Default;

	private sysViewController m_ViewController = new sysViewController();
	private bool m_IsError = false;
	private bool m_TutorialPause = false;
	private bool m_IsLoadingLevel = false;
	// CheckPresent: the next Home step to try (weekly reward, stamina gifts, invitation, missions)
	private int m_PresentStep = 0;

	public static ManagerBase current
	{
		get{ return m_Current; }
	}

	public sysViewController viewController
	{
		get{ return m_ViewController; }
	}

	public bool isPaused
	{
		get{ return m_PauseProc.isPaused; }
	}

	/// <summary>
	/// Set by FatalError; it is never cleared, so loads that wait on it stop the scene.
	/// </summary>
	public bool isError
	{
		get{ return m_IsError; }
	}

	/// <summary>
	/// Held by the tutorial while it keeps the game paused after the tutorial pause menu closes.
	/// </summary>
	public bool tutorialPause
	{
		get{ return m_TutorialPause; }
		set{ m_TutorialPause = value; }
	}

	// 最初のプレイアブルチュートリアルを行うか
	public bool ShouldStart_Tutorial1
	{
		get{
			if(DebugOption.Instance.notStart_Tutorial) return false;
			if(DebugOption.Instance.sholdStart_Tutorial1) return true;

			if(appUserParam.isValid){
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST);
			}
			return false;
		}
	}

	/// <summary>
	/// Home and Game need what the title fetches first, so they go back to the title until it is done.
	/// </summary>
	public static bool IsMustConnected()
	{
		return m_MustConnected;
	}

	public static void FinishMustConnect()
	{
		m_MustConnected = true;
	}

	private void Awake()
	{
		m_Current = this;
		m_Task.Initialize();
		m_ViewController.Initialize();
		AwakeImpl();
	}

	private void Update()
	{
		m_Task.Update();
		m_State.Update();
		m_ViewController.UpdateEvent();
		m_ViewController.Update();
		UpdateExecuteLater();
	}

	private void OnDestroy()
	{
		m_Task.Reset();
		// Delayed actions belong to the scene that queued them.
		if(Common.Instance != null){
			Common.Instance.ExecuteLaterActionList.Clear();
		}
		m_ViewController.Release();
		if(m_Current == this){
			m_Current = null;
		}
	}

	protected virtual void AwakeImpl()
	{
	}

	// --------------------------------------------------
	// シーン遷移

	protected virtual void LoadLevelAsyncPreprocess()
	{
	}

	/// <summary>
	/// Shows the loading screen and asks for the scene. Later requests, until the scene changes, are
	/// ignored.
	/// </summary>
	public void LoadLevelAsync(string levelName)
	{
		if(m_IsLoadingLevel) return;
		m_IsLoadingLevel = true;

		LoadLevelAsyncPreprocess();
		m_ViewController.eventPause = true;
		CreateNowLoadingRoot();
		Application.LoadLevelAsync(levelName);
	}

	public void RequestState(string stateName)
	{
		m_State.RequestState(stateName);
	}

	/// <summary>
	/// The loading screen outlives the scene; the next scene releases it once it is ready.
	/// </summary>
	public void CreateNowLoadingRoot()
	{
		if(m_NowLoadingGUID == Guid.Empty){
			m_NowLoadingGUID = NowLoading.Create(NowLoading.Type.Loading);
		}
	}

	public void ReleaseNowLoadingRoot()
	{
		if(m_NowLoadingGUID != Guid.Empty){
			NowLoading.Release(m_NowLoadingGUID);
			m_NowLoadingGUID = Guid.Empty;
		}
	}

	public void FatalError(sysError error)
	{
		m_IsError = true;
		if(error != null){
			error.Print();
		}
	}

	public void ExecuteLater(float delay, Action action)
	{
		MonoBehaviourExtensionMethods.ExecuteLater(this, delay, action);
	}

	/// <summary>
	/// Runs the delayed actions that are due. They run on game time whether the game is paused or not:
	/// a tutorial dialog unpauses the game through one (TutorialDialog.OnClickConfirmNoButton).
	/// </summary>
	private void UpdateExecuteLater()
	{
		if(Common.Instance == null) return;
		var list = Common.Instance.ExecuteLaterActionList;

		// An action may queue more or clear the list, so the due ones are taken out first.
		var due = list.FindAll((item) => { return item.RestDelay(Time.time) <= 0.0f; });
		foreach(ExecuteLaterAction item in due){
			if(list.Remove(item) && item.action != null){
				item.action();
			}
		}
	}

	// --------------------------------------------------
	// 準備（m_Task に積むコルーチン）

	/// <summary>
	/// Applies the saved volumes and loads the built-in local messages, which the error dialogs of the
	/// first requests use.
	/// </summary>
	protected IEnumerator Preparation()
	{
		while(sysResources.IsSystemLock())
		{
			yield return 0;
		}

		AudioController.SetCategoryVolume("BGM", GetBGMVolume());
		AudioController.SetCategoryVolume("SE", GetSEVolume());

		if(!appLocalMessageParam.isValid)
		{
			appLocalMessageParam.Initialize();
			yield return appLocalMessageParam.Load();
		}
	}

	/// <summary>
	/// The master data: one pack, Common2/Param/Param.pack, one text per table. It is decoded again
	/// whenever a table is stale (after a download, see appResources.ReloadCheck).
	/// </summary>
	protected IEnumerator PreparationParam()
	{
		while(sysResources.IsSystemLock())
		{
			yield return 0;
		}

		if(appStageParam.isValid && appItemParam.isValid && appEquipmentDB.isValid && appLevelTable.isValid &&
			appEnemyParam.isValid && appGimmickParam.isValid && appRecipeParam.isValid && appMissionParam.isValid &&
			appSoundParam.isValid && appCheatAppParam.isValid)
		{
			yield break;
		}

		string[] loadFile = new string[]{
			"StageParam.txt", "ItemParam.txt", "EquipmentDB.txt", "LevelTable.txt", "EnemyParam.txt",
			"GimmickParam.txt", "RecipeParam.txt", "MissionParam.txt", "SoundParam.txt", "CheatAppParam.txt" };
		sysResources.RequestInfo req = appResources.instance.LoadCommonPack("Common2/Param/Param.pack", loadFile, null, false);
		while(req.isBusy)
		{
			yield return null;
		}

		appStageParam.Decode(LoadParamJson(req, "StageParam.txt"));
		appItemParam.Decode(LoadParamJson(req, "ItemParam.txt"));
		appEquipmentDB.Decode(LoadParamJson(req, "EquipmentDB.txt"));
		appLevelTable.Decode(LoadParamJson(req, "LevelTable.txt"));
		appEnemyParam.Decode(LoadParamJson(req, "EnemyParam.txt"));
		appGimmickParam.Decode(LoadParamJson(req, "GimmickParam.txt"));
		appRecipeParam.Decode(LoadParamJson(req, "RecipeParam.txt"));
		appMissionParam.Decode(LoadParamJson(req, "MissionParam.txt"));
		appSoundParam.Decode(LoadParamJson(req, "SoundParam.txt"));
		appSoundParam.ApplyToAudioController();
		appCheatAppParam.Decode(LoadParamText(req, "CheatAppParam.txt"));
		req.Unload();
	}

	private static string LoadParamText(sysResources.RequestInfo req, string fileName)
	{
		sysResources.PackObject obj = req.LoadPackObject(fileName, typeof(TextAsset), false);
		return (obj != null) ? obj.text : null;
	}

	private static LitJsonWrapper LoadParamJson(sysResources.RequestInfo req, string fileName)
	{
		string text = LoadParamText(req, fileName);
		return string.IsNullOrEmpty(text) ? null : new LitJsonWrapper(text);
	}

	/// <summary>
	/// A fresh user: the title starts clean and fills it from /api/player/get.
	/// </summary>
	protected IEnumerator PreparationParamUser()
	{
		appUserParam.Initialize();
		yield break;
	}

	protected IEnumerator PreparationParamMessage()
	{
		while(sysResources.IsSystemLock())
		{
			yield return 0;
		}

		if(!appMessageParam.isValid)
		{
			appMessageParam.Initialize();
			yield return appMessageParam.Load();
		}
	}

	/// <summary>
	/// Sound banks (those the tutorials need until the USOP and EQUIP tutorials are done) and the
	/// scene's level resources.
	/// </summary>
	protected IEnumerator PreparationLevel()
	{
		while(sysResources.IsSystemLock())
		{
			yield return 0;
		}

		yield return AudioController.Instance.LoadBuiltin();
		if(appUserParam.isValid &&
			(!appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_USOP) ||
			!appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_EQUIP)))
		{
			yield return AudioController.Instance.LoadForTutorial();
		}
		else
		{
			yield return AudioController.Instance.Load();
		}

		appResources.instance.LevelRequest(name);
		while(appResources.instance.isLoading)
		{
			yield return 0;
		}
	}

	// --------------------------------------------------
	// ホーム入場時の確認（プレゼントなど）

	public bool CheckPresent()
	{
		return CheckPresent(null);
	}

	/// <summary>
	/// Shows the next thing waiting for the player and returns false; returns true when nothing is
	/// left, and the caller then goes on with callback itself. On Home, once each per visit and in
	/// this order: the weekly ranking reward, stamina gifts to send, the invitation popup; then the
	/// login ticket bonuses and the presents, one per call; last the day's first mission list. Each
	/// view shown calls CheckPresent again when it closes, carrying callback to the end.
	/// </summary>
	public bool CheckPresent(appCommonPresentView.Callback callback)
	{
		if(m_IsLoadingLevel) return true;

		bool isHome = (this is HomeManager);
		Action next = () => {
			if(CheckPresent(callback) && callback != null) callback();
		};

		if(isHome && m_PresentStep == 0){
			m_PresentStep++;
			if(appUserParam.current.GetRankingInfo() != null){
				viewController.Push("weeklyReward", new appWeeklyRewardView("weeklyReward", next));
				return false;
			}
		}
		if(isHome && m_PresentStep == 1){
			m_PresentStep++;
			if(Common.Instance.valueList.GetFieldBool("CanShowSendStamina") && FB.IsLoggedIn){
				viewController.Push("sendStamina", new appFBSendStaminaView("sendStamina", next));
				return false;
			}
		}
		if(isHome && m_PresentStep == 2){
			m_PresentStep++;
			if(FB.IsLoggedIn && appUserParam.current.CheckInvitationPopupStatus()){
				viewController.Push("sendAppRequest", new appFBSendAppRequestView("sendAppRequest", false, next));
				return false;
			}
		}

		if(CheckTicketBonus(() => { next(); })){
			return false;
		}

		appNetworkElement.DataPresent present = appUserParam.current.GetPresent(0);
		if(present != null){
			// A candy-only present is shown as a candy item.
			if(string.IsNullOrEmpty(present.item_id) && present.candy > 0){
				present.item_id = "Item_000";
				present.num = present.candy;
			}
			appCommonPresentView.PresentInfo info = new appCommonPresentView.PresentInfo();
			if(!string.IsNullOrEmpty(present.item_id)){
				info.GainItemID = present.item_id;
				info.Num = present.num;
			}
			else if(!string.IsNullOrEmpty(present.recipe_id)){
				info.GainItemID = present.recipe_id;
			}

			string title = "null";
			appMessageParam.MessageArray messages = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Present");
			if(messages != null){
				title = messages.GetString("Label", "info01");
			}

			appUserParam.current.RemovePresentList(0);
			viewController.Push("present", new appCommonPresentView("present", title, present.body, info, callback));
			return false;
		}

		if(isHome && m_PresentStep == 3){
			m_PresentStep++;
			// The daily missions are shown once a day, on the first Home visit.
			DateTime today = DateTime.Now.Date;
			if(appUserParam.current.GetMissionListNum() > 0 && OP13PlayerPrefs.Instance.GetMissionCheckDate().Date != today){
				OP13PlayerPrefs.Instance.SetMissionCheckDate(today);
				OP13PlayerPrefs.Instance.Save();
				viewController.Push("mission", new appMissionMainView("mission", true, callback));
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Shows the first login ticket bonus waiting and returns true; false when none is left. The view
	/// calls this again when it closes, carrying callback to the end.
	/// </summary>
	public bool CheckTicketBonus(appCommonPresentView.Callback callback)
	{
		if(appUserParam.current.GetTicketBonusNum() <= 0) return false;

		var itemList = new System.Collections.Generic.Dictionary<string, appNetworkElement.DataItemCount>();
		appNetworkElement.DataTicketBonusInfo[] bonusList = appUserParam.current.GetTicketBonusInfo(0);
		if(bonusList != null){
			foreach(appNetworkElement.DataTicketBonusInfo bonus in bonusList){
				if(bonus == null || string.IsNullOrEmpty(bonus.item_id)) continue;
				appNetworkElement.DataItemCount count = new appNetworkElement.DataItemCount();
				count.num = bonus.num;
				itemList[bonus.item_id] = count;
			}
		}
		int days = appUserParam.current.GetTicketBonusDays(0);
		appUserParam.current.ClearTicketBonus(0);

		viewController.Push("ticketBonus", new appCommonGainSetItemView("ticketBonus", false, itemList, days, callback));
		return true;
	}

	// --------------------------------------------------
	// 音量（保存して AudioController に反映）

	public float GetBGMVolume()
	{
		return OP13PlayerPrefs.Instance.GetBgmVolume();
	}

	public void SetBGMVolume(float volume)
	{
		OP13PlayerPrefs.Instance.SetBgmVolume(volume);
		OP13PlayerPrefs.Instance.Save();
		AudioController.SetCategoryVolume("BGM", volume);
	}

	public float GetSEVolume()
	{
		return OP13PlayerPrefs.Instance.GetSeVolume();
	}

	public void SetSEVolume(float volume)
	{
		OP13PlayerPrefs.Instance.SetSeVolume(volume);
		OP13PlayerPrefs.Instance.Save();
		AudioController.SetCategoryVolume("SE", volume);
	}

	public string GetUIMessageFromLocalParam(string arraykey, string subId, string fieldId)
	{
		return sysViewBaseExtention.GetUIMessageFromLocalParam(null, arraykey, subId, fieldId);
	}

	// --------------------------------------------------
	// 戻るキー

	protected virtual void CheckAndroidBackKey()
	{
		if(Input.GetKeyDown(KeyCode.Escape)){
			OnClickAndroidBackKey();
		}
	}

	protected virtual void OnClickAndroidBackKey()
	{
	}

	/// <summary>
	/// Returns true when the key was handled here; nothing is at this level.
	/// </summary>
	protected virtual bool OnClickBackKey()
	{
		return false;
	}
}
