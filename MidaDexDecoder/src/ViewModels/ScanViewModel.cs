/*
 * Sets the title shown for the scan page.
 */
using System.Text;

namespace MidaDex.Decoder.ViewModels
{
    public class ScanViewModel : BaseViewModel
    {
        public ScanViewModel()
        {
            Title = "Scan";
        }


    }
}
