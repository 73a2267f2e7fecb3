// The friends' screens, with the Facebook SDK stand-in's friends (Mika, Ken and Yui play,
// Sora does not): sending stamina from the Home entry chain (appFBSendStaminaView), asking for
// stamina from the add-stamina menu (appFBSendStaminaRequestView), the inbox (appFBReceiveStaminaView),
// the friends' ranking from the free run (appRankingView) and inviting (appFBSendAppRequestView).
// Each starts as a returning player who links Facebook on the title. The SDK stand-in keeps its
// session for the whole test run, so each test starts and ends signed out.
public class FriendsTests : IDisposable
{
	private const string UUID = "2a7f4c1e-9b3d-4e8a-b6c2-5d1f0e9a3c47";
	private const string MIKA = "100000000000002", KEN = "100000000000003", YUI = "100000000000004", SORA = "100000000000005";

	/// <summary>
	/// xUnit builds a new instance for each test, so signing out here and in Dispose brackets every
	/// test; test parallelization is off for the assembly, so no other test touches the shared
	/// Facebook session meanwhile.
	/// </summary>
	public FriendsTests()
	{
		FB.Logout();
	}

	public void Dispose()
	{
		FB.Logout();
	}

	/// <summary>Waits for the view ID to take input, then taps BUTTON.</summary>
	private static void TapOn(Play play, string id, string button)
	{
		// On timeout, the failure message carries the view id and the screen dump from play.Show.
		Assert.True(play.WaitFor(() => ViewIsOpen(id)), id + "\n" + play.Show());
		play.Do("wait 0.2");
		play.Do("tap " + button);
	}

	/// <summary>The names on the rows of the friend list (appFBFriendListView), in order.</summary>
	private static string[] FriendRows(Play play)
	{
		List<string> names = new List<string>();
		// Rows are read until the first missing label: with three friends, Item000 to Item002 give
		// names and Item003 returns null, which ends the loop.
		for (int i = 0; LabelText(play, "Grid/Item" + i.ToString("000") + "/BG/Text") != null; i++)
		{
			names.Add(LabelText(play, "Grid/Item" + i.ToString("000") + "/BG/Text"));
		}
		return names.ToArray();
	}

	/// <summary>A returning player at the title, linked to Facebook through the title's button,
	/// the server answering as its files say except for the answers given.</summary>
	private static Play Linked(params (string api, string json)[] answers)
	{
		// No extra prefs are saved besides the UUID.
		Play play = Play.Returning(UUID, "", answers);
		// The link goes through the title's Facebook button, then yes on the confirmation, yes on
		// the override check and OK on the closing notice, each waited for in turn.
		TapOn(play, "title", "Facebook/ButtonFaceBook_IN");
		TapOn(play, "popup", "ButtonDouble/btn_YES");
		TapOn(play, "popup_check_override", "ButtonDouble/btn_YES");
		TapOn(play, "popup_SendFBEnd", "ButtonOne/btn_YES");
		// Linking ends back on the title, and the player's data must report the account as linked
		// before the test goes on.
		Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
		Assert.True(appUserParam.current.IsFacebookLinked());
		return play;
	}

	/// <summary>Closes what the Home entry chain shows until Home takes input (or, with
	/// STOPATSENDLIST, until the friends to send stamina to are offered); the views it met.</summary>
	private static List<string> CloseEntryChain(Play play, bool stopAtSendList = false)
	{
		// Home itself is in the list, so the wait below also ends as soon as Home shows, not only
		// when a notice does.
		string[] chain = { "homeMain", "scoreReward", "distanceReward", "SendFriendList", "present", "mission" };
		List<string> met = new List<string>();
		// At most ten rounds, one view closed per round; the loop stops once Home takes input.
		for (int i = 0; i < 10 && !ViewIsOpen("homeMain"); i++)
		{
			Assert.True(play.WaitFor(() => chain.Any(ViewIsOpen)), play.Show());
			// The first match in chain order is recorded as the view met this round.
			met.Add(chain.First(ViewIsOpen));
			// Returning before the cancel tap leaves the send list open for the caller to inspect
			// and tick.
			if (ViewIsOpen("SendFriendList") && stopAtSendList) return met;
			play.Do("wait 0.2");
			if (ViewIsOpen("scoreReward") || ViewIsOpen("distanceReward")) play.Do("tap Window/Button/Close");
			else if (ViewIsOpen("SendFriendList")) play.Do("tap Button/Cancel");
			else if (ViewIsOpen("present")) play.Do("tap Window/BG/Button/Ok");
			else if (ViewIsOpen("mission")) play.Do("tap BG/Button/Close");
			// The result is not asserted: a slow layer just leads into the next round, whose wait
			// does the checking.
			play.WaitFor(() => ManagerBase.current.viewController.GetCurrentLayer().isOpened, 5f);
		}
		Assert.True(ViewIsOpen("homeMain"), play.Show());
		return met;
	}

