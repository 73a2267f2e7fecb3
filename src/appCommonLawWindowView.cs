/*
 * Shows a titled, scrollable text window, first fetching the body text from the server when a
 * resource type is given. Connect sends appNetElm_ResourceText for m_Type and moves to load only
 * after the text arrives, while type None goes straight to load with an empty body. Load end
 * places the prefab under the main anchor and fills in the Ok button, the title and the body. Open
 * and close fade the panel's alpha along a quarter sine curve. The home buttons are hidden while
 * the view is active and shown again when it becomes inactive.
 */
using UnityEngine;

public class appCommonLawWindowView : appViewBase {
    private enum TouchEvent {
        RETURN,
        MAX
    }

    private GameObject m_ObjPanel;

    private string m_Title;
    private string m_Text;
    /// <summary>
    /// None both by default and with the one-argument constructor; with None, StateConnect_Begin
    /// skips the network request.
    /// </summary>
    private appNetElm_ResourceText.Types m_Type = appNetElm_ResourceText.Types.None;

    public appCommonLawWindowView(string id)
    : base(id) {
    }

    public appCommonLawWindowView(string id, string title, appNetElm_ResourceText.Types type)
    : base(id) {
        this.m_Title = title;
        this.m_Text = string.Empty;
        this.m_Type = type;
    }

    public override void Initialize(sysViewController controller) {
        base.Initialize(controller);

        touchEvent.Initialize((int)TouchEvent.MAX);
        
        touchEvent.SetProcess((int)sysViewTouchKind.TOUCH, (object)TouchEvent.RETURN, OnTouchReturn);
    }

    public override void Release() {
        if( m_ObjPanel != null ) {
            Object.Destroy( m_ObjPanel );
            m_ObjPanel = null;
        }

        base.Release();

    }

    public override void Update() {
        base.Update();
    }

    public override void UpdateBackground() {
        base.UpdateBackground();
    }

    public override void OnActiveEnable() {
        base.OnActiveEnable();

        if(HomeManager.Instance != null) {
            HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
        }
    }

    public override void OnActiveDisable() {
        base.OnActiveDisable();

        if(HomeManager.Instance != null) {
            HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
        }
    }

    protected override void StateChange(sysStateMachine state) {
    }

    protected override void StateConnect_Begin(sysStateMachine state) {
        if(this.m_Type == appNetElm_ResourceText.Types.None) {
            state.RequestState("load");
            return;
        }

        appNetElm_ResourceText api = new appNetElm_ResourceText(this.m_Type);

        api.OnError = (appNetworkElement elm) => {
            // On error the view is popped without loading, so no window appears.
            this.viewController.Pop();
        };

        api.OnSuccess = (appNetworkElement elm) => {
            // The text is stored before load begins so that StateLoad_End can put it into the body
            // label.
            this.m_Text = api.Result;

            state.RequestState("load");
        };

        appNetwork.instance.RequestAdd(api);
    }

    protected override void StateConnect_Main(sysStateMachine state) {
    }

    protected override void StateConnect_End(sysStateMachine state) {
    }

	protected override void StateLoad_Begin(sysStateMachine state)
	{
	    loader.RequestResource("lawWindow", "Prefabs/UI/Panel_LawWindow.prefab", typeof(GameObject) );
	}
	
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo resource = this.loader.GetRequestInfo("lawWindow");
		
        if( resource != null ) {
            Object asset = resource.asset;

            if( asset != null ) {
                this.m_ObjPanel = OP13Util.InstantiateUIObject( asset );
                
                if( this.m_ObjPanel != null ) {
                    // Scale is saved before AddMainAnchor and restored afterwards so the panel
                    // keeps its prefab size.
                    Vector3 scale = this.m_ObjPanel.transform.localScale;
                    
                    this.AddMainAnchor( this.m_ObjPanel );
                    
                    this.m_ObjPanel.transform.localScale = scale;
                }

                this.loader.RemoveRequestInfo(resource);
            }
        }

        if( this.m_ObjPanel != null )
        {
            string path = string.Empty;
            GameObject obj = null;

            path = "Anchor_TopCenter/Window/BG/Button/Ok";
            obj = this.FindObject(this.m_ObjPanel, path);
            
			if( obj != null )
			{
				// RETURN is bound only when the Ok button exists in the prefab.
				this.SetViewButtonMessage( this.m_ObjPanel, "RETURN", path );
			}

            path = "Anchor_TopCenter/Window/BG/Title/LabelTitle";
            obj = this.FindObject(this.m_ObjPanel, path);
            
			if( obj != null )
			{
                UILabel uiText = obj.GetComponent<UILabel>();
                
                if( uiText != null )
                {
					// Without a title, the localized rule text is used instead.
					if (!string.IsNullOrEmpty(this.m_Title)) {
						uiText.text = this.m_Title;
                    } else {
						uiText.text = this.GetUIMessageFromLocalParam("Panel_Rule", "Button", "rule");
					}
				}
			}

            path = "Anchor_TopCenter/Window/BG/Text/ScrollView/info";
            obj = this.FindObject(this.m_ObjPanel, path);

            if (obj != null) {
                UILabel uiText = obj.GetComponent<UILabel>();

                if (uiText != null) {
                    // An empty or null body leaves the label empty, which is the case when m_Type
                    // is None.
                    if (!string.IsNullOrEmpty(this.m_Text)) {
                        uiText.text = this.m_Text;
                    } else {
                        uiText.text = string.Empty;
                    }
                }
            }
		}
	}
	
	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
	    // Example: halfway through IN_ANM_TIME val is 0.5, so alpha is sin(45°) ≈ 0.707; at or
	    // past the full time val is clamped to 1, main is requested and alpha ends at 1.
	    float val = state.time / sysViewBase.IN_ANM_TIME;
		
		if ( val >= 1.0f )
		{
			val = 1.0f;
		
        	state.RequestState("main");
		}

        val = Mathf.Sin(val * Mathf.Deg2Rad * 90.0f);
		
		m_ObjPanel.GetComponent<UIPanel>().alpha = val;
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
        m_OpenEnd = true;

		// The panel is activated at the end of open if it is still inactive.
		if(m_ObjPanel != null && !m_ObjPanel.activeSelf)
		{
		    m_ObjPanel.SetActive( true );
		}
	}

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Mirrors the open curve with alpha = 1 - sin, so alpha reaches 0 when OUT_ANM_TIME has
		// elapsed.
		float val = state.time / sysViewBase.OUT_ANM_TIME;
		
		if ( val >= 1.0f )
		{
			val = 1.0f;
			
	 	   state.RequestState("idle");
		}

        val = Mathf.Sin(val * Mathf.Deg2Rad * 90.0f);
		
		m_ObjPanel.GetComponent<UIPanel>().alpha = 1.0f - val;
	}

	protected override void StateClose_End(sysStateMachine state)
	{
        m_CloseEnd = true;
		// After the fade the panel is only hidden; Release destroys it.
		if(m_ObjPanel != null && m_ObjPanel.activeSelf)
		{
			m_ObjPanel.SetActive(false);
		}
	}
}
