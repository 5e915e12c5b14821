// Stand-in for the game server that the phone controller app talks to over TCP. It is not the
// real server: a small console program that opens one room on loopback, keeps dancer cards in
// memory, answers the app's messages from the request and its own state, plays the TV screen's
// part of a song (songStart, then songEnd scored from what the phones reported), and serves the
// "api" HTTP base it names in hello. Settings come from GAMESERVER_* environment variables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static GameServer.Wire;

namespace GameServer
{
    static class Log
    {
        static readonly object Gate = new object();
        public static void Line(string text) { lock (Gate) { Console.Out.WriteLine(text); Console.Out.Flush(); } }
    }

    class Client
    {
        public int Num;
        public TcpClient Tcp;
        public readonly object SendGate = new object();
        public Card Card;          // set by hello
        public bool InRoom;
        public int Score;          // last total reported for the running song
        public Timer Pinger;
    }

    class Card
    {
        public JObject Data;       // the dancer card as sent to the app
        public long LastRoom;      // last room joined, for auto-pairing
        public long LastRegenTick; // ms
        public bool PersoDiscount, ProcessData;
        public string Id => (string)Data["_id"];
    }

    class Room
    {
        public long Number;
        public string ScreenId;
        public readonly List<Client> Players = new List<Client>(); // first = controller
        public string Song = "";
        public int SongNr;
        public bool Playing;
        public Timer SongTimer;
        public long SongStartedAt;              // ms
        public Client Payer;                    // who paid coins for the song playing (null: free)
        public int PaidOffered, PaidPurchased;
    }

    static class Program
    {
        static int Port, HttpPort, PingSeconds, SongSeconds;
        static string Country, ApiBase;
        static int StartCoins;        // GAMESERVER_COINS: the wallet of a new dancer card
        static string RenewalStatus;  // GAMESERVER_RENEWAL: the renewal status hello gives (e.g. CANCEL)
        static readonly object Gate = new object(); // guards all state below
        static readonly Dictionary<string, Card> Cards = new Dictionary<string, Card>();
        // GAMESERVER_STATE: a file that keeps the dancer cards from one run of the stand-in to the next.
        static readonly string StateFile = Environment.GetEnvironmentVariable("GAMESERVER_STATE");

        static void SaveCards()
        {
            if (StateFile != null) File.WriteAllText(StateFile, JsonConvert.SerializeObject(Cards));
        }
        static readonly Random Rng = new Random();
        static Room TheRoom;
        static int NextClient;
        static object Maintenance; // GAMESERVER_MAINTENANCE "IN,FOR": a window IN seconds after the start, FOR seconds long

        const int RegenCap = 20, RegenAmount = 1, SongCoins = 2; // a song danced to its end gives SongCoins
        const int KcalPerMinute = 6; // what a dance burns
        const long RegenFrequency = 3600000; // one tick an hour

        static int Env(string name, int fallback) =>
            int.TryParse(Environment.GetEnvironmentVariable(name), out var v) ? v : fallback;

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        static void Main()
        {
            Port = Env("GAMESERVER_PORT", 5001);
            HttpPort = Env("GAMESERVER_HTTP_PORT", 5002);
            PingSeconds = Env("GAMESERVER_PING_SECONDS", 30);
            SongSeconds = Env("GAMESERVER_SONG_SECONDS", 10);
            Country = Environment.GetEnvironmentVariable("GAMESERVER_COUNTRY") ?? "FR";
            StartCoins = Env("GAMESERVER_COINS", 10);
            RenewalStatus = Environment.GetEnvironmentVariable("GAMESERVER_RENEWAL") ?? "none";
            ApiBase = "http://127.0.0.1:" + HttpPort + "/";
            var maint = (Environment.GetEnvironmentVariable("GAMESERVER_MAINTENANCE") ?? "").Split(',');
            if (maint.Length == 2 && long.TryParse(maint[0], out var inSeconds) && long.TryParse(maint[1], out var forSeconds))
                Maintenance = new { start = Now() + inSeconds * 1000, end = Now() + (inSeconds + forSeconds) * 1000 };
            long room = Env("GAMESERVER_ROOM", 0);
            if (room <= 0) room = Rng.Next(1000, 1000000);
            TheRoom = new Room { Number = room, ScreenId = "screen-" + Guid.NewGuid().ToString("N").Substring(0, 12) };
            if (StateFile != null && File.Exists(StateFile))
                foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, Card>>(File.ReadAllText(StateFile)))
                    Cards[pair.Key] = pair.Value;

