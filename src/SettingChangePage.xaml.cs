/*
 * Lets the user edit one social-media handle. The constructor fills the entries and prompt from
 * the platform name and keeps that name in platformName. SaveSetting copies the entered text into
 * the matching field of the shared UserControl.SocialDetails. updateSetting then posts the whole
 * details object to Account/UpdateSocialMedia on a background thread. On the main thread, the
 * reply's boolean decides between popping one page with a success toast and popping to root with
 * error toasts.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SparkApp.DataModels;
using SparkApp.Modules;
using Newtonsoft.Json;

using FFImageLoading.Forms;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingChangePage : ContentPage
    {
        /// <summary>
        /// Set once from the constructor's setting argument. SaveSetting matches it against exact
        /// strings, so any other value saves no field but still posts.
        /// </summary>
        public string platformName;
        public SettingChangePage(string setting, string username, string CustomMediaName, bool isCustomMedia)
        {
            InitializeComponent();
            platformName = setting;
            NavigationPage.SetHasNavigationBar(this, false);
            // The custom-name entry is shown only for custom platforms; otherwise it keeps its
            // XAML visibility.
            if(isCustomMedia)
            {
                CustomMediaEntry.IsVisible = true;
                CustomMediaEntry.Text = CustomMediaName;
            }
            // Null and empty input both give an empty entry.
            UserNameEntry.Text = string.IsNullOrEmpty(username) ? "" : username;
            SettingName.Text = string.IsNullOrEmpty(setting) ? "" : setting;
            if(setting=="Phone")
            {
                testlabel.Text = "Enter your personal phonenumber";
            }
            else
            {
                testlabel.Text = "Enter your username for your " + setting + " account: ";
            }
        }
        public async void goback(object sender, EventArgs e)
        {
            await  Navigation.PopAsync();
        }
        /// <summary>
        /// The checks are separate, case-sensitive ifs, so at most one matches. For "Custom
        /// Platform #2", Custom2User and Custom2 are both set, from the username and custom-name
        /// entries.
        /// </summary>
        public void SaveSetting(object sender, EventArgs e)
        {
            //if setting platformname set handle
            if(platformName=="Facebook")
            {
                UserControl.SocialDetails.FacebookHandle = UserNameEntry.Text;
            }
            if (platformName == "Instagram")
            {
                UserControl.SocialDetails.InstagramHandle = UserNameEntry.Text;
            }
            if (platformName == "Snapchat")
            {
                UserControl.SocialDetails.SnapchatHandle = UserNameEntry.Text;
            }
            if (platformName == "Twitter")
            {
                UserControl.SocialDetails.TwitterHandle = UserNameEntry.Text;
            }
            if (platformName == "LinkedIn")
            {
                UserControl.SocialDetails.LinkedInHandle = UserNameEntry.Text;
            }
            if (platformName == "Custom Platform #1")
            {
                UserControl.SocialDetails.Custom1User = UserNameEntry.Text;
                UserControl.SocialDetails.Custom1 = CustomMediaEntry.Text;
            }
            if (platformName == "Custom Platform #2")
            {
                UserControl.SocialDetails.Custom2User = UserNameEntry.Text;
                UserControl.SocialDetails.Custom2 = CustomMediaEntry.Text;
            }
            if (platformName == "Custom Platform #3")
            {
                UserControl.SocialDetails.Custom3User = UserNameEntry.Text;
                UserControl.SocialDetails.Custom3 = CustomMediaEntry.Text;
            }
            // Runs even when no name matched, so the unchanged details are still sent.
            updateSetting();
        }
        public void updateSetting()
        {
            //update settings for socialmediamodel
            Task.Run(() =>
            {
                var changeSetting = false;
                try
                {
                    // The full SocialDetails object is serialized, not just the changed field;
                    // only a reply whose Object is true counts as saved.
                    changeSetting = RestHelper.ConvertJsonToObject<CustomWebRequestObject<bool>>(RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/UpdateSocialMedia", JsonConvert.SerializeObject(UserControl.SocialDetails), UserControl.UserGuid).Content).Object;
                }
                catch (Exception)
                {
                    // A failed or unreadable reply counts as a refused save below.
                }
                if (changeSetting)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                        ToastMessage.Show("Username saved");
                    });
                }
                else
                {
                    // On failure, two toasts are shown around the pop to root.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ToastMessage.Show("Error saving social media");
                        Navigation.PopToRootAsync();
                        ToastMessage.Show("Couldn't save setting");
                    });
                }
            });
        }
    }

    /// <summary>
    /// A plain pair of name and value strings, not used by this page.
    /// </summary>
    public class MySetting
    {
        public string SocialName { get; set; }
        public string SocialVal { get; set; }
    }
}
