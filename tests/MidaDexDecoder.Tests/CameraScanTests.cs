/*
 * Drives the headless phone through the scan tab. Each test starts the app, sets what the stub
 * camera sees or changes settings on the fourth tab, and advances the main loop with Run or
 * RunUntil. The stub scanner decodes a frame every 200 ms while scanning, so the tests check the
 * result from the printed screen log, the modal stack, the history and the stored preferences.
 * Other tests check the torch button, the idle switch to the About tab and the camera resolution
 * selector.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MidaDex.Decoder.Views;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace MidaDex.Decoder.Tests
{
    public class CameraScanTests
    {
        /// <summary>
        /// Each StartTone call in the Media stub prints one "Beep:" line, so this counts sounds
        /// played.
        /// </summary>
        static int Beeps(Phone phone) => Regex.Matches(phone.Screen, "Beep:").Count;

        [Fact]
        public void QrInViewBeepsOnceOpensResultSavesHistory_AndScanningResumesAfterBack()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                phone.Camera(phone.Picture(BarcodeFormat.QR_CODE, "MidaDex camera test"));

                phone.RunUntil(() => phone.Modal is ResultPage);
                // 600 ms more is three further frames with the QR still in view; one modal and one
                // beep show that scanning stays paused while the result is shown.
                phone.Run(600);

                Assert.Single(phone.App.MainPage.Navigation.ModalStack);
                Assert.Equal(1, Beeps(phone));
                Assert.Matches("WebView: .*MidaDex camera test.*>QRCode</a>", phone.Screen);
                Assert.Equal("MidaDex camera test", App.History[0].Text);
                Assert.Contains("MidaDex camera test", phone.Preferences);

                // The same picture stays in front of the camera, so a second beep and a new result
                // page show that scanning resumed after Back.
                phone.Tap(Back(phone.Modal));
                phone.RunUntil(() => Beeps(phone) == 2 && phone.Modal is ResultPage);
            }
        }

        internal static Button Back(Page page) => Phone.All<Button>(page).Single(button => button.Text == "Back");

        [Fact]
        public void FormatSwitchedOffIsNotScanned_AndSoundOffGivesNoBeep()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                // Settings are changed on the fourth tab, then the first tab is shown again so
                // that Scan appears once more with the new settings.
                phone.Tabs.CurrentPage = phone.Tabs.Children[3];
                StartTests.Settings(phone, "QRCODE").On = false;
                StartTests.Settings(phone, "SOUND").On = false;
                phone.Tabs.CurrentPage = phone.Tabs.Children[0];
                phone.Camera(phone.Picture(BarcodeFormat.QR_CODE, "not scanned"));

                // 1000 ms gives about five frames at the stub's 200 ms timer, and none may open a
                // result while QR is off.
                phone.Run(1000);
                Assert.Null(phone.Modal);

                phone.Tabs.CurrentPage = phone.Tabs.Children[3];
                StartTests.Settings(phone, "QRCODE").On = true;
                phone.Tabs.CurrentPage = phone.Tabs.Children[0];
                phone.RunUntil(() => phone.Modal is ResultPage);
                Assert.Equal(0, Beeps(phone));
            }
        }

        [Fact]
        public void TorchButtonTogglesTorchAndIcon()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                var scan = phone.Tab<ScanPage>(0);
                var flash = scan.FindByName<ImageButton>("flashButton");

                ((IButtonController)flash).SendClicked();
                Assert.Equal("flashon.png", ((FileImageSource)flash.Source).File);
                Assert.EndsWith("Torch: on", phone.Screen.Trim());

                ((IButtonController)flash).SendClicked();
                Assert.Equal("flash.png", ((FileImageSource)flash.Source).File);
                Assert.EndsWith("Torch: off", phone.Screen.Trim());
            }
        }

        [Fact]
        public void TwoMinutesWithoutScanSwitchToAbout_CountedFromTheLastTimeScanAppeared()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                // Switching away and back restarts the idle count, so with this interval the tab
                // must still be Scan after 600 ms.
                App.Timer.Interval = 300;
                phone.Tabs.CurrentPage = phone.Tabs.Children[3];
                phone.Tabs.CurrentPage = phone.Tabs.Children[0];
                phone.Run(600);
                Assert.Same(phone.Tabs.Children[0], phone.Tabs.CurrentPage);

                // A shorter interval must then bring the switch to the fifth tab, About.
                App.Timer.Interval = 50;

                phone.RunUntil(() => phone.Tabs.CurrentPage == phone.Tabs.Children[4]);
                Assert.EndsWith("Page: About", phone.Screen.Trim());
            }
        }

        [Fact]
        public void CameraResolutionFitsTheScreenAspectWithClosestHeight_ElseFirst()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                phone.Run(300);
                var scan = phone.Tab<ScanPage>(0);
                var select = scan.FindByName<ZXingScannerView>("ScanView").Options.CameraResolutionSelector;
                CameraResolution Resolution(int width, int height) => new CameraResolution { Width = width, Height = height };

                // The test expects the selector to choose 2340x1080 from the stub's four
                // resolutions, the only one with the screen's 2340:1080 aspect.
                Assert.Contains("Camera: 2340x1080", phone.Screen);
                Assert.True(scan.FindByName<StackLayout>("imgAdv").IsVisible);
                var none = new List<CameraResolution> { Resolution(640, 480), Resolution(1920, 1080) };
                // Neither 640x480 (1.33) nor 1920x1080 (1.78) has the screen's 2.17 aspect, so the
                // first is expected.
                Assert.Same(none[0], select(none));
                var fits = new List<CameraResolution> { Resolution(1280, 600), Resolution(2560, 2340), Resolution(4680, 2160), Resolution(2340, 1080) };
                // 4680x2160 and 2340x1080 both have the 2.17 aspect; 1080 is the closer height, so
                // the last entry is expected.
                Assert.Same(fits[3], select(fits));
            }
        }
    }
}
