using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MidaDex.Decoder.Views
{
    [DesignTimeVisible(false)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Builds the controls declared in the page's XAML, so it must run before any of them
            // are used.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            App.goTimer = false;
            if (App.bFirst == false)
            {
                // Set only while this page is shown and bFirst is false; OnDisappearing clears it.
                App.bNoMoreScan = true;
            }
            else
            {
                base.OnDisappearing();
            }
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Clears the flag on every exit, whichever branch OnAppearing took.
            App.bNoMoreScan = false;
            base.OnDisappearing();
        }
    }
}
