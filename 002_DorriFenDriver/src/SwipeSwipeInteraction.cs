/*
 * Builds a two-step strip from two swipe areas with opposite directions, showing them one at a
 * time. One random draw sets the first area's direction and alignment, and the second area is
 * given the inverse direction. topOrder picks which swipe is shown first. When the shown swipe
 * completes, it gives way to the other, and completion of the second one raises
 * CompleteInteraction. Other topOrder values set no visibility and ignore completions.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver
{
	public class SwipeSwipeInteraction : BaseInteractionView2
	{
		int _topOrder;
		SwipeView swipeView1;
		SwipeView swipeView2;
		Random rnd;
		public SwipeSwipeInteraction(int position, InteractionDirection interactionDirection, int topOrder) : base(position, interactionDirection, topOrder)
		{
            _topOrder = topOrder;
            rnd = new Random();
            var layoutAlignment = new LayoutOptions[] { LayoutOptions.EndAndExpand, LayoutOptions.Start };
            var directions = new InteractionDirection[]{ InteractionDirection.GoingUp, InteractionDirection.GoingDown };
            // Returns 0 or 1 and indexes both arrays, so 0 means EndAndExpand with GoingUp and 1
            // means Start with GoingDown.
            var rndNr = rnd.Next(0, 2);
            var verticalRandomAlignement = layoutAlignment[rndNr];
            var randomDirection = directions[rndNr];
            swipeView1 = new SwipeView(randomDirection)
            {
                VerticalOptions = verticalRandomAlignement               
                
            };
            swipeView1.CompleteSwipeInteraction += CompleteSwipeAction;

            // Example: if randomDirection is GoingUp, invertedDirection is GoingDown and
            // swipeView2 aligns Start.
            var invertedDirection = randomDirection == InteractionDirection.GoingDown ? InteractionDirection.GoingUp : InteractionDirection.GoingDown;
            swipeView2 = new SwipeView(invertedDirection)
            {
                VerticalOptions = invertedDirection == InteractionDirection.GoingDown ? LayoutOptions.Start : LayoutOptions.End 
            };
            swipeView2.CompleteSwipeInteraction += CompleteSwipeAction;
           
            this.WidthRequest = ScaleCS.ScaleWidth(100);
            this.HeightRequest = App.ScreenWidth;
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.BackgroundColor = Color.Teal;

            Children.Add(swipeView1);
            Children.Add(swipeView2);
            InitTopOrder();
		}

        void InitTopOrder()
        {
            switch (_topOrder)
            {
                case 1:
                    swipeView2.IsVisible = false;
                    swipeView1.IsVisible = true;
                    break;
                case 2:
                    swipeView2.IsVisible = true;
                    swipeView1.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Shared by both swipe views, so the sender decides between advancing and finishing. With
        /// topOrder 1, swipeView1 reveals swipeView2 and the other view completes; topOrder 2
        /// reverses the roles.
        /// </summary>
        void CompleteSwipeAction(SwipeView sender)
        {
            if (_topOrder == 1)
            {
                if (sender == swipeView1)
                {
                    swipeView1.IsVisible = false;
                    swipeView2.IsVisible = true;
                }
                else
                {
                    CompleteInteraction?.Invoke();
                }
            }
            else if (_topOrder == 2)
            {
                if (sender == swipeView2)
                {
                    swipeView2.IsVisible = false;
                    swipeView1.IsVisible = true;
                }
                else
                {
                    CompleteInteraction?.Invoke();

                }
            }
        }
    }
}
