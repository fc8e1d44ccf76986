// The text phone's device state: its data folder, NFC, camera/gallery, GPS fix and open alerts, and
// the text it prints as things happen (toasts, alerts, browser opens, clipboard writes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Media.Abstractions;
using Xamarin.Forms.Internals;

namespace Phone
{
    public enum NfcMode
    {
        On,
        Off,
        Absent
    }

    public class Handset
    {
        public static Handset Current { get; private set; }

        private readonly TextWriter _output;
        private TaskCompletionSource<MediaFile> _picker;

        internal Handset(string dataFolder, NfcMode nfc, TextWriter output)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            Nfc = nfc;
            _output = output;
            Current = this;
        }

        public string DataFolder { get; }

        public NfcMode Nfc { get; }

        internal MainLooper Looper { get; } = new MainLooper();

        internal List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        internal string PickerName { get; private set; }

        public Position LastKnownPosition { get; internal set; }

        /// <summary>
        /// Made once for this phone and kept in its data folder, like Android's id.
        /// </summary>
        public string DeviceId
        {
            get
            {
                var file = Path.Combine(DataFolder, "device-id");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                }
                return File.ReadAllText(file);
            }
        }

        public void Print(string line)
        {
            lock (_output)
            {
                _output.WriteLine(line);
                _output.Flush();
            }
        }

        internal Task<MediaFile> OpenPicker(string name)
        {
            _picker = new TaskCompletionSource<MediaFile>();
            PickerName = name;
            Print(name + " open (photo FILE or cancel)");
            return _picker.Task;
        }

        internal void AnswerPicker(MediaFile file)
        {
            var picker = _picker ?? throw new PhoneException("no camera or gallery is open");
            _picker = null;
            PickerName = null;
            picker.SetResult(file);
        }

        internal void ShowAlert(AlertArguments alert)
        {
            Alerts.Add(alert);
            Print("alert: " + alert.Title + ": " + alert.Message + " [" + string.Join(" / ", new[] { alert.Accept, alert.Cancel }).Trim(' ', '/') + "]");
        }

        internal void AnswerAlert(bool accept)
        {
            if (Alerts.Count == 0)
            {
                throw new PhoneException("no alert is open");
            }
            var alert = Alerts[0];
            Alerts.RemoveAt(0);
            alert.SetResult(accept && alert.Accept != null);
        }
    }

    /// <summary>
    /// A command the phone cannot carry out (no such target, nothing to answer); not a crash.
    /// </summary>
    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message)
        {
        }
    }
}
