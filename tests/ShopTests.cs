/*
 * Checks the shop and coins against a local GameServer and the store component found at
 * AppCore/OpenIAB. It covers store prices, failed, restored, valid and invalid purchases, a coin
 * payment for a song, winback offers, coin regeneration, the introductory-price popup and a few UI
 * cells. Start builds the server, starts the app and waits for hello. InitStore then waits until
 * CheckIAPInit's promise settles, and the store prices are read only after that. Tests match the
 * server's Log text to see which requests went out and which answers came back. The last test uses
 * neither the server nor the app.
 */
using System;
using System.Linq;
using OnePF;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using Xunit;

namespace Tests
{
	/// <summary>The shop, purchases and coins, as the app joins them, against the store and game server stand-ins.</summary>
	public class ShopTests : IDisposable
	{
		/// <summary>
		/// The monthly subscription's product id, which the validation log line below quotes.
		/// </summary>
		const string MonthSub = "com.valdemex.justdancenow.t4.30.d.sub";
		GameServer server;

		void Start(params string[] settings)
		{
			server = new GameServer(settings);
			App.Start();
			Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone, 30), "no hello");
		}

		public void Dispose()
		{
			App.Stop();
			if (server != null)
				server.Dispose();
		}

		static OpenIABManager Store
		{
			// Looked up by path on every access, so it finds the store of the app started for the
			// current test.
			get { return GameObject.Find("AppCore/OpenIAB").GetComponent<OpenIABManager>(); }
		}

		static void InitStore()
		{
			bool done = false;
			// The result passed to Then is ignored: done only shows that the promise settled, not
			// that initialisation succeeded.
			MasterNetManager.Instance.CheckIAPInit().Then(ok => done = true);
			Assert.True(App.RunUntil(() => done), "store not initialised");
		}

		static T View<T>(ControllerViewID id) where T : ControllerView
		{
			return UIManager.Instance.GetController<T>(id);
		}

		[Fact]
		public void OffersGetTheStoresPrices()
		{
			Start();
			InitStore();

			ShopManager.ShopItem day = ShopManager.Instance.Items.Single(i => i.type == ShopManager.Type.Cons1Day);
			// The text keeps the store's format: a comma decimal, a non-breaking space and the
			// euro sign. price is the number 1.99, compared to 3 decimal places.
			Assert.Equal("1,99\u00a0€", day.formatedPrice);
			Assert.Equal(1.99, day.price, 3);
			// A new player is offered the subscriptions' introductory price (0,99 € the first month).
			ShopManager.ShopItem year = ShopManager.Instance.Items.Single(i => i.type == ShopManager.Type.Sub1Year);
			Assert.True(IAPManager.Instance.IsIntroPriceEligible);
			Assert.Equal("0,99\u00a0€", year.formatedPrice);
			// 0,08 € matches 0,99 spread over 12 months (0,0825 rounds to 0,08), and it uses a
			// plain space, unlike the prices above.
			Assert.Equal("0,08 €", year.formatedMonthlyPrice);

			UIManager.Instance.ShowShopView(false);
			Assert.True(App.RunUntil(() => View<ShopView>(ControllerViewID.ShopView).IsShowed));
			string[] texts = View<ShopView>(ControllerViewID.ShopView).GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
			Assert.Contains("1,99\u00a0€", texts);
			// The shown shop holds four ShopItem cells.
			Assert.Equal(4, View<ShopView>(ControllerViewID.ShopView).GetComponentsInChildren<ShopItem>().Length);
		}

		[Fact]
		public void PurchaseTheStoreFailsLeavesThePlayerNotVIPAndClosesTheLoadingView()
		{
			Start();
			InitStore();
			UIManager.Instance.ShowShopView(false);
			Assert.True(App.RunUntil(() => View<ShopView>(ControllerViewID.ShopView).IsShowed));

			ShopItem card = View<ShopView>(ControllerViewID.ShopView).GetComponentsInChildren<ShopItem>().First();
			card.GetComponent<Button>().onClick.Invoke();
			// The loading view is already up right after the tap, before any frame has run.
			Assert.True(View<LoadingView>(ControllerViewID.LoadingView).IsShowed);

			// Both conditions must hold at once: the loading view is gone and the error popup is
			// shown. No googleValidatePurchase request follows a failed purchase.
			Assert.True(App.RunUntil(() => !View<LoadingView>(ControllerViewID.LoadingView).IsShowed && View<MetaPopup>(ControllerViewID.MetaPopup).IsShowed), "the loading view stays");
			Assert.False(AppCoreDatas.Instance.IsPlayerVIP);
			Assert.DoesNotContain(server.Log, l => l.Contains("<- googleValidatePurchase"));
		}

		[Fact]
		public void RestoreReportsNothingToRestore()
		{
			Start();
			InitStore();
			IAPManager.RestorePurchaseState? result = null;
			IAPManager.Instance.RestorePurchases(r => result = r);
			// After 4 s there is still no result; after 8 s the result is NothingToRestore, so the
			// answer comes between the two.
			EngineLoop.RunFrame(4f);
			Assert.Null(result);
			EngineLoop.RunFrame(4f);
			Assert.Equal(IAPManager.RestorePurchaseState.NothingToRestore, result);
		}

		[Fact]
		public void PurchaseValidFromTheServerMakesThePlayerVIP()
		{
			Start();
			InitStore();
			// A purchase paid outside the app (the test's own call to the store stand-in).
			Store.QueuePaidPurchase(MonthSub);
			// Processing the waiting purchase sends it to the server for validation.
			IAPManager.Instance.ProcessWaitingPendingPurchase();

			Assert.True(App.RunUntil(() => AppCoreDatas.Instance.IsPlayerVIP), "not VIP");
			Assert.True(AppCoreDatas.Instance.PayedForGame);
			// An expiry more than 29 days away fits a one-month subscription.
			Assert.True(AppCoreDatas.Instance.ExpirationDate > DateTime.Now.AddDays(29));
			Assert.True(server.WaitFor("-> purchaseValid"));
			// The store's local price, and the offer's own euro price.
			Assert.Contains(server.Log, l => l.Contains("validate " + MonthSub + " (unfinished): price_local 4.99 EUR, customer_price_euro 1.00"));
		}

		[Fact]
		public void PurchaseInvalidFromTheServerLeavesThePlayerNotVIP()
		{
			Start();
			string receipt = "{\"orderId\":\"GPA.1\",\"productId\":\"" + MonthSub + "\",\"purchaseState\":0,\"purchaseToken\":\"token-1\"}";
			IAPManager.PurchaseState state = null;
			// No store initialisation is needed, because the receipt goes straight through
			// WSManager. The token argument differs from the receipt's own token, and the answer
			// must be purchaseInvalid with success false.
			WSManager.Instance.SendValidatePurchaseGoogle(receipt, MonthSub, "com.valdemex.dance.JustDance", "token-2", "signature", "buy", "4.99", "EUR", "1.00")
				.Then(s => state = s);

			Assert.True(App.RunUntil(() => state != null), "no answer");
			Assert.False(state.success);
			Assert.False(AppCoreDatas.Instance.IsPlayerVIP);
			Assert.Contains(server.Log, l => l.Contains("-> purchaseInvalid"));
		}

		[Fact]
		public void CoinPaidSongLowersTheWalletToTheServersBalance()
		{
			Start();
			Assert.True(server.WaitFor("-> clientSyncCompleted"));
			ConnectionManager.Instance.SendCheckRoomController(long.Parse(server.Room));
			Assert.True(App.RunUntil(() => MasterNetManager.Instance._RoomJoined && AppCoreDatas.Instance.IsPaired), "not joined");
			// A positive Price shows that song prices arrived after the join.
			Assert.True(App.RunUntil(() => SongData.Instance.Price > 0), "no song price");

			int before = AppCoreDatas.Instance.Coins;
			Assert.Equal(SongData.SongType.PayCoins, SongData.Instance.GetSongType("paperwaltz"));
			ShopManager.ShopItem song = ShopManager.Instance.GetShopItemFromSongID("paperwaltz");
			// The shop item's id, as text, is what the pay-per-play purchase sends.
			ConnectionManager.Instance.VirtualPayPerPlayPurchase(song.id.ToString());

			Assert.True(App.RunUntil(() => AppCoreDatas.Instance.Coins != before), "wallet unchanged");
			// The wallet drops by the song's price cast to int: for example, 10 coins and a price
			// of 3 leave 7.
			Assert.Equal(before - (int)song.price, AppCoreDatas.Instance.Coins);
			Assert.True(server.WaitFor("<- updateCoinRegenStatus"));
			// The server launches the song it was paid for.
			Assert.True(server.WaitFor("-> songStart"));
		}

		[Fact]
		public void CancelledRenewalOffersTheWinbackItems()
		{
			Start("GAMESERVER_RENEWAL=CANCEL");
			InitStore();
			Assert.True(App.RunUntil(() => AppCoreDatas.Instance.WinbackOffer), "no winback offer");
			// Same checks that Items is the very list object WinbackItems holds, not just an equal
			// one.
			Assert.Same(ShopManager.Instance.WinbackItems, ShopManager.Instance.Items);
		}

		[Fact]
		public void RegenTickCountsDownAndAsksTheServerWhenDue()
		{
			Start();
			// 10 coins, under the cap of 20: the next tick is an hour away.
			Assert.Matches(@"^(59|60):\d\d$", RegenManager.Instance.GetRegenTickFormatted());

			// After SetCurrentTimeSpan(1500) the tick reads 0:02. Two seconds of frames then make
			// it due, and the app asks the server.
			RegenManager.Instance.SetCurrentTimeSpan(1500);
			Assert.Equal("0:02", RegenManager.Instance.GetRegenTickFormatted());
			EngineLoop.RunFrame(2f);
			Assert.True(server.WaitFor("<- updateCoinRegenStatus"));
			// A text longer than 4 characters, such as 59:58, means the countdown has started
			// over.
			Assert.True(App.RunUntil(() => RegenManager.Instance.GetRegenTickFormatted().Length > 4));

			// At the cap no coins regenerate, so no tick is shown.
			AppCoreDatas.Instance.Coins = AppCoreDatas.Instance.CoinRegenValue.regenCoinsCap;
			Assert.Equal(string.Empty, RegenManager.Instance.GetRegenTickFormatted());
		}

		[Fact]
		public void IntroductoryPricePopupShowsAtMostOnceAWeek()
		{
			Start();
			var popup = View<IntroductoryPricePopup>(ControllerViewID.IntroductoryPricePopup);
			UIManager.Instance.ShowView(popup);
			Assert.True(App.RunUntil(() => popup.IsShowed));
			// A popup that was just shown may not show again yet.
			Assert.False(popup.CanShowIntroductoryPricePP());

			var save = DatasManager.Instance.playerSaveJson;
			// The value is in seconds, so minutes are multiplied by 60. Moving the seen time back
			// by exactly that much is not yet enough; one more minute (60 s) is.
			save.timeSpanDaysSeenPopupIntroPricePP -= IntroductoryPricePopup.minsUntilNextShowDefault * 60;
			Assert.False(popup.CanShowIntroductoryPricePP());
			save.timeSpanDaysSeenPopupIntroPricePP -= 60;
			Assert.True(popup.CanShowIntroductoryPricePP());

			// Its button leads to the shop.
			Assert.NotNull(Player.Tap("IntroductoryPricePopup", "shopButton"));
			Assert.True(App.RunUntil(() => View<ShopView>(ControllerViewID.ShopView).IsShowed && !popup.IsShowed), "no shop");
		}

		[Fact]
		public void CoinHudHiddenDuringItsCountStoresTheNewBalance()
		{
			Start();
			UIManager.Instance.ShowView(ControllerViewID.MonetizationView);
			var hud = View<MonetizationView>(ControllerViewID.MonetizationView);
			Assert.True(App.RunUntil(() => hud.IsShowed));
			int before = AppCoreDatas.Instance.Coins;
			// The count runs from before down to before - 3. Hiding the HUD 0.1 s into it must
			// still store the new balance.
			hud.CoinAnimation(before, before - 3);
			EngineLoop.RunFrame(0.1f);
			UIManager.Instance.HideView(hud);
			Assert.Equal(before - 3, AppCoreDatas.Instance.Coins);
		}

		[Fact]
		public void AvatarCellFreesTheAvatarLoadedWhenItsDownloadEnds()
		{
			Start();
			Assert.True(App.RunUntil(() => SongData.Instance.SortedSongInfo.Count == 3, 30), "no catalogue");
			var cell = new GameObject("cell").AddComponent<AvatarItem>();
			cell.Initialize(new AvatarDCData { ID = AvatarPlayerData.Instance.GetAvatarFromSongID("sunnyloop") });
			RawImage image = cell.GetComponentInChildren<RawImage>();
			Assert.True(App.RunUntil(() => image.texture != null), "avatar not loaded");
			// The texture is kept in a local variable. After the cell goes inactive and one frame
			// runs, the local must compare equal to null, which is how Unity reports a destroyed
			// object.
			Texture texture = image.texture;
			cell.gameObject.SetActive(false);
			EngineLoop.RunFrame(0f);
			Assert.True(texture == null, "the avatar's texture is still held");
		}

		[Fact]
		public void PaymentTermsCellReusedOpensItsLinkOnceATap()
		{
			Start();
			var cell = new GameObject("cell").AddComponent<AppleCompliancePayementShop>();
			// SetData runs twice, as it does for a reused cell; one tap must still give exactly
			// one Snap sound and one GenericWebView show.
			cell.SetData(new AppleCompliancePayementData());
			cell.SetData(new AppleCompliancePayementData());
			string log = App.Log(() =>
			{
				cell.privacyPolicyBtn.onClick.Invoke();
				App.RunUntil(() => false, 1);
			});
			Assert.Single(log.Split('\n'), l => l.Contains("play Snap"));
			Assert.Single(log.Split('\n'), l => l.Contains("show GenericWebView"));
		}

		[Fact]
		public void RotationFitterFindsTheRootCanvasUnderAPlainObject()
		{
			var canvas = new GameObject("canvas", typeof(Canvas));
			// The canvas sits under a plain holder object, and the fitter must still find it. Its
			// size must come out with the canvas's width and height swapped: 1080x1920 becomes
			// 1920x1080.
			canvas.transform.SetParent(new GameObject("holder").transform, false);
			((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);
			var fitter = new GameObject("rotated").AddComponent<UIRotationFitter>();
			fitter.transform.SetParent(canvas.transform, false);
			fitter.SetLayoutHorizontal();
			Assert.Equal(new Vector2(1920, 1080), ((RectTransform)fitter.transform).sizeDelta);
		}
	}
}
