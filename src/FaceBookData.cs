/*
 * Runs the game's Facebook integration as one state machine plus a list of hand-stepped enumerator
 * tasks, both advanced from Update once the SDK is enabled. Public Request methods check
 * IsEnabled, store any arguments in fields and request a named state. Each state's Begin handler
 * starts SDK or game-server work whose callback requests the next state, so a login walks LogIn,
 * GetFBData, GetUserIcon, Friends, FriendIcons, GetFriendScore, SendLogIn and FriendNicknames
 * before returning to Idle. Leaving Idle sets IsBusy and shows a connecting indicator, and
 * entering Idle clears both, so callers poll IsBusy to know a flow has finished. Results are
 * cached in fields and dictionaries read through the Get methods, and the invitation, stamina and
 * begging flows report success through flags in Common.Instance.valueList.
 */
using Facebook;
using Facebook.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Nothing happens until SetEnabledSDK turns m_IsEnabled on: while it is off, Update returns early
/// and every Request method returns without effect.
/// </summary>
public class FaceBookData : sysMonoSingleton<FaceBookData>
{
    /// <summary>
    /// Key passed to OP13PlayerPrefs in SetEnabledSDK to ask whether this external SDK is turned
    /// on.
    /// </summary>
    private readonly string FBOP13Key = "Facebook";
    /// <summary>
    /// Width and height in pixels of the texture allocated before a profile picture is loaded into
    /// it.
    /// </summary>
    private const int ICON_SIZE = 64;

    private bool m_IsEnabled = false;
    /// <summary>
    /// Starts true and is cleared at the end of StateMachineInitialize; after that, the Idle
    /// state's Begin and End handlers keep it in step with whether a flow is running.
    /// </summary>
    private bool m_IsBusy = true;
    /// <summary>
    /// Created in Awake; every flow is a chain of state requests on this machine.
    /// </summary>
    private sysStateMachine m_State;

    /// <summary>
    /// Holds the error text, or else the response text, of the last login result, as set by
    /// OnResult.
    /// </summary>
    private string m_Result = string.Empty;
    private FBStructures.User m_UserData;
    private FBStructures.FriendData m_FriendData;
    /// <summary>
    /// Facebook ids given to the last stamina or begging request; the dialog states pass this array
    /// as the recipient list.
    /// </summary>
    private string[] m_SendFriendArray;
    /// <summary>
    /// Entries kept from RequestReceiveBegging and sent to the server by ApiReceiveBegging after
    /// the dialog reports recipients.
    /// </summary>
    private appNetElm_StaminaSend.DataBegging[] m_ReceiveBeggingArray;
    /// <summary>
    /// Entries kept from RequestReceiveStamina and sent to the server by ApiReceiveStamina after
    /// the dialog reports recipients.
    /// </summary>
    private appNetElm_StaminaReceive.DataBegging[] m_ReceiveStaminaArray;

    /// <summary>
    /// Enumerators stepped with one MoveNext per frame by Update. A task leaves the list when
    /// MoveNext returns false, and clearing the list drops any callback still pending.
    /// </summary>
    private List<IEnumerator> m_Tasks = new List<IEnumerator>();

    /// <summary>
    /// These three caches are keyed by Facebook user id; Reset and LogOut leave all three
    /// untouched.
    /// </summary>
    private Dictionary<string, Texture> m_UserIcons = new Dictionary<string, Texture>();
    private Dictionary<string, string> m_UserNicknames = new Dictionary<string, string>();
    private Dictionary<string, DateTime> m_UserPlayDates = new Dictionary<string, DateTime>();
    /// <summary>
    /// Friends that have a score entry, filled by OnApplyScoreToUserData and sorted highest score
    /// first when GetFriendScore ends.
    /// </summary>
    private List<FBStructures.User> m_FriendList = new List<FBStructures.User>();
    /// <summary>
    /// Score waiting to be uploaded; -1 means none is pending, and any negative value makes
    /// SetScore go straight back to Idle.
    /// </summary>
    private int m_RequireUpdateScore = -1;

    /// <summary>
    /// Set by RequestLogInWithoutCoop so the login chain stops at SendLogIn without linking the
    /// account on the game server; RequestLogIn, RequestCoop and RequestUserData clear it.
    /// </summary>
    private bool m_ThroughCoop = false;
    // 通信中接続ID
    private System.Guid mIndicatorId = System.Guid.Empty;

    public FaceBookData()
    {
    }

    public bool IsBusy
    {
        get { return m_IsBusy; }
    }

    public bool IsEnabled
    {
        get
        {
            return m_IsEnabled;
        }
    }

    /// <summary>
    /// Builds the state machine and registers its states; m_IsEnabled is forced off so nothing runs
    /// until SetEnabledSDK is called.
    /// </summary>
    private void Awake()
    {
        m_IsEnabled = false;
        m_State = null;
        m_State = new sysStateMachine();
        StateMachineInitialize();
    }

