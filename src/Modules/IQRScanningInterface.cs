/*
 * Asynchronous contract for scanning a QR code and creating a Bitmap from a string.
 */
using Android.Graphics;
using System.Threading.Tasks;
using Android.Content;

namespace SparkApp.Modules
{
    public interface IQRScanningInterface
    {
        Task<string> ScanAsync(Context context);
        Task<Bitmap> CreateAsync(string guid);
    }
}
