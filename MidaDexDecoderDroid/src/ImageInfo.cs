/*
 * Loads image files on Android for ZXing: one method reads an image's pixel size without decoding
 * its pixels, the other decodes the whole file into ARGB bytes wrapped as a luminance source.
 */
using System;
using Android.Graphics;
using MidaDex.Decoder.Droid;
using ZXing;

[assembly: Xamarin.Forms.Dependency(typeof(ImageInfo))]
namespace MidaDex.Decoder.Droid
{
    public class ImageInfo : IImageInfo
    {
        public Tuple<int, int> GetFileWidthAndHeight(string file)
        {
            // Create instance to get size only, used memory is constant.
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            // With bounds-only decoding the call returns no bitmap and just fills OutWidth and
            // OutHeight, which Android sets to -1 when the file can't be decoded.
            BitmapFactory.DecodeFile(file, options);
            int imageWidth = options.OutWidth;
            int imageHeight = options.OutHeight;
            return new Tuple<int, int>(imageWidth, imageHeight);
        }

        public RGBLuminanceSource GetRGBLuminanceSource(string imagePath)
        {
            // Stays null when the file is missing, so callers get null for both a missing and an
            // undecodable file.
            RGBLuminanceSource source = null;
            if (System.IO.File.Exists(imagePath))
            {
                Bitmap image = BitmapFactory.DecodeFile(imagePath);
                if (image == null)
                {
                    return null;
                }
                System.Collections.Generic.List<byte> pixel = new System.Collections.Generic.List<byte>();
                for (int y = 0; y < image.Height; y++)
                {
                    // Row-major, four bytes per pixel in A, R, G, B order to match ARGB32 below; a
                    // 2x1 image gives 8 bytes, pixel (0,0) first.
                    for (int x = 0; x < image.Width; x++)
                    {
                        Android.Graphics.Color p = new Android.Graphics.Color(image.GetPixel(x, y));
                        pixel.Add(p.A);
                        pixel.Add(p.R);
                        pixel.Add(p.G);
                        pixel.Add(p.B);

                    }
                }
                byte[] pixels = pixel.ToArray();
                source = new RGBLuminanceSource(pixels, image.Width, image.Height, ZXing.RGBLuminanceSource.BitmapFormat.ARGB32);
                // The pixels are copied, so the bitmap's native memory is freed now.
                image.Recycle();
            }

            return source;
        }
    }
}
