/*
 * Shows whether NFC can be used, starts QR scans, and refreshes the cached friend lists each time
 * the page appears. OnAppearing sets the feedback labels from NfcControl state, sometimes with an
 * alert, and then, on a background task, posts to two account endpoints whose results replace the
 * lists held in UserControl. A QR scan goes through a platform scanning service, guarded by the
 * static camStarted flag, and any result opens a popup. Moving to the left or right screen is left
 * to whoever subscribes to the two events.
 */
using System;
using System.Threading.Tasks;
using RestSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Essentials;
using SparkApp.DataModels;
using SparkApp.Modules;
using SparkApp.Views.SubViews;
using Rg.Plugins.Popup.Services;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectPage : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every ConnectPage instance; it is true only while a scan is
        /// running, so a second tap during a scan returns at once.
        /// </summary>
        public static bool camStarted = false;

        public delegate void GoToRightPageHandler();

        /// <summary>
        /// Raised with no null check, so a handler must be subscribed before the right-screen
        /// gesture can fire; the left event follows the same rule.
        /// </summary>
        public event GoToRightPageHandler ToRightScreenEvent;

        public delegate void GoToLeftPageHandler();

        public event GoToLeftPageHandler ToLeftScreenEvent;

        public ConnectPage()
        {
            //NavigationBar
            NavigationPage.SetHasNavigationBar(this,false);
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // CheckNFC is async void and not awaited, so any alert it shows and the friend
            // requests below run at the same time.
            CheckNFC();
            // The REST calls block, so they run off the UI thread; the two requests run one after
            // the other in this single task.
            Task.Run(() =>
            {
                GetAllFriends();
                GetAllFriendsConfirmed();
            });
        }

        private async void CheckNFC()
        {
            if (NfcControl.Available)
            {
                // Three outcomes: NFC on shows the scan prompt; NFC off but CheckEnabled true
                // after an earlier visit also shows the prompt; otherwise an alert appears.
                if (NfcControl.Enabled)
                {
                    feedbacktext.Text = "Hold an NFC-tag to the back of your device";
                    feedbackshadow.Text = "Hold an NFC-tag to the back of your device";
                }
                else if (NFCEnabledCheck.CheckEnabled() && NfcControl.firstScreenLoaded)
                {
                    feedbacktext.Text = "Hold an NFC-tag to the back of your device";
                    feedbackshadow.Text = "Hold an NFC-tag to the back of your device";
                }
                else
                {
                    // Marking the first load here lets a later appearance take the second branch
                    // without repeating the alert.
                    NfcControl.firstScreenLoaded = true;
                    feedbacktext.Text = "Enable NFC to start using spark or scan a QR code";
                    feedbackshadow.Text = "Enable NFC to start using spark or scan a QR code";
                    await Application.Current.MainPage.DisplayAlert("Spark", "NFC has not been enabled", "OK");
                }
            }
            else
            {
                NfcControl.firstScreenLoaded = true;
                feedbacktext.Text = "No NFC detected, QR only mode enabled";
                feedbackshadow.Text = "No NFC detected, QR only mode enabled";
                if (UserControl.DisplayNoNfcNotification)
                {
                    await Application.Current.MainPage.DisplayAlert("Spark", "No NFC detected on device", "OK");
                }

                // Cleared after the first pass, so the no-NFC alert is shown at most once while
                // the flag stays false.
                UserControl.DisplayNoNfcNotification = false;
            }
        }

        private void GetAllFriends()
        {
            // The request runs only while the flag is set; after a "Success" response the flag is
            // cleared and later appearances skip the call. A failed response or an exception
            // leaves it set, so the next appearance tries again.
            if (UserControl.RetrieveAllFriends)
            {
                try
                {
                    var response = RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/GetFriends", "", UserControl.UserGuid);
                    var apiResponse = RestHelper.ConvertJsonToObject<CustomWebRequestObject<UserCardDataModel>>(response.Content);

                    if (apiResponse.Response == "Success")
                    {
                        if (apiResponse.ObjectList.Count > 0)
                        {
                            UserControl.Friends = apiResponse.ObjectList;
                            UserControl.RetrieveAllFriends = false;
                        }
                        else
                        {
                            // An empty list replaces the stored one too, so removed friends go.
                            UserControl.Friends = apiResponse.ObjectList;
                            UserControl.RetrieveAllFriends = false;
                        }
                    }
                    else
                    {
                        // This code runs on the background task, so the alert has to be posted to
                        // the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Spark", "Server error, please try again later", "OK");
                        });
                    }
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Spark", "Error occured: " + ex.Message, "Ok");
                    });
                }
            }
        }

        private void GetAllFriendsConfirmed()
        {
            // Same pattern as GetAllFriends, but for the confirmed list and its own flag.
            if (UserControl.RetrieveAllConfirmedFriends)
            {
                try
                {
                    var response = RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/GetFriendsConfirmed", "", UserControl.UserGuid);
                    var apiResponse = RestHelper.ConvertJsonToObject<CustomWebRequestObject<UserCardDataModel>>(response.Content);

                    if (apiResponse.Response == "Success")
                    {
                        if (apiResponse.ObjectList.Count > 0)
                        {
                            UserControl.FriendsConfirmed = apiResponse.ObjectList;
                            UserControl.RetrieveAllConfirmedFriends = false;
                        }
                        else
                        {
                            // An empty list also replaces the stored one, the same as in
                            // GetAllFriends.
                            UserControl.FriendsConfirmed = apiResponse.ObjectList;
                            UserControl.RetrieveAllConfirmedFriends = false;
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Spark", "Server error, please try again later", "OK");
                        });
                    }
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Spark", "Error occured: " + ex.Message, "Ok");
                    });
                }
            }
        }

        public async void GoToSettings(object sender, EventArgs args)
        {
            // Replaces the whole root page with a new navigation stack, whereas SwipeDown pushes
            // Settings onto the current stack.
            Application.Current.MainPage = new NavigationPage(new Settings());
        }

        public async void SwipeDown(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new Settings());
        }

        public async void btnSparkOnClick(Object sender, EventArgs args)
        {
            if (camStarted)
            {
                return;
            }

            try
            {
                if (camStarted == false)
                {
                    camStarted = true;
                    // Passes the Android application context, so this path depends on the Android
                    // platform; a null result is treated as nothing scanned.
                    string scanResult = await DependencyService.Get<IQRScanningInterface>().ScanAsync(Android.App.Application.Context);
                    if (scanResult != null)
                    {
                        // The raw scan text is handed on, tagged as QR so the popup can tell it
                        // apart from an NFC tag.
                        await PopupNavigation.Instance.PushAsync(new TagDiscoveredScreen(scanResult, TagDiscoveredScreen.SparkType.QR));
                    }
                    else
                    {
                        ToastMessage.Show("Nothing was scanned");
                    }
                }
            }
            catch(Exception e)
            {
                await DisplayAlert("Spark", "Something went wrong while scanning", "OK");
            }
            finally
            {
                // Reset in finally so that a failed or cancelled scan still lets the user start a
                // new one.
                camStarted = false;
            }
        }

        private async void ConnectIcon_Released(System.Object sender, System.EventArgs e)
        {
            // Release returns the icon to normal size, undoing the 1.1 scale-up set on press; both
            // animations take 500 ms.
            await ConnectIcon.ScaleTo(1, 500, Easing.BounceOut);
        }

        private async void ConnectIcon_Pressed(System.Object sender, System.EventArgs e)
        {
            await ConnectIcon.ScaleTo(1.1, 500, Easing.BounceIn);
        }

        private void GoToLeftScreen(System.Object sender, System.EventArgs e)
        {
            ToLeftScreenEvent();
        }

        private void GoToRightScreen(System.Object sender, System.EventArgs e)
        {
            ToRightScreenEvent();
        }

        private void ImgBtnQrIcon_Clicked(System.Object sender, System.EventArgs e)
        {
            // The push is not awaited, so the handler returns before the popup has finished
            // opening.
            PopupNavigation.Instance.PushAsync(new QRcodePopup());
        }
    }
}
