/*
 * Shows a confirmation panel for buying the special item whose boost type is CREATERATE, and
 * routes its buttons. Initialize registers the touch handlers and picks that item. StateLoad_End
 * instantiates the panel prefab and fills its title and description from the item's name and
 * value. The open and close states show or hide the panel once the base view's animation time has
 * passed, and a purchase touch opens the shop view.
 */
using UnityEngine;

public class appWorkshopPurchaseView : sysViewBase
{
	private enum TouchEvent
	{
		RETURN,
		PURCHASE,
		TOKUSHOHO,
		MAX
	}

	/// <summary>
	/// Panel instance created in StateLoad_End; it stays null until then, and again after Release
	/// destroys it.
	/// </summary>
	private GameObject m_ObjPanel;
	/// <summary>
	/// Holds the CREATERATE special item found in Initialize. It stays null when no such item
	/// exists, and StateLoad_End then falls back to a fixed name and a value of 20.
	/// </summary>
	private appItemParam.ItemData m_SpItemData;

	public appWorkshopPurchaseView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// The three slots match the three handlers registered below; MAX only counts the members.
		touchEvent.Initialize(3);
		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.PURCHASE, OnTouchPurchase);
		touchEvent.SetProcess(0, TouchEvent.TOKUSHOHO, OnTouchTokushoho);
		// The loop has no break, so when several special items have CREATERATE, the last one in
		// index order is kept.
		int itemSpNum = appItemParam.GetItemSpNum();
		for (int i = 0; i < itemSpNum; i++)
		{
			appItemParam.ItemData itemSpData = appItemParam.GetItemSpData(i);
			if (itemSpData.GetSpBoostType() == appItemParam.ItemData.SpBoostType.CREATERATE)
			{
				m_SpItemData = itemSpData;
			}
		}
	}

	public override void Release()
	{
		if (m_ObjPanel != null)
		{
			Object.Destroy(m_ObjPanel);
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

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		// While this view is active only the first home button flag is on; OnActiveDisable turns
		// all four back on.
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true, false, false, false);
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

	private bool OnTouchPurchase(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		// Pushes the shop view without popping this one first.
		viewController.Push("shopMain", new appShopMainView("shopMain", true));
		return false;
	}

	private bool OnTouchTokushoho(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		return false;
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		loader.RequestResource("UFItemPurchaseConf", "Prefabs/UI/Panel_UFItemPurchaseConf.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		// The request info is removed only after its asset has been read; a request whose asset is
		// null stays registered.
		sysLoader.RequestInfo requestInfo = loader.GetRequestInfo("UFItemPurchaseConf");
		if (requestInfo != null)
		{
			Object asset = requestInfo.asset;
			if (asset != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if (m_ObjPanel != null)
				{
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;
				}
				loader.RemoveRequestInfo(requestInfo);
			}
		}
		// Without a panel there are no buttons or labels to set up.
		if (!(m_ObjPanel != null))
		{
			return;
		}
		string nodeName = string.Empty;
		nodeName = "ItemPurchaseConf/Anchor_Center/window";
		GameObject gameObject = this.FindObject(m_ObjPanel, nodeName);
		if (gameObject == null)
		{
			return;
		}
		nodeName = "Buttons/ButtonTokushoho";
		// The TOKUSHOHO and PURCHASE message strings match the TouchEvent member names registered
		// in Initialize.
		this.SetViewButtonMessage(gameObject, "TOKUSHOHO", nodeName);
		nodeName = "Buttons/ButtonKessaiho";
		this.SetViewButtonMessage(gameObject, "KESSAIHO", nodeName);
		nodeName = "ButtonBUY";
		this.SetViewButtonMessage(gameObject, "PURCHASE", nodeName);
		// These defaults apply only when Initialize found no CREATERATE item.
		string text = "作成機材";
		int num = 20;
		if (m_SpItemData != null)
		{
			text = m_SpItemData.GetName();
			num = (int)m_SpItemData.GetValue();
		}
		nodeName = "info/LabelTitle";
		GameObject gameObject2 = this.FindObject(gameObject, nodeName);
		if (gameObject2 != null)
		{
			UILabel component = gameObject2.GetComponent<UILabel>();
			if (component != null)
			{
				appMessageParam.MessageArray messageArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
				if (messageArray != null)
				{
					component.text = messageArray.GetString("ItemConf", "purchase");
					// The message template's "<name>" placeholder is replaced with the item name.
					component.text = component.text.Replace("<name>", text);
				}
				else
				{
					component.text = text + "を購入しますか?";
				}
			}
		}
		nodeName = "info/LabelDesc";
		GameObject gameObject3 = this.FindObject(gameObject, nodeName);
		if (!(gameObject3 != null))
		{
			return;
		}
		UILabel component2 = gameObject3.GetComponent<UILabel>();
		if (!(component2 == null))
		{
			appMessageParam.MessageArray messageArray2 = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Workshop");
			if (messageArray2 != null)
			{
				component2.text = messageArray2.GetString("ItemConf", "message");
				component2.text = component2.text.Replace("<name>", text);
				// After the name is substituted, string.Format fills {0} with the boost value. For
				// example, num 20 puts "20" wherever the template has {0}. The fallback branch
				// builds the text directly from the name, the value and a percent sign.
				component2.text = string.Format(component2.text, new object[1] { num });
			}
			else
			{
				component2.text = text + "で成功率 +" + num + "%";
			}
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Progress is the elapsed state time divided by the base open duration. Once it reaches 1,
		// the machine moves on to "main".
		float num = state.time / sysViewBase.IN_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		// Marks the open as finished and reactivates the panel if it was inactive.
		m_OpenEnd = true;
		if (m_ObjPanel != null && !m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(true);
		}
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Mirrors the open timing with the close duration and returns to "idle" when it completes.
		float num = state.time / sysViewBase.OUT_ANM_TIME;
		if (num >= 1f)
		{
			num = 1f;
			state.RequestState("idle");
		}
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		// Hides the panel before flagging the close as finished.
		if (m_ObjPanel != null && m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}
}
