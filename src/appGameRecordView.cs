/*
 * Shows the score result panel after a game: it loads the panel, writes the score into up to ten
 * digit objects with commas, and picks the normal or best-record image and message from the
 * isHiScore flag. Opening and closing are timed by IN_ANM_TIME and OUT_ANM_TIME, after which the
 * state moves to main or idle. In main, the Ok button and the Android back key both run
 * OnTouchNext, which pops the view and advances GameManager to its next result state. The panel is
 * kept in m_ObjPanel so that closing can hide it and Release can destroy it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ゲーム記録.
/// </summary>
public class appGameRecordView : sysViewBase
{
	/// <summary>
	/// MAX only sizes the touch handler table.
	/// </summary>
	enum TouchEvent
	{
		RETURN,
		NEXT,

		MAX,
	}

	/// <summary>
	/// The instantiated result panel; stays null if loading failed, and then every panel step in
	/// StateLoad_End is skipped.
	/// </summary>
	private GameObject m_ObjPanel = null;


	public appGameRecordView(string id) : base(id)
	{
	}

	/// <summary>
	/// Initialize the specified controller.
	/// </summary>
	/// <param name="controller">Controller.</param>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// 入力排他.
		touchEvent.Initialize(((int)TouchEvent.MAX));
		touchEvent.SetProcess(0, TouchEvent.RETURN, this.OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.NEXT, this.OnTouchNext);
	}

	/// <summary>
	/// Release this instance.
	/// </summary>
	public override void Release()
	{
		// このタイミングで描画オブジェクト無効.
		if (m_ObjPanel != null)
		{
			// Destroyed here rather than at close, because closing only hides it.
			Object.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		base.Release();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// Updates the background.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// タッチイベント（次へボタン）.
	/// </summary>
	bool OnTouchNext(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		// The view is popped before the game advances to its next result state.
		viewController.Pop();
		GameManager.Instance.NextResultState();

		return false;
	}

	/// <summary>
	/// ステート変更時.
	/// </summary>
	protected override void StateChange(sysStateMachine state)
	{
	}

	/// <summary>
	/// ロード開始.
	/// </summary>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// 描画オブジェクト生成.
		loader.RequestResource("GameRecord", "Prefabs/UI/Game/Panel_ResultNormal.prefab", typeof(GameObject));
	}

	/// <summary>
	/// ロード完了.
	/// </summary>
	protected override void StateLoad_End(sysStateMachine state)
	{
		// 描画オブジェクト生成終わり.
		sysLoader.RequestInfo req;
		req = loader.GetRequestInfo("GameRecord");
		if (req != null)
		{
			var asset = req.asset as UnityEngine.Object;
			if (asset != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if (m_ObjPanel != (GameObject)null)
				{
					// ルートオブジェクトからの相対位置にくっつける.
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;
				}
				loader.RemoveRequestInfo(req);
			}
		}

		// Score and hi-score flag are read even when the panel failed to load.
		var score = GameManager.Instance.GetScore();
		var isHiscore = Common.Instance.valueList.GetFieldBool("isHiScore");
		
		if(m_ObjPanel != (GameObject)null)
		{
			// ボタンイベント.
			this.SetViewButtonMessage(m_ObjPanel, "NEXT", "Anchor_TopCenter/Window/BG/Button/Ok");

			var listDigit = new List<Transform>();
			// Children digit1 to digit10 are collected in name order, skipping missing ones, so
			// list index i stands for the 10^i place.
			for(int i=1; i<=10; ++i)
			{
				var digit = m_ObjPanel.transform.Find("Anchor_TopCenter/Window/BG/Record/digit" + i);
				if(digit != null)
					listDigit.Add(digit);
			}
			int prevUnder = 0;
			bool isFirst = false;
			// Walks from the highest place down, peeling off each place value: for 12345 with ten
			// digits, places 9 to 5 give 0 and stay blank, place 4 gives 1 and sets isFirst, then
			// 2, 3, 4 and 5 follow with no leading zeros.
			for(int i=listDigit.Count-1; i>=0; --i)
			{
				var order = (int)Mathf.Pow(10, i);
				var number = (score - prevUnder) / (order);
				prevUnder += (number * (order));
				if(number <= 0)
					number = 0;
				else
					isFirst = true;

				// Before the first non-zero digit, the comma at each place boundary is hidden: ,2
				// at place 9, ,0 at place 6, ,1 at place 3. For 12345 only ,2 and ,0 go, leaving
				// 12,345.
				if(!isFirst)
				{
					if(i == 9)
					{
						var comma2 = m_ObjPanel.transform.Find("Anchor_TopCenter/Window/BG/Record/,2");
						if(comma2 != null && comma2.gameObject.activeSelf)
							comma2.gameObject.SetActive(false);
					}
					else if(i == 6)
					{
						var comma0 = m_ObjPanel.transform.Find("Anchor_TopCenter/Window/BG/Record/,0");
						if(comma0 != null && comma0.gameObject.activeSelf)
							comma0.gameObject.SetActive(false);
					}
					else if(i == 3)
					{
						var comma1 = m_ObjPanel.transform.Find("Anchor_TopCenter/Window/BG/Record/,1");
						if(comma1 != null && comma1.gameObject.activeSelf)
							comma1.gameObject.SetActive(false);
					}
				}

				// Each digit holds children num0 to num9; only the child matching the value is
				// shown, and none while leading zeros remain, so a score of 0 ends with every
				// digit and comma hidden.
				for(int j=0; j<=9; ++j)
				{
					var num = listDigit[i].transform.Find("num" + j);
					if(num != null)
					{
						if(isFirst && j == number)
							num.gameObject.SetActive(true);
						else
							num.gameObject.SetActive(false);
					}
				}
			}

			var imgNormal = m_ObjPanel.transform.Find("Anchor_TopCenter/Window/BG/ImageNormal");
			var imgBest = m_ObjPanel.transform.Find("Anchor_TopCenter/Window/BG/ImageBest");
			if(imgNormal != null && imgBest != null)
			{
				if(isHiscore)
				{
					imgNormal.gameObject.SetActive(false);
					imgBest.gameObject.SetActive(true);
				}
				else
				{
					imgNormal.gameObject.SetActive(true);
					imgBest.gameObject.SetActive(false);
				}
			}

			var objLabel = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG/Text/Label0");
			if(objLabel != null)
			{
				var lbl = objLabel.GetComponent<UILabel>();
				if(lbl != null)
				{
					// Text comes from the UI message array for Panel_Game, two lines joined by a
					// newline; the built-in lines are used only when that array is null.
					var msg = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Game");
					if(msg != null)
					{
						if(isHiscore)
						{
							lbl.text = msg.GetString("ResultBestRecord", "info00") + "\n" + msg.GetString("ResultBestRecord", "info01");
						}
						else
						{
							lbl.text = msg.GetString("NormalResult", "info00") + "\n" + msg.GetString("NormalResult", "info01");
						}
					}
					else
					{
						if(isHiscore)
							lbl.text = "自己ベスト更新！\nおめでとう！";
						else
							lbl.text = "ハイスコアを目指して\nがんばろう！";
					}

				}
			}
		}
	}

	/// <summary>
	/// オープン開始.
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		var isHiscore = Common.Instance.valueList.GetFieldBool("isHiScore");
		// The jingle marks a new best, otherwise the plain result sound plays as opening starts.
		if(isHiscore)
		{
			AudioController.Play("jingle02");
		}
		else
		{
			AudioController.Play("se05");
		}
	}

	/// <summary>
	/// オープン中.
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Moves to main once the state's elapsed time reaches IN_ANM_TIME.
		float rate = state.time / IN_ANM_TIME;
		if(rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("main");
		}
	}

	/// <summary>
	/// オープン終了.
	/// </summary>
	protected override void StateOpen_End(sysStateMachine state)
	{
		// オープン終わり.
		m_OpenEnd = true;
		// The panel is made active at the end of opening and hidden again at the end of closing.
		if(m_ObjPanel != (GameObject)null && m_ObjPanel.activeSelf == false)
			m_ObjPanel.SetActive(true);
	}

	/// <summary>
	/// クローズ開始.
	/// </summary>
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// クローズ中.
	/// </summary>
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Moves to idle once the state's elapsed time reaches OUT_ANM_TIME.
		float rate = state.time / OUT_ANM_TIME;
		if(rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("idle");
		}
	}

	/// <summary>
	/// クローズ終了.
	/// </summary>
	protected override void StateClose_End(sysStateMachine state)
	{
		// 終了終わり.
		m_CloseEnd = true;
		if(m_ObjPanel != (GameObject)null && m_ObjPanel.activeSelf == true)
			m_ObjPanel.SetActive(false);
	}

	/// <summary>
	/// メイン開始.
	/// </summary>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		this.OnInputEnable();
	}

	/// <summary>
	/// メイン中.
	/// </summary>
	protected override void StateMain_Main(sysStateMachine state)
	{
		//Android戻るボタン.
		CheckAndroidBackKey();
	}

	/// <summary>
	/// メイン終了.
	/// </summary>
	protected override void StateMain_End(sysStateMachine state)
	{
		this.OnInputDisable();
	}

	//Android戻るボタン
	private void CheckAndroidBackKey()
	{
		//通信が終わるまでは処理しない
		if(appNetwork.instance != null && appNetwork.instance.IsConnecting)
			return;

		//Facebookに繋ぎに行ってる場合は入力受付しない
		if(sysMonoSingleton<FaceBookData>.instance != null && sysMonoSingleton<FaceBookData>.instance.IsBusy)
			return;

		//Androidの戻るボタンが押された
		if(Input.GetKeyDown(KeyCode.Escape))
			OnClickAndroidBackKey();
	}
	
	//Android戻るボタン
	private void OnClickAndroidBackKey()
	{
		// CheckAndroidBackKey ignores the key while a network request or the Facebook connection
		// is busy; otherwise it acts like the Ok button, and null is passed because OnTouchNext
		// never reads the message.
		OnTouchNext(null);
	}
}
