/*
 * A Grid base for driver interactions that starts with one red "Tap!" button sized through ScaleCS
 * and exposes CompleteInteraction for subclasses to raise.
 */
using System;

using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class BaseInteractionView : Grid
    {
        public Action CompleteInteraction { get; set; }

        public BaseInteractionView()
        {
            var button = new Button();
            button.HeightRequest = ScaleCS.ScaleHeight(80);
            button.WidthRequest = ScaleCS.ScaleWidth(80);
            button.BackgroundColor = Color.Red;
            button.TextColor = Color.White;
            button.CornerRadius = 0;
            button.FontSize = ScaleCS.ScaleFont(12);
            button.Text = "Tap!";

            // The button is the first and only child here, which TapPan relies on when it looks up
            // the Button to align it.
            this.Children.Add(button);
        }
    }
}
