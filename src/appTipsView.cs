/*
 * Shows a tutorial tips panel and, when asked, records the tutorial step on the server. In the
 * load state it requests the help panel prefab and, if the tutorial step has a texture name, that
 * texture; once both are done it instantiates the panel, binds its two buttons and places the
 * texture in the icon or image slot. The open state shows the panel only for a tutorial id of zero
 * or more, and swaps in tutorial dialog text. OK pops the view, while SKIP enters
 * "apiTutorialSet", which sends the tutorial-set request and pops on success. Release frees the
 * panel and texture request, then runs the close callback.
 */
using UnityEngine;
using System;

/// <summary>
/// TIPSビュー
/// </summary>
public class appTipsView : sysViewBase
{
	/// <summary>
	/// タッチイベント
	/// </summary>
	private enum TouchEvent : int
	{
		/// <summary>
		/// OK and SKIP are the messages the panel buttons send (bound in Panel_Initialize), and MAX
		/// sizes the touch event table.
		/// </summary>
		OK,
		SKIP,
		MAX,
	}

	#region メンバ変数

	/// <summary>
	/// Created in StateLoad_End from the "tips" prefab and destroyed in Release; it stays null if
	/// the prefab failed to load, which is why later steps check it.
	/// </summary>
	private GameObject	m_ObjPanel = null;
	/// <summary>
	/// Comes from the tutorial step; null or empty means no texture is requested and both picture
	/// slots stay hidden.
	/// </summary>
	private string      m_TextureName = null;

	// テクスチャデータ
	private Texture2D	m_Texture = null;

	/// <summary>
	/// Invoked from Release after the panel and texture request are freed.
	/// </summary>
	private Action m_OnClosed = null;

	/// <summary>
	/// A value of -1 makes StateMain_Main pop the view at once and keeps the panel hidden; zero or
	/// more shows the panel with tutorial text.
	/// </summary>
	private int m_TutorialId = -1;

	/// <summary>
	/// When true, the Ok button sends SKIP instead of OK, so both buttons run the tutorial-set
	/// request.
	/// </summary>
	private bool m_TutorialSetflg = false;

	/// <summary>
	/// 読み込んだデータ
	/// </summary>
	private sysResources.RequestInfo m_RequestItem = null;

	#endregion



	public appTipsView(string id, int tutorialId) : base(id)
	{
		m_TutorialId = tutorialId;
	}

	public appTipsView(string id, int tutorialId, System.Action onclosed) : base(id)
	{
		m_TutorialId = tutorialId;
		m_OnClosed = onclosed;
	}

	public appTipsView(string id, int tutorialId, System.Action onclosed, bool tutorialSetflg) : base(id)
	{
		m_TutorialId = tutorialId;
		m_OnClosed = onclosed;
		m_TutorialSetflg = tutorialSetflg;
	}


	/// <summary>
	/// 初期化・ステートに状態を登録する
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// This state has only a begin method; it is entered from OnTouchSKIP and left through the
		// network callbacks.
		state.AddState("apiTutorialSet", new sysStateMachine.StateMethod(StateAPITutorialSet_Begin), null, null );

