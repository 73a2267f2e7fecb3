/*
 * Shows a scrollable list of weekly ranking reward bands, one row per band, with rank text and
 * reward icons, driven by the base view's state machine. Loading requests the panel prefab plus an
 * icon pack for star, candy and every item named in the bands; once both finish, the panel is
 * built, the template rows are split off and the rows are filled before the view opens. Opening
 * shows the panel and restarts its tweens, closing hides it, and Release unloads the pack and
 * destroys the panel. While in the "main" state, Update keeps the up/down arrows in step with the
 * grid's scroll position.
 */
using UnityEngine;
using System.Collections.Generic;

public class appWeeklyRankingRewardListView : appViewBase
{
	private enum TouchEvent
	{
		RETURN = 0,
		MAX,
	}

	/// <summary>
	/// Both DataReward and title are read without a null check on the array, so callers must pass a
	/// non-null DataReward (an empty array is fine).
	/// </summary>
	public class InitParam
	{
		public appNetElm_RankingList.DataReward[] DataReward = null;
		public string title = string.Empty;
	}

	private GameObject m_ObjPanel;
	private GameObject m_ArrowPrev;
	private GameObject m_ArrowNext;

	private UIGrid m_Grid;
	private UIScrollView m_ScrollView;

	private GameObject m_ButtonObj01;
	private GameObject m_ButtonObj02;

	/// <summary>
	/// Held for the whole life of the view because Update, loading and row building all read
	/// DataReward from it.
	/// </summary>
	private InitParam m_Param;
	/// <summary>
	/// Set in StateLoad_Begin and read both to wait for loading and to fetch icon textures in
	/// AddButton, so it is unloaded only in Release.
	/// </summary>
	private sysResources.RequestInfo m_RequestPackItem;

