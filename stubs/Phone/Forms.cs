// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): a headless
// platform on the phone's main thread. Pages are not drawn; the text phone prints them.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Phone;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            // The activity and bundle are ignored here, and the headless platform serves Device in
            // place of Android's.
            Device.PlatformServices = new HeadlessPlatform();
            DependencyService.Register<ISystemResourcesProvider, HeadlessPlatform>();
            // Alerts from DisplayAlert go to the phone instead of a dialog, which prints them and
            // holds them until they are answered.
            MessagingCenter.Subscribe<Page, AlertArguments>(Handset.Current, Page.AlertSignalName, (page, alert) => Handset.Current.ShowAlert(alert));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            // Only Application.Current is set here; no renderer is made and no page is drawn,
            // unlike Xamarin.Forms on Android.
            Application.Current = application;
        }

        /// <summary>
        /// The page gets the back button first; when it does not take it, the app closes.
        /// </summary>
        public override void OnBackPressed()
        {
            if (Application.Current?.MainPage?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }
    }
}

namespace Phone
{
    public class HeadlessPlatform : IPlatformServices, ISystemResourcesProvider
    {
        private class NoTicker : Ticker
        {
            /// <summary>
            /// The ticker's timer never runs here, so animations don't advance.
            /// </summary>
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        /// <summary>
        /// The app's own storage: a folder in the phone's data folder.
        /// </summary>
        private class AppStorage : IIsolatedStorageFile
        {
            private static string Full(string path)
            {
                return Path.Combine(Handset.Current.DataFolder, "storage", path);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        public bool IsInvokeRequired
        {
            get { return !Handset.Current.Looper.IsMainThread; }
        }

        public OSAppTheme RequestedTheme
        {
            // The theme is always Light here.
            get { return OSAppTheme.Light; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            Handset.Current.Looper.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new NoTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public string GetMD5Hash(string input)
        {
            return GetHash(input);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Large:
                    return 22;
                default:
                    return 18;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new AppStorage();
        }

        public void OpenUriAction(Uri uri)
        {
            Handset.Current.Print("browser: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Handset.Current.Looper.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            (global::Android.App.Application.Context as global::Android.App.Activity)?.Finish();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every view measures as zero by zero here, where Android measures its native control.
            return new SizeRequest(new Size(0, 0));
        }

        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