		// タッチイベントを作成
		touchEvent.Initialize( (byte)TouchEvent.MAX );
		// Both handlers are in group 0, the group the panel buttons send through
		// SetViewButtonMessage.
		touchEvent.SetProcess( (byte)0, (object)TouchEvent.OK,		this.OnTouchOK );
		touchEvent.SetProcess( (byte)0, (object)TouchEvent.SKIP,	this.OnTouchSKIP );
	}

	/// <summary>
	/// 解放処理
	/// </summary>
	public override void Release()
	{
		if ( this.m_ObjPanel != null )
		{
			UnityEngine.GameObject.Destroy( this.m_ObjPanel );
			this.m_ObjPanel = null;
		}

		if (m_RequestItem != null)
		{
			m_RequestItem.Unload();
			m_RequestItem = null;
		}

		// The callback runs on every release of this view, whichever button closed it.
		if (m_OnClosed != null)
		{
			m_OnClosed();
		}

		base.Release();
	}

	/// <summary>
	/// メイン更新
	/// </summary>
	public override void Update()
	{
		base.Update();

	}

	/// <summary>
	/// 背景描画直前更新
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();

	}
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		// While this view is active only the first home flag is passed as true; OnActiveDisable
		// passes true for all four again.
		if(HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true,false,false,false);
		}
	}
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if(HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true,true,true,true);
		}
	}
	/// <summary>
	/// タッチメッセージ OK
	/// </summary>
	private bool OnTouchOK( sysEventController.Message msg )
	{
		AudioController.Play( GameDefines.SE_OK );

		// ポップ
		this.viewController.Pop();

		return false;
	}

	// タッチメッセージ SKIP
	private bool OnTouchSKIP(sysEventController.Message msg)
	{
		AudioController.Play( GameDefines.SE_OK );

		// The view stays up until the request answers; only a success pops it.
		m_State.RequestState("apiTutorialSet");
		return false;
	}


	/// <summary>
	/// ロードステートを変更したとき
	/// </summary>
	/// <param name="state"></param>
	protected override void StateChange( sysStateMachine state )
	{
	}

	/// <summary>
	/// ロードステート・開始
	/// </summary>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// The "tips" key must match the one StateLoad_End uses to fetch the prefab.
		this.loader.RequestResource( "tips", "Prefabs/UI/Panel_Help.prefab", typeof(GameObject) );

		m_TextureName = appUserParam.current.GetTutorialStepTextureName((appUserParam.TutotialStep)m_TutorialId);

		if (string.IsNullOrEmpty(m_TextureName) == false)
		{
			// StateLoad_Main polls this request's isBusy before leaving the load state.
			m_RequestItem = appResources.instance.LoadBuiltin("Common2/GUI/Textures/" + m_TextureName, typeof(Texture2D), null, false);
		}
	}

	/// <summary>
	/// ロードステート・メイン
	/// </summary>
	protected override void StateLoad_Main( sysStateMachine state )
	{
		// Leaving the load state needs the panel prefab and the texture request to both be
		// finished. If the tutorial step has no texture name, m_RequestItem stays null and only
		// the panel prefab is waited for.
		if( this.loader.IsLoaded() && (m_RequestItem == null || !m_RequestItem.isBusy) )
		{
			state.RequestState( "idle" );
		}
	}

	/// <summary>
	/// ロードステート・終了
	/// </summary>
	protected override void StateLoad_End( sysStateMachine state )
	{
		sysLoader.RequestInfo info;
		UnityEngine.Object asset;
		
		// If the request or its asset is missing, no panel is built and m_ObjPanel stays null.
		info = this.loader.GetRequestInfo( "tips" );
		if( info != null )
		{
			asset = info.asset;
			if( asset != null )
			{
				this.m_ObjPanel = OP13Util.InstantiateUIObject( asset );
				if( this.m_ObjPanel != null )
				{
					this.m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					this.m_ObjPanel.transform.ResetLocalScale();
					this.Panel_Initialize();
				}

				// The request is removed only when an asset was found.
				this.loader.RemoveRequestInfo( info );
			}
		}
	}

	/// <summary>
	/// パネル初期化
	/// </summary>
	private void Panel_Initialize()
	{
		if(m_TutorialSetflg)
		{
			this.SetViewButtonMessage(this.m_ObjPanel, "SKIP", "Anchor_TopCenter/Window/BG/Button/Ok");
		}
		else
		{
			this.SetViewButtonMessage(this.m_ObjPanel, "OK", "Anchor_TopCenter/Window/BG/Button/Ok");
		}

		// The Cancel button always sends SKIP and is labelled with the "DonotShow" message.
		this.SetViewButtonMessage(this.m_ObjPanel, "SKIP", "Anchor_TopCenter/Window/BG/Button/Cancel");

		GameObject label1 = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Button/Ok/Label");
		GameObject label2 = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Button/Cancel/Label");

		if( label1 != null )
		{
			label1.GetComponent<UILabel>().text = this.GetUIMessageFromMessageParam("Common", "Button", "ok" );
		}
		if( label2 != null )
		{
			label2.GetComponent<UILabel>().text = this.GetUIMessageFromMessageParam("Common", "Button", "DonotShow" );
		}

		// 画像表示
		GameObject icon = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Icon");
		GameObject image = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Image");
		// Both picture slots start hidden; at most one is switched back on below.
		icon.SetActive(false);
		image.SetActive(false);
		
		if (string.IsNullOrEmpty(m_TextureName) == false)
		{
			// The texture is taken only if its request finished; otherwise m_Texture stays null
			// and the shown slot gets no texture.
			if (m_RequestItem != null && m_RequestItem.isBusy == false)
			{
				m_Texture = m_RequestItem.LoadObject(m_TextureName, typeof(Texture2D), false) as Texture2D;
			}
			
			// アイコン画像か
			if (m_TextureName.Contains("icon"))
			{
				if (icon != null)
				{
					icon.SetActive(true);
					GameObject obj = this.FindObject(icon, "Icon");
					if (obj != null)
					{
						UITexture uiTexture = obj.GetComponent<UITexture>();
						uiTexture.mainTexture = m_Texture;
					}
				}
			}
			// 説明画像
			else
			{
				if (image != null)
				{
					image.SetActive(true);
					GameObject obj = this.FindObject(image, "Image");
					if (obj != null)
					{
						UITexture uiTexture = obj.GetComponent<UITexture>();
						uiTexture.mainTexture = m_Texture;
					}
				}
			}
		}
		
		// The panel is kept hidden here; StateOpen_Begin activates it only when the tutorial id is
		// zero or more.
		m_ObjPanel.SetActive(false);
	}

	/// <summary>
	/// オープンステート・開始
	/// </summary>
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		if( this.m_ObjPanel != null )
		{
			AudioController.Play( "se65" );

			UIPanel panel = this.m_ObjPanel.GetComponent<UIPanel>();
			panel.depth = 100;
			
			// チュートリアル下記ではアクティブはここで行う
			if (m_TutorialId >= 0)
			{
				// With a tutorial id of -1 the panel is never activated, and StateMain_Main pops
				// the view.
				m_ObjPanel.SetActive(true);
				
				// チュートリアルの場合はテキスト差し替えを行う
				SetDialogTutorial();
			}
		}

	}

	/// <summary>
	/// オープンステート・メイン
	/// </summary>
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// Open has no animation, so main is requested on the first open update.
		state.RequestState( "main" );
	}

	/// <summary>
	/// オープンステート・終了
	/// </summary>
	protected override void StateOpen_End( sysStateMachine state )
	{
		m_OpenEnd = true;
	}

	/// <summary>
	/// クローズステート･開始
	/// </summary>
	protected override void StateClose_Begin( sysStateMachine state )
	{

	}

	/// <summary>
	/// クローズステート･メイン
	/// </summary>
	protected override void StateClose_Main( sysStateMachine state )
	{
		// StateClose_End then hides the panel and sets m_CloseEnd.
		state.RequestState( "idle" );
	}

	/// <summary>
	/// クローズステート･終了
	/// </summary>
	protected override void StateClose_End( sysStateMachine state )
	{
		if( this.m_ObjPanel != null )
		{
			// 非表示にする
			this.m_ObjPanel.SetActive( false );
		}

		m_CloseEnd = true;
	}

	/// <summary>
	/// メインステート・開始
	/// </summary>
	protected override void StateMain_Begin( sysStateMachine state )
	{
		base.StateMain_Begin( state );

		// 入力受け付け
		viewController.eventPause = false;

	}

	/// <summary>
	/// メインステート・メイン
	/// </summary>
	protected override void StateMain_Main( sysStateMachine state )
	{
		// A view built with tutorial id -1 closes as soon as the main state runs.
		if (m_TutorialId == -1)
		{
			viewController.Pop();
		}
	}

	/// <summary>
	/// チュートリアル進行API
	/// </summary>
	private void StateAPITutorialSet_Begin(sysStateMachine state)
	{
		appNetElm_TutorialSet apiItem = new appNetElm_TutorialSet(m_TutorialId);
		apiItem.OnError = delegate(appNetworkElement elm)
		{ 
			// On error the view goes back to main without popping, so the panel stays and its
			// buttons work again.
			state.RequestState("main");
			return;
		};
		apiItem.OnSuccess = delegate(appNetworkElement elm)
		{
			// A null response skips the tutorial list update, but the step is still set and the
			// view still pops.
			appNetElm_TutorialSet.Response res = apiItem.GetResponse<appNetElm_TutorialSet.Response>();
			if (res != null)
			{
				appUserParam.current.UpdateTutorialList(res.tutorial_list);
			}
			
			appUserParam.current.SetTutorialStep((appUserParam.TutotialStep)m_TutorialId);
			state.RequestState("main");

			viewController.Pop();
			return;
		};
		// The request is queued; OnSuccess or OnError later moves the state on.
		appNetwork.instance.RequestAdd( apiItem );
	}

	/// <summary>
	/// チュートリアル時のダイアログ変更
	/// </summary>
	private void SetDialogTutorial()
	{
		appUserParam.TutotialStep controllerId = (appUserParam.TutotialStep)m_TutorialId;
		
		// An empty sub id, or a missing message array, makes the labels show placeholder text.
		string key = appUserParam.current.GetTutorialStepMessageSubId(controllerId);
		
		appMessageParam.MessageArray arr = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_TutorialDialog");
		
		GameObject objTitle = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/Title");
		GameObject objInfo  = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/BG/info");
		// If either label object is missing, neither label is changed.
		if( objTitle == null || objInfo == null )
		{
			return;
		}
		
		if (string.IsNullOrEmpty(key) == false && arr != null)
		{
			// "info00" fills the title and "info01" the body for the step's sub id.
			objTitle.GetComponent<UILabel>().text = arr.GetString(key, "info00");
			objInfo.GetComponent<UILabel>().text = arr.GetString(key, "info01");
		}
		else
		{
			objTitle.GetComponent<UILabel>().text = "Title";
			objInfo.GetComponent<UILabel>().text = "Null Message";
		}
	}
}