    /// <summary>
    /// Returns the machine to Idle and drops the user data, friend data, pending score and tasks;
    /// the icon, nickname and play date caches persist.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        m_State.Reset("Idle");
        m_FriendData = null;
        m_UserData = null;
        m_FriendList = new List<FBStructures.User>();
        m_RequireUpdateScore = -1;
        m_Tasks = new List<IEnumerator>();
    }

    /// <summary>
    /// Advances the state machine first, then steps every task once.
    /// </summary>
    private void Update()
    {
        if (!m_IsEnabled)
        {
            return;
        }

        m_State.Update();
        // The index only advances when a task is kept, so removing a finished task does not skip
        // the one that moves into its slot. For example, with tasks A and B where A finishes, A is
        // removed at index 0 and B, now at index 0, is still stepped in the same pass.
        for (int i = 0; i < m_Tasks.Count;)
        {
            IEnumerator task = m_Tasks[i];
            if (!task.MoveNext())
            {
                m_Tasks.RemoveAt(i);
            } else
            {
                ++i;
            }
        } // for
    }

    /// <summary>
    /// Registers each state name with its Begin, Main and End handlers, passing null where a stage
    /// has none. These names are the strings every RequestState call uses, so renaming one here
    /// means renaming every request for it.
    /// </summary>
    private void StateMachineInitialize()
    {
        m_State.AddState("Init", StateInit_Begin, null, null);
        m_State.AddState("LogIn", StateLogIn_Begin, null, StateLogIn_End);
        m_State.AddState("GetFBData", StateGetFBData_Begin, null, StateGetFBData_End);
        m_State.AddState("GetUserIcon", StateGetUserIcon_Begin, null, StateGetUserIcon_End);
        m_State.AddState("SendLogIn", StateSendLogIn_Begin, StateSendLogIn_Main, StateSendLogIn_End);
        m_State.AddState("SendLogOut", StateSendLogOut_Begin, StateSendLogOut_Main, StateSendLogOut_End);
        m_State.AddState("LogOut", StateLogOut_Begin, null, StateLogIn_End);
        m_State.AddState("Friends", StateFriends_Begin, null, null);
        m_State.AddState("FriendIcons", StateFriendIcons_Begin, null, null);
        m_State.AddState("GetFriendScore", StateGetFriendScore_Begin, StateGetFriendScore_Main, StateGetFriendScore_End);
        m_State.AddState("FriendNicknames", StateFriendNicknames_Begin, null, null);
        m_State.AddState("Idle", StateIdle_Begin, null, StateIdle_End);
        m_State.AddState("SetScore", StateSetScore_Begin, null, StateSetScore_End);
        m_State.AddState("AppRequest", StateAppRequest_Begin, null, null);
        m_State.AddState("SendStamina", StateSendStamina_Begin, null, null);
        m_State.AddState("SendBegging", StateSendBegging_Begin, null, null);
        m_State.AddState("ReceiveStamina", StateReceiveStamina_Begin, null, null);
        m_State.AddState("ReceiveBegging", StateReceiveBegging_Begin, null, null);
        m_State.AddState("Error", StateError_Begin, null, null);
        m_State.AddState("ErrorPermission", StateErrorPermission_Begin, null, null);

        m_State.SetChangeCallback(this.OnStateChanged);
        // Idle is requested before the busy flag is cleared; Idle's End handler sets the flag
        // again when a flow starts.
        m_State.RequestState("Idle");

        m_IsBusy = false;
    }

    /// <summary>
    /// Logs the name of the new current state on each change.
    /// </summary>
    private void OnStateChanged(sysStateMachine state)
    {
        Debug.Log(state.GetCurrentStateName());
    }

    /// <summary>
    /// Init always ends in Idle: at once if the SDK is already initialized, otherwise from the
    /// FB.Init callback after cached results and tasks are cleared.
    /// </summary>
    private void StateInit_Begin(sysStateMachine state)
    {
        if (FB.IsInitialized)
        {
            m_State.RequestState("Idle");
            return;
        }

        m_Result = string.Empty;
        m_FriendList.Clear();
        m_FriendData = null;
        m_Tasks.Clear();

        FB.Init(
            () =>
            {
                m_State.RequestState("Idle");
            },
            FBSettings.AppId,
            true,
            true,
            true,
            false,
            true,
            null,
            null);
    }

    /// <summary>
    /// Three paths: initialize and then log in, log in directly, or go to Idle when already logged
    /// in. The login callback moves to GetFBData whatever the outcome; because GetFBData checks
    /// FB.IsLoggedIn, a cancelled or failed login ends in Idle.
    /// </summary>
    private void StateLogIn_Begin(sysStateMachine state)
    {
        m_Result = string.Empty;
        m_FriendList.Clear();
        m_FriendData = null;
        m_Tasks.Clear();

        if (!FB.IsInitialized)
        {
            FB.Init(
                () =>
                {
                    if(!FB.IsLoggedIn)
                    {
                        // Requests the publish_actions and user_friends permissions; a score
                        // upload that later fails on permissions lands in ErrorPermission.
                        FB.Login(
                            "publish_actions,user_friends",
                            (FBResult result) =>
                            {
                                m_State.RequestState("GetFBData");
                                this.OnResult(result);
                            }
                        );
                    }
                    else
                    {
                        m_State.RequestState("Idle");
                    }
                },
                FBSettings.AppId,
                true,
                true,
                true,
                false,
                true,
                null,
                null);
        }
        else if(!FB.IsLoggedIn)
        {
            FB.Login(
                "publish_actions,user_friends",
                (FBResult result) =>
                {
                    m_State.RequestState("GetFBData");
                    this.OnResult(result);
                }
            );
        }
        else
        {
            m_State.RequestState("Idle");
        }
    }

    private void StateLogIn_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// Fetches the player's profile as a task, using the SDK's user id and token. The callback
    /// stores it in m_UserData, which SetScore and OnApplyScoreToUserData later rely on.
    /// </summary>
    private void StateGetFBData_Begin(sysStateMachine state)
    {
        if(!FB.IsLoggedIn)
        {
            state.RequestState("Idle");
            return;
        }

        m_Tasks.Add(FBUtilitys.GetUserData(
            FB.UserId, FB.AccessToken,
            (FBStructures.User user) =>
            {
                m_UserData = user;
                m_State.RequestState("GetUserIcon");
            }
        ));
    }

    private void StateGetFBData_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// Pass-through state: it only rechecks the login and then moves on to Friends.
    /// </summary>
    private void StateGetUserIcon_Begin(sysStateMachine state)
    {
        if (!FB.IsLoggedIn)
        {
            state.RequestState("Idle");
            return;
        }

        m_State.RequestState("Friends");
    }

    private void StateGetUserIcon_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// The task's callback stores the new friend data and requests FriendIcons, which forwards
    /// straight to GetFriendScore. The old data and list are cleared when the task is queued.
    /// </summary>
    private void StateFriends_Begin(sysStateMachine state)
    {
        if (!FB.IsLoggedIn)
        {
            state.RequestState("Idle");
            return;
        }

        IEnumerator task = FBUtilitys.GetFriendList((FBStructures.FriendData friendData) =>
        {
            m_State.RequestState("FriendIcons");
            m_FriendData = friendData;
        }
        );

        m_FriendData = null;
        m_FriendList.Clear();
        m_Tasks.Add(task);
    }

    private void StateFriendIcons_Begin(sysStateMachine state)
    {
        m_State.RequestState("GetFriendScore");
    }

    /// <summary>
    /// Without friend data, the score fetch is skipped and the chain goes straight to SendLogIn.
    /// Otherwise the fetched scores are applied and SendLogIn is requested from the task's
    /// callback.
    /// </summary>
    private void StateGetFriendScore_Begin(sysStateMachine state)
    {
        if (!FB.IsLoggedIn)
        {
            state.RequestState("Idle");
            return;
        }

        if (m_FriendData == null)
        {
            m_State.RequestState("SendLogIn");
            return;
        }

        IEnumerator task = FBUtilitys.GetScores(false, (FBStructures.ScoreData scoreData) =>
        {
            OnApplyScoreToUserData(scoreData);
            m_State.RequestState("SendLogIn");
        });
        m_Tasks.Add(task);
    }

    private void StateGetFriendScore_Main(sysStateMachine state)
    {
    }

    /// <summary>
    /// Runs as the state is left, so the list is already ordered before SendLogIn or
    /// FriendNicknames reads it.
    /// </summary>
    private void StateGetFriendScore_End(sysStateMachine state)
    {
        // 取得したスコアでソートする
        m_FriendList.Sort((a, b) =>
        {
            // Subtracting a from b orders scores from highest to lowest: for a.Score 10 and
            // b.Score 30 the result is 20, which is positive, so b sorts ahead of a.
            return b.Score - a.Score;
        });
    }

    /// <summary>
    /// Rebuilds m_FriendList from the score response. The player's own entry updates
    /// m_UserData.Score, and each other entry is matched against the friend data, so friends with
    /// no score entry and scorers missing from the friend data are both left out. A null response
    /// or null data leaves the list empty.
    /// </summary>
    private void OnApplyScoreToUserData(FBStructures.ScoreData scoreData)
    {
        m_FriendList.Clear();

        if (scoreData == null || scoreData.data == null)
        {
            return;
        }

        foreach (FBStructures.Score score in scoreData.data)
        {
            if (m_UserData != null && m_UserData.id == score.user.id)
            {
                m_UserData.Score = score.score;
            }
            else
            {
                var user = GetFriendUserData(score.user.id);
                if (user != null)
                {
                    user.Score = score.score;
                    m_FriendList.Add(user);
                }
            }
        }
    }

    /// <summary>
    /// Linear search of the fetched friend data by id; returns null when the data is missing or no
    /// id matches.
    /// </summary>
    private FBStructures.User GetFriendUserData(string id)
    {
        if (m_FriendData == null || m_FriendData.friends == null || m_FriendData.friends.data == null)
        {
            return null;
        }

        foreach (FBStructures.User user in m_FriendData.friends.data)
        {
            if (user.id == id)
            {
                return user;
            }
        }

        return null;
    }

    /// <summary>
    /// Stops in Idle when not logged in, when the player has no public id (empty or "0"), or when
    /// m_ThroughCoop is set. An account already marked as linked skips the server call. Otherwise
    /// the link request's success marks the account linked and records the player's nickname, and
    /// its failure logs out of Facebook.
    /// </summary>
    private void StateSendLogIn_Begin(sysStateMachine state)
    {
        if (!FB.IsLoggedIn)
        {
            state.RequestState("Idle");
            return;
        }

        var PublicId = appUserParam.current.PublicId;
        if (string.IsNullOrEmpty(PublicId) || PublicId == "0")
        {
            state.RequestState("Idle");
            return;
        }

        if (m_ThroughCoop)
        {
            state.RequestState("Idle");
            return;
        }

        // 連携済み確認
        if (appUserParam.current.IsFacebookLinked())
        {
            state.RequestState("FriendNicknames");
            SetUserNickname(FB.UserId, appUserParam.current.Name);
            return;
        }

        appNetElm_PlayerFacebook api = new appNetElm_PlayerFacebook(FB.UserId);
        api.OnError = (appNetworkElement elm) =>
        {
            state.RequestState("LogOut");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            appUserParam.current.UpdateFacebookLinked();
            SetUserNickname(FB.UserId, appUserParam.current.Name);
            state.RequestState("FriendNicknames");
        };
        appNetwork.instance.RequestAdd(api);
    }

    private void StateSendLogIn_Main(sysStateMachine state)
    {
    }

    /// <summary>
    /// Whenever SendLogIn is left while logged in, the player's own nickname is stored again under
    /// their Facebook id, so it is present even when the state ended early in Idle.
    /// </summary>
    private void StateSendLogIn_End(sysStateMachine state)
    {
        if (FB.IsLoggedIn)
        {
            SetUserNickname(FB.UserId, appUserParam.current.Name);
        }
    }

    /// <summary>
    /// Asks the game server to remove the link; success leads to LogOut and an error leads back to
    /// Idle.
    /// </summary>
    private void StateSendLogOut_Begin(sysStateMachine state)
    {
        if (!FB.IsLoggedIn)
        {
            state.RequestState("Idle");
            return;
        }

        appNetElm_PlayerFacebookReset api = new appNetElm_PlayerFacebookReset(FB.UserId);
        api.OnError = (appNetworkElement elm) =>
        {
            state.RequestState("Idle");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            state.RequestState("LogOut");
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// On each update while this state is active, an empty appNetwork request queue also moves the
    /// machine to LogOut.
    /// </summary>
    private void StateSendLogOut_Main(sysStateMachine state)
    {
        if (!appNetwork.instance.HasRequest)
        {
            state.RequestState("LogOut");
        }
    }

    private void StateSendLogOut_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// Logs out of the SDK, discards cached login data and tasks, and clears the local link flag;
    /// the icon, nickname and play date caches stay.
    /// </summary>
    private void StateLogOut_Begin(sysStateMachine state)
    {
        FB.Logout();
        m_Result = string.Empty;
        m_FriendList.Clear();
        m_FriendData = null;
        m_Tasks.Clear();

        appUserParam.current.ResetFacebookLink();

        state.RequestState("Idle");

    }

    /// <summary>
    /// Sends only the ids of friends with no cached nickname; if all of them are cached, the
    /// request still goes out with an empty array. A server error logs the player out, while
    /// success applies the names and dates and returns to Idle.
    /// </summary>
    private void StateFriendNicknames_Begin(sysStateMachine state)
    {
        if (!FB.IsLoggedIn)
        {
            state.RequestState("Idle");
            return;
        }

        // With no scored friends there is nothing to name, so the server call is skipped.
        if (m_FriendList == null || m_FriendList.Count == 0)
        {
            state.RequestState("Idle");
            return;
        }

        var FriendList = new List<string>();
        for (var i = 0; i < m_FriendList.Count; ++i)
        {
            if (!m_UserNicknames.ContainsKey(m_FriendList[i].id))
            {
                FriendList.Add(m_FriendList[i].id);
            }
        }

        appNetElm_FriendList api = new appNetElm_FriendList(FriendList.ToArray());
        api.OnError = (appNetworkElement elm) => 
        {
            state.RequestState("LogOut");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            OnApplyFriendNicknames(elm.GetResponse<appNetElm_FriendList.Response>());
            state.RequestState("Idle");
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// For each friend, scans response.friend_list for an entry whose facebook_id matches and
    /// stores that entry's nickname and play date. The first match wins, and unmatched friends get
    /// no entry, so GetUserNickname returns "Unknown" for them. A null response changes nothing.
    /// </summary>
    private void OnApplyFriendNicknames(appNetElm_FriendList.Response response)
    {
        if (response == null)
        {
            return;
        }

        foreach(FBStructures.User User in m_FriendList)
        {
            foreach(var list in response.friend_list)
            {
                if (User.id == list.Value.facebook_id)
                {
                    SetUserNickname(User.id, list.Value.nickname);
                    SetUserPlayDate(User.id, list.Value.play_date);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Entering Idle releases the connecting indicator if one is held and resets the id, so End can
    /// create a new one.
    /// </summary>
    private void StateIdle_Begin(sysStateMachine state)
    {
        if ( mIndicatorId != System.Guid.Empty )
        {
            NowLoading.Release( mIndicatorId );
            mIndicatorId = System.Guid.Empty;
        }

        m_IsBusy = false;
    }

    /// <summary>
    /// Leaving Idle marks the object busy and creates the indicator; the Empty check stops a second
    /// one being created while one is already held.
    /// </summary>
    private void StateIdle_End(sysStateMachine state)
    {
        m_IsBusy = true;

        if ( mIndicatorId == System.Guid.Empty )
        {
            mIndicatorId = NowLoading.Create( NowLoading.Type.Connecting );
        }
    }

    /// <summary>
    /// Uploads m_RequireUpdateScore only when one is pending, user data exists and the value
    /// differs from the cached score. With a cached score of 1000, a request for 1200 uploads; on
    /// success it caches 1200 and resets the pending value to -1, and a later request for 1200 then
    /// returns to Idle without uploading.
    /// </summary>
    private void StateSetScore_Begin(sysStateMachine state)
    {
        if (m_RequireUpdateScore < 0 || m_UserData == null)
        {
            m_State.RequestState("Idle");
            return;
        }

        if (m_RequireUpdateScore == m_UserData.Score)
        {
            m_State.RequestState("Idle");
            return;
        }

        IEnumerator task = FBUtilitys.SetScores(m_RequireUpdateScore, () =>
        {
            // The outcome is read from the FBUtilitys HasError flags once the task completes. On
            // either error the pending score is kept, so a retry from the Error window can upload
            // it again.
            if (FBUtilitys.HasError)
            {
                if(FBUtilitys.HasPermissionError)
                {
                    m_State.RequestState("ErrorPermission");
                }
                else
                {
                    m_State.RequestState("Error");
                }
            } else
            {
                m_UserData.Score = m_RequireUpdateScore;
                m_State.RequestState("Idle");
                m_RequireUpdateScore = -1;
            }
        });
        m_Tasks.Add(task);
    }

    private void StateSetScore_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// Clears the success flag first, so a stale true from an earlier invitation cannot be read; it
    /// is set again only when the server accepts the invitation list.
    /// </summary>
    private void StateAppRequest_Begin(sysStateMachine state)
    {
        Common.Instance.valueList.RemoveField("AppRequestSuccess");

        string title = appMessageParam.GetString(appMessageParam.Category.UI, "Facebook_Dialog", "Dialog00", "title");
        // Falls back to a built-in title when the message lookup returns nothing or the literal
        // text "null".
        if (string.IsNullOrEmpty(title) || title == "null")
        {
            title = "ゲームに招待";
        }

        // Opens the invitation dialog for people who do not yet use the app, using the title as
        // both the dialog title and the message.
        IEnumerator task = FBUtilitys.AppRequest(
            FBUtilitys.RequestTarget.AppNonUsers,
            title,
            title,
            null,
            null,
            (FBStructures.AppRequestResult result) =>
            {
                if (result != null && result.request != null)
                {
                    Debug.Log("Rquest Id = " + result.request.ToString());
                    foreach (string id in result.to)
                    {
                        Debug.Log("Requested User Id = " + id);
                    }
                } // if

                // Only a non-empty recipient list reaches the game server. An error goes to Error,
                // and a cancelled dialog or an empty list returns to Idle.
                if (FBUtilitys.HasError)
                {
                    m_State.RequestState("Error");
                }
                else
                {
                    if (result != null && result.to != null)
                    {
                        if (result.to.Length > 0)
                        {
                            // OPサーバーをコール
                            ApiInvitation(result.to);
                        } else {
                            m_State.RequestState("Idle");
                        }
                    }
                    else
                    {
                        m_State.RequestState("Idle");
                    }
                }

            }
        );
        m_Tasks.Add(task);
    }

    /// <summary>
    /// Reports the invited ids to the game server; on success it stores the returned invitation
    /// status and raises AppRequestSuccess. The Request object only carries the array into the
    /// constructor.
    /// </summary>
    private void ApiInvitation(string[] ids)
    {
        appNetElm_PlayerInvitation.Request request = new appNetElm_PlayerInvitation.Request();
        request.invitation_list = ids;
        appNetElm_PlayerInvitation api = new appNetElm_PlayerInvitation(request.invitation_list);
        api.OnError = (appNetworkElement elm) =>
        {
            m_State.RequestState("Error");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            appUserParam.current.UpdateInvitationStatus(api.InvitationStatus);
            Common.Instance.valueList.SetField("AppRequestSuccess", true);

            m_State.RequestState("Idle");
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// Follows the same dialog-then-server pattern as AppRequest, aimed at the ids in
    /// m_SendFriendArray. The server receives the recipients the dialog reports, not the array that
    /// was passed in.
    /// </summary>
    private void StateSendStamina_Begin(sysStateMachine state)
    {
        Common.Instance.valueList.RemoveField("SendStaminaSuccess");

        IEnumerator task = FBUtilitys.AppRequest(
            FBUtilitys.RequestTarget.AllUsers,
            "タイトル",
            "スタミナ送信",
            m_SendFriendArray,
            null,
            (FBStructures.AppRequestResult result) =>
            {
                if (result != null && result.request != null)
                {
                    Debug.Log("Rquest Id = " + result.request.ToString());
                    foreach (string id in result.to)
                    {
                        Debug.Log("Requested User Id = " + id);
                    }
                } // if

                if (FBUtilitys.HasError)
                {
                    m_State.RequestState("Error");
                }
                else
                {
                    if (result != null && result.to != null)
                    {
                        if (result.to.Length > 0)
                        {
                            // OPサーバーをコール
                            ApiSendStamina(result.to);
                        } else
                        {
                            m_State.RequestState("Idle");
                        }
                    }
                    else
                    {
                        m_State.RequestState("Idle");
                    }
                }

            }
        );
        m_Tasks.Add(task);
    }

    /// <summary>
    /// Wraps each recipient id in its own send entry; for example, ids x and y give a send_list of
    /// two entries whose facebook_id values are x and y.
    /// </summary>
    private void ApiSendStamina(string[] to)
    {
        appNetElm_StaminaSend.Request request = new appNetElm_StaminaSend.Request();

        List<appNetElm_StaminaSend.DataStaminaSend> list = new List<appNetElm_StaminaSend.DataStaminaSend>();
        foreach (string friend_id in to)
        {
            appNetElm_StaminaSend.DataStaminaSend s = new appNetElm_StaminaSend.DataStaminaSend();
            s.facebook_id = friend_id;
            list.Add(s);
        }
        request.send_list = list.ToArray();

        appNetElm_StaminaSend api = new appNetElm_StaminaSend(request);
        api.OnError = (appNetworkElement elm) =>
        {
            m_State.RequestState("Error");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            appUserParam.current.UpdateStaminaSendStatus(api.StaminaSendStatus);
            Common.Instance.valueList.SetField("SendStaminaSuccess", true);
            m_State.RequestState("Idle");
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// Opens the begging dialog with a localized title and description, each falling back to
    /// built-in text when the lookup is empty or "null". The recipients the dialog reports go to
    /// ApiSendBegging.
    /// </summary>
    private void StateSendBegging_Begin(sysStateMachine state)
    {
        Common.Instance.valueList.RemoveField("SendBeggingSuccess");

        string title = appMessageParam.GetString(appMessageParam.Category.UI, "Facebook_Dialog", "Dialog01", "title");
        if (string.IsNullOrEmpty(title) || title == "null")
        {
            title = "おねだり送信";
        }
        string desc = appMessageParam.GetString(appMessageParam.Category.UI, "Facebook_Dialog", "Dialog01", "desc");
        if (string.IsNullOrEmpty(desc) || desc == "null" )
        {
            desc = "おねだりしてスタミナをもらおう";
        }

        IEnumerator task = FBUtilitys.AppRequest(
            FBUtilitys.RequestTarget.AllUsers,
            title,
            desc,
            m_SendFriendArray,
            null,
            (FBStructures.AppRequestResult result) =>
            {
                if (result != null && result.request != null)
                {
                    Debug.Log("Rquest Id = " + result.request.ToString());
                    foreach (string id in result.to)
                    {
                        Debug.Log("Requested User Id = " + id);
                    }
                } // if

                if (FBUtilitys.HasError)
                {
                    m_State.RequestState("Error");
                }
                else
                {
                    if (result != null && result.to != null)
                    {
                        if (result.to.Length > 0)
                        {
                            // OPサーバーをコール
                            ApiSendBegging(result.to);
                        } else
                        {
                            m_State.RequestState("Idle");
                        }
                    }
                    else
                    {
                        m_State.RequestState("Idle");
                    }
                }

            }
        );
        m_Tasks.Add(task);
    }

    private void ApiSendBegging(string[] to)
    {
        appNetElm_StaminaBegging api = new appNetElm_StaminaBegging(to);
        api.OnError = (appNetworkElement elm) =>
        {
            m_State.RequestState("Error");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            appUserParam.current.UpdateStaminaBeggingStatus(api.StaminaBeggingStatus);
            Common.Instance.valueList.SetField("SendBeggingSuccess", true);
            m_State.RequestState("Idle");
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// Opens a dialog to the givers whose ids RequestReceiveStamina copied into m_SendFriendArray.
    /// The dialog's recipients only decide whether the server is called; ApiReceiveStamina sends
    /// the whole stored m_ReceiveStaminaArray.
    /// </summary>
    private void StateReceiveStamina_Begin(sysStateMachine state)
    {
        Common.Instance.valueList.RemoveField("ReceiveStaminaSuccess");

        IEnumerator task = FBUtilitys.AppRequest(
            FBUtilitys.RequestTarget.AllUsers,
            "タイトル",
            "スタミナ受信",
            m_SendFriendArray,
            null,
            (FBStructures.AppRequestResult result) =>
            {
                if (result != null && result.request != null)
                {
                    Debug.Log("Rquest Id = " + result.request.ToString());
                    foreach (string id in result.to)
                    {
                        Debug.Log("Requested User Id = " + id);
                    }
                } // if

                if (FBUtilitys.HasError)
                {
                    m_State.RequestState("Error");
                }
                else
                {
                    if (result != null && result.to != null)
                    {
                        if (result.to.Length > 0)
                        {
                            // OPサーバーをコール
                            ApiReceiveStamina();
                        }
                        else
                        {
                            m_State.RequestState("Idle");
                        }
                    }
                    else
                    {
                        m_State.RequestState("Idle");
                    }
                }

            }
        );
        m_Tasks.Add(task);
    }

    /// <summary>
    /// On success, updates the stamina info and copies the begging, request and return lists into a
    /// StaminaInbox response, so the inbox is refreshed from this one reply. ReceiveStaminaSuccess
    /// is raised even when the response is null.
    /// </summary>
    private void ApiReceiveStamina()
    {
        appNetElm_StaminaReceive.Request request = new appNetElm_StaminaReceive.Request();
        request.receive_list = m_ReceiveStaminaArray;

        appNetElm_StaminaReceive api = new appNetElm_StaminaReceive(request);
        api.OnError = (appNetworkElement elm) =>
        {
            m_State.RequestState("Error");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            appNetElm_StaminaReceive.Response res = api.GetResponse<appNetElm_StaminaReceive.Response>();
            if (res != null)
            {
                appUserParam.current.UpdateStaminaInfo(res.stamina_info);
                appNetElm_StaminaInbox.Response inbox = new appNetElm_StaminaInbox.Response();
                inbox.begging_list = res.begging_list;
                inbox.request_list = res.request_list;
                inbox.return_list = res.return_list;
                appUserParam.current.UpdateStaminaInbox(inbox);
            }
            Common.Instance.valueList.SetField("ReceiveStaminaSuccess", true);

            m_State.RequestState("Idle");
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// Answers beggars; as in ReceiveStamina, the dialog's recipients only gate the call, and the
    /// server receives the stored m_ReceiveBeggingArray.
    /// </summary>
    private void StateReceiveBegging_Begin(sysStateMachine state)
    {
        Common.Instance.valueList.RemoveField("ReceiveBeggingSuccess");

        string title = appMessageParam.GetString(appMessageParam.Category.UI, "Facebook_Dialog", "Dialog02", "title");
        if (string.IsNullOrEmpty(title) || title == "null")
        {
            title = "スタミナ送信";
        }
        string desc = appMessageParam.GetString(appMessageParam.Category.UI, "Facebook_Dialog", "Dialog02", "desc");
        if (string.IsNullOrEmpty(desc) || desc == "null" )
        {
            desc = "スタミナを送ってあげよう";
        }

        IEnumerator task = FBUtilitys.AppRequest(
            FBUtilitys.RequestTarget.AllUsers,
            title,
            desc,
            m_SendFriendArray,
            null,
            (FBStructures.AppRequestResult result) =>
            {
                if (result != null && result.request != null)
                {
                    Debug.Log("Rquest Id = " + result.request.ToString());
                    foreach (string id in result.to)
                    {
                        Debug.Log("Requested User Id = " + id);
                    }
                } // if

                if (FBUtilitys.HasError)
                {
                    m_State.RequestState("Error");
                }
                else
                {
                    if (result != null && result.to != null)
                    {
                        if (result.to.Length > 0)
                        {
                            // OPサーバーをコール
                            ApiReceiveBegging();
                        }
                        else
                        {
                            m_State.RequestState("Idle");
                        }
                    }
                    else
                    {
                        m_State.RequestState("Idle");
                    }
                }
            }
        );
        m_Tasks.Add(task);
    }

    /// <summary>
    /// Reuses the stamina send element in its begging request form, so success updates the send
    /// status just as ApiSendStamina does.
    /// </summary>
    private void ApiReceiveBegging()
    {
        appNetElm_StaminaSend.RequestBegging request = new appNetElm_StaminaSend.RequestBegging();
        request.send_list = m_ReceiveBeggingArray;

        appNetElm_StaminaSend api = new appNetElm_StaminaSend(request);
        api.OnError = (appNetworkElement elm) =>
        {
            m_State.RequestState("Error");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            appUserParam.current.UpdateStaminaSendStatus(api.StaminaSendStatus);
            Common.Instance.valueList.SetField("ReceiveBeggingSuccess", true);
            m_State.RequestState("Idle");
        };
        appNetwork.instance.RequestAdd(api);
    }

    /// <summary>
    /// Builds a system window under the MainAnchor-tagged object and activates its retry layout.
    /// The button field starts at 0; Retry keeps it at 0 and Back sets it to 1 before deactivating.
    /// The closed handler then re-requests the state that was active before Error for 0, or loads
    /// the Title scene for 1, so closing by any other route counts as a retry.
    /// </summary>
    private void StateError_Begin(sysStateMachine state)
    {
        var result = OP13Util.InstantiateUIObject(Resources.Load("FilesBuiltin/Prefabs/UI/Panel_SystemWindow"));
        if (result != null)
        {
            result.transform.parent = GameObject.FindGameObjectWithTag("MainAnchor").transform;
            result.transform.localPosition = new Vector3(0f, 0f, -500f);
            result.transform.localScale = Vector3.one;

            appSystemWindow.instance.Disable();

            var window = appSystemWindow.instance.Activate("retry");
            if (window != null)
            {
                var title = appLocalMessageParam.GetErrorTitle("error000");
                var desc = appLocalMessageParam.GetErrorDesc("error000");
                window.valueList.AddField("button", 0);
                window.valueList.SetField("title", title);
                window.valueList.SetField("text", desc);

                window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc edesc) => {
                    var button = window.valueList.GetFieldInt("button");
                    if (button == 0)
                    {
                        AudioController.Play("se00");
                        m_State.RequestState(m_State.GetPrevStateName());
                    }
                    else
                    {
                        AudioController.Play("se00");
                        ManagerBase.current.LoadLevelAsync("Title");
                    }
                    appSystemWindow.Destroy();
                });

                window.AddEvent(NGUIWindowBase.EVENT_RETRY, (NGUIWindowBase.EventDesc edesc) =>
                {
                    window.valueList.SetField("button", 0);
                    appSystemWindow.instance.Disactivate();
                });
                window.AddEvent(NGUIWindowBase.EVENT_BACK, (NGUIWindowBase.EventDesc edesc) =>
                {
                    window.valueList.SetField("button", 1);
                    appSystemWindow.instance.Disactivate();
                });
            } // if
        }
    }

    /// <summary>
    /// Localized texts replace the built-in ones only when appLocalMessageParam is valid. Closing
    /// returns to Idle and drops the pending score, so the upload is not retried until
    /// RequestSetScore is called again.
    /// </summary>
    private void StateErrorPermission_Begin(sysStateMachine state)
    {
        var result = OP13Util.InstantiateUIObject(Resources.Load("FilesBuiltin/Prefabs/UI/Panel_SystemWindow"));
        if (result != null)
        {
            result.transform.parent = GameObject.FindGameObjectWithTag("MainAnchor").transform;
            result.transform.localPosition = new Vector3(0f, 0f, -500f);
            result.transform.localScale = Vector3.one;

            appSystemWindow.instance.Disable();

            var window = appSystemWindow.instance.Activate("check");
            if(window != null)
            {
                string button = "OK";
                string title = "ハイスコア登録について(dmy)";
                string desc = "ハイスコアの登録を行う為には\n投稿の許可を行う必要があります。\n再度Facebookへのログインを行い\n投稿の許可を行ってください。(dmy)";
                if (appLocalMessageParam.isValid)
                {
                    button = appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "System", "base", "ok");
                    title = appLocalMessageParam.GetString(appLocalMessageParam.Category.ERROR, "System", "error020", "title");
                    desc = appLocalMessageParam.GetString(appLocalMessageParam.Category.ERROR, "System", "error020", "desc");
                }
                window.valueList.SetField("title", title);
                window.valueList.SetField("text", desc);
                window.valueList.SetField("btn_ok", button);

                window.AddEvent(NGUIWindowBase.EVENT_CLOSED, (NGUIWindowBase.EventDesc edesc)=> {
                    appSystemWindow.Destroy();
                    AudioController.Play("se00");
                    m_State.RequestState("Idle");
                    m_RequireUpdateScore = -1;
                });

                window.AddEvent(NGUIWindowBase.EVENT_BACK, (NGUIWindowBase.EventDesc edesc) => {
                    appSystemWindow.instance.Disactivate();
                });
            } // if
        }
    }

    /// <summary>
    /// Reads from the player preferences whether the Facebook SDK is enabled; until this is called
    /// with it on, Update and every Request method do nothing.
    /// </summary>
    public void SetEnabledSDK()
    {
        m_IsEnabled = OP13PlayerPrefs.Instance.IsEnabledExternalSdk(FBOP13Key);
    }

    /// <summary>
    /// 通信系初期化
    /// </summary>
    public void RequestInit()
    {
        // The busy flag set here stays on until Idle is entered again.
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("Init");
        m_IsBusy = true;
    }

    /// <summary>
    /// Runs the full login chain with server linking; clearing m_ThroughCoop lets SendLogIn link
    /// the account.
    /// </summary>
    public void RequestLogIn()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("LogIn");
        m_ThroughCoop = false;
        m_IsBusy = true;
    }

    /// <summary>
    /// Runs the same chain, but SendLogIn stops at Idle without linking.
    /// </summary>
    public void RequestLogInWithoutCoop()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("LogIn");
        m_ThroughCoop = true;
        m_IsBusy = true;
    }

    /// <summary>
    /// Starts at SendLogIn to link an account already logged in to Facebook, skipping the fetch
    /// steps.
    /// </summary>
    public void RequestCoop()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("SendLogIn");
        m_ThroughCoop = false;
        m_IsBusy = true;
    }

    /// <summary>
    /// Unlinks on the game server before logging out; RequestLogOutWithoutCoop goes straight to the
    /// local logout.
    /// </summary>
    public void RequestLogOut()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("SendLogOut");
        m_IsBusy = true;
    }

    public void RequestLogOutWithoutCoop()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("LogOut");
        m_IsBusy = true;
    }

    /// <summary>
    /// Re-runs the chain from GetFBData, which also refetches the friends and scores.
    /// </summary>
    public void RequestUserData()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("GetFBData");
        m_ThroughCoop = false;
        m_IsBusy = true;
    }

    public void RequestGetFriends()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("Friends");
        m_IsBusy = true;
    }

    /// <summary>
    /// Stores the score before requesting SetScore; a negative value counts as nothing pending.
    /// </summary>
    public void RequestSetScore(int score)
    {
        if (!IsEnabled)
        {
            return;
        }

        m_RequireUpdateScore = score;
        m_State.RequestState("SetScore");
        m_IsBusy = true;
    }

    /// <summary>
    /// アプリの招待を送信する
    /// </summary>
    public void RequestAppRequest()
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("AppRequest");
        m_IsBusy = true;
    }

    /// <summary>
    /// スタミナの送信を行う
    /// </summary>
    public void RequestSendStamina(string[] to)
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("SendStamina");
        m_SendFriendArray = to;
        m_IsBusy = true;
    }

    /// <summary>
    /// スタミナをおねだりする
    /// </summary>
    public void RequestSendBegging(string[] to)
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("SendBegging");
        m_SendFriendArray = to;
        m_IsBusy = true;
    }

    /// <summary>
    /// スタミナを受け取る
    /// </summary>
    public void RequestReceiveStamina(appNetElm_StaminaReceive.DataBegging[] to)
    {
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("ReceiveStamina");
        m_ReceiveStaminaArray = to;
        // Ids are copied in the same order as the entries, so index i of both arrays refers to the
        // same friend; for example, two entries give a two-element id array for the dialog.
        m_SendFriendArray = new string[m_ReceiveStaminaArray.Length];
        for (var i = 0; i < m_SendFriendArray.Length; i++)
        {
            m_SendFriendArray[i] = m_ReceiveStaminaArray[i].facebook_id;
        }
        m_IsBusy = true;
    }

    /// <summary>
    /// 要望に応える
    /// </summary>
    public void RequestReceiveBegging(appNetElm_StaminaSend.DataBegging[] to)
    {
        // to must not be null; as with stamina, the ids go to the dialog and the entries are kept
        // for ApiReceiveBegging.
        if (!IsEnabled)
        {
            return;
        }

        m_State.RequestState("ReceiveBegging");
        m_ReceiveBeggingArray = to;
        m_SendFriendArray = new string[m_ReceiveBeggingArray.Length];
        for (var i = 0; i < m_SendFriendArray.Length; i++)
        {
            m_SendFriendArray[i] = m_ReceiveBeggingArray[i].facebook_id;
        }
        m_IsBusy = true;
    }

    public int GetFriendNum()
    {
        return m_FriendList.Count;
    }

    /// <summary>
    /// Returns null for an index outside 0 to count minus one; indices follow the score-sorted
    /// order.
    /// </summary>
    public FBStructures.User GetFriendData(int index)
    {
        if(index >= m_FriendList.Count || index < 0)
        {
            return null;
        }

        return m_FriendList[index];
    }

    /// <summary>
    /// List.Find returns null when no friend has the id.
    /// </summary>
    public FBStructures.User GetFriendData(string Id)
    {
        if(m_FriendList != null)
        {
            return m_FriendList.Find( o => o.id == Id );
        }

        return null;
    }

    /// <summary>
    /// Returns DateTime.MinValue when no play date is known for the id.
    /// </summary>
    public DateTime GetFriendPlayDate(string Id)
    {
        if (m_UserPlayDates != null && m_UserPlayDates.ContainsKey(Id))
        {
            return m_UserPlayDates[Id];
        }

        return DateTime.MinValue;
    }

    public FBStructures.User GetUserData()
    {
        return m_UserData;
    }

    /// <summary>
    /// Keeps only the first texture for each user; a duplicate id returns false and leaves the
    /// existing texture in place.
    /// </summary>
    public bool AddUserIconTexture(string userId, Texture2D texture)
    {
        if (!m_UserIcons.ContainsKey(userId))
        {
            m_UserIcons.Add(userId, texture);
            return true;
        }
        return false;
    }

    public Texture GetUserIconTexture(string userId)
    {
        if (m_UserIcons.ContainsKey(userId))
        {
            return m_UserIcons[userId];
        }

        return null;
    }

    /// <summary>
    /// Returns "Unknown" for ids with no stored nickname.
    /// </summary>
    public string GetUserNickname(string userId)
    {
        if (m_UserNicknames.ContainsKey(userId))
        {
            return m_UserNicknames[userId];
        }

        return "Unknown";
    }

    /// <summary>
    /// Prefers the error text; the response text is kept only when there is no error, and result
    /// must be non-null.
    /// </summary>
    private void OnResult(FBResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            m_Result = result.Error;
        }
        else
        {
            m_Result = result.Text;
        }
    }

    /// <summary>
    /// Downloads one user's picture. With no picture data it just calls done, and an id already in
    /// m_UserIcons is not fetched again. The loop yields one frame at a time until the download
    /// finishes; a failed download stores nothing, so a later call tries again. done is called on
    /// every completion path.
    /// </summary>
    private IEnumerator GetUserProfilePicture(FBStructures.User user, System.Action done)
    {
        if (user.picture == null)
        {
            if (done != null)
            {
                done();
            }
            yield break;
        }

        if (!m_UserIcons.ContainsKey(user.id))
        {
            WWW www = new WWW(user.picture.data.url);
            Texture2D tex = new Texture2D(
                ICON_SIZE,
                ICON_SIZE,
                TextureFormat.RGBA32,
                false);

            while (!www.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(www.error))
            {
                www.LoadImageIntoTexture(tex);
                m_UserIcons.Add(user.id, tex);
            } // if
        }

        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Downloads the friends' pictures one after another by stepping each inner enumerator inline
    /// and yielding once per step, so the whole job can run as a single entry in m_Tasks. done
    /// fires after the last friend, or at once when the data is missing.
    /// </summary>
    private IEnumerator GetFriendsProfilePicture(FBStructures.FriendData data, System.Action done)
    {
        if (data == null || data.friends == null || data.friends.data == null)
        {
            if (done != null)
            {
                done();
            }
            yield break;
        }

        foreach (FBStructures.User friend in data.friends.data)
        {
            IEnumerator task = this.GetUserProfilePicture(friend, null);
            while (task.MoveNext())
            {
                yield return null;
            }
        }

        if (done != null)
        {
            done();
        }
    }


    /// <summary>
    /// Inserts or overwrites, so a later name for the same id replaces the earlier one.
    /// </summary>
    private void SetUserNickname(string id, string value)
    {
        if (m_UserNicknames.ContainsKey(id))
        {
            m_UserNicknames[id] = value;
        }
        else
        {
            m_UserNicknames.Add(id, value);
        }
    }

    /// <summary>
    /// Inserts or overwrites, so the latest play date reported for an id wins.
    /// </summary>
    private void SetUserPlayDate(string id, DateTime value)
    {
        if (m_UserPlayDates.ContainsKey(id))
        {
            m_UserPlayDates[id] = value;
        }
        else
        {
            m_UserPlayDates.Add(id, value);
        }
    }
}
