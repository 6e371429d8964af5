/*
 * Keeps scan options in step with the page's switch cells and sets shared App flags as the page
 * comes and goes. Each toggle clears App.goTimer and saves the switch state in memory and in
 * Preferences. OnAppearing sets bNoMoreScan when App.bFirst is false, and OnDisappearing clears
 * it.
 */
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MidaDex.Decoder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
        private void OnChanged(object sender, ToggledEventArgs e)
        {
            App.goTimer = false;
            SwitchCell cell = (SwitchCell)sender;
            try
            {
                // ClassId is the key in both App.ScanOptions and Preferences, so both stores hold
                // the option under one name.
                App.ScanOptions[cell.ClassId] = cell.On;
                Preferences.Set(cell.ClassId, cell.On);
            }
            catch
            {
            }
        }
        protected override void OnAppearing()
        {
            App.goTimer = false;
            if (App.bFirst == false)
            {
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
            // Runs on every disappearance, including after an appearance where App.bFirst was
            // true.
            App.bNoMoreScan = false;
            base.OnDisappearing();
        }
    }
}
