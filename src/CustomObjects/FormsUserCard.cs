/*
 * Builds a shadowed card for a pending friend request, with the user's profile picture in a
 * 190-high frame above a row holding the name and accept and decline icons. Each icon asks for
 * confirmation in a dialog, then posts a RemoveSparkDataModel carrying the current and target user
 * GUIDs to a server endpoint on a background thread. The result is reported back on the main
 * thread. On success, accept raises ConfirmFriendEvent and decline raises UpdateFriendListEvent,
 * so the owning page can refresh its lists.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SparkApp.DataModels;
using SparkApp.Modules;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace SparkApp.CustomObjects
{
    public class FormsUserCard : Frame
    {
        private StackLayout mainLayout;
        private Frame frame;
        private Image imageFrame;
        private Grid grid;
        private Frame frameName;
        private Label labelName;
        private Frame frameDeletePerson;
        private Image imageDeletePerson;
        private Frame frameAddPerson;
        private Image imageAddPerson;
        private Frame frameChatPerson;
        private UserCardDataModel _currentUser;

        /// <summary>
        /// Raised on the main thread after the server confirms a removal. It is invoked directly,
        /// so a handler must be attached before a removal succeeds, or a NullReferenceException is
        /// thrown.
        /// </summary>
        public event UpdateFriendsHandler UpdateFriendListEvent;
        public event ConfirmFriendHandler ConfirmFriendEvent;

        /// <summary>
        /// Creates only an empty layout: no content, model or tap handlers are set.
        /// </summary>
        public FormsUserCard()
        {
            mainLayout = new StackLayout();
        }
        
        public FormsUserCard(UserCardDataModel model)
        {
            _currentUser = model;
            this.CornerRadius = 5;
            this.Padding = 0;
            this.BackgroundColor = Color.White;
            this.HasShadow = true;
            
            mainLayout = new StackLayout();
            mainLayout.Orientation = StackOrientation.Vertical;
            // The image is requested 200 high inside a frame of 190, and AspectFill crops it to
            // fill. new Uri throws unless ProfilePicUrl is an absolute URL.
            imageFrame = new Image {Margin = 0, HeightRequest = 200, Aspect = Aspect.AspectFill, Source = ImageSource.FromUri(new Uri(model.ProfilePicUrl))};
            frame = new Frame();
            frame.BackgroundColor = Color.Transparent;
            frame.CornerRadius = 0;
            frame.HasShadow = false;
            frame.Margin = new Thickness(0,0,0,0);
            frame.Padding = 0;
            frame.HeightRequest = 190;
            frame.Content = imageFrame;
            
            
            
            // One 30-high row: the name takes the remaining width, followed by two fixed 40-wide
            // columns for the icons.
            grid = new Grid {RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = Color.White, Margin = new Thickness(0, 0, 0, 0), Padding = 0};
            grid.RowDefinitions.Add(new RowDefinition(){Height = 30});
            grid.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(1, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition(){Width = 40});
            grid.ColumnDefinitions.Add(new ColumnDefinition(){Width = 40});
            
            
            labelName = new Label{VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(8, 0,0, 5), TextColor = Color.Red, FontAttributes = FontAttributes.Bold, FontSize = 16, Text = model.FullName};
            frameName = new Frame { BackgroundColor = Color.White, Padding =0, Margin = 5, CornerRadius = 10, HasShadow = false, Content = labelName};
            
            
            imageDeletePerson = new Image(); 
            imageDeletePerson.Source = ImageSource.FromFile("declineusericon.png");
            frameDeletePerson = new Frame{Margin = new Thickness(2, 2, 2, 4), Padding = 0, HasShadow = false,Content = imageDeletePerson};
            
            imageAddPerson = new Image(); 
            imageAddPerson.Source = ImageSource.FromFile("acceptusericon.png");
            frameAddPerson = new Frame{Margin = new Thickness(2, 2, 2, 4), Padding = 0, HasShadow = false,Content = imageAddPerson};
            
            // The columns run name, then accept in column 1, then decline in column 2, even though
            // the decline frame is added first.
            grid.Children.Add(labelName, 0, 0);
            grid.Children.Add(frameDeletePerson, 2, 0);
            grid.Children.Add(frameAddPerson, 1, 0);



            
            mainLayout.Children.Add(frame);
            mainLayout.Children.Add(grid);
            Content = mainLayout;

            var DeleteImageTapGestureRecognizer = new TapGestureRecognizer();
            DeleteImageTapGestureRecognizer.Tapped += TapDelete_Tapped;
            // The recognizers go on the images, not on their frames, so only the icon area
            // responds to taps.
            imageDeletePerson.GestureRecognizers.Add(DeleteImageTapGestureRecognizer);
            
            var AddImageTapGestureRecognizer = new TapGestureRecognizer();
            AddImageTapGestureRecognizer.Tapped += TapAccept_Tapped;
            imageAddPerson.GestureRecognizers.Add(AddImageTapGestureRecognizer);
        }

        private void TapChat_Tapped(object sender, EventArgs e)
        {
            
        }


        /// <summary>
        /// The dialog is awaited on the UI thread; only the network call and the response parsing
        /// run inside Task.Run.
        /// </summary>
        private async void TapAccept_Tapped(object sender, EventArgs e)
        {
            var dialogresult = await Application.Current.MainPage.DisplayAlert("Confirm Spark", "Do you want to confirm your friendship with "+ _currentUser.FullName + "?", "Accept", "Cancel");
            if (dialogresult == true)
            {
                // This task is not awaited, so a failed or unreadable reply is caught inside it and
                // shown as a refused confirmation.
                Task.Run(() =>
                {
                    //Send the confirmation to the server on a different thread
                    var RemoveSparkModel = new RemoveSparkDataModel();
                    // UserControl.UserGuid is sent both in the JSON body and as the last argument
                    // to Post.
                    RemoveSparkModel.CurrentUserGuid = UserControl.UserGuid;
                    RemoveSparkModel.TargetUserGuid = _currentUser.UserGuid;
                    CustomWebRequestObject<string> webRequest = null;
                    try
                    {
                        // Post runs synchronously on the worker thread, and its Content is parsed
                        // into a CustomWebRequestObject<string>.
                        webRequest =
                            RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(RestHelper.Post(
                                GlobalProjectSettings.BaseURL, "Spark/ConfirmSpark",
                                JsonConvert.SerializeObject(RemoveSparkModel),
                                UserControl.UserGuid).Content);
                    }
                    catch (Exception)
                    {
                        // An unreadable reply is shown below as a failure.
                    }
                    // Only the exact string "Success" counts as success. Any other response, or
                    // none, is shown as a failure.
                    if (webRequest?.Response == "Success")
                    {
                        // This code runs on a thread-pool thread, so the event and the toast are
                        // marshalled back to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Raised before the toast, so subscribers run on the main thread ahead
                            // of the message.
                            ConfirmFriendEvent();
                            ToastMessage.Show(_currentUser.FullName + " will appear in your friendlist after they've accepted you.");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        { 
                            Application.Current.MainPage.DisplayAlert("Spark", "Could not confirm friend, try again later.", "OK");

                        });
                    }
                });
            }
        }

        /// <summary>
        /// Follows the accept flow but posts to the removal endpoint, reusing the same
        /// RemoveSparkDataModel shape for both user GUIDs.
        /// </summary>
        private async void TapDelete_Tapped(object sender, EventArgs e)
        {
            var dialogresult = await Application.Current.MainPage.DisplayAlert("Remove Spark", "Are you sure you want to remove "+ _currentUser.FullName + " from your Spark list?", "Remove", "Cancel");
            if (dialogresult == true)
            {
                // Not awaited, so this handler returns as soon as the task is queued, and errors
                // in the post or parse are caught inside the task.
                Task.Run(() =>
                {
                    var RemoveSparkModel = new RemoveSparkDataModel();
                    RemoveSparkModel.CurrentUserGuid = UserControl.UserGuid;
                    RemoveSparkModel.TargetUserGuid = _currentUser.UserGuid;
                    CustomWebRequestObject<string> webRequest = null;
                    try
                    {
                        webRequest =
                            RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(RestHelper.Post(
                                GlobalProjectSettings.BaseURL, "Spark/RemoveSpark",
                                JsonConvert.SerializeObject(RemoveSparkModel),
                                UserControl.UserGuid).Content);
                    }
                    catch (Exception)
                    {
                        // An unreadable reply is shown below as a failure.
                    }
                    // A null webRequest, left by a failed post or parse, falls to the else branch
                    // through the null-conditional.
                    if (webRequest?.Response == "Success")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                            {   Application.Current.MainPage.DisplayAlert("Spark", "Friend " + _currentUser.FullName + " has been removed.", "OK");
                                // The alert above is started but not awaited, so the list refresh
                                // runs at once while the alert is still on screen.
                                UpdateFriendListEvent();
                                
                            }
                            );
                        
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                            Application.Current.MainPage.DisplayAlert("Spark", "Could not remove friend, try again later.", "OK"));
                    }
                });
            }
        }
    }
}
