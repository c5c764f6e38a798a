// Stand-in for Unity's Resources: prefabs registered by the example, sprites read from PNG files (engine not rebuilt; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Sprite> s_Files = new Dictionary<string, Sprite>();
        private static string s_Folder;

        // Stand-in only: defaults to the first existing ./Resources, <exe dir>/Resources or a parent directory's Resources.
        public static string Folder
        {
            get => s_Folder ?? (s_Folder = FindFolder());
            set => s_Folder = value;
        }

        private static string FindFolder()
        {
            var dirs = new List<string> { Environment.CurrentDirectory };
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                dirs.Add(d.FullName);
            return dirs.Select(d => Path.Combine(d, "Resources")).FirstOrDefault(Directory.Exists) ?? "Resources";
        }

        // Stand-in only: a registered GameObject hierarchy is an asset, outside the scene.
        public static void Register(string path, Object asset)
        {
            s_Assets[path] = asset;
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if ((object)go != null)
            {
                Transform t = go.transform;
                while ((object)t.parent != null)
                    t = t.parent;
                t.gameObject.m_Asset = true;
            }
        }

        internal static void Clear() => s_Assets.Clear();

        public static T Load<T>(string path) where T : Object
        {
            if (s_Assets.TryGetValue(path, out Object asset))
                return As<T>(asset);
            // Only PNG files are found on disk here, and a path that names a folder gives the
            // first PNG in it by ordinal file name. Unity's Resources.Load finds assets of any
            // imported type and gives null for a folder path.
            string file = Path.Combine(Folder, path + ".png"), dir = Path.Combine(Folder, path);
            if (!File.Exists(file))
                file = Directory.Exists(dir) ? Files(dir).FirstOrDefault() : null;
            return file == null ? null : As<T>(Read(file));
        }

        // Every PNG in the folder, sorted by name, each named by its file name.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Folder, path);
            if (!Directory.Exists(dir))
                return new T[0];
            return Files(dir).Select(f => As<T>(Read(f))).Where(a => a != null).ToArray();
        }

        private static IEnumerable<string> Files(string dir) => Directory.GetFiles(dir, "*.png").OrderBy(f => f, StringComparer.Ordinal);

        private static T As<T>(Object o) where T : Object
        {
            if (o is T t)
                return t;
            if (o is GameObject g)
                return g.GetComponent<T>();
            if (o is Component c)
                return typeof(T) == typeof(GameObject) ? (T)(Object)c.gameObject : c.GetComponent<T>();
            return o is Sprite s ? s.texture as T : null;
        }

        private static Sprite Read(string file)
        {
            lock (s_Files)
            {
                if (s_Files.TryGetValue(file, out Sprite cached))
                    return cached;
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = tex.name = Path.GetFileNameWithoutExtension(file);
                return s_Files[file] = sprite;
            }
        }
    }
}
