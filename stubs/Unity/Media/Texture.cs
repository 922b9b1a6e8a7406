// Stand-in for UnityEngine.Texture, Texture2D and Sprite: pixels kept in memory, PNG/JPEG decoded with StbImageSharp.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
    }

    public class Texture2D : Texture
    {
        private int _width, _height;
        private Color32[] _pixels;

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
        }

        public override int width => _width;
        public override int height => _height;

        /// <summary>Decodes PNG or JPEG bytes; the texture takes the image's size. False (texture unchanged) if they are no image.</summary>
        public bool LoadImage(byte[] data)
        {
            // On failure the texture is left as it was, whereas Unity replaces it with a small
            // error image.
            if (!ImageDecoder.TryDecode(data, out var w, out var h, out var pixels)) return false;
            _width = w;
            _height = h;
            _pixels = pixels;
            return true;
        }

        /// <summary>Pixels row by row from the bottom row up, as Unity gives them.</summary>
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data in the texture.");
            Array.Copy(colors, _pixels, colors.Length);
        }

        /// <summary>
        /// Both overloads are empty because pixels live only in memory, whereas Unity's Apply
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new() { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    internal static class ImageDecoder
    {
        /// <summary>Decodes PNG/JPEG into Color32 pixels ordered bottom row first (Unity's order).</summary>
        public static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data == null || data.Length == 0) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null) return false;
            width = image.Width;
            height = image.Height;
            pixels = new Color32[width * height];
            var bytes = image.Data;
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width * 4, dst = y * width;
                for (int x = 0; x < width; x++, src += 4)
                    pixels[dst + x] = new Color32(bytes[src], bytes[src + 1], bytes[src + 2], bytes[src + 3]);
            }
            return true;
        }
    }
}
