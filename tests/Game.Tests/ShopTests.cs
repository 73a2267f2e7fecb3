// The shop (appShopMainView and the views it opens): trading stars for an item and buying
// with money through the billing stand-in, which answers unpaid.
public class ShopTests
{
	/// <summary>
	/// Each test plays a returning player whose save is built by Play.SaveWith from this UUID,
	/// unless a save string is passed in.
	/// </summary>
	private const string UUID = "5c1e0b7a-2f4d-4e8a-9b63-0a7d2e9f4c18";

	/// <summary>A returning player (saved UUID) in the shop, opened with Home's SHOP button.</summary>
	private static Play Shop(string save = null, Action<GameServer.Server> answers = null)
	{
		// When a save is passed in, a later Play can start again from the same saved state;
		// otherwise a new save is built from UUID.
		Play play = new Play(save ?? Play.SaveWith(UUID));
		if (answers != null)
		{
			// The answers are set on the session's server before the title is reached, so every
			// later request in the session already gets them.
			answers(play.Session.Server);
		}
		// The title must be ready before START is tapped, or the tap may land before the button
		// takes input.
		Ready(play, "title");
		play.Do("tap Anchor_Center/start");
		// A fresh save asks to download first; Home then shows its entry notices (news, rewards,
		// presents, missions), each closed as a person would, until Home's menu takes input.
		string[] closers = { "downloadconf/ButtonYes", "BG/Button/Ok", "Button/Close" };
		// home is true only when the Home scene is loaded, homeMain is the top view and that view
		// is in its main state; any entry notice on top makes it false.
		Func<bool> home = () => Application.loadedLevelName == "Home" && Top() == "homeMain" && ManagerBase.current.viewController.GetCurrentLayer().GetView("homeMain").isMainState;
		// At most 30 rounds, each closing one notice or just waiting; if Home still takes no input
		// after that, the assert below fails with the screen dump.
		for (int i = 0; i < 30 && !home(); i++)
		{
			// Waits up to 20 seconds for Home or for any closer to appear; the result is not
			// checked, since the next lines handle both cases and the final assert catches a
			// timeout.
			play.WaitFor(() => home() || closers.Any(c => play.Session.Find(c) != null), 20f);
			// Closers are tried in array order, so when several are on screen the download
			// confirmation is tapped first.
			string closer = closers.FirstOrDefault(c => play.Session.Find(c) != null);
			if (closer != null)
			{
				play.Do("tap " + closer);
			}
			// The short pause lets the tapped notice finish closing before home() is checked
			// again.
			play.Do("wait 0.2");
		}
		Assert.True(home(), play.Show());
		// Callers wait for shopMain themselves after this tap.
		play.Do("tap Shop/Button");
		return play;
	}

	/// <summary>
	/// Fails with the path and a screen dump when the object is missing, rather than with a null
	/// reference; the object found must carry a UILabel.
	/// </summary>
	private static string Label(Play play, string path)
	{
		GameObject go = play.Session.Find(path);
		Assert.True(go != null, path + "\n" + play.Show());
		return go.GetComponent<UILabel>().text;
	}

	private static string ShopText(string sub, string field)
	{
		return Message("Panel_Shop", sub, field);
	}

