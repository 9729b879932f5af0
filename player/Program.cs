// The start: does what the Unity player does at launch, on the stand-ins.
using System;
using System.IO;
using System.Linq;
using Backend;
using Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program {
    /// <summary>
    /// Usage: Player.exe [--development] [data folder]. Loads the first scene and runs frames until
    /// the Menu is up, printing what the game logs and which popups it shows.
    /// </summary>
    static int Main(string[] args) {
        // Set before the game's Constants read it (Mono may run their initialisers when Start is compiled).
        Debug.isDebugBuild = args.Contains("--development");
        return Start(args);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static int Start(string[] args) {
        string data = args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.Combine(Path.GetTempPath(), "wordpuzzle-player");
        Directory.CreateDirectory(data);
        EngineHost.Start(data);

        var backend = new BackendServer { Version = Application.version };
        Constants.backEndUrl = backend.Start();
        GameScenes.Register();

        EngineHost.Run(() => SceneManager.LoadScene(GameScenes.First));
        bool up = EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Menu");
        EngineHost.RunFrames(20);

        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        foreach (var popup in UnityEngine.Object.FindObjectsOfType<Popup>()) {
            Console.WriteLine("Popup: " + (popup.title != null ? popup.title.text : popup.name) + " - " + (popup.body != null ? popup.body.text : ""));
        }
        backend.Stop();
        return up ? 0 : 1;
    }
}
