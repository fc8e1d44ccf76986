// Stand-in for Android.Graphics' Bitmap and BitmapFactory, and Java.Nio's ByteBuffer, doing the real
// decoding, scaling and encoding on SkiaSharp.
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        public enum Config
        {
            Argb8888
        }

        public enum CompressFormat
        {
            Png,
            Jpeg
        }

        private SKBitmap _bitmap;
        private bool _recycled;

        internal Bitmap(SKBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public int Width
        {
            get { return _bitmap.Width; }
        }

        public int Height
        {
            get { return _bitmap.Height; }
        }

        public int ByteCount
        {
            get { return _bitmap.ByteCount; }
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        }

        /// <summary>
        /// The source itself when the size is unchanged, as on Android.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth == src.Width && dstHeight == src.Height)
            {
                return src;
            }
            var info = new SKImageInfo(dstWidth, dstHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : SKSamplingOptions.Default;
            return new Bitmap(src._bitmap.Resize(info, sampling));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (_recycled)
            {
                throw new System.InvalidOperationException("Can't compress a recycled bitmap");
            }
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            return _bitmap.Encode(stream, skFormat, quality);
        }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            // No check for a recycled bitmap is made here, unlike Android, which throws on one.
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    pixels[offset + row * stride + column] = (int)(uint)_bitmap.GetPixel(x + column, y + row);
                }
            }
        }

        /// <summary>
        /// Unlike Android, this method and CopyPixelsFromBuffer check neither for a recycled bitmap
        /// nor for a buffer that is too small, and the buffer has no position to move.
        /// </summary>
        public void CopyPixelsToBuffer(Java.Nio.ByteBuffer dst)
        {
            Marshal.Copy(_bitmap.GetPixels(), dst.Array, 0, ByteCount);
        }

        public void CopyPixelsFromBuffer(Java.Nio.ByteBuffer src)
        {
            Marshal.Copy(src.Array, 0, _bitmap.GetPixels(), ByteCount);
        }

        public void Recycle()
        {
            _recycled = true;
            _bitmap.Dispose();
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InPurgeable { get; set; }
        }

        /// <summary>
        /// Null when the bytes are no image, as on Android.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts = null)
        {
            // The options are ignored here.
            var bitmap = SKBitmap.Decode(new SKMemoryStream(new System.ReadOnlySpan<byte>(data, offset, length).ToArray()));
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}

namespace Java.Nio
{
    public class ByteBuffer
    {
        internal byte[] Array { get; }

        private ByteBuffer(byte[] array)
        {
            Array = array;
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(new byte[capacity]);
        }

        public static ByteBuffer Wrap(byte[] array)
        {
            return new ByteBuffer(array);
        }
    }
}
