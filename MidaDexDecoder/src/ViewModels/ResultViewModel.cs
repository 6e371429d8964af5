/*
 * Gives the result page its title and a command that launches a tapped address.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MidaDex.Decoder.ViewModels
{
    public class ResultViewModel : BaseViewModel
    {
        public ResultViewModel()
        {
            Title = "Result";


        }

        /// <summary>
        /// Each read of this getter builds a new Command, whose string parameter is handed to
        /// Launcher.OpenAsync.
        /// </summary>
        public ICommand TapCommand
        {
            get
            {
                return new Command<string>(async (url) =>
                {
                    await Launcher.OpenAsync(url);
                });
            }
        }
    }
}
