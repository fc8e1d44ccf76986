/*
 * Login screen that checks a user name and password against the server and, on success, fills the
 * shared UserControl values and replaces the app's main page. OnAppearing starts an automatic
 * login from saved SettingsControl credentials, and the login button or the password field's Enter
 * key starts one from the typed fields. Both paths run CheckUsernameAndPassword on a background
 * task, so every change it makes to the screen is sent back through
 * Device.BeginInvokeOnMainThread. After a successful check, a differing device id is sent to the
 * server on a separate task.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using RestSharp;
using Rg.Plugins.Popup.Services;
using SparkApp.DataModels;
using SparkApp.Modules;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The loading box is shown first so that, during an automatic login, it stays up until
            // the background check finishes.
            LoadingBox.IsVisible = true;
            

            // Automatic login needs both RememberMe and a saved user name; otherwise the form is
            // shown at once.
            if (!SettingsControl.RememberMe
              || string.IsNullOrEmpty(SettingsControl.UserName))
            {
                LoadingBox.IsVisible = false;
                LoginScreenBox.IsVisible = true;
            }
            else
            {
                var creds = new CredentialObject
                {
                    Username = SettingsControl.UserName,
                    Password = SettingsControl.Password
                };

                ToastMessage.Show("Attempting automatic login...");


                // Task.Run keeps the blocking network call off the UI thread.
                Task.Run(() =>
                {
                    CheckUsernameAndPassword(creds);
                });
            }

            
        }

        private void BtnLogin_Clicked(object sender, EventArgs e)
        {
            
            // The form and any earlier error are hidden while the request runs; the failure
            // branches restore them.
            LoadingBox.IsVisible = true;
            LoginScreenBox.IsVisible = false;
            lblError.IsVisible = false;

            var creds = new CredentialObject
            {
                Username = tbUsername.Text,
                Password = tbPassword.Text
            };

            Task.Run(() =>
            {
                CheckUsernameAndPassword(creds);
            });

            
        }

        /// <summary>
        /// Posts the credentials as JSON to Account/ValidateCredentials and treats only a Response
        /// of exactly "true" as success, so "false" or "True" both lead to the
        /// incorrect-credentials message.
        /// </summary>
        private void CheckUsernameAndPassword(CredentialObject creds)
        {
            try
            {
                var response = RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/ValidateCredentials",
                    JsonConvert.SerializeObject(creds));

                var result = RestHelper.ConvertJsonToObject<CustomWebRequestObject<SimpelAccountModel>>
                    (response.Content);

                if (result.Response == "true")
                {
                    if (!string.IsNullOrEmpty(result.Object.FullName))
                    {
                        // The account fields are copied into UserControl before navigating, so
                        // they are already set when MainPage is built.
                        UserControl.FullName = result.Object.FullName;
                        UserControl.UserGuid = result.Object.GUID;
                        UserControl.UserName = result.Object.UserName;
                        UserControl.AccountDetails = result.Object.AccountDetails;
                        UserControl.SocialDetails = result.Object.AccountSocials;
                        UserControl.NFCTags = result.Object.NFCTags;
                        UserControl.QRGuid = result.Object.QrGuid;
                        
                        SettingsControl.Save(creds.Password);

                        // The device id update runs as a separate task, and navigation does not
                        // wait for it.
                        if (result.Object.deviceID != UserControl.deviceID)
                        {
                            Task.Run(() =>
                            {
                                UpdateDeviceId(UserControl.deviceID);
                            });
                        }


                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Replacing MainPage with a new NavigationPage drops this page from
                            // the stack, so Back cannot return to the login screen.
                            Application.Current.MainPage = new NavigationPage(new MainPage());
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadingBox.IsVisible = false;
                        LoginScreenBox.IsVisible = true;
                        lblError.IsVisible = true;
                        lblError.Text = "Password or username incorrect";
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including a network or JSON failure, shows "Server error"
                // plus the exception message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadingBox.IsVisible = false;
                    LoginScreenBox.IsVisible = true;
                    lblError.IsVisible = true;
                    lblError.Text = "Server error";

                    DisplayAlert("Spark", "Error occured: "+ex.Message, "Ok");
                });
            }
        }

        private void TbUsername_Completed(object sender, EventArgs e)
        {
            // Enter in the user name field moves on to the password field.
            tbPassword.Focus();
        }

        private void TbPassword_Completed(object sender, EventArgs e)
        {
            // Enter in the password field submits exactly like the login button.
            BtnLogin_Clicked(sender, e);
        }

        private async void BtnSignUp_Clicked(object sender, EventArgs e)
        {
            // The registration page is pushed, so Back returns to this login page.
            await Navigation.PushAsync(new RegistrationPage());
        }

        private void BtnForgotPassword_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends the current device id together with the logged-in user's GUID to
        /// Account/UpdateDeviceID.
        /// </summary>
        private void UpdateDeviceId(string deviceID)
        {
            var model = new UpdateDeviceIDModel();
            model.deviceID = deviceID;
            model.UserGuid = UserControl.UserGuid;

            var response = RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/UpdateDeviceID",
                JsonConvert.SerializeObject(model), UserControl.UserGuid);
        }
    }
}
