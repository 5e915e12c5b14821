/*
 * Boots the app against a GameServer child process, using a data folder kept for the test
 * instance. It drives the views through UIManager the way taps would, invoking buttons and setting
 * toggles and sliders found by object name. It then advances real-time frames with App.RunUntil
 * until the expected page, popup or state appears. Boot creates a server with a country setting
 * and waits for a given popup type to go idle. Because the data folder is reused, a second
 * App.Start within a test reads what the first run saved. Dispose stops the app, and the server if
 * the test still holds one.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using Xunit;

namespace Tests
{
	/// <summary>The boot screens and the view framework, through the views as UIManager shows them.</summary>
	public class UiTests : IDisposable
	{
		GameServer server;
		readonly string dataFolder = App.NewDataFolder();

		UIManager UI
		{
			get { return UIManager.Instance; }
		}

		/// <summary>The app started against the server stand-in, run until the first boot popup of the rule is idle.</summary>
		T Boot<T>(string country) where T : ControllerView
		{
			// Going by the tests that call Boot, the country decides the first popup: "JP" leads
			// to TermsAndPolicyPopUp and "US" to COPPAPopup.
			server = new GameServer("GAMESERVER_COUNTRY=" + country);
			// The server names its room before it listens.
			string listening = "listening on 127.0.0.1:" + server.Port;
			Assert.True(server.WaitFor(listening) && server.Log.Contains(listening));
			App.Start(dataFolder);
			// Both the popup type and its Idle state must hold within 30 s of real time; otherwise
			// the failure message names the missing type.
			Assert.True(App.RunUntil(() => UI.CurrentPopup is T && UI.CurrentPopup.State == ControllerState.Idle, 30), "no " + typeof(T).Name);
			return (T)UI.CurrentPopup;
		}

		/// <summary>A control of the view by its object's name, as the host's taps find it.</summary>
		static T Child<T>(ControllerView view, string name) where T : Component
		{
			// Inactive children are searched too, and First throws if no object has that name.
			return view.GetComponentsInChildren<T>(true).First(c => c.name == name);
		}

		bool Idle(ControllerViewID page)
		{
			// A page counts only once it is the current page and its controller is Idle.
			return UI.CurrentPage == page && UI.GetController(page).State == ControllerState.Idle;
		}

		public void Dispose()
		{
			App.Stop();
			// server stays null in tests that never create one, and is set back to null by a test
			// that disposes it early.
			if (server != null)
				server.Dispose();
		}

		[Fact]
		public void BootShowsTermsOnFirstRunAndGoesStraightToCoverFlowOnTheNext()
		{
			var terms = Boot<TermsAndPolicyPopUp>("JP");
			// The box is ticked before the accept tap; AcceptWithTheBoxUntickedDoesNotGoOn checks
			// what happens without it.
			Child<Toggle>(terms, "acceptToggle").isOn = true;
			Child<Button>(terms, "iAcceptButton").onClick.Invoke();
			Assert.True(App.RunUntil(() => Idle(ControllerViewID.WelcomeView)), "no welcome");
			Child<Button>(UI.GetController(ControllerViewID.WelcomeView), "nextBtn").onClick.Invoke();
			Assert.True(App.RunUntil(() => UI.CurrentPage == ControllerViewID.CoverFlowView), "no cover flow");
			Assert.True(UI.IsFTUEWelcomeDone());
			// The server's log must also show an updateDancercard request arriving.
			Assert.True(server.WaitFor("<- updateDancercard"));

			// The second start reuses the same data folder, so the finished welcome is read back:
			// there is no terms popup, HomeView is the page, and play leads to the cover flow.
			App.Stop();
			bool booted = false;
			App.Start(dataFolder);
			// The handler is registered after Start but before any frame runs, so the wait covers
			// the whole second boot.
			EventManager.Instance.RegisterEvent(this, EventSignal.DataDownloadingDone, data => booted = true);
			Assert.True(App.RunUntil(() => booted, 30), "second boot not done");
			Assert.True(UI.IsFTUEWelcomeDone());
			Assert.Null(UI.CurrentPopup as TermsAndPolicyPopUp);
			Assert.Equal(ControllerViewID.HomeView, UI.CurrentPage);
			// Its result is not asserted; the play tap follows either way.
			App.RunUntil(() => UI.InputsLocksCount == 0);
			Child<Button>(UI.GetController(ControllerViewID.HomeView), "playButton").onClick.Invoke();
			Assert.True(App.RunUntil(() => UI.CurrentPage == ControllerViewID.CoverFlowView), "play did not reach the cover flow");
		}

		[Fact]
		public void AcceptWithTheBoxUntickedDoesNotGoOn()
		{
			var terms = Boot<TermsAndPolicyPopUp>("JP");
			Child<Button>(terms, "iAcceptButton").onClick.Invoke();
			// A condition that never holds just runs frames for 1 s, giving the tap time to take
			// effect.
			App.RunUntil(() => false, 1);

			Assert.Same(terms, UI.CurrentPopup);
			Assert.Equal(ControllerViewID.HomeView, UI.CurrentPage);
			// No gameEula line in the server log means nothing was sent for the acceptance.
			Assert.False(server.Log.Any(l => l.Contains("gameEula")));
		}

		[Fact]
		public void PrivacyPolicyButtonOpensThePrivacyPolicy()
		{
			var terms = Boot<TermsAndPolicyPopUp>("JP");
			Child<Button>(terms, "privacyPolicyBtn").onClick.Invoke();
			var web = UI.GetController(ControllerViewID.GenericWebView);
			// Any UniWebView under GenericWebView, active or not, may carry the privacy policy
			// address for the wait to succeed.
			Assert.True(App.RunUntil(() => web.GetComponentsInChildren<UniWebView>(true).Any(w => w.url.StartsWith("https://legal.company.example/privacypolicy/"))), "no privacy policy page");
		}

		[Fact]
		public void ErrorPopupHasItsTextAndARecapHeaderWithoutAnimatorCompletesAtOnce()
		{
			App.Start(dataFolder);
			// A single 0.1 s frame after the start is enough for the ErrorPopup's message text to
			// be set.
			EngineLoop.RunFrame(0.1f);
			Assert.NotNull(UI.GetController<ErrorPopup>(ControllerViewID.ErrorPopup).ErrorTextMsg);

			bool completed = false;
			// A HeaderStep on a bare GameObject has no animator, and its completion callback must
			// already have run when InitValues returns.
			new GameObject("header").AddComponent<HeaderStep>().InitValues(() => completed = true);
			Assert.True(completed);
		}

		[Fact]
		public void CoppaAgeIsStoredOnlyOnceTheServerAcceptsIt()
		{
			var coppa = Boot<COPPAPopup>("US");
			Child<Slider>(coppa, "ageSlider").value = 15;
			Child<Button>(coppa, "IAcceptBtn").onClick.Invoke();

			// Sent, and nothing stored before the answer.
			Assert.True(App.RunUntil(() => server.Log.Any(l => l.Contains("<- setCOPPAFields"))), "age not sent");
			Assert.Equal(0, AppCoreDatas.Instance.PlayerAge);
			Assert.Equal(AppCoreDatas.DataProtectionRules.Nothing, AppCoreDatas.Instance.DataProtectionRule);

			// The popup hiding marks the server's answer, and only after it are age 15 and the
			// COPPA rule stored.
			Assert.True(App.RunUntil(() => !coppa.IsShowed), "popup still shown");
			Assert.Equal(15, AppCoreDatas.Instance.PlayerAge);
			Assert.Equal(AppCoreDatas.DataProtectionRules.COPPA, AppCoreDatas.Instance.DataProtectionRule);

			// The dancer card keeps the rule answered: the next boot reads it and asks no age again.
			App.Stop();
			bool booted = false;
			App.Start(dataFolder);
			EventManager.Instance.RegisterEvent(this, EventSignal.DataDownloadingDone, data => booted = true);
			Assert.True(App.RunUntil(() => booted, 30), "second boot not done");
			Assert.Equal(AppCoreDatas.DataProtectionRules.COPPA, AppCoreDatas.Instance.DataProtectionRule);
			// RunUntil returning false after 3 s means the age popup never came back.
			Assert.False(App.RunUntil(() => UI.CurrentPopup is COPPAPopup, 3), "age asked again");
		}

		[Fact]
		public void CoppaAgeRefusedForLackOfAnswerIsNotStored()
		{
			var coppa = Boot<COPPAPopup>("US");
			// With the server gone before the tap, the request gets no answer. Within 40 s an
			// error MetaPopup appears, while the COPPA popup stays shown and PlayerAge stays 0.
			server.Dispose();
			server = null;
			Child<Slider>(coppa, "ageSlider").value = 15;
			Child<Button>(coppa, "IAcceptBtn").onClick.Invoke();

			Assert.True(App.RunUntil(() => UI.CurrentPopup is MetaPopup, 40), "no error popup");
			Assert.True(coppa.IsShowed);
			Assert.Equal(0, AppCoreDatas.Instance.PlayerAge);
		}

		[Fact]
		public void BackClosesTheTopPopupFirst()
		{
			var terms = Boot<TermsAndPolicyPopUp>("JP");
			var meta = UI.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			// The popups stack up as terms from the boot, then meta, then RateUs on top; waiting
			// for zero input locks lets the back key be acted on.
			meta.SetOneButtonPopup("message");
			UI.ShowView(meta);
			UI.ShowView(ControllerViewID.RateUsPopup);
			var rateUs = UI.GetController(ControllerViewID.RateUsPopup);
			Assert.True(App.RunUntil(() => rateUs.State == ControllerState.Idle && UI.InputsLocksCount == 0));

			// The first back hides only RateUs, leaving meta as the current popup.
			UI.ManageBack(true);
			Assert.True(App.RunUntil(() => rateUs.State == ControllerState.Hidden));
			Assert.Same(meta, UI.CurrentPopup);

			// The message popup keeps the back key, and nothing under it is reached.
			UI.ManageBack(true);
			// The frames run for half a second after the second back, after which meta and terms
			// are both still shown.
			App.RunUntil(() => false, 0.5);
			Assert.True(meta.IsShowed && terms.IsShowed);
			Assert.Equal(ControllerViewID.HomeView, UI.CurrentPage);
		}

		[Fact]
		public void MessagePopupButtonAnswersTheTapAndHides()
		{
			Boot<TermsAndPolicyPopUp>("JP");
			var meta = UI.GetController<MetaPopup>(ControllerViewID.MetaPopup);
			string answer = null;
			// The first callback answers no and the second yes; only the yes callback hides the
			// popup, so the hiding seen later comes from that callback.
			meta.SetTwoButtonsPopup("question", () => answer = "no", () => { answer = "yes"; UI.HideView(meta); });
			UI.ShowView(meta);
			Assert.True(App.RunUntil(() => meta.State == ControllerState.Idle && UI.InputsLocksCount == 0));

			// Buttons are picked by the GenericButton name prefix; the one at index 1 carries
			// "Yes" and runs the second callback.
			Button[] buttons = meta.GetComponentsInChildren<Button>().Where(b => b.name.StartsWith("GenericButton")).ToArray();
			Assert.Equal(2, buttons.Length);
			Assert.Equal("Yes", buttons[1].GetComponentInChildren<Text>().text);
			buttons[1].onClick.Invoke();
			Assert.True(App.RunUntil(() => !meta.IsShowed));
			Assert.Equal("yes", answer);
		}

		[Fact]
		public void RateUsAnsweredIsNeverShownAgain()
		{
			Boot<TermsAndPolicyPopUp>("JP");
			// A session count of 2 makes the check show the popup and return true. Answering yes
			// sets the count to -1, after which the check returns false and shows nothing.
			DatasManager.Instance.playerSaveJson.sessionCountRateUsPP = 2;
			Assert.True(UI.CheckAndDisplayRateUsPP());
			var rateUs = UI.GetController(ControllerViewID.RateUsPopup);
			Assert.True(App.RunUntil(() => rateUs.State == ControllerState.Idle));

			Child<Button>(rateUs, "yesButton").onClick.Invoke();
			Assert.True(App.RunUntil(() => rateUs.State == ControllerState.Hidden));
			Assert.Equal(-1, DatasManager.Instance.playerSaveJson.sessionCountRateUsPP);
			Assert.False(UI.CheckAndDisplayRateUsPP());
			Assert.False(rateUs.IsShowed);
		}

		[Fact]
		public void LoadingViewStaysItsMinimumTime()
		{
			Boot<TermsAndPolicyPopUp>("JP");
			var loading = UI.GetController<LoadingView>(ControllerViewID.LoadingView);
			// Hide is asked right after Show, yet Hidden must come no sooner than 2 s of game time
			// after shownAt.
			loading.MinDisplayTime = 2f;
			float shownAt = Time.time;
			UI.ShowView(loading);
			UI.HideView(loading);
			Assert.True(App.RunUntil(() => loading.State == ControllerState.Hidden));
			Assert.True(Time.time - shownAt >= 2f);
		}

		[Fact]
		public void MaintenanceAnnouncedCountsDownOnTheCoverFlowThenShowsOnTheHomeScreen()
		{
			// With this setting, the cover flow's maintenanceTimer must show a count beginning
			// "Maintenance in 00:00:". Within 15 s it must then give way to HomeView with a
			// maintenance message, with the timer hidden again.
			server = new GameServer("GAMESERVER_MAINTENANCE=10,600");
			App.Start(dataFolder);
			Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone, 30), "no hello");
			UI.ShowView(ControllerViewID.CoverFlowView);
			Text timer = Child<Text>(UI.GetController(ControllerViewID.CoverFlowView), "maintenanceTimer");
			Assert.True(App.RunUntil(() => timer.gameObject.activeSelf && timer.text.StartsWith("Maintenance in 00:00:")), "no countdown");

			var popup = UI.GetController(ControllerViewID.MetaPopup);
			Assert.True(App.RunUntil(() => UI.CurrentPage == ControllerViewID.HomeView && popup.IsShowed, 15), "no maintenance popup");
			Assert.Contains(popup.GetComponentsInChildren<Text>(true), t => t.text.Contains("under maintenance"));
			Assert.False(timer.gameObject.activeSelf);
		}

		[Fact]
		public void DuringAMaintenanceEachShowingOfTheCoverFlowLeadsBackToTheHomeScreen()
		{
			// With the first number 0, each of two showings of CoverFlowView must lead back to
			// HomeView with the popup, which is hidden before the next round.
			server = new GameServer("GAMESERVER_MAINTENANCE=0,600");
			App.Start(dataFolder);
			Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone, 30), "no hello");
			var popup = UI.GetController(ControllerViewID.MetaPopup);
			for (int shown = 0; shown < 2; shown++)
			{
				UI.ShowView(ControllerViewID.CoverFlowView);
				Assert.True(App.RunUntil(() => UI.CurrentPage == ControllerViewID.HomeView && popup.IsShowed, 15), "no maintenance popup");
				UI.HideView(popup);
				Assert.True(App.RunUntil(() => !popup.IsShowed), "popup still shown");
			}
		}
	}
}
