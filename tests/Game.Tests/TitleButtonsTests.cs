// The title screen's buttons (appTitleMainView): copy ID, Facebook link / unlink, data handoff.
// The Facebook SDK stand-in keeps its session for the whole test run, so each test starts and
// ends signed out unless it says otherwise.
public class TitleButtonsTests : IDisposable
{
	/// <summary>
	/// The saved UUID that Returning starts from. ServerFacebookStatus sends the same value in its
	/// X-Uuid header, so the status it reads is for the player these tests drive.
	/// </summary>
	private const string UUID = "0f3c2a9e-5b1d-4c7e-9a42-7d1e8b6c3f10";

	/// <summary>
	/// xUnit builds a new instance for every test method, so this constructor runs before each test
	/// and Dispose after it, with FB.Logout at both ends.
	/// </summary>
	public TitleButtonsTests()
	{
		FB.Logout();
	}

	/// <summary>
	/// Runs after the test even when an assertion has thrown, so the next test still starts from
	/// FB.Logout.
	/// </summary>
	public void Dispose()
	{
		FB.Logout();
	}

	/// <summary>A returning player (saved UUID) on the title screen.</summary>
	private static Play Returning()
	{
		Play play = Play.Returning(UUID);
		// Returns only once the title layer is ready, so callers can tap title buttons straight
		// away.
		Ready(play, "title");
		return play;
	}

	/// <summary>A first start taken through language, freemium and rule to the title screen.</summary>
	private static Play FirstStart()
	{
		// Has no saved UUID, so the game runs its first-start screens. Each Ready waits for the
		// next screen before its button is tapped; a tap sent while the screen is still opening
		// would have nothing to land on.
		Play play = new Play();
		Ready(play, "language");
		play.Do("tap Grid/en");
		play.Do("tap Anchor_Center/ButtonOK");
		Ready(play, "freemium");
		play.Do("tap Window/BG/Button/Ok");
		Ready(play, "rule");
		play.Do("tap Rule/window/Button_ok/ok");
		Ready(play, "title");
		return play;
	}

	/// <summary>Waits for the popup layer ID on top, checks its message and taps one of its buttons.</summary>
	private static void Answer(Play play, string layer, string set, string field, string button)
	{
		string text = Message(set, field);
		// All three conditions must hold together: the layer id on top, that layer fully opened,
		// and the info label equal to the localized text. On a timeout the failure prints the
		// expected text above the play.Show() dump.
		Assert.True(play.WaitFor(() => Top() == layer && ManagerBase.current.viewController.GetCurrentLayer().isOpened && LabelText(play, "Anchor_Center/window/Label/LabelINFO") == text), text + "\n" + play.Show());
		// Popups closed just before are gone after their close time.
		play.Do("wait 0.2");
		// For example, "ButtonDouble/btn_YES" accepts a two-button popup and "ButtonOne/btn_YES"
		// closes a one-button notice.
		play.Do("tap " + button);
	}

	private static string Message(string set, string field)
	{
		// Reads the COMMON category under "Panel_DataTransit". For example, Message("facebook",
		// "info00") is the text the Facebook login question must show before Answer taps it.
		return appLocalMessageParam.GetString(appLocalMessageParam.Category.COMMON, "Panel_DataTransit", set, field);
	}

