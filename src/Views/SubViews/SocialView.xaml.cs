/*
 * Builds a page that lists a person's social media accounts as cards stacked in cardBox. The
 * parameterless constructor fills the page from fixed usernames. The other constructor reads the
 * handles in model.Socials and sets the name label from model.FullName. Both test the platforms in
 * a fixed order and append a card only when a handle is present, so the order of appends is the
 * order on screen.
 */
using Xamarin.Essentials;
using SparkApp.CustomObjects;
using SparkApp.DataModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SocialView : ContentPage
    {
        /// <summary>
        /// Shows fixed usernames. With the values below, Snapchat, Facebook, Instagram and Twitter
        /// get cards, and Linkedin is skipped because it is null.
        /// </summary>
        public SocialView()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Must run before cardBox or lblName is used, because it loads the XAML and assigns
            // its named elements.
            InitializeComponent();
            UserCardDataModel profile = new UserCardDataModel();
            string Snapchatusername = "samplesnap";
            string Facebookusername = "Alex";
            string Twitterusername = "Samplesnap";
            string Instagramusername = "SampleGram";
            string Linkedinusername = null;
            // Only null is tested here, so an empty string would still produce a card.
            if (Snapchatusername!=null)
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Snapchat", Snapchatusername, "snapchaticon.png")));
            }
            if (Facebookusername!=null)
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Facebook", Facebookusername, "NewFacebookIcon.png")));
            }
            if (Instagramusername!=null)
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Instagram", Instagramusername, "InstagramIcon.png")));
            }

            if (Twitterusername!=null)
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Twitter", Twitterusername, "NewTwitterIcon.png")));
            }

            if (Linkedinusername!=null)
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Linkedin", Linkedinusername, "LinkedinIcon.png")));
            }
            // These three cards are added every time, after the checks, and without a ShadowBox
            // wrapper.
            cardBox.Children.Add(new MediaCard("Github", "Githubname", "SparkIcon1.png"));
            cardBox.Children.Add(new MediaCard("youtube", "samplesnap", "SparkIcon1.png"));
            cardBox.Children.Add(new MediaCard("spark", "Alex", "SparkIcon1.png"));

        }
        
 
        /// <summary>
        /// Skips empty or null handles, so a model with only a Twitter handle yields a single
        /// Twitter card.
        /// </summary>
        public SocialView(UserCardDataModel model)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            lblName.Text = model.FullName;
            if (!string.IsNullOrEmpty(model.Socials.SnapchatHandle))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Snapchat", model.Socials.SnapchatHandle, "snapchaticon.png")));
            }
            if (!string.IsNullOrEmpty(model.Socials.FacebookHandle))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Facebook", model.Socials.FacebookHandle, "NewFacebookIcon.png")));
            }
            if (!string.IsNullOrEmpty(model.Socials.InstagramHandle))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Instagram", model.Socials.InstagramHandle, "InstagramIcon.png")));
            }

            if (!string.IsNullOrEmpty(model.Socials.TwitterHandle))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Twitter", model.Socials.TwitterHandle, "NewTwitterIcon.png")));
            }

            if (!string.IsNullOrEmpty(model.Socials.LinkedInHandle))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard("Linkedin", model.Socials.LinkedInHandle, "LinkedinIcon.png")));
            }
            // Only the custom platform name is tested, and its user value is passed as is. The
            // name itself becomes the card title, with a shared icon.
            if (!string.IsNullOrEmpty(model.Socials.Custom1))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard(model.Socials.Custom1, model.Socials.Custom1User, "SparkIcon1.png")));
            }
            if (!string.IsNullOrEmpty(model.Socials.Custom2))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard(model.Socials.Custom2, model.Socials.Custom2User, "SparkIcon1.png")));
            }
            if (!string.IsNullOrEmpty(model.Socials.Custom3))
            {
                cardBox.Children.Add(new ShadowBox(new MediaCard(model.Socials.Custom3, model.Socials.Custom3User, "SparkIcon1.png")));
            }

            // Runs after every possible card, so the message appears only when cardBox still has
            // no children at this point, for example when no handle or custom name was present.
            if (cardBox.Children.Count == 0) { cardBox.Children.Add(new Label(){Text = "This user doesnt have any social media", FontSize = 15,
            HorizontalOptions  = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0,20,0,0)}); }

        }
    }
}
