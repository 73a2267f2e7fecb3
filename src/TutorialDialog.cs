/*
 * Controls the tutorial's three panels, pause, confirm and initial, by toggling their GameObjects,
 * filling their labels from message tables with built-in Japanese fallbacks, and playing the down
 * and up animations. Button handlers chain transitions through ExecuteLater in 0.5 s steps, the
 * same delay Hide waits before deactivating a panel, so one panel has slid away before the next
 * appears. BackKeyAction holds what Escape does in the current state and is cleared at the start
 * of each transition. ShowConfirm stores the Yes and No callbacks that the confirm buttons later
 * run. mIsTips switches the initial panel between a tutorial step and a tip; in tip mode the next
 * and skip buttons return the game to play.
 */
using System;
using System.Text;
using UnityEngine;

public class TutorialDialog : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a later instance replaces the earlier one.
    /// </summary>
    private static TutorialDialog _instance;

    public GameObject pauseGO;
    public GameObject backGO;
    public GameObject confirmGO;
    public UILabel confirmLabel;
    public GameObject initialGO;

    public UILabel tutorialTitleLabel;
    public UILabel titleLabel;
    public UILabel descLabel;
    public UILabel nextButtonLabel;
    public UILabel skipButtonLabel;

    private Action positiveAction;
    private Action negativeAction;

    /// <summary>
    /// True only after ShowTips; ShowInitial resets it.
    /// </summary>
    private bool mIsTips = false;

    /// <summary>
    /// Null means Escape is not polled at all; each Show or handler sets or clears it.
    /// </summary>
    private Action BackKeyAction = null;

    private static string UP_ANIMATION_NAME = "dialog_up_000";
    public static TutorialDialog Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    void Update()
    {
        if (BackKeyAction != null)
        {
            CheckAndroidBackKey();
        }
    }

    private void CheckAndroidBackKey()
    {
        // Escape is ignored while a network request or Facebook call is in progress, so the back
        // key cannot interrupt it.
        if (appNetwork.instance != null && appNetwork.instance.IsConnecting == true)
        {
            return;
        }

        if (sysMonoSingleton<FaceBookData>.instance != null && sysMonoSingleton<FaceBookData>.instance.IsBusy == true)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackKeyAction();
        }
    }

    private GameObject CurrentGO
    {
        get
        {
            // When several panels are active, confirm wins over pause and pause over initial;
            // Hide() acts on the panel chosen here.
            if (confirmGO.activeSelf)
            {
                return confirmGO;
            }
            else if (pauseGO.activeSelf)
            {
                return pauseGO;
            }
            else if (initialGO.activeSelf)
            {
                return initialGO;
            }

            return null;
        }
    }

    private Animation CurrentAnimation
    {
        get
        {
            if (CurrentGO != null)
            {
                // Returns the Animation found by FindChild under the current panel; the show and
                // hide animations are played on it.
                return CurrentGO.FindChild<Animation>().GetComponent<Animation>();
            }

            return null;
        }
    }

    public bool Showing
    {
        // True when any of the three panels is active, regardless of tutorial mode.
        get { return ShowingConfirm || ShowingInitial || ShowingPause; }
    }

    public bool ShowingConfirm
    {
        get { return confirmGO.activeSelf; }
    }

    public bool ShowingInitial
    {
        get { return initialGO.activeSelf; }
    }

    public bool ShowingPause
    {
        get { return pauseGO.activeSelf; }
    }

    /// <summary>
    /// pause表示
    /// </summary>
    public void ShowPause()
    {
        pauseGO.SetActive(true);

        // Escape on the pause panel pops the view controller and then disarms itself.
        BackKeyAction = () =>
        {
            AudioController.Play(GameDefines.SE_CANCEL);
            GameManager.Instance.viewController.Pop();
            BackKeyAction = null;
        };
    }

    /// <summary>
    /// メニュー確認モーダル表示
    /// </summary>
    public void ShowConfirm(int textId, Action positiveAction)
    {
        // The number is shown as its own digits, not looked up in a message table; for example 12
        // displays "12". No negative action is passed, so the No button falls back to hiding and
        // unpausing.
        ShowConfirm(textId.ToString(), positiveAction, null);
    }

    /// <summary>
    /// メニュー確認モーダル表示
    /// </summary>
    public void ShowConfirm(string text, Action positiveAction, Action negativeAction)
    {
        // Kept until the next ShowConfirm; OnClickConfirmYesButton and OnClickConfirmNoButton
        // invoke them.
        this.positiveAction = positiveAction;
        this.negativeAction = negativeAction;

        this.confirmGO.SetActive(true);
        this.confirmLabel.text = text;
    }

    /// <summary>
    /// 初期表示
    /// </summary>
    public void ShowInitial()
    {
        ShowInitial(true);
    }
    /// <summary>
    /// 初期表示
    /// </summary>
    /// <param name="withBackground">背景を表示したままにするか</param>
    public void ShowInitial(bool withBackground)
    {
        // Clears tip mode so the next and skip buttons advance or skip the tutorial instead of
        // resuming play.
        mIsTips = false;
        initialGO.SetActive(true);

        // The tutorial number picks the message table; for example 3 reads "Panel_Tutorial03".
        int num = TutorialFSM.Instance.TutorialNum;
        SetString_Tutorial(num);
        SetString_Skip();

        AudioController.Play("se65");
        // CurrentAnimation resolves to the initial panel here only if confirm and pause are both
        // inactive.
        CurrentAnimation.Play("dialog_down_000");
    }

    /// <summary>
    /// チュートリアル中に表示されるチップを表示
    /// </summary>
    /// <param name="id">TutorialTipsのindex</param>
    public void ShowTips(int id)
    {
        mIsTips = true;

        // Activates the dialog's own GameObject too, so a tip can be shown while the dialog is
        // inactive.
        gameObject.SetActive(true);
        initialGO.SetActive(true);
        SetDialogTutorial(id);
    }

    private void SetString_Skip()
    {
        appMessageParam.MessageArray messageGame = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Game");
        appMessageParam.MessageArray messageTutorial = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Tutorial01");
        appMessageParam.MessageArray messageCommon = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");

        // Every missing path is added to one warning, and if any is missing no label is changed.
        bool isfind = true;
        string obj_error = "オブジェクトが見つかりませんでした";

        Transform window = gameObject.transform.Find ("confirm/window/Window/menu_frame/Title");
        if (window == null) {
            isfind = false;
            obj_error += "\nPath : confirm/window/Window/menu_frame/Title";
        }
        Transform skip = gameObject.transform.Find ("confirm/window/Label_01");
        if (skip == null) {
            isfind = false;
            obj_error += "\nPath : confirm/window/Label_01";
        }
        Transform yes = gameObject.transform.Find ("confirm/window/Button_Group/01/Button_01/Label");
        if (yes == null) {
            isfind = false;
            obj_error += "\nPath : confirm/window/Button_Group/01/Button_01/Label";
        }
        Transform no = gameObject.transform.Find ("confirm/window/Button_Group/02/Button_02/Label");
        if (no == null) {
            isfind = false;
            obj_error += "\nPath : confirm/window/Button_Group/02/Button_02/Label";
        }

        if (isfind == false) {
            Debug.LogWarning (obj_error);
            return;
        }

        UILabel labelWindow = window.GetComponent<UILabel>();
        UILabel labelSkip = skip.GetComponent<UILabel>();
        UILabel labelYes = yes.GetComponent<UILabel>();
        UILabel labelNo = no.GetComponent<UILabel>();


        // All three tables must load; if any is missing, all four labels use the built-in Japanese
        // text.
        if (messageTutorial != null && messageGame != null && messageCommon != null)
        {
            labelWindow.text = messageGame.GetString("Menu", "window");
            labelSkip.text = messageTutorial.GetString("MainWindow", "skip");
            labelYes.text = messageCommon.GetString("Button", "yes");
            labelNo.text = messageCommon.GetString("Button", "no");
        }
        else
        {
            labelWindow.text = "メニュー";
            labelSkip.text = "チュートリアルを\nスキップしますか？";
            labelYes.text = "はい";
            labelNo.text = "いいえ";
        }
    }
    private void SetString_Tutorial(int id)
    {
        // The "00" format pads to two digits, so id 1 gives "Panel_Tutorial01".
        appMessageParam.MessageArray messageTutorial = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Tutorial" + id.ToString("00"));
        appMessageParam.MessageArray messageCommon = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");

        if (messageTutorial != null)
        {
            titleLabel.text = messageTutorial.GetString("MainWindow", "info00");
            descLabel.text = messageTutorial.GetString("MainWindow", "info01");
        }
        else
        {
            titleLabel.text = "チョッパーと一緒に走ろう!!";
            descLabel.text = "チョッパーが一生懸命走っているよ。\n行く手には「穴」「障害物」「敵」と\nキケンがいっぱい!!!\n『ジャンプ』で上手にかわそう!\n\nここでは基本の遊び方を教えるよ!!";
        }

        if (messageCommon != null)
        {
            tutorialTitleLabel.text = messageCommon.GetString("MainWindow", "window");
            nextButtonLabel.text = messageCommon.GetString("Button", "next");
            skipButtonLabel.text = messageCommon.GetString("Button", "tutorialSkip");
        }
        else
        {
            tutorialTitleLabel.text = "チュートリアル";
            nextButtonLabel.text = "次へ";
            skipButtonLabel.text = "チュートリアル\nスキップ";
        }
    }
    private void SetDialogTutorial(int id)
    {
        appMessageParam.MessageArray messageDialog = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_TutorialDialog");
        appMessageParam.MessageArray messageCommon = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");

        if (messageDialog != null)
        {
            // Each tip has its own section; id 5 reads section "Dialog05".
            string header = "Dialog" + id.ToString("00");
            titleLabel.text = messageDialog.GetString(header, "info00");
            descLabel.text = messageDialog.GetString(header, "info01");
        }
        else
        {
            titleLabel.text = "チョッパーと一緒に走ろう!!";
            descLabel.text = "チョッパーが一生懸命走っているよ。\n行く手には「穴」「障害物」「敵」と\nキケンがいっぱい!!!\n『ジャンプ』で上手にかわそう!\n\nここでは基本の遊び方を教えるよ!!";
        }

        if (messageCommon != null)
        {
            tutorialTitleLabel.text = messageCommon.GetString("MainWindow", "window");
            nextButtonLabel.text = messageCommon.GetString("Button", "next");
            // In tip mode the skip button uses the DonotShow entry instead of tutorialSkip.
            skipButtonLabel.text = messageCommon.GetString("Button", "DonotShow");
        }
        else
        {
            tutorialTitleLabel.text = "チュートリアル";
            nextButtonLabel.text = "次へ";
            skipButtonLabel.text = "次から表示しない";
        }
    }

    public void OnClickContinueButton()
    {
        AudioController.Play(GameDefines.SE_OK);
        // The back key is disarmed during the hide animation, so Escape cannot act on a panel that
        // is leaving.
        Hide(false);
        BackKeyAction = null;

        // After the 0.5 s hide, the confirm panel opens with Escape armed to behave like No and
        // return to the pause panel.
        this.ExecuteLater(0.5f, () =>
            {
                BackKeyAction = () =>
                {
                    AudioController.Play (GameDefines.SE_CANCEL);
                    Hide (false);
                    BackKeyAction = null;

                    this.ExecuteLater (0.5f, () =>
                    {
                        Instance.ShowPause ();
                    });
                };

                var message = appMessageParam.GetString (appMessageParam.Category.UI, "Panel_Tutorial01", "Confirm", "info01");
                Instance.ShowConfirm (message, () =>
                {
                    AudioController.Play (GameDefines.SE_OK);
                    BackKeyAction = null;
                    // Yes reloads the current scene, which restarts the tutorial.
                    ManagerBase.current.LoadLevelAsync (Application.loadedLevelName);
                }, () =>
                {
                    AudioController.Play (GameDefines.SE_CANCEL);
                    BackKeyAction = null;
                    Hide (false);
                    this.ExecuteLater (0.5f, () =>
                    {
                        Instance.ShowPause ();
                    });
                });
            });
    }

    public void OnClickGoTitleButton()
    {
        AudioController.Play(GameDefines.SE_OK);
        Hide(false);
        BackKeyAction = null;

        // Same sequence as the continue button, but Yes ends the player's run and loads the Title
        // scene.
        this.ExecuteLater(0.5f, () =>
            {
                BackKeyAction = () =>
                {
                    AudioController.Play (GameDefines.SE_CANCEL);
                    Hide (false);
                    BackKeyAction = null;

                    this.ExecuteLater (0.5f, () =>
                    {
                        Instance.ShowPause ();
                    });
                };

                var message = appMessageParam.GetString (appMessageParam.Category.UI, "Panel_Tutorial01", "Confirm", "info00");
                Instance.ShowConfirm (message, () =>
                {
                    AudioController.Play (GameDefines.SE_OK);
                    BackKeyAction = null;
                    // ChopperEnd runs before the Title scene starts loading.
                    Player.Instance.ChopperEnd ();
                    ManagerBase.current.LoadLevelAsync ("Title");
                }, () =>
                {
                    AudioController.Play (GameDefines.SE_CANCEL);
                    BackKeyAction = null;
                    Hide (false);
                    this.ExecuteLater (0.5f, () =>
                    {
                        Instance.ShowPause ();
                    });
                });
            });
    }

    public void OnClickResumeButton()
    {
        AudioController.Play(GameDefines.SE_CANCEL);
        // The pause panel is not hidden here; popping the view controller is left to handle it.
        BackKeyAction = null;

        if (GameManager.Instance != null)
        {
            GameManager.Instance.viewController.Pop();
        }
    }

    public void OnClickSkipButton_Pause()
    {
        AudioController.Play(GameDefines.SE_OK);
        Hide(false);
        BackKeyAction = null;

        AudioController.Play ("se03");

        // For a tip, the skip button closes the dialog and asks for the "play" state after 1 s,
        // with no confirmation.
        if (mIsTips)
        {
            if (GameManager.Instance != null)
            {
                this.ExecuteLater (1f, () =>
                    {
                        GameManager.Instance.RequestState("play");
                    });
            }
            return;
        }

        this.ExecuteLater(0.5f, () =>
            {
                BackKeyAction = () =>
                {
                    AudioController.Play (GameDefines.SE_CANCEL);
                    Hide (false);
                    BackKeyAction = null;

                    this.ExecuteLater (0.5f, () =>
                    {
                        Instance.ShowPause ();
                    });
                };

                var message = appMessageParam.GetString (appMessageParam.Category.UI, "Panel_Tutorial01", "MainWindow", "skip");
                Instance.ShowConfirm (message, () =>
                {
                    AudioController.Play (GameDefines.SE_OK);
                    BackKeyAction = null;

                    // Only the confirm panel is hidden; after 0.5 s the background is turned off
                    // and the whole tutorial is skipped.
                    Hide (confirmGO, false);
                    this.ExecuteLater (0.5f, () =>
                    {
                        backGO.SetActive (false);
                        TutorialManager.Instance.TutorialSkipAll ();
                    });
                }, () =>
                {
                    AudioController.Play (GameDefines.SE_CANCEL);
                    BackKeyAction = null;
                    Hide (false);
                    this.ExecuteLater (0.5f, () =>
                    {
                        Instance.ShowPause ();
                    });
                });
            });
    }

    public void OnClickNextButton()
    {
        // Hide() hides whichever panel is current and does nothing if none is active.
        Hide();

        AudioController.Play ("se03");

        if (mIsTips)
        {
            if (GameManager.Instance != null)
            {
                this.ExecuteLater (1f, () =>
                    {
                        GameManager.Instance.RequestState("play");
                    });
            }
            return;
        }

        // The nested delays add up to 1 s before the tutorial state machine moves to its next
        // step.
        this.ExecuteLater(0.5f, () =>
            {
                this.ExecuteLater (0.5f, () =>
                    {
                        TutorialFSM.Instance.SendDoNextFsmEvent ();
                    });
            });
    }

    public void OnClickSkipButton_Initial()
    {
        // Unlike the pause-panel skip, this path does not set BackKeyAction, so Escape stays
        // inactive during its confirm.
        Hide (false);

        AudioController.Play ("se03");

        if (mIsTips)
        {
            if (GameManager.Instance != null)
            {
                this.ExecuteLater (1f, () =>
                    {
                        GameManager.Instance.RequestState("play");
                    });
            }
            return;
        }

        this.ExecuteLater(0.5f, () =>
            {
                var message = appMessageParam.GetString (appMessageParam.Category.UI, "Panel_Tutorial01", "MainWindow", "skip");
                Instance.ShowConfirm (message, () =>
                {
                    Hide (false);
                    this.ExecuteLater (0.5f, () =>
                    {
                        TutorialManager.Instance.TutorialSkipAll ();
                    });
                    if (DebugOption.Instance != null)
                    {
                        // Clears the debug option that starts the first tutorial.
                        DebugOption.Instance.sholdStart_Tutorial1 = false;
                    }
                }, () =>
                {
                    Hide (false);
                    this.ExecuteLater (0.5f, () =>
                    {
                        // Choosing No reopens the initial panel for the current tutorial step.
                        ShowInitial (false);
                    });
                });
            });
    }

    public void OnClickConfirmYesButton()
    {
        AudioController.Play ("se03");

        Debug.Log("CALL OnClickConfirmYesButton");

        // The confirm panel is not hidden here; the stored action must hide it itself.
        if (positiveAction != null)
        {
            positiveAction();
        }
    }

    public void OnClickConfirmNoButton()
    {
        AudioController.Play ("se03");

        Debug.Log("CALL OnClickConfirmNoButton");

        // Without a stored No action, as after the int overload of ShowConfirm, the panel is
        // hidden and the game unpaused after 1 s.
        if (negativeAction != null)
        {
            negativeAction();
        }
        else
        {
            Hide();
            
            this.ExecuteLater(1f, () =>
                {
                    if (GameManager.Instance != null)
                    {
                        // Unpauses only when a GameManager exists.
                        sysPauseProc.PauseAll(false);
                    }
                });
        }
    }

    public void Hide()
    {
        if (CurrentGO == null)
        {
            return;
        }

        // With no panel active this returns early; otherwise it hides the current panel.
        Hide(CurrentGO, true);
    }

    public void Hide(bool withBackground)
    {
        Hide(CurrentGO, withBackground);
    }

    public void Hide(GameObject go, bool withBackground)
    {
        // Plays the up animation now and deactivates the panel 0.5 s later, which is why callers
        // wait 0.5 s before showing the next panel.
        go.FindChild<Animation>().GetComponent<Animation>().Play(UP_ANIMATION_NAME);

        this.ExecuteLater (0.5f, () =>
        {
            go.SetActive(false);

        }, true);
    }

    public static bool IsShowing()
    {
        // True only in tutorial mode, with an instance present and at least one panel active.
        return Common.Instance.IsTutorial() && Instance != null && (Instance.pauseGO.activeSelf || Instance.confirmGO.activeSelf || Instance.initialGO.activeSelf);
    }
}
