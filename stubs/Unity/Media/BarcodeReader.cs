// Stand-in for ZXing's Unity side: BarcodeReader over ZXing.Net's BarcodeReaderGeneric, and decoding a Color32[] camera frame.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric, IBarcodeReader
    {
    }

    public static class BarcodeReaderColor32Extensions
    {
        /// <summary>Decodes a frame given bottom row first (Unity's order) by handing its pixels to ZXing.Net as RGBA bytes, top row first.</summary>
        public static Result Decode(this IBarcodeReader reader, Color32[] rawColor32, int width, int height)
        {
            var bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width, dst = y * width * 4;
                for (int x = 0; x < width; x++, dst += 4)
                {
                    var c = rawColor32[src + x];
                    bytes[dst] = c.r;
                    bytes[dst + 1] = c.g;
                    bytes[dst + 2] = c.b;
                    bytes[dst + 3] = c.a;
                }
            }
            return reader.Decode(bytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }
}
