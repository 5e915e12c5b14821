/*
 * Runs the app's services (sign-in, deep links, ads, notifications, in-game messages, web pages,
 * video preview and settings) against a local GameServer. Each test then checks which view shows,
 * what is saved and what the app logs. Start builds the server before the app and waits for hello;
 * the tests that need no server call App.Start directly instead. Field reads a private instance
 * field by name through reflection. GiveWebView makes sure the prefab held in such a field carries
 * a web view component, and it must run before the owning view builds its page from that prefab.
 * App.Log returns the log written while the given action runs, so tests can search it as text.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using Xunit;

namespace Tests
{
	/// <summary>The services as the app runs them: sign-in, deep links, in-game messages and web pages, against the stand-ins.</summary>
	public class ServicesTests : IDisposable
	{
		GameServer server;
		readonly string dataFolder = App.NewDataFolder();

		void Start()
		{
			server = new GameServer();
			App.Start(dataFolder);
			Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone, 30), "no hello");
		}

		public void Dispose()
		{
			App.Stop();
			if (server != null)
				server.Dispose();
		}

		/// <summary>The scene's web view prefab (a blank placeholder here) carries the web view, as the prefab does.</summary>
		static UniWebView GiveWebView(MonoBehaviour owner, string prefabField)
		{
			// Only private and other non-public instance fields are searched, so prefabField must
			// name such a field on the owner's own type.
			var prefab = (GameObject)owner.GetType().GetField(prefabField, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
			// The component is added only when GetComponent finds none, so calling this twice on
			// the same prefab adds no second web view.
			return prefab.GetComponent<UniWebView>() ?? prefab.AddComponent<UniWebView>();
		}

		static T Field<T>(object owner, string name)
		{
			// Uses the same non-public instance lookup as GiveWebView, then casts the value to T;
			// a T that does not match the field's value throws InvalidCastException.
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		[Fact]
		public void FailedSignInLetsTheBootConnect()
		{
			Start();

			// HasSignIn is false and AuthType is "Guest", yet clientSyncCompleted still arrives:
			// the boot goes on without a sign-in.
			Assert.False(FirstPartyManager.Instance.HasSignIn);
			Assert.Equal("Guest", FirstPartyManager.Instance.AuthType);
			Assert.True(server.WaitFor("-> clientSyncCompleted"));
		}

		[Fact]
		public void AppDeepLinkWithParametersReachesItsViewAndInvalidOneIsRejected()
		{
			Start();
			// Exactly three bundle.zip downloads answered 200 make up the catalogue, and the song
			// link below needs it.
			Assert.True(App.RunUntil(() => server.Log.Count(l => l.Contains("bundle.zip -> 200")) == 3, 30), "no catalogue");
			DeepLinkManager deepLinks = DeepLinkManager.Instance;
			var shown = new System.Collections.Generic.List<ControllerViewID>();

			// Of this plain string and the link to an unknown view, exactly one answer is
			// expected, and it is None.
			deepLinks.HandleDeepLink("not a link", () => true, id => shown.Add(id));
			deepLinks.HandleDeepLink("welsarix://NoSuchView?songID=neonstep", () => true, id => shown.Add(id));
			Assert.True(App.RunUntil(() => shown.Count == 1), "the unknown view was not answered");
			Assert.Equal(ControllerViewID.None, shown[0]);

			// The view's answer and the song selection arrive separately, so each has its own
			// wait. The song wait allows up to 30.
			deepLinks.HandleDeepLink("welsarix://CoverFlowView?categoryID=newsongs&songID=neonstep", () => true, id => shown.Add(id));
			Assert.True(App.RunUntil(() => shown.Count == 2), "the app link was not answered");
			Assert.Equal(ControllerViewID.CoverFlowView, shown[1]);
			Assert.True(App.RunUntil(() => GameManager.Instance.CurrentSongID == "neonstep", 30), "the linked song was not selected");
			Assert.Equal("newsongs", GameManager.Instance.CurrentCategoryID);
			Assert.Equal(ControllerViewID.CoverFlowView, UIManager.Instance.CurrentPage);
		}

		[Fact]
		public void DeepLinkValueWithEscapedCharactersReachesItsPageWhole()
		{
			Start();
			// %26, %2B, %3D and %25 are the escaped forms of &, +, = and %. The address the web
			// view keeps must equal this text, escapes included.
			string page = "http://127.0.0.1:" + server.HttpPort + "/faq?lang=en&q=rock%26roll%2B%3D%25";
			var shown = ControllerViewID.None;

			DeepLinkManager.Instance.HandleDeepLink(page, () => true, id => shown = id);
			Assert.True(App.RunUntil(() => shown == ControllerViewID.GenericWebView), "the web link was not answered");
			Assert.Equal(page, Field<string>(UIManager.Instance.GetController(ControllerViewID.GenericWebView), "_urlLink"));
		}

		[Fact]
		public void AdFinishedCallbackRunsOnceThoughALaterRequestFails()
		{
			// This test starts no GameServer, because only the ad manager is involved.
			App.Start(dataFolder);
			AdManager ads = AdManager.Instance;
			// A player who sees ads, as RequestInterstitialAd finds one.
			typeof(AdManager).GetField("_displayAd", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ads, true);
			int finished = 0;

			// The callback counts how many times the finished action runs.
			ads.ShowAdvertisement(DNAManager.AdsPlacementFrom.PostGameLaunch, () => finished++);
			EngineLoop.RunFrame();
			Assert.Equal(1, finished);
			// The next request, which the stand-in answers "no ad" too.
			MoPub.requestInterstitialAd("YOUR_PHONE_AD_UNIT_ID", string.Empty);
			// finished stays at 1 after the later failed request, so the callback given to
			// ShowAdvertisement must not run again on later ad results.
			EngineLoop.RunFrame();
			Assert.Equal(1, finished);
		}

		[Fact]
		public void LinkOfAnOpenedNotificationOpensItsViewFromTheCoverFlow()
		{
			Start();
			UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
			// Waiting for Idle, not only for a shown view, lets the cover flow finish showing
			// before the notification arrives.
			Assert.True(App.RunUntil(() => UIManager.Instance.GetController(ControllerViewID.CoverFlowView).State == ControllerState.Idle), "no cover flow");

			// Player.Handle takes a command as text; here it is an opened notification that
			// carries an app link to ShopView.
			Player.Handle("notification welsarix://ShopView");
			Assert.True(App.RunUntil(() => UIManager.Instance.GetController(ControllerViewID.ShopView).IsShowed), "the linked view was not opened");
		}

		[Fact]
		public void InGameMessagesShowHeaviestFirstAndASeenOneIsNotShownAgain()
		{
			Start();
			DynamicPopUpManager popups = DynamicPopUpManager.Instance;
			DynamicPopUp popup = UIManager.Instance.GetController<DynamicPopUp>(ControllerViewID.DynamicPopup);
			// Two downloaded images mean two messages are ready, so CheckDynPopupToDisplayRet must
			// return true and show the first one.
			Assert.True(App.RunUntil(() => popups.imagesDownloaded.Count == 2, 30), "the message images were not downloaded");

			Assert.True(popups.CheckDynPopupToDisplayRet());
			Assert.True(App.RunUntil(() => popup.State == ControllerState.Idle), "no popup shown");
			Assert.Equal("newsong", popup.Data.id);
			Field<Button>(popup, "_closeButton").onClick.Invoke();
			// The wait checks for a different id as well as Idle, so it cannot pass on the first
			// popup still being up.
			Assert.True(App.RunUntil(() => popup.State == ControllerState.Idle && popup.Data.id != "newsong"), "the next popup was not shown");
			Assert.Equal("vippass", popup.Data.id);
			Field<Button>(popup, "_closeButton").onClick.Invoke();
			Assert.True(App.RunUntil(() => popup.State == ControllerState.Hidden));
			// Both ids are saved as displayed, in the order they were shown.
			Assert.Equal(new[] { "newsong", "vippass" }, DatasManager.Instance.playerSaveJson.displayedStartupMessageID);

			// The same messages come again, as after a new connection: both were seen, none shows.
			ConnectionManager.Instance.SendIngameMessages();
			// A count of 2 means the server answered getInGameMessages a second time. Two more
			// seconds then give any image download time to start.
			Assert.True(App.RunUntil(() => server.Log.Count(l => l.Contains("-> getInGameMessages")) == 2), "no second answer");
			App.RunUntil(() => false, 2);
			// Messages already seen get no image download, so nothing is ready to show.
			Assert.Empty(popups.imagesDownloaded);
			Assert.False(popups.CheckDynPopupToDisplayRet());

			// A message whose image is not there closes by itself and is not saved as seen.
			popup.Data = new IngameMessageData { id = "noimage", name = "No image", text = "" };
			// Setting Data and showing the popup object directly skips the manager's own choice of
			// message.
			UIManager.Instance.ShowView(popup);
			Assert.True(App.RunUntil(() => popup.State == ControllerState.Hidden, 5), "the popup without image stayed up");
			Assert.DoesNotContain("noimage", DatasManager.Instance.playerSaveJson.displayedStartupMessageID);
		}

		[Fact]
		public void SecondScreenPageThatFailsToLoadShowsTheRetryPopup()
		{
			App.Start(dataFolder);
			// The object is kept inactive while the component and its web view prefab are set up.
			// This works because Unity runs Awake and OnEnable only when the object becomes
			// active.
			var go = new GameObject("SecondScreen");
			go.SetActive(false);
			SecondScreen screen = go.AddComponent<SecondScreen>();
			GiveWebView(screen, "webViewObj");
			GameObject errorPopup = Field<GameObject>(screen, "_errorPopup");

			go.SetActive(true);
			Assert.True(App.RunUntil(() => errorPopup.activeSelf), "no retry popup");
			// The web view made from the scene's one (a blank child here, listed first).
			UniWebView first = go.GetComponentsInChildren<UniWebView>().Last();

			// Retry hides the popup at once. After that, the first web view must be destroyed (a
			// destroyed Unity object tests false) while two remain: the blank child and the new
			// try.
			Field<GameObject>(screen, "_retryButton").GetComponent<Button>().onClick.Invoke();
			Assert.False(errorPopup.activeSelf);
			Assert.True(App.RunUntil(() => !first && go.GetComponentsInChildren<UniWebView>().Length == 2, 10), "no second try in place of the first");
			Assert.True(App.RunUntil(() => errorPopup.activeSelf), "no retry popup after the second try");
			string url = go.GetComponentsInChildren<UniWebView>().Last().url;
			// The retried address must contain exactly one "&lang=": splitting on it gives two
			// parts, and one part is left after skipping the first.
			Assert.Single(url.Split(new[] { "&lang=" }, StringSplitOptions.None).Skip(1));
		}

		[Fact]
		public void WebPageThatFailsToLoadTakesTheLoadingViewDownAndOffersClose()
		{
			Start();
			GenericWebViewPopUp page = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
			GiveWebView(page, "_webViewObject");
			LoadingView loading = UIManager.Instance.GetController<LoadingView>(ControllerViewID.LoadingView);

			// The server does not serve this path, so the load fails.
			page.SetupUrl("http://127.0.0.1:" + server.HttpPort + "/no-such-page");
			UIManager.Instance.ShowView(page);
			// The page reaches Idle with the loading view gone, and its close button is shown, so
			// the player can leave a failed page.
			Assert.True(App.RunUntil(() => page.State == ControllerState.Idle && !loading.IsShowed), "the loading view stayed up");
			Assert.True(page._closeViewbutton.activeSelf);
		}
	
		[Fact]
		public void WebPageClosesOnBackAtItsFirstPageOnlyAndHandsMessagesToTheBrowser()
		{
			Start();
			GenericWebViewPopUp page = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
			GiveWebView(page, "_webViewObject");
			string faq = "http://127.0.0.1:" + server.HttpPort + "/faq";
			UniWebView web = null;
			// loaded re-reads the private _tempWebviewObject on every call, so it picks up a web
			// view made for a later show. It also sets web for the steps after each wait.
			Func<bool> loaded = () =>
			{
				GameObject shown = Field<GameObject>(page, "_tempWebviewObject");
				web = shown == null ? null : shown.GetComponent<UniWebView>();
				return web != null && web.currentUrl != null && page._closeViewbutton.activeSelf;
			};

			page.SetupUrl(faq);
			UIManager.Instance.ShowView(page);
			Assert.True(App.RunUntil(loaded), "the page did not load");
			web.ClickLink("http://127.0.0.1:" + server.HttpPort + "/credits");
			Assert.True(App.RunUntil(() => web.currentUrl.EndsWith("/credits")), "the link was not followed");
			// The first back goes from /credits to the faq page and keeps the popup shown. The
			// second back, at the first page, hides it.
			web.PressKey(UniWebView.BackKeyCode);
			Assert.True(App.RunUntil(() => web.currentUrl == faq), "back did not go to the first page");
			Assert.True(page.IsShowed);
			web.PressKey(UniWebView.BackKeyCode);
			Assert.True(App.RunUntil(() => page.State == ControllerState.Hidden), "back at the first page did not close");

			string log = App.Log(() =>
			{
				UIManager.Instance.ShowView(page);
				Assert.True(App.RunUntil(loaded), "the page did not load again");
				// A link with the uniwebview scheme must go to the system browser through OpenURL,
				// with https in place of that scheme, and the page must close.
				web.ClickLink("uniwebview://www.example.com/help");
				Assert.True(App.RunUntil(() => page.State == ControllerState.Hidden), "the page stayed up");
			});
			Assert.Contains("OpenURL: https://www.example.com/help", log);
		}

		[Fact]
		public void PreviewPlayedToItsEndSendsOneStop()
		{
			Start();
			// neonstep becomes the current song and allsongs the current category.
			GameManager.Instance.SetCurrentSongID("neonstep", "allsongs");
			VideoPreviewHandler preview = AppCoreDatas.Instance.videoPreviewHandler;
			// A preview one second long: the video stand-in ends a clip of known length.
			preview.GetComponent<UnityEngine.Video.VideoPlayer>().clip = new UnityEngine.Video.VideoClip { length = 1.0 };
			var cover = UIManager.Instance.GetController<CoverExpandView>(ControllerViewID.CoverExpandView);

			string log = App.Log(() =>
			{
				Field<Button>(cover, "_previewButton").onClick.Invoke();
				Assert.True(App.RunUntil(() => !preview.gameObject.activeSelf, 10), "the preview did not end");
				// Half a second more after the preview object goes inactive would let a late
				// second stop reach the log.
				App.RunUntil(() => false, 0.5);
			});
			// Exactly one line mentions previewStop, and its reason is EndOfVideo.
			Assert.Single(log.Split('\n').Where(l => l.Contains("\"previewStop\"")));
			Assert.Contains("\"stop\":\"EndOfVideo\"", log);
		}
	
		[Fact]
		public void SettingsListTheLinksFromHelloAndOpenThemInTheWebView()
		{
			Start();
			WebViewPopUp settings = UIManager.Instance.GetController<WebViewPopUp>(ControllerViewID.WebViewPopup);
			GenericWebViewPopUp page = UIManager.Instance.GetController<GenericWebViewPopUp>(ControllerViewID.GenericWebView);
			GiveWebView(page, "_webViewObject");
			// The prefabs' insides, as the scene has them: a label on the link button, the sign-in toggle.
			new GameObject("Text", typeof(Text)).transform.SetParent(Field<Button>(settings, "_webViewButtonObj").transform, false);
			Button toggle = Field<Button>(settings, "_togglePrefabObj");
			new GameObject("TogggleButton", typeof(Toggle), typeof(Animator)).transform.SetParent(toggle.transform, false);
			new GameObject("Label", typeof(Localization.LocalizedText)).transform.SetParent(toggle.transform, false);

			UIManager.Instance.ShowView(settings);
			Assert.True(App.RunUntil(() => settings.State == ControllerState.Idle), "no settings");
			// The version label shows "v" followed by Application.version.
			Assert.Equal("v" + Application.version, Field<Text>(settings, "_version").text);
			// Only buttons whose names end in "_Button" count as links, and at least six must be
			// listed.
			Button[] links = Field<GameObject>(settings, "_webViewButtonParent").GetComponentsInChildren<Button>().Where(b => b.name.EndsWith("_Button")).ToArray();
			Assert.True(links.Length >= 6, "links: " + links.Length);

			// The faq button is the one whose name equals urlName + "_Button" for the hello link
			// whose address contains /faq.
			links.First(b => AppCoreDatas.Instance.webViewLinks.Any(w => w != null && w.urlLink.Contains("/faq") && b.name == w.urlName + "_Button")).onClick.Invoke();
			Assert.True(App.RunUntil(() => page.IsShowed && page._closeViewbutton.activeSelf), "the faq page did not open");
		}
	}
}
