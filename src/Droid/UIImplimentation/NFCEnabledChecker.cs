using Android.Nfc;
using Xamarin.Forms;

[assembly: Dependency(typeof(SparkApp.Droid.UIImplimentation.NFCEnabledChecker))]
namespace SparkApp.Droid.UIImplimentation
{
    public class NFCEnabledChecker : SparkApp.NFCEnabledChecker
    {
        /// <summary>
        /// Asks the adapter each time, so NFC switched on after the start is seen.
        /// </summary>
        public bool CheckEnabled()
        {
            var nfcAdapter = NfcAdapter.GetDefaultAdapter(Android.App.Application.Context);
            return nfcAdapter != null && nfcAdapter.IsEnabled;
        }
    }
}
