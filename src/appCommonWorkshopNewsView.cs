/*
 * Shows a popup announcing that a recipe can now be made, and steps through
 * GameSetting.Instance.CreatableRecipeList one recipe per view. During loading it requests the
 * panel prefab and also runs its own small state machine (load, set, idle), which fetches the icon
 * of the recipe's gained equipment from a common pack. Loading completes only when both are done.
 * The panel is then filled with the icon and recipe name, and its buttons are wired to the RETURN
 * and USOPP touch events. Dismissing it removes the current recipe, pops the view, and either
 * pushes a new view for the next entry or runs the callback once the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class appCommonWorkshopNewsView : sysViewBase
{
	// =======================================================
	public delegate void Callback();

	// =======================================================
	private UnityEngine.GameObject m_ObjPanel;
	/// <summary>
	/// Sub-state machine for the icon load; StateLoad_Main updates it every frame and treats its
	/// "idle" state as finished.
	/// </summary>
	private sysStateMachine m_ItemIconState = new sysStateMachine();
	/// <summary>
	/// Recipe shown by this popup; it is also the entry removed from CreatableRecipeList on return.
	/// </summary>
	private string m_RecipeId;
	/// <summary>
	/// Runs when the last recipe is dismissed; it is handed on to each follow-up view so the final
	/// one still has it.
	/// </summary>
	private Callback m_Callback;
	private Callback m_OnUsopp;

	private UnityEngine.Texture2D m_IconTexture;
	/// <summary>
	/// Pack request created in StateIconLoad_Begin, then unloaded and cleared in StateIconSet_End.
	/// </summary>
	private sysResources.RequestInfo ItemIconReq = null;
	private int ItemIconIndex;
	/// <summary>
	/// Frames spent waiting for the current file's texture; after 200 the file is skipped.
	/// </summary>
	private int TryCount;
	/// <summary>
	/// Holds a single entry: the equipment id plus ".png".
	/// </summary>
	private string[] m_ItemloadFile;

	// =======================================================
	private enum TouchEvent
	{
		RETURN,
		USOPP,

		/// <summary>
		/// MAX sizes the touch table in Initialize, so new events must sit above it.
		/// </summary>
		MAX,
	}

	// =======================================================
	public appCommonWorkshopNewsView( string id ) : base( id )
	{
	}

	public appCommonWorkshopNewsView( string id, string equipId, Callback callback ) : base( id )
	{
		m_RecipeId = equipId;
		m_Callback = callback;
	}
	
	/// <summary>
	/// Used when chaining popups, so both callbacks carry over to the next view.
	/// </summary>
	public appCommonWorkshopNewsView( string id, string equipId, Callback callback, Callback onusopp ) : base( id )
	{
		m_RecipeId = equipId;
		m_Callback = callback;
		m_OnUsopp = onusopp;
	}

	// =======================================================
	public override void Initialize( sysViewController controller ) 
	{
		base.Initialize( controller );

		// The table is sized before the handlers are registered at the RETURN and USOPP indices;
		// Panel_Initialize binds buttons using the same names as strings.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( (int)sysEventController.EventType.TOUCH, TouchEvent.RETURN, OnTouchReturn );
		touchEvent.SetProcess( (int)sysEventController.EventType.TOUCH, TouchEvent.USOPP, OnTouchUsopp );
	}

	public override void Release()
	{
		// The panel exists only after StateLoad_End has instantiated it.
		if ( m_ObjPanel != null )
		{
			GameObject.Destroy( m_ObjPanel );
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

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		
		if ( HomeManager.Instance != null )
		{
			// All four home buttons are hidden while this popup is active and shown again in
			// OnActiveDisable.
			HomeManager.Instance.SetHomeUIButtons( false, false, false, false );
		}
	}
	
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		
		if ( HomeManager.Instance != null )
		{
			HomeManager.Instance.SetHomeUIButtons( true, true, true, true );
		}
	}

	// =======================================================
	protected override bool OnTouchReturn( sysEventController.Message msg )
	{
		AudioController.Play(GameDefines.SE_OK);
		
		// Removing before the count check leaves only unshown recipes; e.g. showing A from [A,B]
		// leaves [B], so a view for B is pushed, while [A] becomes empty and m_Callback runs.
		GameSetting.Instance.CreatableRecipeList.Remove( m_RecipeId );
		
		viewController.Pop();
		if (GameSetting.Instance.CreatableRecipeList.Count > 0)
		{
			var recipeId = GameSetting.Instance.CreatableRecipeList[0];
			// A null or empty id at the head ends the chain without pushing a view or running
			// m_Callback.
			if (!string.IsNullOrEmpty(recipeId))
			{
				viewController.Push("news", new appCommonWorkshopNewsView("news", recipeId, this.m_Callback, this.m_OnUsopp));
			}
		}
		else
		{
			if (m_Callback != null)
			{
				m_Callback();
			}
		}

		return false;
	}
	
	protected bool OnTouchUsopp( sysEventController.Message msg )
	{
		AudioController.Play(GameDefines.SE_OK);
		
		// USOPP only invokes its callback; it neither removes the recipe nor pops the view.
		if (m_OnUsopp != null)
		{
			m_OnUsopp();
		}

		return false;
	}
	
	// =======================================================
	protected override void StateChange( sysStateMachine state ) 
	{
	}

	// =======================================================
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// Requested under the key "popup", which StateLoad_End reads back; the icon load starts
		// alongside it.
		loader.RequestResource( "popup", "Prefabs/UI/Panel_Present.prefab", typeof(GameObject) );
		
		RequestItemIconLoad();
	}
	
	protected override void StateLoad_Main( sysStateMachine state )
	{
		m_ItemIconState.Update();

		// Requires both the loader and the icon machine; the icon machine reaches "idle" on
		// success, on a missing recipe, or when no request was made.
		if ( loader.IsLoaded() && m_ItemIconState.GetCurrentStateName() == "idle" )
		{
			m_State.RequestState( "idle" );
		}
	}

	protected override void StateLoad_End( sysStateMachine state )
	{
		sysLoader.RequestInfo req = loader.GetRequestInfo( "popup" );
		if ( req != null )
		{
			UnityEngine.Object asset = req.asset;
			if ( asset != null )
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if ( m_ObjPanel != null )
				{
					// The scale is saved and restored around reparenting to "MainAnchor" so the
					// prefab keeps its own localScale.
					UnityEngine.Vector3 t = m_ObjPanel.transform.localScale;
					m_ObjPanel.transform.SetParentWithTag( "MainAnchor" );
					m_ObjPanel.transform.localScale = t;
					
					Panel_Initialize();
				}

				loader.RemoveRequestInfo( req );
			}
		}
	}
	
	//---------------------------------------------------------
	// パネル初期化
	private void Panel_Initialize()
	{
		string path = string.Empty;
		GameObject baseObj = null;
		
		path = "Anchor_TopCenter/Window/BG/Title";
		baseObj = this.FindObject( m_ObjPanel, path );
		if ( baseObj != null )
		{
			baseObj.SetActive( false );
		}
		
		// The count still includes the current recipe, since it is removed only on return, so 1 or
		// less means this is the last popup. In that case the NewCreatable group with Ok and Usopp
		// is shown and the standalone Ok is hidden; otherwise only the standalone Ok is wired.
		int time = GameSetting.Instance.CreatableRecipeList.Count;
		if ( time <= 1 )
		{
			path = "Anchor_TopCenter/Window/BG/Button/NewCreatable"; // みんなで作ろう
			baseObj = this.FindObject( m_ObjPanel, path );
			if ( baseObj != null )
			{
				baseObj.SetActive( true );
				
				path = "Ok";
				// The button names here are given under the NewCreatable object passed as root.
				this.SetViewButtonMessage( baseObj, "RETURN", path );
				
				path = "Usopp";
				this.SetViewButtonMessage( baseObj, "USOPP", path );
			}
			
			path = "Anchor_TopCenter/Window/BG/Button/Ok"; // OK
			baseObj = this.FindObject( m_ObjPanel, path );
			if ( baseObj != null )
			{
				baseObj.SetActive( false );
			}
		}
		else
		{
			path = "Anchor_TopCenter/Window/BG/Button/Ok"; // OK
			baseObj = this.FindObject( m_ObjPanel, path );
			if ( baseObj != null )
			{
				this.SetViewButtonMessage( m_ObjPanel, "RETURN", path );
			}
		}
		
		// Icon
		path = "Anchor_TopCenter/Window/ItemInfo/item";
		baseObj = this.FindObject( m_ObjPanel, path );
		if ( baseObj != null )
		{
			UITexture tex = baseObj.GetComponent<UITexture>();
			if ( tex != null )
			{
				// Assigned even if it is still null, which happens when the recipe or image was
				// not found.
				tex.mainTexture = m_IconTexture;
			}
		}
		
		// Title
		path = "Anchor_TopCenter/Window/ItemInfo/LabelTitle";
		baseObj = this.FindObject( m_ObjPanel, path );
		if ( baseObj != null )
		{
			UILabel label = baseObj.GetComponent<UILabel>();
			if ( label != null )
			{
				label.text = string.Empty;
			}
		}
		
		// 何かが～場所に作れるようになった
		path = "Anchor_TopCenter/Window/ItemInfo/Label";
		baseObj = this.FindObject( m_ObjPanel, path );
		if ( baseObj != null )
		{
			UILabel label = baseObj.GetComponent<UILabel>();
			if ( label != null )
			{
				var recipe = appRecipeParam.GetRecipeData(this.m_RecipeId);

				string info00 = this.GetUIMessageFromMessageParam( "Panel_WorkshopNews", "Label", "info00" );
				string name = ( recipe != null ) ? recipe.GetName() : string.Empty;
				// The "<name>" placeholder becomes the recipe name, or is removed when the recipe
				// is unknown.
				label.text = info00.Replace("<name>",name);
			}
		}
	}

	// =======================================================
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		if ( m_ObjPanel != null )
		{
			m_ObjPanel.SetActive( true );
			
			UITweener[] list = m_ObjPanel.GetComponentsInChildren<UITweener>();
			if ( list != null )
			{
				foreach ( UITweener elem in list )
				{
					// Only tweeners in group 100 are rewound and played for the open animation.
					if ( elem.tweenGroup != 100 )
					{
						continue;
					}
					
					elem.ResetToBeginning();
					elem.PlayForward();
				}
			}
		}
	}
	
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// Elapsed state time over IN_ANM_TIME gives progress from 0 to 1; when it reaches 1 the
		// view moves to "main".
		float time = state.time / IN_ANM_TIME;
		if ( time >= 1.0f )
		{
			time = 1.0f;
			state.RequestState( "main" );
		}
	}
	
	protected override void StateOpen_End( sysStateMachine state )
	{
		m_OpenEnd = true;
	}

	// =======================================================
	protected override void StateClose_Begin( sysStateMachine state )
	{
		
	}

	protected override void StateClose_Main( sysStateMachine state )
	{
		// Same progress check with OUT_ANM_TIME; the close ends by returning to "idle".
		float time = state.time / OUT_ANM_TIME;
		if ( time >= 1.0f )
		{
			time = 1.0f;
			state.RequestState( "idle" );
		}
	}
	
	protected override void StateClose_End( sysStateMachine state )
	{
		if ( m_ObjPanel != null )
		{
			m_ObjPanel.SetActive( false );
		}

		m_CloseEnd = true;
	}

	// ============================================================
	// ロード
	private void RequestItemIconLoad()
	{
		// "idle" has no handlers and serves only as the completion marker that StateLoad_Main
		// checks.
		m_ItemIconState.AddState( "load", new sysStateMachine.StateMethod(StateIconLoad_Begin), new sysStateMachine.StateMethod(StateIconLoad_Main), new sysStateMachine.StateMethod(StateIconLoad_End));
		m_ItemIconState.AddState( "set",  new sysStateMachine.StateMethod(StateIconSet_Begin),  new sysStateMachine.StateMethod(StateIconSet_Main),  new sysStateMachine.StateMethod(StateIconSet_End));
		m_ItemIconState.AddState( "idle", null, null, null);
		m_ItemIconState.RequestState( "load" );
	}
	
	// ロード開始
	private void StateIconLoad_Begin( sysStateMachine state )
	{
		// With a texture already present no request is made, so StateIconLoad_Main sees a null
		// request and goes to idle.
		if ( m_IconTexture != null )
		{
			return;
		}

		var recipe = appRecipeParam.GetRecipeData(this.m_RecipeId);
		if (recipe == null)
		{
			m_ItemIconState.RequestState("idle");
			return;
		}
	
		string loadPath = string.Empty;
		string fileName = null;
		
		loadPath = "Common2/GUI/Equip.pack"; // equip

		// If the gained item has no equipment data, fileName stays null and the requested name
		// becomes just ".png".
		var equipData = appEquipmentDB.GetEquipData(recipe.GainItem);
		if (equipData != null)
		{
			fileName = equipData.GetId();
		}

		if ( loadPath != string.Empty )
		{
			m_ItemloadFile = new string[1];
			m_ItemloadFile[0] = fileName + ".png";
			ItemIconReq = appResources.instance.LoadCommonPack( loadPath, m_ItemloadFile, null, false );
		}
	}

	// ロード完了待ち
	private void StateIconLoad_Main( sysStateMachine state )
	{
		if ( ItemIconReq == null )
		{
			m_ItemIconState.RequestState( "idle" );
			return;
		}

		// Waits each frame until the pack request is no longer busy.
		if ( ! ItemIconReq.isBusy )
		{
			m_ItemIconState.RequestState( "set" );
		}
	}

	private void StateIconLoad_End( sysStateMachine state )
	{
		
	}
	
	//-----------------------------------------------------------
	// 設定開始
	private void StateIconSet_Begin( sysStateMachine state )
	{
		ItemIconIndex = 0;
	}
	
	// 設定
	private void StateIconSet_Main( sysStateMachine state )
	{
		if ( ItemIconReq == null )
		{
			m_ItemIconState.RequestState( "idle" );
			return;
		}
		
		// Counts frames without a texture. At 201 the counter resets and the index advances; with
		// one file, the next frame then reaches the length check and goes idle.
		TryCount ++;
		if ( TryCount > 200 ) // カウントオーバー
		{
			TryCount = 0;
			ItemIconIndex ++;
			return;
		}
		
		// 最後まで設定した
		if ( ItemIconIndex >= m_ItemloadFile.Length )
		{
			m_ItemIconState.RequestState( "idle" );
			return;
		}
		
		sysResources.PackObject po = ItemIconReq.LoadPackObject( m_ItemloadFile[ ItemIconIndex ], typeof(UnityEngine.Texture2D), false );
		// On success the counter is reset so the next file gets its own 200 frames.
		if ( po != null && po.texture != null )
		{
			m_IconTexture = po.texture;
			TryCount = 0;
			ItemIconIndex ++;
		}
	}
	
	// 設定完了
	private void StateIconSet_End( sysStateMachine state )
	{
		// Releases the pack request once the set state ends.
		ItemIconReq.Unload();
		ItemIconReq = null;
	}
}
