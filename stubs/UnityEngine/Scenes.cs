// Stands in for Unity's scene management: scenes are built in code by registered builders.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine {
    public class AsyncOperation : YieldInstruction {
        internal bool done;
        internal float progressValue;

        public bool isDone { get { return done; } }
        public float progress { get { return progressValue; } }
        public bool allowSceneActivation { get; set; } = true;

        // Once per frame until done, at the start of the frame.
        internal virtual void Step() {
            progressValue = 1f;
            done = true;
        }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        readonly string sceneName;

        internal Scene(string name) { sceneName = name; }

        public string name { get { return sceneName ?? ""; } }
    }

    public static class SceneManager {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active = new Scene("");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Stand-in only: the code that builds a scene's objects.
        public static void RegisterScene(string name, Action build) { builders[name] = build; }

        public static Scene GetActiveScene() { return active; }

        // Takes effect at the start of the next frame.
        public static void LoadScene(string sceneName) {
            if (Known(sceneName)) Engine.operations.Add(new SceneLoad(sceneName) { immediate = true });
        }

        // Progress holds at exactly 0.9 while allowSceneActivation is false; once allowed, the
        // scene loads at the next frame.
        public static AsyncOperation LoadSceneAsync(string sceneName) {
            if (!Known(sceneName)) return null;
            SceneLoad op = new SceneLoad(sceneName);
            Engine.operations.Add(op);
            return op;
        }

        static bool Known(string sceneName) {
            if (builders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        sealed class SceneLoad : AsyncOperation {
            readonly string sceneName;
            internal bool immediate;

            internal SceneLoad(string sceneName) { this.sceneName = sceneName; }

            internal override void Step() {
                if (immediate || (progressValue >= 0.9f && allowSceneActivation)) {
                    Load(sceneName);
                    progressValue = 1f;
                    done = true;
                } else {
                    progressValue = 0.9f;
                }
            }
        }

        // Destroys what is not DontDestroyOnLoad, builds the scene (Awake/OnEnable after the
        // builder, in creation order), then raises sceneLoaded.
        static void Load(string sceneName) {
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parentT is null && !go.dontDestroy) Engine.DestroyNow(go);
            Engine.objects.RemoveAll(g => g.destroyed);
            active = new Scene(sceneName);
            Engine.Hold();
            try {
                builders[sceneName]();
            } catch (Exception e) {
                Engine.Report(e);
            } finally {
                Engine.Release();
            }
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList()) {
                try {
                    handler(active, LoadSceneMode.Single);
                } catch (Exception e) {
                    Engine.Report(e);
                }
            }
        }
    }
}
