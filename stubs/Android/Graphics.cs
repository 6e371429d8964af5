// Stand-in for Android.Graphics: BitmapFactory reads real PNG and JPEG files with SkiaSharp into a
// Bitmap of ARGB pixels; with Options.InJustDecodeBounds it only fills OutWidth/OutHeight, which stay
// at -1 for a file it cannot read.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (opts != null)
                opts.OutWidth = opts.OutHeight = -1;
            using (var codec = File.Exists(pathName) ? SKCodec.Create(pathName) : null)
            {
                if (codec == null)
                    return null;
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                var pixels = SKBitmap.Decode(codec);
                return pixels == null ? null : new Bitmap(pixels);
            }
        }
    }

    public sealed class Bitmap
    {
        readonly SKBitmap pixels;

        internal Bitmap(SKBitmap pixels) => this.pixels = pixels;

        public int Width => pixels.Width;

        public int Height => pixels.Height;

        /// <summary>The pixel as an ARGB int, as Android gives it.</summary>
        public int GetPixel(int x, int y) => (int)(uint)pixels.GetPixel(x, y);

        /// <summary>Frees the pixels; the bitmap is not to be used after it.</summary>
        public void Recycle() => pixels.Dispose();
    }

    public struct Color
    {
        readonly int argb;

        public Color(int argb) => this.argb = argb;

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
    }
}
