// Stand-in for the Xam.Plugin.Media package (not served here): the phone's gallery picker. The user
// picks the file named by the setting STANDIN_GALLERY; when it is unset the pick is cancelled (null).
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        public bool IsPickPhotoSupported { get; private set; }

        public Task<bool> Initialize()
        {
            IsPickPhotoSupported = true;
            return Task.FromResult(true);
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            string file = Environment.GetEnvironmentVariable("STANDIN_GALLERY");
            Console.WriteLine("Gallery: " + (string.IsNullOrEmpty(file) ? "pick cancelled" : "picked " + file));
            return Task.FromResult(string.IsNullOrEmpty(file) ? null : new MediaFile(file));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }
    }
}
