// Stand-in for the game server (not the real one): its made-up catalogue and the small HTTP
// side that serves the "api" base named in hello (song list, bundles, blank covers, geo, pages).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    class Song
    {
        public string Id, Name, Artist;
        public int Duration, Coaches;
        public string[] CatIds;
        public byte R, G, B; // cover colour
    }

    static class Catalogue
    {
        public const int SongsPrice = 5;

        public static readonly Song[] Songs =
        {
            new Song { Id = "sunnyloop", Name = "Sunny Loop", Artist = "The Stand-Ins", Duration = 180, Coaches = 1, CatIds = new[] { "freesongs", "allsongs" }, R = 250, G = 200, B = 40 },
            new Song { Id = "neonstep", Name = "Neon Step", Artist = "Loopback Crew", Duration = 200, Coaches = 2, CatIds = new[] { "allsongs", "newsongs" }, R = 220, G = 40, B = 200 },
            new Song { Id = "paperwaltz", Name = "Paper Waltz", Artist = "Localhost Trio", Duration = 160, Coaches = 4, CatIds = new[] { "newsongs" }, R = 40, G = 160, B = 230 },
        };

        public static Song Find(string id) =>
            Songs.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase));

        public static JArray Categories()
        {
            // The free songs outside the first dance's category (FTUE), which goes once danced, come first.
            var cats = new[] { ("freesongs", "Free songs", true, "FREE"), ("allsongs", "All songs", true, "FTUE"), ("newsongs", "New songs", false, "NEW") };
            var list = new JArray();
            for (int i = 0; i < cats.Length; i++)
            {
                var (id, name, free, tracking) = cats[i];
                list.Add(JObject.FromObject(new
                {
                    id, pos = i, songs = Songs.Where(s => s.CatIds.Contains(id)).Select(s => s.Id).ToArray(),
                    name, freeToPlay = free, trackingId = tracking,
                }));
            }
            return list;
        }

        public static JArray Published(string apiBase)
        {
            var list = new JArray();
            foreach (var s in Songs)
                list.Add(JObject.FromObject(new
                {
                    id = s.Id, duration = s.Duration, artist = s.Artist, avatars = Avatars(s),
                    credits = new[] { "Made up for the stand-in server" }, coaches = s.Coaches, version = 1L,
                    name = s.Name, @base = apiBase + "songs/" + s.Id, app_avatars = apiBase + "songs/" + s.Id + "/assets/app_avatars", catIds = s.CatIds,
                }));
            return list;
        }

        public static byte[] Bundle(Song s)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                // The moves: one every two seconds from the first, four named moves in turn, each with its classifier file.
                var moves = Enumerable.Range(0, s.Duration / 2).Select(i => new { name = "move" + i % 4, time = 1000 + i * 2000, duration = 1500 }).ToArray();
                using (var w = new StreamWriter(zip.CreateEntry(s.Id + ".json").Open(), new UTF8Encoding(false)))
                    w.Write(Wire.ToJson(JObject.FromObject(new { id = s.Id, name = s.Name, artist = s.Artist, coaches = s.Coaches, moves })));
                foreach (string move in moves.Select(m => m.name).Distinct())
                    using (var w = new StreamWriter(zip.CreateEntry(move + ".msm").Open())) w.Write("stand-in classifier " + move);
            }
            return ms.ToArray();
        }

        // ---- data: the avatar each song gives and the blank images a song's bundle holds ----
        static readonly int[] AvatarIds = { 67, 239, 371 };

        /// <summary>The avatar a song gives (one of the app's base avatars), served under its app_avatars.</summary>
        public static int[] Avatars(Song s) => new[] { AvatarIds[Array.IndexOf(Songs, s) % AvatarIds.Length] };

        /// <summary>The bundle with the song's blank images: cover, thumbnail and one per coach.</summary>
        public static byte[] BundleWithImages(Song s)
        {
            var ms = new MemoryStream();
            byte[] bundle = Bundle(s);
            ms.Write(bundle, 0, bundle.Length);
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Update, true))
            {
                var names = new List<string> { s.Id + "_cover.jpg", s.Id + "_thumb@2x.jpg" };
                for (int i = 1; i <= s.Coaches; i++) names.Add(s.Id + "_coach_" + i + "@2x.png");
                byte[] png = Png(s.R, s.G, s.B);
                foreach (string name in names)
                    using (var e = zip.CreateEntry(name).Open()) e.Write(png, 0, png.Length);
            }
            return ms.ToArray();
        }
        // ---- end of data block ----

        /// <summary>A 1x1 RGB PNG of one colour, built byte by byte.</summary>
        public static byte[] Png(byte r, byte g, byte b)
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(ms, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
            Chunk(ms, "IDAT", Wire.ZlibCompress(new byte[] { 0, r, g, b }));
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            WriteBE(s, (uint)data.Length);
            s.Write(typed, 0, typed.Length);
            WriteBE(s, Crc32(typed));
        }

        static void WriteBE(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte x in data)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }

    // ---- in-game messages (getInGameMessages) and their blank images under "images/" (services) ----
    static class InGameMessages
    {
        static readonly string[][] Messages =
        {
            // id, name, weight, deep link, text; listed lightest first, the app shows the heaviest first
            new[] { "vippass", "VIP pass", "10", "welsarix://ShopView", "Every song, every day: the VIP pass." },
            new[] { "newsong", "New song", "20", "welsarix://CoverFlowView?categoryID=newsongs&songID=neonstep", "A new song to dance: Neon Step." },
        };

        public static JArray List(string apiBase)
        {
            var list = new JArray();
            foreach (var m in Messages)
            {
                string image = apiBase + "images/" + m[0] + ".png";
                list.Add(JObject.FromObject(new
                {
                    id = m[0], name = m[1], weight = int.Parse(m[2]), deepLink = m[3], messageType = "popup", text = m[4], forced = false,
                    images = new[] { new { width = 1, height = 1, adminUrl = image, publicUrl = image } },
                }));
            }
            return list;
        }

        public static bool IsImage(string file) => Messages.Any(m => file == m[0] + ".png");
    }

    /// <summary>A tiny HTTP/1.1 responder: GET (and HEAD) only, one request per connection.</summary>
    class HttpSide
    {
        readonly string _apiBase, _country;

        public HttpSide(string apiBase, string country) { _apiBase = apiBase; _country = country; }

        public void Start(int port)
        {
            foreach (var ip in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
            {
                TcpListener listener;
                try { listener = new TcpListener(ip, port); listener.Start(); }
                catch (Exception e) { Log.Line("http: cannot listen on " + ip + ":" + port + ": " + e.Message); continue; }
                Log.Line("http listening on " + ip + ":" + port);
                new Thread(() =>
                {
                    while (true)
                    {
                        var c = listener.AcceptTcpClient();
                        new Thread(() => Serve(c)) { IsBackground = true }.Start();
                    }
                }) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    string head = ReadHead(stream);
                    if (head == null) return;
                    string[] first = head.Split('\n')[0].Trim().Split(' ');
                    string method = first[0], path = first.Length > 1 ? first[1] : "/";
                    int q = path.IndexOf('?');
                    if (q >= 0) path = path.Substring(0, q);
                    string type;
                    byte[] body = Route(method, path, out type);
                    int status = body == null ? 404 : 200;
                    if (body == null) { body = Encoding.ASCII.GetBytes("not found\n"); type = "text/plain"; }
                    Log.Line("http " + method + " " + path + " -> " + status);
                    string h = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + type +
                               "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    var hb = Encoding.ASCII.GetBytes(h);
                    stream.Write(hb, 0, hb.Length);
                    if (method != "HEAD") stream.Write(body, 0, body.Length);
                    stream.Flush();
                }
            }
            catch (Exception e) { Log.Line("http error: " + e.Message); }
        }

        static string ReadHead(NetworkStream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 16384)
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n') break;
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        byte[] Route(string method, string path, out string type)
        {
            type = "application/json";
            if (method != "GET" && method != "HEAD") return null;
            string[] parts = path.Trim('/').Split('/');
            if (path == "/songs/published") return Ascii(Wire.ToJson(Catalogue.Published(_apiBase)));
            if (path == "/geo") return Ascii(Wire.ToJson(JObject.FromObject(new { country = _country, tier = "T1" })));
            if (parts.Length >= 3 && parts[0] == "songs")
            {
                var song = Catalogue.Find(parts[1]);
                if (song == null) return null;
                if (parts.Length == 3 && parts[2] == "bundle.zip") { type = "application/zip"; return Catalogue.BundleWithImages(song); }
                if (parts.Length == 5 && parts[2] == "assets" && parts[3] == "app" &&
                    string.Equals(parts[4], song.Id + "_cover.jpg", StringComparison.OrdinalIgnoreCase))
                { type = "image/png"; return Catalogue.Png(song.R, song.G, song.B); }
                if (parts.Length == 5 && parts[2] == "assets" && parts[3] == "app_avatars" &&
                    Catalogue.Avatars(song).Any(a => parts[4] == a + ".png"))
                { type = "image/png"; return Catalogue.Png(song.R, song.G, song.B); } // data block: avatars
                return null;
            }
            if (parts.Length == 2 && parts[0] == "images" && InGameMessages.IsImage(parts[1])) { type = "image/png"; return Catalogue.Png(255, 255, 255); }
            // The web pages named in the hello routes, and the tablet's page.
            if (new[] { "faq", "qualtrics", "credits", "legal", "licenses", "privacy", "tablet" }.Contains(parts[0]))
            {
                type = "text/html";
                return Ascii("<html><body><h1>" + parts[0] + "</h1><p>Stand-in game server page.</p></body></html>");
            }
            return null;
        }

        static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);
    }
}
