using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Rg.Plugins.Popup.Services;
using SparkApp.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SparkApp.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        // No Android runs here: the text phone (stubs/Phone) starts this activity and is its device.
        public static int Main(string[] args) => Phone.TextPhone.Run(new MainActivity(), args, System.Console.In, System.Console.Out);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            // The launch intent may point the app at another back end.
            GlobalProjectSettings.BaseURL = Intent.GetStringExtra("BaseURL") ?? GlobalProjectSettings.BaseURL;

            // A phone without NFC has no adapter; ConnectPage then offers QR only.
            var nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            NfcControl.Available = nfcAdapter != null;
            NfcControl.Enabled = nfcAdapter != null && nfcAdapter.IsEnabled;
            NfcControl.initiated = true;
            UserControl.deviceID = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);

            LoadApplication(new App());
        }

        /// <summary>
        /// A tag held to the phone sparks by its serial (e.g. 04:A2:1B:3C); a message beamed by
        /// another phone sparks directly with the user guid it carries.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Action == NfcAdapter.ActionTagDiscovered)
            {
                var tag = (Tag)intent.GetParcelableExtra(NfcAdapter.ExtraTag);
                var serial = string.Join(":", tag.GetId().Select(b => b.ToString("X2")));
                PopupNavigation.Instance.PushAsync(new TagDiscoveredScreen(serial, TagDiscoveredScreen.SparkType.NFC));
            }
            else if (intent.Action == NfcAdapter.ActionNdefDiscovered)
            {
                var message = (NdefMessage)intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages)[0];
                var guid = Encoding.UTF8.GetString(message.GetRecords()[0].GetPayload());
                PopupNavigation.Instance.PushAsync(new TagDiscoveredScreen(guid, TagDiscoveredScreen.SparkType.Direct));
            }
        }

        public override void OnBackPressed()
        {
            // An open popup takes the back button first.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
