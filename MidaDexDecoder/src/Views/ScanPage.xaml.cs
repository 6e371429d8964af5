/*
 * Drives a barcode scanner view and reacts to its first result. Each time the page appears it does
 * several things: it arms a two-minute timer that switches the surrounding tabbed page to its
 * fifth tab, applies the stored scan options and a camera resolution picker, and hooks a result
 * handler. Shared flags on App coordinate these steps: bNoMoreScan lets one result per appearance
 * open a ResultPage, while goTimer and bFirst gate the timed tab switch. When App.bPermission is
 * false, construction also requests camera access and shows an info popup.
 */
using MidaDex.Decoder.ViewModels;
using Plugin.Media.Abstractions;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MidaDex.Decoder.Views
{
    public partial class ScanPage : ContentPage
    {
        private readonly ScanViewModel viewModel;
        /// <summary>
        /// Seconds; multiplied by 1000 for Timer.Interval, so 120 gives 120000 ms.
        /// </summary>
        readonly double InactivityTime = 120; // 2 Minutes
        
        public ScanPage()
        {
            InitializeComponent();

            if (!App.bPermission)
            {
                // CheckPermission is async void and not awaited, so the popup and preference write
                // run while the request may still be pending.
                CheckPermission();
                App.DisplayPopPup(this, "Info","After accepting permissions on the camera, if the scan does not work, close the app and restart.");
                Preferences.Set("PERMISSION", true);
            }

            viewModel = new ScanViewModel();
            BindingContext = viewModel;
        }

        protected override void OnDisappearing()
        {
            // Clearing goTimer keeps a later Elapsed from switching tabs while the page is hidden,
            // unless bFirst is still true.
            App.goTimer = false;
            base.OnDisappearing();
        }

        private void ShowAbout(object sender, EventArgs e)
        {
            // Elapsed of System.Timers.Timer is raised off the UI thread, hence the marshalling;
            // the timer is stopped either way, so it acts once per appearance.
            if (App.goTimer || App.bFirst)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Go to about page
                    TabbedPage tabbedPage = Parent.Parent as TabbedPage;
                    // Needs the grandparent to be a TabbedPage with at least five children,
                    // otherwise this throws on the main thread.
                    tabbedPage.CurrentPage = tabbedPage.Children[4];
                });
            }

            App.Timer.Stop();

        }

        protected override void OnAppearing()
        {
            App.goTimer = true;
            // The timer of an earlier appearance is let go, so the two minutes count from now.
            App.Timer?.Dispose();
            App.Timer = new System.Timers.Timer { Interval = InactivityTime * 1000 };
            App.Timer.Elapsed += ShowAbout;
            App.Timer.Start();
            // Once bNoMoreScan is set, later results are dropped until the next appearance resets
            // the flag.
            ScanView.OnScanResult += (result) =>
            {
                try
                {
                    if (App.bNoMoreScan)
                    {
                        ScanView.Result = null;
                        return;
                    }

                    App.bFirst = false;

                    // Set before navigating, so frames decoded while the modal page is opening are
                    // ignored.
                    App.bNoMoreScan = true;
                    App.goTimer = false;
                    App.Timer.Stop();
                    App.Timer.Dispose();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (App.ScanOptions["SOUND"])
                        {
                            DependencyService.Get<IAudio>().PlayAudio();
                        }

                        await Navigation.PushModalAsync(new ResultPage(result));
                    });
                }
                catch
                {
                    App.DisplayPopPup(this,"", "There is an issue with the scan process");
                }

            };

            ScanView.Options.TryHarder = App.ScanOptions["TRYHARDER"];
            ScanView.Options.AutoRotate= App.ScanOptions["AUTOROTATE"];
            ScanView.Options.AssumeGS1 = App.ScanOptions["ASSUMEGS1"];
            ScanView.Options.DisableAutofocus = App.ScanOptions["NOAUTOFOCUS"];
            ScanView.Options.TryInverted = App.ScanOptions["TRYINVERTED"];

            // Keeps camera sizes whose width/height is within 0.3 of the screen's long/short ratio
            // and picks the one whose height is nearest the short side. For example, a 1080x2340
            // portrait screen gives 2.167: 1920x1080 (1.778) is excluded, but 2340x1080 matches
            // with difference 0. If nothing matches, the first listed size is returned, or null
            // for an empty list.
            ScanView.Options.CameraResolutionSelector = availableResolutions =>
            {
                ZXing.Mobile.CameraResolution selectedRes = null;
                imgAdv.IsVisible = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
                
                double aspectTolerance = .3;

                var screenHeight = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Height : DeviceDisplay.MainDisplayInfo.Width;
                var screenWidth = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Width : DeviceDisplay.MainDisplayInfo.Height;

                var screenAspectRatio = screenHeight / screenWidth;

                var minDiff = double.MaxValue;

                selectedRes = availableResolutions.FirstOrDefault();

                foreach (var r in availableResolutions.Where(r => Math.Abs((double)r.Width / r.Height - screenAspectRatio) < aspectTolerance))
                {

                    // Among matching resolutions, the one whose height is closest to the screen's
                    // short side wins; a tie keeps the earlier entry.
                    if (Math.Abs(r.Height - screenWidth) < minDiff)
                    {
                        minDiff = Math.Abs(r.Height - screenWidth);
                        selectedRes = r;
                    }
                }
                return selectedRes;
            };

            ScanView.Options.PossibleFormats = App.SetFormats();

            try { 
                base.OnAppearing();
                // Reset only if base.OnAppearing completes; on an exception the flag keeps its old
                // value.
                App.bNoMoreScan = false;
            }
            catch
            {
                App.DisplayPopPup(this,"", "There is an issue with the camera");
            }
        }        

        void Flash_Clicked(object sender, EventArgs e)
        {
            ScanView.ToggleTorch();
            // Flag is toggled alongside ToggleTorch rather than read back from the camera, so it
            // follows button presses.
            App.flashState = !App.flashState;

            if (App.flashState)
                flashButton.Source = "flashon.png";
            else
                flashButton.Source = "flash.png";
        }


        /// <summary>
        /// The one-second delay runs after the request; as async void, no caller observes it or the
        /// result.
        /// </summary>
        async void CheckPermission()
        {
            await CheckCameraPermission();
            await System.Threading.Tasks.Task.Delay(1000);
        }

        /// <summary>
        /// True only when access is already granted or granted on request; any exception counts as
        /// denied.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CheckCameraPermission()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();

                    if (status != PermissionStatus.Granted)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
