// Stand-in for the parts of Android's API (Android.Content, Android.OS, Android.App, Android.Provider,
// Android.Widget) that the app calls; no Android runs here, the text phone (Phone.TextPhone) is the
// device behind them.
using System.Collections.Generic;
using Phone;

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContentResolver
    {
    }

    public class Intent
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Intent PutExtra(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public Android.OS.IParcelable GetParcelableExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as Android.OS.IParcelable : null;
        }

        public Android.OS.IParcelable[] GetParcelableArrayExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as Android.OS.IParcelable[] : null;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IParcelable
    {
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; internal set; } = new Android.Content.Context();
    }

    /// <summary>
    /// One screen of the app. The text phone creates it with the launch intent, hands it intents
    /// (NFC) and the back button.
    /// </summary>
    public class Activity : Android.Content.Context
    {
        public Android.Content.Intent Intent { get; internal set; }

        internal bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // This stub makes the activity itself the application context, unlike Android, where
            // Application.Context is the app's own context and outlives its activities.
            Application.Context = this;
        }

        protected virtual void OnNewIntent(Android.Content.Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        internal void Create(Android.Content.Intent intent)
        {
            Intent = intent;
            OnCreate(null);
        }

        internal void NewIntent(Android.Content.Intent intent)
        {
            OnNewIntent(intent);
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any setting other than the Android id gives null in this stub, unlike Android,
                // which reads the stored setting.
                return name == AndroidId ? Handset.Current.DeviceId : null;
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Context and duration are ignored here, and Show prints the text instead of showing it on
        /// screen.
        /// </summary>
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Handset.Current.Print("toast: " + _text);
        }
    }
}
