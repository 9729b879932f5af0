// Stands in for the game's Map scene (map 1: its level buttons, stars and scroll view), built in code.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes {
    static class Map {
        const int Levels = 7;
        const float PageHeight = 600;

        public static void Register() {
            SceneManager.RegisterScene("Map", BuildScene);
        }

        /// <summary>
        /// Canvas / Map (MapViewController, LevelSelectionLogic) / ScrollView (ScrollRect) / Content /
        /// Page1..Page7, stacked upwards from the bottom; each page holds one level. Awake runs after
        /// the builder returns, so the logic's fields are all set by then.
        /// </summary>
        static void BuildScene() {
            Transform canvas = Build.Canvas();
            GameObject map = Build.Node("Map", canvas, 1080, 1920);
            var scrollRect = Build.Add<ScrollRect>("ScrollView", map.transform, 1080, 1920);
            var content = (RectTransform)Build.Node("Content", scrollRect.transform, 1080, PageHeight * Levels).transform;
            content.anchorMin = content.anchorMax = content.pivot = new Vector2(0.5f, 0f);
            scrollRect.content = content;

            var logic = map.AddComponent<LevelSelectionLogic>();
            logic.mapIndex = 1;
            logic.scrollRect = scrollRect;
            logic.levelSettings = new LevelSettings {
                levelCurrent = Build.Sprite("LevelCurrent"),
                levelCurrentPressed = Build.Sprite("LevelCurrentPressed"),
                levelUnlocked = Build.Sprite("LevelUnlocked"),
                levelUnlockedPressed = Build.Sprite("LevelUnlockedPressed"),
                levelLocked = Build.Sprite("LevelLocked"),
                levelLockedPressed = Build.Sprite("LevelLockedPressed"),
                starSprites = new[] { Build.Sprite("Stars0"), Build.Sprite("Stars1"), Build.Sprite("Stars2"), Build.Sprite("Stars3") },
            };
            for (int n = 1; n <= Levels; n++) {
                logic.levelList.Add(NewLevel(content, n));
            }
            // The inspector marks the first level unlocked; the unlock pass starts from it.
            logic.levelList[0].unlocked = true;

            var view = map.AddComponent<MapViewController>();
            view.backButton = Build.Button("BackButton", map.transform, logic.BackButton, "Back", -440, 860).gameObject;
        }

        /// <summary>
        /// Page n / Level n (Background1, Background2, LevelStatus button with its "Text" as the
        /// level number and an inactive fbFriend/image, Stars).
        /// </summary>
        static Level NewLevel(RectTransform content, int n) {
            var page = (RectTransform)Build.Node("Page" + n, content, 1080, PageHeight).transform;
            page.anchorMin = page.anchorMax = new Vector2(0.5f, 0f);
            page.pivot = new Vector2(0.5f, 0f);
            page.anchoredPosition = new Vector2(0, (n - 1) * PageHeight);

            GameObject level = Build.Node("Level" + n, page, 300, 300);
            var background1 = Build.Add<Image>("Background1", level.transform, 300, 300);
            var background2 = Build.Add<Image>("Background2", level.transform, 300, 300);
            Button status = Build.Button("LevelStatus", level.transform);
            GameObject friend = Build.Node("fbFriend", status.transform, 80, 80, 100, 60);
            Build.Add<RawImage>("image", friend.transform, 80, 80);
            friend.SetActive(false);
            var stars = Build.Add<Image>("Stars", level.transform, 200, 60, 0, -110);

            return new Level {
                page = page.gameObject,
                level = level,
                background1Image = background1,
                background2Image = background2,
                levelStatus = status,
                levelText = status.transform.Find("Text").GetComponent<Text>(),
                levelIndex = n,
                stars = stars,
            };
        }
    }
}
