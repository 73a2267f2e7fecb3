/*
 * Shows, after a game result, how this round raises the dressing level of each equipped item, then
 * moves on to the next result step. Loading runs two state machines together: the view's own load
 * state requests the panel prefab, while m_ItemIconState loads icons for the equipped body, hand
 * and face items from a pack. The panel is built only once both are done. Panel_Initialize creates
 * one EquipGameObject per equipped item, and each one holds the level and XP before and after the
 * gain. If no item's XP changed, opening skips the panel and closes at once; otherwise
 * StateMain_Main animates the gauges, refreshes the bonus text and then shows the OK button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class appGameAddDressingXPView : appViewBase
{
	public appGameAddDressingXPView(string id) : base(id)
	{

	}

	/// <summary>
	/// The callback runs when the view closes; without it, closing hands control to
	/// GameManager.NextResultState instead.
	/// </summary>
	public appGameAddDressingXPView(string id, System.Action onClose) : base(id)
	{
		m_OnClose = onClose;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		GameSetting.Instance.CheckNewEquipCreatable();

		// TouchEvent
		{
			touchEvent.Initialize((int)TouchEvent.MAX);
			// Registers a single touch slot; the "NEXT" message set on the OK button in
			// Panel_Initialize reaches OnTouchNext through it.
			touchEvent.SetProcess((int)TouchEvent.NEXT, TouchEvent.NEXT, OnTouchNext);
		}
	}

	public override void Release()
	{
		// The panel is instantiated in StateLoad_End and owned by this view, so it is destroyed
		// here before the base release runs.
		if (m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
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

	/// <summary>
	/// Pops this view first, then either runs the close callback or advances the result flow. The
	/// Escape key in the WAIT phase also ends up here, with a null message. Always returns false.
	/// </summary>
	private bool OnTouchNext(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		viewController.Pop();

		if (m_OnClose != null)
		{
			m_OnClose();
		}
		else
		{
			GameManager.Instance.NextResultState();
		}
		return false;
    }

	protected override void StateChange(sysStateMachine state)
	{

	}
	
	protected override void StateConnect_Begin(sysStateMachine state)
	{
	}
	
	protected override void StateConnect_Main(sysStateMachine state)
	{
		// There is nothing to connect, so the view goes straight to loading.
		state.RequestState("load");
	}
	
	protected override void StateConnect_End(sysStateMachine state)
	{
	}
	
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// パネル読みこみ
		loader.RequestResource("dressLevel", "Prefabs/UI/Panel_DressLevel.prefab", typeof(GameObject));

		// Starts the icon state machine alongside the prefab load; StateLoad_Main steps it every
		// frame.
		ItemIconStateInitialize();
	}
	
	protected override void StateLoad_Main(sysStateMachine state)
	{
		// m_ItemIconState is stepped here by hand each frame. Leaving load needs both the prefab
		// loaded and the icon machine in idle, which makes sure m_IconTexture is filled before
		// StateLoad_End calls Panel_Initialize and AddItem reads it.
		m_ItemIconState.Update();
		if(loader.IsLoaded() && m_ItemIconState.GetCurrentStateName() == "idle")
		{
			m_State.RequestState("idle");
		}
	}
	
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo loadInfo = loader.GetRequestInfo("dressLevel");
		if(loadInfo != null)
		{
			UnityEngine.Object obj = loadInfo.asset;
			if(obj != null)
			{
				// The panel is parented to the main anchor with unit scale and then set up. The
				// load request is removed whether or not instantiation worked.
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);
				if(m_ObjPanel != null)
				{
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;

					Panel_Initialize();
				}
				loader.RemoveRequestInfo(loadInfo);
			}
		}
	}
	
	private void Panel_Initialize()
	{
		// ボタンコールバック設定
		this.SetViewButtonMessage(m_ObjPanel, "NEXT", "Anchor_TopCenter/Window/Button/Ok");

		// 着替えボーナス
		InitializeDressingBonusLabel();

		// 装備 
		GameObject itemgridObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Grid");
		if (itemgridObj != null)
		{
			m_Grid = itemgridObj.GetComponent<UIGrid>();

			// Dummy
			m_ItemDummy = this.FindObject(itemgridObj, "dress01");
			// The first grid entry serves as the template. It is hidden, moved out of the grid so
			// Reposition does not lay it out, and renamed; AddItem clones it once per equipped
			// item.
			if (m_ItemDummy != null)
			{
				m_ItemDummy.SetActive(false);
				m_ItemDummy.transform.parent = m_ObjPanel.transform;
				m_ItemDummy.name = "ItemDummy";
			}

			int currCandy = GameItem.Instance.GetCandy();
			int bonus = GameManager.Instance.OvertakingBonus;
			// Sum of current candy and the overtaking bonus, e.g. 120 + 30 = 150, handed to each
			// EquipGameObject.
			long gainXP = currCandy + bonus;

			int itemCount = 0;

			string[] tableKeys = new string[3];
			tableKeys[0] = appUserParam.current.GetUseEquip_BodyID();
			tableKeys[1] = appUserParam.current.GetUseEquip_HandID();
			tableKeys[2] = appUserParam.current.GetUseEquip_FaceID();
			
			// Uses the same key filter as StateIconLoad_Begin, so empty slots and ids without
			// "Equip" are skipped. itemCount grows only for items found in the user's equip data,
			// and it is used as the index into m_IconTexture.
			for(int i = 0; i < tableKeys.Length; i ++)
			{
				if(string.IsNullOrEmpty(tableKeys[i]))
				{
					continue;
				}
				
				if(tableKeys[i].Contains("Equip"))
				{
					appUserParam.HaveEquipItem equipItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, tableKeys[i]) as appUserParam.HaveEquipItem;
					if(equipItem != null)
					{
						AddItem(itemCount, equipItem, gainXP);
						itemCount ++;
					}
				}
			}
			
			m_Grid.Reposition();

			// The panel is shown only if at least one item's XP before the gain differs from its
			// XP after; StateOpen_Main reads this flag.
			m_WillShowing = false;
			foreach(EquipGameObject data in m_EquipDataList)
			{
				if(data.WillShowUI())
				{
					m_WillShowing = true;
				}
			}
		}

		// デフォルトボタン
		GameObject okbtnObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Button/Ok");
		if (okbtnObj != null)
		{
			m_ButtonOk = okbtnObj.GetComponent<UIButton>();
			// OK stays hidden until the gauge animation finishes in StateMain_Main.
			m_ButtonOk.gameObject.SetActive(false);
		}

		// The whole panel stays hidden until StateOpen_Main decides to show it.
		m_ObjPanel.SetActive(false);
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}
	
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// With nothing to animate, the view never enters main. With a callback it pops itself and
		// runs the callback; without one it only advances the result state. In both cases it then
		// drops to idle.
		if(m_WillShowing)
		{
			state.RequestState("main");
			if(m_ObjPanel != null && !m_ObjPanel.activeSelf)
			{
				m_ObjPanel.SetActive(true);
			}
		}
		else
		{
			if (m_OnClose != null)
			{
				viewController.Pop();
				m_OnClose();
			}
			else
			{
				GameManager.Instance.NextResultState();
			}
			m_Open = false;
			state.RequestState("idle");
		}
	}
	
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}
	
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}
	
	protected override void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}
	
	protected override void StateClose_End(sysStateMachine state)
	{
		if(m_ObjPanel != null && m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		// Input is enabled only while in main, and StateMain_End disables it again.
		OnInputEnable();
	}
	
	protected override void StateMain_Main(sysStateMachine state)
	{
		// Phases run START, ANIM_EXPSTART, ANIM_EXP, WAIT; each of the first two waits until
		// state.time passes 0.5 seconds.
		switch(m_Phase)
		{
		case Phase.START:
			// 演出開始
			if(state.time > 0.5f)
			{
				m_Phase = Phase.ANIM_EXPSTART;
			}
			break;

		case Phase.ANIM_EXPSTART:
			// バーEXPアニメ開始
			if(state.time > 0.5f)
			{
				// se07 plays only if some item will actually gain XP within its current level; it
				// is stopped 0.3 seconds after all gauges finish.
				if(CheckWillUpdateEXP())
				{
					AudioController.Play("se07");
				}
				
				m_Phase = Phase.ANIM_EXP;
			}
			break;

		case Phase.ANIM_EXP:
			// バーEXPアニメ
			
			// 演出終了
			bool allFin = true; 
			// Each item's Update advances one step. The loop never stops early, so every gauge
			// moves every frame until all of them report done.
			for(int i = 0; i < m_EquipDataList.Count; i ++)
			{
				if(!m_EquipDataList[i].Update())
				{
					allFin = false;
				}
			}
			if(allFin && m_ButtonOk != null)
			{
				MonoBehaviourExtensionMethods.ExecuteLater(Common.Instance, 0.3f, () => {
					AudioController.Stop("se07");
				});
				
				// Swaps the bonus text from the values before the gain to the current ones once
				// the animation ends.
				UpdateDressingBonusLabel();
				m_ButtonOk.gameObject.SetActive(true);
				m_Phase = Phase.WAIT;
			}
			break;

		case Phase.WAIT:
			// The back key is read only in WAIT, after the OK button is visible.
			CheckAndroidBackKey();
			break;
		}
	}
	
	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();
	}

	private void ItemIconStateInitialize()
	{
		// Icon loading runs load, then set, then idle; StateLoad_Main waits for idle.
		m_ItemIconState.AddState("load", new sysStateMachine.StateMethod(StateIconLoad_Begin), new sysStateMachine.StateMethod(StateIconLoad_Main), new sysStateMachine.StateMethod(StateIconLoad_End));
		m_ItemIconState.AddState("set", new sysStateMachine.StateMethod(StateIconSet_Begin), new sysStateMachine.StateMethod(StateIconSet_Main), new sysStateMachine.StateMethod(StateIconSet_End));
		m_ItemIconState.AddState("idle");
		
		m_ItemIconState.RequestState("load");
	}
	
	private void StateIconLoad_Begin(sysStateMachine state)
	{
		
		string[] tableKeys = new string[3];
		tableKeys[0] = appUserParam.current.GetUseEquip_BodyID();
		tableKeys[1] = appUserParam.current.GetUseEquip_HandID();
		tableKeys[2] = appUserParam.current.GetUseEquip_FaceID();
		
		int maxNum = 0;
		for(int i = 0; i < tableKeys.Length; i ++)
		{
			if(string.IsNullOrEmpty(tableKeys[i]))
			{
				continue;
			}
			
			if(tableKeys[i].Contains("Equip"))
			{
				maxNum ++;
			}
		}

		// The first pass counts matching keys so both arrays are sized exactly. The second pass
		// fills in file names as the id plus ".png", in body, hand, face order.
		m_ItemloadFile = new string[maxNum];
		m_IconTexture = new Texture2D[maxNum];

		int num = 0; 
		for(int i = 0; i < tableKeys.Length; i ++)
		{
			if(string.IsNullOrEmpty(tableKeys[i]))
			{
				continue;
			}
			
			if(tableKeys[i].Contains("Equip"))
			{
				m_ItemloadFile[num] = tableKeys[i] + ".png";
				num ++;
			}
		}

		ItemIconReq = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", m_ItemloadFile);
	}
	
	private void StateIconLoad_Main(sysStateMachine state)
	{
		// Without a request the set step is skipped, and every texture slot stays null.
		if(ItemIconReq == null)
		{
			m_ItemIconState.RequestState("idle");
			return;
		}
		
		if(!ItemIconReq.isBusy)
		{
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
		// Each frame tries to fetch the current icon. After more than 200 frames without a
		// texture, the index moves on and that slot stays null. Once the index passes the last
		// file the machine goes idle, which runs StateIconSet_End and unloads the pack.
		TryCount ++;
		if(TryCount > 200)
		{
			TryCount = 0;
			ItemIconIndex ++;
			return;
		}

		if(ItemIconIndex >= m_ItemloadFile.Length)
		{
			m_ItemIconState.RequestState("idle");
			return;
		}
		
		sysResources.PackObject packObj = ItemIconReq.LoadPackObject(m_ItemloadFile[ItemIconIndex], typeof(Texture2D));
		if(packObj != null && packObj.texture != null)
		{
			m_IconTexture[ItemIconIndex] = packObj.texture;
			
			TryCount = 0;
			ItemIconIndex ++;
		}
	}
	
	private void StateIconSet_End(sysStateMachine state)
	{
		ItemIconReq.Unload();
	}

	private void AddItem(int Id, appUserParam.HaveEquipItem Item, long gainXP)
	{
		// Without the template no row is made, so this item gets no EquipGameObject and takes no
		// part in the animation or in the show check.
		if (m_ItemDummy == null)
		{
			return;
		}

		GameObject itemObj = OP13Util.InstantiateUIObject(m_ItemDummy);
		itemObj.transform.parent = m_Grid.transform;
		itemObj.transform.localScale = Vector3.one;
		// Rows are named Item000, Item001 and so on.
		itemObj.name = "Item" + Id.ToString("000");
		
		// アイコン
		GameObject iconObj = this.FindObject(itemObj, "Icon");
		if (iconObj != null)
		{
			UITexture icon = iconObj.GetComponent<UITexture>();
			if(icon != null)
			{
				// Id must fall within m_IconTexture, whose textures sit in the order their keys
				// were listed in StateIconLoad_Begin.
				Texture2D tex = m_IconTexture[Id];
				icon.mainTexture = tex;
			}
		}

		itemObj.SetActive(true);

		EquipGameObject data = new EquipGameObject(this, itemObj, Item, gainXP);
		data.InitializeUI();
		m_EquipDataList.Add(data);
	}

	private bool CheckWillUpdateEXP()
	{
		for(int i = 0; i < m_EquipDataList.Count; i ++)
		{
			if(m_EquipDataList[i].WillAddEXP())
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Holds one item's gauge: its level and XP before the gain (Now) and after it (Post), plus the
	/// XP bounds of the level shown. Update moves Now toward Post one step per frame.
	/// </summary>
	private class EquipGameObject
	{
		private sysViewBase m_view;
		private string m_DressingKey;

		private int levelNow = 0;
		private int levelPost = 0;

		private long expNow = 0;
		private long expPost = 0;

		private long expMin = 0;
		private long expMax = 0;

		private GameObject gaugeRoot;

		public EquipGameObject(sysViewBase view, GameObject obj, appUserParam.HaveEquipItem Item, long gainXP)
		{
			m_view = view;

			if (obj != null)
			{
				m_DressingKey = appUserParam.DRESSING_TABLE_KEY;
			
				if(!string.IsNullOrEmpty(Item.Id))
				{
					// 名前
					string equipName = appEquipmentDB.GetEquipData(Item.Id).GetName();

					// ランク
					int rank = Item.Rank.Value;
					// Rank 1 shows the plain name; rank 3 appends " +2".
					if(rank > 1)
					{
						equipName += " +" + (rank - 1);
					}

					m_view.FindAndSetMessageToLabel(obj, "Label", equipName);

					// バックアップ状態で取得
					appNetworkElement.DataEquipment backupData = appUserParam.current.GetBackupEquip(Item.Id);
					// Start values come from the backed-up equipment data when it exists, so the
					// gauge starts at the level before the gain. Without a backup, both ends are
					// equal and nothing animates.
					if(backupData != null)
					{
						this.expNow = backupData.dressing_exp;
						this.levelNow = backupData.dressing_lv;
					}
					else
					{
						this.expNow = Item.TotalXP;
						this.levelNow = (int)Item.DressingLevel;
					}

					this.expPost = Item.TotalXP;
					this.levelPost = (int)Item.DressingLevel;

					UpdateExpInfo();
				}

				gaugeRoot = m_view.FindObject(obj, "Gauge");
			}
		}

		/// <summary>
		/// Any difference between start and end XP means the panel should be shown.
		/// </summary>
		public bool WillShowUI()
		{
			if(this.expNow != this.expPost)
			{
				return true;
			}
			return false;
		}

		public void InitializeUI()
		{
			UpdateExpInfo();

			UpdateUI();
		}

		public bool WillAddEXP()
		{
			// Returns false when already at the target, or at the cap of the current level, e.g.
			// at a top level where expMax equals expMin.
			if(this.expNow >= this.expPost || this.expNow >= this.expMax)
			{
				return false;
			}
			
			return true;
		}
		
		public bool Update()
		{
			if(this.expNow >= this.expPost)
			{
				return true;
			}
			
			// 一定増加
			long addXP = (long)((expMax - expMin) * 0.05f);
			
			// 0回避
			if(addXP <= 0)
			{
				addXP = 1;
			}

			this.expNow += addXP;

			if(this.expNow > this.expPost)
			{
				this.expNow = this.expPost;
			}
			
			// Reaching the level cap plays se40, raises levelNow (never past levelPost) and
			// reloads the bounds for the new level. If the new level has no next entry, expMax
			// equals expMin and expPost is cut to expNow, so the animation ends there.
			if(this.expNow >= expMax)
			{
				this.expNow = expMax;

				AudioController.Play("se40");
				this.levelNow ++;
				if(this.levelNow > this.levelPost)
				{
					this.levelNow = this.levelPost;
				}

				UpdateExpInfo();
				if(expMax <= expMin)
				{
					this.expPost = this.expNow;
				}
			}
			
			UpdateUI();
			
			if(this.expNow >= this.expPost)
			{
				return true;
			}
			return false;
		}

		private void UpdateExpInfo()
		{
			// expMin is the total XP at levelNow and expMax the total at levelNow + 1. When a
			// lookup fails, the old expMin stays and expMax falls back to it, giving an empty
			// span.
			appEquipmentDB.EquipLevelInfo info = appEquipmentDB.GetEquipDressingBonusLevelInfo(m_DressingKey, levelNow);
			if(info != null)
			{
				this.expMin = info.TotalXP;
			}

			info = appEquipmentDB.GetEquipDressingBonusLevelInfo(m_DressingKey, levelNow + 1);
			if(info != null)
			{
				this.expMax = info.TotalXP;
			}
			else
			{
				this.expMax = expMin;
			}
		}

		private void UpdateUI()
		{
		   	// The slider gets XP relative to the current level: with expMin 100, expMax 300 and
		   	// expNow 150 it shows 50 of 200.
		   	long XP = expNow - expMin;
			long max = expMax - expMin;

			m_view.SetDressLevelSlider(gaugeRoot, levelNow, XP, max, false);
		}
	}

	private enum Phase
	{
		START = 0,

		ANIM_EXPSTART,
		ANIM_EXP,

		WAIT,
		
		NUM,
	};
	
	// タッチイベント.
	private enum TouchEvent
	{
		NEXT,	// [つぎへ

		MAX,
	}

	// 更新状態.
	private sysStateMachine m_ItemIconState = new sysStateMachine();
	
	private GameObject m_ObjPanel;

	private Phase m_Phase;

	private UIGrid m_Grid;
	private GameObject m_ItemDummy;
	private UIButton m_ButtonOk;

	private bool m_WillShowing = false;

	private List<EquipGameObject> m_EquipDataList = new List<EquipGameObject>();

	// 終了時に呼ぶ
	System.Action m_OnClose;

	// リソース取得
    private sysResources.RequestInfo ItemIconReq;
	/// <summary>
	/// Icon loading state shared by the StateIcon methods: ItemIconIndex walks m_ItemloadFile,
	/// TryCount counts frames spent on the current icon, and m_IconTexture holds the results at
	/// matching indexes.
	/// </summary>
	private int ItemIconIndex;
	private int TryCount;
	private string[] m_ItemloadFile;
	private Texture2D[] m_IconTexture;
	
	/// <summary>
	/// Builds the bonus text from the backed-up totals, before this round's gain.
	/// UpdateDressingBonusLabel builds the same text from the current totals after the animation.
	/// </summary>
	void InitializeDressingBonusLabel()
	{
		float effectValue = 0f;
		string str = string.Empty;
		
		List<appEquipmentDB.EquipEffect> dressingEffectList = appUserParam.current.GetBuckupTotalDressingBonusEffectList();
		if(dressingEffectList != null)
		{
			int dressingBonusId = 0;
			for(int i = 0; i < dressingEffectList.Count; i ++)
			{
				// Effects missing from EffectTypeTable, or typed None, are left out of the text.
				if(appEquipmentDB.EffectTypeTable.ContainsKey(dressingEffectList[i].Effect))
				{
					effectValue = dressingEffectList[i].EffectShowValue;
					
					string addText = string.Empty;
					// The cool-time effect uses its own message and turns from white to red once
					// its value reaches CoolTimeSubMax. Values show up to two decimals, e.g. 12.5
					// stays 12.5 and 3 shows as 3.
					if(appEquipmentDB.EffectTypeTable[dressingEffectList[i].Effect] == appEquipmentDB.EffectType.CoolTimeSub)
					{
						addText = this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info04");
						addText = "[ffffff]" + addText.Replace("{0}", effectValue.ToString("#0.##")) + "[-]";
						
						if(effectValue >= appEquipmentDB.CoolTimeSubMax)
						{
							addText = addText.Replace("[ffffff]", "[ff0000]");
						}
						
						str += addText + "\n";
					}
					else if(appEquipmentDB.EffectTypeTable[dressingEffectList[i].Effect] != appEquipmentDB.EffectType.None)
					{
						// Other effects take the message keys effect00, effect01 and so on, one
						// per shown effect, in list order.
						addText = this.GetUIMessageFromMessageParam("Panel_Closet", "DressingBonus", "effect" + dressingBonusId.ToString("00"));
						addText = "[ffffff]" + addText.Replace("{0}", effectValue.ToString("#0.##")) + "[-]";
						
						dressingBonusId ++;
							
						str += addText + "\n";
					}
				}
			}
		}
		
		string labelId = "Anchor_TopCenter/Window/CoolTime/Label";
		this.FindAndSetMessageToLabel(m_ObjPanel, labelId, str);
	}
	
	void UpdateDressingBonusLabel()
	{
		float effectValue = 0f;
		string str = string.Empty;
		
		// Same layout as InitializeDressingBonusLabel, but read from the current totals.
		List<appEquipmentDB.EquipEffect> dressingEffectList = appUserParam.current.GetTotalDressingBonusEffectList();
		if(dressingEffectList != null)
		{
			int dressingBonusId = 0;
			for(int i = 0; i < dressingEffectList.Count; i ++)
			{
				if(appEquipmentDB.EffectTypeTable.ContainsKey(dressingEffectList[i].Effect))
				{
					effectValue = dressingEffectList[i].EffectShowValue;
					
					string addText = string.Empty;
					if(appEquipmentDB.EffectTypeTable[dressingEffectList[i].Effect] == appEquipmentDB.EffectType.CoolTimeSub)
					{
						addText = this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info04");
						addText = "[ffffff]" + addText.Replace("{0}", effectValue.ToString("#0.##")) + "[-]";
						
						if(effectValue >= appEquipmentDB.CoolTimeSubMax)
						{
							addText = addText.Replace("[ffffff]", "[ff0000]");
						}
						
						str += addText + "\n";
					}
					else if(appEquipmentDB.EffectTypeTable[dressingEffectList[i].Effect] != appEquipmentDB.EffectType.None)
					{
						addText = this.GetUIMessageFromMessageParam("Panel_Closet", "DressingBonus", "effect" + dressingBonusId.ToString("00"));
						addText = "[ffffff]" + addText.Replace("{0}", effectValue.ToString("#0.##")) + "[-]";
						
						dressingBonusId ++;
							
						str += addText + "\n";
					}
				}
			}
		}
		
		string labelId = "Anchor_TopCenter/Window/CoolTime/Label";
		this.FindAndSetMessageToLabel(m_ObjPanel, labelId, str);
	}
	
	// リストアラートデバイスジャッジ
	void CheckAndroidBackKey()
	{
		// 通信中は無視.
		if(appNetwork.instance != null && appNetwork.instance.IsConnecting)
		{
			return;
		}
		if ((FaceBookData.instance != null) && (FaceBookData.instance.IsBusy))
		{
			return;
		}
		
		// リストアラート用.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			OnClickAndroidBackKey();
		}
	}
	
	private void OnClickAndroidBackKey()
	{
		OnTouchNext(null);
	}
}
