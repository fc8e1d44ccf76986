/*
 * Starts the app by setting a process-wide certificate check, a new session id and a login page as
 * the root. Small static helpers hold shared settings and pass NFC-status and toast requests to
 * platform code.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SparkApp.Modules;
using System.Net;
using System.Net.Security;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
    #region test
            InitializeComponent();
			// Applies to every HttpWebRequest in the process and accepts a server certificate only
			// when there are no policy errors.
			ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            
            // Runs once per App instance, so each launch gets its own session id.
            SparkApp.Modules.UserControl.SessionGuid = System.Guid.NewGuid().ToString();
    #endregion

            // Wrapping the login page in a NavigationPage lets later pages be pushed onto its
            // stack.
            MainPage = new NavigationPage(new LoginPage());
        }
    }
    
    public static class GlobalProjectSettings
    {
        public static string BaseURL = "https://iis1.appserver.example";
        public static bool EnableLogging = true;
    }
    public static class NFCEnabledCheck
    {
        public static bool CheckEnabled()
        {
            // Needs a platform implementation registered with DependencyService.
            NFCEnabledChecker nfcEnabledChecker = DependencyService.Get<NFCEnabledChecker>();
            return nfcEnabledChecker.CheckEnabled();

        }
    }
    public static class ToastMessage
    {
        public static void Show(string message)
        {
            Toast toast = DependencyService.Get<Toast>();
            toast.Show(message);
        }
    }
}
