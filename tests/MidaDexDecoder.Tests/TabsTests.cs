/*
 * Covers the tabs after the result page: the history list and its Clear and Export toolbar
 * commands, the settings switches and their saving, the scan block while another tab is open after
 * a scan, and the about page's links. Tests build state with ResultPageTests.Scan or the camera,
 * switch tabs through Phone.Tabs and restart with Start on the same Phone to check what was saved.
 */
using System.IO;
using System.Linq;
using MidaDex.Decoder.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using ZXing;

namespace MidaDex.Decoder.Tests
{
    public class TabsTests
    {
        /// <summary>
        /// Activates the History tab's toolbar item with this text, then runs the loop so the
        /// command and any alert it raises finish; Single throws if no item or several carry the
        /// text.
        /// </summary>
        static void Toolbar(Phone phone, string text)
        {
            ((IMenuItemController)phone.Tab<HistoryPage>(2).ToolbarItems.Single(item => item.Text == text)).Activate();
            phone.Run(50);
        }

        [Fact]
        public void HistoryListShowsTheLoadedHistory_AndANewScanAppearsInIt()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                ResultPageTests.Scan(phone, phone.Picture(BarcodeFormat.QR_CODE, "first scan"));
                // Restarting loads the first scan from preferences, so the list below starts from
                // saved history rather than from this run's memory.
                phone.Start();
                var list = phone.Tab<HistoryPage>(2).FindByName<ListView>("historyList");

                ResultPageTests.Scan(phone, phone.Picture(BarcodeFormat.QR_CODE, "second scan"));

