/*
 * Sets the title shown for the history page.
 */
using System.Text;

namespace MidaDex.Decoder.ViewModels
{
    public class HistoryViewModel : BaseViewModel
    {
        public HistoryViewModel()
        {
            Title = "History";
        }
    }
}
