using System;
using System.IO;
using System.Linq;
using Backend;
using Gamelogic.Grids;
using Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as one run, driven as a player would: scenes, buttons, taps and the back key.
/// </summary>
public static class App {
    public static BackendServer Backend { get; private set; }
    /// <summary>The tip that the resource loader showed at start.</summary>
    public static string BootTip { get; private set; }
    /// <summary>The highest value that the resource loader's bar showed at start.</summary>
    public static float BootProgress { get; private set; }
    /// <summary>The titles of the popups open once the Menu was up.</summary>
    public static string[] BootPopups { get; private set; }

    /// <summary>Starts the game once, from the first scene up to the Menu, on a fresh data folder.</summary>
    public static void Boot() {
        if (Backend != null) {
            return;
        }
        string data = Path.Combine(Path.GetTempPath(), "wordpuzzle-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Firebase.Storage.FirebaseStorage.LocalFolder = Path.Combine(data, "storage");
        EngineHost.Start(data);
        Backend = new BackendServer { Version = Application.version };
        Constants.backEndUrl = Backend.Start();
        GameScenes.Register();
        EngineHost.Run(() => SceneManager.LoadScene(GameScenes.First));
        Until(() => {
            var tip = GameObject.Find("Tip");
            BootTip = BootTip ?? (tip != null ? tip.GetComponent<Text>().text : null);
            var bar = GameObject.Find("ResourceLoader(Clone)");
            BootProgress = bar != null ? Math.Max(BootProgress, bar.GetComponentInChildren<Slider>().value) : BootProgress;
            return SceneManager.GetActiveScene().name == "Menu";
        });
        Frames(5);
        BootPopups = Popups().Select(p => p.title != null ? p.title.text : p.name).ToArray();
    }

    public static void Frames(int n) {
        EngineHost.RunFrames(n);
    }

    /// <summary>Runs frames until done holds; fails the test when it never does.</summary>
    public static void Until(Func<bool> done, int maxFrames = 2000) {
        Assert.True(EngineHost.RunUntil(done, maxFrames), "timed out waiting");
    }

    /// <summary>Loads a scene as the game does and waits until it is up.</summary>
    public static void Load(string scene) {
        Boot();
        EngineHost.Run(() => SceneManager.LoadScene(scene));
        Until(() => SceneManager.GetActiveScene().name == scene);
        Frames(2);
    }

    public static T Find<T>(string name) where T : Component {
        var go = GameObject.Find(name);
        Assert.True(go != null, name + " not found");
        return go.GetComponent<T>();
    }

    /// <summary>Clicks a visible, interactable button and lets a frame pass.</summary>
    public static void Click(Button button) {
        Assert.True(button.gameObject.activeInHierarchy && button.interactable, button.name + " can't be clicked");
        EngineHost.Run(() => button.onClick.Invoke());
        Frames(1);
    }

    public static void Click(string name) {
        Click(Find<Button>(name));
    }

    /// <summary>The open popups, newest last.</summary>
    public static Popup[] Popups() {
        return UnityEngine.Object.FindObjectsOfType<Popup>();
    }

    public static bool HasPopup(string title) {
        return Popups().Any(p => p.title != null && p.title.text == title);
    }

    public static Popup Popup(string title) {
        var popup = Popups().LastOrDefault(p => p.title != null && p.title.text == title);
        Assert.True(popup != null, "no popup \"" + title + "\"; open: " + string.Join(", ", Popups().Select(p => p.title != null ? p.title.text : p.name)));
        return popup;
    }

    /// <summary>Presses and releases the device back key.</summary>
    public static void Back() {
        Input.SetKey(KeyCode.Escape, true);
        Frames(1);
        Input.SetKey(KeyCode.Escape, false);
        Frames(1);
    }

    /// <summary>Taps a point of the screen (the Canvas' space).</summary>
    public static void Tap(Vector3 point) {
        Input.SetMousePosition(point);
        Frames(1);
        Input.SetMouseButton(0, true);
        Frames(1);
        Input.SetMouseButton(0, false);
        Frames(1);
    }

    /// <summary>
    /// Presses at the first point, moves a little inside it as a finger does, then through the
    /// others, and releases at the last.
    /// </summary>
    public static void Drag(params Vector3[] points) {
        Input.SetMousePosition(points[0]);
        Frames(1);
        Input.SetMouseButton(0, true);
        Frames(1);
        foreach (var point in new[] { points[0] + new Vector3(8, 8, 0) }.Concat(points.Skip(1))) {
            Input.SetMousePosition(point);
            Frames(1);
        }
        Input.SetMouseButton(0, false);
        Frames(2);
    }

    /// <summary>
    /// Starts level n of map 1 as Retry and Next do (from a board or the Menu): OK on its targets
    /// popup; skips its tutorial unless asked not to.
    /// </summary>
    public static void Play(int level, bool skipTutorial = true) {
        Boot();
        if (SceneManager.GetActiveScene().name == "Map") {
            Load("Menu");
        }
        var old = GameObject.Find("Grid");
        EngineHost.Run(() => LevelManager.Instance.LoadLevel(1, level));
        Until(() => GameObject.Find("Grid") != null && !ReferenceEquals(GameObject.Find("Grid"), old) && HasPopup("Level " + level));
        Click(Popup("Level " + level).ok);
        Frames(2);
        var tutorial = UnityEngine.Object.FindObjectOfType<Tutorial>();
        if (skipTutorial && tutorial != null) {
            Click(tutorial.skip);
        }
        Frames(1);
    }

    /// <summary>The board's cell at grid point (x, y).</summary>
    public static Transform Cell(int x, int y) {
        return GameObject.Find("Grid").transform.Find(new RectPoint(x, y).ToString());
    }

    public static Vector3 At((int x, int y) cell) {
        return Cell(cell.x, cell.y).position;
    }

    /// <summary>A swipe through the board's cells.</summary>
    public static void Swipe(params (int x, int y)[] cells) {
        Drag(cells.Select(At).ToArray());
    }
}
