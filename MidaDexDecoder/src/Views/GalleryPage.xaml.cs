/*
 * Lets the user pick a photo from the device gallery, decodes a barcode from it with ZXing, and
 * opens a ResultPage modally with the result. The formats, try-harder, GS1 and sound settings all
 * come from App's shared configuration. A spinner replaces the picker button while the work runs.
 * Any failure from the picker or the decoder is reported by a popup instead of being thrown.
 * App.Timer is stopped whenever this page is created or shown.
 */
using MidaDex.Decoder.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace MidaDex.Decoder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPage : ContentPage
    {
        public GalleryPage()
        {
            InitializeComponent();

            // Timer is stopped at construction and again in OnAppearing, so it stays halted when
            // the page reappears.
            if (App.Timer != null)
            {
                App.Timer.Stop();
            }
        }

        protected override void OnAppearing()
        {
            // Stops the timer
            if (App.Timer != null)
            {
                App.Timer.Stop();
            }

            base.OnAppearing();
        }

        private async void OnButtonClicked(object sender, EventArgs e)
        {
            // Hides the button and shows the spinner
            this.picker.IsVisible = false;
            this.spinner.IsVisible = true;

            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    // The early return skips the visibility restore at the end of the method, so
                    // it is repeated here.
                    App.DisplayPopPup(this, "", "Your device does not currently support this functionality");
                    this.spinner.IsVisible = false;
                    this.picker.IsVisible = true;
                    return;
                }

                // Medium asks the media plugin for a scaled-down image, giving the decoder fewer
                // pixels to process.
                PickMediaOptions pickOptions = new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Medium
                };

                MediaFile selectedPhoto = await CrossMedia.Current.PickPhotoAsync(pickOptions);

                string filePath = selectedPhoto.Path;
                // A platform-specific service turns the image file into the luminance data ZXing
                // reads.
                RGBLuminanceSource source = DependencyService.Get<IImageInfo>().GetRGBLuminanceSource(filePath);

                // Decodes the barcode
                BarcodeReaderGeneric _barcodeReader = new BarcodeReaderGeneric();
                _barcodeReader.Options.PossibleFormats = App.SetFormats();
                _barcodeReader.Options.TryHarder = App.ScanOptions["TRYHARDER"];
                _barcodeReader.Options.AssumeGS1 = App.ScanOptions["ASSUMEGS1"];

                // Set the result property
                Result result = _barcodeReader.Decode(source);
                // A null result becomes an empty string here, so an image with no readable barcode
                // falls through to the failure popup.
                if ((result?.BarcodeFormat.ToString() ?? string.Empty) != string.Empty)
                {
                    // The sound and modal navigation are queued on the UI thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (App.ScanOptions["SOUND"])
                        {
                            DependencyService.Get<IAudio>().PlayAudio();
                        }

                        await Navigation.PushModalAsync(new ResultPage(result));
                    });
                }
                else
                {
                    App.DisplayPopPup(this, "Decode Failed", "The barcode could not be decoded from the selected image.");
                }
            }
            catch { App.DisplayPopPup(this, "", "There is an issue with the selection process"); }

            // Hides the spinner
            this.spinner.IsVisible = false;

            // Restores the buttons
            this.picker.IsVisible = true;
        }
    }
}
