/*
 * Builds the result screen for one decoded barcode from the decoder's Result. The constructor
 * works out symbology details and may rewrite the text: Base64, TLV, control-character markers,
 * GS1 data or a highlighted check digit. It then joins the pieces into one HTML page for the web
 * view and, when enabled, records the scan in App.History. App.ScanOptions flags decide which of
 * these steps run, and the helper methods return HTML or text fragments that are joined in a fixed
 * order. ConvertResult also fills the barcodeHRText field through GS1HR, so it must run before the
 * page is assembled.
 */
using MidaDex.Decoder.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ZXing;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MidaDex.Decoder.Views
{
    [DesignTimeVisible(false)]
    public partial class ResultPage : ContentPage
    {
        /// <summary>
        /// Starts as the scanned text and is rewritten in place into the page body: Base64 lines,
        /// control-character markers or a highlighted check digit. The history entry stores its
        /// final form, with &lt;br&gt; turned back into line breaks and the highlight span removed.
        /// </summary>
        readonly string barcodeText;
        /// <summary>
        /// Assigned once, before any rewriting of barcodeText, and never changed afterwards.
        /// </summary>
        readonly string scannedText;
        /// <summary>
        /// Holds the GS1 human-readable HTML. It is not readonly because ConvertResult fills it
        /// through GS1HR during construction, and an empty value means no GS1 section is added to
        /// the page.
        /// </summary>
        string barcodeHRText;

        /// <summary>
        /// Everything after InitializeComponent runs inside one try block, and each step reads what
        /// the previous step left in barcodeText, so their order matters. An exception ends the
        /// build where it happens and only raises an alert. For example, a non-digit reaching
        /// CheckMod10digit makes int.Parse throw.
        /// </summary>
        public ResultPage(Result result)
        {
            barcodeText = "";
            barcodeHRText = "";
            // These empty defaults decide what is shown. sEncodingMode, sEccLevel and sVersion
            // stay empty for types that do not set them, and the history info block skips empty
            // entries.
            string sType = "";
            string sDecode = "";
            string sProduct = "";
            string sChar = "";
            string sEccLevel = "";
            string sVersion = "";
            string sBase64Lines = "";
            string sHistoryInfo = "";
            string sEncodingMode = "";
            string TLVdecode = "";
            string sBase64Decode = "";
            bool TLVvalid = false;
            
            // Runs before the try block, so webView exists when its source and size are set
            // further down.
            InitializeComponent();
            try
            {
                IDictionary<ResultMetadataType, Object> md = result.ResultMetadata;
                sType = result?.BarcodeFormat.ToString() ?? string.Empty;
                barcodeText = result?.Text ?? string.Empty;
                // Share and Copy give the text as scanned, not the marked-up display text.
                scannedText = barcodeText;
                int m1, m2, em, fnc = 0;
                int encmode = 0;
                string esmode = "";
                if (sType.ToUpper() == "QR_CODE")
                {
                    // For QR codes the first raw byte is split into its low nibble m1 and high
                    // nibble m2. When m2 is 5 or 9, fnc becomes 1 or 2 and the mode is taken from
                    // the low nibble instead. Example: 0x51 gives m2 = 5, fnc = 1, em = 1 and
                    // "Numeric", while 0x41 gives em = 4 and the default "Byte encoding".
                    m1 = result.RawBytes[0] & 15;
                    m2 = (result.RawBytes[0] >> 4) & 15;
                    if (m2 == 5 || m2 == 9)
                    {
                        switch (m2)
                        {
                            case 5:
                                fnc = 1;
                                break;

                            case 9:
                                fnc = 2;
                                break;

                            default:
                                fnc = 0;
                                break;
                        }
                        em = m1;
                    }
                    else
                    {
                        em = m2;
                    }
                    esmode = "Byte encoding";
                    if (em == 1)
                    {
                        esmode = "Numeric";
                    }
                    else
                    {
                        if (em == 2)
                        {
                            esmode = "Alphanumeric";
                        }
                    }
                    // encmode keeps the raw mode value, and GetQRSize later receives encmode / 2,
                    // so modes 1, 2 and 4 become 0, 1 and 2.
                    encmode = em;
                }
                // Counted before any rewriting, so markers and line splits added later are not
                // counted. The FNC marker counts as one more character: a 7-character text with
                // fnc 1 reports 8.
                int mlen = (barcodeText.Length);
                if (fnc != 0)
                {
                    mlen++;
                }
                bool checkDigitApplied = false;
                bool bBase64 = false;

                // Base64 is tried only when there is no FNC mode, and only for QR, DataMatrix and
                // PDF417. The decoded bytes are read as UTF-8. The displayed text is cut into
                // 32-character lines joined by carriage returns, which become <br> when the body
                // is written.
                if (App.ScanOptions["BASE64"] && fnc == 0)
                {
                    if (sType.ToUpper() == "QR_CODE" || sType.ToUpper() == "DATA_MATRIX" || sType.ToUpper() == "PDF_417")
                    {
                        bBase64 = IsBase64String(barcodeText);
                        if (bBase64)
                        {
                            byte[] data = Convert.FromBase64String(barcodeText);
                            sBase64Decode = Encoding.UTF8.GetString(data);
                            barcodeText = SplitBase64(barcodeText, 32);
                            // When a QR code's decoded Base64 parses as TLV and yields a listing,
                            // the plain decode is cleared, so the page shows the TLV listing
                            // instead of both.
                            if (App.ScanOptions["TLV"] && sType.ToUpper() == "QR_CODE")
                            {
                                TLVvalid = IsTLVString(sBase64Decode, out TLVdecode);
                                if (TLVvalid && TLVdecode != "")
                                {
                                    sBase64Decode = "";
                                }
                            }
                        }
                    }
                }

                // Without Base64, the scanned text itself is tested as TLV. Its listing is shown
                // later whenever it is non-empty, valid or not.
                if(!bBase64 && App.ScanOptions["TLV"] && sType.ToUpper() == "QR_CODE")
                {
                    TLVvalid = IsTLVString(barcodeText, out TLVdecode);
                }

                sChar = "Characters Decoded: " + mlen.ToString();
                // The control-character conversion is applied to whichever text is the main
                // decode: the Base64 decode when Base64 was found, otherwise the scanned text. It
                // is also the call that may fill barcodeHRText with GS1 data and that turns a
                // leading ]C1 of Code 128 into <FNC1>, which the GS1-128 test below depends on.
                if(App.ScanOptions["SHOWSPECIAL"] && !bBase64)
                {
                    barcodeText = ConvertResult(barcodeText, sType.ToUpper(), result.RawBytes, fnc);
                }
                if (App.ScanOptions["SHOWSPECIAL"] && bBase64)
                {
                    sBase64Decode = ConvertResult(sBase64Decode, sType.ToUpper(), result.RawBytes, fnc);
                }
                sDecode = "";
                // Each case sets the linked type name and product line for the page, and sDecode,
                // the plain-text summary saved with the history entry. A format without a case
                // keeps sType as the decoder's format name and leaves sProduct empty.
                switch (sType.ToUpper())
                {
                    case "QR_CODE":
                        sVersion = GetQRSize(encmode / 2, (string)md[ResultMetadataType.ERROR_CORRECTION_LEVEL], fnc != 0, result.RawBytes.Length);
                        sType = $"<a href='https://www.symbology-guide.example/2d/qr-code/?afid=2196'>QRCode</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/2d/qr-code/?afid=2196'>QR Code Font and Encoder</a>";
                        sEccLevel = "Error Correction Level: " + (string)md[ResultMetadataType.ERROR_CORRECTION_LEVEL];
                        sEncodingMode = "Encoding mode: " + esmode;
                        sDecode = "Type: QRCode, " + sEccLevel + ", " + sVersion + ", " + sEncodingMode + ", " + sChar;
                        break;

                    case "DATA_MATRIX":
                        // The DataMatrix size is derived from the raw byte count and the result
                        // points.
                        sVersion = GetDMSize(result.RawBytes.Length, result.ResultPoints);
                        sType = $"<a href='https://www.symbology-guide.example/2d/data-matrix/'>DataMatrix</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/2d/datamatrix/?afid=2196'>Data Matrix Font and Encoder</a>";
                        sDecode = "Type: DataMatrix, " + sVersion;
                        break;

                    case "PDF_417":
                        sType = $"<a href='https://www.symbology-guide.example/2d/pdf417/'>PDF417</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/2d/pdf417/?afid=2196'>PDF417 Font and Encoder</a>";
                        sDecode = "Type: PDF417";
                        break;

                    case "MAXICODE":
                        sType = $"<a href='https://www.symbology-guide.example/2d/maxicode/'>MaxiCode</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/2d/maxicode/?afid=2196'>MaxiCode Font and Encoder</a>";
                        sDecode = "Type: MaxiCode";
                        break;

                    case "AZTEC":
                        sType = $"<a href='https://www.symbology-guide.example/2d/aztec/'>Aztec</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/2d/aztec/?afid=2196'>Aztec Font and Encoder</a>";
                        sDecode = "Type: Aztec";
                        break;

                    case "IMB":
                        sType = $"<a href='https://www.symbology-guide.example/usps-postal/intelligent-mail/'>USPS IMb</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/usps-intelligent-mail/?afid=2196'>USPS IMb Font</a>";
                        sDecode = "Type: USPS IMb";
                        break;

                    case "CODABAR":
                        sType = $"<a href='https://www.symbology-guide.example/barcode-properties/symbologies/codabar/'>CodaBar</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/codabar/?afid=2196'>CodaBar Font</a>";
                        sDecode = "Type: CodaBar";
                        break;

                    case "EAN_13":
                        sType = $"<a href='https://www.symbology-guide.example/1d/upc-ean/'>EAN-13</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/upc-ean/?afid=2196'>EAN-13 Font</a>";
                        sDecode = "Type: EAN-13";
                        break;

                    case "EAN_8":
                        sType = $"<a href='https://www.symbology-guide.example/1d/upc-ean/'>EAN-8</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/upc-ean/?afid=2196'>UPC/EAN Font</a>";
                        sDecode = "Type: EAN-8";
                        break;

                    case "UPC_A":
                        sType = $"<a href='https://www.symbology-guide.example/1d/upc-ean/'>UPC-A</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/upc-ean/?afid=2196'>UPC/EAN Font</a>";
                        sDecode = "Type: UPC-A";
                        break;

                    case "UPC_E":
                        sType = $"<a href='https://www.symbology-guide.example/1d/upc-ean/'>UPC-E</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/upc-ean/?afid=2196'>UPC/EAN Font</a>";
                        sDecode = "Type: UPC-E";
                        break;

                    case "UPC_EAN_EXTENSION":
                        sType = $"<a href='https://www.symbology-guide.example/1d/upc-ean/'>EAN/UPC</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/upc-ean/?afid=2196'>UPC/EAN Font</a>";
                        sDecode = "Type: EAN/UPC";
                        break;

                    case "ITF":
                        sType = $"<a href='https://www.symbology-guide.example/1d/interleaved-2of5/'>ITF</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/interleaved-2of5/?afid=2196'>ITF Font</a>";
                        sDecode = "Type: ITF";
                        // With CHECKDIGIT on, a valid mod-10 check digit is shown on a green
                        // background. The text is HTML-encoded here, and checkDigitApplied keeps
                        // it from being encoded again or linkified later. A non-digit character
                        // makes CheckMod10digit throw, which ends the page build in the catch
                        // below.
                        if (App.ScanOptions["CHECKDIGIT"])
                        {
                            if (CheckMod10digit(barcodeText))
                            {
                                int len = barcodeText.Length;
                                barcodeText = HttpUtility.HtmlEncode(barcodeText.Substring(0, len - 1)) + "<span style='background-color:#00ff00;'>" + HttpUtility.HtmlEncode(barcodeText.Substring(len - 1)) + "</span>";
                                checkDigitApplied = true;
                            }
                        }
                        break;

                    case "CODE_128":
                        // The GS1-128 label needs ASSUMEGS1 and a text that starts with <FNC1>.
                        // Only ConvertResult produces that prefix, so with SHOWSPECIAL off the
                        // Code128 label is used. The break leaves the switch before the Code128
                        // assignments run.
                        if (App.ScanOptions["ASSUMEGS1"] && barcodeText.Length > 2)
                        {
                            if (barcodeText.IndexOf("<FNC1>") == 0)
                            {
                                sType = $"<a href='https://www.symbology-guide.example/1d/code-128/'>GS1-128</a>";
                                sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/gs1-128/?afid=2196'>GS1-128 Font</a>";
                                sDecode = "Type: GS1-128";
                                break;
                            }
                        }
                        sType = $"<a href='https://www.symbology-guide.example/1d/code-128/'>Code128</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/code-128/?afid=2196'>Code128 Font</a>";
                        sDecode = "Type: Code128";
                        break;

                    case "CODE_39":
                        sType = $"<a href='https://www.symbology-guide.example/1d/code-39/'>Code39</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/code-39/?afid=2196'>Code39 Font</a>";
                        sDecode = "Type: Code39";
                        if (App.ScanOptions["CHECKDIGIT"])
                        {
                            // Highlights the last character in the same way as for ITF, but with
                            // the mod-43 check; the last character is taken as the check
                            // character.
                            if (Code39Mod43digit(barcodeText))
                            {
                                int len = barcodeText.Length;
                                barcodeText = HttpUtility.HtmlEncode(barcodeText.Substring(0, len - 1)) + "<span style='background-color:#00ff00;'>" + HttpUtility.HtmlEncode(barcodeText.Substring(len - 1)) + "</span>";
                                checkDigitApplied = true;
                            }
                        }
                        break;

                    case "RSS_14":
                        sType = $"<a href='https://www.symbology-guide.example/1d/gs1-databar/'>DataBar 14</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/databar/?afid=2196'>DataBar Font</a>";
                        sDecode = "Type: DataBar 14";
                        break;

                    case "RSS_EXPANDED":
                        sType = $"<a href='https://www.symbology-guide.example/1d/gs1-databar/'>DataBar Expanded</a>";
                        sProduct = $"<a href='https://www.font-shop.example/barcode-fonts/databar/?afid=2196'>DataBar Font</a>";
                        sDecode = "Type: DataBar Expanded";
                        break;
                }
                sHistoryInfo = "";
                // The history info block lists the non-empty entries in a fixed order: character
                // count, encoding mode, error-correction level, then version.
                if (mlen != 0)
                {
                    sHistoryInfo += sChar + "<br>";
                }
                if (sEncodingMode != "")
                {
                    sHistoryInfo += sEncodingMode + "<br>";
                }
                if (sEccLevel != "")
                {
                    sHistoryInfo += sEccLevel + "<br>";
                }
                if (sVersion != "")
                {
                    sHistoryInfo += sVersion + "<br>";
                }
                if (bBase64)
                {
                    // Windows line breaks in the decoded text are cut to a single carriage return,
                    // so parseCRLF turns each into one <br> and no stray \n is left behind.
                    sBase64Lines = sBase64Decode.Replace("\r\n", "\r");
                }
                string myhtml = "<html>";
                myhtml += "<head>";
                // Fixes the page scale to the device width and turns off user zoom.
                myhtml += "<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1,user-scalable=no'/>";
                myhtml += "<meta charset='utf-8'>";
                myhtml += "</head>";
                string fonts = "12";
                if (App.ScanOptions["LARGETEXT"])
                    fonts = "16";
                myhtml += "<body style='font-size:" + fonts + "pt'>";
                // Base64 text has no characters that need encoding, and check-digit text was
                // encoded when its span was added, so only their carriage returns become <br>.
                // Other text goes through parseCRLF, which encodes it and adds breaks, and then
                // through Linkify.
                if (bBase64 | checkDigitApplied)
                {
                    myhtml += (barcodeText).Replace("\r", "<br>");
                }
                else
                {
                    myhtml += Linkify(parseCRLF(barcodeText));
                }
                // Sections follow the main text in this order: GS1 data, Base64 decode (encoded,
                // with no links), TLV listing, then type link, history info and product line.
                if (barcodeHRText != "")
                {
                    myhtml += "<hr>" + barcodeHRText;
                }
                if (sBase64Lines != "")
                {
                    myhtml += "<hr>Base64 decode:<br>" + parseCRLF(sBase64Lines);
                }
                // The TLV section appears whenever a listing exists, and the result of IsTLVString
                // chooses the Correct or Not Correct heading.
                if (TLVvalid && TLVdecode != "")
                {
                    myhtml += "<hr>TLV Values Detected; Calculations are <span style='background-color:#00ff00;'>Correct</span>:<br>" + TLVdecode;
                }
                if (!TLVvalid && TLVdecode != "")
                {
                    myhtml += "<hr>TLV Values Detected; Calculations are Not Correct:<br>" + TLVdecode;
                }
                myhtml += "<hr>Barcode Type: " + sType + "<br>";
                if (sHistoryInfo != "")
                {
                    myhtml += sHistoryInfo;
                }
                myhtml += "The " + sProduct + " may be used to generate these symbols.";
                myhtml += "</body></html>";
                HtmlWebViewSource htmlSource = new HtmlWebViewSource
                {
                    Html = myhtml,
                };
                webView.HorizontalOptions = LayoutOptions.Fill;
                webView.VerticalOptions = LayoutOptions.StartAndExpand;
                webView.Source = htmlSource;
                // Links tapped in the page are handled by WebView_Navigating instead of loading
                // inside the view.
                webView.Navigating += WebView_Navigating;
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                // The view is made square, with each side equal to the longer screen side in
                // device-independent units. For example, 1080x2340 pixels at density 3 gives 360
                // and 780, so both requests are 780.
                var dim = Math.Max(mainDisplayInfo.Width / mainDisplayInfo.Density, mainDisplayInfo.Height / mainDisplayInfo.Density);
                webView.WidthRequest = dim;
                webView.HeightRequest = dim;

                // The new scan is inserted at the front, so the list runs newest first. The saved
                // text has <br> turned back into CRLF and, with CHECKDIGIT on, the green span tags
                // removed.
                if (App.ScanOptions["OPTHISTORY"])
                {
                    barcodeText = barcodeText.Replace("<br>", "\r\n");
                    barcodeHRText = barcodeHRText.Replace("<br>", "\r\n");
                    if (App.ScanOptions["CHECKDIGIT"])
                    {
                        barcodeText = barcodeText.Replace("<span style='background-color:#00ff00;'>", "");
                        barcodeText = barcodeText.Replace("</span>", "");
                        barcodeHRText = barcodeHRText.Replace("<span style='background-color:#00ff00;'>", "");
                        barcodeHRText = barcodeHRText.Replace("</span>", "");
                    }
                    App.History.Insert(0, 
                            new App.HistoryItem
                            {
                                Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                Text = barcodeText,
                                Info = sDecode
                            }
                        );
                    // The whole list, not only the new entry, is written as JSON under the HISTORY
                    // preference key.
                    Preferences.Set("HISTORY", JsonConvert.SerializeObject(App.History));
                }
            }
            catch
            {
                // Any failure above ends up here. The alert is not awaited, and whatever was
                // already assigned to the page or the web view stays as it was.
                DisplayPopPup("There is an issue analyzing the data");
            }
        }
        /// <summary>
        /// App.bNoMoreScan is true while this page is visible. It is set back to false when the
        /// page disappears and again when Back is pressed.
        /// </summary>
        protected override void OnAppearing()
        {
            App.bNoMoreScan = true;
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            App.bNoMoreScan = false;
            base.OnDisappearing();
        }
        async void OnShareClicked(object sender, EventArgs args)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = scannedText,
                Title = "Share result"
            });
        }
        /// <summary>
        /// The toast appears only after the clipboard write has finished, and it stays for 3000 ms.
        /// </summary>
        async void OnCopyClicked(object sender, EventArgs args)
        {
            await Clipboard.SetTextAsync(scannedText);
            await this.DisplayToastAsync("Copied to clipboard", 3000);
        }
        /// <summary>
        /// PopModalAsync closes this page as the top modal page; OnDisappearing clears the flag as
        /// well.
        /// </summary>
        async void OnBackClicked(object sender, EventArgs args)
        {
            App.bNoMoreScan = false;
            await Navigation.PopModalAsync();
        }

        string Linkify(string searchText)
        {
            Regex exUrlRegex = new Regex(@"(((http|https|ftp)\://|www\.)[a-zA-Z0-9\-\.]+(\.[a-zA-Z]{2,3})?(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*)", RegexOptions.IgnoreCase);
            searchText = searchText.Replace(" & nbsp;", " ");
            MatchCollection collUrl = exUrlRegex.Matches(searchText);
            // Each Replace below links every occurrence, so a URL found twice is linked once.
            foreach (Match orderUrlMatch in collUrl.Cast<Match>().GroupBy(m => m.Value).Select(g => g.First()))
            {
                // Only http, https and www matches become links, so an ftp address found by the
                // pattern stays plain text.
                if (orderUrlMatch.Value.StartsWith("http://") || orderUrlMatch.Value.StartsWith("https://") || orderUrlMatch.Value.StartsWith("www"))
                {
                    if (orderUrlMatch.Value.StartsWith("www"))
                    {
                        searchText = searchText.Replace(orderUrlMatch.Value, "<a href='http://" + orderUrlMatch.Value + "'>" + orderUrlMatch.Value + "</a>");
                    }
                    else
                    {
                        searchText = searchText.Replace(orderUrlMatch.Value, "<a href='" + orderUrlMatch.Value + "'>" + orderUrlMatch.Value + "</a>");
                    }
                }
            }
            return searchText;
        }

        /// <summary>
        /// Rewrites value for display. Control characters become markers such as &lt;CR&gt; (with
        /// SHOWSPECIALVERBOSE) or &lt;13&gt;. With ASSUMEGS1, GS1 markers (&lt;FNC1&gt;,
        /// &lt;FNC2&gt;, &lt;GS&gt;) are placed for QR by fnc1, for DataMatrix by a leading GS and
        /// for Code 128 by a leading ]C1. Characters from 32 up are copied unchanged and nothing is
        /// HTML-encoded here; parseCRLF does that later.
        /// </summary>
        string ConvertResult(string value, string type, byte[] raw, int fnc1 = 0)
        {
            int p2c = 0;
            int gsc = 0;
            string sConvert = "";
            string sPassValue;
            // Indexed by the control character's code, so parseval[13] is "CR" and parseval[29] is
            // "GS".
            var parseval = new List<string> { "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI", "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US", "SP" };
            bool parseGS1 = false;
            string c128raw = "";
            try
            {
                sPassValue = value;
                if (App.ScanOptions["ASSUMEGS1"] && type == "QR_CODE" && fnc1 == 1)
                {
                    parseGS1 = true;
                }
                // With ASSUMEGS1 on, an empty DataMatrix text makes value[0] throw; the catch
                // below then raises an alert and returns an empty string.
                if (App.ScanOptions["ASSUMEGS1"] && type == "DATA_MATRIX" && value[0] == 29)
                {
                    parseGS1 = true;
                }
                if (App.ScanOptions["ASSUMEGS1"] && type == "CODE_128" && value.IndexOf("]C1") == 0)
                {
                    // c128raw records, in raw-byte order, a G for each byte equal to 101 and an F
                    // for each byte equal to 102, followed by the text itself. The GS branch in
                    // the loop reads one letter from it per separator. sPassValue drops the ]C1
                    // prefix before GS1HR sees the data.
                    for (int x = 0; x < raw.Length; x++)
                    {
                        if (raw[x] == 101)
                        {
                            c128raw += "G";
                        }
                        if (raw[x] == 102)
                        {
                            c128raw += "F";
                        }
                    }
                    c128raw += value;
                    sPassValue = value.Substring(3);
                    parseGS1 = true;
                }
                if (parseGS1)
                {
                    // QR and DataMatrix data go to GS1HR with the QR flag set, which turns their
                    // control characters into spaces; Code 128 data keeps them.
                    barcodeHRText = GS1HR(sPassValue, type == "QR_CODE" || type == "DATA_MATRIX");
                }
                // The QR checks form their own if/else, apart from the chain below. So a QR <FNC1>
                // or <FNC2> marker is added in front of the character, and the chain still writes
                // that character out. A QR separator that gets a <GS> marker is skipped with
                // continue.
                for (int x = 0; x < value.Length; x++)
                {
                    if (App.ScanOptions["ASSUMEGS1"] && type == "QR_CODE" && fnc1 == 1 && x == 0)
                    {
                        p2c++;
                        if (sConvert.Length > 0)
                        {
                            sConvert += "\r\n";
                        }
                        sConvert += "<FNC1>";
                    }
                    else
                    {
                        // p2c is already 1 after the leading FNC1, so only the first GS after
                        // position 1 gets this line-broken <GS>. Later ones fall to the general
                        // control-character branch.
                        if (App.ScanOptions["ASSUMEGS1"] && type == "QR_CODE" && fnc1 == 1 && x > 1 && value[x] == 29 && p2c < 2)
                        {
                            p2c++;
                            if (sConvert.Length > 0)
                            {
                                sConvert += "\r\n";
                            }
                            sConvert += "<GS>";
                            continue;
                        }
                        else
                        {
                            // For fnc1 = 2 the <FNC2> marker goes in front of the second
                            // character, on its own line when output already exists.
                            if (App.ScanOptions["ASSUMEGS1"] && type == "QR_CODE" && fnc1 == 2 && x == 1)
                            {
                                if (sConvert.Length > 0)
                                {
                                    sConvert += "\r\n";
                                }
                                sConvert += "<FNC2>";
                            }
                        }
                    }
                    // In DataMatrix a leading GS becomes <FNC1>, and a GS at position 2 or later
                    // becomes <GS> on a new line; both replace the character. A GS at position 1
                    // falls through to the general branch.
                    if (App.ScanOptions["ASSUMEGS1"] && type == "DATA_MATRIX" && x == 0 && value[x] == 29)
                    {
                        p2c++;
                        if (sConvert.Length > 0)
                        {
                            sConvert += "\r\n";
                        }
                        sConvert += "<FNC1>";
                    }
                    else if (App.ScanOptions["ASSUMEGS1"] && type == "DATA_MATRIX" && x > 1 && value[x] == 29)
                    {
                        p2c++;
                        if (sConvert.Length > 0)
                        {
                            sConvert += "\r\n";
                        }
                        sConvert += "<GS>";
                    }
                    else if (App.ScanOptions["ASSUMEGS1"] && type == "CODE_128" && value.Length > 2 && x == 0 && value.IndexOf("]C1") == 0)
                    {
                        // Setting x to 2 makes the loop resume at position 3, so the
                        // three-character ]C1 prefix is replaced by one <FNC1>. gsc counts from 1
                        // after this.
                        gsc++;
                        sConvert += "<FNC1>";
                        x = 2;
                    }
                    else if (App.ScanOptions["ASSUMEGS1"] && type == "CODE_128" && x > 1 && value[x] == 29)
                    {
                        // Each Code 128 separator takes the letter at position gsc of c128raw: F
                        // shows <FNC1> and anything else shows <GS>. Example: raw bytes with 102
                        // twice give "FF]C1..."; after the prefix gsc is 1, so the first separator
                        // reads the second F. Without c128raw, every separator shows <GS>.
                        if (c128raw != "")
                        {
                            if (c128raw.Substring(gsc, 1) == "F")
                            {
                                sConvert += "<FNC1>";
                            }
                            else
                            {
                                sConvert += "<GS>";
                            }
                        }
                        else
                        {
                            sConvert += "<GS>";
                        }
                        gsc++;
                    }
                    else if (value[x] < 32)
                    {
                        // Verbose mode writes the name, for example <CR>. Otherwise the code is
                        // written with at least two digits, so 9 gives <09> and 29 gives <29>. A
                        // carriage return is also followed by CRLF, which keeps a line break at
                        // that point.
                        if (App.ScanOptions["SHOWSPECIALVERBOSE"])
                        {
                            sConvert += "<" + parseval[value[x]] + ">";
                        }
                        else
                        {
                            sConvert += "<" + ((value[x] < 10) ? "0" : "") + (((int)value[x]).ToString()) + ">";
                        }
                        if (value[x] == 13)
                        {
                            sConvert += "\r\n";
                        }
                    }
                    else
                    {
                        sConvert += (value[x]).ToString();
                    }
                }
            }
            catch
            {
                // The alert is raised, and the part of sConvert built so far is still returned.
                DisplayPopPup("There is a problem with the HR display of the results");
            }
            return sConvert;
        }

        /// <summary>
        /// Picks the first entry whose MT capacity is at least NumBytes and reports its index with
        /// W by H. Entries 0 to 23 have equal W and H, while 24 to 29 differ. Square symbols search
        /// from 0 and rectangular ones from 24.
        /// </summary>
        string GetDMSize(int NumBytes, ResultPoint[] resultPoints)
        {
            int[] W = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 32, 36, 40, 44, 48, 52, 64, 72, 80, 88, 96, 104, 120, 132, 144, 8, 8, 12, 12, 16, 16 };
            int[] H = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 32, 36, 40, 44, 48, 52, 64, 72, 80, 88, 96, 104, 120, 132, 144, 18, 32, 26, 36, 36, 48 };
            int[] MT = { 3, 5, 8, 12, 18, 22, 30, 36, 44, 62, 86, 114, 144, 174, 204, 280, 368, 456, 576, 696, 816, 1050, 1304, 1558, 5, 10, 16, 22, 32, 49 };
            int i = 0;
            try
            {
                bool bRectangular;
                // With only two result points the symbol is taken as rectangular. Otherwise points
                // 0 and 2 give the width and height, and a height below 90% of the width is taken
                // as rectangular.
                if (resultPoints.Length == 2)
                {
                    bRectangular = true;
                }
                else
                {
                    // Only absolute differences are compared, so it does not matter which of the
                    // two points has the larger coordinates. Example: dx = 100 and dy = 85 gives
                    // 85 < 90, which counts as rectangular.
                    float minX = resultPoints[0].X;
                    float maxX = resultPoints[2].X;
                    float minY = resultPoints[2].Y;
                    float maxY = resultPoints[0].Y;
                    float dx = Math.Abs(minX - maxX);
                    bRectangular = Math.Abs(minY - maxY) < 0.9d * dx;
                }
                // A rectangular symbol starts the search at the rectangular entries (index 24),
                // unless NumBytes is more than the largest rectangle holds (49).
                if (bRectangular && NumBytes <= MT[MT.Length - 1])
                {
                    i = 24;
                }
                // Example: for 10 bytes, a square symbol stops at i = 3 (MT 12, 16x16). A
                // rectangular one starts at 24 (MT 5) and stops at 25 (MT 10, 8x32).
                while (i < MT.Length && MT[i] < NumBytes)
                {
                    i++;
                }
            }
            catch
            {
                DisplayPopPup("There is a problem with the DataMatrix size");
            }
            // The format number is the table index i, not a size, as in "Format: 3 (16x16)".
            return "Format: " + i.ToString() + " (" + W[i].ToString() + "x" + H[i].ToString() + ")";
        }

        /// <summary>
        /// The version is found by growing v until the data capacity at that version, in bits,
        /// covers the payload bits. The payload bits are the raw bytes times 8, plus the header
        /// bits from versioninfo and any FNC bits. v starts at -1, so table indexes are offset by 3,
        /// which leaves room for the leading rows of each table.
        /// </summary>
        string GetQRSize(int EncMode, string ErrLev, bool fnc, int NumBytes)
        {
            int v = -1;
            int ec = 0;
            int sfnc = 0;
            int pad = 0;
            int bytes = 0;
            int EC = 0;
            int blocks = 0;
            int prebits = 0;
            try
            {
                if (fnc)
                {
                    sfnc = 1;
                }
                // An unknown level leaves ec at 0, which is read the same way as L.
                switch (ErrLev)
                {
                    case "L":
                        ec = 0;
                        break;
                    case "M":
                        ec = 1;
                        break;
                    case "Q":
                        ec = 2;
                        break;
                    case "H":
                        ec = 3;
                        break;
                }
                int[] eccodewords = { 2, 5, 6, 8,
                        7, 10, 15, 20,
                       26, 36, 40, 48,
                       60, 72, 80, 96,
                      104, 120, 132, 144,
                      168, 180, 196, 224,
                      224, 252, 270, 300,
                      312, 336, 360, 390,
                      420, 450, 480, 510,
                      540, 570, 570, 600,
                      630, 660, 720, 750,
                     99, 6, 8, 10,
                     10, 16, 26, 36,
                     48, 64, 72, 88,
                     110, 130, 150, 176,
                     198, 216, 240, 280,
                     308, 338, 364, 416,
                     442, 476, 504, 560,
                     588, 644, 700, 728,
                     784, 812, 868, 924,
                     980, 1036, 1064, 1120,
                     1204, 1260, 1316, 1372,
                     99, 99, 99, 14,
                     13, 22, 36, 52,
                     72, 96, 108, 132,
                     160, 192, 224, 260,
                     288, 320, 360, 408,
                     448, 504, 546, 600,
                     644, 690, 750, 810,
                     870, 952, 1020, 1050,
                    1140, 1200, 1290, 1350,
                    1440, 1530, 1590, 1680,
                    1770, 1860, 1950, 2040,
                     99, 99, 99, 99,
                     17, 28, 44, 64,
                     88, 112, 130, 156,
                     192, 224, 264, 308,
                     352, 384, 432, 480,
                     532, 588, 650, 700,
                     750, 816, 900, 960,
                     1050, 1110, 1200, 1260,
                     1350, 1440, 1530, 1620,
                     1710, 1800, 1890, 1980,
                     2100, 2220, 2310, 2430
                    };
                int[] versioninfo = { 11, 40, 4, 3, 2, 2, 1, 13, 84, 1, 4, 3, 3, 2, 15, 136, 6, 5, 4, 4, 3, 17, 196, 3, 6, 5, 5, 4, 21, 208, 4, 10, 9, 8, 8, 25, 359, 4, 10, 9, 8, 8, 29, 567, 4, 10, 9, 8, 8, 33, 807, 4, 10, 9, 8, 8, 37, 1079, 4, 10, 9, 8, 8, 41, 1383, 4, 10, 9, 8, 8, 45, 1568, 4, 10, 9, 8, 8, 49, 1936, 4, 10, 9, 8, 8, 53, 2336, 4, 10, 9, 8, 8, 57, 2768, 4, 12, 11, 16, 10, 61, 3232, 4, 12, 11, 16, 10, 65, 3728, 4, 12, 11, 16, 10, 69, 4256, 4, 12, 11, 16, 10, 73, 4651, 4, 12, 11, 16, 10, 77, 5243, 4, 12, 11, 16, 10, 81, 5867, 4, 12, 11, 16, 10, 85, 6523, 4, 12, 11, 16, 10, 89, 7211, 4, 12, 11, 16, 10, 93, 7931, 4, 12, 11, 16, 10, 97, 8683, 4, 12, 11, 16, 10, 101, 9252, 4, 12, 11, 16, 10, 105, 10068, 4, 12, 11, 16, 10, 109, 10916, 4, 12, 11, 16, 10, 113, 11796, 4, 12, 11, 16, 10, 117, 12708, 4, 12, 11, 16, 10, 121, 13652, 4, 12, 11, 16, 10, 125, 14628, 4, 14, 13, 16, 12, 129, 15371, 4, 14, 13, 16, 12, 133, 16411, 4, 14, 13, 16, 12, 137, 17483, 4, 14, 13, 16, 12, 141, 18587, 4, 14, 13, 16, 12, 145, 19723, 4, 14, 13, 16, 12, 149, 20891, 4, 14, 13, 16, 12, 153, 22091, 4, 14, 13, 16, 12, 157, 23008, 4, 14, 13, 16, 12, 161, 24272, 4, 14, 13, 16, 12, 165, 25568, 4, 14, 13, 16, 12, 169, 26896, 4, 14, 13, 16, 12, 173, 28256, 4, 14, 13, 16, 12, 177, 29648, 4, 14, 13, 16, 12 };

                // The loop stops at the first v whose capacity covers the payload, or once v
                // passes 40, leaving the values read for v = 40. Example: level L, EncMode 2, 10
                // bytes, no FNC. At v = 0, blocks is 196, prebits 3, pad 5 and EC 8. The capacity
                // (196 / 8 - 8) * 8 = 128 covers 80 + 3 + 5 = 88, so the loop ends at once.
                do
                {
                    v++;
                    if (v > 40)
                    {
                        break;
                    }
                    bytes = 0;
                    // From v = 1 up, an FNC mode adds 4 to the bits needed.
                    if (v > 0)
                    {
                        if (sfnc == 1)
                        {
                            bytes = 4;
                        }
                        else if (sfnc == 2)
                        {
                            bytes = 12;
                        }
                    }
                    // The EC codeword table holds 44 entries per error correction level, so
                    // level M (ec = 1) starts at index 44.
                    EC = eccodewords[(ec * 44) + (v + 3)];
                    // Each versioninfo row has 7 entries: the side size, a capacity value (read as
                    // blocks) that is divided by 8, a prefix bit count, then four pad values
                    // selected by encoding mode.
                    blocks = versioninfo[((v + 3) * 7) + 1];
                    prebits = versioninfo[((v + 3) * 7) + 2];
                    pad = versioninfo[((v + 3) * 7) + 3 + EncMode];
                }
                while (((((blocks / 8) - EC) * 8) < (NumBytes * 8) + prebits + pad + bytes));

                // After the loop v is stepped back one. The exception is v = 0 with EncMode 0 and
                // an exact fit, which is moved to 1 instead.
                if ((v == 0 && EncMode == 0) && ((((blocks / 8) - EC) * 8) == (NumBytes * 8) + prebits + pad + bytes))
                {
                    v = 1;
                }
                else
                {
                    v--;
                }
                // A v at or below zero is stepped forward again. In the example above, v = 0 goes
                // back to -1 and then forward to 0, so the side length is versioninfo[21], which
                // is 17, giving "Version size: 17x17".
                if (v <= 0)
                {
                    v++;
                    if (v == -3 && EncMode != 0)
                    {
                        v++;
                    }
                    if (v == -2 && EncMode == 2)
                    {
                        v++;
                    }
                    if (v < 0)
                    {
                        if (ec == 2)
                        {
                            v = 0;
                        }
                    }
                }
                try
                {
                    blocks = versioninfo[((v + 3) * 7)];
                }
                catch
                { }
            }
            catch
            {
                DisplayPopPup("There is a problem with the QRCode size");
            }
            // The same number is printed twice because the reported symbol is square.
            return "Version size: " + blocks.ToString() + "x" + blocks.ToString();
        }

        /// <summary>
        /// Turns GS1 element strings into HTML lines of the form (AI) data and returns them
        /// trimmed. i2 is a 1-based position. i is 1 where a new AI may start: at the beginning,
        /// after a data field or after character 202. The AI comes from a marker character 212 to
        /// 218, or from leading digits. Its data is then a fixed length, a run of digits up to
        /// CtlCode, a run of printable characters up to v2, or a mix of these.
        /// </summary>
        private string GS1HR(string DataToFormat, bool QRCode)
        {
            int FormattedDataSize = 0, TokenLength = 0, CtlCode = 0, i2 = 0;
            int v = 0, v1, v2, ai, i;
            bool bSkip;
            string FormattedData = "";
            string HR = "";
            try
            {
                // Control characters such as GS separators become spaces. A space is below 33, so
                // it ends any variable-length field in front of it.
                if (QRCode)
                {
                    for (int n = 0, loopTo = DataToFormat.Length; n < loopTo; n++)
                    {
                        v = DataToFormat[n];
                        if (v < 32)
                        {
                            HR += " ";
                        }
                        else
                        {
                            HR += DataToFormat.Substring(n, 1);
                        }
                    }
                    DataToFormat = HR;
                }

                if (DataToFormat.Length > 0)
                {
                    int DataLength = DataToFormat.Length;
                    i2 = 1;
                    i = 1;
                    HR = "";
                    // Example with CHECKDIGIT off: "0109501101020917" followed by "10ABC" gives
                    // "(01) 09501101020917<br>(10) ABC".
                    while (i2 <= DataLength)
                    {
                        FormattedDataSize = 0;
                        v1 = -1;
                        TokenLength = 0;
                        v2 = 0;
                        CtlCode = 0;
                        bSkip = false;
                        ai = 0;
                        v = DataToFormat[i2 - 1];
                        // A marker character sets the AI length to its code minus 210, and the AI
                        // is read from the characters after it. For example, 213 gives a
                        // 3-character AI, and i2 is advanced onto the AI's first character.
                        if (v > 211 && v < 219)
                        {
                            TokenLength = v - 210;
                            v1 = Convert.ToInt32(DataToFormat.Substring((i2 + 1) - 1, TokenLength));
                            i2++;
                        }
                        else if (v == 202)
                        {
                            // Character 202 writes nothing and allows a new AI to start at the
                            // next character.
                            i2++;
                            bSkip = true;
                            i = 1;
                        }
                        else if (i == 1 && v >= 48 && v <= 57)
                        {
                            // The first two digits choose the AI length. 00 to 22, 30, 37 and 90
                            // to 99 give 2. 24, 25, 40 to 42 and 71 give 3. 31 to 36, 39, 70 and
                            // 80 to 82 give 4. Other prefixes, such as 23, leave TokenLength at 0,
                            // so those digits are copied as text.
                            v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 2));
                            switch (v1)
                            {
                                case 30:
                                case var @case when @case >= 0 && @case <= 22: 
                                case 37:
                                case var case0 when case0 >= 90 && case0 <= 99:
                                    TokenLength = 2;
                                    break;

                                case var case1 when 24 <= case1 && case1 <= 25:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 3));
                                        TokenLength = 3;
                                        break;
                                    }
                                case var case2 when 40 <= case2 && case2 <= 42:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 3));
                                        TokenLength = 3;
                                        break;
                                    }
                                case 71:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 3));
                                        TokenLength = 3;
                                        break;
                                    }
                                case var case3 when 31 <= case3 && case3 <= 36:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 4));
                                        TokenLength = 4;
                                        break;
                                    }
                                case 39:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 4));
                                        TokenLength = 4;
                                        break;
                                    }
                                case 70:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 4));
                                        TokenLength = 4;
                                        break;
                                    }

                                case 80:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 4));
                                        TokenLength = 4;
                                        break;
                                    }
                                case 81:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 4));
                                        TokenLength = 4;
                                        break;
                                    }
                                case 82:
                                    {
                                        v1 = Convert.ToInt32(DataToFormat.Substring(i2 - 1, 4));
                                        TokenLength = 4;
                                        break;
                                    }

                            }
                        }
                        if (!bSkip && TokenLength > 0)
                        {
                            ai = Convert.ToInt32(DataToFormat.Substring(i2 - 1, TokenLength));
                            // The first AI opens with a space and later ones start on a new line;
                            // the final Trim removes the leading space.
                            if ((HR.Trim() == ""))
                            {
                                HR = HR + " (" + HttpUtility.HtmlEncode(DataToFormat.Substring(i2 - 1, TokenLength)) + ") ";
                            }
                            else
                            {
                                HR = HR + "<br>(" + HttpUtility.HtmlEncode(DataToFormat.Substring(i2 - 1, TokenLength)) + ") ";
                            }
                            // Examples of the data rules: AI 01 takes exactly 14 characters, AI 10
                            // up to 20 printable ones, AI 30 up to 8 digits, and AI 253 13 fixed
                            // characters plus up to 17 printable ones.
                            switch (v1)
                            {
                                case 0:
                                case 8017:
                                case 8018:
                                    FormattedDataSize = 18;
                                    break;
                                case 1:
                                case 2:
                                case 3:
                                case 8001:
                                    FormattedDataSize = 14;
                                    break;
                                case 4:
                                    FormattedDataSize = 16;
                                    break;
                                case 10:
                                case 21:
                                case 243:
                                case 254:
                                case 420:
                                case var @case1 when 710 <= @case1 && @case1 <= 713:
                                case 8002:
                                case 8012:
                                    v2 = 20;
                                    break;
                                case var case2 when 11 <= case2 && case2 <= 19: // MFG date, Sell by, Use By, Expiration, Harvest
                                case var case3 when 3100 <= case3 && case3 <= 3949: // Weight,Dimensions
                                case 8005: // Price
                                    FormattedDataSize = 6;
                                    break;
                                case 20: // Product Variant
                                    FormattedDataSize = 2;
                                    break;
                                case 240:
                                case 241:
                                case 250:
                                case 251:
                                case 400:
                                case 401:
                                case 403:
                                case 8004:
                                case 8010:
                                case var case4 when 90 <= case4 && case4 <= 99:
                                    v2 = 30;
                                    break;
                                case 242:
                                    CtlCode = 6;
                                    break;
                                case 253: // GDTI
                                    FormattedDataSize = 13;
                                    v2 = 17;
                                    break;
                                case 255:
                                    FormattedDataSize = 13;
                                    CtlCode = 12;
                                    break;
                                // Count of Items
                                case 30:
                                case 37:
                                    CtlCode = 8;
                                    break;

                                case 402:
                                    FormattedDataSize = 17;
                                    break;

                                case var case5 when 410 <= case5 && case5 <= 415:
                                    FormattedDataSize = 13;
                                    break;

                                case 421:
                                    FormattedDataSize = 3;
                                    v2 = 9;
                                    break;

                                case 422:
                                case 424:
                                case 425:
                                case 426:
                                    FormattedDataSize = 3;
                                    break;

                                case 423:
                                    FormattedDataSize = 3;
                                    CtlCode = 12;
                                    break;

                                case 427:
                                    // Origin - Alpha code up to 3 chars - no req check digit
                                    v2 = 3;
                                    break;

                                case 7001:
                                    FormattedDataSize = 13;
                                    break;

                                case 7003:
                                    FormattedDataSize = 10;
                                    break;

                                case 7004:
                                    CtlCode = 4;
                                    break;

                                case 7005:
                                    v2 = 12;
                                    break;

                                case 7006:
                                    FormattedDataSize = 6;
                                    break;

                                case 7007:
                                    FormattedDataSize = 6;
                                    CtlCode = 6;
                                    break;

                                case 7008:
                                    v2 = 3;
                                    break;

                                case 7009:
                                    v2 = 10;
                                    break;

                                case 7010:
                                    v2 = 2;
                                    break;

                                case var case6 when 7030 <= case6 && case6 <= 7039:
                                    FormattedDataSize = 3;
                                    v2 = 27;
                                    break;

                                case 8003:
                                    FormattedDataSize = 14;
                                    v2 = 16;
                                    break;

                                case 8006:
                                    FormattedDataSize = 18;
                                    break;

                                case 8007:
                                    v2 = 34;
                                    break;

                                case 8008:
                                    FormattedDataSize = 8;
                                    CtlCode = 4;
                                    break;

                                case 8011:
                                    CtlCode = 12;
                                    break;

                                case 8019:
                                    CtlCode = 10;
                                    break;

                                case 8020:
                                    v2 = 25;
                                    break;

                                case 8110:
                                case 8200:
                                    v2 = 70;
                                    break;

                                case 8111:
                                    FormattedDataSize = 4;
                                    break;
                            }


                            // The digit run starts after the fixed part. It stops at the end of
                            // the text, at the first non-digit, or after CtlCode characters.
                            if (CtlCode > 0)
                            {
                                // v1 is reused as the loop counter; the AI value it held is not
                                // needed after the switch.
                                for (v1 = 1; v1 <= CtlCode; v1++)
                                {
                                    if ((i2 + TokenLength + FormattedDataSize) > DataLength)
                                    {
                                        break;
                                    }
                                    v = DataToFormat[i2 + TokenLength + FormattedDataSize - 1];
                                    if ((v < 48) || (v > 57))
                                    {
                                        break;
                                    }
                                    FormattedDataSize++;
                                }
                            }
                            // The printable run follows any fixed and digit parts and counts only
                            // characters 33 to 122, so a space or a GS ends it.
                            if (v2 > 0)
                            {
                                for (v1 = 1; v1 <= v2; v1++)
                                {
                                    if ((i2 + TokenLength + FormattedDataSize) > DataLength)
                                    {
                                        break;
                                    }
                                    v = DataToFormat[i2 + TokenLength + FormattedDataSize - 1];
                                    if ((v < 33) || (v > 122))
                                    {
                                        break;
                                    }
                                    FormattedDataSize++;
                                }
                            }

                            // A fixed length that runs past the end is cut to what remains. For
                            // example, AI 01 at the start of a 12-character text keeps 12 - 3 + 1
                            // = 10 characters.
                            if ((((i2 + TokenLength) + FormattedDataSize) - 1) > DataLength)
                            {
                                FormattedDataSize = DataLength - (i2 + TokenLength) + 1;
                            }
                            if (FormattedDataSize > 0)
                            {
                                // i2 + TokenLength - 1 is the 0-based index of the first character
                                // after the AI.
                                FormattedData = DataToFormat.Substring(i2 + TokenLength - 1, FormattedDataSize);
                                string FormattedHtml = HttpUtility.HtmlEncode(FormattedData);
                                // The check digit is marked for the listed AIs whose data has no
                                // variable-length part (v2), such as 00, 01 and 410.
                                if (App.ScanOptions["CHECKDIGIT"] && v2 == 0)
                                {
                                    switch (ai)
                                    {
                                        case 0:
                                        case 1:
                                        case 2:
                                        case 91:
                                        case 410:
                                        case 411:
                                        case 412:
                                        case 413:
                                        case 414:
                                        case 415:
                                        case 255:
                                            // The field's last character is the check digit: green
                                            // when CheckMod10digit accepts it, light red
                                            // otherwise. A non-digit in the field makes it throw,
                                            // and the catch below then returns an empty string.
                                            int len = FormattedData.Length;
                                            string color = "#ffbaba";
                                            if (CheckMod10digit(FormattedData))
                                            {
                                                color = "#00ff00";
                                            }
                                            FormattedHtml = HttpUtility.HtmlEncode(FormattedData.Substring(0, len - 1)) + "<span style='background-color:" + color + ";'>" + HttpUtility.HtmlEncode(FormattedData.Substring(len - 1)) + "</span>";
                                            break;
                                    }
                                }
                                HR += FormattedHtml;
                            }

                            // Moves past the AI and its data. An AI that took no data sets i to 0,
                            // so the digits that follow are copied as text instead of being read
                            // as another AI.
                            i2 = i2 + TokenLength + (FormattedDataSize);
                            if (FormattedDataSize > 0)
                            {
                                i = 1;
                            }
                            else
                            {
                                i = 0;
                            }
                        }

                        // Outside AIs, character 197 and control codes become a space, characters
                        // 32 to 127 are encoded and copied, and anything else is dropped.
                        if (!bSkip && TokenLength == 0)
                        {
                            if (DataToFormat[i2 - 1] == 197 || DataToFormat[i2 - 1] < 32)
                            {
                                HR += " ";
                            }
                            else if (DataToFormat[i2 - 1] > 31 && DataToFormat[i2 - 1] < 128)
                            {
                                HR += HttpUtility.HtmlEncode(DataToFormat.Substring(i2 - 1, 1));
                            }
                            i2++;
                        }


                    }
                    return HR.Trim();
                }
                return "";
            }
            catch
            {
                // Any exception drops all GS1 output, because the empty string below is returned.
                DisplayPopPup("There is a problem parsing GS1 data ");
            }
            return "";
        }
        /// <summary>
        /// The method is async void, so callers carry on at once without waiting for the alert to
        /// close. Every call site is a catch block.
        /// </summary>
        private async void DisplayPopPup(string message)
        {
            await DisplayAlert("Alert", message, "OK");
        }

        /// <summary>
        /// Accepts a string of letters, digits, + and / whose length is a multiple of 4, with up to
        /// three = at the end. An ordinary four-letter word such as TEST also passes.
        /// </summary>
        bool IsBase64String(string s)
        {
            // The trim only affects this test; the caller decodes its own, untrimmed text.
            s = s.Trim();
            return (s.Length % 4 == 0) && Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }

        /// <summary>
        /// CR and LF markers get a real line break after them, and a CR+LF or LF+CR pair shares one
        /// break. Everything is HTML-encoded before the breaks become &lt;br&gt;, so the markers
        /// still show as text.
        /// </summary>
        string parseCRLF(string text)
        {
            // Example: "A<CR><LF>B" becomes "A<CR>\r<LF>\rB", the pair rule turns it into
            // "A<CR><LF>\rB", and encoding plus breaks give "A&lt;CR&gt;&lt;LF&gt;<br>B".
            return HttpUtility.HtmlEncode(text.Replace("<CR>", "<CR>\r").Replace("<LF>", "<LF>\r").Replace("\r\r", "\r").Replace("<CR>\r<LF>\r", "<CR><LF>\r").Replace("<LF>\r<CR>\r", "<LF><CR>\r").Replace("\r\r", "\r")).Replace("\r", "<br>");
        }

        /// <summary>
        /// Re-encodes each character as UTF-8 bytes: one byte up to 0x7F, two up to 0x7FF, three
        /// above that. It then reads records of one tag byte, one length byte and that many value
        /// bytes, and the first tag must be 1. Each record adds a line (TT)(LL) value, with tag and
        /// length as two hex digits. The result is true only if the last record read fitted
        /// completely and had a non-zero length.
        /// </summary>
        bool IsTLVString(string s, out string tlvdecode)
        {
            bool retval = false;
            tlvdecode = "";
            bool cont = true;
            int i = 0, x = 0;
            int vallen = s.Length;
            // Three bytes per character is the most the encoder below writes, so the buffer is
            // large enough; it is cut to the used length afterwards.
            byte[] data = new byte[vallen * 3];
            long val;

            for (int j = 0; j < vallen; j++)
            {
                val = Convert.ToInt32(s[j]);
                if (val < 0)
                    val += 65536;
                if (val <= 0x7f)
                {
                    data[i] = (byte)(val);
                    i++;
                }
                else
                {
                    if (val <= 0x7ff)
                    {
                        // Example: é (0xE9) gives 0xE9 / 64 = 3, so 3 | 192 = 0xC3, followed by
                        // (0xE9 & 63) | 128 = 0xA9.
                        data[i] = (byte)(((val / 64) & 31) | 192);
                        data[i + 1] = (byte)(((val) & 63) | 128);
                        i += 2;
                    }
                    else
                    {
                        data[i] = (byte)(((val / 4096) & 15) | 224);
                        data[i + 1] = (byte)(((val / 64) & 63) | 128);
                        data[i + 2] = (byte)(((val) & 63) | 128);
                        i += 3;
                    }
                }
            }
            Array.Resize(ref data, i);
            vallen = i;
            // Reading stops once fewer than three bytes remain, so a trailing remainder of one or
            // two bytes is ignored.
            while (cont && (x + 2 < vallen))
            {
                int mtlvid = data[x];
                if (x == 0 && mtlvid != 1)
                {
                    retval = false;
                    cont = false;
                }
                else
                {
                    int mlen = data[x + 1];
                    // Example: bytes 01 03 61 62 63 give "(01)(03) abc<br>" and true; a length of
                    // 26 is shown as (1A).
                    tlvdecode += "(" + (0x0f & (mtlvid / 16)).ToString("X") + "" + (0x0f & mtlvid).ToString("X") + ")" + "(" + (0x0f & (mlen / 16)).ToString("X") + "" + (0x0f & mlen).ToString("X") + ") ";
                    // A zero length or a value running past the end stops the walk with false, but
                    // the tag and length already written stay in the listing.
                    if ((x + 2 + mlen <= vallen) && (mlen > 0))
                    {
                        byte[] mdata = new byte[mlen];
                        Array.Copy(data, x+2, mdata, 0, mlen);
                        tlvdecode += HttpUtility.HtmlEncode(Encoding.UTF8.GetString(mdata));
                        x += 2 + mlen;
                        retval = true;
                    }
                    else
                    {
                        retval = false;
                        cont = false;
                    }
                    tlvdecode += "<br>";
                }
            }
            return retval;
        }

        public void WebView_Navigating(object sender, WebNavigatingEventArgs args)
        {
            if (args.Url.StartsWith("file://"))
                return;
            Launcher.OpenAsync(new Uri(args.Url));
            args.Cancel = true;
        }

        /// <summary>
        /// Cuts text into lines of numcols characters joined by \r, with no separator at the end.
        /// For example, 70 characters at 32 columns give lines of 32, 32 and 6.
        /// </summary>
        string SplitBase64(string text, int numcols)
        {
            string res = "";
            while(text.Length > 0)
            {
                if(text.Length > numcols)
                {
                    res += text.Substring(0, numcols)+"\r";
                    text = text.Substring(numcols);
                }
                else
                {
                    res += text;
                    text = "";
                }
            }
            return res;
        }

        /// <summary>
        /// Adds up the values of every character before the last one: 0-9 are 0-9, A-Z are 10-35,
        /// and - . space $ / + % are 36-42. It maps the sum modulo 43 back to a character the same
        /// way and compares it with the last character. Example: ABC sums to 10 + 11 + 12 = 33,
        /// which maps to X, so ABCX returns true.
        /// </summary>
        public bool Code39Mod43digit(string Code39)
        {
            int len = Code39.Length;
            char checkChar = Code39[len - 1];
            int charCode;
            int OverallValue = 0;
            int CharValue = 0;

            for (int position = 1; position <= len - 1; position++)
            {
                charCode = Code39[(position - 1)];
                if ((charCode < 58) && (charCode > 47))
                {
                    CharValue = charCode - 48;
                } // 0 to 9
                if ((charCode < 91) && (charCode > 64))
                {
                    CharValue = charCode - 55;
                } // A to Z
                if (charCode == 32)
                {
                    CharValue = 38;
                } // Space
                if (charCode == 45)
                {
                    CharValue = 36;
                } // -
                if (charCode == 46)
                {
                    CharValue = 37;
                } //.
                if (charCode == 36)
                {
                    CharValue = 39;
                } // $
                if (charCode == 47)
                {
                    CharValue = 40;
                } // /
                if (charCode == 43)
                {
                    CharValue = 41;
                } // +
                if (charCode == 37)
                {
                    CharValue = 42;
                } // %
                OverallValue = OverallValue + CharValue;
            }

            var i = OverallValue % 43;
            int expectedCode = 0;

            if (i < 10)
            {
                expectedCode = i + 48;
            }

            if ((i < 36) && (i > 9))
            {
                expectedCode = i + 55;
            }

            // Value 38 is a space, as in the summing loop.
            if (i == 38)
            {
                expectedCode = 32;
            }

            if (i == 36)
            {
                expectedCode = 45;
            }

            if (i == 37)
            {
                expectedCode = 46;
            }

            if (i == 39)
            {
                expectedCode = 36;
            }

            if (i == 40)
            {
                expectedCode = 47;
            }

            if (i == 41)
            {
                expectedCode = 43;
            }

            if (i == 42)
            {
                expectedCode = 37;
            }

            return checkChar == (char)expectedCode;
        }

        /// <summary>
        /// Weights alternate 3,1 starting from the character left of the check digit, which is not
        /// weighted itself. Every character must be a digit or int.Parse throws.
        /// </summary>
        public bool CheckMod10digit(string ItfCode)
        {
            int Len = ItfCode.Length;
            int LastDigit = Convert.ToInt32(ItfCode.Substring(Len - 1));
            int weight = 3;
            int ItfTotal = 0;
            int checknum;
            int i = Len - 1;
            while (i >= 1)
            {
                ItfTotal = ItfTotal + (int.Parse(ItfCode.Substring(i - 1, 1)) * weight);
                weight = 4 - weight;
                i = i - 1;
            }
            // Example: for 12345670, the digits of 1234567 taken from the right give products 21,
            // 6, 15, 4, 9, 2 and 3, which total 60. 60 % 10 is 0, so the expected digit is 0 and
            // the method returns true.
            i = ItfTotal % 10;
            if (i != 0)
            {
                checknum = 10 - i;
            }
            else
            {
                checknum = 0;
            }

            return LastDigit == checknum;
        }
    }

}
