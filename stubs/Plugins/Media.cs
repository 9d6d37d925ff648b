// Stand-in for Xam.Plugin.Media (written from this app's calls): picks the newest file in the phone's gallery folder; no camera.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public bool RotateImage { get; set; } = true;
    }

    public class StoreVideoOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class StoreCameraMediaOptions : StoreVideoOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>
        /// Returns the stored bytes unrotated in this stub.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return GetStream();
        }

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public class CrossMedia
    {
        private static readonly string[] _imageTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        private static readonly string[] _videoTypes = { ".mp4", ".3gp", ".mkv", ".webm", ".mov" };

        public static CrossMedia Current { get; } = new CrossMedia();

        // The phone's gallery folder, set by the Device; null or empty means an empty gallery.
        public static string GalleryFolder { get; set; }

        /// <summary>
        /// Fixed at false in this stub, whatever camera the device has.
        /// </summary>
        public bool IsCameraAvailable => false;
        public bool IsTakePhotoSupported => false;
        public bool IsTakeVideoSupported => false;
        public bool IsPickPhotoSupported => true;
        public bool IsPickVideoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Ignores options in this stub, so there is no resizing, compression or rotation, and no
        /// user picks anything: it returns the gallery file with a listed extension and the latest
        /// write time, or null.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(PickNewest(_imageTypes));
        }

        public Task<MediaFile> PickVideoAsync()
        {
            return Task.FromResult(PickNewest(_videoTypes));
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult<MediaFile>(null);
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult<MediaFile>(null);
        }

        private static MediaFile PickNewest(string[] types)
        {
            if (string.IsNullOrEmpty(GalleryFolder) || !Directory.Exists(GalleryFolder))
                return null;
            var newest = new DirectoryInfo(GalleryFolder).GetFiles()
                .Where(f => types.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            return newest == null ? null : new MediaFile(newest.FullName);
        }
    }
}