	[Fact]
	public void TradingStarsGivesTheItemAndTheStarsTheServerAnswers()
	{
		// Expected values come from the test server's own answer files, so the test follows those
		// files rather than fixed numbers.
		JsonObject answer = ServerFile("shop/starpurchase");
		// The price of star product "1" in shop/list; its row shows the tender text followed
		// directly by this number.
		string price = ServerFile("shop/list")["star_shop_list"]["1"]["need_star"].ToString();
		using (Play play = Shop())
		{
			Ready(play, "shopMain");
			// The half-second wait lets the tab's Item001(Clone) rows build before they are read.
			play.Do("tap ButtonTab/Button003");
			play.Do("wait 0.5");
			Assert.Equal(ShopText("Star", "tender") + price, Label(play, "Item001(Clone)/BG/Price"));
			// Before the trade, the row shows the count of Item_100 the client already holds.
			Assert.Equal(appUserParam.current.GetItemNum("Item_100").ToString(), Label(play, "Item001(Clone)/BG/have/have/now"));

			play.Do("tap Item001(Clone)/BG/ButtonDetail");
			Ready(play, "ItemDetail");
			play.Do("tap Button/ButtonBuy");
			Ready(play, "shopStarItemConf");
			// The confirmation shows the stars held before the trade, after the "have" text and
			// one space.
			Assert.Equal(ShopText("Star", "have") + " " + appUserParam.current.Star, Label(play, "text_Confirmation/Label_StarNum2"));
			play.Do("tap ButtonDouble/btn_Buy");
			Ready(play, "shopFinish");
			Assert.Equal(ShopText("Star", "finish").Replace("<name>", appItemParam.GetItemData("Item_100").GetName()), Label(play, "window/Label/LabelINFO"));
			// Exactly one starpurchase request, for sale id 1, has been sent by the time the
			// finish view shows.
			Assert.Equal(new[] { "shop/starpurchase {\"star_sale_id\":1}" }, Asked(play, "shop/starpurchase"));

			play.Do("tap ButtonOne/btn_YES");
			Ready(play, "shopMain");
			// Both the star count and the row's item count are taken from the shop/starpurchase
			// answer.
			Assert.Equal((int)answer["star"], appUserParam.current.Star);
			string have = answer["item_list"]["Item_100"]["num"].ToString();
			Assert.Equal(have, Label(play, "Item001(Clone)/BG/have/have/now"));
		}
	}

	/// <summary>
	/// Buy#2 taps the second product's buy button; Buy taps the first product once player/get says
	/// Item_100 is already at HAVE_MAX_ITEM.
	/// </summary>
	[Theory]
	[InlineData("Buy#2", "canNotBuy")]
	[InlineData("Buy", "max")]
	public void StarTradeIsRefusedWhenStarsAreShortOrTheItemIsAtItsMaximum(string buy, string message)
	{
		// The second product, the Success booster, costs 50 of the player's 30 stars.
		JsonObject player = ServerFile("player/get");
		// Only the maximum case changes the player answer; the shortage case uses the file's star
		// count against the second product's price.
		if (buy == "Buy")
		{
			player["item_list"]["Item_100"]["num"] = appUserParam.HAVE_MAX_ITEM;
		}
		using (Play play = Shop(null, server => server.SetAnswer("player/get", player.ToJsonString())))
		{
			Ready(play, "shopMain");
			play.Do("tap ButtonTab/Button003");
			play.Do("wait 0.5");
			play.Do("tap Item001(Clone)/BG/" + buy);
			Ready(play, "shopStarItemConf");
			// Both refusals open the same shopStarItemConf view and differ only in the shortage
			// label's text.
			Assert.Equal(ShopText("Star", message), Label(play, "text_Shortage/Label"));
			// No buy button is offered, so close is the only way out.
			Assert.Null(play.Session.Find("ButtonDouble/btn_Buy"));
			play.Do("tap ButtonOne/btn_close");
			Ready(play, "shopMain");
			// A refused trade never sends a starpurchase request.
			Assert.Empty(Asked(play, "shop/starpurchase"));
		}
	}

