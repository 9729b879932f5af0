// Stands in for the game's first scene and its common prefabs (loaders, popups, score board, money
// bag, target row, friend progress, tutorial, money animation, the common animator controller).
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes {
    public static class GameScenes {
        /// <summary>The scene the player loads first.</summary>
        public const string First = "Init";

        static bool registered;

        /// <summary>Hands every scene and prefab the scripts load to the engine stand-in.</summary>
        public static void Register() {
            if (registered) {
                return;
            }
            registered = true;
            SceneManager.RegisterScene(First, () => {
                Build.Canvas();
                Build.Node("ManagerInitializer").AddComponent<ManagerInitializer>();
            });
            Common.Register();
            Menu.Register();
            Map.Register();
            Boards.Register();
            Tools.Register();
        }
    }

    static class Common {
        const string Popups = "Prefabs/Common/Popups/";

        public static void Register() {
            Build.Prefab("Prefabs/Common/Loaders/AdvancedLoader", () => Loader("AdvancedLoader", false));
            Build.Prefab("Prefabs/Common/Loaders/ResourceLoader", () => Loader("ResourceLoader", true));
            Build.Prefab("Prefabs/Common/Loaders/SimpleLoader", () => {
                var root = Build.Node("SimpleLoader", null, 1080, 1920);
                Build.Add<Animator>("Spinner", root.transform);
                return root;
            });
            Build.Prefab("Prefabs/Common/Loaders/ProgressLoader", () => {
                var slider = Build.Slider("ProgressLoader", null, 1000, 40);
                return slider.gameObject;
            });

            Build.Prefab(Popups + "AlertPopup", () => Popup("AlertPopup", false).gameObject);
            Build.Prefab(Popups + "ConfirmPopup", () => Popup("ConfirmPopup", true).gameObject);
            Build.Prefab(Popups + "PromptPopup", () => {
                var popup = Popup("PromptPopup", true);
                popup.input = Build.Add<InputField>("Input", popup.popupTransform, 800, 100);
                return popup.gameObject;
            });
            Build.Prefab(Popups + "TargetPopup", () => {
                var popup = Popup("TargetPopup", true);
                Build.Text("Theme", popup.popupTransform);
                return popup.gameObject;
            });
            Build.Prefab(Popups + "ConfirmPurchasePopup", () => {
                var popup = Popup("ConfirmPurchasePopup", true);
                Build.Button("OpenShop", popup.popupTransform, null, "Shop");
                Build.Node("MoneyBagPanel", popup.popupTransform);
                return popup.gameObject;
            });
            foreach (var name in new[] { "SadGameOverPopup", "NormalGameOverPopup", "AllStarGameOverPopup" }) {
                string prefab = name;
                Build.Prefab(Popups + prefab, () => {
                    var popup = Popup(prefab, false);
                    popup.title = null;
                    popup.ok = null;
                    Object.DestroyImmediate(popup.popupTransform.Find("Buttons").gameObject);
                    Build.Button("Retry", popup.popupTransform, null, "Retry");
                    Build.Button("Next", popup.popupTransform, null, "Next");
                    Build.Button("Back", popup.popupTransform, null, "Back");
                    Build.Node("ScoreBoardPanel", popup.popupTransform);
                    return popup.gameObject;
                });
            }

            Build.Prefab("Prefabs/Common/ScoreBoard", () => {
                var board = Build.Add<ScoreBoard>("ScoreBoard", null, 300, 100);
                board.scoreIcon = Build.Add<Image>("Icon", board.transform);
                board.specialSprite = Build.Sprite("ScoreSpecial");
                board.scoreText = Build.Text("Score", board.transform);
                return board.gameObject;
            });
            Build.Prefab("Prefabs/Common/MoneyBag", () => {
                var bag = Build.Add<MoneyBag>("MoneyBag", null, 300, 100);
                bag.moneyIcon = Build.Add<Image>("Icon", bag.transform);
                bag.specialSprite = Build.Sprite("MoneySpecial");
                bag.moneyText = Build.Text("Money", bag.transform);
                return bag.gameObject;
            });
            Build.Prefab("Prefabs/Common/Target", () => {
                var target = Build.Add<Target>("Target", null, 800, 75);
                target.blank = Build.Node("Blank", target.transform);
                target.completed = Build.Node("Completed", target.transform);
                target.notCompleted = Build.Node("NotCompleted", target.transform);
                target.text = Build.Text("Text", target.transform).gameObject;
                return target.gameObject;
            });
            Build.Prefab("Prefabs/Common/FriendProgress", () => {
                var progress = Build.Add<FriendProgress>("FriendProgress", null, 800, 200);
                progress.userPicture = Build.Add<RawImage>("UserPicture", progress.transform).transform;
                progress.userName = Build.Text("UserName", progress.transform).transform;
                progress.userScore = Build.Text("UserScore", progress.transform).transform;
                progress.friendPicture = Build.Add<RawImage>("FriendPicture", progress.transform).transform;
                progress.friendName = Build.Text("FriendName", progress.transform).transform;
                progress.friendScore = Build.Text("FriendScore", progress.transform).transform;
                return progress.gameObject;
            });
            Build.Prefab("Prefabs/Common/Tutorial", () => {
                var tutorial = Build.Add<Tutorial>("Tutorial", null, 1080, 1920);
                tutorial.panel = (RectTransform)Build.Node("Panel", tutorial.transform, 900, 400).transform;
                tutorial.text = Build.Text("Text", tutorial.panel);
                tutorial.next = Build.Button("Next", tutorial.panel, null, "Next");
                tutorial.skip = Build.Button("Skip", tutorial.panel, null, "Skip");
                tutorial.pointer = (RectTransform)Build.Node("Pointer", tutorial.transform).transform;
                return tutorial.gameObject;
            });

            // Unity's Resources has no Register and only loads assets saved under Resources
            // folders. Here the controller's path is bound to a factory.
            Resources.Register("Animations/Common/CommonController", () => Controller("CommonController", "ShakeNZoom", "ZoomInZoomOut", "ZoomInZoomOut2"));
            Build.Prefab("Prefabs/Animations/MoneyDeduction", () => {
                var root = Build.Node("MoneyDeduction", null, 300, 100);
                root.AddComponent<Animator>().runtimeAnimatorController = Controller("MoneyDeductionController", "MoneyDeduction");
                Build.Text("Text", root.transform);
                return root;
            });
        }

        /// <summary>The loading text comes first, so GetComponentInChildren&lt;Text&gt; finds it.</summary>
        static GameObject Loader(string name, bool tip) {
            var root = Build.Node(name, null, 1080, 1920);
            Build.Text("LoadingText", root.transform);
            Build.Slider("ProgressBar", root.transform);
            if (tip) {
                Build.Text("Tip", root.transform, "", 900, 200);
            }
            return root;
        }

        /// <summary>root / Popup (Title, Body, Buttons/OK[, Buttons/Cancel]).</summary>
        static Popup Popup(string name, bool cancel) {
            var popup = Build.Add<Popup>(name, null, 1080, 1920);
            popup.popupTransform = Build.Node("Popup", popup.transform, 900, 400).transform;
            popup.title = Build.Text("Title", popup.popupTransform, "", 800, 100);
            popup.body = Build.Text("Body", popup.popupTransform, "", 800, 200);
            var buttons = Build.Node("Buttons", popup.popupTransform, 800, 100).transform;
            popup.ok = Build.Button("OK", buttons, null, "OK");
            if (cancel) {
                popup.cancel = Build.Button("Cancel", buttons, null, "Cancel");
            }
            return popup;
        }

        static RuntimeAnimatorController Controller(string name, params string[] clips) {
            var controller = new RuntimeAnimatorController { name = name };
            // In Unity, animationClips and AnimationClip.length are read-only. This stub sets
            // both, giving each named clip a length of half a second.
            controller.animationClips = System.Array.ConvertAll(clips, clip => new AnimationClip { name = clip, length = 0.5f });
            return controller;
        }
    }
}
