/*
 * Game-specific resource manager built on sysResources. It supplies the cipher key, drives
 * NowLoading screens and dialogs from the download-list, download, load and error phases, and maps
 * level names to stage assets. EnableConfirmDialog sets START; the next OnDownloading call opens a
 * confirm dialog and switches to WAIT, and both states make it return false. The answer sets YES,
 * or sets NO after cancelling every request and loading Title. NowLoading handles are kept as
 * GUIDs and released when the last download or load ends, on scene load, or in Update once loading
 * is idle.
 */
using UnityEngine;
using System;
using System.IO;

// AssetBundle管理
[AddComponentMenu("Scripts/Game/appResources")]
public class appResources : sysResources
{
	#region Definition

	/// <summary>
	/// DISABLE, YES and NO let OnDownloading return true; START and WAIT make it return false.
	/// </summary>
	protected enum ConfirmStatus
	{
		DISABLE = -1,
		START,
		WAIT,
		YES,
		NO,
		NUM,
	}

	public enum State
	{
		Other = -1,
		DownloadList,
		Download,
		Load,
		Num,
	}

	#endregion

	#region Field

	private int m_DownloadMax;
	private int m_DownloadRequestMax;
	private sysCipher.SharedKey m_SharedKey;
	/// <summary>
	/// Guid.Empty means no screen is open; every create and release checks it, so at most one
	/// download screen and one loading screen exist at a time.
	/// </summary>
	private Guid m_DownloadingGUID = Guid.Empty;
	private Guid m_LoadingGUID = Guid.Empty;
	private State m_State = State.Other;
	private ConfirmStatus m_ConfirmStatus = ConfirmStatus.DISABLE;

	#endregion

	#region Property

	public int DownloadMax { get { return m_DownloadMax; } }
	public int DownloadRequestMax { get { return m_DownloadRequestMax; } }

	public bool IsDownloadList { get { return m_State == State.DownloadList; } }
	public bool IsDownload { get { return m_State == State.Download; } }
	public bool IsLoad { get { return m_State == State.Load; } }

	public bool IsStanbyDownloadUI
	{
		get
		{
			// True only while downloads remain and the user has answered YES.
			if (downloadingNum > 0 && m_ConfirmStatus == ConfirmStatus.YES)
			{
				return true;
			}
			return false;
		}
	}

	#endregion

	#region Methiod

	public override sysCipher.SharedKey GetSharedKey()
	{
		return m_SharedKey;
	}
	#endregion

