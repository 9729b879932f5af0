// Stands in for the Unity editor's scene and prefab assets: small helpers the scene builders share.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Scenes {
    /// <summary>
    /// Builds UI objects the way the game's scenes and prefabs hold them: named, parented, sized.
    /// </summary>
    public static class Build {
        /// <summary>An object under parent (or a root when parent is null) with a rect of w x h.</summary>
        public static GameObject Node(string name, Transform parent = null, float w = 100, float h = 100, float x = 0, float y = 0) {
            var go = new GameObject(name);
            if (parent != null) {
                go.transform.SetParent(parent, false);
            }
            var rt = (RectTransform)go.transform;
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null, float w = 100, float h = 100, float x = 0, float y = 0) where T : Component {
            return Node(name, parent, w, h, x, y).AddComponent<T>();
        }

        public static Text Text(string name, Transform parent, string text = "", float w = 400, float h = 100, float x = 0, float y = 0) {
            var t = Add<Text>(name, parent, w, h, x, y);
            t.text = text;
            return t;
        }

        /// <summary>A button with its Image and a "Text" child; onClick is bound as in the inspector.</summary>
        public static Button Button(string name, Transform parent, UnityAction onClick = null, string label = "", float x = 0, float y = 0) {
            var go = Node(name, parent, 200, 100, x, y);
            var image = go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            button.image = image;
            Text("Text", go.transform, label, 200, 100);
            if (onClick != null) {
                button.onClick.AddListener(onClick);
            }
            return button;
        }

        /// <summary>A toggle whose On and Off children show its state.</summary>
        public static T Toggle<T>(string name, Transform parent, float x = 0, float y = 0) where T : Toggle {
            var toggle = Add<T>(name, parent, 200, 100, x, y);
            var extended = toggle as ToggleExtended;
            if (extended != null) {
                extended.onState = Node("On", toggle.transform);
                extended.offState = Node("Off", toggle.transform);
            }
            return toggle;
        }

        /// <summary>A slider with its Fill Area/Fill image as fillRect.</summary>
        public static Slider Slider(string name, Transform parent, float w = 800, float h = 40) {
            var slider = Add<Slider>(name, parent, w, h);
            var fill = Add<Image>("Fill", Node("Fill Area", slider.transform, w, h).transform, w, h);
            slider.fillRect = fill.rectTransform;
            return slider;
        }

        /// <summary>A blank placeholder sprite, named so that tests can tell sprites apart.</summary>
        public static Sprite Sprite(string name) {
            var texture = new Texture2D(1, 1) { name = name };
            return UnityEngine.Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        }

        /// <summary>The full-screen "Canvas" that every scene holds.</summary>
        public static Transform Canvas() {
            var canvas = Add<Canvas>("Canvas", null, 1080, 1920);
            return canvas.transform;
        }

        /// <summary>Registers a prefab built once, on first load.</summary>
        public static void Prefab(string path, Func<GameObject> build) {
            Resources.Register(path, () => build());
        }
    }
}
