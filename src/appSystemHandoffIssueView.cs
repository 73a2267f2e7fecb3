/*
 * Confirms with an OK/back popup and then executes the data transfer for the current Facebook user
 * id. Back plays the cancel sound and pops the view. OK moves the state machine to "Send", whose
 * Begin step posts the transfer request. On success the Title scene is loaded asynchronously; on
 * failure the view requests main and pops.
 */
using UnityEngine;

public class appSystemHandoffIssueView : appViewBase
{
	private enum TouchEvent
	{
		NO,
		YES,
		MAX,
	};

	/// <summary>
	/// Instantiated from the shared popup prefab in StateLoad_End; null if loading failed.
	/// </summary>
	GameObject m_ObjPanel;	// GameObject Of UI

	public appSystemHandoffIssueView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// State追加
		state.AddState("Send", StateSend_Begin);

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
	
	/** 
		 * @brief	更新
		 */
	public override void Update()
	{
		base.Update();
	}

	/**
	 * @brief	バックグラウンド更新
	 */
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
		// The request itself goes out in StateSend_Begin; this handler only changes state.
		state.RequestState("Send");

		return false;
	}

	//-------------------------------------

	protected override void StateChange(sysStateMachine state)
	{
	}

	//-----------------------------------------------

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		loader.RequestResource("transitIssue", "Prefabs/UI/Panel_PopUpWindow.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("transitIssue");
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

		// Delete btn
		GameObject obj = this.FindObject(m_ObjPanel, "Anchor_Center/window/ButtonOne");
		if (obj != null)
		{
			obj.SetActive(false);
		}

		// The YES button is labelled "ok" and NO is labelled "back", so YES is the confirm path
		// that leads to Send.
		string mes = this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info03");
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/window/Label/LabelINFO", mes);

		string ok = this.GetUIMessageFromLocalParam("System", "base", "ok");
		string back = this.GetUIMessageFromLocalParam("System", "base", "back");

		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/window/ButtonDouble/btn_YES/label", ok);
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_Center/window/ButtonDouble/btn_NO/label", back);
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

	void StateSend_Begin(sysStateMachine state)
	{
		// Same request type and id as the confirm view's Handoff state, but success here reloads
		// Title instead of refreshing player data.
		appNetElm_TransferExecute api = new appNetElm_TransferExecute(FaceBookData.instance.GetUserData().id);

		api.OnError = (appNetworkElement elm) =>
			{
				// Main is requested before Pop so the state machine leaves Send.
				state.RequestState("main");
				viewController.Pop();
			};

		api.OnSuccess = (appNetworkElement elm) =>
			{
				ManagerBase.current.LoadLevelAsync("Title");
			};

		appNetwork.instance.RequestAdd(api);
	}

	//-----------------------------------------------

	protected override void StateMain_Begin(sysStateMachine state)
	{
		OnInputEnable();
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();
	}
}
