// Stands in for Unity Ads (UnityEngine.Advertisements): a plain ad service that initialises, has an ad ready and shows it with a result.
using System;

namespace UnityEngine.Advertisements {
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement {
        // Stand-in settings: whether the service has an ad to show, and how a shown ad ends.
        public static bool AdAvailable = true;
        public static ShowResult NextResult = ShowResult.Finished;

        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode) {
            isInitialized = !string.IsNullOrEmpty(gameId);
        }

        public static bool IsReady(string placementId) {
            return isInitialized && AdAvailable;
        }

        // The ad "plays" and its result comes at the next frame; an ad that is not ready fails.
        public static void Show(string placementId, ShowOptions options) {
            ShowResult result = IsReady(placementId) ? NextResult : ShowResult.Failed;
            if (options == null || options.resultCallback == null) return;
            Action<ShowResult> callback = options.resultCallback;
            EngineHost.Post(() => callback(result));
        }
    }
}
