/*
 * Shows the items gained after a game as closed treasure boxes in a vertical scroll list, then
 * reveals them one by one. While loading, the base loader fetches the panel prefab and a private
 * icon state machine builds the item list and loads its icons; loading ends only when both are
 * done. StateLoad_End clones one grid row per item. In the main state, a phase switch opens one
 * item per interval, scrolls so the newest row stays visible, and enables scrolling at the end.
 * One button first skips the remaining reveals and then becomes Next, which pops the view and
 * advances the result state; Escape maps to the same actions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Message = sysEventController.Message;

public class appGameResultBoxView : sysViewBase
{
    /// <summary>
    /// Indices for the touch handlers; MAX is the handler count passed to touchEvent.Initialize,
    /// and SKIP and NEXT match the message names set on the button.
    /// </summary>
    private enum TouchEvent
    {
        SKIP,
        NEXT,
        MAX,
    }

	/// <summary>
	/// Sub-phase that StateMain_Main switches on; END has no case there, so once set nothing
	/// further runs in the main loop.
	/// </summary>
	private enum Phase
	{
		START,
		ANIM,
        WAIT,
        IDLE,
		END,
	    NUM,
	}

	private GameObject m_ObjPanel;
	private UILabel m_LabelButton;

	private List<GainItemData> m_GainItemDataList = new List<GainItemData>();

	/// <summary>
	/// Seconds between two item reveals in the ANIM phase.
	/// </summary>
	private readonly float ITEM_OPEN_INTERVAL = 0.5f;

	/// <summary>
	/// Starts in ANIM, so reveals begin as soon as the main state is entered.
	/// </summary>
	private Phase m_Phase = Phase.ANIM;

	/// <summary>
	/// Index of the next item to open, which is also the number already opened; it equals the list
	/// count once every item is revealed.
	/// </summary>
	private int m_CurrentIndex;
    private float m_Time;

	private UIPanel m_Panel;
	private UIGrid m_Grid;
	private UIScrollView m_ScrollView;
	private GameObject m_ScrollDrag;
	private GameObject m_ScrollBarFront;
	private GameObject m_ScrollBarBack;
	/// <summary>
	/// The scroll panel's initial local Y, used as the base that m_TargetPosY is added to when
	/// scrolling.
	/// </summary>
	private float m_DefaultClipOffsetY;
	private float m_TargetPosY;

	private GameObject m_ArrowPrev;
	private GameObject m_ArrowNext;

	#region アイテム画像読み込み
	sysResources.RequestInfo ItemIconReq;
	int ItemIconIndex;
	/// <summary>
	/// Frames spent waiting for the current icon's texture; after more than 200 that icon is
	/// skipped.
	/// </summary>
	int TryCount;
	/// <summary>
	/// Icon names parallel to m_GainItemDataList, so index i in both refers to the same item.
	/// </summary>
	string[] m_ItemloadFile;

	// ステートマシン
	sysStateMachine m_ItemIconState = new sysStateMachine();	
	#endregion

	public appGameResultBoxView(string id) : base(id)
	{
	}

	// 初期化.
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		
		GameManager.Instance.DeleteBoostItemValueList();

		// The button's message name picks the handler, so rebinding it from SKIP to NEXT in
		// ChangeNextButton switches which method runs.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, TouchEvent.SKIP, OnTouchSkip);
		touchEvent.SetProcess(0, TouchEvent.NEXT, OnTouchNext);
	}

	public override void Release()
    {
		// Destroys the instantiated panel before base cleanup so no UI outlives the view.
		if(m_ObjPanel != null) {
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}
		
		base.Release();
	}

    public override void Update()
    {
		base.Update();

		// The references are only set in StateLoad_End, so this guard skips arrow updates until
		// the list exists.
		if (m_Grid != null && m_ArrowPrev != null && m_ArrowNext != null) {
			this.UpdateOnGridForArrow(m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical);
		}
	}

	// 背景の更新関数.
	public override void UpdateBackground(){
		base.UpdateBackground();
	}

	/// <summary>
	/// Sets IDLE first so OpenItem starts no effects for items at index 4 or higher. The loop count
	/// is fixed on entry: with 7 items and 2 opened, it runs 5 times and each call advances
	/// m_CurrentIndex.
	/// </summary>
	private bool OnTouchSkip(Message msg)
	{
		m_Phase = Phase.IDLE;
		for (int i = m_CurrentIndex; i < m_GainItemDataList.Count; i++) {
			OpenItem ();
		}

		ChangeNextButton ();

		return false;
	}

	/// <summary>
	/// Pops this view, plays a sound, advances GameManager to the next result state, and sets END
	/// so the main switch stops acting.
	/// </summary>
	private bool OnTouchNext(Message msg)
	{
		viewController.Pop();
		AudioController.Play("se00");
		GameManager.Instance.NextResultState();
		m_Phase = Phase.END;

		return false;
	}

	protected override void StateChange(sysStateMachine state)
    {
    }

    /// <summary>
    /// Starts the prefab request and the icon state machine together so both load in parallel.
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
		loader.RequestResource("GameResultBox", "Prefabs/UI/Game/Panel_ResultGainItem.prefab", typeof(GameObject) );
		ItemIconStateInitialize ();
    }

    protected override void StateLoad_Main(sysStateMachine state)
    {
		// The icon state machine is ticked only here, so icon loading runs only during the load
		// state; leaving it needs both the prefab and the icons done.
		m_ItemIconState.Update ();

		if ( loader.IsLoaded() && m_ItemIconState.GetCurrentStateName() == "idle" ){
            m_State.RequestState("idle");
        }
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
		// ロードしたリソースを取得.
		sysLoader.RequestInfo info = loader.GetRequestInfo("GameResultBox");
		if(info != null){
			UnityEngine.Object obj = info.asset;
			if(obj != null) {
				// ResourceからGameObjectに.
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);
				if(m_ObjPanel != null) {
					// 親のビューに合わせる.
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;
				}
				// リクエスト情報を削除.
				loader.RemoveRequestInfo(info);
			}
		}
			
		// 受領ボタン
		if(m_ObjPanel != null) {
			// The button starts by sending SKIP; its label comes from the message table, falling
			// back to a fixed Japanese string when the table is missing.
			this.SetViewButtonMessage(m_ObjPanel, "SKIP", "Window/Button_Group/01");
			GameObject obj1 = this.FindObject(m_ObjPanel, "Window/Button_Group/01/skip/Label");
			if(obj1 != null) {
				m_LabelButton = obj1.GetComponent<UILabel>();
				if(m_LabelButton != null) {
					appMessageParam.MessageArray array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Game");
					if(array != null) {
						m_LabelButton.text = array.GetString("ResultGainItem", "skip");
					} else {
						m_LabelButton.text = "スキップ";
					}
				}
			}

			// Rows are built only when there are items to show.
			if(m_GainItemDataList.Count > 0) {
				UIPanel rootPanel = m_ObjPanel.GetComponent<UIPanel>();

				// ScrollView
				GameObject objScroll = this.FindObject(m_ObjPanel, "Window/Window/ScrollViewRoot/ScrollView");
				m_Panel = objScroll.GetComponent<UIPanel>();
				if(m_Panel != null) {
					// The clip panel is drawn one depth above the root panel, and its clipOffset
					// starts at the negative of its local Y, the pairing the scroll lerps in
					// StateMain_Main keep.
					m_Panel.depth = rootPanel.depth + 1;
					m_DefaultClipOffsetY = m_Panel.transform.localPosition.y;
					m_Panel.clipOffset = new Vector2(0.0f, -m_DefaultClipOffsetY);
				}

				m_ScrollView = objScroll.GetComponent<UIScrollView>();

				// ScrollBar
				GameObject objScrollBarDrag = this.FindObject(m_ObjPanel, "Window/Window/ScrollViewRoot/Scroll");
				if(objScrollBarDrag != null) {
					m_ScrollDrag = objScrollBarDrag;
					// Drag scrolling stays off until the IDLE phase, which re-enables it for lists
					// with more than four items.
					if(m_ScrollDrag.collider.enabled == true) {
						m_ScrollDrag.collider.enabled = false;
					}
				}
				m_ScrollBarFront = this.FindObject(m_ObjPanel, "Window/Window/ScrollBar/Foreground");
				m_ScrollBarBack = this.FindObject(m_ObjPanel, "Window/Window/ScrollBar/Background");
				
				// Button
				GameObject objGrid = this.FindObject(m_ObjPanel, "Window/Window/ScrollViewRoot/ScrollView/Grid");
				if(objGrid != null) {
					m_Grid = objGrid.GetComponent<UIGrid>();
					if(m_Grid != null) {
						// The grid's first child is the row template: row 0 reuses it and the rest
						// are clones. "001" in its name becomes the 1-based index, so i = 11 gives
						// "012".
						if(objGrid.transform.childCount > 0) {
							// 1つ目を基準とする
							GameObject standardObj = objGrid.transform.GetChild(0).gameObject;

							for(int i = 0; i < m_GainItemDataList.Count; i++) {
								GameObject newObj = standardObj;
								if(i > 0) {
									newObj = OP13Util.InstantiateUIObject(standardObj);
								}

								string newName = standardObj.name.Replace("001", (i + 1).ToString("000"));
								newObj.name = newName;
								newObj.transform.parent = objGrid.transform;
								newObj.transform.localPosition = Vector3.zero;
								newObj.transform.localScale = Vector3.one;

								GameObject objIcon = this.FindObject(newObj, "Icon");
								m_GainItemDataList[i].SpriteIcon = objIcon.GetComponent<UISprite>();
								if(m_GainItemDataList[i].SpriteIcon != null) {
									// Rarity picks the closed-box sprite now and stores the frame
									// shown when the item opens; any other rarity keeps the N
									// sprite and frame.
									int rarity = (int)m_GainItemDataList[i].ItemData.GetRarity();
									string iconName = "result_list_treasurebox";
									string frameName = "Item_Frame_N";
									switch((appItemParam.ItemData.Rarity)rarity) {
									case appItemParam.ItemData.Rarity.RARE:
										iconName = "result_list_treasureboxRare";
										frameName = "Item_Frame_R";
										break;
									case appItemParam.ItemData.Rarity.SUPERRARE:
										iconName = "result_list_treasureboxSuperRare";
										frameName = "Item_Frame_SR";
										break;
									}
									m_GainItemDataList[i].SpriteIcon.spriteName = iconName;
									m_GainItemDataList[i].FrameName = frameName;
									
								}

								// The opened-item view stays hidden and the name reads "?????"
								// until OpenItem reveals the row.
								m_GainItemDataList[i].ItemIconTexObjRoot = this.FindObject(newObj, "Item");
								if(m_GainItemDataList[i].ItemIconTexObjRoot != null) {
									m_GainItemDataList[i].ItemIconTexObjRoot.SetActive(false);
								}

								GameObject objName = this.FindObject(newObj, "Name");
								m_GainItemDataList[i].LabelName = objName.GetComponent<UILabel>();
								if(m_GainItemDataList[i].LabelName != null) {
									m_GainItemDataList[i].LabelName.text = "?????";
								}

								m_GainItemDataList[i].EffectObj = this.FindObject(newObj, "Effect");
								if(m_GainItemDataList[i].EffectObj != null) {
									m_GainItemDataList[i].EffectObj.SetActive(false);
								}
							}
							
							// Lays out the rows only after every row has been parented to the
							// grid.
							m_Grid.Reposition();
						}
					}
				}
			}

			// Both arrows start hidden; Update's UpdateOnGridForArrow controls them afterwards.
			m_ArrowPrev = this.FindObject(m_ObjPanel, "Window/Window/ScrollButton/up");
			if(m_ArrowPrev != null) {
				m_ArrowPrev.SetActive(false);
			}
			m_ArrowNext = this.FindObject(m_ObjPanel, "Window/Window/ScrollButton/down");
			if(m_ArrowNext != null) {
				m_ArrowNext.SetActive(false);
			}
		}
	}

    protected override void StateOpen_Begin(sysStateMachine state)
    {
	}

	protected override void StateOpen_Main(sysStateMachine state)
    {
		// Waits until the state time reaches IN_ANM_TIME, then moves to the main state.
		float alpha = state.time / sysViewBase.IN_ANM_TIME;
        if (alpha >= 1.0f) {
            alpha = 1.0f;
            state.RequestState("main");
        }
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
		// Shows the panel once opening finishes and sets m_OpenEnd for the base view.
		if (m_ObjPanel != null && !m_ObjPanel.activeSelf) {
			m_ObjPanel.SetActive (true);
		}

		// オープンが終わったことをセット
		m_OpenEnd = true;
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {

    }

    protected override void StateClose_Main(sysStateMachine state)
    {
		// Waits OUT_ANM_TIME, then returns to idle, and StateClose_End hides the panel.
		float alpha = 1.0f - (state.time / sysViewBase.OUT_ANM_TIME);
        if (alpha <= 0.0f) {
            alpha = 0.0f;
            state.RequestState("idle");
        }
    }

    protected override void StateClose_End(sysStateMachine state)
    {
		// エンドが終わったことをセット
		m_CloseEnd = true;

		if (m_ObjPanel != null && m_ObjPanel.activeSelf) {
			m_ObjPanel.SetActive (false);
		}
    }

    protected override void StateMain_Begin(sysStateMachine state)
    {
        // Input is accepted only while in the main state; StateMain_End disables it again.
        OnInputEnable();
		m_Time = 0.0f;
	}

    protected override void StateMain_Main(sysStateMachine state)
    {
		switch (m_Phase) {
		case Phase.START:
			// Holds for 1.5 seconds with the scrollbar colliders off before reveals begin.
			m_ScrollBarFront.collider.enabled = false;
			m_ScrollBarBack.collider.enabled = false;
			m_Time += sysTimerManager.DeltaTime;
			if (m_Time >= 1.5f) {
				m_Phase = Phase.ANIM;
				m_Time = 0.0f;
			}
			break;
		case Phase.ANIM:
			m_Time += sysTimerManager.DeltaTime;
			// Opens one item per interval; when OpenItem reports none left, the button turns into
			// Next and the phase moves to WAIT for the scroll to settle.
			if (m_Time >= ITEM_OPEN_INTERVAL) {
				if (OpenItem ()) {
					ChangeNextButton ();
					m_Phase = Phase.WAIT;
				}

				// Keeps the newest row in the fifth visible slot. For example, with m_CurrentIndex
				// 6 and cellHeight 100, the target is (6 - 4) * 100 = 200.
				if (m_CurrentIndex > 4 && m_Panel != null && m_Grid != null) {
					m_TargetPosY = (m_CurrentIndex - 4) * m_Grid.cellHeight;
				}
				m_Time = 0.0f;
			}

			if (m_Panel != null) {
				Vector3 pos = m_Panel.transform.localPosition;
				// Each frame closes 30% of the remaining distance. The position and clipOffset
				// move by opposite amounts, so the content scrolls inside a fixed visible window.
				pos.y = Mathf.Lerp (pos.y, m_DefaultClipOffsetY + m_TargetPosY, 0.3f);
				m_Panel.transform.localPosition = pos;

				// 描画区切り位置も変更しないとμGUIで掃く制御に失敗する
				Vector2 clipPos = m_Panel.clipOffset;
				clipPos.y = Mathf.Lerp (clipPos.y, -m_DefaultClipOffsetY - m_TargetPosY, 0.3f);
				m_Panel.clipOffset = clipPos;
			}

			if (m_CurrentIndex > 4 && m_ScrollView != null) {
				m_ScrollView.UpdateScrollbars ();
			}

			// Scrollbar colliders stay off during reveals so the user cannot drag the list.
			m_ScrollBarFront.collider.enabled = false;
			m_ScrollBarBack.collider.enabled = false;
			break;
		case Phase.WAIT:
			if (m_Panel != null) {
				Vector3 pos = m_Panel.transform.localPosition;
				float prevValue = pos.y;
				pos.y = Mathf.Lerp (pos.y, m_DefaultClipOffsetY + m_TargetPosY, 0.3f);
				m_Panel.transform.localPosition = pos;
				
				// 描画区切り位置も変更しないとμGUIで掃く制御に失敗する
				Vector2 clipPos = m_Panel.clipOffset;
				clipPos.y = Mathf.Lerp (clipPos.y, -m_DefaultClipOffsetY - m_TargetPosY, 0.3f);
				m_Panel.clipOffset = clipPos;

				// The scroll is treated as settled once it moves less than 0.1 units in a frame.
				if (Mathf.Abs (prevValue - pos.y) < 0.1f) {
					m_Phase = Phase.IDLE;
				}
			}
			break;
		case Phase.IDLE:
			// Drag scrolling is enabled only for more than four items, and scrollbar colliders are
			// turned on every frame in this phase.
			if (m_GainItemDataList.Count > 4) {
				if (m_ScrollDrag != null) {
					if (m_ScrollDrag.collider.enabled == false) {
						m_ScrollDrag.collider.enabled = true;
					}
				}

			}
			m_ScrollBarFront.collider.enabled = true;
			m_ScrollBarBack.collider.enabled = true;
			break;
		}

		// The back key is checked every main-state frame; OnClickAndroidBackKey decides by phase.
		CheckAndroidBackKey();
    }

    protected override void StateMain_End(sysStateMachine state)
    {
        OnInputDisable();
    }

	/// <summary>
	/// Returns true when no items remain to open, whether that was already so on entry or became so
	/// after opening this one.
	/// </summary>
	private bool OpenItem()
	{
		if (m_CurrentIndex >= m_GainItemDataList.Count) {
			return true;
		}
			
		AudioController.Play("se64");

		if (m_GainItemDataList[m_CurrentIndex].EffectObj != null) {
			GameObject effobj = m_GainItemDataList[m_CurrentIndex].EffectObj;
			// For the first four rows, the effect is moved under the scroll view and hidden after
			// 1.5 seconds; the null test in the callback also catches a destroyed object, since
			// Unity treats destroyed objects as equal to null.
			if(m_CurrentIndex < 4) {
				effobj.transform.parent = m_ScrollView.transform;
				effobj.SetActive(true);
				Common.Instance.ExecuteLater(1.5f, () => {
					if (effobj != null) {
						effobj.SetActive(false);
					}
				});
			} else {
				// Later rows play their effect only during timed reveals, so skipping opens them
				// without effects.
				if (m_Phase != Phase.IDLE) {
					effobj.SetActive(true);
					Common.Instance.ExecuteLater(1.5f, () => {
						if (effobj != null) {
							effobj.SetActive(false);
						}
					});
				}
			}
		}

		// 格納スプライト
		if(m_GainItemDataList[m_CurrentIndex].SpriteIcon != null) {
			// Hides the closed box and shows the opened item with its loaded texture and rarity
			// frame; the texture stays null if its icon was never loaded.
			m_GainItemDataList[m_CurrentIndex].SpriteIcon.gameObject.SetActive(false);
		}
		// 開封アイコン
		if(m_GainItemDataList[m_CurrentIndex].ItemIconTexObjRoot != null) {
			GameObject iconRoot = m_GainItemDataList[m_CurrentIndex].ItemIconTexObjRoot;
			iconRoot.SetActive(true);

			GameObject obj = this.FindObject(iconRoot, "Icon");
			if(obj != null) {
				UITexture puiTexture = obj.GetComponent<UITexture>();
				if(puiTexture != null) {
					puiTexture.mainTexture = m_GainItemDataList[m_CurrentIndex].texture;
				}
			}

			GameObject objFrame = this.FindObject(iconRoot, "Item_frame");
			if(objFrame != null) {
				UISprite puiSprite = objFrame.GetComponent<UISprite>();
				if(puiSprite != null) {
					puiSprite.spriteName = m_GainItemDataList[m_CurrentIndex].FrameName;
				}
			}
		}
		if(m_GainItemDataList[m_CurrentIndex].LabelName != null) {
			string name = m_GainItemDataList[m_CurrentIndex].ItemData.GetName();
			int count = m_GainItemDataList[m_CurrentIndex].Count;
			// The label reads as the item name, "×", then the count.
			m_GainItemDataList[m_CurrentIndex].LabelName.text = name + "×" + count;
		}

		m_CurrentIndex++;
		if (m_CurrentIndex >= m_GainItemDataList.Count) {
			return true;
		}

		return false;
	}

	private void ChangeNextButton()
	{
		// Rebinds the same button to NEXT and relabels it from the Common table, with a fixed
		// fallback.
		this.SetViewButtonMessage(m_ObjPanel, "NEXT", "Window/Button_Group/01");
		if(m_LabelButton != null) {
			appMessageParam.MessageArray array = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");
			if(array != null) {
				m_LabelButton.text = array.GetString("Button", "next");
			} else {
				m_LabelButton.text = "次へ";
			}
		}

	}

	private void ItemIconStateInitialize()
	{
		m_ItemIconState.AddState("load", StateIconLoad_Begin, StateIconLoad_Main, StateIconLoad_End);
		m_ItemIconState.AddState("set", StateIconSet_Begin, StateIconSet_Main, StateIconSet_End);
		// idle has no callbacks; it is the state StateLoad_Main waits for.
		m_ItemIconState.AddState("idle", null, null, null);
		
		m_ItemIconState.RequestState("load");
	}
	
	private void StateIconLoad_Begin(sysStateMachine state)
	{
		// Merges GameItem's material items into the list, matching an existing entry by the
		// ItemData reference; matches get their count updated and others are appended with the
		// count from GameItem.
		appItemParam.ItemData[] matItems = GameItem.Instance.GetMatItems ();
		if(matItems != null && matItems.Length > 0) {
			for(int i = 0; i < matItems.Length; i++) {
				int count = GameItem.Instance.GetItemCount(matItems[i].GetId());
				
				bool hit = false;
				for(int j = 0; j < m_GainItemDataList.Count; j++) {
					// Casting to object forces a reference comparison rather than any overloaded
					// equality.
					if((object)m_GainItemDataList[j].ItemData == (object)matItems[i]) {
						m_GainItemDataList[j].SetCount(count);
						hit = true;
						break;
					}
				}
				
				if(!hit) {
					GainItemData addData = new GainItemData(matItems[i]);
					addData.SetCount(count);
					m_GainItemDataList.Add(addData);
				}
			}
		}
		
		// 画像設定
		int num = m_GainItemDataList.Count;
		m_ItemloadFile = new string[num];
		
		for (int i = 0; i < num; i++) {
			string itemId = m_GainItemDataList[i].ItemData.GetId();
			m_ItemloadFile[i] = appItemParam.GetItemData(itemId).GetIconName ();
		}
		
		// One pack request loads every icon named in m_ItemloadFile.
		ItemIconReq = appResources.instance.LoadCommonPack("Common2/GUI/Item.pack", m_ItemloadFile, null, false);
	}
	
	private void StateIconLoad_Main(sysStateMachine state)
	{
		// Without a request, loading goes straight to idle and every texture stays null.
		if (ItemIconReq == null) {
			m_ItemIconState.RequestState("idle");
			return;
		}
		
		// Textures are read only after the pack request stops being busy.
		if(ItemIconReq.isBusy == false) {
			m_ItemIconState.RequestState("set");
		}		
	}
	
	private void StateIconLoad_End(sysStateMachine state)
	{
		
	}
	
	private void StateIconSet_Begin(sysStateMachine state)
	{
		ItemIconIndex = 0;
	}
	
	private void StateIconSet_Main(sysStateMachine state)
	{
		// The counter is checked before the bounds test. For example, if item 2's texture never
		// appears, on the 201st try TryCount resets and the index moves to 3.
		TryCount++;
		
		if(TryCount > 200) {
			TryCount = 0;
			ItemIconIndex++;
			return;
		}
		
		if(ItemIconIndex >= m_ItemloadFile.Length) {
			m_ItemIconState.RequestState("idle");
			return;
		}
		
		// Each frame tries to fetch the current icon as a texture from the pack; success stores it
		// on the matching row and moves to the next index.
		sysResources.PackObject packObj = ItemIconReq.LoadPackObject(m_ItemloadFile[ItemIconIndex] + ".png", typeof(Texture2D), false);
		
		if(packObj != null && packObj.texture != null) {
			m_GainItemDataList[ItemIconIndex].texture = packObj.texture;
			
			TryCount = 0;
			ItemIconIndex++;
		}
		
	}
	
	private void StateIconSet_End(sysStateMachine state)
	{
		// Unloads the pack request after the set state has assigned the textures.
		ItemIconReq.Unload ();
	}
	
    #region Sub Class
	/// <summary>
	/// Per-row data: the item, references to its row widgets, the opened frame name, the icon
	/// texture, and the count, which defaults to 1.
	/// </summary>
	private class GainItemData
	{
		private appItemParam.ItemData m_ItemData;

		public UISprite SpriteIcon;
		public UILabel LabelName;
		public GameObject EffectObj;

		public GameObject ItemIconTexObjRoot;
		public string FrameName;

		public Texture2D texture;

		private int m_Count = 1;
		
		public GainItemData(appItemParam.ItemData data)
		{
			m_ItemData = data;
			m_Count = 1;
		}
		
		public GainItemData(string itemId)
		{
			// Looks the item up as material data by its id.
			m_ItemData = appItemParam.GetItemMatData(itemId);
			m_Count = 1;
		}

		public appItemParam.ItemData ItemData
		{
			get { return m_ItemData; }
		}

		public int Count
		{
			get { return m_Count; }
		}
		
		public void SetCount(int num)
		{
			m_Count = num;
		}

		public void EffectPlay()
		{
			EffectObj.SetActive(true);
		}
	}
	#endregion

	#region Android Back Key
	private void CheckAndroidBackKey()
	{
		// The back key is ignored while a network connection or Facebook operation is in progress.
		if (appNetwork.instance != null && appNetwork.instance.IsConnecting ) {
			return;
		}
		if (FaceBookData.instance != null && FaceBookData.instance.IsBusy ) {
			return;
		}
		if(Input.GetKeyDown(KeyCode.Escape) == true) {
			this.OnClickAndroidBackKey();
		}
	}
	private void OnClickAndroidBackKey()
	{
		// Back acts as Skip during reveals and as Next once idle; in the START, WAIT and END
		// phases it does nothing.
		if (m_Phase == Phase.ANIM) {
			OnTouchSkip(null);
		}
		else if (m_Phase == Phase.IDLE) {
			OnTouchNext(null);
		}
	}
	#endregion
}
