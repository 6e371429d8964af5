/*
 * Supplies the About page title and three commands that open fixed external web pages in the
 * device browser. Each command wraps an awaited Xamarin.Essentials Browser.OpenAsync call with a
 * hard-coded address and takes no parameter.
 */
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MidaDex.Decoder.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "About";
            // The commands are built once here and exposed through get-only properties, so every
            // binding to a property sees the same command instance for the view model's lifetime.
            OpenWebSite = new Command(async () =>
            {
                await Browser.OpenAsync("https://www.vendor.example/?afid=2196");
            });
            OpenWebSupport = new Command(async () =>
            {
                await Browser.OpenAsync("https://www.vendor.example/apps/barcode-decoder-verifier/?afid=2196");
            });
             SDKLinkCommand = new Command(async () =>
            {
                await Browser.OpenAsync("https://www.vendor.example/barcode-scanners/visual-studio-xamarin-source-code/?afid=2196");
            });
        }

        public ICommand OpenWebSite { get;}

        public ICommand OpenWebSupport { get; }

        public ICommand SDKLinkCommand { get;}
    }
}
