// The host's part, and no more: it does what the engine does to run the app. It makes the scene's
// objects (the canvas with the full-screen video container and one blank object per view; the root
// object with AppCoreDatas and AppCoreManager, and its child "OpenIAB" with the store), runs about
// 60 frames a second until stopped (Ctrl-C, "quit", the app quitting, or the seconds given on the
// command line), and turns the lines typed on its input into what a touch screen gives:
//   tap VIEW NAME     a tap on the button or toggle of the view VIEW named NAME (or labelled NAME)
//   scan TEXT         the text the QR camera of the shown view sees
//   type VIEW FIELD TEXT  the keyboard's text in the text field FIELD of the view VIEW, the edit ended
//   slide VIEW NAME VALUE a drag of the slider NAME of the view VIEW to VALUE
//   shake / shake off the phone moved as a dancing phone moves, every frame until off
//   notification LINK the player opening the app from a notification that carries LINK
//   back              the back key (to the web view shown, if any, as on the device)
//   pause / resume    the app going to the background and back
//   quit              closing the app
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;

public static class Player
{
    static readonly ConcurrentQueue<string> input = new ConcurrentQueue<string>();
    static bool shaking;

    public static int Main(string[] args)
    {
        double seconds = args.Length > 0 ? double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : double.MaxValue;
        bool stop = false;
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Enqueue(line); }) { IsBackground = true }.Start();

        EngineLoop.SceneLoaded = () => BuildScene();
        BuildScene();
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!stop && !EngineLoop.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
        {
            double now = clock.Elapsed.TotalSeconds;
            if (shaking) Input.acceleration = new Vector3(2f * (float)Math.Sin(now * 6 * Math.PI), 0f, -1f);
            EngineLoop.RunFrame((float)(now - last));
            last = now;
            if (Time.frameCount % 600 == 0)
                UnityEngine.Debug.Log("Player: frame " + Time.frameCount);
            string line;
            while (input.TryDequeue(out line))
                stop |= Handle(line.Trim());
            Thread.Sleep(Math.Max(0, (int)((now + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000)));
        }
        UnityEngine.Debug.Log("Player: stopped after " + Time.frameCount + " frames");
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>The scene: the canvas and its views first (hidden), then the root object, whose AppCoreManager starts the app.</summary>
    public static GameObject BuildScene()
    {
        var canvas = EngineLoop.Blank(new GameObject("Canvas", typeof(Canvas)));
        var video = new GameObject("FullScreenVideo") { tag = "FullScreenVideoTag" };
        video.transform.SetParent(canvas.transform, false);
        new GameObject("Container").transform.SetParent(video.transform, false);
        video.AddComponent<ContainerFullScreenVideo>();
        foreach (Type view in typeof(ControllerView).Assembly.GetTypes().Where(t => typeof(ControllerView).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(ControllerView)))
        {
            var go = EngineLoop.Blank(new GameObject(view.Name));
            go.SetActive(false);
            go.transform.SetParent(canvas.transform, false);
            go.AddComponent(view);
        }
        var root = new GameObject("AppCore");
        root.SetActive(false);
        var store = new GameObject("OpenIAB");
        store.transform.SetParent(root.transform, false);
        store.AddComponent<OnePF.OpenIABManager>();
        root.AddComponent<AppCoreDatas>();
        root.GetComponent<AppCoreDatas>().maxLevel = 5; // the recap's five level boxes
        root.AddComponent<AppCoreManager>();
        root.SetActive(true);
        SceneParts(canvas);
        return root;
    }

    /// <summary>
    /// What the scene sets on the views' parts: the age gate's slider takes whole years up to 99, the home
    /// screen holds its HomeLoading. Started as a tablet (WELSARIX_TABLET=1), the tablet's screen is
    /// placed over the views, its parts blank.
    /// </summary>
    static void SceneParts(GameObject canvas)
    {
        Slider age = canvas.transform.Find("COPPAPopup/ageSlider").GetComponent<Slider>();
        age.wholeNumbers = true;
        age.maxValue = 99;
        canvas.transform.Find("HomeView").GetComponentInChildren<HomeLoading>(true);
        if (Environment.GetEnvironmentVariable("WELSARIX_TABLET") != "1") return;
        var tablet = EngineLoop.Blank(new GameObject("SecondScreen"));
        tablet.transform.SetParent(canvas.transform, false);
        tablet.AddComponent<SecondScreen>();
        tablet.transform.Find("retryButton").SetParent(tablet.transform.Find("errorPopup"), false);
    }

    /// <summary>One line of input; true to stop.</summary>
    public static bool Handle(string line)
    {
        try
        {
            return Act(line);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    static bool Act(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        switch (words[0])
        {
            case "tap":
                Selectable tapped = Tap(words.Length > 1 ? words[1] : "", words.Length > 2 ? string.Join(" ", words.Skip(2)) : "");
                UnityEngine.Debug.Log("Player: tap " + line.Substring(3).Trim() + (tapped == null ? " (no such button shown)" : ""));
                return false;
            case "scan":
                foreach (QRCodeDecodeController camera in GameObject.Find("Canvas").GetComponentsInChildren<QRCodeDecodeController>())
                    camera.Scan(words.Length > 1 ? words[1] : "");
                UnityEngine.Debug.Log("Player: " + line);
                return false;
            case "type":
                InputField field = Shown<InputField>(words);
                if (field != null)
                {
                    field.text = words.Length > 3 ? string.Join(" ", words.Skip(3)) : "";
                    field.onEndEdit.Invoke(field.text);
                }
                UnityEngine.Debug.Log("Player: type " + line.Substring(4).Trim() + (field == null ? " (no such field shown)" : ""));
                return false;
            case "slide":
                Slider slider = Shown<Slider>(words);
                if (slider != null)
                    slider.value = float.Parse(words.Length > 3 ? words[3] : "0", System.Globalization.CultureInfo.InvariantCulture);
                UnityEngine.Debug.Log("Player: slide " + line.Substring(5).Trim() + (slider == null ? " (no such slider shown)" : ""));
                return false;
            case "shake":
                shaking = words.Length == 1 || words[1] != "off";
                Input.acceleration = new Vector3(0f, 0f, -1f);
                UnityEngine.Debug.Log("Player: " + (shaking ? "the phone shakes" : "the phone lies still"));
                return false;
            case "notification":
                EngineLoop.ApplicationPause(true);
                NotificationManager.Instance.OnNotificationOpened(words.Length > 1 ? words[1] : "");
                EngineLoop.ApplicationPause(false);
                return false;
            case "back":
                UniWebView page = UnityEngine.Object.FindObjectOfType<UniWebView>();
                if (page != null)
                    page.PressKey(UniWebView.BackKeyCode);
                else
                    UIManager.Instance.ManageBack(true);
                UnityEngine.Debug.Log("Player: back" + (page != null ? " to the web view" : ""));
                return false;
            case "pause":
            case "resume":
                EngineLoop.ApplicationPause(words[0] == "pause");
                return false;
            case "quit":
                return true;
        }
        UnityEngine.Debug.Log("Player: say tap VIEW BUTTON, scan TEXT, type VIEW FIELD TEXT, slide VIEW NAME VALUE, shake, shake off, notification LINK, back, pause, resume or quit");
        return false;
    }

    /// <summary>The shown, interactable control named words[2] of the shown view words[1].</summary>
    static T Shown<T>(string[] words) where T : Selectable
    {
        GameObject shown = GameObject.Find("Canvas/" + (words.Length > 1 ? words[1] : ""));
        return shown == null ? null : shown.GetComponentsInChildren<T>().FirstOrDefault(f => f.interactable && words.Length > 2 && f.name == words[2]);
    }

    /// <summary>
    /// A tap reaches a shown, interactable button or toggle of a shown view, found by its object's
    /// name or by the text of its label; a toggle flips.
    /// </summary>
    public static Selectable Tap(string viewName, string name)
    {
        GameObject view = GameObject.Find("Canvas/" + viewName);
        Selectable target = view == null ? null : view.GetComponentsInChildren<Selectable>()
            .Where(b => b.interactable && (b is Button || b is Toggle))
            .OrderBy(b => b.name == name ? 0 : 1)
            .FirstOrDefault(b => b.name == name || b.GetComponentsInChildren<Text>().Any(t => t.text == name));
        if (target is Button button)
            button.onClick.Invoke();
        else if (target is Toggle toggle)
            toggle.isOn = !toggle.isOn;
        return target;
    }
}
