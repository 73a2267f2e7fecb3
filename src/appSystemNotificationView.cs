/*
 * Shows the news list: the connect state fetches news, copies the user data carried in the
 * response into appUserParam, and on success or error moves to "load". Connect end turns each news
 * entry into a NewsNode, expanding placeholder tokens in message-table texts, and load end
 * instantiates the panel, takes two grid children as templates and clones one row per node, using
 * the banner template when the node has an image URL. From the open state on, an enumerator
 * downloads banner images one at a time, stepped once per frame by UpdateSetTexture and dropped on
 * close. The row index ties m_NewsInfoList, each row's detail button value and OnTouchDetail
 * together, and OnTouchDetail pushes a detail view with that node's title and message.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class appSystemNotificationView : appViewBase
{
	/// <summary>
	///ニュースノードクラス
	/// </summary>
	private class NewsNode
	{
		public Texture texture;
		public GameObject TextureObj;
		public bool textureSet;
		public string date = string.Empty;
		public string title = string.Empty;
		public string message = string.Empty;
		public string tex_url = string.Empty;
	}
	private enum TouchEvent
	{
		RETURN = 0,
		DETAIL,
		MAX,
	}
	private GameObject m_ObjPanel;			//!< パネルのゲームオブジェクト
	private GameObject m_Grid = null;		//!< ニュースリスト表示のグリッドオブジェクト
	private UIScrollView m_ScrollView = null;
	private GameObject m_ButtonObj01 = null;
	private GameObject m_ButtonObj02 = null;
	private appNetElm_News.Response m_NewsData = null;
	/// <summary>
	/// Manually stepped download enumerator; null when no download is running or after close.
	/// </summary>
	private System.Collections.IEnumerator m_SetTextures = null;

	private List<NewsNode> m_NewsInfoList = new List<NewsNode>();

	public appSystemNotificationView(string id)
		: base(id)
	{ }
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="controller">コントローラ</param>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		//タッチメッセージの登録
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)sysEventController.Type.SINGLE, TouchEvent.RETURN, OnTouchReturn);
		// DETAIL is raised by the buttons AddNewsNode adds, whose event type ends in "@DETAIL" and
		// whose value is the row index.
		touchEvent.SetProcess((int)sysEventController.Type.SINGLE, TouchEvent.DETAIL, OnTouchDetail);
	}
	/// <summary>
	/// 開放
	/// </summary>
	public override void Release()
	{
		//ポップアップオブジェクトの削除
		if (m_ObjPanel != null)
		{
			// Destroying the panel also removes every row cloned into it.
			GameObject.Destroy(m_ObjPanel); m_ObjPanel = null;
		}
		//閉じる
		base.Release();
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Update()
	{
		base.Update();
	}
	/// <summary>
	/// 背景面の更新
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if(HomeManager.Instance != null)
		{
			// All four home UI button flags are passed false while this view is active;
			// OnActiveDisable only calls the base.
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}

	/// <summary>
	/// 「戻る」をタッチ
	/// </summary>
	/// <param name="msg">メッセージ情報</param>
	/// <returns>trueならメッセージ処理の伝達を止める</returns>
	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_CANCEL);	//再生
		//退場
		viewController.Pop();
		// Returns false, so the touch message keeps propagating after the view is popped and
		// CheckPresent has run.
		ManagerBase.current.CheckPresent(null);

		return false;
	}

	private bool OnTouchDetail(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);        //再生
		// v_int carries the row index stored by AddNewsNode; SetExtendNews ignores indexes past
		// the list end.
		SetExtendNews((int)msg.v_int);
		return false;
	}

	protected override void StateChange(sysStateMachine state)
	{ }

	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// Cleared before the request so repeated connects do not duplicate nodes.
		ClearNewsInfo();
		
		var task = new appNetElm_News();
		task.OnError = delegate(appNetworkElement elm)
		{
			state.RequestState("load");
		};
		task.OnSuccess = delegate(appNetworkElement elm)
		{
			m_NewsData = elm.GetResponse<appNetElm_News.Response>();
			
			// Only a non-null response updates candy, items, recipes, presents, tickets and ticket
			// bonus; on error m_NewsData keeps its previous value.
			if(m_NewsData != null)
			{
				appUserParam.current.UpdateCandy(m_NewsData.candy);
				appUserParam.current.UpdateItemList(m_NewsData.item_list);
				appUserParam.current.UpdateRecipeList(m_NewsData.recipes_list);
				appUserParam.current.UpdatePresentList(m_NewsData.present_list);
				appUserParam.current.UpdateTicket(m_NewsData.ticket_list);
				appUserParam.current.UpdateTicketBonus(m_NewsData.ticket_bonus);
			}

			state.RequestState("load");
		};
		appNetwork.instance.RequestAdd(task);
	}

	protected override void StateConnect_Main(sysStateMachine state)
	{ }

	protected override void StateConnect_End(sysStateMachine state)
	{
		// Must fill m_NewsInfoList before the load state's CreateNews clones rows from it.
		SetNewsInfo();
	}

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		loader.RequestResource("SystemNews", "Prefabs/UI/Panel_NewsList.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		var lid = loader.GetRequestInfo("SystemNews");
		if (lid != null)
		{
			UnityEngine.Object asset = lid.asset;
			if (asset != null)
			{
				//表示物生成
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);

				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();
					Panel_Initialize();
					// Hidden after the rows are built; StateOpen_Begin activates it.
					m_ObjPanel.SetActive(false);
				}
			}
			loader.RemoveRequestInfo(lid);
		}
	}

	private void Panel_Initialize()
	{
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/BG/Button/Ok");

		var sv = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG/NewsList/ScrollView");
		if (sv != null)
		{
			m_ScrollView = sv.GetComponent<UIScrollView>();
			var tr = this.FindObject(sv, "Grid");
			// When Grid is missing m_Grid stays null, no templates are found and CreateNews adds
			// no rows.
			m_Grid = tr;
			if (tr != null)
			{
				int num = m_Grid.transform.childCount;
				for (int i = 0; i < num; i++)
				{
					// Children are looked up by two-digit names, News01 and News02 becoming the
					// banner and plain templates; moving them under the scroll view keeps
					// DeleteNewsNode from destroying them.
					GameObject news = this.FindObject(m_Grid, "News" + (i + 1).ToString("00"));
					if (news == null) continue;
					if (i == 0)
					{
						m_ButtonObj01 = news;
						m_ButtonObj01.name = "Item_Dummy01";
						m_ButtonObj01.transform.parent = m_ScrollView.transform;
						m_ButtonObj01.SetActive(false);
					}
					else if (i == 1)
					{
						m_ButtonObj02 = news;
						m_ButtonObj02.name = "Item_Dummy02";
						// Aligned with the first template so both kinds of row start from the same
						// position.
						m_ButtonObj02.transform.position = m_ButtonObj01.transform.position;
						m_ButtonObj02.transform.parent = m_ScrollView.transform;
						m_ButtonObj02.SetActive(false);
					} else {
						GameObject.Destroy(news);
					}
				}
			}
		}

		CreateNews();
	}

	protected override void StateOpen_Begin(sysStateMachine state)
	{
		//表示ON
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);
			TweenPosition[] list = m_ObjPanel.GetComponentsInChildren<TweenPosition>();
			if (list != null)
			{
				//アニメーションオブジェクトをスタート状態にする
				foreach (TweenPosition tp in list)
				{
					if (tp.tweenGroup != (int)TweenRaiseTools.TweenGroup.PAGE) continue;
					tp.ResetToBeginning();
					tp.PlayForward();
				}
			}
		}
		// Created after the panel is shown, when every banner row's TextureObj already exists;
		// nothing downloads until UpdateSetTexture steps it.
		m_SetTextures = SetTextures();
	}
	
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// The state moves to main once its time reaches IN_ANM_TIME.
		float rate = state.time / IN_ANM_TIME;
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("main");
		}
		rate = Mathf.Sin(rate * 90.0f * Mathf.Deg2Rad);
		// Downloads advance during the open animation as well as in main.
		UpdateSetTexture();
	}
	
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
		// Dropping the enumerator stops further downloads from being advanced; textures already
		// assigned stay.
		EndSetTextures();
	}
	
	protected override void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(false);
		}
	}

	protected override void StateMain_Begin(sysStateMachine state)
	{
		//入力を有効にする
		OnInputEnable();
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
		UpdateSetTexture();
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();		//入力を無効にする
	}

	//-------------------------------------------------------------------------
	private System.Collections.IEnumerator SetTextures()
	{
			// Downloads run one after another in list order; each MoveNext resumes here and yields
			// once while the current request is pending.
			foreach (var news in m_NewsInfoList)
		{
			
			// Only a null URL is skipped; a downloaded texture is shown only where AddNewsNode
			// recorded a TextureObj.
			if(news.tex_url == null)
			{
				continue;
			}
			
			using (WWW www = new WWW(news.tex_url))
			{
				// A 128x128 texture that LoadImageIntoTexture fills with the downloaded image; a
				// failed request leaves news.texture unset and the banner unchanged.
				Texture2D tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
				while (!www.isDone)
				{
					yield return null;
				}

				if (string.IsNullOrEmpty(www.error) == true)
				{
					www.LoadImageIntoTexture(tex);
					news.texture = tex;
					if(news.TextureObj != null)
					{
						news.TextureObj.GetComponent<UITexture>().mainTexture = news.texture;
					}
				}
			}
		}
	}

	private void UpdateSetTexture()
	{
		if (m_SetTextures != null)
		{
			// One step per call; when the enumerator finishes the field is cleared, so later calls
			// do nothing.
			if (!m_SetTextures.MoveNext())
			{
				m_SetTextures = null;
			}
		}
	}

	private void EndSetTextures()
	{
		m_SetTextures = null;
	}

	private void ClearNewsInfo()
	{
		m_NewsInfoList.Clear();
	}
	
	private void SetNewsInfo()
	{
		// Returns without adding nodes while no response has been stored.
		if (m_NewsData == null)
		{
			return;
		}
		foreach(var news in m_NewsData.news_list)
		{
			NewsNode node = new NewsNode();
			DateTime op_date = Utilitys.ConvertLocaleDateTime(news.Value.op_date);
			node.date = Utilitys.GetLocaleDateTimeFormat(op_date);
			// The raw server title and body are used when either id is empty; otherwise both the
			// title and the text are looked up under title_id in the Panel_News messages.
			if (string.IsNullOrEmpty(news.Value.title_id) == true 
			    || string.IsNullOrEmpty(news.Value.message_id) == true)
			{
				node.title =  news.Value.title;
				node.message = news.Value.body;
			}
			else
			{
				node.title = this.GetUIMessageFromMessageParam("Panel_News", news.Value.title_id, "title");
				node.message = this.GetUIMessageFromMessageParam("Panel_News", news.Value.title_id, "text");
				
				string message = node.message;
				
				// A token pair is replaced only when both tokens appear; the first item_list entry
				// that resolves as an item, else as a recipe, supplies the name and count, with
				// item data checked first for each key. E.g. "<name> x{0}" with a first resolving
				// entry named N and num 3 becomes "N x3"; if no entry resolves, the tokens stay in
				// the text.
				if(message.Contains("<name>") && message.Contains("{0}"))
				{
					foreach (var tmpitem in news.Value.item_list)
					{
						appItemParam.ItemData itemData =  appItemParam.GetItemData(tmpitem.Key);
						if (itemData != null)
						{
							message = message.Replace("<name>", itemData.GetName());
							message = message.Replace("{0}", tmpitem.Value.num.ToString());
							break;
						}
						
						appRecipeParam.RecipeData recipeData =  appRecipeParam.GetRecipeData(tmpitem.Key);
						if (recipeData != null)
						{
							message = message.Replace("<name>", recipeData.GetName());
							message = message.Replace("{0}", tmpitem.Value.num.ToString());	
							break;
						}
					}
				}
				
				// Same lookup as above for the item_name and item_num pair; Replace swaps every
				// occurrence.
				if(message.Contains("<item_name>") && message.Contains("<item_num>"))
				{
					foreach (var tmpitem in news.Value.item_list)
					{
						appItemParam.ItemData itemData =  appItemParam.GetItemData(tmpitem.Key);
						if (itemData != null)
						{
							message = message.Replace("<item_name>", itemData.GetName());
							message = message.Replace("<item_num>", tmpitem.Value.num.ToString());
							break;
						}
						
						appRecipeParam.RecipeData recipeData =  appRecipeParam.GetRecipeData(tmpitem.Key);
						if (recipeData != null)
						{
							message = message.Replace("<item_name>", recipeData.GetName());
							message = message.Replace("<item_num>", tmpitem.Value.num.ToString());	
							break;
						}
					}
				}
				
				// All three product tokens must be present; the description comes from the same
				// item or recipe that supplied the name.
				if(message.Contains("<product_name>") 
					&& message.Contains("<product_num>")
					&& message.Contains("<product_desc>") )
				{
					foreach (var tmpitem in news.Value.item_list)
					{
						appItemParam.ItemData itemData =  appItemParam.GetItemData(tmpitem.Key);
						if (itemData != null)
						{
							message = message.Replace("<product_name>", itemData.GetName());
							message = message.Replace("<product_num>", tmpitem.Value.num.ToString());
							message = message.Replace("<product_desc>", itemData.GetDesc());
							break;
						}
						
						appRecipeParam.RecipeData recipeData =  appRecipeParam.GetRecipeData(tmpitem.Key);
						if (recipeData != null)
						{
							message = message.Replace("<product_name>", recipeData.GetName());
							message = message.Replace("<product_num>", tmpitem.Value.num.ToString());
							message = message.Replace("<product_desc>", recipeData.GetDesc());
							break;
						}
					}
				}
				
				if(message.Contains("<time1>") && message.Contains("<time2>"))
				{
					// Maintenance start and end times are converted to local time and formatted
					// like the row date.
					DateTime op1_date = Utilitys.ConvertLocaleDateTime(news.Value.mainte_op_date);
					string time1 = Utilitys.GetLocaleDateTimeFormat(op1_date);
					message = message.Replace("<time1>", time1);

					DateTime op2_date = Utilitys.ConvertLocaleDateTime(news.Value.mainte_ed_date);
					string time2 = Utilitys.GetLocaleDateTimeFormat(op2_date);
					message = message.Replace("<time2>", time2);
				}
				
				if(message.Contains("<dl_num>"))
				{
					// The extra field is inserted verbatim, as it is for the two count tokens
					// below.
					message = message.Replace("<dl_num>", news.Value.extra);
				}
				
		    	if (message.Contains("<ur_num>"))
				{
					message = message.Replace("<ur_num>", news.Value.extra);
				}
				
				if (message.Contains("<recipe_num>"))
				{
					message = message.Replace("<recipe_num>", news.Value.extra);
				}
				
				if(message.Contains("<area_name>") && message.Contains("<area_desc>"))
				{
					// Here extra is used as an area key; an unknown area leaves both tokens in
					// place.
					appStageParam.AreaData area = appStageParam.GetAreaData(news.Value.extra);
					if (area != null)
					{
						message = message.Replace("<area_name>", area.GetName());
						message = message.Replace("<area_desc>", area.GetDesc());
					}
				}
				
				node.message = message;
			}
			
			// Every node keeps the image URL; AddNewsNode picks the banner template when it is
			// non-empty.
			node.tex_url = news.Value.image_url;
			node.texture = null;

			m_NewsInfoList.Add(node);
		}
		
	}
	
	private void CreateNews()
	{
		// Removes rows still under the grid; the templates were moved off it and survive.
		DeleteNewsNode();

		for (int i = 0; i < m_NewsInfoList.Count; i++)
		{
			var info = m_NewsInfoList[i];
			AddNewsNode(i, info);
		}
	}
	
	private void SetExtendNews(int id)
	{
		if (id >= m_NewsInfoList.Count)
		{
			return;
		}
		var news = m_NewsInfoList[id];
		string title = news.title;
		string message = news.message;
		// Pushed under the id "newsDetail" with the node's already expanded title and message.
		viewController.Push("newsDetail", new appNewsDetailView("newsDetail", title, message));
	}
	
	private void AddNewsNode( int id, NewsNode data)
	{
		if (m_ButtonObj01 == null || m_ButtonObj02 == null)
		{
			return;
		}

		//表示物生成
		GameObject obj = null;
		GameObject TexObj = null;

		// Rows with an image URL clone the banner template, and its "bannar" child is recorded as
		// the node's TextureObj only when it carries a UITexture for SetTextures to fill.
		if ( string.IsNullOrEmpty(data.tex_url) == false )
		{
			obj = OP13Util.InstantiateUIObject(m_ButtonObj01) as GameObject;
			TexObj = this.FindObject(obj, "bannar");
			if (TexObj != null)
			{
				var texture = TexObj.GetComponent<UITexture>();
				
				if (texture != null)
				{
					m_NewsInfoList[id].TextureObj = TexObj;
				}
			}
		}
		else
		{
			obj = OP13Util.InstantiateUIObject(m_ButtonObj02) as GameObject;
		}

		// Scale and position are restored because reparenting keeps the world transform; no
		// per-row offset is applied, so each row keeps the template's local position.
		Vector3 tmp = obj.transform.localPosition;
		Vector3 lScale = obj.transform.localScale;
		obj.transform.parent = m_Grid.transform;
		obj.transform.localScale = lScale;
		obj.transform.localPosition = tmp;
		obj.name = "News" + id.ToString("000");

		string text = data.title;
		this.FindAndSetMessageToLabel(obj, "text", text);

		this.FindAndSetMessageToLabel(obj, "date", data.date);

		if (TexObj != null)
		{
			GameObject txtObj = this.FindObject(obj, "text");
			if (txtObj != null)
			{
				var uiLabel = txtObj.GetComponent<UILabel>();
				if (uiLabel != null)
				{
					// Measures the title against a single line: printing "A" gives the one-line
					// height, and any extra height moves the banner down by that much, e.g. 24 for
					// one line and 72 for three lines lowers it by 48.
					uiLabel.text = "A";
					float tmpH = uiLabel.printedSize.y;
					uiLabel.text = text;
					float curH = uiLabel.printedSize.y;
					float subH = curH - tmpH;
					if (subH > 0)
					{
						float Y = TexObj.transform.localPosition.y;
						TexObj.transform.SetLocalPositionY(Y - subH);
					}
				}
			}
		}
		
		GameObject obj2 = this.FindObject(obj, "ButtonDetail");
		if (obj2 != null)
		{
			UIButtonViewMessage lbutton = obj2.AddComponent<UIButtonViewMessage>();
			if (lbutton != null)
			{
				lbutton.eventGroup = "view";
				// The event type joins this view's id with "DETAIL", matching the handler
				// registered in Initialize, and the row index is stored as the value read back as
				// v_int.
				lbutton.eventType = GetId() + "@" + TouchEvent.DETAIL.ToString();
				lbutton.values.AddField(null, id);
			}
		}
		obj.SetActive(true);
	}
	
	private void DeleteNewsNode()
	{
		if (m_Grid == null)
		{
			return;
		}
		// Unity defers Destroy, so destroying children while iterating the transform still visits
		// each one.
		foreach (Transform tr in m_Grid.transform)
		{
			GameObject.Destroy(tr.gameObject);
		}
	}
}
