/*
 * Shows the signed-in user's settings page: name, profile picture, social handles, NFC tags and QR
 * code, all read from the shared Modules.UserControl state. The constructor sets the fixed header,
 * while OnAppearing rebuilds the handle and tag lists each time the page shows. Picture upload
 * picks a photo, shows it as a preview, then asks on the main thread whether to save it and posts
 * the file path in the background. Account deletion and QR refresh confirm with the user before
 * posting to the server. A successful deletion and a logout both clear the login and make the
 * login page the new root.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using SparkApp.DataModels;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        // Huidige geselecteerde bestand.
        private MediaFile _currentPickedImage;

        public Settings()
        {
            InitializeComponent();
            CurrentUserbox.Text = Modules.UserControl.FullName;
            // With caching turned off, the picture is requested again each time it loads, so a
            // freshly uploaded picture is shown instead of an older copy.
            testImage.Source = new UriImageSource { CachingEnabled = false, Uri = new Uri($"https://profiles.sparkapp.example/account/profilepicture/{Modules.UserControl.UserGuid}") };

            testImage.Aspect = Aspect.AspectFill;

            // Hides the navigation bar that the surrounding NavigationPage would otherwise draw
            // over this page.
            NavigationPage.SetHasNavigationBar(this, false);

        }

        #region IPageOverrides
        /// <summary>
        /// Returning true marks the back press as handled, so the default pop does not happen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // This does not pop, as normal back navigation would. It replaces the whole navigation
            // stack with a new one rooted at MainPage.
            Application.Current.MainPage = new NavigationPage(new MainPage());
            return true;
        }
        #endregion

        protected override void OnAppearing()
        {
            // OnAppearing runs again whenever the page returns to view, for example after the
            // tutorial. Without this clear, every handle row would be added twice.
            SettingsBox.Children.Clear();
            // The five fixed platforms pass an empty third argument and false. The three custom
            // slots below pass their stored platform value and true.
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("Facebook", Modules.UserControl.SocialDetails.FacebookHandle, "", false));
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("Instagram", Modules.UserControl.SocialDetails.InstagramHandle, "", false));
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("Snapchat", Modules.UserControl.SocialDetails.SnapchatHandle, "", false));
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("Twitter", Modules.UserControl.SocialDetails.TwitterHandle, "", false));
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("LinkedIn", Modules.UserControl.SocialDetails.LinkedInHandle, "", false));
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("Custom Platform #1", Modules.UserControl.SocialDetails.Custom1User, Modules.UserControl.SocialDetails.Custom1, true));
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("Custom Platform #2", Modules.UserControl.SocialDetails.Custom2User, Modules.UserControl.SocialDetails.Custom2, true));
            SettingsBox.Children.Add(new CustomObjects.SettingsItem("Custom Platform #3", Modules.UserControl.SocialDetails.Custom3User, Modules.UserControl.SocialDetails.Custom3, true));



            // With no tags, the box shows a centred placeholder label instead. Both branches clear
            // the box first, so repeated showings never stack rows.
            if (Modules.UserControl.NFCTags.Count > 0)
            {
                int customtagcount = 1;
                TagsandCodesBox.Children.Clear();
                foreach (NFCInfoModel customtag in Modules.UserControl.NFCTags)
                {
                    // The post-increment numbers the rows from 1. For tags described as "Keys" and
                    // "Desk", the rows read "NFC-tag #1: Keys" and "NFC-tag #2: Desk". Only tag
                    // rows pass the fifth argument as true.
                    TagsandCodesBox.Children.Add(new CustomObjects.SettingsItem("NFC-tag #" + customtagcount++ + ": " + customtag.TagDescName, customtag.TagSerial, customtag.TagDescName, false, true));
                }
            }
            else
            {
                TagsandCodesBox.Children.Clear();
                TagsandCodesBox.Children.Add(new Label { Text = "No nfc tags found", HorizontalOptions = LayoutOptions.Center, FontSize = 15 });
            }
            lblQrCode.Text = Modules.UserControl.QRGuid;



        }

        protected override void OnDisappearing()
        {


        }

        /// <summary>
        /// Goes back to the first page of the current navigation stack. It does not replace the
        /// root the way goback does.
        /// </summary>
        public async void GoToConnectPage(object sender, EventArgs args)
        {
            await Navigation.PopToRootAsync();
        }

        private void BtnUploadProfilePicture_Clicked(object sender, EventArgs e)
        {
            UploadImage();
        }

        /// <summary>
        /// Has the same effect as the hardware back button, replacing the root with a fresh
        /// MainPage.
        /// </summary>
        public async void goback(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }
        public async void PlayTutorial(object sender, EventArgs args)
        {
            // Pushed onto the stack, so returning from the tutorial brings this page back and runs
            // OnAppearing again.
            await Navigation.PushAsync(new Views.SubViews.TutorialPage());
        }
        public async void DeleteAccount(object sender, EventArgs args)
        {
            if (await Application.Current.MainPage.DisplayAlert("Spark - Delete account", "Are you sure that you want to delete your account? (this cannot be undone)", "Yes", "No"))
            {
                // Posts the user's GUID to Account/DeleteAccount and reads the reply as a string
                // wrapper. Only its Response text is checked below.
                var responseString = Modules.RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>((await Modules.RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Account/DeleteAccount", "", Modules.UserControl.UserGuid)).Content);

                // No reply (the server could not be reached) counts as not deleted.
                if (responseString?.Response == "Success")
                {
                    // Gone on the server, so the stored login goes too, as on Logout.
                    ImageButton_Clicked(sender, args);
                }
                else
                {
                    // Shown for any reply other than "Success", including the case where there is
                    // no reply at all.
                    ToastMessage.Show("Your account has not been deleted");
                }
            }
        }

        // Image upload.
        private async void UploadImage()
        {
            try
            {


                // The medium size and quality 50 shrink the photo before it is uploaded.
                MediaFile image =
                    await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions { PhotoSize = PhotoSize.Medium, CompressionQuality = 50 });

                // Kept in a field because the save prompt below runs later, after this method has
                // returned, and reads the file from there.
                _currentPickedImage = image;

                if (_currentPickedImage == null)
                {
                    // Nothing was picked, so the preview and the stored picture stay as they were.
                    return;
                }

                // The factory opens a fresh stream each time, so the preview can be read again.
                testImage.Source = ImageSource.FromStream(() => image.GetStream());

                // The prompt is queued on the main thread rather than awaited, so UploadImage
                // finishes before the user answers.
                Device.BeginInvokeOnMainThread( async () =>
                {
                    if (await Application.Current.MainPage.DisplayAlert("Spark", "Do you want to save the current image?","Yes","No"))
                    {
                        if (_currentPickedImage != null) // Als er een bestand is gekozen, dan wordt het opgeslagen.
                        {
                            // The upload sends the file by its path, not through the preview
                            // stream, so the picked file must still exist on disk when the user
                            // answers the prompt. It runs on a worker thread so the page does not
                            // freeze while it waits for the server.
                            try
                            {
                                // The Boolean in the reply's Object alone decides which toast is
                                // shown. Unlike deletion and QR refresh, the Response text is not
                                // checked here.
                                if (Modules.RestHelper.ConvertJsonToObject<CustomWebRequestObject<Boolean>>((await Task.Run(() => Modules.RestHelper.PostImage(GlobalProjectSettings.BaseURL,"Account/UploadProfilePicture",Modules.UserControl.UserGuid,_currentPickedImage.Path))).Content).Object)
                                {
                                    //Gelukt
                                        ToastMessage.Show("Saved ✔️");
                                }
                                else
                                {
                                    // Niet gelukt
                                        ToastMessage.Show("Error saving ❌");
                                }
                            }
                            catch (Exception)
                            {
                                // This lambda runs after the outer try has returned, so a failed
                                // or unreadable reply is caught here.
                                ToastMessage.Show("Error saving ❌");
                            }
                        }
                    }
                    else
                    {
                        // Terugzetten naar standaard afbeelding
                        testImage.Source = ImageSource.FromUri(new Uri($"https://profiles.sparkapp.example/account/profilepicture/{Modules.UserControl.UserGuid}"));
                    }
                });
            }
            catch (Exception)
            {
                // Failures from the picker end up here; the upload has its own catch above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The alert is not awaited. It is only shown, and nothing waits for the user
                    // to close it.
                    Application.Current.MainPage.DisplayAlert("Spark", "Error while picking image from gallery, please try again later.", "OK");
                });
            }
        }

        /// <summary>
        /// Acts as the logout handler. Clearing the stored login before replacing the root means
        /// the login page opens with no saved session, and the new stack leaves no page to go back
        /// to.
        /// </summary>
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            Modules.SettingsControl.Logout();
            Application.Current.MainPage = new NavigationPage(new LoginPage());

        }

        private async void RefreshQrCode(object sender, EventArgs e)
        {


            // Nothing is sent to the server unless the user answers Yes.
            if (await Application.Current.MainPage.DisplayAlert("Spark - Refresh QR", "Are you sure that you want to refresh your QR code? (this cannot be undone)", "Yes", "No"))
            {

                var responseString = Modules.RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>((await Modules.RestHelper.PostAsync(GlobalProjectSettings.BaseURL, "Spark/RefreshQR", "", Modules.UserControl.UserGuid)).Content);

                if (responseString?.Response == "Success")
                {
                    Guid resultGuid = Guid.Empty;

                    // The returned text is stored only if it parses as a GUID, and it is kept
                    // exactly as sent. A reply of "abc" keeps the old QRGuid, yet the success
                    // toast is still shown.
                    Modules.UserControl.QRGuid = Guid.TryParse(responseString.Object, out resultGuid) ? responseString.Object : Modules.UserControl.QRGuid;

                    // The label is updated here because OnAppearing, which normally sets it, does
                    // not run again while the page stays open.
                    lblQrCode.Text = Modules.UserControl.QRGuid;

                    ToastMessage.Show("QR code has been updated");
                }
                else
                {
                    // Covers any reply other than "Success", and also the case where there is no
                    // reply; in both, the stored QR code is unchanged.
                    ToastMessage.Show("QR code has not been updated");
                }

            }

            
        }


    }
}
