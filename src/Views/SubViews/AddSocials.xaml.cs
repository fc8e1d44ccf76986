/*
 * Collects the user's handles for five fixed social platforms and up to three custom platform and
 * username pairs, then sends them to the server. The constructor shows the first custom pair. Each
 * press of the add button shows the next pair, counted by MediaAmount, and hides the button once
 * the third is visible. Saving builds one model from every field, posts it as JSON on a background
 * task, then returns to the main thread to show a toast and either open the tutorial or pop back
 * to the root page.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SparkApp.DataModels;
using SparkApp.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSocials : ContentPage
    {

        /// <summary>
        /// The custom pairs are built in code rather than XAML. Pairs not yet shown are still read
        /// when saving, with whatever text they hold.
        /// </summary>
        Entry Custom1 = new Entry
        {
            Placeholder = "#1 Platform name",
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 175,
            ReturnType = ReturnType.Next,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
        };

        Entry CustomUser1 = new Entry
        {
            Placeholder = "Username",
            HorizontalOptions = LayoutOptions.End,
            WidthRequest = 175,
            ReturnType = ReturnType.Next,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
        };

        Entry Custom2 = new Entry
        {
            Placeholder = "#2 Platform name",
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 175,
            ReturnType = ReturnType.Next,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
        };

        Entry CustomUser2 = new Entry
        {
            Placeholder = "Username",
            HorizontalOptions = LayoutOptions.End,
            WidthRequest = 175,
            ReturnType = ReturnType.Next,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
        };

        Entry Custom3 = new Entry
        {
            Placeholder = "#3 Platform name",
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 175,
            ReturnType = ReturnType.Next,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
        };

        Entry CustomUser3 = new Entry
        {
            Placeholder = "Username",
            HorizontalOptions = LayoutOptions.End,
            WidthRequest = 175,
            ReturnType = ReturnType.Next,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
        };

        // Variables
        public int MediaAmount = 1;

        // Init
        public AddSocials()
        {
            // InitializeComponent must run before MediaBox is used, because MediaBox comes from
            // the XAML.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Each pair sits in its own Grid, with the platform name in column 0 and the username
            // in column 1, and the Grid is appended below the earlier pairs in MediaBox.
            var StackGrid = new Grid();
            StackGrid.Children.Add(Custom1, 0, 0);
            StackGrid.Children.Add(CustomUser1, 1, 0);
            MediaBox.Children.Add(StackGrid);
        }

        public void SkipAddMedia(object sender, EventArgs e)
        {
            // The pop is not awaited, so this handler returns before navigation finishes.
            Navigation.PopToRootAsync();
        }
        public void AddSocialsField(object sender, EventArgs e)
        {
            // Starting from 1, the first press makes 2 and adds pair two. The second press makes
            // 3, adds pair three and hides the button, so the button cannot add a fourth pair.
            MediaAmount++;
            if (MediaAmount == 3)
            {
                AddMediaButton.IsVisible = false;
            }
            if (MediaAmount == 2)
            {
                var StackGrid = new Grid();
                StackGrid.Children.Add(Custom2, 0, 0);
                StackGrid.Children.Add(CustomUser2, 1, 0);
                MediaBox.Children.Add(StackGrid);
            }
            if (MediaAmount == 3)
            {
                var StackGrid = new Grid();
                StackGrid.Children.Add(Custom3, 0, 0);
                StackGrid.Children.Add(CustomUser3, 1, 0);
                MediaBox.Children.Add(StackGrid);
            }
        }

        private void SignUpButton_Clicked(object sender, EventArgs e)
        {
            // Every field goes into the model, whether or not its custom pair has been shown.
            var model = new SocialsModel()
            {
                FacebookHandle = Facebook.Text,
                InstagramHandle = Instagram.Text,
                SnapchatHandle = Snapchat.Text,
                TwitterHandle = Twitter.Text,
                LinkedInHandle = Linkedin.Text,
                Custom1 = Custom1.Text,
                Custom1User = CustomUser1.Text,
                Custom2 = Custom2.Text,
                Custom2User = CustomUser2.Text,
                Custom3 = Custom3.Text,
                Custom3User = CustomUser3.Text,
            };

            // The request runs off the UI thread, so every UI change below must go back through
            // BeginInvokeOnMainThread.
            Task.Run(() =>
            {
                var saved = false;
                try
                {
                    // The reply content is parsed as a CustomWebRequestObject wrapping a bool, and
                    // its Object is taken as the server's yes or no on the save.
                    saved = RestHelper.ConvertJsonToObject<CustomWebRequestObject<bool>>(RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/UpdateSocialMedia", JsonConvert.SerializeObject(model), UserControl.UserGuid).Content).Object;
                }
                catch (Exception)
                {
                    // A failed or unreadable reply counts as a refused save below.
                }
                // saved stays false if the call throws or the server answers false, and both cases
                // take the error branch.
                if (saved) //Request worked
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ToastMessage.Show("Social info saved");
                        Navigation.PushAsync(new TutorialPage());
                    });
                }
                else // Request didn't work
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ToastMessage.Show("Error saving social media");
                        Navigation.PopToRootAsync();
                    });
                }
            });
        }
    }
}
