/*
 * Starts the stubs/GameServer executable under mono as a child process, gives it two free loopback
 * ports through its environment, and collects its output lines into a locked log. The constructor
 * blocks until the log shows the server listening, reads the room name from the "room " line, then
 * sets two process environment variables that point the app at the socket port and at the HTTP geo
 * endpoint. Tests wait on log text with WaitFor and send it lines with Command. Dispose clears
 * both variables and kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The game server stand-in (stubs/GameServer) in its own process, on free loopback ports, and
    /// the settings that point the app at it.
    /// </summary>
    public sealed class GameServer : IDisposable
    {
        public const string ServerSetting = "WELSARIX_GAME_SERVER";
        public const string GeoSetting = "WELSARIX_GEO_URL";

        readonly Process process;
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Each field initializer asks FreePort for a port the OS had free at that moment, before
        /// the child process is started.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly int HttpPort = FreePort();
        public string Room { get; private set; }

        public GameServer(params string[] settings)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "..", "server", "GameServer.exe");
            var info = new ProcessStartInfo("mono", "\"" + Path.GetFullPath(exe) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            info.EnvironmentVariables["GAMESERVER_PORT"] = Port.ToString();
            info.EnvironmentVariables["GAMESERVER_HTTP_PORT"] = HttpPort.ToString();
            // Each setting is NAME=value, split at the first '=' so any later '=' stays in the
            // value; for example "GAMESERVER_MAINTENANCE=10,600" sets GAMESERVER_MAINTENANCE to
            // "10,600". A setting with no '=' gets the whole string as its value.
            foreach (string s in settings)
                info.EnvironmentVariables[s.Split('=')[0]] = s.Substring(s.IndexOf('=') + 1);
            process = Process.Start(info);
            // The handler runs on a reader thread, so every access to log takes its lock; a null
            // Data marks the end of the stream and is skipped.
            process.OutputDataReceived += (o, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            process.BeginOutputReadLine();
            if (!WaitFor("listening on 127.0.0.1:" + Port, 20))
                throw new InvalidOperationException("the game server stand-in did not start");
            // First throws if no line starts with "room ", so that line must already be logged by
            // the time listening is seen; Substring(5) drops the prefix.
            lock (log) Room = log.First(l => l.StartsWith("room ")).Substring(5).Trim();
            Environment.SetEnvironmentVariable(ServerSetting, "127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable(GeoSetting, "http://127.0.0.1:" + HttpPort + "/geo");
        }

        /// <summary>A line on the stand-in's input (kick, close).</summary>
        public void Command(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public string[] Log
        {
            get { lock (log) return log.ToArray(); }
        }

        /// <summary>Waits (in real time, no frames) for a line of the server's log holding the text.</summary>
        public bool WaitFor(string text, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                // Log copies the list under the lock on each poll, so the search never walks a
                // list the reader thread is changing.
                if (Log.Any(l => l.Contains(text))) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public void Dispose()
        {
            // The variables are cleared so that a later App.Start in this process no longer points
            // at this server; WaitForExit is capped at 5 s.
            Environment.SetEnvironmentVariable(ServerSetting, null);
            Environment.SetEnvironmentVariable(GeoSetting, null);
            if (!process.HasExited) process.Kill();
            process.WaitForExit(5000);
        }

        static int FreePort()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped right away, which
            // leaves the number for the child to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
