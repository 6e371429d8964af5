using System.ComponentModel;
using Xamarin.Forms;

namespace MidaDex.Decoder.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// Tabs, per-tab navigation stacks and platform icons are all declared in MainPage.xaml.
        /// </summary>
        public MainPage()
        {
            // Must run first: it builds the five tab children from the XAML.
            InitializeComponent();
        }
    }
}
