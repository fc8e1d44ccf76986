/*
 * Wraps a card in a translucent black StackLayout whose right and bottom padding leaves a dark
 * strip visible, giving a drop-shadow look.
 */
using Xamarin.Forms;

namespace SparkApp.CustomObjects
{
    public class ShadowBox : StackLayout
    {
        public ShadowBox(FormUserAcceptedCard mycard)
        {
            BackgroundColor = new Color(0, 0, 0, 0.4);
            Padding = new Thickness(0, 0, 3, 3);
            Margin = new Thickness(15, 7, 7, 0);
            // The negative margin pulls the card 5 up and left, so the dark box shows past its
            // right and bottom edges.
            mycard.Margin = new Thickness(-5, -5, 0, 0);
            Children.Add(mycard);
        }

        public ShadowBox(MediaCard mycard)
        {
            BackgroundColor = new Color(0, 0, 0, 0.4);
            Padding = new Thickness(0, 0, 3, 3); //for shadow effect
            Margin = new Thickness(15, 7, 7, 0);
            mycard.Margin = new Thickness(-5, -5, 0, 0);
            Children.Add(mycard);
        }

        public ShadowBox(FormsUserCard mycard)
        {
            BackgroundColor = new Color(0, 0, 0, 0.4);
            Padding = new Thickness(0, 0, 5, 5); //for shadow effect
            Margin = new Thickness(20, 10, 10, 0);
            // Zero corner radius keeps the card rectangular, matching the square box behind it.
            mycard.CornerRadius = 0;
            mycard.Margin = new Thickness(-5, -5, 0, 0);
            Children.Add(mycard);
        }
    }
}
