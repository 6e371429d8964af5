/*
 * Sets the title shown for the gallery scan page.
 */
using System.Text;

namespace MidaDex.Decoder.ViewModels
{
    public class GalleryViewModel : BaseViewModel
    {
       
        public GalleryViewModel()
        {
            Title = "Scan from gallery";
        }
    }
}
