/*
 * Builds a white list card for one user from a UserCardDataModel, with a round profile picture on
 * the left and the name, location and added-on time stacked on the right, in a four-row,
 * two-column grid. Every value is read once in the constructor, and only the model is kept for the
 * handlers. Tapping the picture opens a popup page with the picture URL. Tapping elsewhere on the
 * card, or swiping right, pushes a SocialView for the same user onto the card's Navigation.
 */
using System;
using Rg.Plugins.Popup.Services;
using SparkApp.DataModels;
using SparkApp.Views;
using SparkApp.Views.SubViews;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace SparkApp.CustomObjects
{
    public class FormUserAcceptedCard : Grid
    {
        /// <summary>
        /// Kept so the tap and swipe handlers can pass the same user on to the pages they open.
        /// </summary>
        private UserCardDataModel _currentUser;
        private Frame profilePicFrame = new Frame();
        private Frame subProfilePicFrame = new Frame();
        private Image profilePicImage = new Image();
        private Label locationLabel = new Label();
        private Label addedOnLabel = new Label();
        private Label personLabel = new Label();
        /// <summary>
        /// Gets no settings of its own; it fills the one-unit fourth row across both columns.
        /// </summary>
        private Frame seperatorFrame = new Frame();
        /// <summary>
        /// Spans all four rows and both columns behind the other children and draws the light grey
        /// border around the whole card.
        /// </summary>
        private Frame backgroundFrame = new Frame();
        
        
        public FormUserAcceptedCard(UserCardDataModel model)
        {
            _currentUser = model;
            this.BackgroundColor = Color.White;
            this.RowSpacing = 0;
            this.ColumnSpacing = 0;
            
            // Both directions share one handler, which acts only on Right, so a left swipe is
            // recognised but does nothing.
            var leftswipegesture = new SwipeGestureRecognizer{Direction = SwipeDirection.Left};
            var rightswipegesture = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right
            };
            rightswipegesture.Swiped += SwipeGesture_Swiped;
            leftswipegesture.Swiped += SwipeGesture_Swiped;
            
            
            
            this.GestureRecognizers.Add(rightswipegesture);
            this.GestureRecognizers.Add(leftswipegesture);

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapGesture_Tapped;
            this.GestureRecognizers.Add(tapGesture);
            
            
            
            profilePicFrame.Padding = 0;
            // The radius is large compared with the 75 by 75 cell the frame fills, so the frame is
            // drawn rounded. The white outer frame with margin 3 surrounds the inner one.
            profilePicFrame.CornerRadius = 100;
            profilePicFrame.Margin = 3;
            profilePicFrame.BackgroundColor = Color.White;
           
            subProfilePicFrame.Padding = 0;
            subProfilePicFrame.CornerRadius = 100;
            subProfilePicFrame.Margin = 3;
            
            profilePicFrame.Content = subProfilePicFrame;
            subProfilePicFrame.Content = profilePicImage;
            
            // new Uri throws on a null or relative string, so ProfilePicUrl must be an absolute
            // URL before the card is built.
            profilePicImage.Source = ImageSource.FromUri(new Uri(model.ProfilePicUrl));
            profilePicImage.Aspect = Aspect.AspectFill;

            
            
            var profilePicGesture = new TapGestureRecognizer();
            profilePicGesture.Tapped += ProfilePicGesture_Tapped;
            profilePicFrame.GestureRecognizers.Add(profilePicGesture);
            
            locationLabel.HorizontalOptions = LayoutOptions.Start;
            locationLabel.Text = model.Location;
            locationLabel.TextColor = Color.FromHex("#083D77");
            locationLabel.Margin = new Thickness(){Left = 10,Top = 3,Right = 10, Bottom = 0};

            addedOnLabel.HorizontalOptions = LayoutOptions.Start;
            // The date is shown day first with a 24-hour clock, so an afternoon pairing shows
            // hours 13 to 23 rather than AM or PM.
            addedOnLabel.Text = "Added on: " + (model.paired).ToString("dd-MM-yyyy HH:mm");
            addedOnLabel.TextColor = Color.FromHex("#083D77");
            addedOnLabel.Margin = new Thickness() { Left = 10, Top=0, Right = 10, Bottom=0 };
            
            personLabel.HorizontalOptions = LayoutOptions.Start;
            personLabel.Text = model.FullName;
            personLabel.TextColor = Color.FromHex("#083D77");
            personLabel.BackgroundColor = Color.Transparent;
            personLabel.FontSize = 20;
            personLabel.Margin = new Thickness(){Left = 10, Top = 0, Right = 10, Bottom = 0};
            
            
            
            // Three 25-unit text rows make 75 units, which matches the 75-wide first column. The
            // fourth row, 1 unit high, holds the separator.
            this.RowDefinitions.Add(new RowDefinition{ Height = 25 });
            this.RowDefinitions.Add(new RowDefinition{ Height = 25});
            this.RowDefinitions.Add(new RowDefinition{ Height = 25});
            this.RowDefinitions.Add(new RowDefinition{ Height = 1 });
            this.ColumnDefinitions.Add(new ColumnDefinition{ Width = 75 });
            this.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) });

            backgroundFrame.Padding = 0;
            backgroundFrame.Margin = 0;
            backgroundFrame.CornerRadius = 0;
            backgroundFrame.BackgroundColor = Color.Transparent;
            backgroundFrame.BorderColor = Color.FromHex("#E8E8E8");
            
            this.Children.Add(backgroundFrame, 0 , 0);
            Grid.SetRowSpan(backgroundFrame, 4);
            Grid.SetColumnSpan(backgroundFrame, 2);
            
            // Added after backgroundFrame so it is drawn above it. Spanning rows 0 to 2 places the
            // picture beside all three labels.
            this.Children.Add(profilePicFrame, 0, 0);
            Grid.SetRowSpan(profilePicFrame, 3);
            this.Children.Add(locationLabel, 1 , 1);
            this.Children.Add(addedOnLabel, 1, 2);
            // Children.Add takes the column and then the row, so the name sits in row 0, above
            // location in row 1 and the date in row 2.
            this.Children.Add(personLabel, 1, 0);
            this.Children.Add(seperatorFrame, 0, 3);
            Grid.SetColumnSpan(seperatorFrame, 2);
        }
        

        private void ProfilePicGesture_Tapped(object sender, EventArgs e)
        {
            // Opens the popup with animation and passes only the picture URL; the returned task is
            // not awaited.
            PopupNavigation.Instance.PushAsync(new SparkApp.Views.SubViews.ViewPFPage(_currentUser.ProfilePicUrl), true);
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            // The recognizer is attached to the card itself, so sender is this card and its
            // _currentUser is the same model.
            var geselecteerdeuser = (FormUserAcceptedCard) sender;
            Navigation.PushAsync(new SocialView(geselecteerdeuser._currentUser));
        }

        private void SwipeGesture_Swiped(object sender, SwipedEventArgs e)
        {
            var geselecteerdeuser = (FormUserAcceptedCard) sender;
            switch (e.Direction)
            {
                case SwipeDirection.Right:
                    Navigation.PushAsync(new SocialView(geselecteerdeuser._currentUser));
                    break;
            }
        }
    }
    
}
