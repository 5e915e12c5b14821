// Stand-in for the game server (not the real one): the wire format shared with the phone app.
// A frame is 4 ASCII base-36 characters holding bodyLength | (2 << 17), then a zlib body
// (RFC 1950) of the JSON text. JSON messages are flat objects with "func" as the first key.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    static class Wire
    {
        const int HeaderSize = 4;
        const int LengthMask = 131071; // low 17 bits
        const int Strategy = 2;
        const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string ToBase36(int value)
        {
            var sb = new StringBuilder();
            do { sb.Insert(0, Digits[value % 36]); value /= 36; } while (value > 0);
            return sb.ToString().PadLeft(HeaderSize, '0');
        }

        public static int FromBase36(string text)
        {
            int value = 0;
            foreach (char c in text.ToLowerInvariant())
            {
                int d = Digits.IndexOf(c);
                if (d < 0) throw new FormatException("bad base-36 header: " + text);
                value = value * 36 + d;
            }
            return value;
        }

        public static byte[] ZlibCompress(byte[] data)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78); ms.WriteByte(0x9C);
            using (var ds = new DeflateStream(ms, CompressionMode.Compress, true))
                ds.Write(data, 0, data.Length);
            uint adler = Adler32(data);
            ms.WriteByte((byte)(adler >> 24)); ms.WriteByte((byte)(adler >> 16));
            ms.WriteByte((byte)(adler >> 8)); ms.WriteByte((byte)adler);
            return ms.ToArray();
        }

        public static byte[] ZlibDecompress(byte[] body)
        {
            if (body.Length < 2) throw new InvalidDataException("zlib body too short");
            using (var input = new MemoryStream(body, 2, body.Length - 2))
            using (var ds = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                ds.CopyTo(output);
                return output.ToArray();
            }
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            return (b << 16) | a;
        }

        /// <summary>Compact JSON with every non-ASCII character escaped.</summary>
        public static string ToJson(JToken token)
        {
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = Formatting.None, StringEscapeHandling = StringEscapeHandling.EscapeNonAscii })
                token.WriteTo(w);
            return sw.ToString();
        }

        public static byte[] Frame(string json)
        {
            byte[] body = ZlibCompress(Encoding.ASCII.GetBytes(json));
            if (body.Length > LengthMask) throw new InvalidOperationException("message too big for one frame");
            byte[] header = Encoding.ASCII.GetBytes(ToBase36(body.Length | (Strategy << 17)));
            var frame = new byte[HeaderSize + body.Length];
            Array.Copy(header, frame, HeaderSize);
            Array.Copy(body, 0, frame, HeaderSize, body.Length);
            return frame;
        }

        /// <summary>Reads one frame; null when the peer closed the stream.</summary>
        public static string ReadFrame(NetworkStream stream)
        {
            byte[] header = ReadExactly(stream, HeaderSize);
            if (header == null) return null;
            int length = FromBase36(Encoding.ASCII.GetString(header)) & LengthMask;
            byte[] body = ReadExactly(stream, length);
            if (body == null) return null;
            return Encoding.UTF8.GetString(ZlibDecompress(body));
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0) return null;
                done += n;
            }
            return buffer;
        }

        /// <summary>A message: "func" first, then the payload's properties in order.</summary>
        public static JObject Msg(string func, object payload = null)
        {
            var o = new JObject(new JProperty("func", func));
            if (payload != null)
                foreach (var p in (payload as JObject ?? JObject.FromObject(payload)).Properties())
                    o.Add(p.Name, p.Value.DeepClone());
            return o;
        }

        public static string Str(JObject o, string key)
        {
            var t = o[key];
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        public static long Long(JObject o, string key, long fallback = 0)
        {
            long v;
            return long.TryParse(Str(o, key), out v) ? v : fallback;
        }
    }
}