	private static Play LinkedAtHome(params (string api, string json)[] answers)
	{
		Play play = Linked(answers);
		EnterHome(play);
		CloseEntryChain(play);
		return play;
	}

	// ---- the parts ----

	[Fact]
	public void EnteringHomeOffersToSendStaminaAndSendsItToTheTickedFriends()
	{
		using (Play play = Linked())
		{
			EnterHome(play);
			CloseEntryChain(play, true);
			// The sending list's title is window01; the asking list opened from the add menu shows
			// window02 instead.
			Assert.Equal(Message("Panel_Stamina", "Label", "window01"), LabelText(play, "Window/Title"));
			// All ticked, the friend who played longest ago first.
			Assert.Equal(new[] { "Mika", "Ken", "Yui" }, FriendRows(play));
			// Item001 is the second row, and it starts ticked like the rest.
			Assert.NotNull(play.Session.Find("Item001/checkmark"));

			// Unticking the second row leaves the first and third friends, so the body lists the
			// MIKA and YUI ids in row order.
			play.Do("tap Grid/Item001");
			Assert.Null(play.Session.Find("Item001/checkmark"));
			play.Do("tap Button/send");
			TapOn(play, "popup", "ButtonOne/btn_YES");
			Assert.Equal("{\"send_list\":[{\"facebook_id\":\"" + MIKA + "\"},{\"facebook_id\":\"" + YUI + "\"}]}", Bodies(play, "stamina/send").Single().ToJsonString());
			// Once the send has gone through, the player's data is expected to report
			// CheckStaminaSendStatus as true.
			Assert.True(appUserParam.current.CheckStaminaSendStatus());
			// The chain goes on to Home.
			CloseEntryChain(play);
		}
	}

