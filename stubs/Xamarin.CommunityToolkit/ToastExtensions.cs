// Stand-in for the Xamarin.CommunityToolkit package (not served here): the toast is printed and stays
// for its duration.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class ToastExtensions
    {
        public static Task DisplayToastAsync(this VisualElement element, string message, int durationMilliseconds = 3000)
        {
            Console.WriteLine("Toast: " + message);
            return Task.Delay(durationMilliseconds);
        }
    }
}
