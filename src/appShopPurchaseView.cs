/*
 * Runs one purchase behind a waiting popup and then hands the result to a finish view. Loading
 * shows a "wait" label and hides every button group in the popup. The open state goes straight to
 * "processing". Its begin step picks an iterator, billing for store products or billingStarProduct
 * for star products. Its main step advances that iterator by hand, one step per update. Each
 * iterator sets m_BillingError to true at its start and clears it only on the success path. Once
 * the iterator ends and more than one second has passed, the view replaces itself with
 * appShopFinishView and passes that flag on.
 */
using System;
using System.Collections;

public class appShopPurchaseView : sysViewBase
{
	private enum TouchEvent
	{
		RETURN,
		MAX
	}

	private UnityEngine.GameObject m_ObjPanel;

	private bool m_PurchaseFinish;

	private appShopMainView.ProductData m_ProductData;

	/// <summary>
	/// Advanced only by StateProcessing_Main through MoveNext, not by a coroutine runner, and set
	/// to null once it finishes. Each yield return null therefore waits one processing update.
	/// </summary>
	private IEnumerator m_Routine;

	/// <summary>
	/// Passed to appShopFinishView. It stays true for every early exit, because only the successful
	/// paths in the two iterators set it to false.
	/// </summary>
	private bool m_BillingError;

