using Xamarin.Forms;

namespace SparkApp.ViewModels
{
    /// <summary>
    /// Pulling the friend list down reloads it through the page.
    /// </summary>
    public class LeftPageViewModel : RefreshViewModel
    {
        public LeftPageViewModel(Page page, LeftPage leftPage) : base(leftPage.InvokeUpdate)
        {
        }
    }
}
