/*
 * Collects sign-up details and an optional profile picture, checks them, and creates the account
 * through a REST call. A gallery photo picked by UploadImage is previewed and kept in
 * _currentPickedImage, so it must be picked before sign-up to be uploaded. CreateAccount runs
 * every field check and gathers all messages into one label instead of stopping at the first. When
 * all pass, the request runs on a background task; on success it fills UserControl, saves the
 * password, uploads any picked picture and then, on the main thread, shows a toast and pushes
 * AddSocials. A failed request shows an alert.
 */
using SparkApp.DataModels;
using SparkApp.Modules;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using SparkApp.Views.SubViews;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Set only by a successful pick in UploadImage; CreateAccount reads its Path after the
        /// account exists.
        /// </summary>
        MediaFile _currentPickedImage;
        public string ImageSource64 = "";

        public RegistrationPage()
        {
            // SetHasNavigationBar only has an effect while the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
        }

        private void ButtonNext_Clicked(object sender, EventArgs e)
        {
        }

        private void ButtonPrevious_Clicked(object sender, EventArgs e)
        {
        }

        private void BtnUploadProfilePicture_Clicked(object sender, EventArgs e)
        {
            UploadImage();
        }

        /// <summary>
        /// Declared async void, so the click handler returns at once and cannot catch anything
        /// thrown here; the try/catch below is what keeps a picker failure from escaping.
        /// </summary>
        async void UploadImage()
        {
            try
            {
                // Asks the plugin to shrink the photo to its medium size and compress it at
                // quality 50.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 50
                });
                // A cancelled pick returns null and keeps the earlier pick, if any.
                if (file == null)
                {
                    return;
                }
                _currentPickedImage = file;
                // Each time the image source asks for the picture it gets a fresh stream, so it
                // can be read again.
                testImage.Source = ImageSource.FromStream(() => file.GetStream());
                // AspectFill fills the whole preview and crops the edges when the photo's ratio
                // differs.
                testImage.Aspect = Aspect.AspectFill;
            }
            catch (Exception)
            {
                // Any failure while picking lands here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert("Spark", "Error while picking image from gallery, please try again later.", "OK");
                });
            }
        }

        private void SignUpButton_Clicked(object sender, EventArgs e)
        {
            CreateAccount();
        }

        /// <summary>
        /// Each check below adds its own message and clears CreateAccount. For example, an empty
        /// name with email "abc" gives "\n\rPlease enter your full name\n\rPlease enter a valid
        /// email", plus lines for any failing username or password checks.
        /// </summary>
        void CreateAccount()
        {
            var FullName = tbFullName.Text;
            var UserName = tbUsername.Text;
            var Email = tbEmail.Text;
            var Password = tbPassword.Text;
            var hasNumber = new Regex(@"[0-9]+");
            var hasUpperChar = new Regex(@"[A-Z]+");
            // Matches six or more characters anywhere in the text, so "Abc12" (5) fails and
            // "Abc123" passes.
            var hasMinimum6Chars = new Regex(@".{6,}");

            // The password needs at least one digit and one uppercase letter; its length has a
            // check of its own below.
            var isValidated = !string.IsNullOrEmpty(Password) && hasNumber.IsMatch(Password) && hasUpperChar.IsMatch(Password);

            var CreateAccount = true;

            var errorString = "";

            if (string.IsNullOrEmpty(FullName))
            {
                errorString = "\n\rPlease enter your full name";
                CreateAccount = false;
            }

            // Usernames of five or more characters pass this check; "anna" (4) fails.
            if (string.IsNullOrEmpty(UserName) || UserName.Length < 5)
            {
                errorString += "\n\rPlease enter a username longer than 6 characters";
                CreateAccount = false;
            }

            // Only the presence of "@" is tested, so "a@" passes.
            if (string.IsNullOrEmpty(Email) || !Email.Contains("@"))
            {
                errorString += "\n\rPlease enter a valid email";
                CreateAccount = false;
            }

            if (string.IsNullOrEmpty(Password) || !hasMinimum6Chars.IsMatch(Password))
            {
                errorString += "\n\rPlease enter a password longer than 6 characters";
                CreateAccount = false;
            }

            // An empty password fails both this check and the length check above, so it adds two
            // messages.
            if (!isValidated)
            {
                errorString += $"\n\rpasswords must contain a number and uppercase letter";
                CreateAccount = false;
            }

            if (CreateAccount)
            {
                var model = new AccountCreationModel()
                {
                    Password = Password,
                    Email = Email,
                    UserName = UserName,
                    FullName = FullName
                };

                lblErrorMessage.Text = "";
                ToastMessage.Show("Creating account please wait...");

                // Runs the network calls off the UI thread, and CreateAccount returns before the
                // call ends. Code in here that touches the UI goes through
                // Device.BeginInvokeOnMainThread.
                Task.Run(() =>
                {
                    // RestHelper.Post is called synchronously inside the task; Content holds the
                    // raw reply body that is parsed below.
                    string JsonResponse = RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/CreateUser", JsonConvert.SerializeObject(model)).Content;
                    CustomWebRequestObject<string> response = null;
                    try
                    {
                        response = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(JsonResponse);
                    }
                    catch (Exception)
                    {
                        // An unreadable reply is shown below as a failed sign-up.
                    }

                    // No reply, or any other word, is a failed sign-up.
                    if (response?.Response == "Success")
                    {
                        // Object carries the new user's guid. If the reply is "Success" but the
                        // guid is empty, neither the navigation nor the failure alert runs.
                        var UserGuid = response.Object;

                        if (!string.IsNullOrEmpty(UserGuid))
                        {
                            UserControl.FullName = FullName;
                            UserControl.UserGuid = UserGuid;
                            UserControl.UserName = UserName;
                            // Starts the new account with an empty details dictionary.
                            UserControl.AccountDetails = new System.Collections.Generic.Dictionary<string, string>();

                            SettingsControl.Save(Password);

                            //Upload profile pic if it is selected
                            if (_currentPickedImage != null)
                            {
                                // The upload needs the user guid returned by CreateUser, so it can
                                // only run after the account exists and UserControl is filled. The
                                // account stands by then, so a failed upload does not stop the
                                // sign-up; the picture can be set again in Settings.
                                try
                                {
                                    // Sends the picked file from its Path together with the new
                                    // guid; the reply is read as a bool result.
                                    var uploadModel = RestHelper.ConvertJsonToObject<CustomWebRequestObject<bool>>(RestHelper.PostImage(GlobalProjectSettings.BaseURL, "Account/UploadProfilePicture", UserControl.UserGuid, _currentPickedImage.Path).Content);
                                    var uploadPicResult = uploadModel.Object;
                                }
                                catch (Exception)
                                {
                                }
                            }


                            // The toast and the push both touch the UI, so they are moved from the
                            // background task onto the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ToastMessage.Show("Account created, add your social info...");
                                //go to add socials page
                                Navigation.PushAsync(new AddSocials());
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage.DisplayAlert("Spark", "Creating account failed, please try again later.", "OK");
                        });
                    }
                });
            }
            else
            {
                // Shows every gathered message at once; each starts with "\n\r", so the label text
                // begins with a line break.
                lblErrorMessage.Text = errorString;
            }
        }

        private enum CurrentScreen
        {
            NameAndBirthday,
            UsernameAndEmail,
            ProfilePicture,
            Done
        }
    }
}
