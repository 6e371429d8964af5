/*
 * Shows the shared App.History list of scans, lets the user clear it after a confirmation dialog,
 * and exports it as a CSV file handed to the platform share sheet. While the page is shown it sets
 * App.goTimer to false and, unless App.bFirst is set, sets App.bNoMoreScan; leaving the page
 * resets App.bNoMoreScan. Clearing also writes the now-empty list to the HISTORY preference as
 * JSON, so the stored copy matches the in-memory one.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MidaDex.Decoder.Views;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.IO;

namespace MidaDex.Decoder.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class HistoryPage : ContentPage
    {
        public HistoryPage()
        {
            InitializeComponent();
			// The list is bound to the shared App.History object itself rather than a copy.
			historyList.ItemsSource = App.History;
        }

        protected override void OnAppearing()
        {
            App.goTimer = false;
            if (!App.bFirst)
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
            App.bNoMoreScan = false;
            base.OnDisappearing();
        }

        private void Clear_Clicked(object sender, EventArgs args)
        {
            // With an empty history no dialog is shown and nothing is written.
            if (App.History.Count > 0)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    if (await DisplayAlert("History", "Do you wan't to clear the history?", "Yes", "No"))
                    {
                        App.History.Clear();
                        Preferences.Set("HISTORY", JsonConvert.SerializeObject(App.History));
                    }
                }
                );
                
            }
        }

        private void CSV_Export(object sender, EventArgs args)
        {
            if (App.History.Count > 0)
            {
                String del = ",";
                // The USESEMICOLON scan option switches the separator, so a row reads
                // "text";time;"notes" instead of "text",time,"notes".
                if (App.ScanOptions["USESEMICOLON"])
                {
                    del = ";";
                }
                // The time column is written unquoted, while the barcode text and notes are always
                // quoted.
                String CSV = "BarcodeData" + del + "DateTime" + del + "Notes" + "\r\n";
                foreach (App.HistoryItem h in App.History)
                {
                    // Line breaks are stripped from the barcode text so each scan stays on one CSV
                    // row; quotes inside a quoted field are doubled.
                    CSV = CSV + "\"" + h.Text.Replace("\r\n", "").Replace("\"", "\"\"") + "\"" + del + h.Time + del + "\"" + h.Info.Replace("\"", "\"\"") + "\"" + "\r\n";
                }
                Device.BeginInvokeOnMainThread(async () => {
                    String filename = "history.csv";

                    // write the file to the device
                    String path = Path.Combine(FileSystem.CacheDirectory, filename);

                    // Each export overwrites the same history.csv in the cache directory before it
                    // is shared.
                    File.WriteAllText(path, CSV);

                    var Request = new ShareFileRequest();
                    Request.Title = "history.csv";
                    Request.File = new ShareFile(path);
                    await Share.RequestAsync(Request);
                });
            }
        }
    }
}