	/// <summary>facebook_status the server answers this player for the signed-in Facebook id.</summary>
	private static int ServerFacebookStatus(Play play, string facebookId)
	{
		// Asks the server directly instead of going through the game, so the link is checked on
		// the server side. The tests read a value of 1 as linked.
		using (HttpClient client = new HttpClient())
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, play.Session.Server.ApiUrl + "/api/player/facebookcheck");
			request.Headers.Add("X-Uuid", UUID);
			request.Content = new StringContent("{\"facebook_id\":\"" + facebookId + "\"}", Encoding.UTF8, "application/json");
			// Send and .Result block until the answer arrives. GetProperty throws if the answer
			// has no facebook_status field.
			string text = client.Send(request).Content.ReadAsStringAsync().Result;
			return JsonDocument.Parse(text).RootElement.GetProperty("facebook_status").GetInt32();
		}
	}

	/// <summary>Links the returning player through the title's Facebook button and the override popup.</summary>
	private static void Link(Play play)
	{
		// The popups run in a fixed order: the login question, the override question, then the
		// closing notice. Answer fails if any other popup comes out on top first.
		play.Do("tap Facebook/ButtonFaceBook_IN");
		Answer(play, "popup", "facebook", "info00", "ButtonDouble/btn_YES");
		// The stand-in's new Facebook id is linked elsewhere as far as the server's file says.
		Answer(play, "popup_check_override", "DataTransitConfirmation", "info04", "ButtonDouble/btn_YES");
		Answer(play, "popup_SendFBEnd", "facebook", "info01", "ButtonOne/btn_YES");
		// The flow counts as finished only when the title is back on top.
		Assert.True(play.WaitFor(() => Top() == "title"), play.Show());
	}

	[Fact]
	public void CopyPutsThePublicIdShownOnTheTitleOnTheClipboard()
	{
		using (Play play = Returning())
		{
			play.Do("tap Anchor_BottomRight/button_copy");
			// The clipboard must hold exactly PublicId, and the top-left label must show that same
			// value after "ID:". The NotEqual check keeps a "0" id from passing.
			Assert.Equal(appUserParam.current.PublicId, Clipper.Text);
			Assert.Equal("ID:" + Clipper.Text, LabelText(play, "Anchor_TopLeft/ID/ID"));
			Assert.NotEqual("0", Clipper.Text);
		}
	}

	[Fact]
	public void FacebookLinksThroughTheOverridePopupAndUnlinks()
	{
		using (Play play = Returning())
		{
			Link(play);
			Assert.True(FB.IsLoggedIn);
			Assert.True(appUserParam.current.IsFacebookLinked());
			// Captured while signed in so the same id can be checked on the server after the
			// unlink.
			string facebookId = FB.UserId;
			Assert.Equal(1, ServerFacebookStatus(play, facebookId));
			// The title swaps the IN button for the OUT button once linked; tapping before it
			// appears would fail.
			Assert.True(play.WaitFor(() => play.Session.Find("Facebook/ButtonFaceBook_OUT") != null), play.Show());

			play.Do("tap Facebook/ButtonFaceBook_OUT");
			Answer(play, "popup", "facebook", "info02", "ButtonDouble/btn_YES");
			Answer(play, "popup2", "facebook", "info03", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => Top() == "title"), play.Show());
			Assert.False(FB.IsLoggedIn);
			Assert.False(appUserParam.current.IsFacebookLinked());
			// Only requires that the status is no longer 1, without fixing which value the server
			// gives after an unlink.
			Assert.NotEqual(1, ServerFacebookStatus(play, facebookId));
		}
	}

	[Fact]
	public void DataHandoffTransfersTheLinkedPlayerToThisDevice()
	{
		using (Play play = FirstStart())
		{
			// A first start has no saved UUID yet. The value GetUUID gives here is kept so it can
			// be compared after the handoff.
			Assert.False(OP13PlayerPrefs.Instance.HasUUID());
			string deviceUuid = OP13PlayerPrefs.Instance.GetUUID();
			// The handoff goes through four popups in this order: the transfer question, the
			// Facebook login question, the transfer offer, and the closing notice.
			play.Do("tap Anchor_Center/convert");
			Answer(play, "popup", "DataTransitConfirmation", "info00", "ButtonDouble/btn_YES");
			Answer(play, "handoffConf", "facebook", "info00", "ButtonDouble/btn_YES");
			Answer(play, "popup2", "DataTransitConfirmation", "info01", "ButtonDouble/btn_YES");
			Answer(play, "popup2", "DataTransitConfirmation", "info03", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => Top() == "title"), play.Show());

			Assert.Equal(deviceUuid, OP13PlayerPrefs.Instance.GetUUID());
			// The device keeps its own UUID after the transfer, and that UUID is also written to
			// playerprefs.json in the save folder.
			Assert.Contains(deviceUuid, File.ReadAllText(Path.Combine(play.SaveDir, "playerprefs.json")));
			string getAnswer = File.ReadAllText(Path.Combine(Session.FindRoot(), "stubs", "GameServer", "api", "player", "get.json"));
			// The player now in memory must have the public_id from the stub get.json. It is read
			// as Int64 and turned into a string to match PublicId.
			Assert.Equal(JsonDocument.Parse(getAnswer).RootElement.GetProperty("public_id").GetInt64().ToString(), appUserParam.current.PublicId);
		}
	}

	[Fact]
	public void DecliningTheOverridePopupLogsOutWithoutLinking()
	{
		using (Play play = Returning())
		{
			play.Do("tap Facebook/ButtonFaceBook_IN");
			Answer(play, "popup", "facebook", "info00", "ButtonDouble/btn_YES");
			Assert.True(play.WaitFor(() => Top() == "popup_check_override"), play.Show());
			string facebookId = FB.UserId;
			// Refusing the override must lead to the logout notice, not the end-of-link popup that
			// Link expects.
			Answer(play, "popup_check_override", "DataTransitConfirmation", "info04", "ButtonDouble/btn_NO");
			Answer(play, "popup_FbLogoutNotice", "facebook", "info03", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => Top() == "title"), play.Show());
			Assert.False(FB.IsLoggedIn);
			Assert.False(appUserParam.current.IsFacebookLinked());
			Assert.NotEqual(1, ServerFacebookStatus(play, facebookId));
		}
	}

	[Fact]
	public void AServerErrorOnTheLinkCheckEndsTheLoginViewUnlinked()
	{
		using (Play play = Returning())
		{
			string api = appNetwork.UrlApi;
			// Adding "/down" to the API URL makes the link check fail, which raises the error
			// dialog with check/ButtonOK.
			appNetwork.ChangeServerUrlApi(api + "/down");
			play.Do("tap Facebook/ButtonFaceBook_IN");
			Answer(play, "popup", "facebook", "info00", "ButtonDouble/btn_YES");
			Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null), play.Show());
			// The URL is put back before OK is tapped, so every call after the dialog reaches the
			// server again.
			appNetwork.ChangeServerUrlApi(api);
			play.Do("tap check/ButtonOK");
			Assert.True(play.WaitFor(() => Top() == "title"), play.Show());
			Assert.False(appUserParam.current.IsFacebookLinked());
		}
	}

	[Fact]
	public void AServerErrorOnUnlinkKeepsTheLinkAndTheSession()
	{
		using (Play play = Returning())
		{
			Link(play);
			string api = appNetwork.UrlApi;
			// Only the unlink request is broken; the link made by Link above already succeeded.
			appNetwork.ChangeServerUrlApi(api + "/down");
			Assert.True(play.WaitFor(() => play.Session.Find("Facebook/ButtonFaceBook_OUT") != null), play.Show());
			play.Do("tap Facebook/ButtonFaceBook_OUT");
			Answer(play, "popup", "facebook", "info02", "ButtonDouble/btn_YES");
			Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null), play.Show());
			appNetwork.ChangeServerUrlApi(api);
			play.Do("tap check/ButtonOK");
			// A fixed one-second wait, then a single check that the title is still on top, signed
			// in and linked.
			play.Do("wait 1");
			Assert.Equal("title", Top());
			Assert.True(FB.IsLoggedIn);
			Assert.True(appUserParam.current.IsFacebookLinked());
			Assert.Equal(1, ServerFacebookStatus(play, FB.UserId));
		}
	}

	[Fact]
	public void AFacebookSessionOpenBeforeTheStartCarriesTheHandoff()
	{
		// The device's SDK already holds a session when the game starts.
		FB.Login("publish_actions,user_friends", null);
		using (Play play = FirstStart())
		{
			play.Do("tap Anchor_Center/convert");
			Answer(play, "popup", "DataTransitConfirmation", "info00", "ButtonDouble/btn_YES");
			// Already signed in: the login question is skipped and the server check offers the transfer.
			Answer(play, "popup2", "DataTransitConfirmation", "info01", "ButtonDouble/btn_NO");
			// Refusing the offer ends at a notice. Afterwards the session is closed and no UUID
			// has been saved.
			Answer(play, "popup2", "facebook", "info03", "ButtonOne/btn_YES");
			Assert.True(play.WaitFor(() => Top() == "title"), play.Show());
			Assert.False(FB.IsLoggedIn);
			Assert.False(OP13PlayerPrefs.Instance.HasUUID());
		}
	}
}
