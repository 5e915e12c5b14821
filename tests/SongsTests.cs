/*
 * Follows a player through pairing, song choice, launch, dancing, song end, the dancer card editor
 * and move scoring, against a GameServer built for each test whose settings can set song length.
 * Start waits for hello and a non-empty catalogue, then for clientSyncCompleted, so each test that
 * uses it begins synced. Pair joins the server's room; StartPairedOnSunnyloop adds sunnyloop's
 * downloaded bundle and makes it current; ChooseOnCoverFlow taps a cover twice. Tap fails the test
 * when Player.Tap returns null. Two tests call App.Start alone and use no server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using Xunit;

namespace Tests
{
    /// <summary>Pairing, song choice, launch, song end, dancer card and scoring, as the app joins them.</summary>
    public class SongsTests : IDisposable
    {
        GameServer server;

        void Start(params string[] settings)
        {
            server = new GameServer(settings);
            App.Start();
            // HelloDone alone is not enough here: the song list must be filled as well.
            Assert.True(App.RunUntil(() => ConnectionManager.Instance.HelloDone && SongData.Instance.SortedSongInfo.Count > 0, 30), "no catalogue");
            Assert.True(server.WaitFor("-> clientSyncCompleted"));
        }

        public void Dispose()
        {
            App.Stop();
            if (server != null)
                server.Dispose();
        }

        static T View<T>(ControllerViewID id) where T : ControllerView
        {
            return UIManager.Instance.GetController<T>(id);
        }

        static void Tap(string view, string button)
        {
            Assert.NotNull(Player.Tap(view, button));
        }

        void Pair()
        {
            ConnectionManager.Instance.SendCheckRoomController(long.Parse(server.Room));
            // Only IsPaired is awaited; the room flag is left to the tests.
            Assert.True(App.RunUntil(() => AppCoreDatas.Instance.IsPaired), "not paired");
        }

        /// <summary>Started with songs of the seconds given and paired, sunnyloop's bundle downloaded and current.</summary>
        void StartPairedOnSunnyloop(int songSeconds)
        {
            Start("GAMESERVER_SONG_SECONDS=" + songSeconds);
            Pair();
            // The moves file's path under the download folder. The file's presence marks
            // sunnyloop's bundle as downloaded, awaited for up to 20.
            string moves = DownloadContentManager.Instance.GetFullPath(SongData.songDataFolderPath + "sunnyloop/sunnyloop.json");
            Assert.True(App.RunUntil(() => File.Exists(moves), 20), "no bundle");
            GameManager.Instance.SetCurrentSongID("sunnyloop", "allsongs");
        }

        /// <summary>The cover flow shown with its rows, the song tapped once (centred) and again (chosen).</summary>
        void ChooseOnCoverFlow(string songId)
        {
            UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
            // The tap is retried inside RunUntil because the cover rows may not exist yet. The
            // first tap that finds the cover centres the song.
            Assert.True(App.RunUntil(() => Player.Tap("CoverFlowView", songId) != null), "no cover for " + songId);
            Assert.True(App.RunUntil(() => GameManager.Instance.CurrentSongID == songId && View<CoverExpandView>(ControllerViewID.CoverExpandView).IsShowed), "not centred");
            // A second tap on the centred cover chooses it.
            Tap("CoverFlowView", songId);
        }

        [Fact]
        public void RoomNumberTypedOnKeyPadAndValidatedJoinsTheRoom()
        {
            Start();
            var onBoarding = View<OnBoardingView>(ControllerViewID.OnBoardingView);
            bool onBoarded = false;
            // The callback is replaced so the test can see on-boarding end.
            onBoarding.CallbackOnBoarded = () => onBoarded = true;
            UIManager.Instance.ShowView(onBoarding);
            // The condition never holds, so this runs 0.2 s of frames to let the view finish
            // showing.
            App.RunUntil(() => false, 0.2);

            // The room number goes straight into the key pad's Code, and the validation button
            // sends it.
            onBoarding.GetComponentInChildren<KeyPad>().Code = server.Room;
            Tap("OnBoardingView", "validationBtn");

            Assert.True(App.RunUntil(() => onBoarded), "not on-boarded");
            Assert.True(server.WaitFor("<- checkRoomController"));
            Assert.True(AppCoreDatas.Instance.IsPaired);
            Assert.Equal(long.Parse(server.Room), AppCoreDatas.Instance.roomNumber);
            Assert.False(onBoarding.IsShowed);
        }

        [Fact]
        public void QRCodeOfAnotherRoomIsToldWrong()
        {
            Start();
            var onBoarding = View<OnBoardingView>(ControllerViewID.OnBoardingView);
            UIManager.Instance.ShowView(onBoarding);
            App.RunUntil(() => false, 0.2);

            // The scanned text ends with a room number one above the server's, so the app must
            // report a wrong room.
            onBoarding.GetComponentInChildren<QRCodeDecodeController>().Scan("http://screen.example/room/" + (long.Parse(server.Room) + 1));

            Assert.True(App.RunUntil(() => View<WrongRoomPopup>(ControllerViewID.WrongRoomPopup).IsShowed), "no wrong room popup");
            Assert.False(AppCoreDatas.Instance.IsPaired);
            Assert.True(onBoarding.IsShowed);

            // OK, and the right room scanned next on the same screen joins it.
            Tap("WrongRoomPopup", "okButton");
            // The on-boarding view, still shown, takes the next scan.
            onBoarding.GetComponentInChildren<QRCodeDecodeController>().Scan("http://screen.example/room/" + server.Room);
            Assert.True(App.RunUntil(() => AppCoreDatas.Instance.IsPaired), "not paired");
        }

        [Fact]
        public void SelectingASongSendsSelectSongAndSongSelectedSetsTheCurrentSong()
        {
            Start();
            Pair();

            ChooseOnCoverFlow("neonstep");

            Assert.True(server.WaitFor("<- selectSong"));
            // After selectSong the lobby shows, with neonstep as the current song.
            Assert.True(App.RunUntil(() => UIManager.Instance.CurrentPage == ControllerViewID.LobbyView), "no lobby");
            Assert.Equal("neonstep", GameManager.Instance.CurrentSongID);
        }

        [Fact]
        public void LaunchFromTheSongCardMarksTheCoverFlowTutorialDone()
        {
            Start();
            Pair();
            ChooseOnCoverFlow("neonstep");
            Assert.True(App.RunUntil(() => View<SongCardView>(ControllerViewID.SongCardView).IsShowed), "no song card");
            // The cover-flow tutorial must still be pending before the launch.
            Assert.False(UIManager.Instance.IsFTUECoverflowLimitedDone());

            Tap("SongCardView", "Coach1");
            Assert.True(App.RunUntil(() => server.Log.Any(l => l.Contains("-> coachSelected"))), "no coach");
            // Start can only be tapped once every input lock is released after the coach pick.
            Assert.True(App.RunUntil(() => UIManager.Instance.InputsLocksCount == 0), "inputs locked");
            // The screen's tutorial before the song (tutorialStarted / tutorialEnded) ends the cover flow's.
            Tap("SongCardView", "startButton");
            Assert.True(App.RunUntil(() => UIManager.Instance.IsFTUECoverflowLimitedDone()), "cover flow tutorial not done");
            Assert.Contains(server.Log, l => l.Contains("-> tutorialEnded"));
            // Either page counts, because the loading view may already have passed by the time of
            // the check.
            Assert.True(App.RunUntil(() => UIManager.Instance.CurrentPage == ControllerViewID.SongLoadingView || UIManager.Instance.CurrentPage == ControllerViewID.DanceView), "no song loading");
        }

        [Fact]
        public void SongCardShownAgainReusesTheCoachesOfEachLine()
        {
            Start();
            var card = View<SongCardView>(ControllerViewID.SongCardView);
            // A layout of one coach a line: neonstep's two coaches take two lines.
            card.maxCoachPerLine = 1;
            GameManager.Instance.SetCurrentSongID("neonstep", "allsongs");
            // The card is shown twice. Each show must hold exactly two coaches, not the first
            // show's coaches plus new ones.
            for (int shown = 0; shown < 2; shown++)
            {
                UIManager.Instance.ShowView(card);
                Assert.True(App.RunUntil(() => card.State == ControllerState.Idle), "no song card");
                Assert.Equal(2, card.GetComponentsInChildren<CoachInSelection>().Length);
                UIManager.Instance.HideView(card);
                // Waiting for Hidden makes the second show start from a hidden view.
                Assert.True(App.RunUntil(() => card.State == ControllerState.Hidden), "song card still shown");
            }
        }

        [Fact]
        public void OneSongStartStartsTheDanceOnce()
        {
            Start();
            Pair();
            ChooseOnCoverFlow("neonstep");
            Assert.True(App.RunUntil(() => View<SongCardView>(ControllerViewID.SongCardView).IsShowed), "no song card");
            Tap("SongCardView", "Coach1");
            Assert.True(App.RunUntil(() => UIManager.Instance.InputsLocksCount == 0), "inputs locked");
            // The screen moves the video start as soon as the song starts: a second start would undo it.
            SongStart start = null;
            // The shift is applied on the SongStart that arrives. For example, with songStart
            // 10000 the dance must keep GameStartTime at 10500 and not go back to 10000.
            EventManager.Instance.RegisterEvent(this, EventSignal.SongStart, s => { start = (SongStart)s; GameManager.Instance.AdjustGameStartTime(500); });
            Tap("SongCardView", "startButton");

            var loading = View<SongLoadingView>(ControllerViewID.SongLoadingView);
            // Both the SongStart event and the shown loading view must be seen together.
            Assert.True(App.RunUntil(() => start != null && loading.IsShowed), "no song loading");
            Assert.True(App.RunUntil(() => !loading.IsShowed && UIManager.Instance.CurrentPage == ControllerViewID.DanceView), "no dance");
            Assert.Equal(start.songStart + 500, GameManager.Instance.GameStartTime);
        }

        [Fact]
        public void ASearchChoiceIsSelectedOverThePendingTutorial()
        {
            Start();
            Pair();
            Assert.False(UIManager.Instance.IsFTUECoverflowLimitedDone());
            var search = View<SearchView>(ControllerViewID.SearchView);
            UIManager.Instance.ShowView(search);
            App.RunUntil(() => false, 0.2);
            // onEndEdit is invoked with "waltz", as when typing in the field ends, so the search
            // runs.
            search.GetComponentsInChildren<InputField>().First(f => f.name == "searchField").onEndEdit.Invoke("waltz");
            Tap("SearchView", "paperwaltz");

            Assert.True(App.RunUntil(() => View<CoverExpandView>(ControllerViewID.CoverExpandView).IsShowed), "no cover");
            // Half a second more passes, and the pending tutorial must not have replaced
            // paperwaltz as the current song.
            App.RunUntil(() => false, 0.5);
            Assert.Equal("paperwaltz", GameManager.Instance.CurrentSongID);
        }

        [Fact]
        public void SongLoadingViewGoesBackToTheCoverFlowWhenNoSongStartComes()
        {
            // No server is started, so the loading view waits for a song start that never comes.
            App.Start();
            EngineLoop.RunFrame(0.1f);
            UIManager.Instance.ShowView(ControllerViewID.SongLoadingView);
            EngineLoop.RunFrame(0.1f);

            // After the view is shown, 0.1 s plus nineteen 1 s frames make 19.1 s and the page
            // stays. One more second makes 20.1 s, and the short frame after it lets the change
            // appear. The limit therefore falls after 19.1 s and by 20.1 s.
            for (int i = 0; i < 19; i++)
                EngineLoop.RunFrame(1f);
            Assert.Equal(ControllerViewID.SongLoadingView, UIManager.Instance.CurrentPage);
            EngineLoop.RunFrame(1f);
            EngineLoop.RunFrame(0.1f);
            Assert.Equal(ControllerViewID.CoverFlowView, UIManager.Instance.CurrentPage);
        }

        [Fact]
        public void SongEndStoresTheLevelAndTheLastDance()
        {
            // One-second songs let the song end arrive well within the limit of 10.
            Start("GAMESERVER_SONG_SECONDS=1");
            Pair();
            GameManager.Instance.SetCurrentSongID("sunnyloop", "allsongs");
            var ended = new List<object>();
            // ended.Add is the handler, so each SongEnd payload is kept in order.
            EventManager.Instance.RegisterEvent(this, EventSignal.SongEnd, ended.Add);
            int coins = AppCoreDatas.Instance.Coins;

            ConnectionManager.Instance.SendSongLaunched("sunnyloop");

            Assert.True(App.RunUntil(() => ended.Count > 0, 10), "no song end");
            SongEnd end = (SongEnd)ended[0];
            AppCoreDatas datas = AppCoreDatas.Instance;
            // Level, xp, coins and the last dance all follow the SongEnd payload. Coins rise by
            // the sum of the rewards of type "coins": for example, 10 coins and rewards of 5 and 3
            // give 18.
            Assert.Equal(end.xpDetails.end.level, datas.PlayerLevel);
            Assert.Equal(end.xpDetails.end.xp, datas.XPInfoValue.globalXP);
            Assert.Equal(1, datas.PlayerRank);
            Assert.Equal(coins + end.rewards.Where(r => r.type == "coins").Sum(r => r.value), datas.Coins);
            // Entry 0 holds the dance that just ended; rank and ranking are 1 for this lone
            // player.
            LastDancePlayed last = DatasManager.Instance.playerSaveJson.lastDancesPlayed[0];
            Assert.Equal("Sunny Loop", last.songTitle);
            Assert.Equal(end.scaledScore, last.score);
            Assert.Equal(1, last.ranking);
        }

        [Fact]
        public void BlankNicknameIsRefusedAndAnotherIsSent()
        {
            Start();
            Assert.True(server.WaitFor("<- updateDancercard"));
            // Counted after the first card update, so the end can demand exactly one more.
            int sent = server.Log.Count(l => l.Contains("<- updateDancercard"));
            string name = AppCoreDatas.Instance.PlayerName;
            var popup = View<EditDancerCardPopupView>(ControllerViewID.EditDancerCardPopup);
            UIManager.Instance.ShowView(popup);
            App.RunUntil(() => false, 0.2);
            InputField nameField = popup.GetComponentsInChildren<InputField>().First(f => f.name == "playerEditName");

            // A name made only of spaces keeps the popup open and leaves the old name in place.
            nameField.text = "   ";
            Tap("EditDancerCardPopupView", "saveBtn");
            App.RunUntil(() => false, 0.5);
            Assert.True(popup.IsShowed);
            Assert.Equal(name, AppCoreDatas.Instance.PlayerName);

            nameField.text = "Dancer";
            Tap("EditDancerCardPopupView", "saveBtn");
            Assert.True(App.RunUntil(() => !popup.IsShowed), "popup still shown");
            Assert.Equal("Dancer", AppCoreDatas.Instance.PlayerName);
            Assert.True(App.RunUntil(() => server.Log.Count(l => l.Contains("<- updateDancercard")) > sent), "not sent");
            // Exactly one more update: the refused blank name sent none.
            Assert.Equal(sent + 1, server.Log.Count(l => l.Contains("<- updateDancercard")));
        }

        /// <summary>The edit popup shown, an avatar of its grid tapped, then the flag tab and a flag.</summary>
        static EditDancerCardPopupView PickOnEditPopup(string avatar, string flag)
        {
            var popup = View<EditDancerCardPopupView>(ControllerViewID.EditDancerCardPopup);
            UIManager.Instance.ShowView(popup);
            App.RunUntil(() => false, 0.2);
            // The avatar and the flag are button names on the popup. The flag tab gets 0.2 s to
            // show before a flag is tapped.
            Tap("EditDancerCardPopupView", avatar);
            Tap("EditDancerCardPopupView", "flagToggle");
            App.RunUntil(() => false, 0.2);
            Tap("EditDancerCardPopupView", flag);
            return popup;
        }

        [Fact]
        public void AvatarAndFlagPickedAreSavedOnTheServer()
        {
            Start();
            Assert.True(server.WaitFor("<- updateDancercard"));
            PickOnEditPopup("239", "DE_c");
            Tap("EditDancerCardPopupView", "saveBtn");

            // The server's card comes back with what it was sent: the avatar and the country ("DE").
            Assert.True(App.RunUntil(() => AppCoreDatas.Instance.FlagID == "DE"), "country not saved");
            Assert.Equal(239, AppCoreDatas.Instance.AvatarID);
            // The dancer card shows the player's avatar (a 1x1 image of the catalogue).
            UIManager.Instance.ShowView(ControllerViewID.DancerCardPopup);
            // The ?. operators keep the check false while either the avatar or its texture is
            // missing.
            Assert.True(App.RunUntil(() => UnityEngine.Object.FindObjectOfType<PlayerAvatar>()?.GetComponent<RawImage>().texture?.width == 1), "avatar not shown");
        }

        [Fact]
        public void BackFromTheEditPopupRestoresTheAvatarAndFlag()
        {
            Start();
            Assert.True(server.WaitFor("<- updateDancercard"));
            // A player who has danced a song to its end: before that, back is refused.
            UIManager.Instance.SetFTUESavedData("{\"states\":[{\"state\":\"SongCompleteDone\",\"val\":\"1\"}]}");
            int avatar = AppCoreDatas.Instance.AvatarID;
            string flag = AppCoreDatas.Instance.FlagID;
            var popup = PickOnEditPopup("380", "IT_c");
            // Picking changes the app data at once, before any save. Here FlagID holds the
            // button's name IT_c, while after a save the test above reads the bare country.
            Assert.Equal(380, AppCoreDatas.Instance.AvatarID);
            Assert.Equal("IT_c", AppCoreDatas.Instance.FlagID);

            // ManageBack(true) acts as back: the popup closes, and the avatar and flag read before
            // the picks come back.
            UIManager.Instance.ManageBack(true);
            Assert.True(App.RunUntil(() => !popup.IsShowed), "popup still shown");
            Assert.Equal(avatar, AppCoreDatas.Instance.AvatarID);
            Assert.Equal(flag, AppCoreDatas.Instance.FlagID);
        }

        [Fact]
        public void ScoringManagerScoresAMoveAfterLoadAndCloseReportsForASongNeverLoaded()
        {
            App.Start();
            // A fresh name from a GUID, so no earlier file or loaded state can match this song.
            string song = "song" + Guid.NewGuid().ToString("N");
            string classifier = DownloadContentManager.Instance.GetFullPath(BasicFunc.getSongClassfierSource(song, "move1"));
            Directory.CreateDirectory(Path.GetDirectoryName(classifier));
            // A three-byte file is written where getSongClassfierSource points, and Load must
            // return true for it.
            File.WriteAllBytes(classifier, new byte[] { 1, 2, 3 });
            JDCScoringManager scoring = JDCScoringManager.Instance;
            // Twenty samples 0.05 s apart cover 0 to 0.95 s. still keeps x at 0, while dancing
            // flips x between 0 and 1 on each sample.
            var still = Enumerable.Range(0, 20).Select(i => new BufferedMove { time = i * 0.05, x = 0, y = -1, z = 0 }).ToList();
            var dancing = Enumerable.Range(0, 20).Select(i => new BufferedMove { time = i * 0.05, x = i % 2, y = -1, z = 0 }).ToList();

            Assert.True(scoring.Load(song, "move1"));
            // Both are scored over the same 0 to 1000 window. The moving one must get rating 4
            // with energy factor 1, the still one rating 0 with raw score 0.
            ScoreResult moved = scoring.ScoreMove(song, "move1", 0, 1000, dancing);
            ScoreResult stood = scoring.ScoreMove(song, "move1", 0, 1000, still);

            Assert.Equal(4, moved.rating);
            Assert.Equal(1f, moved.energyFactor);
            Assert.Equal(0, stood.rating);
            Assert.Equal(0f, stood.rawScore);
            // Close returns true even for a song that was never loaded.
            Assert.True(scoring.Close("never" + song));
            Assert.True(scoring.Close(song));
        }

        [Fact]
        public void TheDanceReportsItsMovesAndTheRecapGoesBackToTheCoverFlow()
        {
            StartPairedOnSunnyloop(3);
            UIManager.Instance.ShowView(ControllerViewID.SongLoadingView);
            ConnectionManager.Instance.SendSongLaunched("sunnyloop");

            // The phone shaken: the accelerometer swings from frame to frame.
            Assert.True(App.RunUntil(() => { Input.acceleration = new Vector3(Time.frameCount % 2, 0f, -1f); return server.Log.Any(l => l.Contains("-> songEnd")); }), "no song end");
            // A still reading is set back for the rest of the test.
            Input.acceleration = new Vector3(0f, 0f, -1f);
            Assert.True(App.RunUntil(() => server.Log.Any(l => l.Contains("<- playerEndScore"))), "no end score");
            // Besides the end score, per-move scores must have been sent during the dance.
            Assert.Contains(server.Log, l => l.Contains("<- playerScoredPhone"));
            Assert.True(GameManager.Instance.TotalScore > 0);
            Assert.True(App.RunUntil(() => UIManager.Instance.CurrentPage == ControllerViewID.RecapScoreView), "no recap");
            Assert.True(GameManager.Instance.ScoreFromServer > 0);
            // The recap gets up to 40 to end by itself and return to the cover flow.
            Assert.True(App.RunUntil(() => UIManager.Instance.CurrentPage == ControllerViewID.CoverFlowView, 40), "recap not over");

            // The dancer card shows the dance's figures from the player's data.
            Assert.True(App.RunUntil(() => AppCoreDatas.Instance.TotalDances == 1), "no dancer card after the dance");
            UIManager.Instance.ShowView(ControllerViewID.DancerCardPopup);
            Text[] figures = View<DancerCardPopupView>(ControllerViewID.DancerCardPopup).GetComponentsInChildren<Text>();
            Assert.Contains(figures, t => t.text == "Sunny Loop");
            // After one dance, the totalDances text reads "1".
            Assert.Equal("1", figures.First(t => t.name == "totalDances").text);
        }

        [Fact]
        public void TheSecondSongsRecapShowsItsOwnLevelGauge()
        {
            StartPairedOnSunnyloop(1);
            // Passing true includes inactive objects, so the gauge is found while the recap is not
            // shown, and the same Image is read after both songs.
            Image gauge = View<RecapScoreView>(ControllerViewID.RecapScoreView).GetComponentsInChildren<Image>(true).First(i => i.name == "fillLevelImage");

            // Two launches of sunnyloop in turn. After the loop the gauge must read 0.2 × 0.1775 =
            // 0.0355, checked to 4 decimal places.
            for (int song = 0; song < 2; song++)
            {
                UIManager.Instance.ShowView(ControllerViewID.SongLoadingView);
                ConnectionManager.Instance.SendSongLaunched("sunnyloop");
                // Each one-second song must reach the recap within 20.
                Assert.True(App.RunUntil(() => UIManager.Instance.CurrentPage == ControllerViewID.RecapScoreView, 20), "no recap");
                // The header's animation event at the end of its show.
                UnityEngine.Object.FindObjectOfType<HeaderStep>().OnComplete();
                Assert.True(App.RunUntil(() => UIManager.Instance.CurrentPage == ControllerViewID.CoverFlowView, 40), "recap not over");
            }

            // Still, each song gives 100 xp of level 1's 1000: the gauge ends at 200 xp, a fifth of a level.
            Assert.Equal(0.2f * 0.1775f, gauge.fillAmount, 4);
        }
    }
}
