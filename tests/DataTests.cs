/*
 * Tests the app's song catalogue, downloads and saved player data end to end against a GameServer.
 * Each test starts the app on its own data folder, drives it with App.RunUntil until a condition
 * holds, then checks the singletons, the files written under the folder and the server's request
 * log. StartApp creates the server only once, so a restart inside one test keeps the same server
 * and log, while Dispose stops both. TinyHttp serves hand-made answers when a test points
 * InitSongData at another base URL, and counts how often each path was asked so that retries can
 * be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using uPromise;
using WelsaRix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The song catalogue, its downloads and the saved player data, as the app joins them, against
	/// the server stand-in.
	/// </summary>
	public class DataTests : IDisposable
	{
		GameServer server;
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh folder, and a
		/// restart inside one test reads back what the first start wrote there.
		/// </summary>
		readonly string dataFolder = App.NewDataFolder();
		/// <summary>
		/// The order SortedSongInfo must list them in; CatalogueDownloaded's count of 3 has to
		/// match this list.
		/// </summary>
		readonly string[] songIds = { "neonstep", "paperwaltz", "sunnyloop" };

		public void Dispose()
		{
			App.Stop();
			if (server != null)
				server.Dispose();
		}

		void StartApp()
		{
			// Kept across App.Stop, so after a second StartApp, Requests counts the calls from
			// both starts.
			if (server == null)
				server = new GameServer();
			App.Start(dataFolder);
			Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone, 30), "no hello");
		}

		/// <summary>Every song of the stand-in saved with its version and its big cover.</summary>
		bool CatalogueDownloaded()
		{
			SongData songs = SongData.Instance;
			// False while any song lacks a save entry, has a version other than 1 or has no big
			// cover yet, so RunUntil keeps pumping until all three are complete.
			return songs.SortedSongInfo.Count == 3 && songs.SortedSongInfo.All(s =>
			{
				var save = songs.FindInSongSaveList(s.id);
				return save != null && save.version == 1 && save.bigCoverOnDevice;
			});
		}

		int Requests(string path)
		{
			// Only successful GETs of exactly this path are counted, since the log line must
			// continue with " -> 200" right after it; failed answers are not counted.
			return server.Log.Count(l => l.StartsWith("http GET " + path + " -> 200"));
		}

		[Fact]
		public void CatalogueIsDownloadedIntoTheDataFolderAfterHello()
		{
			StartApp();
			Assert.True(App.RunUntil(CatalogueDownloaded, 30), "catalogue not downloaded");

			SongData songs = SongData.Instance;
			Assert.Equal(5, songs.Price);
			Assert.Equal(songIds, songs.SortedSongInfo.Select(s => s.id));
			Assert.Equal("FAVORITES", songs.SortedSongCategories[0].id);
			Assert.Contains(songs.SortedSongCategories, c => c.id == "newsongs" && c.songs.Count == 2);
			Assert.Equal(new[] { "freesongs", "allsongs" }, AppCoreDatas.Instance.freeCategoryList);
			Assert.Equal("allsongs", AppCoreDatas.Instance.FTUE_CATEGORY_ID);
			Assert.True(songs.IsSongFree("sunnyloop"));
			Assert.False(songs.IsSongFree("missing"));

			string dlc = Path.Combine(dataFolder, "DLC");
			foreach (string id in songIds)
			{
				Assert.True(File.Exists(Path.Combine(dlc, "SongData", id, id + ".json")), id + " bundle");
				Assert.True(File.Exists(Path.Combine(dlc, "SongData", id, id + "_thumb@2x.jpg")), id + " thumbnail");
				Assert.True(File.Exists(Path.Combine(dlc, "SongBigCover", id + "_BC.jpg")), id + " big cover");
			}
			Assert.Contains("neonstep", File.ReadAllText(Path.Combine(dataFolder, "GameDatas", "SongSave.json")));
		}

		[Fact]
		public void SavedSongsAreNotDownloadedAgainAtTheNextStart()
		{
			StartApp();
			Assert.True(App.RunUntil(CatalogueDownloaded, 30), "catalogue not downloaded");
			App.Stop();

			StartApp();
			// Two fetches of the song list show the catalogue was asked for again on the second
			// start.
			Assert.True(App.RunUntil(() => Requests("/songs/published") == 2 && CatalogueDownloaded(), 30), "catalogue not loaded again");
			// Runs the app for the whole limit of 1 so that a late repeated download would still
			// reach the log before the counts below.
			App.RunUntil(() => false, 1);
			Assert.Equal(1, Requests("/songs/neonstep/bundle.zip"));
			Assert.Equal(1, Requests("/songs/neonstep/assets/app/neonstep_cover.jpg"));
		}

		[Fact]
		public void SongAvatarIsDownloadedOnFirstUse()
		{
			StartApp();
			Assert.True(App.RunUntil(CatalogueDownloaded, 30), "catalogue not downloaded");
			string downloaded = null;
			// Registered before LoadAvatarAsync so that an event raised during the load is not
			// missed.
			EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, id => downloaded = (string)id);

			AvatarPlayerData avatars = AvatarPlayerData.Instance;
			string avatar = avatars.GetAvatarFromSongID("neonstep").ToString();
			var image = new UnityEngine.GameObject("avatar").AddComponent<UnityEngine.UI.RawImage>();
			// Null while the file is not yet in the folder and the download has started; once it
			// is saved, the same call returns a value and sets the texture.
			Assert.Null(avatars.LoadAvatarAsync(avatar, image));
			Assert.True(App.RunUntil(() => downloaded == avatar, 10), "avatar not downloaded");

			Assert.True(avatars.AvatarExistInFolder(avatar));
			Assert.NotNull(avatars.LoadAvatarAsync(avatar, image));
			Assert.NotNull(image.texture);
			Assert.Contains(avatar, File.ReadAllText(Path.Combine(dataFolder, "GameDatas", "AvatarSave.json")));
		}

		[Fact]
		public void SavedPlayerDataIsReadBackAtTheNextStart()
		{
			StartApp();
			string playerId = AppCoreDatas.Instance.PlayerID;
			Assert.False(string.IsNullOrEmpty(playerId));
			for (int i = 1; i <= 6; i++)
				LastDancePlayerData.Instance.SaveScoreAtEndSong(0, i, "song" + i, 1000 * i);
			// Saved only when the app quits.
			DatasManager.Instance.playerSaveJson.hasPermissionBeenDenied = true;
			DatasManager before = DatasManager.Instance;
			App.Stop();

			App.Start(dataFolder);
			DatasManager.PlayerSaveJSON saved = DatasManager.Instance.playerSaveJson;
			// A different instance shows the values below were read from the file, not kept in
			// memory.
			Assert.NotSame(before, DatasManager.Instance);
			Assert.Equal(playerId, saved.playerID);
			Assert.True(saved.hasPermissionBeenDenied);
			// The last five dances, newest first.
			Assert.Equal(new[] { "song6", "song5", "song4", "song3", "song2" }, saved.lastDancesPlayed.Select(d => d.songTitle));
			Assert.Equal(6000, saved.lastDancesPlayed[0].score);
			// The saved card id brings the same dancer card back.
			Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone, 30), "no hello");
			Assert.Equal(playerId, AppCoreDatas.Instance.PlayerID);
		}

		[Fact]
		public void SaveThatCannotBeReadIsNotOverwritten()
		{
			string save = Path.Combine(dataFolder, "GameDatas", "AvatarSave.json");
			Directory.CreateDirectory(Path.GetDirectoryName(save));
			// Cut short, as a write the app did not finish leaves it.
			File.WriteAllText(save, "{\"avatarSave\":[{\"IDAvatar\":\"239\"}");

			StartApp();
			App.Stop();
			// After a start and a stop the file is still byte for byte what was written.
			Assert.Equal("{\"avatarSave\":[{\"IDAvatar\":\"239\"}", File.ReadAllText(save));
		}

		[Fact]
		public void FavouriteIsListedKeptOnTheServerAndRemoved()
		{
			StartApp();
			Assert.True(App.RunUntil(CatalogueDownloaded, 30), "catalogue not downloaded");

			// As the carousel's favourite button does.
			AppCoreDatas.Instance.AddFavouriteSong("neonstep");
			// The local list and the server are both updated, and each is checked on its own
			// below.
			WSManager.Instance.SendAddFavoriteObject("neonstep");
			Assert.True(SongData.Instance.IsSongFavorite("neonstep"));
			Assert.Equal(new[] { "neonstep" }, SongData.Instance.GetCategory(SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES).songs);
			Assert.True(server.WaitFor("favorites now [\"neonstep\"]"), "not kept on the server");

			// The next start gets it back from the server's dancer card.
			App.Stop();
			StartApp();
			Assert.True(App.RunUntil(CatalogueDownloaded, 30), "catalogue not loaded again");
			Assert.Equal(new[] { "neonstep" }, SongData.Instance.GetCategory(SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES).songs);

			AppCoreDatas.Instance.RemoveFavoriteSong("neonstep");
			WSManager.Instance.SendRemoveFavoriteObject("neonstep");
			Assert.True(SongData.Instance.IsFavoriteEmpty());
			Assert.Empty(SongData.Instance.GetCategory(SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES).songs);
			Assert.True(server.WaitFor("favorites now []"), "not removed on the server");
		}

		[Theory]
		[InlineData("200 OK", "null")]
		[InlineData("200 OK", "")]
		[InlineData("404 Not Found", "not found")]
		public void SongListTheServerCannotGiveRejectsTheLoad(string status, string body)
		{
			StartApp();
			Assert.True(App.RunUntil(CatalogueDownloaded, 30), "catalogue not downloaded");

			// Every path gets the same status and body: a literal null, an empty body, or a 404.
			using (var songList = new TinyHttp((path, asked) => (status, Encoding.ASCII.GetBytes(body))))
			{
				Promise load = SongData.Instance.InitSongData(songList.BaseUrl);
				Assert.True(App.RunUntil(() => load.State != PromiseState.Pending, 30), "load not settled");
				Assert.Equal(PromiseState.Rejected, load.State);
				// One request shows the load is rejected without asking again.
				Assert.Equal(1, songList.Asked("/songs/published"));
			}
		}

		[Fact]
		public void NewerSongVersionIsDownloadedAgainAndFailedDownloadsAreRetried()
		{
			StartApp();
			Assert.True(App.RunUntil(CatalogueDownloaded, 30), "catalogue not downloaded");
			string standIn = "http://127.0.0.1:" + server.HttpPort + "/";

			// The stand-in's catalogue at version 2, each bundle and cover failing the first time it is asked.
			TinyHttp mirror = null;
			// Declared first so the handler can read mirror.BaseUrl; the handler only runs once a
			// request arrives, which is after the assignment.
			mirror = new TinyHttp((path, asked) =>
			{
				using (var web = new WebClient())
				{
					if (path == "/songs/published")
						return ("200 OK", Encoding.ASCII.GetBytes(web.DownloadString(standIn + "songs/published").Replace(standIn, mirror.BaseUrl).Replace("\"version\":1", "\"version\":2")));
					// The first request for each bundle or cover fails with 500, so a retry gives
					// the count of 2 checked below; avatar paths never fail, which gives the count
					// of 1.
					bool fail = asked == 0 && !path.Contains("app_avatars");
					return fail ? ("500 Internal Server Error", new byte[0]) : ("200 OK", web.DownloadData(standIn + path.Substring(1)));
				}
			});
			using (mirror)
			{
				Promise load = SongData.Instance.InitSongData(mirror.BaseUrl);
				Assert.True(App.RunUntil(() => SongData.Instance.SortedSongInfo.All(s =>
				{
					var save = SongData.Instance.FindInSongSaveList(s.id);
					// Done only when every song is saved at version 2 and its avatar is back in
					// the folder.
					return save.version == 2 && AvatarPlayerData.Instance.AvatarExistInFolder(AvatarPlayerData.Instance.GetAvatarFromSongID(s.id).ToString());
				}), 30), "songs not updated");
				Assert.Equal(PromiseState.Resolved, load.State);
				Assert.Equal(2, mirror.Asked("/songs/neonstep/bundle.zip"));
				Assert.Equal(2, mirror.Asked("/songs/neonstep/assets/app/neonstep_cover.jpg"));
				// An updated song brings its avatar again.
				Assert.Equal(1, mirror.Asked("/songs/neonstep/assets/app_avatars/239.png"));
			}
		}

		/// <summary>
		/// Answers HTTP requests on a free loopback port: answer(path, times asked before) gives
		/// the status and body.
		/// </summary>
		sealed class TinyHttp : IDisposable
		{
			/// <summary>
			/// Port 0 lets the system choose a free port, which BaseUrl reads back.
			/// </summary>
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			readonly Dictionary<string, int> asked = new Dictionary<string, int>();

			public TinyHttp(Func<string, int, (string status, byte[] body)> answer)
			{
				listener.Start();
				new Thread(() =>
				{
					// Stopping the listener makes the blocked accept throw, and the catch ends the
					// thread.
					try
					{
						while (true)
						{
							using (TcpClient client = listener.AcceptTcpClient())
							{
								NetworkStream stream = client.GetStream();
								var head = new StringBuilder();
								// Reads one byte at a time up to the blank line that ends the
								// headers; request bodies are not read.
								while (!head.ToString().EndsWith("\r\n\r\n"))
									head.Append((char)stream.ReadByte());
								// The second token of a request line such as "GET /songs/published
								// HTTP/1.1" is the path, with any query string included.
								string path = head.ToString().Split(' ')[1];
								// Requests are served one at a time on this single thread, so the
								// count read here is still correct when it is increased below.
								int before = Asked(path);
								lock (asked)
									asked[path] = before + 1;
								var (status, body) = answer(path, before);
								// Content-Length and Connection: close tell the client where the
								// body ends; disposing the client then closes the connection.
								byte[] top = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
								stream.Write(top, 0, top.Length);
								stream.Write(body, 0, body.Length);
							}
						}
					}
					catch (Exception)
					{
						// The listener stopped.
					}
				}) { IsBackground = true }.Start();
			}

			public string BaseUrl
			{
				get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"; }
			}

			public int Asked(string path)
			{
				lock (asked)
					return asked.TryGetValue(path, out int n) ? n : 0;
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}
	}
}
