/*
 * Shows a picture from a URL in a popup that its button closes.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SparkApp.Views.SubViews
{
    /// <summary>
    /// A friend's profile picture, full size over the friend list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewPFPage : PopupPage
    {
        public ViewPFPage(string url)
        {
            InitializeComponent();
            // new Uri throws on a null or relative url, so the caller must pass an absolute
            // address.
            profilePicture.Source = ImageSource.FromUri(new Uri(url));
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Pops whichever popup is on top, not necessarily this one.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
