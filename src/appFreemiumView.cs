/*
 * Shows a one-button notice window, then hands the player on to the rule screen when the button is
 * tapped. While loading, it instantiates the window prefab under the main anchor and fills in its
 * text. It sets the OK button's message and label, hides the title and fills the body from
 * localized text. Opening fades the panel's alpha in with a sine ease, and closing fades it out.
 * The OK handler plays a sound and replaces this view with appRuleView through ClosePush.
 */
using UnityEngine;

public class appFreemiumView : sysViewBase
{
	/// <summary>
	/// Member values index the touch table, and MAX sets its size in Initialize.
	/// </summary>
	private enum TouchEvent
	{
		RETURN = 0,
		MAX,
	}

    private GameObject m_ObjPanel  = null;
	private string m_Title = string.Empty;

	public appFreemiumView(string id) : base(id)
	{
	}
	public appFreemiumView(string id, string title) : base(id)
	{
		this.m_Title = title;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// イベント初期設定.
		this.touchEvent.Initialize((int)TouchEvent.MAX);
		// The OK button is given the message name "RETURN" in StateLoad_End, which matches this
		// member's name.
		this.touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.RETURN, this.OnTouchReturn);
	}

	// このビューが開放される時呼ばれます.
	public override void Release()
    {
		// パネルを破棄.
		if (this.m_ObjPanel != null)
        {
			// Destroys the panel instance this view created, and nulls the field so a second
			// Release skips it.
			GameObject.Destroy( this.m_ObjPanel );
			this.m_ObjPanel = null;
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

	// ビューが追加され、表示時に呼ばれます。.
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
	}

	// ビューが無効になったときに呼ばれます。.
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}

	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		AudioController.Play(GameDefines.SE_OK);
		
		// S230 ルール・プライバシー確認に飛ぶ
		this.viewController.ClosePush("rule", new appRuleView("rule"));

		return false;
	}

	// ステート変更時の処理.
	protected override void StateChange(sysStateMachine state)
	{
	}

	// ロード処理:開始.
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// リソースをロード開始.
		
		loader.RequestResource("freemiumWindow", "Prefabs/UI/Panel_LawWindow.prefab", typeof(GameObject));
	}

	// ロード処理:終了.
	protected override void StateLoad_End(sysStateMachine state)
	{
		// 不要になったので、リクエスト情報だけ破棄.
		
		sysLoader.RequestInfo reqInfo = this.loader.GetRequestInfo("freemiumWindow");
		if (reqInfo != null)
		{
			var asset = reqInfo.asset;
			if (asset != null)
			{
				// インスタンス生成.
				this.m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				
				if (this.m_ObjPanel != null)
				{
					// Captured before AddMainAnchor so it can be written back after reparenting.
					Vector3 scale = this.m_ObjPanel.transform.localScale;
					
					// メインのアンカーに、結合.
					this.AddMainAnchor(this.m_ObjPanel);
					
					// 表層情報が失われてしまうから、スケールだけ最初のを適用する.
					this.m_ObjPanel.transform.localScale = scale;
				}
				
				// Request info is removed only when an asset came back. A null asset leaves the
				// request entry in place.
				this.loader.RemoveRequestInfo(reqInfo);
			}
		}

		if (this.m_ObjPanel != null)
		{
			string path = string.Empty;

			// OKボタンラベルの作成
			{
				GameObject obj = null;

				// The label path below extends this button path with "/Label".
				path = "Anchor_TopCenter/Window/BG/Button/Ok"; 
				obj = this.FindObject(this.m_ObjPanel, path);
				if (obj != null)
				{
					// ボタンメッセージの適応.
					this.SetViewButtonMessage(this.m_ObjPanel, "RETURN", path);

					// ラベルのテキストメッセージ.
					string text = this.GetUIMessageFromLocalParam("System", "base", "ok");
					path = "Anchor_TopCenter/Window/BG/Button/Ok/Label"; 
					this.FindAndSetMessageToLabel(this.m_ObjPanel, path, text);
				}
			}

			// タイトルの非表示
			{
				GameObject obj = null;

				path = "Anchor_TopCenter/Window/BG/Title"; 
				obj = this.FindObject(this.m_ObjPanel, path);
				if (obj != null)
				{
					obj.SetActive(false);
				}
			}

			// 本文の表示
			{
				GameObject obj = null;

				path = "Anchor_TopCenter/Window/BG/Text/ScrollView/info";
				obj = this.FindObject(this.m_ObjPanel, path);
				if (obj != null)
				{
					string text = this.GetUIMessageFromLocalParam("Panel_Rule", "Label", "info02");
					
					UILabel label = obj.GetComponent<UILabel>();
					if(label != null)
					{
						// Null or empty text clears the label instead of leaving the prefab's
						// placeholder text.
						if(!string.IsNullOrEmpty(text))
						{
							label.text = text;
						}
						else
						{
							label.text = string.Empty;
						}
					}
				}
			}

		}
	}

	// オープン： 開始.
	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	// オープン： メイン
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// アニメーション終了でメインへ移行.
		float rate = state.time / IN_ANM_TIME;
		// rate is elapsed time as a share of IN_ANM_TIME. It is clamped to 1 on the frame that
		// requests "main".
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("main");
		}
		// 修正(アセットがかけているため)
		rate = Mathf.Sin(rate * 90.0f * Mathf.Deg2Rad);
		// Example: rate 0.5 gives sin(45°) ≈ 0.707, so the fade rises quickly and slows near full
		// opacity at rate 1.
		this.m_ObjPanel.GetComponent<UIPanel>().alpha = rate;
	}

	// オープン： 終了.
	protected override void StateOpen_End(sysStateMachine state)
	{
		// 終了.
		m_OpenEnd = true;

		if(m_ObjPanel != null)
		{
			// Makes sure the panel is shown once opening completes.
			if(m_ObjPanel.activeSelf == false)
			{
				m_ObjPanel.SetActive(true);
			}
		}
	}

	// クローズ： 開始.
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	// クローズ： メイン
	protected override void StateClose_Main(sysStateMachine state)
	{
		// アニメーション終了でメインへ移行.
		float rate = state.time / OUT_ANM_TIME;
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("idle");
		}
		// 修正(アセットがかけているため)
		rate = Mathf.Sin(rate * 90.0f * Mathf.Deg2Rad);
		// Mirrors the open fade. At rate 0.5, alpha is 1 − 0.707 ≈ 0.293, and at rate 1 it reaches
		// 0.
		this.m_ObjPanel.GetComponent<UIPanel>().alpha = 1.0f - rate;
	}

	// クローズ： 終了.
	protected override void StateClose_End(sysStateMachine state)
	{
		// 終了.
		m_CloseEnd = true;

		if(m_ObjPanel != null)
		{
			if(m_ObjPanel.activeSelf == true)
			{
				// Deactivates the panel after the fade-out so it stays hidden while this view is
				// idle.
				m_ObjPanel.SetActive(false);
			}
		}
	}
}
