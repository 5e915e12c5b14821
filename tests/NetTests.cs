/*
 * Drives the app's ConnectionManager against a local GameServer, built for each test with optional
 * setting strings, and checks both what the app holds and what the server logged. Start builds the
 * server before StartApp, so the app's first hello has something to reach. StartApp records four
 * event signals into events, and the tests poll that list and the app state through App.RunUntil.
 * Dispose stops the app before the server. Tests match server Log lines by their "->" and "<-"
 * markers and by the bracketed connection number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelsaRix;
using Xunit;

namespace Tests
{
	/// <summary>The game server link: ConnectionManager as the app joins it, against the server stand-in.</summary>
	public class NetTests : IDisposable
	{
		GameServer server;
		readonly List<EventSignal> events = new List<EventSignal>();
		/// <summary>
		/// Each test instance gets its own folder, and StartApp reuses it when the app restarts, so
		/// saved data such as the last room carries over.
		/// </summary>
		readonly string dataFolder = App.NewDataFolder();

		void Start(params string[] settings)
		{
			server = new GameServer(settings);
			StartApp();
		}

		void StartApp()
		{
			App.Start(dataFolder);
			// The foreach gives each lambda its own signal, so events records which signal fired
			// and ignores its data.
			foreach (EventSignal signal in new[] { EventSignal.RoomWrong, EventSignal.RoomJoined, EventSignal.AutoParingSuccess, EventSignal.PlayerKicked })
				EventManager.Instance.RegisterEvent(this, signal, data => events.Add(signal));
			Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone, 30), "no hello");
		}

		public void Dispose()
		{
			App.Stop();
			if (server != null)
				server.Dispose();
		}

		bool Joined()
		{
			// Joined needs both the net manager's room flag and pairing in the app data; either
			// one alone does not count.
			return MasterNetManager.Instance._RoomJoined && AppCoreDatas.Instance.IsPaired;
		}

		void JoinTheRoom()
		{
			// Waiting for clientSyncCompleted first means the room check goes out only after the
			// server's sync has finished.
			Assert.True(server.WaitFor("-> clientSyncCompleted"));
			ConnectionManager.Instance.SendCheckRoomController(long.Parse(server.Room));
			Assert.True(App.RunUntil(Joined), "not joined");
		}

		[Fact]
		public void HelloFillsThePlayerFromTheDancerCard()
		{
			Start();

			AppCoreDatas datas = AppCoreDatas.Instance;
			// Substring(16) drops the 16-character prefix "new dancer card ", which leaves the
			// card id the server logged.
			string card = server.Log.First(l => l.StartsWith("new dancer card ")).Substring(16);
			Assert.Equal(card, datas.PlayerID);
			Assert.StartsWith("P", datas.PublicID);
			Assert.Equal(10, datas.Coins);
			Assert.Equal(1, datas.PlayerLevel);
			// A new player gets a name, which goes back to the server.
			Assert.False(string.IsNullOrEmpty(datas.PlayerName));
			Assert.True(server.WaitFor("<- updateDancercard"));
		}

		[Fact]
		public void GoodRoomNumberJoinsAndWrongOneIsRefused()
		{
			Start();
			Assert.True(server.WaitFor("-> clientSyncCompleted"));
			long room = long.Parse(server.Room);

			// room + 1 differs from the server's room, so it must raise RoomWrong and leave Joined
			// false.
			ConnectionManager.Instance.SendCheckRoomController(room + 1);
			Assert.True(App.RunUntil(() => events.Contains(EventSignal.RoomWrong)), "no RoomWrong");
			Assert.False(Joined());

			ConnectionManager.Instance.SendCheckRoomController(room);
			Assert.True(App.RunUntil(Joined), "not joined");
			Assert.Equal(room, AppCoreDatas.Instance.roomNumber);
			// The joined room is also saved as lastRoomNumber, and the restart test depends on
			// that.
			Assert.Equal(room, DatasManager.Instance.playerSaveJson.lastRoomNumber);
		}

		[Fact]
		public void SuggestedRoomEqualToTheLastOneIsJoinedAgain()
		{
			Start();
			JoinTheRoom();

			// The app starts again on its saved data: the server suggests the room last joined.
			App.Stop();
			events.Clear();
			StartApp();
			Assert.True(App.RunUntil(() => events.Contains(EventSignal.AutoParingSuccess)), "no auto-pairing");
			Assert.True(Joined());
			Assert.True(server.WaitFor("-> suggestedRoom"));
		}

		[Fact]
		public void ServerThatStopsPingingIsLeftAndJoinedAgain()
		{
			Start("GAMESERVER_PING_SECONDS=0");
			Assert.True(App.RunUntil(() => server.Log.Any(l => l.Contains("<- getDancerCard"))));
			// The condition never holds, so this just runs one more second of frames before the
			// long ones.
			App.RunUntil(() => false, 1);

			// Two minutes without a ping, in two big frames.
			EngineLoop.RunFrame(61f);
			Assert.True(ConnectionManager.Instance.Connected);
			EngineLoop.RunFrame(61f);
			Assert.False(ConnectionManager.Instance.Connected);
			Assert.True(server.WaitFor("[1] disconnected"));
			// "[2] connected" is the server's second connection, so the app has made a new link
			// instead of keeping the first.
			Assert.True(App.RunUntil(() => server.Log.Any(l => l.StartsWith("[2] connected")) && ConnectionManager.Instance.Connected), "no reconnection");
		}

		[Theory]
		[InlineData(0)]
		[InlineData(2)]
		public void HelloWithFewRoutesGivesTheirLinksOnly(int routes)
		{
			Start("GAMESERVER_ROUTES=" + routes);

			List<WebViewType> links = AppCoreDatas.Instance.webViewLinks;
			// After splitting on '/', index 3 is the first path segment, because "http:", an empty
			// part and the host come first. With 2 routes the segments must be faq then qualtrics,
			// in that order; with 0 routes the list must be empty.
			Assert.Equal(new[] { "faq", "qualtrics" }.Take(routes), links.Select(l => l.urlLink.Split('/')[3].Split('?')[0]));
			// GetFAQLink is non-null exactly when at least one route was given.
			Assert.Equal(routes > 0, AppCoreDatas.Instance.GetFAQLink != null);
		}

		[Fact]
		public void FavouritesTheServerSendsReplaceThePhones()
		{
			Start();
			JoinTheRoom();

			server.Command("favorite paperwaltz");
			Assert.True(App.RunUntil(() => AppCoreDatas.Instance.favoriteSongIds.Contains("paperwaltz")), "favourites not updated");
			// Comparing the whole list shows that the server's set replaced the phone's favourites
			// instead of being added to them.
			Assert.Equal(new[] { "paperwaltz" }, AppCoreDatas.Instance.favoriteSongIds);
		}

		[Fact]
		public void KickedPlayerForgetsTheRoom()
		{
			Start();
			JoinTheRoom();

			server.Command("kick");
			Assert.True(App.RunUntil(() => events.Contains(EventSignal.PlayerKicked)), "not kicked");
			Assert.False(MasterNetManager.Instance._RoomJoined);
			// The saved room is reset to 0 and auto-pairing is off, so the kicked room is not
			// joined again by itself.
			Assert.Equal(0, DatasManager.Instance.playerSaveJson.lastRoomNumber);
			Assert.False(ConnectionManager.Instance.AutoPairing);
			// The player is told, back on the unpaired screens.
			var popup = UIManager.Instance.GetController(ControllerViewID.MetaPopup);
			Assert.True(App.RunUntil(() => UIManager.Instance.CurrentPage == ControllerViewID.HomeView && popup.IsShowed), "not told");
			Assert.Contains(popup.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.text == "You were removed from the room.");
			Assert.False(AppCoreDatas.Instance.IsPaired);
		}

		[Fact]
		public void ClosedRoomDropsTheLinkAndTheAppConnectsAgain()
		{
			Start();
			JoinTheRoom();

			server.Command("close");
			Assert.True(App.RunUntil(() => !ConnectionManager.Instance.Connected), "still connected");
			Assert.False(AppCoreDatas.Instance.IsPaired);
			// The new hello must arrive on connection [2], the app's second link.
			Assert.True(App.RunUntil(() => server.Log.Any(l => l == "[2] <- hello")), "no new hello");
		}

		[Fact]
		public void ServerGoneIsSeenAtOnce()
		{
			Start();
			server.Dispose();
			// The 5-second limit is far below the two minutes of the ping test, so the loss must
			// be seen without waiting for missing pings.
			Assert.True(App.RunUntil(() => !ConnectionManager.Instance.Connected, 5), "the app still thinks it is connected");
		}
	}
}