	[Fact]
	public void BuyingWithMoneyEndsUnpaidAndGrantsNothing()
	{
		using (Play play = Shop())
		{
			Ready(play, "shopMain");
			// Stars and the Item_161 count are noted first, so the end can show that neither
			// changed.
			int star = appUserParam.current.Star;
			int have = appUserParam.current.GetItemNum("Item_161");
			play.Do("tap ButtonTab/Button002");
			play.Do("wait 0.5");
			play.Do("tap Item001(Clone)/BG/Buy");
			// The waiting text is checked while shopPurchase is on top, before the flow moves on
			// to shopFinish.
			Assert.True(play.WaitFor(() => Top() == "shopPurchase" && play.Session.Find("window/Label/LabelINFO") != null), play.Show());
			Assert.Equal(ShopText("Label", "wait"), Label(play, "window/Label/LabelINFO"));
			Ready(play, "shopFinish");
			// The cancel message is a format string filled with another Panel_Shop label.
			Assert.Equal(string.Format(ShopText("Label", "cancel"), ShopText("Label", "googlePlay")), Label(play, "window/Label/LabelINFO"));
			// Only the product check is sent; with the billing answering unpaid there is no
			// receipt, so verify is never asked and nothing is left unsettled.
			Assert.Equal(new[] { "shop/androidcheck {\"platform_product_id\":\"item_stamina_3\"}" }, Asked(play, "shop/androidcheck"));
			Assert.Empty(Asked(play, "shop/androidverify"));
			Assert.False(OP13PlayerPrefs.Instance.HasUnsettledItem);

			play.Do("tap ButtonOne/btn_YES");
			Ready(play, "shopMain");
			Assert.Equal(have, appUserParam.current.GetItemNum("Item_161"));
			Assert.Equal(star, appUserParam.current.Star);
		}
	}

