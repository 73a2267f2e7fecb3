/*
 * Shows one weekly ranking result as a popup: a title, the rank and up to several reward slots for
 * star, candy and item rewards. StateLoad_Begin requests the window prefab along with an icon
 * pack. The pack holds the fixed star and candy icons plus the icon of every known item in the
 * reward list. StateLoad_Main waits for both requests, and StateLoad_End instantiates the panel
 * and fills it from InitParam. The close button pops the view. Release destroys the panel, unloads
 * the icon pack and then invokes the caller's Callback. Home UI buttons are turned off while the
 * popup is active and turned back on when it is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class appWeeklyRewardPopupView : sysViewBase
{
	/// <summary>
	/// DataRanking provides rank, star, candy and the item list, title fills the Title label, and
	/// Callback runs from Release.
	/// </summary>
	public class InitParam
	{
		public appNetElm_PlayerGet.DataRanking DataRanking;
		public System.Action Callback = null;
		public string title = string.Empty;
	}

	private enum TouchEvent
	{
		RETURN = 0,
		MAX,
	}

    private GameObject m_ObjPanel  = null;

	private InitParam m_InitParam = null;

	/// <summary>
	/// Icon pack request made in StateLoad_Begin. Panel_Initialize reads textures from it, and
	/// Release unloads it.
	/// </summary>
	private sysResources.RequestInfo m_RequestPackItem = null;

	public appWeeklyRewardPopupView(string id,InitParam param) : base(id)
	{
		this.m_InitParam = param;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// イベント初期設定.
		this.touchEvent.Initialize((int)TouchEvent.MAX);
		this.touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.RETURN, this.OnTouchButton);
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

		if (this.m_RequestPackItem != null)
		{
			// Unloads the icon pack once the panel using its textures has been destroyed.
			this.m_RequestPackItem.Unload();
		}

		if (this.m_InitParam != null)
		{
			if (this.m_InitParam.Callback != null )
			{
				// Runs after the panel is destroyed and the pack is unloaded, but before
				// base.Release.
				this.m_InitParam.Callback();
			}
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
			// Turns off all four home buttons while the popup is active. OnActiveDisable turns all
			// four back on.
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

	protected bool OnTouchButton(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);

		// Removes this popup from the view stack.
		this.viewController.Pop();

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

		loader.RequestResource("rewardpopup", "Prefabs/UI/Panel_RankingResult.prefab", typeof(GameObject));


		// 必要なマスターデータを取得する ※ つど変わるかも
		List<string> packItem_list = new List<string>();
		// Star and candy icons are always requested, because Panel_Initialize loads them under
		// these fixed names.
		packItem_list.Add( "Item_star.png" );
		packItem_list.Add( "Item_candy.png" );
		// A ranking without item rewards has no item list, as Panel_Initialize also expects.
		foreach(appNetElm_PlayerGet.DataRankingItem _dataRankingItem in m_InitParam.DataRanking.item ?? new appNetElm_PlayerGet.DataRankingItem[0] )
		{
			string _itemId = _dataRankingItem.item_id;
			
			if( !string.IsNullOrEmpty( _itemId ) )
			{
				// Item ids with no item data, or with an empty icon name, add nothing to the
				// request.
				appItemParam.ItemData _item_data = appItemParam.GetItemData( _itemId );
				if( _item_data != null )
				{
					string _item_name = _item_data.GetIconName();
					if( !string.IsNullOrEmpty( _item_name ) )
					{
						// De-duplicates names, so two rewards that share one icon request that
						// icon once.
						if( packItem_list.Contains( _item_name + ".png" ) == false )
						{
							packItem_list.Add( _item_name + ".png" );
						}
					
					}
				}
			}
		}

		if( packItem_list.Count > 0 )
		{// データが格納されているのでリクエスト
			// Names are file names inside the pack. Panel_Initialize reads them back using the
			// same "<icon>.png" form.
			m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", packItem_list.ToArray(), null, false);
		}
	}

	// ロード処理:メイン.
	protected override void StateLoad_Main(sysStateMachine state)
	{
		// ロードが終了していたら、次の状態に移動.
		if (this.loader.IsLoaded() && (m_RequestPackItem != null && !m_RequestPackItem.isBusy) )
		{
			// Reached only when the prefab loader is done and a non-null pack request is no longer
			// busy.
			state.RequestState("idle");
		}
	}

	// ロード処理:終了.
	protected override void StateLoad_End(sysStateMachine state)
	{
		// 不要になったので、リクエスト情報だけ破棄.

		sysLoader.RequestInfo reqInfo = this.loader.GetRequestInfo("rewardpopup");
		if (reqInfo != null)
		{
			var asset = reqInfo.asset;
			if (asset != null)
			{
				// インスタンス生成.
				this.m_ObjPanel = OP13Util.InstantiateUIObject(asset);

				if (this.m_ObjPanel != null)
				{
					// Scale is read before reparenting and written back afterwards, so the
					// prefab's own scale is kept.
					Vector3 scale = this.m_ObjPanel.transform.localScale;

					// メインのアンカーに、結合.
					TransformExtension.SetParentWithTag(this.m_ObjPanel.transform, "MainAnchor");

					// 表層情報が失われてしまうから、スケールだけ最初のを適用する.
					this.m_ObjPanel.transform.localScale = scale;

					// Runs only when a panel instance exists, and before the request info is
					// removed.
					this.Panel_Initialize();
				}

				this.loader.RemoveRequestInfo(reqInfo);
			}
		}
	}

	// パネルの初期設定.
	private void Panel_Initialize()
	{
		if (this.m_ObjPanel != null && this.m_InitParam != null)
		{
			this.SetViewButtonMessage(this.m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/Button/Close");
		}

		// テキストメッセージ.
		string text;
		text = m_InitParam.title;
		this.FindAndSetMessageToLabel(this.m_ObjPanel, "Anchor_TopCenter/Window/Title", text);
		text = this.GetUIMessageFromMessageParam("Panel_RankingResult", "Label", "info00");
		// The rank fills the {0} placeholder of the info00 text, so rank 3 puts "3" there.
		text = string.Format(text, m_InitParam.DataRanking.rank);
		this.FindAndSetMessageToLabel(this.m_ObjPanel, "Anchor_TopCenter/Window/Rank/Label01", text);

		// 報酬を探す.
		GameObject objItem = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/Item");
		if (objItem == null)
		{
			Debug.Log("Itemオブジェクトが見つからなかった");
			return;
		}

		// 初期状態で無効にしておく
		foreach ( Transform _item_tran in objItem.transform )
		{
			// Every child whose name contains "Reward" starts hidden, so only the slots filled
			// below are shown.
			if(_item_tran.gameObject.name.Contains("Reward"))
			{
				_item_tran.gameObject.SetActive(false);
			}
		}

		// Slot number for the next reward, written as two digits, so 1 becomes "Reward01". The
		// order is star, candy, then items. For example, star 0, candy 5 and one item puts candy
		// in Reward01 and the item in Reward02.
		int index_reward = 1;
		GameObject objReward = null;

		// スター.
		int star = m_InitParam.DataRanking.star;
		// A zero or negative star count takes no slot.
		if (star > 0)
		{
			objReward = this.FindObject(objItem, "Reward" + index_reward.ToString("00"));
			if (objReward != null)
			{
				objReward.SetActive(true);

				// アイコンの表示
				GameObject _objIcon = this.FindObject(objReward, "Icon");
				GameObject _objItem_Frame = this.FindObject(objReward, "Item_frame");
				if(_objItem_Frame != null)
				{
					// Frames are hidden for star rewards. For items, StateLoad_End's item branch
					// keeps them for materials.
					_objItem_Frame.SetActive( false );
				}

				if( _objIcon != null )
				{
					UITexture _texture = _objIcon.GetComponent<UITexture>();
					if(_texture != null)
					{
						if(m_RequestPackItem != null)
						{
							var asset = m_RequestPackItem.LoadPackObject("Item_star.png", typeof(Texture2D), false);
							if (asset != null)
							{
								_texture.mainTexture = asset.texture;
							}
						}
					}
				}

				// メッセージの表示.
				{
					string textItem = this.GetUIMessageFromMessageParam("Panel_Present", "Label", "item");
					// The count fills {0} and an empty string fills {1}. Item_Label is cleared, so
					// a star slot shows only its quantity.
					textItem = string.Format(textItem, star.ToString(), string.Empty);
					this.FindAndSetMessageToLabel(objReward, "Item_Label", string.Empty);//アイテムのテキスト
					this.FindAndSetMessageToLabel(objReward, "num_Label", textItem);//数量のテキスト
				}

				index_reward++;
			}
		}

		// キャンディ.
		int candy = m_InitParam.DataRanking.candy;
		if (candy > 0)
		{
			objReward = this.FindObject(objItem, "Reward" + index_reward.ToString("00"));
			if (objReward != null)
			{
				objReward.SetActive(true);

				// アイコンの表示
				GameObject _objIcon = this.FindObject(objReward, "Icon");
				GameObject _objItem_Frame = this.FindObject(objReward, "Item_frame");
				if(_objItem_Frame != null)
				{
					_objItem_Frame.SetActive( false );
				}

				if( _objIcon != null )
				{
					UITexture _texture = _objIcon.GetComponent<UITexture>();
					if(_texture != null)
					{
						if(m_RequestPackItem != null)
						{
							var asset = m_RequestPackItem.LoadPackObject("Item_candy.png", typeof(Texture2D), false);
							if (asset != null)
							{
								_texture.mainTexture = asset.texture;
							}
						}
					}
				}

				// メッセージの表示.
				{
					// Candy takes its display name from the shared Common messages.
					string textName = this.GetUIMessageFromMessageParam("Common", "Label", "candy");
					string textItem = this.GetUIMessageFromMessageParam("Panel_Present", "Label", "item");
					textItem = string.Format(textItem, candy.ToString(), string.Empty);
					
					this.FindAndSetMessageToLabel(objReward, "Item_Label", textName);//アイテムのテキスト
					this.FindAndSetMessageToLabel(objReward, "num_Label", textItem);//数量のテキスト
				}

				index_reward++;
			}
		}

		// アイテム.
		if (m_InitParam.DataRanking.item != null)
		{
			foreach (appNetElm_PlayerGet.DataRankingItem item in m_InitParam.DataRanking.item)
			{
				string itemId = item.item_id;
				int itemNum = item.num;

				appItemParam.ItemData getItem = appItemParam.GetItemData(itemId);
				if (getItem != null)
				{
					// A reward whose id is unknown or whose count is not positive takes no slot,
					// and index_reward does not advance.
					if (itemNum > 0)
					{
						// If the slot object is missing, nothing is shown and the index stays the
						// same, so the next reward tries the same name.
						objReward = this.FindObject(objItem, "Reward" + index_reward.ToString("00"));
						if (objReward != null)
						{
							objReward.SetActive(true);

							// アイコンの表示
							GameObject _objIcon = this.FindObject(objReward, "Icon");

							GameObject _objItem_Frame = this.FindObject(objReward, "Item_frame");
							if(_objItem_Frame != null)
							{
								// The frame is kept only for items flagged as material.
								if(getItem.isMaterial == false)
								{
									_objItem_Frame.SetActive( false );
								}
							}

							if( _objIcon != null )
							{
								UITexture _texture = _objIcon.GetComponent<UITexture>();
								if(_texture != null)
								{
									if(m_RequestPackItem != null)
									{
										// This name matches the one StateLoad_Begin added to the
										// pack request, so the texture is found there.
										var asset = m_RequestPackItem.LoadPackObject(getItem.GetIconName() + ".png", typeof(Texture2D), false);
										if (asset != null)
										{
											_texture.mainTexture = asset.texture;
										}
									}
								}
							}
							
							// メッセージの表示.
							{
								string textName = getItem.GetName();
								string textItem = this.GetUIMessageFromMessageParam("Panel_Present", "Label", "item");
								textItem = string.Format(textItem, itemNum.ToString(), string.Empty);
								this.FindAndSetMessageToLabel(objReward, "Item_Label", textName);//アイテムのテキスト
								this.FindAndSetMessageToLabel(objReward, "num_Label", textItem);//数量のテキスト
							}

							index_reward++;
						}
					}
				}
			}
		}
	}

	// オープン： 開始.
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// UITweener以下を実行する.
		if (this.m_ObjPanel != null)
		{
			this.m_ObjPanel.SetActive(true);

			// アニメーションを適応.
			UITweener[] tweener = this.m_ObjPanel.GetComponentsInChildren<UITweener>();
			if (tweener != null)
			{
				foreach (UITweener twn in tweener)
				{
					// As in the rule view, only group-100 tweeners are restarted on open.
					if (twn.tweenGroup != 100)
					{
						// ここでは読まない.
						continue;
					}

					twn.ResetToBeginning();
					twn.PlayForward();
				}
			}
		}
	}

	// オープン： メイン
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// No fade is applied here. The state waits IN_ANM_TIME and then moves to "main".
		float rate = state.time / IN_ANM_TIME;
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("main");
		}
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
		float rate = state.time / OUT_ANM_TIME;
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("idle");
		}
	}

	// クローズ： 終了.
	protected override void StateClose_End(sysStateMachine state)
	{
		// パネルを無効化.
		if (this.m_ObjPanel != null)
		{
			// Hidden at the end of closing. Panel destruction happens in Release.
			this.m_ObjPanel.SetActive(false);
		}

		// 終了.
		m_CloseEnd = true;
	}
}
