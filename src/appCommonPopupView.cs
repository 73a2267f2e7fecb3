/*
 * Shows a modal popup with a message and one or two buttons, configured by an InitParam.
 * Initialize registers the two button handlers, and the load state instantiates the popup prefab
 * under the main anchor. Panel_Initialize then fills in the message and picks the one-button or
 * two-button layout, depending on whether Text2 is null. Pressing a button records which one was
 * pressed, pops the view and then runs that button's callback. Release destroys the panel and runs
 * Callback3 only when no button press was recorded; the home UI buttons stay off while the popup
 * is active.
 */
using UnityEngine;

public class appCommonPopupView : sysViewBase {
	public delegate void Callback();

	/// <summary>
	/// Which input closed the popup; BACKKEY also covers any close that went through neither button
	/// handler.
	/// </summary>
	public enum TouchedButton
	{
		BUTTON1,
		BUTTON2,
		BACKKEY
	};

	/// <summary>
	/// Touch event ids; MAX is the count, matching the 2 passed to touchEvent.Initialize.
	/// </summary>
	private enum TouchEvent
	{
		BUTTON1,
		BUTTON2,
		MAX
	};

	/// <summary>
	/// Message text, button labels and callbacks for the popup; the values are fixed at
	/// construction and read-only afterwards.
	/// </summary>
	public class InitParam
	{
		private string m_Text;

		private string m_Text1;

		private Callback m_Callback1;

		private string m_Text2;

		private Callback m_Callback2;

		/// <summary>
		/// Runs from Release when the popup closes without either button handler having run.
		/// </summary>
		private Callback m_Callback3;

		public string Text
		{
			get
			{
				return m_Text;
			}
		}

		public string Text1
		{
			get
			{
				return m_Text1;
			}
		}

		public Callback Callback1
		{
			get
			{
				return m_Callback1;
			}
		}

		public string Text2
		{
			get
			{
				return m_Text2;
			}
		}

		public Callback Callback2
		{
			get
			{
				return m_Callback2;
			}
		}

		public Callback Callback3
		{
			get
			{
				return m_Callback3;
			}
		}

		/// <summary>
		/// Empty message with a single "Next" button, since Text2 stays null.
		/// </summary>
		public InitParam()
		{
			m_Text = string.Empty;
			m_Text1 = "Next";
		}

		public InitParam(string text)
		{
			m_Text = text;
			m_Text1 = "Next";
		}

		public InitParam(string text, string text1)
		{
			m_Text = text;
			m_Text1 = text1;
		}

		public InitParam(string text, string text1, Callback callback1)
		{
			m_Text = text;
			m_Text1 = text1;
			m_Callback1 = callback1;
		}

		/// <summary>
		/// Two-button popup with no callbacks: the non-null text2 alone selects the double layout.
		/// </summary>
		public InitParam(string text, string text1, string text2)
		{
			m_Text = text;
			m_Text1 = text1;
			m_Text2 = text2;
		}

		public InitParam(string text, string text1, Callback callback1, string text2, Callback callback2)
		{
			m_Text = text;
			m_Text1 = text1;
			m_Callback1 = callback1;
			m_Text2 = text2;
			m_Callback2 = callback2;
		}

		public InitParam(string text, string text1, Callback callback1, string text2, Callback callback2, Callback callback3)
		{
			m_Text = text;
			m_Text1 = text1;
			m_Callback1 = callback1;
			m_Text2 = text2;
			m_Callback2 = callback2;
			m_Callback3 = callback3;
		}
	}

	private GameObject m_ObjPanel;

	private InitParam m_InitParam;

	/// <summary>
	/// Stays BACKKEY until a button handler overwrites it; Release reads it to decide whether to
	/// run Callback3.
	/// </summary>
	private TouchedButton m_TouchedButton = TouchedButton.BACKKEY;

	public appCommonPopupView(string id)
		: base(id)
	{
		// The default parameters give an empty message and one "Next" button, so Panel_Initialize
		// has an InitParam to read.
		m_InitParam = new InitParam();
	}

