// Stands in for the game's two tool scenes, built in code: "Demo" (dictionary check) and "Test" (native features).
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes {
    static class Tools {
        public static void Register() {
            // Unity's SceneManager has no RegisterScene. Here the Demo and Test scenes are
            // callbacks that build their objects.
            SceneManager.RegisterScene("Demo", () => {
                var canvas = Build.Canvas();
                var demo = Build.Add<Demo>("Demo", canvas);
                demo.input = Build.Add<InputField>("Input", canvas, 800, 100);
                demo.DebugText = Build.Text("DebugText", canvas);
                Build.Button("Check", canvas, demo.ValidCheck, "Check");
            });
            SceneManager.RegisterScene("Test", () => {
                var canvas = Build.Canvas();
                var test = Build.Add<Test>("Test", canvas);
                Build.Button("Share", canvas, test.Share, "Share");
                Build.Button("StartWebView", canvas, test.StartWebView, "Web View");
                Build.Button("EnableDeviceNotification", canvas, test.EnableDeviceNotification, "Notifications");
                Build.Button("ShowNotification", canvas, test.ShowNotification, "Show Notification");
            });
        }
    }
}
