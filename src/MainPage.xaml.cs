using SparkApp.DataModels;
using SparkApp.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : CarouselPage
    {
        public MainPage()
        {
            // Hides headers for xamarin forms
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // ConnectPage is the middle of the three carousel pages, so the app opens between the
            // two side pages.
            CurrentPage = ConnectPage;// Setting default page to ConnectPage
            // Wired in code because the XAML for RightPage does not set ToRightPageEvent, and
            // RightPage raises it without a null check.
            RightPage.ToRightPageEvent += new GoToRightPageHandler(ConnectPage_ToRightScreenEvent);
            
        }
        // The handlers below are handling page changes through Page Events
        private void ConnectPage_ToRightScreenEvent()
        {
            CurrentPage = RightPage;
        }
        private void ConnectPage_ToLeftScreenEvent()
        {
            CurrentPage = LeftPage;
        }
        private void RightPage_ToMainPageEvent()
        {
            CurrentPage = ConnectPage;
        }
        private void LeftPage_ToMainPageEvent()
        {
            CurrentPage = ConnectPage;
        }
        protected override bool OnBackButtonPressed()
        {
            // check if we are on ConnectPage
            if (CurrentPage == ConnectPage)
                return base.OnBackButtonPressed();
            // if not then don't close the app
            base.OnBackButtonPressed();
            // Returning true consumes the back press on the side pages, so the app only closes
            // from ConnectPage.
            return true;
        }
    }
}
