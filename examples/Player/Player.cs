// The host's part, and no more: it does what the engine does to run the app. It makes the scene's
// objects (the canvas with one object per view, the root object with AppCoreManager and
// AppCoreDatas and its child "OpenIAB"), runs about 60 frames a second until stopped (Ctrl-C, the
// end of its input with "quit", or the seconds given on the command line), and turns the lines
// typed on its input into what a touch screen gives:
//   tap VIEW BUTTON   a tap on the button named BUTTON of the view VIEW
//   back              the back key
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

    public static int Main(string[] args)
    {
        double seconds = args.Length > 0 ? double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : double.MaxValue;
        bool stop = false;
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) input.Enqueue(line); }) { IsBackground = true }.Start();

        BuildScene();
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!stop && clock.Elapsed.TotalSeconds < seconds)
        {
            double now = clock.Elapsed.TotalSeconds;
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
        var canvas = new GameObject("Canvas", typeof(Canvas));
        foreach (Type view in typeof(ControllerView).Assembly.GetTypes().Where(t => typeof(ControllerView).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(ControllerView)))
        {
            var go = new GameObject(view.Name);
            go.SetActive(false);
            go.transform.SetParent(canvas.transform, false);
            go.AddComponent(view);
        }
        var root = new GameObject("AppCore");
        root.SetActive(false);
        new GameObject("OpenIAB").transform.SetParent(root.transform, false);
        Type datas = typeof(AppCoreManager).Assembly.GetType("WelsaRix.AppCoreDatas");
        if (datas != null)
            root.AddComponent(datas);
        root.AddComponent<AppCoreManager>();
        root.SetActive(true);
        return root;
    }

    /// <summary>One line of input; true to stop.</summary>
    public static bool Handle(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        switch (words[0])
        {
            case "tap":
                Button button = Tap(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                UnityEngine.Debug.Log("Player: tap " + line.Substring(3).Trim() + (button == null ? " (no such button shown)" : ""));
                return false;
            case "back":
                UIManager.Instance.ManageBack(true);
                return false;
            case "pause":
            case "resume":
                EngineLoop.ApplicationPause(words[0] == "pause");
                return false;
            case "quit":
                return true;
        }
        UnityEngine.Debug.Log("Player: say tap VIEW BUTTON, back, pause, resume or quit");
        return false;
    }

    /// <summary>A tap reaches a shown, interactable button of a shown view.</summary>
    public static Button Tap(string viewName, string buttonName)
    {
        GameObject view = GameObject.Find("Canvas/" + viewName);
        Button button = view == null ? null : view.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == buttonName && b.interactable);
        if (button != null)
            button.onClick.Invoke();
        return button;
    }
}
