// Stand-in for Unity's Resources, TextAsset, Texture, Texture2D and ScriptableObject (UnityEngine): assets the host registers or files shipped under Resources/.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>
        /// Finds only assets registered with Host or, for TextAsset requests, a file under
        /// Resources/ next to the program ending in .txt, .json or .bytes; Unity also accepts other
        /// text extensions and every asset type built into the project.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Host.FindResource(path);
            if (asset == null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string ext in new[] { ".txt", ".json", ".bytes" })
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file))
                    {
                        asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                        Host.RegisterResource(path, asset);
                        break;
                    }
                }
            }
            return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Unity frees the asset's data and reloads it on the next use: nothing to free here.
        }

        /// <summary>
        /// Returns an operation that is already done with progress 1, where Unity's operation
        /// completes later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            bytes = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] data)
        {
            bytes = data;
        }

        public byte[] bytes { get; private set; }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Takes the size from PNG or JPEG data (the pixels are not kept: nothing is drawn).
        public bool LoadImage(byte[] data)
        {
            if (data.Length > 24 && data[0] == 0x89 && data[1] == (byte)'P')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            for (int i = 2; data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + (data[i + 2] << 8 | data[i + 3]))
            {
                if (data[i] == 0xFF && data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
                {
                    height = data[i + 5] << 8 | data[i + 6];
                    width = data[i + 7] << 8 | data[i + 8];
                    return true;
                }
            }
            return false;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only runs the type's constructor, non-public ones included; Unity's CreateInstance also
        /// calls Awake and OnEnable on the new object.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
    }
}
