/*
 * Shows the rule screen, with a continue button and two underlined links for the terms and the
 * privacy policy. Loading instantiates Panel_Rule under the object tagged MainAnchor and resets
 * its scale. Panel_Initialize then wires the three buttons, fits each underline to its label's
 * printed width and hides the panel. Opening reactivates the panel and replays its group-100
 * tweeners, and closing deactivates it again. The continue button replaces this view with the
 * title view, while each link pushes a web view with its URL on top of this one.
 */
using UnityEngine;

public class appRuleView : sysViewBase
{
	/// <summary>
	/// NEXT, TOS and PRIVACY match the button message names set in Panel_Initialize, and MAX sizes
	/// the touch table.
	/// </summary>
	private enum TouchEvent
	{
		NEXT = 0,
		TOS,
		PRIVACY,
		MAX,
	}

	/// <summary>
	/// Panel instance this view owns. Release destroys it.
	/// </summary>
	private GameObject m_ObjPanel = null;

	public appRuleView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// イベント初期設定.
		this.touchEvent.Initialize((int)TouchEvent.MAX);
		this.touchEvent.SetProcess((int)TouchEvent.NEXT, TouchEvent.NEXT, this.OnTouchNEXT);
		this.touchEvent.SetProcess((int)TouchEvent.NEXT, TouchEvent.TOS, this.OnTouchTOS);
		this.touchEvent.SetProcess((int)TouchEvent.NEXT, TouchEvent.PRIVACY, this.OnTouchPRIVACY);
	}

	// このビューが開放される時呼ばれます.
	public override void Release()
	{
		// パネルを破棄.
		if (this.m_ObjPanel != null)
		{
			GameObject.Destroy( this.m_ObjPanel );
			this.m_ObjPanel = null;
		}

		base.Release();
	}

	// フレーム更新.
	public override void Update()
	{
		// 基底クラスを呼ぶ.
		base.Update();
	}

	// 背景など更新.
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	// 次へ
	private bool OnTouchNEXT(sysEventController.Message msg)
	{
		// ClosePush replaces this view with the title view.
		AudioController.Play(GameDefines.SE_OK);

		// S220 タイトルに飛ぶ
		this.viewController.ClosePush("title",new appTitleMainView("title"));

		return false;
	}

	// 利用規約
	private bool OnTouchTOS(sysEventController.Message msg)
	{
		// Push, unlike the ClosePush in OnTouchNEXT, keeps this view beneath the web view.
		AudioController.Play(GameDefines.SE_OK);
		
		// 利用規約URLを飛ぶ.
		this.viewController.Push("webview",new appSystemFAQView("webview",Consts.URL_TERMS));

		return false;
	}

	// プライバシーポリシー
	private bool OnTouchPRIVACY(sysEventController.Message msg)
	{
		// Same as OnTouchTOS, but with the privacy policy URL.
		AudioController.Play(GameDefines.SE_OK);
		
		// プライバシーポリシーURLを飛ぶ.
		this.viewController.Push("webview",new appSystemFAQView("webview",Consts.URL_PRIVACY));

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

		loader.RequestResource("Rule", "Prefabs/UI/Panel_Rule.prefab", typeof(GameObject));
	}

	// ロード処理:終了.
	protected override void StateLoad_End(sysStateMachine state)
	{
		// 不要になったので、リクエスト情報だけ破棄.

		sysLoader.RequestInfo reqInfo = this.loader.GetRequestInfo("Rule");
		if (reqInfo != null)
		{
			var asset = reqInfo.asset;
			if (asset != null)
			{
				// インスタンス生成.
				this.m_ObjPanel = OP13Util.InstantiateUIObject(asset);

				// Everything after this, Panel_Initialize included, needs a live panel instance.
				if (this.m_ObjPanel != null)
				{
					// メインのアンカーに、結合.
					TransformExtension.SetParentWithTag(this.m_ObjPanel.transform, "MainAnchor");

					// スケールをリセットする.
					TransformExtension.ResetLocalScale(this.m_ObjPanel.transform);

					// The panel ends this call deactivated. StateOpen_Begin turns it back on.
					this.Panel_Initialize();
				}

				this.loader.RemoveRequestInfo(reqInfo);
			}
		}
	}

	// パネルの初期設定.
	private void Panel_Initialize()
	{
		// ボタンメッセージの適応.
		this.SetViewButtonMessage(this.m_ObjPanel, "NEXT", "Rule/window/Button_ok/ok");
		// The TOS and PRIVACY buttons share the Button_rule parent, and their paths differ only in
		// the last segment.
		this.SetViewButtonMessage(this.m_ObjPanel, "TOS", "Rule/window/Button_rule/rule");
		this.SetViewButtonMessage(this.m_ObjPanel, "PRIVACY", "Rule/window/Button_rule/privacy");

		// アンダーラインをサイズ合わせ
		this.SetLine();

		// そのまま非表示
		m_ObjPanel.SetActive(false);
	}
	
	// オープン： 開始.
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// UITweener以下を実行する.
		if (this.m_ObjPanel != null)
		{
			// Re-enabled here because Panel_Initialize hid it straight after creation.
			this.m_ObjPanel.SetActive(true);
			
			// アニメーションを適応.
			UITweener[] tweener = this.m_ObjPanel.GetComponentsInChildren<UITweener>();
			if (tweener != null)
			{
				foreach (UITweener twn in tweener)
				{
					// Only tweeners in group 100 are replayed on open. Tweeners in other groups
					// are left as they are.
					if (twn.tweenGroup != 100)
					{
						// ここでは読まない.
						continue;
					}
					
					// Resetting first makes each replay start from the tween's beginning, even if
					// it already ran.
					twn.ResetToBeginning();
					twn.PlayForward();
				}
			}
		}
	}
	
	// オープン： メイン
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// アニメーション終了でメインへ移行.
		float rate = state.time / IN_ANM_TIME;
		// Elapsed time over IN_ANM_TIME. Once it reaches 1, the state moves to "main".
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("main");
		}
		// 修正(アセットがかけているため)
		rate = Mathf.Sin(rate * 90.0f * Mathf.Deg2Rad);
	}
	
	// オープン： 終了.
	protected override void StateOpen_End(sysStateMachine state)
	{
		// 終了.
		m_OpenEnd = true;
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
	}
	
	// クローズ： 終了.
	protected override void StateClose_End(sysStateMachine state)
	{
		// パネルを非表示にしおく.
		if (this.m_ObjPanel != null)
		{
			// Hidden here so the next open starts from an inactive panel that StateOpen_Begin
			// re-enables.
			this.m_ObjPanel.SetActive(false);
		}

		// 終了.
		m_CloseEnd = true;
	}

	// 下線のサイズを設定する
	private void SetLine()
	{
		// ------利用規約-------

		// 下線UILabelのサイズ取得でプリントサイズが取れない。
		// 同一のUILabelから取得すると正常に動くため、ラベルを一度取得している

		// 利用規約のUILabel
		UILabel label = GetItemComponent<UILabel>(m_ObjPanel, "Rule/window/Button_rule/rule/Label");
		// 利用規約の下線のUISprite
		UISprite lineSprite = GetItemComponent<UISprite>(m_ObjPanel, "Rule/window/Button_rule/rule/line");

		// 利用規約に対応する下線のUISpriteのサイズを合わせる
		if(label != null && lineSprite != null)
		{
			// The printed width is truncated to whole pixels, so a label printed 183.6 wide gives
			// a 183-pixel underline.
			lineSprite.width = (int)label.printedSize.x;
		}


		// ------プライバシーポリシー-------

		// プライバシーポリシーのUILabel
		UILabel label_privacy = GetItemComponent<UILabel>(m_ObjPanel, "Rule/window/Button_rule/privacy/Label");
		
		// プライバシーポリシーに対応する下線のUISprite
		UISprite lineSprite_privacy = GetItemComponent<UISprite>(m_ObjPanel, "Rule/window/Button_rule/privacy/line");
		
		// プライバシーポリシーに対応する下線のUISpriteのサイズを合わせる
		if(label_privacy != null && lineSprite_privacy != null)
		{
			// Same sizing for the privacy link's underline.
			lineSprite_privacy.width = (int)label_privacy.printedSize.x;
		}
	}
	/// <summary>
	/// Looks up path relative to obj's transform and returns that child's T component. It returns
	/// null when the path does not resolve.
	/// </summary>
	private T GetItemComponent<T>(GameObject obj,string path) where T : Component
	{
		// obj must not be null, because its transform is read directly.
		Transform item = obj.transform.Find(path);
		if(item != null)
		{
			return item.GetComponent<T>();
		}
		return null;
	}
}
