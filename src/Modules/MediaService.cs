/*
 * Scales an encoded image so its longer side equals the matching bound, keeps the aspect ratio,
 * and re-encodes it as PNG bytes.
 */
using Android.Content;
using Android.Provider;
using SparkApp.DataModels;
using SparkApp.Droid.UIImplimentation;
using Xamarin.Forms;

namespace SparkApp.Modules
{
    public class MediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options()
            {
                InPurgeable = true
            };
            // Bytes that don't decode make DecodeByteArray return null, and reading Height below
            // then throws.
            Android.Graphics.Bitmap bitmapImage = Android.Graphics.BitmapFactory.DecodeByteArray(imageData,0, imageData.Length, options);

            float dividedHeight = 0;
            float dividedWidth = 0;

            int originalHeight = bitmapImage.Height;
            int originalWidth = bitmapImage.Width;


            // The longer side takes its bound and the other side is divided by the same ratio; a
            // square takes the else branch. E.g. 1024x768 with width 500 gives ratio 2.048 and
            // height 375, and 768x1024 with height 500 gives width 375.
            if (originalHeight > originalWidth)
            {
                dividedHeight = height;
                float ratio = originalHeight / height;
                dividedWidth = originalWidth / ratio;
            }
            else
            {
                dividedWidth = width;
                float ratio = originalWidth / width;
                dividedHeight = originalHeight / ratio;
            }

            // The casts truncate and the other bound is never checked: 1000x333 with width 500
            // gives 500x166.
            Android.Graphics.Bitmap scaledBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(bitmapImage, (int)dividedWidth, (int)dividedHeight, true);

            // CreateScaledBitmap hands back the source itself when the size is unchanged, so the
            // source is released only when the scaled bitmap is a copy.
            if (scaledBitmap != bitmapImage)
            {
                bitmapImage.Recycle();
            }

            using (var stream = new System.IO.MemoryStream())
            {
                scaledBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png,100, stream);
                // The PNG bytes are already in the stream, so the bitmap's memory can be freed
                // before returning.
                scaledBitmap.Recycle();

                return stream.ToArray();
            }
        }
    }
}
