/*
 * Drives the gallery tab end to end: each test sets the gallery picture the Phone hands to the
 * app, taps the picker button and reads the outcome from the printed screen and the modal stack.
 * The first test opens a result for a PNG and a JPEG picture, the second checks the three failure
 * alerts, and the third calls the image-size service directly.
 */
using System;
using System.IO;
using MidaDex.Decoder.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;

namespace MidaDex.Decoder.Tests
{
    public class GalleryTests
    {
        /// <summary>
        /// Makes the second tab current before looking up its button, so taps go to the page the
        /// user would see; the button is found by the name picker.
        /// </summary>
        internal static Button Pick(Phone phone)
        {
            phone.Tabs.CurrentPage = phone.Tabs.Children[1];
            return phone.Tab<GalleryPage>(1).FindByName<Button>("picker");
        }

        [Theory]
        [InlineData("code128.png")]
        [InlineData("code128.jpg")]
        public void PickedPictureIsReadByImageInfoAndOpensTheResult(string name)
        {
            using (var phone = new Phone())
            {
                phone.Start();
                phone.Gallery(phone.Picture(BarcodeFormat.CODE_128, "GALLERY-128", 400, 120, name: name));
                var picker = Pick(phone);

                phone.Tap(picker);
                // Decoding finishes later on the main loop, so the loop runs until the result page
                // is on the modal stack, failing after the default timeout.
                phone.RunUntil(() => phone.Modal is ResultPage);

                Assert.Matches("WebView: .*GALLERY-128.*>Code128</a>", phone.Screen);
                Assert.Contains("Beep:", phone.Screen);
                // After a result the picker must be shown again and the spinner hidden, so a
                // second pick is possible.
                Assert.True(picker.IsVisible);
                Assert.False(phone.Tab<GalleryPage>(1).FindByName<ActivityIndicator>("spinner").IsVisible);
            }
        }

        [Fact]
        public void CancelledPickUndecodablePictureAndMissingFileGiveTheirAlerts()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                var picker = Pick(phone);
                string blank = Path.Combine(phone.Folder, "blank.png");
                using (var bitmap = new SKBitmap(200, 200))
                using (var stream = File.Create(blank))
                {
                    bitmap.Erase(SKColors.White);
                    bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
                }

                // A null picture is a pick the user cancelled, the blank white square holds no
                // barcode, and the last path names a file that is never written.
                foreach (var (picture, alert) in new[]
                {
                    (null, "Alert: Alert: There is an issue with the selection process"),
                    (blank, "Alert: Decode Failed: The barcode could not be decoded"),
                    (Path.Combine(phone.Folder, "missing.png"), "Alert: Alert: There is an issue with the selection process"),
                })
                {
                    phone.Gallery(picture);
                    // Only output written after this length is searched, so an alert from an
                    // earlier round cannot satisfy a later one.
                    int shown = phone.Screen.Length;
                    phone.Tap(picker);
                    Assert.Contains(alert, phone.Screen.Substring(shown));
                    Assert.True(picker.IsVisible);
                }
                // None of the three cases may open a result page.
                Assert.Null(phone.Modal);
            }
        }

        [Fact]
        public void ImageInfoGivesThePictureSize_OrMinusOneForMissingFile()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                var imageInfo = DependencyService.Get<IImageInfo>();

                Assert.IsType<MidaDex.Decoder.Droid.ImageInfo>(imageInfo);
                Assert.Equal(Tuple.Create(420, 130), imageInfo.GetFileWidthAndHeight(phone.Picture(BarcodeFormat.CODE_128, "SIZE", 420, 130)));
                // A file that does not exist gives -1 for both sides rather than an exception.
                Assert.Equal(Tuple.Create(-1, -1), imageInfo.GetFileWidthAndHeight(Path.Combine(phone.Folder, "missing.png")));
            }
        }
    }
}
