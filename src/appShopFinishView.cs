/*
 * Shows the result of a purchase, either success or error, in a generic popup that has a single
 * back button. The product name is looked up from ticket messages, item data or recipe data
 * depending on the product type. Pressing OK pops the view, and after a successful ticket purchase
 * it also pushes a reward view listing the granted items and the ticket days. When a successful
 * result closes, the shop main view is told to reconnect or to refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appShopFinishView : sysViewBase{
	// タッチイベント.
	private enum TouchEvent{
		RETURN,	// 閉じるボタン
		NEXT,	// OKボタン
		//==============
		MAX
	}
	//	メンバ変数
	//==============================================
	private GameObject						m_ObjPanel;				//!< 
	private appShopMainView.ProductData		m_ProductData;
	/// <summary>
	/// True for a failed or cancelled purchase; it selects the error text and skips both the reward
	/// view and the shop reload.
	/// </summary>
	private bool							m_Error;


	//	メソッド/Function
	//==============================================
	//	コンストラクタ
	public appShopFinishView(string id, bool hasError, appShopMainView.ProductData data) : base(id){
		m_Error = hasError;
		m_ProductData = data;
	}

	//	初期化
	public override void Initialize(sysViewController controller){
		base.Initialize(controller);

		//	タッチイベントを初期化する.
		touchEvent.Initialize((int)TouchEvent.MAX);

		touchEvent.SetProcess(0,	TouchEvent.RETURN,		OnTouchReturn);		// 閉じるボタンタッチ
		touchEvent.SetProcess(0,	TouchEvent.NEXT,		OnTouchNext);		// OKボタンタップ
	}

	//	解放
	public override void Release(){
		if(m_ObjPanel != null){
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		//	ベースの破棄処理.
		base.Release();
	}

	//	更新
	public override void Update(){
		base.Update();
	}

	//	背景の更新.
	public override void UpdateBackground(){
		base.UpdateBackground();
	}

	//	アクティブ化通知.
	public override void OnActiveEnable(){
		base.OnActiveEnable();

		if(HomeManager.Instance != null){
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	//	非アクティブ化通知.
	public override void OnActiveDisable(){
		base.OnActiveDisable();

		if(HomeManager.Instance != null){
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
	}

	//	OKボタンタップ
	private bool OnTouchNext(sysEventController.Message msg){
		AudioController.Play(GameDefines.SE_OK);
		viewController.Pop();

		// The reward view follows only a successful purchase of a ticket product.
		if(!m_Error && m_ProductData.isTicket){
			int days = appUserParam.current.GetTicketDays(m_ProductData.GetTicketId());
			Dictionary<string, appNetworkElement.DataItemCount> productList = new Dictionary<string, appNetworkElement.DataItemCount>();
			// Items of type 2 are left out; the others are keyed by item_id, and Dictionary.Add
			// throws ArgumentException if two share an id.
			foreach(appNetElm_ShopList.DataItem product in m_ProductData.data.item_list){
				if(product.type == 2){
					continue;
				}
				appNetworkElement.DataItemCount item = new appNetworkElement.DataItemCount();
				item.num = product.num;
				productList.Add(product.item_id, item);
			}
			// 付与アイテム報酬受取
			viewController.Push("shopGainSetItem", new appCommonGainSetItemView("shopGainSetItem", true, productList, days));
		}
		return false;
	}

	//	ステート変更.
	protected override void StateChange(sysStateMachine state){
	}
	//	ステート[通常].Load.Begin
	protected override void StateLoad_Begin(sysStateMachine state){
		// The shared popup prefab is loaded under the key "Window", which StateLoad_End uses to
		// fetch it.
		loader.RequestResource("Window", "Prefabs/UI/Panel_PopUpWindow.prefab", typeof(GameObject));
	}
	//	ステート[通常].Load.End
	protected override void StateLoad_End(sysStateMachine state){
		var request = loader.GetRequestInfo("Window");
		if(request != null){
			var go = request.asset as GameObject;
			if(go != null){
				// プレファブをインスタンス化
				m_ObjPanel = OP13Util.InstantiateUIObject(go) as GameObject;
				if(m_ObjPanel != null){
					var scale = m_ObjPanel.transform.localScale;
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = scale;
				}

				//	リクエスト情報を破棄する.
				loader.RemoveRequestInfo(request);
			}
		}
		//　文言設定
		string productName = string.Empty;
		int productNum = m_ProductData.num;
		// productName stays empty when item_id is empty or no matching data is found, so "<name>"
		// is then replaced with an empty string.
		if(!string.IsNullOrEmpty(m_ProductData.item_id)){
			if(m_ProductData.isTicket){
				//　チケット
				var msg = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, m_ProductData.GetTicketId());
				if(msg != null){
					productName = msg.GetString("base", "name");
				}
			}else if(m_ProductData.CheckType(0) ||
					 m_ProductData.CheckType(3)){
				//　アイテム
				var item = appItemParam.GetItemData(m_ProductData.item_id);
				if(item != null){
					if(productNum <= 0)	productNum = 1;
					productName = item.GetName();
				}
			}else if(m_ProductData.CheckType(1) ||
					 m_ProductData.CheckType(4)){
				//　レシピ or ガチャ
				var recipe = appRecipeParam.GetRecipeData(m_ProductData.item_id);
				if(recipe != null){
					productName = recipe.GetName();
				}
			}
		}
		if(m_ObjPanel != null){
			string path = string.Empty;
			GameObject obj = null;

			//　購入完了、エラー メッセージ
			path = "Anchor_Center/window/Label/LabelINFO";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				var label = obj.GetComponent<UILabel>();
				if(label != null){
					// The error text depends on the product: "Star" keys for exchange products,
					// "Label" keys for the shop, where a second message is formatted into the
					// first.
					if(m_Error){
						//　エラー
						if(m_ProductData.isStarProduct){
							//　交換所
							label.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "cancel");
						}else{
							//　ショップ
							label.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Label", "cancel");
							var googlePlay = string.Empty;
							googlePlay = this.GetUIMessageFromMessageParam("Panel_Shop", "Label", "googlePlay");
							label.text = string.Format(label.text, googlePlay);
						}
					}else{
						//　購入完了
						if(m_ProductData.isStarProduct){
							//　交換所
							label.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Star", "finish");
						}else{
							//　ショップ
							label.text = this.GetUIMessageFromMessageParam("Panel_Shop", "Label", "finish");
						}
						// Only the success message has its "<name>" placeholder filled with the
						// product name.
						label.text = label.text.Replace("<name>", productName);
					}
				}
			}

			//　OKボタン、YESNOボタン非表示
			path = "Anchor_Center/window/ButtonTriple";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null && obj.activeSelf){
				obj.SetActive(false);
			}

			//　OKボタン、YESボタン表示
			path = "Anchor_Center/window/ButtonOne";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null && !obj.activeSelf){
				obj.SetActive(true);
			}
			path = "Anchor_Center/window/ButtonOne/btn_YES";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				//　ボタンのタッチイベント
				this.SetViewButtonMessage(m_ObjPanel, "NEXT", path);
			}

			//　戻るメッセージ
			path = "Anchor_Center/window/ButtonOne/btn_YES/label";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null){
				var label = obj.GetComponent<UILabel>();
				if(label != null){
					label.text = this.GetUIMessageFromMessageParam("Common", "Button", "back");
				}
			}
			path = "Anchor_Center/window/ButtonDouble";
			obj = this.FindObject(m_ObjPanel, path);
			if(obj != null && obj.activeSelf){
				obj.SetActive(false);
			}
		}
	}
	//	ステート[開く].Begin
	protected override void StateOpen_Begin(sysStateMachine state){
	}
	//	ステート[開く].Main
	protected override void StateOpen_Main(sysStateMachine state){
		// Once state.time reaches IN_ANM_TIME, the view moves to the "main" state.
		float rate = state.time / sysViewBase.IN_ANM_TIME;
		if(rate >= 1.0f){
			rate = 1.0f;
			state.RequestState("main");	// 通常へ
		}
	}
	//	ステート[開く].End
	protected override void StateOpen_End(sysStateMachine state){
		if(m_ObjPanel != null && !m_ObjPanel.activeSelf){
			m_ObjPanel.SetActive(true);
		}

		m_OpenEnd = true;
	}

	//	ステート[閉じる].Begin
	protected override void StateClose_Begin(sysStateMachine state){
		// On success, if the shop sale time limit is above zero the shop main view reconnects;
		// otherwise product types 1 and 4 trigger a refresh. Reconnect takes precedence over
		// refresh.
		if(!m_Error){
			var layer = viewController.GetLayer("shopMain");
			if(layer != null){
				appShopMainView view = layer.GetView<appShopMainView>();
				if(view != null){
					if(appUserParam.current.GetShopSaleTimeLimit() > 0){
						// リロード
						view.SetReconnectOn();
					}else if(m_ProductData.CheckType(1) ||
								m_ProductData.CheckType(4)){
						// リフレッシュ
						view.SetRefreshOn();
					}
				}
			}
		}
	}
	//	ステート[閉じる].Main
	protected override void StateClose_Main(sysStateMachine state){
		// Closing skips any timed animation and moves to "idle" on the first update.
		state.RequestState("idle");
	}
	//	ステート[閉じる].End
	protected override void StateClose_End(sysStateMachine state){
		if(m_ObjPanel != null && m_ObjPanel.activeSelf){
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}
	//	ステート[通常].Begin
	protected override void StateMain_Begin(sysStateMachine state){
		OnInputEnable();
	}
	//	ステート[通常].Main
	protected override void StateMain_Main(sysStateMachine state){
	}
	//	ステート[通常].End
	protected override void StateMain_End(sysStateMachine state){
		OnInputDisable();
	}
}
