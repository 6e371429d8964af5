// Stand-in for the ZXing.Net.Mobile.Forms package (not served here): the scanner view and the phone's
// camera. The camera sees the image file named by the setting STANDIN_CAMERA. When it opens it offers its
// resolutions to Options.CameraResolutionSelector and runs at the one chosen; then, while the view is
// scanning and analysing, it decodes each frame with ZXing.Net under the view's Options and raises
// OnScanResult with each result, as a camera does while a barcode stays in view.
using System;
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        static readonly List<CameraResolution> Resolutions = new List<CameraResolution>
        {
            new CameraResolution { Width = 640, Height = 480 },
            new CameraResolution { Width = 1280, Height = 720 },
            new CameraResolution { Width = 1920, Height = 1080 },
            new CameraResolution { Width = 2340, Height = 1080 },
        };

        CameraResolution resolution;
        bool torchOn;

        public ZXingScannerView()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (IsScanning && IsAnalyzing)
                    Frame();
                return true;
            });
        }

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; }

        public Result Result { get; set; }

        public void ToggleTorch()
        {
            torchOn = !torchOn;
            Console.WriteLine("Torch: " + (torchOn ? "on" : "off"));
        }

        void Frame()
        {
            if (resolution == null)
            {
                resolution = Options.CameraResolutionSelector?.Invoke(Resolutions) ?? Resolutions[0];
                Console.WriteLine($"Camera: {resolution.Width}x{resolution.Height}, autofocus {(Options.DisableAutofocus ? "off" : "on")}");
            }
            string file = Environment.GetEnvironmentVariable("STANDIN_CAMERA");
            using (var picture = string.IsNullOrEmpty(file) ? null : SKBitmap.Decode(file))
            {
                if (picture == null)
                    return;
                using (var frame = picture.Copy(SKColorType.Bgra8888))
                {
                    var reader = new BarcodeReaderGeneric { AutoRotate = Options.AutoRotate };
                    reader.Options.PossibleFormats = Options.PossibleFormats;
                    reader.Options.TryHarder = Options.TryHarder;
                    reader.Options.TryInverted = Options.TryInverted;
                    reader.Options.AssumeGS1 = Options.AssumeGS1;
                    var result = reader.Decode(new RGBLuminanceSource(frame.Bytes, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
                    if (result != null)
                    {
                        Result = result;
                        OnScanResult?.Invoke(result);
                    }
                }
            }
        }
    }
}

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public bool TryHarder { get; set; }
        public bool AutoRotate { get; set; }
        public bool AssumeGS1 { get; set; }
        public bool TryInverted { get; set; }
        public bool DisableAutofocus { get; set; }
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}
