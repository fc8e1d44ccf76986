using Xamarin.Forms;

namespace SparkApp.ViewModels
{
    /// <summary>
    /// Pulling the spark list down reloads it through the page.
    /// </summary>
    public class RightPageViewModel : RefreshViewModel
    {
        public RightPageViewModel(Page page, RightPage rightPage) : base(rightPage.InvokeUpdate)
        {
        }
    }
}
