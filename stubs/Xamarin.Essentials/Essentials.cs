// Stand-in for the Xamarin.Essentials package on a phone, which is not there off a device (its
// netstandard build throws NotImplementedInReferenceAssemblyException). Preferences are kept for real
// in a JSON file (setting STANDIN_PREFERENCES, default ~/.midadex/preferences.json) and the cache
// directory is a real folder; the flashlight, browser, launcher, share sheet, clipboard, display and
// permissions are a plain device that prints what it is asked to do. Only the members the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>Binds the app's storage: the preferences file and the cache folder.</summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            // Preferences come from a JSON file here, where Xamarin.Essentials on Android uses the
            // app's shared preferences; a file that is not valid JSON makes Init throw.
            Preferences.File = Environment.GetEnvironmentVariable("STANDIN_PREFERENCES")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".midadex", "preferences.json");
            Preferences.Values = System.IO.File.Exists(Preferences.File)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(Preferences.File))
                : new Dictionary<string, object>();
        }
    }

    public static class Preferences
    {
        internal static string File;
        internal static Dictionary<string, object> Values = new Dictionary<string, object>();

        public static bool Get(string key, bool defaultValue) => Values.TryGetValue(key, out var value) ? Convert.ToBoolean(value) : defaultValue;

        public static string Get(string key, string defaultValue) => Values.TryGetValue(key, out var value) ? (string)value : defaultValue;

        public static void Set(string key, bool value) => Save(key, value);

        /// <summary>
        /// A null string is stored as a null value here, where Xamarin.Essentials removes the key.
        /// </summary>
        public static void Set(string key, string value) => Save(key, value);

        static void Save(string key, object value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(File)));
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Values));
        }
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "midadex-cache")).FullName;
    }

    public static class Flashlight
    {
        public static Task TurnOffAsync()
        {
            Console.WriteLine("Flashlight: off");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Launcher: " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.AbsoluteUri);
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"Share ({request.Title}): {request.Text}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"Share ({request.Title}): file {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine("Clipboard: " + text);
            return Task.CompletedTask;
        }
    }

    public enum DisplayOrientation
    {
        Portrait
    }

    public struct DisplayInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Density { get; set; }
        public DisplayOrientation Orientation { get; set; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A portrait phone screen of 1080x2340 pixels.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo { Width = 1080, Height = 2340, Density = 2.75, Orientation = DisplayOrientation.Portrait };
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public static class Permissions
    {
        /// <summary>
        /// Grants live only in memory, so each run starts with every permission Denied until
        /// RequestAsync, where Android keeps the user's answer across runs.
        /// </summary>
        static readonly HashSet<Type> granted = new HashSet<Type>();

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var status = granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied;
            Console.WriteLine($"Permission {typeof(TPermission).Name}: {status}");
            return Task.FromResult(status);
        }

        /// <summary>The user grants what is asked.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            granted.Add(typeof(TPermission));
            Console.WriteLine($"Permission {typeof(TPermission).Name} requested: Granted");
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
