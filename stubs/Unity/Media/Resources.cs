// Stand-in for UnityEngine.Resources: prefabs the host registers in Engine.Prefabs, sprites and textures from image files under Engine.ResourcesRoot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] Extensions = { ".png", ".jpg", ".jpeg" };
        private static readonly Dictionary<string, Texture2D> Textures = new();
        private static readonly Dictionary<string, Sprite> Sprites = new();

        public static T Load<T>(string path) where T : Object
        {
            if (path == null) return null;
            if (IsPrefabType(typeof(T)))
                return Engine.Prefabs.TryGetValue(path, out var prefab) ? FromPrefab<T>(prefab) : null;
            var file = Extensions.Select(e => Path.Combine(Engine.ResourcesRoot, path + e)).FirstOrDefault(File.Exists);
            return file == null ? null : FromImage<T>(file);
        }

        /// <summary>Every asset of type T at or below the folder (names are file names without extension).</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = (path ?? "").Trim('/');
            if (IsPrefabType(typeof(T)))
                return Engine.Prefabs.Where(p => path == "" || p.Key == path || p.Key.StartsWith(path + "/", StringComparison.Ordinal))
                    .OrderBy(p => p.Key, StringComparer.Ordinal)
                    .Select(p => FromPrefab<T>(p.Value)).Where(x => x).ToArray();
            var folder = Path.Combine(Engine.ResourcesRoot, path);
            IEnumerable<string> files = Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                : Extensions.Select(e => folder + e).Where(File.Exists);
            // Only PNG and JPEG files count here, while Unity also loads other image formats it
            // imports, such as TGA or PSD.
            return files.Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(FromImage<T>).Where(x => x).ToArray();
        }

        private static bool IsPrefabType(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        private static T FromPrefab<T>(GameObject prefab) where T : Object
        {
            if (!prefab) return null;
            return prefab as T ?? prefab.GetComponent<T>();
        }

        private static T FromImage<T>(string file) where T : Object
        {
            // When T is Object or another base type of Sprite, this gives a Sprite, whereas
            // Unity's Load of an image as Object gives the texture, its main asset.
            if (typeof(T).IsAssignableFrom(typeof(Sprite))) return LoadSprite(file) as T;
            if (typeof(T).IsAssignableFrom(typeof(Texture2D))) return LoadTexture(file) as T;
            return null;
        }

        // The same file gives the same asset object, as Unity does, until it is destroyed.
        private static Texture2D LoadTexture(string file)
        {
            if (Textures.TryGetValue(file, out var cached) && cached) return cached;
            var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
            if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
            return Textures[file] = tex;
        }

        private static Sprite LoadSprite(string file)
        {
            if (Sprites.TryGetValue(file, out var cached) && cached) return cached;
            var tex = LoadTexture(file);
            if (tex == null) return null;
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            sprite.name = tex.name;
            return Sprites[file] = sprite;
        }
    }
}
