/*
 * Checks the app's first and second start on one Phone: the first shows five tabs with Scan open,
 * asks for the camera permission, shows an info alert and sets default options, and the second
 * reads back the options and history the first saved. Its switch helpers find the settings page's
 * switches for other tests.
 */
using System.Collections.Generic;
using System.Linq;
using MidaDex.Decoder.Views;
using Xamarin.Forms;
using Xunit;
using ZXing;

namespace MidaDex.Decoder.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartOpensScanTabWithDefaults_AndNextStartLoadsWhatItSaved()
        {
            using (var phone = new Phone())
            {
                phone.Start();

                Assert.Equal(new[] { "Scan", "From gallery", "History", "Settings", "About" }, phone.Tabs.Children.Select(tab => tab.Title));
                Assert.IsType<ScanPage>(((NavigationPage)phone.Tabs.CurrentPage).RootPage);
                Assert.Contains("Page: Scan", phone.Screen);
                Assert.Contains("Permission Camera", phone.Screen);
                Assert.Contains("Alert: Info: After accepting permissions on the camera", phone.Screen);
                Assert.Empty(App.History);
                var off = new[] { "EAN8", "UPCE", "AZTEC", "MAXICODE", "TRYINVERTED", "NOAUTOFOCUS", "USESEMICOLON", "LARGETEXT" };
                // Every option is on except those listed, so a new option is expected on unless it
                // is added to this list.
                Assert.All(App.ScanOptions, option => Assert.Equal(!off.Contains(option.Key), option.Value));

                phone.Tabs.CurrentPage = phone.Tabs.Children[3];
                Settings(phone, "LARGETEXT").On = true;
                phone.Camera(phone.Picture(BarcodeFormat.QR_CODE, "saved scan"));
                phone.RunUntil(() => phone.Modal is ResultPage);
                phone.Camera(null);

                // Starting again reads the same preferences file, since the Phone keeps its
                // folder.
                phone.Start();

                Assert.True(App.ScanOptions["LARGETEXT"]);
                Assert.Equal("saved scan", Assert.Single(App.History).Text);
                // The info alert appears once in the whole screen, so the second start must not
                // show it again.
                Assert.Single(phone.Screen.Split('\n'), line => line.StartsWith("Alert: Info"));
            }
        }

        /// <summary>
        /// Flattens every section of the settings page's only table view to its switch cells;
        /// Single throws if the page has no table view or more than one.
        /// </summary>
        internal static IEnumerable<SwitchCell> Switches(Phone phone) => Phone.All<TableView>(phone.Tab<SettingsPage>(3)).Single().Root.SelectMany(section => section).OfType<SwitchCell>();

        internal static SwitchCell Settings(Phone phone, string classId)
        {
            // Single throws when no switch or more than one carries this ClassId.
            return Switches(phone).Single(cell => cell.ClassId == classId);
        }
    }
}
