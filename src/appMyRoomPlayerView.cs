/*
 * Shows the player's play record as a scrolling list. The connect state clears the entries and
 * requests the play log, and both success and error move on to the load state; leaving connect
 * turns the log into DrawInfo entries. Loading builds the panel, keeps the grid's first two rows
 * as hidden templates, destroys the other rows and clones one row per entry, alternating the two
 * templates. Each row shows a date and a localized message with placeholders filled from area,
 * stage, recipe or score data, and Update drives the up and down arrows once opening has finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// プレイレコード.
/// </summary>
public class appMyRoomPlayerView : appViewBase
{
	#region 宣言部.
	// タッチイベント.
	enum TouchEvent
	{
		RETURN = 0,
		MAX,
	}

	/// <summary>
	/// One play-log entry ready for display; each constructor fills only the fields its message
	/// kind uses, so the rest keep their empty-string or -1 defaults, and every constructor
	/// replaces the DateTime.Now initializer with the given date passed through
	/// Utilitys.ConvertLocaleDateTime.
	/// </summary>
	class DrawInfo
	{
		public DateTime		Date = DateTime.Now;
		public string		MessageId = string.Empty;
		public string		AreaId = string.Empty;
		public string		StageId = string.Empty;
		public string		RecipeId = string.Empty;
		public int			value = -1;

		/// <summary>
		/// Used for info00 entries, which name an area and a stage.
		/// </summary>
		public DrawInfo(DateTime date ,string messageId, string areaId, string stageId)
		{
			Date = Utilitys.ConvertLocaleDateTime( date );
			MessageId = messageId;
			AreaId = areaId;
			StageId = stageId;
		}

		/// <summary>
		/// Used for info01 entries, which carry a score parsed from the log.
		/// </summary>
		public DrawInfo(DateTime date, string messageId, int highScore)
		{
			Date = Utilitys.ConvertLocaleDateTime(date);
			MessageId = messageId;
			value = highScore;
		}

		/// <summary>
		/// Used for info02 entries, which name a recipe.
		/// </summary>
		public DrawInfo(DateTime date, string messageId, string recipeId)
		{
			Date = Utilitys.ConvertLocaleDateTime(date);
			MessageId = messageId;
			RecipeId = recipeId;
		}
	}
	#endregion

	#region クラス関係.
	#endregion

	#region private関連.
	// private変数.
	GameObject	m_ObjPanel = null;


	/// <summary>
	/// Filled in StateConnect_End and read while the panel is built, so it is complete before the
	/// load state finishes.
	/// </summary>
	List<DrawInfo>	m_DrawInfoList = new List<DrawInfo>();

	UIGrid		m_Grid			= null;
	UIScrollView m_ScrollView	= null;
	/// <summary>
	/// Hidden row templates taken from the grid; AddButton clones the first for even indices and
	/// the second for odd ones.
	/// </summary>
	GameObject	m_ButtonObj01	= null;
	GameObject	m_ButtonObj02	= null;

	UIScrollBar m_ScrollBar		= null;

	// 矢印のゲームオブジェクト.
	GameObject m_ArrowPrev = null;
	GameObject m_ArrowNext = null;

	/// <summary>
	/// Stays null when the request fails, and then no entries are built.
	/// </summary>
	appNetElm_PlayLogGet.Response m_PlayLog = null;
	#endregion

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appMyRoomPlayerView(string id) : base(id)
	{

	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// タッチイベント用意.
		{
			touchEvent.Initialize((int)TouchEvent.MAX);

			// 戻る.
			touchEvent.SetProcess((int)SettingTouchEvent.TOUCH_TYPE_CLICK, TouchEvent.RETURN, OnTouchReturn);
		}
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public override void Release()
	{
		if (m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		base.Release();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update()
	{
		base.Update();

		// Before opening finishes, the arrows are forced hidden; afterwards UpdateOnGridForArrow
		// sets them for vertical scrolling.
		if (m_Grid != null && m_ArrowPrev != null && m_ArrowNext != null)
		{		
			if (m_OpenEnd == true)
			{
				this.UpdateOnGridForArrow(m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical);
			}
			else
			{
				m_ArrowPrev.gameObject.SetActive(false);
				m_ArrowNext.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// モデル等を含めた背景の更新.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	#region ステートマシンのイベント.
	/// <summary>
	/// ステート遷移時のコールバック.
	/// </summary>
	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// Clearing here keeps entries from an earlier pass through this state from being listed
		// twice.
		m_DrawInfoList.Clear();

		appNetElm_PlayLogGet param = new appNetElm_PlayLogGet();
		// An error still advances to load, so the screen opens with an empty list instead of
		// waiting.
		param.OnError = ( elm ) =>
			{
				// ステートを先へ.
				state.RequestState("load");

				return;
			};
		param.OnSuccess = elm =>
			{
				// The response is only stored here; StateConnect_End converts it into entries.
				m_PlayLog = elm.GetResponse<appNetElm_PlayLogGet.Response>();

				// ステートを先へ.
				state.RequestState("load");

				return;
			};
		appNetwork.instance.RequestAdd(param);

	}

	protected override void StateConnect_Main(sysStateMachine state)
	{
	}

	protected override void StateConnect_End(sysStateMachine state)
	{
		// Runs before the load state, so the entry list is ready when Panel_Initialize builds the
		// rows.
		SetDebugDrawInfo();
	}



	// ロード
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The asset is requested under the key playLog, and StateLoad_End reads it back with the
		// same key.
		loader.RequestResource("playLog", "Prefabs/UI/Panel_PlayRecord.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo getInfo = loader.GetRequestInfo("playLog");
		if (getInfo != null)
		{
			UnityEngine.Object getObj = getInfo.asset;
			if (getObj != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(getObj);
				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();

					Panel_Initialize();
				}
				loader.RemoveRequestInfo(getInfo);
			}
		}
	}

	void Panel_Initialize()
	{
		// 戻る.
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopLeft/Button");

		// 矢印.
		{
			UIButton uiButton;

			// 上.
			m_ArrowPrev = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Buttons/Up");
			if (m_ArrowPrev != null)
			{
				uiButton = m_ArrowPrev.GetComponent<UIButton>();
				// The arrows have their UIButton disabled, so they only indicate scrolling; Update
				// toggles whether they are shown.
				uiButton.enabled = false;
				m_ArrowPrev.gameObject.SetActive(false);
			}

			// 下.
			m_ArrowNext = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Buttons/Down");
			if (m_ArrowNext != null)
			{
				uiButton = m_ArrowNext.GetComponent<UIButton>();
				uiButton.enabled = false;
				m_ArrowNext.gameObject.SetActive(false);
			}
		}

		{
			GameObject obj;

			// スクロールバー.
			obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Bar");
			if (obj != null)
			{
				m_ScrollBar = obj.GetComponent<UIScrollBar>();
			}

			// スクロールビュー.
			obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Scroll View");
			if (obj != null)
			{
				m_ScrollView = obj.GetComponent<UIScrollView>();

				{
					// グリッド.
					GameObject gridObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/BG/Scroll View/Grid");
					if (gridObj != null)
					{
						m_Grid = gridObj.GetComponent<UIGrid>();

						// ボタン.
						int count = m_Grid.transform.childCount;
						for (int i= 0; i < count; ++i)
						{
							GameObject btn = this.FindObject(m_Grid.gameObject, "List" + (i +1).ToString( "000") );
							if (btn == null) { continue; }

							if (i == 0)
							{
								m_ButtonObj01 = btn;
								// Renamed and moved out of the grid to sit under the scroll view,
								// so the hidden template no longer counts among the List rows.
								m_ButtonObj01.name = "Item_Dummy01";
								m_ButtonObj01.transform.parent = m_ScrollView.transform;
								m_ButtonObj01.SetActive(false);
							}
							else if (i == 1)
							{
								m_ButtonObj02 = btn;
								m_ButtonObj02.name = "Item_Dummy02";
								// The second template takes the first template's world position
								// before it is moved under the scroll view.
								m_ButtonObj02.transform.position = m_ButtonObj01.transform.position;
								m_ButtonObj02.transform.parent = m_ScrollView.transform;
								m_ButtonObj02.SetActive(false);
							}
							else
							{
								GameObject.Destroy(btn);
							}
						}
					}
				}

			}
		}

		// Runs after the templates are set, because AddButton returns null without them.
		Initialize_DrawInfo();

		m_ObjPanel.SetActive(false);
	}

	// オープン
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);

			// トゥイーン.
			{
				TweenPosition[] ts = m_ObjPanel.GetComponentsInChildren<TweenPosition>();
				if (ts != null)
				{
					foreach (TweenPosition t in ts)
					{
						// トゥイーングループが一致したら.
						if (t.tweenGroup == (int)SettingTweenType.TWEEN_TYPE_UI_OPEN)
						{
							// 再生.
							t.ResetToBeginning();
							t.PlayForward();
						}
					}
				}
			}
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// 規定時間を過ぎたら状態遷移.
		if (state.time >= 0.5f)
		{
			// Opening lasts a fixed 0.5 seconds; the time is clamped before main is requested.
			state.time = 0.5f;
			state.RequestState("main");
		}
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;

		// The scroll position is reset again now that the panel is visible.
		m_ScrollView.ResetPosition();
	}

	// クローズ
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Closing has no animation and moves straight to idle.
		state.RequestState("idle");
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}

	#endregion

	///--------------------------------------------

	#region DEBUG値
	void SetDebugDrawInfo()
	{
		if (m_PlayLog == null)
			return;

		// Entries follow the order in which log_list yields them; an entry is skipped when its
		// message id is not one of the three cases, its param array is null or too short, or, for
		// info01, its first param is not an integer.
		foreach (var log in m_PlayLog.log_list)
		{
			DrawInfo info = null;
			switch (log.Value.message_id)
			{
				case "info00":
					{
						if (log.Value.param != null && log.Value.param.Length >= 2 )
						{
							string areaId = log.Value.param[0];
							string stageId = log.Value.param[1];
							// param[0] is read as the area id and param[1] as the stage id.
							info = new DrawInfo(log.Value.in_date, log.Value.message_id, areaId, stageId);
						}
					}
					break;
				case "info01":
					{
						if (log.Value.param != null && log.Value.param.Length >= 1 )
						{
							int highScore = 0;
							string param = log.Value.param[0];
							if (int.TryParse(param, out highScore))
							{
								info = new DrawInfo(log.Value.in_date, log.Value.message_id, highScore);
							}
						}
					}
					break;
				case "info02":
					{
						if (log.Value.param != null && log.Value.param.Length >= 1)
						{
							string param = log.Value.param[0];
							info = new DrawInfo(log.Value.in_date, log.Value.message_id, param);
						}
					}
					break;
			}

			if (info != null)
			{
				m_DrawInfoList.Add(info);
			}
		}
	}

	void Initialize_DrawInfo()
	{
		for( int i = 0; i < m_DrawInfoList.Count; ++i )
		{
			AddButton(i, m_DrawInfoList[i]);
		}

		// The bar size is the inverse of the entry count, e.g. 4 entries give a bar a quarter of
		// the track long.
		m_ScrollBar.barSize = 1.0f / m_DrawInfoList.Count;

		m_ScrollView.ResetPosition();
	}

	GameObject AddButton(int Id, DrawInfo drawInfo)
	{
		if (m_ButtonObj01 == null || m_ButtonObj02 == null)
		{
			return null;
		}

		// ボタンのクローン.
		GameObject CloneObj = null;
		// Even ids clone the first template and odd ids the second, so ids 0, 2, 4 share one look
		// and 1, 3, 5 the other.
		if ((Id % 2) == 0)
		{
			CloneObj = OP13Util.InstantiateUIObject(m_ButtonObj01);
		}
		else
		{
			CloneObj = OP13Util.InstantiateUIObject(m_ButtonObj02);
		}

		// 座標.
		Vector3 localPos = CloneObj.transform.localPosition;

		// スケール.
		Vector3 localScale = CloneObj.transform.localScale;

		// Assigning Transform.parent keeps the world transform, so the local position and scale
		// are saved first and restored after the clone is moved into the grid.
		CloneObj.transform.parent = m_Grid.transform;

		// スケール.
		CloneObj.transform.localScale = localScale;
		CloneObj.transform.localPosition = localPos;

		// 84 is used only when the grid has no UIGrid component; otherwise its cellHeight sets the
		// row spacing.
		float height = 84.0f;
		// グリッド.
		if (m_Grid != null)
		{
			UIGrid grid = m_Grid.GetComponent<UIGrid>();
			if (grid != null)
			{
				// Rows are stacked downward from zero: with a cell height of 84, id 3 is placed at
				// y = -252.
				height = grid.cellHeight;
			}
		}

		// 表示位置.
		CloneObj.transform.localPosition = new Vector3(0, -height * Id, 0);


		// 名前変更.
		CloneObj.name = "List" + Id.ToString("000");

		// 表示情報
		{
			// 日時.
			string	dateText	= Utilitys.GetLocaleDateTimeFormat( drawInfo.Date );
			this.FindAndSetMessageToLabel(CloneObj, "BG/Date", dateText);

			// Localized text for the message id; the cases below fill its placeholders, and a
			// placeholder stays in the text when the area, stage or recipe lookup returns null.
			string infoText = this.GetUIMessageFromMessageParam("Panel_PlayRecord", "Label", drawInfo.MessageId);
			switch (drawInfo.MessageId)
			{
				case "info00" :
					appStageParam.AreaData areaData = appStageParam.GetAreaData(drawInfo.AreaId);
					if (areaData != null)
					{
						string areaName = areaData.GetName();
						infoText = infoText.Replace("<name>", areaName);
						appStageParam.StageData stageData = areaData.GetStageData(drawInfo.StageId);
						if (stageData != null)
						{
							string stageId = stageData.GetName();
							infoText = infoText.Replace("<stageid>", stageId);
						}
					}
					break;
				case "info01" :
					// The stored score replaces {0}.
					infoText = infoText.Replace("{0}", drawInfo.value.ToString());
					break;
				case "info02" :
					appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(drawInfo.RecipeId);
					if (recipeData != null)
					{
						string recipeName = recipeData.GetName();
						infoText = infoText.Replace("<name>", recipeName);
						
					}
					break;
			}
			this.FindAndSetMessageToLabel(CloneObj, "BG/Info", infoText);
		}
		
		// 有効化.
		CloneObj.SetActive(true);

		return CloneObj;
	}
	#endregion
}