	#region Instance
	static private appResources m_Instance = null;
	static public appResources instance
	{
		get
		{
			// Lookup order: the cached instance, then a scene search, then a new object from
			// sysMonoSingleton. If the new object lacks this component, the error is logged and
			// the application quits.
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType(typeof(appResources)) as appResources;
				if (m_Instance == null)
				{
					var obj = sysMonoSingleton<sysResources>.CreateObject(typeof(appResources));
					if (obj != null)
					{
						m_Instance = obj.GetComponent<appResources>();
						if(m_Instance == null){
							Debug.LogError("Non component > FilesBuiltin/Singleton/appResources");
							Application.Quit();
						}
					}
				}
			}
			return m_Instance;
		}
	}
	#endregion

	#region Event Method
	public override void OnSceneLoaded(int level)
	{
		base.OnSceneLoaded(level);

		// A download screen still open is closed, and the counters and confirm state are reset, so
		// each scene starts with confirmation disabled.
		if (m_DownloadingGUID != Guid.Empty)
		{
			NowLoading.Release(m_DownloadingGUID);
			m_DownloadingGUID = Guid.Empty;
		}
		m_DownloadMax = 0;
		m_DownloadRequestMax = 0;
		DisableConfirmDialog();
	}
	
	#endregion

	#region FieldMethod

	public override void Initialize()
	{
		// Prevents base.Initialize from running twice.
		if (isInitialized)
			return;

		base.Initialize();
	}

	protected override void Update()
	{
		base.Update();

		// Fallback release of the loading screen once the state is not Load, nothing is loading
		// and loadingNum is zero.
		if (!IsLoad && !isLoading && loadingNum <= 0 && m_LoadingGUID != Guid.Empty)
		{
			NowLoading.Release(m_LoadingGUID);
			m_LoadingGUID = Guid.Empty;
		}
	}

	public void SetCipherKey(string key)
	{
		m_SharedKey = sysCipher.CreateSharedKey(key);
	}

	public void EnableConfirmDialog()
	{
		m_ConfirmStatus = ConfirmStatus.START;
	}

	public void DisableConfirmDialog()
	{
		m_ConfirmStatus = ConfirmStatus.DISABLE;
	}

	public void CheckDownloadListAll()
	{
		// Counters are reset before the three list requests, because OnDownloadList_End adds to
		// them as each list ends.
		m_DownloadMax = 0;
		m_DownloadRequestMax = 0;

		DownloadCommonList(OP13PlayerPrefs.Instance.GetLanguage(), "index_cmn.list", null);
		DownloadList("index_prefab.list", null);
		DownloadCommonList("index_sound.list",null);
	}

	public void LevelRequest(string levelName)
	{
		switch (levelName)
		{
			case "GameManager":
				Request_Game();
				break;
		}
	}

	private void Request_Game()
	{
		// One fixed stage id loads built-in block and Far prefabs; every other stage loads a .bin
		// named after its id.
		if (Stage.Instance.stageData.GetStageObjectId() == "100000"){

			sysMonoSingleton<sysResources>.instance.LoadBuiltin(
			"Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + "/block.prefab" ,typeof(GameObject), null, false);

			sysMonoSingleton<sysResources>.instance.LoadBuiltin(
			"Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + "/Far.prefab" ,typeof(GameObject), null, false);

		}else {

			sysMonoSingleton<sysResources>.instance.Load(
			"Prefabs/Stage/" +Stage.Instance.stageData.GetStageObjectId() + ".bin", null, false);
			
		}

	}

	#endregion

	#region SystemMethod

	protected override void OnDownloadList_Begin(sysResources.RequestInfo req)
	{
		base.OnDownloadList_Begin(req);
	}

	protected override void OnDownloadList_Main(sysResources.RequestInfo req)
	{
	}

	protected override void OnDownloadList_End(sysResources.RequestInfo req)
	{
		// downloadCount accumulates across lists, while m_DownloadRequestMax is overwritten with
		// the current downloadingNum.
		m_DownloadMax += downloadCount;
		m_DownloadRequestMax = downloadingNum;
	}

	protected override bool OnDownloading()
	{
		if (m_ConfirmStatus == ConfirmStatus.START)
		{
			// Switching to WAIT happens inside OpenDialogDownloadConf, so the dialog opens once
			// and later calls return false until it is answered.
			OpenDialogDownloadConf();
			return false;
		}
		else if (m_ConfirmStatus == ConfirmStatus.WAIT)
		{
			return false;
		}
		return true;
	}

	protected override void OnDownload_Begin(sysResources.RequestInfo req)
	{
		base.OnDownload_Begin(req);

		// 強制リロード
		ReloadCheck(req);

		// The download screen is created once and then reused by every later download in the
		// batch.
		if (m_DownloadingGUID == Guid.Empty)
		{
			m_DownloadingGUID = NowLoading.Create(NowLoading.Type.DownloadText);
		}

		// Clamped to at least 1 so the percentage below never divides by zero.
		if (m_DownloadRequestMax <= 0)
		{
			m_DownloadRequestMax = 1;
		}

		NowLoading.Instance.SetProgress(0.0f);
		// Completed requests so far; with a max of 4 and downloadingNum 3, requestCount is 1 and
		// the text reads "1/4(25%)".
		int requestCount = m_DownloadRequestMax - downloadingNum;
		if (requestCount < 0)
		{
			requestCount = 0;
		}
		int percent = requestCount * 100;
		percent /= m_DownloadRequestMax;
		NowLoading.Instance.SetSubText(requestCount + "/" + m_DownloadRequestMax + "(" + percent + "%)");
	}

	protected override void OnDownload_Main(sysResources.RequestInfo req)
	{

		NowLoading.Instance.SetProgress(progress);
		int requestCount = m_DownloadRequestMax - downloadingNum;
		if (requestCount < 0)
		{
			requestCount = 0;
		}
		if (m_DownloadRequestMax <= 0)
		{
			m_DownloadRequestMax = 1;
		}
		// Adds the current file's progress to the completed count; with progress 0.5, requestCount
		// 1 and a max of 4, (50+100)/4 gives "1/4(37%)" by integer division.
		int percent = (Mathf.RoundToInt(progress * 100.0f) + (requestCount * 100));
		percent /= m_DownloadRequestMax;
		NowLoading.Instance.SetSubText(requestCount + "/" + m_DownloadRequestMax + "(" + percent + "%)");
	}

	protected override void OnDownload_End(sysResources.RequestInfo req)
	{
		NowLoading.Instance.SetProgress(1.0f);
		int requestCount = m_DownloadRequestMax - downloadingNum;
		if (requestCount < 0)
		{
			requestCount = 0;
		}
		// Counts the finishing file: a max of 4 with downloadingNum 3 gives 2 and "2/4(50%)". The
		// screen closes once downloadingNum is at most 1.
		requestCount++;
		if (m_DownloadRequestMax <= 0)
		{
			m_DownloadRequestMax = 1;
		}
		int percent = requestCount * 100;
		percent /= m_DownloadRequestMax;
		NowLoading.Instance.SetSubText(requestCount + "/" + m_DownloadRequestMax + "(" + percent + "%)");

		if (downloadingNum <= 1 && m_DownloadingGUID != Guid.Empty)
		{
			NowLoading.Release(m_DownloadingGUID);
			m_DownloadingGUID = Guid.Empty;
		}
	}

	protected override void OnLoad_Begin(sysResources.RequestInfo req)
	{
		base.OnLoad_Begin(req);

		// One loading screen is shared by all loads and is closed in OnLoad_End once loadingNum is
		// at most 1, or by Update as a fallback.
		if (m_LoadingGUID == Guid.Empty)
		{
			m_LoadingGUID = NowLoading.Create(NowLoading.Type.LoadingText);
		}
	}

	protected override void OnLoad_Main(sysResources.RequestInfo req)
	{
	}

	protected override void OnLoad_End(sysResources.RequestInfo req)
	{
		if (loadingNum <= 1 && m_LoadingGUID != Guid.Empty)
		{
			NowLoading.Release(m_LoadingGUID);
			m_LoadingGUID = Guid.Empty;
		}
	}

	protected override void OnError_Begin(sysResources.RequestInfo req)
	{
		base.OnError_Begin(req);

		// Shows a retry dialog under the MainAnchor object. The error000 texts replace the
		// request's own error texts when localized messages are valid. The button field starts at
		// 0 and the retry and back events overwrite it, so closing the dialog any other way
		// retries the request.
		var obj = OP13Util.InstantiateUIObject(Resources.Load("FilesBuiltin/Prefabs/UI/Panel_SystemWindow"));
		if(obj != null){
			obj.transform.parent = GameObject.FindGameObjectWithTag("MainAnchor").transform;
			obj.transform.localPosition = new Vector3(0,0,-500);
			obj.transform.localScale = Vector3.one;
			var win = appSystemWindow.instance.Activate("retry");
			if(win != null){
				string retryText = "RETRY";
				string backText = "TO TITLE";
				string title = req.error.codeText;
				string text = req.error.subText;

				if(appLocalMessageParam.isValid){
					title = appLocalMessageParam.GetErrorTitle("error000");
					text = appLocalMessageParam.GetErrorDesc("error000");
				}

				if(appLocalMessageParam.isValid){
					retryText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "retry");
					backText = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "title");
				}

				win.valueList.AddField("button",0);
				win.valueList.SetField("title",title);
				win.valueList.SetField("text",text);
				win.valueList.SetField("btn_retry",retryText);
				win.valueList.SetField("btn_back",backText);

				win.AddEvent(NGUIWindowBase.EVENT_CLOSED,delegate(NGUIWindowBase.EventDesc desc){
					var val = win.valueList.GetFieldInt("button");
					// 0 retries the failed request; any other value loads Title.
					if(val == 0){
						AudioController.Play("se00");
						req.Retry();
					}else{
						AudioController.Play("se00");
						ManagerBase.current.LoadLevelAsync("Title");
					}
					appSystemWindow.Destroy();
				});

				win.AddEvent(NGUIWindowBase.EVENT_RETRY,delegate(NGUIWindowBase.EventDesc desc) {
					Debug.Log("retry");
					win.valueList.SetField("button",0);
					appSystemWindow.instance.Disactivate();
				});
				
				win.AddEvent(NGUIWindowBase.EVENT_BACK,delegate(NGUIWindowBase.EventDesc desc) {
					Debug.Log("back");
					win.valueList.SetField("button",1);
					appSystemWindow.instance.Disactivate();
				});
			}
		}
	}

	protected override void OnError_Main(sysResources.RequestInfo req)
	{
	}

	protected override void OnError_End(sysResources.RequestInfo req)
	{
	}

	// ファイル指定
	protected override bool IsCheckFile(string filePath)
	{
		// Only paths containing "Common2/Param/" count as checked files.
		if (filePath.Contains("Common2/Param/"))
		{
			return true;
		}

		return false;
	}

	#endregion

	#region Private Method

	protected void ReloadCheck(sysResources.RequestInfo req)
	{
		// 描画系以外で調整
		if (req.name.Contains("Message"))
		{
			// A name containing "Message" reloads only the message params. Otherwise a name
			// containing "Param" reloads every listed table. A name containing both triggers only
			// the message reload, because that check comes first.
			appMessageParam.SetReload();
		}
		else if (req.name.Contains("Param"))
		{
			appCheatAppParam.SetReload();
			appEnemyParam.SetReload();
			appEquipmentDB.SetReload();
			appGimmickParam.SetReload();
			appItemParam.SetReload();
			appLevelTable.SetReload();
			appMissionParam.SetReload();
			appRecipeParam.SetReload();
			appSoundParam.SetReload();
			appStageParam.SetReload();

		}
	}

	protected void OpenDialogDownloadConf()
	{
		var obj = OP13Util.InstantiateUIObject(Resources.Load("FilesBuiltin/Prefabs/UI/Panel_SystemWindow"));
		if(obj != null){
			obj.transform.parent = GameObject.FindGameObjectWithTag("MainAnchor").transform;
			obj.transform.localPosition = new Vector3(0,0,-500);
			obj.transform.localScale = Vector3.one;
			// The status moves to WAIT only when the window is created, so if creation fails it
			// stays START and the next OnDownloading call tries to open the dialog again.
			appSystemWindow.instance.Disable();
			var win = appSystemWindow.instance.Activate("downloadconf");
			if(win != null){
				m_ConfirmStatus = ConfirmStatus.WAIT;
				win.valueList.AddField("button",0);

				win.AddEvent(NGUIWindowBase.EVENT_CLOSED,delegate(NGUIWindowBase.EventDesc edesc){
					var val = win.valueList.GetFieldInt("button");
					// Yes opens a download screen if none exists and sets YES. Any other value
					// cancels every download request, loads Title and sets NO.
					if(val == 0){
						AudioController.Play("se00");
						if (m_DownloadingGUID == Guid.Empty)
						{
							m_DownloadingGUID = NowLoading.Create(NowLoading.Type.Download);
							NowLoading.Instance.SetProgress(0.0f);
						}
						m_ConfirmStatus = ConfirmStatus.YES;
					}else{
						AudioController.Play("se00");
						var arr = appResources.instance.downloadRequests;
						for (int loop = 0; loop < arr.Length; ++loop) {
							arr[loop].Cancel();
						}

						ManagerBase.current.LoadLevelAsync("Title");

						m_ConfirmStatus = ConfirmStatus.NO;
					}
					appSystemWindow.Destroy();
				});
				
				win.AddEvent(NGUIWindowBase.EVENT_RETRY,delegate(NGUIWindowBase.EventDesc edesc) {
					win.valueList.SetField("button",0);
					appSystemWindow.instance.Disactivate();
				});
				
				win.AddEvent(NGUIWindowBase.EVENT_BACK,delegate(NGUIWindowBase.EventDesc edesc) {
					win.valueList.SetField("button",1);
					appSystemWindow.instance.Disactivate();
				});
			}
		}
	}
	#endregion
}
