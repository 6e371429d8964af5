// Stand-in for Xamarin.Forms' Android platform (Forms.Init and FormsAppCompatActivity), headless. Init
// sets up Xamarin.Forms with RuntimePlatform "Android" on the main looper: BeginInvokeOnMainThread and
// timers run there, and a portrait phone screen is the device. LoadApplication shows the app on a screen
// that prints one line for each page shown, each alert (which the user answers with its accept button)
// and the HTML each shown WebView holds, and sends Appearing and Disappearing as the tab changes and as
// modal pages are pushed and popped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            readonly Handler handler = new Handler(Looper.MainLooper);

            public bool IsInvokeRequired => Looper.MyLooper() == null;

            /// <summary>
            /// Always Light here, where the Xamarin.Forms Android services report the device's
            /// night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => handler.Post(action);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            /// <summary>
            /// Sizes a view only from its WidthRequest and HeightRequest, with an unset -1 giving
            /// 0, where Xamarin.Forms measures the native Android view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                handler.PostDelayed(() =>
                {
                    if (callback())
                        StartTimer(interval, callback);
                }, (long)interval.TotalMilliseconds);
            }

            /// <summary>
            /// These members throw here, where the Xamarin.Forms Android services implement them:
            /// hashing, named colours, streams, storage, opening a URI.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }

        /// <summary>
        /// A fixed 1080x2340 portrait screen at scale 2.75 that never changes, where Xamarin.Forms
        /// reads the real display.
        /// </summary>
        sealed class PhoneDeviceInfo : DeviceInfo
        {
            public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

            public override Size PixelScreenSize => new Size(1080, 2340);

            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

            public override double ScalingFactor => 2.75;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary here, where Xamarin.Forms on Android supplies its system styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        static readonly object Screen = new object();
        Application application;
        Page shownTab;

        protected void LoadApplication(Application application)
        {
            this.application = Application.Current = application;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Screen, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Screen, Page.AlertSignalName, (page, alert) =>
            {
                var buttons = new[] { alert.Accept, alert.Cancel }.Where(button => button != null);
                Console.WriteLine($"Alert: {alert.Title}: {alert.Message} [{string.Join("/", buttons)}]");
                Device.BeginInvokeOnMainThread(() => alert.Result.TrySetResult(alert.Accept != null));
            });
            application.ModalPushed += (sender, e) =>
            {
                Top(1).SendDisappearing();
                Show(e.Modal);
            };
            application.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                Show(Top(0));
            };
            if (application.MainPage is TabbedPage tabs)
            {
                shownTab = tabs.CurrentPage;
                tabs.CurrentPageChanged += (sender, e) =>
                {
                    shownTab.SendDisappearing();
                    shownTab = tabs.CurrentPage;
                    Show(shownTab);
                };
            }
            Show(application.MainPage);
        }

        Page Top(int below)
        {
            var stack = application.MainPage.Navigation.ModalStack;
            return stack.Count > below ? stack[stack.Count - 1 - below] : application.MainPage;
        }

        static void Show(Page page)
        {
            foreach (var shown in Tree(page).OfType<Page>())
                shown.IsPlatformEnabled = true;
            page.SendAppearing();
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            Console.WriteLine("Page: " + page.Title);
            foreach (var web in Tree(page).OfType<WebView>())
                Console.WriteLine("WebView: " + (web.Source as HtmlWebViewSource)?.Html);
        }

        static IEnumerable<Element> Tree(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));
        }
    }
}
