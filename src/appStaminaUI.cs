/*
 * Drives the stamina window. Awake finds the StaminaWindow_01 hierarchy, collects the numbered
 * icons under Contents and hooks the add button; Update then redraws the icons and the recovery
 * timer every frame from appUserParam.current. The add button opens the add-stamina menu. The item
 * flow chains popups: StaminaItemUsePopup's Yes calls StaminaItemUse, which either opens the
 * item-use view or falls back to StaminaItemPurchasePopup and then the shop. Each of those three
 * methods finds m_StaminaItem lazily, and the cached item is shared with the others.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appStaminaUI : MonoBehaviour
{
	/// <summary>
	/// The SP item whose boost type is STAMINA. It stays null until a popup method finds it; if no
	/// such item exists, every call scans the list again.
	/// </summary>
	private appItemParam.ItemData			m_StaminaItem = null;
	/// <summary>
	/// When Awake cannot find this root, Update and the drawing methods do nothing.
	/// </summary>
	private GameObject						m_StaminaUI = null;
	
	/// <summary>
	/// Icons are held in the order of their child names 1, 2, 3 and so on; index i is lit while
	/// stamina exceeds i.
	/// </summary>
	private List<GameObject>				m_StaminaIconList = new List<GameObject>();
	private UIButton						m_ButtonAddStamina = null;
	
	public appStaminaUI()
	{
	}
	
	protected void Awake()
	{
		Transform t = gameObject.transform.Find("StaminaWindow_01");
		if(t != null)
		{
			m_StaminaUI = t.gameObject;
			if(m_StaminaUI != null)
			{
				Transform tarm = m_StaminaUI.transform.Find("Contents");
				if(tarm != null)
				{
					// Children are looked up by name, not position. With 5 children the names 1 to
					// 5 are tried; a missing name is skipped, which moves later icons down one
					// index.
					for(int i=0;i<tarm.childCount;i++)
					{
						Transform t1 = tarm.Find((i+1).ToString());
						if(t1 != null)
						{
							m_StaminaIconList.Add(t1.gameObject);
						}
					}
				}
				
				GameObject goAddButton = m_StaminaUI.FindChild("Button_Add");
				if(goAddButton != null)
				{
					m_ButtonAddStamina = goAddButton.GetComponent<UIButton>();
					if(m_ButtonAddStamina != null)
					{
						// The click runs StaminaAddButton, which opens the add-stamina menu rather
						// than the item popups.
						EventDelegate ed = new EventDelegate(new EventDelegate.Callback(StaminaAddButton));
						m_ButtonAddStamina.onClick.Add(ed);
					}
				}
				else
				{
					Debug.LogWarning("スタミナ回復ボタンの取得に失敗しました。");
				}
				
			}
			else
			{
				Debug.LogWarning("スタミナUIの取得に失敗しました。");
			}
		}
	}
	
	public void StaminaAddButton()
	{
		AudioController.Play("se00");
		
		// The key addStamina is also used for the confirmation popup in StaminaItemUsePopup.
		ManagerBase.current.viewController.Push("addStamina",new appAddStaminaMenuView("addStamina"));
	}

	protected void StaminaItemUsePopup()
	{
		// ポップアップ用意
		// アイテムパラメタを探す
		if(m_StaminaItem == null)
		{
			int num = appItemParam.GetItemSpNum();
			for(int i=0;i<num;i++)
			{
				appItemParam.ItemData item = appItemParam.GetItemSpData(i);
				if(item != null)
				{
					if(item.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA)
					{
						m_StaminaItem = item;
						break;
					}
				}
			}
		}
		
		// Fallback labels, replaced when the Common message table is found.
		string strYes = "はい";
		string strNo = "いいえ";
		
		appMessageParam.MessageArray msgUiCmn = appMessageParam.GetMessageArray(appMessageParam.Category.UI,"Common");
		if(msgUiCmn != null)
		{
			strYes = msgUiCmn.GetString("Button","yes");
			strNo = msgUiCmn.GetString("Button","no");
		}
		// haveNum stays 0 when there is no stamina item or the user holds none.
		int haveNum = 0;
		if(m_StaminaItem != null)
		{
			appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, m_StaminaItem.GetId());
			if(haveItem != null)
			{
				haveNum = (int)haveItem.Num;
			}
		}
		string strConf = "アイテムを使用し回復しますか？\nあと0個持っています";
		
		appMessageParam.MessageArray msgUi = appMessageParam.GetMessageArray(appMessageParam.Category.UI,"Panel_Home");
		// The info00 template replaces the default text; it is expected to contain <name> and a
		// {0} slot for the count.
		strConf = msgUi.GetString("Label","info00");
		
		if(m_StaminaItem != null)
		{
			strConf = strConf.Replace("<name>",m_StaminaItem.GetName());
		}
		
		// Example: the template "Use <name>? You have {0}" with an item named Potion and haveNum 3
		// becomes "Use Potion? You have 3". A template containing {1} or a stray brace makes
		// string.Format throw.
		strConf = string.Format(strConf,haveNum);
		
		// Yes chains into StaminaItemUse; No has no callback.
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
				strConf,
				strYes,new appCommonPopupView.Callback(StaminaItemUse),
				strNo,null);

		ManagerBase.current.viewController.Push("addStamina",new appCommonPopupView("addStamina" ,param));
	}

	protected void StaminaItemUse()
	{
		// 持ってるかの確認
		
		if(m_StaminaItem == null)
		{
			int num = appItemParam.GetItemSpNum();
			for(int i=0;i<num;i++)
			{
				appItemParam.ItemData item = appItemParam.GetItemSpData(i);
				if(item != null)
				{
					if(item.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA)
					{
						m_StaminaItem = item;
						break;
					}
				}
			}
		}
		// Holding the item means GetItem returns a record; Num is not consulted here.
		bool bHave = false;
		if(m_StaminaItem != null)
		{
			appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, m_StaminaItem.GetId());
			if(haveItem != null)
			{
				ManagerBase.current.viewController.Push("itemUseStamina",new appItemUseStaminaView("itemUseStamina"));
				bHave = true;
			}
		}
		
		// Without a held item, or without any stamina item in the master data, the purchase popup
		// is shown instead.
		if(bHave == false)
		{
			StaminaItemPurchasePopup();
		}
	}
	
	
	
	protected void StaminaItemPurchasePopup()
	{
		// ポップアップ用意
		
		if(m_StaminaItem == null)
		{
			int num = appItemParam.GetItemSpNum();
			for(int i=0;i<num;i++)
			{
				appItemParam.ItemData item = appItemParam.GetItemSpData(i);
				if(item != null)
				{
					if(item.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA)
					{
						m_StaminaItem = item;
						break;
					}
				}
			}
		}
		
		string strConf = "アイテムを購入しますか？";
		appMessageParam.MessageArray msgUi = appMessageParam.GetMessageArray(appMessageParam.Category.UI,"Panel_Home");
		// info01 replaces the default text; only <name> is substituted, with no count.
		strConf = msgUi.GetString("Label","info01");
		
		if(m_StaminaItem != null)
		{
			strConf = strConf.Replace("<name>",m_StaminaItem.GetName());
		}
		
		string strYes = "はい";
		string strNo = "いいえ";
		
		appMessageParam.MessageArray msgUiCmn = appMessageParam.GetMessageArray(appMessageParam.Category.UI,"Common");
		if(msgUiCmn != null)
		{
			strYes = msgUiCmn.GetString("Button","yes");
			strNo = msgUiCmn.GetString("Button","no");
		}
				
		// The lambda reads m_StaminaItem when Yes is pressed and opens the shop with that item's
		// id and true.
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
				strConf,
				strYes,() => { ManagerBase.current.viewController.Push("shopMain",new appShopMainView("shopMain",m_StaminaItem.GetId(),true)); },
				strNo,null);

		ManagerBase.current.viewController.Push("purchaseStamina",new appCommonPopupView("purchaseStamina" ,param));
		
	}
	
	protected void Update()
	{
		if(m_StaminaUI != null)
		{		
			// Icons are redrawn first because SetStaminaTimeSecond chooses between Max and the
			// countdown by reading the icons' active state; reversing the calls would use the
			// previous frame's icons.
			StaminaIconUpdate();
			
			SetStaminaTimeSecond (appUserParam.current.GetNextRecoveryTime ());
		}
	}
	
	public void StaminaFlow()
	{
		// With no stamina left, nothing is subtracted and nothing is saved.
		if(appUserParam.current.Stamina <= 0)
			return;
		
		appUserParam.current.StaminaSub();
		
		// Each change to stamina, here and in both StaminaRecovery overloads, is saved to user
		// data at once.
		appUserParam.current.SaveUserData();
	}
	
	public void StaminaRecovery()
	{
		appUserParam.current.StaminaAdd();
		
		appUserParam.current.SaveUserData();
	}
	
	public void StaminaRecovery(int count)
	{
		appUserParam.current.StaminaAdd(count);
		
		appUserParam.current.SaveUserData();
	}
	
	
	public void StaminaIconUpdate()
	{
		if(m_StaminaUI == null)
		{
			return;
		}
		
		int stamina = appUserParam.current.Stamina;
		int staminamax = appUserParam.current.StaminaMax;
		
		if(m_ButtonAddStamina != null)
		{
			// The add button is visible only when stamina is 0 or below.
			if(stamina > 0)
			{
				m_ButtonAddStamina.gameObject.SetActive(false);
			}
			else
			{
				m_ButtonAddStamina.gameObject.SetActive(true);
			}
		}
		
		if(m_StaminaIconList != null && m_StaminaIconList.Count > 0)
		{
			int maxlength = staminamax;
			if(maxlength > m_StaminaIconList.Count)
			{
				maxlength = m_StaminaIconList.Count;
			}
			
			// Example: stamina 3 with 5 icons lights indexes 0 to 2 and hides 3 and 4. SetActive
			// is called only when the state actually changes.
			for(int i=0;i<m_StaminaIconList.Count;i++)
			{
				if(i < stamina)
				{
					if(m_StaminaIconList[i].activeSelf == false)
					{
						m_StaminaIconList[i].SetActive(true);
					}
				}
				else
				{
					if(m_StaminaIconList[i].activeSelf == true)
					{
						m_StaminaIconList[i].SetActive(false);
					}
				}
			}
		}
	}
	
	public void SetStaminaTimeMilliSecond(long millisecond)
	{
		// Example: 90500 ms becomes 90.5 s.
		float second = millisecond / 1000f;
		SetStaminaTimeSecond(second);
	}
	
	public void SetStaminaTimeSecond(float second)
	{
		if(m_StaminaUI == null)
		{
			return;
		}
		
		Transform tarm = m_StaminaUI.transform.Find("Contents");
		if(tarm == null)
		{
			Debug.LogWarning("StaminaRootがみつかりませんでした");
			return;
		}
		
		int staminamax = appUserParam.current.StaminaMax;
		bool bMaxView = true;
		
		// Checks the first StaminaMax children of Contents by sibling order, not
		// m_StaminaIconList; if all are active the window counts as full. With StaminaMax 0 the
		// loop is skipped and Max is shown.
		for(int i=0;i<staminamax;i++)
		{
			if(tarm.transform.GetChild(i).gameObject.activeSelf == false)
			{
				bMaxView = false;
				break;
			}
		}
		
		Transform tm = m_StaminaUI.transform.Find("Max");
		Transform tl = m_StaminaUI.transform.Find("Label");
		
		if(tm == null || tl == null)
		{
			Debug.Log("ラベルがnullでした");
			return;
		}
		
		// When full, the Max marker is shown and the countdown hidden; otherwise the reverse.
		if(bMaxView == true){
			tm.gameObject.SetActive(true);
			tl.gameObject.SetActive(false);
		}else{
			tm.gameObject.SetActive(false);
			tl.gameObject.SetActive(true);

			Transform t = m_StaminaUI.transform.Find("Label");
			if(t == null )
			{
				Debug.Log("時間のラベルがnull");
				return;
			}
					
			UILabel uiCount = t.GetComponent<UILabel>();
			// Truncation follows, so adding 0.9 lifts most fractions to the next whole second:
			// 59.2 becomes 60.1 and shows 01:00, while 59.05 becomes 59.95 and still shows 00:59.
			second += 0.9f; // とりあえず0.9足しとく
			// Example: 125.3 s becomes 126.2, giving min 2 and sec 6, shown as 02:06. Minutes are
			// not capped, so 6000 s shows 100:00.
			int min = (int)(second / 60);
			int sec = (int)(second % 60);
			
			uiCount.text = min.ToString("00") + ":" + sec.ToString("00");
		}
	}
}
