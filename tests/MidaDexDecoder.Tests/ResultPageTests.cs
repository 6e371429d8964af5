/*
 * Checks what the result page shows for decoded barcodes: text with control characters, links,
 * check digits, GS1 element strings, Base64 and TLV sections and symbol details, plus what goes to
 * history and what its buttons and links do. Most tests make a barcode picture with ZXing.Net,
 * feed it through the gallery tab with Scan and inspect the HTML given to the web view; a few feed
 * the camera and read the printed WebView line. Each test gets its own Phone because xUnit builds
 * a new class instance per test and disposes it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MidaDex.Decoder.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix;
using ZXing.Datamatrix.Encoder;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace MidaDex.Decoder.Tests
{
    public class ResultPageTests : IDisposable
    {
        /// <summary>
        /// The green background the page puts on a check digit that matches; a wrong one gets
        /// another colour, as the GS1-128 case shows.
        /// </summary>
        const string Highlight = "<span style='background-color:#00ff00;'>";
        readonly Phone phone = new Phone();

        public void Dispose() => phone.Dispose();

        /// <summary>Scans the picture from the gallery and returns the result page's HTML, then goes back.</summary>
        internal static string Scan(Phone phone, string picture)
        {
            phone.Gallery(picture);
            phone.Tap(GalleryTests.Pick(phone));
            phone.RunUntil(() => phone.Modal is ResultPage);
            // Reads the HTML from the web view's source rather than from the printed screen, so
            // only the result just shown is checked.
            string html = ((HtmlWebViewSource)phone.Modal.FindByName<WebView>("webView").Source).Html;
            // Going back closes the modal page, which the next Scan call needs before it waits for
            // a new result page.
            phone.Tap(CameraScanTests.Back(phone.Modal));
            return html;
        }

        string Scan(BarcodeFormat format, string text, int width = 300, int height = 300, EncodingOptions options = null)
        {
            return Scan(phone, phone.Picture(format, text, width, height, options));
        }

        [Fact]
        public void QrResultShowsTextLinksAndSymbolInfo_AndIsSavedToHistoryAsPlainText()
        {
            phone.Start();
            string html = Scan(BarcodeFormat.QR_CODE, "See\r\nwww.example.com");

            // CR is shown as a named tag while the following LF becomes a line break; the history
            // keeps both as tags with the original CR LF between them.
            Assert.Contains("See&lt;CR&gt;<br>", html);
            Assert.Contains("<a href='http://www.example.com'>www.example.com</a>", html);
            // Characters Decoded counts the input: 3 for See, 2 for CR LF and 15 for the address
            // make 20.
            Assert.Contains(">QRCode</a><br>Characters Decoded: 20<br>Encoding mode: Byte encoding<br>Error Correction Level: L<br>Version size: 25x25<br>", html);
            var item = App.History[0];
            Assert.Equal("See<CR>\r\n<LF>www.example.com", item.Text);
            Assert.Equal("Type: QRCode, Error Correction Level: L, Version size: 25x25, Encoding mode: Byte encoding, Characters Decoded: 20", item.Info);
            Assert.True(DateTime.Now - DateTime.Parse(item.Time) < TimeSpan.FromMinutes(1));
            // The preferences file holds the history, so the scan is on disk as well as in memory.
            Assert.Contains("www.example.com", phone.Preferences);
        }

        [Fact]
        public void ItfAndCode39CheckDigitIsHighlightedExactlyWhenRight()
        {
            phone.Start();
            // ITF check digit over 1234567 with weights 3 and 1 from the right:
            // 7x3+6+5x3+4+3x3+2+1x3 = 60, so the digit is 0 and is highlighted.
            Assert.Contains("1234567" + Highlight + "0</span>", Scan(BarcodeFormat.ITF, "12345670", 300, 100));
            Assert.Equal("12345670", App.History[0].Text);
            Assert.Contains("1540014128876" + Highlight + "3</span>", Scan(BarcodeFormat.ITF, "15400141288763", 400, 100));
            // The same data ending in 2 does not match, so nothing is highlighted.
            Assert.DoesNotContain(Highlight, Scan(BarcodeFormat.ITF, "12345672", 300, 100));

            // Code 39 modulo 43: A=10, B=11 and C=12 sum to 33, which is X; for ABH the sum 38 is
            // the space character.
            Assert.Contains("ABC" + Highlight + "X</span>", Scan(BarcodeFormat.CODE_39, "ABCX", 400, 100));
            Assert.Contains("ABH" + Highlight + " </span>", Scan(BarcodeFormat.CODE_39, "ABH ", 400, 100));
            Assert.DoesNotContain(Highlight, Scan(BarcodeFormat.CODE_39, "ABHX", 400, 100));
        }

        [Fact]
        public void QrShowsItsErrorCorrectionModeAndRealVersionSize()
        {
            phone.Start();
            foreach (var (text, level, mode) in new[]
            {
                ("0123456789", ErrorCorrectionLevel.H, "Numeric"),
                (string.Concat(Enumerable.Repeat("MIDADEX ", 38)), ErrorCorrectionLevel.L, "Alphanumeric"),
                (string.Concat(Enumerable.Repeat("midadex ", 20)), ErrorCorrectionLevel.Q, "Byte encoding"),
            })
            {
                // The expected size comes from ZXing's own encoder for the same text and level, so
                // the page must report the version actually used.
                int size = ZXing.QrCode.Internal.Encoder.encode(text, level).Version.DimensionForVersion;
                string html = Scan(BarcodeFormat.QR_CODE, text, 400, 400, new QrCodeEncodingOptions { ErrorCorrection = level });

                Assert.Contains($"Encoding mode: {mode}<br>Error Correction Level: {level}<br>Version size: {size}x{size}<br>", html);
            }
        }

        [Fact]
        public void Gs1QrAndGs1128ShowFnc1AndTheElementStrings()
        {
            phone.Start();
            // With GS1Format the QR starts with FNC1, and the group separator shows as a tag
            // before the next element string.
            string qr = Scan(BarcodeFormat.QR_CODE, "0109501101530003\u001d10ABC123", options: new QrCodeEncodingOptions { GS1Format = true });
            Assert.Contains("&lt;FNC1&gt;0109501101530003<br>\n&lt;GS&gt;10ABC123", qr);
            // The (01) check digit 3 matches the first 13 digits, so it is green.
            Assert.Contains("<hr>(01) 0950110153000" + Highlight + "3</span> <br>(10) ABC123<hr>", qr);

            string code128 = Scan(BarcodeFormat.CODE_128, "010950110153000410ABC123\u00f117250101", 500, 120, new EncodingOptions { GS1Format = true });
            Assert.Contains(">GS1-128</a>", code128);
            Assert.Contains("&lt;FNC1&gt;010950110153000410ABC123&lt;FNC1&gt;17250101", code128);
            Assert.Contains("<hr>(01) 0950110153000<span style='background-color:#ffbaba;'>4</span><br>(10) ABC123 <br>(17) 250101", code128);
        }

        [Fact]
        public void DataMatrixShowsItsRealSize_SquareAndRectangular()
        {
            phone.Start();
            foreach (var shape in new[] { SymbolShapeHint.FORCE_SQUARE, SymbolShapeHint.FORCE_RECTANGLE })
            {
                var options = new DatamatrixEncodingOptions { SymbolShape = shape };
                // The expected rows and columns come from the writer with the same shape hint, so
                // a rectangular symbol must be shown as height x width.
                var symbol = new DataMatrixWriter().encode("MidaDex DM", BarcodeFormat.DATA_MATRIX, 0, 0, options.Hints);

                Assert.Matches($"Format: \\d+ \\({symbol.Height}x{symbol.Width}\\)", Scan(BarcodeFormat.DATA_MATRIX, "MidaDex DM", 300, 300, options));
            }

            // A square symbol of more than 49 bytes, turned so that it looks wider than high.
            string text = "Ab1!Cd2?Ef3#Gh4$Ij5%Kl6&Mn7(Op8)Qr9*St0+Uv1,Wx2-Yz3.Ab4/Cd5:";
            string picture = phone.Picture(BarcodeFormat.DATA_MATRIX, text);
            using (var upright = SKBitmap.Decode(picture))
            using (var turned = new SKBitmap(480, 480))
            {
                using (var canvas = new SKCanvas(turned))
                {
                    canvas.Clear(SKColors.White);
                    // The turn is 50 degrees about the canvas centre, 240,240, with the picture
                    // drawn from 90,90.
                    canvas.RotateDegrees(50, 240, 240);
                    canvas.DrawBitmap(upright, 90, 90);
                }
                using (var stream = File.Create(picture))
                    turned.Encode(stream, SKEncodedImageFormat.Png, 100);
            }
            // Encoding without shape hints gives the expected rows and columns of the symbol in
            // the picture written above.
            var square = new DataMatrixWriter().encode(text, BarcodeFormat.DATA_MATRIX, 0, 0);
            phone.Camera(picture);
            // This picture goes through the camera, so the result is read from the printed WebView
            // line rather than through Scan.
            phone.RunUntil(() => phone.Modal is ResultPage);
            Assert.Matches($"WebView: .*Format: \\d+ \\({square.Height}x{square.Width}\\)", phone.Screen);
        }

        [Fact]
        public void ControlCharactersShowVerbosePlainOrNotAtAll()
        {
            phone.Start();
            string picture = phone.Picture(BarcodeFormat.QR_CODE, "A\tB\u001dC\n\rD");

            Assert.Contains("A&lt;HT&gt;B&lt;GS&gt;C&lt;LF&gt;&lt;CR&gt;<br>\nD", Scan(phone, picture));
            // Without the verbose option, control characters show as decimal codes, such as 09 for
            // tab and 29 for the group separator.
            App.ScanOptions["SHOWSPECIALVERBOSE"] = false;
            Assert.Contains("A&lt;09&gt;B&lt;29&gt;C&lt;10&gt;&lt;13&gt;<br>\nD", Scan(phone, picture));
            // With both options off the characters stay as they are, and only the LF turns into a
            // line break.
            App.ScanOptions["SHOWSPECIAL"] = false;
            Assert.Contains("A\tB\u001dC\n<br>D", Scan(phone, picture));
        }

        [Fact]
        public void Base64IsDecoded_AndTlvListedCorrectOrNotCorrect()
        {
            phone.Start();
            Assert.Contains("<hr>Base64 decode:<br>Hello World!<hr>", Scan(BarcodeFormat.QR_CODE, "SGVsbG8gV29ybGQh"));

            // Tag 01 with length 5 and tag 02 with length 3 use up the bytes exactly, so the
            // lengths check out and the TLV section replaces the Base64 one.
            string tlv = Convert.ToBase64String(Encoding.UTF8.GetBytes("\u0001\u0005Hello\u0002\u0003abc"));
            string html = Scan(BarcodeFormat.QR_CODE, tlv);
            Assert.Contains("<hr>TLV Values Detected; Calculations are " + Highlight + "Correct</span>:<br>(01)(05) Hello<br>(02)(03) abc<br><hr>", html);
            Assert.DoesNotContain("Base64 decode", html);

            // Length 09 claims nine bytes where only two follow, so the check fails and no value
            // is listed for tag 01.
            Assert.Contains("<hr>TLV Values Detected; Calculations are Not Correct:<br>(01)(09) <br><hr>", Scan(BarcodeFormat.QR_CODE, "\u0001\u0009Hi"));
        }

        [Fact]
        public void EachOtherTypeShowsItsTypeLine()
        {
            phone.Start();
            // These three types are off by default, as StartTests shows, and must be turned on
            // before their pictures can be read.
            App.ScanOptions["EAN8"] = App.ScanOptions["UPCE"] = App.ScanOptions["AZTEC"] = true;
            foreach (var (format, text, type) in new[]
            {
                (BarcodeFormat.EAN_13, "5901234123457", "EAN-13"),
                (BarcodeFormat.EAN_8, "96385074", "EAN-8"),
                (BarcodeFormat.UPC_A, "012345678905", "UPC-A"),
                (BarcodeFormat.UPC_E, "01234565", "UPC-E"),
                (BarcodeFormat.CODABAR, "A12345B", "CodaBar"),
                (BarcodeFormat.PDF_417, "PDF417 TEST", "PDF417"),
                (BarcodeFormat.AZTEC, "AZTEC TEST", "Aztec"),
            })
            {
                // PDF417 gets a height of 200 instead of 300; all use a width of 400.
                Assert.Contains($">{type}</a>", Scan(format, text, 400, format == BarcodeFormat.PDF_417 ? 200 : 300));
            }
        }

        [Fact]
        public void HistoryOffAddsNothing()
        {
            phone.Start();
            App.ScanOptions["OPTHISTORY"] = false;

            Scan(BarcodeFormat.QR_CODE, "not kept");

            // With the history option off, a scan leaves the list empty.
            Assert.Empty(App.History);
        }

        [Fact]
        public void ShareCopyBackAndTappedLinks()
        {
            phone.Start();
            phone.Camera(phone.Picture(BarcodeFormat.QR_CODE, "http://example.com/x\tscanned"));
            phone.RunUntil(() => phone.Modal is ResultPage);
            // Clearing the camera picture after the first result keeps later loop runs from
            // scanning it again.
            phone.Camera(null);
            var page = phone.Modal;
            // ToDictionary keys buttons by their text and throws if two share one.
            var buttons = Phone.All<Button>(page).ToDictionary(button => button.Text);

            phone.Tap(buttons["Share"]);
            Assert.Contains("Share (Share result): http://example.com/x\tscanned\n", phone.Screen);
            phone.Tap(buttons["Copy"]);
            Assert.Contains("Clipboard: http://example.com/x\tscanned\n", phone.Screen);
            Assert.Contains("Toast: Copied to clipboard", phone.Screen);

            var web = (IWebViewController)page.FindByName<WebView>("webView");
            var link = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://www.example.com/");
            web.SendNavigating(link);
            // A link to another page is cancelled in the web view and handed to the launcher; the
            // asset address below is allowed to load.
            Assert.True(link.Cancel);
            Assert.Contains("Launcher: https://www.example.com/", phone.Screen);
            var local = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "file:///android_asset/");
            web.SendNavigating(local);
            Assert.False(local.Cancel);

            phone.Tap(buttons["Back"]);
            Assert.Null(phone.Modal);
            Assert.EndsWith("Page: Scan", phone.Screen.Trim());
            // After Back, scanning is not blocked, unlike leaving through another tab, which
            // TabsTests checks.
            Assert.False(App.bNoMoreScan);
        }
    }
}
