using SparkApp.CustomObjects;
using SparkApp.DataModels;
using SparkApp.Modules;
using SparkApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeftPage : ContentPage
    {

        public LeftPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The page is passed twice; the view model may use it in two roles.
            BindingContext = new LeftPageViewModel(this, this);
            // UpdateFriendsEvent is static, so it is set to this page alone: the newest LeftPage is
            // the one on screen, and an older one is let go instead of refetching too.
            UpdateFriendsEvent = LeftPage_UpdateFriendsEvent;

        }

        private void LeftPage_UpdateFriendsEvent()
        {
            // update friendlist after short delay.
            // otherwise friendList will return with old data due to delay between
            // post request and insertion to database
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                // The timer callback runs on the UI thread; the blocking request is moved off it,
                // and LoadUserList marshals its UI changes back.
                Task.Run(() =>
                {
                    GetAllFriendsConfirmed();
                    LoadUserList();
                });
                // Returning false makes the timer fire once instead of repeating every two
                // seconds.
                return false;
            });
        }

        /// <summary>
        /// Only redraws from the cached UserControl.FriendsConfirmed; it does not fetch from the
        /// server.
        /// </summary>
        protected override void OnAppearing()
        {
            // load friendlist whenever this page is shown on screen
            Task.Run(() =>
            {
                LoadUserList();
            });
        }

        public void InvokeUpdate()
        {

            UpdateFriendsEvent.Invoke();
        }
        private void LoadUserList()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // friend list is empty, display label that initiate the user to add friend.
                if (UserControl.FriendsConfirmed == null || UserControl.FriendsConfirmed.Count == 0)
                {                   
                    cardBox.Children.Clear();
                    cardBox.Children.Add(new Label()
                    {
                        Text = "Your Friend List is empty",
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand                      
                    });
                    return;
                }
                // if the friendList is not the one the cards were built from, remove all cards and re-add friends
                if ((shownFriends != UserControl.FriendsConfirmed) || cardBox.Children.Count == 1)
                {
                    // Unreachable as written: the earlier check already returns when
                    // FriendsConfirmed is empty, so Count is never 0 here.
                    if (UserControl.FriendsConfirmed.Count == 0 && cardBox.Children.Count == 1)
                    {                    
                        cardBox.Children.Clear();
                        cardBox.Children.Add(new Label()
                        {
                            Text = "Your Friend List is empty",
                            FontSize = 20,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        });
                        return;
                    }
                    cardBox.Children.Clear();
                    shownFriends = UserControl.FriendsConfirmed;
                    foreach (UserCardDataModel userCard in UserControl.FriendsConfirmed)
                    {
                        cardBox.Children.Add(new ShadowBox(new FormUserAcceptedCard(userCard)));
                    }
                }
                
            });
        }
        // when user add friend, invoke this event
        // will be fired after 2 seconds delay
        public static event UpdateFriendsHandler UpdateFriendsEvent;
        // The friend list the cards were last built from.
        private List<UserCardDataModel> shownFriends;
        public static void UpdateFriends()
        {
            // Throws if no LeftPage has been constructed yet, because the event has no subscribers
            // and is null.
            UpdateFriendsEvent.Invoke();
        }

        private void GetAllFriendsConfirmed()
        {
            try
            {
                // Runs synchronously on the caller's thread and blocks it, which is why the update
                // path wraps this in Task.Run. Any failure, including a null response, lands in
                // the catch and is shown as an alert.
                CustomWebRequestObject<UserCardDataModel> response = RestHelper.ConvertJsonToObject<CustomWebRequestObject<UserCardDataModel>>(RestHelper.Post(GlobalProjectSettings.BaseURL, "Account/GetFriendsConfirmed", "", UserControl.UserGuid).Content);

                if (response.Response == "Success")
                {
                    if (response.ObjectList.Count != -1)
                    {
                        UserControl.FriendsConfirmed = response.ObjectList;
                        UserControl.RetrieveAllConfirmedFriends = false;
                    }
                    else
                    {
                        UserControl.RetrieveAllConfirmedFriends = false;
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Spark", "Server error, please try again later", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Spark", "Error occured: " + ex.Message, "Ok");
                });
            }
        }


        public event GoToMainPageHandler ToMainPageEvent;

        /// <summary>
        /// Returning false leaves the default back handling in place after notifying the
        /// subscriber.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Throws if nothing has subscribed to ToMainPageEvent.
            ToMainPageEvent();
            return false;
        }



        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            await Navigation.PopToRootAsync();
        }

        private async void ImageButton_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new Settings());
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ToMainPageEvent();
        }
    }
}
