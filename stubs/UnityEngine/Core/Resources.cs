// Stand-in for UnityEngine: Resources, text files from the output folder Resources/ and assets the host registers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Every file, .bytes included, is read as text, and there is no bytes property as on
        /// Unity's TextAsset.
        /// </summary>
        public string text { get; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        private static readonly Dictionary<string, TextAsset> texts = new Dictionary<string, TextAsset>();

        static Resources()
        {
            EngineLoop.Resetting += () =>
            {
                registered.Clear();
                texts.Clear();
            };
        }

        private static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        // The host registers ScriptableObject assets and prefabs under their Resources path (no extension).
        public static void Register(string path, Object asset)
        {
            path = path.Trim('/');
            registered[path] = asset;
            if (string.IsNullOrEmpty(asset.name)) asset.name = path.Substring(path.LastIndexOf('/') + 1);
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = path.Trim('/');
            if (registered.TryGetValue(path, out Object asset)) return Match(asset, systemTypeInstance);
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string folder = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(folder)) return null;
            foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path)) return Text(file);
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) found.Add((T)o);
            return found.ToArray();
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        // What is registered under the folder and the text files in it, subfolders included, in path order.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = path.Trim('/');
            var found = new SortedDictionary<string, Object>(StringComparer.Ordinal);
            foreach (var pair in registered)
            {
                if (path.Length > 0 && pair.Key != path && !pair.Key.StartsWith(path + "/")) continue;
                Object match = Match(pair.Value, systemTypeInstance);
                if (match != null) found[pair.Key] = match;
            }
            string folder = Path.Combine(Folder, path);
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string key = Path.GetRelativePath(Folder, file).Replace('\\', '/');
                    key = key.Substring(0, key.Length - Path.GetExtension(key).Length);
                    if (!found.ContainsKey(key)) found[key] = Text(file);
                }
            }
            return new List<Object>(found.Values).ToArray();
        }

        /// <summary>
        /// The request is done at once with the asset set, whereas Unity's finishes over later
        /// frames; Unity also has a non-generic LoadAsync(string), which this class lacks.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object =>
            new ResourceRequest { asset = Load(path, typeof(T)), isDone = true };

        private static Object Match(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        private static TextAsset Text(string file)
        {
            if (!texts.TryGetValue(file, out TextAsset asset))
            {
                asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                texts[file] = asset;
            }
            return asset;
        }
    }
}
