/*
 * Reads a QR code from a camera photo and draws a QR code as a bitmap. Shared code reaches this
 * class through DependencyService, which finds it by the assembly attribute. Scanning turns the
 * photo's pixels into BGRA bytes for ZXing. Creating renders the given text into a 250-pixel
 * square.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SparkApp.Modules;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

[assembly: Dependency(typeof(SparkApp.Droid.UIImplimentation.QRScanningInterface))]
namespace SparkApp.Droid.UIImplimentation
{
    public class QRScanningInterface : IQRScanningInterface
    {
        /// <summary>
        /// Takes a picture with the camera and reads the QR code in it; null when the camera is
        /// cancelled or no code is found.
        /// </summary>
        public async Task<string> ScanAsync(Context context)
        {
            MediaFile photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
            if (photo == null)
            {
                return null;
            }

            var imageData = File.ReadAllBytes(photo.Path);
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Pixels are read row by row with a stride equal to the width, so a 4000×3000 photo
            // fills 12,000,000 ints, which are copied next as 48,000,000 bytes.
            var pixels = new int[bitmap.Width * bitmap.Height];
            bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
            // ARGB ints lie in memory as B, G, R, A bytes.
            var bytes = new byte[pixels.Length * 4];
            Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
            var source = new RGBLuminanceSource(bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            // The bitmap is freed only after its pixels are copied into the byte array that the
            // source reads.
            bitmap.Recycle();

            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = new[] { BarcodeFormat.QR_CODE };
            reader.Options.TryHarder = true;
            // Decode gives null when it finds no QR code, and ?.Text passes that on as null.
            return reader.Decode(source)?.Text;
        }

        public Task<Bitmap> CreateAsync(string guid)
        {
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions { Width = 250, Height = 250, Margin = 1 }
            };
            PixelData pixelData = writer.Write(guid);
            Bitmap bitmap = Bitmap.CreateBitmap(pixelData.Width, pixelData.Height, Bitmap.Config.Argb8888);
            // The writer's pixel bytes are copied unchanged, four per pixel, into a bitmap of the
            // writer's own width and height.
            bitmap.CopyPixelsFromBuffer(Java.Nio.ByteBuffer.Wrap(pixelData.Pixels));
            return Task.FromResult(bitmap);
        }
    }
}