            Log.Line("room " + room);
            new HttpSide(ApiBase, Country).Start(HttpPort);
            foreach (var ip in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
            {
                TcpListener listener;
                try { listener = new TcpListener(ip, Port); listener.Start(); }
                catch (Exception e) { Log.Line("cannot listen on " + ip + ":" + Port + ": " + e.Message); continue; }
                Log.Line("listening on " + ip + ":" + Port);
                new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
            }
            // The screen's part given on a redirected input (a terminal would stop a background
            // job): "kick" (the newest player), "close" (the room) or "favorite SONG".
            string line;
            while (Console.IsInputRedirected && (line = Console.ReadLine()) != null)
                lock (Gate) Command(line.Trim());
            Thread.Sleep(Timeout.Infinite);
        }

        static void Command(string line)
        {
            Room room = TheRoom;
            if (line == "kick" && room.Players.Count > 0)
            {
                var c = room.Players[room.Players.Count - 1];
                Send(c, Msg("playerKicked"));
                Leave(c, "otherPlayerKicked");
            }
            else if (line == "close")
            {
                var players = room.Players.ToList();
                SendAll(players, Msg("roomClosed"));
                foreach (var c in players) c.InRoom = false;
                room.Players.Clear();
                room.Playing = false;
                room.SongTimer?.Dispose();
                room.Song = "";
            }
            else if (line.StartsWith("favorite ") && room.Players.Count > 0)
            {
                // The screen adds a song to the newest player's favourites, and the server tells the phone.
                var c = room.Players[room.Players.Count - 1];
                var favs = (JArray)c.Card.Data["favorites"];
                favs.Add(line.Substring(9));
                SaveCards();
                Send(c, Msg("favoritesUpdated", new { favorites = favs }));
            }
            else if (line != "")
            {
                Log.Line("commands: kick, close, favorite SONG");
            }
        }