	[Fact]
	public void APaidReceiptLeftUnsettledIsSentAgainAtTheNextTitle()
	{
		// The save string is kept so the second Play starts from the state the first one left
		// behind.
		string save = Play.SaveWith(UUID);
		string sent;
		// Makes the billing answer paid for this part only; the finally block resets it so other
		// tests see unpaid again even when an assert throws.
		NativePlugin.TestAnswersPaid = true;
		try
		{
			// The verification fails with an error that keeps the receipt.
			using (Play play = Shop(save, server => server.SetAnswer("shop/androidverify", "{\"status_code\":500,\"reason_phrase\":\"Internal Server Error\"}")))
			{
				Ready(play, "shopMain");
				play.Do("tap ButtonTab/Button002");
				play.Do("wait 0.5");
				play.Do("tap Item001(Clone)/BG/Buy");
				// The verify error shows as a check dialog that must be confirmed before the
				// finish view opens.
				Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null), play.Show());
				play.Do("tap check/ButtonOK");
				Ready(play, "shopFinish");
				// Even with a paid billing answer, the finish text is the same cancel message an
				// unpaid purchase shows.
				Assert.Equal(string.Format(ShopText("Label", "cancel"), ShopText("Label", "googlePlay")), Label(play, "window/Label/LabelINFO"));
				// The exact request is kept to compare with the one sent again at the next title.
				sent = Asked(play, "shop/androidverify").Single();
				Assert.True(OP13PlayerPrefs.Instance.HasUnsettledItem);
			}
		}
		finally
		{
			NativePlugin.TestAnswersPaid = false;
		}

		// The stand-in server refuses the receipt (471): the title drops it and goes on.
		using (Play play = new Play(save))
		{
			// The refusal shows a check dialog at boot, before the title view is ready.
			Assert.True(play.WaitFor(() => play.Session.Find("check/ButtonOK") != null), play.Show());
			play.Do("tap check/ButtonOK");
			Ready(play, "title");
			// The request sent again equals the first one, and it is the only verify sent in this
			// session.
			Assert.Equal(new[] { sent }, Asked(play, "shop/androidverify"));
			Assert.False(OP13PlayerPrefs.Instance.HasUnsettledItem);
		}
	}

	[Fact]
	public void APaidPassThatTheServerVerifiesGrantsItsItems()
	{
		// A single product ticket_000 whose item list holds ticket_000 and 3 of Item_161; the star
		// shop is empty.
		string list = "{\"shop_flag\":1,\"first_billing_flag\":1,\"sale_time_limit\":0,\"shop_list\":{\"1\":{\"product_id\":\"ticket_000\",\"sale_flag\":0,\"time_limit\":0,"
			+ "\"item_list\":[{\"type\":2,\"item_id\":\"ticket_000\",\"num\":1,\"gain_num\":0},{\"type\":0,\"item_id\":\"Item_161\",\"num\":3,\"gain_num\":0}]}},"
			+ "\"ticket_list\":{\"ticket_000\":{\"valid_days\":30,\"login_list\":{}}},\"star_shop_list\":{}}";
		// The verify answer sets Item_161 to 6 and a valid date 30 days from now, written as
		// yyyy-MM-dd HH:mm:ss.
		string verify = "{\"item_list\":{\"Item_161\":{\"num\":6}},\"recipes_list\":{},"
			+ "\"ticket_list\":{\"ticket_000\":{\"valid_date\":\"" + DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss") + "\",\"login_dates\":0}}}";
		// A player who holds no pass yet.
		JsonObject player = ServerFile("player/get");
		// An empty ticket list means the player holds no pass, so the product can be bought.
		player["ticket_list"] = new JsonObject();
		NativePlugin.TestAnswersPaid = true;
		try
		{
			using (Play play = Shop(null, server =>
			{
				server.SetAnswer("player/get", player.ToJsonString());
				server.SetAnswer("shop/list", list);
				server.SetAnswer("shop/androidverify", verify);
			}))
			{
				Ready(play, "shopMain");
				// No tab is tapped; the product is in the list shown when the shop opens.
				play.Do("tap Item001(Clone)/BG/ButtonDetail");
				Ready(play, "ItemDetail");
				play.Do("tap Button/ButtonBuy");
				Ready(play, "shopFinish");
				// <name> is replaced with an empty string, so this finish text carries no item
				// name.
				Assert.Equal(ShopText("Label", "finish").Replace("<name>", ""), Label(play, "window/Label/LabelINFO"));
				Assert.Single(Asked(play, "shop/androidverify"));
				Assert.False(OP13PlayerPrefs.Instance.HasUnsettledItem);

				play.Do("tap ButtonOne/btn_YES");
				// Closing the finish view opens the gain view listing the bundle's items.
				Ready(play, "shopGainSetItem");
				Assert.Equal(ShopText("Gain", "title00"), Label(play, "Title/LabelTitle"));
				Assert.Equal(appItemParam.GetItemData("Item_161").GetName(), Label(play, "Grid/Item(Item_161)/BG/Text"));
				// The gain view shows the bundled 3, while the held count of 6 comes from the
				// verify answer.
				Assert.Equal("3", Label(play, "Grid/Item(Item_161)/BG/num/num"));
				Assert.Equal(6, appUserParam.current.GetItemNum("Item_161"));

				play.Do("tap BG/Button/Ok");
				Ready(play, "shopMain");
				// The row's held count reads 30, the same number as the list's valid_days.
				Assert.Equal("30", Label(play, "Item001(Clone)/BG/have/have/now"));
			}
		}
		finally
		{
			NativePlugin.TestAnswersPaid = false;
		}
	}

	[Fact]
	public void AClosedShopShowsItsNoticeAndLeaves()
	{
		// Only shop_flag 0 is sent, which closes the shop.
		using (Play play = Shop(null, server => server.SetAnswer("shop/list", "{\"shop_flag\":0}")))
		{
			Ready(play, "shopClosed");
			Assert.Equal(appLocalMessageParam.GetErrorDesc("error011"), Label(play, "window/Label/LabelINFO"));
			// No tab bar is built for a closed shop.
			Assert.Null(play.Session.Find("Panel_Shop(Clone)/Anchor_TopCenter/Window/ButtonTab"));
			// The notice closes the shop with it: back on Home.
			play.Do("tap ButtonOne/btn_YES");
			Ready(play, "homeMain");
			// shopMain is gone from the view stack, not just hidden below Home.
			Assert.DoesNotContain("shopMain", Session.ViewStack());
		}
	}
}
