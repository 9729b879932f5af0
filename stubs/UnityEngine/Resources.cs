// Stands in for Unity's Resources and asset types: files under <base>/Resources plus assets built in code (prefabs, controllers), and the Animator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
    public static class Resources {
        static readonly Dictionary<string, Func<Object>> builders = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // Stand-in only: an asset built in code, once, on its first load. GameObjects made by the
        // builder are assets: outside every scene, with no life cycle.
        public static void Register(string path, Func<Object> build) {
            builders[path] = build;
            loaded.Remove("built:" + path);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance) {
            Object asset = Find(path, systemTypeInstance);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        // Done at the next frame.
        public static ResourceRequest LoadAsync(string path, Type type) {
            ResourceRequest request = new ResourceRequest { asset = Load(path, type) };
            Engine.operations.Add(request);
            return request;
        }

        static Object Find(string path, Type type) {
            if (builders.TryGetValue(path, out Func<Object> build)) {
                if (!loaded.TryGetValue("built:" + path, out Object built)) {
                    Engine.assetMode++;
                    try {
                        built = build();
                    } finally {
                        Engine.assetMode--;
                    }
                    loaded["built:" + path] = built;
                }
                return built;
            }
            string file = Path.Combine(Path.Combine(Application.dataPath, "Resources"), path);
            string name = Path.GetFileName(path);
            // Only these four extensions are found in this stub; Unity loads any imported asset
            // under a Resources folder, such as .bytes, .jpg or .ogg files.
            foreach (string ext in new[] { ".json", ".txt", ".png", ".wav" }) {
                if (!File.Exists(file + ext)) continue;
                bool image = ext == ".png", sprite = image && type == typeof(Sprite);
                string key = file + ext + (sprite ? ":sprite" : "");
                if (loaded.TryGetValue(key, out Object asset)) return asset;
                byte[] bytes = File.ReadAllBytes(file + ext);
                if (image) {
                    Texture2D texture = new Texture2D(2, 2) { name = name };
                    texture.LoadImage(bytes);
                    asset = sprite ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : (Object)texture;
                } else if (ext == ".wav") {
                    asset = new AudioClip(bytes);
                } else {
                    asset = new TextAsset(bytes);
                }
                asset.name = name;
                loaded[key] = asset;
                return asset;
            }
            return null;
        }
    }

    public class ResourceRequest : AsyncOperation {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class Texture : Object {
        internal int w, h;

        public virtual int width { get { return w; } }
        public virtual int height { get { return h; } }
    }

    // Keeps the encoded image; width and height come from the PNG header.
    public class Texture2D : Texture {
        internal byte[] encoded;

        public Texture2D(int width, int height) {
            w = width;
            h = height;
        }

        public bool LoadImage(byte[] data) {
            encoded = data;
            // Only PNG is read in this stub, giving false and an 8x8 size otherwise; Unity's
            // LoadImage also decodes JPG data.
            bool png = data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            w = png ? BigEndian(data, 16) : 8;
            h = png ? BigEndian(data, 20) : 8;
            return png;
        }

        static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
    }

    public sealed class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
            return new Sprite { texture = texture, rect = rect, name = texture is null ? "" : texture.name };
        }
    }

    public sealed class AudioClip : Object {
        public float length { get; private set; }

        internal AudioClip(byte[] wav) {
            // Length from the WAV header's byte rate (offset 28) and the data after the header.
            int byteRate = wav.Length >= 44 ? BitConverter.ToInt32(wav, 28) : 0;
            length = byteRate > 0 ? (wav.Length - 44) / (float)byteRate : 0f;
        }
    }

    // Built by the scene stand-ins, with the clips the game looks up.
    public class RuntimeAnimatorController : Object {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimationClip : Object {
        public float length { get; set; }
    }

    // Keeps the controller and speed; no animation runs.
    public class Animator : Behaviour {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public void Play(string stateName) { }
        public void SetTrigger(string name) { }
    }
}
