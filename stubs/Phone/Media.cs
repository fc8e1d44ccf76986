// Stand-in for Plugin.Media (not served): the camera and the gallery wait for the person's answer on
// the text phone (`photo FILE` or `cancel`).
using System.IO;
using System.Threading.Tasks;
using Phone;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class StoreCameraMediaOptions
    {
    }

    public class MediaFile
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
    }
}

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        /// <summary>
        /// This stub ignores options and returns the file as given; Plugin.Media resizes and
        /// recompresses by PhotoSize and CompressionQuality.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Handset.Current.OpenPicker("gallery");
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Handset.Current.OpenPicker("camera");
        }
    }
}
