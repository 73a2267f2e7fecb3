/*
 * Builds a horizontally scrolling how-to-play page viewer from a loaded panel prefab. On load,
 * InitializePanel keeps the grid's first child as a template, removes the rest, then adds one page
 * for each message entry that CheckIsShow allows, naming each page with its running display index.
 * Each frame Update takes the grid child nearest world x 0 as the current page and writes
 * "page/total" into the label, and the previous and next buttons parse that name to center the
 * neighbouring page. Opening fades the panel alpha in along a sine curve; closing fades it out and
 * then deactivates the panel.
 */
using UnityEngine;

public class appSystemHelpView : sysViewBase
{
    /// <summary>
    /// Member order gives the handler indices and MAX sizes the handler table in Initialize; the
    /// strings passed to SetViewButtonMessage match these member names.
    /// </summary>
    private enum TouchEvent
	{
		RETURN,
		PREV,
		NEXT,
		MAX
	}

    private GameObject m_ObjPanel;
    private UIGrid m_ItemGrid;
    private GameObject m_ArrowPrev;
	private GameObject m_ArrowNext;
    /// <summary>
    /// Same Grid object as m_ItemGrid, kept as a GameObject for finding children by name and for
    /// reparenting pages.
    /// </summary>
    private GameObject m_Grid;
    private UIScrollView m_ScrollView;
    /// <summary>
    /// Deactivated page template taken from the grid's first child; AddItem reuses it for entry 0
    /// and clones it for every other entry.
    /// </summary>
    private GameObject m_ButtonObj;

    //アクティブな子供
    private GameObject m_NowCenter;          //今中央にいるオブジェクト
    /// <summary>
    /// Stays null if the label path is not found in the prefab.
    /// </summary>
    private UILabel m_PageLabel;



