/*
 * Chains a tap button and a swipe area, one at a time, in an order set by topOrder. With topOrder
 * 1 the tap reveals the swipe, and the swipe's completion raises CompleteInteraction. With
 * topOrder 2 the swipe reveals the tap, and the tap completes the interaction. The tap is aligned
 * by direction, while the swipe fills the strip whatever the direction.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class TapSwipeInteraction : BaseInteractionView2
    {
        TapView tapView;
        SwipeView swipeView;
        int _topOrder;
        public TapSwipeInteraction(int position, InteractionDirection interactionDirection, int topOrder) : base(position, interactionDirection, topOrder)
        {
            _topOrder = topOrder;

            var layoutAlignment = interactionDirection == InteractionDirection.GoingUp ? LayoutOptions.End : LayoutOptions.Start;
            

            tapView = new TapView()
            {
                IsVisible = false,
                VerticalOptions = layoutAlignment
            };
            tapView.Clicked += TapView_Clicked;

            swipeView = new SwipeView(interactionDirection)
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            swipeView.CompleteSwipeInteraction += SwipeCompleteAction;

            Children.Add(tapView);
            Children.Add(swipeView);
            InitTopOrder();

            
        }



        void InitTopOrder()
        {
            switch (_topOrder)
            {
                case 1:
                    swipeView.IsVisible = false;
                    tapView.IsVisible = true;
                    break;
                case 2:      
                    tapView.IsVisible = false;
                    swipeView.IsVisible = true;
                    break;
            }
        }

        /// <summary>
        /// Hides the sender, read as a Button. With topOrder 1 it reveals the swipe; with topOrder
        /// 2 the tap is the final step.
        /// </summary>
        void TapView_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;

            if(_topOrder == 1)
            {
                button.IsVisible = false;
                swipeView.IsVisible = true;
            }
            else if(_topOrder == 2)
            {
                CompleteInteraction?.Invoke();
            }
        }



        /// <summary>
        /// The swipe is the final step with topOrder 1; with topOrder 2 it is the first step and
        /// hands over to the tap view.
        /// </summary>
        void SwipeCompleteAction(SwipeView sender)
        {
            if(_topOrder == 1)
            {                                                             
                CompleteInteraction?.Invoke();
            }
            else if (_topOrder == 2){
                swipeView.IsVisible = false;
                tapView.IsVisible = true;
            }
        }


    }
}
