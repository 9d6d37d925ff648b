/*
 * Chains a pan area and a swipe area that share one direction and alignment, showing one after the
 * other. topOrder 1 starts with the pan: its completion reveals the swipe, and the swipe's
 * completion raises CompleteInteraction. topOrder 2 runs the swipe first, then the pan. Other
 * topOrder values leave visibility untouched and make both handlers do nothing.
 */
using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class PanSwipeInteraction : BaseInteractionView2
    {
        PanView panView;
        SwipeView swipeView;
        int _topOrder;
        InteractionDirection _direction;
        public PanSwipeInteraction(int position, InteractionDirection interactionDirection, int topOrder) : base(position, interactionDirection, topOrder)
        {
            _topOrder = topOrder;
            _direction = interactionDirection;

            // Only GoingUp aligns to End; every other direction aligns to Start.
            var layoutAlignment = interactionDirection == InteractionDirection.GoingUp ? LayoutOptions.End : LayoutOptions.Start;
            swipeView = new SwipeView(interactionDirection)
            {
                VerticalOptions = layoutAlignment
            };
            swipeView.CompleteSwipeInteraction += SwipeCompleteAction;

            panView = new PanView()
            {
                VerticalOptions = layoutAlignment,
                PanDirection = interactionDirection
            };
            panView.CompletePanInteraction += CompletePanAction;

            this.WidthRequest = ScaleCS.ScaleWidth(100);
            this.HeightRequest = App.ScreenWidth;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.Teal;

            Children.Add(panView);
            Children.Add(swipeView);
            // Must follow both view creations, since it sets the visibility of both.
            InitTopOrder();
        }


        void InitTopOrder()
        {
            switch (_topOrder)
            {
                case 1:
                    swipeView.IsVisible = false;
                    panView.IsVisible = true;
                    break;
                case 2:
                    panView.IsVisible = false;
                    swipeView.IsVisible = true;
                    break;
            }
        }



        /// <summary>
        /// The swipe is the last step with topOrder 1, so it completes the interaction. With
        /// topOrder 2 it is the first step, so it hands over to the pan view.
        /// </summary>
        void SwipeCompleteAction(SwipeView sender)
        {
            if (_topOrder == 1)
            {
                CompleteInteraction?.Invoke();
            }
            else if (_topOrder == 2)
            {
                swipeView.IsVisible = false;
                panView.IsVisible = true;
            }
        }

        /// <summary>
        /// Mirror of SwipeCompleteAction: with topOrder 1 the pan is the first step and reveals the
        /// swipe, and with topOrder 2 it is the last step and completes.
        /// </summary>
        void CompletePanAction(PanView sender)
        {
            if (_topOrder == 1)
            {
                panView.IsVisible = false;
                swipeView.IsVisible = true;
            }
            else if (_topOrder == 2)
            {
                CompleteInteraction?.Invoke();
            }
        }
    }
}
