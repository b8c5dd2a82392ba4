// Stand-in for the Unity engine: Resources and TextAsset (text files beside the build, or objects the host registered).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, TextAsset> loaded = new Dictionary<string, TextAsset>();

        // An object registered with Engine.RegisterResource, else a TextAsset of Resources/<path>.* beside the build.
        public static Object Load(string path)
        {
            Object registered;
            if (Engine.resources.TryGetValue(path, out registered))
            {
                return registered;
            }
            TextAsset asset;
            if (loaded.TryGetValue(path, out asset))
            {
                return asset;
            }
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[path] = asset;
            return asset;
        }

        /// <summary>
        /// Does nothing here, whereas Unity's version unloads assets that nothing references any
        /// more and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        internal static void ClearCache()
        {
            foreach (TextAsset asset in loaded.Values)
            {
                asset.destroyed = true;
            }
            loaded.Clear();
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('/', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(full);
            string stem = Path.GetFileName(full);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            List<string> matches = new List<string>();
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Path.GetFileNameWithoutExtension(file) == stem && Path.GetExtension(file) != ".meta")
                {
                    matches.Add(file);
                }
            }
            matches.Sort(StringComparer.Ordinal);
            return matches.Count > 0 ? matches[0] : null;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public byte[] bytes
        {
            get { return data; }
        }
    }
}
