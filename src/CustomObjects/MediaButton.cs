/*
 * Button with no border, no padding and 12-point text, carrying a MediaName string.
 */
using Xamarin.Forms;

namespace SparkApp.CustomObjects
{
    public class MediaButton : Button
    {
        public string MediaName { get; set; }

        public MediaButton()
        {
            BorderWidth = 0;
            FontSize = 12;
            Padding = 0;
        }
    }
}
