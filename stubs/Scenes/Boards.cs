// Stands in for the four game-board scenes (WordFinder, WordMaker, CrossWord, FindTheAnswer) and
// their letter tile prefabs.
using Gamelogic.Grids;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes {
    static class Boards {
        const string TextTile = "Prefabs/Boards/LetterTextTile";
        const string ButtonTile = "Prefabs/Boards/LetterButtonTile";

        public static void Register() {
            // A grid cell showing one letter in its child Text (the UITextCell's text).
            Build.Prefab(TextTile, () => {
                var tile = Build.Add<LetterTextTile>("LetterTextTile", null, 100, 100);
                Build.Text("Text", tile.transform, "", 100, 100);
                return tile.gameObject;
            });
            // A letter button (grid cell or tray letter): Image, Button bound to the tile's own
            // OnClick, children "Text" and "NumberText", and the tile's four sprites.
            Build.Prefab(ButtonTile, () => {
                var button = Build.Button("LetterButtonTile", null);
                ((RectTransform)button.transform).sizeDelta = new Vector2(100, 100);
                ((RectTransform)button.transform.Find("Text")).sizeDelta = new Vector2(100, 100);
                Build.Text("NumberText", button.transform, "", 40, 40, -30, 30);
                var tile = button.gameObject.AddComponent<LetterButtonTile>();
                tile.offSprite = Build.Sprite("TileOff");
                tile.usedOffSprite = Build.Sprite("TileUsedOff");
                tile.onSprite = Build.Sprite("TileOn");
                tile.usedOnSprite = Build.Sprite("TileUsedOn");
                button.onClick.AddListener(tile.OnClick);
                return button.gameObject;
            });

            // Unity's SceneManager has no RegisterScene and loads scenes saved as assets. Here
            // each board scene is a callback that builds its objects.
            SceneManager.RegisterScene("WordFinder", () => {
                var canvas = Build.Canvas();
                var grid = Grid(canvas);
                var finder = grid.AddComponent<WordFinder>();
                Setup(finder, TextTile, RectNeighborType.MainAndDiagonals);
                Lines(grid);
                finder.scoreText = Score(canvas, finder.TapToShowTargets);
                finder.validWordsText = Build.Text("ValidWords", canvas, "", 1000, 200, 0, 650);
                finder.reviewTutorial = Buttons(canvas, finder.StartHints, finder.BackButton, finder.ReviewTutorial);
            });

            SceneManager.RegisterScene("WordMaker", () => {
                var canvas = Build.Canvas();
                var grid = Grid(canvas);
                var maker = grid.AddComponent<WordMaker>();
                Setup(maker, TextTile, RectNeighborType.Main);
                Lines(grid);
                maker.scoreText = Score(canvas, maker.TapToShowTargets);
                maker.wordListText = Build.Text("WordList", canvas, "", 1000, 200, 0, 650);
                maker.newWordText = Build.Text("NewWord", canvas, "", 600, 100, 0, 500);
                maker.reviewTutorial = Buttons(canvas, maker.StartHints, maker.BackButton, maker.ReviewTutorial);
            });

            SceneManager.RegisterScene("CrossWord", () => {
                var canvas = Build.Canvas();
                var grid = Grid(canvas);
                var cross = grid.AddComponent<CrossWord>();
                Setup(cross, ButtonTile, RectNeighborType.Main);
                cross.cellColor = new Color(1f, 0.85f, 0.5f);
                cross.letterPanel = LetterPanel(canvas);
                cross.letterCellPrefab = Resources.Load<LetterButtonTile>(ButtonTile);
                cross.clues = Build.Text("Clues", canvas, "", 1000, 200, 0, 650);
                cross.scoreText = Score(canvas, cross.TapToShowTargets);
                cross.reviewTutorial = Buttons(canvas, cross.StartHints, cross.BackButton, cross.ReviewTutorial);
                Build.Button("Undo", canvas, cross.UndoIncorrectMoves, "Undo", -400, -850);
            });

            SceneManager.RegisterScene("FindTheAnswer", () => {
                var canvas = Build.Canvas();
                var grid = Grid(canvas);
                var answer = grid.AddComponent<FindTheAnswer>();
                Setup(answer, ButtonTile, RectNeighborType.Main);
                answer.cellColor = new Color(1f, 0.85f, 0.5f);
                answer.letterPanel = LetterPanel(canvas);
                answer.letterCellPrefab = Resources.Load<LetterButtonTile>(ButtonTile);
                answer.clue = Build.Text("Clue", canvas, "", 1000, 200, 0, 650);
                answer.scoreText = Score(canvas, answer.TapToShowTargets);
                answer.reviewTutorial = Buttons(canvas, answer.StartHints, answer.BackButton, answer.ReviewTutorial);
            });
        }

        /// <summary>Canvas / GridPanel / Grid: the game component goes on Grid.</summary>
        static GameObject Grid(Transform canvas) {
            var panel = Build.Node("GridPanel", canvas, 1000, 1000, 0, -50);
            return Build.Node("Grid", panel.transform, 900, 900);
        }

        static void Setup<TCell>(CustomGridMaker<TCell> maker, string prefab, RectNeighborType neighbors) where TCell : TileCell {
            maker.cellPrefab = Resources.Load<TCell>(prefab);
            maker.plane = MapPlane.XY;
            maker.alignment = MapAlignment.MiddleCenter;
            maker.neighborSetup = neighbors;
        }

        /// <summary>The line drawer of the swipe games; its lines live under "Lines".</summary>
        static void Lines(GameObject grid) {
            var drawLine = grid.AddComponent<DrawLine>();
            drawLine.lineTexture = Build.Sprite("Line").texture;
            drawLine.container = Build.Node("Lines", grid.transform, 900, 900);
        }

        /// <summary>The tray of letter tiles, laid out by its GridLayoutGroup.</summary>
        static GameObject LetterPanel(Transform canvas) {
            return Build.Add<GridLayoutGroup>("LetterPanel", canvas, 1000, 300, 0, -700).gameObject;
        }

        /// <summary>The score button (shows the targets) holding the score text and its two stars.</summary>
        static Text Score(Transform canvas, UnityAction tapToShowTargets) {
            var button = Build.Button("Score", canvas, tapToShowTargets, "", -250, 850);
            var text = Build.Text("ScoreText", button.transform, "0", 100, 100);
            Build.Add<Image>("StarOff", text.transform, 60, 60, 60);
            Build.Add<Image>("StarOn", text.transform, 60, 60, 60).enabled = false;
            return text;
        }

        /// <summary>Back, Hint, Shop and the (hidden) review-tutorial button, which is returned.</summary>
        static GameObject Buttons(Transform canvas, UnityAction hint, UnityAction back, UnityAction review) {
            Build.Button("Back", canvas, back, "Back", -450, 850);
            Build.Button("Shop", canvas, () => LevelManager.Instance.ToggleShopPanel(), "Shop", 400, 850);
            Build.Button("Hint", canvas, hint, "Hint", 400, -850);
            var reviewTutorial = Build.Button("ReviewTutorial", canvas, review, "?", 450, 700).gameObject;
            reviewTutorial.SetActive(false);
            return reviewTutorial;
        }
    }
}
