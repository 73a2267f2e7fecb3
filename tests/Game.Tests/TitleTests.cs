// The Title scene (TitleManager): the boot chain to the first screen.
public class TitleTests
{
	// Looser than Helpers.ViewIsOpen: opened is enough, the main state is not awaited.
	private static bool ViewIsOpen(string id)
	{
		// Before any manager exists, or while no layer is open, this returns false instead of
		// throwing.
		sysViewLayer layer = ManagerBase.current != null ? ManagerBase.current.viewController.GetCurrentLayer() : null;
		return layer != null && layer.GetId() == id && layer.isOpened;
	}

	[Fact]
	public void BootReachesLanguageSelectOnFirstRunAndTitleWithPublicIdOnceAUuidIsSaved()
	{
		// A Play with no save is a first run.
		using (Play play = new Play())
		{
			// A fixed wait, after which the view is checked once rather than polled.
			play.Do("wait 3");
			Assert.True(ViewIsOpen("language"), play.Show());
			// The list is made from the downloaded messages; English is preselected.
			string english = LabelText(play, "Grid/en/Label");
			// A label that reads the text null counts as missing too.
			Assert.False(string.IsNullOrEmpty(english) || english == "null", play.Show());
			Assert.False(string.IsNullOrEmpty(LabelText(play, "Grid/ja/Label")), play.Show());
			Assert.Equal(english, LabelText(play, "SelectWindow/BG/Label"));
		}

		string save = Play.SaveWith("0f3c2a9e-5b1d-4c7e-9a42-7d1e8b6c3f10");
		using (Play play = new Play(save))
		{
			play.Do("wait 3");
			Assert.True(ViewIsOpen("title"), play.Show());
			// The expected ID is read from the test server's player/get file, so the test follows
			// that file.
			string getAnswer = File.ReadAllText(Path.Combine(Session.FindRoot(), "stubs", "GameServer", "api", "player", "get.json"));
			long publicId = JsonDocument.Parse(getAnswer).RootElement.GetProperty("public_id").GetInt64();
			Assert.Equal("ID:" + publicId, LabelText(play, "Anchor_TopLeft/ID/ID"));
			Assert.NotNull(play.Session.Find("Anchor_Center/start"));
		}
	}

	[Fact]
	public void BackKeyLeavesTheFirstRunFreemiumNoticeOpen()
	{
		using (Play play = new Play())
		{
			play.Do("wait 3");
			play.Do("tap Grid/en");
			play.Do("tap ButtonOK");
			play.Do("wait 3");
			Assert.True(ViewIsOpen("freemium"), play.Show());
			// After the back key and a second's wait, the notice must still be the open view.
			play.Do("key Escape");
			play.Do("wait 1");
			Assert.True(ViewIsOpen("freemium"), play.Show());
		}
	}

	[Fact]
	public void ATitleLoadLeavesThePaymentBytesAsTheyWere()
	{
		// A copy is taken first because the array itself is compared after the load, so any write
		// into it shows.
		byte[] before = (byte[])Consts.PAYMENT_BYTES.Clone();
		using (Play play = new Play())
		{
			play.Do("wait 1");
		}
		Assert.Equal(before, Consts.PAYMENT_BYTES);
	}
}
