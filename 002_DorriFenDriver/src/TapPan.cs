/*
 * A tap-then-pan interaction in which the base button and a hidden orange box share one edge of a
 * teal column: the top when going down and the bottom otherwise. Dragging the box is clamped to
 * the distance between that edge and the far end of a column whose requested height is
 * App.ScreenWidth. Releasing at the far limit raises CompleteInteraction, and releasing anywhere
 * short of it animates the box back to its start.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class TapPan : BaseInteractionView
    {
        private double y;
        private double yOffset;
        private InteractionDirection _direction;

        public TapPan(InteractionDirection direction)
        {
            _direction = direction;

            var alignment = _direction == InteractionDirection.GoingDown ? LayoutOptions.Start : LayoutOptions.End;
            // Any direction other than GoingDown puts both the button and the box at the bottom
            // edge.
            Children.FirstOrDefault(c => c is Button).VerticalOptions = alignment;

            var item = new BoxView();
            item.HeightRequest = ScaleCS.ScaleHeight(80);
            item.WidthRequest = ScaleCS.ScaleWidth(80);
            item.BackgroundColor = Color.Orange;
            item.CornerRadius = 0;
            item.IsVisible = false;
            item.VerticalOptions = alignment;
            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += PanGesture_PanUpdated;
            item.GestureRecognizers.Add(panGesture);

            this.WidthRequest = ScaleCS.ScaleWidth(100);
            this.HeightRequest = App.ScreenWidth;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.Teal;
            this.Children.Add(item);
        }

        async void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            var panView = sender as BoxView;
            // Horizontal translation is forced back to zero on every update, so the box only moves
            // vertically.
            panView.TranslationX = 0;

            // On Android the current translation is added to TotalY, so movement builds on where
            // the box already sits; on other platforms TotalY alone is taken as the offset from
            // the drag start.
            double lastPositionY = Xamarin.Forms.Device.RuntimePlatform == "Android" ? panView.TranslationY : 0;

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    switch (_direction)
                    {
                        case InteractionDirection.GoingUp:
                            // Upward travel is clamped to the range from -|Height - ScreenWidth|
                            // to 0; for an 80-unit box and a ScreenWidth of 400, a TotalY of -500
                            // gives -320 and +30 gives 0.
                            panView.TranslationY = Math.Max(Math.Min(0, lastPositionY + e.TotalY), -Math.Abs(panView.Height - App.ScreenWidth));
                            break;

                        case InteractionDirection.GoingDown:
                            panView.TranslationY = Math.Min(Math.Max(0, lastPositionY + e.TotalY), Math.Abs(panView.Height - App.ScreenWidth));
                            break;
                    }
                    break;

                case GestureStatus.Completed:
                    switch (_direction)
                    {
                        case InteractionDirection.GoingUp:
                            // Completion needs the box exactly at the clamp limit, for example
                            // -320 in the case above; at -319 the box snaps back over 150 ms
                            // instead.
                            if (panView.TranslationY <= -Math.Abs(panView.Height - App.ScreenWidth))
                            {
                                CompleteInteraction?.Invoke();
                            }
                            else
                            {
                                await panView.TranslateTo(0, 0, 150);
                            }
                            break;

                        case InteractionDirection.GoingDown:
                            if (panView.TranslationY >= Math.Abs(panView.Height - App.ScreenWidth))
                            {
                                CompleteInteraction?.Invoke();
                            }
                            else
                            {
                                await panView.TranslateTo(0, 0, 150);
                            }
                            break;
                    }
                    break;
            }
        }
    }
}