    // --------------- ====================    --------------------
    public appSystemHelpView(string id)
        : base(id)
    {
    }

    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.PREV, OnTouchPrev);
        touchEvent.SetProcess(0, TouchEvent.NEXT, OnTouchNext);
    }

    /// <summary>
    /// Destroys the instantiated panel before base cleanup; the null check covers a load that never
    /// produced a panel.
    /// </summary>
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
 
        // Runs only after InitializePanel has found the grid and both arrow objects.
        if ( m_ItemGrid != null && m_ArrowPrev != null && m_ArrowNext != null)
        {
            this.UpdateOnGridForArrow(m_ItemGrid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Horizontal);

            //今中央にいる子供を探す
            int childmax = m_ItemGrid.transform.childCount;
            // The starting distance of 9999 means a child farther than that from x 0 is never
            // picked.
            float length = 9999f;
            GameObject child = null;
            for (int i = 0; i < childmax; i++)
            {
                Transform tr = m_ItemGrid.transform.GetChild(i);
                // Distance is the world x measured from 0; the nearest child wins, and on a tie
                // the earlier index is kept because the comparison is strict.
                float length_temp = Mathf.Abs(tr.position.x);
                if (length > length_temp)
                {
                    length = length_temp;
                    child = tr.gameObject;
                }
            }
            // Set every frame; null when the grid has no children.
            m_NowCenter = child;

             if(child != null)
             {
                 // Names hold the zero-padded display index, so child "002" among 5 children shows
                 // "3/5".
                 m_PageLabel.text = int.Parse(child.name) + 1+ "/" +childmax;
             }

        }
    }

    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    private bool OnTouchPrev(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_STAGE_CHANGE);

        // Targets the display index one lower: with "003" centred this looks up "002". If no child
        // has that name, as before the first page, nothing moves, although the sound still plays.
        int num = int.Parse(m_NowCenter.name) - 1;
        Transform pushed = m_Grid.transform.FindChild(num.ToString("000"));
        if (pushed)
        {
            m_Grid.GetComponent<UICenterOnChild>().CenterOn(pushed);
        }

        return false;
    }

    private bool OnTouchNext(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_STAGE_CHANGE);

        // Mirrors OnTouchPrev: "003" becomes "004", and past the last page the lookup finds
        // nothing.
        int num = int.Parse(m_NowCenter.name) + 1;
        Transform pushed = m_Grid.transform.FindChild(num.ToString("000"));
        if (pushed)
        {
            m_Grid.GetComponent<UICenterOnChild>().CenterOn(pushed);
        }

        return false;
    }

    protected override void StateChange(sysStateMachine state)
    {
    }

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The key "SystemMain" ties this request to the lookup in StateLoad_End.
        loader.RequestResource("SystemMain", "Prefabs/UI/Panel_HowToPlay.prefab", typeof(GameObject));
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
                    // The panel is filled before it is attached under the object tagged MainAnchor
                    // and its local scale is reset.
                    InitializePanel();
                    m_ObjPanel.transform.SetParentWithTag("MainAnchor");
                    m_ObjPanel.transform.ResetLocalScale();
                }

                // Request info is released only when an asset was obtained.
                loader.RemoveRequestInfo(ri);
            }
        }
    }

    private void InitializePanel()
    {
        // Starts fully transparent so StateOpen_Main can fade it in.
        m_ObjPanel.GetComponent<UIPanel>().alpha = 0.0f;

        this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_Topleft/Button_back");
        this.SetViewButtonMessage(m_ObjPanel, "PREV", "Anchor_Center/Howto_window/Button_arrow/Page_Previous");
        this.SetViewButtonMessage(m_ObjPanel, "NEXT", "Anchor_Center/Howto_window/Button_arrow/Page_Next");

        this.SetViewButtonMessage(m_ObjPanel, "PREV", "Anchor_Center/Howto_window/Button_arrow/Page_Previous");
        // Both arrows start hidden; afterwards Update passes them to UpdateOnGridForArrow each
        // frame.
        m_ArrowPrev = this.FindObject(m_ObjPanel, "Anchor_Center/Howto_window/Button_arrow/Page_Previous");
        if (m_ArrowPrev != null)
        {
            m_ArrowPrev.gameObject.SetActive(false);
        }

        this.SetViewButtonMessage(m_ObjPanel, "NEXT", "Anchor_Center/Howto_window/Button_arrow/Page_Next");
        m_ArrowNext = this.FindObject(m_ObjPanel, "Anchor_Center/Howto_window/Button_arrow/Page_Next");
        if (m_ArrowNext != null)
        {
            m_ArrowNext.gameObject.SetActive(false);
        }

        //ラベル
        GameObject obj  = this.FindObject(m_ObjPanel, "Anchor_Center/Howto_window/PageNoLabel/Label_00");
        if (obj != null)
        {
            m_PageLabel = obj.GetComponent<UILabel>();
        }

        GameObject gridobj = this.FindObject(m_ObjPanel, "Anchor_Center/Howto_window/Howto_Page/Grid");
        if (gridobj != null)
        {
            m_ItemGrid = gridobj.GetComponent<UIGrid>();
        }

        // Scroll view on the grid's parent, reset to its start when the view opens.
        GameObject movementobj = this.FindObject(m_ObjPanel, "Anchor_Center/Howto_window/Howto_Page");
        if (movementobj != null)
        {
            m_ScrollView  = movementobj.GetComponent<UIScrollView>();
        }


        //--------------------------
        m_Grid = this.FindObject(m_ObjPanel, "Anchor_Center/Howto_window/Howto_Page/Grid");
        if (m_Grid != null)
        {
            int children = m_Grid.transform.childCount;
            // Walks backwards so the first child is moved out of the grid last and the indices
            // still to be visited do not shift; every other child is destroyed.
            for (int i = children - 1; i >= 0; i--)
            {
                GameObject obj2 = m_Grid.transform.GetChild(i).gameObject;
                if (i == 0)
                {
                    m_ButtonObj = obj2;
                    // Moved to the panel root and deactivated so it no longer counts as a grid
                    // child.
                    obj2.transform.parent = m_ObjPanel.transform;
                    obj2.SetActive(false);
                }
                else
                {
                    Object.Destroy(obj2);
                }
            }
        }

        //----------------------------
        int num = 0;
        // num counts the pages added and becomes each page's name; num_2 is the message entry
        // index used in "PageNN".
        int num_2 = 0;
        
        
        while (true)
        {
            // Stops once 101 pages have been added, since num reaches 101 after page 100.
            if (num > 100)
            {
                //100ページ以上はナシです
                break ;
            }

            //もうない
            if ( GetUIMessageFromParam("Panel_HowtoPlay", "Page"+num_2.ToString("00"), "info00") == "null" )
            {
                // The loop ends at the first entry whose info00 text is exactly "null".
                break ;
            }


            //表示すべき項目なら
            if (this.CheckIsShow(num_2))
            {
                //アイテムを追加する
                AddItem(num_2, num);
                // A hidden entry leaves a gap in num_2 but not in num, so names stay consecutive:
                // if entry 3 is hidden, entry 4 is named "003".
                num++;
            }
     
            num_2++;
        
        }
    }



    /// <summary>
    /// 表示に必要な要件
    /// </summary>
    /// <returns></returns>
    private bool CheckIsShow(int num)
    {
        // Entries with no case below, such as 0, 1, 2 and 8, are shown.
        bool bResult = true;

        //チャプターを満たさない場合は見えない
        appUserParam.TransformData TransParam = null;
        // Entries 3 to 7 each require valid transform data for a level table key, and the keys do
        // not follow entry order: entry 7 uses key 3.
        switch(num)
        {
            case 3:
                 TransParam = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(1));
                 bResult = TransParam != null && TransParam.IsValid;
            break;

            case 4:
                 TransParam = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(2));
                 bResult = TransParam != null && TransParam.IsValid;
            break;
            case 5:
                 TransParam = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(4));
                 bResult = TransParam != null && TransParam.IsValid;
            break;

            case 6:
                 TransParam = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(5));
                 bResult = TransParam != null && TransParam.IsValid;
            break;

            case 7:
                 TransParam = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(3));
                 bResult = TransParam != null && TransParam.IsValid;
            break;
            case 9:
                // Entry 9 stays hidden while the parsed last island area id is below 600000.
                int islevel = int.Parse(appUserParam.current.IslandLastAreaId);
                if(islevel < 600000)
                    bResult = false;
                break;
        }

        return bResult;
    }


    private string GetUIMessageFromParam(string arraykey, string subId, string fieldId)
    {
        appMessageParam.MessageArray ma = appMessageParam.GetMessageArray(appMessageParam.Category.UI, arraykey);
        // Falls back to the text "null message" when no message array exists for the key.
        string msg = "null message";
        if (ma != null)
        {
            msg = ma.GetString(subId, fieldId);
        }

        return msg;
    }

    //Gride後尾追加、index値で制御
    private GameObject AddItem(int Id, int num)
    {
        GameObject button;
        // Entry 0 takes the template object itself; every other entry is a clone of it.
        if ( Id == 0 )
        {
        button = m_ButtonObj;
        }
        else
        {
            button = OP13Util.InstantiateUIObject(m_ButtonObj);
        }

        //ボタン情報
        Vector3 pos   = button.transform.localPosition ;
        Vector3 scale = button.transform.localScale    ;

        //親＋大きさ
        button.transform.parent = m_Grid.transform;
        button.transform.localScale = scale;
        button.transform.localPosition = pos; 

        //オブジェクトのpos設定
        button.transform.localPosition = new Vector3(-700*Id,0,0);

        //リストの名前変更（ソート用）
        button.name = num.ToString("000"); 
        
        //各メッセージ処理
        string msg00 = this.GetUIMessageFromMessageParam("Panel_HowtoPlay", "Page"+Id.ToString("00"), "info00");
        // info00 goes to Label_01 and info01 goes to Label_00.
        this.FindAndSetMessageToLabel(button, "Howto_label/Label_01", msg00);

        string msg01 = this.GetUIMessageFromMessageParam("Panel_HowtoPlay", "Page"+Id.ToString("00"), "info01");
        this.FindAndSetMessageToLabel(button, "Howto_label/Label_00", msg01);

        //アクティブにする
        button.SetActive(true); 

        return button;
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // Activation and the tween restart happen only when the panel was inactive, so an already
        // active panel does not replay its tweens.
        if (m_ObjPanel != null && !m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(true);

            UITweener[] objs = m_ObjPanel.GetComponentsInChildren<UITweener>();

            foreach (UITweener p in objs)
            {
                p.ResetToBeginning();
                p.PlayForward();
            }
        }

        // The scroll view is reset here and again in StateOpen_End.
        m_ScrollView.ResetPosition();
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Progress over IN_ANM_TIME, clamped at 1, at which point the "main" state is requested.
        float  rate  = state.time / IN_ANM_TIME;
        if ( rate >= 1.0f )
        {
            rate = 1.0f;
            state.RequestState("main");
        }

        // Sine easing: halfway through, rate 0.5 gives sin 45°, an alpha of about 0.71.
        rate = Mathf.Sin(rate * 90.0f * Mathf.Deg2Rad);

        m_ObjPanel.GetComponent<UIPanel>().alpha =  rate;
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        m_ScrollView.ResetPosition();


        m_OpenEnd = true;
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

        if (m_ObjPanel != null && m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(false);
        }
    }
}
