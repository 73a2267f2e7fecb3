/*
 * Shows a parental consent panel that must be accepted before a shop purchase starts. The loading
 * state instantiates the panel prefab and binds its three buttons to touch events. The Next button
 * moves the state machine into "apiPlayerConsent", which sends the consent request. On success the
 * view pops itself and pushes the purchase view with the same product data; on error it returns to
 * "main" and stays open. The home UI buttons are disabled while the view is active and re-enabled
 * when it becomes inactive.
 */
using System;

public class appShopParentConsentView : sysViewBase
{
	/// <summary>
	/// Each value indexes a handler registered in Initialize, and MAX equals the three handlers set
	/// up there.
	/// </summary>
	private enum TouchEvent
	{
		RETURN,
		NEXT,
		RULE,
		MAX
	}

	private UnityEngine.GameObject m_ObjPanel;

	/// <summary>
	/// Kept only so it can be passed on to appShopPurchaseView once consent succeeds.
	/// </summary>
	private appShopMainView.ProductData m_ProductData;

	public appShopParentConsentView(string id, appShopMainView.ProductData data) : base(id)
	{
		this.m_ProductData = data;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Only a begin method is registered, so the consent request is sent once when the state is
		// entered and nothing runs per frame.
		this.state.AddState("apiPlayerConsent", new sysStateMachine.StateMethod(this.StateAPIPlayerConsent_Begin), null, null);
		// The capacity of 3 matches the RETURN, NEXT and RULE handlers set below.
		this.touchEvent.Initialize(3);
		this.touchEvent.SetProcess(0, appShopParentConsentView.TouchEvent.RETURN, new sysEventController.EventProcess(this.OnTouchReturn));
		this.touchEvent.SetProcess(0, appShopParentConsentView.TouchEvent.NEXT, new sysEventController.EventProcess(this.OnTouchNext));
		this.touchEvent.SetProcess(0, appShopParentConsentView.TouchEvent.RULE, new sysEventController.EventProcess(this.OnTouchRule));
	}

	public override void Release()
	{
		if (this.m_ObjPanel != null)
		{
			UnityEngine.Object.Destroy(this.m_ObjPanel);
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

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if (HomeManager.Instance != null)
		{
			// All four home buttons stay off while this dialog is active, and OnActiveDisable
			// turns them back on.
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

	protected bool OnTouchNext(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		// The network call is not made here; it is sent from StateAPIPlayerConsent_Begin once the
		// state machine enters the requested state.
		this.m_State.RequestState("apiPlayerConsent");
		return false;
	}

	protected bool OnTouchRule(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		// The terms page is pushed on top, so this view stays underneath on the stack and is shown
		// again when the web view is popped.
		this.viewController.Push("webview", new appSystemFAQView("webview", Consts.URL_TERMS));
		return false;
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The "shopParent" key is used again in StateLoad_End to fetch the loaded asset.
		this.loader.RequestResource("shopParent", "Prefabs/UI/Panel_ParentalConsent.prefab", typeof(UnityEngine.GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo requestInfo = this.loader.GetRequestInfo("shopParent");
		if (requestInfo != null)
		{
			UnityEngine.Object asset = requestInfo.asset;
			if (asset != null)
			{
				this.m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if (this.m_ObjPanel != null)
				{
					// The scale is saved and restored around AddMainAnchor, so attaching the panel
					// keeps its prefab scale.
					UnityEngine.Vector3 localScale = this.m_ObjPanel.transform.localScale;
					this.AddMainAnchor(this.m_ObjPanel);
					this.m_ObjPanel.transform.localScale = localScale;
				}
				this.loader.RemoveRequestInfo(requestInfo);
			}
		}
		// Buttons are bound only if the panel was created and each path exists in it. The message
		// names match the TouchEvent members registered in Initialize.
		if (this.m_ObjPanel != null)
		{
			string path = string.Empty;
			UnityEngine.GameObject gameObject = null;
			path = "Anchor_TopCenter/AgeVerif/Button_NO";
			gameObject = this.FindObject(this.m_ObjPanel, path);
			if (gameObject != null)
			{
				this.SetViewButtonMessage(this.m_ObjPanel, "RETURN", path);
			}
			path = "Anchor_TopCenter/AgeVerif/Button_OK";
			gameObject = this.FindObject(this.m_ObjPanel, path);
			if (gameObject != null)
			{
				this.SetViewButtonMessage(this.m_ObjPanel, "NEXT", path);
			}
			path = "Anchor_TopCenter/AgeVerif/Button_rule";
			gameObject = this.FindObject(this.m_ObjPanel, path);
			if (gameObject != null)
			{
				this.SetViewButtonMessage(this.m_ObjPanel, "RULE", path);
			}
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// For example, when state.time reaches IN_ANM_TIME the ratio is 1 and the view moves to
		// "main".
		float num = state.time / sysViewBase.IN_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		this.m_OpenEnd = true;
		if (this.m_ObjPanel != null && !this.m_ObjPanel.activeSelf)
		{
			this.m_ObjPanel.SetActive(true);
		}
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// The same timing rule as the open state, measured against OUT_ANM_TIME, and it ends in
		// "idle".
		float num = state.time / sysViewBase.OUT_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		if (this.m_ObjPanel != null && this.m_ObjPanel.activeSelf)
		{
			this.m_ObjPanel.SetActive(false);
		}
		this.m_CloseEnd = true;
	}

	private void StateAPIPlayerConsent_Begin(sysStateMachine state)
	{
		appNetElm_PlayerConsent consentApi = new appNetElm_PlayerConsent();
		// On failure the view goes back to "main" and stays open, so the user can press Next
		// again.
		consentApi.OnError = delegate(appNetworkElement elm)
		{
			state.RequestState("main");
		};
		consentApi.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_PlayerConsent.Response response = elm.GetResponse<appNetElm_PlayerConsent.Response>();
			if (response != null)
			{
			}
			// The state is reset first, then this view is popped and the purchase view is pushed
			// in its place.
			state.RequestState("main");
			this.viewController.Pop();
			this.viewController.Push("shopPurchase", new appShopPurchaseView("shopPurchase", this.m_ProductData));
		};
		appNetwork.instance.RequestAdd(consentApi);
	}
}
