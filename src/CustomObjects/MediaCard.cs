/*
 * Builds a 70-high grey row for one social media account, with the media name and user name in the
 * left column and an icon in a 70-wide right column. A tap passes the three constructor values to
 * TapCommand. TapCommand either copies the user name to the clipboard or opens the account's
 * profile page in a browser.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SparkApp.CustomObjects
{
    public class MediaCard : Grid
    {
        public StackLayout SocialmediaInfo = new StackLayout();
        
        public Image SocialMediaImage = new Image();
        public Label MediaNameLabel = new Label();
        public Label UserNameLabel = new Label();

        public MediaCard(string MediaName, string UserName, string ImageSource) {
            
            BackgroundColor = Color.FromHex("#efefef");
            RowSpacing = 0;
            ColumnSpacing = 0;
            HeightRequest = 70;
            Padding = new Thickness(5, 5, 0, 0);
			
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                TapCommand(UserName, MediaName, ImageSource);
            };


            this.GestureRecognizers.Add(tapGestureRecognizer);
		
            RowDefinitions.Add(new RowDefinition());
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(70)});
			
            // Both labels go into cell (0,0) and overlap. The bold media name keeps its default
            // top alignment, while the larger user name is centred vertically.
            Children.Add(new Label{Text = MediaName, WidthRequest = 200, TextColor = Color.Black, FontAttributes = FontAttributes.Bold , HorizontalTextAlignment = TextAlignment.Start}, 0, 0);
            Children.Add(new Label
            {
                Text = UserName, WidthRequest = 200, FontSize = 22, VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Start
            }, 0,0);
            Children.Add(new Image{Source = ImageSource, HorizontalOptions = LayoutOptions.End, HeightRequest = 70}, 1, 0);
        }

        public async void TapCommand(string UserName, string SocialMedia, string ImageSource)
        {
			// These two icon file names select the clipboard path; any other icon takes the
			// browser path.
			if (ImageSource == "SparkIcon1.png" || ImageSource == "SparkIcon2.png")
            {
                await Clipboard.SetTextAsync(UserName);
                ToastMessage.Show(SocialMedia + " Username coppied to clippboard");

            }
            else
            {
                // Each check is an exact, case-sensitive match on one of four names. A name that
                // matches none of them opens nothing.
                if (SocialMedia == "Snapchat")
                {
                    Device.OpenUri(new Uri("https://www.snapchat.com/add/" + UserName));
                }
                if (SocialMedia == "Instagram")
                {
                    Device.OpenUri(new Uri("https://www.instagram.com/" + UserName +"/"));
                }
                if (SocialMedia == "Facebook")
                {
                    Device.OpenUri(new Uri("https://www.facebook.com/" +UserName+"/"));
                }
                if (SocialMedia == "Twitter")
                {
                    Device.OpenUri(new Uri("https://twitter.com/" + UserName));
                }
            }

        }
    }
}
