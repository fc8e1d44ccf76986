using SparkApp.CustomObjects;
using SparkApp.DataModels;
using SparkApp.Modules;
using SparkApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RightPage : ContentPage
    {
        // Toolbar shortcuts to different pages occur in CarouselView
        public event GoToMainPageHandler ToMainPageEvent;
        public event GoToLeftPageHandler ToLeftPageEvent;
        public event GoToRightPageHandler ToRightPageEvent;

        public RightPage()
        {
            // Hiding native headers for xamarin forms
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // The page is passed twice to the view model, so it holds two references to this same
            // instance.
            BindingContext = new RightPageViewModel(this, this);
            // UpdateFriendsEvent is static, so it is set to this page alone: the newest RightPage
            // is the one on screen, and an older one is let go instead of reloading too.
            UpdateFriendsEvent = new UpdateFriendsHandler(RightPage_UpdateFriendsEvent);
        }
        public static event UpdateFriendsHandler UpdateFriendsEvent;
        // The friend list the cards were last built from.
        private List<UserCardDataModel> shownFriends;
        /// <summary>
        /// Raising the static event with no subscribers throws, so this needs at least one
        /// RightPage to have been constructed.
        /// </summary>
        public void InvokeUpdate()
        {
            UpdateFriendsEvent();
        }
        public static void InvokeStaticUpdate()
        {
            UpdateFriendsEvent();
        }
        protected override void OnAppearing()
        {
            // Runs off the UI thread; LoadUserList marshals its own UI work back with
            // BeginInvokeOnMainThread.
            Task.Run(() =>
            {
                LoadUserList();
            });

        }
        private void RightPage_UpdateFriendsEvent()
        {
            // Switches the carousel to this page first, and throws if MainPage has not subscribed
            // to ToRightPageEvent.
            ToRightPageEvent();
            // Waiting for server to catch up, causes a 1-2 second delay before updating friend list
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                // The timer callback runs on the UI thread, so the blocking server call is moved
                // to a worker thread.
                Task.Run(() =>
                {
                    GetAllFriends();
                    // Runs after GetAllFriends returns, so the list is rebuilt from the fresh
                    // data, or from the old data if the call failed.
                    LoadUserList();
                });
                // Returning false makes the timer fire once only.
                return false;
            });
        }
        /// <summary>
        /// Retrieves all friends from database, then loads them into a list to be parsed (By LoadUserList())
        /// </summary>
        private void GetAllFriends()
        {
            try
            {
                // Synchronous call that blocks the calling thread, which is why callers wrap it in
                // Task.Run.
                var response = RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/GetFriends", "", UserControl.UserGuid);
                var serverResponse = RestHelper.ConvertJsonToObject<CustomWebRequestObject<UserCardDataModel>>(response.Content);
                // Any response other than "Success" leaves UserControl.Friends unchanged.
                if (serverResponse.Response == "Success")
                {
                    if (serverResponse.ObjectList.Count != -1)
                    {
                        UserControl.Friends = serverResponse.ObjectList;
                        UserControl.RetrieveAllFriends = false;
                    }
                    else
                    {
                        UserControl.RetrieveAllFriends = false;
                    }
                }
                else
                    Device.BeginInvokeOnMainThread(() => 
                    { 
                        DisplayAlert("Spark", "Server error, please try again later", "OK"); 
                    });
            }
            catch (Exception ex)
            {
                // A network failure or unparsable content lands here, and the alert must be shown
                // on the UI thread.
                Device.BeginInvokeOnMainThread(() => 
                { 
                    DisplayAlert("Spark", "Error occured: " + ex.Message, "Ok"); 
                });
            }
        }
        /// <summary>
        /// Loads all users in friend list into UI
        /// </summary>
        private void LoadUserList()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // If friend list is empty / null, label will be displayed
                if (UserControl.Friends == null || UserControl.Friends.Count == 0)
                {
                    cardLayout.Children.Clear();
                    cardLayout.Children.Add(new Label()
                    {
                        Text = "Your Spark List is empty",
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    });
                }
                else if (shownFriends != UserControl.Friends || cardLayout.Children.Count == 1)
                {
                    // If no users are found and the cardLayout has never been updated, create the label
                    if (UserControl.Friends.Count == 0 && cardLayout.Children.Count == 1)
                    {
                        cardLayout.Children.Clear();
                        cardLayout.Children.Add(new Label()
                        {
                            Text = "Your Spark List is empty",
                            FontSize = 20,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        });
                        return;
                    }
                    // Removing all cards from the cardlayout, then repopulating them in the UserLists order
                    cardLayout.Children.Clear();
                    shownFriends = UserControl.Friends;
                    foreach (var user in UserControl.Friends)
                    {
                        var card = new FormsUserCard(user);
                        // Each card reports friendship changes back here, which starts the two
                        // second delayed reload.
                        card.UpdateFriendListEvent += new UpdateFriendsHandler(RightPage_UpdateFriendsEvent);
                        card.ConfirmFriendEvent += new ConfirmFriendHandler(Card_ConfirmFriendEvent);
                        cardLayout.Children.Add(new ShadowBox(card));
                    }
                }
            });
        }
        private void Card_ConfirmFriendEvent()
        {
            // Goes through the static event so every subscribed RightPage reloads.
            InvokeStaticUpdate();
        }
        // Hardware back button pressed
        protected override bool OnBackButtonPressed()
        {
            ToMainPageEvent();
            // Returning false lets the base handling continue; MainPage decides whether the app
            // closes.
            return false;
        }
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ToMainPageEvent();
        }
    }
}
