/*
 * Shows the settings panel: a grid of menu buttons that open other views, plus BGM and SE sliders
 * bound to the manager's volumes. Initialize maps each touch event to a handler, and StateLoad_End
 * instantiates the prefab, after which InitializePanel binds buttons by hierarchy path, sets the
 * grid spacing and loads the current volumes into the sliders. News and the legal menu are opened
 * with Push, while help, FAQ, purchase history, rename and language go through ClosePush. Opening
 * and closing fade the panel alpha along a sine curve.
 */
using UnityEngine;

public class appSystemSettingView : sysViewBase
{
    /// <summary>
    /// Member order gives the handler indices and MAX sizes the table; the names passed to
    /// SetViewButtonMessage match these members.
    /// </summary>
    private enum TouchEvent
    {
        RETURN,
        NEWS,
        TOS,
        HELP,
        FAQ,
        BUYING_HISTORY,
        RENAME,
        LANGUAGE,
        BGM,
        SE,
        MAX
    }

    private GameObject m_ObjPanel;



    // --------------- ====================    --------------------
    public appSystemSettingView(string id)
        : base(id)
    {
    }

    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.NEWS, OnTouchNews);
        touchEvent.SetProcess(0, TouchEvent.TOS, OnTouchTOS);
        touchEvent.SetProcess(0, TouchEvent.HELP, OnTouchHelp);
        touchEvent.SetProcess(0, TouchEvent.FAQ, OnTouchFAQ);
        touchEvent.SetProcess(0, TouchEvent.BUYING_HISTORY, OnTouchBuyingHistory);
        touchEvent.SetProcess(0, TouchEvent.RENAME, OnTouchRename);
        touchEvent.SetProcess(0, TouchEvent.LANGUAGE, OnTouchLanguage);
        touchEvent.SetProcess(0, TouchEvent.BGM, OnReleaseBGM);
        touchEvent.SetProcess(0, TouchEvent.SE, OnReleaseSE);
        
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

    public override void OnActiveEnable()
    {
        base.OnActiveEnable();
    }

    public override void OnActiveDisable()
    {
        base.OnActiveDisable();
    }



    private bool OnTouchNews(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.Push("systemNotification", new appSystemNotificationView("systemNotification"));

        return false;
    }

    private bool OnTouchTOS(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // The legal menu is pushed here, so it opens with its own loading and state flow.
        viewController.Push("systemLawMenu", new appSystemLawMenuView("systemLawMenu"));

        return false;
    }

    private bool OnTouchHelp(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.ClosePush("systemHelp", new appSystemHelpView("systemHelp"));

        return false;
    }

    private bool OnTouchFAQ(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.ClosePush("systemFAQ", new appSystemFAQView("systemFAQ"));

        return false;
    }

    private bool OnTouchBuyingHistory(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.ClosePush("systemBuyingHistory", new appSystemBuyingHistoryView("systemBuyingHistory"));

        return false;
    }

    private bool OnTouchRename(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.ClosePush("name", new appNameEntryView("name", true));

        return false;
    }

    private bool OnTouchLanguage(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        viewController.ClosePush("language", new appLanguageSelectView("language", true));

        return false;
    }

    private bool OnReleaseBGM(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);
        
        // The slider is read from the object that sent the message, and its current value is
        // passed directly to the manager as the BGM volume.
        UISlider slider = msg.gameObject.GetComponent<UISlider>(); 
        ManagerBase.current.SetBGMVolume( slider.value ); 
        
        return false;
    }

    private bool OnReleaseSE(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // Same as the BGM handler, but for the SE volume.
        UISlider slider = msg.gameObject.GetComponent<UISlider>(); 
        ManagerBase.current.SetSEVolume( slider.value ); 

        
        return false;
    }
    protected override void StateChange(sysStateMachine state)
    {
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // StateLoad_End looks up the asset by the key "SystemMain".
        loader.RequestResource("SystemMain", "Prefabs/UI/Panel_Setting.prefab", typeof(GameObject));
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        sysLoader.RequestInfo ri;
        ri = loader.GetRequestInfo("SystemMain");
        if (ri != null)
        {
            Object res_obj = ri.asset;
            if (res_obj != null)
            {
                m_ObjPanel = OP13Util.InstantiateUIObject(res_obj);
                if (m_ObjPanel != null)
                {
                    // Here the panel is attached and scaled before InitializePanel runs.
                    m_ObjPanel.transform.SetParentWithTag("MainAnchor");
                    m_ObjPanel.transform.ResetLocalScale();

                    InitializePanel();
                }

                loader.RemoveRequestInfo(ri);
            }
        }
    }

    private void InitializePanel()
    {
        // Starts transparent so StateOpen_Main can fade it in.
        m_ObjPanel.GetComponent<UIPanel>().alpha = 0.0f;

        this.SetViewButtonMessage(m_ObjPanel, "RETURN",      "Anchor_Center/Button_back");
        this.SetViewButtonMessage(m_ObjPanel, "HELP",        "Anchor_Center/Option_window/Grid/button00");
        this.SetViewButtonMessage(m_ObjPanel, "FAQ",         "Anchor_Center/Option_window/Grid/button01");
        this.SetViewButtonMessage(m_ObjPanel, "NEWS",        "Anchor_Center/Option_window/Grid/button02");
        this.SetViewButtonMessage(m_ObjPanel, "TOS",         "Anchor_Center/Option_window/Grid/button03");
        this.SetViewButtonMessage(m_ObjPanel, "BUYING_HISTORY", "Anchor_Center/Option_window/Grid/button04");
        this.SetViewButtonMessage(m_ObjPanel, "RENAME",      "Anchor_Center/Option_window/Grid/button05");
        this.SetViewButtonMessage(m_ObjPanel, "LANGUAGE",    "Anchor_Center/Option_window/Grid/button06");
        this.SetViewButtonMessage(m_ObjPanel, "BGM",        "Anchor_Center/Option_window/sound/BGM/Slider");
        this.SetViewButtonMessage(m_ObjPanel, "SE",        "Anchor_Center/Option_window/sound/SE/Slider");


        // A fixed row height of 80 is applied to the button grid, then Reposition lays the rows
        // out with it.
        float ch = 80.0f;

         GameObject grideobj = this.FindObject(m_ObjPanel, "Anchor_Center/Option_window/Grid");
        if (grideobj != null)
        {
            UIGrid uigrid = grideobj.GetComponent<UIGrid>();
            if ( uigrid != null )
            {
                uigrid.cellHeight = ch;
                uigrid.Reposition();
            }
        }

        // BGM
        Transform obj = m_ObjPanel.transform.Find("Anchor_Center/Option_window/sound/BGM/Slider");
        // Sliders start at the manager's current volumes, so they show the values in effect when
        // the panel opens.
        if (obj != null)
        {
            obj.GetComponent<UISlider>().value = ManagerBase.current.GetBGMVolume();
        }
        // SE
        Transform obj2 = m_ObjPanel.transform.Find("Anchor_Center/Option_window/sound/SE/Slider");
        if (obj2 != null)
        {
            obj2.GetComponent<UISlider>().value = ManagerBase.current.GetSEVolume();
        }
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Progress over IN_ANM_TIME, clamped at 1, at which point "main" is requested; with sine
        // easing, halfway gives an alpha of about 0.71.
        float  rate  = state.time / IN_ANM_TIME;
        if ( rate >= 1.0f )
        {
            rate = 1.0f;
            state.RequestState("main");
        }

        rate = Mathf.Sin(rate * 90.0f * Mathf.Deg2Rad);

        m_ObjPanel.GetComponent<UIPanel>().alpha =  rate;
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        // Activation and the tween restart happen here, after the fade, and only when the panel
        // was inactive.
        m_OpenEnd = true;

        if (m_ObjPanel != null && !m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(true);

            UITweener[] objs = m_ObjPanel.GetComponentsInChildren<UITweener>();

            foreach ( UITweener p in objs)
            {
                p.ResetToBeginning();
                p.PlayForward();
            }
        }
    }

    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    protected override void StateClose_Main(sysStateMachine state)
    {
        // Fade-out uses alpha = 1 - sine, so halfway gives about 0.29; at the end the "idle" state
        // is requested.
        float  rate  = state.time / OUT_ANM_TIME;
        if ( rate >= 1.0f )
        {
            rate = 1.0f;
            state.RequestState("idle");
        }

        rate = Mathf.Sin(rate * 90.0f * Mathf.Deg2Rad);

        m_ObjPanel.GetComponent<UIPanel>().alpha =  1.0f - rate;
    }

    protected override void StateClose_End(sysStateMachine state)
    {
        // m_CloseEnd is set before the panel is deactivated.
        m_CloseEnd = true;

        if ( m_ObjPanel != null && m_ObjPanel.activeSelf )
        {
            m_ObjPanel.SetActive(false);
        }
    }
}
