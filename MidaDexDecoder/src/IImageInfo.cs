/*
 * Declares queries for image dimensions and a ZXing luminance source.
 */
using System;
using ZXing;

namespace MidaDex.Decoder
{
    public interface IImageInfo
    {
        Tuple<int, int> GetFileWidthAndHeight(string file);

        RGBLuminanceSource GetRGBLuminanceSource(string imagePath);
    }
}
