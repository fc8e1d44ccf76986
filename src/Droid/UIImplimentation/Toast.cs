/*
 * Shows a message as a short Android toast; the assembly attribute lets Xamarin.Forms'
 * DependencyService find this class.
 */
using Xamarin.Forms;

[assembly: Dependency(typeof(SparkApp.Droid.UIImplimentation.Toast))]
namespace SparkApp.Droid.UIImplimentation
{
    public class Toast : SparkApp.Toast
    {
        public void Show(string message)
        {
            Android.Widget.Toast.MakeText(Android.App.Application.Context, message, Android.Widget.ToastLength.Short).Show();
        }
    }
}