                // New scans go to the top: the second appears before the first.
                Assert.Equal(new[] { "second scan", "first scan" }, list.ItemsSource.Cast<App.HistoryItem>().Select(item => item.Text));
            }
        }

        [Fact]
        public void ClearAsksFirst_YesEmptiesAndSaves_NoKeeps_NothingToClearAsksNothing()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                ResultPageTests.Scan(phone, phone.Picture(BarcodeFormat.QR_CODE, "to clear"));
                phone.Tabs.CurrentPage = phone.Tabs.Children[2];

                // With this subscription the confirmation is answered No, so the history keeps its
                // item.
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alert.SetResult(false));
                Toolbar(phone, "Clear");
                // Unsubscribed so the next Clear goes through the normal alert, which prints its
                // question and, as the assertions show, empties the history.
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                Assert.Single(App.History);

                Toolbar(phone, "Clear");
                Assert.Contains("Alert: History: Do you wan't to clear the history? [Yes/No]", phone.Screen);
                Assert.Empty(App.History);
                // The cleared history is saved as an empty JSON list held in a string value.
                Assert.Contains("\"HISTORY\":\"[]\"", phone.Preferences);

                // Only output after this point is searched, so the earlier alert does not count.
                int shown = phone.Screen.Length;
                Toolbar(phone, "Clear");
                Assert.DoesNotContain("Alert:", phone.Screen.Substring(shown));
            }
        }

        [Fact]
        public void ExportSharesHistoryCsv_WithSemicolonsWhenSet_AndNothingWhenEmpty()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                string csv = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "history.csv");
                // Deleting an old file first means a file found later must come from this run;
                // with empty history Export writes nothing.
                File.Delete(csv);
                Toolbar(phone, "Export");
                Assert.False(File.Exists(csv));

                ResultPageTests.Scan(phone, phone.Picture(BarcodeFormat.QR_CODE, "one\r\n\"two\""));
                phone.Tabs.CurrentPage = phone.Tabs.Children[3];
                StartTests.Settings(phone, "USESEMICOLON").On = true;
                phone.Tabs.CurrentPage = phone.Tabs.Children[2];
                Toolbar(phone, "Export");

                var item = App.History[0];
                // With semicolons set, CR and LF become tags, the quotes in the data are doubled
                // inside a quoted field, and the notes column holds the scan info in quotes; every
                // line ends with CR LF.
                Assert.Equal($"BarcodeData;DateTime;Notes\r\n\"one<CR><LF>\"\"two\"\"\";{item.Time};\"{item.Info}\"\r\n", File.ReadAllText(csv));
                Assert.Contains($"Share (history.csv): file {csv}", phone.Screen);
            }
        }

        [Fact]
        public void EverySwitchShowsItsOption_IsSavedAndIsInForceAtNextStart()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                phone.Tabs.CurrentPage = phone.Tabs.Children[3];
                var classIds = StartTests.Switches(phone).Select(cell => cell.ClassId).ToList();
                // Each switch is set to the opposite of its current option, so every option
                // changes whatever its default.
                var toggled = classIds.ToDictionary(id => id, id => !App.ScanOptions[id]);

                foreach (var cell in StartTests.Switches(phone))
                {
                    Assert.Equal(!toggled[cell.ClassId], cell.On);
                    cell.On = toggled[cell.ClassId];
                    // Setting a switch updates the option at once, without a restart.
                    Assert.Equal(toggled[cell.ClassId], App.ScanOptions[cell.ClassId]);
                }
                phone.Start();

                Assert.All(classIds, id => Assert.Equal(toggled[id], App.ScanOptions[id]));
                Assert.All(StartTests.Switches(phone), cell => Assert.Equal(toggled[cell.ClassId], cell.On));
                // LARGETEXT and AZTEC are off by default, so after toggling the Aztec picture can
                // be read and the result uses the larger font.
                Assert.Contains("font-size:16pt", ResultPageTests.Scan(phone, phone.Picture(BarcodeFormat.AZTEC, "large text")));
            }
        }

        [Fact]
        public void SettingsHistoryOrAboutOpenedAfterAScanBlockScanningUntilLeft()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                string qr = phone.Picture(BarcodeFormat.QR_CODE, "blocked");
                phone.Camera(qr);
                phone.RunUntil(() => phone.Modal is ResultPage);

                foreach (int tab in new[] { 2, 3, 4 })
                {
                    // The camera picture is removed before going back, so leaving the result does
                    // not rescan at once; it is set again once the other tab is open.
                    phone.Camera(null);
                    phone.Tap(CameraScanTests.Back(phone.Modal));
                    phone.Tabs.CurrentPage = phone.Tabs.Children[tab];
                    // Opening this tab after a scan sets the block and clears the timer flag.
                    Assert.True(App.bNoMoreScan);
                    Assert.False(App.goTimer);

                    phone.Camera(qr);
                    // 600 milliseconds with a readable picture must still open no result while the
                    // block holds.
                    phone.Run(600);
                    Assert.Null(phone.Modal);

                    // Returning to the Scan tab lifts the block and the same picture opens the
                    // result again, ready for the next round.
                    phone.Tabs.CurrentPage = phone.Tabs.Children[0];
                    phone.RunUntil(() => phone.Modal is ResultPage);
                }
            }
        }

        [Fact]
        public void AboutLinksOpenInTheBrowser()
        {
            using (var phone = new Phone())
            {
                phone.Start();
                phone.Tabs.CurrentPage = phone.Tabs.Children[4];
                var about = phone.Tab<AboutPage>(4);

                foreach (var button in Phone.All<Button>(about))
                    phone.Tap(button);
                // This link is a tap gesture on a span of formatted text, not a button; Single
                // requires exactly one such recognizer on the page.
                var sdkLink = Phone.All<Label>(about).SelectMany(label => label.FormattedText?.Spans ?? Enumerable.Empty<Span>()).SelectMany(span => span.GestureRecognizers).OfType<TapGestureRecognizer>().Single();
                // Raises the tap with no parameter, then the loop runs so the browser call is
                // printed.
                sdkLink.SendTapped(null);
                phone.Run(50);

                // Each button and the span open their page in the browser, printed as a Browser:
                // line.
                Assert.Contains("Browser: https://www.vendor.example/apps/barcode-decoder-verifier/?afid=2196", phone.Screen);
                Assert.Contains("Browser: https://www.vendor.example/?afid=2196", phone.Screen);
                Assert.Contains("Browser: https://www.vendor.example/barcode-scanners/visual-studio-xamarin-source-code/?afid=2196", phone.Screen);
            }
        }
    }
}
