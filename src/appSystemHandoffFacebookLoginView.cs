/*
 * Asks in a yes/no popup whether to log in with Facebook before a data transfer. No plays the
 * cancel sound and pops the view. Yes hides the panel, sets m_PopedFlg, and close-pushes a
 * Facebook login view; its flag argument depends on this view's ToString value. During the main
 * state, each frame checks the Facebook SDK. Once logged in, the view pops itself and pushes the
 * transfer confirmation view. Otherwise, after Yes has been pressed, it simply pops.
 */
using UnityEngine;

public class appSystemHandoffFacebookLoginView : appViewBase
{
	private enum TouchEvent
	{
		NO,
		YES,
		MAX,
	};

	/// <summary>
	/// The shared popup prefab, instantiated in StateLoad_End and destroyed in Release.
	/// </summary>
	GameObject m_ObjPanel;

	/// <summary>
	/// Set only by OnTouchYes, so StateMain_Main pops this view without a login only after Yes was
	/// pressed.
	/// </summary>
	bool m_PopedFlg = false;

	public appSystemHandoffFacebookLoginView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// The NO and YES handlers correspond to the "NO" and "YES" button messages set in
		// Panel_Initialize.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)sysEventController.State.MAIN, (object)TouchEvent.NO, OnTouchNo);
		touchEvent.SetProcess((int)sysEventController.State.MAIN, (object)TouchEvent.YES, OnTouchYes);
	}

	public override void Release()
	{
		if (m_ObjPanel != null)
		{
			UnityEngine.Object.Destroy(m_ObjPanel);
			m_ObjPanel = null;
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

	bool OnTouchNo(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_CANCEL);
		viewController.Pop();
		return false;
	}

	bool OnTouchYes(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_PopedFlg = true;
		m_ObjPanel.SetActive(false);
		// When ToString() returns "handoffConf", false is passed as the login view's second
		// argument; any other value passes true.
		if(ToString() == "handoffConf")
		{
			viewController.ClosePush("facebook", new appFacebookLogInView("facebook", false));
		}
		else	// "handoffEdit"
		{
			viewController.ClosePush("facebook", new appFacebookLogInView("facebook", true));
		}
		return false;
	}

	//-------------------------------------

	protected override void StateChange(sysStateMachine state)
	{
	}

	//-----------------------------------------------

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		loader.RequestResource("facebook_popup", "Prefabs/UI/Panel_PopUpWindow.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("facebook_popup");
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
					Panel_Initialize();
				}

				loader.RemoveRequestInfo(reqInfo);
			}
		}
	}

	private void Panel_Initialize()
	{
		this.SetViewButtonMessage(m_ObjPanel, "YES", "Anchor_Center/window/ButtonDouble/btn_YES");
		this.SetViewButtonMessage(m_ObjPanel, "NO", "Anchor_Center/window/ButtonDouble/btn_NO");

		// The shared popup prefab has one-, two- and three-button rows; only the two-button row is
		// left active here.
		GameObject obj = this.FindObject(m_ObjPanel, "Anchor_Center/window/ButtonOne");
		if (obj != null)
		{
			obj.SetActive(false);
		}

		obj = this.FindObject(m_ObjPanel, "Anchor_Center/window/ButtonTriple");
		if (obj != null)
		{
			obj.SetActive(false);
		}

		string mes = this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info00");
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/window/Label/LabelINFO", mes);

		string yes = this.GetUIMessageFromLocalParam("System", "base", "yes");
		string no = this.GetUIMessageFromLocalParam("System", "base", "no");

		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/window/ButtonDouble/btn_YES/label", yes);
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/window/ButtonDouble/btn_NO/label", no);
	}

	//-----------------------------------------------

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		state.RequestState("main");
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}
	//-----------------------------------------------

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
	}

	//-----------------------------------------------

	protected override void StateMain_Begin(sysStateMachine state)
	{
		OnInputEnable();
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
		// Checked on every main frame, so a login finished while this view is in main is acted on
		// without another button press.
		bool logIn = FB.IsLoggedIn;

		if (logIn)
		{
			m_ObjPanel.SetActive(false);
			viewController.Pop();	// FB獲得用をPop

			// 確認画面をPush
			viewController.Push("handoffConfView", new appSystemHandoffConfirmView("handoffConfView"));
		}
		else if(m_PopedFlg == true)
		{
			// Reached when Yes was pressed but FB still reports no login.
			viewController.Pop();
		}
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();
	}
}
