/*
 * Builds the My Room screen that shows each transformation form the player has unlocked as a
 * horizontally scrolling card with a 3D model, level, XP progress and score, transform-time and
 * cool-time stats. Initialize first folds per-form score bonuses, worn equipment effects and
 * dressing bonuses into the per-form m_EquipEffect array. The load state then requests the panel
 * prefab and the model of every valid form, and on load end Panel_Initialize clones a template
 * card once per form through Initialize_DrawInfo and AddItem. Each Update, CheckFocusItem finds
 * the card nearest the screen center, stores it in m_NowCenter, toggles the arrows and gives only
 * that card's model a usable collider. The prev and next buttons then step from m_NowCenter to a
 * neighbour by card name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// マイルーム形態一覧.
/// </summary>
public class appMyRoomFormListView : sysViewBase
{
    //3Dモデル
    private GameObject  m_BodyModel;									//!< 体のパーツ.
    private GameObject  m_HandModel_R;                                  //!< 右手のパーツ.
    private GameObject  m_HandModel_L;                                  //!< 左手のパーツ.
    private GameObject  m_FaceModel;                                    //!< 顔のパーツ.

    /// <summary>
    /// Root of the instantiated panel prefab, created in StateLoad_End. Its colliders and buttons
    /// are toggled when the view is covered or uncovered, and Release destroys it.
    /// </summary>
    private GameObject m_ObjPanel;	//!< パネルオブジェクト.

    /// <summary>
    /// Grid under the scroll view that holds one card per form, named List000, List001 and so on.
    /// Navigation and focus checks read its children, so it must be found before any card is added.
    /// </summary>
    private GameObject m_Grid;
    private UIScrollView m_ScrollView;
    /// <summary>
    /// Template card taken from the first DetailNNN grid child. It is moved out of the grid and
    /// hidden, so AddItem can clone it without it counting as a grid child.
    /// </summary>
    private GameObject m_ButtonObj;
    
    /// <summary>
    /// Model object for each card, indexed by the same number as the card's List name.
    /// CheckFocusItem resizes their BoxColliders and PlayAnimation resets their animators.
    /// </summary>
    private GameObject[] m_FormObjects;

    private GameObject m_ArrowPrev;
    private GameObject m_ArrowNext;

    /// <summary>
    /// Card currently nearest the screen center, recomputed every Update. The prev and next
    /// handlers derive the neighbour card's name from it.
    /// </summary>
    private GameObject m_NowCenter;
    /// <summary>
    /// Last card built by AddItem. While it is null, CheckFocusItem returns at once, so focus logic
    /// stays idle until at least one card exists.
    /// </summary>
    private GameObject m_LastItem;
    
    //ミッション確認のポップアップ.
    private bool                            m_PopMission = false;

    /// <summary>タッチイベント</summary>
    private enum TouchEvent
    {
        /// <summary>
        /// These values are the indices registered with touchEvent. The names must match the
        /// message strings passed to SetViewButtonMessage in Panel_Initialize and AddItem.
        /// </summary>
        RETURN = 0, //!< 戻る.
        PREVAREA,
        NEXTAREA,
        STATUS,

        /// <summary>
        /// Counts the events and sizes the touch table; it is not bound to any button.
        /// </summary>
        MAX
    }

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    /// <param name="id">view id.</param>
    public appMyRoomFormListView(string id)
            : base(id)
    {
    }

    /// <summary>
    /// ビューの初期化.
    /// </summary>
    /// <param name="controller">ビューコントローラー.</param>
    public override void Initialize(sysViewController controller)
    {
        base.Initialize(controller);
        
        // ScoreMagInitialize must run before SetEquipEffect, because SetEquipEffect writes into
        // the array it allocates. Both run before loading, so the effects are ready when AddItem
        // reads them.
        ScoreMagInitialize();
        SetEquipEffect();
        // The table is sized from MAX before any handler is registered, and every handler is bound
        // in group 0.
        touchEvent.Initialize((int)TouchEvent.MAX);
        touchEvent.SetProcess(0, TouchEvent.RETURN, OnTouchReturn);
        touchEvent.SetProcess(0, TouchEvent.PREVAREA, OnTouchPrevArea);
        touchEvent.SetProcess(0, TouchEvent.NEXTAREA, OnTouchNextArea);
        touchEvent.SetProcess(0, TouchEvent.STATUS, OnTouchStatus);
    }

    /// <summary>
    /// ビューの開放.
    /// </summary>
    public override void Release()
    {
        // The panel is destroyed before the base release. Clearing the field stops a later Release
        // or activation callback from touching the destroyed object.
        if (m_ObjPanel != null)
        {
            Object.Destroy(m_ObjPanel);
            m_ObjPanel = null;
        }

        base.Release();
    }

    /// <summary>
    /// ビューの更新.
    /// </summary>
    public override void Update()
    {
        base.Update();

        CheckFocusItem();
    }

    /// <summary>
    /// 背景スプライトの更新.
    /// </summary>
    public override void UpdateBackground()
    {
        base.UpdateBackground();
    }

    /// <summary>
    /// 画面アクティブ時描画有効時に呼ばれます.
    /// </summary>
    public override void OnActiveEnable()
    {
        base.OnActiveEnable();

        if (m_ObjPanel != null)
        {
            // Re-enables every collider, including those on inactive children. Enabled buttons go
            // back to Normal, so a button left highlighted while the screen was covered looks
            // unpressed again.
            Collider[] colliders = m_ObjPanel.GetComponentsInChildren<Collider>(true);
            foreach (Collider col in colliders)
            {
                col.enabled = true;
            }
            UIButton[] comps         = m_ObjPanel.GetComponentsInChildren<UIButton>(true);  
            foreach (UIButton bt in comps)
            {
                if (bt.isEnabled == true)
                {
                    bt.SetState(UIButtonColor.State.Normal, true);
                    bt.UpdateColor(true);
                }
            }
        }
    }

    /// <summary>
    /// 画面アクティブ時描画無効時に呼ばれます.
    /// </summary>
    public override void OnActiveDisable()
    {
        base.OnActiveDisable();

        //遷移したボタンを元に戻す

        if (m_ObjPanel != null)
        {
            // Disabling the colliders stops input from reaching this panel while another view
            // covers it.
            Collider[] colliders = m_ObjPanel.GetComponentsInChildren<Collider>(true);
            foreach (Collider col in colliders)
            {
                col.enabled = false;
            }
            UIButton[] comps = m_ObjPanel.transform.GetComponentsInChildren<UIButton>(true);
            //ディレクションのUI更新があるので1Fズラしてあげる
            for (int i = 0; i < comps.Length; i++)
            {
                UIButton btn = comps[i];
                // Each enabled button is set to Hover after a 0.1 second delay instead of at once.
                // The closure captures its own btn for each iteration, and the null check covers a
                // button destroyed before the delay runs out.
                Common.Instance.ExecuteLater(0.1f,()=>
                {
                     if (btn != null && btn.isEnabled == true)
                     {
                         btn.SetState(UIButtonColor.State.Hover, true);
                         btn.UpdateColor(true);
                     }
                });
            }
        }
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 前の項目.
    /// </summary>
    /// <param name="msg">ボタンコールバックメッセージ.</param>
    private bool OnTouchPrevArea(sysEventController.Message msg)
    {
        // Returns false on every path. With no grid, the button does nothing and no sound plays.
        if (m_Grid == null)
            return false;

		AudioController.Play(GameDefines.SE_STAGE_CHANGE);


        // Cards are found by name. With m_NowCenter named List003, n becomes 2 and List002 is
        // looked up. At List000, n is -1 and the lookup is for List-001; nothing is found, so the
        // view stays put.
        int n = int.Parse(m_NowCenter.name.Replace("List", string.Empty)) - 1;
        Transform item = m_Grid.transform.FindChild("List" + n.ToString("000"));
        if (item)
        {
            // UICenterOnChild scrolls the grid so the item ends up centered. CheckFocusItem picks
            // up the new center on later frames.
            m_Grid.GetComponent<UICenterOnChild>().CenterOn(item);
        }
        
        return false;
    }

    /// <summary>
    /// ステータスを開く
    /// </summary>
    /// <param name="msg">ボタンコールバックメッセージ.</param>
    private bool OnTouchStatus(sysEventController.Message msg)
    {
        // Pushes the equipment status window as a child view named detail. Only the default form's
        // card wires a button to this handler.
        AudioController.Play(GameDefines.SE_OK);

        viewController.Push("detail", new appEquipStatusWindowView("detail"));

        return false;
    }

    /// <summary>
    /// 次の項目.
    /// </summary>
    /// <param name="msg">ボタンコールバックメッセージ.</param>
    private bool OnTouchNextArea(sysEventController.Message msg)
    {
        if (m_Grid == null)
            return false;

		AudioController.Play(GameDefines.SE_STAGE_CHANGE);

        // Mirrors the previous step: from List003 it looks up List004. Past the last card
        // FindChild returns null and nothing moves.
        int n = int.Parse(m_NowCenter.name.Replace("List", string.Empty)) + 1;
        Transform item = m_Grid.transform.FindChild("List" + n.ToString("000"));
        if (item)
        {
            m_Grid.GetComponent<UICenterOnChild>().CenterOn(item);
        }
        
        return false;
    }

    /// <summary>
    /// 状態遷移.
    /// </summary>
    protected override void StateChange(sysStateMachine state)
    {
    }

    ////////////////////////////////////////////////////////////////////////
    // ■ 開く ■
    // STATE_LOAD       リソースの読み込み.
    // STATE_OPEN       レイアウトをロードして開く.
    // STATE_MAIN       通常.

    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Queues the panel prefab under the key formList, which StateLoad_End reads back.
        loader.RequestResource("formList", "Prefabs/UI/Panel_MakeOverConf.prefab", typeof(GameObject));

        // Walks every form id from 0 through BADCHOPPER. It requests models only for forms whose
        // transform data is valid, keyed transModel plus the id, so AddItem can fetch each one
        // with the same id.
        for (int i = 0; i <=(int)appLevelTable.Table.BADCHOPPER; i++)
        {
            string FormKey = appLevelTable.LevelTableKey(i);
            string ModelName = appLevelTable.GetModelName((Player.TransformType)i);
            appUserParam.TransformData tData = appUserParam.current.GetTransformData(FormKey);
            
            if( tData != null && tData.IsValid==true )
            {
                // Model names containing cho_chopperDefault_mdl load as a prefab resource. All
                // others load as a .bin file, from which AddItem later extracts the prefab by
                // name.
                if (ModelName.Contains("cho_chopperDefault_mdl"))
                {
                    loader.RequestResource("transModel" + i.ToString(), "Prefabs/3DModel/" + ModelName + ".prefab", typeof(GameObject));
                }
                else
                {                    
                    loader.RequestFile("transModel" + i.ToString(), "Prefabs/3DModel/" + ModelName + ".bin");
                }
            }
        }

        // Requests the currently worn body, hand and face parts, which SetChopperModelPrefab later
        // assigns for the default form's model.
        sysViewBaseExtention.RequestChopperModelLoad(this, "Prefabs/3DModel/", 
            appUserParam.current.GetUseEquip_BodyID(),
            appUserParam.current.GetUseEquip_HandID(),
            appUserParam.current.GetUseEquip_FaceID());
    }

    protected override void StateLoad_End(sysStateMachine state)
    {
        // Nothing is built if the request is missing or has no asset. The request info is removed
        // once the asset has been used.
        sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("formList");
        if (reqInfo != null)
        {
            Object asset = reqInfo.asset;
            if (asset != null)
            {
                m_ObjPanel = OP13Util.InstantiateUIObject(asset);
                if (m_ObjPanel != null)
                {
                    // Parents the panel under the object tagged MainAnchor and resets its scale,
                    // so the UI keeps its authored size.
                    m_ObjPanel.transform.SetParentWithTag("MainAnchor");
                    m_ObjPanel.transform.ResetLocalScale();

                    Panel_Initialize();
                }
                loader.RemoveRequestInfo(reqInfo);
            }
        }
    }

    private void Panel_Initialize()
    {
        // Each message name must equal a TouchEvent name so that the button routes to the
        // registered handler.
        this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopLeft/ButtonBack");

        this.SetViewButtonMessage(m_ObjPanel, "PREVAREA", "Anchor_Center/Button_arrow/Page_Previous");
        this.SetViewButtonMessage(m_ObjPanel, "NEXTAREA", "Anchor_Center/Button_arrow/Page_Next");

        m_ArrowPrev = this.FindObject(m_ObjPanel, "Anchor_Center/Button_arrow/Page_Previous");
        m_ArrowNext = this.FindObject(m_ObjPanel, "Anchor_Center/Button_arrow/Page_Next");

        GameObject scrollView = this.FindObject(m_ObjPanel, "Anchor_Center/Scroll View");
        if (scrollView != null)
        {
            m_ScrollView = scrollView.GetComponent<UIScrollView>();
        }

        m_Grid = this.FindObject(m_ObjPanel, "Anchor_Center/Scroll View/Grid");
        if (m_Grid != null)
        {
            // Children are looked up as Detail001, Detail002 and so on, up to the child count. The
            // first becomes the hidden template and the rest are destroyed, leaving only generated
            // List cards once destruction completes.
            int num = m_Grid.transform.childCount;
            for (int i = 0; i < num; i++)
            {
                GameObject item = this.FindObject(m_Grid, "Detail" + (i+1).ToString("000"));
                if (item == null)
                    continue;

                if (i == 0)
                {
                    m_ButtonObj = item;
                    if (m_ButtonObj != null)
                    {
                        m_ButtonObj.name = "Item_Dummy01";
                        if (m_ScrollView != null)
                        {
                            // Reparenting the template to the scroll view takes it out of the
                            // grid. Grid child counts and List names then cover only generated
                            // cards.
                            m_ButtonObj.transform.parent = m_ScrollView.transform;
                            m_ButtonObj.SetActive(false);
                        }
                    }
                }
                else
                {
                    Object.Destroy(item);
                }
            }
        }

        //表示データ生成
        Initialize_DrawInfo();
    }

    protected override void StateOpen_Begin(sysStateMachine state)
    {
        //アニメーション開始.
        if(m_ObjPanel!=null) 
        {
            // Only tweens whose tweenGroup is 100 are restarted from the beginning. No
            // includeInactive flag is passed, so tweens on inactive children are not collected.
            UITweener[] tweens = m_ObjPanel.GetComponentsInChildren<UITweener>();
            if (tweens != null)
            {
                foreach (UITweener tween in tweens)
                {
                    if (tween.tweenGroup != 100)
                        continue;

                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }
        }
    }

    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Progress is elapsed state time divided by IN_ANM_TIME. Once it reaches 1, the machine
        // moves to the main state.
        float time = state.time / IN_ANM_TIME;
        if (time >= 1.0f)
        {
            time = 1.0f;
            state.RequestState("main");
        }
    }

    protected override void StateOpen_End(sysStateMachine state)
    {
        // Marks opening as complete. If the home manager says dialog tutorial 25 should start, the
        // debug flag is cleared and the tips view with index 24 is pushed on top.
        m_OpenEnd = true;

        if (HomeManager.Instance.ShouldStart_DialogTutorial25)
        {
            DebugOption.Instance.DialogTutorial_25 = false;
            viewController.Push("tips", new appTipsView("tips", 24));
        }
    }
    
    ////////////////////////////////////////////////////////////////////////
    // ■ 閉じる ■
    // STATE_CLOSE      レイアウトを閉じる.
    // STATE_UNLOAD     リソース開放.

    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    protected override void StateClose_Main(sysStateMachine state)
    {
        // Same timing rule as opening, using OUT_ANM_TIME. When it reaches 1, the machine moves to
        // idle.
        float time = state.time / OUT_ANM_TIME;
        if (time >= 1.0f)
        {
            time = 1.0f;
            state.RequestState("idle");
        }
    }

    protected override void StateClose_End(sysStateMachine state)
    {
        if (m_ObjPanel != null)
        {
            // Hides the panel instead of destroying it; Release does the destroying. m_PopMission
            // is raised so the next main tick repeats the neutral reset.
            m_ObjPanel.SetActive(false);
        }
        m_PopMission = true;

        m_CloseEnd = true;
    }
    
    ////////////////////////////////////////////////////////////////////////
    // ■ 通常 ■
    // STATE_MAIN       通常.

    protected override void StateMain_Begin(sysStateMachine state)
    {
        // Input is enabled only while the view is in the main state; StateMain_End disables it on
        // the way out.
        OnInputEnable();
    }
    
    protected override void StateMain_Main(sysStateMachine state)
    {
        // Runs every frame in main and forces any model that has left its Neutral state back into
        // Neutral.
        PlayAnimation();
        if (m_PopMission)
        {
            PlayAnimation();
            m_PopMission = false;
        }
    }

    protected override void StateMain_End(sysStateMachine state)
    {
        OnInputDisable();
    }
            
    //-------------------------------------------------------------------------
    private void Initialize_DrawInfo()
    {
        //作成数
        int MakeNum = appUserParam.current.GetTransformDataNum();
        // The array is sized from the user's transform-data count. Each valid form fills the next
        // slot, so the counter below is both the card index and the List number.
        m_FormObjects = new GameObject[MakeNum];
        
        // From here on, MakeNum is reused as the running card index.
        MakeNum = 0;
        
        //初期形態
        for (int i = 0; i <= (int)appLevelTable.Table.BADCHOPPER; i++)
        {
            string FormKey = appLevelTable.LevelTableKey(i);
            appUserParam.TransformData tData =
                    appUserParam.current.GetTransformData(FormKey);

            // Forms are visited in table order, and invalid forms are skipped. For example, valid
            // ids 0, 2 and 5 become List000, List001 and List002.
            if (tData != null && tData.IsValid == true)
            {
                AddItem(i, FormKey, MakeNum);
                MakeNum++;
            }
        }
        // Resets all models to Neutral once every card exists.
        PlayAnimation();
    }

    private GameObject AddItem(int Id, string FormKey, int MakeNum)
    {
        // Returns null without a finished card when the template is missing, cloning fails, the
        // card has no cho_000 holder, or the form has no transform data. In the last two cases the
        // card is already parented to the grid.
        if (m_ButtonObj == null)
        {
            return null;
        }
        
        GameObject newObject = null;
        
        newObject = OP13Util.InstantiateUIObject(m_ButtonObj);
        
        if (newObject == null)
		{
			return null;
		}

        // Position and scale are saved before reparenting and written back afterwards, because
        // parenting under the grid can change them.
        Vector3 scale = newObject.transform.localPosition;
        Vector3 localScale = newObject.transform.localScale;

        newObject.transform.parent = m_Grid.transform; //親をセットすることでアライメントを正常化する。
        newObject.transform.localScale = localScale;
        newObject.transform.localPosition = scale;

        // The position is then overwritten with x = 450 × id, so id 3 gives 1350. The name uses
        // MakeNum instead of id, so names stay contiguous when forms are skipped.
        newObject.transform.localPosition = new Vector3(450 * Id, 0, 0);
        newObject.name = "List" + MakeNum.ToString("000");

        GameObject donat = this.FindObject(newObject, "cho_000");
        if (donat == null)
        {
            return null;
        }
        
        // The placeholder's children are cleared before the form's model is attached under it.
        this.DeleteAllChild(donat);

        GameObject newmodel = null;
        
        if (Id == (int)appLevelTable.Table.DEFAULT)
        {
            // The default form is assembled from the worn body, hands and face. Its returned root
            // is stored and set to auto-rotate.
            this.SetChopperModelPrefab(ref m_BodyModel,ref m_HandModel_R,ref m_HandModel_L,ref m_FaceModel);
            newmodel = this.CreateChopperClosetModel(donat.transform, Vector3.zero, Vector3.one, m_BodyModel, m_HandModel_R, m_HandModel_L, m_FaceModel);

            m_FormObjects[MakeNum] = newmodel;

            if (newmodel != null)
                newmodel.GetComponent<SpinWithDrag>().SetAutoRotate(0.1f);
        }
        else
        {
            // Other forms use the file fetched under transModel plus the id, and extract the
            // prefab named after the form's model. The request info is removed after the lookup
            // whether or not a model came out.
            sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("transModel" + Id.ToString());
            if (reqInfo != null)
            {
                string ModelName = appLevelTable.GetModelName((Player.TransformType)Id);

                GameObject asset = reqInfo.LoadObject(ModelName + ".prefab", typeof(GameObject)) as GameObject;
                if (asset != null)
                {
                    if(Id == (int)appLevelTable.Table.BADCHOPPER)
                    {
                        //自分の名前とスケールを探索バグチョッパー専用処理
                        newmodel = this.GetTransformPrefab(asset, donat.transform, Vector3.zero);
                    }
                    else
                    {
                        //自分の名前とスケールを探索
                        newmodel = this.GetTransformPrefab(asset, donat.transform, Vector3.zero);
                    }
                }
                loader.RemoveRequestInfo(reqInfo);
            }
            if (newmodel != null)
            {
                // For these forms, both the stored object and the one set to auto-rotate is the
                // model's parent. The BoxCollider and SpinWithDrag components are therefore read
                // from that parent.
                m_FormObjects[MakeNum] = newmodel.transform.parent.gameObject;
                newmodel.transform.parent.GetComponent<SpinWithDrag>().SetAutoRotate(0.1f);
            }
        }

        appUserParam.TransformData tData = appUserParam.current.GetTransformData(FormKey);
        if (tData == null)
            return null;

        appLevelTable.LevelTableData.LevelInfo currentInfo =
                appLevelTable.GetLevelTableData(FormKey, tData.Level);
        appLevelTable.LevelTableData.LevelInfo nextInfo =
                appLevelTable.GetLevelTableData(FormKey, tData.Level+1);

        // XP is shown relative to the current level. With Exp 1500, a current-level total of 1000
        // and a next-level total of 2000, the labels read 500 and 1000 and the slider is 0.5.
        long currentTotalXp = tData.Exp - currentInfo.TotalXp;
        long nextTotalXp = nextInfo.TotalXp - currentInfo.TotalXp;
        
        this.FindAndSetMessageToLabel(newObject, "Name", tData.GetName());
        this.FindAndSetMessageToLabel(newObject, "Lv", "Lv." + tData.Level);

        string text1 = "MAX";
        string text2 = "MAX";
        // When the next level's total equals the current one, the difference is 0 and both labels
        // show MAX.
        if (nextTotalXp != 0)
        {
            text1 = currentTotalXp.ToString();
            text2 = nextTotalXp.ToString();
        }

        this.FindAndSetMessageToLabel(newObject, "numbar/number1", text1);
        this.FindAndSetMessageToLabel(newObject, "numbar/number2", text2);

        GameObject obj = this.FindObject(newObject, "Bar");
        if (obj != null)
        {
            UISlider slider = obj.GetComponent<UISlider>();
            if (slider != null)
            {
                slider.value = (float)currentTotalXp / (float)nextTotalXp;
            }
        }

        string text = null;

        // The score bonus is shown as a percentage above 100. For example, magnification 1.2 with
        // a final multiplier of 1 gives 1.2 × 100 − 100 = 20, printed with up to two decimals.
        float normalScoreMag = GetNormalScoreMagnification((Player.TransformType)Id);
        normalScoreMag *= GetFinalScoreMag();
        normalScoreMag *= 100;
        normalScoreMag -= 100;
        // Transform time is the level's base time plus this form's TransTimeAdd effect. Cool time
        // below is the base minus CoolTimeSub.
        float transTime = currentInfo.TransformTime +
            GetEquipEffect((Player.TransformType)Id).GetValue(appEquipmentDB.EffectType.TransTimeAdd);
        float coolTime = 0f;
        string txt1 = string.Empty;
        string txt2 = string.Empty;
        string txt3 = string.Empty;

        // The default form shows only the score line, info00. Other forms add a transform-time
        // line (info02) and a cool-time line (info03), with each {0} replaced by the value.
        if (Id == (int)appLevelTable.Table.DEFAULT)
        {
            txt1 = this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info00");
            text = txt1.Replace("{0}", normalScoreMag.ToString("0.##"));
        }
        else
        {
            coolTime = currentInfo.CoolTime -
                GetEquipEffect((Player.TransformType)Id).GetValue(appEquipmentDB.EffectType.CoolTimeSub);
            txt1 = this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info01");
            txt2 = "\n" + this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info02");
            if(Id == (int)appLevelTable.Table.BADCHOPPER)
            {
                // For BADCHOPPER the cool-time line is only a newline. Its Replace finds no
                // placeholder, so no cool time appears.
                txt3 = "\n";
            }
            else
            {
                txt3 = "\n" + this.GetUIMessageFromMessageParam("Panel_Transform", "Label", "info03");
            }
            text = txt1.Replace("{0}", normalScoreMag.ToString("0.##"));
            text += txt2.Replace("{0}", transTime.ToString("#0.##"));
            text += txt3.Replace("{0}", coolTime.ToString("#0.##"));
        }
        

        this.FindAndSetMessageToLabel(newObject, "labal", text);

        newObject.SetActive(true);

        // Only the default form's card keeps the detail button, wired to STATUS; on every other
        // card it is hidden.
        if (Id == (int)appLevelTable.Table.DEFAULT)
        {
            this.SetViewButtonMessage(newObject, "STATUS", "Button_detail");
        }
        else
        {
            GameObject obj2 = this.FindObject(newObject, "Button_detail");
            if (obj2 != null)
                obj2.SetActive(false);
        }

        // Recording this card is what lets CheckFocusItem start running.
        m_LastItem = newObject;
        return newObject;
    }

    private void CheckFocusItem()
    {
        if (m_LastItem == null)
            return;

        // The next arrow hides when the centered card is the last grid child by name; with 4
        // children, that happens at List003. The prev arrow hides at List000.
        if (m_ArrowNext != null && m_NowCenter != null)
        {
            m_ArrowNext.SetActive(true);
            if (m_NowCenter.name == "List" + (m_Grid.transform.childCount - 1).ToString("000"))
            {
                m_ArrowNext.SetActive(false);
            }
        }
        if (m_ArrowPrev != null && m_NowCenter != null)
        {
            m_ArrowPrev.SetActive(true);
            if (m_NowCenter.name == "List000")
            {
                m_ArrowPrev.SetActive(false);
            }
        }

        // Picks the grid child whose world x is closest to 0, starting from 9999 so any nearer
        // child wins. Because the comparison is strict, a tie keeps the earlier child.
        float abs = 9999f;
        GameObject obj = null;
        int index = -1;

        for (int i = 0; i < m_Grid.transform.childCount; i++)
        {
            Transform child = m_Grid.transform.GetChild(i);
            
            float x = Mathf.Abs(child.position.x);
            if (abs > x)
            {
                index = i;
                abs = x;
                obj = child.gameObject;
            }

            // Every model's BoxCollider is shrunk to zero size. Grid indices beyond the end of
            // m_FormObjects are skipped.
            if (m_FormObjects.Length - 1 < i)
                continue;

            if (m_FormObjects[i] != null)
            {
                //全ての当たり判定を無効
                m_FormObjects[i].GetComponent<BoxCollider>().size = Vector3.zero;
            }
        }

        m_NowCenter = obj;

        // Afterwards only the nearest card's model gets a 0.6 × 1 × 0.6 box centered 0.5 up, so
        // only the focused model receives hits. Grid child order is taken to match m_FormObjects
        // order.
        if (m_NowCenter != null && m_FormObjects.Length > index)
        {
            //注目している形態のみ当たり判定を有効
            m_FormObjects[index].GetComponent<BoxCollider>().size = new Vector3(0.6f, 1, 0.6f);
            m_FormObjects[index].GetComponent<BoxCollider>().center = new Vector3(0.0f, 0.5f, 0.0f);
        }
    }

    private void PlayAnimation()
    {

        for (int i = 0; i < m_FormObjects.Length; i++)
        {
            Animator anim = null;
            GameObject bodyObject = m_FormObjects[i];
            
            // When the index equals DEFAULT, the Animator is read from the stored object itself;
            // otherwise it is read from the object's children.
            if (i == (int)appLevelTable.Table.DEFAULT)
            {
                //　ニュートラルに戻す
                anim = bodyObject.GetComponent<Animator>();
                
            }
            else
            {
                //　ニュートラルに戻す
                anim = bodyObject.transform.GetComponentInChildren<Animator>();
            }

            if (anim != null)
            {
                AnimatorStateInfo currStat = anim.GetCurrentAnimatorStateInfo(0);
                // Only an animator that is not already in Neutral is restarted. At that moment its
                // model is also turned to 180 degrees about y.
                if (currStat.IsName("Neutral") == false)
                {
                    anim.Play("Neutral");
                    bodyObject.transform.localEulerAngles = new Vector3(0, 180, 0);
                }

                //バグチョッパー.
                if (anim.transform.name.Contains("Monster") == true)
                {
                    // For animators whose object name contains Monster, the first child with Hips
                    // in its name sets the animator's local position to (−hips x, 0.45, 0). This
                    // shifts the model by the negated x of its hips.
                    foreach(Transform child in anim.transform)
                    {
                        if (child.name.Contains("Hips") == true)
                        {
                            float z;
                            z = -child.transform.localPosition.x;
                            anim.transform.localPosition = new Vector3(z, 0.45f, 0);
                            break;
                        }
                    }
                }
            }
        }
    }

    // 更新 ////////////////////////////////////////////////
    private float m_score_magnification_Level = 1.0f;

    // 数値保存用リスト ///////////////////////////////
    private appEquipmentDB.EquipEffectData[] m_EquipEffect;


    ///////////////////////////////
    // Score Mag初期化
    ///////////////////////////////
    private void ScoreMagInitialize()
    {
        // Allocates one EquipEffectData for each form id below Table.MAX, indexed by form id.
        // Every later effect write depends on this allocation.
        int transCount = (int)appLevelTable.Table.MAX;

        m_EquipEffect = new appEquipmentDB.EquipEffectData[transCount];

        for (int i = 0; i < transCount; i++)
        {
            m_EquipEffect[i] = new appEquipmentDB.EquipEffectData();
        }
    }

    ///////////////////////////////
    // セットエフェクト
    ///////////////////////////////
    private void SetEquipEffect()
    {
        int transCount = (int)appLevelTable.Table.MAX;

        for (int i = 0; i < transCount; i++)
        {
            appUserParam.TransformData tData =
                    appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(i));
            // Each form's own ScoreBonus becomes its NormalScoreMagAdd; forms without data keep
            // their initial value.
            if (tData != null)
            {
                m_EquipEffect[i].SetValue(appEquipmentDB.EffectType.NormalScoreMagAdd, tData.ScoreBonus);
            }
        }
        // The default form's bonus becomes the shared base level and is zeroed in its own slot.
        // GetNormalScoreMagnification therefore does not count it twice for the default form.
        m_score_magnification_Level = m_EquipEffect[(int)appLevelTable.Table.DEFAULT].GetValue(appEquipmentDB.EffectType.NormalScoreMagAdd);
        m_EquipEffect[(int)appLevelTable.Table.DEFAULT].SetValue(appEquipmentDB.EffectType.NormalScoreMagAdd, 0);

        //現在所持している装備品の装備効果をセットする.
        string[] EqipIDs = new string[3];
        // Only worn IDs that are non-empty and contain Equip are applied. Dressing bonuses are
        // then added on top.
        EqipIDs[0] = appUserParam.current.GetUseEquip_BodyID();
        EqipIDs[1] = appUserParam.current.GetUseEquip_HandID();
        EqipIDs[2] = appUserParam.current.GetUseEquip_FaceID();

        for (int i = 0; i < EqipIDs.Length; i++)
        {
            if (string.IsNullOrEmpty(EqipIDs[i]) == false)
            {
                if (EqipIDs[i].Contains("Equip") == true)
                {
                    SetEquipEffect(EqipIDs[i]);
                }
            }
        }

        List<appEquipmentDB.EquipEffect> dressEffects =
                appUserParam.current.GetTotalDressingBonusEffectList();
        if (dressEffects != null)
        {
            for (int i = 0; i < dressEffects.Count; i++)
            {
                SetEquipEffectData(dressEffects[i]);
            }
        }
    }

    ///////////////////////////////
    // 現在のエフェクトデータの取得
    ///////////////////////////////
    private appEquipmentDB.EquipEffectData GetEquipEffect(Player.TransformType type)
    {
        // Indexes by the form's numeric value, so the type must be below Table.MAX.
        return m_EquipEffect[(int)type];
    }

    // ----------

    ///////////////////////////////
    // スコアマグニフィケーションの取得(通常時)
    ///////////////////////////////
    private float GetNormalScoreMagnification(Player.TransformType type)
    {
        // Sums the shared base and this form's NormalScoreMagAdd. For example, base 1.0 plus 0.15
        // gives 1.15.
        float value = m_score_magnification_Level;

        // 装備品.
        value += m_EquipEffect[(int)type].GetValue(appEquipmentDB.EffectType.NormalScoreMagAdd);

        return value;
    }

    /// <summary>
    /// Get Final Score Magnification.
    /// </summary>
    /// <returns>magnification</returns>
    public float GetFinalScoreMag()
    {
        // FinalScoreDownMag is read only from the default slot. Zero or less means no reduction
        // and returns 1; otherwise the result is 1 minus the value, floored at 0. So 0.25 gives
        // 0.75 and 1.5 gives 0.
        float retVal = m_EquipEffect[(int)appLevelTable.Table.DEFAULT].GetValue(appEquipmentDB.EffectType.FinalScoreDownMag);

        if (retVal <= 0)
            return 1;

        retVal = 1 - retVal;

        if (retVal < 0)
            retVal = 0;

        return retVal;
    }
    ///////////////////////////////
    // スコアマグニフィケーションの取得(対敵)
    ///////////////////////////////
    private float GetEnemyScoreMagnification(Player.TransformType type)
    {
        // Adds EnemyScoreMagAdd on top of the same sum used for normal magnification.
        float value = m_score_magnification_Level;

        // 装備品.
        value += m_EquipEffect[(int)type].GetValue(appEquipmentDB.EffectType.NormalScoreMagAdd);
        // 装備品（特定対象追加加算分）.
        value += m_EquipEffect[(int)type].GetValue(appEquipmentDB.EffectType.EnemyScoreMagAdd);

        return value;
    }

    ///////////////////////////////
    // スコアマグニフィケーションの取得(対敵 スキル時)
    ///////////////////////////////
    private float GetEnemyScoreMagnification_Skill(Player.TransformType type)
    {
        // Same as the enemy sum, plus TransAttackScoreMagAdd.
        float value = m_score_magnification_Level;

        // 装備品.
        value += m_EquipEffect[(int)type].GetValue(appEquipmentDB.EffectType.NormalScoreMagAdd);
        // 装備品（特定対象追加加算分）.
        value += m_EquipEffect[(int)type].GetValue(appEquipmentDB.EffectType.EnemyScoreMagAdd);
        // 装備品（スキル特定対象追加加算分）.
        value += m_EquipEffect[(int)type].GetValue(appEquipmentDB.EffectType.TransAttackScoreMagAdd);

        return value;
    }

    ///////////////////////////////
    // エフェクトのセット.
    ///////////////////////////////
    private void SetEquipEffect(string EquipId)
    {
        // IDs without Equip are ignored. The owned item supplies the id and rank; its rank's base
        // effects are applied, and then its additional effects under AdditionalEffKey.
        if (EquipId.Contains("Equip") == false)
        {
            return;
        }
        int transCount = (int)appLevelTable.Table.MAX;

        appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, EquipId);
        
        //  基礎効果
        List<appEquipmentDB.EquipEffect> effects =
                appEquipmentDB.GetEquipLevelEffectList(item.Id, (int)item.Rank);
        if (effects != null)
        {
            //今所持している装備品のみ効果を適応。
            for (int i = 0; i < effects.Count; i++)
            {
                SetEquipEffectData(effects[i]);
            }
        }

        //  拡張効果.
        List<appEquipmentDB.EquipEffect> exEffects =
                appEquipmentDB.GetEquipLevelEffectList(item.Id, appEquipmentDB.AdditionalEffKey);
        if (exEffects != null)
        {
            //今所持している装備品のみ効果を適応。
            for (int i = 0; i < exEffects.Count; i++)
            {
                SetEquipEffectData(exEffects[i]);
            }
        }
    }

    private void SetEquipEffectData(appEquipmentDB.EquipEffect effectData)
    {
        int transCount = (int)appLevelTable.Table.MAX;

        // AddValue is called for every form slot. Slots that do not match the effect's target
        // receive 0, so only matching forms change.
        for (int i = 0; i < transCount; i++)
        {
            float value = 0;
            // The target is compared with the table's name for form i. An effect aimed at form 2's
            // name adds its value only to slot 2, while the target all adds it to every slot.
            if (effectData.Target == appEquipmentDB.EquipEffectTargetTable[(appEquipmentDB.EquipEffectTarget)i] ||
                effectData.Target == "all")
            {
                value = effectData.EffectValue;
            }

            m_EquipEffect[i].AddValue(effectData.Effect, value);
        }
    }
}
