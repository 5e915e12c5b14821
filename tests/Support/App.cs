using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Tests
{
    /// <summary>The app as the host starts it, with its own data folder, and frames run in real time.</summary>
    public static class App
    {
        public static string NewDataFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "welsarix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Builds the host's scene, which wakes AppCoreManager; a second start may reuse a data folder.</summary>
        public static void Start(string dataFolder = null)
        {
            Environment.SetEnvironmentVariable(Application.DataPathSetting, dataFolder ?? NewDataFolder());
            Player.BuildScene();
        }

        /// <summary>What the app writes on the console while the action runs.</summary>
        public static string Log(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        public static void Stop()
        {
            EngineLoop.Quit();
        }

        /// <summary>Runs frames (about 60 a second of real time) until the condition holds; false after the time-out.</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                EngineLoop.RunFrame(1f / 60f);
                Thread.Sleep(5);
            }
            return true;
        }
    }
}
