// Stand-in for Android.Nfc: the phone's NFC adapter, a tag held to it and a message beamed to it by
// another phone (the text phone's `nfc` and `beam` commands).
using Android.OS;
using Phone;

namespace Android.Nfc
{
    public class NfcAdapter
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        public static NfcAdapter GetDefaultAdapter(Android.Content.Context context)
        {
            // A new adapter is made on each call, where Android keeps one per application;
            // IsEnabled reads the phone's NFC mode each time.
            return Handset.Current.Nfc == NfcMode.Absent ? null : new NfcAdapter();
        }

        public bool IsEnabled
        {
            get { return Handset.Current.Nfc == NfcMode.On; }
        }
    }

    public class Tag : IParcelable
    {
        private readonly byte[] _id;

        public Tag(byte[] id)
        {
            _id = id;
        }

        public byte[] GetId()
        {
            return _id;
        }
    }

    public class NdefRecord
    {
        private readonly byte[] _payload;

        public NdefRecord(byte[] payload)
        {
            _payload = payload;
        }

        public byte[] GetPayload()
        {
            return _payload;
        }
    }

    public class NdefMessage : IParcelable
    {
        private readonly NdefRecord[] _records;

        public NdefMessage(params NdefRecord[] records)
        {
            _records = records;
        }

        public NdefRecord[] GetRecords()
        {
            return _records;
        }
    }
}
