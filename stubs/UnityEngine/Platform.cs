// Stand-in for the Unity engine (not the engine itself): the device as the scripts ask about it (a portrait phone with no touches), Resources, GL and Camera, with plain values.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown,
    }

    /// <summary>A portrait phone screen of 1080 x 1920.</summary>
    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 420f; } }
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait = true;
        public static bool autorotateToPortraitUpsideDown = true;
        public static bool autorotateToLandscapeLeft = true;
        public static bool autorotateToLandscapeRight = true;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "stand-in"; } }
        public static string operatingSystem { get { return "Android OS (stand-in)"; } }
        public static string graphicsDeviceVendor { get { return "none"; } }
        public static string graphicsDeviceName { get { return "none"; } }
        public static bool supportsRenderTextures { get { return true; } }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }

        /// <summary>Made once and kept in the data folder, so it stays the same for that folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "deviceUniqueIdentifier");
                lock (typeof(SystemInfo))
                {
                    if (File.Exists(path)) return File.ReadAllText(path).Trim();
                    string id = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(Application.persistentDataPath);
                    File.WriteAllText(path, id);
                    return id;
                }
            }
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    /// <summary>No touch screen here: no touches and no keys (the host turns its input lines into taps on buttons).</summary>
    public static class Input
    {
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Portrait; } }
        /// <summary>The accelerometer, in g: a phone at rest reads gravity; a test or host may move it.</summary>
        public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);

        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    /// <summary>No vibrator: a vibration is logged.</summary>
    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }

    /// <summary>No packaged resources here: Load finds nothing, LoadAll only blank flags; unloading is done at once.</summary>
    public static class Resources
    {
        /// <summary>The flags' folder ("Flags/flags") holds no art here, only these blank textures named like a dancer card's country.</summary>
        static readonly string[] BlankFlags = { "FR_c", "DE_c", "ES_c", "GB_c", "IT_c", "US_c" };

        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            bool flags = path == "Flags/flags" && typeof(T).IsAssignableFrom(typeof(Texture2D));
            return Array.ConvertAll(flags ? BlankFlags : new string[0], flag => (T)(Object)new Texture2D(1, 1) { name = flag });
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }
    }

    /// <summary>No renderer: plug-in render events go nowhere.</summary>
    public static class GL
    {
        public static void IssuePluginEvent(IntPtr callback, int eventID)
        {
        }
    }

    /// <summary>No renderer: a camera maps screen points to world points unchanged (as a screen-space overlay does).</summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Object.FindObjectOfType<Camera>(); }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>The element's rect, as the canvas would draw it (no pixel snapping to do here).</summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
        {
            return rectTransform.rect;
        }
    }
}
