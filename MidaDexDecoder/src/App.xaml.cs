/*
 * Holds app-wide static state for a barcode decoder: scan option flags, scan history and a few
 * run-time flags that other code reads directly. On startup, the constructor restores history from
 * Preferences as JSON and reloads each option from Preferences. It then tries to turn the
 * flashlight off and sets the main page. SetFormats converts the current option flags into the
 * format list that ZXing is given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using MidaDex.Decoder.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace MidaDex.Decoder
{
    public partial class App : Application
    {
        public static bool NavigatingAway = false;
        /// <summary>
        /// Keys mix barcode symbologies with non-format settings. Each key name is also its
        /// Preferences key, and the constructor reloads each one with the same default as here, so
        /// a new option needs both an entry here and a matching reload line.
        /// </summary>
        public static IDictionary<string, bool> ScanOptions = new Dictionary<string, bool>
        {
            { "CODE39", true },
            { "CODE128", true },
            { "ITF", true },
            { "EAN13", true },
            { "EAN8", false },
            { "UPCA", true },
            { "UPCE", false },
            { "CODABAR", true },
            { "PDF417", true },
            { "DATAMATRIX", true },
            { "QRCODE", true },
            { "RSS", true },
            { "MSI", true },
            { "AZTEC", false },
            { "MAXICODE", false },
            { "AUTOROTATE", true },
            { "SHOWSPECIAL", true },
            { "SHOWSPECIALVERBOSE", true },
            { "TRYHARDER", true },
            { "ASSUMEGS1", true },
            { "TRYINVERTED", false },
            { "NOAUTOFOCUS", false },
            { "SOUND", true },
            { "BASE64", true },
            { "TLV", true },
            { "CHECKDIGIT", true },
            { "OPTHISTORY", true },
            { "USESEMICOLON", false },
            { "LARGETEXT", false },
        };
        /// <summary>
        /// The constructor replaces this instance with a freshly deserialized one, so a reference
        /// taken before App is constructed points at a different collection.
        /// </summary>
        public static ObservableCollection<HistoryItem> History = new ObservableCollection<HistoryItem>();
        public App()
        {
            InitializeComponent();

            // On first launch "HISTORY" is absent, so the default is the serialized empty
            // collection "[]". Deserializing it yields an empty collection rather than null.
            History = JsonConvert.DeserializeObject<ObservableCollection<HistoryItem>>(Preferences.Get("HISTORY", JsonConvert.SerializeObject(new ObservableCollection<HistoryItem>())));
            ScanOptions["CODE39"] = Preferences.Get("CODE39", true);
            ScanOptions["CODE128"] = Preferences.Get("CODE128", true);
            ScanOptions["ITF"] = Preferences.Get("ITF", true);
            ScanOptions["EAN13"] = Preferences.Get("EAN13", true);
            ScanOptions["EAN8"] = Preferences.Get("EAN8", false);
            ScanOptions["UPCA"] = Preferences.Get("UPCA", true);
            ScanOptions["UPCE"] = Preferences.Get("UPCE", false);
            ScanOptions["CODABAR"] = Preferences.Get("CODABAR", true);
            ScanOptions["PDF417"] = Preferences.Get("PDF417", true);
            ScanOptions["DATAMATRIX"] = Preferences.Get("DATAMATRIX", true);
            ScanOptions["QRCODE"] = Preferences.Get("QRCODE", true);
            ScanOptions["RSS"] = Preferences.Get("RSS", true);
            ScanOptions["MSI"] = Preferences.Get("MSI", true);
            ScanOptions["AZTEC"] = Preferences.Get("AZTEC", false);
            ScanOptions["MAXICODE"] = Preferences.Get("MAXICODE", false);
            ScanOptions["SHOWSPECIAL"] = Preferences.Get("SHOWSPECIAL", true);
            ScanOptions["SHOWSPECIALVERBOSE"] = Preferences.Get("SHOWSPECIALVERBOSE", true);
            ScanOptions["TRYHARDER"] = Preferences.Get("TRYHARDER", true);
            ScanOptions["ASSUMEGS1"] = Preferences.Get("ASSUMEGS1", true);
            ScanOptions["AUTOROTATE"] = Preferences.Get("AUTOROTATE", true);
            ScanOptions["TRYINVERTED"] = Preferences.Get("TRYINVERTED", false);
            ScanOptions["NOAUTOFOCUS"] = Preferences.Get("NOAUTOFOCUS", false);
            ScanOptions["SOUND"] = Preferences.Get("SOUND", true);
            ScanOptions["BASE64"] = Preferences.Get("BASE64", true);
            ScanOptions["TLV"] = Preferences.Get("TLV", true);
            ScanOptions["CHECKDIGIT"] = Preferences.Get("CHECKDIGIT", true);
            ScanOptions["OPTHISTORY"] = Preferences.Get("OPTHISTORY", true);
            ScanOptions["USESEMICOLON"] = Preferences.Get("USESEMICOLON", false);
            ScanOptions["LARGETEXT"] = Preferences.Get("LARGETEXT", false);

            // The permission flag is persisted, so its value carries over between launches.
            bPermission = Preferences.Get("PERMISSION", false);

            // These statics are reset here because static fields keep their values if App is
            // constructed again in the same process.
            bNoMoreScan = false;
            bFirst = true;

            // FlashOff is async void and is not awaited, so MainPage is set before the flashlight
            // call finishes.
            FlashOff();

            MainPage = new MainPage();
        }

        public static bool bNoMoreScan = false;
        public static bool bFirst = true;

        public static bool goTimer = true;
        public static bool bPermission = false;

        /// <summary>
        /// Each entry is stored, as part of the list, in the JSON held under the "HISTORY"
        /// preference.
        /// </summary>
        public class HistoryItem
        {
            public string Time { get; set; }
            public string Text { get; set; }
            public string Info { get; set; }
        }

        public static List<BarcodeFormat> SetFormats()
        {
            // A disabled format contributes 0 instead of being left out, so the list always has 16
            // entries. RSS enables two formats. The extension format is added when any EAN or UPC
            // flag is on. For example, with only EAN8 enabled, the nonzero entries are EAN_8 and
            // UPC_EAN_EXTENSION.
            List<BarcodeFormat> formats = new List<BarcodeFormat>
            {
                ScanOptions["CODE39"] ? BarcodeFormat.CODE_39 : 0,
                ScanOptions["CODE128"] ? BarcodeFormat.CODE_128 : 0,
                ScanOptions["ITF"] ? BarcodeFormat.ITF : 0,
                ScanOptions["EAN13"] ? BarcodeFormat.EAN_13 : 0,
                ScanOptions["EAN8"] ? BarcodeFormat.EAN_8 : 0,
                ScanOptions["UPCA"] ? BarcodeFormat.UPC_A : 0,
                ScanOptions["UPCE"] ? BarcodeFormat.UPC_E : 0,
                (ScanOptions["EAN13"] || ScanOptions["EAN8"] || ScanOptions["UPCA"] || ScanOptions["UPCE"]) ? BarcodeFormat.UPC_EAN_EXTENSION : 0,
                ScanOptions["CODABAR"] ? BarcodeFormat.CODABAR : 0,
                ScanOptions["PDF417"] ? BarcodeFormat.PDF_417 : 0,
                ScanOptions["DATAMATRIX"] ? BarcodeFormat.DATA_MATRIX : 0,
                ScanOptions["QRCODE"] ? BarcodeFormat.QR_CODE : 0,
                ScanOptions["RSS"] ? BarcodeFormat.RSS_14 : 0,
                ScanOptions["RSS"] ? BarcodeFormat.RSS_EXPANDED : 0,
                ScanOptions["MAXICODE"] ? BarcodeFormat.MAXICODE : 0,
                ScanOptions["AZTEC"] ? BarcodeFormat.AZTEC : 0,
            };

            return formats;
        }

        /// <summary>
        /// Being async void, this returns to the caller at the await, and callers cannot await the
        /// alert being closed. Only an empty title becomes "Alert"; a null title is passed through
        /// unchanged.
        /// </summary>
        public static async void DisplayPopPup(Page page, string title, string message)
        {
            if (title == "")
                title = "Alert";

            await page.DisplayAlert(title, message, "OK");
        }

        /// <summary>
        /// Any exception from the flashlight call is swallowed, so a failure here never affects
        /// startup.
        /// </summary>
        async static void FlashOff()
        {
            try
            {
                await Flashlight.TurnOffAsync();
            }
            catch
            { }
        }
        public static System.Timers.Timer Timer = null;
        /// <summary>
        /// Starts false, in line with the constructor's attempt to switch the flashlight off.
        /// </summary>
        public static bool flashState = false;
    }
}
