// The text phone that stands in for the Android phone: starts the app's activity, reads commands
// (taps, typing, NFC tags, beams, camera and gallery answers, GPS fixes) and prints the screen after
// each command once the app is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Nfc;
using Plugin.Geolocator.Abstractions;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Phone
{
    public static class TextPhone
    {
        private const string Usage = "options: --server URL (the back end) --data FOLDER (this phone's storage) --nfc on|off|absent";

        /// <summary>
        /// Runs the app until the input ends, `quit`, the app closes or crashes; returns the exit code.
        /// </summary>
        public static int Run(Android.App.Activity activity, string[] args, TextReader input, TextWriter output)
        {
            string server = null;
            string data = "phone-data";
            var nfc = NfcMode.On;
            for (int i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || !(args[i] == "--server" || args[i] == "--data" || (args[i] == "--nfc" && Enum.TryParse(value, true, out nfc))))
                {
                    output.WriteLine(Usage);
                    return 2;
                }
                server = args[i] == "--server" ? value : server;
                data = args[i] == "--data" ? value : data;
            }

            var handset = new Handset(data, nfc, output);
            var looper = handset.Looper;
            looper.AfterEachItem = Screen.SyncPages;
            looper.Start();
            var launch = new Intent("android.intent.action.MAIN");
            if (server != null)
            {
                launch.PutExtra("BaseURL", server);
            }
            looper.Post(_ => activity.Create(launch), null);
            WaitIdle(handset, activity);

            Show(handset, activity);
            string line;
            while (looper.Crash == null && !activity.IsFinishing && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#"))
                {
                    continue;
                }
                handset.Print("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    Execute(handset, activity, line);
                }
                catch (PhoneException e)
                {
                    handset.Print(e.Message);
                }
                WaitIdle(handset, activity);
                Show(handset, activity);
            }

            if (looper.Crash != null)
            {
                handset.Print("crash: " + looper.Crash);
                return 1;
            }
            if (activity.IsFinishing)
            {
                handset.Print("app closed");
            }
            return 0;
        }

        private static void Show(Handset handset, Android.App.Activity activity)
        {
            if (handset.Looper.Crash == null && !activity.IsFinishing)
            {
                handset.Looper.Run(() => handset.Print(Screen.Render()));
            }
        }

        /// <summary>
        /// Waits until the main thread has nothing queued and no timer, and no background work runs.
        /// </summary>
        private static void WaitIdle(Handset handset, Android.App.Activity activity)
        {
            var quietSince = DateTime.UtcNow;
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < deadline && handset.Looper.Crash == null && !activity.IsFinishing)
            {
                ThreadPool.GetMaxThreads(out int maxWorkers, out _);
                ThreadPool.GetAvailableThreads(out int freeWorkers, out _);
                if (!handset.Looper.IsIdle || ThreadPool.PendingWorkItemCount > 0 || freeWorkers < maxWorkers)
                {
                    quietSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(150))
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        private static void Execute(Handset handset, Android.App.Activity activity, string line)
        {
            var words = Split(line);
            var command = words[0];
            var rest = words.Skip(1).ToList();
            switch (command)
            {
                case "screen":
                    return;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Word(rest, 0), CultureInfo.InvariantCulture)));
                    return;
                case "location":
                    handset.LastKnownPosition = new Position(double.Parse(Word(rest, 0), CultureInfo.InvariantCulture), double.Parse(Word(rest, 1), CultureInfo.InvariantCulture));
                    return;
            }
            handset.Looper.Run(() =>
            {
                switch (command)
                {
                    case "tap":
                        Tap(Target(rest));
                        break;
                    case "type":
                        // Typing sets Text in one step, so TextChanged fires once with the whole
                        // text rather than once per key. The entry's Focused event is not raised,
                        // and read-only or disabled entries are filled too, which a phone keyboard
                        // would not do.
                        var entry = (Entry)Target(Word(rest, 0).Split(' ').ToList(), e => e is Entry);
                        Screen.Focused = entry;
                        entry.Text = string.Join(" ", rest.Skip(1));
                        break;
                    case "done":
                        ((IEntryController)Screen.Find(Word(rest, 0), 1, e => e is Entry)).SendCompleted();
                        break;
                    case "swipe":
                        Swipe(Word(rest, 0), rest.Skip(1).ToList());
                        break;
                    case "back":
                        activity.OnBackPressed();
                        break;
                    case "pull":
                        var layout = Screen.PullLayout;
                        if (layout.IsPullToRefreshEnabled && layout.RefreshCommand?.CanExecute(null) == true)
                        {
                            layout.IsRefreshing = true;
                            layout.RefreshCommand.Execute(null);
                        }
                        break;
                    case "yes":
                    case "no":
                        handset.AnswerAlert(command == "yes");
                        break;
                    case "photo":
                        var file = Path.GetFullPath(Word(rest, 0));
                        handset.AnswerPicker(File.Exists(file) ? new MediaFile(file) : throw new PhoneException("no file " + file));
                        break;
                    case "cancel":
                        handset.AnswerPicker(null);
                        break;
                    case "nfc":
                        // The intent goes to the activity's NewIntent whenever NFC is on, whatever
                        // the app has set up. On a phone, a running activity gets a discovered tag
                        // this way only through foreground dispatch or a matching intent filter.
                        Nfc(handset, activity, new Intent(NfcAdapter.ActionTagDiscovered)
                            .PutExtra(NfcAdapter.ExtraTag, new Tag(Word(rest, 0).Split(':').Select(b => Convert.ToByte(b, 16)).ToArray())));
                        break;
                    case "beam":
                        var record = new NdefRecord(Encoding.UTF8.GetBytes(string.Join(" ", rest)));
                        Nfc(handset, activity, new Intent(NfcAdapter.ActionNdefDiscovered)
                            .PutExtra(NfcAdapter.ExtraNdefMessages, new Android.OS.IParcelable[] { new NdefMessage(record) }));
                        break;
                    default:
                        throw new PhoneException("commands: tap TARGET [N], swipe left|right [TARGET [N]], type TARGET TEXT, done TARGET, back, pull, yes, no, "
                            + "nfc SERIAL, beam TEXT, photo FILE, cancel, location LAT LON, wait SECONDS, screen, quit");
                }
            });
        }

        private static void Nfc(Handset handset, Android.App.Activity activity, Intent intent)
        {
            if (handset.Nfc != NfcMode.On)
            {
                throw new PhoneException(handset.Nfc == NfcMode.Off ? "NFC is off: nothing happens" : "this phone has no NFC");
            }
            activity.NewIntent(intent);
        }

        private static void Tap(Element element)
        {
            if (element is IButtonController button)
            {
                // Raises only Clicked and the Command; Pressed and Released, which a real touch
                // also raises, do not fire.
                button.SendClicked();
                return;
            }
            var view = Screen.TapTarget(element) ?? throw new PhoneException("nothing happens when that is tapped");
            foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                // Every tap recognizer on the view fires, whatever its NumberOfTapsRequired, where
                // one tap on a phone fires only those needing one tap.
                gesture.SendTapped(view);
            }
        }

        private static void Swipe(string way, List<string> rest)
        {
            var direction = way == "left" ? SwipeDirection.Left : way == "right" ? SwipeDirection.Right : throw new PhoneException("swipe left or swipe right");
            if (rest.Count == 0)
            {
                var carousel = Screen.Carousel ?? throw new PhoneException("nothing to swipe here");
                var index = carousel.Children.IndexOf(carousel.CurrentPage) + (direction == SwipeDirection.Left ? 1 : -1);
                if (index >= 0 && index < carousel.Children.Count)
                {
                    carousel.CurrentPage = carousel.Children[index];
                }
                return;
            }
            for (Element e = Target(rest); e != null; e = e.Parent)
            {
                var gesture = (e as View)?.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(g => g.Direction.HasFlag(direction));
                if (gesture != null)
                {
                    // The swipe fires whatever the recognizer's Threshold, a distance a real
                    // finger must pass.
                    gesture.SendSwiped((View)e, direction);
                    return;
                }
            }
            throw new PhoneException("that does not move");
        }

        /// <summary>
        /// The words naming a target (of that kind, if given), with an optional last number picking
        /// the Nth match (unless the number belongs to the name, as in "NFC-tag #1: 01").
        /// </summary>
        private static Element Target(List<string> words, Func<Element, bool> kind = null)
        {
            var target = string.Join(" ", words.Count > 0 ? words : throw new PhoneException("which one?"));
            if (words.Count > 1 && int.TryParse(words[words.Count - 1], out int n) && !Screen.Has(target))
            {
                return Screen.Find(string.Join(" ", words.Take(words.Count - 1)), n, kind);
            }
            return Screen.Find(target, 1, kind);
        }

        private static string Word(List<string> words, int index)
        {
            return index < words.Count ? words[index] : throw new PhoneException("the command needs more words");
        }

        /// <summary>
        /// Splits at spaces; "double quotes" keep spaces in one word.
        /// </summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in line + " ")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (c == ' ' && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            return words;
        }
    }
}