	public appWeeklyRankingRewardListView(string id, InitParam param) : base(id)
	{
		m_Param = param;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.RETURN, OnTouchReturn);
	}

	public override void Release()
	{
		// Unloaded before the panel is destroyed; the two template rows live under the panel's
		// scroll view and go with it.
		if (m_RequestPackItem != null)
		{
			m_RequestPackItem.Unload();
		}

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

		// Outside "main" (during load, open or close) or with no bands, the arrows are forced off
		// rather than left in their last state.
		if (m_State.GetCurrentStateName() != "main"
		|| m_Param.DataReward.Length <= 0)
		{
			if (m_ArrowPrev != null && m_ArrowPrev.activeSelf)
			{
				m_ArrowPrev.SetActive(false);
			}

			if (m_ArrowNext != null && m_ArrowNext.activeSelf)
			{
				m_ArrowNext.SetActive(false);
			}
		}
		else if (m_Grid != null && m_ArrowPrev != null && m_ArrowNext != null)
		{
			this.UpdateOnGridForArrow(m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical);
		}
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		// ヘッダ、メニューの制御
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(
				true,
				false,
				false,
				false
			);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();

		// ヘッダ、メニューの制御
		if (HomeManager.Instance != null)
		{
			// Restores all four home UI flags that OnActiveEnable narrowed to only the first.
			HomeManager.Instance.SetHomeUIButtons(
				true,
				true,
				true,
				true
			);
		}
	}

	// ステート
	protected override void StateChange(sysStateMachine state) { }

	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// Connecting goes straight into loading; the other connect steps have nothing to do.
		state.RequestState("load");
	}

	protected override void StateConnect_Main(sysStateMachine state) { }
	protected override void StateConnect_End(sysStateMachine state) { }

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		loader.RequestResource("ranking", "Prefabs/UI/Panel_RankingRewardList.prefab", typeof(GameObject));

		// リソース集め
		List<string> iconNameList = new List<string>();

		// Star and candy icons are always requested, so the list is never empty and the pack
		// request below is always made.
		iconNameList.Add("Item_star.png");
		iconNameList.Add("Item_candy.png");

		foreach(var temp in m_Param.DataReward)
		{
			// A band without items has no item list, as AddButton also expects.
			if (temp.item_list == null) { continue; }
			foreach (var item in temp.item_list)
			{
				string itemId = item.item_id;

				if (!string.IsNullOrEmpty(itemId))
				{
					appItemParam.ItemData itemData = appItemParam.GetItemData(itemId);

					if (itemData != null)
					{
						string iconName = itemData.GetIconName();

						if(!string.IsNullOrEmpty(iconName))
						{
							// Names are stored with ".png" and deduplicated, so two bands granting
							// the same item add one entry; AddButton later loads by the same name
							// plus ".png".
							if (!iconNameList.Contains(iconName + ".png"))
							{
								iconNameList.Add(iconName + ".png");
							}
						}
					}
				}
			}
		}

		if (iconNameList.Count > 0)
		{
			m_RequestPackItem = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", iconNameList.ToArray());
		}
	}

	protected override void StateLoad_Main(sysStateMachine state)
	{
		// Waits on both the prefab loader and the icon pack, since AddButton reads textures from
		// the pack as soon as the panel is built in StateLoad_End.
		if(loader.IsLoaded()
		&& m_RequestPackItem != null 
		&& !m_RequestPackItem.isBusy)
		{
			state.RequestState("idle");
		}
	}

	protected override void StateLoad_End(sysStateMachine state)
	{

		var reqInfo = loader.GetRequestInfo("ranking");

		if (reqInfo != null)
		{
			Object obj = reqInfo.asset;

			if (obj != null)
			{
				m_ObjPanel   = OP13Util.InstantiateUIObject(obj);

				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();

					Panel_Initialize();
				}
				// The loader entry is removed only after the asset was used, and only when an
				// asset was present.
				loader.RemoveRequestInfo( reqInfo );
			}
		}
	}


	private void Panel_Initialize()
	{
		// Routes the close button to the RETURN touch event registered in Initialize.
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/Button/Close");

		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/Title", m_Param.title);

		m_ArrowPrev = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Up");
		m_ArrowNext = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Down");

		//	テンプレートのスクロールビューを探す
		GameObject scrollViewObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Scroll View");

		if (scrollViewObj != null)
		{
			m_ScrollView = scrollViewObj.GetComponent<UIScrollView>();

			//	テンプレートGridを探す
			GameObject templateGridObj = this.FindObject(scrollViewObj, "Grid");
			if (templateGridObj != null)
			{
				m_Grid = templateGridObj.GetComponent<UIGrid>();

				// The child count is taken once; the loop looks rows up by name ("item00",
				// "item01", ...) because moving templates out of the grid changes the child list
				// while iterating.
				int count = m_Grid.transform.childCount;

				for (int ii = 0; ii < count; ii++)
				{
					GameObject ObjTempCell = this.FindObject(m_Grid.gameObject, "item" + ii.ToString("00"));
					if (ObjTempCell == null) { continue; }

					//	一番目の仮のフレームをテンプレートとして退避
					if (ii == 0)
					{
						m_ButtonObj01 = ObjTempCell;
						m_ButtonObj01.name = "Item_Dummy01";
						
						// Templates are moved out of the grid to the scroll view and hidden, so
						// the grid holds only the rows built by AddButton.
						m_ButtonObj01.transform.parent = m_ScrollView.transform;
						m_ButtonObj01.SetActive(false);
					}
					//	二番目
					else if (ii == 1)
					{
						m_ButtonObj02 = ObjTempCell;
						m_ButtonObj02.name = "Item_Dummy02";
						
						m_ButtonObj02.transform.parent = m_ScrollView.transform;
						m_ButtonObj02.SetActive(false);
					}
					//	以降は使用しないので削除
					else
					{
						// Template cells after the second are destroyed so they never show as
						// rows.
						Object.Destroy(ObjTempCell);
					}
				}
			}
		}

		Initialize_DrawInfo();

		// The filled panel stays hidden until StateOpen_Begin shows it.
		m_ObjPanel.SetActive(false);
	}

	//状態オープン
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);

			UITweener[] components = m_ObjPanel.GetComponentsInChildren<UITweener>();
			if (components != null)
			{
				foreach (UITweener tweener in components)
				{
					// Only tweeners in group 100 are restarted; others keep their current state.
					if (tweener.tweenGroup != 100) { continue; }

					tweener.ResetToBeginning();
					tweener.PlayForward();
				}
			}
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Opening moves on to "main" on the next step, which is when Update starts driving the
		// arrows.
		state.RequestState("main");
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	//	状態クローズ
	protected override void StateClose_Begin(sysStateMachine state) { }

	protected override void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			// Hidden rather than destroyed, so the view can be opened again without reloading.
			m_ObjPanel.SetActive(false);
		}

		m_CloseEnd = true;
	}


	private void Initialize_DrawInfo()
	{
		//	賞品の設定
		for (int ii = 0; ii < m_Param.DataReward.Length; ii++)
		{
			appNetElm_RankingList.DataReward reward = m_Param.DataReward[ii];

			if (reward != null)
			{
				AddButton(ii, reward);
			}
		}

		// Reset after all rows are added so the view starts at the first band.
		if (m_ScrollView != null)
		{
			m_ScrollView.ResetPosition();
		}


		GameObject bgObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/scroll");

		if (bgObj != null)
		{
			BoxCollider boxCollider = bgObj.GetComponent<BoxCollider>();

			if (boxCollider != null)
			{
				//	報酬が３つ以下の場合はスクロール機能を無効にする
				if (m_Param.DataReward.Length <= 3)
				{
					// For example, 3 bands disables the background collider and 4 bands enables
					// it.
					boxCollider.enabled = false;
				}
				else
				{
					boxCollider.enabled = true;
				}
			}

		}
	}


	//	ItemListに要素を追加する汎用メソッド
	private GameObject AddButton(int Id, appNetElm_RankingList.DataReward reward)
	{
		// Without the first template no rows can be built, so every band is skipped.
		if (m_ButtonObj01 == null) { return null; }

		GameObject buttonObj = null;

		// Even indexes use the first template and odd ones the second, so rows alternate between
		// the two looks.
		if (Id % 2 == 0)
		{
			buttonObj = OP13Util.InstantiateUIObject(m_ButtonObj01);
		}
		else
		{
			buttonObj = OP13Util.InstantiateUIObject(m_ButtonObj02);
		}

		//	pos保存
		Vector3 tempVec = buttonObj.transform.localPosition;
		Vector3 tempScale = buttonObj.transform.localScale;

		//	親から子に移動			
		buttonObj.transform.parent = m_Grid.transform;
		//	スケールはボタンシートのままにしておく
		buttonObj.transform.localScale = tempScale;

		buttonObj.transform.localPosition = tempVec;

		// Rows are placed 84 units apart going down, overwriting the restored position; index 2
		// sits at y = -168.
		buttonObj.transform.localPosition = new Vector3(0.0f, -84.0f * Id, 0.0f);
		// Names use three digits, so index 7 becomes "List007".
		buttonObj.name = "List" + Id.ToString("000");

		int min_rank = reward.start_rank;
		int? max_rank = reward.end_rank;

		GameObject obj = this.FindObject(buttonObj, "RankNo");
		if (obj != null)
		{
			foreach (Transform childTransform in obj.transform)
			{
				childTransform.gameObject.SetActive(false);
			}

			string param;
			// Rank text: no end rank uses "info01" with the start rank; equal ranks of 1 to 3 show
			// the child named after the rank; other equal ranks use "info00"; a range uses
			// "info02", so start 4 and end 10 formats both numbers.
			if (!max_rank.HasValue)
			{
				param = this.GetUIMessageFromMessageParam("Panel_RankingRewardList", "Label", "info01");
				param = string.Format(param, min_rank);

				this.FindAndSetMessageToLabel(buttonObj, "RankNo/Label", param);

				var objTemp = this.FindObject(obj, "Label");
				if (objTemp != null)
				{
					objTemp.SetActive(true);
				}
			}
			else if (min_rank == max_rank)
			{
				if (min_rank <= 3)
				{
					var objTemp = this.FindObject(obj, min_rank.ToString());
					if (objTemp != null)
					{
						objTemp.SetActive(true);
					}
				}
				else
				{
					param = this.GetUIMessageFromMessageParam("Panel_RankingRewardList", "Label", "info00");
					param = string.Format(param, min_rank);

					this.FindAndSetMessageToLabel(buttonObj, "RankNo/Label", param);

					var objTemp = this.FindObject(obj, "Label");
					if (objTemp != null)
					{
						objTemp.SetActive(true);
					}
				}
			}
			else
			{
				param = this.GetUIMessageFromMessageParam("Panel_RankingRewardList", "Label", "info02");
				param = string.Format(param, min_rank, max_rank);

				this.FindAndSetMessageToLabel(buttonObj, "RankNo/Label", param);

				var objTemp = this.FindObject(obj, "Label");
				if (objTemp != null)
				{
					objTemp.SetActive(true);
				}
			}

		}

		//非表示
		foreach (Transform childTransform in buttonObj.transform)
		{
			// All reward slots start hidden, so a row shows only the slots filled below.
			if (childTransform.gameObject.name.Contains("Reward"))
			{
				childTransform.gameObject.SetActive(false);
			}
		}

		// Slots fill in order star, candy, then items; with no stars, 50 candy and two valid
		// items, candy goes to Reward01 and the items to Reward02 and Reward03.
		int count = 1;
		GameObject rewardObj = null;

		//	星のカウント
		int getStar = reward.get_star;

		if (getStar > 0)
		{
			rewardObj = this.FindObject(buttonObj, "Reward" + count.ToString("00"));

			if (rewardObj != null)
			{
				rewardObj.SetActive(true);

				//	実際のアイコンを探して画像を切り替える
				GameObject icon = this.FindObject(rewardObj, "Icon");

				GameObject frame = this.FindObject(rewardObj, "Item_frame");
				if (frame != null) { frame.SetActive(false); }

				if (icon != null)
				{
					UITexture texture = icon.GetComponent<UITexture>();

					if (texture != null && this.m_RequestPackItem != null)
					{
						var po = this.m_RequestPackItem.LoadPackObject("Item_star.png", typeof(Texture2D));
						if (po != null)
						{
							texture.mainTexture = po.texture;
						}
					}
				}

				//	文言「x1個」
				string getStarNumStr = this.GetUIMessageFromMessageParam("Panel_Present", "Label", "item");
				// The second format argument is empty, so only the amount is shown for the star
				// count.
				getStarNumStr = string.Format(getStarNumStr, getStar.ToString(), string.Empty);

				this.FindAndSetMessageToLabel(rewardObj, "Item_Label", string.Empty);
				this.FindAndSetMessageToLabel(rewardObj, "num_Label", getStarNumStr);

				//	カウントアップ
				++count;
			}
		}


		//	キャンデーのカウント
		int candy = reward.candy;

		// count advances only when a slot was found, so a missing slot does not leave a gap for
		// later rewards.
		if (candy > 0)
		{
			rewardObj = this.FindObject(buttonObj, "Reward" + count.ToString("00"));

			if (rewardObj != null)
			{
				rewardObj.SetActive(true);


				// アイコンを探して画像を切り替える
				GameObject icon = this.FindObject(rewardObj, "Icon");

				var frame = this.FindObject(rewardObj, "Item_frame");
				if (frame != null) { frame.SetActive(false); }

				if (icon != null)
				{
					UITexture texture = icon.GetComponent<UITexture>();

					if (texture != null && this.m_RequestPackItem != null)
					{
						var po = this.m_RequestPackItem.LoadPackObject("Item_candy.png", typeof(Texture2D));
						if (po != null)
						{
							texture.mainTexture = po.texture;
						}
					}
				}

				//	文言「Candy 100個」
				string candyName = this.GetUIMessageFromMessageParam("Common", "Label", "candy");

				string getStarNumStr = this.GetUIMessageFromMessageParam("Panel_Present", "Label", "item");
				getStarNumStr = string.Format(getStarNumStr, candy.ToString(), string.Empty);

				this.FindAndSetMessageToLabel(rewardObj, "Item_Label", candyName);
				this.FindAndSetMessageToLabel(rewardObj, "num_Label", getStarNumStr);

				//	カウントアップ
				++count;
			}
		}

		//	報酬アイテムをリストアップ
		if (reward.item_list != null)
		{
			// Items with no item data or a count of zero or less take no slot.
			foreach (var item in reward.item_list)
			{
				string itemId = item.item_id;
				int itemNum = item.num;

				appItemParam.ItemData data = appItemParam.GetItemData(itemId);

				if (data != null && itemNum > 0)
				{
					rewardObj = this.FindObject(buttonObj, "Reward" + count.ToString("00"));

					if (rewardObj != null)
					{
						rewardObj.SetActive(true);

						//	実際のアイコンを探して画像を切り替える
						GameObject icon = this.FindObject(rewardObj, "Icon");

						var frame = this.FindObject(rewardObj, "Item_frame");

						// The frame is kept only for material items; star and candy always hide
						// it.
						if (frame != null && data.isMaterial == false)
						{
							frame.SetActive(false);
						}

						if (icon != null)
						{
							UITexture texture = icon.GetComponent<UITexture>();

							if (texture != null && this.m_RequestPackItem != null)
							{
								// Loads the same "<icon>.png" name gathered in StateLoad_Begin, so
								// the texture is already in the pack.
								var po = this.m_RequestPackItem.LoadPackObject(data.GetIconName() + ".png", typeof(Texture2D));
								if (po != null)
								{
									texture.mainTexture = po.texture;
								}
							}
						}

						//	文言「item_name x10」
						string itemName = data.GetName();

						string getStarNumStr = this.GetUIMessageFromMessageParam("Panel_Present", "Label", "item");
						getStarNumStr = string.Format(getStarNumStr, itemNum.ToString(), string.Empty);

						this.FindAndSetMessageToLabel(rewardObj, "Item_Label", itemName);
						this.FindAndSetMessageToLabel(rewardObj, "num_Label", getStarNumStr);

						//	カウントアップ
						++count;
					}
				}
			}
		}

		// Instantiated rows are activated here because the templates were left inactive.
		buttonObj.SetActive(true);

		return buttonObj;
	}
}
