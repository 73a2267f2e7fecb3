/*
 * Shows one newly gained recipe per view instance and chains further instances for the rest. On
 * load it reads "gainRecipeNum" and "gainRecipe0".."gainRecipeN-1" from the view controller's
 * value list, keeps the ids that resolve to recipe data, and requests the panel prefab plus the
 * first recipe's item icon from a common pack. When loading ends it builds the panel and fills in
 * the icon, the item name with its owned rank, and a level requirement line. Pressing next pops
 * the view, and Release then passes the remaining recipes on to a newly pushed instance.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// レシピ取得
/// </summary>
public class appWorkshopNewRecipeView : sysViewBase
{
	/// <summary>
	/// タッチイベント.
	/// </summary>
	private enum TouchEvent
	{
		/// <summary>
		/// 戻る.
		/// </summary>
		RETURN = 0,
		/// <summary>
		/// 次へ.
		/// </summary>
		NEXT,
		/// <summary>
		/// タッチイベント数.
		/// </summary>
		MAX
	}
	
	/// <summary>
	///  レシピパネルオブジェクト
	/// </summary>
	GameObject m_ObjPanel = null;
	/// <summary>
	/// 武器セットロードリクエスト変数
	/// </summary>
	private sysResources.RequestInfo m_RequestPackEquip = null;
	/// <summary>
	/// Filled in StateLoad_Begin in value-list order, skipping ids with no recipe data; index 0 is
	/// the recipe this instance displays.
	/// </summary>
	private List<appRecipeParam.RecipeData> m_GainRecipeList = new List<appRecipeParam.RecipeData>();
	/// <summary>
	/// Set false in StateLoad_End when the level from transform data for key 0 is below the first
	/// recipe's level; false shows LabelTerms, true hides it.
	/// </summary>
	bool m_IsReady = true;

	public appWorkshopNewRecipeView( string id ) : base( id )
	{
	}
	/// <summary>
	/// Initializes the controller.
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );
		
		// The table is sized by MAX before the RETURN and NEXT handlers are registered into it.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		
		touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
		touchEvent.SetProcess(0, TouchEvent.NEXT, OnTouchNext);		
	}
	
	/// <summary>
	/// Rleaseしたい時にコールされます.
	/// </summary>
	public override void Release()
	{
		// The pack, the panel and the base view are released first; only then is the next recipe
		// view pushed.
		if ( m_RequestPackEquip != null )
		{
			m_RequestPackEquip.Unload();
		}

		if( m_ObjPanel != null )
		{
			Object.Destroy( m_ObjPanel );
			m_ObjPanel = null;
		}
		
		base.Release();

		//獲得しているレシピが余っている場合は次を表示
		if(m_GainRecipeList.Count > 0)
		{
			//remove 
			m_GainRecipeList.RemoveAt(0);
			// Example: with three recipes, removing the shown one leaves two, so gainRecipeNum
			// becomes 2 and gainRecipe0 and gainRecipe1 get the remaining ids. Higher-index fields
			// left over from before are not read, because the new view loops only up to the count.
			if(m_GainRecipeList.Count > 0)
			{
				//set next recipe list
				valueList.SetField("gainRecipeNum", m_GainRecipeList.Count);
				for(int i = 0; i < m_GainRecipeList.Count; i++)
				{
					valueList.SetField("gainRecipe" + i, m_GainRecipeList[i].GetId());
				}
				//pushdown
				viewController.Push( "workshopNewRecipe" , new appWorkshopNewRecipeView("workshopNewRecipe"));
			}
		}
	}
	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update ()
	{
		base.Update();
	}
	/// <summary>
	/// Updates the background.
	/// </summary>
	public override void UpdateBackground ()
	{
		base.UpdateBackground ();
	}
	
	/// <summary>
	/// Raises the active enable event.
	/// </summary>
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		
		// Hides the four home UI buttons while this view is active; OnActiveDisable turns all four
		// back on.
		if( HomeManager.Instance != null )
		{	
			// 非表示にする.
			HomeManager.Instance.SetHomeUIButtons( false, false, false, false);
		}
	}
	
	/// <summary>
	/// Raises the active disable event.
	/// </summary>
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		
		if( HomeManager.Instance != null )
		{
			HomeManager.Instance.SetHomeUIButtons( true, true, true, true);
		}
	}
	
	/// <summary>
	///  次へボタン戻るボタン.
	/// </summary>	
	private bool OnTouchNext( sysEventController.Message msg )
	{
		AudioController.Play(GameDefines.SE_OK);
		
		// Popping leads to Release, which chains the next recipe view if any remain.
		viewController.Pop(  );
		return false;
	}
	//appWorkshopNewRecipe states
	//変化
	protected override void StateChange( sysStateMachine state )
	{
		
	}
	
	//読込開始
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		//Prefab Panel_UFRecipeRelease
		loader.RequestResource( "UFRecipeRelease", "Prefabs/UI/Panel_UFRecipeRelease.prefab", typeof( GameObject ) );

		// A count of zero leaves the list empty, and the pack is then requested with no entries.
		int gainRecipeNum = viewController.valueList.GetFieldInt("gainRecipeNum");
		for(int i = 0; i < gainRecipeNum; i++)
		{
			string recipeId = viewController.valueList.GetFieldString("gainRecipe" + i);
			appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData(recipeId);
			if(recipeData != null)
			{
				m_GainRecipeList.Add(recipeData);
			}
		}

		List<string> equipList = new List<string>();
		if(m_GainRecipeList != null && m_GainRecipeList.Count > 0)
		{
			appRecipeParam.RecipeData recipeData = m_GainRecipeList[0];
			if(recipeData != null)
			{
				// Only the first recipe's icon is requested, named after its GainItem with ".png"
				// appended.
				equipList.Add(recipeData.GainItem + ".png");
			}
		}
		//Common
		m_RequestPackEquip = appResources.instance.LoadCommonPack("Common2/GUI/Equip.pack", equipList.ToArray(), null,false);
		
	}
	
	//読込中
	protected override void StateLoad_Main( sysStateMachine state )
	{
		if( loader.IsLoaded() )
		{
			// Both the prefab loader and the pack request must be finished before the state moves
			// to idle.
			if( m_RequestPackEquip!=null && !m_RequestPackEquip.isBusy )
			{
				state.RequestState( "idle" );
			}
		}
	}
	
	//読込完了
	protected override void StateLoad_End( sysStateMachine state )
	{
		
		sysLoader.RequestInfo info = null;
		//Prefab Panel_UFRecipeRelease
		info = loader.GetRequestInfo( "UFRecipeRelease" );
		if( info != null )
		{
			//panel
			Object asset = info.asset;
			if( asset != null )
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if(m_ObjPanel != null)
				{
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;
				}
				loader.RemoveRequestInfo( info );
			}
		}

		// The requirement compares the first recipe's Level with the Level of the transform data
		// stored under key 0.
		appUserParam.TransformData transform = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(0));
		if(m_GainRecipeList.Count > 0 && transform.Level < m_GainRecipeList[0].Level)
		{
			m_IsReady = false;
		}

		// Null when no recipe was gained, so the icon stays unset and the name label is set to an
		// empty string.
		appEquipmentDB.EquipDefaultData equip = m_GainRecipeList.Count > 0 ? appEquipmentDB.GetEquipData(m_GainRecipeList[0].GainItem) : null;
		
		if(m_ObjPanel != null)
		{
			string path = string.Empty;
		
			path = "NewRecipe/Anchor_Center/window";
			
			GameObject window = this.FindObject(m_ObjPanel, path);
			if(window != null)
			{
				// 次へボタン
				path = "ButtonNext";
				this.SetViewButtonMessage(window, "NEXT", path);
				
				path = "Item";
				GameObject itemObj = this.FindObject(window, path);
				if(itemObj != null)
				{
					path = "Icon";
					GameObject iconObj = this.FindObject(itemObj, path);
					if(iconObj != null)
					{
						UITexture texture = iconObj.GetComponent<UITexture>();
						if(texture != null)
						{
							if(equip != null && m_RequestPackEquip != null)
							{
								sysResources.PackObject packObj = m_RequestPackEquip.LoadPackObject( equip.GetId() + ".png", typeof( Texture2D ), false );
								
								if( packObj != null )
								{
									texture.mainTexture = packObj.texture;
								}
							}
							
						}
						
					}
					
					path = "LabelName";
					GameObject nameObj = this.FindObject(itemObj, path);
					if(nameObj != null)
					{
						UILabel label = nameObj.GetComponent<UILabel>();
						if(label != null)
						{
							string labelText = string.Empty;
							if(equip != null && m_GainRecipeList[0] != null)
							{
								labelText += equip.GetName();
								
								appUserParam.HaveItem haveItem = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, equip.GetId());
								if(haveItem != null)
								{
									// The owned rank is appended to the name, for example a name
									// followed by "+3" for rank 3.
									labelText += "+" + haveItem.Rank.Value.ToString();
								}
							}
							label.text = labelText;
						}
					}

					path = "LabelTerms";
					GameObject termsObj = this.FindObject(itemObj, path);
					if(termsObj != null)
					{
						if(!m_IsReady)
						{
							UILabel label = termsObj.GetComponent<UILabel>();
							if(label != null){
								int level = m_GainRecipeList[0].Level;
								appMessageParam.MessageArray msgArr = appMessageParam.GetMessageArray(appMessageParam.Category.UI,"Panel_Workshop");
								if(msgArr != null){
									// The message is a format string; the recipe level is
									// substituted as its first argument.
									label.text = msgArr.GetString("NewRecipe", "NeedLevel");
									label.text = string.Format(label.text, level);
								}else{
									// Used only when the Panel_Workshop message array cannot be
									// found.
									label.text = "チョッパーのレベルが" + level + "必要";
								}
							}
						}else{
							termsObj.SetActive(false);
						}
					}
				}
			}
		}
		
	}
	
	//開く
	protected override void StateOpen_Begin( sysStateMachine state )
	{
		
	}
	
	//開く
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// Elapsed state time divided by IN_ANM_TIME; once it reaches 1 the view switches to
		// "main".
		float flow = state.time / IN_ANM_TIME;
		
		if( flow >= 1.0f )
		{
			flow = 1.0f;	
			
			state.RequestState( "main" );
		}
	}
	
	//開きたて
	protected override void StateOpen_End( sysStateMachine state )
	{
		// Marks the open as finished and makes sure the panel is visible.
		m_OpenEnd = true;
		
		if( m_ObjPanel != null )
		{
			if(!m_ObjPanel.activeSelf)
				m_ObjPanel.SetActive(true);
		}
		
	}
	
	//閉じる
	protected override void StateClose_Begin( sysStateMachine state )
	{
		
	}
	
	//閉じる
	protected override void StateClose_Main( sysStateMachine state )
	{
		// Same timing as opening, using OUT_ANM_TIME, and it ends in the "idle" state.
		float flow = state.time / OUT_ANM_TIME;
		
		if( flow >= 1.0f )
		{
			flow = 1.0f;	
			
			state.RequestState( "idle" );
		}
	}
	
	//閉じたて
	protected override void StateClose_End( sysStateMachine state )
	{
		if( m_ObjPanel != null )
		{
			if(m_ObjPanel.activeSelf)
				m_ObjPanel.SetActive(false);
		}
		
		// Set after the panel is hidden, marking the close as finished.
		m_CloseEnd = true;
	}
}
