// Stands in for the game's Menu scene and the prefabs it holds (shop panel and its item, friend row, spin wheel), built in code.
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes {
    static class Menu {
        const string ShopPanelPath = "Prefabs/Common/ShopPanel";
        const string ShoppingItemPath = "Prefabs/Common/ShoppingItem";
        const string FriendProfilePath = "Prefabs/Menu/FBFriendProfile";
        const string SpinWheelPath = "Prefabs/Menu/SpinWheel";
        const string FreeSpins = "1";

        public static void Register() {
            Build.Prefab(ShoppingItemPath, ShoppingItem);
            Build.Prefab(ShopPanelPath, ShopPanel);
            Build.Prefab(FriendProfilePath, FriendProfile);
            Build.Prefab(SpinWheelPath, SpinWheel);
            // Unlike Unity's SceneManager, which loads scenes saved as assets, this registers the
            // Menu scene as the Scene method, which builds its objects in code.
            SceneManager.RegisterScene("Menu", Scene);
        }

        static void Scene() {
            var canvas = Build.Canvas();
            var menu = canvas.gameObject.AddComponent<MenuViewController>();
            var spin = Build.Add<SpinWheelHandler>("SpinWheelHandler", canvas, 1080, 1920);
            spin.spinWheelPrefab = Resources.Load<GameObject>(SpinWheelPath);

            Build.Button("Play", canvas, menu.PlayButton, "Play");
            Build.Button("Settings", canvas, menu.ToggleSettingsPanel, "Settings");
            Build.Button("Shop", canvas, menu.ToggleShopPanel, "Shop");
            Build.Button("Profile", canvas, menu.ToggleProfilePanel, "Profile");
            Build.Button("Share", canvas, menu.ToggleSharePanel, "Share");
            Build.Button("Exit", canvas, menu.OpenExitPanel, "Exit");
            Build.Button("Spin", canvas, () => spin.OpenSpinWheel(FreeSpins), "Spin");

            menu.settingsPanel = Settings(canvas, menu);
            menu.shopPanel = Object.Instantiate(Resources.Load<GameObject>(ShopPanelPath), canvas);
            menu.shopPanel.name = "ShopPanel";
            menu.shopPanel.transform.Find("Panel/Footer").GetComponent<Button>().onClick.AddListener(menu.ToggleShopPanel);
            menu.profilePanel = Profile(canvas, menu);

            var share = Build.Add<ShareAndInvite>("SharePanel", canvas, 1080, 1920);
            share.whatsApp = Build.Button("WhatsApp", share.transform);
            share.facebook = Build.Button("Facebook", share.transform);
            share.twitter = Build.Button("Twitter", share.transform);
            share.shareIntent = Build.Button("ShareIntent", share.transform);
            share.googlePlus = Build.Button("GooglePlus", share.transform);
            share.mailTo = Build.Button("Mail", share.transform);
            share.leaveAReview = Build.Button("Review", share.transform);
            Build.Button("Close", share.transform, menu.ToggleSharePanel, "Close");
            menu.sharePanel = share.gameObject;
            menu.sharePanel.SetActive(false);

            menu.exitPanel = Build.Node("ExitPanel", canvas, 1080, 1920);
            menu.exitPanel.SetActive(false);
        }

        static GameObject Settings(Transform canvas, MenuViewController menu) {
            var panel = Build.Node("SettingsPanel", canvas, 1080, 1920).transform;
            menu.musicToggle = Build.Toggle<ToggleExtended>("Music", panel);
            menu.musicToggle.onValueChanged.AddListener(on => menu.SetMusicSettings());
            menu.soundToggle = Build.Toggle<ToggleExtended>("Sound", panel);
            menu.soundToggle.onValueChanged.AddListener(on => menu.SetSoundSettings());
            menu.notificationToggle = Build.Toggle<ToggleExtended>("Notification", panel);
            menu.notificationToggle.onValueChanged.AddListener(on => menu.SetNotificationSettings());
            Build.Button("SaveToCloud", panel, menu.SaveToCloud, "Save");
            Build.Button("LoadFromCloud", panel, menu.LoadFromCloud, "Load");
            Build.Button("GPGLogin", panel, menu.GPGLogin, "Play Games");
            Build.Button("LeaderBoard", panel, menu.ShowLeaderBoard, "Leaderboard");
            Build.Button("Achievements", panel, menu.ShowAchievements, "Achievements");
            Build.Button("FBLogin", panel, menu.FBLogin, "Facebook");
            Build.Button("Feedback", panel, menu.OpenFeedbackEmail, "Feedback");
            Build.Button("Close", panel, menu.ToggleSettingsPanel, "Close");
            var holder = Build.Node("UserPictureHolder", panel);
            menu.userPicture = Build.Add<RawImage>("UserPicture", holder.transform);
            holder.SetActive(false);
            panel.gameObject.SetActive(false);
            return panel.gameObject;
        }

        static GameObject Profile(Transform canvas, MenuViewController menu) {
            var scores = Build.Add<Scores>("ProfilePanel", canvas, 1080, 1920);
            scores.scoreBoardPrefab = Resources.Load<GameObject>("Prefabs/Common/ScoreBoard");
            scores.scoreBoardContainer = Build.Node("ScoreBoardPanel", scores.transform, 300, 100);
            scores.fbFriendProfilePrefab = Resources.Load<GameObject>(FriendProfilePath);
            scores.fbLoginButton = Build.Button("FBLogin", scores.transform, scores.DoFacebookLogin, "Connect").gameObject;
            scores.container = Build.Node("Container", scores.transform, 1000, 1500);
            var content = Build.Add<VerticalLayoutGroup>("Content", scores.container.transform, 1000, 0);
            content.spacing = 10;
            scores.scrollRectContent = content.gameObject;
            scores.userPicture = Build.Add<RawImage>("UserPicture", scores.container.transform);
            scores.noFriendsText = Build.Text("NoFriends", scores.container.transform, "No friends play yet");
            scores.currentUserText = Build.Text("CurrentUser", scores.container.transform);
            Build.Button("Invite", scores.transform, scores.Invite, "Invite");
            Build.Button("Close", scores.transform, menu.ToggleProfilePanel, "Close");
            scores.gameObject.SetActive(false);
            return scores.gameObject;
        }

        /// <summary>Saved inactive: LevelManager.ToggleShopPanel turns its copy on.</summary>
        static GameObject ShopPanel() {
            var shop = Build.Add<Shop>("ShopPanel", null, 1080, 1920);
            var panel = Build.Node("Panel", shop.transform, 1000, 1800).transform;
            shop.moneyBagPrefab = Resources.Load<GameObject>("Prefabs/Common/MoneyBag");
            shop.moneyBagContainer = Build.Node("MoneyBagPanel", panel, 300, 100);
            shop.shoppingItemPrefab = Resources.Load<GameObject>(ShoppingItemPath);
            var products = Build.Add<VerticalLayoutGroup>("Products", panel, 900, 0);
            products.spacing = 10;
            shop.productsContainer = products.gameObject;
            Build.Button("Footer", panel, null, "Back");
            shop.gameObject.SetActive(false);
            return shop.gameObject;
        }

        static GameObject ShoppingItem() {
            var root = Build.Node("ShoppingItem", null, 900, 150);
            var image = root.AddComponent<Image>();
            root.AddComponent<Button>().image = image;
            root.AddComponent<IAPButton>();
            var item = Build.Add<Image>("item", root.transform, 900, 150);
            Build.Text("title", item.transform);
            Build.Text("bananaCount", item.transform);
            return root;
        }

        static GameObject FriendProfile() {
            var root = Build.Node("FBFriendProfile", null, 1000, 100);
            Build.Add<RawImage>("picture", root.transform);
            Build.Text("name", root.transform);
            Build.Text("score", root.transform);
            return root;
        }

        /// <summary>Eight prizes a slice (45 degrees) apart; the chances are exact binary fractions summing to 100.</summary>
        static GameObject SpinWheel() {
            var wheel = Build.Add<SpinWheelController>("SpinWheel", null, 1000, 1000);
            string[] names = { "Better Luck", "1000 Coins", "1 Day Ad Free", "30 Powers", "2 Days Ad Free", "100000 Coins", "3 Powers", "10000 Coins" };
            float[] chances = { 25, 25, 6.25f, 6.25f, 6.25f, 6.25f, 12.5f, 12.5f };
            wheel.numberOfItems = new SpinWheelItem[names.Length];
            for (int i = 0; i < names.Length; i++) {
                wheel.numberOfItems[i] = new SpinWheelItem { Name = names[i], ID = i + 1, ProbabilityPercent = chances[i], Angle = i * 45 };
            }
            wheel.pointer = (RectTransform)Build.Node("Pointer", wheel.transform, 100, 400).transform;
            wheel.spinSound = wheel.gameObject.AddComponent<AudioSource>();
            wheel.endOfSpinSound = wheel.gameObject.AddComponent<AudioSource>();
            wheel.betterLuckSound = wheel.gameObject.AddComponent<AudioSource>();
            wheel.otherSound = wheel.gameObject.AddComponent<AudioSource>();
            wheel.spinButton = Build.Button("SpinButton", wheel.transform, wheel.ChoiceRandom, "Spin").gameObject;
            return wheel.gameObject;
        }
    }
}