	public appShopPurchaseView(string id, appShopMainView.ProductData data) : base(id)
	{
		this.m_ProductData = data;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		this.state.AddState("processing", new sysStateMachine.StateMethod(this.StateProcessing_Begin), new sysStateMachine.StateMethod(this.StateProcessing_Main), new sysStateMachine.StateMethod(this.StateProcessing_End));
		this.touchEvent.Initialize(1);
		this.touchEvent.SetProcess(0, appShopPurchaseView.TouchEvent.RETURN, new sysEventController.EventProcess(this.OnTouchReturn));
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

	/// <summary>
	/// The flow is: a server check that returns a token, then a native payment request, then a wait
	/// for the receipt and signature, then server verification that updates the user's items. The
	/// wait and error locals are set by the network callbacks and polled between yields.
	/// </summary>
	private IEnumerator billing(string productId, bool receip)
	{
		bool wait = false;
		bool error = false;
		string checkToken = string.Empty;
		// Any early yield break leaves this true, so the finish view reports a failure.
		this.m_BillingError = true;
		if (string.IsNullOrEmpty(productId))
		{
			yield break;
		}
		wait = true;
		error = false;
		appNetElm_ShopCheck apiCheck = new appNetElm_ShopCheck(productId);
		apiCheck.OnError = delegate(appNetworkElement elm)
		{
			wait = false;
			error = true;
		};
		apiCheck.OnSuccess = delegate(appNetworkElement elm)
		{
			wait = false;
			error = false;
			appNetElm_ShopCheck.ResponseAndroid responseAndroid = elm.GetResponse<appNetElm_ShopCheck.ResponseAndroid>();
			if (responseAndroid != null)
			{
				// The token stays empty if the response does not parse as ResponseAndroid, and
				// requestPayment then receives the empty token.
				checkToken = responseAndroid.token;
			}
		};
		appNetwork.instance.RequestAdd(apiCheck);
		while (wait)
		{
			yield return null;
		}
		if (error)
		{
			yield break;
		}
		// Leftover pending-purchase and receipt data is cleared before a new payment is requested.
		OP13PlayerPrefs.Instance.ResetUnsettledItem();
		NativePlugin.resetReceiptData();
		// requestPayment uses m_ProductData.product_id, which is also the productId that
		// StateProcessing_Begin passes in.
		if (!NativePlugin.requestPayment(this.m_ProductData.product_id, checkToken))
		{
			appDebugMenu.LogError("購入リクエストに失敗しました（" + this.m_ProductData.product_id + "）");
		}
		else
		{
			while (NativePlugin.getRequestStatus() == NativePlugin.eStatus.eProcessing)
			{
				yield return null;
			}
			// After the native request leaves eProcessing, the error code is polled for up to 6
			// seconds or until it becomes eSuccess, whichever comes first.
			float BILLING_WAIT = 6f;
			float wait_start = UnityEngine.Time.time;
			while (NativePlugin.getErrorCode() != NativePlugin.eError.eSuccess && UnityEngine.Time.time - wait_start < BILLING_WAIT)
			{
				yield return null;
			}
			NativePlugin.eError errorCode = NativePlugin.getErrorCode();
			// The listed codes end the purchase with m_BillingError still true. Every other code,
			// including eSuccess, goes on to read the receipt.
			switch (errorCode)
			{
			case NativePlugin.eError.eTimeOut:
			case NativePlugin.eError.eItemAlreadyOwned:
			case NativePlugin.eError.eNone:
			case NativePlugin.eError.eNotLogin:
			case NativePlugin.eError.eNotifyFailed:
			case NativePlugin.eError.eCanceled:
				yield break;
			default:
			{
				string receipt_ = NativePlugin.getReceipt();
				string signature_ = NativePlugin.getSigneture();
				// Waits until the receipt is neither null nor empty, and until the signature is
				// not null. Each check is retried once per update.
				while (receipt_ == null)
				{
					receipt_ = NativePlugin.getReceipt();
					yield return null;
				}
				while (receipt_ == string.Empty)
				{
					receipt_ = NativePlugin.getReceipt();
					yield return null;
				}
				while (signature_ == null)
				{
					signature_ = NativePlugin.getSigneture();
					yield return null;
				}
				wait = true;
				error = false;
				appNetElm_ShopVerify.Response verifyResponse = null;
				string price = NativePlugin.getPrice(this.m_ProductData.product_id);
				string currencyCode = NativePlugin.getCurrencyCode(this.m_ProductData.product_id);
				// Only the first two characters are kept, so a code "ABC" becomes "AB".
				currencyCode = currencyCode.Substring(0, 2);
				// The pending purchase is stored and saved before verification. It is cleared
				// after a successful verify, or after a failed verify with status 471 or 472; any
				// other failure leaves it stored.
				OP13PlayerPrefs.Instance.SetUnsettledItem(NativePlugin.getSigneture(), price, currencyCode, NativePlugin.getReceipt());
				OP13PlayerPrefs.Instance.Save();
				appNetElm_ShopVerify verifyApi = new appNetElm_ShopVerify(NativePlugin.getReceipt(), NativePlugin.getSigneture(), price, currencyCode);
				verifyApi.OnError = delegate(appNetworkElement elm)
				{
					wait = false;
					error = true;
				};
				verifyApi.OnSuccess = delegate(appNetworkElement elm)
				{
					wait = false;
					error = false;
					verifyResponse = elm.GetResponse<appNetElm_ShopVerify.Response>();
				};
				appNetwork.instance.RequestAdd(verifyApi);
				while (wait)
				{
					yield return null;
				}
				if (error)
				{
					int statusCode = verifyApi.StatusCode;
					if (statusCode == 471 || statusCode == 472)
					{
						NativePlugin.resetReceiptData();
						OP13PlayerPrefs.Instance.ResetUnsettledItem();
					}
				}
				else
				{
					// The Adjust event is sent only on the first successful verification and only
					// if that SDK is enabled. The flag is cleared either way.
					if (appShopMainView.FirstBilling)
					{
						if (OP13PlayerPrefs.Instance != null && OP13PlayerPrefs.Instance.IsEnabledExternalSdk("Adjust"))
						{
							Adjust.trackEvent(Consts.ADJUST_EV_BILLING, null);
						}
						appShopMainView.FirstBilling = false;
					}
					if (verifyResponse != null)
					{
						// For example, a recipe product whose response has a null recipes_list
						// falls through to updating the item list instead.
						if (receip && verifyResponse.recipes_list != null)
						{
							appUserParam.current.UpdateRecipeList(verifyResponse.recipes_list);
						}
						else if (verifyResponse.item_list != null)
						{
							appUserParam.current.UpdateItemList(verifyResponse.item_list);
						}
						if (verifyResponse.ticket_list != null)
						{
							appUserParam.current.UpdateTicket(verifyResponse.ticket_list);
						}
					}
					// Receipt and pending data are cleared only after a successful verify, and
					// only then does m_BillingError become false.
					NativePlugin.resetReceiptData();
					OP13PlayerPrefs.Instance.ResetUnsettledItem();
					this.m_BillingError = false;
				}
				yield break;
			}
			}
		}
	}

	private IEnumerator billingStarProduct(string productId, bool receip)
	{
		bool wait = false;
		bool error = false;
		string checkToken = string.Empty;
		this.m_BillingError = true;
		if (string.IsNullOrEmpty(productId))
		{
			yield break;
		}
		// productId must parse as an integer, for example "12" becomes 12. A value such as "abc"
		// ends the routine with m_BillingError still true.
		int id = 0;
		if (!int.TryParse(productId, out id))
		{
			yield break;
		}
		wait = true;
		error = false;
		appNetElm_StarPurchase apiCheck = new appNetElm_StarPurchase(id);
		apiCheck.OnError = delegate(appNetworkElement elm)
		{
			wait = false;
			error = true;
		};
		apiCheck.OnSuccess = delegate(appNetworkElement elm)
		{
			wait = false;
			error = false;
			appNetElm_StarPurchase.Response response = elm.GetResponse<appNetElm_StarPurchase.Response>();
			if (response != null)
			{
				// Star balance, items and recipes are all updated from the single server response.
				// No native payment is involved.
				appUserParam.current.UpdateStar(response.star);
				appUserParam.current.UpdateItemList(response.item_list);
				appUserParam.current.UpdateRecipeList(response.recipes_list);
			}
		};
		appNetwork.instance.RequestAdd(apiCheck);
		while (wait)
		{
			yield return null;
		}
		if (error)
		{
			yield break;
		}
		this.m_BillingError = false;
		yield break;
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if (HomeManager.Instance != null)
		{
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

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		this.loader.RequestResource("Window", "Prefabs/UI/Panel_PopUpWindow.prefab", typeof(UnityEngine.GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo requestInfo = this.loader.GetRequestInfo("Window");
		if (requestInfo != null)
		{
			UnityEngine.Object asset = requestInfo.asset;
			if (asset != null)
			{
				this.m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if (this.m_ObjPanel != null)
				{
					UnityEngine.Vector3 localScale = this.m_ObjPanel.transform.localScale;
					this.AddMainAnchor(this.m_ObjPanel);
					this.m_ObjPanel.transform.localScale = localScale;
				}
				this.loader.RemoveRequestInfo(requestInfo);
			}
		}
		if (this.m_ObjPanel != null)
		{
			string text = string.Empty;
			UnityEngine.GameObject gameObject = null;
			text = "Anchor_Center/window/Label/LabelINFO";
			gameObject = this.FindObject(this.m_ObjPanel, text);
			if (gameObject != null)
			{
				UILabel component = gameObject.GetComponent<UILabel>();
				if (component != null)
				{
					if (this.m_ProductData.isStarProduct)
					{
						component.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "wait");
					}
					else
					{
						component.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Label", "wait");
					}
				}
			}
			text = "Anchor_Center/window/ButtonTriple";
			gameObject = this.FindObject(this.m_ObjPanel, text);
			if (gameObject != null && gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
			text = "Anchor_Center/window/ButtonOne";
			gameObject = this.FindObject(this.m_ObjPanel, text);
			if (gameObject != null)
			{
				gameObject.SetActive(false);
			}
			text = "Anchor_Center/window/ButtonDouble";
			gameObject = this.FindObject(this.m_ObjPanel, text);
			if (gameObject != null)
			{
				gameObject.SetActive(false);
			}
		}
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		state.RequestState("processing");
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		if (this.m_ObjPanel != null && !this.m_ObjPanel.activeSelf)
		{
			this.m_ObjPanel.SetActive(true);
		}
		this.m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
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

	private void StateProcessing_Begin(sysStateMachine state)
	{
		// Input is enabled for the duration of the processing state, and StateProcessing_End
		// disables it again.
		base.OnInputEnable();
		this.m_PurchaseFinish = false;
		bool receip = false;
		// Recipe products (1 in the store, 4 in the star shop) update the recipe list.
		if (this.m_ProductData.CheckType(1) || this.m_ProductData.CheckType(4))
		{
			receip = true;
		}
		if (this.m_ProductData.isStarProduct)
		{
			this.m_Routine = this.billingStarProduct(this.m_ProductData.product_id, receip);
		}
		else
		{
			this.m_Routine = this.billing(this.m_ProductData.product_id, receip);
		}
	}

	private void StateProcessing_Main(sysStateMachine state)
	{
		bool flag = true;
		if (this.m_Routine != null)
		{
			// flag becomes true once the iterator has no more steps. Player prefs are saved once
			// at that point.
			flag = !this.m_Routine.MoveNext();
			if (flag)
			{
				OP13PlayerPrefs.Instance.Save();
				this.m_Routine = null;
			}
		}
		// Finishing also requires more than one second in the processing state, so even an
		// immediate failure such as an empty product id keeps the popup up for at least that long.
		if (flag && state.time > 1f)
		{
			this.m_PurchaseFinish = true;
		}
		if (this.m_PurchaseFinish)
		{
			state.RequestState("main");
			// This view is popped and replaced by the finish view, which receives the billing
			// result and the product data.
			this.viewController.Pop();
			this.viewController.Push("shopFinish", new appShopFinishView("shopFinish", this.m_BillingError, this.m_ProductData));
		}
	}

	private void StateProcessing_End(sysStateMachine state)
	{
		base.OnInputDisable();
	}
}
