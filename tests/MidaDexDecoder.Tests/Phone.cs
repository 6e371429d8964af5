/*
 * Runs the app inside the test process: the constructor points the app's preferences at a fresh
 * temporary folder and captures everything written to Console, Start creates the main activity on
 * the Android main looper, and Run, RunUntil and Tap pump that looper so posted work and timers
 * get to run. The camera and gallery pictures reach the app only through environment variables,
 * which, like Console.Out and the main looper, are process-wide, so test parallelization is turned
 * off for the assembly. Dispose puts back the console and synchronization context and deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.OS;
using MidaDex.Decoder;
using MidaDex.Decoder.Droid;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidaDex.Decoder.Tests
{
    /// <summary>
    /// Starts the app as the launcher does, on its own preferences file, prints its screen into Screen and
    /// runs the main loop for the test.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly SynchronizationContext context = SynchronizationContext.Current;
        readonly StringWriter screen = new StringWriter();
        /// <summary>
        /// Each Phone gets its own temporary folder, holding the preferences file and every picture
        /// written by Picture; Dispose deletes it with its contents.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("midadex").FullName;

        public Phone()
        {
            Environment.SetEnvironmentVariable("STANDIN_PREFERENCES", Path.Combine(Folder, "preferences.json"));
            // Clears camera and gallery pictures left by an earlier Phone, so a new one starts
            // with nothing to scan or pick.
            Environment.SetEnvironmentVariable("STANDIN_CAMERA", null);
            Environment.SetEnvironmentVariable("STANDIN_GALLERY", null);
            // From here on, the text the app writes to Console, lines such as Alert:, WebView: or
            // Toast:, is collected for Screen.
            Console.SetOut(screen);
        }

        public App App => (App)Application.Current;
        public TabbedPage Tabs => (TabbedPage)App.MainPage;
        /// <summary>
        /// LastOrDefault gives the topmost modal page, or null when none is shown.
        /// </summary>
        public Page Modal => App.MainPage.Navigation.ModalStack.LastOrDefault();
        public string Screen => screen.ToString();
        public string Preferences => File.ReadAllText(Path.Combine(Folder, "preferences.json"));

        /// <summary>
        /// Each tab is a NavigationPage; this casts its root page to T and throws if the type
        /// differs.
        /// </summary>
        public T Tab<T>(int index) where T : Page => (T)((NavigationPage)Tabs.Children[index]).RootPage;

        /// <summary>The element and everything below it, of type T.</summary>
        public static IEnumerable<T> All<T>(Element element)
        {
            // Walks the logical tree depth first, and the element itself comes before its
            // descendants in the result.
            var below = ((IElementController)element).LogicalChildren.SelectMany(All<T>);
            return element is T found ? below.Prepend(found) : below;
        }

        /// <summary>
        /// Calling Start again on the same Phone creates a new activity that reads the same
        /// preferences file, which the tests use to check what the app saved and loads at the next
        /// start.
        /// </summary>
        public App Start()
        {
            Looper.PrepareMainLooper();
            new MainActivity().PerformCreate(null);
            // Lets the loop run 50 milliseconds so start-up work posted by the activity completes.
            Run(50);
            return App;
        }

        public void Camera(string picture) => Environment.SetEnvironmentVariable("STANDIN_CAMERA", picture);

        public void Gallery(string picture) => Environment.SetEnvironmentVariable("STANDIN_GALLERY", picture);

        public void Run(int milliseconds)
        {
            // Looper.Loop blocks until Quit, so the quit is posted first with the delay; every
            // handler due within that time runs in between.
            new Handler(Looper.MainLooper).PostDelayed(() => Looper.MainLooper.Quit(), milliseconds);
            Looper.Loop();
        }

        public void RunUntil(Func<bool> condition, int timeout = 10000)
        {
            var handler = new Handler(Looper.MainLooper);
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            void Check()
            {
                // Checks every 20 milliseconds; on timeout the loop still quits and the assertion
                // below fails with the screen text. With the default 10000 milliseconds that is at
                // most about 500 checks.
                if (condition() || DateTime.UtcNow > deadline)
                    Looper.MainLooper.Quit();
                else
                    handler.PostDelayed(Check, 20);
            }
            handler.Post(Check);
            Looper.Loop();
            Assert.True(condition(), "timed out; the screen showed:\n" + Screen);
        }

        /// <summary>Clicks a button or a switch as the user does, then lets the main loop run.</summary>
        public void Tap(Button button)
        {
            ((IButtonController)button).SendClicked();
            Run(50);
        }

        /// <summary>A picture of the barcode, written by ZXing.Net and saved by SkiaSharp.</summary>
        public string Picture(BarcodeFormat format, string text, int width = 300, int height = 300, EncodingOptions options = null, string name = "barcode.png")
        {
            options = options ?? new EncodingOptions();
            options.Width = width;
            options.Height = height;
            options.Margin = 10;
            // The margin set through options reaches the writer inside the hints.
            var matrix = new MultiFormatWriter().encode(text, format, width, height, options.Hints);
            // The bitmap has one pixel per matrix cell, black where the cell is set and white
            // elsewhere.
            using (var bitmap = new SKBitmap(matrix.Width, matrix.Height))
            {
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                string file = Path.Combine(Folder, name);
                using (var stream = File.Create(file))
                    bitmap.Encode(stream, name.EndsWith(".jpg") ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 90);
                return file;
            }
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // Restores the context captured at construction, since starting the app may replace it
            // for this thread.
            SynchronizationContext.SetSynchronizationContext(context);
            Directory.Delete(Folder, true);
        }
    }
}
