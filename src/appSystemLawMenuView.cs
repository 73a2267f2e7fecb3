using UnityEngine;

public class appSystemLawMenuView : sysViewBase
{
    /// <summary>
    /// Member order gives the handler indices and MAX sizes the table; the strings in StateLoad_End
    /// match these member names.
    /// </summary>
    private enum TouchEvent
	{
		RETURN,
		TOS,
		PRIVACY,
		COPYRIGHT,
		MAX
	}

    private GameObject m_ObjPanel;



    // --------------- ====================    --------------------
    public appSystemLawMenuView(string id)
        : base(id)
    {
    }

    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.TOS, OnTouchTOS);
        touchEvent.SetProcess(0, TouchEvent.PRIVACY, OnTouchPrivacy);
        touchEvent.SetProcess(0, TouchEvent.COPYRIGHT, OnTouchCopyright);
    }

    public override void Release()
    {
        if ( m_ObjPanel != null )
        {
            Object.Destroy(m_ObjPanel);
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

    protected bool OnTouchTOS(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // Both legal links reuse appSystemFAQView pushed under the id "webview" and differ only in
        // the URL constant.
        viewController.Push("webview", new appSystemFAQView("webview", Consts.URL_TERMS));

        return false;
    }

    private bool OnTouchPrivacy(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.Push("webview", new appSystemFAQView("webview", Consts.URL_PRIVACY));

        return false;
    }
    
    protected bool OnTouchCopyright(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        string message = this.GetTextMessageFromMessageParam("Copyright", "Label", "title");

        viewController.Push("systemCopyright", new appCommonLawWindowView("systemCopyright", message, appNetElm_ResourceText.Types.Copyright));

        return false;
    }
    

    protected override void StateChange(sysStateMachine state)
    {
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        loader.RequestResource("agreement", "Prefabs/UI/Panel_Agreement.prefab", typeof(GameObject));
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        sysLoader.RequestInfo ri;
        ri = loader.GetRequestInfo("agreement");
        if (ri != null)
        {
            Object res_obj = ri.asset;
            if (res_obj != null)
            {
                m_ObjPanel = OP13Util.InstantiateUIObject(res_obj);
                if (m_ObjPanel != null)
                {
                    // Scale is saved before AddMainAnchor and written back afterwards, so the
                    // prefab's scale survives the reparent.
                    Vector3 scale = m_ObjPanel.transform.localScale;
                    this.AddMainAnchor(m_ObjPanel);
                    m_ObjPanel.transform.localScale = scale;
                }

                loader.RemoveRequestInfo(ri);
            }
        }
        // Buttons are wired only when a panel exists, and each one only when its path is found.
        if (m_ObjPanel != null)
        {
            string sendpath = string.Empty;
            GameObject obj = null;

            //利用規約
            sendpath ="Anchor_TopCenter/Grid/Button_Agreement";
            obj = this.FindObject(m_ObjPanel,sendpath);
            if (obj != null)
            {
                this.SetViewButtonMessage(m_ObjPanel, "TOS", sendpath);
            }

             //プライバシーポリシー
            sendpath ="Anchor_TopCenter/Grid/Button_Privacy";
            obj = this.FindObject(m_ObjPanel,sendpath);
            if (obj != null)
            {
                this.SetViewButtonMessage(m_ObjPanel, "PRIVACY", sendpath);
            }
  
            //著作権
            sendpath ="Anchor_TopCenter/Grid/Button_Copyrioght";
            obj = this.FindObject(m_ObjPanel,sendpath);
            if (obj != null)
            {
                this.SetViewButtonMessage(m_ObjPanel, "COPYRIGHT", sendpath);
            }
   
        }
      
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        // There is no fade here: the view waits IN_ANM_TIME and then requests "main", and the
        // panel is shown in StateOpen_End.
        float  rate  = state.time / IN_ANM_TIME;
        if ( rate >= 1.0f )
        {
            rate = 1.0f;
            state.RequestState("main");
        }

    }

    protected override void StateOpen_End(sysStateMachine state)
    {

        if (m_ObjPanel != null && !m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(true);
        }


        m_OpenEnd = true;
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    protected override void StateClose_Main(sysStateMachine state)
    {
        // Waits OUT_ANM_TIME and then requests "idle"; the panel is hidden in StateClose_End.
        float  rate  = state.time / OUT_ANM_TIME;
        if ( rate >= 1.0f )
        {
            rate = 1.0f;
            state.RequestState("idle");
        }

    }

    protected override void StateClose_End(sysStateMachine state)
    {
        if ( m_ObjPanel != null && m_ObjPanel.activeSelf )
        {
            m_ObjPanel.SetActive(false);
        }

        m_CloseEnd = true;
    }

    protected override void StateMain_Begin(sysStateMachine state)
    {
        // Input is enabled on entering the main state and disabled again in StateMain_End.
        OnInputEnable();
    }

    protected override void StateMain_Main(sysStateMachine state)
    {
    }

    protected override void StateMain_End(sysStateMachine state)
    {
        OnInputDisable();
    }
}
