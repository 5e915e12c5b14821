// Stand-in for the Unity engine (not the engine itself): Time, Debug, Mathf, PlayerPrefs,
// Application and the attributes the scripts put on fields. See the README.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>The frame clock: it moves by the time each frame is given (EngineLoop.RunFrame).</summary>
    public static class Time
    {
        static readonly object gate = new object();
        static float _time;
        static float _delta = 1f / 60f;
        static int _frames;

        public static float time
        {
            get { lock (gate) return _time; }
        }

        /// <summary>
        /// Gives the frame clock, the same as time, where Unity's value is wall-clock seconds that
        /// also move within a frame and ignore timeScale.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { lock (gate) return _time; }
        }

        public static float deltaTime
        {
            get { lock (gate) return _delta; }
        }

        public static int frameCount
        {
            get { lock (gate) return _frames; }
        }

        /// <summary>
        /// Nothing here reads it: Advance adds the full delta, whereas in Unity time and deltaTime
        /// are scaled by it.
        /// </summary>
        public static float timeScale = 1f;

        internal static void Advance(float delta)
        {
            lock (gate)
            {
                _delta = delta;
                _time += delta;
                _frames++;
            }
        }
    }

    /// <summary>The engine's log, written to the console.</summary>
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string level, object message)
        {
            lock (gate)
            {
                Console.WriteLine(level + message);
                Console.Out.Flush();
            }
        }

        public static void Log(object message)
        {
            Write(string.Empty, message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception: ", exception);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(string.Empty, string.Format(format, args));
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }
    }

    /// <summary>Saved to a file in the data folder (Application.persistentDataPath), on every change.</summary>
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static string loadedFrom;
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (path != loadedFrom)
            {
                loadedFrom = path;
                values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
                    : new Dictionary<string, object>();
            }
            return values;
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                object v;
                // A value saved as another type goes through Convert.ChangeType, so it is
                // converted or throws, where Unity returns the default value.
                return Values().TryGetValue(key, out v) && v != null ? (T)Convert.ChangeType(v, typeof(T)) : defaultValue;
            }
        }

        static void Set(string key, object value)
        {
            lock (gate)
            {
                if (value == null) Values().Remove(key);
                else Values()[key] = value;
                Save();
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, defaultValue);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static bool HasKey(string key)
        {
            lock (gate) return Values().ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Set(key, null);
        }

        public static void Save()
        {
            lock (gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom ?? Path.Combine(Application.persistentDataPath, "x")));
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Values()));
            }
        }
    }

    public static class Application
    {
        /// <summary>The setting that names the data folder; the folder "data" in the working folder when unset.</summary>
        public const string DataPathSetting = "WELSARIX_DATA_PATH";

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathSetting);
                return Path.GetFullPath(string.IsNullOrEmpty(path) ? "data" : path);
            }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>The "cache" folder in the data folder.</summary>
        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(persistentDataPath, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version
        {
            // Fixed, where Unity gives the version set in the player settings.
            get { return "1.0.0"; }
        }

        public static RuntimePlatform platform
        {
            // Always Android, whatever machine runs the program.
            get { return RuntimePlatform.Android; }
        }

        public static NetworkReachability internetReachability
        {
            // Fixed, where Unity reports the device's actual network state.
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        /// <summary>
        /// Nothing here reads it, so frames are not capped as Unity would cap them.
        /// </summary>
        public static int targetFrameRate = -1;

        /// <summary>The app closes at the end of the frame (EngineLoop.Quit).</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.AtEndOfFrame(() =>
            {
                EngineLoop.Quit();
                EngineLoop.QuitRequested = true;
            });
        }

        /// <summary>No browser here: the URL is printed.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        public RequireComponent(Type type)
        {
            types = new[] { type };
        }

        public RequireComponent(Type type, Type type2)
        {
            types = new[] { type, type2 };
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [System.Serializable]
    public class UnityEvent
    {
        readonly System.Collections.Generic.List<UnityAction> listeners = new System.Collections.Generic.List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0>
    {
        readonly System.Collections.Generic.List<UnityAction<T0>> listeners = new System.Collections.Generic.List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
                call(arg0);
        }
    }
}