        static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                var tcp = listener.AcceptTcpClient();
                tcp.NoDelay = true;
                var c = new Client { Num = Interlocked.Increment(ref NextClient), Tcp = tcp };
                new Thread(() => ClientLoop(c)) { IsBackground = true }.Start();
            }
        }

        static void ClientLoop(Client c)
        {
            Log.Line("[" + c.Num + "] connected from " + c.Tcp.Client.RemoteEndPoint);
            if (PingSeconds > 0)
                c.Pinger = new Timer(_ => Send(c, Msg("ping")), null, PingSeconds * 1000, PingSeconds * 1000);
            try
            {
                var stream = c.Tcp.GetStream();
                string text;
                while ((text = ReadFrame(stream)) != null)
                {
                    JObject msg;
                    try { msg = JObject.Parse(text); }
                    catch (Exception) { Log.Line("[" + c.Num + "] <- unreadable: " + text); continue; }
                    string func = Str(msg, "func") ?? "";
                    Log.Line("[" + c.Num + "] <- " + func);
                    try { lock (Gate) { Handle(c, func, msg); SaveCards(); } }
                    catch (Exception e) { Log.Line("[" + c.Num + "] error in " + func + ": " + e.Message); }
                }
            }
            catch (Exception e) { Log.Line("[" + c.Num + "] read stopped: " + e.Message); }
            c.Pinger?.Dispose();
            lock (Gate) Leave(c);
            try { c.Tcp.Close(); } catch (Exception) { }
            Log.Line("[" + c.Num + "] disconnected");
        }

        static void Send(Client c, JObject msg)
        {
            byte[] frame = Frame(ToJson(msg));
            try
            {
                lock (c.SendGate) c.Tcp.GetStream().Write(frame, 0, frame.Length);
                Log.Line("[" + c.Num + "] -> " + (string)msg["func"]);
            }
            catch (Exception e) { Log.Line("[" + c.Num + "] send " + (string)msg["func"] + " failed: " + e.Message); }
        }

        static void SendAll(IEnumerable<Client> to, JObject msg) { foreach (var c in to.ToList()) Send(c, msg); }

        static void Handle(Client c, string func, JObject m)
        {
            if (c.Card == null && func != "hello" && NeedsCard(func))
            {
                Log.Line("[" + c.Num + "] " + func + " before hello: ignored");
                return;
            }
            Room room = TheRoom;
            switch (func)
            {
                case "hello": Hello(c, m); break;
                case "sync": Send(c, Msg("clientSyncCompleted")); break;
                case "getDancerCard": SendDancerCard(c); break;
                case "updateDancercard": UpdateDancercard(c, m); break;
                case "checkRoomController":
                    Send(c, Msg("roomController", new
                    {
                        error = Long(m, "roomID", -1) == room.Number ? "" : "wrong room",
                        catalogVersion = 1L, __intid = "room-" + room.Number,
                    }));
                    break;
                case "joinRoom": Join(c, m); break;
                case "leaveRoom": Leave(c); break;
                case "registerForAutoPairing": Send(c, Msg("suggestedRoom", new { room = c.Card.LastRoom })); break;

                case "getSongsPrice": Send(c, Msg("getSongsPrice", new { songsPrice = Catalogue.SongsPrice })); break;
                case "getCategories": Send(c, Msg("getCategories", new { data = Catalogue.Categories() })); break;
                case "addSongToFavorites":
                case "removeSongFromFavorites":
                {
                    var favs = (JArray)c.Card.Data["favorites"];
                    string song = Str(m, "song");
                    var had = favs.FirstOrDefault(t => (string)t == song);
                    if (func == "addSongToFavorites" && had == null && song != null) favs.Add(song);
                    if (func == "removeSongFromFavorites") had?.Remove();
                    Log.Line("[" + c.Num + "] favorites now " + ToJson(favs));
                    break;
                }
                case "updateCoinRegenStatus":
                {
                    int gained = Regen(c.Card);
                    Send(c, Msg("updateCoinRegenStatus", new
                    {
                        wallet = c.Card.Data["wallet"], amount = gained,
                        nextRegenInMillisecond = NextRegenMs(c.Card), updated = gained > 0,
                    }));
                    break;
                }

                case "selectSong":
                    if (!c.InRoom) break;
                    room.Song = Str(m, "song") ?? "";
                    SendAll(room.Players, Msg("songSelected", new { song = room.Song, sender = (string)c.Card.Data["pName"], songUnlocked = true }));
                    break;
                case "deselectSong":
                    if (!c.InRoom) break;
                    room.Song = "";
                    SendAll(room.Players, Msg("songDeselected"));
                    break;
                case "navRest":
                    if (c.InRoom)
                        SendAll(room.Players.Where(p => p != c), Msg("navRest", new { song = Str(m, "song"), category = Str(m, "category"), sender = (string)c.Card.Data["publicID"] }));
                    break;
                case "selectCoach":
                    if (c.InRoom) SendAll(room.Players, Msg("coachSelected", new { coach = (int)Long(m, "coach"), player = (string)c.Card.Data["publicID"] }));
                    break;
                case "songLaunch":
                    if (c.InRoom) StartSong(room, Str(m, "token"));
                    break;
                case "virtualPayPerPlayPurchase": PayPerPlay(c, room, m); break;
                case "getPreviewVideo": PreviewVideo(c, m); break; // songs block below
                case "googleValidatePurchase": ValidatePurchase(c, m); break; // shop block below
                case "playerScoredPhone":
                case "playerEndScore":
                    if (room.Playing && Long(m, "songNr", room.SongNr) == room.SongNr) c.Score = (int)Long(m, "totalScore", c.Score);
                    break;
                case "stopSong":
                    if (c.InRoom && room.Playing)
                    {
                        room.Playing = false;
                        room.SongTimer?.Dispose();
                        SendAll(room.Players, Msg("songAborted"));
                        if (room.Payer != null) Refund(room);
                    }
                    break;

                case "setGDPRFields":
                    c.Card.PersoDiscount = (bool?)m["persoDiscount"] ?? false;
                    c.Card.ProcessData = (bool?)m["processData"] ?? false;
                    c.Card.Data["currentDataProtectionPolicy"] = "gdpr"; // the rule the player answered, read at the next boot
                    Send(c, Msg("setGDPRFields", new { err = "" }));
                    break;
                case "getGDPRFields": Send(c, Msg("getGDPRFields", new { persoDiscount = c.Card.PersoDiscount, processData = c.Card.ProcessData })); break;
                case "setCOPPAFields":
                    c.Card.Data["age"] = (int)Long(m, "age", -1);
                    c.Card.Data["currentDataProtectionPolicy"] = "coppa";
                    Send(c, Msg("setCOPPAFields", new { err = "" }));
                    break;
                case "registerDeviceToHouston": Send(c, Msg("registeredDeviceToHouston")); break;
                case "getInGameMessages": Send(c, Msg("getInGameMessages", new { data = InGameMessages.List(ApiBase) })); break;

                case "pong": case "keepalive": case "authenticate": case "notifyData": case "updateDnaData":
                case "PassToDRS": case "popupDisplayedOnClient": case "adViewed": case "discardGhosts": case "getPromos":
                    break; // logged above, nothing to answer
                default:
                    Log.Line("[" + c.Num + "] unknown func '" + func + "': " + ToJson(m));
                    break;
            }
        }

        static readonly string[] NoCardFuncs = { "sync", "pong", "keepalive", "authenticate", "notifyData", "PassToDRS", "getSongsPrice", "getCategories" };
        static bool NeedsCard(string func) => !NoCardFuncs.Contains(func);

        // ---- dancer card ----

        static void Hello(Client c, JObject m)
        {
            string id = Str(m, "text");
            if (string.IsNullOrEmpty(id)) id = Guid.NewGuid().ToString("N").Substring(0, 24);
            if (!Cards.TryGetValue(id, out var card))
                Cards[id] = card = NewCard(id, Str(m, "lang") ?? "en", Str(m, "platform") ?? "android");
            card.Data["session"] = Guid.NewGuid().ToString("N");
            c.Card = card;
            card.Data["renewalData"]["status"] = RenewalStatus;
            Regen(card);
            string api = ApiBase;
            Send(c, Msg("hello", new
            {
                serverTime = Now(), api, protocolVersion = 37, tier = "T1", chromecastAppID = "STANDIN1", _id = id,
                routes = new[]
                {
                    "9001:" + api + "faq", "9002:" + api + "qualtrics/", "9003:" + api + "credits",
                    "9004:" + api + "legal/", "9005:" + api + "licenses", "9006:" + api + "privacy",
                }.Take(Env("GAMESERVER_ROUTES", 6)),
                dancercard = card.Data,
                imageMessagesURL = api + "images/", creditsURL = api + "credits", licensesURL = api + "licenses",
                geoLocation = Country, ip = "127.0.0.1", lang = (string)card.Data["lang"], debug = false,
                scoringParams = new { scalingEnabled = false, clampingEnabled = false, clampValue = 0, thdScaling = 0, slidingWindowsLength = 0, autoAdjust = false },
                cdn = api, houston = api, songsToFilter = new object[0], unlockableSongsAvailable = false,
                authToken = Guid.NewGuid().ToString("N"),
                maintenance = Maintenance,
            }));
            Send(c, Msg("sync", new { sync = new { o = Now() } }));
        }

        static Card NewCard(string id, string lang, string platform)
        {
            var data = JObject.FromObject(new
            {
                publicID = "P" + Rng.Next(10000000, 99999999), session = "", pName = "", avatar = 1,
                averageScore = 0, largestDanceRoom = 0, totalDances = 0, danceStreak = 0, kcalBurned = 0,
                challengesStats = new { victories = 0, defeats = 0 }, country = Country + "_c", globalLevel = 1, _id = id,
                xpInfo = new { globalXP = 0, preXPlevel = 0, nextXPlevel = 1000, completed = 0.0 },
                expiration = 0, renewalDate = 0L, isPlayerVip = false,
                challenges = new { active = new object[0], completed = new object[0], totalRecieved = 0 },
                payedForGame = false, wallet = new { balance = StartCoins, offeredBalance = StartCoins, purchasedBalance = 0 },
                ftueDatas = "", lastScreen = "", satellite = "", lang, vendor = platform, paysForRoom = 0,
                connectedFrom = new { EU = 1 }, nextRegenInMillisecond = (int)RegenFrequency, regenCoinsGained = 0,
                autoCompensate = false,
                coinRegen = new { regenCoinsCap = RegenCap, regenTickFrequency = RegenFrequency, regenTickAmount = RegenAmount, nextRegenInMillisecond = (int)RegenFrequency },
                nbAdFreePlay = 0, dnaData = "", ghostOn = true, inputFirst = false,
                renewalData = new { status = "none", last_status_update_date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") },
                highscores = new object[0], friends = new object[0], unlockedSongs = new string[0],
                unlockedAvatars = new int[0], favorites = new string[0], seenPopup = new { },
                canUseCoins = true, age = -1, currentDataProtectionPolicy = "",
            });
            Log.Line("new dancer card " + id);
            return new Card { Data = data, LastRegenTick = Now() };
        }

        static void SendDancerCard(Client c)
        {
            Send(c, Msg("getDancerCard", new
            {
                dancercard = c.Card.Data,
                compensationInfo = new { execution = 0L, purchasedJD16Bundle = 0, songsUnlocked = 0, avatarsUnlocked = 0, notEligible = 1, songsLevel5orAbove = 0 },
            }));
        }

        static void UpdateDancercard(Client c, JObject m)
        {
            var d = c.Card.Data;
            if (int.TryParse(Str(m, "avatar"), out int avatar)) d["avatar"] = avatar;
            if (Str(m, "pName") != null) d["pName"] = Str(m, "pName");
            if (!string.IsNullOrEmpty(Str(m, "country"))) d["country"] = Str(m, "country");
            if (Str(m, "ftueDatas") != null) d["ftueDatas"] = Str(m, "ftueDatas");
            SendDancerCard(c);
        }

        /// <summary>Adds the coins regenerated since the last tick (up to the cap); returns the gain.</summary>
        static int Regen(Card card)
        {
            long ticks = (Now() - card.LastRegenTick) / RegenFrequency;
            card.LastRegenTick += ticks * RegenFrequency;
            var w = card.Data["wallet"];
            int balance = (int)w["balance"];
            int gain = (int)Math.Max(0, Math.Min(ticks * RegenAmount, RegenCap - balance));
            if (gain > 0)
            {
                w["balance"] = balance + gain;
                w["offeredBalance"] = (int)w["offeredBalance"] + gain;
                card.Data["regenCoinsGained"] = (int)card.Data["regenCoinsGained"] + gain;
            }
            card.Data["nextRegenInMillisecond"] = NextRegenMs(card);
            card.Data["coinRegen"]["nextRegenInMillisecond"] = NextRegenMs(card);
            return gain;
        }

        static int NextRegenMs(Card card) => (int)(RegenFrequency - (Now() - card.LastRegenTick));

        // ---- shop: purchase validation ----

        /// <summary>
        /// googleValidatePurchase: valid when the receipt is the store's JSON for the product named,
        /// purchased (state 0), with the token sent, and the request is signed; the VIP pass then
        /// runs for the length the product id ends with (24.h, 30.d, 3.m, 1.y; a trial's 7.d).
        /// </summary>
        static void ValidatePurchase(Client c, JObject m)
        {
            string product = Str(m, "productId") ?? "", status = Str(m, "status") ?? "buy", token = Str(m, "token") ?? "";
            Log.Line("[" + c.Num + "] validate " + product + " (" + status + "): price_local " + Str(m, "price_local") + " "
                     + Str(m, "currency_local") + ", customer_price_euro " + Str(m, "customer_price_euro"));
            JObject receipt = null;
            try { receipt = JObject.Parse(Str(m, "receipt") ?? ""); } catch (Exception) { }
            var period = System.Text.RegularExpressions.Regex.Matches(product, @"\.(\d+)\.([hdmy])(?=\.|$)").Cast<System.Text.RegularExpressions.Match>().LastOrDefault();
            string err = receipt == null ? "unreadable receipt"
                       : Str(receipt, "productId") != product ? "receipt for another product"
                       : Long(receipt, "purchaseState", -1) != 0 ? "not purchased"
                       : token == "" || Str(receipt, "purchaseToken") != token ? "token does not match the receipt"
                       : string.IsNullOrEmpty(Str(m, "signature")) ? "unsigned"
                       : period == null ? "unknown product" : "";
            if (err != "")
            {
                Send(c, Msg("purchaseInvalid", new { product, err, status }));
                return;
            }
            var d = c.Card.Data;
            int n = int.Parse(period.Groups[1].Value);
            DateTime from = DateTimeOffset.FromUnixTimeMilliseconds(Math.Max(Now(), (long)(double)d["expiration"])).UtcDateTime;
            DateTime until = period.Groups[2].Value == "h" ? from.AddHours(n) : period.Groups[2].Value == "d" ? from.AddDays(n)
                           : period.Groups[2].Value == "m" ? from.AddMonths(n) : from.AddYears(n);
            long expiration = new DateTimeOffset(until).ToUnixTimeMilliseconds();
            long renewalDate = product.Contains(".sub") ? expiration : 0;
            d["expiration"] = expiration;
            d["renewalDate"] = renewalDate;
            d["isPlayerVip"] = true;
            d["payedForGame"] = true;
            Send(c, Msg("purchaseValid", new
            {
                product, expiration, renewalDate, balance = (int)d["wallet"]["balance"], status, error = "", renewalData = d["renewalData"],
            }));
        }

        // ---- songs: preview video ----

        /// <summary>getPreviewVideo: the address of the song's preview (the stand-in serves no video).</summary>
        static void PreviewVideo(Client c, JObject m)
        {
            var song = Catalogue.Find(Str(m, "song"));
            if (song != null)
                Send(c, Msg("previewVideo", new { url = ApiBase + "songs/" + song.Id + "/preview.mp4", cookie = "", song = song.Id }));
        }

        // ---- room ----

        static void Join(Client c, JObject m)
        {
            Room room = TheRoom;
            if (Long(m, "roomID", -1) != room.Number)
            {
                Send(c, Msg("joinRoom", new { error = m["roomID"] == null ? "no room given" : "wrong room" }));
                return;
            }
            bool isNew = !c.InRoom;
            if (isNew) { room.Players.Add(c); c.InRoom = true; c.Score = 0; }
            c.Card.LastRoom = room.Number;
            c.Card.Data["lastScreen"] = room.ScreenId;
            int count = room.Players.Count;
            if ((int)c.Card.Data["largestDanceRoom"] < count) c.Card.Data["largestDanceRoom"] = count;
            var ctrl = room.Players[0].Card.Data;
            Send(c, Msg("playerJoined", new
            {
                inProgress = room.Playing, roomID = room.Number, trialMode = false,
                controller = (string)ctrl["publicID"], controllerName = (string)ctrl["pName"], controllerAvatar = (int)ctrl["avatar"],
                controllerGlobalLevel = (int)ctrl["globalLevel"], controllerCountry = (string)ctrl["country"],
                isController = room.Players[0] == c, song = room.Song, isPlayingAd = false, isPlayingTutorial = false,
                lastScreen = room.ScreenId, isRoomVip = false, isPlayerVip = (bool)c.Card.Data["isPlayerVip"],
                numberOfPlayersInRoom = count,
                secondScreenInfo = new
                {
                    browser = new { name = "StandIn", version = 1L, major = 1 }, engine = new { name = "StandIn", version = 1 },
                    os = new { name = "Linux", version = 1 }, device = new { model = "stand-in screen" }, cpu = new { architecture = "amd64" },
                },
            }));
            if (isNew)
                SendAll(room.Players.Where(p => p != c), Msg("otherPlayerJoined", new { isRoomVip = false, otherPlayerVip = (bool)c.Card.Data["isPlayerVip"] }));
        }

        static void Leave(Client c, string notice = "otherPlayerLeft")
        {
            Room room = TheRoom;
            if (!c.InRoom) return;
            bool wasController = room.Players[0] == c;
            room.Players.Remove(c);
            c.InRoom = false;
            SendAll(room.Players, Msg(notice, new { isRoomVip = false }));
            if (room.Players.Count == 0)
            {
                room.Playing = false;
                room.SongTimer?.Dispose();
                room.Song = "";
            }
            else if (wasController)
            {
                var d = room.Players[0].Card.Data;
                var nc = new { name = (string)d["pName"], avatar = (int)d["avatar"], country = (string)d["country"], globalLevel = (int)d["globalLevel"] };
                foreach (var p in room.Players.ToList())
                    Send(p, Msg("controllerChanged", new { isController = p == room.Players[0], newController = nc }));
            }
        }

        // ---- the TV screen's part of a song ----

        static void PayPerPlay(Client c, Room room, JObject m)
        {
            var w = c.Card.Data["wallet"];
            int balance = (int)w["balance"], offered = (int)w["offeredBalance"];
            var song = Catalogue.Find(room.Song) ?? Catalogue.Find(Str(m, "trade"));
            string err = !c.InRoom ? "not in a room" : room.Playing ? "a song is playing" : song == null ? "unknown song"
                       : balance < Catalogue.SongsPrice ? "not enough coins" : "";
            if (err != "")
            {
                Send(c, Msg("virtualPayPerPlayPurchase", new { balance, err, token = "" }));
                return;
            }
            int fromOffered = Math.Min(offered, Catalogue.SongsPrice), fromPurchased = Catalogue.SongsPrice - fromOffered;
            w["balance"] = balance - Catalogue.SongsPrice;
            w["offeredBalance"] = offered - fromOffered;
            w["purchasedBalance"] = (int)w["purchasedBalance"] - fromPurchased;
            Send(c, Msg("virtualPayPerPlayPurchase", new
            {
                balance = (int)w["balance"], err = "", spentOffered = fromOffered, spentPurchased = fromPurchased,
                unlockedAvatars = new int[0], token = song.Id,
            }));
            StartSong(room, song.Id);
            room.Payer = c;
            room.PaidOffered = fromOffered;
            room.PaidPurchased = fromPurchased;
        }

        /// <summary>A song paid with coins and stopped: its price goes back to the payer's wallet.</summary>
        static void Refund(Room room)
        {
            var c = room.Payer;
            var w = c.Card.Data["wallet"];
            int paid = room.PaidOffered + room.PaidPurchased;
            w["balance"] = (int)w["balance"] + paid;
            w["offeredBalance"] = (int)w["offeredBalance"] + room.PaidOffered;
            w["purchasedBalance"] = (int)w["purchasedBalance"] + room.PaidPurchased;
            room.Payer = null;
            Log.Line("[" + c.Num + "] refunded " + paid + " coins, balance " + (int)w["balance"]);
            Send(c, Msg("updateCoinRegenStatus", new
            {
                wallet = w, amount = paid, nextRegenInMillisecond = NextRegenMs(c.Card), updated = true,
            }));
        }

        static void StartSong(Room room, string token)
        {
            var song = Catalogue.Find(token) ?? Catalogue.Find(room.Song);
            if (song == null || room.Playing)
            {
                Log.Line("song not started: " + (room.Playing ? "a song is already playing" : "unknown song '" + token + "'"));
                return;
            }
            room.Song = song.Id;
            room.SongNr++;
            room.Playing = true;
            room.Payer = null;
            foreach (var p in room.Players) p.Score = 0;
            long now = Now();
            room.SongStartedAt = now;
            // The screen plays its tutorial before the countdown.
            SendAll(room.Players, Msg("tutorialStarted", new { song = song.Id }));
            SendAll(room.Players, Msg("tutorialEnded", new { song = song.Id }));
            SendAll(room.Players, Msg("countdownStarted", new { song = song.Id }));
            SendAll(room.Players, Msg("songStart", new
            {
                songStart = now, songName = song.Id, songNr = room.SongNr, coachNbr = song.Coaches, videoDelay = 0,
                reportScore = true, inRoomCounter = room.Players.Count, racetrackColor = "#ff3399", scoreWhenLeftRoom = 0,
                serverTimeWhenSongStarted = now,
            }));
            int nr = room.SongNr;
            room.SongTimer?.Dispose();
            room.SongTimer = new Timer(_ => { lock (Gate) EndSong(room, nr); }, null, Math.Max(0, SongSeconds) * 1000, Timeout.Infinite);
        }

        static void EndSong(Room room, int songNr)
        {
            if (!room.Playing || room.SongNr != songNr) return;
            room.Playing = false;
            var ranked = room.Players.OrderByDescending(p => p.Score).ToList();
            for (int i = 0; i < ranked.Count; i++)
            {
                var p = ranked[i];
                var d = p.Card.Data;
                int score = Math.Max(0, Math.Min(13333, p.Score));
                int xpBefore = (int)d["xpInfo"]["globalXP"], xpAfter = xpBefore + 100 + score / 20;
                int levelBefore = xpBefore / 1000 + 1, levelAfter = xpAfter / 1000 + 1;
                int dances = (int)d["totalDances"];
                d["averageScore"] = ((int)d["averageScore"] * dances + score) / (dances + 1);
                d["totalDances"] = dances + 1;
                d["kcalBurned"] = (int)d["kcalBurned"] + (int)Math.Round((Now() - room.SongStartedAt) / 1000.0 * KcalPerMinute / 60);
                d["globalLevel"] = levelAfter;
                float completed = (xpAfter % 1000) / 1000f;
                d["xpInfo"] = JObject.FromObject(new { globalXP = xpAfter, preXPlevel = (levelAfter - 1) * 1000, nextXPlevel = levelAfter * 1000, completed });
                d["wallet"]["balance"] = (int)d["wallet"]["balance"] + SongCoins;
                d["wallet"]["offeredBalance"] = (int)d["wallet"]["offeredBalance"] + SongCoins;
                var highs = (JArray)d["highscores"];
                var best = highs.FirstOrDefault(h => (string)h["song"] == room.Song);
                if (best == null) highs.Add(JObject.FromObject(new { score, song = room.Song, level = 1, prevXPLevel = 0, nextXPLevel = 0, completed = 0.0, xp = 0 }));
                else if ((int)best["score"] < score) best["score"] = score;
                Send(p, Msg("songEnd", new
                {
                    playerID = (string)d["publicID"], scaledScore = score, rank = i + 1, nbPlayers = ranked.Count,
                    xpDetails = new
                    {
                        start = new { level = levelBefore, xp = xpBefore, startBracket = (levelBefore - 1) * 1000, endBracket = levelBefore * 1000 },
                        end = new { level = levelAfter, xp = xpAfter, startBracket = (levelAfter - 1) * 1000, endBracket = levelAfter * 1000 },
                        completed,
                    },
                    rewards = new[] { new { reason = "songCompleted", type = "coins", value = SongCoins, songLevel = 0 } },
                }));
                SendDancerCard(p);
            }
        }
    }
}
