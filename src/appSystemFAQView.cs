/*
 * Shows a web page inside a loaded web-view panel: by default the Consts.URL_FAQ page, or a URL
 * passed to the second constructor. Loading instantiates the panel under the main anchor at alpha
 * 0 and wires its close button to the RETURN event. Opening hides the home UI, fades the panel in,
 * and starts the web view only in StateOpen_End. Closing shuts the web view first and then fades
 * out. Release destroys the panel and shows the home UI again.
 */
using UnityEngine;


public class appSystemFAQView : sysViewBase 
{
	private enum TouchEvent
	{
		RETURN,	//	終了
		MAX,
	};

	/// <summary>
	/// Set in StateLoad_End and stays null if the asset or the instantiation came back null;
	/// Release destroys it and clears it.
	/// </summary>
	private GameObject		m_ObjPanel	= null;		// パネル
	/// <summary>
	/// Fetched from the panel only in StateOpen_End, so _ShowWebView and _CloseWebView both rely on
	/// the open state having finished.
	/// </summary>
	private PanelWebView	m_WebViewScript;			// WebView管理スクリプト

	/// <summary>
	/// Read only when the web view is shown, so a URL set by the two-argument constructor is what
	/// gets displayed.
	/// </summary>
	private string	URL = Consts.URL_FAQ;

	public appSystemFAQView(string id) : base(id)
	{
	}

	/// <summary>
	/// 表示URLを変更するコンストラクタ
	/// </summary>
	/// <param name="id"></param>
	/// <param name="url"></param>
	public appSystemFAQView(string id, string url) : base(id)
	{
		this.URL = url;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// Sizes the event table to MAX. Only RETURN is bound, to OnTouchReturn in the MAIN state,
		// and the close button sends it through the "RETURN" message set in InitializePanel.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)sysEventController.State.MAIN, (object)TouchEvent.RETURN, OnTouchReturn);
	}

	public override void Release()
	{
		if (m_ObjPanel != null)
		{
			Object.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		// Undoes InvisibleHomeUI from StateOpen_Begin, and is skipped when no HomeManager instance
		// exists.
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.VisibleHomeUI();
		}

		base.Release();
	}

	public override void Update()
	{
		base.Update();
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	//-------------------------------------

	protected override void StateChange(sysStateMachine state)
	{
	}

	//-----------------------------------------------

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The "SystemMain" key must match the lookup in StateLoad_End.
		loader.RequestResource("SystemMain", "Prefabs/UI/Panel_Webview.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("SystemMain");
		if (reqInfo != null)
		{
			Object resObj = reqInfo.asset;

			if (resObj != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(resObj);
				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();
					InitializePanel();
				}

				// The request is removed only when an asset came back; with a null asset it stays
				// registered.
				loader.RemoveRequestInfo(reqInfo);
			}
		}
	}

	private void InitializePanel()
	{
		// 最初は透明
		m_ObjPanel.GetComponent<UIPanel>().alpha = 0;

		// 戻るボタンの登録
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopLeft/Button_close");
	}

	/// メッセージ取得
	/// @param arraykey	メッセージファイル名
	/// @param subId	サブID
	/// @param fileldId	フィールドID
	/// @return 		取得メッセージ
	private string GetUIMessageFromParam(string arraykey, string subId, string fieldId)
	{
		appMessageParam.MessageArray msg = appMessageParam.GetMessageArray(appMessageParam.Category.UI, arraykey);
		string str = "Null Message!!!";

		if (msg != null)
		{
			str = msg.GetString(subId, fieldId);
		}

		return str;
	}
	
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.InvisibleHomeUI();
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{

		// Normalised progress through the fade-in. For example, at half of IN_ANM_TIME, sin(45°) ≈
		// 0.71, so alpha rises quickly and then eases. Alpha is clamped to 1 on the frame that
		// "main" is requested.
		float time = state.time / IN_ANM_TIME;

		// アニメーション終了
		if (time >= 1)
		{
			time = 1;

			state.RequestState("main");
		}

		time = Mathf.Sin( time * 90 * Mathf.Deg2Rad );

		// 不透明度
		m_ObjPanel.GetComponent<UIPanel>().alpha = time;
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;

		// アクティブの切り替え
		if (m_ObjPanel != null && m_ObjPanel.activeSelf == false)
		{
			m_ObjPanel.SetActive(true);
			// Re-enabling the panel restarts every child tween from its beginning.
			UITweener[] tweenerAry = m_ObjPanel.GetComponentsInChildren<UITweener>();

			foreach (UITweener tweener in tweenerAry)
			{
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}

		// ▶WebView起動
		m_WebViewScript = m_ObjPanel.GetComponent<PanelWebView>();
		_ShowWebView();
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		// WebViewを閉じるメソッドへ
		_CloseWebView();
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Mirrors the open curve with alpha = 1 − sin(progress·90°). At half progress alpha is
		// about 0.29, and at progress 1 the state moves to idle.
		float time = state.time / OUT_ANM_TIME;

		// アニメーション終了
		if (time >= 1)
		{
			time = 1;

			// IDLEへ移行
			state.RequestState("idle");
		}

		time = Mathf.Sin(time * 90 * Mathf.Deg2Rad);

		// 不透明度
		m_ObjPanel.GetComponent<UIPanel>().alpha = 1.0f - time;
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;

		// アクティブの切り替え
		if (m_ObjPanel != null && m_ObjPanel.activeSelf == true)
		{
			// The panel is deactivated rather than destroyed. Release destroys it, and a later
			// open reactivates it and replays its tweens.
			m_ObjPanel.SetActive(false);
		}
	}

	//- ▶Method

	/// <summary>
	/// Webviewを開く
	/// </summary>
	private void _ShowWebView ()
	{
		// URL is the FAQ constant unless the two-argument constructor replaced it.
		m_WebViewScript.Show(URL);
	}

	/// <summary>
	/// WebViewを閉じる
	/// </summary>
	private void _CloseWebView ()
	{
		m_WebViewScript.Close ();
	}
}