	public appCommonPopupView(string id, InitParam param)
		: base(id)
	{
		// A null param is tolerated: Panel_Initialize then leaves the prefab's texts and buttons
		// as they are, and no callbacks run.
		m_InitParam = param;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Slot 0 holds both button processes; the strings "BUTTON1" and "BUTTON2" given to
		// SetViewButtonMessage in Panel_Initialize match these TouchEvent member names.
		touchEvent.Initialize(2);
		touchEvent.SetProcess(0, TouchEvent.BUTTON1, OnTouchButton1);
		touchEvent.SetProcess(0, TouchEvent.BUTTON2, OnTouchButton2);
	}

	public override void Release()
	{
		if (m_ObjPanel != null)
		{
			Object.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}
		// A button press sets m_TouchedButton first, so Callback3 fires only on closes that
		// skipped both handlers, and never together with Callback1 or Callback2.
		if (m_TouchedButton == TouchedButton.BACKKEY && m_InitParam != null && m_InitParam.Callback3 != null)
		{
			m_InitParam.Callback3();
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

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if (HomeManager.Instance != null)
		{
			// All four home UI buttons are disabled while the popup is the active view;
			// OnActiveDisable re-enables all four.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
	}

	protected bool OnTouchButton1(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		// Recorded before Pop and the callback, so that Release sees a button press and skips
		// Callback3.
		m_TouchedButton = TouchedButton.BUTTON1;
		viewController.Pop();
		if (m_InitParam != null && m_InitParam.Callback1 != null)
		{
			m_InitParam.Callback1();
		}
		return false;
	}

	protected bool OnTouchButton2(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		m_TouchedButton = TouchedButton.BUTTON2;
		viewController.Pop();
		if (m_InitParam != null && m_InitParam.Callback2 != null)
		{
			m_InitParam.Callback2();
		}
		return false;
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The prefab is requested under the key "popup", which StateLoad_End uses to fetch the
		// loaded asset.
		loader.RequestResource("popup", "Prefabs/UI/Panel_PopUpWindow.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo requestInfo = loader.GetRequestInfo("popup");
		if (requestInfo != null)
		{
			Object asset = requestInfo.asset;
			if (asset != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if (m_ObjPanel != null)
				{
					// The instance's scale is saved before reparenting and restored afterwards, so
					// it keeps the prefab's own scale under the MainAnchor parent.
					Vector3 localScale = m_ObjPanel.transform.localScale;
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.localScale = localScale;
					// Runs only when instantiation succeeded; otherwise the panel keeps no texts
					// and no button wiring.
					Panel_Initialize();
				}
				// The request entry is removed only when an asset came back.
				loader.RemoveRequestInfo(requestInfo);
			}
		}
	}

	/// <summary>
	/// Fills the popup from m_InitParam: it sets the message label, with null becoming empty, then
	/// shows one button group. A null Text2 selects ButtonOne, whose btn_YES gets Text1 and
	/// BUTTON1. Otherwise ButtonDouble is shown, with btn_YES getting Text1 and BUTTON1 and btn_NO
	/// getting Text2 and BUTTON2. ButtonTriple is hidden in both cases, and missing child objects
	/// are skipped one by one.
	/// </summary>
	private void Panel_Initialize()
	{
		if (m_ObjPanel != null && m_InitParam != null)
		{
			string path = string.Empty;
			GameObject gameObject = null;
			path = "Anchor_Center/window/Label/LabelINFO";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null)
			{
				UILabel component = gameObject.GetComponent<UILabel>();
				if (component != null)
				{
					string text = string.Empty;
					if (m_InitParam.Text != null)
					{
						text = m_InitParam.Text;
					}
					component.text = text;
				}
			}
			// Example: new InitParam("Quit?", "Yes", "No") has Text2 "No" and takes the two-button
			// path below; new InitParam("Saved") leaves Text2 null and gets one "Next" button.
			if (m_InitParam.Text2 == null)
			{
				path = "Anchor_Center/window/ButtonOne";
				gameObject = this.FindObject(m_ObjPanel, path);
				if (gameObject != null && !gameObject.activeSelf)
				{
					gameObject.SetActive(true);
				}
				path = "Anchor_Center/window/ButtonOne/btn_YES";
				gameObject = this.FindObject(m_ObjPanel, path);
				if (gameObject != null)
				{
					this.SetViewButtonMessage(m_ObjPanel, "BUTTON1", path);
				}
				path = "Anchor_Center/window/ButtonOne/btn_YES/label";
				gameObject = this.FindObject(m_ObjPanel, path);
				if (gameObject != null)
				{
					UILabel component2 = gameObject.GetComponent<UILabel>();
					if (component2 != null)
					{
						string text2 = m_InitParam.Text1;
						if (m_InitParam.Text1 != null)
						{
							text2 = m_InitParam.Text1;
						}
						component2.text = text2;
					}
				}
				path = "Anchor_Center/window/ButtonDouble";
				gameObject = this.FindObject(m_ObjPanel, path);
				if (gameObject != null && gameObject.activeSelf)
				{
					gameObject.SetActive(false);
				}
				path = "Anchor_Center/window/ButtonTriple";
				gameObject = this.FindObject(m_ObjPanel, path);
				if (gameObject != null && gameObject.activeSelf)
				{
					gameObject.SetActive(false);
				}
				// Returns so that the two-button setup below runs only when Text2 is set.
				return;
			}
			path = "Anchor_Center/window/ButtonOne";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null && gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
			path = "Anchor_Center/window/ButtonTriple";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null && gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
			path = "Anchor_Center/window/ButtonDouble";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null && !gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
			path = "Anchor_Center/window/ButtonDouble/btn_YES";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null)
			{
				this.SetViewButtonMessage(m_ObjPanel, "BUTTON1", path);
			}
			path = "Anchor_Center/window/ButtonDouble/btn_YES/label";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null)
			{
				UILabel component3 = gameObject.GetComponent<UILabel>();
				if (component3 != null)
				{
					string text3 = m_InitParam.Text1;
					if (m_InitParam.Text1 != null)
					{
						text3 = m_InitParam.Text1;
					}
					component3.text = text3;
				}
			}
			path = "Anchor_Center/window/ButtonDouble/btn_NO";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null)
			{
				this.SetViewButtonMessage(m_ObjPanel, "BUTTON2", path);
			}
			path = "Anchor_Center/window/ButtonDouble/btn_NO/label";
			gameObject = this.FindObject(m_ObjPanel, path);
			if (gameObject != null)
			{
				UILabel component4 = gameObject.GetComponent<UILabel>();
				if (component4 != null)
				{
					string text4 = m_InitParam.Text2;
					if (m_InitParam.Text2 == null)
					{
						text4 = m_InitParam.Text2;
					}
					component4.text = text4;
				}
			}
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if (!(m_ObjPanel != null))
		{
			return;
		}
		m_ObjPanel.SetActive(true);
		// Only tweens in group 100 are rewound and played forward, each time the open state
		// begins.
		UITweener[] componentsInChildren = m_ObjPanel.GetComponentsInChildren<UITweener>();
		if (componentsInChildren != null)
		{
			UITweener[] array = componentsInChildren;
			foreach (UITweener uITweener in array)
			{
				if (uITweener.tweenGroup == 100)
				{
					uITweener.ResetToBeginning();
					uITweener.PlayForward();
				}
			}
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Ratio of time spent in the open state to IN_ANM_TIME; once it reaches 1 the machine
		// moves to "main". For example, at half of IN_ANM_TIME the ratio is 0.5 and the state
		// stays.
		float num = state.time / IN_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		// Marks the opening as finished for the base view.
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Same timing as opening but with OUT_ANM_TIME; at the full duration the machine moves to
		// "idle".
		float num = state.time / OUT_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		// The panel is only hidden here; Release is what destroys it.
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}
}