	[Fact]
	public void AtZeroStaminaTheAddMenuAsksTheTickedFriendsForStamina()
	{
		// player/get answers with stamina at zero, the state in which the HUD offers the add
		// button.
		string noStamina = Answer("player/get", get => get["stamina_info"]["stamina"] = 0);
		using (Play play = LinkedAtHome(("player/get", noStamina)))
		{
			OpenView(play, "tap StaminaWindow/Button_Add", "addStamina");
			Assert.Equal(Message("Common", "Button", "begging"), LabelText(play, "btn_ONEDARI/canSend/label"));
			play.Do("tap ButtonTriple/btn_ONEDARI");
			Assert.True(play.WaitFor(() => ViewIsOpen("SendFriendList")), play.Show());
			// The asking list is built from exactly one stamina/begginglistinfo request.
			Assert.Single(Bodies(play, "stamina/begginglistinfo"));
			Assert.Equal(Message("Panel_Stamina", "Label", "window02"), LabelText(play, "Window/Title"));
			// Friends never asked first; Ken, asked on 2025-06-02, last.
			Assert.Equal(new[] { "Mika", "Yui", "Ken" }, FriendRows(play));

			// Unticking the first row drops the MIKA id, leaving YUI then KEN in the order the
			// rows show.
			play.Do("tap Grid/Item000");
			play.Do("tap Button/send");
			Assert.True(play.WaitFor(() => ViewIsOpen("popup_FbSendStaminaReqNotice")), play.Show());
			Assert.Equal(Message("Common", "Popup", "info04"), LabelText(play, "window/Label/LabelINFO"));
			Assert.Equal("{\"request_list\":[\"" + YUI + "\",\"" + KEN + "\"]}", Bodies(play, "stamina/begging").Single().ToJsonString());
			TapOn(play, "popup_FbSendStaminaReqNotice", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => ViewIsOpen("homeMain")), play.Show());
		}
	}

	[Fact]
	public void TheInboxAnswersAPleaAndReceivesStamina()
	{
		using (Play play = LinkedAtHome())
		{
			OpenView(play, "tap Panel_HomeUI/Button_inbox", "receiveStamina");
			// stamina/inbox: Ken asks (log 1002), Mika sent stamina (log 1001).
			Assert.Equal(Message("Panel_Inbox", "Label", "info03").Replace("<name>", "Ken"), LabelText(play, "Grid/Item_Dummy01(Clone)/Labe"));
			// The plea's row offers the send button, labelled with Panel_Stamina's info01.
			Assert.Equal(Message("Panel_Stamina", "Button", "info01"), LabelText(play, "Grid/Item_Dummy01(Clone)/Button/Sprite/Label"));
			// The stamina row is found in the screen dump as text preceded by ": " and followed by
			// a line end; the appended newline lets it match even as the dump's last line.
			Assert.Contains(": " + Message("Panel_Inbox", "Label", "info01").Replace("<name>", "Mika") + "\n", play.Show() + "\n");

			play.Do("tap Grid/Item_Dummy01(Clone)/Button");
			Assert.True(play.WaitFor(() => ViewIsOpen("ReceivePopup")), play.Show());
			Assert.Equal(Message("Common", "Popup", "info06"), LabelText(play, "window/Label/LabelINFO"));
			// Answering sends stamina back with the plea's log number, 1002, taken from the inbox
			// entry.
			Assert.Equal("{\"send_list\":[{\"facebook_id\":\"" + KEN + "\",\"log_no\":1002}]}", Bodies(play, "stamina/send").Single().ToJsonString());

			// Answered, the inbox is asked again; its second row is Mika's stamina.
			TapOn(play, "ReceivePopup", "ButtonOne/btn_YES");
			// Waiting for a second stamina/inbox request shows the inbox was fetched again, not
			// just left open.
			Assert.True(play.WaitFor(() => ViewIsOpen("receiveStamina") && Bodies(play, "stamina/inbox").Length == 2), play.Show());
			Assert.Equal(Message("Panel_Inbox", "Label", "info01").Replace("<name>", "Mika"), LabelText(play, "Grid/Item_Dummy01(Clone)/Labe#2"));
			Assert.Equal(Message("Panel_Inbox", "Button", "info00"), LabelText(play, "Grid/Item_Dummy01(Clone)/Button/Sprite/Label#2"));

			play.Do("tap Grid/Item_Dummy01(Clone)/Button#2");
			Assert.True(play.WaitFor(() => ViewIsOpen("ReceivePopup")), play.Show());
			Assert.Equal(Message("Common", "Popup", "info05"), LabelText(play, "window/Label/LabelINFO"));
			// Receiving quotes the sender's id and the log number 1001 from the inbox entry.
			Assert.Equal("{\"receive_list\":[{\"facebook_id\":\"" + MIKA + "\",\"log_no\":1001}]}", Bodies(play, "stamina/receive").Single().ToJsonString());
			// stamina/receive: 4 of 5, and the inbox it carries holds Ken's plea again.
			Assert.Equal(4, appUserParam.current.Stamina);
			TapOn(play, "ReceivePopup", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => ViewIsOpen("receiveStamina")), play.Show());
			Assert.Equal(Message("Panel_Inbox", "Label", "info03").Replace("<name>", "Ken"), LabelText(play, "Grid/Item_Dummy01(Clone)/Labe"));
			OpenView(play, "tap Window/Button", "homeMain");
		}
	}

	[Fact]
	public void AnInboxAnswerWithoutPleasOpensHomeAndTheInbox()
	{
		// stamina/inbox leaves out begging_list: no plea, only Mika's stamina.
		string noPleas = Answer("stamina/inbox", inbox => inbox.Remove("begging_list"));
		using (Play play = LinkedAtHome(("stamina/inbox", noPleas)))
		{
			OpenView(play, "tap Panel_HomeUI/Button_inbox", "receiveStamina");
			// Without the plea rows, the stamina row moves up to the first row's path.
			Assert.Equal(Message("Panel_Inbox", "Label", "info01").Replace("<name>", "Mika"), LabelText(play, "Grid/Item_Dummy01(Clone)/Labe"));
		}
	}

	[Fact]
	public void TheFriendsRankingFromTheFreeRunRanksThePlayerAmongFriendsAndInvites()
	{
		using (Play play = LinkedAtHome())
		{
			OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
			OpenView(play, "tap ButtonFreeRun/ButtonRanking", "ranking");
			// Leaderboard: Mika 52,000, Ken 41,000, me 28,400, Yui 12,000.
			AssertRanking(play);
			// When linked, the ranking shows no Facebook sign-in entry.
			Assert.Null(play.Session.Find("Root/FaceBookEntry"));

			OpenView(play, "tap BG_Right/Invite_button", "FBappRequest");
			// The notice after the invite is closed before the request body is checked.
			TapOn(play, "sendNoticepopup", "ButtonOne/btn_YES");
			// The invite dialog's pick: the friend who does not play.
			Assert.Equal("{\"invitation_list\":[\"" + SORA + "\"]}", Bodies(play, "player/invitation").Single().ToJsonString());
			Assert.True(play.WaitFor(() => ViewIsOpen("ranking")), play.Show());
			// The pause lets the redraw after the invite settle before the rows are counted again.
			play.Do("wait 0.5");
			// Drawn again, not added to.
			AssertRanking(play);
			OpenView(play, "tap Anchor_TopLeft/Button", "homeFreeRun");
		}
	}

	private static void AssertRanking(Play play)
	{
		// Expected rows in rank order: the player's own row sits third, between the friends
		// scoring 41,000 and 12,000.
		string[] names = { "Mika", "Ken", "Player", "Yui" };
		string[] apps = { "(Mika)", "(Ken)", "(Runner)", "(Yuina)" };
		string[] scores = { "52,000", "41,000", "28,400", "12,000" };
		Transform grid = play.Session.Find("Root/Scroll View/Grid").transform;
		// Only active rows count, so a redraw that left the earlier rows active alongside the new
		// ones would not give 4.
		Assert.Equal(4, grid.Cast<Transform>().Count(t => t.gameObject.activeSelf));
		for (int i = 0; i < 4; i++)
		{
			string row = "Grid/List" + i.ToString("000") + "/bg/";
			Assert.Equal(names[i], LabelText(play, row + "Info/FBName"));
			Assert.Equal(apps[i], LabelText(play, row + "Info/AppName"));
			Assert.Equal(scores[i], LabelText(play, row + "Info/Score"));
		}
		// The fourth row's rank is a text label; the first row is checked for a RankNo child named
		// 1.
		Assert.Equal("4", LabelText(play, "Grid/List003/bg/RankNo/Label"));
		Assert.NotNull(play.Session.Find("Grid/List000/bg/RankNo/1"));
		Assert.Equal("28,400", LabelText(play, "BestScore/Label01"));
		// The left panel fills the player's rank, 3, into info00's {0}.
		Assert.Equal(Message("Panel_Ranking", "Label", "info00").Replace("{0}", "3"), LabelText(play, "BG_Left/Ranking/Label"));
		// info01 names the friend one place above the player and puts that friend's score, 41,000,
		// into {0}.
		Assert.Equal(Message("Panel_Ranking", "Label", "info01").Replace("<name>", "Ken").Replace("{0}", "41,000"), LabelText(play, "RankingInfo/Label"));
	}

	[Fact]
	public void ThePlayerSignedOutLogsInFromTheRankingAndSeesItDrawn()
	{
		using (Play play = Play.Returning(UUID))
		{
			Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
			EnterHome(play);
			CloseEntryChain(play);
			OpenView(play, "tap FreeRunMode/Button", "homeFreeRun");
			OpenView(play, "tap ButtonFreeRun/ButtonRanking", "ranking");
			// Signed out, the ranking has no rows until the link is made from its own Facebook
			// entry.
			Assert.Null(play.Session.Find("Grid/List000"));
			play.Do("tap FaceBookEntry/Button_FB/rule");
			TapOn(play, "popup", "ButtonDouble/btn_YES");
			TapOn(play, "popup_check_override", "ButtonDouble/btn_YES");
			TapOn(play, "popup_SendFBEnd", "ButtonOne/btn_YES");
			// The wait ends only when the fourth row exists, so the redraw after linking is
			// complete before AssertRanking runs.
			Assert.True(play.WaitFor(() => ViewIsOpen("ranking") && play.Session.Find("Grid/List003") != null), play.Show());
			Assert.True(appUserParam.current.IsFacebookLinked());
			AssertRanking(play);
		}
	}

	[Fact]
	public void ThePlayerSignedOutConnectsFromTheInboxAndSeesIt()
	{
		using (Play play = Play.Returning(UUID))
		{
			Assert.True(play.WaitFor(() => ViewIsOpen("title")), play.Show());
			EnterHome(play);
			CloseEntryChain(play);
			// Signed out, the inbox button opens a popup asking to connect instead of the inbox.
			OpenView(play, "tap Panel_HomeUI/Button_inbox", "popup");
			play.Do("tap window/btn_FB");
			TapOn(play, "popup", "ButtonDouble/btn_YES");
			// This link ends on popup2 rather than the title's notices, and exactly one
			// player/facebook request is expected from it.
			TapOn(play, "popup2", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => ViewIsOpen("receiveStamina")), play.Show());
			Assert.True(appUserParam.current.IsFacebookLinked());
			Assert.Single(Bodies(play, "player/facebook"));
			Assert.Equal(Message("Panel_Inbox", "Label", "info03").Replace("<name>", "Ken"), LabelText(play, "Grid/Item_Dummy01(Clone)/Labe"));
		}
	}

	// ---- the rules they rest on ----

	[Fact]
	public void OnlyFriendsNotYetSentToTodayAreOffered()
	{
		// Marking the KEN id as already sent to today removes that friend from the offer.
		string sentToKen = Answer("player/get", get => get["stamina_send_list"] = new JsonArray(KEN));
		using (Play play = Linked(("player/get", sentToKen)))
		{
			EnterHome(play);
			// The chain stops at the send list, so the send list is the last view met.
			Assert.Equal("SendFriendList", CloseEntryChain(play, true).Last());
			Assert.Equal(new[] { "Mika", "Yui" }, FriendRows(play));
		}
	}

	[Fact]
	public void WithSendingDoneForTheDayTheEntryChainOffersNoSending()
	{
		// A send status of 0 makes the chain pass by the send list, so CloseEntryChain runs
		// straight through to Home.
		string sendDone = Answer("player/get", get => get["stamina_send_status"] = 0);
		using (Play play = Linked(("player/get", sendDone)))
		{
			EnterHome(play);
			Assert.DoesNotContain("SendFriendList", CloseEntryChain(play));
		}
	}

	[Fact]
	public void FriendListsPutWhoWaitedLongestFirst()
	{
		// Played: Yui longest ago, then Ken, then Mika; asked: Mika on 06-01, Yui on 05-20, Ken never.
		string played = Answer("friend/list", list =>
		{
			list["friend_list"][MIKA]["play_date"] = "2025-06-03 08:00:00";
			list["friend_list"][YUI]["play_date"] = "2025-05-01 08:00:00";
		});
		// Only MIKA and YUI have asking dates; KEN, with none, sorts ahead of both on the asking
		// list.
		string asked = "{\"begging_list_info\":[{\"facebook_id\":\"" + MIKA + "\",\"exchange_date\":\"2025-06-01 10:00:00\"},{\"facebook_id\":\"" + YUI + "\",\"exchange_date\":\"2025-05-20 10:00:00\"}]}";
		// Stamina at zero is needed for the add menu used in the second half.
		string noStamina = Answer("player/get", get => get["stamina_info"]["stamina"] = 0);
		using (Play play = Linked(("friend/list", played), ("stamina/begginglistinfo", asked), ("player/get", noStamina)))
		{
			EnterHome(play);
			CloseEntryChain(play, true);
			// Sending order goes by play date, oldest first: YUI, then KEN, then MIKA.
			Assert.Equal(new[] { "Yui", "Ken", "Mika" }, FriendRows(play));
			CloseEntryChain(play);

			OpenView(play, "tap StaminaWindow/Button_Add", "addStamina");
			play.Do("tap ButtonTriple/btn_ONEDARI");
			Assert.True(play.WaitFor(() => ViewIsOpen("SendFriendList")), play.Show());
			// Asking order puts the never-asked friend first, then the oldest date: KEN, then YUI,
			// then MIKA.
			Assert.Equal(new[] { "Ken", "Yui", "Mika" }, FriendRows(play));
		}
	}

	[Fact]
	public void AnAccountTakenOverElsewhereIsSignedOutAtTheInbox()
	{
		using (Play play = LinkedAtHome())
		{
			// Another device links the same Facebook account: facebookcheck answers USER_DOUBLE.
			using (HttpClient client = new HttpClient())
			{
				// The request goes straight to the test server's API with another X-Uuid, claiming
				// the Facebook id the game is signed in with.
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, play.Session.Server.ApiUrl + "/api/player/facebook");
				request.Headers.Add("X-Uuid", "another-device");
				request.Content = new StringContent("{\"facebook_id\":\"" + FB.UserId + "\"}", Encoding.UTF8, "application/json");
				client.Send(request).EnsureSuccessStatusCode();
			}
			play.Do("tap Panel_HomeUI/Button_inbox");
			// The next inbox visit finds the account taken and shows popup2 with the data-transit
			// message.
			Assert.True(play.WaitFor(() => ViewIsOpen("popup2")), play.Show());
			Assert.Equal(appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "Panel_DataTransit", "facebook", "info03"), LabelText(play, "window/Label/LabelINFO"));
			// By then both the SDK session and the player's link are cleared.
			Assert.False(FB.IsLoggedIn);
			Assert.False(appUserParam.current.IsFacebookLinked());
			TapOn(play, "popup2", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => ViewIsOpen("homeMain")), play.Show());
		}
	}
}
