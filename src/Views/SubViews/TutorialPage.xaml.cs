/*
 * A swipeable carousel of tutorial pages shown without a navigation bar. Handlers wired from XAML
 * either jump to a named page or leave the tutorial.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialPage : CarouselPage
    {
        public TutorialPage()
        {
            // Only takes effect when this page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        public async void skiptutorial(object sender, EventArgs args)
        {
            // Pops every page above the root, not just this tutorial.
            await Navigation.PopToRootAsync();
        }

        public void gotopage2(object sender, EventArgs args)
        {
            // Setting CurrentPage shows that child page in the carousel.
            CurrentPage = tutorial2;
        }

        public void gotopage3(object sender, EventArgs args)
        {
            CurrentPage = tutorial3;
        }

        public void gotopage4(object sender, EventArgs args)
        {
            CurrentPage = tutorial4;
        }

        public void gotopage5(object sender, EventArgs args)
        {
            CurrentPage = tutorial5;
        }
    }
}
