// Stand-in for Unity asset bundles: a bundle file is text, one asset path a line; paths ending in .unity are scenes, the others prefabs the host registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        string[] paths;

        static AssetBundle()
        {
            Host.OnReset += () => loaded.Clear();
        }

        internal static AssetBundle Load(string name, byte[] data)
        {
            if (loaded.Any(b => b.name == name))
            {
                Debug.LogError("The AssetBundle '" + name + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle bundle = new AssetBundle { name = name };
            bundle.paths = Encoding.UTF8.GetString(data).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            loaded.Add(bundle);
            return bundle;
        }

        // As on Android, a path under Application.streamingAssetsPath reads the shipped file.
        public static AssetBundle LoadFromFile(string path)
        {
            path = Host.LocalPath(path);
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return Load(Path.GetFileName(path), File.ReadAllBytes(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // The bundle is loaded synchronously and the request is already done when returned,
            // unlike Unity, where isDone stays false until the load finishes on later frames.
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        }

        static bool IsScene(string path)
        {
            return path.EndsWith(".unity", StringComparison.OrdinalIgnoreCase);
        }

        public string[] GetAllScenePaths()
        {
            return paths.Where(IsScene).ToArray();
        }

        public string[] GetAllAssetNames()
        {
            return paths.Where(p => !IsScene(p)).Select(p => p.ToLowerInvariant()).ToArray();
        }

        // An asset is named by its path, its file name or its file name without extension, in any case.
        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public Object LoadAsset(string name, Type type)
        {
            Func<string, string, bool> same = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            string path = paths.FirstOrDefault(p => !IsScene(p) && (same(p, name) || same(Path.GetFileName(p), name) || same(Path.GetFileNameWithoutExtension(p), name)));
            if (path == null) return null;
            GameObject prefab = Host.Prefabs.Where(kv => same(kv.Key, path) || same(kv.Key, Path.GetFileNameWithoutExtension(path))).Select(kv => kv.Value).FirstOrDefault();
            return type.IsInstanceOfType(prefab) ? prefab : null;
        }

        /// <summary>
        /// The argument is ignored and assets taken from the bundle stay usable, whereas Unity
        /// destroys them when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
        public override bool isDone { get { return true; } }
    }
}
