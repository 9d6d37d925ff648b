/*
 * A tap-then-swipe interaction: a teal column pinned to the top when going down and to the bottom
 * otherwise, holding a hidden box and a swipe recognizer set to the matching direction, which
 * raises CompleteInteraction.
 */
using Xamarin.Forms;
namespace DorriFen.Driver
{
    public class TapSwipe : BaseInteractionView
    {

        public TapSwipe(InteractionDirection direction)
        {          
            var item = new BoxView();
            item.HeightRequest = ScaleCS.ScaleHeight(80);
            item.WidthRequest = ScaleCS.ScaleWidth(80);
            item.BackgroundColor = Color.FromHex("C4144D");
            item.CornerRadius = 0;
            item.IsVisible = false;

            // The recognizer is attached to the whole Grid rather than the hidden box, so a swipe
            // anywhere in the column counts.
            this.GestureRecognizers.Add(AddSwipeGesture(direction));

            this.WidthRequest = ScaleCS.ScaleWidth(100);
            this.VerticalOptions = direction == InteractionDirection.GoingDown ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand;
            this.BackgroundColor = Color.Teal;
            this.Children.Add(item);
        }

        private SwipeGestureRecognizer AddSwipeGesture(InteractionDirection direction)
        {
            SwipeGestureRecognizer SwipeGesture = new SwipeGestureRecognizer();
            SwipeGesture.Swiped += SwipeGesture_Swiped;

            // Only GoingUp and GoingDown set a direction; any other value leaves the recognizer's
            // Direction at its default.
            switch (direction)
            {
                case InteractionDirection.GoingUp:
                    SwipeGesture.Direction = SwipeDirection.Up;
                    break;
                case InteractionDirection.GoingDown:
                    SwipeGesture.Direction = SwipeDirection.Down;
                    break;
            }

            return SwipeGesture;
        }

        private void SwipeGesture_Swiped(object sender, SwipedEventArgs e)
        {
            // Up and Down both complete the interaction; any other reported direction is ignored.
            switch (e.Direction)
            {
                case SwipeDirection.Up:
                    CompleteInteraction?.Invoke();
                    break;

                case SwipeDirection.Down:
                    CompleteInteraction?.Invoke();
                    break;
            }
        }
    }
}
